/*
 * Runs one-off design-script migration steps for user management, each exposed as a public method
 * tagged with the OnExecuteDesignScript handler attribute and taking the design helper. The steps
 * are independent of one another and share only the model source reached through Cntx or
 * aHelper.MS. Some steps load object models (projects, user profiles, business functions), edit
 * them in memory, and save them back. Others write straight to the database with native SQL, often
 * inside a transaction that commits only when every statement succeeds. Several steps check the
 * current schema or data first, so they add classes or properties only when missing or skip work
 * already done.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Text;
using ZendeLin;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace ITPlanMigration
{
    /// <summary>
    /// Each public method here takes an AlfaMMDesignHelper, including those that never use it, so
    /// all of them share the same signature.
    /// </summary>
    [AlfaClass("ScriptHandler")]
    public class UserManager_Migration : AlfaExecutable
    {
        #region ConvertDataWorkbench

        /// <summary>
        /// This method convert BFunctions of type GWTemplate to BussinessFunctions of type DataWorkbench
        /// for all buttons/labels that link to BFunctions, and for all UserProfiles.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void ConvertDataWorkbenchBFuns(AlfaMMDesignHelper aHelper)
        {
            // Convert all GuideViewLinkDefs inside ViewDefs of GPManager
            var projs = Cntx.ModelSource.GPManager?.GetProjectsForUsageScan();

            // The project list is null when the model source has no GPManager, which skips the
            // whole view-link pass and goes straight to the profile conversion.
            if (projs != null)
            {
                // This flag is shared across all projects, so a single save of GPManager covers
                // every project whose Changed flag was set below.
                bool anyViewDefChanged = false;
                // The ToList materialises every start view of every project up front, before any
                // link inside them is edited.
                foreach (var view_def in projs.SelectMany(p => p.StartViews).ToList())
                {
                    {
                        // Only picture and text controls whose link points at a business function
                        // are candidates; other controls and link types are left as they are.
                        var link_defs = view_def.ViewDef.GetAllControls().Cast<AlfaControlDef>()
                                        .Where(c => (c.Type=="GVPicture" || c.Type=="GVText")
                                                && c.LinkDef != null
                                                && c.LinkDef.AppLinkDestination == GPAppLinkType.BusinessFunction)
                                        .Select(c => c.LinkDef).ToArray();

                        foreach (var link in link_defs)
                        {
                            var obj_name = link.ObjectName;
                            if (!string.IsNullOrEmpty(obj_name))
                            {
                                // A name that matches no function gives a null bf, and
                                // GetBFWorkbenchData turns that into an empty string, so the link
                                // is left unchanged.
                                var bf = Cntx.ModelSource.ViewManager.BusinessFunctions.FindByName(obj_name);
                                string bDataWorkbench = GetBFWorkbenchData(bf);
                                if (!string.IsNullOrEmpty(bDataWorkbench))
                                {
                                    // The link is retargeted to a Report whose object name is the
                                    // workbench name, so a link to function "X" holding
                                    // "DataWorkbench:Costs" ends up pointing at "Costs".
                                    link.AppLinkDestination = GPAppLinkType.Report;
                                    link.ObjectName = bDataWorkbench;
                                    anyViewDefChanged = true;
                                    // Marking the owning project as changed is what lets the
                                    // GPManager save below pick this view up.
                                    view_def.Project.Changed = true;
                                }
                            }
                        }
                    }
                }

                // GPManager is saved only when at least one link was rewritten, so a run with
                // nothing to convert writes nothing here.
                if (anyViewDefChanged)
                {
                    Cntx.ModelSource.GPManager.SaveIntoDatabase();
                }
            }


            // Convert all ProfileMenuItems of type BusinessFunction that link to GWTemplate type BFunctionDef of type DataWorkbench
            // into ProfileMenuItems of type AlfaViewType.DataWorkbench
            Cntx.ModelSource.UserManager.ReadFromDatabase();

            // This collects the functions whose menu items were converted, so they can be removed
            // from ViewManager after the profiles are saved.
            List<AlfaBFunction> oldBFuns = new List<AlfaBFunction>();

            foreach (AlfaUserProfile prof in Cntx.ModelSource.UserManager.Profiles)
            {
                foreach (ProfileMenuItem m1 in prof.MenuItems)
                {
                    // Only the children of each top-level menu item are examined; top-level items
                    // themselves and deeper levels are not converted.
                    foreach (ProfileMenuItem m in m1.Items)
                    {
                        var bFun = Cntx.ModelSource.ViewManager.GetBusinessFunctionDef(m.Target);
                        string bDataWorkbench = GetBFWorkbenchData(bFun);

                        if (!string.IsNullOrEmpty(bDataWorkbench))
                        {
                            // Convert this profile item from BFunction to DataWorkbench
                            m.TargetType = AlfaViewType.DataWorkbench;
                            m.Target = bDataWorkbench;
                            // A function used by several menu items is added once per item, so the
                            // list can hold the same function more than once.
                            oldBFuns.Add(bFun);
                            prof.Changed = true;
                        }
                    }
                }
            }

            // Profiles are saved on every run, whether or not any item changed, and before the old
            // functions are removed from ViewManager.
            Cntx.ModelSource.UserManager.SaveIntoDatabase();

            // remove all old BFuns that were converted to DataWorkbenchs from ViewManager list
            foreach (var bFun in oldBFuns)
            {
                // Only functions reached through profile menu items are removed; functions
                // converted solely through view links in the first pass stay in the list.
                Cntx.ModelSource.ViewManager.BusinessFunctions.Remove(bFun);
            }
            // ViewManager is written back only when at least one function was collected.
            if (oldBFuns.Count > 0)
            {
                Cntx.ModelSource.ViewManager.SaveIntoDatabase();
            }
        }

        /// <summary>
        /// Returns the workbench name of a GWTemplate function only when it has exactly one item
        /// of the form "DataWorkbench:name"; e.g. "DataWorkbench:Costs" gives "Costs", anything
        /// else gives an empty name. Null or other function types give "".
        /// </summary>
        private string GetBFWorkbenchData(AlfaBFunction aFun)
        {
            // Starts empty and is returned unchanged for every case that fails one of the checks
            // below.
            string bDataWorkbench = "";

            // Besides the null check, only functions whose type is BusinessFunctionType.Standard
            // are examined; any other type yields "".
            if (aFun != null && aFun.FunctionType == BusinessFunctionType.Standard)
            {
                if (aFun.Items.Count == 1)
                {
                    AlfaStrArray arr = new AlfaStrArray(aFun.Items[0], ':');
                    // The item must split into exactly two parts with "DataWorkbench" as the
                    // first, so a bare "DataWorkbench" or an item with another prefix yields "".
                    if (arr.Count == 2 && arr[0] == "DataWorkbench")
                    {
                        bDataWorkbench = arr[1];
                    }
                }
            }

            return bDataWorkbench;
        }

        #endregion

        #region Login details

        /// <summary>
        /// Copies each user's last profile and culture from ALFA_USER_SETTINGS into
        /// ALFA_USERLOGIN_DETAIL, adding the LASTUSERCULTURE property to the meta model first if it
        /// is absent.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateUserLoginDetails(AlfaMMDesignHelper aHelper)
        {
            // The property must exist before the UPDATE statements below reference its column, so
            // the meta model is extended and saved first.
            if (!Cntx.HasProperty("ALFA_USERLOGIN_DETAIL", "LASTUSERCULTURE"))
            {
                aHelper.AddOverrideClassPropertiesFromResource("ALFA_USERLOGIN_DETAIL", "LASTUSERCULTURE");
                aHelper.SaveMetaModel();
            }

            // All profile names are loaded once, so each settings row can turn its stored profile
            // name into a profile reference without a query per row.
            AlfaSql profilesSql = new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME");
            AlfaDataSet profilesDS = Cntx.GetDataSet(profilesSql);
            AlfaSql userDetailSql = new AlfaSql("ALFA_USER_SETTINGS", "USER,LAST_PROFILE,LAST_CULTURE", "");
            AlfaDataSet userDetailDS = Cntx.GetDataSet(userDetailSql);
            for (int i = 0; i < userDetailDS.Count; i++)
            {
                var userRef = userDetailDS.GetReference(i, "USER");
                var lastCulture = userDetailDS.GetInt(i, "LAST_CULTURE");
                // The profile reference stays empty when LAST_PROFILE is blank or names a profile
                // that is not found.
                var profileRef = AlfaReference.Empty;
                var profil = userDetailDS.GetString(i, "LAST_PROFILE");
                if (!string.IsNullOrWhiteSpace(profil))
                {
                    var profileRow = profilesDS.FindRowByValue("NAME", profil);

                    if (profileRow != null)
                    {
                        profileRef = profileRow.Reference;
                    }
                }

                // One UPDATE is issued per settings row; the culture is written as the integer
                // read from LAST_CULTURE.
                var sql = $"UPDATE ALFA_USERLOGIN_DETAIL SET LASTUSERPROFILE = {profileRef.ToSqlString()}, LASTUSERCULTURE = {lastCulture} WHERE USER = {userRef.ToSqlString()}";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
            }
        }

        /// <summary>
        /// Gives a generated password to every login-detail row whose password is empty. It reads
        /// the rows in pages and writes the updates in batches.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void GeneratePassForUsers(AlfaMMDesignHelper aHelper)
        {
            try
            {

                // When this server option is set, one generated password is reused for every user
                // in a batch rather than a new one per user.
                var randomPerBlock = Cntx.ModelSource.Alias.ServerOptions.RandomPasswordPerBlock;
                // PAGE_SIZE sets both the number of rows read per query and the batch size that
                // triggers a flush of queued UPDATE statements.
                var PAGE_SIZE = 500;
                var currentUserCnt = 0;
                int anyNonAdaptedUser = 0;

                StringBuilder qryBuilder = new StringBuilder();
                DateTime start = DateTime.Now;
                LogHelper.WriteInfo(LogSubjects.Database, Tr.Translate("GeneratePassForUsers - start"));

                bool first = true;
                bool loop = true;
                // Paging is keyset-based: rows come in descending ALFA_INSTID order, and each
                // later page asks only for ids below the last id seen.
                int lastInstID = 0;
                string pass = "";
                string passId = "";
                while (loop)
                {
                    string qry = "";
                    if (first)
                    {
                        if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                        {
                            // Oracle has no TOP, so the ordered rows are wrapped and limited by
                            // ROWNUM < 501, which gives the same 500 rows as TOP 500.
                            qry = $"SELECT * FROM (SELECT D.REFSTR, D.A_USER, D.PASSWORD, D.PASSWORD_ID, D.ALFA_INSTID "
                                + $"FROM {AlfaUserManager.CLASS_USERLOGIN_DETAIL} D ORDER BY ALFA_INSTID DESC) WHERE ROWNUM < {PAGE_SIZE + 1} ";
                        }
                        else
                        {
                            qry = $"SELECT TOP {PAGE_SIZE} D.REFSTR, D.A_USER, D.PASSWORD, D.PASSWORD_ID, D.ALFA_INSTID "
                                + $"FROM {AlfaUserManager.CLASS_USERLOGIN_DETAIL} D ORDER BY ALFA_INSTID DESC";
                        }
                    }
                    else
                    {
                        if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                        {
                            qry = $"SELECT * FROM (SELECT D.REFSTR, D.A_USER, D.PASSWORD, D.PASSWORD_ID, D.ALFA_INSTID "
                            + $"FROM {AlfaUserManager.CLASS_USERLOGIN_DETAIL} D WHERE ALFA_INSTID < {lastInstID} ORDER BY ALFA_INSTID DESC) WHERE ROWNUM < {PAGE_SIZE + 1} ";
                        }
                        else
                        {
                            qry = $"SELECT TOP {PAGE_SIZE} D.REFSTR, D.A_USER, D.PASSWORD, D.PASSWORD_ID, D.ALFA_INSTID "
                            + $"FROM {AlfaUserManager.CLASS_USERLOGIN_DETAIL} D WHERE ALFA_INSTID < {lastInstID} ORDER BY ALFA_INSTID DESC";
                        }
                    }

                    var userDetailDS = Cntx.ModelSource.GetDataSetSql(qry);
                    // An empty page means every row has been read, which ends the loop.
                    if (userDetailDS.Count == 0)
                    {
                        loop = false;
                        break;
                    }

                    for (int i = 0; i < userDetailDS.Count; i++)
                    {
                        // After the loop over a page finishes, this holds the smallest id in that
                        // page, because rows are read in descending order; the next page's WHERE
                        // clause starts below it.
                        lastInstID = userDetailDS.GetInt(i, "ALFA_INSTID");



                        var userRef = userDetailDS.GetReference(i, "A_USER");
                        var refstrRef = userDetailDS.GetReference(i, "REFSTR");
                        var passwordOfUser = userDetailDS.GetString(i, "PASSWORD");
                        var passwordIdOfUser = userDetailDS.GetString(i, "PASSWORD_ID");

                        // A password counts as empty when the stored string is null or empty, or
                        // when the user manager reports it as empty for its password id.
                        if (string.IsNullOrEmpty(passwordOfUser) || Cntx.ModelSource.UserManager.IsPasswordEmpty(passwordOfUser, passwordIdOfUser))
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, string.Format(Tr.Translate("Generating random password for '{0}'..."), userRef.ToString()));

                            // With per-block passwords on, a new password is generated only when
                            // the batch counter is zero. Otherwise the pass and passId from the
                            // previous generation are reused.
                            if (!randomPerBlock || currentUserCnt == 0)
                            {
                                AlfaUserManager.GenerateInitPasswordAndCheckEnforceCriteria(Cntx.ModelSource, userRef, out pass, out passId);
                            }

                            // The UPDATE is queued rather than executed at once, keyed by the
                            // row's REFSTR.
                            string sql = $" UPDATE {AlfaUserManager.CLASS_USERLOGIN_DETAIL} SET PASSWORD = '{pass}', PASSWORD_ID = '{passId}' "
                                        + $"WHERE REFSTR = '{refstrRef.ToString()}';";
                            qryBuilder.AppendLine(sql);
                            anyNonAdaptedUser++;
                            currentUserCnt++;
                            // The check is strictly greater than, so a batch is flushed after 501
                            // queued statements, and the reset counter makes the next user get a
                            // freshly generated password.
                            if (currentUserCnt > PAGE_SIZE)
                            {
                                currentUserCnt = 0;
                                var toExecute = qryBuilder.ToString();
                                qryBuilder.Clear();
                                if (!string.IsNullOrEmpty(toExecute))
                                {
                                    if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                                    {
                                        // On Oracle the semicolon-terminated statements are
                                        // wrapped in a BEGIN ... END block so they run as one
                                        // anonymous PL/SQL block.
                                        toExecute = "BEGIN \r\n" + toExecute + "\r\n END;\r\n";
                                    }
                                    Cntx.ModelSource.ExecuteNativeSqlDirect(toExecute);
                                }
                            }
                        }
                    }

                    first = false;
                }

                // Flushes whatever is left from the last partial batch once paging has finished.
                if (currentUserCnt > 0)
                {
                    currentUserCnt = 0;
                    var toExecute = qryBuilder.ToString();
                    qryBuilder.Clear();
                    if (!string.IsNullOrEmpty(toExecute))
                    {
                        if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                        {
                            toExecute = "BEGIN \r\n" + toExecute + "\r\n END;\r\n";
                        }
                        Cntx.ModelSource.ExecuteNativeSqlDirect(toExecute);
                    }
                }

                // Only the non-zero parts of the elapsed time are shown, so 1 minute, 5 seconds
                // and 20 ms gives "( 1 minutes 5 seconds 20 milliseconds )". Days are not
                // included, and a zero duration gives an empty string.
                TimeSpan period = DateTime.Now - start;
                string time = "";
                if (period.Hours > 0)
                {
                    time += string.Format("{0} {1} ", period.Hours, Tr.Translate("hours"));
                }
                if (period.Minutes > 0)
                {
                    time += string.Format("{0} {1} ", period.Minutes, Tr.Translate("minutes"));
                }
                if (period.Seconds > 0)
                {
                    time += string.Format("{0} {1} ", period.Seconds, Tr.Translate("seconds"));
                }
                if (period.Milliseconds > 0)
                {
                    time += string.Format("{0} {1}", period.Milliseconds, Tr.Translate("milliseconds"));
                }
                if (!string.IsNullOrEmpty(time))
                {
                    time = "( " + time + " )";
                }

                // The logged count is the number of rows given a password, counted across all
                // pages.
                LogHelper.WriteInfo(LogSubjects.Database, string.Format(Tr.Translate("Adapted {0} empty user passwords."), anyNonAdaptedUser));
                LogHelper.WriteInfo(LogSubjects.Database, string.Format(Tr.Translate("GeneratePassForUsers - finish {0}"), time));
            }
            catch (Exception ex)
            {
                // Any exception stops the run with only its message logged; batches already
                // executed before it are not rolled back here.
                LogHelper.WriteError(LogSubjects.Database, ex.Message);
            }
        }

        #endregion

        #region user-person reference

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetDefaultStereotype(AlfaMMDesignHelper aHelper)
        {

            // Persons with a null or empty STEREOTYPE get 'User'; rows that already have a value
            // are not touched.
            string strSQL = "UPDATE PERSON SET STEREOTYPE = 'User' WHERE STEREOTYPE IS NULL OR STEREOTYPE = ''";
            Cntx.ModelSource.ExecuteNativeSqlDirect(strSQL);
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateProfileID(AlfaMMDesignHelper aHelper)
        {

            // The transaction is committed only if this flag is set, which happens only after
            // every UPDATE has run; an exception leaves it false, so EndTransaction is told not to
            // commit.
            bool isCommitted = false;

            AlfaSql q = new AlfaSql(AlfaUserProfile.AlfaClass, "");
            AlfaDataSet profileDS = aHelper.MS.GetDataSet(q);
            AlfaNativeSql updateCmd = null;
            Cntx.StartTransaction();
            try
            {
                for (int i = 0; i < profileDS.Count; i++)
                {
                    // The ID is derived from the instance id, so a profile with instance id 42
                    // gets ID 'AUP-42'.
                    updateCmd = new AlfaNativeSql($"UPDATE {AlfaUserProfile.AlfaClass} SET ID = 'AUP-{profileDS[i].Reference.InstanceId}' WHERE REFSTR = {profileDS[i].Reference.ToSqlString()}");
                    aHelper.MS.ExecuteCommandSql(updateCmd);
                }

                isCommitted = true;
            }
            finally
            {
                Cntx.EndTransaction(isCommitted);
            }
        }




        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateIsBriritor(AlfaMMDesignHelper aHelper)
        {

            bool isCommitted = false;
            AlfaNativeSql updateCmd = null;
            Cntx.StartTransaction();
            try
            {
                // Only null values are set to 0; existing values, including 1, stay as they are.
                updateCmd = new AlfaNativeSql("UPDATE PERSON SET IS_BRIRITOR = 0 WHERE IS_BRIRITOR IS NULL ");
                Cntx.ModelSource.ExecuteCommandSql(updateCmd);

                isCommitted = true;
            }
            finally
            {
                Cntx.EndTransaction(isCommitted);
            }
        }

        /// <summary>
        /// Moves the recent-password list stored on each login detail into separate recent-password
        /// instances, one per entry.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateRecentPasswords(AlfaMMDesignHelper aHelper)
        {
            var ms = aHelper.MS;
            // Without the old RECENTPASSWORDS property there is nothing to migrate, so the step
            // ends before creating anything.
            if (!ms.Context.HasProperty(AlfaUserManager.CLASS_USERLOGIN_DETAIL, "RECENTPASSWORDS"))
            {
                return;
            }

            // The target class is created and the meta model saved only when it does not exist
            // yet.
            if (ms.FindClassByName(AlfaUserManager.CLASS_USERRECENTPASSWORD) == null)
            {
                aHelper.CreateClass(AlfaUserManager.CLASS_USERRECENTPASSWORD, true);
                aHelper.SaveMetaModel();
            }

            AlfaSql sql = new AlfaSql(AlfaUserManager.CLASS_USERLOGIN_DETAIL, "USER,PWDLASTUPDATE,RECENTPASSWORDS", "");
            AlfaDataSet userDetailDS = ms.GetDataSet(sql);
            for (int i = 0; i < userDetailDS.Count; i++)
            {
                var userRef = userDetailDS.GetReference(i, "USER");
                var lastChanged = userDetailDS.GetDate(i, "PWDLASTUPDATE");
                var passwordThumbprints = userDetailDS.GetStrArray(i, "RECENTPASSWORDS");
                // Each user gets its own transaction, so one user's failure does not undo users
                // already processed.
                Cntx.StartTransaction();
                bool transactionSuccessful = false;
                try
                {
                    for (int j = 0; j < passwordThumbprints.Count; j++)
                    {
                        var pass = passwordThumbprints[j];
                        string passId = "";
                        // Each stored entry is passed to EncryptNewPassword, and the resulting
                        // bytes and password id are written to the new instance.
                        var passwordBytes = AlfaPasswordCryptoUtils.EncryptNewPassword(pass, out passId);
                        AlfaInstance recentPassword = ms.Context.CreateInstance(AlfaUserManager.CLASS_USERRECENTPASSWORD);
                        ms.Context.PutValue(recentPassword, "USER", userRef);
                        ms.Context.PutValue(recentPassword, "PASSWORD", passwordBytes);
                        ms.Context.PutValue(recentPassword, "PASSWORD_ID", passId);
                        // Entries get ascending timestamps one second apart, starting at the
                        // user's last password update. For example, 10:00:00 gives 10:00:00,
                        // 10:00:01 and 10:00:02 for three entries; when the date is unset, no
                        // timestamp is written.
                        if (lastChanged > DateTime.MinValue)
                        {
                            ms.Context.PutValue(recentPassword, "PWDLASTUPDATE", lastChanged);
                            lastChanged = lastChanged.AddSeconds(1);
                        }
                    }

                    transactionSuccessful = true;
                }
                finally
                {
                    Cntx.EndTransaction(transactionSuccessful);
                }
            }
        }

        /// <summary>
        /// inserting into userlogindetails, filling it upon the already existing data in person
        /// </summary>
        /// <param name="aHelper"></param>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CreateUserLoginDetails(AlfaMMDesignHelper aHelper)
        {
            // Only the first run does work: if the login-detail class already has any records, the
            // step returns without changing anything.
            var ms = aHelper.MS;

            var ulDetailClass = ms.FindClassByName(AlfaUserManager.CLASS_USERLOGIN_DETAIL);
            if (ulDetailClass == null)
            {
                ulDetailClass = aHelper.CreateClass(AlfaUserManager.CLASS_USERLOGIN_DETAIL, true);
                // A newly created class also gets the LOGINDETAIL property added to Person, which
                // the UPDATE below fills.
                aHelper.AddOverrideClassPropertiesFromResource("Person", "LOGINDETAIL");

                aHelper.SaveMetaModel();
            }
            else
            {
                if (ms.GetRecordsCount(ulDetailClass.Id) > 0)
                {
                    return;
                }
            }

            // insert all existing 
            var personClass = ms.FindClassByName("Person");
            if (personClass == null)
            {
                return;
            }

            bool transactionSuccessful = false;
            ms.DB.StartTransactionInternal();
            try
            {
                // add all persons with columns
                string sql = "";
                if (ms.DB.DriverType == AlfaDbDriverType.SqlServer)
                {
                    // Every person gets a reference of the form "<classId>-<instid>-0", so class
                    // 310 and instance 7 give "310-7-0". Oracle's CONCAT takes only two arguments,
                    // hence the nested call in the other branch.
                    sql = $"UPDATE {personClass.DBTableName} SET LOGINDETAIL = CONCAT('{ulDetailClass.Id}-', ALFA_INSTID, '-0')";
                }
                else
                {
                    sql = $"UPDATE {personClass.DBTableName} SET LOGINDETAIL = CONCAT(CONCAT('{ulDetailClass.Id}-', ALFA_INSTID), '-0')";
                }

                ms.DB.ExecuteSql(sql);

                var personColumns = "REFSTR,A_USER,ALFA_INSTID,"
                                    + "PASSWORD,PASSWORD_ID,PWDLASTUPDATE,"
                                    + "PASSWORDTIME,LASTLOGIN,RECENTPASSWORDS,"
                                    + "PWDEXPIREDATE,CHANGEPASSWORD";

                // The two column lists pair up by position: the person's LOGINDETAIL goes into
                // REFSTR and the person's REFSTR into A_USER. The new row's reference is therefore
                // the one just written to the person, and ALFA_INSTID carries over unchanged.
                var userLoginColumns = "LOGINDETAIL,REFSTR,ALFA_INSTID,"
                                    + "PASSWORD,PASSWORD_ID,PWDLASTUPDATE,"
                                    + "PASSWORDTIME,LASTLOGIN,RECENTPASSWORDS,"
                                    + "PWDEXPIREDATE,CHANGEPASSWORD";
                // FAILEDLOGINCOUNT is appended to both lists at the same position, so the
                // positional pairing still holds when it exists.
                if (personClass.HasProperty("FAILEDLOGINCOUNT"))
                {
                    personColumns += ",FAILEDLOGINCOUNT";
                    userLoginColumns += ",FAILEDLOGINCOUNT";
                }

                sql = $"INSERT INTO {ulDetailClass.DBTableName} ({personColumns})\r\n" +
                         $"\t\t\t\t\t    SELECT {userLoginColumns}\r\n\t\t\t\t\t\t FROM {personClass.DBTableName}";

                ms.DB.ExecuteSql(sql);

                // set up GUIDs
                if (ms.DB.DriverType == AlfaDbDriverType.SqlServer)
                {
                    // Every non-SQL Server driver takes the sys_guid branch. Both branches strip
                    // dashes so each row gets a GUID string without separators.
                    sql = "UPDATE " + ulDetailClass.DBTableName + " SET INSTGUID =  REPLACE(CONVERT(varchar(60), NEWID()), '-', '')";
                }
                else
                {
                    sql = "UPDATE " + ulDetailClass.DBTableName + " SET INSTGUID =  REPLACE(sys_guid(), '-', '')";
                }

                ms.DB.ExecuteSql(sql);

                // set up instance counter for inserted records
                sql = $"UPDATE ALFAINSTID SET INSTCOUNTER = (SELECT INSTCOUNTER FROM ALFAINSTID WHERE CLASSID = {personClass.Id}) WHERE CLASSID = {ulDetailClass.Id}";
                ms.DB.ExecuteSql(sql);
                transactionSuccessful = true;
            }
            finally
            {
                ms.DB.EndTransactionInternal(transactionSuccessful);
            }
        }

        #endregion

        #region Menus

        // create HomePage for each existing user profile
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CreateDefaultHomePage(AlfaMMDesignHelper aHelper)
        {
            // Profiles are read fresh, and every profile gets a default menu and is marked
            // changed.
            Cntx.ModelSource.UserManager.ReadFromDatabase();

            foreach (AlfaUserProfile profile in Cntx.ModelSource.UserManager.Profiles)
            {
                if (profile.MenuItems == null || profile.MenuItems.Count == 0)
                {
                    profile.MenuItems.Clear();
                }
                {
                    // The default menu includes a guide page only when the profile has a non-blank
                    // GuidePage.
                    bool addDefaultGuidePage = true;
                    if (string.IsNullOrWhiteSpace(profile.GuidePage))
                    {
                        addDefaultGuidePage = false;
                    }
                    profile.Menu.CreateDefaultMenu(addDefaultGuidePage);
                    profile.Changed = true;
                }
            }

            Cntx.ModelSource.UserManager.SaveIntoDatabase();
        }

        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CreateDefaultAdminMenus(AlfaMMDesignHelper aHelper)
        {
            Cntx.ModelSource.UserManager.ReadFromDatabase();
            // Only the profile named "Admin" is handled, and nothing is saved when it does not
            // exist.
            var profile = Cntx.ModelSource.UserManager.Profiles.Find("Admin");
            if (profile != null)
            {
                if (profile.MenuItems == null || profile.MenuItems.Count == 0)
                {
                    profile.MenuItems.Clear();
                }
                {
                    profile.Menu.CreateDefaultAdminMenus();
                    profile.Changed = true;
                }

                Cntx.ModelSource.UserManager.SaveIntoDatabase();
            }
        }
        #endregion
    }
}
