/*
 * Options dialog and the persistent settings behind it. load reads the sound, vibration and
 * notification flags and four graphics choices from PlayerPrefs, defaulting to the current
 * QualitySettings, and applies the graphics; save writes them all back. Start fills tab titles,
 * toggle states and graphics labels from localized text, and OnClick toggles a flag or steps a
 * graphics choice, then saves. Each graphics choice is stored as an index into a '/'-separated
 * option list in the OPT_GRAPHICS text. A redeem code typed into the input box goes to the server,
 * and the reply can update gold or show a notification.
 */
using UnityEngine;

public class csOptionsDialog : csDialog {
	public csMsText[] tabs;
	public csSimpleTriggerGlow[] triggers;
	public Transform[] tabsRoot;
	public csSimpleTrigger[] toggles;
	public csMsText[] msGraphics;
	public csMsInputBox inputRedeem;
	public int defaultTab = 0;

	protected static string strDialogPrefab = "UI/pfMCDialog_Options";
	/// <summary>
	/// PlayerPrefs keys in nGraphics order: quality level, texture limit, anti-aliasing index,
	/// anisotropic mode.
	/// </summary>
	static string[] strGraphicsKey = {"Quality", "Texture", "AA", "AF"};
	/// <summary>
	/// nGraphics[2] indexes this table rather than holding the sample count, so a stored 2 applies
	/// 4 samples; that index must stay within 0..3.
	/// </summary>
	static int[] nAntiAliasing = {0, 2, 4, 8};
	public static int[] nGraphics = new int[4];

	/// <summary>
	/// GetComponent gives null if the prefab lacks a csOptionsDialog, and then setting root throws.
	/// </summary>
	public static csOptionsDialog Create(MonoBehaviour root) {
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csOptionsDialog dlg = go.GetComponent<csOptionsDialog>();
		dlg.root = root;
		return dlg;
	}

	public static void load() {
		// In master-server mode nothing is read or applied, so the flags and QualitySettings keep
		// their current values.
		if (csGame.bMasterServerMode)
			return;
		// A missing key defaults to 1, so sound, effects, vibration and notifications all start
		// on.
		bMusic = PlayerPrefs.GetInt("Music", 1) != 0;
		bEffect = PlayerPrefs.GetInt("Effect", 1) != 0;
		bVibration = PlayerPrefs.GetInt("Vibration", 1) != 0;
		csGame.bAllowNotification = PlayerPrefs.GetInt("Notification", 1) != 0;
		nGraphics[0] = PlayerPrefs.GetInt(strGraphicsKey[0], QualitySettings.GetQualityLevel());
		nGraphics[1] = PlayerPrefs.GetInt(strGraphicsKey[1], QualitySettings.masterTextureLimit);
		// Converts the current sample count back to an index: antiAliasing 4 gives IndexOf 2. A
		// count not in the table gives -1, which is clamped to 0 (off).
		nGraphics[2] = PlayerPrefs.GetInt(strGraphicsKey[2], Mathf.Max(0, System.Array.IndexOf(nAntiAliasing, QualitySettings.antiAliasing)));
		nGraphics[3] = PlayerPrefs.GetInt(strGraphicsKey[3], (int)QualitySettings.anisotropicFiltering);
		ApplyGraphics();
	}

	public static void save() {
		PlayerPrefs.SetInt("Music", bMusic ? 1 : 0);
		PlayerPrefs.SetInt("Effect", bEffect ? 1 : 0);
		PlayerPrefs.SetInt("Vibration", bVibration ? 1 : 0);
		PlayerPrefs.SetInt("Notification", csGame.bAllowNotification ? 1 : 0);
		for (int i = 0; i < nGraphics.Length; i++)
			PlayerPrefs.SetInt(strGraphicsKey[i], nGraphics[i]);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// SetQualityLevel comes first because switching level resets texture limit, anti-aliasing and
	/// anisotropic filtering to that level's values; the three lines after it then override those
	/// values. Its true argument also applies the expensive changes.
	/// </summary>
	static void ApplyGraphics() {
		QualitySettings.SetQualityLevel(nGraphics[0], true);
		QualitySettings.masterTextureLimit = nGraphics[1];
		QualitySettings.antiAliasing = nAntiAliasing[nGraphics[2]];
		QualitySettings.anisotropicFiltering = (AnisotropicFiltering)nGraphics[3];
	}

	public override void Start() {
		base.Start();
		// The OPT_MENU text must hold at least as many '/'-separated names as there are tabs, or
		// indexing throws.
		string[] strTabName = csText.get(csText.Type.OPT_MENU).Split('/');
		for (int i = 0; i < tabs.Length; i++)
			tabs[i].UpdateText(strTabName[i]);
		// The order here must match the toggles array and OnClick ids 100 to 103: music, effect,
		// vibration, notification.
		bool[] flags = {bMusic, bEffect, bVibration, csGame.bAllowNotification};
		for (int i = 0; i < toggles.Length; i++)
			toggles[i].bTrigger = flags[i];
		inputRedeem.cbResult = OnRedeem;
		UpdateGraphicsText();
		Tab2Group(defaultTab);
	}

	/// <summary>
	/// Activates only the root at nTab and lights only its trigger. An index out of range hides
	/// every tab. triggers needs at least as many entries as tabsRoot.
	/// </summary>
	void Tab2Group(int nTab) {
		for (int i = 0; i < tabsRoot.Length; i++) {
			tabsRoot[i].gameObject.SetActive(i == nTab);
			triggers[i].bTrigger = i == nTab;
		}
	}

	string[] GraphicsLine(int i) {
		// Line i of the text is split on '\b' into a label [0] and an option list [1] whose
		// entries are separated by '/'.
		return csText.get(csText.Type.OPT_GRAPHICS).Split('\n')[i].Split('\b');
	}

	void UpdateGraphicsText() {
		for (int i = 0; i < msGraphics.Length; i++) {
			string[] line = GraphicsLine(i);
			// Shows "label : option". With nGraphics[i] = 1, the second option is shown.
			msGraphics[i].UpdateText(line[0] + " : " + line[1].Split('/')[nGraphics[i]]);
		}
	}

	void OnRedeem(string strCode) {
		// When offline, the code is dropped with no message and no wait indicator.
		if (csGame.net == null || !csGame.net.isConnected())
			return;
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestRedeemBonus(strCode, delegate(csTextFile src) {
			csGame.theGame.ShowWait(false);
			// A reply can hold both scenes: scene 9 carries the new gold total as its first
			// argument, and nDirty is bumped to mark the change. Scene 10's text is shown for 5
			// seconds.
			if (src.readScene(9)) {
				csGame.my.Gold = src.getIntArg(0);
				csGame.nDirty++;
			}
			if (src.readScene(10))
				csGame.OnNotification(src.readWholeSceneText(), 5f);
		});
	}

	public override bool OnClick(int idButton, object param) {
		// Negative ids select a tab: -1 selects tab 0, -2 selects tab 1.
		if (idButton < 0) {
			Tab2Group(-idButton - 1);
			return true;
		}
		switch (idButton) {
		case 100:
			bMusic = !bMusic;
			if (bMusic)
				csGame.resumeBGM();
			else
				csGame.pauseBGM();
			break;
		case 101:
			bEffect = !bEffect;
			break;
		case 102:
			bVibration = !bVibration;
			break;
		case 103:
			csGame.bAllowNotification = !csGame.bAllowNotification;
			// The notification subscription is refreshed as soon as the flag flips.
			csGame.theGame.UpdateFMSTopic();
			break;
		case 104:	// tutorial
			PlayerPrefs.SetInt("Tutorial", 1);
			// A tutorial manager is created only when a command center exists and no tutorial is
			// running. This case returns through the base class and skips the save at the end.
			if (csCommandCenter.theCC != null && csTutorialManager.theInstance == null)
				new GameObject("Tutorial").AddComponent<csTutorialManager>();
			return base.OnClick(idButton, param);
		case 200: case 201: case 202: case 203:
			int n = idButton - 200;
			// Cycles through the options listed in the text. With four options, index 3 steps back
			// to 0. The AA list must not have more entries than nAntiAliasing.
			nGraphics[n] = (nGraphics[n] + 1) % GraphicsLine(n)[1].Split('/').Length;
			ApplyGraphics();
			UpdateGraphicsText();
			break;
		default:
			return base.OnClick(idButton, param);
		}
		// Reached only by cases 100 to 103 and 200 to 203. Tab, tutorial and default clicks return
		// earlier without saving.
		save();
		return true;
	}
}
