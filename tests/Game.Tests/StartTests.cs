using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests {
	// Job 1: no saved data: the terms, accepted twice, then LogIn; a new guest id is saved.
	[Fact]
	public void FirstStartSavesAGuestId() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run("wait 8; show; tap 동의; wait 2; tap 동의; wait 8; show");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("scene: TOU", shows[1]);
			Assert.Contains("scene: LogIn", shows[2]);
			Assert.Contains("Guest (", shows[2]);
			// The guest id is kept as a 36-character UUID in the PlayerPrefs.txt of the process's
			// own data folder.
			Assert.Matches("UUID\t[0-9a-f-]{36}\n", File.ReadAllText(Path.Combine(p.data, "PlayerPrefs.txt")));
		}
	}

	// Job 2: a saved guest id goes straight to LogIn; with "CrashKey" left set, the crash notice offers the
	// graphics options, and closing them comes back to LogIn.
	[Fact]
	public void ReturningStartAndCrashNotice() {
		using (PlayerProcess p = new PlayerProcess()) {
			p.Run(PlayerProcess.AcceptTerms);
			string o = p.Run("wait 8; show");
			Assert.Contains("scene: LogIn", o);
			Assert.Contains("Guest (", o);
			// Point PlayerPrefs at the game process's data folder only long enough to set CrashKey
			// in its file.
			string old = Engine.persistentDataPath;
			Engine.persistentDataPath = p.data;
			PlayerPrefs.Reload();
			PlayerPrefs.SetInt("CrashKey", 1);
			PlayerPrefs.Save();
			// Restore and reload so this test process goes back to its own prefs.
			Engine.persistentDataPath = old;
			PlayerPrefs.Reload();
			o = p.Run("wait 8; show; tap Yes; wait 1; show; tap CloseOptions; wait 2; show");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			// Only the text before the first '/' is checked.
			Assert.Contains("text: " + csText.get(csText.Type.GAME_CRASHED_LASTTIME).Split('/')[0], shows[1]);
			Assert.DoesNotContain("Guest (", shows[1]);
			Assert.Contains("dialogs: pfMCDialog_Options(Clone)", shows[2]);
			// Only the option's label before '\b' is checked.
			Assert.Contains("Quality (" + csText.get(csText.Type.OPT_GRAPHICS).Split('\b')[0] + " : ", shows[2]);
			Assert.Contains("Guest (", shows[3]);
		}
	}

	// Jobs 3 and 4: with the server down the guest log-in shows the network-fail dialog; once it is up, OK retries:
	// the story, a tap, and the command center with the player's info from the server.
	[Fact]
	public void GuestLogInRetriesOnceTheServerIsUp() {
		using (PlayerProcess p = new PlayerProcess()) {
			// The server is down before the game starts, so the first guest log-in must fail.
			p.server.Stop();
			using (Process game = p.Start()) {
				try {
					string failed = PlayerProcess.Step(game, PlayerProcess.AcceptTerms + "tap Guest; wait 6; show");
					// Restarted on the same port while the failure dialog is still up, so OK can
					// retry.
					p.server.Start(p.port);
					string o = PlayerProcess.Step(game, "tap " + csText.get(csText.Type.OK) + "; wait 8; touch 400 240; wait 8; show");
					Assert.Contains("text: " + csText.get(csText.Type.DLG_NETWORKFAIL), failed);
					Assert.Contains("scene: CommandCenter", o);
					Assert.Contains("text: GUEST", o);
					Assert.Contains("text: 1,000 G", o);
					Assert.DoesNotContain("exception:", failed + o);
				} finally {
					// The game is started by hand here, so it is killed even when an assert fails.
					game.Kill();
				}
			}
		}
	}
}
