/*
 * Eases the renderer's colour towards onColor or offColor, optionally flashing on its own.
 */
using UnityEngine;

public class csSimpleColorLerp : MonoBehaviour {

    public bool on;
    public float tAutoFlash;
    public Color onColor = Color.white;
    public Color offColor = Color.black;

    string strProperty = "_TintColor";
    Color curColor;

    void Awake()
    {
        // Uses _Color when the material has it, otherwise _TintColor.
        if( renderer.material.HasProperty("_Color") ) strProperty = "_Color";
        curColor = renderer.material.GetColor(strProperty);
    }
	
	void Update()
    {
        if( tAutoFlash != 0.0f )
        {
            // tAutoFlash is the period in seconds, e.g. 2 gives one second on, one second off.
            on = Mathf.Sin( Time.time * 3.1415f * 2.0f / tAutoFlash ) > 0.0f;
        }
                  
        // Turning on eases faster (rate 8) than turning off (rate 3).
        curColor = Color.Lerp(curColor, on ? onColor : offColor, Time.deltaTime * (on?8:3));
        renderer.material.SetColor(strProperty, curColor );
	}
    
    public Color GetColor()
    {
        return renderer.material.GetColor(strProperty);
    }
}
