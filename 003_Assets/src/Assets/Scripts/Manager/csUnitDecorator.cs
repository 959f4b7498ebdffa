/*
 * Shows only the child parts whose names contain "(level)" or "(*)". It can also renumber sync
 * components on grandchildren.
 */
using UnityEngine;

public class csUnitDecorator : MonoBehaviour
{
	[Range(0, 5)]
	public int nLevel;
	public bool bRID_Serialize = true;

	public void Do(int nNewLevel)
	{
		int nSyncStart = -100;
		nLevel = nNewLevel;
		string szKey = "(" + nLevel + ")";
		for(int i=0; i<transform.childCount; i++){
			Transform part = transform.GetChild(i);
			part.gameObject.SetActive(part.name.Contains(szKey) || part.name.Contains("(*)"));
			if(bRID_Serialize){
				for(int j=0; j<part.childCount; j++){
					csSyncBase sync = part.GetChild(j).GetComponent<csSyncBase>();
					if(sync){
						// RIDs run -100, -101, and so on across all parts, without resetting per
						// part. This includes grandchildren of parts that were just deactivated.
						sync.RID = nSyncStart--;
					}
				}
			}
		}
	}
}
