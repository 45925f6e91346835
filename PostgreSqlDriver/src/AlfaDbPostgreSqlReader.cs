using System;
using System.Data;
using AlfaCore;
using QuanoLix;

namespace AlfaPostgreSqlDriver
{
	/// <summary>
	/// Reads table, query and stored-function results from PostgreSQL field by field, with
	/// CommandBehavior.SequentialAccess like the other drivers; the column names come in upper
	/// case (the database's ExecuteReader wraps the Npgsql reader).
	/// </summary>
	public class AlfaDbPostgreSqlReader : AlfaDbReader
	{
		public AlfaDbPostgreSqlReader(AlfaDatabase aDb) : base(aDb)
		{
			if (conn != null && conn.State == ConnectionState.Closed)
				conn.Open();
		}

		public override void Open(string aTableName)
		{
			StartReadTransaction();
			cmd = db.CreateCommandObject("SELECT * FROM " + aTableName);
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			ReadTableSchema();
		}

		/// <summary>
		/// Rows grouped by REFSTR, the newest audit time first in each group.
		/// </summary>
		public override void OpenAuditOrderBy(string aTableName)
		{
			StartReadTransaction();
			cmd = db.CreateCommandObject("SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC");
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			ReadTableSchema();
		}

		/// <summary>
		/// A prepared command runs through the database too, so its column names come in upper case.
		/// </summary>
		public override void Execute(IDbCommand command)
		{
			StartReadTransaction();
			cmd = command;
			reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);
			schemaTbl = new AlfaTableSchema(reader.GetSchemaTable());
		}

		protected override void StartReadTransaction()
		{
		}

		public override void Close()
		{
			try
			{
				reader?.Close();
				cmd?.Dispose();
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Query, "DbReader.Close internal exception: " + ex.Message, ex);
			}
		}
	}
}
