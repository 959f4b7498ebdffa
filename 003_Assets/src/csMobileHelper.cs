/*
 * Base behaviour for game objects, with static sound and vibration switches, an 800x480 reference
 * screen for GUI scaling, audio autoplay rules, animation playback helpers and raycasts against
 * layer 8.
 */
using UnityEngine;

public class csMobileHelper : MonoBehaviour {
	public static float DefaultScreenWidth = 800f;
	public static float DefaultScreenHeight = 480f;

	public static bool bMusic = true;
	public static bool bEffect = true;
	public static bool bVibration = true;
		
	/// <summary>
	/// In master server mode, all renderers on active descendants are disabled so nothing is drawn.
	/// </summary>
	public virtual void Awake() {
		if (csGame.bMasterServerMode) {
			Renderer[] rs = gameObject.GetComponentsInChildren<Renderer>();
			foreach (var r in rs)
				r.enabled = false;
		}
	}

	/// <summary>
	/// Looping clips count as music and non-looping clips as effects, each gated by its own switch.
	/// </summary>
	public virtual void Start() {
		if (audio != null &&
			((audio.loop && bMusic) || (!audio.loop && bEffect))) {
				audio.Play();
		}
	}

	/// <summary>
	/// Only objects tagged "Reusable" replay their effect when enabled again.
	/// </summary>
	void OnEnable() {
		if (audio != null && bEffect && !audio.isPlaying &&
			CompareTag("Reusable")) {
			audio.Play();
		}
	}

	public virtual bool OnClick(int idButton, System.Object param = null) {
		return true;
	}

	public virtual void PlayOneShot(AudioClip effect) {
		if (audio != null && effect != null && bEffect)
			audio.PlayOneShot(effect);
	}

	public static void ShowAnimation(string strGameObject, string strAnimation, bool bForward=true) {
		var go = GameObject.Find(strGameObject);
		ShowAnimation(go, strAnimation, bForward);		
	}

	/// <summary>
	/// Backward play starts at the clip's end with speed -1; if something is already playing, the
	/// clip is blended in instead of restarting.
	/// </summary>
	public static void ShowAnimation(GameObject go, string strAnimation, bool bForward=true) {
		var ani = go.animation[strAnimation];
		if (bForward) {
			ani.speed = 1;
			ani.time = 0f;
		} else {
			ani.speed = -1;
			ani.time = ani.length;
		}

		if (go.animation.isPlaying)
			go.animation.Blend(strAnimation);
		else
			go.animation.Play(strAnimation);
	}

	public static bool IsBehindStaticUI(Vector3 position) {
		var ray = Camera.main.ScreenPointToRay(position);
		RaycastHit hit;
		// 1 << 8 restricts the raycast to layer 8.
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 8)) {
			return hit.point.z < position.z;
		} else {
			return false;
		}
	}

	public static bool IsThereStaticUI(Vector2 position) {
		var ray = Camera.main.ScreenPointToRay(position);
		return Physics.Raycast(ray, Mathf.Infinity, 1 << 8);
	}

	/// <summary>
	/// Scales GUI coordinates so the 800x480 layout fills the screen; 1600x960 gives a scale of 2.
	/// </summary>
	public static void SetGUIMatrix() {
		float ry = Screen.height / DefaultScreenHeight;
		float rx = Screen.width / DefaultScreenWidth;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(rx, ry, 1f)); 
	}
}
