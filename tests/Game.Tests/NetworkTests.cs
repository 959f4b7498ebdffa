using System.Collections.Concurrent;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using Xunit;

public class NetworkTests {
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
			Assert.True(got.TryTake(out var talk, 5000));
			Assert.True(got.TryTake(out var sync, 5000));
			Assert.Equal((7, (byte)0, "1,2"), (talk.idFrom, talk.evt, string.Join(",", talk.data)));
			Assert.Equal((7, (byte)3, "9"), (sync.idFrom, sync.evt, string.Join(",", sync.data)));
		} finally {
			a.Disconnect();
			b.Disconnect();
			server.Stop();
		}
	}

	[Fact]
	public void GuestLogsInThroughTheJobMachine() {
		GameServer server = new GameServer();
		int port = server.Start(0);
		try {
			Engine.Reset();
			Engine.loadedLevel = (int)csGame.Scene.LogIn;
			csGame.net = null;
			csGame.MainJob.Clear();
			csGame.my = new Player();
			csGame game = new GameObject("Game").AddComponent<csGame>();
			game.pfWait = new GameObject("Wait");
			csGame.servers[0].ip = "127.0.0.1:" + port;
			csGame.preferServer = 0;
			csGame.strGuestUUID = "guest-login-test";
			game.GuestConnection();
			for (int i = 0; i < 200 && csGame.my.RID == 0; i++) {
				Engine.Step(0.25f);
				Thread.Sleep(20);
			}
			Assert.True(csGame.my.RID > 0);
			Assert.Equal("GUEST", csGame.my.Name);
			Assert.Equal(1000, csGame.my.Gold);
			Assert.Contains(csGame.JOB.AFTER_HANDSHAKE, csGame.MainJob.ToArray());
		} finally {
			if (csGame.net != null) csGame.net.Disconnect();
			server.Stop();
		}
	}
}
