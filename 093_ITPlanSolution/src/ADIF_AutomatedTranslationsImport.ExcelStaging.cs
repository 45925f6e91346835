/*
 * Stages rows of a translation spreadsheet dataset in a temporary database table, checking each
 * row against the application model first. It also provides helpers that read an instance counter
 * and open a separate, audited database connection. SaveExcelDataInTmpTable drops and recreates
 * TMP_<suffix> with four indexes. It then inserts, inside one transaction, every row that passes
 * validation, and writes rejected rows to the supplied log. It writes through the instCountDB
 * field, so that connection must be open before the call. CreateInstanceIdConnection builds such a
 * connection from the model database's alias and records it in an audit table.
 */
using AlfaCore;
using QuanoLix;
using System;
using System.Data;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
    public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
    {
        #region protected variables


        #endregion

        #region public methods

        /// <summary>
        /// Expects the dataset's columns by position: 0 class name, 1 instance reference, 2
        /// property name, 4 target culture name, 6 translated text, 7 rich-text flag. Columns 3 and
        /// 5 are not read. sufTable names both the table and its indexes.
        /// </summary>
        public void SaveExcelDataInTmpTable(AlfaDataSet aDS, ADIF_LogWriter log, string sufTable)
        {
            // An empty dataset returns before the table is dropped, so an existing staging table
            // with this suffix is left untouched.
            if (aDS.Count == 0)
                return;

            AlfaCore.AlfaDatabase db = this.instCountDB;
            AlfaModelSource model = Cntx.ModelSource;
            string nameOfTableMaster = "TMP_" + sufTable;
            string indName = "IND_" + sufTable;

            // Dropping first lets repeated runs with the same suffix start from an empty table
            // with the current column layout.
            db.DeleteTableIfExists(nameOfTableMaster);

            string createTableString = "CREATE TABLE " + nameOfTableMaster + "(\r\n" +
                                        "INSTANCE_REFERENCE " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 20, false) + ", \r\n" +
                                        "CLASS_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 150, false) + ", \r\n" +
                                        "PROPERTY_NAME " + db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 150, false) + ",\r\n" +
                                        "CULTURE " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 4, false) + ",\r\n" +
                                        "TEXT " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 0, false) + ",\r\n" +
                                        "IS_RICH_TEXT " + db.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ")";

            db.ExecuteSql(createTableString);

            // Index names are IND_<suffix> plus the suffixes "", 1, 2 and 3, one per lookup
            // column. The table and indexes are created before the transaction starts.
            createTableString = "CREATE INDEX " + indName + " ON " + nameOfTableMaster + "(CLASS_NAME)";
            db.ExecuteSql(createTableString);

            createTableString = "CREATE INDEX " + indName + "1 ON " + nameOfTableMaster + "(INSTANCE_REFERENCE)";
            db.ExecuteSql(createTableString);

            createTableString = "CREATE INDEX " + indName + "2 ON " + nameOfTableMaster + "(CULTURE)";
            db.ExecuteSql(createTableString);

            createTableString = "CREATE INDEX " + indName + "3 ON " + nameOfTableMaster + "(PROPERTY_NAME)";
            db.ExecuteSql(createTableString);

            QuanoLix.AlfaStrArray classesNames = new QuanoLix.AlfaStrArray();

            AlfaCore.AlfaDbWriter dbw = null;
            db.StartTransactionInternal();
            bool isCommit = false;

            try
            {
                // One insert writer serves the whole loop and is closed in the finally block, even
                // if opening it fails.
                dbw = db.CreateWriter(DbWriteOperation.Insert);
                dbw.Open(nameOfTableMaster);

                // Rows are buffered by the writer and flushed every 5000. For example, 12,000
                // valid rows flush at 5,000 and 10,000, and the call after the loop writes the
                // last 2,000.
                int counter = 0; // used for the ApplyBulk
                int maxRowsPopulation = 5000; // used for the ApplyBulk

                for (int i = 0; i < aDS.Count; i++)
                {
                    try
                    {
                        string className = aDS.GetString(i, aDS.Columns[0]);
                        string instanceReference = aDS.GetString(i, aDS.Columns[1]);
                        string propertyName = aDS.GetString(i, aDS.Columns[2]);

                        // Only the culture name is read here. It is turned into an LCID because
                        // the CULTURE column is an integer.
                        string toCulture = aDS.GetString(i, aDS.Columns[4]);

                        int toCultureInt = 0;
                        try
                        {
                            // A name like "it-IT" yields 1040. An unknown or null name throws, and
                            // the empty catch leaves 0, which the mandatory-data check later
                            // rejects. An empty name resolves to the invariant culture, whose LCID
                            // is 127.
                            toCultureInt = CultureInfo.GetCultureInfo(toCulture).LCID;
                        }
                        catch (Exception)
                        {                               
                        }

                        string translation = aDS.GetString(i, aDS.Columns[6]);

                        // This identifier string is appended to every rejection message so the
                        // faulty spreadsheet row can be found.
                        string objectidentifier = "INSTANCE_REFERENCE: " + instanceReference + ", CLASS_NAME: " + className + ", PROPERTY_NAME: " + propertyName + ", TO_CULTURE_INT: " + toCultureInt.ToString() + ", TRANSLATION: " + translation;

                        bool isRichText = false;
                        // bool.TryParse accepts only "true" or "false" in any letter case, with
                        // surrounding spaces. Values such as "1" or "yes" cause the row to be
                        // skipped.
                        if (!bool.TryParse(aDS.GetString(i, aDS.Columns[7]), out isRichText))
                        {
                            log.WriteError(SolTr.Translate("Cannot parse 'Is Rich Text' value") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        #region Class check

                        // The model checks in this block run only for a class name not already in
                        // classesNames. A missing class or property, or a property that is not
                        // auto-translatable on a class without instance translation, rejects the
                        // row.
                        if (!classesNames.Contains(className))
                        {
                            classesNames.Add(classesNames);

                            AlfaCore.AlfaClass cl = model.FindClassByName(className);
                            if (cl == null)
                            {
                                log.WriteError(SolTr.Translate("Class not valid") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                                continue;
                            }

                            AlfaProperty pr = cl.GetProperty(propertyName);

                            if (pr == null)
                            {
                                log.WriteError(SolTr.Translate("Property not valid") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                                continue;
                            }

                            if ((!pr.IsAutoTranslatable) || (!cl.EnableInstanceTranslation))
                            {
                                log.WriteError(SolTr.Translate("Property not valid") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                                continue;
                            }
                        }

                        #endregion

                        #region validate Reference

                        AlfaReference instanceReferenceAlfaReference = AlfaReference.Empty;

                        try
                        {
                            // The reference string must parse as an AlfaReference. An empty
                            // reference can therefore be rejected here as "Reference not valid"
                            // before the mandatory-data check below is reached.
                            instanceReferenceAlfaReference = new AlfaReference(instanceReference);
                        }
                        catch (Exception)
                        {
                            log.WriteError(SolTr.Translate("Reference not valid") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        #endregion

                        if ((String.IsNullOrEmpty(instanceReference)) || (String.IsNullOrEmpty(className)) || (String.IsNullOrEmpty(propertyName)) || (toCultureInt == 0))
                        {
                            log.WriteError(SolTr.Translate("Mandatory object data not found") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        // The class is resolved again from the reference's ClassId, which need not
                        // be the class named in column 0. The property is then searched in that
                        // class's GlobalProperties.
                        AlfaClass classByReference = model.FindClassById(instanceReferenceAlfaReference.ClassId);
                        if (classByReference == null)
                        {
                            log.WriteError(SolTr.Translate("Class not valid") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        AlfaProperty ap = classByReference.GlobalProperties.Find(propertyName);
                        if (ap == null)
                        {
                            log.WriteError(SolTr.Translate("Property not valid") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        // Only String or Text properties can receive a translation. Any other
                        // value type rejects the row.
                        if ((ap.Type != AlfaValueType.String) && (ap.Type != AlfaValueType.Text))
                        {
                            log.WriteError(SolTr.Translate("Property type must be string or text") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        // Text made only of whitespace counts as empty. Text that passes is stored
                        // untrimmed.
                        if (String.IsNullOrEmpty(translation.Trim()))
                        {
                            log.WriteError(SolTr.Translate("Text cannot be empty") + ". " + SolTr.Translate("This record will not be updated") + ": \r\n" + objectidentifier);
                            continue;
                        }

                        #region Insert in tmp table

                        dbw.AddRecord();

                        // Fields are located by column name, so their order here does not depend
                        // on the CREATE TABLE order.
                        dbw.PutStringField(dbw.GetFieldIndex("INSTANCE_REFERENCE"), instanceReference, false);
                        dbw.PutStringField(dbw.GetFieldIndex("CLASS_NAME"), className, false);
                        dbw.PutStringField(dbw.GetFieldIndex("PROPERTY_NAME"), propertyName, false);
                        dbw.PutIntField(dbw.GetFieldIndex("CULTURE"), toCultureInt);
                        dbw.PutStringField(dbw.GetFieldIndex("TEXT"), translation);
                        dbw.PutBoolField(dbw.GetFieldIndex("IS_RICH_TEXT"), isRichText);

                        counter++;

                        if (counter >= maxRowsPopulation)
                        {
                            dbw.ApplyBulk();
                            counter = 0;
                        }

                        #endregion

                    }
                    catch (Exception ex)
                    {
                        // An unexpected error on one row is logged at debug level and the loop
                        // moves on to the next row. Rows already added stay in the batch.
                        LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex, false);
                    }
                }

                // Writes the rows left over since the last 5000-row flush, possibly none.
                dbw.ApplyBulk();

                // isCommit becomes true only once the loop and the final flush finish without an
                // exception escaping.
                isCommit = true;
            }
            catch (Exception ex)
            {
                // Writer creation, opening, or a flush can throw here. The exception is logged and
                // isCommit stays false.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex, false);
            }
            finally
            {
                if (dbw != null)
                    dbw.Close();

                // The transaction is always ended, and the flag decides whether it commits. The
                // method never rethrows, so callers cannot tell a rolled-back load from a
                // committed one.
                db.EndTransactionInternal(isCommit);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// tableName is looked up as a model class name. The result is that class's INSTCOUNTER
        /// value from ALFAINSTID, or 0 when no row is found.
        /// </summary>
        private int GetMaxRowNumber(string tableName)
        {
            int recordcount = 0;

            try
            {
                // If the class is not found, cl is null and the next line throws. Control then
                // passes to the catch block's fallback query.
                AlfaClass cl = Cntx.ModelSource.FindClassByName(tableName);
                string strSql = "SELECT INSTCOUNTER FROM ALFAINSTID WHERE CLASSID = " + cl.Id.ToString();
                AlfaDataSet rs = Cntx.ModelSource.GetDataSetSql(strSql);
                if ((rs != null) && (rs.Count > 0))
                {
                    recordcount = rs.GetInt(0, "INSTCOUNTER");
                }
            }
            catch (System.Exception)
            {
                // The fallback counts all rows of ALFA_INSTANCE_VOCABULARY, whatever the requested
                // table, and also yields 0 when no row comes back.
                string strSql = "SELECT COUNT(1) AS NUM FROM ALFA_INSTANCE_VOCABULARY";
                AlfaDataSet rs = Cntx.ModelSource.GetDataSetSql(strSql);
                if ((rs != null) && (rs.Count > 0))
                {
                    recordcount = rs.GetInt(0, "NUM");
                }
            }

            return recordcount;
        }

        /// <summary>
        /// The new database object uses the same driver, subtype, access and alias as the model's
        /// database, but has its own connection. The caller receives it already open.
        /// </summary>
        private AlfaDatabase CreateInstanceIdConnection()
        {
            // The application unique ID is passed to CreateDatabaseObject and is obtained from the
            // dependency injection container. GetRequiredService throws if no such service is
            // registered.
            var appUniqueIDProvider = Cntx.ModelSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>();
            string applicationUniqueID = appUniqueIDProvider.ApplicationUniqueID;

            AlfaCore.AlfaDatabase instCountDB = AlfaCore.AlfaDatabase.CreateDatabaseObject(Cntx.ModelSource.DB.Alias.DatabaseDriver, Cntx.ModelSource.DB.Alias.DatabaseDriverSubtype, Cntx.ModelSource.DB.Alias.DatabaseAccess, null, applicationUniqueID);
            instCountDB.Alias = Cntx.ModelSource.DB.Alias;
            instCountDB.OpenBriritorConnection(false);

            // The audit row is written only when the opened connection reports an id.
            string uniqueID = instCountDB.Id;
            if (uniqueID != "")
            {
                // inserisce/aggiorna connessione nella tabella di auditing
                string tbName = "ALFA_USER_AUDIT";
                string username = Cntx.ModelSource.User.Name;
                // An empty user name is replaced so the audit row always has a value.
                if (String.IsNullOrEmpty(username)) username = "BRIRITOR";
                int rpcount = instCountDB.ReopenCount;
                // A new GUID is generated for the ALFA_TR column on every call, so each connection
                // gets a fresh transaction marker.
                string trNum = QuanoLix.AlfaGuid.New();
                string strSql = "";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    // SQL Server needs each quote doubled once, and the user name is inserted as a
                    // Unicode N'' literal.
                    string sqlUsername = username.Replace("'", "''");
                    // The batch does nothing when the audit table does not exist. Otherwise it
                    // updates or inserts the row keyed by the connection's database-side
                    // identifier, argument 6. Argument 1 is not used in this template.
                    strSql = "IF OBJECT_ID('{0}', 'U') IS NOT NULL begin IF EXISTS (SELECT * FROM {0} WHERE ALFA_WSID = {6} )\r\nBEGIN UPDATE {0} SET ALFA_TR = '{2}', ALFA_USER = '{3}', RP_COUNT = {5} WHERE ALFA_WSID = {6} END\r\nELSE INSERT INTO {0} (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) VALUES ({6},N'{3}','{2}',{4},{5}) end;";
                    strSql = String.Format(strSql, tbName, uniqueID, trNum, sqlUsername, AlfaSql.GetDateTimeSql(DateTime.Now, Cntx.ModelSource.Alias.DatabaseDriver), rpcount, instCountDB.UniqueConnectionIdentifierInDatabase);
                }
                else
                {
                    // Each quote is doubled twice because the name sits inside a string literal
                    // that is itself inside the EXECUTE IMMEDIATE string literal.
                    string sqlUsername = username.Replace("'", "''''");
                    // MERGE updates or inserts the row keyed by the connection id, argument 1. The
                    // handler ignores Oracle error -942, table or view does not exist, and
                    // re-raises every other error.
                    strSql = "BEGIN EXECUTE IMMEDIATE 'MERGE INTO {0} A1 USING (SELECT 1 FROM DUAL) ON (A1.ALFA_WSID = ''{1}'')\nWHEN MATCHED THEN UPDATE SET ALFA_TR = ''{2}'', ALFA_USER = ''{3}'', RP_COUNT = {5} WHERE ALFA_WSID = ''{1}''\nWHEN NOT MATCHED THEN INSERT (ALFA_WSID, ALFA_USER, ALFA_TR, CREATION_DATE, RP_COUNT) VALUES (''{1}'',''{3}'',''{2}'','{4}',{5})'; EXCEPTION WHEN OTHERS THEN    IF SQLCODE != -942 THEN       RAISE;    END IF; END;";
                    strSql = String.Format(strSql, tbName, uniqueID, trNum, sqlUsername, AlfaSql.GetDateTimeSql(DateTime.Now, Cntx.ModelSource.Alias.DatabaseDriver), rpcount);
                }

                // The statement runs on the new connection itself, so the audit row is written
                // through the connection it describes.
                instCountDB.ExecuteSql(strSql);
            }

            return instCountDB;
        }

        #endregion
    }
}
