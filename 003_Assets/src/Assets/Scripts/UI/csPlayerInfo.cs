/*
 * Panel showing a unit's name, icon and bars. Unit icons are loaded once into a static array
 * shared by all instances. SetUnit shows either a player's picture, loaded asynchronously, or the
 * unit-type icon. Each frame, Update picks a bar mode. People get one combined ratio on the icon.
 * Units with a shop item get a ready rate split across two bars. Other units get separate armor
 * and health ratios.
 */
using UnityEngine;
using System;

public class csPlayerInfo : MonoBehaviour {
	public csMsText txtName;
	public Transform tIcon;
	public Transform tHP, tAP;
	public csUnitBase unit;
	public ShopItem info;
	public bool bPeople;

	public static UnityEngine.Object[] unitIcons = null;
	void Start()
	{
		// A panel with no unit at Start hides itself.
		if(!unit) gameObject.SetActive(false);
	}

	public static Texture GetIcon(int nUnitType)
	{
		if (unitIcons == null) {
			unitIcons = Resources.LoadAll("imgUnitIcons");
		}
		// Tags are offset by 5, so tag -5 maps to the first loaded asset.
		return (Texture)unitIcons[nUnitType + 5];
	}

	public void SetMyUnit(csUnitBase unit)
	{
		if(unit == null) return;
		txtName.UpdateText(unit.name);
		tIcon.renderer.material.mainTexture = GetIcon((int) unit.unitTag);
        this.unit = unit;
		info = csItemHelper.GetItem((int) unit.unitTag);
	}

	public void SetUnit(csUnitBase unit)
	{
		if(unit == null){
			this.unit = null;
			gameObject.SetActive(false);
			return;
		}
		// Setting the same unit again redoes nothing.
		if(this.unit != unit){
			this.unit = unit;
			gameObject.SetActive(true);
			if (unitIcons == null) {
				unitIcons = Resources.LoadAll("imgUnitIcons");
			}
			if(bPeople){
				SetName(unit.player.Name, 8);
				csGame.theGame.LoadPicture(unit.player.URL, (url, tex)=>{
					// The texture is applied only if the player's URL still equals the one that
					// was loaded.
					if(unit.player.URL == url){
						tIcon.renderer.material.mainTexture = tex;
					}
				});
			} else {
				SetName(unit.ToString(), 15);
				tIcon.renderer.material.mainTexture = GetIcon((int) unit.unitTag);
			}
		}
	}

	public void SetName(string strName, int len = 15)
	{
		txtName.UpdateText(ShortName(strName, len));
	}

	public static string ShortName(string org, int nMax)
	{
		// Null or short names are returned unchanged. With nMax 8, "Commander" becomes
		// "Commande…".
		if(org == null || org.Length <= nMax) return org;
		return org.Substring(0, Mathf.Min(org.Length, nMax)) + "…";
	}

	public void SetIcon(Texture tex)
	{
		tIcon.renderer.material.mainTexture = tex;
	}

	public void UpdateInfo()
	{
		tIcon.renderer.material.SetFloat("_Ratio", (unit.health_point + unit.armor_durability) / (unit.org_AP + unit.org_HP));
	}

	public void UpdateInfo(float ap, float hp)
	{
		tAP.renderer.material.SetFloat("_Ratio", ap);
		tHP.renderer.material.SetFloat("_Ratio", hp);
	}

	public void UpdateInfo(float rate)
	{
		float sum = unit.org_AP + unit.org_HP;
		float ap = 1, hp = 1;
		// Health fills first. With orgHP 60, orgAP 40 and rate 0.8, hp is 1 and ap is 0.2/0.4 =
		// 0.5. With rate 0.3, ap is 0 and hp is 0.3/0.6 = 0.5.
		if(rate >= unit.org_HP / sum){
			rate -= unit.org_HP / sum;
			ap = rate / (unit.org_AP / sum);
		} else {
			ap = 0;
			hp = rate / (unit.org_HP / sum);
		}
		tAP.renderer.material.SetFloat("_Ratio", ap);
		tHP.renderer.material.SetFloat("_Ratio", hp);
}

	void Update()
	{
		if(unit){
			if(bPeople){
				UpdateInfo();
			} else if(info != null){
				UpdateInfo(info.GetReadyRate());
			} else {
				UpdateInfo(unit.armor_durability / unit.org_AP, unit.health_point / unit.org_HP);
			}
		}
	}
}
