/*
 * Runs the game's connection lifecycle and server requests from a single Unity object that
 * persists across scenes. Each frame, Update sends the MainJob queue to OnMainMenu or
 * OnMasterServer, depending on the loaded scene. Jobs that are waiting queue IDLE_1SEC and then
 * themselves again, so connecting, handshaking and shop loading run as a state machine that polls
 * once per second. Network callbacks only add to synchronized queues (MainJob, netASP, netEvent,
 * ShortMsgQue), and Update drains those queues. Each request method stores a one-shot callback
 * field and sends a URL request; Parse routes the reply by its key, updates the static player
 * state, increments nDirty, and invokes the stored callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Most static helpers go through theGame, which each Awake points at the newest instance.
/// </summary>
public class csGame : csGameHelper {
	static public bool DEBUG_MODE = false;
	/// <summary>
	/// Awake rebuilds this list, and the index of each entry is what gets passed to
	/// csNetwork.Connect as the connection id.
	/// </summary>
	static public List<Server>	servers = new List<Server> ();
	/// <summary>
	/// In JOB.CONNECT, -1 tries every server at once, and any other value out of range is reset to
	/// 0. The saved default of -2 therefore ends up connecting to server 0.
	/// </summary>
	static public int			preferServer = -1;
	
	/// <summary>
	/// parseItem sets this from whether bought item 1004 exists. While it is true, ShowInterstitial
	/// and PrepareInterstitial do nothing.
	/// </summary>
	static public bool			bAdDisabled = false;
	static public bool			bAllowNotification = true;
	static public int			nGameRID = 0;
	/// <summary>
	/// Filled from argument 2 of the login reply.
	/// </summary>
	static public int			nRevision = 0;
	
	/// <summary>
	/// The integer values are what UpdateLocation sends to the server.
	/// </summary>
	public enum Location {// 현재 위치를 알리기 위함.
		Off_Line	= 0,	//접속안함.
		On_Line		= 1,	//게임서버에 접속중.
		Waiting		= 2,	//게임룸에서 대기중.
		Playing		= 3,	//게임중.
		Blocked		= 4,	//블록상태(로비진입 지연)
		Log_Out		= 5,	//로그아웃이 예정되어 있음.
	}
	
	public enum SNS {
		none,
		GooglePlus	= 1,
	}
	
	/// <summary>
	/// Values queued in MainJob. A value with no case in the running dispatcher is dequeued and
	/// dropped. RELOGIN is instead detected anywhere in the queue by OnDefault.
	/// </summary>
	public enum JOB { // 처음으로 실행할 JOB의 스타팅 포인트.
		IDLE,
		IDLE_1SEC,
		CONNECT,
		CONNECTING,
		CONNECT_FAIL,
		HANDSHAKE,		//Player가 등록.
		HANDSHAKING,
		AFTER_HANDSHAKE,
		VICTORY_CEREMONY,
		SERVER_MSG,
		CLEAR,
		WAIT_SELLINGS,
		SET_FIRST_FLAG,
		REQUEST_WARFARE,
		ENTER_WARFARE,
		FB_LOGIN,
		GP_LOGIN,
		RELOGIN, // after HandShake
	}

	/// <summary>
	/// These numbers are compared with and loaded as Application.loadedLevel indices, so they have
	/// to match the build order of the scenes.
	/// </summary>
	public enum Scene {
		Intro				= 0,
		TermOfUsage			= 1,
		LogIn				= 2,
		CommandCenter		= 3,
		ServerConfiguration	= 4,
		TestDrive			= 5,
		Arena00				= 6,
		Arena01				= 7,
		Arena02				= 8,
	}

	public delegate void LoadPictureCallback( string url, Texture texture );

	/// <summary>
	/// Pairs a requested picture URL with the callback waiting for it, until LoadPictureEnumerator
	/// finishes that URL.
	/// </summary>
	private class imgCallbacks {
		public string url = null;
		public LoadPictureCallback cb = null;
		public imgCallbacks(string url, LoadPictureCallback cb) {
			this.url = url;
			this.cb = cb;
		}
	};
	/// <summary>
	/// Pending picture requests. This list is also the lock object for friendImages in LoadPicture
	/// and its coroutine.
	/// </summary>
	private List<imgCallbacks> querys = new List<imgCallbacks> ();
	public static int				nSupportRevision	= 1;
	public static Player			my					= new Player ();
	public static int				nStar				= 0;
	public static int				fResearched			= 0;
	public static int				nNewMail			= 0;
	public static int				nOldMail			= 0;
	public static float				fLeftTimeNextTurn	= 300.0f;
    public static SNS               mySNStype           = SNS.none;
    /// <summary>
    /// Holds the scene indices pushed by CallLevel and LoadWarScene, which returnLevel pops.
    /// </summary>
    public static Stack				LevelHistory		= new Stack ();
	/// <summary>
	/// FacebookPaySuccess picks a row by its parameter and sends column 1 as the amount and column
	/// 0 as the price. For example, row 1 sends UpdatePurchased(55, 11000).
	/// </summary>
	public static int[,]			InAppParam			= new int[,] { { 2200, 10 }, { 11000, 55 }, { 55000, 275 }, { 110000, 600 }, { 3300, 0 } };
	/// <summary>
	/// Synchronized so that network callbacks such as OnConnected can enqueue jobs while Update
	/// dequeues them.
	/// </summary>
	public static Queue				MainJob				= Queue.Synchronized( new Queue() );
	/// <summary>
	/// Spot messages from OnSystemNotify and OnNotification. Update turns every queued entry into a
	/// csSpotMessage each frame.
	/// </summary>
	public static Queue				ShortMsgQue			= Queue.Synchronized( new Queue() );

	public enum DLG_TYPE {
		DLG_NETWORKFAIL = 0,
		DLG_MATCH,
		DLG_MATCHFAIL,
		DLG_RECOVERFAIL,
		DLG_SIMPLE_TEXT,
		DLG_ACHIVEMENT,
		DLG_INAPP_CONFIRM,
		DLG_ASP = 1000,
	};

	/// <summary>
	/// Static, so the one-time setup in Awake runs only for the first instance, even when later
	/// scenes create more.
	/// </summary>
	private static bool			bCreated			= false;
	
	// 기본 객체.
	public static int			nDirty				= 1;	// 비트맵 갱신 지표.
	/// <summary>
	/// Update subtracts the frame time from this. Dispatch waits while it is zero or above.
	/// IDLE_1SEC sets it to 1, while OnConnected and the login reply reset it to 0 so the next job
	/// runs at once.
	/// </summary>
	private static float		tmJobBlock			= 0.0f;
	/// <summary>
	/// Replies from OnNetwork_AckURL, handed to Parse one by one in Update.
	/// </summary>
	public static Queue			netASP				= Queue.Synchronized( new Queue() );
	/// <summary>
	/// Arena packets from OnArenaListener. Update only drains them once csArena.IsReady, so events
	/// received during scene loading wait here.
	/// </summary>
	public static Queue			netEvent			= Queue.Synchronized( new Queue() );
	
	/// <summary>
	/// Number of connection attempts not yet answered. Each Connect call adds one and OnConnected
	/// subtracts one; it decides whether a failure is the last one.
	/// </summary>
	private int		nConnectTry			= 0;
	
	/// <summary>
	/// The connection adopted by OnConnected, which is the first successful attempt. It is set to
	/// null whenever a new connect cycle starts.
	/// </summary>
	public static  csNetwork		net			= null;
	public static  csGame			theGame		= null;
	public static  string		    svn			= null; // Server Version
	/// <summary>
	/// Read from PlayerPrefs. RestoreUserData treats an empty value as meaning no saved user.
	/// </summary>
	public static  string		    strGuestUUID= null;
	public static  string		    myOrgName	= null;


    public            GameObject pfWait = null;
	public			  GUISkin    UISkin		= null;
    
	//팝업용 이벤트 정의.
	public delegate void OnParseASP(csTextFile src);
	/// <summary>
	/// Every result field below holds a single handler. A second request of the same kind sent
	/// before the reply arrives replaces the first handler.
	/// </summary>
	public OnParseASP			parseGeneralResult = null;
	
	public delegate void OnPurchseResult(int idItem);
	public OnPurchseResult		resultPurchase = null;
	
	public delegate void OnSRDHK(uint SRDHK);
	public OnSRDHK				resultSRDHK = null;
	
	public delegate void OnInfoUpdated(int nValue);
	public OnInfoUpdated		resultInfo = null;
	
	public delegate void OnError(string strError);
	public OnError				resultConnection = null;
	
	public delegate void OnInAppResult(int nTotalToken);
	public OnInAppResult		resultInApp = null;
	
	public delegate void OnJobDone();
	/// <summary>
	/// Parse invokes this on every delete reply but never clears it.
	/// </summary>
	public OnJobDone			resultDelete = null;
	
	public delegate void OnInviteResult(string strName);
	public OnInviteResult		resultInvite = null;

	public OnParseASP			resultMission = null;
	
	public OnParseASP			resultRedeem = null;
	
	public OnParseASP			resultArea = null;
	
	public delegate void OnPause(bool bPause);

	// UI 여부 판단.
	private GameObject		goWait		= null;
	
	// Game Setting.
	static public string			Server_Scene = null;
	
	[HideInInspector]
	public bool				bGooglePlus = false;
	
	/// <summary>
	/// Filled from the AreaInfo reply by the REQUEST_WARFARE and master-server HANDSHAKE jobs, then
	/// used by EnterWarfare and LoadWarScene.
	/// </summary>
	public static List<object>				friends = null;
	public static Dictionary<string, string>		profile	= null;
	public static Dictionary<string, Texture> friendImages = new Dictionary<string, Texture>();
	public static int		Server_RoomID = 0;
	public static int		Server_UnitLevel = 0;
	public static int		Server_idRuleTeam = -1;
	public static int		Server_nResourceLevel = 0;
	public static bool		bMasterServerMode = false;
	
	/// <summary>
	/// theGame is reassigned on every Awake, but persistence, app parameters and options load only
	/// once, guarded by bCreated.
	/// </summary>
	public override void Awake() {
		theGame = this;
		if( !bCreated ) {
			bCreated = true;
			DontDestroyOnLoad( this );
			GetAppParameter();
			csOptionsDialog.load();
		}

		Time.timeScale = 1.0f;
		// The server list is rebuilt on each Awake, so a command-line override is applied again
		// every time.
		servers.Clear();
		servers.Add( new Server( "Seoul", "203.0.113.10") );
		// A command-line argument "S:host" (case-insensitive) replaces the address of the first
		// server with "host".
		foreach( string arg in System.Environment.GetCommandLineArgs() )
			if( arg.StartsWith( "S:", System.StringComparison.OrdinalIgnoreCase ) )
				servers[ 0 ].ip = arg.Substring( 2 );
		myOrgName = "GUEST";
	}

	/// <summary>
	/// Clears the crash marker before the process is killed, so CheckCrash does not report a crash
	/// on the next start.
	/// </summary>
	void OnApplicationQuit() {
		CrashPassed();
		if( net != null )
			net.Disconnect();
		System.Diagnostics.Process.GetCurrentProcess().Kill();
	}

	/// <summary>
	/// When the app is sent to the background, a disconnect is scheduled 10 seconds later, but only
	/// if a disconnect handler is set. Resuming within that time cancels it and keeps the
	/// connection.
	/// </summary>
	void OnApplicationPause( bool pauseStatus ) {
		if( net == null )
			return;
		if( pauseStatus ) {
			if( net.cbDisconnect != null )
				net.DelayedDisconnect( 10.0f );
		}else
			net.CancelDelayedDisconnect();
	}

	public void OnTvConnected() {
	}

	public void ShowInterstitial() {
		if( !bAdDisabled )
			csGameHelper.ShowFullScreen();
	}

	public void PrepareInterstitial() {
		if( !bAdDisabled )
			csGameHelper.PrepareNextInterstitial();
	}

	/// <summary>
	/// Returns false when the platform can verify the build and reports it as not genuine. In that
	/// case it also shows a topmost dialog whose button quits the application.
	/// </summary>
	private bool GenuineCheck() {
		bool result = true;
		if( Application.genuineCheckAvailable && !Application.genuine )
			result = false;
		if( !result ) {
			csTopmostDialog.Create( this, Vector3.zero, "Security Check Failed", "Application is not genuine.", csText.get( csText.Type.OK ), delegate(int result2) {
				Application.Quit();
				return false;
			});
		}
		return result;
	}
	
	/// <summary>
	/// Hides MonoBehaviour.print inside this class and passes this object as the log context.
	/// </summary>
	private void print( string msg ) {
		Debug.Log( msg, this );
	}

	/// <summary>
	/// The clip set by playBGM. resumeBGM only restarts playback while this is set, and stopBGM
	/// clears it.
	/// </summary>
	static private AudioClip bgm = null;
	
	/// <summary>
	/// The clip is stored even when the music option is off, so that resumeBGM can start it later
	/// once music is enabled. The object is also moved to the given position.
	/// </summary>
	static public void playBGM( AudioClip clip, Vector3 position = new Vector3() ) {
		if( theGame != null ) {
			theGame.audio.loop = true;
			theGame.audio.clip = clip;
			theGame.transform.position = position;
			if( csMobileHelper.bMusic )
				theGame.audio.Play();
			bgm = clip;
		}
	}
	
	/// <summary>
	/// Keeps the clip and bgm, so resumeBGM continues from the same clip.
	/// </summary>
	static public void pauseBGM() {
		if( theGame != null && theGame.audio.isPlaying )
			theGame.audio.Pause();
	}

	static public void stopBGM() {
		if( theGame != null && theGame.audio.isPlaying ) {
			theGame.audio.Stop();
			theGame.audio.clip = null;
			bgm = null;
		}
	}
	
	static public void resumeBGM() {
		if( theGame != null && bgm != null && !theGame.audio.isPlaying && csMobileHelper.bMusic ) {
			theGame.audio.Play();
		}
	}
	
	/// <summary>
	/// Returns true when a guest UUID was saved. In master server mode it skips PlayerPrefs and
	/// returns true. A missing SNS key reads as 0, which is SNS.none.
	/// </summary>
	static public bool RestoreUserData() {
		if( bMasterServerMode )
			return true;
			
		strGuestUUID = PlayerPrefs.GetString( "UUID", string.Empty );
        mySNStype = (SNS) PlayerPrefs.GetInt("SNS");
        preferServer = PlayerPrefs.GetInt("Server", -2);
		my.flag = PlayerPrefs.GetInt( "myFlag", 8000 );
		csOptionsDialog.load();
		return strGuestUUID != string.Empty;
	}

	/// <summary>
	/// Creates a new GUID identity, resets the player and marks the tutorial, then saves through
	/// StoreUserData.
	/// </summary>
	static public void resetUserData() {
		strGuestUUID = System.Guid.NewGuid().ToString();
		mySNStype = SNS.none;
		preferServer = -2;
		my.flag = 8000;
		my.Reset();
		PlayerPrefs.SetInt("Tutorial", 1);
		StoreUserData();
	}

	/// <summary>
	/// Writes through RunOnUIThread because it is also reached from network callbacks such as
	/// OnConnected. It needs theGame, so Awake must have run first.
	/// </summary>
	static public void StoreUserData() {
		if( bMasterServerMode )
			return;
			
		theGame.RunOnUIThread( delegate() {
			PlayerPrefs.SetString( "UUID", strGuestUUID );
			PlayerPrefs.SetInt( "SNS", (int) mySNStype );
			PlayerPrefs.SetInt( "Server", preferServer );
			PlayerPrefs.Save();
		});
	}

	/// <summary>
	/// Sets the marker that CrashPassed clears on a normal quit. If the marker is still set at the
	/// next start, CheckCrash treats the last run as crashed.
	/// </summary>
	public void CrashSetPoint() {
		PlayerPrefs.SetInt( "CrashKey", 1 );
		PlayerPrefs.Save();
	}
	public void CrashPassed() {
		PlayerPrefs.SetInt( "CrashKey", 0 );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Returns true when no crash was recorded. Otherwise it clears the marker, shows a help dialog
	/// and returns false. Answer 1 opens the options dialog on tab 1 and loads LogIn afterwards;
	/// any other answer loads LogIn directly.
	/// </summary>
	public bool CheckCrash() {
		if( PlayerPrefs.GetInt( "CrashKey", 0 ) != 0 ) {
			PlayerPrefs.SetInt( "CrashKey", 0 );
			csDialog.OnDialogResult yes = delegate(int i) {
				if( i == 1 ) {
					csOptionsDialog dlg = csOptionsDialog.Create( this );
					dlg.defaultTab = 1;
					dlg.SetCallBack( delegate(int j) {
						Application.LoadLevel( "LogIn" );
						return true;
					});
				}else
					Application.LoadLevel( "LogIn" );
				return true;
			};
			csAdvHelpDialog.Create( csText.Type.GAME_CRASHED_LASTTIME, 3, yes );
			return false;
		}
		return true;
	}

	/// <summary>
	/// Loading the current scene again only hides the wait indicator. Otherwise the current index
	/// is pushed, so going from LogIn (2) to CommandCenter (3) pushes 2, and returnLevel goes back
	/// to 2.
	/// </summary>
	static public void CallLevel( Scene nLevel, bool bAsync = false ) {
		if( Application.loadedLevel == (int)nLevel ) {
			theGame.ShowWait( false );
			return;
		}
		LevelHistory.Push( Application.loadedLevel );
		if( bAsync )
			Application.LoadLevelAsync( (int) nLevel );
		else
			Application.LoadLevel( (int) nLevel ) ;
	}
	
	static public void returnLevel( bool bAsync = false ) {
		// With an empty history this falls back to the LogIn scene.
		int nLevel = LevelHistory.Count > 0 ? (int) LevelHistory.Pop() : (int) Scene.LogIn;
		if( bAsync ) 
			Application.LoadLevelAsync( nLevel );
		else
			Application.LoadLevel( nLevel ) ;
	}
	
	/// <summary>
	/// Clears the history so that returnLevel afterwards falls back to LogIn.
	/// </summary>
	static public void ResetLevel( Scene nLevel ) {
		LevelHistory.Clear();
		Application.LoadLevel( (int) nLevel );
	}

	void OnLevelWasLoaded( int nLevel ) {
		ShowWait( false );
	}

	/// <summary>
	/// Disables input and queues CONNECT. Update only runs OnMasterServer while the
	/// ServerConfiguration scene is loaded.
	/// </summary>
	public void StartMasterServer() {
		bMasterServerMode = true;
		GetComponent<csInputHelper>().enabled = false;
		MainJob.Enqueue( JOB.CONNECT );
	}

	/// <summary>
	/// A dispatcher for the master-server scene. It connects to the local loopback address on the
	/// same port as clients. After the handshake it enters room 0 and, if a room id is set, loads
	/// that room's area info before queueing ENTER_WARFARE.
	/// </summary>
	void OnMasterServer() {
		tmJobBlock -= Time.deltaTime;
		if( tmJobBlock >= 0.0f )
			return;
		if( MainJob.Count > 0 ) {
			switch( (JOB) MainJob.Dequeue() ) {
			case JOB.CONNECT:
				// If a connection already exists, the job goes straight to EnterWarfare instead of
				// reconnecting.
				if( net == null || !net.isConnected() ) {
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.CONNECTING );
					new csNetwork().Connect( 0, "127.0.0.1", 17470, OnConnected, null );
				}else
					EnterWarfare();
				break;
			case JOB.CONNECTING:
				if( net == null || !net.isConnected() ) {
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.CONNECTING );
				}
				break;
			case JOB.CONNECT_FAIL:
				Application.Quit();
				break;
			case JOB.HANDSHAKE:
				net.EnterRoom( 0 );
				if( Server_RoomID != 0 ) {
					RequestAreaInfo( Server_RoomID, delegate(csTextFile asp) {
						// The scene-2 arguments are the rule team, the unit level and the resource
						// level, and the next line is the scene name to load.
						if( asp.readScene( 2 ) ) {
							Server_idRuleTeam = asp.getIntArg( 0 );
							Server_UnitLevel = asp.getIntArg( 1 );
							Server_nResourceLevel = asp.getIntArg( 2 );
							Server_Scene = asp.readNextLine();
							MainJob.Enqueue( JOB.ENTER_WARFARE );
						}
					});
				}
				break;
			case JOB.ENTER_WARFARE:
				LoadWarScene();
				break;
			}
		}
	}
	
	/// <summary>
	/// Sends talk packets into netEvent before the load starts, so arena events that arrive during
	/// loading are kept. The current scene is pushed so that returnLevel comes back to it.
	/// </summary>
	public void LoadWarScene() {
		stopBGM();
		net.cbTalk = OnArenaListener;
		LevelHistory.Push( Application.loadedLevel );
		Application.LoadLevelAsync( Server_Scene );
	}
		
	/// <summary>
	/// Registers the enter and leave callbacks and drops stale events, then asks to enter the room.
	/// </summary>
	public void EnterWarfare() {
		net.SetTeamPlayCallBacks( csNetEventHelper.OnPlayerEnter, csNetEventHelper.OnPlayerDisconect );
		netEvent.Clear();
		net.EnterWarfare( 0, Server_RoomID, delegate(int idRoom, int nTotal, Player[] dataPlayers) {
			// The negative codes are only checked when my.RID is nonzero. -3 and -2 report a
			// limited join to the command center, and -1 retries through REQUEST_WARFARE after one
			// second.
			if( my.RID != 0 ) {
				switch( nTotal ) {
				case -3:csCommandCenter.theCC.OnJoinWarLimited(true);
					return;
				case -2:csCommandCenter.theCC.OnJoinWarLimited(false);
					return;
				case -1:
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.REQUEST_WARFARE );
					return;
				}
			}
			// Replays every player already in the room through OnPlayerEnter before the war scene
			// is queued.
			for( int i = 0 ; i < nTotal ; i ++ ) {
				csNetEventHelper.OnPlayerEnter( 0, dataPlayers[i] );
			}
			MainJob.Enqueue( JOB.ENTER_WARFARE );
		});
	}
	
	/// <summary>
	/// OnDefault runs before dispatch, so a pending RELOGIN returns to LogIn first. Arena events
	/// are then held until csArena is ready, while spot messages and server replies are drained
	/// every frame.
	/// </summary>
	public override void Update() {
		base.Update();
		
		OnDefault();
		switch( (Scene) Application.loadedLevel ) {
		case Scene.LogIn:
		case Scene.CommandCenter:
			OnMainMenu();
			break;
		case Scene.ServerConfiguration:
			OnMasterServer();
			break;
		}
		while( ShortMsgQue.Count > 0 )
			csSpotMessage.Create( ((SystemNotifyMessage)ShortMsgQue.Dequeue()) );
		
		while( netEvent.Count > 0 && csArena.IsReady ) {
			csNetEventHelper.OnEvent( (csNetwork.typeSerialized) netEvent.Dequeue() );
		}
		while( netASP.Count > 0 ) {
			Parse( (csTextFile) netASP.Dequeue() );
		}
	}
	
	/// <summary>
	/// Looks for RELOGIN anywhere in the queue without removing it. Once LogIn is loaded,
	/// OnMainMenu dequeues it like any other job and drops it because it has no case.
	/// </summary>
	private void OnDefault() {
		if( MainJob.Count > 0 && MainJob.Contains( JOB.RELOGIN ) ) {
			LevelHistory.Clear();
			csArena.infoReturn = null;
			if( bMasterServerMode )
				Application.Quit();
			else if( Application.loadedLevel != (int) Scene.LogIn )
				Application.LoadLevel( "LogIn" );
		}
	}
	
	/// <summary>
	/// Sends the login request, with the name and picture URL Base64 encoded. The reply comes back
	/// through netASP to Parse, where ASP.LogIn ends the HANDSHAKING loop.
	/// </summary>
	public void LinkRoot() {
        net.ReqURL("ACC_LogIn_MC2.asp?UDID=" + my.UUID + "&GCM=" + FMS_ID + "&REF=" + GetReferer() + "&Name=" + csTextFile.StringToBase64URLSafe(myOrgName) + "&URL=" + csTextFile.StringToBase64URLSafe(my.URL)
            + "&TM=" + MARKET + "&VN=" + VERSION_NAME, OnNetwork_AckURL
            );
	}
	
	/// <summary>
	/// The client dispatcher for the LogIn and CommandCenter scenes. It handles one job per call,
	/// and only after the tmJobBlock delay has run out.
	/// </summary>
	private void OnMainMenu() {
		tmJobBlock -= Time.deltaTime;
		if( tmJobBlock >= 0.0f )
			return;
		if( MainJob.Count > 0 ) {
			switch( (JOB) MainJob.Dequeue() ) {
			case JOB.CONNECT:
				if( net == null || !net.isConnected() ) {
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.CONNECTING );
					ShowWait( true );
					csSpotMessage.ClearAll();
					net = null;
					// With preferServer -1, every server is tried at once and nConnectTry grows by
					// the server count. OnConnected keeps the first success and discards the rest.
					if( preferServer == -1 ) {
						nConnectTry += servers.Count;
						for( int i = 0 ; i < servers.Count ; i ++ ) {
							new csNetwork().Connect( i, servers[ i ].ip, 17470, OnConnected, null );
						}
					}else {
						nConnectTry ++;
						if( preferServer >= servers.Count || preferServer < 0 )
							preferServer = 0;
						new csNetwork().Connect( preferServer, servers[ preferServer ].ip, 17470, OnConnected, null );
					}
				}else {
					// An existing connection is dropped and CONNECT is queued again. The next pass
					// sees net as null, so CONNECT always starts a fresh connection.
					csNetwork old = net;
					net = null;
					if( old.isConnected() )
						old.DelayedDisconnect( 0.0f );
					MainJob.Enqueue( JOB.CONNECT );
				}
				break;
			case JOB.CONNECTING:
				// Polls once a second until a connection is adopted. OnConnected then queues
				// HANDSHAKE, which continues the sequence.
				if( net == null || !net.isConnected() ) {
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.CONNECTING );
				}
				break;
			case JOB.CONNECT_FAIL:
				ShowWait( false );
				csSpotMessage.ClearAll();
				MainJob.Clear();
				// Pressing OK either reports "Connection Failed" to resultConnection or, when no
				// handler is set, retries CONNECT.
				csTopmostDialog.Create( null, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get( csText.Type.DLG_NETWORKFAIL ), csText.get( csText.Type.OK ), delegate( int _result ) {
					net = null;
					if( resultConnection != null )
						resultConnection( "Connection Failed" );
					else
						MainJob.Enqueue( JOB.CONNECT );
					return false;
				});
				break;
			case JOB.HANDSHAKE:
				if( net != null ) {
					net.SetLocale();
					net.EnterRoom( 0 );
					// Clears the disconnect and talk handlers left from an earlier session, so
					// arena packets stop going into netEvent.
					net.cbDisconnect = null;
					net.cbTalk = null;
					GetAppParameter();
					LinkRoot();
					MainJob.Enqueue( JOB.HANDSHAKING );
				}else
					MainJob.Enqueue( JOB.RELOGIN );
				break;
			case JOB.HANDSHAKING:
                // Requeues itself every second. It only stops when the login reply makes Parse
                // clear the queue.
                nNextLoginType = 1;
				MainJob.Enqueue( JOB.IDLE_1SEC );
				MainJob.Enqueue( JOB.HANDSHAKING );
				break;
			case JOB.AFTER_HANDSHAKE:
				// NewSellings(true) decides whether the item catalog must be requested before the
				// job waits for it.
				if( csItemHelper.NewSellings( true ) )
					RequestItemInfos();
				MainJob.Enqueue( JOB.WAIT_SELLINGS );
				break;
			
			case JOB.IDLE_1SEC:
				tmJobBlock = 1.0f;
				break;
				
			case JOB.CLEAR:
				MainJob.Clear();
				break;
				
			case JOB.VICTORY_CEREMONY:
				break;
				
			case JOB.WAIT_SELLINGS:
				// Polls each second until NewSellings(false) turns false. Then, if my.flag is 0
				// and a LogIn object exists, its animator is started instead of switching scenes.
				if( !csItemHelper.NewSellings( false ) ) {
					if( my.flag == 0 ) {
						GameObject go = GameObject.Find( "LogIn" );
						if( go != null ) {
							ShowWait(false);
							go.GetComponent<Animator>().enabled = true;
							return;
						}
					}
					CallLevel( Scene.CommandCenter, true );
				}else {
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.WAIT_SELLINGS );
				}
				break;
			case JOB.GP_LOGIN:
				GooglePlusSignIn();
				break;
			case JOB.ENTER_WARFARE:
				LoadWarScene();
				break;
			case JOB.REQUEST_WARFARE:
				RequestAreaInfo( Server_RoomID, delegate(csTextFile asp) {
					if( asp.readScene( 2 ) ) {
						Server_idRuleTeam = asp.getIntArg( 0 );
						Server_UnitLevel = asp.getIntArg( 1 );
						Server_nResourceLevel = asp.getIntArg( 2 );
						Server_Scene = asp.readNextLine();
						EnterWarfare();
					}
				});
				break;
			
			}
		}
	}

	/// <summary>
	/// A live connection is disconnected, and the handler for that disconnect sets nNextLoginType
	/// to 0 and queues nextJob. Without a live connection, nextJob is queued at once. The default
	/// RELOGIN leads OnDefault back to LogIn.
	/// </summary>
	public void Reconnect( JOB nextJob = JOB.RELOGIN ) {
		if( net != null && net.isConnected() ) {
			net.cbNotification = null;
			net.cbConnect = delegate(csNetwork con, bool bResult) {
				nNextLoginType = 0;
				MainJob.Enqueue( nextJob );
			};
			net.DelayedDisconnect( 0.0f );
		}else
			MainJob.Enqueue( nextJob );
	}
	
	/// <summary>
	/// Blocks csSimpleButton input while the indicator is shown, and creates at most one indicator.
	/// Destroy takes effect at the end of the frame, so IsWaiting can still return true in that
	/// frame.
	/// </summary>
	public void ShowWait( bool bShow ) {
		csSimpleButton.block = bShow;
		if( bShow ) {
			if( goWait == null )
				goWait = (GameObject) Instantiate( pfWait );
		}else if( goWait )
			Destroy( goWait );
	}

	public bool IsWaiting() {
		return goWait != null;
	}
	
	/// <summary>
	/// Clears resultConnection so that a connection failure retries CONNECT instead of reporting to
	/// a stale handler.
	/// </summary>
	public void GuestConnection() {
		resultConnection = null;
		my.UUID = strGuestUUID;
		MainJob.Enqueue( JOB.CONNECT );
		enabled = true;
	}
	
	private void SetInit() {
		enabled = true;
		MainJob.Enqueue( JOB.CONNECT );
	}

	/// <summary>
	/// Once the download finishes, every pending query for this URL is handled under the lock. On
	/// success its callback runs with exceptions logged, so one failing callback does not skip the
	/// others. Handled and callback-less entries are removed, walking a copy of the list so removal
	/// is allowed.
	/// </summary>
	private IEnumerator LoadPictureEnumerator( string url ) {
		WWW www = new WWW( url );  
		yield return www;
		lock( querys ) {
			try {
				foreach( imgCallbacks query in querys.ToArray() ) {
					if( query.url == url && query.cb != null ) {
						if( www.error == null )
							try { query.cb( url, www.texture ); } catch( System.Exception e ) { Debug.LogException( e ); }
						querys.Remove( query );
					}
					if( query.cb == null )
						querys.Remove( query );
				}
			}catch {}
			
			// A failed download caches null. LoadPicture only uses non-null cache entries, so a
			// later request for the same URL downloads it again.
			Texture2D tex = null;
			if( www.error == null ) tex = www.texture;
			if( !friendImages.ContainsKey( url ) ) {
				friendImages.Add( url, tex );
			}else
				friendImages[ url ] = tex;
		}			
		www.Dispose();
	}
	
	/// <summary>
	/// Fills the cache without a callback. GooglePlusAddProfile uses it to preload profile
	/// pictures.
	/// </summary>
	private void LoadPicture( string url ) {
		StartCoroutine( LoadPictureEnumerator( url ) );
	}

	/// <summary>
	/// A "N:" prefix loads a bundled face instead, so "N:3" loads "imgFace/3". A cached texture is
	/// handed over at once; otherwise the callback is queued, and only the first request for a URL
	/// starts a download, which later requests share.
	/// </summary>
	public void LoadPicture( string url, LoadPictureCallback newCallBack ) {
		if( string.IsNullOrEmpty ( url ) ) return;
		if( url.StartsWith("N:") ) {
			newCallBack( url, Resources.Load( "imgFace/" + url.Substring(2) ) as Texture );
			return;
		}
		lock( querys ) {
			if( friendImages.ContainsKey( url ) && friendImages[ url ] != null ) {
				newCallBack( url, friendImages[ url ] );
				return;
			}
			if( querys.Find( delegate(imgCallbacks result) {
				return result.url == url;
			}) == null ) {
				querys.Add( new imgCallbacks( url, newCallBack) );	
				StartCoroutine( LoadPictureEnumerator( url ) );
			}else
				querys.Add( new imgCallbacks( url, newCallBack) );
		}
	}

	/// <summary>
	/// An empty result reports "Canceled" to resultConnection. Anything else is treated as profile
	/// data.
	/// </summary>
	public void GooglePlusSignInResult( string strParam ) {
		if( strParam == string.Empty ) {
			if (resultConnection != null)
				resultConnection ("Canceled");
			return;
		}
		GooglePlusUpdateMyInfo( strParam );
	}

	public void GooglePlusSignOutResult( string strParam ) {
		if( net != null )
			net.Disconnect();
	}

	public void GooglePlusRevokeResult( string strParam ) {
		if( net != null )
			net.Disconnect();
		Application.Quit();
	}

	/// <summary>
	/// Expects at least three newline-separated fields: the id, the display name and the picture
	/// URL. It then queues CONNECT.
	/// </summary>
	public void GooglePlusUpdateMyInfo( string strParam ) {
		string[] item = strParam.Split( "\n"[0] );
		bGooglePlus = true;
		my.UUID = item[0];
		myOrgName = item[1];
		my.URL = item[2];
		MainJob.Enqueue( JOB.CONNECT );
	}

	public void GooglePlusAddProfile( string strParam ) {
		string[] item = strParam.Split( "\n"[0] );
		LoadPicture( item[2] );
	}
	
	private string getPictureURL() {
		return "http://images.example/band/images/metal_band_" + Random.Range( 0, 10 ) + ".jpg?v=2";
	}

	/// <summary>
	/// SNSLoginResult later calls cb with null on success or with "Canceled".
	/// </summary>
	public void MakeSNSConnect( bool bLogIn, OnError cb ) {
        resultConnection = cb;
		DoSNS( bLogIn ? SNS_ACTION.SnsLogin : SNS_ACTION.SnsLogout );
    }
	
	/// <summary>
	/// An optional non-empty fourth field replaces the id taken from the first field.
	/// </summary>
	public void SNSLoginResult( string strParam ) {
		if( strParam == null || strParam.Length == 0 ) {
			if( resultConnection != null )
				resultConnection( "Canceled" );
			return;
		}
		string[] item = strParam.Split( "\n"[0] );
		my.UUID = item[0];
		myOrgName = item[1];
		my.URL = item[2];
		if( item.Length > 3 && item[3].Length > 0 )
			my.UUID = item[3];
		if( resultConnection != null ) resultConnection( null );
		MainJob.Enqueue( JOB.CONNECT );
	}
	
	/// <summary>
	/// Only a parameter of "1" with MARKET at 100 or more clears auto-login and the UUID, saves,
	/// and quits. Every other call just hides the wait indicator.
	/// </summary>
	public void SNSLogOut( string strParam ) {
		if( strParam == "1" && MARKET >= 100 )
		{
            csLogIn.bAutoLogin = false;
            my.UUID = string.Empty;
            StoreUserData();
			Application.Quit();
		}
		theGame.ShowWait( false );
	}
	
	public void SNSGoodBye( string strParam ) {
		SNSLogOut( strParam );
	}
	
    /// <summary>
    /// Scene 1 gives the title, scene 10 the message, and scene 11 the button labels, split on '/'
    /// or newlines. The component is disabled, which stops Update and all job dispatch, until
    /// doCommand enables it again.
    /// </summary>
    private void CreateServerDialog( csTextFile asp ) {
        string title = string.Empty;
        string message = string.Empty;
        if (asp.readScene(1)) {
            title = asp.readWholeSceneText();
        }
        if (asp.readScene(10)) {
            message = asp.readWholeSceneText();
        }
        asp.readScene(11);
        string[] strCommands = asp.readWholeSceneText().Trim().Split("/\n".ToCharArray());
		
        this.enabled = false;
        csTopmostDialog.Create( this, Vector3.zero, title, message, strCommands, delegate( int idButton ) {
            doCommand( asp, idButton );
            return false;
        });
    }

    /// <summary>
    /// The pressed button index selects an integer argument from the scene the reader was left on.
    /// 777 starts a game update, 888 does nothing, and -1 quits. The component is enabled again in
    /// every case.
    /// </summary>
    private void doCommand( csTextFile asp, int idButton ) {
        int nCommand = asp.getIntArg(idButton);
        switch (nCommand) {
			case 777: UpdateGame(); break;
			case 888: break;
			case -1: Application.Quit(); break;
        }
        this.enabled = true;
    }

	/// <summary>
	/// -999 quits. 998 resets the saved user data and goes back one scene. 999 only goes back one
	/// scene. It returns false in every case.
	/// </summary>
	public static bool OnEventResult( int nResult, csTextFile src ) {
        switch (nResult) {
        case -999:
            Application.Quit();
            return false;
			
		case 998: //Platform Blocked
			resetUserData();
			returnLevel( false );
			return false;
		
        case 999:
			returnLevel( false );
            return false;
        }
        return false;
	}

	/// <summary>
	/// The key comes from argument 0 of scene 1 in every reply.
	/// </summary>
	enum ASP {
		LogIn			= 1,
		Report			= 2,
		UpdateInfo		= 3,
		SRDHK			= 4,
		Item			= 5,
		ListResult		= 6,
		Invite			= 7,
		Location		= 108,
		Mission			= 9,
		GooglePurchase	= 10,
		RedeemCodeResult= 11,
		AreaInfo		= 12,
		
		Error			= 117,
        Version         = 777,
		Delete			= 999,
	}

	/// <summary>
	/// Replies without scene 1 are ignored. A one-shot callback is cleared before it is called, so
	/// it can register a new handler for a follow-up request.
	/// </summary>
	private void Parse( csTextFile src ) {
		if( !src.readScene( 1 ) ) return;
		ASP nKey = (ASP) src.getIntArg( 0 );
		switch( nKey ) {
		case ASP.LogIn: // 초기 정보.
			parseLogIn( src );
			// Clearing the queue ends the HANDSHAKING loop, and the zero delay lets
			// AFTER_HANDSHAKE run on the next frame.
			tmJobBlock = 0.0f;
			MainJob.Clear();
			MainJob.Enqueue( JOB.AFTER_HANDSHAKE );
			break;
		case ASP.Report: // New Avatar을 받아오는 용도.
			parseReport( src );
			break;
		case ASP.UpdateInfo: // new 이름, 아바타, 승, 패.
			parseInfo( src );
			break;
		case ASP.SRDHK: // new 계급, 작전 포인트.
			parseSRDHK( src );
			break;
		case ASP.Item: 
			parseItem( src );
			break;
		case ASP.ListResult:
			if( parseGeneralResult != null ) {
				OnParseASP cb = parseGeneralResult;
				parseGeneralResult = null;
				cb( src );
			}
			break;
		case ASP.GooglePurchase:
			parseGooglePurchase( src );
			break;

		case ASP.Delete:
			if( resultDelete != null ) resultDelete();
			break;
		case ASP.Invite:
			parseInvite( src );
			break;
		
		case ASP.Mission:
			if( resultMission != null ) {
				OnParseASP mission = resultMission;
				resultMission = null;
				mission( src );
			}
			break;
		case ASP.Error:
			// The wait indicator is hidden first so that the server dialog can be used.
			ShowWait( false );
			CreateServerDialog( src );
			break;
		case ASP.Location:
			break;
		case ASP.RedeemCodeResult:
			if( resultRedeem != null ) {
				OnParseASP cb = resultRedeem;
				resultRedeem = null;
				cb( src );
			}
			break;
		case ASP.AreaInfo:
			if( resultArea != null ) {
				OnParseASP cb = resultArea;
				resultArea = null;
				cb( src );
			}
			break;
		default:
			Debug.LogError( "Unknown Scene Key" + nKey );
			break;
		}
	}

    /// <summary>
    /// Set to 1 on each HANDSHAKING pass, and to 0 when the disconnect started by Reconnect
    /// completes.
    /// </summary>
    public static int nNextLoginType = 1;

	/// <summary>
	/// With notifications on, it subscribes to the server version topic and to the player's own
	/// team topic, and unsubscribes the other team; idTeam 0 means Blue, any other value means Red.
	/// With notifications off, all three topics are unsubscribed.
	/// </summary>
	public void UpdateFMSTopic() {
		if( bAllowNotification ) {
			SubscribeFMSTopic( svn, true );
			SubscribeFMSTopic( (my.idTeam == 0) ? "Blue" : "Red", true );
			SubscribeFMSTopic( (my.idTeam == 0) ? "Red" : "Blue", false );
		}else {
			SubscribeFMSTopic( svn, false );
			SubscribeFMSTopic( "Blue", false );
			SubscribeFMSTopic( "Red", false );
		}
	}

	/// <summary>
	/// Reads counters and the server version from scene 1, then the name, location and 14 player
	/// values from scene 2. Ranks come from an optional scene 32. Without scene 2 it returns early
	/// and nDirty is not incremented.
	/// </summary>
	private void parseLogIn( csTextFile src ) {
		nRevision = src.getIntArg( 2 );
		nOldMail = src.getIntArg( 3 );
		nNewMail = src.getIntArg( 4 );
		svn = src.readNextLine();
		
		if( !src.readScene( 2 ) ) return;
		my.Name = src.readNextLine();
		my.LOC = src.readNextLine();
		my.RID = src.getIntArg( 0 );
		my.Exp = src.getIntArg( 1 );
		my.Avatar = src.getIntArg( 2 );
		my.flag = src.getIntArg( 3 );
		my.Win = src.getIntArg( 4 );
		my.Lose = src.getIntArg( 5 );
		nStar = src.getIntArg( 6 );
		my.Purchased = src.getIntArg( 7 );
		// Kept at 1 or more, so a reply of 0 still sets bit 0.
		fResearched = Mathf.Max( 1, src.getIntArg( 8 ) );
		fLeftTimeNextTurn = src.getIntArg( 9 );
		my.Gadget = src.getIntArg( 10 );
		my.UsedStar = src.getIntArg(11);
		my.Gold = src.getIntArg( 12 );
		my.idTeam = src.getIntArg( 13 );
		
		// Called after idTeam is set, because the topic choice depends on it.
		UpdateFMSTopic();
		if( src.readScene( 32 ) ) {
			my.nRank = src.getIntArg( 0 );
			my.nLastRank = src.getIntArg( 1 );
		}

		nDirty ++;
	}
	
	private void parseReport( csTextFile src ) {
		if( src.readScene( 2 ) ) {
			my.RID = src.getIntArg( 0 );
			my.Exp = src.getIntArg( 1 );
			my.Avatar = src.getIntArg( 2 );
			csItemHelper.SetNewAvatar( my.Avatar );
			my.flag = src.getIntArg( 3 );
			my.Win = src.getIntArg( 4 );
			my.Lose = src.getIntArg( 5 );
		}
	}
	
	/// <summary>
	/// The scene-1 fields are always applied. Without scene 2 the method stops before nDirty and
	/// the callback. Cases 1, 8 and 9 match the Type values sent by UpdateName, ChangeAvatar and
	/// UpdateBonus.
	/// </summary>
	private void parseInfo( csTextFile src ) {
		int cmd = src.getIntArg( 1 );
		my.Purchased = src.getIntArg(3);
		nStar = src.getIntArg(4);
		fLeftTimeNextTurn = src.getIntArg(5);
		my.UsedStar = src.getIntArg(6);

		if( !src.readScene( 2 ) ) return;
		long param = src.getLongArg( 0 );
		switch( cmd ) {
		case 1:
			my.Name = src.readNextLine();
			break;
		case 8:
			my.Avatar = (int) param;
			my.strSpec = src.readWholeSceneText().Trim();
			csItemHelper.SetNewAvatar( (int) param );
			break;
		case 9:
		case 10:
			if( src.readScene( 9 ) ) {
				my.Gold = src.getIntArg( 0 );
				my.Exp = src.getIntArg( 1 );
			}
			break;
		case 13:
			fResearched = (int) param;
			break;
		default:
			if( src.readScene( 9 ) ) {
				my.Gold = src.getIntArg( 0 );
			}
			if( src.readScene( 7 ) ) {
				my.Gadget = src.getIntArg( 0 );
			}
			break;
		}
		nDirty ++;
		if( resultInfo != null ) {
			OnInfoUpdated cb = resultInfo;
			// The long parameter is cast to int for the callback.
			resultInfo( (int) param );
			// The handler is cleared only if the callback did not register a new one, which it
			// does by issuing another request.
			if( cb == resultInfo )
				resultInfo = null;
		}
	}
	
	/// <summary>
	/// Applies rank and the unsigned SRDHK only when scene 11 is present, then passes the value to
	/// resultSRDHK.
	/// </summary>
	public void parseSRDHK( csTextFile src ) {
		if( src.readScene( 11 ) ) {
			my.nRank = src.getIntArg( 0 );
			my.nLastRank = src.getIntArg( 1 );
			my.SRDHK = (uint) src.getIntArg( 2 );
			if( resultSRDHK != null )
				resultSRDHK( my.SRDHK );
			nDirty ++;
		}
	}
	
	/// <summary>
	/// Hides the top modal and offers the shop. Button 0 opens the shop on tab 0 for this resource
	/// or tab 1 for gold, reusing an open shop. Cancel shows the hidden modal again.
	/// </summary>
	public void OnShortageOfResource( bool bElroRo = true ) {
		ShowWait(false);
		GameObject old = csDialog.HideLastModal();
		csDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_NOTIFY), csText.get((bElroRo ? csText.Type.SHORT_OF_ELRORO : csText.Type.SHORT_OF_GOLD)), new string[] { csText.get(csText.Type.INAPP_PURCHASE), csText.get(csText.Type.CANCEL) }, (int idButton) => {
			RunOnUIThread(delegate() {
				if (idButton == 0) {
					if (csItemShopDialog.theInstance)
						csItemShopDialog.theInstance.Tab2Group(bElroRo ? 0 : 1);
					else {
						csItemShopDialog dlg = csItemShopDialog.Create(null);
						dlg.defaultTab = bElroRo ? 0 : 1;
					}
				}else if (old != null)
					old.SetActive(true);
			});
			return false;
		});
	}
	
	/// <summary>
	/// rslt is argument 1 of scene 1. A negative result with scene 8 or scene 9 present shows the
	/// shortage dialog and returns before the callback, so a pending resultPurchase stays
	/// registered.
	/// </summary>
	public void parseItem( csTextFile src ) {
		int rslt = src.getIntArg(1);
		if( src.readScene( 8 ) ) {
			if( rslt < 0 ) {
				OnShortageOfResource( true );
				return;
			}
			my.Purchased = src.getIntArg( 0 );
			nDirty ++;
		}
		if( src.readScene( 9 ) ) {
			if( rslt < 0 ) {
				OnShortageOfResource( false );
                return;
			}
			my.Gold = src.getIntArg( 0 );
			nDirty ++;
		}
		if( src.readScene( 7 ) ) {
			my.Gadget = src.getIntArg( 0 );
			nDirty ++;
		}
		if( src.readScene( 6 ) ) {
			fResearched = src.getIntArg( 0 );
			nDirty ++;
		}
		// Each sub-scene is one bought item. Types 0 to 4 also take their remaining text as
		// localized info. Ads are disabled whenever item 1004 is among the bought items.
		if( src.readScene( 100 ) ) {
			while( src.readNextScene() ) {
				int type = src.getIntArg( 0 );
				int id = src.getIntArg( 1 );
				int param = src.getIntArg( 2 );
				ShopItem newItem = csItemHelper.AddBoughtItem( new ShopItem( type, id, param, false, src.getLongArg( 3 ) ) );
				if( type >= 0 && type < 5 )
					newItem.lsInfo = csLocaleString.Make( src.readWholeSceneText().Trim() );
			}
			bAdDisabled = csItemHelper.GetItem(1004) != null;
		}
		if( src.readScene( 101 ) ) {
			// The catalog is only filled while new sellings are pending. A fixed watch-ads entry
			// is added first, then one entry per sub-scene.
			if( csItemHelper.NewSellings( false ) ) {
				csItemHelper.AddInfo( new ShopItem( 7099, 0, 0, 1, true, csLocaleString.Make("|+50 G"), csLocaleString.Make("en|Watch Ads/ko|동영상 광고"), string.Empty, 0, 0 ) );
				while( src.readNextScene() ) {
					csItemHelper.AddInfo( new ShopItem(
						src.getIntArg( 0 ), // type
						src.getIntArg( 1 ), // id
						src.getIntArg( 2 ), // param
						0,
						src.getIntArg( 3) == 1, // _enable
						csLocaleString.Make( src.readNextLine() ), csLocaleString.Make( src.readNextLine() ), // name, desc,
						src.readNextLine(), // SKUid
						src.getIntArg( 4 ), // need token.
						0 // _buyDate
					) );
				}
			}
		}
		if( src.readScene( 103 ) ) {
			while( src.readNextScene() ) {
				csItemHelper.AddBoughtItem( new ShopItem( src.getIntArg( 0 ), src.getIntArg( 1 ), 0, true, 0 ) );
			}
		}
		nDirty ++;
		if( resultPurchase != null ) {
			OnPurchseResult cb = resultPurchase;
			resultPurchase( rslt );
			if( cb == resultPurchase )
				resultPurchase = null;
		}
	}
	
	/// <summary>
	/// A positive result becomes the new purchased total, and the callback receives the raw result
	/// either way.
	/// </summary>
	private void parseGooglePurchase( csTextFile src ) {
		int rslt = src.getIntArg( 1 );
		if( rslt > 0 ) {
			my.Purchased = rslt;
			nDirty ++;
		}
		if( resultInApp != null ) {
			OnInAppResult cb = resultInApp;
			resultInApp( rslt );
			if( cb == resultInApp )
				resultInApp = null;
		}
	}
	
	/// <summary>
	/// The name line is only read when the result is positive, so the callback gets an empty string
	/// otherwise. The handler is not cleared.
	/// </summary>
	private void parseInvite( csTextFile src ) {
		int rslt = src.getIntArg( 1 );
		string name = string.Empty;
		if( rslt > 0 ) {
			name = src.readNextLine();
		}
		if( resultInvite != null )
			resultInvite( name );
	}
	
	/// <summary>
	/// Enters room -888 before the base purchase flow runs.
	/// </summary>
	public override void MakeMoney( int nItemType ) {
		net.EnterRoom( -888 );
		base.MakeMoney( nItemType );
	}
	
	/// <summary>
	/// The fields are separated by the backspace character: field 0 is the JSON, 1 the item id, and
	/// 2 the signature. A negative id is ignored. After the server answers, the item counts are
	/// refreshed and ads disabled.
	/// </summary>
	public void GoogleInAppResult( string strComposition ) {
		string[] item = strComposition.Split( '\x0008' );
		int idItem = int.Parse( item[ 1 ] );
		if( idItem >= 0 ) {
			GoogleUpdatePurchased( idItem, item[ 0 ], item[ 2 ], delegate(int result) {
				RequestItemLeft();
				csGameHelper.DisableAd();
			});
		}
	}
	
	/// <summary>
	/// Enters room 0, then uses the parameter as a row of InAppParam.
	/// </summary>
	private void FacebookPaySuccess( string strReturn ) {
		net.EnterRoom( 0 );
		int nParam = int.Parse( strReturn );
		if( nParam >= 0 ) {
			UpdatePurchased( InAppParam[ nParam, 1 ], InAppParam[ nParam, 0 ] );
			RequestItemLeft();
			csGameHelper.DisableAd();
		}
	}
	
	/// <summary>
	/// Only bonus 0 is handled, granting 50 gold through UpdateBonus. The wait indicator stays
	/// until that reply reaches resultInfo; other values return without a request.
	/// </summary>
	public void EarnReward( string strBonus ) {
		int bonus = int.Parse( strBonus );
		int gold = 0;
		switch( bonus ) {
		case 0: // Interstitial
			gold = 50;
			break;
		default:
			return;
		}
		theGame.ShowWait(true);
		UpdateBonus( gold, 0, delegate(int nValue) {
			theGame.ShowWait(false);
		});
	}

	private void TapJoyResult( string strReturn ) {
	}
	
	/// <summary>
	/// Adds the points locally right away and reports them with a price of 0.
	/// </summary>
	private void TapJoyEarn( string strReturn ) {
		int tapPoint = int.Parse( strReturn );
		my.Purchased += tapPoint;
		UpdatePurchased( tapPoint, 0 );
		csMobileHelper.ShowAnimation("_UI", "InApps", false);
	}

	public void OnInvited( string strParam ) {
	}
	
	/// <summary>
	/// Locked because several attempts can finish close together. A success is adopted if nothing
	/// is held yet; a success after another one was adopted is discarded. For example, with three
	/// servers tried, the first two failures leave nConnectTry at 2 and then 1 and are discarded,
	/// and the third failure brings it to 0 and leads to CONNECT_FAIL.
	/// </summary>
	public void OnConnected( csNetwork connection, bool bConnected ) {
		lock( this ) {
			tmJobBlock = 0.0f;
			nConnectTry --;
			if( bConnected ) {
				if( net == null ) {
					net = connection;
					csNetEventHelper.net = net;
					net.cbNotification = OnNotification;
					net.cbSystemNotify = OnSystemNotify;
					resultConnection = null;
				}else if( net != connection ) {
					connection.DelayedDisconnect( 0.0f );
					return;
				}
				MainJob.Enqueue( JOB.HANDSHAKE );
			}else {
				if( ( net == null && nConnectTry > 0 ) || ( net != null && net != connection ) ) {
					connection.DelayedDisconnect( 0.0f );
					return;
				}
				if( net == null ) {
					// Resetting to -1 makes the next CONNECT try every server. The CONNECT_FAIL
					// dialog then appears one second later.
					preferServer = -1;
					StoreUserData();
					MainJob.Clear();
					MainJob.Enqueue( JOB.IDLE_1SEC );
					MainJob.Enqueue( JOB.CONNECT_FAIL );
					return;
				}
				// The adopted connection itself reported failure, so the game goes back to LogIn.
				MainJob.Enqueue( JOB.RELOGIN );
			}
		}
	}
	
	/// <summary>
	/// Entering room 0 queues CLEAR, which empties MainJob when it is dispatched.
	/// </summary>
	public void OnEnterRoom( int nRoomID ) {
		switch( nRoomID ) {
		case 0:
			MainJob.Enqueue( JOB.CLEAR );
			break;
		}
	}

	public static void OnSystemNotify( csNetwork.typeNotify msg ) {
		switch( msg.nNotifyType ) {
		// A value of 0 or less disconnects. Exactly 60 shows the exit message for 60 seconds.
		// Other values show the server-down text formatted with nParam1/60 (300 gives 5) for 3
		// seconds.
		case 1:
			if( msg.nParam1 <= 0 )
				net.Disconnect();
			else if( msg.nParam1 == 60 )
				ShortMsgQue.Enqueue( new SystemNotifyMessage( csText.get( csText.Type.EXIT_GAME ) + "\n{0}", 60, true ) );
			else
				ShortMsgQue.Enqueue( new SystemNotifyMessage( string.Format( csText.get( csText.Type.SERVER_DOWN ), msg.nParam1 / 60 ), 3, false ) );
			break;
		}
	}

	public static void OnNotification( string strMessage, float tAlive = 5 ) {
		ShortMsgQue.Enqueue( new SystemNotifyMessage( strMessage, tAlive, false ) );
	}

	/// <summary>
	/// Only queues the reply, so Parse always runs inside Update.
	/// </summary>
	public void OnNetwork_AckURL( csTextFile src ) {
		netASP.Enqueue( src );
	}

	public void OnArenaListener( int idFrom, byte type, byte[] src ) {
		netEvent.Enqueue( new csNetwork.typeSerialized( idFrom, type, src ) );
	}

	/// <summary>
	/// Only type 0 packets are treated as news. They are parsed on the UI thread.
	/// </summary>
	public void OnNewsListener( int idFrom, byte type, byte[] src ) {
		if( type != 0 )
			return;
		RunOnUIThread( delegate() {
			ParseNews( src, idFrom );
		});
	}

	/// <summary>
	/// Channel -2 is the blue channel and -3 the other one.
	/// </summary>
	public void SendNews( bool bBlueChannel, int nColor, string strChat, bool bEcho = false ) {
		net.Talk( bBlueChannel ? -2 : -3, nColor, 0, UTF8Encoding.UTF8.GetBytes( strChat ), bEcho );
	}

	/// <summary>
	/// The payload is '/'-separated. Field 0 is a csText.Type number whose text is the format
	/// string, and all fields are the arguments, so {0} is the type itself and {1} the first value.
	/// The colour is unpacked from 0xRRGGBB; for example, 0xFF8000 gives (255,128,0).
	/// </summary>
	public void ParseNews( byte[] raw, int nColor ) {
		if( csCommandCenter.theCC == null )
			return;
		string[] news = UTF8Encoding.UTF8.GetString( raw ).Split("/"[0]);
		StringBuilder sb = new StringBuilder(100);
		sb.AppendFormat(csText.get((csText.Type)int.Parse(news[0])), news);
		csCommandCenter.theCC.news.AddText(sb.ToString(), new Color32((byte)(nColor >> 16 & 0xff), (byte)(nColor >> 8 & 0xff), (byte)(nColor & 0xff), 255), 60);
	}

	public void GoogleUpdatePurchased( int n, string json, string sig, OnInAppResult cb = null ) {
		resultInApp = cb;
		net.ReqURL( "Google_Purchase.asp?Type=" + n + "&JSON=" + csTextFile.StringToBase64URLSafe( json ) + "&SIG=" + csTextFile.StringToBase64URLSafe( sig ) + "&TM=" + MARKET, OnNetwork_AckURL );
	}

	/// <summary>
	/// The reply with key 999 calls resultDelete.
	/// </summary>
	public void Unsubscribe( OnJobDone cb ) {
		resultDelete = cb;
		net.ReqURL( "ACC_Delete.asp?UDID=" + my.UUID, OnNetwork_AckURL );
	}

	public void UpdateName( string newName, OnInfoUpdated cb ) {
        resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=1&Param=" + csTextFile.StringToBase64URLSafe( newName ), OnNetwork_AckURL );
	}

	/// <summary>
	/// Sends no callback, but the reply still goes through parseInfo with any pending resultInfo.
	/// </summary>
	public void UpdatePurchased( int n, int nPrice ) {
		net.ReqURL( "INFO_Update.asp?Type=4&Param=" + n + "&Price=" + nPrice + "&MARKET=" + MARKET, OnNetwork_AckURL );
	}
	
	public void ChangeAvatar( int nAvatar, OnInfoUpdated cb = null ) {
		resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=8" + "&Param=" + nAvatar, OnNetwork_AckURL );
	}

	public void UpdateBonus( int nGold, int nMS, OnInfoUpdated cb = null ) {
		resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=9" + "&Price=" + nGold + "&MS=" + nMS, OnNetwork_AckURL );
	}
	
	public void ChangeTeam( int idNewTeam, OnInfoUpdated cb = null ) {
		resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=17&Param=" + idNewTeam, OnNetwork_AckURL );
	}

	public void Sell10GadgetAsMS( int nRate, OnInfoUpdated cb = null ) {
		resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=18&Param=" + nRate, OnNetwork_AckURL );
	}

	public void ChangeFlag( int idItem, OnInfoUpdated cb = null ) {
		resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=19&Param=" + idItem, OnNetwork_AckURL );
	}
	
	public void UseGold( int nPrice, OnInfoUpdated cb = null ) {
		resultInfo = cb;
		net.ReqURL( "INFO_Update.asp?Type=20&Param=" + nPrice, OnNetwork_AckURL );
	}

	/// <summary>
	/// These item requests share resultPurchase, which parseItem calls with the result code.
	/// </summary>
	public void RequestItemLeft( OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=0", OnNetwork_AckURL );
	}

	/// <summary>
	/// Leaves resultPurchase untouched, so a pending purchase handler is kept.
	/// </summary>
	public void RequestItemInfos() {
		net.ReqURL( "MC2_ITEM_Update.asp?W=-1", OnNetwork_AckURL );
	}
	
	public void RequestItemPurchaseWithToken( int idItem, OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=1&C=" + idItem, OnNetwork_AckURL );
	}
	
	public void RequestItemPurchaseWithGold( int idItem, OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=3&C=" + idItem, OnNetwork_AckURL );
	}
	
	public void RequestConsumeEtcItem( int idItem, int p0, OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=2&P=" + p0 + "&C=" + idItem, OnNetwork_AckURL );
	}
	
	public void RequestSpecUpdate( int idItem, string strSpec, int nReqGold, OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=4&P=" + nReqGold + "&C=" + idItem + "&SPEC=" + csTextFile.StringToBase64URLSafe( strSpec ), OnNetwork_AckURL );
	}
	
	public void RequestXtraUpdate( int idItem, int nAvatar, OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=5&C=" + idItem + "&P=" + nAvatar, OnNetwork_AckURL );
	} 
	
	public void RequestRepair( int idItem, int nReqToken, OnPurchseResult cb = null ) {
		resultPurchase = cb;
		net.ReqURL( "MC2_ITEM_Update.asp?W=6&C=" + idItem + "&P=" + nReqToken, OnNetwork_AckURL );
	}
	
	public void RequestResearch( bool bElroRo, int idMech, int nOrder, OnPurchseResult cb ) {
		resultPurchase = cb;
		// W is 8 when bElroRo is true and 7 otherwise.
		net.ReqURL( "MC2_ITEM_Update.asp?W=" + ( bElroRo ? 8 : 7 ) + "&C=" + idMech + "&P=" + nOrder, OnNetwork_AckURL );
	}
	
	/// <summary>
	/// Ranking and mail requests share parseGeneralResult, so only the latest one gets the reply.
	/// </summary>
	public void RequestRanking( int nStart, int nLen, OnParseASP cb ) {
		parseGeneralResult = cb;
		net.ReqURL( "MC2_Rank_Result.asp?S=" + nStart + "&L=" + nLen, OnNetwork_AckURL );
	}
	
	public void Invite( int target, string title, string msg, OnInviteResult cb = null ) {
		resultInvite = cb;
		// Sends the current room and connection id along with the invite.
		net.ReqURL( "SEND_Invite.asp?tid=" + target + "&r=" + net.nRoomID + "&s=" + net.idConnection +
			"&title=" + csTextFile.StringToBase64URLSafe( title ) + "&msg=" + csTextFile.StringToBase64URLSafe( msg ), OnNetwork_AckURL );
	}
	
	public void UpdateLocation( Location nLoc ) {
		net.ReqURL( "LOC_Update.asp?LOC=" + (int) nLoc, OnNetwork_AckURL );
	}

	public void RequestMailList( OnParseASP cb ) {
		parseGeneralResult = cb;
		net.ReqURL( "MC2_Mail_List.asp", OnNetwork_AckURL );
	}
	public void RequestSentMailList( OnParseASP cb ) {
		parseGeneralResult = cb;
		net.ReqURL( "MC2_Mail_List.asp?AC=5", OnNetwork_AckURL );
	}
	public void RequestMailDelete( int idMail, OnParseASP cb ) {
		parseGeneralResult = cb;
		net.ReqURL( "MC2_Mail_List.asp?AC=3&P=" + idMail, OnNetwork_AckURL );
	}

	public void RequestMailRead( int idMail, OnParseASP cb ) {
		parseGeneralResult = cb;
		net.ReqURL( "MC2_Mail_List.asp?AC=2&P=" + idMail, OnNetwork_AckURL );
	}

	public void RequestMailWrite( string strTarget, string strMessage, OnParseASP cb ) {
		parseGeneralResult = cb;
		net.ReqURL( "MC2_Mail_List.asp?AC=4&TO=" + csTextFile.StringToBase64URLSafe( strTarget ) + "&MSG=" + csTextFile.StringToBase64URLSafe( strMessage ), OnNetwork_AckURL );
	}
	
	public void OnNewMail( string strMsg ) {
		nDirty ++;
		nNewMail ++;
	}

	/// <summary>
	/// Each mech has six bits starting at idMech*6. For example, idMech 2 and nOrder 3 test bit 15.
	/// </summary>
	public static bool IsResearched( int idMech, int nOrder ) {
		return ( fResearched & ( 1 << ( idMech * 6 + nOrder ) ) ) != 0;
	}
	
	public static void EnableSkill( int idMech, int nOrder ) {
		// The shift is masked to 0–31. For example, idMech 1 and nOrder 2 set bit 8.
		fResearched |= ( 1 << ( ( idMech * 6 + nOrder ) & 31 ) );
	}
	
	public void RequestRedeemBonus( string strRedeemCode, OnParseASP cb ) {
		resultRedeem = cb;
		net.ReqURL( "ACC_BonusResult.asp?RC=" + csTextFile.StringToBase64URLSafe( strRedeemCode ), OnNetwork_AckURL );
	}

	/// <summary>
	/// Does nothing while disconnected, and cb is not stored then, so it is never called. A null cb
	/// also clears any pending area handler.
	/// </summary>
	public void RequestAreaInfo( int id, OnParseASP cb ) {
		if( net == null || !net.isConnected())
			return;
		resultArea = cb;
		net.ReqURL( "Area_Update.asp?T=0&P=" + id, OnNetwork_AckURL ); 
	}	
	
	public void RequestAreaInfos( OnParseASP cb ) {
		if( net == null || !net.isConnected())
			return;
		resultArea = cb;
		net.ReqURL( "Area_Update.asp?T=100", OnNetwork_AckURL );
	}
	
	public void RequestAreaOwnerChanged( int id, int newTeam, OnParseASP cb = null ) {
		if( net == null || !net.isConnected())
			return;
		resultArea = cb;
		net.ReqURL( "Area_Update.asp?T=1&P=" + id + "&P1=" + newTeam, OnNetwork_AckURL );
	}
	
	/// <summary>
	/// Sends the request without a callback.
	/// </summary>
	public void RequestAreaSafeReturnEarn( int idReceiver, int nGold, int nExp, int nGadget ) {
		if( net == null || !net.isConnected())
			return;
		net.ReqURL( "Area_Update.asp?T=2&P=" + idReceiver + "&P1=" + nGold + "&P2=" + nExp + "&P3=" + nGadget, OnNetwork_AckURL );
	}
	
	public void RequestAreaUpdateDamage( int id, int unitType, int nDamage, int byRID = 0 ) {
		if( net == null || !net.isConnected())
			return;
		net.ReqURL( "Area_Update.asp?T=4&P=" + id + "&P1=" + unitType + "&P2=" + nDamage + "&P3=" + byRID, OnNetwork_AckURL );
	}
	
	public void RequestAreaArmyUpdate( int idMap, int nRed, int nBlue ) {
		if( net == null || !net.isConnected())
			return;
		net.ReqURL( "Area_Update.asp?T=101&P=" + idMap + "&P1=" + nRed + "&P2=" + nBlue, OnNetwork_AckURL );
	}
	
	public void SendEMail( string addr, string strSubject, string strBody ) {
		Application.OpenURL( "mailto:" + addr + "?subject=" + EscapeURL( strSubject ) + "&body=" + EscapeURL( strBody ) );
	}
	
	private string EscapeURL( string url ) {
		return WWW.EscapeURL( url ).Replace("+","%20");
	}
	
	public void SimpleNotify( string strTitle = "", string strMessage = "", csDialog.OnDialogResult cb = null ) {
		csDialog.Create( null, Vector3.zero, strTitle, strMessage, csText.get( csText.Type.OK ), cb );
	}
	
	/// <summary>
	/// Started by name, so the coroutine method must keep the name _ShareScreenShot.
	/// </summary>
	public void ShareScreenShot() {
		StartCoroutine("_ShareScreenShot");
	}
	
	public IEnumerator _ShareScreenShot() {
		Texture2D tex = new Texture2D(Screen.width, Screen.height);
		
		// Waits for the end of the frame so that ReadPixels captures the fully rendered frame.
		yield return new WaitForEndOfFrame();
		tex.ReadPixels(new Rect(0,0,Screen.width,Screen.height),0,0);
		tex.Apply();
		
		byte[] bytes = tex.EncodeToJPG(75);
		Destroy(tex);
		// Each share overwrites the same file in the persistent data folder before it is handed to
		// ShareImage.
		string strImagePath = Application.persistentDataPath + "/ScreenShot.jpg";
		
		System.IO.File.WriteAllBytes( strImagePath, bytes);
		csGameHelper.ShareImage(strImagePath);
	}
}
