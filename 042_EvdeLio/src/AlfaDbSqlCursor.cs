/*
 * SQL Server cursor that only writes DateTime values whose year is accepted.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using QuanoLix;
using AlfaCore;

namespace EvdeLio
{
	public class AlfaDbSqlCursor : AlfaDbCursor
	{
		public AlfaDbSqlCursor(AlfaDatabase aDb) : base(aDb) { }

		public override void PutDateTimeField(int iField, DateTime val)
		{
			// Values rejected by AlfaDateTimeValue.IsYearOk are silently not written.
			if (AlfaDateTimeValue.IsYearOk(val)) PutFieldValue(iField, val, System.Type.GetType("System.DateTime"));
		}
	}
}
