using Xunit;

public class AndroidTests {
	// Job 19: on Android the Google sign-in finds no account (the LogIn buttons come back), an MS purchase
	// stays unpaid, no ad video is available, and the BBS opens in the activity's web window.
	[Fact]
	public void ActivityAnswersAsADeviceWithNoAccountPaymentOrAds() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.AcceptTerms + "tap GooglePlus; wait 3; show; "
				+ "tap Guest; wait 8; touch 400 240; wait 8; tap No; wait 2; tap Close; wait 2; tap ShopMS; wait 2; tap Buy; wait 3; show; "
				+ "tap Tab1; wait 1; tap Buy; wait 2; show; tap Close; wait 1; tap BBS; wait 1", "--platform", "Android");
			// Piece 0 holds what was printed before the first show, piece n the output of show n
			// and the log lines after it, so a log line is checked in the piece before the next
			// show.
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("log: activity GooglePlusSignIn()", shows[0]);
			Assert.Contains("Guest (", shows[1]);
			Assert.Contains("log: activity MakeMoney(0)", shows[1]);
			Assert.Contains("text: 20 MS", shows[2]);
			Assert.Contains("log: activity MakeupVideoAds()", shows[2]);
			Assert.Contains("Buy (" + csText.get(csText.Type.ADS_FREE1P) + ")", shows[3]);
			Assert.Contains("log: activity OpenWebWindow(https://bbs.example/", shows[3]);
		}
	}
}
