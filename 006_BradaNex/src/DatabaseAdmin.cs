/*
 * Runs command-line style database administration operations against one model source. Each public
 * method reads its parameters from the ResultArguments or GetArgument of an AlfaInterfaceArguments
 * and hands the work to a platform manager for users, anonymization, archiving, metamodel updates,
 * events or job schedules. Progress goes to the log writer taken from the model source's context.
 * DeleteAudit, RunBatchUtility, UpdateFromAmm and ReleaseDbRestrictedMode return 0 or throw, and
 * the user and anonymization methods return 1 for rejected input. The only shared state is the
 * model source given to the constructor, whose DB, Classes, User and EventManager the operations
 * use directly.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using QuanoLix;
using AlfaCore;
using AlfaCore.ArchiveRestore;
using AlfaCore.Design;
using AlfaCore.Events;
using AlfaCore.Infrastructure;
using ZendeLin;
using AlfaCore.DatabaseTableUsageModel;

namespace BradaNex
{
    public class DatabaseAdmin
    {
        /// <summary>
        /// Model source every operation works on. It supplies the service provider, alias, classes,
        /// database, current user, user manager, event manager and culture manager.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Taken once from ms.Context in the constructor, so a log writer assigned to the context
        /// later is not seen here. The archive manager, update tracer and anonymization manager are
        /// all handed this same instance.
        /// </summary>
        private IAlfaLogWriter logWriter;
        
        /// <summary>
        /// Needs a model source whose Context already carries a log writer, because it is read here
        /// and used by every method.
        /// </summary>
        public DatabaseAdmin(AlfaModelSource ms)
        {
            this.ms = ms;
            logWriter = ms.Context.LogWriter;
        }

        /// <summary>
        /// Opens a separate database object for the same alias instead of using ms.DB, releases
        /// restricted mode on it and closes it again. Returns 0 on success; there is no path that
        /// returns 1, and any failure is thrown to the caller after the finally block runs.
        /// </summary>
        public int ReleaseDbRestrictedMode(AlfaInterfaceArguments arguments)
        {
            AlfaDatabase db = null;
            try
            {
                logWriter.WriteInfo("Open Database");
                // GetRequiredService throws if no IApplicationUniqueIDProvider is registered. That
                // happens before any database object exists, so the finally block finds db null
                // and closes nothing.
                var appUniqueIDProvider = ms.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>();
                var appUID = appUniqueIDProvider.ApplicationUniqueID;
                db = AlfaDatabase.CreateDatabaseObject(ms.Alias, appUID);
                // Cleared before OpenBriritorConnection is called, so that this open is made with
                // the compatibility check turned off.
                db.IsDatabaseCompatibilityCheckRequired = false;
                db.OpenBriritorConnection(false);
                db.ReleaseRestrictedMode();
                logWriter.WriteInfo("Database Restricted Mode is released.");

                return 0;
            }
            finally
            {
                // The database is closed only if it was actually opened. If CreateDatabaseObject
                // or OpenBriritorConnection throws, the exception still propagates to the caller.
                if (db != null && db.IsOpen())
                {
                    logWriter.WriteInfo("Close Database");
                    db.Close();
                }
            }
        }
        
        /// <summary>
        /// Deletes audit rows older than the given date, first from the audit table of every class
        /// that has a table and is audited, then from RELATIONS_AU. Rows whose AUDIT_TIME2 equals
        /// the cutoff are kept because the comparison is strict. A failing statement stops the
        /// method, and tables already handled stay purged. Returns 0 or throws.
        /// </summary>
        public int DeleteAudit(string aDateStr)
        {
            // en-GB fixes day-before-month order for numeric dates, whatever the culture of the
            // machine, so the same argument means the same day everywhere.
            var cultureInfo = new CultureInfo("en-GB");
            // Rejects unparsable text and DateTime.MinValue. A date given without a time parses to
            // midnight, so rows from that day itself are not deleted.
            if (!(DateTime.TryParse(aDateStr, cultureInfo, DateTimeStyles.None, out DateTime aDate)) || aDate == DateTime.MinValue)
            {
                throw new Exception(Tr.Translate("Invalid date") + " " + aDateStr);
            }

            logWriter.WriteInfo("Delete Audit before " + aDateStr);

            string sql;
            int recordsDeleted;
            
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                var kls = ms.Classes[i];
                if (kls.HasTable && kls.Audit)
                {
                    // The cutoff literal is produced by AlfaSql.GetDateTimeSql for the current
                    // driver, so its format matches the database in use.
                    sql = "DELETE FROM " + kls.AuditTableName + " WHERE AUDIT_TIME2 < " + AlfaSql.GetDateTimeSql(aDate, ms.DatabaseDriver);
                    // Returns the affected row count. Counts of 0 are not logged, so tables with
                    // nothing to delete leave no line in the log.
                    recordsDeleted = ms.ExecuteNativeSqlDirect(sql, asLogString: true);
                    if (recordsDeleted > 0)
                    {
                        logWriter.WriteInfo($"{recordsDeleted} records have been deleted in {kls.AuditTableName}");
                    }
                }
            }
            // RELATIONS_AU belongs to no entry of ms.Classes, so it is purged once, after the
            // loop, with the same cutoff.
            sql = "DELETE FROM RELATIONS_AU WHERE AUDIT_TIME2 < " + AlfaSql.GetDateTimeSql(aDate, ms.DatabaseDriver);
            recordsDeleted = ms.ExecuteNativeSqlDirect(sql, asLogString: true);
            if(recordsDeleted > 0)
            {
                logWriter.WriteInfo($"{recordsDeleted} records have been deleted in RELATIONS_AU");
            }
            return 0;
        }

        /// <summary>
        /// Acts only for the oper value db_regeneratepassword; any other value returns 1. It calls
        /// CreateActivationMail for each user listed in userRefs and then for each user in
        /// userNames, so a user named in both lists is handled twice. Failures for a single user
        /// are logged and skipped, so the result is 0 even when some or all users fail. It returns
        /// 1 only when both lists are empty or an error escapes the loops.
        /// </summary>
        public int RegenerateUserPassword(string oper, AlfaInterfaceArguments arguments)
        {
            switch (oper)
            {
                case "db_regeneratepassword":

                    AlfaUserManager userManager = ms.UserManager;
                    string userRefs = arguments.ResultArguments["userRefs"];
                    string userNames = arguments.ResultArguments["userNames"];
                    if (string.IsNullOrEmpty(userRefs) && string.IsNullOrEmpty(userNames))
                    {

                        logWriter.WriteError(Tr.Translate(
                            "You must specify user references or user names to regenerate user passwords. No user passwords have been regenerated."));
                        return 1;

                    }

                    try
                    {
                        if (!string.IsNullOrEmpty(userRefs))
                        {
                            // Split(',') does no trimming: "A1,B2" gives two clean parts, but "A1,
                            // B2" passes " B2" with its leading space to AlfaReference.
                            string[] userRefsStr = userRefs.Split(',');
                            for (int i = 0; i < userRefsStr.Length; i++)
                            {
                                AlfaReference userRef;
                                try
                                {
                                    userRef = new AlfaReference(userRefsStr[i]);
                                }
                                catch (Exception)
                                {
                                    userRef = null;
                                    logWriter.WriteError(string.Format(Tr.Translate("Invalid user reference '{0}'."), userRefsStr[i]));
                                }

                                AlfaUser user = userManager.ReadUser(userRef);
                                if (user == null)
                                {
                                    logWriter.WriteError(
                                        string.Format(Tr.Translate("User not found: userRef '{0}'."),
                                            userRefsStr[i]));
                                    continue;
                                }

                                try
                                {
                                    // The mail is created from user.Reference with false as second
                                    // argument in both loops, so a user found by name is handled
                                    // exactly like one found by reference.
                                    userManager.CreateActivationMail(user.Reference, false);
                                }
                                catch (Exception ex)
                                {
                                    logWriter.WriteError(
                                        string.Format(
                                            Tr.Translate("Error regenerating password for the user '{0}': {1}"),
                                            userRefsStr[i], ex.Message));

                                }

                            }
                        }

                        if (!string.IsNullOrEmpty(userNames))
                        {
                            string[] userNamesStr = userNames.Split(',');
                            for (int i = 0; i < userNamesStr.Length; i++)
                            {
                                var userNameFromConsole = userNamesStr[i];

                                // Names go to ReadUser as they came from the split, including any
                                // surrounding spaces. A null result is logged and that name is
                                // skipped.
                                var user = userManager.ReadUser(userNameFromConsole);
                                if (user == null)
                                {
                                    logWriter.WriteError(
                                        string.Format(Tr.Translate("User not found: user_name '{0}' ."),
                                            userNamesStr[i]));
                                    continue;
                                }

                                try
                                {
                                    userManager.CreateActivationMail(user.Reference, false);
                                }
                                catch (Exception ex)
                                {
                                    logWriter.WriteError(
                                        string.Format(
                                            Tr.Translate("Error regenerating password for the user '{0}': {1}"),
                                            userNameFromConsole, ex.Message));

                                }
                            }
                        }

                        return 0;

                    }
                    catch (Exception ex)
                    {
                        logWriter.WriteError(ex.Message);
                        return 1;
                    }

                default:
                    return 1;
            }
        }
        /// <summary>
        /// Acts only for db_setuserpassword; other values return 1. UserName must be non-empty,
        /// while the three password arguments only need to be present, so an empty string passes
        /// this check and is left to ChangePassword to judge. Each problem is logged and returns 1;
        /// success returns 0.
        /// </summary>
        public int SetUserPassword(string oper, AlfaInterfaceArguments arguments)
        {
            switch (oper)
            {
                case "db_setuserpassword":

                    AlfaUserManager userManager = ms.UserManager;
                    string userName = arguments.ResultArguments["UserName"];
                    string currentPassword = arguments.ResultArguments["CurrentPassword"];
                    string newPassword = arguments.ResultArguments["NewPassword"];
                    string repeatNewPassword = arguments.ResultArguments["RepeatNewPassword"];

                    if (string.IsNullOrEmpty(userName))
                    {
                        logWriter.WriteError(string.Format(Tr.Translate("Specify parameter {0}"), "UserName"));
                        return 1;
                    }
                    if (currentPassword == null)
                    {
                        logWriter.WriteError(string.Format(Tr.Translate("Specify parameter {0}"), "CurrentPassword"));
                        return 1;
                    }
                    if (newPassword == null)
                    {
                        logWriter.WriteError(string.Format(Tr.Translate("Specify parameter {0}"), "NewPassword"));
                        return 1;
                    }
                    if (repeatNewPassword == null)
                    {
                        logWriter.WriteError(string.Format(Tr.Translate("Specify parameter {0}"), "RepeatNewPassword"));
                        return 1;
                    }

                    try
                    {
                        var userNameFromConsole = userName;

                        var user = userManager.ReadUser(userNameFromConsole);
                        if (user == null)
                        {
                            logWriter.WriteError(
                                string.Format(Tr.Translate("User not found: user_name '{0}' ."),
                                    userNameFromConsole));
                            return 1;
                        }

                        try
                        {
                            // Passes the new password, its repetition and the current password in
                            // that order, with DateTime.Now (local time) as the change time and
                            // the flags false and true. Any rejection arrives as an exception and
                            // is logged with the user name.
                            userManager.ChangePassword(user, newPassword, repeatNewPassword, currentPassword, DateTime.Now, false, true);
                        }
                        catch (Exception ex)
                        {
                            logWriter.WriteError(
                                string.Format(
                                    Tr.Translate("Error regenerating password for the user '{0}': {1}"),
                                    userNameFromConsole, ex.Message));

                            return 1;
                        }

                        return 0;

                    }
                    catch (Exception ex)
                    {
                        logWriter.WriteError(ex.Message);
                        return 1;
                    }

                default:
                    return 1;
            }
        }

        
        /// <summary>
        /// Handles two oper values with one manager. db_anonymize_user needs a non-empty userRefs,
        /// while db_anonymize_mm runs even when userRefs is null or empty and passes it to Run
        /// unchanged. Any other value returns 1. Exceptions from the manager propagate, so 0 means
        /// Run returned normally.
        /// </summary>
        public int AnonymizeFunctions(string oper, AlfaInterfaceArguments arguments)
        {
            switch (oper)
            {
                case "db_anonymize_user":
                case "db_anonymize_mm":

                    // A new manager is built on each call, bound to this model source.
                    AlfaAnonymizationManager anonymizationManager = new AlfaAnonymizationManager(ms);
                    // The cast requires the log writer from the context to be a concrete
                    // TorlafenLogWriter, otherwise it throws InvalidCastException.
                    anonymizationManager.LogWriter = (AlfaLogWriter)logWriter;
                    
                    string userRefs = arguments.ResultArguments["userRefs"];
                    
                    if(oper == "db_anonymize_user" && string.IsNullOrEmpty(userRefs))
                    {
                        logWriter.WriteError(
                            "wrong userRefs '" + userRefs + "' to execute db_anonymize_user anonymization. No Execution is done.");
                        return 1;
                    }
                    
                    anonymizationManager.Run(userRefs);
                    
                    return 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Turns a batch utility name into an ADIF scheme name plus user arguments prefixed with @,
        /// then runs it through ADIF_SchemeManager. readtables, writetables and indextables are
        /// copied for every utility before the switch. An unknown name throws before the user
        /// check, and a system administrator user is refused before anything runs. Returns 0 or
        /// throws.
        /// </summary>
        public int RunBatchUtility(string oper, AlfaInterfaceArguments arguments)
        {
            var adif_Arguments = new ADIF_Arguments();
            adif_Arguments.ReadTables = arguments.ResultArguments["readtables"];
            adif_Arguments.WriteTables = arguments.ResultArguments["writetables"];
            adif_Arguments.IndexTables = arguments.ResultArguments["indextables"];

            switch (oper)
            {
                case "adif_clear_session":
                    adif_Arguments.Scheme = "ClearADIFSessionContent";
                    // GetArgument values are added as returned, with no blank check, unlike the
                    // keys copied in the loops below.
                    adif_Arguments.UserArgs.Add("@SchemeName", arguments.GetArgument("scheme_name"));
                    adif_Arguments.UserArgs.Add("@NumberOfDays", arguments.GetArgument("number_of_days"));
                    adif_Arguments.UserArgs.Add("@Level", arguments.GetArgument("level"));
                   
                    break;

                case "delete_classtable_content":
                    adif_Arguments.Scheme = "DeleteClassTableContent";
                    adif_Arguments.UserArgs.Add("@ClassName", arguments.GetArgument("class_name"));
                    adif_Arguments.UserArgs.Add("@ReportName", arguments.GetArgument("report_name"));
                    
                    // Every other non-blank argument is forwarded under '@' plus its key in upper
                    // case. For example, key max_rows with value 10 becomes @MAX_ROWS = 10.
                    string[] allKeyDeleteClassTableContent = arguments.ResultArguments.AllKeys;
                    for (int i = 0; i < allKeyDeleteClassTableContent.Length; i++)
                    {
                        var argumentToTest = allKeyDeleteClassTableContent[i];
                        // Keys already mapped above, plus the alias and login keys, are skipped.
                        // The comparison ignores case, so Class_Name is skipped as well.
                        if (argumentToTest.Equals("class_name", StringComparison.InvariantCultureIgnoreCase)
                            || argumentToTest.Equals("msalias", StringComparison.InvariantCultureIgnoreCase)
                            || argumentToTest.Equals("report_name", StringComparison.InvariantCultureIgnoreCase)
                            || argumentToTest.Equals("alfaLoginName", StringComparison.InvariantCultureIgnoreCase)
                            || argumentToTest.Equals("alfaLoginPassword", StringComparison.InvariantCultureIgnoreCase)
                           )
                        {
                            continue;
                        }

                        var argValue = arguments.GetArgument(argumentToTest);
                        if(string.IsNullOrWhiteSpace(argValue))
                        {
                            continue;
                        }

                        adif_Arguments.UserArgs.Add("@" + argumentToTest.ToUpperInvariant(), argValue);
                    }

                    break;

                case "delete_audittable_content":
                    adif_Arguments.Scheme = "DeleteAuditTableContent";
                    adif_Arguments.UserArgs.Add("@ClassName", arguments.GetArgument("class_name"));
                    adif_Arguments.UserArgs.Add("@ReportName", arguments.GetArgument("report_name"));
                    
                    string[] allKeyDeleteAuditTableContent = arguments.ResultArguments.AllKeys;
                    for (int i = 0; i < allKeyDeleteAuditTableContent.Length; i++)
                    {
                        var argumentToTest = allKeyDeleteAuditTableContent[i];
                        // Only class_name and report_name are skipped here. They are compared with
                        // ==, which is case-sensitive, so other spellings are forwarded like any
                        // other key.
                        if (argumentToTest == "class_name"
                            || argumentToTest == "report_name"
                           )
                        {
                            continue;
                        }

                        var argValue = arguments.GetArgument(argumentToTest);
                        if(string.IsNullOrWhiteSpace(argValue))
                        {
                            continue;
                        }

                        adif_Arguments.UserArgs.Add("@" + argumentToTest.ToUpperInvariant(), argValue);
                    }

                    break;

                case "rebuild_indices":
                    logWriter.WriteInfo("Update database, Rebuild Table Indices");
                    adif_Arguments.Scheme = "RebuildTableIndices";
                    // ParseUserArgs is set for this scheme and for both maintenance-window
                    // schemes, and each of them wraps its values in double quotes; the other
                    // schemes do not set it here.
                    adif_Arguments.ParseUserArgs = true;

                    string classNames = arguments.GetArgument("class_names");
                    if (!string.IsNullOrWhiteSpace(classNames))
                    {
                        // Each option is added only when it is non-blank and is wrapped in double
                        // quotes. For example, class_names A,B becomes "A,B".
                        adif_Arguments.UserArgs.Add("@ClassNames", "\"" + classNames + "\"");
                    }
                    string tableNames = arguments.GetArgument("table_names");
                    if (!string.IsNullOrWhiteSpace(tableNames))
                    {
                        adif_Arguments.UserArgs.Add("@TableNames", "\"" + tableNames + "\"");
                    }
                    string all = arguments.GetArgument("all");
                    if (!string.IsNullOrWhiteSpace(all))
                    {
                        adif_Arguments.UserArgs.Add("@All", "\"" + all + "\"");
                    }
                    break;

                case "add_maintenance_window":
                    adif_Arguments.Scheme = "UpdateMaintenanceWindows";         
                    // The argument is a file path and the whole text of that file becomes the
                    // value. ReadAllText throws if the file is missing or unreadable, before any
                    // scheme runs.
                    string addMaintenanceWindow = File.ReadAllText(arguments.ResultArguments["add_maintenance_window"]);
                    // Embedded double quotes are escaped with a backslash and the whole text is
                    // then wrapped in quotes. For example, the text {"a":1} becomes "{\"a\":1}".
                    addMaintenanceWindow = "\"" + addMaintenanceWindow.Replace("\"", "\\\"") + "\"";
                    adif_Arguments.ParseUserArgs = true;
                    adif_Arguments.UserArgs.Add("@AddMaintenanceWindow", addMaintenanceWindow);
                    break;

                case "replace_maintenance_windows":
                    adif_Arguments.Scheme = "UpdateMaintenanceWindows";
                    // Handled the same way as add_maintenance_window under the same
                    // UpdateMaintenanceWindows scheme; only the user argument name differs.
                    string replaceMaintenanceWindows = File.ReadAllText(arguments.ResultArguments["replace_maintenance_windows"]);
                    replaceMaintenanceWindows = "\"" + replaceMaintenanceWindows.Replace("\"", "\\\"") + "\"";
                    adif_Arguments.ParseUserArgs = true;
                    adif_Arguments.UserArgs.Add("@ReplaceMaintenanceWindows", replaceMaintenanceWindows);
                    break;

                case "register_jobschedule_wakeupevent":
                    adif_Arguments.Scheme = "RegisterJobScheduleWakeUpEvent";
                    adif_Arguments.UserArgs.Add("@JobScheduleName", arguments.GetArgument("jobschedule_name"));
                    break;

                case "fulltextsearchutil":
                    adif_Arguments.Scheme = "FullTextSearchUtil";
                    adif_Arguments.UserArgs.Add("@SearchGroupName", arguments.GetArgument("searchGroupName"));
                    adif_Arguments.UserArgs.Add("@Language", arguments.GetArgument("language"));
                    break;
                default:
                    throw new AlfaSystemException("Wrong Batch Utility Name");
            }

            // Checked after the switch, so a wrong utility name is reported first. A system
            // administrator is refused here, so the scheme runs only for a non-administrator user.
            if (ms.User.IsSysAdmin)
            {
                throw new AlfaSystemException(Tr.Translate("A semantic user must be provided to register a Batch Job as Event"));
            }

            // Runs synchronously; the success line is logged only if RunImport_BatchUtility
            // returns without throwing.
            new ADIF_SchemeManager(ms).RunImport_BatchUtility(adif_Arguments);
            logWriter.WriteInfo("Operation finished successfully");

            return 0;
        }
        /// <summary>
        /// Applies the metamodel update file named by db_update to the model source. The model
        /// source is cleared before the file is read. The update's temporary directory is deleted
        /// whether ExecuteUpdate succeeds or throws. Returns 0 or throws.
        /// </summary>
        public int UpdateFromAmm(AlfaInterfaceArguments arguments, AlfaLoginInfo loginInfo)
        {
            logWriter.WriteInfo("Update database from AMM");
            string dbUpdateFile = arguments.ResultArguments["db_update"];
            if (logWriter.IsVerboseMode)
            {
                logWriter.WriteInfo("Reading " + dbUpdateFile);
            }
            // The tracer reports through this class's log writer, so verbose mode and targets
            // match the rest of the operation.
            AlfaMMUpdateTracer tracer = new AlfaMMUpdateTracer(ms);
            tracer.LogWriter = logWriter;
            // Runs before the file is read, so the model source is already cleared even if reading
            // the update file fails.
            ms.Clear();
            // Read outside the try block. If reading throws, db_updates is never assigned, and the
            // cleanup below, which needs its TempDir, does not run.
            AlfaMMUpdateInfo db_updates = AlfaMMUpdateManager.ReadUpdateFile(dbUpdateFile);
            try
            {
                AlfaMMUpdateManager.ExecuteUpdate(ms, db_updates, tracer, loginInfo);
            }
            finally
            {
                AlfaMMUpdateManager.DeleteTempFiles(db_updates.TempDir);
            }

            return 0;
        }

        /// <summary>
        /// Writes the database of ms to an archive file. OutputFile must be non-blank and end in
        /// .adb, .adbz or .adb7. The extension check is case-sensitive, so out.ADB is rejected. The
        /// four include flags end up false when they are missing or unparsable, because
        /// bool.TryParse leaves false on failure; it accepts true in any letter case.
        /// </summary>
        public void Archive(AlfaInterfaceArguments arguments)
        {
            string dbFile = arguments.ResultArguments["OutputFile"];
            if(string.IsNullOrWhiteSpace(dbFile))
            {
                throw new ArgumentException("OutputFile not defined");
            }

            var fi = new FileInfo(dbFile);
            if(!((fi.Extension == ".adb") || (fi.Extension == ".adbz")|| (fi.Extension == ".adb7")))
            {
                throw new Exception("Extension of the file must be \".adb\" or \".adbz\" or \".adb7\"");
            }

            bool.TryParse(arguments.ResultArguments["IncludeUserSettings"], out bool includeUserSettings);
            bool.TryParse(arguments.ResultArguments["IncludeAudit"], out bool includeAudit);
            bool.TryParse(arguments.ResultArguments["IncludeInternalDocs"], out bool includeInternalDocs);
            bool.TryParse(arguments.ResultArguments["SqueezeAudit"], out bool squeezeAudit);

            logWriter.WriteInfo($"Archives {ms.Alias.Name} database into {dbFile}.");
            logWriter.WriteInfo($"Include user settings: {includeUserSettings.ToString()}, Include Internal Documents: {includeInternalDocs.ToString()}, Include audit trail: {includeAudit.ToString()}, Squeeze Audit Tables: {squeezeAudit.ToString()}");
            // The manager works on ms.DB, the model source's own database, and reports through
            // this class's log writer.
            AlfaDBArchiveManager manager = new AlfaDBArchiveManager(ms.DB);
            manager.LogWriter = logWriter;
            manager.UserSettings = includeUserSettings;
            manager.InternalDocuments = includeInternalDocs;
            manager.Audit = includeAudit;
            manager.SqueezeAudit = squeezeAudit;
            manager.Run(dbFile);
            logWriter.WriteInfo("Archive completed");
        }

        /// <summary>
        /// Builds a metamodel update file whose content is filtered by the comma-separated tags in
        /// MmUpdateTags. First the model source gets a developer-mode expand manager. Then every
        /// assembly stored in the database is copied into isolated storage and two of them are
        /// loaded into the application domain. Finally the metamodel is filtered and the file
        /// written. Storage cleanup and the completion line run in the finally, even when a step
        /// throws.
        /// </summary>
        public void CreateUpdateFileByTag(AlfaInterfaceArguments arguments)
        {
            ms.CreateExpandManager(DeveloperMode.Developer);
            string mmUpdateName = arguments.ResultArguments["MmUpdateName"];
            string mmUpdateDescription = arguments.ResultArguments["MmUpdateDescription"];
            string mmUpdateOutputFile = arguments.ResultArguments["MmUpdateOutputFile"];
            string mmUpdateTags = arguments.ResultArguments["MmUpdateTags"];

            SecureStorage storage = new SecureStorage();
            this.logWriter.WriteInfo($"Creates from {ms.Alias.Name} database Update File {mmUpdateOutputFile} by Tags {mmUpdateTags}");

            try
            {
                // Each entry is keyed by assembly name with its raw bytes as value and is stored
                // under that name, which is how the two loads below find their files.
                foreach (DictionaryEntry assemblyEntry in ms.DB.ReadAssemblies())
                {
                    string assemblyName = assemblyEntry.Key as string;
                    byte[] assemblyContent = assemblyEntry.Value as byte[];
                    storage.CopyBytesToIsolatedStorageFile(assemblyName, assemblyContent);
                }

                // Only these two of the copied assemblies are loaded, and only after every stored
                // assembly has been copied.
                storage.LoadIsolatedStorageFileToApplicationDomain("ITPlanMigration.dll");
                storage.LoadIsolatedStorageFileToApplicationDomain("ITPlan.dll");

                var metaModel = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig)
                {
                    ContainsClassModel = true,
                    ContainsPresentationModel = true,
                    ContainsReports = true,
                    ContainsPublications = true,
                    ContainsWorkflows = true,
                    ContainsADIFSchemes = true,
                    ContainsDbExtensions = true,
                    ContainsIcons = true,
                    ContainsDiagrams = true,
                    ContainsReferenceData = true
                };

                metaModel.ContainsDbExtensions = true;
                metaModel.ContainsMultiCultures = true;
                metaModel.ContainsAPICultures = true;

                metaModel.Filter = new IxviDexInfoFilter();
                char[] delimiter = new char[] { ',' };
                // Tags are split on commas only: "t1,t2" gives the tags t1 and t2.
                metaModel.Filter.Tags.Set(mmUpdateTags, delimiter);

                AlfaMMUpdateInfo updateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Run, metaModel, null)
                {
                    Name = mmUpdateName,
                    Description = mmUpdateDescription,
                    MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(this.ms, metaModel, true),
                    FileName = mmUpdateOutputFile
                };

                AlfaMMUpdateManager.CreateUpdateFile(this.ms, updateInfo);
            }
            finally
            {
                logWriter.WriteInfo("Create Update File completed");
                storage.CleanIsolatedStorage();
            }
        }

        /// <summary>
        /// Writes an update file in one of two ways. When MmConfigFile is blank, it covers the full
        /// standard-and-config metamodel. Otherwise it follows a JSON AlfaMMUpdateInfo read from
        /// MmConfigFile. In both cases the type is StandardAndConfig and the mode Run, the filtered
        /// metamodel is attached and the result goes to MmUpdateOutputFile. The completion line is
        /// logged even when a step throws.
        /// </summary>
        public void CreateUpdateFile(AlfaInterfaceArguments arguments)
        {
            try
            {
                ms.CreateExpandManager(DeveloperMode.Developer);
                string mmUpdateName = arguments.ResultArguments["MmUpdateName"];
                string mmUpdateDescription = arguments.ResultArguments["MmUpdateDescription"];
                string mmUpdateOutputFile = arguments.ResultArguments["MmUpdateOutputFile"];
                string mmConfigFile = arguments.ResultArguments["MmConfigFile"];

                this.logWriter.WriteInfo("Creates from " + ms.Alias.Name + " database Update File " + mmUpdateOutputFile);

                // Both lists start empty, so the full-configuration path never builds a guide page
                // project; only the config-file path can fill them.
                AlfaStrArray guidePages = new AlfaStrArray();
                AlfaStrArray guideViews = new AlfaStrArray();
                AlfaMMUpdateInfo updateInfo = null;
                AlfaMetaModelInfo metaModel = null;

                if (string.IsNullOrWhiteSpace(mmConfigFile))
                {
                    this.logWriter.WriteInfo("Creates Full Configuration Update " + ms.Alias.Name + " database Update File " + mmUpdateOutputFile);

                    metaModel = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig)
                                    {
                                        ContainsADIFSchemes = true,
                                        ContainsClassModel = true,
                                        ContainsDiagrams = true,
                                        ContainsEnvOptions = true,
                                        ContainsIcons = true,
                                        ContainsPresentationModel = true,
                                        ContainsVocabularies = true,
                                        ContainsReports = true,
                                        ContainsPublications = true,
                                        ContainsWorkflows = true,
                                        ContainsEventTemplates = true,
                                        ContainsDbExtensions = true,
                                        ContainsDataWorkbenches = true
                                    };

                    updateInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Run, metaModel, null)
                                                  {
                                                      MethodName = "Update",
                                                      RemoveAllAssemblies = false,
                                                      Name = mmUpdateName,
                                                      Description = mmUpdateDescription
                                                  };
                }
                else
                {
                    this.logWriter.WriteInfo($"Creates {mmConfigFile} Configuration Update {ms.Alias.Name} database Update File {mmUpdateOutputFile}");

                    // On this path the JSON supplies name, description, guide lists and
                    // MetaModelInfo; MmUpdateName and MmUpdateDescription are read above but not
                    // applied.
                    updateInfo = JsonUtils.DeserializeObject<AlfaMMUpdateInfo>(File.ReadAllText(mmConfigFile), false);
                    guidePages = new AlfaStrArray(updateInfo.GuidePages);
                    guideViews = new AlfaStrArray(updateInfo.GuideViews);
                    metaModel = updateInfo.MetaModelInfo;
                    // Type and mode are overwritten, whatever the JSON contained.
                    metaModel.Type = AlfaMetaModelInfo.Types.StandardAndConfig;
                    updateInfo.Mode = AlfaMMUpdateInfo.Modes.Run;
                }
                
                updateInfo.MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(this.ms, metaModel, true);

                // A guide page project is read from the database only when at least one guide page
                // or view is listed; its design directory is created before GetFromDb is called.
                if (guidePages.Count > 0 || guideViews.Count > 0)
                {
                    updateInfo.GuidePages.Set(guidePages);
                    updateInfo.GuideViews.Set(guideViews);
                    GPProject gpProject = new GPProject();
                    Directory.CreateDirectory(gpProject.DesignDirectoryPath);
                    gpProject.GetFromDb(ms, gpProject.DesignImgDirectoryPath);
                    updateInfo.MetaModel.GuidePageProject = gpProject;
                }

                updateInfo.FileName = mmUpdateOutputFile;
                AlfaMMUpdateManager.CreateUpdateFile(this.ms, updateInfo);
            }
            finally
            {
                logWriter.WriteInfo("Create Update File completed");
            }
        }
        
        /// <summary>
        /// Registers one MonitoringEventSingle event on a worker task and waits up to the timeout
        /// argument in seconds, 30 when it is missing or unparsable. On timeout it logs an error
        /// and, if the task has already produced an event with a reference, records the error on
        /// that event; the task itself keeps running. Every exception, including a missing
        /// template, is logged and swallowed, so callers see no failure.
        /// </summary>
        public void TriggerMonitoringEventSingle(AlfaInterfaceArguments arguments)
        {
            // The token is never cancelled in this method, so the wait ends only when the task
            // completes or the timeout expires.
            CancellationTokenSource source = new CancellationTokenSource();
            CancellationToken token = source.Token;

            // Assigned on the worker thread and read after the wait, when it may still be null.
            Event ev = null;

            try
            {
                LogHelper.WriteInfo(LogSubjects.Application, "Trigger Monitoring Event");

                AEMF_EventTemplate eventTemplate = ms.EventManager.ReadObject("MonitoringEventSingle") as AEMF_EventTemplate;
                if (eventTemplate == null)
                {
                    throw new AlfaException(string.Format(Tr.Translate("Event template {0} not found"), "MonitoringEventSingle"));
                }

                //Get maximum waiting time for monitoring event in seconds
                int maxWaitTime;
                if (!int.TryParse(arguments.ResultArguments["timeout"], out maxWaitTime)) maxWaitTime = 30;

                // RegisterEvent runs on a pool thread so that the calling thread can stop waiting.
                // The template was read on the calling thread beforehand.
                Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    ev = ms.EventManager.RegisterEvent("MonitoringEventSingle", AlfaReference.Empty);
                }, token);

                //wait the timeout for the task to complete
                task.Wait(maxWaitTime * 1000, token);

                // The wait takes milliseconds, so a timeout of 5 waits 5000 ms. If RegisterEvent
                // threw, Wait has already rethrown it as an AggregateException into the catch
                // below, so reaching here with IsCompleted true means success.
                if (task.IsCompleted)
                {
                    // ExecuteImmediately on the template only selects the wording of the message.
                    if (eventTemplate.ExecuteImmediately)
                    {
                        LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("Single monitoring event executed successfully."));
                    }
                    else
                    {
                        LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("Single monitoring event registered successfully."));
                    }
                }
                else
                {
                    var errorMsg = "";
                    if (eventTemplate.ExecuteImmediately)
                    {
                        errorMsg = Tr.Translate("Single monitoring event execution time-out has expired.");
                    }
                    else
                    {
                        errorMsg = Tr.Translate("Single monitoring event registration time-out has expired.");
                    }
                    LogHelper.WriteError(LogSubjects.Application, errorMsg);
                    if(ev != null && !ev.Reference.IsEmpty)
                    {
                        ms.EventManager.WriteEventError(ev.Reference, errorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Application, ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Unlike the single variant, registers synchronously with no timeout and lets every
        /// exception, including a missing template, reach the caller.
        /// </summary>
        public void TriggerMonitoringEventCyclic(AlfaInterfaceArguments arguments)
        {
            AEMF_EventTemplate eventTemplate = ms.EventManager.ReadObject("MonitoringEventCyclic") as AEMF_EventTemplate;
            if (eventTemplate == null)
            {
                throw new AlfaException(string.Format(Tr.Translate("Event template {0} not found"), "MonitoringEventCyclic"));
            }

            LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("Trigger cyclic monitoring event."));
            ms.EventManager.RegisterEvent("MonitoringEventCyclic", AlfaReference.Empty);
            if (eventTemplate.ExecuteImmediately)
            {
                LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("Cyclic monitoring event was successfully executed."));
                return;
            }
            LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("Cyclic monitoring event was successfully registered."));
        }

        /// <summary>
        /// Stops the events of the MonitoringEventCyclic template through the event manager; the
        /// arguments are not used.
        /// </summary>
        public void StopMonitoringEventCyclic(AlfaInterfaceArguments arguments)
        {
            LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("Stop the cyclic monitoring event."));
            ms.EventManager.StopEvents("MonitoringEventCyclic");
            LogHelper.WriteInfo(LogSubjects.Application, Tr.Translate("The execution of the cyclic event was successfully stopped."));
        }

        public void DeleteClassTableContent(AlfaInterfaceArguments arguments)
        {
        }

        public void DeleteAuditTableContent(AlfaInterfaceArguments arguments)
        {
        }
        /// <summary>
        /// Recreates the audit trigger of every class that is audited and has a table, the same
        /// selection DeleteAudit uses. The data cultures are read once before the loop and passed
        /// to every trigger.
        /// </summary>
        public void RebuildAuditTriggers(AlfaInterfaceArguments arguments)
        {
            logWriter.WriteInfo("Rebuild Audit Triggers");
            AlfaIntArray supCultures = ms.MultiCultureManager.DataCultures;
            ms.Classes.ForEach(aClass =>
            {
                if (aClass.Audit && aClass.HasTable)
                {
                    ms.DB.AuditManager.CreateClassAuditTrigger(aClass, supCultures);
                }
            }
            );
        }

        /// <summary>
        /// Restarts events through a job schedule manager. state defaults to EXECUTING when blank,
        /// and the maximum execution time defaults to 30 minutes.
        /// </summary>
        public void RestartEvents(AlfaInterfaceArguments arguments)
        {
            logWriter.WriteInfo("RestartEvents started.");

            int maxExecutionMin = 30;
            int reregisterMin = -1;
            // int.TryParse writes 0 when the argument is missing or not a number, replacing the
            // initial 30. The zero check below restores 30, so an explicit 0 also ends up as 30.
            int.TryParse(arguments.GetArgument("maxexecutiontime"), out maxExecutionMin);
            string state = arguments.GetArgument("state");
            if (string.IsNullOrWhiteSpace(state))
            {
                state = EventStates.EXECUTING.ToString();
            }
            // TryParse likewise replaces the initial -1 with 0 when reregistermin is absent or not
            // a number, so -1 reaches RestartEvents only when it is passed explicitly.
            int.TryParse(arguments.GetArgument("reregistermin"), out reregisterMin);

            IJobScheduleManager manager = JobScheduleManager.CreateJobScheduleManager(ms);
            if (maxExecutionMin == 0)
            {
                maxExecutionMin = 30;
            }

            logWriter.WriteInfo($"RestartEvents: maxExecutionMin:{maxExecutionMin},state:{state},reregisterMin:{reregisterMin}");

            manager.RestartEvents(state, maxExecutionMin, reregisterMin);
            logWriter.WriteInfo("RestartEvents completed.");
        }
        /// <summary>
        /// Asks a freshly created job schedule manager to reschedule locked jobs; the arguments are
        /// not used.
        /// </summary>
        public void RescheduleLockedJobs(AlfaInterfaceArguments arguments)
        {
            logWriter.WriteInfo("RescheduleLockedJobs started.");
            JobScheduleManager.CreateJobScheduleManager(ms).RescheduleLockedJobs();
            logWriter.WriteInfo("RescheduleLockedJobs completed.");
        }
    }

	
}
