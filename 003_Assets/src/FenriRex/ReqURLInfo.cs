/// <summary>
/// Pairs a request path with its csNetwork.OnNetwork_AckURL callback.
/// </summary>
public class ReqURLInfo {
	public string path;
	public csNetwork.OnNetwork_AckURL cb;
	public ReqURLInfo( string path, csNetwork.OnNetwork_AckURL cb ) {
		this.path = path;
		this.cb = cb;
	}
}
