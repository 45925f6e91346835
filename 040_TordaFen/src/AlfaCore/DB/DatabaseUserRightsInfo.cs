using System.Data;

namespace AlfaCore.DB
{
	/// <summary>
	/// The statements of one database server that list its users (principals), the roles and object
	/// permissions of a user, and grant, deny or revoke a right on a table. Each driver writes its own
	/// (042's AlfaDbDatabaseUserRightsInfoSQL, 043's AlfaDbMsDatabaseUserRightsInfoSQL); its
	/// AlfaDatabaseUserRightsManager runs them.
	/// </summary>
	public abstract class DatabaseUserRightsInfo
	{
		/// <summary>The command that lists the database users.</summary>
		public abstract IDbCommand GetDbPrincipalsSQL();

		/// <summary>The command that lists the roles of the given user.</summary>
		public abstract IDbCommand GetDbRolesForUserSQL(string userName);

		/// <summary>The command that lists the object permissions of the given user.</summary>
		public abstract IDbCommand GetDbObjectPermissionsForUserSQL(string userName);

		/// <summary>The statement that grants the right on the table to the user; null for a name it refuses.</summary>
		public abstract string GrantRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight);

		/// <summary>The statement that denies the right on the table to the user; null for a name it refuses.</summary>
		public abstract string DenyRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight);

		/// <summary>The statement that revokes the right on the table from the user; null for a name it refuses.</summary>
		public abstract string RevokeRightsOnTableForUserSQL(string tableName, string userName, SQLRight sqlRight);
	}
}
