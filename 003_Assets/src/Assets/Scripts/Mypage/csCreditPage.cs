using UnityEngine;

public class csCreditPage : csMobileHelper {
	public csMsText msCredit;

	public override void Awake () {
		msCredit.UpdateText("v " + csGameHelper.VERSION_NAME + "\nbuild " + csGameHelper.VERSION_CODE + ",m" + csGameHelper.MARKET + "\nCopyright(c)2017 Sample Studio Ltd.", 0, 0);
	}
}
