using System;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Checking connection by SELECT executing by a time interval.
	/// It is for Oracle and SQL Sever - when a connection breaks.
	/// </summary>
	public class DBConnectionController
	{
		AlfaDatabase dbCon;
		DateTime lastCheck = DateTime.MinValue;
		
		/// <summary>
		/// Check interval in seconds
		/// </summary>
		int checkInterval = 10; 
		
		public DBConnectionController(AlfaMSAlias anAlias,string applicationID)
		{
			dbCon = AlfaDatabase.CreateDatabaseObject(anAlias,applicationID);
			dbCon.OpenBriritorConnection(false);
		}

		public int CheckInterval 
		{ 
			get
			{
				return checkInterval;
			}
			set
			{
				checkInterval = value;
			}
		}

		/// <summary>
		/// Returns true without touching the database when the last check is less than
		/// CheckInterval seconds old, so at most one probe runs per interval.
		/// </summary>
		public bool CheckConnection()
		{
            DateTime now = DateTime.Now;
			// MinValue marks "never checked", so the first call always probes.
			if (lastCheck != DateTime.MinValue)
			{
				if (now.Subtract(lastCheck).TotalSeconds > checkInterval)
				{
					lastCheck = now;
				}
				else
				{
					return true;
				}
			}
			else
			{
				lastCheck = now;
			}
			try
			{
				// The table is not expected to exist, so this query is expected to throw; only the
				// connection state afterwards decides the result.
				dbCon.ExecuteSql("SELECT * FROM NON_EXISTINGTABLE");
            }
            catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
				// A failing query with the connection still open counts as alive.
				if (dbCon.Connection.State != System.Data.ConnectionState.Open)
				{
					return false;
				}
			}
			return true;
		}

		public void Close()
		{
			if (dbCon != null)
			{
				dbCon.Close();
			}
        }
    }
}
