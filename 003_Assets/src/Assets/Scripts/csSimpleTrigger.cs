/*
 * Turns a button into an on/off toggle. Assigning bTrigger always refreshes the look through
 * OnTrigger, which subclasses override; the base version dims the material to 0.3 alpha when off.
 */
using UnityEngine;

public class csSimpleTrigger : csSimpleButton
{
    public bool bEnable = true;
    public bool defaultState;
    protected bool _bTrigger;

    public bool bTrigger
    {
        get { return _bTrigger; } 
        set { _bTrigger = value; OnTrigger(); }
    }

	// Use this for initialization
	public override void Start () {
        base.Start();

        // Writes the field directly, then calls OnTrigger once, so the start-up state is shown
        // without a click.
        if (defaultState) _bTrigger = true;
        OnTrigger();
	}

    protected virtual void OnTrigger() {
        renderer.material.SetFloat("_Alpha", _bTrigger ? 1f : 0.3f);
    }

    /// <summary>
    /// Press and release visuals are turned off; only the click matters.
    /// </summary>
    protected override void OnDown() {}
    protected override void OnUp() {}
    protected override void OnClick()
    {
        if (!bEnable || block) {
            csSimpleSpotSound.Create("ButtonFail", Vector3.zero);
            return ;
        }
        // The state flips before the handler is called, so the handler reads the new value.
        bTrigger = !bTrigger;
        if (handler) {
            handler.OnClick(id, this);
        }
        csSimpleSpotSound.Create("HeartBit", Vector3.zero);
    }
}
