/*
 * A button whose empty Update ignores all touches, leaving the rest of the base behaviour.
 */
using UnityEngine;

public class csSimpleHiddenButton : csSimpleButton {

	public override void Update()
	{
	
	}	
}
