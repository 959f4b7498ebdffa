using UnityEngine;

/// <summary>
/// Shows the toggle state by switching react on and off instead of changing alpha.
/// </summary>
public class csSimpleTriggerGlow : csSimpleTrigger {

    protected override void OnTrigger() {
        react.on = _bTrigger;
    }

}
