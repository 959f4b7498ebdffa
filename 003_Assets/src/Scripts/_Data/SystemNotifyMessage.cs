/// <summary>
/// Holds message text, the float tAlive and the bShowCountDown flag, all stored as given by the
/// constructor.
/// </summary>
public class SystemNotifyMessage
{
	public string strMsg;
	public float tAlive;
	public bool bShowCountDown;

	public SystemNotifyMessage(string strMsg, float tAlive, bool bShowCountDown)
	{
		this.strMsg = strMsg;
		this.tAlive = tAlive;
		this.bShowCountDown = bShowCountDown;
	}
}
