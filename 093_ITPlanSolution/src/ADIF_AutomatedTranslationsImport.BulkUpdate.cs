/*
 * Refreshes automated instance translations for model classes during an import's process step, and
 * supplies helpers that stage translation rows in temporary tables and copy translated texts back
 * into class tables. UpdateAllInstancesTranslations builds the culture list with the default
 * culture first and applies optional class and culture filters from the user arguments. It then
 * opens a secondary connection in instCountDB and runs two update passes for each eligible class.
 * The connection is closed and set to null in a finally block, so SaveOriginalsTmp, which writes
 * through that field, only works while that method is running.
 * UpdateAutomatedTextOfInstanceProperty turns each matching class, property and culture into one
 * UPDATE, and collects failures as text instead of throwing. CreateEmptyTmpTranslationTable and
 * SaveAutoTranslationInTmp create a vocabulary-shaped temp table and fill it in 5000-row batches
 * inside one transaction.
 */
using System;
using System.Collections;
using System.Data;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;


namespace ITPlanSolution
{
    #region ADIF_AutomatedTranslationsImport
    public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
    {
        #region UpdateAllInstancesTranslations

        /// <summary>
        /// Runs as the OnProcess step of an import handler and ignores anEntry. Any validation
        /// failure is thrown as an Exception with a translated message, and the finally block
        /// closes the secondary connection on every path, including the early return when too few
        /// cultures qualify.
        /// </summary>
        [AlfaMethod(AlfaClasses.ADIF_ImportHandler, AlfaMethodNames.OnProcess)]
        public void UpdateAllInstancesTranslations(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {

            try
            {
                // Checked before any field or connection is set, so a disabled service leaves
                // nothing to clean up.
                if (!AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
                    throw new Exception(SolTr.Translate("The automated translation service is not defined."));

                aMgr = new AlfaTranslationManager(anImport.Database.ModelSource);
                bSO_EnableTrToPrimary = true;

                AlfaIntArray an_Cultures = new AlfaIntArray();

                AlfaDatabase db = anImport.Database;


                // Opened inside the try so that the finally below closes it even when later
                // argument checks throw.
                instCountDB = CreateInstanceIdConnection();
                instCountDB.ModelSource = new AlfaSecondaryModelSource(db.ModelSource);

                // Kept only when no culture is flagged as default.
                int iDefaultCultureId = 1033;
                for (int i = 0; i < db.ModelSource.MultiCultureManager.MMCultures.Count; i++)
                {
                    var culture = db.ModelSource.MultiCultureManager.MMCultures[i];
                    // Only cultures with instance translation, or the default culture, take part.
                    if (!(culture.IsInstTrans || culture.IsDefault))
                        continue;
                    if (culture.IsDefault)
                        iDefaultCultureId = culture.BaseCulture;
                    // Duplicate base cultures are added once, and the default is inserted at index
                    // 0 so it leads the list. For example, a default with base 9 and two instance
                    // cultures with base 5 give [9, 5].
                    if (!an_Cultures.Contains(culture.BaseCulture))
                        if (culture.IsDefault)
                            an_Cultures.AddAt(culture.BaseCulture, 0);
                        else
                            an_Cultures.Add(culture.BaseCulture);
                }
                // With one culture or none there is no pair to translate between; the finally
                // block still closes the connection.
                if (an_Cultures.Count <= 1)
                    return;
                AlfaClassArray classes = new AlfaClassArray();
                // TryParse below overwrites these with 0 when a value does not parse, so a bad
                // argument then fails the Contains check unless 0 is in the culture list.
                int from = Int32.MinValue;
                int to = Int32.MinValue;
                string className = null;
                // True means no filter: all cultures, or all classes, are processed.
                bool cultFilter = true;
                bool classFilter = true;

                if (anImport.Arguments != null && anImport.Arguments.UserArgs != null)
                {
                    className = anImport.Arguments.UserArgs["@ClassName"];
                    // The literal text NULL is treated the same as an absent argument.
                    if (className == "NULL")
                        className = "";
                    if (!String.IsNullOrEmpty(className))
                        classFilter = false;
                    // Naming either culture switches on culture filtering, and after that both
                    // FromCulture and ToCulture must be valid entries of the culture list.
                    if ((anImport.Arguments.UserArgs["@FromCulture"] != null && anImport.Arguments.UserArgs["@FromCulture"] != "NULL") ||
                        (anImport.Arguments.UserArgs["@ToCulture"] != null && anImport.Arguments.UserArgs["@ToCulture"] != "NULL"))
                        cultFilter = false;
                    if (!cultFilter)
                    {
                        Int32.TryParse(anImport.Arguments.UserArgs["@FromCulture"], out from);
                        Int32.TryParse(anImport.Arguments.UserArgs["@ToCulture"], out to);
                    }
                }

                if (!classFilter)
                {
                    // A named class must pass these checks or the whole run stops. HasTable and
                    // the MMClassesForTranslations list are tested only in the loop below, so a
                    // class accepted here can still be skipped there without a message.
                    AlfaClass class2 = db.ModelSource.FindClassByName(className);
                    if (class2 == null || !class2.EnableInstanceTranslation || !class2.HasAutoTranslatableProperties ||
                        class2.Visibility == Visibility.Hidden || class2.Accessibility == AlfaAccessibility.None)
                    {
                        throw new Exception(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "ClassName", className) + ": " +
                                                        SolTr.Translate("There is nothing to translate."));
                    }
                    else
                        classes.Add(class2);
                }
                else
                {
                    classes = anImport.Database.ModelSource.Classes;
                }


                if (!cultFilter)
                {
                    // Both cultures must be among the qualifying cultures built above.
                    if (!an_Cultures.Contains(from))
                        throw new Exception(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "FromCulture", from));
                    if (!an_Cultures.Contains(to))
                        throw new Exception(String.Format(SolTr.Translate("Argument '{0}' not valid '{1}'"), "ToCulture", to));
                    // Iterates backwards so that RemoveAt does not shift entries that are still to
                    // be visited. For example, [9, 5, 7] with from 9 and to 7 becomes [9, 7], and
                    // the default stays first when it is kept.
                    for (int i = an_Cultures.Count - 1; i >= 0; i--)
                    {
                        if (an_Cultures[i] != from && an_Cultures[i] != to)
                            an_Cultures.RemoveAt(i);
                    }
                }

                if (cultFilter)
                    anImport.LogWriter.WriteInfo(SolTr.Translate("Checking values for all translatable culture settings."));
                else
                    anImport.LogWriter.WriteInfo(SolTr.Translate(String.Format("Checking values for cultures '{0}' and '{1}'", from, to)));

                if (classFilter)
                    anImport.LogWriter.WriteInfo(SolTr.Translate("Checking values for all translatable classes"));
                else
                    anImport.LogWriter.WriteInfo(SolTr.Translate(String.Format("Checking class '{0}' values", className)));

                for (int j = 0; j < classes.Count; j++)
                {
                    AlfaClass class2 = classes[j];
                    // Classes that are hidden, inaccessible, tableless, without auto-translatable
                    // properties, or listed in MMClassesForTranslations are skipped without
                    // logging.
                    if (!class2.EnableInstanceTranslation || AlfaTranslationManager.MMClassesForTranslations.Contains(class2.Name) ||
                            class2.Visibility == Visibility.Hidden || class2.Accessibility == AlfaAccessibility.None ||
                        !class2.HasTable || !class2.HasAutoTranslatableProperties)
                        continue;
                    // Computed once per class and shared by both passes.
                    AlfaPropertyArray autoProperties = class2.GetAutoTranslatableProperties();

                    string error = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the class:\t'{1}'.");
                    string message = SolTr.Translate("Data translations with new texts have been updated for the class:\t'{0}'.");

                    try
                    {
                            anImport.LogWriter.WriteInfo(String.Format(message, class2.Name));
                            // The pass for new texts runs before the pass for existing texts, and
                            // both receive the same properties, culture list and default culture.
                            UpdatePropertyTranslationsAutomated(class2, anImport, autoProperties, an_Cultures, iDefaultCultureId, null, false, 0);
                    }
                    catch (Exception e)
                    {
                        // Any failure ends the loop over the remaining classes, and the finally
                        // block still closes the connection.
                        throw e;
                    }

                    error = SolTr.Translate("An error has occurred updating automated data translations:\t'{0}'\tfor the class:\t'{1}'.");
                    message = SolTr.Translate("Data translations with existing texts have been updated for the class:\t'{0}'.");

                    try
                    {
                            anImport.LogWriter.WriteInfo(String.Format(message, class2.Name));
                            UpdateAllPropertyTranslations(class2, anImport, autoProperties, an_Cultures, iDefaultCultureId, null, false, 0, 0);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                } //End of for classes

            }
            finally
            {
                // Setting the field to null afterwards marks the connection as gone for other
                // members that read instCountDB.
                if (instCountDB != null)
                {
                    instCountDB.Close();
                    instCountDB = null;
                }
            }
        }


        /// <summary>
        /// Returns every failure message joined by CRLF, or an empty string when all updates
        /// succeed. tmpTable must have a REFSTR column and a column named by newTranslationField.
        /// </summary>
        private String UpdateAutomatedTextOfInstanceProperty(AlfaModelSource ms, string tmpTable, string newTranslationField)
        {
            string returnStr = "";

            // Yields each distinct class, property, culture and rich-text combination that has
            // rows in tmpTable. Ordering by class id lets the class lookup below run once per
            // class.
            string str = "SELECT T.A_CLASS_ID, T.PROP_NAME, T.CULTURE, T.IS_RICH_TEXT " +
                         "FROM " + tmpTable + " A, " + AlfaTranslationManager.AUTO_TRANS_TABLE + " T ";
            str = str + " WHERE T.A_TR_REF = A.REFSTR ";
            str = str + " GROUP BY T.A_CLASS_ID, T.PROP_NAME, T.CULTURE, T.IS_RICH_TEXT ";
            str = str + " ORDER BY T.A_CLASS_ID, T.PROP_NAME, T.CULTURE, T.IS_RICH_TEXT ";


            int lastClassId = 0;
            AlfaClass class2 = null;
            AlfaDataSet pDs = ms.GetDataSetSql(str);
            for (int i = 0; i < pDs.Count; i++)
            {
                bool isRichText = pDs.GetBool(i, "IS_RICH_TEXT");
                int classId = pDs.GetInt(i, "A_CLASS_ID");

                // The lookup runs only when the class id changes; an ineligible class is stored as
                // null so all of its rows are skipped.
                if (lastClassId != classId)
                {
                    class2 = ms.FindClassById(classId);
                    lastClassId = classId;
                    if (class2 == null || AlfaTranslationManager.MMClassesForTranslations.Contains(class2.Name) || !class2.EnableInstanceTranslation ||
                        class2.Visibility == Visibility.Hidden || class2.Accessibility == AlfaAccessibility.None ||
                        !class2.HasTable || !class2.HasAutoTranslatableProperties)
                        class2 = null;
                }

                if (class2 == null)
                    continue;

                string propName = pDs.GetString(i, "PROP_NAME");
                AlfaProperty prop = class2.GlobalProperties.Find(propName);
                if (prop == null)
                    continue;

                string sufix = "plain";
                if (isRichText)
                {
                    // Rich-text rows are dropped when the property has no effective rich text.
                    if (!class2.GetEffectiveHasRichText(prop))
                        continue;

                    sufix = "rich";
                }

                int culture1 = pDs.GetInt(i, "CULTURE");
                AlfaMMCulture culture = ms.MultiCultureManager.MMCultures.Find(culture1);
                if (culture == null)
                    continue;

                string toNewDbField = prop.TechName;
                // The target column is the property's TechName followed by a suffix derived from
                // the culture and the rich-text flag.
                string newDbField = AlfaTranslationManager.GetDBColNameSufix(ms.MultiCultureManager.DefaultOrConfigCultureCode, culture1, (sufix != "plain"));
                toNewDbField += newDbField;

                // Single quotes are doubled because the property name is embedded in SQL string
                // literals below.
                string sqlPropName = propName.Replace("'", "''");

                bool isrl = prop.Type == AlfaValueType.Reference;
                // For reference properties the value is cut with a start of 0. On SQL Server that
                // start makes a length of Size+1 return Size characters: for example, Size 50
                // gives a length of 51 and keeps 50 characters.
                int size = prop.Size + 1;
                String qry = " UPDATE " + class2.DBTableName + " \r\n";
                qry += " SET " + toNewDbField + " = ( \r\n";
                if (isrl)
                {
                    // TOP 1 here, and ROWNUM < 2 on other drivers, keep the scalar subquery to a
                    // single row when several temp rows match.
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        qry += "\t\t\t\t\t  SELECT TOP 1 SUBSTRING(A." + newTranslationField + ",0," + size + ") \r\n ";
                    else
                        qry += "\t\t\t\t\t  SELECT SUBSTR(A." + newTranslationField + ",0," + size + ") \r\n ";
                }
                else
                {
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        qry += "\t\t\t\t\t  SELECT TOP 1 A." + newTranslationField + " \r\n ";
                    else
                        qry += "\t\t\t\t\t  SELECT A." + newTranslationField + " \r\n ";
                }

                qry += "                FROM " + tmpTable + " A, " + AlfaTranslationManager.AUTO_TRANS_TABLE + " T \r\n";
                qry += "                WHERE " + class2.DBTableName + ".REFSTR = T.A_REF \r\n";
                qry += $"                AND T.CULTURE = {culture1} AND T.A_TR_REF = A.REFSTR AND T.A_CLASS_ID = {classId} AND T.PROP_NAME = '{sqlPropName}' ";
                // Plain rows match a rich-text flag that is null or 0, so rows written without the
                // flag are still treated as plain.
                if (sufix == "plain")
                    qry += " AND (T.IS_RICH_TEXT IS NULL OR T.IS_RICH_TEXT = 0)";
                else
                    qry += " AND T.IS_RICH_TEXT = 1 ";

                if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    qry += "                AND ROWNUM < 2 ";

                qry += " ) \r\n";

                // The EXISTS clause repeats the subquery conditions, so rows without a match keep
                // their current value instead of being set to NULL.
                qry += " WHERE EXISTS ( SELECT 1 FROM " + tmpTable + " A, " + AlfaTranslationManager.AUTO_TRANS_TABLE + " T \r\n";
                qry += "                WHERE " + class2.DBTableName + ".REFSTR = T.A_REF \r\n";
                qry += $"                AND T.CULTURE = {culture1} AND T.A_TR_REF = A.REFSTR AND T.A_CLASS_ID = {classId} AND T.PROP_NAME = '{sqlPropName}' ";
                if (sufix == "plain")
                    qry += " AND (T.IS_RICH_TEXT IS NULL OR T.IS_RICH_TEXT = 0)";
                else
                    qry += " AND T.IS_RICH_TEXT = 1 ";

                qry += " ) \r\n";


                try
                {
                    // Each combination runs as its own statement. A failure is appended to the
                    // result and the loop goes on with the next one.
                    ms.ExecuteNativeSqlDirect(qry);
                }
                catch (Exception e)
                {
                    string error = String.Format(SolTr.Translate("Instances of class {0}, property {1}, culture {2} could not be updated."),
                        class2.Name, prop.Name, culture1);
                    error += e.Message;

                    if (!string.IsNullOrEmpty(returnStr))
                        returnStr += "\r\n";
                    returnStr += error;
                }


            }

            return returnStr;
        }




        /// <summary>
        /// Drops any table of that name and recreates it empty. The column order is ORIGINAL,
        /// SOURCE, TRANSLATION, NEW_TRANSLATED, AUTOMATED_TRANSLATION, ACCESSIBILITY, HASHED_ID.
        /// </summary>
        private void CreateEmptyTmpTranslationTable(string tableName, AlfaDatabase db)
        {
            db.DeleteTableIfExists(tableName);

            AlfaDbTable tmpTable = new AlfaDbTable(tableName);
            // ORIGINAL, SOURCE, AUTOMATED_TRANSLATION and HASHED_ID are created with the last
            // constructor argument false, while TRANSLATION and NEW_TRANSLATED use true.
            AlfaDbColumn col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), AlfaDbColumnType.String, 2000, false);
            tmpTable.AddColumn(col1);
            col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), AlfaDbColumnType.String, 128, false);
            tmpTable.AddColumn(col1);
            col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString(), AlfaDbColumnType.String, 2000, true);
            tmpTable.AddColumn(col1);
            col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.NEW_TRANSLATED.ToString(), AlfaDbColumnType.String, 2000, true);
            tmpTable.AddColumn(col1);
            col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), AlfaDbColumnType.Bool, 32, false);
            tmpTable.AddColumn(col1);
            col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), AlfaDbColumnType.Double);
            tmpTable.AddColumn(col1);
            col1 = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString(), AlfaDbColumnType.String, 40, false);
            tmpTable.AddColumn(col1);

            db.CreateTable(tmpTable);
        }

        /// <summary>
        /// Copies aDS into tableName in one transaction on db. Fields are written by position
        /// rather than by name, so the writer's field order for tableName decides which column each
        /// value lands in.
        /// </summary>
        private void SaveAutoTranslationInTmp(AlfaDataSet aDS, string tableName, AlfaDatabase db)
        {
            AlfaStrArray errors = new AlfaStrArray();

            AlfaDbWriter writer = null;
            db.StartTransactionInternal();
            bool success = false;
            try
            {
                writer = db.CreateWriter(DbWriteOperation.Insert);
                writer.Open(tableName);
                Hashtable hash = new Hashtable();

                int nRecords = 0;
                int posIns = 5000;
                for (int i = 0; i < aDS.Count; i++)
                {
                    string original = aDS.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString());
                    string translated = aDS.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString());
                    bool automatedTr = aDS.GetBool(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());
                    // Both texts are cut to 2000 characters to fit the column sizes set when the
                    // table is created.
                    if (translated.Length > 2000)
                        translated = translated.Substring(0, 2000);
                    if (original.Length > 2000)
                        original = original.Substring(0, 2000);

                    string source = aDS.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString());
                    string accesibility = aDS.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                    var hashedId = aDS.GetString(i, AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString());

                    writer.AddRecord();
                    writer.PutStringField(0, original, false);
                    writer.PutStringField(2, source);
                    // An empty translation is stored as null rather than as an empty string.
                    if (String.IsNullOrEmpty(translated))
                        writer.PutStringField(1, null, false);
                    else
                        writer.PutStringField(1, translated, false);
                    writer.PutStringField(4, accesibility);
                    writer.PutBoolField(3, automatedTr);
                    writer.PutStringField(5, hashedId);


                    nRecords++;
                    // Rows are flushed every 5000 inserts, and the call after the loop sends the
                    // remainder. For example, 7000 rows go as 5000 and then 2000.
                    if (nRecords >= posIns)
                    {
                        writer.ApplyBulk();
                        nRecords = 0;
                    }
                }
                writer.ApplyBulk();

                success = true;
            }
            catch (Exception ex)
            {
                // The error only reaches the debug log. success stays false, so the transaction is
                // rolled back and the caller is not told.
                LogHelper.WriteDebug(LogSubjects.Import, ex.Message, ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                db.EndTransactionInternal(success);
            }
        }

        /// <summary>
        /// Writes through instCountDB instead of taking a database argument, so the connection must
        /// already be open, as it is during UpdateAllInstancesTranslations.
        /// </summary>
        private void SaveOriginalsTmp(AlfaDataSet aDS, string tableName, AlfaModelSource ms)
        {
            AlfaStrArray errors = new AlfaStrArray();

            var originalDb = instCountDB;
            AlfaDbWriter writer = null;
            originalDb.StartTransactionInternal();
            bool success = false;
            try
            {
                writer = originalDb.CreateWriter(DbWriteOperation.Insert);
                writer.Open(tableName);
                Hashtable hash = new Hashtable();

                int nRecords = 0;
                int posIns = 5000;


                for (int i = 0; i < aDS.Count; i++)
                {
                    // A failing row is logged and skipped, while the surrounding transaction
                    // continues with the next row.
                    try
                    {
                        string original = aDS.GetString(i, "ORIGINAL");
                        // Originals longer than 850 characters are skipped, not truncated.
                        if (original.Length > 850)
                            continue;
                        var source = aDS.GetString(i, "SOURCE");
                        var accesibility = aDS.GetString(i, "ACCESSIBILITY");

                        writer.AddRecord();
                        // Fields are looked up by column name here, so their order in the table
                        // does not matter.
                        writer.PutStringField(writer.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString()), original, false);
                        writer.PutStringField(writer.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString()), source);
                        writer.PutStringField(writer.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString()), accesibility);

                        writer.PutBoolField(writer.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString()), false);

                        // The id is Sha1Hash of the source, an underscore and the original. For
                        // example, source S and original x hash the text S_x.
                        var hashedId = AlfaDBTranslationManager.Sha1Hash(source + "_" + original);
                        writer.PutStringField(writer.GetFieldIndex(AlfaDBTranslationManager.DBVOCTABLE_COLS.HASHED_ID.ToString()), hashedId);

                        nRecords++;
                        if (nRecords >= posIns)
                        {
                            writer.ApplyBulk();
                            nRecords = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
                writer.ApplyBulk();

                success = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Import, ex.Message, ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                // Commits only if the final ApplyBulk finished; otherwise every row written in
                // this call is rolled back.
                originalDb.EndTransactionInternal(success);
            }
        }

#endregion
    }
    #endregion

}
