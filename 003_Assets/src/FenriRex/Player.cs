/*
 * Holds one player's profile and record, which three read methods fill from csNetwork in the field
 * order of each incoming message layout. Level comes from experience on a base-2.5 logarithmic
 * curve. Grade compares the win rate with thresholds that rise with level. Avatar packs a type
 * into its top byte and three skills into its lower three bytes.
 */
using UnityEngine;
using System;

public class Player {
    public int RID;
    public string Name;
    public string strSpec;
    public string URL;
    public int Exp;
    public int Avatar;
    public int flag;
    public int Purchased;
    public int UsedStar;
    public int Win;
    public int Lose;
    public int Gold;
    public int Gadget;
    public uint SRDHK;
    public string UUID;
    public string LOC;

    public int idTeam;
    public int nRank, nLastRank;
    public float ping;

    public Texture imgProfile = null;

    public void Receive(csNetwork nt) {
        RID = nt.ReadInt();
        Exp = nt.ReadInt();
        Avatar = nt.ReadInt();
        Name = nt.ReadString();
    }

    public void ReceiveEx(csNetwork nt) {
        RID = nt.ReadInt();
        Exp = nt.ReadInt();
        Avatar = nt.ReadInt();
        flag = nt.ReadInt();
        Name = nt.ReadString();
    }

    /// <summary>
    /// The final string holds the name, spec and URL on separate lines, with an optional fourth
    /// line for the location, so it expects at least three lines.
    /// </summary>
    public void ReceiveMC(csNetwork nt) {
        RID = nt.ReadInt();
        Exp = nt.ReadInt();
        Avatar = nt.ReadInt();
        flag = nt.ReadInt();
        idTeam = nt.ReadInt();
        SRDHK = (uint)nt.ReadInt();

        string[] strs = nt.ReadString().Split('\n');
        if (strs != null) {
            Name = strs[0];
            strSpec = strs[1];
            URL = strs[2];
            if (strs.Length > 3) LOC = strs[3];
        }
    }

    static string[] strGrade = new string[] {
        "SS", "S+", "S", "S-",
        "A+", "A", "A-",
        "B+", "B", "B-", 
        "C+", "C", "C-", "D+", "D", "D-" };

    public string Grade() {
        return Grade(this);
    }

    /// <summary>
    /// Fewer than ten games or a level of 0 gives "R". Otherwise the win rate is placed between mid
    /// (lv*1%) and top (25% + lv*2.5%), with lv capped at 25. A rate at or above top gives "SS" and
    /// a rate of zero gives "D-". A rate up to mid maps to indices 8 to 15, and a rate between mid
    /// and top maps to indices 1 to 8. Example at lv 10: mid is 0.1 and top is 0.5, so a rate of
    /// 0.3 gives index 4, "A+", and 0.05 gives index 12, "C-".
    /// </summary>
    public static string Grade(Player info) {
        if (info.Win + info.Lose < 10 || info.Level() == 0f)
            return "R";
        float wp = (float)info.Win / ((float)info.Win + (float)info.Lose);

        float lv = Mathf.Min(info.Level(), 25);

        float mid = lv * 0.01f;
        float top = 0.25f + lv * 0.025f;
        int gi = 8;

        if (wp >= top)
            return strGrade[0];
        if (wp == 0)
            return strGrade[strGrade.Length-1];
        else if (wp <= mid) {
            gi = (int)(16 - (wp / mid) * 8);    
        } else {
            gi = (int)(8 - ((wp - mid) / (top - mid)) * 8);
        }
        return strGrade[gi];
    }

    public float Level() {
        return CalcLevel( Exp );
    }

    public int nType { get { return (Avatar >> 24) & 0xff; } }
    public csUnitBase.Skill skill0 { get { return (csUnitBase.Skill)(Avatar & 0xff); } }
    public csUnitBase.Skill skill1 { get { return (csUnitBase.Skill)((Avatar >> 8) & 0xff); } }
    public csUnitBase.Skill skill2 { get { return (csUnitBase.Skill)((Avatar >> 16) & 0xff); } }
    

    /// <summary>
    /// Level is the base-2.5 logarithm of (exp + 25) / 20, so 25 exp gives level 1 and 100 exp
    /// gives level 2.
    /// </summary>
    public static float CalcLevel(int nExp) {
        return Mathf.Log((nExp+25f)/20f) / Mathf.Log(2.5f);
    }

    /// <summary>
    /// Players match by RID alone.
    /// </summary>
    public override bool Equals(object obj)
    {
        Player p = (Player)obj;
        return p.RID == RID;
    }

    public bool hasValidFID() {
        return URL != null && URL.Length > 0;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Clears the progress and currency counters; identity fields such as RID, Name and Avatar are
    /// left unchanged.
    /// </summary>
    public void Reset() {
        Exp = Win = Lose = Purchased = UsedStar = Gadget = Gold = 0;
    }

    public string strFancyName {
        get {
            float lv = Level();
            // The localized text holds names separated by '/'; the level minus one picks a name,
            // clamped to the 24th. From level 24 a number is appended, so level 26.3 gives the
            // last name plus " 2".
            string str = csText.get(csText.Type.FANCY_LEVEL_NAME).Split('/')[(int)Mathf.Clamp(lv-1, 0, 23)];
            if (lv >= 24) str += " " + ((int)lv - 24);
            return str;
        }
    }
}
