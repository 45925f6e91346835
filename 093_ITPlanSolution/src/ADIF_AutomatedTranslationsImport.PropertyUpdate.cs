/*
 * Fills in missing automated translations for one property value at a time, for every listed
 * property of a class, between the class's cultures. It works through instance ids in fixed-size
 * batches and moves each batch through a temporary table. UpdateAllPropertyTranslations hands each
 * batch to ExecuteUpdate and then passes the temporary table to the translation manager.
 * UpdatePropertyTranslationsAutomated builds its own selection SQL and removes rows already
 * covered by the instance vocabulary. It then asks the translation service row by row and
 * bulk-stores the vocabulary instances it gets back. Both methods rely on the shared bCommit and
 * bSO_EnableTrToPrimary flags and on instCountDB and aMgr. In both, a temporary table is created,
 * read and dropped within each batch.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Syncfusion.XlsIO;

using QuanoLix;
using AlfaCore;
using MibeNor;
using ZendeLin;
using PrideRen;
using Newtonsoft.Json;

namespace ITPlanSolution {
public partial class ADIF_AutomatedTranslationsImport: AlfaExecutable
{

    /// <summary>
    /// Runs the batched update for each property, text type and allowed culture pair. Only pairs
    /// where the source comes before the target in the culture array are used, and one side of the
    /// pair must be the default culture. For each pair it opens a range of batches, and each batch
    /// goes through ExecuteUpdate and then into the translation manager. Errors in one batch are
    /// logged, and the loop moves on to the next batch instead of stopping.
    /// </summary>
    private void UpdateAllPropertyTranslations(AlfaClass aClass, ADIF_Import anImport, AlfaPropertyArray aProps, AlfaIntArray cultures, int defaultMMCulture, AlfaReference? aInstRef = null, bool bTranslationToPrimaryStep = false, int currentUIDataCulture = 0, int leadLanguage = 0)
	{
        // The shared temporary table name is used when the whole class is processed. A
        // single-instance run gets its own name instead, so it does not reuse the shared table.
        string tmpTable = this.tmp_table;
        int dbinterval = 5000;
        string globalId = "";
        if (aInstRef!=null)
        {
            // Takes 21 characters from a new GUID with its dashes removed. This gives a per-call
            // table name with the ALFA_VOC prefix.
            globalId = AlfaGuid.New().Replace("-", "").Substring(1,21);
            tmpTable = "ALFA_VOC" + globalId;
        }

        // The caller's UI data culture is kept only during a translation-to-primary step and only
        // when it is non-zero. In every other case the default culture is recorded with the
        // inserted translations.
        if (currentUIDataCulture==0 || !bTranslationToPrimaryStep)
        {
            currentUIDataCulture = defaultMMCulture;
        }

        AlfaDatabase db = anImport.Database;
        bool bValHtmlLen = ValidateHtmlLength();

        // This shorter message is used only if reading the row count fails. It is replaced by a
        // four-argument message before any culture pair is processed.
        string errmsg = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the class:\t'{1}'.");

        int maxInstId = -1;
        // For a whole class, the upper bound is the row count from GetMaxRowNumber. For one
        // instance, it is InstanceId + 1, so the batch loop below runs exactly once. For example,
        // instance 42 gives first = 42 and maxInstId = 43.
        if (AlfaReference.IsNullOrEmpty(aInstRef))
        {
   
            try
            {
                maxInstId = GetMaxRowNumber(aClass.Name);
            }
            catch (Exception ex)
            {
                // If the failure is logged here, maxInstId stays at -1 and the whole property loop
                // is skipped for this class.
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                anImport.LogWriter.WriteError(string.Format(errmsg, ex.Message, aClass.Name));
            }
        }
        else
        {
            maxInstId = aInstRef.InstanceId + 1;
        }

        // A value of -1 means the row count could not be read, so nothing is updated. A value of 0
        // also runs no batches, because the while condition 0 < 0 fails.
        if (maxInstId>=0)
        {
            errmsg = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the class:\t'{1}' \t from :\t'{2}' \t to '{3}' .");
            
            // Rich text is listed before plain text, so a rich-text property gets two passes in
            // that order.
            for (int propIdx = 0; propIdx < aProps.Count; propIdx++)
            {
                bool bToTranslateRT = false;
                List<string> textTypes = new List<string>();
                // bToTranslateRT becomes true only when the property has rich text and
                // ValidateHtmlLength returned true.
                if (aClass.GetEffectiveHasRichText(aProps[propIdx]))
                {
                    bToTranslateRT = bValHtmlLen;
                    textTypes.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());
                }
                textTypes.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString());
                foreach (string textType in textTypes)
                {
                    // Only the plain-text pass of a rich-text property also passes the rich-text
                    // column names to ExecuteUpdate. The rich-text pass itself does not.
                    bool bHandleRT = bToTranslateRT && textType == AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString();
                    for (int idx1 = 0; idx1 < cultures.Count; idx1++)
                    {
                        int cultureNr = cultures[idx1];
                        if (cultureNr == defaultMMCulture || bSO_EnableTrToPrimary || bTranslationToPrimaryStep)
                        {
                            for (int idx2 = 0; idx2 < cultures.Count; idx2++)
                            {
                                int first = 0;
                                if (!AlfaReference.IsNullOrEmpty(aInstRef))
                                {
                                    first = aInstRef.InstanceId;
                                }

                                int toCultureNr = cultures[idx2];

                                // Only forward pairs in array order are processed. For cultures
                                // [1,2,3] with default 1 and no flags, this gives 1→2 and 1→3, and
                                // never 2→1.
                                if (idx1 < idx2)
                                {
                                    // Pairs between two non-default cultures are skipped. For
                                    // example, with the flag on, 2→3 is still skipped when the
                                    // default culture is 1.
                                    if (cultureNr == defaultMMCulture || toCultureNr == defaultMMCulture)
                                    {
                                        // Values are never written into the lead language passed
                                        // in by the caller.
                                        if (toCultureNr != leadLanguage)
                                        {
                                            string infomsg = SolTr.Translate("Update property:\t'{0}' from:\t'{1}' to:\t'{2}'.");

                                            // The info line is written only when at least one
                                            // batch will run for this pair.
                                            if (first<maxInstId)
                                            {
                                                anImport.LogWriter.WriteInfo(string.Format(infomsg, aProps[propIdx].Name, cultureNr, toCultureNr));
                                            }

                                            // The last argument picks the rich-text column on the
                                            // rich-text pass and the plain column on the plain
                                            // pass.
                                            string? datacolumn = AlfaTranslationManager.GetDBColName(defaultMMCulture, cultureNr, aProps[propIdx], textType == AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());
                                            string? datacolumnTo = AlfaTranslationManager.GetDBColName(defaultMMCulture, toCultureNr, aProps[propIdx], textType == AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());

                                            //Until running presenter the latest RT is the ML always. While running server it may not be because the server may not receive the latest content.
                                            string? datacolumnRT = "";
                                            string? datacolumnToRT = "";
                                            // On the other passes these stay as empty strings, and
                                            // bHandleRT tells ExecuteUpdate to ignore them.
                                            if (bHandleRT)
                                            {
                                                datacolumnRT = AlfaTranslationManager.GetDBColName(defaultMMCulture, cultureNr, aProps[propIdx], true);
                                                datacolumnToRT = AlfaTranslationManager.GetDBColName(defaultMMCulture, toCultureNr, aProps[propIdx], true);
                                            }

                                            // Tracks whether a transaction opened by this loop is
                                            // still open. This way the loop only ever commits or
                                            // rolls back its own transactions.
                                            bool bOwnTransaction = false;
                                            // The value is advanced before the update, so
                                            // ExecuteUpdate receives the batch's upper end. For
                                            // maxInstId = 12000 it receives 5000, 10000 and then
                                            // 15000, and the loop stops because 15000 is not below
                                            // 12000.
                                            while (first < maxInstId)
                                            {
                                                // When processing one instance, first starts at the
                                                // InstanceId. One step makes it larger than
                                                // maxInstId, so that case runs exactly once.
                                                first = first + dbinterval;

                                                bool bCanClose = false;
                                                try
                                                {

                                                    // A transaction is opened here only when commits are
                                                    // enabled and no transaction is already active. An
                                                    // outer transaction is left to its owner, and only
                                                    // a transaction started by this loop is rolled
                                                    // back by the catch block.
                                                    if (bCommit)
                                                    {
                                                        if (db.Transaction == null)
                                                        {
                                                            bCanClose = true;
                                                        }
                                                    }

                                                    // After the first committed batch, the reopened
                                                    // transaction is already active. Later batches
                                                    // therefore find a transaction and do not start
                                                    // another one, while bOwnTransaction stays true.
                                                    if (bCanClose)
                                                    {
                                                        db.StartTransaction();
                                                        bOwnTransaction = true;
                                                    }
                                                    // Non-string properties have no size limit here.
                                                    // String properties pass their declared Size to
                                                    // ExecuteUpdate.
                                                    int propSize = int.MaxValue;
                                                    if (aProps[propIdx].Type == AlfaValueType.String)
                                                    {
                                                        propSize = aProps[propIdx].Size;
                                                    }
                                                    // Item1 says whether the temporary table holds rows
                                                    // to translate. Item2 says whether rich-text
                                                    // translations must also be registered.
                                                    Tuple<bool, bool> result = ExecuteUpdate(tmpTable, dbinterval, db, cultureNr, toCultureNr, datacolumn, datacolumnTo, aClass.DBTableName, first, propSize, aProps[propIdx].Name, aClass, aInstRef, bTranslationToPrimaryStep, bHandleRT, datacolumnToRT, datacolumnRT);
                                                    bool bTranslate = result.Item1;
                                                    bool bTranslateRT = result.Item2;
                                                    // Rows are inserted first and only then registered
                                                    // as rich text. After that the batch's temporary
                                                    // table is dropped, so the next batch can recreate
                                                    // it under the same name.
                                                    if (bTranslate)
                                                    {
                                                        aMgr.InsertAutoTranslation(tmpTable, aProps[propIdx].Name, toCultureNr, instCountDB, currentUIDataCulture, textType);
                                                        if (bTranslateRT)
                                                        {
                                                            aMgr.RegisterAutoTranslation(tmpTable, aProps[propIdx].Name, toCultureNr, textType, instCountDB);
                                                        }
                                                        // Dropping the table here, and again in the catch
                                                        // and finally blocks, is harmless because
                                                        // DeleteTableIfExists skips a table that is already
                                                        // gone.
                                                        instCountDB.DeleteTableIfExists(tmpTable);
                                                    }

                                                    // With commits enabled, each batch is committed and
                                                    // a new transaction is opened at once. A failure
                                                    // therefore only loses the current batch.
                                                    if (bCommit)
                                                    {
                                                        db.EndTransaction(true);
                                                        db.StartTransaction();
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    // The error is logged with the culture pair, and the
                                                    // loop continues with the next batch instead of
                                                    // rethrowing.
                                                    instCountDB.DeleteTableIfExists(tmpTable);
                                                    anImport.LogWriter.WriteError(string.Format(errmsg, ex.Message, aClass.Name, cultureNr, toCultureNr));

                                                    // Clearing the flag means the next batch finds no
                                                    // active transaction and opens a fresh one.
                                                    if (bOwnTransaction)
                                                    {
                                                        db.EndTransaction(false);
                                                        bOwnTransaction = false;
                                                    }
                                                }
                                                finally
                                                {
                                                    // The temporary table is dropped on every path, so
                                                    // no batch leaves its table behind.
                                                    instCountDB.DeleteTableIfExists(tmpTable);
                                                }
                                            }
                                            // Commits the transaction that was reopened after the
                                            // last committed batch.
                                            if (bOwnTransaction)
                                            {
                                                db.EndTransaction(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
	}
    /// <summary>
    /// Pairs the first input culture with each of the other input cultures in turn. For each pair
    /// and each property it selects rows where exactly one side is filled, or both sides during the
    /// primary step. It removes rows already in the vocabulary and translates the rest one row at a
    /// time. The first exception stops all loops and is rethrown at the end. It throws right away
    /// if automated translation services are disabled.
    /// </summary>
    private void UpdatePropertyTranslationsAutomated(AlfaClass aClass, ADIF_Import anImport, AlfaPropertyArray aProps, AlfaIntArray culturesIn, int defaultMMCulture, AlfaReference? instanceRef = null, bool bTranslationToPrimaryStep = false, int leadLanguage = 0)
    {
        Exception? foundException = null;
        // Batches here cover 1000 instance ids, compared with 5000 in
        // UpdateAllPropertyTranslations.
        int dbinterval = 1000;
        bool bException = false;

        AlfaDatabase db = anImport.Database;
        // Collects the vocabulary instances returned by the translation manager. They are
        // bulk-inserted and the list is cleared after each batch.
        List<AlfaInstance> insts = new List<AlfaInstance>();

        if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
        {
            throw new Exception(Tr.Translate("The automated translation services are not enabled."));
        }

        string errmsg = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the class:\t'{1}' \t from :\t'{2}' \t to '{3}' .");

        bool bValHtmlLen = ValidateHtmlLength();

        // The array is rebuilt for every pair, so it always holds [culturesIn[0], culturesIn[i]].
        // For example, input [1,2,3] gives the pairs [1,2] and then [1,3]. If the input has fewer
        // than two cultures, nothing runs.
        AlfaIntArray cultures = new AlfaIntArray();
        for (int cultureIdx = 1; cultureIdx < culturesIn.Count; cultureIdx++)
        {
            cultures.Clear();
            cultures.Add(culturesIn[0]);
            cultures.Add(culturesIn[cultureIdx]);

            // Once a row has failed, no further culture pairs are started.
            if (bException)
            {
                break;
            }

 
            int maxInstId = -1;

            // A single instance gives one pass, with the upper bound at its InstanceId + 1. For a
            // whole class, a failed row-count read leaves -1 and skips this pair.
            if (!AlfaReference.IsNullOrEmpty(instanceRef))
            {
                maxInstId = instanceRef.InstanceId + 1;
            }
            else
            {
                try
                {
                    maxInstId = GetMaxRowNumber(aClass.Name);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    anImport.LogWriter.WriteError(string.Format(SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the class:\t'{1}'."), ex.Message, aClass.Name));
                }
            }

            if (maxInstId>=0)
            {
                for (int propIdx = 0; propIdx < aProps.Count; propIdx++)
                {
                    if (bException)
                    {
                        break;
                    }


                    // bHasRT needs both rich text on the property and a true ValidateHtmlLength.
                    // It is used on both passes, but real rich-text columns are only selected on
                    // the plain-text pass.
                    bool bHasRT = false;
                    List<string> textTypes = new List<string>();
                    textTypes.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString());
                    // Here plain text is processed before rich text, the opposite order to
                    // UpdateAllPropertyTranslations.
                    if (aClass.GetEffectiveHasRichText(aProps[propIdx]))
                    {
                        textTypes.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());
                        bHasRT = bValHtmlLen;
                    }

                    foreach (string textType in textTypes)
                    {
                        // The cache is keyed by from-to-text and lives for one property and text
                        // type. Repeated source texts in later rows or batches skip the
                        // translation call.
                        Dictionary<string,string> translations = new Dictionary<string, string>();
                        // A new 25-character name from a GUID is made for each property and text
                        // type, with the TMP_ prefix. The same name is reused across batches,
                        // because each batch drops its table before the next one.
                        string tableId = AlfaGuid.New().Replace("-", "").Substring(0,25);
                        string tmpTable = "TMP_"+tableId;
                        string sql = "SELECT ";
                        string sqlWhere = " WHERE CASE ";
                        string sqlWhere2 = " ";
                        // Each culture column is selected under an alias equal to its culture
                        // number, such as "1". A companion "<culture>TMPRT" column is added as
                        // well. It holds the real rich-text column only on the plain-text pass of
                        // a property with valid rich text, and the literal '-' otherwise. Rows are
                        // later read back by these aliases.
                        for (int argIdx = 0; argIdx < cultures.Count; argIdx++)
                        {
                            string prop = AlfaTranslationManager.GetDBColNameSufix(defaultMMCulture, cultures[argIdx], textType == AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());

                            if (argIdx == 0)
                            {
                                sql = sql + aProps[propIdx].TechName + prop + " AS \"" + cultures[argIdx] + "\" ";
                                if (bHasRT)
                                {
                                    if (textType== AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString())
                                    {
                                        string? propRT = AlfaTranslationManager.GetDBColNameSufix(defaultMMCulture, cultures[argIdx], true);
                                        sql = sql + "," + aProps[propIdx].TechName + propRT + " AS \"" + cultures[argIdx] + "TMPRT\" ";
                                    }
                                    else
                                    {
                                        sql = sql + ", '-' AS \"" + cultures[argIdx] + "TMPRT\" ";
                                    }
                                }
                                else
                                {
                                    sql = sql + ", '-' AS \"" + cultures[argIdx] + "TMPRT\" ";
                                }
                                // The CASE gives 1 when both culture columns are null and 0 when
                                // both are filled. Mixed rows fall to ELSE 2. For example, source
                                // 'Hello' with a NULL target gives 2.
                                sqlWhere = sqlWhere+" WHEN " + aProps[propIdx].TechName + prop + " IS NULL ";
                                sqlWhere2 = sqlWhere2 + " WHEN " + aProps[propIdx].TechName + prop + " IS NOT NULL ";
                            }
                            else
                            {
                                sql = sql + ", " + aProps[propIdx].TechName + prop + " AS \"" + cultures[argIdx] + "\" ";
                                if (bHasRT)
                                {
                                    if (textType == AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString())
                                    {
                                        string? propRT = AlfaTranslationManager.GetDBColNameSufix(defaultMMCulture, cultures[argIdx], true);
                                        sql = sql + "," + aProps[propIdx].TechName + propRT + " AS \"" + cultures[argIdx] + "TMPRT\" ";
                                    }
                                    else
                                    {
                                        sql = sql + ", '-' AS \"" + cultures[argIdx] + "TMPRT\" ";
                                    }
                                }
                                else
                                {
                                    sql = sql + ", '-' AS \"" + cultures[argIdx] + "TMPRT\" ";
                                }
                                sqlWhere = sqlWhere + " AND " + aProps[propIdx].TechName + prop + " IS NULL ";
                                sqlWhere2 = sqlWhere2+" AND " + aProps[propIdx].TechName + prop + " IS NOT NULL ";
                            }
                        }

                        // Classes without a LEADLANGUAGE property get a constant 0 column, so
                        // every row can be read with GetInt under that name.
                        if (aClass.GlobalProperties.Contains("LEADLANGUAGE"))
                        {
                            sql += " , LEADLANGUAGE ";
                        }
                        else
                        {
                            sql += " , 0 AS LEADLANGUAGE ";
                        }

                        sqlWhere+= " THEN 1  \r\n";
                        sqlWhere2+= " THEN 0  \r\n ELSE 2 END ";

                        //Get only row translations that need to be translated to the primary language
                        if (bTranslationToPrimaryStep)
                        {
                            // The primary step selects rows where both sides already have text, so
                            // that the primary language can be produced again.
                            sqlWhere2+= " = 0 ";
                        }
                        else
                        {
                            // The normal run selects only rows where exactly one of the two
                            // cultures has text.
                            sqlWhere2 += " = 2 ";
                        }

                        // SQL Server fills the temporary table with SELECT ... INTO. Other drivers
                        // wrap the finished query in CREATE TABLE ... AS at execution time.
                        if (base.Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            sql = sql + " INTO "+tmpTable+" ";
                        }

                        // The alias A is needed for the REFSTR references in the instance filter
                        // and in the NOT EXISTS subquery.
                        sql = sql + " FROM " + aClass.DBTableName + " A \r\n";
                        sql = sql + sqlWhere + sqlWhere2;
                        
                        // Without the primary-translation option, the row also needs a non-null
                        // base column. On the rich-text pass this is the rich-text column of the
                        // first culture, named from the default culture's base culture.
                        if (!bSO_EnableTrToPrimary)
                        {
                            if (textType == AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString())
                            {
                                string? propRT = AlfaTranslationManager.GetDBColNameRTSufix(this.Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture, cultures[0]);
                                sql = sql + " AND " + aProps[propIdx].TechName + propRT + " IS NOT NULL ";
                            }
                            else
                            {
                                sql =sql+ " AND " + aProps[propIdx].TechName + " IS NOT NULL ";
                            }
                        }

                        // Single quotes in the reference are doubled before it is embedded as a
                        // string literal.
                        if (!AlfaReference.IsNullOrEmpty(instanceRef))
                        {
                            sql = sql + " AND A.REFSTR = '" + instanceRef.ToString().Replace("'", "''") + "'";
                        }
                        
                        // Instances with a DataTranslation setting for this property are excluded
                        // unless that setting is ManualAndAutomated. Instances with no setting at
                        // all are kept.
                        sql = sql + " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_PROP_CONFIG WHERE INSTANCE_REF= A.REFSTR" +
                                    " AND PROP_NAME = '" + aProps[propIdx].Name.Replace("'", "''") + "' AND PROP_ATTRIBUTE = 'DataTranslation'" +
                                    " AND A_VALUE != 'ManualAndAutomated' ) \r\n";

                        int first = 0;
                        // The first exception stops any further batches for this property and text
                        // type.
                        while (first < maxInstId && !bException)
                        {
                            first = first + dbinterval;

                            string sqlExec = "";
                            sqlExec = sql + "\r\n";

                            // Each batch covers ALFA_INSTID values in (first - 1000, first]. For
                            // maxInstId = 2500, the ranges are (0,1000], (1000,2000] and
                            // (2000,3000].
                            if (AlfaReference.IsNullOrEmpty(instanceRef))
                            {
                                sqlExec += " AND ALFA_INSTID <= " + first + " \r\n";
                                sqlExec = sqlExec + " AND ALFA_INSTID > " + (first - dbinterval) + " \r\n";
                            }
                            else
                            {
                                // A single instance needs no id range. Moving first past maxInstId
                                // makes this the only pass.
                                first = maxInstId + 1;
                            }

                            if (base.Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                            {
                                sqlExec = " CREATE TABLE " + tmpTable + " AS " + sqlExec;
                            }

                            this.instCountDB.ExecuteSql(sqlExec);

                            // For the two-culture array this checks both directions of the pair. A
                            // direction is cleared only if its source is allowed by the same
                            // culture rules used for translation.
                            for (int col1 = 0; col1 < cultures.Count; col1++)
                            {
                                for (int col2 = 0; col2 < cultures.Count; col2++)
                                {
                                    if (cultures[col1] != cultures[col2])
                                    {
                                        if (bSO_EnableTrToPrimary || bTranslationToPrimaryStep || cultures[col1] == defaultMMCulture)
                                        {
                                            if ((!bSO_EnableTrToPrimary && !bTranslationToPrimaryStep) || cultures[col1] == defaultMMCulture || cultures[col2] == defaultMMCulture)
                                            {
                                                //Remove existing partial translations. Delete then based on automated translation configuration
                                                string sql10 = "";
                                                sql10 = sql10 + " DELETE FROM " + tmpTable + " \r\n";
                                                sql10 =sql10+ " WHERE EXISTS(  \r\n";
                                                // On SQL Server a row is removed when its text
                                                // equals a vocabulary ORIGINAL or TRANSLATION for
                                                // that culture direction and starts with the
                                                // matching computed value. The computed value is
                                                // joined with '%' using +.
                                                if (this.instCountDB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                                {
                                                    sql10 = sql10 + " SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL = " + tmpTable + ".\"" + cultures[col1] + "\" AND FROM_CULTURE = " + cultures[col1] + " AND TO_CULTURE = " + cultures[col2] + "  \r\n";
                                                    sql10 =sql10+ "      AND " + tmpTable + ".\"" + cultures[col1] + "\" LIKE COMPUTED_ORIGINAL+'%'   \r\n";
                                                    sql10 =sql10+ " UNION ";
                                                    sql10 = sql10 + " SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION = " + tmpTable + ".\"" + cultures[col1] + "\" AND FROM_CULTURE =" + cultures[col2] + " AND TO_CULTURE = " + cultures[col1] + "  \r\n";
                                                    sql10 =sql10+ "      AND " + tmpTable + ".\"" + cultures[col1] + "\" LIKE COMPUTED_TRANSLATION+'%'  \r\n";

                                                }
                                                else
                                                {
                                                    // Other drivers compare with LIKE instead of =, join
                                                    // strings with || and combine the two lookups with
                                                    // UNION ALL.
                                                    sql10 = sql10 + " SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL LIKE " + tmpTable + ".\"" + cultures[col1] + "\" AND FROM_CULTURE = " + cultures[col1] + " AND TO_CULTURE = " + cultures[col2] + "  \r\n";
                                                    sql10 =sql10+ "      AND " + tmpTable + ".\"" + cultures[col1] + "\" LIKE COMPUTED_ORIGINAL||'%'   \r\n";
                                                    sql10 =sql10+ " UNION ALL ";
                                                    sql10 = sql10 + " SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION LIKE " + tmpTable + ".\"" + cultures[col1] + "\" AND FROM_CULTURE =" + cultures[col2] + " AND TO_CULTURE = " + cultures[col1] + "  \r\n";
                                                    sql10 =sql10+ "      AND " + tmpTable + ".\"" + cultures[col1] + "\" LIKE COMPUTED_TRANSLATION||'%'   \r\n";
                                                }
                                                sql10 =sql10+ " ) ";
                                                this.instCountDB.ExecuteSql(sql10);
                                            }
                                        }
                                    }
                                }
                            }

                            // The remaining rows are those not already covered by the vocabulary.
                            // Each one is handled separately, in its own transaction when commits
                            // are enabled.
                            AlfaDataSet? ds = base.Cntx.ModelSource.GetDataSetSql("SELECT * FROM " + tmpTable);
                            if (ds != null && ds.Count > 0)
                            {
                                for (int row = 0; row < ds.Count; row++)
                                {
                                    bool bCanClose = false;
                                    // This is the row's own lead language. It is 0 when the class
                                    // has no LEADLANGUAGE property.
                                    int leadLang = ds.GetInt(row, "LEADLANGUAGE");
                                    int from = 0;
                                    int to = 0;

                                    if (bException)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        // A transaction is started only when commits are enabled
                                        // and none is active. Only that transaction is committed
                                        // or rolled back for this row.
                                        if (bCommit)
                                        {
                                            if (db.Transaction == null)
                                            {
                                                bCanClose = true;
                                            }
                                        }

                                        if (bCanClose)
                                        {
                                            db.StartTransaction();
                                        }

                                        bool bTranslate = false;
                                        string fromTranslation = "";

                                        // The first allowed culture with non-empty text becomes
                                        // the source, and the search then stops. Without either
                                        // flag, only the default culture can be the source.
                                        for (int col = 0; col < cultures.Count; col++)
                                        {
                                            from = cultures[col];
                                            //Do not translate when leadlanguage field already has data on source or target language. 
                                            if ((from == defaultMMCulture || bSO_EnableTrToPrimary) || bTranslationToPrimaryStep)
                                            {
                                                fromTranslation = ds.GetString(row, from.ToString());
                                                if (!string.IsNullOrEmpty(fromTranslation))
                                                {

                                                    // On the plain-text pass of a property with rich
                                                    // text, the row's rich-text content is checked
                                                    // against the service's maximum length.
                                                    if (bHasRT)
                                                    {
                                                        if (textType == AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString())
                                                        {
                                                            string toData = ds.GetString(row, from.ToString() + "TMPRT");
                                                            if (toData.Length> AlfaTranslationServicesManager.ActiveTranslateService.MaxTextLength)
                                                            {
                                                                // Text longer than the service maximum is still
                                                                // accepted if its encoded form fits. If the encoded
                                                                // form is still too long, fromTranslation is cleared
                                                                // and the loop stops with bTranslate false, so the
                                                                // row is skipped.
                                                                Tuple<string, Dictionary<string, string>>? encodedData = AutoTranslatorUtils.EncodeAttributeContent(toData);
                                                                if (encodedData != null && !string.IsNullOrEmpty(encodedData.Item1) && encodedData.Item1.Length > AlfaTranslationServicesManager.ActiveTranslateService.MaxTextLength)
                                                                {
                                                                    fromTranslation = "";
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    bTranslate = true;
                                                    break;
                                                }
                                            }    
                                        }

                                        if (bTranslate)
                                        {
                                            for (int col2 = 0; col2 < cultures.Count; col2++)
                                            {
                                                to = cultures[col2];
                                                if (to != from)
                                                {
                                                    // Only directions to or from the default culture are
                                                    // translated.
                                                    if (from == defaultMMCulture || to == defaultMMCulture)
                                                    {
                                                        // The | binds tighter than &&. So the target must
                                                        // differ from both the caller's lead language and
                                                        // the row's lead language in every case. It must
                                                        // also be empty, unless this is the primary step,
                                                        // which overwrites it.
                                                        if (leadLanguage!=to && leadLang!=to && (string.IsNullOrEmpty(ds.GetString(row, to.ToString()))) | bTranslationToPrimaryStep)
                                                        {
                                                            string trans = "";
                                                            // The key joins the source culture, target culture
                                                            // and source text, for example "1-2-Hello".
                                                            // Identical texts in later rows then reuse the
                                                            // cached result and skip the service call.
                                                            string mtKey = from + "-" + to+ "-"+fromTranslation;
                                                            if (translations.ContainsKey(mtKey))
                                                            {
                                                                translations.TryGetValue(mtKey, out trans);
                                                            }
                                                          
                                                            // An empty cached value is removed so that a
                                                            // non-empty result can be added under the same key
                                                            // without a duplicate-key error.
                                                            if (string.IsNullOrEmpty(trans))
                                                            {
                                                                if (translations.ContainsKey(mtKey))
                                                                {
                                                                    translations.Remove(mtKey);
                                                                }

                                                                AlfaInstance? inst = null;

                                                                // The translation manager returns the translated
                                                                // text and may also output a vocabulary instance.
                                                                // That instance is collected here and stored in bulk
                                                                // after the batch.
                                                                trans = aMgr.GetInstanceTranslationsForCultureADIF(null, fromTranslation, from, to, defaultMMCulture, out inst, bCommit, this.instCountDB, false, false, textType);
                                                                if (inst!=null)
                                                                {
                                                                    insts.Add(inst);
                                                                }

                                                                // Only non-empty results are cached, so an empty
                                                                // result is requested again the next time the same
                                                                // text appears.
                                                                if (!string.IsNullOrEmpty(trans))
                                                                {
                                                                    translations.Add(mtKey, trans);
                                                                }         
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // With commits enabled, the transaction opened for this
                                        // row is committed.
                                        if (bCanClose)
                                        {
                                            db.EndTransaction(true);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The exception is recorded and the row's own transaction
                                        // is rolled back. The flag then stops the row, batch,
                                        // property and culture loops, and the exception is
                                        // rethrown after they finish.
                                        bException = true;
                                        foundException = ex;
                                        if (bCanClose)
                                        {
                                            db.EndTransaction(false);
                                        }
                                    }
                                }
                            }

                            // The batch table is dropped before the next batch recreates it under
                            // the same name.
                            this.instCountDB.DeleteTableIfExists(tmpTable);

                            // The collected vocabulary instances are written in one bulk call
                            // against the ALFA_INSTANCE_VOCABULARY class and then cleared. The
                            // next batch starts with an empty list.
                            if (insts.Count>0)
                            {
                                AlfaClass cls = anImport.Database.ModelSource.FindClassByName("ALFA_INSTANCE_VOCABULARY");
                                AlfaTranslationManager.AddInstancesBulk(insts, this.instCountDB, cls);
                                insts.Clear();
                            }

                        }
                    }
                }
            } 
        }

        // Only the first exception is rethrown. Any work committed before it, such as rows and
        // vocabulary inserts from earlier batches, is not undone by this.
        if (bException && foundException != null)
        {
            throw(foundException);
        }

    }
}
}
