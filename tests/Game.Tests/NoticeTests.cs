using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

public class NoticeTests {
	// Job 17: while the game is in the command center the server sends a notification, then a shutdown in 60 seconds
	// (a countdown), then goes away: the game is back at LogIn.
	[Fact]
	public void NotificationCountdownAndLostConnection() {
		using (PlayerProcess p = new PlayerProcess()) {
			p.Run(MailTests.FirstStart);
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "--fast", "--data", p.data, "S:127.0.0.1:" + p.port })
				info.ArgumentList.Add(a);
			using (Process game = Process.Start(info)) {
				try {
					Step(game, "wait 7\ntap Guest\nwait 8");
					p.server.Notify("Maintenance soon");
					string notified = Step(game, "wait 1\nshow");
					p.server.Shutdown(60);
					string countdown = Step(game, "wait 2\nshow");
					p.server.Stop();
					string lost = Step(game, "wait 5\nshow");
					Assert.Contains("scene: CommandCenter", notified);
					Assert.Contains("text: Maintenance soon", notified);
					Assert.Contains("text: " + csText.get(csText.Type.EXIT_GAME) + " / 5", countdown);
					Assert.Contains("scene: LogIn", lost);
					Assert.DoesNotContain("exception:", notified + countdown + lost);
				} finally {
					game.Kill();
				}
			}
		}
	}

	// Types the commands and returns what the Player printed until it took them all.
	static string Step(Process game, string commands) {
		game.StandardInput.Write(commands + "\n#\n");
		game.StandardInput.Flush();
		StringBuilder sb = new StringBuilder();
		for (string line; (line = game.StandardOutput.ReadLine()) != null && line != "> #"; )
			sb.Append(line).Append('\n');
		return sb.ToString();
	}
}
