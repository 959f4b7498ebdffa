/*
 * Fills a unit info panel with name, level and experience bar. The level value from csItemHelper
 * holds the level in its integer part and progress in its fraction; for example, 3.4 shows "Lv.3"
 * with the bar at 0.4.
 */
using UnityEngine;

public class csUnitInfo : MonoBehaviour
{
    public csMsText txtName;
    public csMsText txtLevel;
    public Transform tIcon;
    public Transform tExp;

    [HideInInspector]
    public csUnitBase unit;

    public void SetUnit(csUnitBase unit)
    {
        this.unit = unit;

        float v = csItemHelper.GetLevel(unit.unitTag);
        txtName.UpdateText(unit.name);
        txtLevel.UpdateText("Lv." + (int)v);
        tIcon.renderer.material.mainTexture = csPlayerInfo.GetIcon((int)unit.unitTag);
        tExp.renderer.material.SetFloat("_Ratio", v - (int)v);
    }
}
