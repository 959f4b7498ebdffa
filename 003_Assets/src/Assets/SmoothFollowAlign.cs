/*
 * Each LateUpdate, unless holdPosition is set, puts the camera distance behind and height above
 * the target. The yaw it uses eases toward the target's heading, or toward the direction to
 * targetThrough, plus lookAngle.x under lookLock; rotateMode instead turns it at rotateSpeed
 * degrees a second. The camera then aims at targetThrough, or else at Targetheight above the
 * target.
 */
using UnityEngine;

public class SmoothFollowAlign : MonoBehaviour {
	public Transform target;
	public Transform targetThrough;
	public float distance = 13;
	public float height = 9;
	public float Targetheight = 6;
	public float damping = 3;
	public float rotateSpeed = 20;
	public bool rotateMode;
	public bool lookLock;
	public Vector2 lookAngle;
	public bool holdPosition;
	float yaw;

	public Camera GetCamera() {
		return camera;
	}

	void LateUpdate() {
		if (target == null)
			return;
		Vector3 posLook = target.position + Vector3.up * Targetheight;
		if (!holdPosition) {
			float wantedYaw = target.eulerAngles.y;
			if (targetThrough != null) {
				Vector3 v = targetThrough.position - target.position;
				wantedYaw = Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
			}
			if (lookLock)
				wantedYaw += lookAngle.x;
			if (rotateMode)
				yaw += rotateSpeed * Time.deltaTime;
			else
				yaw = Mathf.LerpAngle(yaw, wantedYaw, damping * Time.deltaTime);
			transform.position = target.position + Vector3.up * height - Quaternion.Euler(0, yaw, 0) * Vector3.forward * distance;
		}
		transform.LookAt(targetThrough != null ? targetThrough.position : posLook);
	}
}
