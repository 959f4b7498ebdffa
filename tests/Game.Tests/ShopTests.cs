using System;
using Xunit;

public class ShopTests {
	// Job 7: the shop opens on the gold tab; no ad is available; 1000 G bought with 10 MS; a flag bought with 1000 G;
	// a skin dearer than the gold left: the shortage dialog, whose purchase button goes back to the gold tab.
	[Fact]
	public void BuyWithMSAndGoldAndRunShort() {
		using (PlayerProcess p = new PlayerProcess()) {
			string o = p.Run(PlayerProcess.FirstStart + "tap ShopGold; wait 1; tap Buy; wait 2; show; tap 구매; wait 2; show; "
				+ "tap Tab4; wait 1; tap Buy; wait 2; show; tap Tab3; wait 1; tap Buy; wait 2; show; tap 구매; wait 1; show");
			// Splitting on "> show" leaves the output before the first show in shows[0], so
			// shows[n] is the n-th show.
			string[] shows = o.Split("> show");
			Assert.DoesNotContain("exception:", o);
			Assert.Contains("Tab0 (20), Tab1 (1000)", shows[1]);
			Assert.Contains("text: 1000 G\n", shows[1]);
			Assert.Contains("Buy (" + csText.get(csText.Type.ADS_FREE1P) + ")", shows[1]);
			Assert.Contains("Tab0 (10), Tab1 (2000)", shows[2]);
			Assert.Contains("text: 2,000 G", shows[2]);
			Assert.Contains("Tab1 (1000)", shows[3]);
			Assert.Contains("Apply (" + csText.get(csText.Type.FR_APPLY_CHANGE) + ")", shows[3]);
			Assert.Contains("text: " + csText.get(csText.Type.SHORT_OF_GOLD), shows[4]);
			Assert.Contains("text: 1000 G\n", shows[5]);
		}
	}

	// Issue 5: an item reply parsed by csGame fills the catalogue and the owned items; the ready time follows tmWhen.
	[Fact]
	public void ItemReplyFillsCatalogueAndOwnedItems() {
		csItemHelper.infos.Clear();
		// The first call returns true on an empty catalogue; after the parse below, the same call
		// gives false.
		Assert.True(csItemHelper.NewSellings(true));
		// The ready time is 1296 s ahead, so the left time may drop by up to 6 s while the test
		// runs.
		long half = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1296;
		csTextFile src = new csTextFile();
		Assert.True(src.parse("#1 5 0\n#9 1234\n#100\n@ 1 0 513 " + half + "\n0000\n@ 3 0 0 0\n0000\n@ 7102 0 3 0\n#101\n@ 8001 1000 0 1 0\nFlag\nA flag\n\n"));
		Assert.True(src.readScene(1));
		new csGame().parseItem(src);
		Assert.False(csItemHelper.NewSellings(false));
		Assert.Equal(1000, csItemHelper.infos.Find(i => i.id == 8001).nGold);
		// 8001 comes only in the #101 catalogue scene, not among the owned items.
		Assert.Null(csItemHelper.GetItem(8001));
		Assert.Equal(3, csItemHelper.GetStock(7102));
		Assert.Equal(1234, csGame.my.Gold);
		ShopItem busy = csItemHelper.GetItem(1), ready = csItemHelper.GetItem(3);
		Assert.Equal(513, busy.nParam);
		Assert.InRange(busy.GetLeftSecond(), 1290, 1296);
		Assert.InRange(busy.GetReadyRate(), 0.49f, 0.51f);
		Assert.Equal(0, ready.GetLeftSecond());
		Assert.Equal(1f, ready.GetReadyRate());
	}
}
