/*
 * Turns a flag to point along its recent movement and speeds up the cloth shader's wave as it
 * moves faster. Each frame a smoothed position trails the real one, and the gap plus a small
 * upward bias sets the facing. Only yaw or only pitch is kept, clamped to min..max and eased in.
 */
using UnityEngine;

public class csFlagMovement : MonoBehaviour {

    Vector3 P0; 
    float fWind;
    float fDir;
    Renderer rflag;
    public bool yFreeze = true;
    public float min = -360, max = 360;
	void Start () {
        P0 = transform.position;
        rflag = transform.FindChild("Cloth:Flag").renderer;
	}

    float NormalizeAngle(float a)
    {
        // Maps an angle into -180..180 (270 becomes -90), so the clamp against min and max works
        // on signed angles.
        a = (a + 360) % 360;
        if (a > 180) return a - 360;
        if (a < -180) return a + 360;
        return a;
    }
	// Update is called once per frame
	void Update () {
        Vector3 P1 = Vector3.Lerp(P0, transform.position, Time.deltaTime * 5);
        Vector3 d = P1 - P0 + Vector3.up * Time.deltaTime;
        if (d != Vector3.zero)
        {
            transform.forward = d;

            if (yFreeze)
            {
                fDir = Mathf.LerpAngle(fDir, Mathf.Clamp(NormalizeAngle(transform.localEulerAngles.y), min, max), Time.deltaTime);
                transform.localEulerAngles = new Vector3(0, fDir, 0);
            }
            else
            {
                fDir = Mathf.LerpAngle(fDir, Mathf.Clamp(NormalizeAngle(transform.localEulerAngles.x), min, max), Time.deltaTime);
                transform.localEulerAngles = new Vector3(fDir, 0, 0);
            }

        }

        fWind = Mathf.Lerp(fWind, d.magnitude / Time.deltaTime * 50, Time.deltaTime);
        rflag.material.SetFloat("_WaveSpeed", Mathf.Clamp((int)fWind / 50 * 50, 0, 100) + 10);
        P0 = P1;
	}
}
