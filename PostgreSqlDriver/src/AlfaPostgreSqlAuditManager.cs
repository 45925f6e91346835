using AlfaCore;

namespace AlfaPostgreSqlDriver
{
	/// <summary>
	/// The audit manager of the PostgreSQL repository: the audit tables and their indexes as the
	/// core makes them; no audit triggers (the base class's, as in the thin drivers).
	/// </summary>
	public class AlfaPostgreSqlAuditManager : DBAuditManager
	{
		public AlfaPostgreSqlAuditManager(AlfaDatabase aDb) : base(aDb)
		{
		}
	}
}
