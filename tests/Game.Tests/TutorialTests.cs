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

	// The first line of a tutorial message as csAdvHelpDialog breaks it.
	static string Line(csText.Type t) {
		return csMsText.AutoLineFeed(csText.get(t).Split('/')[1], 18).Split('\n')[0];
	}
}
