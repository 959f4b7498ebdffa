/*
 * Draws one level row, cooldown or power, for the skill selected in the owning dialog. SetSkill
 * chooses the spec and marks the row dirty; Update redraws it lazily from dlg.spec.
 */
using UnityEngine;

public class csUpgradeSkillLine : csMobileHelper {
    public UnitSpec.Spec type;
    public csUpgradeSkillDialog dlg;
    
    private UnityEngine.Transform bar;
    public csMsText msValue;

    private bool bDirty = true;

    public override void Start()
    {
       base.Start();
        bar = transform.FindChild("Quad:Bar");
    }

    public void SetSkill(bool bCoolTime, int nOrder)
    {
        // The spec is an offset from Skill1CoolTime or Skill1Power by the skill's order.
        type = (bCoolTime ? UnitSpec.Spec.Skill1CoolTime : UnitSpec.Spec.Skill1Power) + nOrder;
        bDirty = true;
    }
    
    public void Update()
    {
        if (bDirty) {
            bDirty = false;
			int level = dlg.spec.GetSkinBonusLevel(type);
            // Levels 0 and 1 show "Lv.1" and "Lv.2", and level 2 shows "MAX"; the bar fills 0, 0.5
            // and 1.
            string lv = (level == 2) ? "MAX" : string.Format("Lv.{0:D}", level + 1);
	        msValue.UpdateText(lv);
            bar.renderer.material.SetFloat("_Ratio", level * 0.5f);
        }
    }
}
