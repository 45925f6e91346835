using System;
using AlfaCore;

namespace AlfaPostgreSqlDriver
{
	/// <summary>
	/// The cursor of the PostgreSQL driver: flags are SMALLINT columns (0/1).
	/// </summary>
	public class AlfaDbPostgreSqlCursor : AlfaDbCursor
	{
		public AlfaDbPostgreSqlCursor(AlfaDatabase aDb) : base(aDb)
		{
		}

		public override bool GetBoolField(int iField, out bool isBlank)
		{
			object val = curRow[iField];
			isBlank = val == DBNull.Value;
			return !isBlank && Convert.ToBoolean(val);
		}

		public override void PutBoolField(int iField, bool val)
		{
			PutFieldValue(iField, (short)(val ? 1 : 0), typeof(short));
		}
	}
}
