using UnityEngine;

/// <summary>
/// Rescales the view once, in Awake, from the current camera size against
/// csMobileHelper.DefaultScreenWidth/Height, using the mode picked below.
/// </summary>
public class csRescaler : MonoBehaviour 
{
	public enum MODE
	{
		NONE,
		LOCAL_SCALE,		// Assign rescale to local scale. Best choice if you want to scaling squared displays.
		CAMERA_VIEWPORT,	// Assign costume viewports to cameras. good choice if your aspect ratio is constant and it's not a squared display.
		CAMERA_2D_SIZE,		// Orthographic camera size assigned. 2D only. useful for palyig 2D games.
		CAMERA_3D_FOV,		// Perspective camera FOV assigned. 3D only. if you make 3D games, use it.
	};
	public MODE mode = MODE.LOCAL_SCALE;
	
		
	public bool bSeekGUIObject;
	

	float rx, ry, fov;
	void Awake()
	{
		// Uses this object's camera if it has one, otherwise the main camera.
		Camera cam = (camera != null)? camera: Camera.main;		
		
		// calculate ratio
		ry = cam.pixelHeight / csMobileHelper.DefaultScreenHeight;
		rx = cam.pixelWidth / csMobileHelper.DefaultScreenWidth;
		
		
		
		// The FOV is read before any change, so CAMERA_3D_FOV always scales from the starting
		// value.
		fov = cam.fieldOfView;
		if( mode == MODE.LOCAL_SCALE )
		{
			// Only x takes the aspect change: rx 1.5 and ry 1.0 widen the object 1.5 times, while
			// y and z keep their values.
			transform.localScale = new Vector3(transform.localScale.x*rx/ry, transform.localScale.y, transform.localScale.z);
		}
		else if( mode == MODE.CAMERA_VIEWPORT )
		{
			if( camera != null )
			{
				float a = rx/ry;
				if( a < 1.0f )
				{
					// A narrower aspect (a < 1) shrinks the viewport height to a and centres it: a
					// = 0.8 gives y 0.1 and height 0.8.
					cam.rect = new Rect( 0.0f, (1.0f-a)/2.0f, 1.0f, a );
				}
			}
		}
		else if( mode == MODE.CAMERA_2D_SIZE )
		{
			if( cam != null )
			{
				float a = rx/ry;
				if( a > 1.0f )
				{
					// Only wider screens shrink the size: a = 1.25 turns size 5 into 4.
					cam.orthographicSize /= a;
				}
			}
		}
		else if( mode == MODE.CAMERA_3D_FOV )
		{
			if( cam != null )
			{
				float aspect = rx/ry;
				if( aspect < 1.0f )
				{
					// Only narrower screens widen the FOV: 60 at aspect 0.75 becomes 80.
					cam.fieldOfView = fov/aspect;
				}
			}
		}

		if( bSeekGUIObject ) Seek(transform);
		
	}
		
	
	// seek GUI objects, and re-calc pixel inset
	void Seek(Transform t)
	{
		if( t.GetComponent<GUITexture>() || t.GetComponent<GUIText>() )
		{
			if( t.guiTexture )
			{
				// Insets scale per axis, x and width by rx, y and height by ry; Seek then recurses
				// into every child.
				t.guiTexture.pixelInset = new Rect( t.guiTexture.pixelInset.x*rx, t.guiTexture.pixelInset.y*ry, t.guiTexture.pixelInset.width*rx, t.guiTexture.pixelInset.height*ry );
			}
		}

		foreach (Transform child in t) 
		{
			Seek(child);
		}
	}
	
}
