using System;
using AlfaCore;

namespace AlfaPostgreSqlDriver
{
	/// <summary>
	/// An error of the PostgreSQL driver.
	/// </summary>
	public class AlfaPostgreSqlDatabaseException : AlfaDBException
	{
		public AlfaPostgreSqlDatabaseException(string message) : base(message)
		{
		}
	}
}
