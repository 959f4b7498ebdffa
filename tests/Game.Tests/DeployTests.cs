using Xunit;

public class DeployTests {
	const string Transport = "tap Next; wait 2; tap Room; wait 3; ";

	// Job 13: in the transport room pick an area the team can't reach (refused), then one it holds, Go: the arena scene loads.
	[Fact]
	public void PickAnAreaAndDeploy() {
		using (PlayerProcess p = new PlayerProcess()) {
			// Area 07 is refused and the player stays in the command center; 12 is accepted and Go
			// loads the arena.
			string o = p.Run(PlayerProcess.FirstStart + Transport + "tap 07; wait 1; tap Go; wait 1; show; tap 12; wait 1; tap Go; wait 5; show");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			// An unfilled format placeholder would show as "{0".
			Assert.DoesNotContain("{0", o);
			Assert.Contains("text: " + Line(csText.Type.AREA_NOT_ACCESSIBLE), shows[1]);
			Assert.Contains("scene: CommandCenter", shows[1]);
			Assert.Contains("scene: Arena00", shows[2]);
		}
	}

	// EnterWarfare: a server that refuses war entries (-3, shutting down) leaves the player in the command center with the notice.
	[Fact]
	public void RefusedEntryStaysInTheCommandCenter() {
		using (PlayerProcess p = new PlayerProcess()) {
			// Set before the run, so the very first war entry is refused.
			p.server.Shutdown(600);
			string o = p.Run(PlayerProcess.FirstStart + Transport + "tap Go; wait 2; show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("scene: CommandCenter", o);
			Assert.Contains("text: " + Line(csText.Type.INT_LIMIT_SERVER), o);
		}
	}

	/// <summary>
	/// The Player prints a text's line breaks as " / "; this builds the same form.
	/// </summary>
	static string Line(csText.Type t) {
		return csText.get(t).Replace("\n", " / ");
	}
}
