using UnityEngine;

public class csSimpleRotate : csMobileHelper {
	public Vector3 a = new Vector3(0,0,0);
	
	void Update()
    {
		transform.Rotate(a*Time.deltaTime);
	}
}
