/*
 * Represents one skill slot button. AvailSkills maps a mech id (0–4) and a slot index (0–5) to a
 * skill. SetUnit shows the research button if csGame.IsResearched is false for that pair, and
 * otherwise shows the trigger button with the skill's texture. It also lights the install effect
 * when one of the unit's two typeAux entries holds the skill. The installed state exists only as
 * FX_Installed's active flag.
 */
using UnityEngine;

// Skill Slot <=> Skill or Nothing
// help display certain SKill
public class csSkillCommand : MonoBehaviour
{
	public csUnitBase unit;
	public int index;
	public csSimpleButton research, trigger;
	public GameObject FX_Installed, Order;
	public Material[] matSlot;
	/// <summary>
	/// Each row is indexed by (int)unitTag and each column by the slot index.
	/// </summary>
	public static csUnitBase.Skill[,] AvailSkills={
		{csUnitBase.Skill.Rush,csUnitBase.Skill.Mine,csUnitBase.Skill.AreaSlow,csUnitBase.Skill.ConfuseShot,csUnitBase.Skill.LockDownShot,csUnitBase.Skill.Cloaking},
		{csUnitBase.Skill.Rush,csUnitBase.Skill.LeaveMeAlone,csUnitBase.Skill.RapidFire,csUnitBase.Skill.CoolReset,csUnitBase.Skill.AreaAttackBoost,csUnitBase.Skill.Nuke},
		{csUnitBase.Skill.Rush,csUnitBase.Skill.ArmorBoost,csUnitBase.Skill.Threat,csUnitBase.Skill.RepairSelf,csUnitBase.Skill.AreaArmorBoost,csUnitBase.Skill.Reflect},
		{csUnitBase.Skill.Rush,csUnitBase.Skill.RapidFire,csUnitBase.Skill.LeaveMeAlone,csUnitBase.Skill.CoolReset,csUnitBase.Skill.AreaAttackBoost,csUnitBase.Skill.Scorch},
		{csUnitBase.Skill.Rush,csUnitBase.Skill.AreaDotRepair,csUnitBase.Skill.MeltDown,csUnitBase.Skill.DropMedKit,csUnitBase.Skill.RemoveBuff,csUnitBase.Skill.AreaShield}
	};
	/// <summary>
	/// Out-of-range mech ids return 0, the same as slot 0, and a skill missing from the row returns
	/// -1. For example, mech 1 with RapidFire returns 2.
	/// </summary>
	public static int GetSkillIndex(int idMech,csUnitBase.Skill skill){
		if(idMech<0||idMech>=5)return 0;
		for(int a=0; a<6; a++)if(AvailSkills[idMech,a]==skill)return a;
		return -1;
	}

	// Use this for initialization
	void Start ()
	{
	}

	public void SetUnit(csUnitBase newUnit)
	{
		unit=newUnit;
		// Unlike GetSkillIndex, there is no range check here, so unitTag must be 0–4 and index
		// 0–5.
		int idMech=(int)unit.unitTag;
		csUnitBase.Skill skill=AvailSkills[idMech,index];
		// Both buttons carry the skill value offset by 2000, so their ids are identical.
		trigger.id=(int)skill+2000;
		research.id=(int)skill+2000;
		FX_Installed.SetActive(false);
		Order.SetActive(false);
		if(csGame.IsResearched(idMech,index)==false){
			trigger.gameObject.SetActive(false);
			research.gameObject.SetActive(true);
		} else {
			trigger.gameObject.SetActive(true);
			research.gameObject.SetActive(false);
			trigger.renderer.material.mainTexture=(Texture)csControl.texSkills[(int)skill];
			if(unit.typeAux[0]==skill||unit.typeAux[1]==skill){
				FX_Installed.SetActive(true);
				Order.SetActive(true);
				// If typeAux[0] holds the skill, matSlot[0] is used; otherwise matSlot[1]. If both
				// slots hold the skill, slot 0 wins.
				Order.renderer.material=matSlot[(unit.typeAux[0]==skill?0:1)];
			}
		}
	}
	
	public bool IsInstalled()
	{
		return FX_Installed.activeSelf;
	}
	public void Install(bool bInstall)
	{
		FX_Installed.SetActive(bInstall);
	}
	
	public csUnitBase.Skill GetSkillType()
	{
		return AvailSkills[(int)unit.unitTag,index];
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
