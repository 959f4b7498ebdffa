/*
 * Draws GUI lines by stretching a 1x1 texture from the start point and rotating it toward the end
 * point. After Initialize with bounds, line coordinates are fractions of that screen rectangle;
 * after Initialize(Camera), they are raw GUI pixels. ptLast holds the last end point, so
 * DrawLineTo continues a path. The static helpers compute world-space bounds for object
 * hierarchies. Drawing uses the GUI class, so it must run inside OnGUI.
 */
using UnityEngine;

public class csGraphics {
	public Texture2D	lineTex;
	private Vector2		ptOrg = Vector2.zero;
	/// <summary>
	/// Pixel width and height of the drawing area; DrawLine scales fractional coordinates by them.
	/// </summary>
	private float		ASW, ASH;
	private Camera		myCam;
	private Vector2		ptLast = Vector2.zero;
	/// <summary>
	/// Stays false unless Initialize(Camera) runs, so DrawLine scales coordinates by default.
	/// </summary>
	private bool		bGUICompatible;

	public csGraphics() {
	}
	
	public void Initialize(GameObject go, Camera cam) {
		Initialize(GetBounds(go.transform), cam);
	}
	
	/// <summary>
	/// Screen y is flipped, so b.max projects higher on screen with a smaller y. With
	/// vmin=(100,400) and vmax=(300,250), ASW=200, ASH=150 and the origin is the top-left point
	/// (100,250). bGUICompatible is not reset here.
	/// </summary>
	public void Initialize(Bounds b, Camera cam) {
		myCam = cam;
		
		Vector2 vmin = WorldToScreenPoint(b.min);
		Vector2 vmax = WorldToScreenPoint(b.max);
		ASW = (vmax - vmin).x;
		ASH = (vmin - vmax).y;
		
		Translate(vmin.x, vmax.y);
	}
	
	public void Initialize(Camera cam) {
		myCam = cam;
		ASW = cam.pixelWidth;
		ASH = cam.pixelHeight;
		
		bGUICompatible = true;
	}

	/// <summary>
	/// Unity screen y counts up from the bottom, while GUI y counts down from the top, so y is
	/// subtracted from the pixel height.
	/// </summary>
	public static Vector2 WorldToScreenPoint(Camera cam, Vector3 v) {
		Vector3 vm = cam.WorldToScreenPoint(v);
		return new Vector2(vm.x, cam.pixelHeight - vm.y);
	}

	public Vector2 WorldToScreenPoint(Vector3 v) {
		Vector3 vm = myCam.WorldToScreenPoint(v);
		return new Vector2(vm.x, myCam.pixelHeight - vm.y);
	}
	
	public void Translate(float x, float y) {
		ptOrg = new Vector2(x, y);
	}

	public void Translate(Vector2 ptOrg) {
		this.ptOrg = ptOrg;
	}

	/// <summary>
	/// Starts with the renderer's bounds unless there is a particle system, else a zero-size box at
	/// the position. Zero-size child bounds are skipped, and a zero-size parent box is replaced
	/// rather than encapsulated, so the bare position does not stretch the result. Children with
	/// csMsText are excluded only when bIgnoreTextMesh is false.
	/// </summary>
	public static Bounds GetBounds(Transform t, bool bIgnoreTextMesh = true) {
		Bounds b;
		if (t.renderer && t.particleSystem == null)
			b = t.renderer.bounds;
		else
			b = new Bounds(t.position, Vector3.zero);

		for (int i = 0; i < t.childCount; i++) {
			Transform tc = t.GetChild(i).transform;
			if (tc.gameObject.activeSelf) {
				if (bIgnoreTextMesh || tc.GetComponent<csMsText>() == null) {
					Bounds bd = GetBounds(tc, bIgnoreTextMesh);
					if (bd.size != Vector3.zero) {
						if (b.size == Vector3.zero)
							b = bd;
						else
							b.Encapsulate(bd);
					}
				}
			}
		}
		return b;
	}

	/// <summary>
	/// Only active mesh filters are found, because GetComponentsInChildren skips inactive objects
	/// by default.
	/// </summary>
	public static Bounds RecursiveMeshBB(GameObject go) {
		MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();
		if (meshFilters.Length > 0) {
			var b = meshFilters[0].renderer.bounds;
			for (int i = 1; i < meshFilters.Length; i++)
				b.Encapsulate(meshFilters[i].renderer.bounds);
			
			return b;
		}
		
		return new Bounds(); // bounds.size == Vector3.zero
	}
	
	public void DrawLine(Vector2 pointA, Vector2 pointB) {
		DrawLine(pointA, pointB, GUI.contentColor, 1.0f);
	}
	
	public void DrawLine(Vector2 pointA, Vector2 pointB, Color color) {
		DrawLine(pointA, pointB, color, 1.0f);
	}
	
	public void DrawLine(Vector2 pointA, Vector2 pointB, float width) {
		DrawLine(pointA, pointB, GUI.contentColor, width);
	}

	public void DrawLine(float x0, float y0, float x1, float y1) {
		DrawLine(new Vector2(x0, y0), new Vector2(x1, y1), GUI.contentColor, 1.0f);
	}
	
	public void DrawLine(float x0, float y0, float x1, float y1, Color color) {
		DrawLine(new Vector2(x0, y0), new Vector2(x1, y1), color, 1.0f);
	}
	
	public void DrawLine(float x0, float y0, float x1, float y1, float width) {
		DrawLine(new Vector2(x0, y0), new Vector2(x1, y1), GUI.contentColor, width);
	}
	
	public void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width) {
		// Stored before scaling, so DrawLineTo continues in the caller's coordinate space.
		ptLast = pointB;
		if (!bGUICompatible) {
			// Maps fractions onto the area and truncates toward zero; with ASW=200, ASH=150 and
			// the origin at (100,250), the point (0.5,1) becomes (200,400).
			pointA.x = (int)(pointA.x * ASW + ptOrg.x);
			pointA.y = (int)(pointA.y * ASH + ptOrg.y);
			pointB.x = (int)(pointB.x * ASW + ptOrg.x);
			pointB.y = (int)(pointB.y * ASH + ptOrg.y);
		}
		
		if (!lineTex) {
			lineTex = new Texture2D(1, 1);
		}
		
		// The color and matrix are restored afterwards so other GUI drawing in the same OnGUI is
		// unaffected.
		Color savedColor = GUI.color;
		GUI.color = color;
		Matrix4x4 savedMatrix = GUI.matrix;
		
	    // The angle is in degrees. From A(0,0) to B(0,10) it is 90, so a 10-long, width-high strip
	    // is rotated about A.
	    float	angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * 180.0f/Mathf.PI;
		float	lineWidth = (pointA - pointB).magnitude;

	    GUIUtility.RotateAroundPivot(angle, pointA);
	    GUI.DrawTexture(new Rect(pointA.x, pointA.y, lineWidth, width), lineTex);
		
		GUI.matrix = savedMatrix;
		GUI.color = savedColor;
	}

	/// <summary>
	/// This overload draws 2 wide, while the other defaults draw 1 wide.
	/// </summary>
	public void DrawLineTo(float x, float y) {
		DrawLine(ptLast, new Vector2(x, y), GUI.contentColor, 2.0f);
	}
	
	public void DrawLineTo(float x, float y, Color color) {
		DrawLine(ptLast, new Vector2(x, y), color, 1.0f);
	}
	
	public void DrawLineTo(float x, float y, float width) {
		DrawLine(ptLast, new Vector2(x, y), GUI.contentColor, width);
	}
}
