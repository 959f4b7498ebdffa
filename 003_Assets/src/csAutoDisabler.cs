/*
 * Fades the renderer's material color from fromColor to toColor over the time passed to
 * SetAliveTime.
 */
using UnityEngine;

public class csAutoDisabler : MonoBehaviour
{
	public float	tAlive = 0;
	public float	tOrg = 0;
	
	public Color	fromColor;
	public Color	toColor;
	
	public void	SetAliveTime( float t )
	{
		this.tOrg = this.tAlive = t * Time.timeScale;
	}
	
	void	Update()
	{
		// A tOrg of zero means idle, which also keeps the division below from dividing by zero.
		if ( this.tOrg == 0 )		return;
		
		this.tAlive -= Time.deltaTime;
		this.renderer.material.color = Color.Lerp( this.fromColor, this.toColor, 1-this.tAlive/this.tOrg );
		if ( this.tAlive < 0 )		this.tOrg = 0;
	}
}
