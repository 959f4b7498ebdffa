/*
 * Pages through terms texts; accepting the last one with result 0 resets user data and loads
 * LogIn.
 */
using UnityEngine;

public class csTOU : csMobileHelper {
	int nStep = 0;

	csTextView MS;

	public override void Start() {
		MS = (csTextView)csTextView.Create( null );
		if( csLocale.getLocale() == csLocale.language.ko ) {
			MS.setText( "TOU MS" );
        } else {
			MS.setText( "TOU" );
			// Non-Korean locales start at step 1, so a single acceptance finishes.
			nStep = 1;
		}
		MS.SetCallBack( delegate(int nResult) {
			if( nResult == 0 ) {
				switch( nStep++ ) {
					case 0 :
						MS.setText( "TOU PI" );
						return true;
					case 1 :
						csGame.resetUserData();
						Application.LoadLevel( "LogIn" );
						break;
				}
			}
			return false;
		} );
	}
}
