/*
 * Builds the shop list once in Start. Each enabled catalogue entry gets a clone of the hidden line
 * prefab under the scroll view, placed below the earlier lines of its column. The clone is then
 * filled and kept in items, so that Redraw can refresh every line.
 */
using UnityEngine;
using System.Collections.Generic;

// The item shop: one line (a clone of pfLine) per enabled catalogue item, listed per group.
public class csInAppShopDialog : csDialog
{
    public csScrollView view;
    public GameObject pfLine;
    public float fLineHeight = 1f;

    [HideInInspector] public List<csInAppCharge> items = new List<csInAppCharge>();

    public override void Start()
    {
        base.Start();

        pfLine.SetActive(false);
        int[] nLines = new int[10];
        foreach(ShopItem info in csItemHelper.infos)
        {
            if(!info.bEnable)
            {
                continue;
            }
            // A skin's column is 5 plus its unit, so id 7207 gives 7; other groups use their Group
            // value, 0 to 4.
            int k = (info.group == csItemHelper.Group.SkinTexture) ? 5 + info.id % 5 : (int)info.group;
            GameObject go = (GameObject)Instantiate(pfLine);
            go.SetActive(true);
            go.transform.parent = view.document;
            go.transform.localScale = pfLine.transform.localScale;
            // Because of the post-increment, a column's third line sits 2 * fLineHeight below the
            // prefab.
            go.transform.localPosition = pfLine.transform.localPosition + Vector3.down * fLineHeight * nLines[k]++;

            csInAppCharge line = go.GetComponent<csInAppCharge>();
            line.dialog = this;
            line.SetInfo(info, GetImage(info));
            line.Redraw();
            items.Add(line);
        }
    }

    Texture GetImage(ShopItem info)
    {
        switch(info.group)
        {
            case csItemHelper.Group.XtraSkill:
                return (Texture)csControl.texSkills[info.id - 7100];
            case csItemHelper.Group.Flag:
                return Resources.Load("imgFlag/" + info.id) as Texture;
        }
        // Gold, in-app and skin entries get no image.
        return null;
    }

    public void Redraw()
    {
        foreach(csInAppCharge item in items)
        {
            item.Redraw();
        }
    }
}
