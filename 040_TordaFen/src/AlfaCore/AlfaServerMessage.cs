/*
 * Serializable context record passed by ref on each bridge call. It carries the caller's user,
 * session, profile, cultures and audit flag to the server, and brings back the error message,
 * chunk guid and size, shutdown time and other status fields.
 */
using System;
using MibeNor;

namespace AlfaCore
{
	[Serializable]
	public class AlfaServerMessage
	{
		public string userName = "";
		public string guid = "";
		public int iSession;
		public int iProfile;
		public int iMMCulture = -1;
		public int iDataCulture = -1;
		public DateTime serverShutDownTime = DateTime.MinValue;

		public int bufferSize;
		public string bufferGuid = "";

	    public DateTime broadcastMsgStamp=DateTime.MinValue;
	    public String serverStamp = "";

	    public bool bAuditActive = true;
		public String serverLocalTime = "";

		public string dbDriver = "";
		public string message = "";
		public string exceptionType = "";
		public string exceptionStackTrace = "";
		public string mmGuid="";
		public byte[] remoteMM;

		public AlfaServerMessage()
		{
			userName = AlfaUserManager.BRIRITOR_SYSADMIN;
		}

		public AlfaServerMessage(AlfaModelSource ms)
		{
		   // With no user on the model source, the system administrator constant is used.
		   if(ms.User != null)
		      userName = ms.User.Name;
		   else
		      userName = AlfaUserManager.BRIRITOR_SYSADMIN;

			iSession = ms.Session;
			iProfile = ms.UserProfile;
			iMMCulture = ms.MMCulture;
			iDataCulture = ms.DataCulture;
			bAuditActive = ms.IsAuditActive;
		}

		/// <summary>
		/// Resets per-call outputs and refreshes the cultures and user tracking name; guid,
		/// session, profile, serverStamp, serverLocalTime, dbDriver, mmGuid and remoteMM are left
		/// as they are.
		/// </summary>
		public void Clear(AlfaModelSource ms)
		{
			userName = "";
			message = "";
			exceptionType = "";
			exceptionStackTrace = "";
			iMMCulture = ms.MMCulture;
			iDataCulture = ms.DataCulture;
			serverShutDownTime = DateTime.MinValue;
			bufferGuid = "";
			bufferSize = 0;
            broadcastMsgStamp = DateTime.MinValue;
            // Set to true here, whereas the constructor copies ms.IsAuditActive.
            bAuditActive = true;
            userName = ms.GetUserTrackingName(); 
        }
	}
}
