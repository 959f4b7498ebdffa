/*
 * Fades the material's _Alpha from 1 to 0 over tRuntime seconds, starting after tDelay seconds.
 */
using UnityEngine;

public class csSimpleAlpha : csMobileHelper {
	float tRun;
	public float tDelay = 1.0f;
	public float tRuntime = 1.0f;

	public void Update()
	{
		tRun += Time.deltaTime;
		renderer.material.SetFloat( "_Alpha", Mathf.Clamp(1.0f - (tRun-tDelay)/tRuntime,0.0f,1.0f ) );
	}
}
