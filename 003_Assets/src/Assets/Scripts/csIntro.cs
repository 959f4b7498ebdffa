/*
 * Plays the startup splash as a timed step machine. Start restores saved user data and enters step
 * 1. Each Update advances tmTick, runs that step's camera lerps and calls OnStart with the next
 * step once tmWait passes. LoadNext then picks the next scene. Awake instead sends Windows player
 * builds to the Server scene.
 */
using UnityEngine;
using System;

public class csIntro : csMobileHelper {
	public float tmTick;
	public float tmWait = 5.0f;
	int nStep = 1, nJumpStep = 2;

	public GameObject uiCI, uiRating;
	public Animation ani;
	public AudioClip sndIntro;

	// server만은 예외로
	public override void Awake() {
		if( Application.platform == RuntimePlatform.WindowsPlayer ) {
			csMobileHelper.bEffect = false;
			// An argument such as "N:12" sets room id 12 and turns off music and effects; a
			// non-numeric suffix makes int.Parse throw.
			string[] args = System.Environment.GetCommandLineArgs();
			foreach( string arg in args ) {
				if( arg.StartsWith( "N:", System.StringComparison.OrdinalIgnoreCase ) ) {
					csGame.Server_RoomID = int.Parse( arg.Substring( 2 ) );
					csGame.bMasterServerMode = true;
					csMobileHelper.bEffect = false;
					csMobileHelper.bMusic = false;
					Application.targetFrameRate = 30;
					Application.LoadLevel( "Server" );
					return;
				}
			}
			// Without an "N:" argument the Windows player still loads Server in master server
			// mode.
			csGame.bMasterServerMode = true;
			Application.LoadLevel( "Server" );
		}
		
		Application.targetFrameRate = -1;
	}

	float oldCamSize = 2.0f;
	public static bool bServerSelect = false;

	public override void Start() {
		base.Start();

		csGame.RestoreUserData();
		
		OnStart( nStep );
	}

	void OnStart( int nNextStep ) {
		// Each step restarts the timer, and nJumpStep defaults to the step itself, so clicks do
		// nothing unless a case raises it.
		tmTick = 0;
		nJumpStep = nNextStep;
		switch( nNextStep ) {
			case 0 :	// black to no-show
				tmWait = 0.5f;
				break;
			case 1 :	// aging
				tmWait = 2f;
				nJumpStep = 3;
				Camera.main.backgroundColor = Color.black;
				uiCI.SetActive( true );
				ani.Play();
				csSimpleSpotSound.Create( Vector3.zero, sndIntro, 10f );
				break;
			case 2 :	// white to no-show
				tmWait = 0.5f;
				break;
			case 3 :	// void to show
				// && binds tighter than ||, so the rating shows only if uiRating exists and the
				// locale is Korean or MARKET % 100 is 1.
				if( uiRating == null || csLocale.getLocale() != csLocale.language.ko && csGameHelper.MARKET % 100 != 1 ) {
					LoadNext();
					return;
				} else {
					uiCI.SetActive( false );
					uiRating.SetActive( true );
					nJumpStep = 5;
					Camera.main.backgroundColor = Color.white;
					// If the zoom is already 2, step 3's zoom-back is skipped by going to step 4
					// with a 2.5 s hold.
					if( Camera.main.orthographicSize == 2f ) {
						nStep = 4;
						tmWait = 2.5f;
					} else
						tmWait = 0.5f;
				}
				break;
			case 4 :	// aging
				tmWait = 2f;
				break;
			case 5 :	// void to no-show
				tmWait = 0.5f;
				break;
			case 6 :	// blink close
				LoadNext();
				nStep = 7;
				break;
			case 7 :	// loading...
				break;
		}
		// Kept so forward and Backward lerp from the size the step began with.
		oldCamSize = Camera.main.orthographicSize;
	}

	void OnAnimation() {
		switch( nStep ) {
			case 0 :
				Camera.main.backgroundColor = Color.Lerp( Camera.main.backgroundColor, Color.black, tmTick / tmWait );
				break;
			case 2 :
				forward();
				break;
			case 3 :
				Backward();
				Camera.main.backgroundColor = Color.Lerp( Color.black, Color.white, tmTick / tmWait );
				break;
			case 5 :
				Camera.main.backgroundColor = Color.Lerp( Color.white, Color.gray, tmTick / tmWait );
				Camera.main.orthographicSize = Mathf.Lerp( 2.0f, 0.0f, tmTick / tmWait );
				break;
		}
	}

	void forward() {
		Camera.main.orthographicSize = Mathf.Lerp( oldCamSize, 0.1f, tmTick / tmWait );
	}

	void Backward() {
		Camera.main.orthographicSize = Mathf.Lerp( oldCamSize, 2.0f, tmTick / tmWait );
	}

	public void Update() {
		tmTick += Time.deltaTime;

		OnAnimation();

		// Example: step 1 holds 2 s, then step 2 zooms toward 0.1 for 0.5 s.
		if( tmWait < tmTick )
			OnStart( ++nStep );

		// A click skips ahead only while a later target is set, e.g. from step 1 to step 3.
		if( nJumpStep > nStep )
		if( Input.GetMouseButtonDown( 0 ) || Input.GetButtonDown( "Fire1" ) ) {
			OnStart( nStep = nJumpStep );
		}
	}

	void LoadNext() {
		if( !string.IsNullOrEmpty( csGame.strGuestUUID ) ) {
			// Returning guests get server selection only with several servers and preferServer -2;
			// new users get it whenever there is more than one server.
			if( csGame.servers.Count > 1 && csGame.preferServer == -2 )
				bServerSelect = true;
			Application.LoadLevel( "LogIn" );
		} else {
			if( csGame.servers.Count > 1 )
				bServerSelect = true;
			Application.LoadLevel( "TOU" );
		}
	}
}
