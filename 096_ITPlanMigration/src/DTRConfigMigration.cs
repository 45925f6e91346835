/*
 * Moves per-user view configurations from ALFA_CONTEXTUSERSETTINGS into a ViewConfigurationTable
 * and then drops the source table. RunMigration first probes the table with a select. If that
 * works, it walks every user, copies that user's rows and drops the table, so a later run finds no
 * table and does nothing.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using ZendeLin;
using System;

namespace ITPlanMigration
{
    /// <summary>
    /// This class is a helper class to migrate legacy user configuration stored into ALFA_CONTEXTUSERSETTINGS
    /// to new user configuration stored into ALFA_VIEWUSERSETTINGS
    /// </summary>
    class DTRConfigMigration
    {

        AlfaModelSource ms;

        ViewConfigurationTable ct;

        ZendeLin.AlfaMMDesignHelper helper;

        string srcTable = "ALFA_CONTEXTUSERSETTINGS";
        string viewColName = "CNTXCLASS";
        string confColName = "PROPVALS";
        string userColName = "USERNAME";

        internal class Config
        {
            internal Config() { }
            internal string View { get; set; }
            internal string User { get; set; }
            internal string Conf { get; set; }
        }

        internal class OldConfig : System.Collections.Generic.List<Config>
        {
            internal OldConfig() : base() { }
            internal void AddConfig(string view, string user, string conf)
            {
                Config oc = new Config() { View = view, User = user, Conf = conf };
                this.Add(oc);
            }
        }

        internal DTRConfigMigration(AlfaModelSource anMs, AlfaMMDesignHelper aHelper)
        {
            ms = anMs;
            helper = aHelper;

            // The configuration table is built once here and shared by every MigrateConfigsForUser
            // call.
            ct = new ViewConfigurationTable(ms);
        }

        /// <summary>
        /// RunMigration
        /// <para>Migrate user configuration stored in table ALFA_CONTEXTUSERSETTINGS to ALFA_VIEWUSERSETTINGS</para>
        /// </summary>
        internal void RunMigration()
        {
            string sql = "SELECT " + viewColName + " FROM " + srcTable;
            bool bOk = false;

            try
            {
                // The result is ignored; the query only tests whether the source table can be
                // read, and a failure leaves bOk false so nothing is migrated or dropped.
                ms.GetDataSetSql(sql);
                bOk = true;
            }
            catch { } // either migration already occurred or CF hasn't this temporary table

            if (bOk)
            {
                // Read configuration for all users..
                AlfaRefArray userRefs = ms.UserManager.GetAllUserRefs();
                for (int i = 0; i < userRefs.Count; i++)
                {
                    AlfaReference userRef = userRefs[i];
                    MigrateConfigsForUser(userRef);
                }

                // Done... remove the table from model
                sql = "DROP TABLE " + srcTable;
                // The drop runs only after every user has been handled; an exception in any user's
                // migration escapes before this line and leaves the table in place.
                ms.DB.ExecuteSql(sql);
            }
        }

        /// <summary>
        /// MigrateConfigsForUser
        /// </summary>
        /// <param name="aRef">User instance reference</param>
        private void MigrateConfigsForUser(AlfaReference aRef)
        {
            // Only this user's rows are read, with the reference's SQL string form compared
            // against USERNAME.
            string sql = $"SELECT {viewColName}, {confColName} FROM {srcTable} WHERE {userColName} = {aRef.ToSqlString()}";
            AlfaDataSet ds = ms.GetDataSetSql(sql);

            for (int i = 0; i < ds.Count; i++)
            {
                string viewName = ds.GetString(i, viewColName);
                string conf = ds.GetString(i, confColName);
                // Rows are skipped if the view name is missing, has no colon after its first
                // character, or has no configuration; for example ':X' fails because IndexOf
                // returns 0.
                if (string.IsNullOrEmpty(viewName) || viewName.IndexOf(":") < 1 || string.IsNullOrEmpty(conf))
                    continue;

                (AlfaViewType viewType, string viewClass) = AlfaObjectDef.ParseViewLink(viewName);

                // Only default list and report views are copied; rows of other parsed view types
                // are lost when the table is dropped.
                if (viewType == AlfaViewType.DefaultList || viewType == AlfaViewType.Report)
                {
                    ViewConfigurationTable.EntryType eType = ViewConfigurationTable.GetConfEntryType(viewType);

                    // The user is keyed by the reference's ToString form, and the remaining
                    // arguments are written as empty strings or null.
                    ct.WriteToDB(aRef.ToString(), viewClass, eType, conf, "", "", "", null, null, "");
                }
            }
        }
    }
}
