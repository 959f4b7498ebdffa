using UnityEngine;

public class csClipRect : MonoBehaviour {
	public Rect scissorRect;

	// the rect only clips drawing; the camera keeps its full-screen mapping for touches, and nothing is drawn
	public static void SetScissorRect(Camera cam, Rect r) {
	}
}
