namespace AlfaCore
{
	/// <summary>
	/// The application server a server bridge is connected to (AlfaServerBridge keeps it; no member
	/// of it is called yet).
	/// </summary>
	public interface IAlfaApplicationServer
	{
	}
}
