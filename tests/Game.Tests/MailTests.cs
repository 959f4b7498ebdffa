using System.IO;
using Xunit;

public class MailTests {
	// Job 8: the inbox lists the welcome mail; its 500 G reward is claimed, then the mail is deleted.
	[Fact]
	public void ClaimRewardAndDelete() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap Mail; wait 3; show; tap Proceed; wait 1; tap 확인; wait 3; tap Delete; wait 1; tap 확인; wait 3; show; tap Close; wait 1; show");
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("text: Welcome, commander! A gift of 500 G.", shows[1]);
			Assert.Contains("text: " + csText.get(csText.Type.ERROR_NO_MAILS), shows[2]);
			// 1000 G at the start plus the 500 G reward; checked after Close, back in the command
			// center.
			Assert.Contains("text: 1,500 G", shows[3]);
		}
	}

	// Job 8: B writes to A by id; A reads it, replies, and finds the reply in the sent list.
	[Fact]
	public void WriteReplyAndSentList() {
		using (PlayerProcess p = new PlayerProcess()) {
			// B's own data folder makes a second first start and so a second account, 1002;
			// Dispose deletes only p.data, so this folder is removed in finally.
			string dataB = p.data + "B";
			try {
				// A's first start comes first, so A is 1001, the id B writes to.
				p.Run(PlayerProcess.FirstStart);
				string b = p.Run(PlayerProcess.FirstStart + "tap Mail; wait 3; tap Write; wait 1; tap Receiver; type 1001; wait 1; tap Message; type Hello A; wait 1; tap Send; wait 3; show", "--data", dataB);
				// No --data, so A starts again with its own folder and account.
				string a = p.Run("wait 7; tap Guest; wait 8; tap Mail; wait 3; show; tap Reply; wait 1; tap Message; type Hello B; wait 1; tap Send; wait 3; show");
				string[] shows = a.Split("> show");
				Assert.DoesNotContain("exception:", b + a);
				Assert.Contains("text: " + string.Format(csText.get(csText.Type.MAIL_SEND_OK), "GUEST").Replace("\n", " / "), b);
				Assert.Contains("text: Hello A", shows[1]);
				// The reply goes to B, whose name is GUEST1002.
				Assert.Contains("text: " + string.Format(csText.get(csText.Type.MAIL_SEND_OK), "GUEST1002").Replace("\n", " / "), shows[2]);
				Assert.Contains("text: To : (#1002) / GUEST1002", shows[2]);
			} finally {
				if (Directory.Exists(dataB)) Directory.Delete(dataB, true);
			}
		}
	}

	// csWriteMail sends nothing without a receiver; the server refuses an unknown one.
	[Fact]
	public void SendingNeedsAKnownReceiver() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap Mail; wait 3; tap Write; wait 1; tap Message; type Hello; wait 1; tap Send; wait 3; show; "
				+ "tap Receiver; type 9999; wait 1; tap Send; wait 3; show");
			string[] shows = o.Split("> show");
			string failed = "text: " + csText.get(csText.Type.MAIL_SEND_FAILED);
			// With no receiver nothing is sent, so not even the failure notice appears.
			Assert.DoesNotContain(failed, shows[1]);
			// 9999 is no account, so the server refuses it.
			Assert.Contains(failed, shows[2]);
		}
	}
}
