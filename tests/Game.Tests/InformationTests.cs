using Xunit;

public class InformationTests {
	// Job 5: the questions walk through the answers; the combat record and the top ranking come from the server.
	[Fact]
	public void QuestionsCombatRecordAndRanking() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap QueryNext; wait 1; tap QueryNext; wait 1; show; tap QueryNext; wait 2; show");
			// Each QueryNext steps one question along, so two taps show question 2 and the third
			// tap shows question 3.
			string[] shows = o.Split("> show"), queries = csText.get(csText.Type.QUERY_INT).Split('/');
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: " + queries[2], shows[1]);
			Assert.Contains("text: " + queries[3], shows[2]);
			Assert.Contains("GUEST, ", shows[2]);
		}
	}

	// Job 5: ten gadgets (granted by the server) sold for MS.
	[Fact]
	public void SellTenGadgets() {
		using (PlayerProcess p = new PlayerProcess()) {
			p.Run(PlayerProcess.FirstStart);
			// The grant needs the account the first run made.
			p.server.Grant(1001, 0, 0, 10);
			string o = p.Run("wait 7; tap Guest; wait 8; tap QueryPrev; wait 1; tap QueryPrev; wait 1; show; tap Yes; wait 3; show");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			// Ten gadgets sell for 2 MS: 20 before, 22 after.
			Assert.Contains("text: 20 MS", shows[1]);
			Assert.Contains("text: 22 MS", shows[2]);
		}
	}

	// Job 5: the change of side costs 1000 G.
	[Fact]
	public void ChangeTeam() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap QueryPrev; wait 1; tap Yes; wait 3; show");
			Assert.DoesNotContain("exception:", o);
			// Split into lines so only a line reading exactly "text: 0 G" matches; 1000 G at the
			// start minus the 1000 G cost.
			Assert.Contains("text: 0 G", o.Split("> show")[1].Split('\n'));
		}
	}

	// Job 9: the rank view lists the players the server ranks.
	[Fact]
	public void RankView() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap Rank; wait 3; show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: " + csText.get(csText.Type.RANK_TITLE), o);
			Assert.Contains("(#1001)GUEST", o);
		}
	}

	// Job 10: a yell costs 100 G and comes back on the team's news ticker.
	[Fact]
	public void TeamYell() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap Yell; wait 1; tap Input; type Attack at dawn; wait 1; tap Send; wait 3; show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: " + string.Format(csText.get(csText.Type.NEWS_FREE), "76", "1001", "GUEST", "Attack at dawn"), o);
			// 1000 G at the start minus the 100 G yell.
			Assert.Contains("text: 900 G", o);
		}
	}
}
