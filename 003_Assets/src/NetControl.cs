/// <summary>
/// Fills horizontal, then vertical, from two synced bytes, each cast to sbyte and divided by 127,
/// giving values of about -1 to 1.
/// </summary>
public class NetControl : interfaceControl
{
	public		float		horizontal{ get;set; }
	public		float		vertical{ get;set; }
	
	public void	SyncFrom( ref csNetwork.typeSerialized sync )
	{
		this.horizontal = (sbyte)sync.GetByte()/127f;
		this.vertical = (sbyte)sync.GetByte()/127f;
	}
}
