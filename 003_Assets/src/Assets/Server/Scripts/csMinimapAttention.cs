/*
 * While focus is active, grows it toward scale 150 at 100 per second and fades its red tint toward
 * black, then destroys the whole object once it is nearly full size.
 */
using UnityEngine;

public class csMinimapAttention : csMobileHelper {


    public Transform focus;
    // Update is called once per frame
    public void Update()
    {
        if (focus.gameObject.activeSelf)
        {
            focus.localScale = Vector3.MoveTowards(focus.localScale, Vector3.one * 150, Time.deltaTime * 100);
            float f = focus.localScale.x / 150;
            focus.renderer.material.SetColor("_TintColor", new Color(1 - f, 0, 0, 1));
            if (f > 0.99f) Destroy(gameObject);
        }
    }
}
