/*
 * Imports reviewed automated translations from a single Excel sheet and writes them back into the
 * instance vocabulary and into the translation columns of each affected class table. The sheet may
 * be given directly, inside a zip, or as the only file in the import's temp directory. The sheet
 * is copied into a temporary table and joined with ALFA_INSTANCE_VOC_AUTO and
 * ALFA_INSTANCE_VOCABULARY through a chain of session-named temporary tables: originals,
 * translations, their union, and pending events. Each statement is built per database driver: SQL
 * Server uses SELECT INTO and TOP, other drivers use CREATE TABLE AS and ROWNUM, and Oracle also
 * removes duplicate rows by comparing TEXT with DBMS_LOB.COMPARE. The steps must run in the
 * written order, because later queries read temporary tables and ALFA_INSTANCE_VOC_AUTO rows that
 * earlier steps produce and the last steps delete.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using System.IO;
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using AlfaCore.Events;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ADIF_ImportHandler")]
    public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
    {
        /// <summary>
        /// Passed as the commit flag to each ExecuteNativeSqlDirect call that changes the
        /// vocabulary, the automated-translation table or a class table.
        /// </summary>
        bool bCommit;
        bool bSO_EnableTrToPrimary;
        /// <summary>
        /// Separate connection opened for Excel input; it runs the DDL and the statements on the
        /// temporary tables, and the finally block drops those tables through it, closes it and
        /// sets the field back to null.
        /// </summary>
        protected AlfaDatabase instCountDB;
        string tmp_table = "ALFA_INSTANCE_VOC_AUTO_TMP";
        AlfaTranslationManager aMgr;

        public ADIF_AutomatedTranslationsImport()
        { }


        /// <summary>
        /// Runs as the OnProcess handler of ADIF_ImportHandler; only .xls or .xlsx content, given
        /// directly or inside a zip, is processed, and any other extension ends the method with
        /// nothing but cleanup.
        /// </summary>
        [AlfaMethod("ADIF_ImportHandler", "OnProcess")]
        public void ImportValidateAutomatedInstanceTranslations(ADIF_Import anImport, ADIF_ImportEntry anEntry)
        {

            // True while the extraction folder is one this method creates and must delete; it
            // turns false when the import's own TempDir is used.
            bool bExDeleteExTempDir = true;
            string sExtractFilesDir = "";
            string sExcelTmpTable = "";
            string sEventsTemp = "";
            string sTrTemp1 = "";
            string sTrTemp2 = "";
            string sAllTrTemp = "";
            // Five hex characters of a fresh GUID make the three translation temp table names
            // distinct per run, e.g. TMP_ADIF_ORIGINAL followed by five characters; the same names
            // are dropped before use and again in the finally block.
            string session_part = AlfaGuid.New().Replace("-", "").Substring(0, 5);
            sTrTemp1 = "TMP_ADIF_ORIGINAL" + session_part;
            sTrTemp2 = "TMP_ADIF_TRANSLATION" + session_part;
            sAllTrTemp = "TMP_ADIF_ALLTRANS" + session_part;
            try
            {
                // An explicit ImportFile argument wins over the debug zip and the temp directory.
                String sImportFile = anImport.Arguments.UserArgs["ImportFile"];
                String sImportZipFile = "";

                // Reading the debug zip path may throw; any exception just means there is no debug
                // zip.
                try
                {
                    sImportZipFile = anImport.DebugImportZipFile;
                }
                catch (Exception ex)
                {
                    sImportZipFile = "";
                }

                // With no named file, the file placed in the import's temp directory is used; any
                // exception inside this block leaves the zip name empty, and the check below then
                // reports that no file name is defined.
                if (String.IsNullOrEmpty(sImportFile) && String.IsNullOrEmpty(sImportZipFile) &&
                    !String.IsNullOrEmpty(anImport.TempDir))
                {
                    try
                    {
                        string[] attachedFiles = Directory.GetFiles(anImport.TempDir);
                        if (attachedFiles.Length > 1)
                        {
                            throw new AlfaException(SolTr.Translate("Only 1 import file is allowed"));
                        }
                        sImportZipFile = attachedFiles[0];
                    }
                    catch (Exception ex)
                    {
                        sImportZipFile = "";
                    }
                }

                // Without any file name the step stops, and the outer catch writes the message to
                // the import log.
                if (String.IsNullOrEmpty(sImportFile) && String.IsNullOrEmpty(sImportZipFile))
                {
                    throw new AlfaException(SolTr.Translate("Import file name is not defined"));
                }

                // Both FileInfo objects start on the same path; finfoExFile is replaced by the
                // extracted file for a zip, while fiEx keeps the archive's folder and extension.
                String sExFileName = sImportFile;
                if (String.IsNullOrEmpty(sExFileName))
                {
                    sExFileName = sImportZipFile;
                }
                FileInfo fiEx = new FileInfo(sExFileName);
                FileInfo finfoExFile = new FileInfo(sExFileName);

                // By default files are extracted into a new GUID-named folder next to the input
                // file, which the finally block deletes.
                sExtractFilesDir = Path.Combine(fiEx.DirectoryName, AlfaGuid.New());

                // When the import already has a TempDir, that folder is used as it is: nothing is
                // extracted into it and it is not deleted afterwards.
                if (!String.IsNullOrEmpty(anImport.TempDir))
                {
                    sExtractFilesDir = anImport.TempDir;
                    bExDeleteExTempDir = false;
                }

                // The upper-cased comparison makes the check case-insensitive, so .zip and .Zip
                // are both treated as archives.
                if (fiEx.Extension.ToUpper() == ".ZIP")
                {
                    if (bExDeleteExTempDir)
                    {
                        QuanoLix.ZipUtils.ExtractZipFile(sExFileName, sExtractFilesDir, true, "");
                    }

                    // Whether freshly extracted or the import's TempDir, the folder must hold
                    // exactly one file, which becomes the file to read.
                    string[] attachedFiles = Directory.GetFiles(sExtractFilesDir);
                    if (attachedFiles == null || attachedFiles.Length != 1)
                    {
                        throw new AlfaException(SolTr.Translate("Only 1 import file is allowed"));
                    }

                    finfoExFile = new FileInfo(attachedFiles[0]);
                }

                // Extension of the file actually read, which is the extracted one when the input
                // is a zip.
                string fileExtUpper = finfoExFile.Extension.ToUpper();

                // Only Excel files are processed; for any other extension the try block ends here
                // and only cleanup runs.
                if (fileExtUpper == ".XLS" || fileExtUpper == ".XLSX")
                {
                    // Row 1 of the sheet holds the column headers; the later SQL reads
                    // INSTANCE_REFERENCE, CULTURE, PROPERTY_NAME, TEXT and IS_RICH_TEXT from the
                    // copied table.
                    AlfaDataSet ds = new AlfaDataSetExcelReader(AlfaRunTimeEnv.ModelSource,
                            finfoExFile.FullName) { ColHeaderRow = 1 }.ReadXls();
                    // The base culture selects the column names GetDBColName returns and which
                    // VOC_AUTO rows count as base-culture rows; a value of 127 is replaced with
                    // 1033 before use.
                    int base_culture = Int32.Parse(anImport.Database.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture.ToString());
                    if (base_culture == 127)
                    {
                        base_culture = 1033;
                    }
                    // pod is a comma-wrapped list of the base culture plus each culture flagged
                    // IsInstTrans, e.g. base 1033 with flagged 1031 and 1036 gives
                    // ",1033,1031,1036,"; the surrounding commas make the later Contains test
                    // match whole numbers only, so 103 cannot match inside 1033.
                    String pod = "," + base_culture.ToString() + ",";
                    for (int culI = 0; culI < anImport.Database.ModelSource.MultiCultureManager.MMCultures.Count; culI++)
                    {
                        if (anImport.Database.ModelSource.MultiCultureManager.MMCultures[culI].IsInstTrans)
                        {
                            pod += anImport.Database.ModelSource.MultiCultureManager.MMCultures[culI].BaseCulture.ToString() + ",";
                        }
                    }
                    // Opened only for Excel input, so for other files the finally block skips the
                    // table cleanup.
                    instCountDB = CreateInstanceIdConnection();
                    // SaveExcelDataInTmpTable receives 25 hex characters of a GUID, and the
                    // queries below refer to the resulting table as TMP_ followed by those
                    // characters.
                    String excel_temp = AlfaGuid.New().Replace("-", "").Substring(0, 25);
                    SaveExcelDataInTmpTable(ds, anImport.LogWriter, excel_temp);
                    sExcelTmpTable = "TMP_" + excel_temp;
                    sEventsTemp = "TMP_" + AlfaGuid.New().Replace("-", "").Substring(0, 25);
                    // Dropping any table with these names first lets the CREATE TABLE AS and
                    // SELECT INTO statements below create them anew.
                    instCountDB.DeleteTableIfExists(sTrTemp1);
                    instCountDB.DeleteTableIfExists(sTrTemp2);
                    instCountDB.DeleteTableIfExists(sAllTrTemp);
                    instCountDB.DeleteTableIfExists(sEventsTemp);
                    string sql = "";
                    // Creates an empty events table with five columns taken from
                    // ALFA_INSTANCE_VOC_AUTO: SQL Server uses SELECT TOP 0 with INTO, and other
                    // drivers use CREATE TABLE AS with ROWNUM < 1, so no rows are copied in either
                    // case.
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        sql += "CREATE TABLE " + sEventsTemp + " AS SELECT ";
                    else
                        sql += "SELECT TOP 0 ";
                    sql += " REFSTR, A_REF, CULTURE, PROP_NAME, UIDATACULTURE ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += " INTO " + sEventsTemp + "\t ";
                    sql += " 	FROM ALFA_INSTANCE_VOC_AUTO";
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    {
                        sql += " WHERE ROWNUM < 1 ";
                    }
                    instCountDB.ExecuteSql(sql);

                    // sTrTemp1 collects the original text per vocabulary entry: a sheet row
                    // matches its VOC_AUTO entry by instance, culture and property, and that entry
                    // matches the vocabulary row whose FROM_CULTURE equals the entry's culture.
                    sql = "";
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                    {
                        sql += " SELECT A.REFSTR, C.TEXT, C.IS_RICH_TEXT ";
                        sql += " INTO " + sTrTemp1 + "\t ";
                        sql += " 	FROM ALFA_INSTANCE_VOCABULARY A, ALFA_INSTANCE_VOC_AUTO B, " + sExcelTmpTable + " C  ";
                        sql += " WHERE A.REFSTR = B.A_TR_REF ";
                        sql += " 	AND C.INSTANCE_REFERENCE = B.A_REF ";
                        sql += " 	AND B.CULTURE = C.CULTURE ";
                        sql += " AND B.PROP_NAME = C.PROPERTY_NAME ";
                        sql += " AND A.FROM_CULTURE = B.CULTURE ";
                        sql += " GROUP BY A.REFSTR, C.TEXT, C.IS_RICH_TEXT ";
                    }
                    else  //Oracle driver                                        
                    {
                        // On Oracle the table is created without GROUP BY, with a null
                        // IS_RICH_TEXT stored as 0, and duplicates are removed by the following
                        // DELETE instead.
                        sql += "CREATE TABLE " + sTrTemp1 + " AS ";
                        sql += " SELECT A.REFSTR, C.TEXT, NVL(C.IS_RICH_TEXT,0) AS IS_RICH_TEXT  ";
                        sql += " 	FROM ALFA_INSTANCE_VOCABULARY A, ALFA_INSTANCE_VOC_AUTO B, " + sExcelTmpTable + " C  ";
                        sql += " WHERE A.REFSTR = B.A_TR_REF ";
                        sql += " 	AND C.INSTANCE_REFERENCE = B.A_REF ";
                        sql += " 	AND B.CULTURE = C.CULTURE ";
                        sql += " AND B.PROP_NAME = C.PROPERTY_NAME ";
                        sql += " AND A.FROM_CULTURE = B.CULTURE ";
                        instCountDB.ExecuteSql(sql);

                        sql = "";
                        // Among rows with equal REFSTR, IS_RICH_TEXT and TEXT (compared with
                        // DBMS_LOB.COMPARE), all but the one with the lowest ROWID are deleted;
                        // the shared ExecuteSql after the branch runs this DELETE on Oracle and
                        // the SELECT INTO on other drivers.
                        sql += " DELETE FROM " + sTrTemp1 + " A ";
                        sql += " WHERE EXISTS ( ";
                        sql += " SELECT 1 FROM " + sTrTemp1 + " B ";
                        sql += " WHERE DBMS_LOB.COMPARE(A.TEXT, B.TEXT) = 0 ";
                        sql += " AND A.REFSTR = B.REFSTR ";
                        sql += " AND A.IS_RICH_TEXT = B.IS_RICH_TEXT ";
                        sql += " AND A.ROWID > B.ROWID";
                        sql += " )";
                    }
                    instCountDB.ExecuteSql(sql);

                    //write the original text
                    sql = " UPDATE ALFA_INSTANCE_VOCABULARY SET AUTOMATED_TRANSLATION = 0, ORIGINAL = (SELECT ";
                    // Each vocabulary row listed in sTrTemp1 gets ORIGINAL from it and
                    // AUTOMATED_TRANSLATION cleared to 0; when one REFSTR has several texts, TOP 1
                    // or ROWNUM < 2 takes one of them.
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += " TOP 1 ";
                    sql += " TEXT FROM " + sTrTemp1 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR ";
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    {
                        sql += " AND ROWNUM < 2 ";
                    }
                    sql += " ) ";
                    sql += "	WHERE EXISTS (SELECT 1 FROM " + sTrTemp1 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR) ";
                    anImport.Database.ModelSource.ExecuteNativeSqlDirect(sql, bCommit);

                    // sTrTemp2 holds the translated text, using the same joins as sTrTemp1 but
                    // against TO_CULTURE, and the sheet's IS_RICH_TEXT must equal the entry's.
                    sql = "";
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        sql += "CREATE TABLE " + sTrTemp2 + " AS ";
                    sql += "SELECT A.REFSTR, C.TEXT, C.IS_RICH_TEXT ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += "		INTO " + sTrTemp2 + "     ";
                    sql += "		FROM ALFA_INSTANCE_VOCABULARY A, ALFA_INSTANCE_VOC_AUTO B, " + sExcelTmpTable + " C ";
                    sql += "		WHERE A.REFSTR = B.A_TR_REF  ";
                    sql += "		AND C.INSTANCE_REFERENCE = B.A_REF   ";
                    sql += "		AND B.CULTURE = C.CULTURE    ";
                    sql += "		AND B.PROP_NAME = C.PROPERTY_NAME  ";
                    sql += "		AND A.TO_CULTURE = B.CULTURE AND C.IS_RICH_TEXT = B.IS_RICH_TEXT ";
                    // Non-Oracle drivers deduplicate with GROUP BY; Oracle creates the table at
                    // once and then deletes duplicates with the same lowest-ROWID rule as above.
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                        sql += "		GROUP BY A.REFSTR, C.TEXT, C.IS_RICH_TEXT   ";
                    else
                    {
                        instCountDB.ExecuteSql(sql);

                        sql = "";
                        sql += " DELETE FROM " + sTrTemp2 + " A ";
                        sql += " WHERE EXISTS ( ";
                        sql += " SELECT 1 FROM " + sTrTemp2 + " B ";
                        sql += " WHERE DBMS_LOB.COMPARE(A.TEXT, B.TEXT) = 0 ";
                        sql += " AND A.REFSTR = B.REFSTR ";
                        sql += " AND A.IS_RICH_TEXT = B.IS_RICH_TEXT ";
                        sql += " AND A.ROWID > B.ROWID";
                        sql += " )";
                    }
                    instCountDB.ExecuteSql(sql);

                    // Copies one translated text into TRANSLATION for each vocabulary row listed
                    // in sTrTemp2 and clears AUTOMATED_TRANSLATION.
                    sql = "		UPDATE ALFA_INSTANCE_VOCABULARY SET AUTOMATED_TRANSLATION = 0, TRANSLATION = (SELECT ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += " TOP 1 ";
                    sql += " TEXT FROM " + sTrTemp2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR";
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    {
                        sql += " AND ROWNUM < 2";
                    }
                    sql += " )";
                    sql += "		WHERE EXISTS (SELECT 1 FROM " + sTrTemp2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR)";
                    anImport.Database.ModelSource.ExecuteNativeSqlDirect(sql, bCommit);

                    // COMPUTED_TRANSLATION is rebuilt from the text just written: SUBSTRING or
                    // SUBSTR with start 0 and length 400, with '[' replaced by '%' on SQL Server
                    // or '_' replaced by '%' elsewhere, and LAST_UPDATE set to the server time.
                    sql = "		UPDATE ALFA_INSTANCE_VOCABULARY SET COMPUTED_TRANSLATION = ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += " REPLACE(SUBSTRING(TRANSLATION,0,400),'[','%'), LAST_UPDATE = GETDATE() ";
                    else
                        sql += " REPLACE(SUBSTR(TRANSLATION,0,400),'_','%'), LAST_UPDATE = SYSDATE ";
                    sql += "		WHERE EXISTS (SELECT 1 FROM " + sTrTemp2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR)";
                    anImport.Database.ModelSource.ExecuteNativeSqlDirect(sql, bCommit);

                    // Only rows that received a new original, those listed in sTrTemp1, have
                    // COMPUTED_ORIGINAL rebuilt the same way.
                    sql = "		UPDATE ALFA_INSTANCE_VOCABULARY SET COMPUTED_ORIGINAL = ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += " REPLACE(SUBSTRING(ORIGINAL,0,400),'[','%'), LAST_UPDATE = GETDATE()  ";
                    else
                        sql += " REPLACE(SUBSTR(ORIGINAL,0,400),'_','%'), LAST_UPDATE = SYSDATE ";
                    sql += "		WHERE EXISTS (SELECT 1 FROM " + sTrTemp1 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR)";
                    anImport.Database.ModelSource.ExecuteNativeSqlDirect(sql, bCommit);

                    // sAllTrTemp merges translated and original texts into rows per VOC_AUTO
                    // entry. Each row carries the instance, class id, culture, property, text,
                    // REFSTR, UI data culture and rich-text flag, and these rows drive the
                    // class-table updates and the events.
                    sql = "";
                    if (anImport.Database.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        sql += "CREATE TABLE " + sAllTrTemp + " AS ";
                    sql += "SELECT TMP.* ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        sql += "		INTO " + sAllTrTemp + "   ";
                    sql += "FROM ( ";
                    sql += "SELECT A.A_REF AS INSTANCE_REFERENCE, A.A_CLASS_ID, A.CULTURE, A.PROP_NAME AS PROPERTY_NAME, B.TEXT, A.REFSTR, A.UIDATACULTURE, B.IS_RICH_TEXT ";
                    sql += "FROM ALFA_INSTANCE_VOC_AUTO A, " + sTrTemp2 + " B";
                    sql += " WHERE A.A_TR_REF = B.REFSTR";
                    // UNION removes duplicates on non-Oracle drivers; Oracle uses UNION ALL and
                    // then deletes duplicates that match on text and every key column, with a null
                    // IS_RICH_TEXT treated as 0.
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    {
                        sql += " UNION ALL  ";
                    }
                    else
                    {
                        sql += " UNION ";
                    }
                    sql += "SELECT A.A_REF, A.A_CLASS_ID, A.CULTURE, A.PROP_NAME, B.TEXT, A.REFSTR, A.UIDATACULTURE , B.IS_RICH_TEXT ";
                    sql += "FROM ALFA_INSTANCE_VOC_AUTO A, " + sTrTemp1 + " B";
                    sql += " WHERE A.A_TR_REF = B.REFSTR";
                    sql += " ) TMP ";
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    {
                        instCountDB.ExecuteSql(sql);

                        sql = "";
                        sql += " DELETE FROM " + sAllTrTemp + " A ";
                        sql += " WHERE EXISTS ( ";
                        sql += " SELECT 1 FROM " + sAllTrTemp + " B ";
                        sql += " WHERE DBMS_LOB.COMPARE(A.TEXT, B.TEXT) = 0 ";
                        sql += " AND A.REFSTR = B.REFSTR ";
                        sql += " AND NVL(A.IS_RICH_TEXT,0) = NVL(B.IS_RICH_TEXT,0) ";
                        sql += " AND A.UIDATACULTURE = B.UIDATACULTURE ";
                        sql += " AND A.PROPERTY_NAME = B.PROPERTY_NAME ";
                        sql += " AND A.CULTURE = B.CULTURE ";
                        sql += " AND A.INSTANCE_REFERENCE = B.INSTANCE_REFERENCE ";
                        sql += " AND A.ROWID > B.ROWID";
                        sql += " )";
                    }
                    // Runs the SELECT INTO or CREATE TABLE AS on non-Oracle drivers, or the Oracle
                    // DELETE.
                    instCountDB.ExecuteSql(sql);
                    // The four indexes cover the columns filtered by the per-class, per-property
                    // and per-culture queries and the correlated updates below.
                    sql = " CREATE INDEX " + sAllTrTemp + "0 ON " + sAllTrTemp + " (INSTANCE_REFERENCE)";
                    instCountDB.ExecuteSql(sql);
                    sql = " CREATE INDEX " + sAllTrTemp + "1 ON " + sAllTrTemp + " (A_CLASS_ID)";
                    instCountDB.ExecuteSql(sql);
                    sql = " CREATE INDEX " + sAllTrTemp + "2 ON " + sAllTrTemp + " (CULTURE)";
                    instCountDB.ExecuteSql(sql);
                    sql = " CREATE INDEX " + sAllTrTemp + "3 ON " + sAllTrTemp + " (PROPERTY_NAME)";
                    instCountDB.ExecuteSql(sql);


                    // Walks each distinct class, then each property and rich-text flag within it,
                    // then each culture, and issues one UPDATE per combination.
                    sql = " SELECT A_CLASS_ID FROM " + sAllTrTemp + " GROUP BY A_CLASS_ID ";
                    AlfaDataSet dsClass = Cntx.ModelSource.GetDataSetSql(sql);
                    for (int classI = 0; classI < dsClass.Count; classI++)
                    {
                        int class_id = dsClass.GetInt(classI, "A_CLASS_ID");
                        AlfaClass aClass = Cntx.ModelSource.FindClassById(class_id);
                        // Class ids that the model does not resolve are skipped.
                        if (aClass == null)
                        {
                            continue;
                        }

                        string sqlp = " SELECT PROPERTY_NAME, IS_RICH_TEXT FROM " + sAllTrTemp + " WHERE A_CLASS_ID = '" + class_id.ToString() + "' GROUP BY PROPERTY_NAME, IS_RICH_TEXT ";
                        // A property present both as rich and as plain text yields two rows here,
                        // so it is handled twice, once per flag.
                        AlfaDataSet dsProps = Cntx.ModelSource.GetDataSetSql(sqlp);
                        for (int propI = 0; propI < dsProps.Count; propI++)
                        {
                            string propName = dsProps.GetString(propI, "PROPERTY_NAME");
                            bool IsRT = dsProps.GetBool(propI, "IS_RICH_TEXT");
                            AlfaProperty aProp = aClass.GetProperty(propName);
                            // Skips properties the class lacks, properties that are not
                            // auto-translatable, and classes with instance translation disabled;
                            // rich-text rows are also skipped unless the class effectively has
                            // rich text for that property.
                            if (aProp == null || !aProp.IsAutoTranslatable || !aClass.EnableInstanceTranslation)
                            {
                                continue;
                            }
                            if (IsRT)
                            {
                                if (!aClass.GetEffectiveHasRichText(aProp))
                                {
                                    continue;
                                }
                            }

                            // Cultures are read for the property without regard to the rich-text
                            // flag; the UPDATE below applies the flag.
                            string sqlc = " SELECT CULTURE FROM " + sAllTrTemp + " WHERE A_CLASS_ID = '" +
                                class_id.ToString() + "' AND PROPERTY_NAME = '" + propName + "' GROUP BY CULTURE ";
                            AlfaDataSet dsCult = Cntx.ModelSource.GetDataSetSql(sqlc);
                            for (int cultI = 0; cultI < dsCult.Count; cultI++)
                            {
                                int cult = dsCult.GetInt(cultI, "CULTURE");

                                // Only the base culture and cultures with IsInstTrans pass the pod
                                // check; others are skipped without writing.
                                if (!pod.Contains("," + cult.ToString() + ","))
                                {
                                    continue;
                                }

                                // GetDBColName maps the base culture, target culture, property and
                                // rich-text flag to the class-table column that holds that
                                // translation.
                                string tr_col_name = AlfaTranslationManager.GetDBColName(base_culture, cult, aProp, IsRT);
                                string sub_func = "SUBSTR";
                                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    sub_func = "SUBSTRING";
                                }

                                // Sets that column to one matching TEXT on each class row whose
                                // REFSTR equals an INSTANCE_REFERENCE in sAllTrTemp for this
                                // culture, property and class; the WHERE EXISTS repeats the
                                // subquery's conditions so rows without imported text keep their
                                // value instead of becoming null.
                                sql = "UPDATE " + aClass.DBTableName + " SET " + tr_col_name + " = \r\n";
                                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    sql += " ( SELECT TOP 1 ";
                                }
                                else
                                {
                                    sql += " ( SELECT ";
                                }
                                // String properties are cut to their declared size, e.g. Size 50
                                // gives SUBSTR(TEXT,1,50), or SUBSTRING on SQL Server; other types
                                // receive TEXT whole.
                                if (aProp.Type == AlfaValueType.String)
                                {
                                    sql += " " + sub_func + "(TEXT,1," + aProp.Size.ToString() + ") ";
                                }
                                else
                                {
                                    sql += " TEXT ";
                                }
                                sql += "FROM " + sAllTrTemp + " WHERE CULTURE = " + cult.ToString() + " AND PROPERTY_NAME = '" + propName + "' AND A_CLASS_ID = '" + class_id.ToString() + "' AND INSTANCE_REFERENCE = " + aClass.DBTableName + ".REFSTR ";

                                // Rich-text updates take only rows flagged 1, and plain updates
                                // take rows flagged 0 or null.
                                if (IsRT)
                                {
                                    sql += " AND IS_RICH_TEXT = 1 ";
                                }
                                else
                                {
                                    sql += " AND ( IS_RICH_TEXT = 0 OR IS_RICH_TEXT IS NULL ) ";
                                }//end else if( IsRT )

                                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                                {
                                    sql += " AND ROWNUM < 2 )\r\n";
                                }
                                else
                                {
                                    sql += ") ";
                                }
                                sql += " WHERE EXISTS (SELECT 1 FROM " + sAllTrTemp + " WHERE CULTURE = " + cult.ToString() + " AND PROPERTY_NAME = '" +
                                    propName + "' AND A_CLASS_ID = '" + class_id.ToString() + "' AND INSTANCE_REFERENCE = " + aClass.DBTableName + ".REFSTR";
                                if (IsRT)
                                {
                                    sql += " AND IS_RICH_TEXT = 1 ";
                                }
                                else
                                {
                                    sql += " AND ( IS_RICH_TEXT = 0 OR IS_RICH_TEXT IS NULL ) ";
                                }
                                sql += " ) ";

                                anImport.Database.ModelSource.ExecuteNativeSqlDirect(sql, bCommit);
                            }//end for// cultI
                        }//end for// propI
                    }
                    // On Oracle a further pass collapses rows that match on text, REFSTR, UI
                    // culture, property, culture and instance but differ in IS_RICH_TEXT, keeping
                    // the lowest ROWID.
                    if (anImport.Database.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                    {
                        sql = "";
                        sql += " DELETE FROM " + sAllTrTemp + " A ";
                        sql += " WHERE EXISTS ( ";
                        sql += " SELECT 1 FROM " + sAllTrTemp + " B ";
                        sql += " WHERE DBMS_LOB.COMPARE(A.TEXT, B.TEXT) = 0 ";
                        sql += " AND A.REFSTR = B.REFSTR ";
                        sql += " AND A.UIDATACULTURE = B.UIDATACULTURE ";
                        sql += " AND A.PROPERTY_NAME = B.PROPERTY_NAME ";
                        sql += " AND A.CULTURE = B.CULTURE ";
                        sql += " AND A.INSTANCE_REFERENCE = B.INSTANCE_REFERENCE ";
                        sql += " AND A.ROWID > B.ROWID";
                        sql += " )";
                        instCountDB.ExecuteSql(sql);
                    }

                    // Queues the base-culture VOC_AUTO entries of instance properties that
                    // received imported text under a non-base UI data culture; e.g. with base
                    // 1033, a row under UI culture 1031 for property Name of an instance adds that
                    // instance's Name entries whose UIDATACULTURE is 1033.
                    sql = " INSERT INTO " + sEventsTemp + " (REFSTR, A_REF, CULTURE, PROP_NAME, UIDATACULTURE) ";
                    sql += " SELECT A.REFSTR, A.A_REF, A.CULTURE, A.PROP_NAME, A.UIDATACULTURE FROM " + sAllTrTemp + " T, ALFA_INSTANCE_VOC_AUTO A";
                    sql += " WHERE A.UIDATACULTURE = " + base_culture.ToString();
                    sql += " AND A.A_REF = T.INSTANCE_REFERENCE AND A.PROP_NAME = T.PROPERTY_NAME AND T.UIDATACULTURE != " + base_culture.ToString();
                    instCountDB.ExecuteSql(sql);

                    // Entries that the sheet itself covers by culture, property and instance are
                    // removed from the events list; this must run before the next delete, because
                    // it finds them through ALFA_INSTANCE_VOC_AUTO.
                    string deleteNewComputedTR = "DELETE FROM " + sEventsTemp + " WHERE REFSTR IN (SELECT B.REFSTR FROM " + sExcelTmpTable;
                    deleteNewComputedTR += " A, ALFA_INSTANCE_VOC_AUTO B WHERE A.CULTURE = B.CULTURE AND A.PROPERTY_NAME =B.PROP_NAME";
                    deleteNewComputedTR += " AND A.INSTANCE_REFERENCE=B.A_REF AND B.REFSTR = " + sEventsTemp;
                    deleteNewComputedTR += ".REFSTR)";
                    instCountDB.ExecuteSql(deleteNewComputedTR);

                    // Every ALFA_INSTANCE_VOC_AUTO entry matched by a sheet row on culture,
                    // property and instance is deleted; by this point the earlier steps have
                    // already copied the data they read from it into the temporary tables.
                    deleteNewComputedTR = "DELETE FROM ALFA_INSTANCE_VOC_AUTO WHERE REFSTR IN (SELECT ALFA_INSTANCE_VOC_AUTO.REFSTR FROM ";
                    deleteNewComputedTR += sExcelTmpTable + " A WHERE A.CULTURE = ALFA_INSTANCE_VOC_AUTO.CULTURE";
                    deleteNewComputedTR += " AND A.PROPERTY_NAME =ALFA_INSTANCE_VOC_AUTO.PROP_NAME AND ";
                    deleteNewComputedTR += "A.INSTANCE_REFERENCE=ALFA_INSTANCE_VOC_AUTO.A_REF)";
                    anImport.Database.ModelSource.ExecuteNativeSqlDirect(deleteNewComputedTR, bCommit);

                    // Grouping gives one registration per instance, property and UI data culture,
                    // however many entries fed it.
                    sql = "SELECT A_REF, PROP_NAME, UIDATACULTURE FROM " + sEventsTemp;
                    sql += " GROUP BY A_REF, PROP_NAME, UIDATACULTURE";
                    AlfaDataSet ds_events_instances = anImport.Database.ModelSource.GetDataSetSql(sql);
                    for (int ri = 0; ri < ds_events_instances.Count; ri++)
                    {
                        Dictionary<string, string> ev_params = new Dictionary<string, string>();
                        AlfaReference inst_ref = ds_events_instances.GetReference(ri, "A_REF");
                        string sChangedProps = ds_events_instances.GetString(ri, "PROP_NAME");
                        int _CurrentUIDataCulture = ds_events_instances.GetInt(ri, "UIDATACULTURE");
                        ev_params.Add("@InstanceRef", inst_ref.ToString());
                        ev_params.Add("@Properties", sChangedProps);
                        ev_params.Add("@ChangedProps", sChangedProps);
                        ev_params.Add("@CurrentUIDataCulture", _CurrentUIDataCulture.ToString());

                        try
                        {
                            // Registers an offline GetAutomatedTranslations_For_Instance event per
                            // group. It passes the instance, the property name as both @Properties
                            // and @ChangedProps, and the UI data culture. A failure is only
                            // logged, and the loop goes on with the next group.
                            anImport.Database.ModelSource.EventManager.RegisterEvent("GetAutomatedTranslations_For_Instance",
                                        inst_ref, AlfaReference.Empty, AlfaReference.Empty, ev_params,
                                        "", DateTime.MinValue, 0, false, EventTriggerTypes.OFFLINE_EXECUTION, "");
                        }
                        catch (Exception ex)
                        {
                            QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Workflow, ex.Message, ex);
                        }//end catch
                    }//end foreach instance
                }//end if is excel
            }
            catch (Exception ex)
            {
                // Any failure above ends the step with an error line in the import log rather than
                // an exception to the caller.
                anImport.LogWriter.WriteError(String.Format(Tr.Translate("Error validating automated translations: \r\n {0}"), ex.Message));
            }
            finally
            {
                try
                {
                    // Only a folder this method created is removed; a failed delete is logged at
                    // debug level and does not stop the table cleanup.
                    if (bExDeleteExTempDir)
                        Directory.Delete(sExtractFilesDir, true);
                }
                catch (Exception dirDelEx)
                {
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Workflow, dirDelEx.Message, dirDelEx);
                }

                // All five temporary tables are dropped through DeleteTableIfExists, then the
                // connection is closed and the field is reset, so a later run opens a new
                // connection.
                if (instCountDB != null)
                {
                    instCountDB.DeleteTableIfExists(sExcelTmpTable);
                    instCountDB.DeleteTableIfExists(sTrTemp1);
                    instCountDB.DeleteTableIfExists(sTrTemp2);
                    instCountDB.DeleteTableIfExists(sAllTrTemp);
                    instCountDB.DeleteTableIfExists(sEventsTemp);
                    instCountDB.Close();
                    instCountDB = null;
                }
            }
        }//end method
    }
}
