namespace TordaFen
{
	using System.Security.Cryptography;
	using QuanoLix;
	using TordaFen.Remoting;
	using TordaFen.Events;
    using Newtonsoft.Json;

    /// <summary>
    /// Bundles an event or remote call with a flag and message describing how a failure in it
    /// should be treated.
    /// </summary>
    public class TorlafenServerSystemTask
	{
		internal Event Event;
		internal RemoteProcedureCall RPC;

		public bool CriticalTask = false;
		public string Message = "";
	}


}
