/*
 * Runs the login screen. OnClick maps a button to a sign-in type, and Connect starts a Google or
 * guest connection; OnError takes the Google result. A click while the Animator is enabled calls
 * OnEndOfHistory, which sets a flag and loads the command center.
 */
using UnityEngine;

public class csLogIn : csMobileHelper {
	public static bool bAutoLogin = false;
	public csMsText msCopyright;
	public Transform buttons;
	public GameObject goRating;
	public GameObject goUI;
	public Transform uiGoogle;
	public AudioClip bgm;
	float tmZoom;

	public override void Start() {
		base.Start();
		msCopyright.UpdateText( "v " + csGameHelper.VERSION_NAME + " build " + csGameHelper.VERSION_CODE
			+ "\nCopyright(c)2017 ElroRo,Inc.", 0f, 0f );
		if( csLocale.getLocale() != csLocale.language.ko && csGameHelper.MARKET % 100 != 1 ) {
			Destroy( goRating );
		}

		csGame.playBGM( bgm, default( Vector3 ) );

		// If CheckCrash fails, auto login is cleared and this component and its UI are disabled,
		// which stops LateUpdate.
		if( !csGame.theGame.CheckCrash() ) {
			bAutoLogin = false;
			enabled = false;
			goUI.SetActive( false );
		}
		SetButton( true );
	}

	void SetButton( bool bWait ) {
		uiGoogle.gameObject.SetActive( bWait );
		buttons.gameObject.SetActive( bWait );
	}
	
	void LateUpdate() {
		tmZoom += Time.deltaTime;
		// Mathf.Lerp clamps t, so the camera grows from 0 to 5 over the first second and then
		// stays at 5.
		Camera.main.orthographicSize = Mathf.Lerp( 0f, 5f, tmZoom );
	
		if( !csSimpleButton.block )
			if( GetComponent<Animator>().enabled )
			if( Input.GetMouseButtonDown( 0 ) || Input.GetButtonDown( "Fire1" ) ) {
				OnEndOfHistory();
			}
	}

	public override bool OnClick( int idButton, object param ) {
		base.OnClick( idButton, null );

		SetButton( false );

		switch( idButton ) {
			case 101 :		// Google
				csGame.mySNStype = csGame.SNS.GooglePlus;
				Connect();
				break;
			case 1 :		// Rookie
				csGame.mySNStype = csGame.SNS.none;
				Connect();
				break;
			default :
				// Other buttons reconnect with the current sign-in type unless server selection is
				// pending.
				if( !csIntro.bServerSelect )
					Connect();
				break;
		}
		return true;
	}

	void Connect() {
		SetButton( false );
		switch( csGame.mySNStype ) {
			case csGame.SNS.GooglePlus:
				csGame.theGame.ShowWait( true );
				csGame.theGame.resultConnection = OnError;
				csGame.theGame.GooglePlusSignIn();
				break;
			case csGame.SNS.none :
				csGame.theGame.ShowWait( true );
				csGame.theGame.GuestConnection();
				break;
			default :
				buttons.gameObject.SetActive( true );
				break;
		}
	}

	public void OnError( string strError ) {
		csGame.theGame.ShowWait( false );
		// A null error means success and turns auto login on. An error clears the preferred server
		// and then flags server selection or shows the buttons again.
		if( strError != null ) {
			bAutoLogin = false;
			csGame.preferServer = -1;
			csGame.StoreUserData();
			if( csGame.servers.Count > 1 )
				csIntro.bServerSelect = true; else
				SetButton( true );
		} else {
			bAutoLogin = true;
			csGame.StoreUserData();
		}
	}

	public void OnEndOfHistory() {
		csGame.theGame.ShowWait( true );
		csGame.theGame.ChangeFlag( 8000, delegate(int i) {
			++csGame.nDirty;
			// Even RIDs keep 8000 and odd RIDs get 8002, e.g. RID 5 gives 8002.
			csGame.my.flag = 8000 + (csGame.my.RID & 1) * 2 + 0;
			csGame.CallLevel( csGame.Scene.CommandCenter, true );
		});
	}
}
