/*
 * Account settings page: renaming through an input box, sign-out, and unsubscribe with a
 * confirmation. The Google Play panel is shown only for Google sign-in, and the server button only
 * when more than one server exists. Button cases change the stored sign-in type and call
 * game-level sign-out, revoke or quit actions.
 */
using UnityEngine;

public class csAccountPage : csMobileHelper {
	public GUISkin skin;
	public Transform	inputBox;
	public csMsText		msUserInfo;
	public csMsInputBox msUserName;

	public Transform	uiGooglePlay;
	public Transform	uiConfig;

	public Transform	btnServer;

	public override void Awake () {
		// Awake registers the rename callback before the input box can report a result.
		msUserName.cbResult = OnNameChange;
	    uiGooglePlay.gameObject.SetActive(csGame.mySNStype == csGame.SNS.GooglePlus);
		
		if(csGame.servers.Count <= 1)
			btnServer.gameObject.SetActive(false);
	}
	
	public void OnNameChange(string strName) {
		csGame.theGame.ShowWait(true);
		csGame.theGame.UpdateName(strName, delegate(int v) {
			csGame.theGame.ShowWait(false);
			// A result of 0 is a failure: a notice is shown for 5 seconds and the box goes back to
			// the current name.
			if(v == 0) {
				csGame.OnNotification(csText.get(csText.Type.OPT_NAME_ERROR), 5f);
				msUserName.SetDefault(csGame.my.Name);
			}
		});
	}

	public override void Start () {
		base.Start();
		
		msUserName.SetDefault(csGame.my.Name);
	}
	

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case 103:	// Connect Facebook
			break;
		case 106:	// sign out
			// The cleared sign-in type is saved before the Google sign-out is requested.
			csGame.mySNStype = csGame.SNS.none;
			csGame.StoreUserData();
			
			csGame.theGame.GooglePlusSignOut();
			break;

		case 1000:	// goodbye!
			csGame.mySNStype = csGame.SNS.none;
			csGame.StoreUserData();
		    break;
		    
	    case 1001:	// unsubscribe
		    csDialog.Create(this,  Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.OPT_GOODBYE_CONFIRM), 
		                    new string[]{csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL)}, delegate(int result) {
				// Only OK (button 0) unsubscribes. Afterwards a Google account is revoked, and any
				// other sign-in quits the app.
				if(result == 0) {
					csGame.theGame.ShowWait(true);
					csGame.theGame.Unsubscribe(delegate(){
						csGame.theGame.ShowWait(false);
						if(csGame.mySNStype == csGame.SNS.GooglePlus)
							csGame.theGame.GooglePlusRevoke();
						else
							Application.Quit();
					});
				}
				return false;
			});
		    break;
		}

        return true;
	}
	
	public void OnError(string strError) {
		if(strError != null)	// when server gets broken, it generate access error within URL generation.
			csGame.mySNStype = csGame.SNS.none;
		// Counts the error and disconnects 0.1 seconds later.
		csGame.nDirty ++;
		csGame.net.DelayedDisconnect(0.1f);
	}
}
