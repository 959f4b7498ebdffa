/// <summary>
/// Gives the network control event's number the name UNIT_CONTROL.
/// </summary>
public enum SYNC_TYPE {
	UNIT_CONTROL = (int)csNetEventHelper.NetEvent.NetControl,
}
