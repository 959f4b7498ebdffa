/*
 * Spins the object by vRotate Euler degrees per second in its local space.
 */
using UnityEngine;

public class csSimpleRotate : csMobileHelper {
	public Vector3 vRotate = new Vector3(0,0,0);
	
	void Update()
    {
		transform.Rotate(vRotate*Time.deltaTime);
	}
}
