/*
 * Keeps two lists of shop entries: infos, the catalogue as received, and boughts, what the player
 * owns, with one entry per id. A ShopItem derives its group from its id range and turns a Unix
 * time into a UTC DateTime, which its timer methods count down to. Lookups for validity, stock,
 * spec and level read only boughts, while GetSkinSpec reads only the catalogue. NewSellings and
 * AddInfo share a flag that tells whether a catalogue request is pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Item ids: 0~4 units, 1000~1004 in-app (1004 no ads), 7000~7099 gold (7099 watch an ad),
// 7100+skill extra skills, 7200+unit+5*n skins, 8000~ flags.
public class ShopItem
{
    public int id;
    public csItemHelper.Group group;
    public int nParam;
    public int nUsed;
    public bool bEnable;
    public csLocaleString lsName, lsInfo;
    public string strSKU;
    public int nManaStone, nGold, nRequiredLevel;
    public DateTime tmWhen;

    // whole repair time: csCommandCenter sets tmWhen 25.92 sec. per damage %.
    const float tmFullRepair = 100 * 0.144f * 3600f / 20f;

    public ShopItem(int _id, int _nUsed, int _nParam, bool _bEnable, long _tmWhen)
    {
        id = _id;
        // Ranges are tested from the top: 8000 and up is Flag, 7200 and up SkinTexture, 7100 and
        // up XtraSkill, 7000 and up Gold, and anything lower, ids 0 to 4 included, is InAppItem.
        group = _id >= 8000 ? csItemHelper.Group.Flag : _id >= 7200 ? csItemHelper.Group.SkinTexture :
            _id >= 7100 ? csItemHelper.Group.XtraSkill : _id >= 7000 ? csItemHelper.Group.Gold : csItemHelper.Group.InAppItem;
        nUsed = _nUsed;
        nParam = _nParam;
        bEnable = _bEnable;
        // _tmWhen counts seconds from the Unix epoch, so tmWhen is in UTC and compares directly
        // with DateTime.UtcNow.
        tmWhen = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_tmWhen);
    }

    public ShopItem(int _id, int _nGold, int _nRequiredLevel, int _nUsed, bool _bEnable, csLocaleString _lsName, csLocaleString _lsInfo, string _strSKU, int _nManaStone, long _tmWhen)
        : this(_id, _nUsed, 0, _bEnable, _tmWhen)
    {
        nGold = _nGold;
        nRequiredLevel = _nRequiredLevel;
        lsName = _lsName;
        lsInfo = _lsInfo;
        strSKU = _strSKU;
        nManaStone = _nManaStone;
    }

    public int GetLeftSecond()
    {
        // Rounds up, so 0.2 s left reports 1, and gives 0 once tmWhen has passed.
        return Mathf.Max(0, Mathf.CeilToInt((float)(tmWhen - DateTime.UtcNow).TotalSeconds));
    }

    public float GetReadyRate()
    {
        // tmFullRepair works out to 2592 s, so 1296 s left gives 0.5; the rate is clamped to 0..1.
        return Mathf.Clamp01(1f - (float)(tmWhen - DateTime.UtcNow).TotalSeconds / tmFullRepair);
    }
}

public static class csItemHelper
{
    public enum Group {InAppItem, Gold, XtraSkill, SkinTexture, Flag}

    public static List<ShopItem> infos = new List<ShopItem>();
    static List<ShopItem> boughts = new List<ShopItem>();
    static bool bWaitSellings = false;

    // true: ask whether the catalogue must be requested; false: whether it is still awaited.
    public static bool NewSellings(bool bRequest)
    {
        if(bRequest)
        {
            // A request is pending only while infos is empty, and the flag stays set until AddInfo
            // clears it.
            bWaitSellings = infos.Count == 0;
        }
        return bWaitSellings;
    }

    public static void AddInfo(ShopItem item)
    {
        bWaitSellings = false;
        infos.Add(item);
    }

    public static ShopItem AddBoughtItem(ShopItem item)
    {
        boughts.RemoveAll(delegate(ShopItem old) { return old.id == item.id; });
        boughts.Add(item);
        return item;
    }

    public static ShopItem GetItem(int id)
    {
        return boughts.Find(delegate(ShopItem item) { return item.id == id; });
    }

    public static bool IsValid(int id)
    {
        return GetItem(id) != null;
    }

    public static int GetStock(int id)
    {
        ShopItem item = GetItem(id);
        return item != null ? item.nParam : 0;
    }

    public static void SetNewAvatar(int nAvatar)
    {
        // The top 8 bits pick the item id and the low 24 bits become its nParam, so 0x02000005
        // sets item 2's nParam to 5.
        ShopItem item = GetItem(nAvatar >> 24);
        if(item != null)
        {
            item.nParam = nAvatar & 0xffffff;
        }
    }

    public static string GetSpec(csUnitBase.Type type)
    {
        ShopItem item = GetItem((int)type);
        return item != null ? "" + item.lsInfo : null;
    }

    // researched skills + progress of the next research.
    public static float GetLevel(csUnitBase.Type type)
    {
        ShopItem item = GetItem((int)type);
        if(item == null)
        {
            return 0f;
        }
        int n = 0;
        // Two consecutive researches and nUsed 1 give 2 + 1/3; the count stops at the first gap or
        // at 6.
        while(n < 6 && csGame.IsResearched((int)type, n))
        {
            ++n;
        }
        return n + item.nUsed / 3f;
    }

    public static string GetSkinName(int id)
    {
        // Id 7212 gives unit Type 2 and skin number (7212 - 7200) / 5 = 2.
        return (csUnitBase.Type)(id % 5) + "#" + (id - 7200) / 5;
    }

    // a skin's bonus (UnitSpec.ParseBonus pairs) comes on the SKU line of its catalogue entry.
    public static string GetSkinSpec(int id)
    {
        ShopItem item = infos.Find(delegate(ShopItem info) { return info.id == id; });
        return item != null ? item.strSKU : null;
    }
}
