using System.Diagnostics;
using Xunit;

public class NoticeTests {
	// Job 17: while the game is in the command center the server sends a notification, then a shutdown in 60 seconds
	// (a countdown), then goes away: the game is back at LogIn.
	[Fact]
	public void NotificationCountdownAndLostConnection() {
		using (PlayerProcess p = new PlayerProcess()) {
			// The first run makes the account, so the kept process starts with no terms to accept.
			p.Run(PlayerProcess.FirstStart);
			using (Process game = p.Start()) {
				try {
					PlayerProcess.Step(game, "wait 7\ntap Guest\nwait 8");
					p.server.Notify("Maintenance soon");
					string notified = PlayerProcess.Step(game, "wait 1\nshow");
					p.server.Shutdown(60);
					string countdown = PlayerProcess.Step(game, "wait 2\nshow");
					// With the server gone, the game must fall back to LogIn by itself.
					p.server.Stop();
					string lost = PlayerProcess.Step(game, "wait 5\nshow");
					Assert.Contains("scene: CommandCenter", notified);
					Assert.Contains("text: Maintenance soon", notified);
					Assert.Contains("text: " + csText.get(csText.Type.EXIT_GAME) + " / 5", countdown);
					Assert.Contains("scene: LogIn", lost);
					Assert.DoesNotContain("exception:", notified + countdown + lost);
				} finally {
					// The game is never sent quit, so it is killed, whether the asserts pass or
					// not.
					game.Kill();
				}
			}
		}
	}
}
