/*
 * Reads database principals, a user's database roles and a user's object permissions from a SQL
 * database. Each query gets its command from a rights-info object, runs it, stores the result in a
 * field and returns it. Every query goes through a wrapper that switches the database to admin
 * mode when it is in user mode, then switches it back.
 */
using AlfaCore;
using AlfaCore.DB;
using System.Data.SqlClient;
using QuanoLix;


namespace EvdeLio
{
    public class AlfaSQLDatabaseUserRightsManager : AlfaDatabaseUserRightsManager
    {

        #region Constructor
        public AlfaSQLDatabaseUserRightsManager(AlfaDatabase db) : base(db)
        {
            // The cast throws InvalidCastException if the database passed in is not an
            // AlfaSqlDatabase.
            _db = (AlfaSqlDatabase)db;
        }
        #endregion

        #region Fields
        private readonly AlfaSqlDatabase _db;
        private readonly AlfaDbDatabaseUserRightsInfoSQL _rightsInfo = new AlfaDbDatabaseUserRightsInfoSQL();
        #endregion

        #region Methods
        public override AlfaDataSet GetUsers()
        {
            return RunAsAdmin(() =>
            {
                // The command is disposed once GetDataSet has returned.
                using (var cmd = (SqlCommand)_rightsInfo.GetDbPrincipalsSQL())
                {
                    // The data set is stored in _users and also returned.
                    return _users = _db.GetDataSet(cmd);
                }
            });
        }

        public override AlfaDataSet GetDbRolesForUser(string userName)
        {
            return RunAsAdmin(() =>
            {
                using (var cmd = (SqlCommand)_rightsInfo.GetDbRolesForUserSQL(userName))
                {
                    return _userRoles = _db.GetDataSet(cmd);
                }
            });
        }

        public override AlfaDataSet GetDbObjectPermissionsForUser(string userName)
        {
            return RunAsAdmin(() =>
            {
                using (var cmd = (SqlCommand)_rightsInfo.GetDbObjectPermissionsForUserSQL(userName))
                {
                    return _userPermissions = _db.GetDataSet(cmd);
                }
            });
        }

        private AlfaDataSet RunAsAdmin(System.Func<AlfaDataSet> query)
        {
            var adminModeChanged = false;
            // Only user mode causes a switch; in any other mode the query runs unchanged and no
            // mode is restored.
            if (_db.UsageMode == AlfaDatabase.UsageModes.User)
            {
                _db.UseAsAdmin();
                adminModeChanged = true;
            }

            try
            {
                return query();
            }
            // Admin mode is restored whether the query completes normally or throws.
            finally
            {
                if (adminModeChanged)
                {
                    //vrati na originalni mod
                    _db.UseAsUser();
                }
            }
        }

        #endregion
    }
}
