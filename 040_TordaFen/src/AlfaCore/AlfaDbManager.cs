using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Connects the administrator to the database servers of its server aliases and lists their
	/// databases. Only SQL Server is administered this way; a server of another driver is refused.
	/// </summary>
	public class AlfaDbManager
	{
		/// <summary>
		/// Default connect timeout in seconds, that of the SQL Server client.
		/// </summary>
		private const int defaultTimeout = 15;

		/// <summary>
		/// The access mode of the alias file (SqlServerAdminAccessMode, "DMO" by default), kept as
		/// the administrator read it.
		/// </summary>
		public string SqlServerAdminAccessMode { get; set; }

		/// <summary>
		/// Opens and closes a connection to the server with the alias's credentials; the alias is
		/// marked connected when that succeeds. A failure throws and leaves the alias unconnected.
		/// </summary>
		public void ConnectServer(AlfaDbServerAlias aServer)
		{
			ConnectServer(aServer, defaultTimeout);
		}

		public void ConnectServer(AlfaDbServerAlias aServer, int aTimeout)
		{
			aServer.Connected = false;
			using (DbConnection connection = CreateConnection(aServer, aTimeout))
			{
				connection.Open();
			}
			aServer.Connected = true;
		}

		/// <summary>
		/// The names of the server's databases, by name; the system databases (master, model, msdb,
		/// tempdb) only when bIncludeSystem is set.
		/// </summary>
		public AlfaStrArray GetAllDatabases(AlfaDbServerAlias aServer, bool bIncludeSystem)
		{
			AlfaStrArray names = new AlfaStrArray();
			using (DbConnection connection = CreateConnection(aServer, defaultTimeout))
			{
				connection.Open();
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = bIncludeSystem
						? "SELECT name FROM sys.databases ORDER BY name"
						: "SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name";
					using (DbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							names.Add(reader.GetString(0));
						}
					}
				}
			}
			aServer.Connected = true;
			return names;
		}

		/// <summary>
		/// A connection to the server's master database: with the alias's user and password, or
		/// integrated security when the alias names no user.
		/// </summary>
		private static DbConnection CreateConnection(AlfaDbServerAlias aServer, int aTimeout)
		{
			if (aServer.Driver != AlfaDbDriverType.SqlServer)
			{
				throw new NotSupportedException("Database servers of the driver " + aServer.DriverName + " are not administered here.");
			}
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = aServer.ServerName;
			builder.InitialCatalog = "master";
			builder.ConnectTimeout = aTimeout;
			if (string.IsNullOrEmpty(aServer.UserName))
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.UserID = aServer.UserName;
				builder.Password = aServer.UserPassword;
			}
			return new SqlConnection(builder.ConnectionString);
		}
	}
}
