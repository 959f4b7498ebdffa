/// <summary>
/// Pairs a name with an IP string; the constructor stores both.
/// </summary>
public class Server
{
	public string name;
	public string ip;

	public Server(string name, string ip)
	{
		this.name = name;
		this.ip = ip;
	}
}
