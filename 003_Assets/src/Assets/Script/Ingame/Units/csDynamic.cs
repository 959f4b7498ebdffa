using UnityEngine;

public class csDynamic
{
	private bool bKinemetic;
	private Vector3 velocity;
	private Vector3 angularVelocity;
	public void Store(Rigidbody r)
	{
		bKinemetic = r.isKinematic;
		velocity = r.velocity;
		angularVelocity = r.angularVelocity;
	}
	public void Restore(Rigidbody r)
	{
		r.isKinematic = bKinemetic;
		r.velocity = velocity;
		r.angularVelocity = angularVelocity;
	}
}
