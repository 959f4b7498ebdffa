/*
 * Shows connection quality: it buckets the current ping into a shader ratio and fades a background
 * by ping.
 */
using UnityEngine;

public class csPingIndicator : MonoBehaviour {
	public Transform lerpBG;
	private csSimpleMotion motion = null;

	static float nLastRate = -1;

	void Start() {
		motion = transform.GetComponent<csSimpleMotion>();
	}

	bool bConnected = false;

	void Update() {
		if( csGame.net != null && csGame.net.isConnected() ) {
			float f = csGame.net.getCurPingTime();
			float r = 0f;
			// Thresholds 1, 2, 4 and 8 give r from 0 to 4, so a ping of 3 gives r = 2 and a ratio
			// of 0.5.
			if( f >= 1f )
				r++;
			if( f >= 2f )
				r++;
			if( f >= 4f )
				r++;
			if( f >= 8f )
				r++;
			transform.renderer.material.SetFloat( "_Ratio", r / 4f );
			// nLastRate is static and shared by all indicators; the motion plays only when the
			// bucket changes.
			if( nLastRate != r ) {
				nLastRate = r;
				motion.DoIt( true );
			}
			lerpBG.renderer.material.SetFloat( "_Alpha", f == 0 ? 1f : Mathf.Clamp( 1f / f, 0f, 1f ) );
			bConnected = true;
		} else
		if( bConnected ) {
			bConnected = false;
			nLastRate = -1;
			transform.renderer.material.SetFloat( "_Ratio", 0f );
			lerpBG.renderer.material.SetFloat( "_Alpha", 0.5f );
		}
	}
}
