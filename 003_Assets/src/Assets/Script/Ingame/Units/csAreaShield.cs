/*
 * Shield helper that takes its owner's team and position, and spawns a one-second hit effect at a
 * struck point, facing outward, except in master-server mode.
 */
using UnityEngine;

public class csAreaShield : csMobileHelper {
	public int idTeam = -1;
	public GameObject pfHit;

	public void SetInfo(Transform owner, int idTeam) {
		this.idTeam = idTeam;
		transform.position = owner.position;
	}

	public void Shield(Vector3 point) {
		if (pfHit != null && !csGame.bMasterServerMode)
			Destroy(Instantiate(pfHit, point, Quaternion.LookRotation(point - transform.position)), 1f);
	}
}
