/*
 * Reads the server's database principals, one user's database roles and one user's object
 * permissions into data sets. Each public query builds a SqlCommand from the rights-info SQL
 * builder and runs it through the database's GetDataSet inside RunAsAdmin. It disposes the command
 * afterwards, and stores the result in an inherited field before returning it.
 */
using AlfaCore;
using AlfaCore.DB;
using Microsoft.Data.SqlClient;

namespace BelteNix
{  
    public class AlfaSQLMsDatabaseUserRightsManager : AlfaDatabaseUserRightsManager
    {
        private readonly AlfaMsSqlDatabase db;
        private readonly AlfaDbMsDatabaseUserRightsInfoSQL rightsInfo = new AlfaDbMsDatabaseUserRightsInfoSQL();
        public AlfaSQLMsDatabaseUserRightsManager(AlfaCore.AlfaDatabase briritorDb) : base(briritorDb)
        {
            // The cast throws InvalidCastException if the database passed in is not an
            // AlfaMsSqlDatabase.
            db = (AlfaMsSqlDatabase)briritorDb;
        }
        public override AlfaDataSet GetUsers()
        {
            return RunAsAdmin(() =>
            {
                using (SqlCommand cmd = (SqlCommand)rightsInfo.GetDbPrincipalsSQL())
                {
                    return _users = db.GetDataSet(cmd);
                }
            });
        }

        public override AlfaDataSet GetDbRolesForUser(string userName)
        {
            return RunAsAdmin(() =>
            {
                using (SqlCommand cmd = (SqlCommand)rightsInfo.GetDbRolesForUserSQL(userName))
                {
                    return _userRoles = db.GetDataSet(cmd);
                }
            });
        }


        public override AlfaDataSet GetDbObjectPermissionsForUser(string userName)
        {
            return RunAsAdmin(() =>
            {
                using (SqlCommand cmd = (SqlCommand)rightsInfo.GetDbObjectPermissionsForUserSQL(userName))
                {
                    return _userPermissions = db.GetDataSet(cmd);
                }
            });
        }

        private AlfaDataSet RunAsAdmin(System.Func<AlfaDataSet> query)
        {
            // Records whether this call changed the usage mode, so that only a change made here is
            // undone.
            bool switchedToAdmin = false;
            if (db.UsageMode == AlfaDatabase.UsageModes.Admin)
            {
                db.UseAsAdmin();
                switchedToAdmin = true;
            }

            // The finally block restores user mode even when the query throws.
            try
            {
                return query();
            }
            finally
            {
                if (switchedToAdmin)
                    db.UseAsUser();
            }
        }
    }
}
