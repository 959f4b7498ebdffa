/*
 * Client side of the game-server link. Connect starts a background thread that connects within 5
 * seconds and then loops: it reads length-prefixed frames and OnFrame dispatches each one by its
 * command byte to the registered callbacks, so every callback runs on that thread. The Welcome
 * frame marks the link connected and starts a 2-second ping timer. Outgoing requests build a frame
 * in memory with Frame, and Send patches in the length and writes it under a lock. URL replies are
 * matched to their callbacks through a FIFO queue. When reading stops for any reason, the thread
 * closes the link and reports false to both the connect and disconnect callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

// TCP link to the game server. Every frame, both ways: [int32 len][byte cmd][payload], little-endian,
// len = 1 + payload bytes; strings as BinaryWriter writes them (7-bit length, UTF-8).
// client -> server: 1 Ping, 2 EnterRoom(int room), 3 SetLocale(string), 4 EnterWarfare(int mode, int room),
//   5 ReqURL(string pathAndQuery), 6 Talk(int target, int idFrom, byte evt, bool echo, data...),
//   7 Sync(int idFrom, byte evt, bool echo, data...), 8 Report(int).
// server -> client: 1 Welcome(int idConnection), 2 Pong, 3 URL reply(string csTextFile text; replies keep request order),
//   4 Warfare(int room, int nTotal, player * nTotal), 5 Talk(int idFrom, byte evt, data...),
//   6 PlayerEnter(int nT, player), 7 PlayerLeave(int RID), 8 Notification(string, float tAlive), 9 SystemNotify(int type, int param1).
// player = int RID, Exp, Avatar, flag, idTeam, SRDHK, string "Name\nSpec\nURL\nLOC" (Player.ReceiveMC).
// Talk target: 0 = own room, -2/-3 = team news room 2/3, > 0 = the player of that RID. War rooms are apart from EnterRoom's.
public class csNetwork {
	public delegate void OnConnect(csNetwork con, bool bConnected);
	public delegate void OnTalk(int idFrom, byte type, byte[] data);
	public delegate void OnNotification(string strMessage, float tAlive);
	public delegate void OnSystemNotify(typeNotify msg);
	public delegate void OnPlayerEnter(int nT, Player info);
	public delegate void OnPlayerLeave(int RID);
	public delegate void OnWarfare(int idRoom, int nTotal, Player[] players);
	public delegate void OnNetwork_AckURL(csTextFile src);

	public class typeNotify {
		public int nNotifyType;
		public int nParam1;
	}

	/// <summary>
	/// Cursor over a Talk payload. Each getter advances nPos by the bytes it consumed: 4 for int or
	/// float, 2 for a half, 6 for GetHalf3, 8 for GetQuaternion, 12 for GetVector3. Reading past
	/// the end throws.
	/// </summary>
	public struct typeSerialized {
		public int idFrom;
		public byte evt;
		public byte[] szStream;
		public int nPos;

		public typeSerialized(int idFrom, byte evt, byte[] data) {
			this.idFrom = idFrom;
			this.evt = evt;
			// Null data becomes an empty array, so eof() is true at once.
			szStream = data ?? new byte[0];
			nPos = 0;
		}

		public int GetInt() { nPos += 4; return BitConverter.ToInt32(szStream, nPos - 4); }
		public float GetFloat() { nPos += 4; return BitConverter.ToSingle(szStream, nPos - 4); }
		public byte GetByte() { return szStream[nPos++]; }
		public bool GetBool() { return szStream[nPos++] != 0; }
		public float GetHalf() { nPos += 2; return (float) BitConverter.ToHalf(szStream, nPos - 2); }
		/// <summary>
		/// C# evaluates arguments left to right, so the components are read in x, y, z (and w)
		/// order.
		/// </summary>
		public Vector3 GetHalf3() { return new Vector3(GetHalf(), GetHalf(), GetHalf()); }
		public Quaternion GetQuaternion() { return new Quaternion(GetHalf(), GetHalf(), GetHalf(), GetHalf()); }
		public Vector3 GetVector3() { return new Vector3(GetFloat(), GetFloat(), GetFloat()); }
		/// <summary>
		/// Reads one length byte, then that many UTF-8 bytes. With length byte 3 at nPos 10, bytes
		/// 11 to 13 are decoded and nPos ends at 14.
		/// </summary>
		public string GetString() {
			int len = szStream[nPos++];
			nPos += len;
			return Encoding.UTF8.GetString(szStream, nPos - len, len);
		}
		public bool eof() { return nPos >= szStream.Length; }
		public void Skip(int n) { nPos += n; }
	}

	/// <summary>
	/// Static and shared by every connection: half of the last measured round trip.
	/// </summary>
	public static float fLatency = 0f;

	/// <summary>
	/// Two-byte encoding that GetHalf reads back.
	/// </summary>
	public static byte[] Float2Half(float f) {
		return BitConverter.GetBytes((Half) f);
	}

	public OnConnect cbConnect, cbDisconnect;
	public OnTalk cbTalk;
	public OnNotification cbNotification;
	public OnSystemNotify cbSystemNotify;
	/// <summary>
	/// Set locally when EnterRoom or EnterWarfare sends, without waiting for any confirmation.
	/// </summary>
	public int nRoomID = 0;
	public int idConnection = 0;

	OnPlayerEnter cbEnter;
	OnPlayerLeave cbLeave;
	OnWarfare cbWarfare;
	/// <summary>
	/// Pending ReqURL callbacks in send order. They are enqueued on callers' threads and dequeued
	/// on the reading thread, which is why every access locks the queue.
	/// </summary>
	Queue<ReqURLInfo> urls = new Queue<ReqURLInfo>();
	TcpClient client;
	NetworkStream stream;
	BinaryReader rd;
	bool bConnected, bClosed;
	System.Threading.Timer timerDisconnect, timerPing;
	Stopwatch watch = Stopwatch.StartNew();
	/// <summary>
	/// -1 means no ping is outstanding.
	/// </summary>
	float fPing = 0f, tPingSent = -1f;

	public void Connect(int idx, string ip, int port, OnConnect cbConnect, OnConnect cbDisconnect) {
		this.cbConnect = cbConnect;
		this.cbDisconnect = cbDisconnect;
		// A ":port" suffix on ip overrides the port argument: "host:7000" gives ip "host" and port
		// 7000.
		int p = ip.IndexOf(':');
		if(p >= 0) {
			port = int.Parse(ip.Substring(p + 1));
			ip = ip.Substring(0, p);
		}
		client = new TcpClient();
		// Connect returns at once. The outcome arrives through the callbacks, and a background
		// thread does not keep the process alive.
		Thread th = new Thread(delegate() { Run(ip, port); });
		th.IsBackground = true;
		th.Start();
	}

	void Run(string ip, int port) {
		try {
			// A refused connection makes Wait throw AggregateException, and a timeout throws
			// IOException. Both are filtered below and lead to the cleanup.
			if(!client.ConnectAsync(ip, port).Wait(5000))
				throw new IOException("timeout");
			stream = client.GetStream();
			byte[] head = new byte[4];
			while(true) {
				stream.ReadExactly(head, 0, 4);
				// The header value is 1 plus the payload length, so the frame array holds the
				// command byte followed by the payload.
				byte[] frame = new byte[BitConverter.ToInt32(head, 0)];
				stream.ReadExactly(frame, 0, frame.Length);
				// A new reader per frame skips the command byte. ReadInt and ReadString (used by
				// Player.ReceiveMC) read from it, so they are valid only while that frame is being
				// handled.
				rd = new BinaryReader(new MemoryStream(frame, 1, frame.Length - 1));
				OnFrame(frame[0]);
			}
		} catch(Exception e) {
			// Expected ends of the link are silent; any other exception, including one from a
			// callback, is logged.
			if(!(e is IOException || e is SocketException || e is ObjectDisposedException || e is AggregateException))
				UnityEngine.Debug.LogException(e);
		}
		Disconnect();
		bConnected = false;
		// cbConnect gets false here whether or not the link ever connected.
		if(cbConnect != null) cbConnect(this, false);
		if(cbDisconnect != null) cbDisconnect(this, false);
	}

	void OnFrame(byte cmd) {
		// Unknown commands are ignored, and unread payload bytes are dropped with the reader.
		switch(cmd) {
		case 1:
			idConnection = rd.ReadInt32();
			bConnected = true;
			// The first ping fires immediately, then every 2000 ms on a thread-pool thread.
			timerPing = new System.Threading.Timer(delegate(object o) { Ping(); }, null, 0, 2000);
			if(cbConnect != null) cbConnect(this, true);
			break;
		case 2:
			// A ping sent at 10.0 s and answered at 10.3 s gives fPing 0.3 and fLatency 0.15.
			// Resetting tPingSent allows the next ping.
			fPing = Now() - tPingSent;
			fLatency = fPing / 2f;
			tPingSent = -1f;
			break;
		case 3:
			ReqURLInfo info;
			// Replies come back in request order, so the head of the queue belongs to this reply.
			lock(urls) info = urls.Dequeue();
			csTextFile t = new csTextFile();
			t.parse(rd.ReadString());
			if(info.cb != null) info.cb(t);
			break;
		case 4:
			int idRoom = rd.ReadInt32();
			int nTotal = rd.ReadInt32();
			// A negative count reads no players, but the raw value still reaches cbWarfare as
			// nTotal.
			Player[] players = new Player[Math.Max(nTotal, 0)];
			for(int i = 0; i < players.Length; i++) {
				players[i] = new Player();
				players[i].ReceiveMC(this);
			}
			if(cbWarfare != null) cbWarfare(idRoom, nTotal, players);
			break;
		case 5:
			int idFrom = rd.ReadInt32();
			byte evt = rd.ReadByte();
			// Everything after idFrom and evt is handed over as data.
			byte[] data = rd.ReadBytes((int) (rd.BaseStream.Length - rd.BaseStream.Position));
			if(cbTalk != null) cbTalk(idFrom, evt, data);
			break;
		case 6:
			int nT = rd.ReadInt32();
			Player p = new Player();
			p.ReceiveMC(this);
			if(cbEnter != null) cbEnter(nT, p);
			break;
		case 7:
			int RID = rd.ReadInt32();
			if(cbLeave != null) cbLeave(RID);
			break;
		case 8:
			string msg = rd.ReadString();
			float tAlive = rd.ReadSingle();
			if(cbNotification != null) cbNotification(msg, tAlive);
			break;
		case 9:
			typeNotify n = new typeNotify();
			n.nNotifyType = rd.ReadInt32();
			n.nParam1 = rd.ReadInt32();
			if(cbSystemNotify != null) cbSystemNotify(n);
			break;
		}
	}

	float Now() {
		return (float) watch.Elapsed.TotalSeconds;
	}

	/// <summary>
	/// Writes a zero placeholder for the length and then the command byte; Send fills in the length
	/// later.
	/// </summary>
	BinaryWriter Frame(byte cmd) {
		BinaryWriter w = new BinaryWriter(new MemoryStream());
		w.Write(0);
		w.Write(cmd);
		return w;
	}

	void Send(BinaryWriter w) {
		byte[] buf = ((MemoryStream) w.BaseStream).ToArray();
		// The length excludes the 4 header bytes: a bare Ping frame of 5 bytes gets length 1.
		BitConverter.GetBytes(buf.Length - 4).CopyTo(buf, 0);
		try {
			// The lock keeps frames sent from different threads, such as the ping timer and
			// callers, from interleaving on the stream.
			lock(this) stream.Write(buf, 0, buf.Length);
		} catch {
			// Closing here makes the reading thread's pending read fail, which runs its cleanup
			// and callbacks.
			Disconnect();
		}
	}

	void Ping() {
		// At most one ping is in flight at a time.
		if(tPingSent >= 0f) return;
		tPingSent = Now();
		Send(Frame(1));
	}

	public bool isConnected() {
		return bConnected;
	}

	public float getCurPingTime() {
		// While waiting for a pong, reports the longer of the last ping and the current wait: last
		// 0.2 s and waiting 1.5 s gives 1.5.
		return tPingSent >= 0f ? Mathf.Max(fPing, Now() - tPingSent) : fPing;
	}

	public void Disconnect() {
		// The flag is tested and set under the lock, so only the first call closes the link; later
		// calls return at once.
		lock(this) {
			if(bClosed) return;
			bClosed = true;
		}
		CancelDelayedDisconnect();
		if(timerPing != null) timerPing.Dispose();
		client.Close();
	}

	/// <summary>
	/// Replaces any pending delayed disconnect. tDelay is in seconds: 2.5 schedules the close after
	/// 2500 ms.
	/// </summary>
	public void DelayedDisconnect(float tDelay) {
		CancelDelayedDisconnect();
		timerDisconnect = new System.Threading.Timer(delegate(object o) { Disconnect(); }, null, (int) (tDelay * 1000), Timeout.Infinite);
	}

	public void CancelDelayedDisconnect() {
		if(timerDisconnect != null) timerDisconnect.Dispose();
		timerDisconnect = null;
	}

	public int ReadInt() {
		return rd.ReadInt32();
	}

	public string ReadString() {
		return rd.ReadString();
	}

	public void EnterRoom(int idRoom) {
		nRoomID = idRoom;
		BinaryWriter w = Frame(2);
		w.Write(idRoom);
		Send(w);
	}

	public void SetLocale() {
		BinaryWriter w = Frame(3);
		w.Write(csLocale.getLanguage());
		Send(w);
	}

	public void SetTeamPlayCallBacks(OnPlayerEnter cbEnter, OnPlayerLeave cbLeave) {
		this.cbEnter = cbEnter;
		this.cbLeave = cbLeave;
	}

	public void EnterWarfare(int nMode, int idRoom, OnWarfare cb) {
		// The callback is stored before sending, so a fast reply on the reading thread already
		// finds it.
		cbWarfare = cb;
		nRoomID = idRoom;
		BinaryWriter w = Frame(4);
		w.Write(nMode);
		w.Write(idRoom);
		Send(w);
	}

	public void ReqURL(string path, OnNetwork_AckURL cb) {
		BinaryWriter w = Frame(5);
		w.Write(path);
		// Enqueued before sending for the same reason: a reply arriving first would otherwise find
		// the queue empty.
		lock(urls) urls.Enqueue(new ReqURLInfo(path, cb));
		Send(w);
	}

	public void Talk(int idTarget, int idFrom, byte evt, byte[] data, bool bEcho) {
		BinaryWriter w = Frame(6);
		w.Write(idTarget);
		w.Write(idFrom);
		w.Write(evt);
		w.Write(bEcho);
		// Data is written raw with no length prefix, because the receiver takes the rest of the
		// frame. Null data sends only the header fields.
		if(data != null) w.Write(data);
		Send(w);
	}

	public void Sync(int idFrom, byte evt, byte[] data, bool bEcho) {
		BinaryWriter w = Frame(7);
		w.Write(idFrom);
		w.Write(evt);
		w.Write(bEcho);
		if(data != null) w.Write(data);
		Send(w);
	}

	public void Report(int nReport) {
		BinaryWriter w = Frame(8);
		w.Write(nReport);
		Send(w);
	}
}
