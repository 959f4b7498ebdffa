/*
 * Each frame, places this object at the target's position scaled per axis, plus an offset.
 */
using UnityEngine;

public class csScreenProject : MonoBehaviour {
	public Vector3 scale;
	public Vector3 offset;
	public Transform target;

	void Update()
	{
		Vector3 pos = target.position;
		pos.Scale(scale);
		transform.position = pos + offset;
	}
}
