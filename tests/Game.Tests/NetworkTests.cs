using System.Collections.Concurrent;
using System.Threading;
using GameServerStandIn;
using Xunit;

public class NetworkTests {
	/// <summary>
	/// Fails the test unless the connect callback reports success within five seconds.
	/// </summary>
	static csNetwork Connect(int port) {
		ManualResetEventSlim up = new ManualResetEventSlim();
		csNetwork net = new csNetwork();
		net.Connect(0, "127.0.0.1", port, (con, ok) => { if (ok) up.Set(); }, null);
		Assert.True(up.Wait(5000));
		return net;
	}

	static void EnterWarfare(csNetwork net, int room) {
		ManualResetEventSlim done = new ManualResetEventSlim();
		net.EnterWarfare(0, room, (id, nTotal, players) => done.Set());
		Assert.True(done.Wait(5000));
	}

	[Fact]
	public void TwoPlayersInOneRoomExchangeTalkAndSync() {
		GameServer server = new GameServer();
		int port = server.Start(0);
		csNetwork a = Connect(port), b = Connect(port);
		try {
			ManualResetEventSlim entered = new ManualResetEventSlim();
			BlockingCollection<(int idFrom, byte evt, byte[] data)> got = new BlockingCollection<(int, byte, byte[])>();
			a.SetTeamPlayCallBacks((nT, info) => entered.Set(), null);
			b.cbTalk = (idFrom, evt, data) => got.Add((idFrom, evt, data));
			EnterWarfare(a, 11);
			EnterWarfare(b, 11);
			Assert.True(entered.Wait(5000));

			a.Talk(0, 7, 0, new byte[] { 1, 2 }, false);
			a.Sync(7, 3, new byte[] { 9 }, false);
			// The talk must arrive before the sync; a single timed-out take fails the test.
			Assert.True(got.TryTake(out var talk, 5000));
			Assert.True(got.TryTake(out var sync, 5000));
			// Data is joined into text so arrays compare by value.
			Assert.Equal((7, (byte)0, "1,2"), (talk.idFrom, talk.evt, string.Join(",", talk.data)));
			Assert.Equal((7, (byte)3, "9"), (sync.idFrom, sync.evt, string.Join(",", sync.data)));
		} finally {
			a.Disconnect();
			b.Disconnect();
			server.Stop();
		}
	}
}
