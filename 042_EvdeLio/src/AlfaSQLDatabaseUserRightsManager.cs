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
            // The cast requires a SQL Server database; any other AlfaDatabase throws
            // InvalidCastException here.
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
            // Tracks whether this call switched the mode, so only a connection that was in user
            // mode is put back; one already in admin mode is left as it was.
            var adminModeChanged = false;
            if (_db.UsageMode == AlfaDatabase.UsageModes.User)
            {
                _db.UseAsAdmin();
                adminModeChanged = true;
            }

            AlfaDataSet result = null;
            // The command is disposed after the query, but the returned data set stays usable and
            // is also kept in _users.
            try
            {
                using (var cmd = (SqlCommand)_rightsInfo.GetDbPrincipalsSQL())
                {
                    result = _db.GetDataSet(cmd);
                    _users = result;
                }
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
            return result;

        }

        public override AlfaDataSet GetDbRolesForUser(string userName)
        {
            var adminModeChanged = false;
            if (_db.UsageMode == AlfaDatabase.UsageModes.User)
            {
                _db.UseAsAdmin();
                adminModeChanged = true;
            }

            AlfaDataSet result = null;
            // The same user-to-admin switch applies; the result is cached in _userRoles.
            try
            {
                using (var cmd = (SqlCommand)_rightsInfo.GetDbRolesForUserSQL(userName))
                {
                    result = _db.GetDataSet(cmd);
                    _userRoles = result;
                }
            }
            finally
            {
                if (adminModeChanged)
                {
                    //vrati na originalni mod
                    _db.UseAsUser();
                }
            }
            return result;
        }

        public override AlfaDataSet GetDbObjectPermissionsForUser(string userName)
        {
            var adminModeChanged = false;
            if (_db.UsageMode == AlfaDatabase.UsageModes.User)
            {
                _db.UseAsAdmin();
                adminModeChanged = true;
            }

            AlfaDataSet result = null;
            // The same user-to-admin switch applies; the result is cached in _userPermissions.
            try
            {
                using (var cmd = (SqlCommand)_rightsInfo.GetDbObjectPermissionsForUserSQL(userName))
                {
                    result = _db.GetDataSet(cmd);
                    _userPermissions = result;
                }
            }
            finally
            {
                if (adminModeChanged)
                {
                    //vrati na originalni mod
                    _db.UseAsUser();
                }
            }
            return result;

        }

        #endregion
    }
}
