/*
 * Spawns one-shot sound objects from a cached prefab with a clip set; each instance destroys
 * itself once its audio stops, and nothing spawns while bEffect is off.
 */
using UnityEngine;

public class csSimpleSpotSound : csMobileHelper {
	static Object pf;
	
	public static Object GetPrefab()
	{
		// The prefab is loaded on first use and reused afterwards.
		if( pf == null ) pf = Resources.Load("Sound/pfSpotSound");
		return pf;
	}
	
	public static void Create( string strSound, Vector3 position = default(Vector3) )
	{
		if( !bEffect ) return;
		GameObject go = (GameObject)Instantiate(GetPrefab(), position, Quaternion.identity );
		// The name is looked up under the Sound resources folder.
		go.audio.clip = Resources.Load("Sound/"+strSound)as AudioClip;
	}
	
	
	public static void Create( Vector3 position, AudioClip clip, float minRange = 10.0f )
	{
		if( !bEffect ) return;
		GameObject go = (GameObject)Instantiate(GetPrefab(), position, Quaternion.identity );
		go.audio.minDistance = minRange;
		go.audio.clip = clip;
		
	}
	
	
	public void Update()
	{
		if( !audio.isPlaying ) Destroy(gameObject);
	}
}
