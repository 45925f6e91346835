namespace AlfaCore
{
	public partial class AlfaModelSource
	{
		/// <summary>
		/// Tells whether this model source reaches its repository through a remote application
		/// server instead of opening the database itself. The alias file reader refuses remote
		/// aliases (AlfaMSAlias.ReadAttrXml stops at IsRemote="true"), so every model source is
		/// opened on its own database and this is always false; the batch consoles then run their
		/// job in their own process (ExecuteJobLocal).
		/// </summary>
		public bool IsRemote()
		{
			return false;
		}

		AlfaServerBridge appServerBridge;

		/// <summary>
		/// Connects this model source to the application server of the given server alias (the
		/// monitor checks the server this way). The bridge is kept only once the connection stands;
		/// CloseServerConnection ends it.
		/// </summary>
		public void OpenServerConnection(AlfaMSAlias aServerAlias)
		{
			AlfaServerBridge bridge = new AlfaServerBridge(this);
			bridge.ConnectServer(aServerAlias);
			appServerBridge = bridge;
		}

		/// <summary>
		/// Ends the connection OpenServerConnection made; without one it does nothing.
		/// </summary>
		public void CloseServerConnection()
		{
			if (appServerBridge == null)
				return;
			AlfaServerBridge bridge = appServerBridge;
			appServerBridge = null;
			bridge.Disconnect();
		}
	}
}
