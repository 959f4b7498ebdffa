/*
 * Shows one mech skill in a dialog, switching between an upgrade panel for researched skills and a
 * research panel for the next skill in line. Update watches idMech and nOrder, and setting oldim
 * or oldorder to -1 forces it to reselect the panel and redraw on the next frame. Research
 * advances through ProgressResearch, either by meeting gadget, gold and ready-time conditions or
 * by paying Purchased currency through OnComplete; at progress 3 the skill is enabled and a
 * congratulation dialog appears. Skill text comes from '/'-separated lists indexed by skill id.
 */
using System;
using UnityEngine;

public class csUpgradeSkillDialog : csDialog
{
	public UnitSpec spec;
	/// <summary>
	/// orgSpec keeps the spec that was passed in, while spec is a separate UnitSpec built from it
	/// that this dialog reads.
	/// </summary>
	public UnitSpec orgSpec;
	private int nOrder;

    public csUpgradeSkillLine cooltime;
    public csUpgradeSkillLine power;
    public Transform iconSkill;
    public csMsText msInfo;
    public GameObject uiUpgrade;
    public GameObject uiResearch;
    public Transform[] tResearchProgress;

    public csSimpleColorLerp lerpComplete;

    public int idMech {get; private set;}

    /// <summary>
    /// Indexed by skill id; a nonzero entry (100) means the skill shows an effect-percentage line,
    /// and that value is the percentage base.
    /// </summary>
    public static int[] SkillEffect = new int[] {0, 0, 0, 0, 100, 0, 100, 0, 100, 100, 100, 100, 0, 100, 100, 0, 100, 0, 0, 100, 0, 100, 100, 0, 0};

    public static csDialog Create(int idMech, UnitSpec spec)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("UI/pfMCDialog_UpgradeSkill"));
        csUpgradeSkillDialog dlg = go.GetComponent<csUpgradeSkillDialog>();
        dlg.idMech = idMech;
        dlg.orgSpec = spec;
        dlg.spec = new UnitSpec(spec);
        return dlg;
    }

    public void SetSkill(csUnitBase.Skill skill)
    {
        int idxSkill = csSkillCommand.GetSkillIndex(idMech, skill);
        // Skills not offered for this mech give a negative index and are ignored.
        if (idxSkill >=0 ) {
            nOrder = idxSkill;
            bDirty = true;
        }
    }

    public csUnitBase.Skill GetSkill()
    {
        return csSkillCommand.AvailSkills[idMech, nOrder];
    }

    public bool bDirty = true;
	public override void Start () {
        base.Start();
        OnSkillChanged();
	}

    int oldim = -1;
    int oldorder = -1;
    public void Update()
    {
        if (oldim != idMech || oldorder != nOrder) {
            oldim = idMech;
            oldorder = nOrder;
            bDirty = true;
            OnSkillChanged();
        }
        // bDirty batches text redraws, so several changes in one frame cause a single UpdateText.
        if (bDirty) {
            UpdateText();
            bDirty = false;
        }
    }

    void OnSkillChanged()
    {
        uiUpgrade.SetActive(false);
        uiResearch.SetActive(false);
        // Researched skills get the upgrade panel, and the skill right after a researched one gets
        // the research panel; any other skill shows neither.
        if (csGame.IsResearched(idMech, nOrder)) {
            uiUpgrade.SetActive(true);

        } else if (csGame.IsResearched(idMech, nOrder - 1)) {
            uiResearch.SetActive(true);
        }
        bDirty = true;
    }
    void UpdateText()
    {
        int iSkill = (int)csSkillCommand.AvailSkills[idMech, nOrder];
        iconSkill.renderer.material.mainTexture = (Texture)csControl.texSkills[iSkill];

        // The title level is 1 plus the skin bonus level of this skill's power spec, offset by
        // nOrder from Skill1Power.
        msTitle.UpdateText(csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[iSkill] + " Lv." + (1 + spec.GetSkinBonusLevel(UnitSpec.Spec.Skill1Power + nOrder)));
        msMsg.UpdateText(csMsText.AutoLineFeed(csText.get(csText.Type.GARAGE_UNITSKILLHELP).Split('/')[iSkill], 25));
        // The panel chosen in OnSkillChanged decides which text block is filled.
        if (uiResearch.activeSelf) {
            UpdateResearchText(); 
        } else {
            UpdateUpgradeText();
        }
    }

    public static string GetSkillName(int idMech, csUnitBase.Skill skill, UnitSpec spec)
    {
        int nOrder = csSkillCommand.GetSkillIndex(idMech, skill);
        string skillname = csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[(int)skill];
        if (spec != null) {
            // Unlike the title in UpdateText, this level uses GetOrgLevel.
            skillname = skillname + "\nLv." + (1 + spec.GetOrgLevel(UnitSpec.Spec.Skill1Power + nOrder));
        }
        return skillname;
    }

    public string GetSkillStat()
    {
        int skill = (int)csSkillCommand.AvailSkills[idMech, nOrder];
        int tAcc = csUnitBase.SkillAccCount[skill];
        int value;
        float modifier = spec.GetTotal(UnitSpec.Spec.Skill1Power + nOrder);
        if (tAcc > 1) {
            // Multi-charge skills gain one charge per 0.1 of modifier above 1; a modifier of 1.2
            // adds 2.
            tAcc += (int)((modifier - 1) * 10); 
        }
        float fv;
        string sInfo = string.Empty;

        string[] str = (csText.get(csText.Type.GARAGE_UNITSKILLINFO)).Split('/');

        // The shown cooldown is the base cooldown divided by the total cooldown modifier.
        sInfo = string.Format(str[0], (csUnitBase.SkillCoolTime[skill]/ spec.GetTotal(UnitSpec.Spec.Skill1CoolTime + nOrder)));

        fv = csUnitBase.SkillEngaging[skill]* modifier;
        if (fv > 0) sInfo += "\n" + string.Format(str[1], fv);

        value = tAcc;
        // A count of one charge is not shown.
        if (value > 1) sInfo += "\n" + string.Format(str[2], value);
        value = (int)(modifier * SkillEffect[skill]);
        if (value > 0) sInfo += "\n" + string.Format(str[3], GetEffectRatio(skill, modifier));

        return sInfo;
    }

    private int GetEffectRatio(int iSkill, float fModifier)
    {
        // cost converts the modifier into steps: a modifier of 1.2 gives cost 3.
        float cost = (fModifier - 1) * 10 + 1;
        switch((csUnitBase.Skill)iSkill) {
            case csUnitBase.Skill.AreaDotRepair:
            case csUnitBase.Skill.DropMedKit:
            // With cost 3, the repair skills show 300, MeltDown shows 150, and AreaAttackBoost
            // shows 450 in revision 0 or 250 otherwise; other skills show modifier * 100, which is
            // 120.
            case csUnitBase.Skill.RepairSelf:   fModifier = cost;   break;
            case csUnitBase.Skill.MeltDown:     fModifier = (cost - 1) * 0.25f + 1; break;
            case csUnitBase.Skill.AreaAttackBoost:
                if (csGame.nRevision == 0) {
                    fModifier = 1.5f * cost;
                } else {
                    fModifier = 1.0f + 0.5f * cost;
                }
                break;
        }

        return (int)(fModifier * SkillEffect[iSkill]);
    }

    void UpdateUpgradeText()
    {
        cooltime.SetSkill(true, nOrder);
        power.SetSkill(false, nOrder);

        msInfo.UpdateText(GetSkillStat());
    }

    void UpdateResearchText()
    {
        int iResearch = 0;
        ShopItem item = csItemHelper.GetItem(idMech);
        // iResearch picks the progress message: 0 when the previous skill is not researched (or
        // for the first skill), otherwise nUsed + 1.
        if (nOrder > 0 && csGame.IsResearched(idMech, nOrder - 1)) {
            iResearch = item.nUsed + 1;
        }
        // Format arguments: {0} gadgets needed, {1} gold, {2} time, {3} gadgets the player owns.
        msInfo.UpdateText(string.Format(csText.get(csText.Type.RD_PROGRESS).Split('/')[iResearch], GetReqGadget() , GetReqGold(), GetReqTime(), csGame.my.Gadget));

        for (int i = 0; i < 3; ++i) {
            // Stage icons below the current progress are "on"; at progress 2, icons 0 and 1 are on
            // and icon 2 is off.
            tResearchProgress[i].renderer.material.mainTexture = (Texture)Resources.Load("imgRD/" + i + (i >= GetResearchProgress() ? "off" : "on"));
        }
    }

    void OnComplete()
    {
        if (csGame.IsResearched(idMech, nOrder)) {
            return;
        }

        ShopItem item = csItemHelper.GetItem(idMech);
        // The instant-completion price drops as stages finish; for example, nUsed 1 at nOrder 2
        // gives 2 * 3 * 5 = 30.
        int nReqMS = Mathf.Clamp(3 - item.nUsed, 1, 3) * (int)Mathf.Pow(3, nOrder - 1) * 5;
        csDialog.Create(this, Vector3.zero, csText.get(csText.Type.RD_COMPLETE),
            csMsText.AutoLineFeed(string.Format(csText.get(csText.Type.RD_CONFIRM_COMPLETE), nReqMS), 16f),
            new string[] {csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL)}, 
            delegate(int result) {
                // Result 0 is the OK button, and the price is checked against the Purchased
                // balance.
                if (result == 0) {
                    if (csGame.my.Purchased >= nReqMS) {
                        ProgressResearch(true);
            
                    } else {
                        csSimpleSpotSound.Create("ButtonFail", Vector3.zero);
                        csGame.theGame.OnShortageOfResource();
                    }
                }
                // Returning false from the callback is left unchanged.
                return false;
            });
    }

    private void ProgressResearch(bool bElroRo)
    {
        // The paid path (bElroRo true) skips CheckResearchCondition; either path requires progress
        // below 3.
        if (GetResearchProgress() < 3 && (bElroRo || CheckResearchCondition())) {
            csGame.theGame.ShowWait(true);
            csGame.theGame.RequestResearch(bElroRo, idMech, nOrder,
                delegate(int idItem) {
                    csGame.theGame.ShowWait(false);
                    // idItem of -1 signals a failed request.
                    csSimpleSpotSound.Create(idItem == -1 ? "ButtonFail" : "SignOfGod", Vector3.zero);
                    // Progress is read again after the server reply, so the final stage triggers
                    // completion.
                    if (GetResearchProgress() == 3) { OnResearchCompleted(); }
                    if (bElroRo && idItem == -1) csGame.theGame.OnShortageOfResource();
                    
                    // Resetting oldim makes Update rerun OnSkillChanged and redraw with the new
                    // progress.
                    oldim = -1;
                });
        } else {
            csSimpleSpotSound.Create("ButtonFail", Vector3.zero);
        }
    }

    private void OnResearchCompleted()
    {
        csGame.EnableSkill(idMech, nOrder);
        // Finishing order 5 broadcasts news whose text type is NEWS_CLOAK offset by idMech.
        if (nOrder == 5) {
            csGame.theGame.SendNews(csGame.my.idTeam == 0, 0x00a0ff, ((int)csText.Type.NEWS_CLOAK + idMech) + "/" + csGame.my.RID + "/" + csGame.my.Name, true);
        }

        string[] texts = csText.get(csText.Type.RD_CONGRATULATION).Split('/');
        int skill = (int)csSkillCommand.AvailSkills[idMech, nOrder];
        csDialog.Create(this, Vector3.zero, texts[0],
            string.Format(texts[1], csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[skill]),
            csText.get(csText.Type.OK), null);
        // Forces Update to switch to the upgrade panel on the next frame.
        oldorder = -1;
    }

    private int GetResearchProgress()
    {
        if (csGame.IsResearched(idMech, nOrder)) {
            // A researched skill counts as the full 3 stages; otherwise the shop item's nUsed is
            // the stage count.
            return 3;
        }
        ShopItem item = csItemHelper.GetItem(idMech);
        return item.nUsed;
    }

    private int GetReqGadget()
    {
        // Gadget cost triples per order: nOrder 2 needs 5, 3 needs 15, 4 needs 45; below 2 the
        // truncated power gives 0.
        return (int)Mathf.Pow(3, nOrder - 2) * 5;
    }

    private int GetReqGold()
    {
        // nOrder 3 needs 1000 gold.
        return (int)Mathf.Pow(10, nOrder);
    }

    private int GetReqTime()
    {
        return 1 * (nOrder - 1);
    }

    private bool CheckResearchCondition()
    {
        // Every stage requires the gadgets; stage 1 also needs gold, and stage 2 needs the item
        // fully ready.
        if (GetReqGadget() > csGame.my.Gadget) return false;
        switch (GetResearchProgress())
        {
            case 1: if (csGame.my.Gold < GetReqGold()) return false;
                break;
            case 2: return (csItemHelper.GetItem(idMech).GetReadyRate() == 1f);
        }
        return true;
    }

    public override bool OnClick(int idButton, object param)
    {
        switch(idButton) {
            default:
                // Button ids other than 777 (research) and 888 (instant completion) are passed to
                // the command center with the current skill, then to the base handler.
                csCommandCenter.theCC.OnUpdateSkill((int)GetSkill(), idButton);
                break;
            case 777:
                ProgressResearch(false);
                return true;

            case 888:
                OnComplete();
                return true;
        }
        return base.OnClick(idButton, param);
    }

}
