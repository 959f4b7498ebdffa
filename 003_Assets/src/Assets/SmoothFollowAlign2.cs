/*
 * Each LateUpdate eases the camera toward a point distance in front of and height above the
 * target, then aims it Targetheight above the target.
 */
using UnityEngine;

public class SmoothFollowAlign2 : MonoBehaviour {
	public Transform target;
	public float distance = 10;
	public float height = 5;
	public float Targetheight = 2;
	public float damping = 3;

	void LateUpdate() {
		if (target == null)
			return;
		Vector3 pos = target.position + target.forward * distance + Vector3.up * height;
		transform.position = Vector3.Lerp(transform.position, pos, damping * Time.deltaTime);
		transform.LookAt(target.position + Vector3.up * Targetheight);
	}
}
