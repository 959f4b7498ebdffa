/*
 * Gives game code static entry points for platform services such as purchases, ads, social
 * sign-in, achievements and leaderboards, alongside P/Invoke declarations bound to "__Internal",
 * the native code linked into the iOS app binary. Most public wrappers do not call their native
 * counterparts: they write a Debug.Log line and return a fixed value, or return at once with an
 * empty body. Native code is reached only through the invitedRoomID, invitedServer and GCM_ID
 * setters and both bBlockAlarmPopup accessors.
 */
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// Every member is static, so callers use XcodeBinding.Member directly without an instance in the
/// scene.
/// </summary>
public class XcodeBinding : MonoBehaviour
{
    /// <summary>
    /// "__Internal" resolves each symbol inside the app executable, so each extern that is called
    /// needs a matching native function with C linkage in the build.
    /// </summary>
    [DllImport ("__Internal")]
    private static extern void _MakeMoney(int nItem);

    [DllImport ("__Internal")]
    private static extern int _getMarket();

    /// <summary>
    /// For string-returning externs, the marshaller copies the returned native char pointer into a
    /// managed string.
    /// </summary>
    [DllImport ("__Internal")]
    private static extern string _getVersionName();

    [DllImport ("__Internal")]
    private static extern string _getVersionCode();

    [DllImport ("__Internal")]
    private static extern string _getLanguage();

    [DllImport ("__Internal")]
    private static extern void _UpdateGame();
    
    [DllImport ("__Internal")]
    private static extern void _ShowChartboost();

    [DllImport ("__Internal")]
    private static extern string _getCountry();

    [DllImport ("__Internal")]
    private static extern string _OnFacebookLoggedIn();

    [DllImport ("__Internal")]
    private static extern void _pasteLink(string uuid);

    [DllImport ("__Internal")]
    private static extern void _doVibration(int mili);

    [DllImport ("__Internal")]
    private static extern void _doSNS(string action);

    [DllImport ("__Internal")]
    private static extern void _SnsInviteActivity(string strParam);

    [DllImport ("__Internal")]
    private static extern int _getInvitedServer();

    [DllImport ("__Internal")]
    private static extern void _setInvitedServer(int n);

    [DllImport ("__Internal")]
    private static extern int _getInvitedRoomID();

    [DllImport ("__Internal")]
    private static extern void _setInvitedRoomID(int n);

    [DllImport ("__Internal")]
    private static extern string _getGCM_ID();

    [DllImport ("__Internal")]
    private static extern void _setGCM_ID(string strGcmID);

    
    [DllImport ("__Internal")]
    private static extern bool _getBlockAlarmPopup();

    [DllImport ("__Internal")]
    private static extern void _setBlockAlarmPopup(bool b);

    [DllImport ("__Internal")]
	private static extern bool _IsRewardVideoAvailable();	// 영상시청이 가능한가

    [DllImport ("__Internal")]
	private static extern void _ShowRewardVideo();

    [DllImport ("__Internal")]
	private static extern void _makeupVideoAds();			// 영상시청을 만든다.

    [DllImport ("__Internal")]
    private static extern void _ShowBanner(bool bShow);

    [DllImport ("__Internal")]
    private static extern void _DisableAd();

    [DllImport ("__Internal")]
    private static extern void _ShowFullScreen();

    [DllImport ("__Internal")]
    private static extern void _PrepareNextInterstitial();

    [DllImport ("__Internal")]
    private static extern void _GooglePlusSignIn();

    [DllImport ("__Internal")]
    private static extern void _GooglePlusSignOut();

    [DllImport ("__Internal")]
    private static extern void _GooglePlusFetchPersonInfo(string ids);

    /// <summary>
    /// The four ints describe the on-screen rectangle for the browser view, given as position and
    /// size.
    /// </summary>
    [DllImport ("__Internal")]
    private static extern void _OpenBrowser(string url, int x, int y, int w, int h);

    [DllImport ("__Internal")]
    private static extern void _ShowAchievements();    

    [DllImport ("__Internal")]
    private static extern void _UnlockAchievement(string strID);    

    [DllImport ("__Internal")]
    private static extern void _IncrementAchievement(string strID, int nIncrementBy);

    [DllImport ("__Internal")]
    private static extern void _ShowLeaderBoard(string strID);    

    /// <summary>
    /// The score goes to native code as a 64-bit value, so scores above int range pass through
    /// unchanged.
    /// </summary>
    [DllImport ("__Internal")]
    private static extern void _UpdateLeaderBoard(string strID, long nScore);

    [DllImport ("__Internal")]
    private static extern void _ShareImage(string strURL);


	//-- wrapper

	public static void UpdateGame( )
	{
        Debug.Log(">>> UpdateGame()");
	}
    
	public static void ShowChartboost()
	{
        Debug.Log(">>> _ShowChartboost()");
	}

	/// <summary>
	/// Returns the constant 4 instead of calling _getMarket, so every caller sees the same market
	/// code.
	/// </summary>
	public static int getMarket() 
	{
        Debug.Log(">>> getMarket()");
        return 4;
	}

	public static string getVersionName() 
	{
        Debug.Log(">>> getVersionName()");
        // Fixed version strings are returned; the native version getters are not consulted.
        return "1.08.02";
	}

	public static string getVersionCode() 
	{
        Debug.Log(">>> getVersionCode()");
        return "2015106016";
	}

	public static string getLanguage() 
	{
        Debug.Log(">>> getLanguage()");        
        // Language and country are fixed to "ko" and "KR" whatever the device settings.
        return "ko";
	}

	public static void MakeMoney(int nItem) 
	{
        Debug.Log(">>> _MakeMoney(" + nItem + ")");
	}

	public static string getCountry() 
	{
        Debug.Log (">>> getCountry()");
        return "KR";
	}

	public static void OnFacebookLoggedIn() 
	{
        Debug.Log(">>> _OnFacebookLoggedIn()");
	}

	public static void pasteLink(string udid) 
	{
        Debug.Log(">>> pasteLink(" + udid + ")");
	}

	/// <summary>
	/// Only a log line is written; the mili duration is neither logged nor used.
	/// </summary>
	public static void doVibration(int mili) 
	{
        Debug.Log(">>> doVibration");
	}

	public static void doSNS(string action)
	{
        Debug.Log(">>> action:" + action);
	}

	public static void SnsInviteActivity(string strParam)
	{
        Debug.Log(">>> SnsInviteActivity:" + strParam);
	}

	/// <summary>
	/// The getter returns 0 without asking native code, while the setter forwards to
	/// _setInvitedRoomID; after setting 42, reading gives 0.
	/// </summary>
	public static int invitedRoomID {
		get {
            return 0;
		}
		set {
			_setInvitedRoomID(value);
		}
	}

	/// <summary>
	/// Same pattern as invitedRoomID: the setter goes to native code, the getter is a constant 0.
	/// </summary>
	public static int invitedServer {
		get {
            return 0;
		}
		set {
			_setInvitedServer(value);
		}
	}

	/// <summary>
	/// Reads give string.Empty; writes are handed to _setGCM_ID.
	/// </summary>
	public static string GCM_ID {
		get {
            return string.Empty;
		}
		set {
			_setGCM_ID(value);
		}
	}
    
	/// <summary>
	/// Unlike the three properties above, both the getter and the setter go through native code, so
	/// a read reflects the native value.
	/// </summary>
	public static bool bBlockAlarmPopup {
		get {
			return _getBlockAlarmPopup();
		}
		set {
            _setBlockAlarmPopup(value);
		}
	}

	/// <summary>
	/// Reports false without calling _IsRewardVideoAvailable.
	/// </summary>
	public static bool IsRewardVideoAvailable()
	{
		return false;
	}

	/// <summary>
	/// This wrapper and every one below it, through ShareImage, has an empty body, so calls have no
	/// effect and their arguments are ignored.
	/// </summary>
	public static void ShowRewardVideo()
	{
	}

	public static void makeupVideoAds()
	{
	}

	public static void ShowBanner(bool bShow)
	{
	}
    
    public static void DisableAd()
    {
    }

    public static void ShowFullScreen()
    {
    }

    public static void PrepareNextInterstitial()
    {
    }

    public static void GooglePlusSignIn()
    {
    }

    public static void GooglePlusSignOut()
    {
    }

    public static void GooglePlusFetchPersonInfo(string ids)
    {
    }

    /// <summary>
    /// The url and rectangle are discarded; _OpenBrowser is not called.
    /// </summary>
    public static void OpenBrowser(string url, int x, int y, int w, int h) {
    }

    public static void ShowAchievements()
    {
    }

    public static void UnlockAchievement(string strID)
    {
    }

    public static void IncrementAchievement(string strID, int nIncrementBy)
    {
    }

    public static void ShowLeaderBoard(string strID)
    {
    }

    /// <summary>
    /// Neither strID nor nScore leaves managed code here.
    /// </summary>
    public static void UpdateLeaderBoard(string strID, long nScore)
    {
    }

    public static void ShareImage(string strURL) 
    {
    }
}
