using System.Diagnostics;
using System.IO;
using System.Linq;
using GameServerStandIn;
using Xunit;

public class TutorialTests {
	// Job 12: a first start in the command center offers the tutorial; once a step waits for a button,
	// the other command-center buttons do nothing, and the awaited one leads to the next step.
	[Fact]
	public void StepsGateTheCommandCenterButtons() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.AcceptTerms + "tap Guest; wait 8; touch 400 240; wait 8; show; "
				+ "tap Yes; wait 1; show; tap Yes; wait 1; tap Options; wait 1; show; tap Room; wait 2; show");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: " + Line(csText.Type.TUTORIAL_PROCEED), shows[1]);
			Assert.Contains("text: " + Line(csText.Type.TUTORIAL_MOVEFORWARD), shows[2]);
			Assert.DoesNotContain("pfMCDialog_Options(Clone)", shows[3]);
			Assert.DoesNotContain("pfMCDialog_AdvHelp(Clone)", shows[3]);
			Assert.Contains("text: " + Line(csText.Type.TUTORIAL_TALK_INT), shows[4]);
		}
	}

	// Job 12: the tutorial followed from the command center into the arena of area 1 (run by a master server), where No
	// ends it: the closing text shows, no error follows, and Yes closes it for good.
	[Fact]
	public void DeclinedInTheArena() {
		GameServer gs = new GameServer();
		gs.Start(17470);
		try {
			using (PlayerProcess p = new PlayerProcess())
			using (Process m = p.Start("--data", Path.Combine(p.data, "master"), "--platform", "WindowsPlayer", "N:1")) {
				// Its output is read continuously so a full pipe cannot stall it.
				m.BeginOutputReadLine();
				// A hundred waits of 5 s keep its script going longer than the player's run.
				m.StandardInput.Write(string.Concat(Enumerable.Repeat("wait 5\n", 100)));
				m.StandardInput.Flush();
				string o = p.Run(PlayerProcess.AcceptTerms + "tap Guest; wait 8; touch 400 240; wait 8; tap Yes; wait 1; "
					+ "tap Yes; wait 1; tap Room; wait 1; tap Yes; wait 1; tap QueryNext; wait 1; tap Return; wait 1; tap Yes; wait 1; tap Prev; wait 1; "
					+ "tap Yes; wait 1; tap Room; wait 1; tap UnitNext; wait 1; tap UnitNext; wait 1; tap UnitNext; wait 1; tap UnitNext; wait 1; tap UnitNext; wait 1; tap Ready; wait 1; "
					+ "tap Yes; wait 1; tap Prev; wait 1; tap Enter; wait 1; tap Yes; wait 1; tap Go; wait 10; show; tap No; wait 2; show; tap Yes; wait 1; show",
					"S:127.0.0.1:17470");
				// Stopped once the player's run returns, before the asserts.
				m.Kill();
				m.WaitForExit();
				string[] shows = o.Split("> show");
				Assert.DoesNotContain("exception:", o);
				Assert.Contains("scene: Arena00", shows[1]);
				// The text seven entries after TUTORIAL1.
				Assert.Contains("text: " + Line(csText.Type.TUTORIAL1 + 7), shows[1]);
				Assert.Contains("text: " + Line(csText.Type.TUTORIAL_CANCELED), shows[2]);
				Assert.DoesNotContain("pfMCDialog_AdvHelp(Clone)", shows[3]);
			}
		} finally {
			// The game server is stopped even when the player or an assert fails.
			gs.Stop();
		}
	}

	// The first line of a tutorial message as csAdvHelpDialog breaks it.
	static string Line(csText.Type t) {
		// The text after '/' wrapped at 18, keeping only its first line.
		return csMsText.AutoLineFeed(csText.get(t).Split('/')[1], 18).Split('\n')[0];
	}
}
