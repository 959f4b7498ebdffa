using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameServerStandIn;
using Xunit;

// Jobs 14 and 15: one match in area 4 (neutral): a master server (N:4) and a new player against one game server stand-in,
// on the port the master connects to. The player destroys the turret, drops a mine, chats, captures the refinery,
// backs into the escape area and circles there on Rush until the safe return. The owner change repairs the unit: no damage is reported.
public class ArenaTests : IClassFixture<ArenaTests.Play> {
	public class Play {
		public readonly string client, master, server;

		public Play() {
			GameServer gs = new GameServer();
			gs.Start(17470);
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(TextWriter.Synchronized(log));
			using (PlayerProcess p = new PlayerProcess()) {
				StringBuilder sb = new StringBuilder();
				using (Process m = p.Start("--data", Path.Combine(p.data, "master"), "--platform", "WindowsPlayer", "N:4")) {
					m.OutputDataReceived += (s, e) => { lock (sb) sb.AppendLine(e.Data); };
					m.BeginOutputReadLine();
					m.StandardInput.Write(string.Concat(Enumerable.Repeat("wait 5\nshow\n", 400)));
					m.StandardInput.Flush();
					client = p.Run(PlayerProcess.FirstStart + "tap Next; wait 2; tap Room; wait 3; tap 04; wait 1; tap Go; wait 10; tap Skill1; wait 1; show; "
						+ "axis Vertical 1; wait 0.6; axis Vertical 0; wait 2; axis Vertical -1; wait 0.4; axis Vertical 0; tap Send; type hello; wait 1; show; wait 15; show; "
						+ "axis Vertical -1; wait 0.6; axis Vertical 0; wait 4.8; axis Vertical 1; wait 0.4; axis Vertical 0; wait 3; "
						+ "tap Skill0; axis Horizontal 1; wait 0.5; tap Skill2; wait 220; show", "S:127.0.0.1:17470");
					Thread.Sleep(1000);
					m.Kill();
					m.WaitForExit();
				}
				lock (sb) master = sb.ToString();
			}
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
		Assert.Contains("text: 1,750 G", shows[4]);
		string report = string.Format(csText.get(csText.Type.TRN_REPORT).Split('/')[1], 750, 0, csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[0], 0);
		Assert.Contains("text: " + report.Replace("\n", " / "), shows[4]);
	}

	// Job 15: the master runs the area, counts the player in and out, reports the owner change and the player's safe-return earnings.
	[Fact]
	public void MasterRunsTheAreaAndReports() {
		Assert.DoesNotContain("exception:", match.master);
		Assert.Contains("scene: Arena00", match.master);
		int joined = match.master.IndexOf("Room:4, User:1");
		Assert.True(joined > 0 && match.master.IndexOf("Room:4, User:0", joined) > 0);
		Assert.Contains("[1] Area_Update.asp?T=1&P=4&P1=0", match.server);
		Assert.Contains("[1] Area_Update.asp?T=2&P=1001&P1=750&P2=20", match.server);
	}
}
