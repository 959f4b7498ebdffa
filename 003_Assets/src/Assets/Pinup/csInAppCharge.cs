/*
 * Fills one shop line from a catalogue entry and turns its button presses into game requests:
 * button 0 buys the item, and button 1 applies an owned extra skill, skin or flag to the focused
 * unit or to the player. The paths that wait on a reply show the wait indicator. OnResult then
 * hides it and has the owning dialog redraw every line, so dialog must be set before a click.
 */
using UnityEngine;

// A line of the item shop: button 0 buys, button 1 applies an owned item.
public class csInAppCharge : csMobileHelper
{
    public ShopItem info;
    public csMsText txtName, txtInfo;
    public Transform tIcon;
    [HideInInspector] public csInAppShopDialog dialog;

    public virtual void SetInfo(ShopItem info, Texture img)
    {
        this.info = info;
        txtName.UpdateText("" + info.lsName);
        txtInfo.UpdateText("" + info.lsInfo);
        if(img != null)
        {
            tIcon.renderer.material.mainTexture = img;
        }
    }

    public virtual void Redraw()
    {
    }

    public override bool OnClick(int idButton, object param = null)
    {
        csGame game = csGame.theGame;
        if(idButton == 0)
        {
            if(info.group == csItemHelper.Group.InAppItem)
            {
                // In-app ids start at 1000, so id 1003 passes 3; no wait indicator or OnResult
                // follows this call.
                game.MakeMoney(info.id - 1000);
            }
            else if(info.nManaStone > 0)
            {
                game.ShowWait(true);
                // An item priced in both mana stones and gold is bought with mana stones, because
                // that test comes first.
                game.RequestItemPurchaseWithToken(info.id, OnResult);
            }
            else if(info.nGold > 0)
            {
                game.ShowWait(true);
                game.RequestItemPurchaseWithGold(info.id, OnResult);
            }
            else
            {
                return false;
            }
            return true;
        }
        if(idButton != 1)
        {
            return false;
        }

        csUnitBase unit = csCommandCenter.unitFocused;
        switch(info.group)
        {
            case csItemHelper.Group.XtraSkill:
                // Extra-skill ids are 7100 plus the skill, so id 7103 gives Skill value 3.
                csUnitBase.Skill skill = (csUnitBase.Skill)(info.id - 7100);
                // typeAux[2] holds the extra skill. Pressing the equipped one clears it even with
                // no stock; any other skill needs stock above 0.
                if(unit.typeAux[2] != skill && csItemHelper.GetStock(info.id) <= 0)
                {
                    return false;
                }
                unit.typeAux[2] = (unit.typeAux[2] == skill) ? csUnitBase.Skill.None : skill;
                game.ShowWait(true);
                csCommandCenter.theCC.UpdateServerAvatar(false, OnResult);
                return true;
            case csItemHelper.Group.SkinTexture:
                if(!csItemHelper.IsValid(info.id))
                {
                    return false;
                }
                unit.spec.SetSkinType(info.id);
                game.ShowWait(true);
                game.RequestSpecUpdate((int)unit.unitTag, unit.spec.ToString(), 0, OnResult);
                return true;
            case csItemHelper.Group.Flag:
                if(!csItemHelper.IsValid(info.id))
                {
                    return false;
                }
                game.ShowWait(true);
                game.ChangeFlag(info.id, delegate(int nResult)
                {
                    // The flag is stored locally before OnResult runs, whatever nResult holds.
                    csGame.my.flag = info.id;
                    OnResult(nResult);
                });
                return true;
        }
        return false;
    }

    void OnResult(int nResult)
    {
        csGame.theGame.ShowWait(false);
        dialog.Redraw();
    }
}
