// Stand-in for the game's own server: TCP on 127.0.0.1 in csNetwork's protocol (see the top of csNetwork.cs): connections, rooms, relay, pushes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServerStandIn {
    public class Conn {
        public int id, room;
        public bool war;
        public string locale = "";
        public Account account;
        public TcpClient tcp;
        public Stream stream;
    }

    public partial class GameServer {
        public const int MaxWarPlayers = 20;
        readonly object gate = new object();
        readonly List<Conn> conns = new List<Conn>();
        TcpListener listener;
        int nextConn;
        bool shuttingDown;

        // Listens on 127.0.0.1:port (0 = any free port); returns the bound port.
        public int Start(int port) {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() {
            listener.Stop();
            lock (gate) foreach (Conn c in conns.ToArray()) c.tcp.Close();
        }

        // A text line shown by csGame.OnNotification on every connected game.
        public void Notify(string text) {
            lock (gate) foreach (Conn c in conns) Send(c, Frame(8, w => { w.Write(text); w.Write(5f); }));
        }

        // System notify type 1 (csGame.OnSystemNotify): seconds left; <= 0 makes the games disconnect. War entries are refused from now on.
        public void Shutdown(int seconds) {
            lock (gate) {
                shuttingDown = true;
                foreach (Conn c in conns) Send(c, Frame(9, w => { w.Write(1); w.Write(seconds); }));
            }
        }

        void Accept() {
            try {
                while (true) {
                    Conn c = new Conn { tcp = listener.AcceptTcpClient() };
                    c.stream = c.tcp.GetStream();
                    lock (gate) {
                        c.id = ++nextConn;
                        conns.Add(c);
                        Send(c, Frame(1, w => w.Write(c.id)));
                    }
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            } catch (SocketException) {
            } catch (ObjectDisposedException) {
            }
        }

        void Serve(Conn c) {
            try {
                byte[] head = new byte[4];
                while (true) {
                    c.stream.ReadExactly(head, 0, 4);
                    byte[] frame = new byte[BitConverter.ToInt32(head, 0)];
                    c.stream.ReadExactly(frame, 0, frame.Length);
                    BinaryReader rd = new BinaryReader(new MemoryStream(frame, 1, frame.Length - 1));
                    lock (gate) Handle(c, frame[0], rd);
                }
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            }
            lock (gate) {
                LeaveWar(c);
                conns.Remove(c);
            }
            c.tcp.Close();
        }

        void Handle(Conn c, byte cmd, BinaryReader rd) {
            switch (cmd) {
            case 1: Send(c, Frame(2, null)); break;
            case 2: LeaveWar(c); c.room = rd.ReadInt32(); break;
            case 3: c.locale = rd.ReadString(); break;
            case 4: rd.ReadInt32(); EnterWar(c, rd.ReadInt32()); break;
            case 5: string text = Answer(c, rd.ReadString()); Send(c, Frame(3, w => w.Write(text))); break;
            case 6: Relay(c, rd.ReadInt32(), rd.ReadInt32(), rd.ReadByte(), rd.ReadBoolean(), Rest(rd)); break;
            case 7: Relay(c, 0, rd.ReadInt32(), rd.ReadByte(), rd.ReadBoolean(), Rest(rd)); break;
            case 8: Console.WriteLine("report from RID " + (c.account?.RID ?? 0) + ": " + rd.ReadInt32()); break;
            }
        }

        static byte[] Rest(BinaryReader rd) {
            return rd.ReadBytes((int)(rd.BaseStream.Length - rd.BaseStream.Position));
        }

        // Talk/Sync: target 0 = the sender's room, -2/-3 = news room 2/3, > 0 = the player of that RID.
        void Relay(Conn from, int target, int idFrom, byte evt, bool echo, byte[] data) {
            byte[] f = Frame(5, w => { w.Write(idFrom); w.Write(evt); w.Write(data); });
            foreach (Conn c in conns) {
                bool to = target > 0 ? c.account != null && c.account.RID == target
                    : target == 0 ? c.war == from.war && c.room == from.room
                    : !c.war && c.room == -target;
                if (c == from ? echo : to) Send(c, f);
            }
        }

        void EnterWar(Conn c, int room) {
            LeaveWar(c);
            List<Conn> inRoom = conns.FindAll(o => o.war && o.room == room);
            int limit = shuttingDown ? -3 : inRoom.FindAll(o => o.account != null).Count >= MaxWarPlayers ? -2 : 0;
            if (limit < 0) {
                Send(c, Frame(4, w => { w.Write(room); w.Write(limit); }));
                return;
            }
            c.war = true;
            c.room = room;
            inRoom.Add(c);
            foreach (Conn o in inRoom)
                if (o != c) Send(o, Frame(6, w => { w.Write(inRoom.Count); WritePlayer(w, c); }));
            Send(c, Frame(4, w => {
                w.Write(room);
                w.Write(inRoom.Count);
                foreach (Conn o in inRoom) WritePlayer(w, o);
            }));
        }

        void LeaveWar(Conn c) {
            if (!c.war) return;
            c.war = false;
            foreach (Conn o in conns)
                if (o.war && o.room == c.room) Send(o, Frame(7, w => w.Write(c.account?.RID ?? 0)));
        }

        // As Player.ReceiveMC reads it; a connection without an account (the master server) is RID 0.
        void WritePlayer(BinaryWriter w, Conn c) {
            Account a = c.account ?? new Account { Name = "" };
            w.Write(a.RID); w.Write(a.Exp); w.Write(a.Avatar); w.Write(a.flag); w.Write(a.Team); w.Write(0);
            Mech m = MechOf(a, a.Avatar >> 24);
            w.Write(a.Name + "\n" + (m?.spec ?? "") + "\n" + a.URL + "\n" + a.LOC);
        }

        static byte[] Frame(byte cmd, Action<BinaryWriter> body) {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(0);
            w.Write(cmd);
            body?.Invoke(w);
            byte[] buf = ms.ToArray();
            BitConverter.GetBytes(buf.Length - 4).CopyTo(buf, 0);
            return buf;
        }

        static void Send(Conn c, byte[] frame) {
            try {
                c.stream.Write(frame, 0, frame.Length);
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            }
        }
    }
}
