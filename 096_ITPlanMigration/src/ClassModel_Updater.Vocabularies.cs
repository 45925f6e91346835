/*
 * Each public method here is a design-script handler: the AlfaMethod attribute binds it to
 * "ScriptHandler"/"OnExecuteDesignScript", and each one brings an existing model database up to
 * date. The handlers realign instance counters, build questionnaire runtime copies, fill report
 * visibility, culture and template columns, and move legacy per-culture vocabulary tables into
 * class tables. Others rebuild audit tables for classes with email properties, restructure the
 * ValueManager XML definition and link feedback rows to conversations. The handlers share no state
 * beyond the model source in Cntx. Many of them select only rows that still lack a value, so a
 * repeated run leaves migrated data alone.
 */
using QuanoLix;
using AlfaCore;
using static AlfaCore.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZendeLin;
using ITPlanSolution;


namespace ITPlanMigration
{   
    // Classes with design scripts, or custom library classes
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// Raises the stored instance counter of three runtime-copy classes when it has fallen
        /// behind the highest ALFA_INSTID already in their tables. New instances therefore get ids
        /// that are not yet used.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckQuestionnaireRuntimeInstIds(AlfaMMDesignHelper aHelper)
        {
            // One try covers all three classes. An exception in an earlier block, for example a
            // NullReferenceException when FindClassByName finds no class, is logged and the later
            // classes are skipped.
            try
            {
                AlfaModelSource ms = Cntx.ModelSource;
                AlfaClass tableClass = ms.FindClassByName("QuestionSetCategoryRuntimeCopy");
                // The inner query takes the highest instance id in the class table and the highest
                // counter stored in ALFAINSTID for that class id. The outer WHERE returns a row
                // only when the counter is not ahead of the table. With an empty table MAX gives
                // NULL, the comparison is not true, and no row comes back.
                string sql = " SELECT TMP.ALFA_INSTID FROM( ";
                sql += " SELECT MAX(A.ALFA_INSTID) AS ALFA_INSTID, MAX(B.INSTCOUNTER) AS INSTCOUNTER ";
                sql += " FROM " + tableClass.DBTableName + " A, ALFAINSTID B ";
                sql += " WHERE B.CLASSID = " + tableClass.Id.ToString();
                sql += " ) TMP ";
                sql += " WHERE TMP.INSTCOUNTER <= TMP.ALFA_INSTID ";
                AlfaDataSet resDataSet = ms.GetDataSetSql(sql);
                // No row means the counter is already ahead of the data, so nothing is written.
                if (resDataSet != null && resDataSet.Count > 0)
                {
                    int maxInstanceId = resDataSet.GetInt(0, "ALFA_INSTID");

                    if (maxInstanceId > 0)
                    {
                        // The counter is set one past the highest existing id. For example, max
                        // ALFA_INSTID 120 with counter 100 sets the counter to 121, while a
                        // counter of 150 returns no row and stays as it is.
                        maxInstanceId++;
                        ms.DB.SetInstanceCounter(tableClass.Id, maxInstanceId);
                    }
                }

                // Same check and counter update as above, for the QuestionSetRuntimeCopy class.
                tableClass = ms.FindClassByName("QuestionSetRuntimeCopy");
                sql = " SELECT TMP.ALFA_INSTID FROM( ";
                sql += " SELECT MAX(A.ALFA_INSTID) AS ALFA_INSTID, MAX(B.INSTCOUNTER) AS INSTCOUNTER ";
                sql += " FROM " + tableClass.DBTableName + " A, ALFAINSTID B ";
                sql += " WHERE B.CLASSID = " + tableClass.Id.ToString();
                sql += " ) TMP ";
                sql += " WHERE TMP.INSTCOUNTER <= TMP.ALFA_INSTID ";
                resDataSet = ms.GetDataSetSql(sql);
                if (resDataSet != null && resDataSet.Count > 0)
                {
                    int maxInstanceId = resDataSet.GetInt(0, "ALFA_INSTID");

                    if (maxInstanceId > 0)
                    {
                        maxInstanceId++;
                        ms.DB.SetInstanceCounter(tableClass.Id, maxInstanceId);
                    }
                }

                // Same check again, for QuestionRuntimeCopy.
                tableClass = ms.FindClassByName("QuestionRuntimeCopy");
                sql = " SELECT TMP.ALFA_INSTID FROM( ";
                sql += " SELECT MAX(A.ALFA_INSTID) AS ALFA_INSTID, MAX(B.INSTCOUNTER) AS INSTCOUNTER ";
                sql += " FROM " + tableClass.DBTableName + " A, ALFAINSTID B ";
                sql += " WHERE B.CLASSID = " + tableClass.Id.ToString();
                sql += " ) TMP ";
                sql += " WHERE TMP.INSTCOUNTER <= TMP.ALFA_INSTID ";
                resDataSet = ms.GetDataSetSql(sql);
                if (resDataSet != null && resDataSet.Count > 0)
                {
                    int maxInstanceId = resDataSet.GetInt(0, "ALFA_INSTID");

                    if (maxInstanceId > 0)
                    {
                        maxInstanceId++;
                        ms.DB.SetInstanceCounter(tableClass.Id, maxInstanceId);
                    }
                }

                

            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, "GenerateQuestionnaireDataRuntimeCopy error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// For each questionnaire that has no runtime question copy yet, generates its runtime copy
        /// from the questions its indicators use. It then repoints the indicators' question set and
        /// category columns at the copied rows.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CreateRuntimeDataForQuestionnaires(ZendeLin.AlfaMMDesignHelper aHelper)
        {

            try
            {

                // The NOT EXISTS filter selects only questionnaires without rows in
                // QUESTION_RNTM_CPY, so a questionnaire handled by an earlier run is not copied
                // again.
                string sql = "SELECT REFSTR FROM QUESTIONARY WHERE NOT EXISTS (SELECT 1 FROM QUESTION_RNTM_CPY WHERE QUESTIONNAIRE = QUESTIONARY.REFSTR) ";
                AlfaDataSet questionaryDataset = this.Cntx.ModelSource.GetDataSetSql(sql);
                // Row references are taken from REFSTR, so each row's Reference identifies its
                // questionnaire.
                questionaryDataset.SetRowReferenceFromColumn("REFSTR");

                for (int i = 0; i < questionaryDataset.Count; i++)
                {
                    AlfaReference questionaryRef = questionaryDataset[i].Reference;
                    // Single quotes are doubled because the reference text is embedded in SQL
                    // string literals below.
                    string questionaryRefSql = questionaryRef.ToString().Replace("'", "''");
                    // GROUP BY QUESTION gives each question once, even when several indicators of
                    // the questionnaire use it.
                    sql = "SELECT QUESTION FROM QUESTIONARYINDICATOR WHERE QUESTIONARY = '" + questionaryRefSql + "' GROUP BY QUESTION";
                    AlfaDataSet questionsDataSet = this.Cntx.ModelSource.GetDataSetSql(sql);
                    // A questionnaire whose indicators reference no question is skipped, and no
                    // copy is generated for it.
                    if (questionsDataSet.Count > 0)
                    {
                        questionsDataSet.SetRowReferenceFromColumn("QUESTION");
                        QuestionnaireIndicatorManager.GenerateRuntimeCopy(this.Cntx.ModelSource, questionaryRef, questionsDataSet);

                        // Looks up the copy whose QUESTIONNAIRE and A_REF match the indicator's
                        // questionnaire and current QUESTIONSET, and stores that copy's REFSTR.
                        // These lookups run after GenerateRuntimeCopy for the same questionnaire.
                        // An indicator with no matching copy row gets NULL, as the scalar subquery
                        // yields no value.
                        sql = "UPDATE QUESTIONARYINDICATOR SET QUESTIONSET = (SELECT REFSTR FROM QUESTIONSET_RNTM_CPY WHERE QUESTIONNAIRE = QUESTIONARYINDICATOR.QUESTIONARY AND A_REF = QUESTIONARYINDICATOR.QUESTIONSET) WHERE QUESTIONARY = '" + questionaryRefSql + "'";
                        this.Cntx.ModelSource.DB.ExecuteSql(sql);

                        // Same remapping as the previous statement, for QUESTIONSETCATEGORY, using
                        // the category copy table.
                        sql = "UPDATE QUESTIONARYINDICATOR SET QUESTIONSETCATEGORY = (SELECT REFSTR FROM QUESTIONSETCATEGORY_RNTM_CPY WHERE QUESTIONNAIRE = QUESTIONARYINDICATOR.QUESTIONARY AND A_REF = QUESTIONARYINDICATOR.QUESTIONSETCATEGORY) WHERE QUESTIONARY = '" + questionaryRefSql + "'";
                        this.Cntx.ModelSource.DB.ExecuteSql(sql);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, "GenerateQuestionnaireDataRuntimeCopy error: " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Fills the ALFAUIBEHAVIOUR column of reports and report folders from their XML
        /// definitions, so the stored value agrees with the definition text.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateReportUIBehavior(ZendeLin.AlfaMMDesignHelper aHelper)
        {

            try
            {
                // Rows whose XMLDEF text contains the attribute AlfaUIBehaviour="NotVisible" are
                // set to NotVisible. The match is a plain LIKE on the text.
                string sql = "UPDATE ALFA_REPORT SET ALFAUIBEHAVIOUR = 'NotVisible' WHERE XMLDEF LIKE '%AlfaUIBehaviour=\"NotVisible\"%' ";
                // ISNULL maps a NULL column to '-', so rows with no value yet are also matched.
                // Rows already NotVisible are left untouched.
                sql += " AND ISNULL(ALFAUIBEHAVIOUR,'-') != 'NotVisible' ";
                Cntx.ModelSource.DB.ExecuteSql(sql);

                // Every row still NULL after the previous step gets Visible, so none are left
                // empty.
                sql = "UPDATE ALFA_REPORT SET ALFAUIBEHAVIOUR = 'Visible' WHERE ALFAUIBEHAVIOUR IS NULL ";
                Cntx.ModelSource.DB.ExecuteSql(sql);

                // Same two steps as for ALFA_REPORT, applied to ALFA_REPORTFOLDER.
                sql = "UPDATE ALFA_REPORTFOLDER SET ALFAUIBEHAVIOUR = 'NotVisible' WHERE XMLDEF LIKE '%AlfaUIBehaviour=\"NotVisible\"%' ";
                sql += " AND ISNULL(ALFAUIBEHAVIOUR,'-') != 'NotVisible' ";
                Cntx.ModelSource.DB.ExecuteSql(sql);

                sql = "UPDATE ALFA_REPORTFOLDER SET ALFAUIBEHAVIOUR = 'Visible' WHERE ALFAUIBEHAVIOUR IS NULL ";
                Cntx.ModelSource.DB.ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, "UpdateReportUIBehavior error: " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Fills LASTORIGINAL and missing CS_FILENAME values in ALFA_DESIGNTEMPLATE_ORIGINALS. It
        /// acts only while some row still has an ORIGINAL but no LASTORIGINAL and no UPDATE_DATE.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetInitialDesignTemplateOriginal(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            // The count works as a guard. When it is zero or no row comes back, neither update
            // runs.
            AlfaDataSet recordCount = base.Cntx.ModelSource.GetDataSetSql("SELECT COUNT(1) AS A_TOTAL FROM ALFA_DESIGNTEMPLATE_ORIGINALS WHERE LASTORIGINAL IS NULL AND ORIGINAL IS NOT NULL AND UPDATE_DATE IS NULL ");
            if (recordCount != null && recordCount.Count > 0 && recordCount.GetInt(0, "A_TOTAL") > 0)
            {
                // Copies ORIGINAL into LASTORIGINAL for every row without UPDATE_DATE, a wider set
                // than the rows counted above.
                string sql = "UPDATE ALFA_DESIGNTEMPLATE_ORIGINALS SET LASTORIGINAL = ORIGINAL WHERE UPDATE_DATE IS NULL ";
                base.Cntx.ModelSource.DB.ExecuteSql(sql);
                // A row missing CS_FILENAME takes the largest non-null CS_FILENAME among rows with
                // the same CLASSNAME. If no such row exists, the value stays NULL.
                sql = "UPDATE ALFA_DESIGNTEMPLATE_ORIGINALS ";
                sql += " SET CS_FILENAME = (SELECT MAX(CS_FILENAME) FROM ALFA_DESIGNTEMPLATE_ORIGINALS T WHERE T.CS_FILENAME IS NOT NULL AND T.CLASSNAME = ALFA_DESIGNTEMPLATE_ORIGINALS.CLASSNAME) ";
                sql += " WHERE CS_FILENAME IS NULL ";
                base.Cntx.ModelSource.DB.ExecuteSql(sql);
            }
        }

        /// <summary>
        /// Sets ORIG_CULTURE to 1033 in the three vocabulary tables wherever it is still NULL. Rows
        /// with a value keep it, so a second run changes nothing.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetInitialOrigCulture(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            string sql = "UPDATE ALFA_VOC_OCCURRENCES SET ORIG_CULTURE = 1033 WHERE ORIG_CULTURE IS NULL ";
            base.Cntx.ModelSource.DB.ExecuteSql(sql);
            sql = "UPDATE ALFA_VOCABULARIES SET ORIG_CULTURE = 1033 WHERE ORIG_CULTURE IS NULL ";
            base.Cntx.ModelSource.DB.ExecuteSql(sql);
            sql = "UPDATE ALFA_SYS_VOCABULARY SET ORIG_CULTURE = 1033 WHERE ORIG_CULTURE IS NULL ";
            base.Cntx.ModelSource.DB.ExecuteSql(sql);
        }

        /// <summary>
        /// Copies the legacy ALFA_SYSTEMVOCABULARY table and each legacy
        /// ALFA_VOCABULARY_&lt;culture&gt; table into the tables of the ALFA_SYS_VOCABULARY and
        /// ALFA_VOCABULARIES classes. It then drops the legacy tables that were fully copied or
        /// empty.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void VocabulariesMigration(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = base.Cntx.ModelSource;
            // Without the target class there is nowhere to copy to, and the return also skips the
            // per-culture part below.
            AlfaClass tableClass = ms.FindClassByName("ALFA_SYS_VOCABULARY");
            if (tableClass == null)
            {
                return;
            }
            string SystemVocTableName = "ALFA_SYSTEMVOCABULARY";
            // The work happens only while the legacy table exists. A successful run drops it, so a
            // later run does nothing here.
            if (ms.DB.IsTableInDatabase(SystemVocTableName))
            {
                string sql = "SELECT * FROM " + SystemVocTableName;
                AlfaDataSet resDataSet = ms.GetDataSetSql(sql);
                // The flag becomes true only after every row has been applied. It is what
                // EndTransactionInternal receives and what allows the legacy table to be dropped.
                bool transactionStarted = false;
                if (resDataSet.Count > 0)
                {
                    ms.DB.StartTransactionInternal();
                    transactionStarted = false;
                    // Reserves one block of instance ids sized to the row count. Row i then gets
                    // the start id plus i, with no further counter calls.
                    int systemVocInstId = ms.DB.ModelSource.ReserveInstanceId(tableClass, resDataSet.Count);
                    AlfaDbWriter systemVocWriter = null;
                    try
                    {
                        string writerTableName = tableClass.DBTableName;
                        systemVocWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                        systemVocWriter.Open(writerTableName);

                        int pendingRowsToApply = 0;
                        // Rows are sent in batches. With 12000 rows, ApplyBulk runs after rows
                        // 5000 and 10000, and the last 2000 are sent after the loop.
                        int maxPendingRowsToApply = 5000;

                        for (int i = 0; i < resDataSet.Count; i++)
                        {
                            string original = resDataSet.GetString(i, "ORIGINAL");
                            string source = resDataSet.GetString(i, "SOURCE");
                            string accessibility = resDataSet.GetString(i, "ACCESSIBILITY");
                            
                            // HASHED_ID is the SHA-1 of SOURCE, an underscore and ORIGINAL. The
                            // same pair gives the same hash, and SetVocabulariesCreationDate
                            // matches rows on it.
                            string hashedId = AlfaDBTranslationManager.Sha1Hash(source + "_" + original);

                            systemVocWriter.AddRecord();
                            int instId = systemVocInstId + i;
                            // The reference has the form classId-instId-0. For example, class id
                            // 42 with reserved start 1000 gives row 3 the reference "42-1003-0".
                            string reference = tableClass.Id.ToString() + "-" + instId.ToString() + "-0";
                            systemVocWriter.PutStringField(systemVocWriter.GetFieldIndex("REFSTR"), reference, false);
                            systemVocWriter.PutStringField(systemVocWriter.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);
                            systemVocWriter.PutStringField(systemVocWriter.GetFieldIndex("ORIGINAL"), original, false);
                            systemVocWriter.PutStringField(systemVocWriter.GetFieldIndex("SOURCE"), source, false);
                            systemVocWriter.PutStringField(systemVocWriter.GetFieldIndex("ACCESSIBILITY"), accessibility);
                            systemVocWriter.PutStringField(systemVocWriter.GetFieldIndex("HASHED_ID"), hashedId);
                            systemVocWriter.PutBoolField(systemVocWriter.GetFieldIndex("OBSOLETE"), false);
                            systemVocWriter.PutDateTimeField(systemVocWriter.GetFieldIndex("CREATE_DATE"), DateTime.Now);
                            systemVocWriter.PutIntField(systemVocWriter.GetFieldIndex("MANDATEMASK"), 1);
                            systemVocWriter.PutIntField(systemVocWriter.GetFieldIndex("ALFA_INSTID"), instId);
                            pendingRowsToApply++;
                            if (pendingRowsToApply >= maxPendingRowsToApply)
                            {
                                systemVocWriter.ApplyBulk();
                                pendingRowsToApply = 0;
                            }
                        }
                        // Sends the last partial batch, which the in-loop check leaves pending
                        // when the row count is not a multiple of 5000.
                        if (pendingRowsToApply > 0)
                        {
                            systemVocWriter.ApplyBulk();
                        }
                        transactionStarted = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure is only logged. The flag stays false, so the legacy table is
                        // kept for another attempt.
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                    finally
                    {
                        if (systemVocWriter != null)
                        {
                            systemVocWriter.Close();
                        }
                        // The writer is closed before the transaction ends, and this runs on
                        // success and on failure alike.
                        ms.DB.EndTransactionInternal(transactionStarted);
                    }
                }

                // The old system table is deleted once its rows have been copied.
                if (resDataSet.Count == 0 || transactionStarted)
                {
                    // An empty legacy table is dropped without opening a transaction.
                    ms.DB.DeleteTableIfExists(SystemVocTableName);
                }
            }

            // Missing the vocabulary class stops only the per-culture part. The system vocabulary
            // step above has already run.
            AlfaClass vocabularyClass = ms.FindClassByName("ALFA_VOCABULARIES");
            if (vocabularyClass == null)
            {
                return;
            }
            AlfaStrArray processedTables = new AlfaStrArray();
            for (int tc = 0; tc < ms.MultiCultureManager.MMCultures.Count; tc++)
            {
                AlfaMMCulture mmCulture = ms.MultiCultureManager.MMCultures[tc];
                // Culture 1033 is skipped, so no ALFA_VOCABULARY_1033 table is read or dropped.
                if (mmCulture.BaseCulture == 1033)
                {
                    continue;
                }
                // The table name is built from the base culture number, for example
                // ALFA_VOCABULARY_3082 for base culture 3082.
                string VocTableName = "ALFA_VOCABULARY_" + mmCulture.BaseCulture.ToString();
                if (ms.DB.IsTableInDatabase(VocTableName))
                {
                    string sql = "SELECT * FROM " + VocTableName;
                    AlfaDataSet resDataSet = ms.GetDataSetSql(sql);
                    bool transactionStarted = false;
                    if (resDataSet.Count > 0)
                    {
                        ms.DB.StartTransactionInternal();
                        transactionStarted = false;
                        // Same id reservation as for the system vocabulary: row i of this table
                        // gets the start id plus i.
                        int vocabularyInstId = ms.DB.ModelSource.ReserveInstanceId(vocabularyClass, resDataSet.Count);
                        AlfaDbWriter vocabularyWriter = null;
                        try
                        {
                            string writerTableName = vocabularyClass.DBTableName;
                            vocabularyWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                            vocabularyWriter.Open(writerTableName);

                            int pendingRowsToApply = 0;
                            int maxPendingRowsToApply = 5000;
                            for (int i = 0; i < resDataSet.Count; i++)
                            {
                                string original = resDataSet.GetString(i, "ORIGINAL");
                                string source = resDataSet.GetString(i, "SOURCE");
                                string translation = resDataSet.GetString(i, "TRANSLATION");
                                string customTranslation = resDataSet.GetString(i, "CUSTOMER_TRANSLATION");
                                string accessibility = resDataSet.GetString(i, "ACCESSIBILITY");
                                bool automatedTranslation = resDataSet.GetBool(i, "AUTOMATED_TRANSLATION");
                                string hashedId = AlfaDBTranslationManager.Sha1Hash(source + "_" + original);

                                vocabularyWriter.AddRecord();
                                int instId = vocabularyInstId + i;
                                string reference = vocabularyClass.Id.ToString() + "-" + instId.ToString() + "-0";
                                vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("REFSTR"), reference, false);
                                vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);

                                vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("ORIGINAL"), original, false);
                                vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("SOURCE"), source, false);
                                // Empty or null translations are not written, so those fields keep
                                // the writer's default.
                                if (!String.IsNullOrEmpty(translation))
                                {
                                    vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("TRANSLATION"), translation);
                                }
                                if (!String.IsNullOrEmpty(customTranslation))
                                {
                                    vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("CUSTOMER_TRANSLATION"), customTranslation);
                                }
                                vocabularyWriter.PutBoolField(vocabularyWriter.GetFieldIndex("AUTOMATED_TRANSLATION"), automatedTranslation);
                                vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("ACCESSIBILITY"), accessibility);
                                if (String.IsNullOrEmpty(hashedId))
                                {
                                    hashedId = AlfaDBTranslationManager.Sha1Hash(source + "_" + original);
                                }
                                vocabularyWriter.PutStringField(vocabularyWriter.GetFieldIndex("HASHED_ID"), hashedId);

                                // CULTURE stores the base culture the rows came from. All cultures
                                // share one target table, so this column tells their rows apart.
                                vocabularyWriter.PutIntField(vocabularyWriter.GetFieldIndex("CULTURE"), mmCulture.BaseCulture);
                                vocabularyWriter.PutIntField(vocabularyWriter.GetFieldIndex("MANDATEMASK"), 1);
                                vocabularyWriter.PutIntField(vocabularyWriter.GetFieldIndex("ALFA_INSTID"), instId);
                                pendingRowsToApply++;
                                if (pendingRowsToApply >= maxPendingRowsToApply)
                                {
                                    vocabularyWriter.ApplyBulk();
                                    pendingRowsToApply = 0;
                                }
                            }
                            if (pendingRowsToApply > 0)
                            {
                                vocabularyWriter.ApplyBulk();
                            }
                            // Set only after all batches of this culture are applied. A failure
                            // leaves it false, and the table is then neither recorded nor dropped.
                            transactionStarted = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                        }
                        finally
                        {
                            if (vocabularyWriter != null)
                            {
                                vocabularyWriter.Close();
                            }
                            ms.DB.EndTransactionInternal(transactionStarted);
                        }
                    }
                    // Only tables that exist and were copied are recorded, including empty ones,
                    // so empty tables are dropped too.
                    if (resDataSet.Count == 0 || transactionStarted)
                    {
                        processedTables.Add(VocTableName);
                    }
                }
            }
            // Legacy tables are dropped only after every culture has been processed, so a failure
            // in one culture does not stop the copying of the others.
            for (int i = 0; i < processedTables.Count; i++)
            {
                ms.DB.DeleteTableIfExists(processedTables[i]);
            }
        }

        /// <summary>
        /// Rebuilds the audit table of every audited class that has a table and at least one
        /// Email-typed global property. The model's data cultures are passed as both the old and
        /// the new culture list.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void CheckAuditEmailProperties(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = base.Cntx.ModelSource;
            AlfaIntArray dataCultures = ms.MultiCultureManager.DataCultures;
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                if (ms.Classes[i].Audit && ms.Classes[i].HasTable)
                {
                    bool hasEmailProperty = false;
                    // The scan stops at the first Email property, since one is enough to trigger
                    // the rebuild.
                    for (int p = 0; p < ms.Classes[i].GlobalProperties.Count; p++)
                    {
                        if (ms.Classes[i].GlobalProperties[p].Type == AlfaValueType.Email)
                        {
                            hasEmailProperty = true;
                            break;
                        }
                    }
                    if (hasEmailProperty)
                    {
                        // The same class object is passed as both arguments, so the rebuild
                        // compares the class with itself.
                        ms.DB.AuditManager.RebuildClassAuditTable(ms.Classes[i], ms.Classes[i], dataCultures, dataCultures);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a ValueManager XML document into the new structure and returns it as UTF-8
        /// text. The result is an empty string when doc is null. Gaps and TimeSeriesGroup come from
        /// the ValueManager element, and each Stereotype element becomes a ValueStereotype whose
        /// direct children become ChildStereotypes.
        /// </summary>
        private string MigrateValueManagerDoc(XDocument doc)
        {
            string res = "";
            if (doc != null)
            {
                ValueManager vm = new ValueManager();
                List<ValueStereotype> stereotypesList = new List<ValueStereotype>();
                // The list serves as a queue. Each element's children are appended further down,
                // and since the for loop reads Count on every pass, every nested element is
                // visited breadth-first.
                List<XElement> nodesProcessed = doc.Elements().ToList();
                for (int i = 0; i < nodesProcessed.Count; i++)
                {
                    XElement el = nodesProcessed[i];
                    ValueStereotype stereotype = null;
                    
                    if (el.Name == "ValueManager")
                    {
                        if (el.Attribute("Gaps") != null)
                        {
                            vm.Gaps = new AlfaStrArray(el.Attribute("Gaps").Value, ",");
                        }
                        if (el.Attribute("TimeSeriesGroup") != null)
                        {
                            vm.TimeSeriesGroup = el.Attribute("TimeSeriesGroup").Value;
                        }
                    }
                    else if (el.Name == "Stereotype")
                    {
                        string name = "";
                        if (el.Attribute("Name") != null)
                        {
                            name = el.Attribute("Name").Value;
                        }
                        // A second Stereotype with an already used non-empty name is skipped. The
                        // continue also skips queueing its children, so they are not visited.
                        // Stereotypes without a name are never treated as repeats.
                        if (!String.IsNullOrEmpty(name) && stereotypesList.Find(s => (s.Name == name)) != null)
                        {
                            // Omit repeated
                            continue;
                        }

                        stereotype = new ValueStereotype();
                        if (el.Attribute("Name") != null)
                        {
                            stereotype.Name = el.Attribute("Name").Value;
                        }
                        if (el.Attribute("MappingClasses") != null)
                        {
                            stereotype.MappingClasses = new AlfaStrArray(el.Attribute("MappingClasses").Value, ",");
                        }
                        if (el.Attribute("CreateClasses") != null)
                        {
                            stereotype.CreateClasses = new AlfaStrArray(el.Attribute("CreateClasses").Value, ",");
                        }
                        if (el.Attribute("HasObjectives") != null)
                        {
                            bool val = false;
                            // A HasObjectives value that does not parse as a bool is ignored, and
                            // the property keeps its default.
                            if (bool.TryParse(el.Attribute("HasObjectives").Value, out val))
                            {
                                stereotype.HasObjectives = val;
                            }
                        }
                    }

                    // Every child is queued for its own pass, whatever the parent is. Only
                    // children of a Stereotype are also recorded as ChildStereotypes, by Name.
                    foreach (XElement el2 in el.Elements())
                    {
                        nodesProcessed.Add(el2);
                        if (el.Name == "Stereotype")
                        {
                            ChildStereotype child = new ChildStereotype();
                            if (el2.Attribute("Name") != null)
                            {
                                child.Name = el2.Attribute("Name").Value;
                            }
                            // For a repeated stereotype the loop has already continued, so
                            // stereotype is null only when el is not a Stereotype element.
                            if (stereotype != null)
                            {
                                stereotype.ChildStereotypes.Add(child);
                            }
                        }
                    }

                    if (stereotype != null)
                    {
                        stereotypesList.Add(stereotype);
                    }
                }

                // Elements other than ValueManager and Stereotype add nothing themselves, although
                // their children are still visited.
                vm.StereotypeDefinitions = stereotypesList;
                MemoryStream mem = new MemoryStream(1024);
                try
                {

                    AlfaXmlWriter w = new AlfaXmlWriter(mem, System.Text.Encoding.UTF8);
                    w.WriteStartDocument();
                    vm.WriteXml(w);
                    w.WriteEndDocument();
                    w.Flush();
                    // The stream is rewound after writing so the reader starts from the first
                    // byte.
                    mem.Position = 0;
                    StreamReader sr = new StreamReader(mem, System.Text.Encoding.UTF8);
                    res = sr.ReadToEnd();
                }
                finally
                {
                    mem.Close();
                }
            }

            return res;
        }

        /// <summary>
        /// Converts the stored ValueManager XmlDef and XmlTemplate to the new structure when they
        /// still use the old Stereotype form, and saves the object once if anything changed.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateValueManagerStructure(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = base.Cntx.ModelSource;
            AlfaXmlObject valueManagerDD = ms.ViewManager.GetXmlObjectDef("ValueManager");
            if (valueManagerDD != null)
            {
                XDocument doc = null;
                try
                {
                    // Text that contains "Stereotype" but not "StereotypeDefinition" counts as the
                    // old form. Migrated text contains StereotypeDefinition, so it is not
                    // converted twice.
                    if (valueManagerDD.XmlDef.Contains("Stereotype") && !valueManagerDD.XmlDef.Contains("StereotypeDefinition"))
                    {
                        doc = XDocument.Parse(valueManagerDD.XmlDef);
                        string newDef = MigrateValueManagerDoc(doc);
                        if (!String.IsNullOrEmpty(newDef))
                        {
                            valueManagerDD.XmlDef = newDef;
                            valueManagerDD.Changed = true;
                        }
                    }
                }
                catch(Exception ex) 
                {
                    // A parse error in XmlDef is logged, and XmlTemplate is still tried.
                    LogHelper.WriteDebug(LogSubjects.General, "ValueManager XmlDef could not be parsed: " + ex.Message);
                }

                doc = null;
                try
                {
                    // Same check and conversion for XmlTemplate, independent of the XmlDef
                    // outcome.
                    if (valueManagerDD.XmlTemplate.Contains("Stereotype") && !valueManagerDD.XmlTemplate.Contains("StereotypeDefinition"))
                    {
                        doc = XDocument.Parse(valueManagerDD.XmlTemplate);
                        string newDef = MigrateValueManagerDoc(doc);
                        if (!String.IsNullOrEmpty(newDef))
                        {
                            valueManagerDD.XmlTemplate = newDef;
                            valueManagerDD.Changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, "ValueManager XmlTemplate could not be parsed: " + ex.Message);
                }

                // The object is saved only when the Changed flag is set, which is one database
                // write for both conversions.
                if (valueManagerDD.Changed)
                {
                    ms.ViewManager.SaveIntoDatabase(valueManagerDD);
                }
            }
        }

        /// <summary>
        /// Fills FEED_CONVERSATION_REF on feedback rows from FeedbackBot_Event entries on the event
        /// bus. It runs only while no row has a reference yet.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateFeedbackConversationReference(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = base.Cntx.ModelSource;
            string sqlQuery = " SELECT COUNT(1) AS TOTAL FROM ALFA_FEEDBACK_INFO WHERE FEED_CONVERSATION_REF IS NOT NULL ";
            AlfaDataSet data = ms.GetDataSetSql(sqlQuery);
            // If any row already has a reference, the whole update is skipped, so the step runs at
            // most once per database.
            if (data.GetInt(0, "TOTAL") == 0)
            {

                string sqlUpdate = "UPDATE ALFA_FEEDBACK_INFO SET FEED_CONVERSATION_REF = \r\n";
                sqlUpdate += "( SELECT FC.REFSTR \r\n";
                sqlUpdate += "FROM ALFA_FEEDBACKBOT_CONVERSATION FC, ALFA_EVENT_BUS E \r\n";
                sqlUpdate += "WHERE E.NAME = 'FeedbackBot_Event' \r\n";
                // PostgreSQL joins strings with ||, while the other branch uses +. The patterns
                // match event arguments that contain both the feedback REFSTR and the conversation
                // REFSTR as quoted JSON-style values.
                if (base.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.PostgreSQL)
                {
                    sqlUpdate += "AND E.EVENT_ARGS LIKE '%\"FeedbackInstances\": \"'||ALFA_FEEDBACK_INFO.REFSTR||'\"%' \r\n";
                    sqlUpdate += "AND E.EVENT_ARGS LIKE '%\"Reference\": \"'||FC.REFSTR||'\"%' \r\n";
                }
                else
                {
                    sqlUpdate += "AND E.EVENT_ARGS LIKE '%\"FeedbackInstances\": \"'+ALFA_FEEDBACK_INFO.REFSTR+'\"%' \r\n";
                    sqlUpdate += "AND E.EVENT_ARGS LIKE '%\"Reference\": \"'+FC.REFSTR+'\"%' \r\n";
                }
                sqlUpdate += " ) ";
                // Only rows still without a reference are updated. If no event matches, the
                // subquery gives NULL and the value stays empty.
                sqlUpdate += " WHERE FEED_CONVERSATION_REF IS NULL ";
                ms.DB.ExecuteSql(sqlUpdate);
            }
        }
        
        /// <summary>
        /// Gives a fixed creation date to system vocabulary rows whose HASHED_ID also occurs in the
        /// ALFA_VOCABULARIES table. Both classes must exist.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void SetVocabulariesCreationDate(ZendeLin.AlfaMMDesignHelper aHelper)
        {
            AlfaModelSource ms = base.Cntx.ModelSource;

            AlfaClass vocabularyInstancesClass = ms.FindClassByName("ALFA_SYS_VOCABULARY");
            if (vocabularyInstancesClass == null)
            {
                return;
            }

            AlfaClass vocabularyClass = ms.FindClassByName("ALFA_VOCABULARIES");
            if (vocabularyClass == null)
            {
                return;
            }

            DateTime creationDate = new DateTime(2020, 1, 1);
            // The date literal is formatted for the current database driver by
            // AlfaSql.GetDateTimeSql instead of being written into the SQL by hand.
            string update = "UPDATE " + vocabularyInstancesClass.DBTableName + " SET CREATE_DATE =" + AlfaSql.GetDateTimeSql(creationDate, base.Cntx.ModelSource.DatabaseDriver);
            // The match is on HASHED_ID, the SHA-1 of source and original that
            // VocabulariesMigration writes to both tables.
            update += $" WHERE EXISTS (SELECT 1 FROM {vocabularyClass.DBTableName} WHERE HASHED_ID = {vocabularyInstancesClass.DBTableName}.HASHED_ID)";
            ms.DB.ExecuteSql(update);
        }
    }
}
