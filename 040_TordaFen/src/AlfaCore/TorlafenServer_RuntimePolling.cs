/*
 * Keeps one row per server in ALFA_APPSERVER_RUNTIME as a heartbeat. BeforeExecute marks the
 * previous row STOPPED and, inside a transaction, reserves a new instance id and inserts a Running
 * row. ExecuteSemanticWork refreshes that row's POLLING_TIME with the database's time.
 * AfterExecute marks it STOPPED through the main model source. GetActiveServerCount counts the
 * Running rows whose ID contains an alias.
 */
namespace AlfaCore
{
	using System;
	using System.Security.Cryptography;
	using QuanoLix;
	using AlfaCore.Events;

	///<summary>
	///Server run time polling manager
	///</summary>
	public class AlfaServer_RuntimePolling : AlfaServer_ManagerBase
	{
		private const string CLASS_SERVER_RT = "ALFA_APPSERVER_RUNTIME";

		private string name;
		private AlfaReference rtReference = AlfaReference.Empty;

		protected override LogSubjects LogSubject
		{
			get { return LogSubjects.Core; }
		}

		protected override string Name
		{
			get { return name; }
		}

		protected override int DueTimeInMilliseconds
		{
			get { return 10000; }
		}
		public AlfaServer_RuntimePolling(AlfaServer aServer, AlfaModelSource aMainMS)
			: base(aServer, aMainMS)
		{
			// This name is written into the ID column, which GetActiveServerCount searches with
			// LIKE.
			name = "Poll_" + aMainMS.Alias.GetAlfaServerUniqueID();
		}

		protected override void BeforeExecute()
		{
			// Runs before a new reference is reserved, so it stops the row of the earlier
			// rtReference.
			DeleteRecord(_ms);

			AlfaClass rtClass = _ms.FindClassByName(CLASS_SERVER_RT);
			if (rtClass == null)
				return;

			_ms.DB.StartTransactionInternal();
			bool commit = false;
			try
			{
				int nextId = _ms.ReserveInstanceId(rtClass.Id, 1);
				rtReference = new AlfaReference(rtClass.Id, nextId);

				string sql =
					$"INSERT INTO {CLASS_SERVER_RT} (REFSTR, INSTGUID, ALFA_INSTID, ID, STATE, POLLING_TIME)\r\n\t\t\t\t\t\t\t\t\t\t\tVALUES ({rtReference.ToSqlString()}, N'{AlfaGuid.New()}', {rtReference.InstanceId}, N'{SqlText(name)}', N'Running', {AlfaSql.GetDbDateTime(_ms.DB.DriverType)})";
				_ms.DB.ExecuteSql(sql);
				commit = true;
			}
			finally
			{
				// Commit is true only if both the reservation and the insert finished without
				// throwing.
				_ms.DB.EndTransactionInternal(commit);
			}
		}


		protected override void ExecuteSemanticWork()
		{
			string sql = $"UPDATE {CLASS_SERVER_RT} SET POLLING_TIME = {AlfaSql.GetDbDateTime(_ms.DB.DriverType)} WHERE REFSTR = {rtReference.ToSqlString()}";
			_ms.DB.ExecuteSql(sql);
		}

		protected override void AfterExecute()
		{
			DeleteRecord(_mainMS);
		}

		protected override int GetActiveServerCount(string sAliasName)
		{
			// Matches STATE to 'Running', the same value the rows are written with.
			string query = $"SELECT * FROM {CLASS_SERVER_RT} WHERE ID like '%_{SqlText(sAliasName)}_%' AND STATE = 'Running'";

			// Returns -1, not 0, when the query yields no rows or no data set; in LIKE, each '_'
			// matches any single character.
			var ds = _mainMS.GetDataSetSql(query);

			if (ds is not null && ds.Rows is not null && ds.Rows.Count > 0)
				return ds.Rows.Count;

			return -1;
		}

		private void DeleteRecord(AlfaModelSource ms)
		{
			string sql = "UPDATE ALFA_APPSERVER_RUNTIME SET STATE = 'STOPPED' WHERE REFSTR = " + rtReference.ToSqlString();
			ms.DB.ExecuteSql(sql);
		}

		private static string SqlText(string value)
		{
			// Doubling single quotes keeps the text inside the SQL literal; null becomes an empty
			// string.
			return value == null ? "" : value.Replace("'", "''");
		}
	}
}
