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
        type = (UnitSpec.Spec)((bCoolTime ? 6 : 12) + nOrder);
        bDirty = true;
    }
    
    public void Update()
    {
        if (bDirty) {
            bDirty = false;
			int level = dlg.spec.GetSkinBonusLevel(type);
            string lv = (level == 2) ? "MAX" : string.Format("Lv.{0:D}", level + 1);
	        msValue.UpdateText(lv);
            ((Renderer)bar.renderer).material.SetFloat("_Ratio", level * 0.5f);
        }
    }
}
