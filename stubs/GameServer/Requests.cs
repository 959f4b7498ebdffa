// Stand-in for the game's own server: the ReqURL answers, in csTextFile's format, computed from accounts, mail, items and areas kept in memory.
// Every answer opens with "#1 <ASP key> <result> ...". Owned items (scene 100): "@ id used param when" (when = unix seconds):
// a unit (id 0..4) has used = research step, param = skill bits, when = ready time, and its spec as the text line; others param = count.
// Catalogue (scene 101): "@ id goldPrice level enable msPrice" + name, description, SKU lines (a skin's SKU line is its bonus).
// Ids as csItemHelper groups them: 1000~1004 store items (paid in the store only), 7000~ gold, 7100+skill, 7200+unit+5*n skins, 8000~ flags.
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServerStandIn {
    public class Account {
        public int RID, Exp, Avatar, flag, Win, Lose, Star, MS, Researched, Gadget, UsedStar, Gold, Team, LastRank = -1;
        public string UUID, Name, URL = "", LOC = "";
        public Mech[] mechs = new Mech[5];
        public Dictionary<int, int> items = new Dictionary<int, int>();
        public HashSet<string> redeemed = new HashSet<string>();
    }

    public class Mech {
        public int skills, step;
        public long ready;
        public string spec = new string('0', 27);
    }

    public class MailItem {
        public int id, from, to, type, param;
        public bool unread = true, delFrom, delTo;
        public long when;
        public string text;
    }

    public class Area {
        public int id, team, defLevel, level, unitLevel, red, blue;
        public string scene;
    }

    public class Goods {
        public int id, gold, ms, param;
        public string name, sku = "";
    }

    class Text {
        readonly StringBuilder sb = new StringBuilder();
        public Text Scene(int n, params long[] args) { return Head("#" + n, args); }
        public Text Record(params long[] args) { return Head("@", args); }
        Text Head(string head, long[] args) {
            sb.Append(head);
            foreach (long a in args) sb.Append(' ').Append(a);
            sb.Append('\n');
            return this;
        }
        public Text Line(string s) { sb.Append((s ?? "").Replace('\r', ' ').Replace('\n', ' ')).Append('\n'); return this; }
        public override string ToString() { return sb.ToString(); }
    }

    public partial class GameServer {
        const string Version = "local";
        static readonly int[,] DefaultSkills = { { 1, 4 }, { 1, 10 }, { 1, 14 }, { 1, 2 }, { 1, 21 } };
        readonly List<Account> accounts = new List<Account>();
        readonly List<MailItem> mails = new List<MailItem>();
        readonly List<Area> areas = new List<Area>();
        readonly List<Goods> goods = new List<Goods>();
        readonly Dictionary<string, int> codes = new Dictionary<string, int> { { "WELCOME", 500 } };
        int nextRID = 1000, nextMail;

        public GameServer() {
            for (int j = 0; j < 5; j++)
                for (int i = 1; i <= 7; i++)
                    areas.Add(new Area { id = j * 10 + i, team = i < 4 ? 0 : i > 4 ? 1 : -1, defLevel = Math.Abs(4 - i) + 1,
                        level = 5 - Math.Abs(4 - i), unitLevel = j + 1, scene = "Arena00" });
            int[] ms = { 10, 55, 275, 600 };
            for (int i = 0; i < 4; i++) goods.Add(new Goods { id = 1000 + i, name = ms[i] + " MS", sku = "ms" + ms[i] });
            goods.Add(new Goods { id = 1004, name = "No Ads", sku = "noads" });
            int[] gold = { 1000, 5500, 12000 }, cost = { 10, 50, 100 };
            for (int i = 0; i < 3; i++) goods.Add(new Goods { id = 7001 + i, param = gold[i], ms = cost[i], name = gold[i] + " G" });
            foreach (int s in new[] { 2, 9, 13, 14 }) goods.Add(new Goods { id = 7100 + s, param = 3, ms = 5, name = "Extra skill x3" });
            for (int i = 7205; i < 7215; i++) goods.Add(new Goods { id = i, gold = 3000, name = "Skin", sku = i < 7210 ? "Ab" : "Bb" });
            foreach (int f in new[] { 8001, 8003, 8004, 8005 }) goods.Add(new Goods { id = f, gold = 1000, name = "Flag" });
        }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        static int Pow(int b, int e) { return e < 0 ? 0 : (int)Math.Pow(b, e); }
        static Text R(int key, params long[] args) { long[] a = new long[args.Length + 1]; a[0] = key; args.CopyTo(a, 1); return new Text().Scene(1, a); }
        static string Error(string msg) { return R(117, -1).Line("Server").Scene(10).Line(msg).Scene(11, 888).Line("OK").ToString(); }
        Account Find(int RID) { return accounts.Find(a => a.RID == RID); }
        static Mech MechOf(Account a, int unit) { return unit >= 0 && unit < 5 ? a.mechs[unit] : null; }

        static int I(Dictionary<string, string> p, string key) {
            int n;
            return p.TryGetValue(key, out string v) && int.TryParse(v, out n) ? n : 0;
        }

        // csTextFile.StringToBase64URLSafe's counterpart.
        static string S(Dictionary<string, string> p, string key) {
            if (!p.TryGetValue(key, out string v) || v.Length == 0) return "";
            v = v.Replace('-', '+').Replace('_', '/').TrimEnd('=');
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(v + new string('=', (4 - v.Length % 4) % 4))); } catch (FormatException) { return v; }
        }

        string Answer(Conn c, string request) {
            Console.WriteLine("[" + c.id + "] " + request);
            int q = request.IndexOf('?');
            string path = q < 0 ? request : request.Substring(0, q);
            Dictionary<string, string> p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (q >= 0)
                foreach (string kv in request.Substring(q + 1).Split('&')) {
                    int e = kv.IndexOf('=');
                    if (e > 0) p[kv.Substring(0, e)] = kv.Substring(e + 1);
                }
            switch (path) {
            case "ACC_LogIn_MC2.asp": return LogIn(c, p);
            case "Area_Update.asp": return AreaUpdate(p);
            case "Google_Purchase.asp": return R(10, -1).ToString();
            }
            Account a = c.account;
            if (a == null) return Error("Not logged in.");
            switch (path) {
            case "INFO_Update.asp": return Info(a, p);
            case "MC2_ITEM_Update.asp": return Item(a, p);
            case "MC2_Rank_Result.asp": return Rank(a, p);
            case "MC2_Mail_List.asp": return Mail(a, p);
            case "SEND_Invite.asp": return Invite(p);
            case "LOC_Update.asp": return R(108, 0).ToString();
            case "ACC_BonusResult.asp": return Redeem(a, p);
            case "ACC_Delete.asp":
                accounts.Remove(a);
                mails.RemoveAll(m => m.from == a.RID || m.to == a.RID);
                c.account = null;
                return R(999, 0).ToString();
            }
            return Error("Unknown request " + path);
        }

        Account NewAccount(string udid, string name, string url) {
            Account a = new Account { RID = ++nextRID, UUID = udid, Name = accounts.Exists(o => o.Name == name) ? name + nextRID : name, URL = url, Gold = 1000, MS = 20 };
            a.Team = accounts.FindAll(o => o.Team == 0).Count > accounts.FindAll(o => o.Team == 1).Count ? 1 : 0;
            for (int u = 0; u < 5; u++) {
                a.mechs[u] = new Mech { skills = DefaultSkills[u, 0] | DefaultSkills[u, 1] << 8 };
                a.Researched |= 3 << (u * 6);
                a.items[7200 + u] = 1;
            }
            a.Avatar = a.mechs[0].skills;
            a.items[8000] = a.items[8002] = 1;
            accounts.Add(a);
            mails.Add(new MailItem { id = ++nextMail, to = a.RID, type = 1, param = 500, when = Now(), text = "Welcome, commander! A gift of 500 G." });
            return a;
        }

        string LogIn(Conn c, Dictionary<string, string> p) {
            string udid = p.TryGetValue("UDID", out string u) ? u : "";
            Account a = accounts.Find(o => o.UUID == udid) ?? NewAccount(udid, S(p, "Name"), S(p, "URL"));
            if (c.locale.Length > 0) a.LOC = c.locale;
            c.account = a;
            int unread = mails.FindAll(m => m.to == a.RID && !m.delTo && m.unread).Count;
            int read = mails.FindAll(m => m.to == a.RID && !m.delTo && !m.unread).Count;
            int rank = Ranked().IndexOf(a);
            Text t = R(1, 0, 1, read, unread).Line(Version)
                .Scene(2, a.RID, a.Exp, a.Avatar, a.flag, a.Win, a.Lose, a.Star, a.MS, a.Researched, NextTurn(), a.Gadget, a.UsedStar, a.Gold, a.Team)
                .Line(a.Name).Line(a.LOC)
                .Scene(32, rank, a.LastRank < 0 ? rank : a.LastRank);
            a.LastRank = rank;
            return t.ToString();
        }

        static long NextTurn() { return 300 - Now() % 300; }

        List<Account> Ranked() {
            List<Account> list = new List<Account>(accounts);
            list.Sort((x, y) => x.Win != y.Win ? y.Win - x.Win : x.Exp != y.Exp ? y.Exp - x.Exp : x.RID - y.RID);
            return list;
        }

        string Info(Account a, Dictionary<string, string> p) {
            int type = I(p, "Type"), param = I(p, "Param");
            long result = param;
            switch (type) {
            case 1:
                string name = S(p, "Param").Trim();
                bool ok = name.Length > 0 && !accounts.Exists(o => o != a && o.Name == name);
                if (ok) a.Name = name;
                result = ok ? 1 : 0;
                break;
            case 4: a.MS += param; break;
            case 8:
                a.Avatar = param;
                if (MechOf(a, param >> 24) != null) a.mechs[param >> 24].skills = param & 0xffffff;
                break;
            case 9: a.Gold += I(p, "Price"); a.MS += I(p, "MS"); break;
            case 17:
                int cost = Math.Min(1000 * (1 + a.UsedStar), 10000);
                if (param != a.Team && a.Gold >= cost) { a.Gold -= cost; a.Team = param; a.UsedStar++; }
                result = a.Team;
                break;
            case 18: if (a.Gadget >= 10) { a.Gadget -= 10; a.MS += param; } break;
            case 19: a.flag = param; break;
            case 20: result = a.Gold >= param ? 0 : -1; if (result == 0) a.Gold -= param; break;
            default: return Error("Unknown INFO_Update type " + type);
            }
            Text t = R(3, type, 0, a.MS, a.Star, NextTurn(), a.UsedStar).Scene(2, result);
            if (type == 1) t.Line(a.Name);
            if (type == 8) t.Line(MechOf(a, param >> 24)?.spec);
            return t.Scene(9, a.Gold, a.Exp).Scene(7, a.Gadget).ToString();
        }

        string Item(Account a, Dictionary<string, string> p) {
            int w = I(p, "W"), id = I(p, "C"), param = I(p, "P"), rslt = id, lack = 0;
            Mech m = MechOf(a, id);
            Goods g = goods.Find(o => o.id == id);
            int price = g == null ? 0 : w == 1 ? g.ms : g.gold;
            if ((w == 1 || w == 3) && price <= 0 || w >= 4 && m == null) return Error("Not for sale this way: " + id);
            switch (w) {
            case -1: case 0: rslt = 0; break;
            case 1: case 3:
                if ((w == 1 ? a.MS : a.Gold) < price) { lack = w == 1 ? 8 : 9; break; }
                if (w == 1) a.MS -= price; else a.Gold -= price;
                if (id >= 7000 && id < 7100) a.Gold += g.param;
                else a.items[id] = (a.items.TryGetValue(id, out int n) ? n : 0) + Math.Max(g.param, 1);
                break;
            case 2:
                if (!a.items.TryGetValue(id, out int stock) || stock <= 0) lack = -1;
                else if (stock == 1) a.items.Remove(id);
                else a.items[id] = stock - 1;
                break;
            case 4:
                if (a.Gold < param) { lack = 9; break; }
                a.Gold -= param;
                m.spec = S(p, "SPEC");
                break;
            case 5: m.skills = param & 0xffffff; break;
            case 6:
                if (a.MS < param) { lack = 8; break; }
                a.MS -= param;
                m.ready = 0;
                break;
            case 7: case 8: lack = Research(a, m, id, param, w == 8); break;
            default: return Error("Unknown MC2_ITEM_Update W=" + w);
            }
            if (lack < 0) return R(5, -1).ToString();
            if (lack > 0) return R(5, -1).Scene(lack, lack == 8 ? a.MS : a.Gold).ToString();
            Text t = R(5, rslt).Scene(8, a.MS).Scene(9, a.Gold).Scene(7, a.Gadget).Scene(6, a.Researched).Scene(100);
            for (int u = 0; u < 5; u++) t.Record(u, a.mechs[u].step, a.mechs[u].skills, a.mechs[u].ready).Line(a.mechs[u].spec);
            foreach (KeyValuePair<int, int> it in a.items) t.Record(it.Key, 0, it.Value, 0);
            if (w == -1) {
                t.Scene(101);
                foreach (Goods o in goods) t.Record(o.id, o.gold, 0, 1, o.ms).Line(o.name).Line(o.name).Line(o.sku);
            }
            return t.ToString();
        }

        // Step 0: gadget; step 1: gadget and gold, then (order - 1) hours; step 2: gadget once ready. With MS (bMS): done at once.
        // Returns the lacking resource's scene (8 MS, 9 gold), -1 for anything else lacking, 0 when done.
        int Research(Account a, Mech m, int unit, int order, bool bMS) {
            int bit = 1 << (unit * 6 + order), gadget = Pow(3, order - 2) * 5;
            if ((a.Researched & bit) != 0) return -1;
            if (bMS) {
                int need = Math.Clamp(3 - m.step, 1, 3) * Pow(3, order - 1) * 5;
                if (a.MS < need) return 8;
                a.MS -= need;
            } else {
                if (a.Gadget < gadget || m.step == 2 && Now() < m.ready) return -1;
                if (m.step == 1 && a.Gold < Pow(10, order)) return 9;
                a.Gadget -= gadget;
                if (m.step == 1) { a.Gold -= Pow(10, order); m.ready = Now() + (order - 1) * 3600; }
                if (m.step < 2) { m.step++; return 0; }
            }
            a.Researched |= bit;
            m.step = 0;
            return 0;
        }

        string Rank(Account a, Dictionary<string, string> p) {
            List<Account> list = Ranked();
            int mine = list.IndexOf(a), from = Math.Max(I(p, "S"), 0);
            Text t = R(6, 0).Scene(11, mine, a.LastRank < 0 ? mine : a.LastRank);
            a.LastRank = mine;
            for (int i = from; i < Math.Min(list.Count, from + I(p, "L")); i++)
                t.Record(i + 1, list[i].Exp, list[i].Win, list[i].Lose, list[i].RID).Line(list[i].Name);
            return t.ToString();
        }

        string Mail(Account a, Dictionary<string, string> p) {
            int ac = I(p, "AC"), id = I(p, "P");
            MailItem m = mails.Find(o => o.id == id);
            switch (ac) {
            case 0: case 5:
                Text t = R(6, 0).Scene(11);
                foreach (MailItem o in mails) {
                    if (ac == 0 ? o.to != a.RID || o.delTo : o.from != a.RID || o.delFrom) continue;
                    Account other = Find(ac == 0 ? o.from : o.to);
                    t.Record(o.id, ac == 0 ? o.from : o.to, o.type, o.param, o.unread ? 1 : 0, o.when)
                        .Line(o.text).Line(other?.Name ?? (o.from == 0 ? "Admin" : "")).Line(other?.URL);
                }
                return t.ToString();
            case 2:
                int claim = m != null && m.to == a.RID && m.unread && m.type >= 1 && m.type <= 3 ? 1 : 0;
                if (claim == 1 && m.type == 3) a.Exp += m.param;
                if (m != null && m.to == a.RID) m.unread = false;
                return R(6, 0, id, claim).ToString();
            case 3:
                if (m != null && m.from == a.RID && m.unread) mails.Remove(m);
                else if (m != null) { m.delTo |= m.to == a.RID; m.delFrom |= m.from == a.RID; }
                return R(6, 0, id).ToString();
            case 4:
                string to = S(p, "TO").Trim();
                Account target = int.TryParse(to, out int rid) ? Find(rid) : accounts.Find(o => o.Name == to);
                if (target == null) return R(6, 0, 0, -1).ToString();
                if (a.Gold < 100) return R(6, 0, 0, -3).ToString();
                a.Gold -= 100;
                mails.Add(new MailItem { id = ++nextMail, from = a.RID, to = target.RID, when = Now(), text = S(p, "MSG") });
                return R(6, 0, nextMail, a.Gold).Scene(11).Line(target.Name).ToString();
            }
            return Error("Unknown MC2_Mail_List AC=" + ac);
        }

        string Invite(Dictionary<string, string> p) {
            Account target = Find(I(p, "tid"));
            if (target == null) return R(7, 0).ToString();
            foreach (Conn c in conns)
                if (c.account == target) Send(c, Frame(8, w => { w.Write(S(p, "title") + ": " + S(p, "msg")); w.Write(5f); }));
            return R(7, 1).Line(target.Name).ToString();
        }

        public void AddCode(string code, int gold) {
            lock (gate) codes[code.ToUpperInvariant()] = gold;
        }

        // An operator's grant to a player (as arena earnings would give); the game sees it in its next reply.
        public void Grant(int RID, int gold, int ms, int gadget) {
            lock (gate) {
                Account a = Find(RID);
                if (a != null) { a.Gold += gold; a.MS += ms; a.Gadget += gadget; }
            }
        }

        string Redeem(Account a, Dictionary<string, string> p) {
            string code = S(p, "RC").Trim().ToUpperInvariant();
            if (!codes.TryGetValue(code, out int gold) || !a.redeemed.Add(code)) return R(11, -1).Scene(10).Line("Invalid or used code: " + code).ToString();
            a.Gold += gold;
            return R(11, gold).Scene(9, a.Gold).Scene(10).Line("Code " + code + ": +" + gold + " G").ToString();
        }

        // T=0 one area, 100 all areas, 1 owner change, 2 safe-return earnings, 4 unit damage (100 = destroyed), 101 army counts.
        string AreaUpdate(Dictionary<string, string> p) {
            int t = I(p, "T"), id = I(p, "P"), p1 = I(p, "P1"), p2 = I(p, "P2"), p3 = I(p, "P3");
            Area area = t == 0 || t == 1 || t == 101 ? areas.Find(o => o.id == id) : null;
            Account who = t == 2 || t == 4 ? Find(id) : null;
            if (area != null && t == 1) area.team = p1;
            if (area != null && t == 101) { area.red = p1; area.blue = p2; }
            if (who != null && t == 2) { who.Gold += p1; who.Exp += p2; who.Gadget += p3; }
            if (who != null && t == 4 && MechOf(who, p1) != null) {
                who.mechs[p1].ready = Now() + (long)(p2 * 0.144 * 3600 / 20);
                if (p2 >= 100) who.Lose++;
                if (p2 >= 100 && Find(p3) != null) Find(p3).Win++;
            }
            Text r = R(12, 0).Line(Version);
            if (area != null) r.Scene(2, area.team, area.unitLevel, area.level).Line(area.scene);
            if (t == 100) {
                r.Scene(100);
                foreach (Area o in areas) r.Record(o.id, o.team, o.defLevel, o.level, o.red, o.blue);
            }
            return r.ToString();
        }
    }
}
