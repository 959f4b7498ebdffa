/*
 * A projector shadow that detaches from its parent at Start, then follows it every LateUpdate,
 * keeping its offset, copying the parent's yaw, disabling the projector while the parent is
 * inactive and destroying itself once the parent is gone.
 */
using UnityEngine;

public class csSimpleShadow : MonoBehaviour {

	public Vector3 centerOfShadow = Vector3.zero;
	
	Vector3 dV;
	Transform target;
	Projector projector;

	// Use this for initialization
	void Start () {
		target = transform.parent;
		
		// Offset from the shadow centre, measured once and reapplied to the parent's transformed
		// centre each frame.
		dV = transform.localPosition - centerOfShadow;
		transform.parent = null;
		
		projector = GetComponent<Projector>();
	}


	void LateUpdate () {
		if( target == null ) 
		{
			Destroy(gameObject);
			return;
		}
		bool b = target.gameObject.activeSelf;
		projector.enabled = b;
		
		if( b )
		{
			transform.position = target.TransformPoint( centerOfShadow ) + dV;

			Vector3 v = transform.eulerAngles;
			v.y = target.transform.eulerAngles.y;
			transform.eulerAngles = v;
		}
	}
}
