/*
 * Plays the effect's sound when effects are on and, for objects tagged Reusable, calls Deactivate
 * timeout seconds after each enable; Deactivate disables Reusable objects and destroys others.
 */
using UnityEngine;

/*
 * Class: csEffectHelper
 * Description: Reusable effect controller
 */
public class csEffectHelper : MonoBehaviour {
	public float timeout = 1f;

	// Use this for initialization
	void Start () 
	{
		if(audio != null && csMobileHelper.bEffect)
			audio.Play();
	}

	void Deactivate()
	{
		if( CompareTag("Reusable"))
			gameObject.SetActive(false);
		else
			Object.DestroyObject(gameObject);
	}
	
	void OnEnable()
	{
		if( CompareTag("Reusable") )
		{
			if( audio != null && csMobileHelper.bEffect && !audio.isPlaying)
				audio.Play();

			if( timeout > 0)
				Invoke("Deactivate", timeout);
		}
	}

}
