/*
 * Pairs an internal Event and RemoteProcedureCall with a public CriticalTask flag and Message
 * text.
 */
namespace AlfaCore
{
	using System.Security.Cryptography;
	using QuanoLix;
	using AlfaCore.Events;
    using Newtonsoft.Json;

    public class AlfaServerSystemTask
	{
		internal Event Event;
		internal RemoteProcedureCall RPC;

		public bool CriticalTask = false;
		public string Message = "";
	}


}
