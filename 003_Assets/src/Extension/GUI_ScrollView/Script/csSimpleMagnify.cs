/*
 * A button that toggles a scale-up by nZoom on each click, easing towards the target scale and
 * falling back after tAutoShrink seconds when that is nonzero.
 */
using UnityEngine;

public class csSimpleMagnify : csSimpleButton 
{
	float tZoomed;
	
	bool bOn;
	public float nZoom = 2.0f;
	public float tAutoShrink;
	
	Vector3 orgScale;
	Vector3 wantScale;
	
	public override void Start()
	{
		// Captured before base Start so the resting scale is the authored one.
		orgScale = transform.localScale;
		base.Start();
	}
	
	public override void Update()
	{
		tZoomed += Time.deltaTime;
		
		if( tAutoShrink != 0.0f && tZoomed > tAutoShrink ) bOn = false;
		
		transform.localScale = Vector3.Lerp(transform.localScale, bOn ? orgScale * nZoom : orgScale,Time.deltaTime*5.0f);
		
		base.Update();
	}
	
	protected override void OnClick()
	{
		bOn = !bOn;
		tZoomed = 0.0f;
	}
}
