/*
 * Copies a Rigidbody's kinematic flag, linear velocity and angular velocity in Store, and writes
 * those same three values back to a Rigidbody in Restore.
 */
using UnityEngine;

public class csDynamic
{
	private bool bKinematic;
	private Vector3 velocity;
	private Vector3 angularVelocity;
	public void Store(Rigidbody r)
	{
		bKinematic = r.isKinematic;
		velocity = r.velocity;
		angularVelocity = r.angularVelocity;
	}
	public void Restore(Rigidbody r)
	{
		r.isKinematic = bKinematic;
		r.velocity = velocity;
		r.angularVelocity = angularVelocity;
	}
}
