using UnityEngine;

public class csSimpleLookAt : MonoBehaviour 
{
    public Camera camLookAt;
	Vector3 orgPosition;
	public float fZoomRate = 1.0f;

	// Use this for initialization
	void Start () {
		if( !camLookAt ) camLookAt = Camera.main;
		orgPosition = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// Faces along the camera's forward direction instead of toward the camera.
		transform.rotation = Quaternion.LookRotation(camLookAt.transform.forward);
		
		if( fZoomRate != 1.0f )
		{
			// Resetting first keeps the offset from building up frame by frame. Rate 0.5 puts the
			// object 1.5 times as far from the camera.
			transform.localPosition = orgPosition;
			
			// calculate dV * fRate
			Vector3 dV = transform.position - camLookAt.transform.position;
			
			transform.Translate( dV * fZoomRate, Space.World );	
		}
	}
}
