/*
 * Scrolls the main texture offset at fVX, fVY per second, starting from fXPos, fYPos; SetPos jumps
 * the offset, SetVelocity changes speed and SetMaterial swaps the material.
 */
using UnityEngine;

public class csSimpleMaterialShift : MonoBehaviour {
	
	public float fXPos;
	public float fYPos;
	public float fVX;
	public float fVY = 0.1f;
	
	void Start () 
	{
		SetPos( fXPos, fYPos );
	}
	
	public void SetPos( float x, float y )
	{
		renderer.material.mainTextureOffset = new Vector2( x, y );
	}
	
	public void SetMaterial(Material mat)
	{
		renderer.material = mat;
	}
	
	public void SetVelocity( float vx, float vy )
	{
		fVX = vx;
		fVY = vy;
	}
	
	void Update() 
	{
		renderer.material.mainTextureOffset = new Vector2( renderer.material.mainTextureOffset.x + fVX * Time.deltaTime, renderer.material.mainTextureOffset.y + fVY * Time.deltaTime ); 
	}
}
