using System;
using UnityEngine;
using Xunit;

public class TestDriveTests {
	// Job 16: skills, a medkit dropped and picked up, a target aimed at, driven to and destroyed, with no server.
	[Fact]
	public void DriveFireSkillsAndPickUp() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run("wait 1; tap Skill0; wait 0.6; tap Skill1; wait 0.6; tap Skill2; wait 0.5; show; "
				+ "axis Vertical -1; wait 1.5; show; wait 1; show; axis Vertical 1; wait 0.1; axis Vertical 0; wait 1; "
				+ "tap Turret; wait 0.5; show; axis Vertical 1; wait 2; show; wait 8; show", "--scene", "TestDrive");
			string[] shows = o.Split("> show");
			string name = csText.get(csText.Type.UNIT_TURRET), turret = "text: " + name;
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("Skill0 (2)", shows[1]);
			Assert.Contains("pfMedKit(Clone)", shows[2]);
			Assert.DoesNotContain("pfMedKit(Clone)", shows[3]);
			// Driving forward for 2 s must shorten the distance to the aimed turret.
			Assert.True(Distance(shows[5], turret) < Distance(shows[4], turret));
			Assert.Contains(shows[6].Split('\n'), l => l.Contains("Demo Player") && l.Contains(name + "을 "));
		}
	}

	// The distance drawn under the target's name.
	static int Distance(string show, string name) {
		string[] lines = show.Split('\n');
		// The distance is on the line after the last name line, and Substring(6) drops its "text:
		// " prefix.
		return int.Parse(lines[Array.LastIndexOf(lines, name) + 1].Substring(6));
	}

	// A confusing shot whose shooter has left the arena: no error, and the unit stays on its team.
	[Fact]
	public void ConfuseShotFromAShooterWhoLeft() {
		Program.Start("LinuxPlayer", new string[0], "TestDrive");
		for (int i = 0; i < 10; i++) Program.Frame();
		int errors = Engine.errorCount;
		csUnitBase unit = csArena.theArena.myUnit;
		int team = unit.idTeam;
		unit.AddEffect(new csEffect(csUnitBase.Skill.ConfuseShot, 999, 3f, 1));
		for (int i = 0; i < 3; i++) Program.Frame();
		Assert.Equal(errors, Engine.errorCount);
		Assert.Equal(team, unit.idTeam);
		// This test runs the game in-process, so the engine is reset for the tests after it.
		Engine.Reset();
	}
}
