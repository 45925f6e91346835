using AlfaCore;

namespace AlfaPostgreSqlDriver
{
	/// <summary>
	/// The writer of the PostgreSQL driver: rows go in one INSERT/UPDATE each (the base class's);
	/// flags are SMALLINT columns (0/1).
	/// </summary>
	public class AlfaDbPostgreSqlWriter : AlfaDbWriter
	{
		public AlfaDbPostgreSqlWriter(AlfaDatabase aDb, DbWriteOperation anOperation) : base(aDb, anOperation)
		{
		}

		/// <summary>
		/// Npgsql prepares a statement once its parameters are known; the base class prepares the
		/// command before they are added, so the command runs unprepared.
		/// </summary>
		public override void PrepareCommand()
		{
		}

		public override void PutBoolField(int iField, bool val)
		{
			currRow[iField] = (short)(val ? 1 : 0);
		}
	}
}
