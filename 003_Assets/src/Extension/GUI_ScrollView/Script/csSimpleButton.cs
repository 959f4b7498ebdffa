/*
 * Turns a collider into a touch button. Each frame every touch is raycast through the button's
 * camera; a press followed by a release over the collider by the same finger calls the handler's
 * OnClick with this id. The camera is picked at Start from the object's layer and camera names
 * unless one is assigned. A static list of live buttons is kept under a lock, with _bDirty raised
 * on every add or remove, and the static block flag suppresses all handler calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class csSimpleButton : csMobileHelper
{
	public int id;
	public csMobileHelper handler;
	public csSimpleColorLerp react;
	public bool strictTouch;
	public Camera myCam;

	public static bool block = false;
	public static bool _bDirty = false;
	public static List<csSimpleButton> instances = new List<csSimpleButton>();

	public override void Start()
	{		
		base.Start();
		
		if( myCam == null )
		{
			FindProperCamera();
		}
	}
	
	
	public override void Awake()
	{
		base.Awake();
		
		lock(instances)
		{
			_bDirty = true;
			instances.Add(this);
		}
    }
	
	void OnDestroy()
    {
		lock(instances)
		{
			_bDirty = true;
			instances.Remove(this);
		}
    }
	
	
	/// <summary>
	/// Starts from Camera.main; a later match in Camera.allCameras overrides an earlier one.
	/// </summary>
	void FindProperCamera()
	{
		myCam = Camera.main;
		foreach( Camera c in Camera.allCameras )
		{
			switch(gameObject.layer)
			{
			case 0:
				if( c.name == "Camera:UnitFollow" ) myCam = c;
				break;				
			case 10:
				if( c.name == "Camera:Document" )
				{
					// strictTouch is set whenever a camera with this name exists, even if the
					// lineage check fails.
					strictTouch = true;
					if( IsMyLineage(c.transform, 1) ) myCam = c;
					
				}
				break;
			case 31:
				if( c.name == "Camera:Overlay" )
				{
					strictTouch = true;
					if( IsMyLineage(c.transform, 1) ) myCam = c;
				}
				break;
			default:
				if( c.gameObject.layer == gameObject.layer ) myCam = c;
				break;
			}
		}
	}
	
	/// <summary>
	/// True when t's root is one of this object's first nLimit ancestors; with nLimit 1 only the
	/// direct parent is checked.
	/// </summary>
	bool IsMyLineage(Transform t, int nLimit = 1)
	{
		Transform p = transform.parent;
		for( int i = 0; i < nLimit && p != null; i++ )
		{
			if( t.root == p ) return true;
			p = p.parent;
		}
		return false;
	}
	
	bool IsTouched( Vector3 posScreen )
	{
		RaycastHit hit;
		Ray r;
		
		// For layer-0 buttons seen through another camera, anything the main camera hits first
		// blocks the touch.
		if( myCam != Camera.main && gameObject.layer == 0 )
		{
			// ignore world events if 
			r = Camera.main.ScreenPointToRay(posScreen);
			if( Physics.Raycast(r, out hit, Mathf.Infinity) )
			{
				return false;
			}
		}
			
		r = myCam.ScreenPointToRay(posScreen);
		if( Physics.Raycast(r, out hit, Mathf.Infinity) )
		{
			// Only the nearest hit counts, so another collider in front hides the button.
			return hit.collider == collider;
		}

		return false;
	}
	
	int fingerID = -1;
	public virtual void Update()
	{	
		foreach( Touch t in Input.touches )
		{	
			if( IsTouched(t.position) )
			{
				switch(t.phase)
				{
				// down processing
				case TouchPhase.Began:
				case TouchPhase.Moved:
					// With strictTouch only a fresh touch presses the button; otherwise sliding a
					// finger onto it also presses.
					if( !strictTouch || t.phase != TouchPhase.Moved )
					{
						fingerID = t.fingerId;
						OnDown();
					}
					break;

				// up processing
				case TouchPhase.Ended:
					if( fingerID == t.fingerId )
					{
						fingerID = -1;
						OnUp();
						OnClick();
					}
					break;
				}
			}
			else
			{
				// Sliding the pressing finger off releases the button without a click.
				if( fingerID == t.fingerId )
				{
					fingerID = -1;
					OnUp();
				}
			}
		}		
	}
	
	
	protected virtual void OnDown()
	{
		if( react ) 
		{
			react.on = true;
		}
	}
	
	protected virtual void OnUp()
	{
		if( react ) 
		{
			react.on = false;
		}
	}
	
	
	protected virtual void OnClick()
	{
		// With a reacting visual the handler is called silently; without it, "Button" sounds if
		// the handler accepted the click, else "ButtonFail", which also covers block or a missing
		// handler.
		if( react )
		{
			if( !block && handler ) handler.OnClick(id);		
		}
		else
		{
			csSimpleSpotSound.Create( (!block && handler && handler.OnClick(id)) ? "Button" : "ButtonFail" );
		}
	}
}
