/*
 * Two tests cover the options. The first drives a Player process through renaming, a wrong and
 * then a right redeem code, the credits, restarting the tutorial and unsubscribing, then checks
 * each printed screen and how often the bonus request appeared on the console. The second saves
 * settings to PlayerPrefs in a fresh temporary folder, overwrites them in memory, reloads from
 * disk and checks that the saved values return.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class OptionsTests {
	// Job 11: a new name; a wrong redeem code, then a right one; the credits; the tutorial started again;
	// unsubscribing quits, and the next log-in makes a new account. Each code typed reaches the server once.
	[Fact]
	public void NameRedeemCreditTutorialAndUnsubscribe() {
		using (PlayerProcess p = new PlayerProcess()) {
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			// Console writes made in this process while the Player runs go to log and are counted
			// below; the Synchronized wrapper keeps writes from several threads safe.
			Console.SetOut(TextWriter.Synchronized(log));
			string o;
			try {
				o = p.Run(PlayerProcess.FirstStart + "tap Options; wait 1; tap TabAccount; wait 1; tap NameInput; type Kim; wait 2; "
					+ "tap TabGeneral; wait 1; tap RedeemCode; type NOPE; wait 2; show; tap RedeemCode; type welcome; wait 2; show; tap TabCredit; wait 1; show; "
					+ "tap TabGeneral; wait 1; tap StartTutorial; wait 2; show; tap No; wait 1; tap Close; wait 1; "
					+ "tap Options; wait 1; tap TabAccount; wait 1; tap Unsubscribe; wait 1; tap 확인; wait 3; show");
			} finally {
				// Restored in finally so a failed run doesn't leave the test runner's output
				// redirected.
				Console.SetOut(console);
			}
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: Invalid or used code: NOPE", shows[1]);
			Assert.Contains("text: Code WELCOME: +500 G", shows[2]);
			Assert.Contains("Copyright(c)2017 Sample Studio Ltd.", shows[3]);
			Assert.Contains("text: Kim\n", shows[4]);
			Assert.Contains("text: 1,500 G", shows[4]);
			Assert.Contains("text: " + csText.get(csText.Type.TUTORIAL1).Split('/')[0], shows[4]);
			// Five show commands give only four echoes, because unsubscribing quits the Player
			// before the last one runs.
			Assert.Equal(5, shows.Length);
			// Pieces minus one counts occurrences, so 2 means one request for NOPE and one for
			// welcome.
			Assert.Equal(2, log.ToString().Split("ACC_BonusResult.asp").Length - 1);
			// This reuses the same data folder, so the terms are skipped; ID 1002 shows a new
			// account was made.
			o = p.Run("wait 7; tap Guest; wait 8; touch 400 240; wait 8; show");
			Assert.Contains("text: ID 1002", o);
		}
	}

	// Issue 6: the settings saved through PlayerPrefs come back at the next start.
	[Fact]
	public void SettingsLoadWhatWasSaved() {
		string old = Engine.persistentDataPath, dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Engine.persistentDataPath = dir;
		// Reload makes PlayerPrefs read from the empty temporary folder instead of the earlier
		// one.
		PlayerPrefs.Reload();
		try {
			csMobileHelper.bMusic = false;
			csGame.bAllowNotification = false;
			csOptionsDialog.nGraphics[0] = 1;
			csOptionsDialog.save();
			csMobileHelper.bMusic = true;
			csGame.bAllowNotification = true;
			csOptionsDialog.nGraphics[0] = 5;
			// Dropping the in-memory values and reading the file again proves that save wrote them
			// to disk.
			PlayerPrefs.Reload();
			csOptionsDialog.load();
			Assert.False(csMobileHelper.bMusic);
			Assert.False(csGame.bAllowNotification);
			Assert.Equal(1, csOptionsDialog.nGraphics[0]);
			// load also applies the graphics level to QualitySettings.
			Assert.Equal(1, QualitySettings.GetQualityLevel());
		} finally {
			csMobileHelper.bMusic = true;
			csGame.bAllowNotification = true;
			Engine.persistentDataPath = old;
			PlayerPrefs.Reload();
			Directory.Delete(dir, true);
		}
	}
}
