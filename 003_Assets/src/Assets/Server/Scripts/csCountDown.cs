/*
 * Spawns a countdown prefab that shows the seconds left until a UTC deadline through a format
 * string every frame. When the deadline passes it runs an optional callback and destroys itself
 * unless AutoDestruct is off. Clicks go to the arena as button -999.
 */
using UnityEngine;
using System;

public class csCountDown : csMobileHelper
{
    public DateTime tExact;
    public csMsText txtCountDown;
    public string strFormat;
    public bool AutoDestruct = true;

    public delegate void OnCallBack();
    OnCallBack cb;

    public static csCountDown Create(string strFormat, float tCountDown, OnCallBack cb = null)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Arena/pfCountdown"));
        csCountDown c = go.GetComponent<csCountDown>();
        c.strFormat = strFormat;
        c.tExact = DateTime.UtcNow.AddSeconds(tCountDown);
        c.cb = cb;

        return c;
    }

	public void Update() {
        if (tExact < DateTime.UtcNow)
        {
            if (cb != null) cb();
            // Cleared so the callback fires only once, even when the object outlives the deadline.
            cb = null;
            if (AutoDestruct) Destroy(gameObject);
        }
        else txtCountDown.UpdateText(string.Format(strFormat, (tExact - DateTime.UtcNow).TotalMilliseconds / 1000), 0, 0);
	}

    public override bool OnClick(int idButton, object param)
    {
        return csArena.theArena.OnClick(-999, this);
    }
}
