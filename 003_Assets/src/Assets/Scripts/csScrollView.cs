/*
 * Keeps a scrollable document inside a clipped viewport. RecalcViewPort projects this object's
 * collider bounds through the main camera into a viewport rectangle and, only when that rectangle
 * changes, realigns the clip camera and applies the scissor rect through csClipRect. SetDirty just
 * raises a flag; the next Update then recomputes the viewport and the scroll info, which aligns
 * the document's content bounds with the viewport corner and hands the content size to the
 * dragger. In the editor outside play mode the viewport is recomputed every frame.
 */
using UnityEngine;

/// <summary>
/// Scroll View Component to Unity3D Game Object
/// </summary>
[ExecuteInEditMode]
public class csScrollView : csMobileHelper
{
	[HideInInspector] public Camera cam;
	public Transform objScroll;

	[HideInInspector] public csClipRect clip;
	[HideInInspector] public csSimpleXYDragger dragger;
	public Transform document { get { return objScroll; } }
	
	
	public Vector2 offsetView = Vector2.zero;
	public bool bIgnoreText = true;
	
	// update view port.	
	public override void Start()
	{
		RecalcViewPort();
		dragger.ScrollLeftTop();
	}
	
	public void Clear()
	{
		for( int i = dragger.transform.childCount-1; i >= 0; i-- )
		{
			Destroy(dragger.transform.GetChild(i).gameObject);
		}
	}
	
	bool bDirty = false;
	public void SetDirty()
	{					
		bDirty = true;
	}
	
	Vector3 orgViewport;
	void RecalcViewPort()
	{
		Rect r = new Rect();
		
		// World-space lower corner of the viewport, kept so RecalcScrollInfo can pin the
		// document's content to it.
		orgViewport = collider.bounds.min;
		
		Vector3 vMin = Camera.main.WorldToViewportPoint(collider.bounds.min);
		r.x = vMin.x;
		r.y = vMin.y;

		vMin = Camera.main.WorldToViewportPoint(collider.bounds.max);
		r.width = vMin.x - r.x;
		// Abs keeps the height positive whichever projected corner ends up lower.
		r.height = Mathf.Abs(vMin.y - r.y);
		
		if( clip.scissorRect != r )
		{
			// reset camera position
			cam.transform.position = new Vector3( Camera.main.transform.position.x, Camera.main.transform.position.y, cam.transform.position.z );
			
			// size changed.
			clip.scissorRect = r;
			csClipRect.SetScissorRect(cam, r);
		}
	}
	
	/// <summary>
	/// Button -1 scrolls by +1 and button +1 by -1; any other id does nothing, and the click is
	/// always reported as handled.
	/// </summary>
	public override bool OnClick(int idButton, object param = null)
	{
		switch( idButton )
		{
		case -1:
			dragger.SmoothScroll(+1);
			break;
		case +1:
			dragger.SmoothScroll(-1);
			break;
		}
		return true;
	}
	

	void RecalcScrollInfo()
	{
		Vector2 vOffset = offsetView;
		vOffset.x *= transform.lossyScale.x;
		vOffset.y *= transform.lossyScale.y;
		
		Bounds bb = csGraphics.GetBounds(objScroll, bIgnoreText);

		// Moves the document so its bounds minimum lands on the viewport corner, e.g. content
		// starting 2 units right of the corner shifts 2 units left, then the scaled offset is
		// added.
		Vector2 vPos = document.position + orgViewport - bb.min;
		vPos += vOffset;
		document.position = new Vector3(vPos.x, vPos.y, document.position.z); 
		
		// Content size measured in the document's local space, padded by the same offset.
		Vector2 Size = document.InverseTransformPoint(bb.max)-document.InverseTransformPoint(bb.min);
		Size += vOffset;
		dragger.UpdateScrollRect(document.localPosition.x, document.localPosition.y, Size.x, Size.y );
	}
	
	void Update()
	{
		if( Application.isEditor && !Application.isPlaying )
		{
			// update scroll size here.
			RecalcViewPort();
		}
		
			
		if( bDirty )
		{	
			RecalcViewPort();
			// The viewport goes first so orgViewport is current when the scroll info uses it.
			RecalcScrollInfo();
			bDirty = false;
		}
	}
}
