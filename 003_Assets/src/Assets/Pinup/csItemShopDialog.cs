/*
 * Builds and runs the item shop dialog. Create instantiates the prefab and returns its component.
 * Start records the instance, labels the tabs, shows the purchased and gold counts and opens
 * defaultTab. Tab2Group shows only the items of the tab's group, lights that tab's trigger and
 * marks the view dirty; OnClick maps negative button ids to tabs. Update refreshes the two
 * resource labels every frame.
 */
using System;
using UnityEngine;

public class csItemShopDialog : csInAppShopDialog
{
    public csMsText[] tabs;
    public csSimpleTriggerGlow[] triggers;

    protected static string strDialogPrefab = "UI/pfMCDialog_ItemShop";
    public new static csItemShopDialog Create(MonoBehaviour root = null)
    {
        // Instantiate dialog
        GameObject panel = (GameObject)Instantiate(Resources.Load(strDialogPrefab));

        // Setup Dialog behavior
        csItemShopDialog dialog = panel.GetComponent<csItemShopDialog>();
        dialog.root = root;
        return dialog;
    }

    static public csItemShopDialog theInstance;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        theInstance = this;

        var strTabName = csText.get(csText.Type.INAPP_GROUPNAME).Split(new char[]{'/'});
        // Text piece i labels tabs[i+1] from piece 1 on, because tabs 0 and 1 hold the resource
        // counts.
        for (int i = 1; i < strTabName.Length; ++i)
            tabs[i+1].UpdateText( strTabName[i] );

        UpdateResourcesText();

        if (csCommandCenter.unitFocused)
            idMech = (int)csCommandCenter.unitFocused.unitTag;

        Tab2Group(defaultTab);
    }

    void Update()
    {
        UpdateResourcesText();
    }

    void UpdateResourcesText()
    {
        tabs[0].UpdateText(csGame.my.Purchased.ToString());
        tabs[1].UpdateText(csGame.my.Gold.ToString());
    }

    int idMech = -1;
    public void Tab2Group(int nTab)
    {
        // The array index is the tab number: 0 in-app, 1 gold, 2 extra skill, 3 skin, 4 flag.
        csItemHelper.Group[] groupList = new csItemHelper.Group[]
        {
            csItemHelper.Group.InAppItem,
            csItemHelper.Group.Gold, csItemHelper.Group.XtraSkill,
            csItemHelper.Group.SkinTexture, csItemHelper.Group.Flag
        };

        gameObject.SetActive( true );
        foreach(var item in items)
        {
            bool bInGroup = item.info.group == groupList[nTab];
            if (item.info.group == csItemHelper.Group.SkinTexture && bInGroup)
                bInGroup = item.info.id % 5 == idMech;
			item.gameObject.SetActive( bInGroup ); 
        }

        foreach (var i in triggers)
            i.bTrigger = false;

        triggers[nTab].bTrigger = true;
        view.SetDirty();
    }

    public override bool OnClick(int idButton, object param)
    {
        if (idButton < 0)
        {
            // Button -1 opens tab 0, and -3 opens tab 2.
            Tab2Group(-idButton-1);
            return true;
        }
        return base.OnClick(idButton, param);
    }

    public int defaultTab = 0;
}
