/*
 * Bundles a message string, a duration and a colour, set by the constructor.
 */
using UnityEngine;

public class Alert {
	public string strMessage;
	public float tDuration;
	public Color color;

	public Alert(string strMessage, float tDuration, Color color) {
		this.strMessage = strMessage;
		this.tDuration = tDuration;
		this.color = color;
	}
}
