using System.Text.RegularExpressions;
using Xunit;

public class GarageTests {
	// Job 6: pick the second unit, research its third skill with granted gadgets (the unit goes into repair), repair it with MS,
	// try to finish the research with too few MS (shortage dialog), finish it with the last gadgets and install the skill in slot 2.
	[Fact]
	public void ResearchRepairAndInstallASkill() {
		using (PlayerProcess p = new PlayerProcess()) {
			p.Run(PlayerProcess.FirstStart);
			// Account 1001 exists only after the first run, so the grant comes between the two
			// runs.
			p.server.Grant(1001, 0, 0, 15);
			// A second start: no terms to accept, straight to the Guest button.
			string o = p.Run("wait 7; tap Guest; wait 8; tap Prev; wait 2; tap Room; wait 2; tap UnitNext; wait 1; tap CommandCenter/Garage/Skill2/Research; wait 1; "
				+ "tap Request; wait 2; tap Request; wait 2; show; tap Yes; wait 2; show; tap Complete; wait 1; tap 확인; wait 1; show; "
				+ "tap 취소; wait 1; tap Request; wait 2; show; tap 확인; wait 1; tap CommandCenter/Garage/Skill2/Trigger; wait 1; tap Slot2; wait 2; show");
			string[] shows = o.Split("> show");
			string on = csText.get(csText.Type.GARAGE_INSTALLED);
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: " + csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[1], shows[1]);
			Assert.Contains("text: " + string.Format(csText.get(csText.Type.RD_PROGRESS).Split('/')[3], 5, 100, 1, 5), shows[1]);
			Assert.Contains("text: 900 G", shows[1]);
			// A mm:ss timer shows while the unit is in repair; after the MS repair it must be
			// gone.
			Assert.Matches(new Regex("text: \\d\\d:\\d\\d\n"), shows[1]);
			Assert.Contains("text: 14 MS", shows[2]);
			Assert.DoesNotMatch(new Regex("text: \\d\\d:\\d\\d\n"), shows[2]);
			Assert.Contains("text: " + csText.get(csText.Type.SHORT_OF_ELRORO), shows[3]);
			Assert.Contains("text: " + csText.get(csText.Type.RD_CONGRATULATION).Split('/')[0], shows[4]);
			// After the research the second skill is installed as well; installing in slot 2 moves
			// its mark from the second Trigger to the third.
			Assert.Contains("Trigger (" + on + "), Trigger (" + on + "), Trigger, Research", shows[4]);
			Assert.Contains("Trigger (" + on + "), Trigger, Trigger (" + on + "), Research", shows[5]);
		}
	}
}
