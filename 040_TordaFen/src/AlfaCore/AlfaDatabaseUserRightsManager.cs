using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Reads the users, roles and object permissions of the database server itself (not those of
	/// the model). Each driver writes its own (AlfaDatabase.CreateAlfaDatabaseUserRightsManager);
	/// the last result of each query is kept.
	/// </summary>
	public abstract class AlfaDatabaseUserRightsManager
	{
		protected readonly AlfaDatabase _database;

		protected AlfaDataSet _users;
		protected AlfaDataSet _userRoles;
		protected AlfaDataSet _userPermissions;

		protected AlfaDatabaseUserRightsManager(AlfaDatabase db)
		{
			_database = db;
		}

		public AlfaDatabase Database
		{
			get { return _database; }
		}

		/// <summary>The database users (principals).</summary>
		public abstract AlfaDataSet GetUsers();

		/// <summary>The database roles the given user is a member of.</summary>
		public abstract AlfaDataSet GetDbRolesForUser(string userName);

		/// <summary>The permissions the given user holds on database objects.</summary>
		public abstract AlfaDataSet GetDbObjectPermissionsForUser(string userName);
	}
}
