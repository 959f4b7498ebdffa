/*
 * Bridges Unity game code to the Android host activity through JNI. Each wrapper checks that the
 * platform is Android, calls a Java method by name on the cached current activity and swallows any
 * exception, so off Android most calls do nothing. Static fields hold app parameters that
 * GetAppParameter fills from the Java side. MARKET gates some calls: 1 skips Chartboost, and 100
 * or more skips the Play Games and ad calls. A synchronized delegate queue lets RunOnUIThread post
 * work that Update runs on the main thread. OpenBrowser stores a callback that OnClosingBrowser
 * later invokes.
 */
using System.Collections;
using UnityEngine;

public class csGameHelper : csMobileHelper {
	public string LANGUAGE = "";

	public csGameHelper() {
		// Empty constructor
	}

	/// <summary>
	/// Defaults to 4 until GetAppParameter reads the real value on Android.
	/// </summary>
	public static int MARKET = 4;
	public delegate void _runOnUIthread();
	public static string VERSION_NAME = "1.08.02";
	public static string VERSION_CODE = "201501270";
	public static string FMS_ID = "";
	public static string REFERRER_RID = "";

	/// <summary>
	/// Wrapped with Queue.Synchronized so RunOnUIThread can enqueue from other threads while Update
	/// dequeues on the main thread.
	/// </summary>
	private static Queue _threads = Queue.Synchronized(new Queue());

	public delegate void OnResult();
	/// <summary>
	/// Only the latest callback is kept; each OpenBrowser call replaces it, with null if none is
	/// given.
	/// </summary>
	private static OnResult OnBrowserClosing = null;

	private static AndroidJavaObject _MainActivity = null;

	/// <summary>
	/// The loop rechecks Count, so a delegate that queues more work has it run in the same frame;
	/// if a delegate throws, the rest wait for the next Update.
	/// </summary>
	public virtual void Update() {
		// UI Thread Proxy
		while (_threads.Count > 0) {
			((_runOnUIthread)_threads.Dequeue())();
		}
	}

	public void RunOnUIThread(_runOnUIthread proc) {
		_threads.Enqueue(proc);
	}

	/// <summary>
	/// Reads UnityPlayer.currentActivity once and reuses it; callers check for Android first,
	/// because the Java class exists only there.
	/// </summary>
	public static AndroidJavaObject MainActivity()
	{
		if (_MainActivity == null)
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			_MainActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		}
		
		return _MainActivity;
	}

	public virtual void ShowChartBoost() {
		// Chartboost
		if (MARKET == 1)
			return;

		// Any Java-side failure is ignored, so the game keeps running without the ad.
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("ShowChartboost");
			}
		} catch {}
	}

	/// <summary>
	/// On failure, values assigned before the throwing call stay set and the later ones keep their
	/// old values. LANGUAGE must be set before csLocale.getDefaultLocale reads it. LANGUAGE and
	/// FMS_ID come from static Java methods.
	/// </summary>
	public virtual void GetAppParameter() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MARKET = MainActivity().Call<int>("getMarket");
				VERSION_NAME = MainActivity().Call<string>("getVersionName");
				VERSION_CODE = MainActivity().Call<string>("getVersionCode");
				LANGUAGE = MainActivity().CallStatic<string>("getLanguage");
				FMS_ID = MainActivity().CallStatic<string>("getFMS_ID");
			}
		} catch {}
	}

	/// <summary>
	/// Returns an empty string off Android or when the call fails.
	/// </summary>
	public string GetReferer() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				return MainActivity().Call<string>("GetMyFriend");
			}
		} catch {}
		return "";
	}

	public void SubscribeFMSTopic(string topic, bool bSubscribe) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().CallStatic("subscribeFMSTopic", topic, bSubscribe);
			}
		} catch {}
	}

	public virtual void UpdateGame() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("UpdateGame");
			}
		} catch {}
	}

	public virtual void TapJoyLink(bool bShowOffer=false) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call(bShowOffer ? "ShowOffer" : "UseTapJoy");
			}
		} catch {}
	}

	public virtual void MeTapsCoinLink() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("UseMeTapsCoin");
			}
		} catch {}
	}

	public virtual void MakeMoney(int nItemType) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("MakeMoney", nItemType);
			}
		} catch {}
	}

	/// <summary>
	/// Returns false only when the Java call throws; off Android it returns true without doing
	/// anything.
	/// </summary>
	public virtual bool OnBackPressed() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("onBackPressed");
			}
		} catch {
			return false;
		}
		return true;
	}

	public static void doVibration(int mili) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().CallStatic("doVibration", mili);
			}
		} catch {}
	}

	public void pasteLink(string udid) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("pasteLink", udid);
			}
		} catch {}
	}

	public enum SNS_ACTION {
		SnsLogin, SnsLogout, SnsGoodbye
	};
	/// <summary>
	/// The enum member name is used as the Java method name, so SnsLogin calls "SnsLogin"; renaming
	/// a member changes the call.
	/// </summary>
	public virtual void DoSNS(SNS_ACTION action) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call(action.ToString());
			}
		} catch {}
	}

	public void SNSPost(string body, string img, string subtitle, string subtext, string url) {
		// Fields are joined with the backspace character, giving five fields in a fixed order.
		string param = body + '\b' + img + '\b' + subtitle + '\b' + subtext + '\b' + url;
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("SnsPostActivity", param);
			}
		} catch {}
	}
	public void SNSInvite(string body, string img, string subtitle, string url) {
		// Subtext is left empty, so the doubled separator keeps the same five-field layout as
		// SNSPost.
		string param = body + '\b' + img + '\b' + subtitle + "\b\b" + url;
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("SnsInviteActivity", param);
			}
		} catch {}
	}

	// Google+
	public virtual void GooglePlusSignIn() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("GooglePlusSignIn");
			}
		} catch {}
	}
	public virtual void GooglePlusSignOut() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("GooglePlusSignOut");
			}
		} catch {}
	}

	public virtual void GooglePlusRevoke() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("GooglePlusRevoke");
			}
		} catch {}
	}

	/// <summary>
	/// The callback is stored before the try, so it is set even if opening fails. Off Android the
	/// URL opens through Application.OpenURL, and rc is ignored.
	/// </summary>
	public static void OpenBrowser(string url, Rect rc, OnResult cb=null) {
		OnBrowserClosing = cb;
		try {
			if( Application.platform == RuntimePlatform.Android ) {			
				MainActivity().Call("OpenWebWindow", url, (int)rc.x, (int)rc.y, (int)rc.width, (int)rc.height);
			}
			else
				Application.OpenURL(url);
		} catch {}
	}

	public static void OpenBBS(int GID, int Sub, int RID, string strName, string strLocale) {
		string url = "https://bbs.example/MobileBBS/Login.asp?param=";
		// The first separator is a string, so GID + "\b" becomes string concatenation and each
		// later char is appended to text rather than added to the int.
		string param = GID + "\b" + Sub + '\b' + RID + '\b' + strName + '\b' + strLocale;
		// The window is inset 5% on each side; an 800x480 screen gives Rect(40, 24, 720, 432).
		OpenBrowser(url + csTextFile.StringToBase64URLSafe(param), new Rect(Screen.width * 0.05f, Screen.height * 0.05f, Screen.width * 0.9f, Screen.height * 0.9f));
	}

	/// <summary>
	/// The callback is not cleared after it runs, so it fires again on each close until OpenBrowser
	/// replaces it.
	/// </summary>
	public virtual void OnClosingBrowser() {
		if (OnBrowserClosing != null)
			OnBrowserClosing();
	}

	public static void Restart() {
		try {
			if( Application.platform == RuntimePlatform.Android ) {		
				MainActivity().Call("Restart");
			}
		} catch {}
	}

	public static void EnableNotification(bool bEnable) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("EnableNotification", bEnable);
			}
		} catch {}
	}

	public void BlockAlarmPopup(bool bBlock) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				// Sets a static Java field rather than calling a method.
				MainActivity().SetStatic("bBlockAlarmPopup", bBlock);
			}
		} catch {}
	}

	// Google PlayGameService

	public static void ShowAchievements () {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("ShowAchievements");
			}
		} catch {}
	}

	public static void ShareImage(string strURL) {
		try {
			if( Application.platform == RuntimePlatform.Android ) {
				MainActivity().Call("ShareImage", strURL);
			}
		} catch {}
	}

	public static void UnlockAchievement(string strID) {
		try {
			// Play Games calls run only when MARKET is below 100.
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("UnlockAchievement", strID);
			}
		} catch {}
	}
	
	public static void IncrementAchievement(string strID, int nIncrementBy) {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("IncrementAchievement", strID, nIncrementBy);
			}
		} catch {}
	}
	
	public static void ShowLeaderBoard(string strID) {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("ShowLeaderboard", strID);
			}
		} catch {}
	}
	
	public static void UpdateLeaderBoard(string strID, long nScore) {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("UpdateLeaderBoard", strID, nScore);
			}
		} catch {}
	}

	// Google AdMob Rewarded Clip
	public static bool IsRewardVideoAvailable() {
		// Returns false off Android, when MARKET is 100 or more, or when the call throws.
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				return MainActivity().Call<bool>("IsRewardVideoAvailable");
			}
		}
		catch {}
		return false;
	}

	public static void ShowRewardVideo() {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("ShowRewardVideo");
			}
		}
		catch {}
	}

	public static void makeupVideoAds() {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("MakeupVideoAds");
			}
		} catch {}
	}

	// Google Admob
	public static void ShowBanner(bool bShow) {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("ShowBanner", bShow);
			}
		} catch {}
	}

	public static void DisableAd() {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("disableAd");
			}
		} catch {}
	}


	public static void ShowFullScreen() {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("ShowFullScreen");
			}
		} catch {}
	}

	public static void PrepareNextInterstitial() {
		try {
			if( Application.platform == RuntimePlatform.Android && MARKET < 100) {
				MainActivity().Call("PrepareNextInterstitial");
			}
		} catch {}
	}
}
