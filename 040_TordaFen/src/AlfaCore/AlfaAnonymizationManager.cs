/*
 * Runs data anonymization over the model store held in ms and answers whether a user name appears
 * as technical author or creator of model items. AnonymizeAllMMData logs the alias and a summary,
 * then calls AnonymizeMM, which works in stages: helper tables, user columns in audit, internal
 * and class tables, each configured class's audit and data rows, and finally the designer areas
 * when expand model changes are enabled. Most failing steps are caught, reported and set the
 * result to false while the run goes on. The temporary user table is dropped and the thread data
 * slot cleared on every exit. The UserIn methods each scan one area and return true on the first
 * match of an upper-cased name.
 */
#pragma warning disable 1591
#pragma warning disable 0168
#pragma warning disable 0618

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using QuanoLix;
using Newtonsoft.Json.Linq;
using System.Linq;



namespace AlfaCore
{
    public partial class AlfaAnonymizationManager : AlfaExecutable, IAlfaAnonymizationManager, IDisposable
    {
        /// <summary>
        /// Wraps AnonymizeMM with logging and a final progress report. A false result from
        /// AnonymizeMM still ends with progress 100, but with an error text added. An exception is
        /// reported through ReportError and then rethrown, so callers see either a bool or an
        /// exception.
        /// </summary>
        private bool AnonymizeAllMMData(bool bIncludeExpandMMModelChanges = true)
        {
            bool result = false;

            try
            {
                LogWriter.WriteInfo("-----------------------------------------------------------");

                // Example: alias Name "Prod" with SolutionCaption "Sales" gives "Prod : Sales"; a
                // null or empty caption gives just "Prod".
                string databaseName = string.IsNullOrEmpty(ms.Alias.SolutionCaption) ? ms.Alias.Name : ms.Alias.Name + " : " + ms.Alias.SolutionCaption;
                LogWriter.WriteInfo(string.Format(Tr.Translate("Alias name: {0}"), databaseName));

                // The summary of what is configured is built and logged before any data is
                // touched, so the log shows the plan even if the run later fails.
                string totalSummary = GetAnonymizeMMSummary();
                LogWriter.WriteInfo(totalSummary);

                // The context gets this manager's log writer only when it has none, so an existing
                // writer is kept rather than replaced.
                if (ms.Context.LogWriter == null)
                {
                    ms.Context.LogWriter = LogWriter;
                }

                // The flag is passed through unchanged; in AnonymizeMM it decides whether
                // ChangeExpandMM runs and so whether the designer areas can be anonymized.
                result = AnonymizeMM(bIncludeExpandMMModelChanges);

                LogWriter.WriteInfo(Tr.Translate("End of Data Anonymization."));
                LogWriter.WriteInfo(Tr.Translate("\t\tAnonymization Process Summary"));

                if (result)
                {
                    ReportProgress(100, Tr.Translate("Data has been successfully anonymized.") + " " + Tr.Translate("Please wait..."), false, Tr.Translate("Data has been successfully anonymized."));
                }
                else
                {
                    ReportProgress(100, Tr.Translate("Data has been successfully anonymized.") + " " + Tr.Translate("Errors have occurred during the anonymization.") + " " + Tr.Translate("Please check the log file for details.") + Tr.Translate("Please wait..."),
                                  false, Tr.Translate("Data has been anonymized.") + " " + Tr.Translate("Errors have occurred during the anonymization."));
                }

            }
            catch (Exception ex)
            {
                // The message goes to ReportError before the exception is rethrown, so the failure
                // is reported even if the caller does not handle it.
                ReportError(ex.Message);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Runs the whole anonymization and returns false when any caught step failed. Stages run
        /// in order: helper tables, user info in audit and internal tables, user columns of every
        /// class, configured classes, then designer areas. Progress advances in dIncrementProgress
        /// steps per table handled, and each stage reports its own start and finish. The finally
        /// block drops TMP_ANON_USER_TABLE and clears the thread slot even on the early return for
        /// an empty class list.
        /// </summary>
        public bool AnonymizeMM(bool bIncludeExpandMMChanges = true)
        {
            bool bResult = true;

            // One start time is taken for the whole run and passed to AnonimyzeUserNameProperties
            // and AnonymizeClassData, so every class sees the same timestamp.
            DateTime dtProcessStarTime = DateTime.Now;

            // For SQL Server maxChunkSize is raised to int.MaxValue; for other drivers the field
            // keeps whatever value it already had.
            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                maxChunkSize = int.MaxValue;
            }

            ReportProgress(0, Tr.Translate("Starting Data Anonymization"), false);

            try
            {
                // Stores this manager in the thread's named data slot "Anonymization" so code
                // running on the same thread can read it back; the finally block sets the slot to
                // null again.
                System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("Anonymization"), this);

                QuanoLix.AlfaStrArray lstClasses = classesToAnonymize;
                // The early return avoids the division by lstClasses.Count * 2 below, which would
                // otherwise divide by zero. Because it is inside the try, the finally block still
                // runs, but the closing log and progress lines after it do not.
                if (lstClasses.Count == 0)
                {
                    ReportProgress(100, Tr.Translate("No data configured to anonymize"), false);
                    return bResult;
                }

                // bMMChanges is false whenever bIncludeExpandMMChanges is false, without calling
                // ChangeExpandMM. It is later passed to the random table builders and gates the
                // whole designer stage.
                bool bMMChanges = (bIncludeExpandMMChanges ? ChangeExpandMM(false) : false);

                decimal dTotalProgress = 0;
                // Each configured class gets two equal shares of 100. Example: 5 classes give 100
                // / 10 = 10 points per step.
                decimal dIncrementProgress = decimal.Divide(new decimal(100), (lstClasses.Count * 2));

                if (lstClasses.Count > 0)
                {
                    // CreatePersonRefsTable runs before any anonymization call; the random texts
                    // and random strings tables are built only when ContainsRandomTexts is set.
                    CreatePersonRefsTable();
                    if (ContainsRandomTexts)
                    {
                        WriteInfo(" ");
                        // These reports use fixed values 0 and 100 rather than dTotalProgress,
                        // which is still 0 at this point.
                        ReportProgress(0, Tr.Translate("Generating random texts") + "-" + Tr.Translate("Start"), false);
                        CreateRandomTextsTable(bMMChanges);
                        CreateRandomStringsTable(bMMChanges);
                        ReportProgress(100, Tr.Translate("Generating random texts") + "-" + Tr.Translate("Finished"), false);
                    }
                }

                // The user info stage runs when either person flag is set. It covers the relation
                // audit and internal tables and the user columns of every class with a table, not
                // only configured classes.
                if (IsPersonAnonymized || IsPersonAnonymizedByTechName)
                {
                    WriteInfo(" ");
                    ReportProgress(0, Tr.Translate("Anonymizing User Info - Start"), false);

                    // Extra progress shares are counted only when a progress hook is attached;
                    // without one the increment keeps its per-class value.
                    if (this.ProgressHook != null)
                    {
                        // Counts tables that the user info loop below will step progress for but
                        // that are not already in the configured list. The audit test here also
                        // requires IsPersonAnonymized.
                        int iNumberOfAditionalClasses = 0;
                        for (int i = 0; i < ms.Classes.Count; i++)
                        {
                            AlfaClass oClass = ms.Classes[i];

                            if (oClass.Audit && oClass.HasTable && !string.IsNullOrEmpty(oClass.AuditTableName) && IsPersonAnonymized)
                            {
                                if (lstClasses.Contains(oClass.Name) == false)
                                {
                                    //Account for the audit table
                                    iNumberOfAditionalClasses++;
                                }
                            }

                            if (oClass.HasTable == true)
                            {
                                // This counting uses the same "either" user column test as the
                                // class table step in the loop below.
                                if (oClass.GlobalProperties.Contains("CREATION_USER") || oClass.GlobalProperties.Contains("LAST_UPDATE_USER"))
                                {
                                    if (lstClasses.Contains(oClass.Name) == false)
                                    {
                                        //Account for the class table
                                        iNumberOfAditionalClasses++;
                                    }
                                }
                            }
                        }

                        // Example: 5 configured classes and 3 extra tables give 100 / (10 + 3),
                        // about 7.69 points per step. Convert.ToInt32 rounds the running total to
                        // the nearest whole number when it is reported.
                        if (iNumberOfAditionalClasses > 0)
                            dIncrementProgress = decimal.Divide(new decimal(100), (lstClasses.Count * 2 + iNumberOfAditionalClasses));
                    }

                    try
                    {
                        //Anonymize RELATIONS_AU table
                        int iTotalRecords = 0;

                        // RELATIONS_AU is counted first; when the count query returns no rows the
                        // total stays 0 and the relation audit step is skipped.
                        AlfaNativeSql sqlTAblesToBackup = new AlfaNativeSql("SELECT COUNT(1) AS TOTAL FROM RELATIONS_AU");

                        AlfaDataSet dataSet = ms.GetDataSetSql(sqlTAblesToBackup);
                        if (!AlfaDataSet.IsNullOrEmpty(dataSet))
                        {
                            iTotalRecords = dataSet.GetInt(0, "TOTAL");
                        }

                        // When the table has rows, the label carries the count and progress is
                        // shown at the current total before the work starts.
                        if (iTotalRecords > 0)
                        {
                            AlfaPropertyArray lstProperties = new AlfaPropertyArray();
                            string szTableName = "RELATIONS_AU";
                            string strLabel = Tr.Translate("Anonymizing User Info in Audit Table") + " '" + szTableName + "' ";
                            strLabel = strLabel + " " + string.Format(Tr.Translate("(checking {0} records)"), iTotalRecords);

                            ReportProgress(Convert.ToInt32(dTotalProgress), strLabel, false);

                            // Relation audit rows are handled before the internal tables. A
                            // failure here also skips AnonymizeUserInternalTables, since both
                            // share one try block.
                            AnonymizeAuditUserRelations(szTableName, iTotalRecords, false);
                        }

                        string strLabel2 = Tr.Translate("Anonymizing User Info in Internal Tables");
                        ReportProgress(Convert.ToInt32(dTotalProgress), strLabel2, false);

                        // AnonymizeUserInternalTables runs whatever the RELATIONS_AU count was.
                        AnonymizeUserInternalTables();

                    }
                    catch (Exception ex)
                    {
                        // A failure in the relation audit or internal tables step is reported and
                        // marks the result failed, but the per-class loop below still runs.
                        bResult = false;
                        ReportError(Tr.Translate("An error has occurred during the anonymization process:") + " " + ex.Message);
                    }

                    // Walks every model class, not only configured ones, to anonymize user columns
                    // in each class's audit table and class table.
                    for (int i = 0; i < ms.Classes.Count; i++)
                    {
                        AlfaClass oClass = ms.Classes[i];

                        if (oClass.HasTable == false)
                            continue;

                        // The instance counter in ALFAINSTID for this class id is read once per
                        // class and passed to the audit and user-name steps as their record count.
                        // It stays 0 when no row exists.
                        string szQueryRecords = "select INSTCOUNTER from ALFAINSTID WHERE CLASSID = " + oClass.Id.ToString();
                        int iNumRecords = 0;

                        AlfaDataSet dataSetRecords = ms.GetDataSetSql(szQueryRecords);
                        if (!AlfaDataSet.IsNullOrEmpty(dataSetRecords))
                        {
                            iNumRecords = dataSetRecords.GetInt(0, "INSTCOUNTER");
                        }

                        //Anonymize audit table
                        if (oClass.Audit && oClass.HasTable && !string.IsNullOrEmpty(oClass.AuditTableName))
                        {
                            // Each class's audit step has its own try, so one failing class is
                            // reported and the loop moves on. Progress advances for every audited
                            // class, even when its table is empty or the step failed.
                            try
                            {
                                //There is no need to anonymized data if you have an empty audit table
                                int iNumberOfRecords = 0;
                                // The audit table row count only decides whether to act and fills
                                // the label; AnonymizeAuditUser receives the ALFAINSTID counter
                                // instead.
                                AlfaNativeSql sqlTablesToBackup = new AlfaNativeSql("SELECT COUNT(1) AS TOTAL FROM " + oClass.AuditTableName);

                                AlfaDataSet dsTbls = ms.GetDataSetSql(sqlTablesToBackup);
                                if (!AlfaDataSet.IsNullOrEmpty(dsTbls))
                                {
                                    iNumberOfRecords = dsTbls.GetInt(0, "TOTAL");
                                }

                                if (iNumberOfRecords > 0)
                                {
                                    // DBFieldsName with "RefStr" is used as a probe: if it throws,
                                    // the field is treated as absent and the audit table is
                                    // skipped without marking the result failed.
                                    bool fieldExists = false;
                                    try
                                    {
                                        oClass.DBFieldsName(new QuanoLix.AlfaStrArray("RefStr"));
                                        fieldExists = true;
                                    }
                                    catch (Exception) { }

                                    if (fieldExists)
                                    {
                                        AlfaPropertyArray lstProperties = new AlfaPropertyArray();
                                        string szTableName = oClass.Name + ": " + Tr.Translate("Anonymizing User Info in Audit Table") + " '" + oClass.AuditTableName + "' ";
                                        szTableName = szTableName + " " + string.Format(Tr.Translate("(checking {0} records)"), iNumberOfRecords);

                                        ReportProgress(Convert.ToInt32(dTotalProgress), szTableName, false);

                                        AnonymizeAuditUser(oClass, iNumRecords, false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                bResult = false;
                                ReportError(Tr.Translate("An error has occurred during the anonymization process:") + " " + ex.Message);
                            }

                            dTotalProgress = dTotalProgress + dIncrementProgress;

                        }
                        //Anonymize class table
                        if (oClass.HasTable == true)
                        {
                            // Only classes with a CREATION_USER or LAST_UPDATE_USER global
                            // property are processed here. Progress advances after this step
                            // whether it succeeded or not.
                            if (oClass.GlobalProperties.Contains("CREATION_USER") || oClass.GlobalProperties.Contains("LAST_UPDATE_USER"))
                            {
                                try
                                {
                                    int iTotalRecords = 0;
                                    // The count from DBTableName is only shown in the label; it
                                    // does not gate the step, so a class table with zero rows is
                                    // still passed to AnonimyzeUserNameProperties.
                                    AlfaNativeSql sqlUAQry = new AlfaNativeSql("SELECT COUNT(1) AS TOTAL FROM " + oClass.DBTableName);

                                    AlfaDataSet dsUA = ms.GetDataSetSql(sqlUAQry);
                                    if (!AlfaDataSet.IsNullOrEmpty(dsUA))
                                    {
                                        iTotalRecords = dsUA.GetInt(0, "TOTAL");
                                    }

                                    string strLabel = oClass.Name + ": " + Tr.Translate("Anonymizing User Info in Class Table") + " '" + oClass.DBTableName + "' ";
                                    strLabel = strLabel + " " + string.Format(Tr.Translate("(checking {0} records)"), iTotalRecords);

                                    ReportProgress(Convert.ToInt32(dTotalProgress), strLabel, false);

                                    // Classes outside the configured list get true here and
                                    // configured classes get false; the flag is passed on as the
                                    // last argument.
                                    bool bAnonymizeOnlyAnonymNormal = !lstClasses.Contains(oClass.Name);

                                    AnonimyzeUserNameProperties(oClass, iNumRecords, dtProcessStarTime, bAnonymizeOnlyAnonymNormal);
                                }
                                catch (Exception ex)
                                {
                                    bResult = false;
                                    ReportError(Tr.Translate("An error has occurred during the anonymization process:") + " " + ex.Message);
                                }
                                dTotalProgress = dTotalProgress + dIncrementProgress;
                            }
                        }
                    }

                    // Reports 100 for the user info stage; the next stage resumes from
                    // dTotalProgress, so the shown value can drop back.
                    ReportProgress(100, Tr.Translate("Anonymizing User Info - Finished"), false);
                }

                WriteInfo(" ");
                // Configured classes are handled in list order, each inside its own try, so one
                // failing class does not stop the rest.
                for (int i = 0; i < lstClasses.Count; i++)
                {
                    try
                    {
                        AlfaClass oAlfaClass = ms.FindClassByName(lstClasses[i]);
                        ReportProgress(Convert.ToInt32(dTotalProgress), oAlfaClass.Name + ": " + Tr.Translate("Reading Class Properties"), false);

                        ReportProgress(Convert.ToInt32(dTotalProgress), oAlfaClass.Name + ": " + Tr.Translate("Checking instances of class"), false);

                        int iTotalRecords = 0;

                        // The row count reads the table named by the class TechName, while the
                        // record count passed on comes from ALFAINSTID. A zero row count skips the
                        // class with a message and adds no progress steps.
                        AlfaNativeSql sqlUAQry = new AlfaNativeSql("SELECT COUNT(1) AS TOTAL FROM " + oAlfaClass.TechName);
                        AlfaDataSet dsUA = ms.GetDataSetSql(sqlUAQry);
                        if (!AlfaDataSet.IsNullOrEmpty(dsUA))
                        {
                            iTotalRecords = dsUA.GetInt(0, "TOTAL");
                        }

                        string szQueryRecords = "select INSTCOUNTER from ALFAINSTID WHERE CLASSID = " + oAlfaClass.Id.ToString();
                        int iNumRecords = 0;

                        AlfaDataSet dataSetRecords = ms.GetDataSetSql(szQueryRecords);
                        if (!AlfaDataSet.IsNullOrEmpty(dataSetRecords))
                        {
                            iNumRecords = dataSetRecords.GetInt(0, "INSTCOUNTER");
                        }

                        bool bAnonymize = true;
                        if (iTotalRecords == 0)
                        {
                            bAnonymize = false;
                            ReportProgress(Convert.ToInt32(dTotalProgress), oAlfaClass.Name + ": " + Tr.Translate("Class has 0 instances"), false);
                        }

                        if (bAnonymize)
                        {

                            bool fieldExists = false;
                            try
                            {

                                // Same probe as in the user info loop, but here a missing field
                                // also sets the result to false, because this class was configured
                                // for anonymization.
                                oAlfaClass.DBFieldsName(new QuanoLix.AlfaStrArray("RefStr"));
                                fieldExists = true;
                            }
                            catch (Exception) { }

                            if (!fieldExists)
                            {
                                bAnonymize = false;
                                ReportProgress(Convert.ToInt32(dTotalProgress), oAlfaClass.Name + ": " + Tr.Translate("Class does not contain REFSTR"), false);
                                bResult = false;
                            }
                        }

                        // Builds the list of properties to change. A property qualifies only if it
                        // exists, is persistent, is of type Text, EnumSet, Almacenamiento or
                        // Reference, has no EnumInfo, and its anonymization type is not
                        // ToBeLeftUnchanged.
                        PropertyAnonymizationInfoArray lstAnonymProperties = new PropertyAnonymizationInfoArray();
                        if (bAnonymize)
                        {
                            for (int j = 0; j < oAlfaClass.PropertyAnonymization.Count; j++)
                            {
                                AlfaProperty oClassProperty = oAlfaClass.GetProperty(oAlfaClass.PropertyAnonymization.GetItemAt(j).PropName);
                                // GetProperty may return null for a name listed in
                                // PropertyAnonymization; such entries are skipped.
                                if (oClassProperty is not null && oClassProperty.IsPersistent == true)
                                {
                                    if (oClassProperty.Type == QuanoLix.AlfaValueType.Text || oClassProperty.Type == QuanoLix.AlfaValueType.EnumSet ||
                                        oClassProperty.Type == QuanoLix.AlfaValueType.Almacenamiento || oClassProperty.Type == QuanoLix.AlfaValueType.Reference ||
                                        oClassProperty.Type == QuanoLix.AlfaValueType.Reference)
                                    {
                                        if (string.IsNullOrEmpty(oClassProperty.EnumInfo) && oAlfaClass.PropertyAnonymization.GetItemAt(j).AnonymType != AnonymizationType.ToBeLeftUnchanged)
                                        {
                                            lstAnonymProperties.Add(oAlfaClass.PropertyAnonymization.GetItemAt(j));
                                        }
                                    }
                                }
                            }

                            // Audited classes have their audit rows handled before their main
                            // data, using the instance counter as the record count. The audit row
                            // count appears in the label only when SomePersonRefsToAnonymize is
                            // false.
                            if (oAlfaClass.Audit)
                            {
                                int iNumberOfRecords = 0;
                                sqlUAQry = new AlfaNativeSql("SELECT COUNT(1) AS TOTAL FROM " + oAlfaClass.AuditTableName);

                                dsUA = ms.GetDataSetSql(sqlUAQry);
                                if (!AlfaDataSet.IsNullOrEmpty(dsUA))
                                {
                                    iNumberOfRecords = dsUA.GetInt(0, "TOTAL");
                                }

                                string strLabel = oAlfaClass.Name + ": " + Tr.Translate("Anonymizing Audit Info");
                                if (!SomePersonRefsToAnonymize)
                                    strLabel = strLabel + " " + string.Format(Tr.Translate("(checking {0} records)"), iNumberOfRecords);

                                ReportProgress(Convert.ToInt32(dTotalProgress), strLabel, false);

                                AnonymizeAudit(oAlfaClass, iNumRecords);
                            }

                            // The first of this class's two progress steps is added whether or not
                            // the class has auditing.
                            dTotalProgress = dTotalProgress + dIncrementProgress;

                            string szLabel = oAlfaClass.Name + ": " + Tr.Translate("Anonymizing Data");
                            if (!SomePersonRefsToAnonymize)
                                szLabel = szLabel + " " + string.Format(Tr.Translate("(checking {0} records)"), iTotalRecords);

                            ReportProgress(Convert.ToInt32(dTotalProgress), szLabel, false);

                            // AnonymizeClassData gets the filtered properties, the instance
                            // counter and the shared start time; the second progress step follows
                            // it.
                            AnonymizeClassData(oAlfaClass, lstAnonymProperties, iNumRecords, dtProcessStarTime);

                            dTotalProgress = dTotalProgress + dIncrementProgress;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in this class, including one from the count queries, is
                        // reported, marks the result failed and moves on to the next configured
                        // class.
                        bResult = false;
                        ReportError(Tr.Translate("An error has occurred during the anonymization process:") + " " + ex.Message);
                    }
                }

                // The designer stage runs only when IsPersonAnonymized is set and ChangeExpandMM
                // reported changes; IsPersonAnonymizedByTechName alone does not start it.
                if (IsPersonAnonymized & bMMChanges)
                {
                    // The pairs of user text and random value in TMP_ANON_USER_TABLE are read and
                    // given to UsernameHandler, which every designer step below receives.
                    AlfaNativeSql sqlRandom = new AlfaNativeSql("SELECT USER_TEXT, RANDOM FROM " + TMP_ANON_USER_TABLE);
                    AlfaDataSet dsRandom = ms.GetDataSetSql(sqlRandom);

                    //Add random users
                    UsernameHandler.AddRandomUsers(dsRandom);

                    WriteInfo(" ");
                    // Without an ExpandManager the whole designer stage is skipped, including the
                    // class model step.
                    if (ms.ExpandManager != null)
                    {
                        // Each designer area runs only if CheckChangeExpandMMDesigner approves its
                        // key, in a fixed order with fixed progress values from 20 to 95. These
                        // calls have no catch of their own, so an exception goes to the outer
                        // catch and skips the remaining areas, including the class model.
                        if (CheckChangeExpandMMDesigner("Publications"))
                        {
                            ReportProgress(20, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Publications") + ")", false);
                            AnonymizePublications(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("Diagrams"))
                        {
                            ReportProgress(30, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Diagrams") + ")", false);
                            AnonymizeDiagrams(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("Icons"))
                        {
                            ReportProgress(40, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Icons") + ")", false);
                            AnonymizeIcons(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("ViewModel"))
                        {
                            ReportProgress(50, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("View Model") + ")", false);
                            AnonymizeViewModel(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("Reports"))
                        {
                            ReportProgress(70, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Reports") + ")", false);
                            AnonymizeReports(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("Workflows"))
                        {
                            ReportProgress(80, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Workflows") + ")", false);
                            AnonymizeWorkflows(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("ADIF"))
                        {
                            ReportProgress(90, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("ADIF") + ")", false);
                            AnonymizeADIF(UsernameHandler);
                        }

                        if (CheckChangeExpandMMDesigner("Events"))
                        {
                            ReportProgress(95, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Events") + ")", false);
                            AnonymizeEvents(UsernameHandler);
                        }

                        // Only the class model step has its own catch, so its failure is logged,
                        // reported and marks the result as failed.
                        try
                        {
                            // Progress is reported at 0 here after the other areas reached 95.
                            ReportProgress(0, Tr.Translate("Anonymizing Tech Info - Start"), false);

                            if (CheckChangeExpandMMDesigner("ClassModel"))
                            {
                                ReportProgress(0, Tr.Translate("Anonymizing Tech Info") + " (" + Tr.Translate("Class Model") + ")", false);
                                AnonymizeClassModel(UsernameHandler);
                            }
                        }
                        catch (Exception ex)
                        {
                            bResult = false;
                            ReportError(Tr.Translate("An error has occurred during the anonymization process:") + " " + ex.Message);
                            LogHelper.WriteError(LogSubjects.AmazonSvcModule, ex.Message, ex);
                        }

                        ReportProgress(100, Tr.Translate("Anonymizing Tech Info - Finished"), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception that escapes the stages is logged with its details, marks the
                // result failed and is reported with progress -1 and the last flag set.
                LogHelper.WriteError(LogSubjects.AmazonSvcModule, ex.Message, ex);
                bResult = false;
                ReportProgress(-1, Tr.Translate("Anonymization process finished with errors.") + " " + ex.Message, true);
            }
            finally
            {
                try
                {
                    // Dropping the temporary user table is attempted on every exit path; any error
                    // from it is ignored.
                    ms.DB.DeleteTableIfExists(TMP_ANON_USER_TABLE);
                }
                catch (Exception ex) { }

                try
                {
                    // Clearing the slot keeps a later run on the same thread from reading this
                    // manager; errors are only logged at debug level.
                    System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("Anonymization"), null);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.AmazonSvcModule, ex.Message, ex);
                }
            }

            WriteInfo(" ");
            // This closing report runs after a normal finish or after the outer catch, but not
            // after the early return for an empty class list.
            ReportProgress(100, Tr.Translate("Data has been anonymized."), false);

            return bResult;
        }


        /// <summary>
        /// Returns true if any class, class global property, enum, database view or API culture
        /// lists userName as technical author or creator. Each stored name is upper-cased with the
        /// current culture and compared with ==, so userName must already be upper-case to match: a
        /// stored "abc" matches "ABC" but not "abc". The first match ends the search.
        /// </summary>
        public bool UserInClassModel(string userName)
        {
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                AlfaClass oClass = ms.Classes[i];
                // Class author and creator are checked before its properties; a null or empty
                // value is skipped rather than upper-cased.
                string sUserName = oClass.TechInfo.TechAuthor;
                if (string.IsNullOrEmpty(sUserName) == false)
                {
                    if (sUserName.ToUpper() == userName)
                        return true;
                }

                sUserName = oClass.TechInfo.TechCreator;
                if (string.IsNullOrEmpty(sUserName) == false)
                {
                    if (sUserName.ToUpper() == userName)
                        return true;
                }

                for (int j = 0; j < oClass.GlobalProperties.Count; j++)
                {
                    AlfaProperty property = oClass.GlobalProperties[j];

                    sUserName = property.TechInfo.TechAuthor;
                    // A null or empty author is skipped.
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName.ToUpper() == userName)
                            return true;
                    }

                    sUserName = property.TechInfo.TechCreator;
                    if ((string.IsNullOrEmpty(property.TechInfo.TechCreator) == false) && (string.IsNullOrEmpty(sUserName) == false))
                    {
                        if (sUserName.ToUpper() == userName)
                            return true;
                    }
                }
            }

            // Enums in EnumManager are scanned after all classes, then database views and API
            // cultures, each in the same author-then-creator order.
            for (int i = 0; i < ms.EnumManager.Enums.Count; i++)
            {
                AlfaEnum oEnum = ms.EnumManager.Enums[i];

                // The enum author is upper-cased with a null-safe call, so a null author is
                // skipped, as a null creator is below.
                string sUserName = oEnum.TechInfo.TechAuthor?.ToUpper();
                if (string.IsNullOrEmpty(sUserName) == false)
                {
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                sUserName = oEnum.TechInfo.TechCreator;
                if (string.IsNullOrEmpty(sUserName) == false)
                {
                    sUserName = sUserName.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            for (int i = 0; i < ms.DbExtensionManager.Views.Count; i++)
            {
                AlfaDbView view = ms.DbExtensionManager.Views[i];

                if (string.IsNullOrEmpty(view.TechInfo.TechAuthor) == false)
                {
                    string sUserName = view.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(view.TechInfo.TechCreator) == false)
                {
                    string sUserName = view.TechInfo.TechCreator.ToUpper();

                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            for (int i = 0; i < ms.MultiCultureManager.ApiCultures.Count; i++)
            {
                AlfaApiCulture apiCulture = ms.MultiCultureManager.ApiCultures[i];
                if (string.IsNullOrEmpty(apiCulture.TechInfo.TechAuthor) == false)
                {
                    string sUserName = apiCulture.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(apiCulture.TechInfo.TechCreator) == false)
                {
                    string sUserName = apiCulture.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Checks every object in the view manager's flat list; items that are not IIxviDexInfo are
        /// skipped. The match rule is the same upper-cased exact comparison as in UserInClassModel.
        /// </summary>
        public bool UserInViewModel(string userName)
        {
            IList lstPobjects = ms.ViewManager.GetAllObjectsInSingleArray();

            for (int i = 0; i < lstPobjects.Count; i++)
            {
                IIxviDexInfo objects = lstPobjects[i] as IIxviDexInfo;

                if (objects is not null)
                {
                    if (string.IsNullOrEmpty(objects.TechInfo.TechAuthor) == false)
                    {
                        string sUserName = objects.TechInfo.TechAuthor.ToUpper();
                        if (string.IsNullOrEmpty(sUserName) == false)
                        {
                            if (sUserName == userName)
                                return true;
                        }
                    }

                    if (string.IsNullOrEmpty(objects.TechInfo.TechCreator) == false)
                    {
                        string sUserName = objects.TechInfo.TechCreator.ToUpper();
                        if (string.IsNullOrEmpty(sUserName) == false)
                        {
                            if (sUserName == userName)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads reports from the database only when the Reports list is empty, then checks each
        /// report folder, the reports inside each folder, and the top-level Reports list. If the
        /// read still leaves everything empty, the loops do nothing and the result is false.
        /// </summary>
        public bool UserInReports(string userName)
        {
            if (ms.ReportManager.Reports.Count == 0)
            {
                ms.ReportManager.ReadFromDatabase();
            }

            for (int i = 0; i < ms.ReportManager.ReportFolders.Count; i++)
            {
                AlfaReportFolder folder = ms.ReportManager.ReportFolders[i];

                if (string.IsNullOrEmpty(folder.TechInfo.TechAuthor) == false)
                {
                    string sUserName = folder.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(folder.TechInfo.TechCreator) == false)
                {
                    string sUserName = folder.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                for (int j = 0; j < folder.Reports.Count; j++)
                {
                    AlfaReport report = folder.Reports[j];
                    if (string.IsNullOrEmpty(report.TechInfo.TechAuthor) == false)
                    {
                        string sUserName = report.TechInfo.TechAuthor.ToUpper();
                        if (string.IsNullOrEmpty(sUserName) == false)
                        {
                            if (sUserName == userName)
                                return true;
                        }
                    }

                    if (string.IsNullOrEmpty(report.TechInfo.TechCreator) == false)
                    {
                        string sUserName = report.TechInfo.TechCreator.ToUpper();
                        if (string.IsNullOrEmpty(sUserName) == false)
                        {
                            if (sUserName == userName)
                                return true;
                        }
                    }
                }
            }

            for (int i = 0; i < ms.ReportManager.Reports.Count; i++)
            {
                AlfaReport report = ms.ReportManager.Reports[i];

                if (string.IsNullOrEmpty(report.TechInfo.TechAuthor) == false)
                {
                    string sUserName = report.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(report.TechInfo.TechCreator) == false)
                {
                    string sUserName = report.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Loads design-time workflow templates from the database when none are held, then matches
        /// each template's author or creator.
        /// </summary>
        public bool UserInWorkflows(string userName)
        {
            if (ms.WorkflowManager.DesignTimeTemplates.Count == 0)
            {
                ms.WorkflowManager.ReadFromDatabase();
            }

            for (int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
            {
                AlfaWorkflowTemplate templateDef = ms.WorkflowManager.DesignTimeTemplates[i];
                if (string.IsNullOrEmpty(templateDef.TechInfo.TechAuthor) == false)
                {
                    string sUserName = templateDef.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(templateDef.TechInfo.TechCreator) == false)
                {
                    string sUserName = templateDef.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Same load-on-empty pattern as UserInWorkflows, applied to data workbench definitions.
        /// </summary>
        public bool UserInDataWorkbenches(string userName)
        {
            if (ms.DataWorkbenchManager.DataWorkbenches.Count == 0)
            {
                ms.DataWorkbenchManager.ReadFromDatabase();
            }
            
            for (int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++)
            {
                DataWorkbench.DataWorkbenchDef workbenchDef = ms.DataWorkbenchManager.DataWorkbenches[i];
                if (string.IsNullOrEmpty(workbenchDef.TechInfo.TechAuthor) == false)
                {
                    string sUserName = workbenchDef.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(workbenchDef.TechInfo.TechCreator) == false)
                {
                    string sUserName = workbenchDef.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }
            
            return false;
        }
        /// <summary>
        /// Scans diagram definitions, custom diagrams and the diagrams inside each group. Nothing
        /// is read from the database first, so only what DiagramManager already holds is checked.
        /// </summary>
        public bool UserInDiagrams(string userName)
        {
            for (int i = 0; i < ms.DiagramManager.DiagramDefs.Count; i++)
            {
                AlfaDiagramDescription diagramDef = ms.DiagramManager.DiagramDefs[i];

                if (string.IsNullOrEmpty(diagramDef.TechInfo.TechAuthor) == false)
                {
                    string sUserName = diagramDef.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(diagramDef.TechInfo.TechCreator) == false)
                {
                    string sUserName = diagramDef.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            for (int i = 0; i < ms.DiagramManager.CustomItems.Count; i++)
            {
                AlfaDiagram diagram = ms.DiagramManager.CustomItems[i];

                if (string.IsNullOrEmpty(diagram.TechInfo.TechAuthor) == false)
                {
                    string sUserName = diagram.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(diagram.TechInfo.TechCreator) == false)
                {
                    string sUserName = diagram.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            for (int i = 0; i < ms.DiagramManager.Groups.Count; i++)
            {
                AlfaDiagramGroup group = ms.DiagramManager.Groups[i];

                for (int j = 0; j < group.Diagrams.Count; j++)
                {
                    AlfaDiagram diagram = group.Diagrams[j];
                    if (string.IsNullOrEmpty(diagram.TechInfo.TechAuthor) == false)
                    {
                        string sUserName = diagram.TechInfo.TechAuthor.ToUpper();
                        if (string.IsNullOrEmpty(sUserName) == false)
                        {
                            if (sUserName == userName)
                                return true;
                        }
                    }

                    if (string.IsNullOrEmpty(diagram.TechInfo.TechCreator) == false)
                    {
                        string sUserName = diagram.TechInfo.TechCreator.ToUpper();
                        if (string.IsNullOrEmpty(sUserName) == false)
                        {
                            if (sUserName == userName)
                                return true;
                        }
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Loads event templates when none are held; here the comparison is written as userName ==
        /// sUserName, which is the same ordinal equality as elsewhere.
        /// </summary>
        public bool UserInEvents(string userName)
        {
            if (ms.EventManager.EventTemplates.Count == 0)
            {
                ms.EventManager.ReadFromDatabase();
            }

            for (int i = 0; i < ms.EventManager.EventTemplates.Count; i++)
            {
                Events.AEMF_EventTemplate eventItem = ms.EventManager.EventTemplates[i];

                if (string.IsNullOrEmpty(eventItem.TechInfo.TechAuthor) == false)
                {
                    string sUserName = eventItem.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (userName == sUserName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(eventItem.TechInfo.TechCreator) == false)
                {
                    string sUserName = eventItem.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (userName == sUserName)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Icons come from GetAllIcons on each call; the match rule is the same upper-cased exact
        /// comparison.
        /// </summary>
        public bool UserInIcons(string userName)
        {
            QuanoLix.AlfaIconArray lstIcons = ms.IconManager.GetAllIcons();
            for (int i = 0; i < lstIcons.Count; i++)
            {
                QuanoLix.AlfaIcon icon = lstIcons[i];

                if (string.IsNullOrEmpty(icon.TechInfo.TechAuthor) == false)
                {
                    string sUserName = icon.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (userName == sUserName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(icon.TechInfo.TechCreator) == false)
                {
                    string sUserName = icon.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (userName == sUserName)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When ExpandManager is null, the ?. makes the loop bound a null int?, and i &lt; null is
        /// false, so the loop never runs and the method returns false.
        /// </summary>
        public bool UserInPublications(string userName)
        {
            for (int i = 0; i < ms.ExpandManager?.PublicationManager.Publications.Count; i++)
            {
                AlfaPublicationDef pubdef = ms.ExpandManager.PublicationManager.Publications[i];
                if (string.IsNullOrEmpty(pubdef.TechInfo.TechAuthor) == false)
                {
                    string sUserName = pubdef.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (userName == sUserName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(pubdef.TechInfo.TechCreator) == false)
                {
                    string sUserName = pubdef.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (userName == sUserName)
                            return true;
                    }
                }
            }

            return false;
        }

        public bool UserInADIF(string userName)
        {
            // ADIF schemes are read from the database on every call. The loop runs from the last
            // scheme to the first, which does not change the result, since any match returns true.
            ADIF_SchemeArray lstAdif = ADIF_SchemeManager.ReadFromDatabase(ms.Context);

            for (int i = lstAdif.Count - 1; i >= 0; i--)
            {
                ADIF_Scheme scheme = lstAdif[i];
                if (string.IsNullOrEmpty(scheme.TechInfo.TechAuthor) == false)
                {
                    string sUserName = scheme.TechInfo.TechAuthor.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }

                if (string.IsNullOrEmpty(scheme.TechInfo.TechCreator) == false)
                {
                    string sUserName = scheme.TechInfo.TechCreator.ToUpper();
                    if (string.IsNullOrEmpty(sUserName) == false)
                    {
                        if (sUserName == userName)
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 0168
#pragma warning restore 0618
