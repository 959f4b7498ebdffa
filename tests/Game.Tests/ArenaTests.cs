using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using Xunit;

// Jobs 14 and 15: one match in area 4 (neutral): a master server (N:4) and a new player against one game server stand-in,
// on the port the master connects to. The player destroys the turret, drops a mine, chats, captures the refinery,
// backs into the escape area and circles there on Rush until the safe return. The owner change repairs the unit: no damage is reported.
public class ArenaTests : IClassFixture<ArenaTests.Play> {
	/// <summary>
	/// Built once by xUnit for the whole class; both job tests read the output of this one match.
	/// </summary>
	public class Play {
		public readonly string client, master, server;

		public Play() {
			GameServer gs = new GameServer();
			// A fixed port, the one the master connects to; the client below is given the same
			// address with S:.
			gs.Start(17470);
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(TextWriter.Synchronized(log));
			using (PlayerProcess p = new PlayerProcess()) {
				StringBuilder sb = new StringBuilder();
				using (Process m = p.Start("--data", Path.Combine(p.data, "master"), "--platform", "WindowsPlayer", "N:4")) {
					// Output lines arrive on another thread, so sb is only touched under its lock,
					// here and when it is read.
					m.OutputDataReceived += (s, e) => { lock (sb) sb.AppendLine(e.Data); };
					m.BeginOutputReadLine();
					// 400 rounds of "wait 5" are 2000 seconds of shows queued up front; the master
					// is killed well before it runs out.
					m.StandardInput.Write(string.Concat(Enumerable.Repeat("wait 5\nshow\n", 400)));
					m.StandardInput.Flush();
					using (Process c = p.Start("S:127.0.0.1:17470")) {
						client = PlayerProcess.Step(c, PlayerProcess.FirstStart + "tap Next; wait 2; tap Room; wait 3; tap 04; wait 1; tap Go; wait 10; tap Skill1; wait 1; show; "
							+ "axis Vertical 1; wait 0.6; axis Vertical 0; wait 2; axis Vertical -1; wait 0.2; axis Vertical 0; tap Send; type hello; wait 1; show");
						// The master runs on its own clock: a short brake, that it takes for no reverse cruise, and a wait at the refinery until the capture shows.
						string seized = "";
						// Only the last poll is kept in seized, so however many polls it takes,
						// the capture show stays at index 3 of the client's output.
						for (int i = 0; i < 60 && !seized.Contains(string.Format(csText.get(csText.Type.ARENA_INVADE), 4)); i++)
							seized = PlayerProcess.Step(c, "wait 1; show");
						client += seized + PlayerProcess.Step(c, "axis Vertical -1; wait 0.6; axis Vertical 0; wait 4.8; axis Vertical 1; wait 0.4; axis Vertical 0; wait 3; "
							+ "tap Skill0; axis Horizontal 1; wait 0.5; tap Skill2; wait 220; show; quit");
						c.WaitForExit();
					}
					// The master is killed a second after the client quits; the User:0 line
					// checked later must come out within that second.
					Thread.Sleep(1000);
					m.Kill();
					m.WaitForExit();
				}
				lock (sb) master = sb.ToString();
			}
			// Console is restored before the server log is read.
			Console.SetOut(console);
			server = log.ToString();
			gs.Stop();
		}
	}

	readonly Play match;

	public ArenaTests(Play match) {
		this.match = match;
	}

	// Job 14: the unit spawns with the HUD and the chat log, its kill, mine, chat and capture come back, the safe return reports in the command center.
	[Fact]
	public void PlayerSpawnsFightsCapturesAndReturnsSafely() {
		// Piece 0 is everything before the first show; piece 1 is the show right after Go.
		string[] shows = match.client.Split("> show");
		string turret = csText.get(csText.Type.UNIT_TURRET);
		Assert.DoesNotContain("exception:", match.client);
		Assert.Contains("scene: Arena00", shows[1]);
		Assert.Contains("Skill0, Skill1 (2), Skill2", shows[1]);
		Assert.Contains(shows[1].Split('\n'), l => l.Contains("GUEST") && l.Contains(turret));
		Assert.Contains("text: " + string.Format(csText.get(csText.Type.ARENA_MSGLOG), 4, 1, 1), shows[2]);
		Assert.Contains("text: hello", shows[2]);
		Assert.Contains("text: " + string.Format(csText.get(csText.Type.ARENA_INVADE), 4), shows[3]);
		Assert.Contains("scene: CommandCenter", shows[4]);
		// 1000 G at the start plus 750 G earned.
		Assert.Contains("text: 1,750 G", shows[4]);
		// The 750 is the same gain as in the 1,750 G above.
		string report = string.Format(csText.get(csText.Type.TRN_REPORT).Split('/')[1], 750, 0, csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[0], 0);
		// The Player prints a text's line breaks as " / ".
		Assert.Contains("text: " + report.Replace("\n", " / "), shows[4]);
	}

	// Job 15: the master runs the area, counts the player in and out, reports the owner change and the player's safe-return earnings.
	[Fact]
	public void MasterRunsTheAreaAndReports() {
		Assert.DoesNotContain("exception:", match.master);
		Assert.Contains("scene: Arena00", match.master);
		int joined = match.master.IndexOf("Room:4, User:1");
		// User:0 must come after User:1, so the player is counted out after being counted in.
		Assert.True(joined > 0 && match.master.IndexOf("Room:4, User:0", joined) > 0);
		Assert.Contains("[1] Area_Update.asp?T=1&P=4&P1=0", match.server);
		// P1=750 is the earning the client reports.
		Assert.Contains("[1] Area_Update.asp?T=2&P=1001&P1=750&P2=20", match.server);
	}

	// Damage from several attackers: the best enemy is the one who did the most, the assist the next after the killer,
	// even when the two are less than one point apart.
	[Fact]
	public void BestEnemyAndAssistDidTheMostDamage() {
		Engine.Reset();
		csDestructable target = new GameObject("Target").AddComponent<csDestructable>();
		Engine.Step(0.02f);
		target.EnableDamageMeter();
		target.RecordDamage(1, 30f);
		target.RecordDamage(2, 5f);
		// 20.2 and 20.8 are less than a point apart; the assist is 4, so the comparison must not
		// round them to whole points.
		target.RecordDamage(3, 20.2f);
		target.RecordDamage(4, 20.8f);
		Assert.Equal(1, target.FindBestEnemy());
		Assert.Equal(4, target.FindAssist(1));
	}

	// A body that is no unit (a missile flying over it) inside the refinery's range: no error on any physics step.
	[Fact]
	public void RefineryIgnoresABodyThatIsNoUnit() {
		Engine.Reset();
		GameObject area = new GameObject("Refinery");
		// Inactive while its range, timers and gauges are added; csFlagArea starts only at
		// SetActive(true) with all its parts set.
		area.SetActive(false);
		SphereCollider range = area.AddComponent<SphereCollider>();
		range.radius = 12;
		range.isTrigger = true;
		area.AddComponent<LineRenderer>();
		csFlagArea flag = area.AddComponent<csFlagArea>();
		flag.trRange = Part(area, "Range");
		flag.trRange.gameObject.AddComponent<ParticleSystem>();
		flag.trRange.gameObject.AddComponent<csSimpleRotate>();
		flag.leftTime = new[] { Part(area, "Left0"), Part(area, "Left1") };
		flag.gauge = new[] { Part(area, "Gauge0"), Part(area, "Gauge1") };
		area.SetActive(true);
		GameObject missile = new GameObject("Missile");
		// No gravity, so the missile stays at the origin, inside the radius of 12, for all five
		// steps.
		missile.AddComponent<Rigidbody>().useGravity = false;
		missile.AddComponent<BoxCollider>();
		int errors = Engine.errorCount;
		for (int i = 0; i < 5; i++) Engine.Step(0.02f);
		Assert.Equal(errors, Engine.errorCount);
	}

	// A part of the refinery: a child with a renderer.
	static Transform Part(GameObject area, string name) {
		GameObject go = new GameObject(name);
		go.transform.parent = area.transform;
		go.AddComponent<MeshRenderer>();
		return go.transform;
	}

	// The drone far from the world's origin hits a target in front of it, not one behind it.
	[Fact]
	public void DroneHitsOnlyInFront() {
		Engine.Reset();
		// Far from the origin with no rotation, so its front is +z: the targets are 20 units ahead
		// (z 280) and 20 behind (z 240).
		GameObject drone = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Units/Unit_Drone"), new Vector3(280, 16, 260), Quaternion.identity);
		csAnimDrone unit = drone.GetComponent<csAnimDrone>();
		Engine.Step(0.02f);
		Assert.True(unit.CanHit(new Vector3(280, 16, 280)));
		Assert.False(unit.CanHit(new Vector3(280, 16, 240)));
	}

	// The warrior lifted off the ground does not walk in the air.
	[Fact]
	public void WarriorWalksOnlyOnTheGround() {
		Ground();
		GameObject warrior = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Units/Unit_W"), Vector3.zero, Quaternion.identity);
		csAnimWarrior unit = warrior.GetComponent<csAnimWarrior>();
		for (int i = 0; i < 10; i++) Engine.Step(0.02f);
		// 30 units above the ground's surface; the two steps let the unit see it is off the ground
		// before NextFrame.
		warrior.transform.position = new Vector3(0, 30, 0);
		for (int i = 0; i < 2; i++) Engine.Step(0.02f);
		Vector3 before = warrior.transform.position;
		unit.NextFrame(1f, 0f);
		Assert.Equal(before.z, warrior.transform.position.z);
	}

	// A gadget dropped a little below the ground's surface lands on it.
	[Fact]
	public void GadgetLandsOnTheGround() {
		Ground();
		GameObject gadget = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Units/pfGadget"), new Vector3(3, -0.1f, 4), Quaternion.identity);
		Assert.NotNull(gadget.GetComponent<csGadget>());
		Engine.Step(0.02f);
		// The ground's box spans y -1 to 0, so its top is 0; the gadget ends 1 above it.
		Assert.Equal(new Vector3(3, 1, 4), gadget.transform.position);
	}

	// A new world with only the ground (layer 15), its surface at height 0.
	static void Ground() {
		Engine.Reset();
		GameObject ground = new GameObject("Ground");
		ground.layer = 15;
		ground.transform.position = new Vector3(0, -0.5f, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
	}
}
