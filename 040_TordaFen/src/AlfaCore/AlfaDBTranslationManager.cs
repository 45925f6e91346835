/*
 * Manages the database side of the translation system: originals in ALFA_SYS_VOCABULARY,
 * per-culture translations in ALFA_VOCABULARIES, occurrences, design-template originals, the
 * rescan log, import history and instance-level automatic translations. Most reads run an
 * AlfaDbReader or a data set into AlfaVocCompilation, AlfaVocabulary and AlfaVocEntry objects.
 * Writes either use batched AlfaDbWriter inserts flushed every 5000 rows, or stage rows in a copy
 * table and merge them with set-based UPDATE, DELETE and INSERT ... SELECT statements, dropping
 * the copy in a finally block. Rows are paired across tables by HASHED_ID, the Sha1Hash of source
 * + "_" + original, together with ORIG_CULTURE. New rows take ids from ReserveInstanceId and a
 * REFSTR of the form classId-instId-0, with SQL built separately for Oracle and for other drivers.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using QuanoLix;
using System.Security.Cryptography;
using System.Data;

namespace AlfaCore
{
    /// <summary>Design time application translation management class.</summary>
    public class AlfaDBTranslationManager
    {
        /// <summary>
        /// Prefix of the older per-culture translation tables: the culture's LCID is appended, so
        /// LCID 1031 maps to ALFA_VOCABULARY_1031. The migrations copy these tables into
        /// ALFA_VOCABULARIES and drop them; the Old* methods and the fallback in
        /// ReadTmpTranslationCompilation still address them directly.
        /// </summary>
        public const string OLD_DBTABLE_PREFIX = "ALFA_VOCABULARY_";
        /// <summary>
        /// Older originals table holding only ORIGINAL, SOURCE and ACCESSIBILITY, as
        /// CreateEmptyOldOriginalTable creates it. While it exists, ReadOriginalCompilation reads
        /// it in preference to ALFA_SYS_VOCABULARY.
        /// </summary>
        public const string OLD_DBSYSTABLE = "ALFA_SYSTEMVOCABULARY";        
        /// <summary>
        /// Translation rows of every culture share this one table: CULTURE holds the target culture
        /// and ORIG_CULTURE the culture of the original. The same name is passed to FindClassByName
        /// to get the class whose id goes into new REFSTR values.
        /// </summary>
        public const string DBTABLE_VOCS = "ALFA_VOCABULARIES";
        /// <summary>
        /// Originals table and model class name; its rows pair with translation and occurrence rows
        /// through HASHED_ID plus ORIG_CULTURE.
        /// </summary>
        public const string DBTABLE_SYS_VOC = "ALFA_SYS_VOCABULARY";
        /// <summary>
        /// Design-template originals; SaveDesignTemplateStrings matches them by REFSTR or
        /// IDENTIFIERPATH, not by hash.
        /// </summary>
        public const string DBTABLE_DESIGNTEMPLATE_SYS_VOC = "ALFA_DESIGNTEMPLATE_ORIGINALS";
        /// <summary>
        /// Occurrence rows, one per original and source-context pair, keyed by OCC_HASHED_ID with
        /// ORIG_CULTURE and linked to their original through ORI_HASHED_ID and ORIGINAL_REF.
        /// </summary>
        public const string DBTABLE_VOC_OCCURRENCES = "ALFA_VOC_OCCURRENCES";
        /// <summary>
        /// Rescan log: SaveScanDate adds one row per scan and GetLastScanDate reads the largest
        /// SCAN_DATE.
        /// </summary>
        public const string DBTABLE_SYSVOC_RESCAN_LOG = "ALFA_SYSVOC_RESCAN";
        /// <summary>
        /// Import history table, created on demand by SaveHistory; its column order is fixed by
        /// DBHISTORY_COLS.
        /// </summary>
        public const string DBTABLE_HISTORY = "ALFA_VOCABULARY_HISTORY";
        /// <summary>
        /// Scratch table that exists only during RescanHistory, holding the de-duplicated history
        /// rows.
        /// </summary>
        public const string DBTABLE_HISTORY_TMP = "ALFA_VOCABULARY_HISTORY_TMP";

        /// <summary>
        /// Column names of the originals table. Only the member names matter in this class, turned
        /// into column names with ToString(); the numeric values are never used as field indexes
        /// here. CREATE_DATE jumps to 9, so SOURCE_CONTEXT is 7 and no member has the value 8.
        /// </summary>
        private enum DBSYSTABLE_COLS
        {
            REFSTR = 0,
            INSTGUID,
            ORIGINAL,
            SOURCE,
            ACCESSIBILITY,            
            HASHED_ID,
            OBSOLETE,
            SOURCE_CONTEXT,
            CREATE_DATE = 9,
            REVIEW_DATE,
            REVIEWER,
            OBSOLETE_DATE,
            IMPLEMENTATION_DATE,
            IMPLEMENTER,
            CHANGE_REQUESTED,
            PROPOSED_CHANGE,
            REVIEW_COMMENT,
            IMPLEMENTED_CHANGE,
            IMPLEMENTATION_COMMENT,
            REPLACES,
            ORIG_CULTURE,
            DEVOWNER,
            SOURCE_CONTEXT_DETAIL,
            REQUIRESREVIEWDISCUSSION,
            REQUIRESDEVELOPERREVIEW,
            AUTOMATICALLY_IMPLEMENTED,
            CHANGESET_ID,
            WORK_ITEM_ID,
            IS_MASTER_ORIGINAL,

            MANDATEMASK,
            ALFA_INSTID            
        }

        /// <summary>
        /// Column names of the translation tables, both ALFA_VOCABULARIES and the older per-culture
        /// tables. Several names (ORIGINAL, SOURCE, ACCESSIBILITY, HASHED_ID, ORIG_CULTURE) are
        /// also used when writing originals and occurrences, because those tables use the same
        /// column names.
        /// </summary>
        public enum DBVOCTABLE_COLS
        {
            REFSTR = 0,
            INSTGUID,
            ORIGINAL,
            SOURCE,
            TRANSLATION,
            CUSTOMER_TRANSLATION,
            ACCESSIBILITY,
            AUTOMATED_TRANSLATION,
            HASHED_ID,
            CULTURE,
            ORIG_CULTURE,
            MANDATEMASK,
            ALFA_INSTID,
            ISAUTO = 13,
            ISOLD = 14,
            /// <summary>New column: the callers create a column of this name (the name is used as column name).</summary>
            NEW_TRANSLATED = 15,
        }

        /// <summary>
        /// Unlike the other column enums, these values serve as positional field indexes:
        /// SaveHistory writes fields 0 to 5 and ReadUpdateHistory casts members to int, so the
        /// order must stay the same as the column order CreateHistoryTable builds.
        /// </summary>
        private enum DBHISTORY_COLS
        {
            CULTURE = 0,
            SOURCE,
            UPDATE_FILE,
            UPDATE_TIME,
            STANDARD_TRANSLATION_COUNT,
            CUSTOM_TRANSLATION_COUNT
        }

        /// <summary>
        /// db is the value ms.DB had in the constructor; some methods go through db and others
        /// through ms.DB, while ms also supplies model classes, culture settings, instance id
        /// reservation and the driver type.
        /// </summary>
        AlfaDatabase db;
        AlfaModelSource ms;

        /// <summary>
        /// One SHA-1 instance shared by all callers; ComputeHash on a shared HashAlgorithm instance
        /// is not thread-safe, so each use takes sha1LockObject.
        /// </summary>
        private static readonly SHA1 sha1 = SHA1.Create();
        private static readonly object sha1LockObject = new object();

        /// <summary>
        /// Produces the HASHED_ID and OCC_HASHED_ID keys. Callers always hash strings joined by
        /// underscores, e.g. source PLATFORM and original Save are hashed as "PLATFORM_Save", so
        /// the same inputs give the same key in every method.
        /// </summary>
        public static string Sha1Hash(string str)
        {
            // UTF-8 bytes of the input; GetBytes throws on null, but every caller passes a string
            // built by concatenation, which in C# is never null.
            byte[] hash = Encoding.UTF8.GetBytes(str);

            lock (sha1LockObject)
            {
                hash = sha1.ComputeHash(hash);
            }
            // BitConverter.ToString gives uppercase pairs joined by dashes; removing the dashes
            // turns the 20-byte hash into 40 hex characters.
            return BitConverter.ToString(hash).Replace("-", "");
        }        

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Keeps the model source and its database; every query and write of this class goes
        /// through these two fields.
        /// </summary>
        public AlfaDBTranslationManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
            db = ms.DB;
        }

        /// <summary>
        /// Returns one CultureInfo per LCID collected from the multi-culture manager's base
        /// cultures, without the invariant culture. Constructing CultureInfo from an LCID the
        /// runtime does not know throws, and nothing here catches that.
        /// </summary>
        public virtual CultureInfo[] GetAllCultures()
        {
            AlfaIntArray iall = new AlfaIntArray();

            // try-catch is NOT OK here
            for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
            {
                AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[i];
                iall.Add(mmc.BaseCulture);
            }

            // The invariant culture's LCID is passed to Remove before the result array is sized
            // from the count left in iall.
            iall.Remove(CultureInfo.InvariantCulture.LCID);

            CultureInfo[] retVal = new CultureInfo[iall.Count];

            for (int i = 0; i < iall.Count; i++)
            {
                retVal[i] = new CultureInfo(iall[i]);
            }
            return retVal;
        }

        #region DB structures

        /// <summary>Returns whether old original table in database or not.</summary>
        public bool IsOldOriginalTableInDatabase()
        {
            return db.IsTableInDatabase(OLD_DBSYSTABLE);
        }

        /// <summary>Returns whether old translation table exists in database or not.</summary>
        public bool IsOldTranslationsTableInDatabase(int iCulture)
        {
            // The table name is the prefix plus the LCID, e.g. 1031 gives ALFA_VOCABULARY_1031.
            string DBTABLE = OLD_DBTABLE_PREFIX + iCulture.ToString();
            return db.IsTableInDatabase(DBTABLE);
        }

        /// <summary>Creates old system vocabulary table if doesn't exist.</summary>
        public virtual void CreateEmptyOldOriginalTable()
        {
            // An existing table is dropped first, so any rows in it are lost and the method always
            // ends with an empty three-column table.
            if (db.IsTableInDatabase(OLD_DBSYSTABLE))
            {
                DeleteOldOriginalTable();
            }
            AlfaDbTable table = new AlfaDbTable(OLD_DBSYSTABLE);
            // The columns match what SaveOriginalTableOldVersion writes: ORIGINAL as a
            // 2000-character Unicode string, SOURCE as 128 Unicode characters and ACCESSIBILITY as
            // a 32-character string holding the accessibility's ToString text.
            AlfaDbColumn col = new AlfaDbColumn(AlfaDBTranslationManager.DBSYSTABLE_COLS.ORIGINAL.ToString(), AlfaDbColumnType.UnicodeString, 2000, false);
            table.AddColumn(col);

            col = new AlfaDbColumn(AlfaDBTranslationManager.DBSYSTABLE_COLS.SOURCE.ToString(), AlfaDbColumnType.UnicodeString, 128, false);
            table.AddColumn(col);

            col = new AlfaDbColumn(AlfaDBTranslationManager.DBSYSTABLE_COLS.ACCESSIBILITY.ToString(), AlfaDbColumnType.String, 32, false);
            table.AddColumn(col);

            db.CreateTable(table);
        }

        /// <summary>Deletes old original table from database</summary>
        public virtual void DeleteOldOriginalTable()
        {
            db.DeleteTableIfExists(OLD_DBSYSTABLE);
        }        
        #endregion
        #region Translation compilation operations        

        /// <summary>
        /// Copies ALFA_SYSTEMVOCABULARY into the originals class table, then each culture's
        /// ALFA_VOCABULARY_&lt;LCID&gt; into the translation class table, and drops the per-culture
        /// tables when every culture succeeded. Unlike VocabulariesMigration10_6 it leaves
        /// ALFA_SYSTEMVOCABULARY in place. Returns an empty string on success or when there is
        /// nothing to migrate, otherwise the collected error text starting with the header in
        /// errors.
        /// </summary>
        public string VocabulariesMigration10_6_step2()
        {
            bool bSuccess = false;
            string errors = "Errors migrating 10.6 vocs: \r\n";
            // 10.6 update already performed, no need to migrate
            AlfaClass sysVocClass = ms.FindClassByName(DBTABLE_SYS_VOC);
            // A missing originals class makes the method return the empty string, the same value
            // as success.
            if (sysVocClass == null)
            {
                return "";
            }

            string dbSysTable = OLD_DBSYSTABLE;

            #region Vocabulary migration - Original Table 
            // Both phases sit inside this check: when ALFA_SYSTEMVOCABULARY is absent nothing is
            // copied, including the per-culture tables, and the else branch counts that as
            // success.
            if (ms.DB.IsTableInDatabase(dbSysTable))
            {
                Dictionary<string, AlfaReference> currentVocStrings = new Dictionary<string, AlfaReference>();

                // The whole old table is loaded into one data set; its row count sizes the id
                // reservation below.
                string strSql = "SELECT * FROM " + dbSysTable;
                AlfaDataSet ds = ms.GetDataSetSql(strSql);
                if (ds.Count > 0)
                {
                    // The transaction is opened before ids are reserved and stays open across
                    // every bulk flush, so the whole table is written under one transaction whose
                    // outcome is passed to EndTransactionInternal in finally.
                    ms.DB.StartTransactionInternal();
                    // Reserves one id per old row; row i gets nextSysVocInstId + i, so a
                    // reservation returning 700 for three rows gives 700, 701 and 702.
                    int nextSysVocInstId = ms.DB.ModelSource.ReserveInstanceId(sysVocClass, ds.Count);

                    AlfaDbWriter writer = null;
                    try
                    {
                        // Rows go to the table name the model class maps to, not to the
                        // DBTABLE_SYS_VOC constant.
                        string DBTABLE_SYS_VOC_TMP = sysVocClass.DBTableName;

                        writer = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                        writer.Open(DBTABLE_SYS_VOC_TMP);

                        int bulkCount = 0;
                        int bulkBaseCount = 5000;

                        for (int i = 0; i < ds.Count; i++)
                        {
                            // Originals longer than 850 characters are cut to their first 850
                            // before hashing, so HASHED_ID is computed from exactly the stored
                            // text; a 1000-character original keeps characters 0 to 849.
                            string strOriginal = ds.GetString(i, "ORIGINAL");
                            if (strOriginal.Length > 850)
                                strOriginal = strOriginal.Substring(0, 850);

                            string strSource = ds.GetString(i, "SOURCE");
                            string accessibility = ds.GetString(i, "ACCESSIBILITY");
                            // Same source + "_" + original format as every other hash of an
                            // original, so migrated rows pair with the translation rows hashed in
                            // the next phase and with rows hashed later by SaveOriginalTable.
                            string vocHashedId = Sha1Hash(strSource + "_" + strOriginal);

                            writer.AddRecord();

                            int newAlfaInstId = nextSysVocInstId + i;
                            // REFSTR is classId-instanceId-0; class id 42 and instance id 701 give
                            // "42-701-0". ALFA_INSTID below receives the same instance id, so the
                            // two agree.
                            string newRefstr = sysVocClass.Id.ToString() + "-" + newAlfaInstId.ToString() + "-0";
                            if (!currentVocStrings.ContainsKey(vocHashedId))
                                currentVocStrings.Add(vocHashedId, new AlfaReference(newRefstr));

                            writer.PutStringField(writer.GetFieldIndex("REFSTR"), newRefstr, false);
                            writer.PutStringField(writer.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);
                            writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), strOriginal, false);
                            writer.PutStringField(writer.GetFieldIndex("SOURCE"), strSource, false);

                            writer.PutStringField(writer.GetFieldIndex("ACCESSIBILITY"), accessibility);
                            writer.PutStringField(writer.GetFieldIndex("HASHED_ID"), vocHashedId);

                            // Migrated originals start active, created now, with MANDATEMASK 1.
                            writer.PutBoolField(writer.GetFieldIndex("OBSOLETE"), false);
                            writer.PutDateTimeField(writer.GetFieldIndex("CREATE_DATE"), DateTime.Now);
                            writer.PutIntField(writer.GetFieldIndex("MANDATEMASK"), 1);
                            writer.PutIntField(writer.GetFieldIndex("ALFA_INSTID"), newAlfaInstId);

                            // Counts rows since the last flush; with 12,000 rows ApplyBulk runs at
                            // 5,000 and 10,000 inside the loop and once more after it for the last
                            // 2,000.
                            bulkCount++;
                            // every (bulkCount) commit
                            if (bulkCount >= bulkBaseCount)
                            {
                                writer.ApplyBulk();
                                bulkCount = 0;
                            }
                        }
                        // Flushes rows left after the last full batch; when the row count is an
                        // exact multiple of 5,000 nothing is pending and this is skipped.
                        if (bulkCount > 0)
                        {
                            writer.ApplyBulk();
                        }
                        bSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged, appended to the returned error text and clears
                        // bSuccess, which ends the transaction with false and keeps the
                        // translation phase from running.
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                        errors += "Error migrating old sys vocs: " + ex.Message + "\r\n";
                        bSuccess = false;
                    }
                    finally
                    {
                        // The writer is closed even after a failure, then the transaction is ended
                        // with bSuccess as its outcome.
                        if (writer != null)
                            writer.Close();
                        ms.DB.EndTransactionInternal(bSuccess);
                    }
                }
                else
                {
                    // An empty old originals table counts as success, so the translation phase
                    // still runs.
                    bSuccess = true;
                }
            
                #endregion

                #region Vocabulary migration - Vocs Table
                // Translation tables are migrated only after the originals phase succeeded.
                if (bSuccess)
                {
                    AlfaClass vocsClass = ms.FindClassByName(DBTABLE_VOCS);
                    // Without the translation class the method returns the empty string, the
                    // success value, although originals may already have been copied; the old
                    // per-culture tables are left as they are.
                    if (vocsClass == null)
                    {
                        return "";
                    }

                    AlfaStrArray oldDbTables = new AlfaStrArray();

                    #region Read table
                    // Each culture's old table is ALFA_VOCABULARY_<LCID>; cultures whose base LCID
                    // is 1033 are skipped, so no table of that name is read or dropped here.
                    for (int j = 0; j < ms.MultiCultureManager.MMCultures.Count; j++)
                    {
                        AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[j];
                        if (mmc.BaseCulture == 1033)
                        {
                            continue;
                        }
                        // dbSysTable is reused for the per-culture table name; the originals table
                        // name is no longer needed.
                        dbSysTable = OLD_DBTABLE_PREFIX + mmc.BaseCulture.ToString();

                        // A culture without an old table is passed over without affecting
                        // bSuccess.
                        if (ms.DB.IsTableInDatabase(dbSysTable))
                        {                            
                            string strVocSql = "SELECT * FROM " + dbSysTable;
                            AlfaDataSet vocDs = ms.GetDataSetSql(strVocSql);                            
                            if (vocDs.Count > 0)
                            {
                                ms.DB.StartTransactionInternal();
                                // Ids come from the translation class's counter, one per row of
                                // this culture's table.
                                int nextSysVocInstId = ms.DB.ModelSource.ReserveInstanceId(vocsClass, vocDs.Count);

                                AlfaDbWriter writer = null;
                                try
                                {
                                    string DBTABLE_SYS_VOC_TMP = vocsClass.DBTableName;
                                    writer = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                                    writer.Open(DBTABLE_SYS_VOC_TMP);

                                    int bulkCount = 0;
                                    int bulkBaseCount = 5000;

                                    for (int i = 0; i < vocDs.Count; i++)
                                    {
                                        string strOriginal = vocDs.GetString(i, "ORIGINAL");
                                        if (strOriginal.Length > 850)
                                            strOriginal = strOriginal.Substring(0, 850);

                                        string strSource = vocDs.GetString(i, "SOURCE");
                                        // Both translation columns are read; empty ones are not
                                        // written below, so the new row leaves them unset.
                                        string translation = vocDs.GetString(i, "TRANSLATION");
                                        string customerTranlsation = vocDs.GetString(i, "CUSTOMER_TRANSLATION");
                                        string accessibility = vocDs.GetString(i, "ACCESSIBILITY");
                                        bool autoTrans = vocDs.GetBool(i, "AUTOMATED_TRANSLATION");

                                        // The hash uses the source and the truncated original, the
                                        // same key as in the originals phase, so a translation row
                                        // and its original share HASHED_ID.
                                        string vocHashedId = Sha1Hash(strSource + "_" + strOriginal);

                                        writer.AddRecord();

                                        int newAlfaInstId = nextSysVocInstId + i;
                                        string newRefstr = vocsClass.Id.ToString() + "-" + newAlfaInstId.ToString() + "-0";

                                        writer.PutStringField(writer.GetFieldIndex("REFSTR"), newRefstr, false);
                                        writer.PutStringField(writer.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);
                                        writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), strOriginal, false);
                                        writer.PutStringField(writer.GetFieldIndex("SOURCE"), strSource, false);
                                        if (!string.IsNullOrEmpty(translation))
                                            writer.PutStringField(writer.GetFieldIndex("TRANSLATION"), translation);
                                        if (!string.IsNullOrEmpty(customerTranlsation))
                                            writer.PutStringField(writer.GetFieldIndex("CUSTOMER_TRANSLATION"), customerTranlsation);
                                        writer.PutBoolField(writer.GetFieldIndex("AUTOMATED_TRANSLATION"), autoTrans);
                                        writer.PutStringField(writer.GetFieldIndex("ACCESSIBILITY"), accessibility);
                                        writer.PutStringField(writer.GetFieldIndex("HASHED_ID"), vocHashedId);

                                        if (string.IsNullOrEmpty(vocHashedId))
                                            vocHashedId = Sha1Hash(strSource + "_" + strOriginal);
                                        // Each old table held one culture, so CULTURE comes from
                                        // the culture being migrated, not from the row.
                                        writer.PutIntField(writer.GetFieldIndex("CULTURE"), mmc.BaseCulture);
                                        writer.PutIntField(writer.GetFieldIndex("MANDATEMASK"), 1);
                                        writer.PutIntField(writer.GetFieldIndex("ALFA_INSTID"), newAlfaInstId);

                                        bulkCount++;
                                        // every (bulkCount) commit
                                        if (bulkCount >= bulkBaseCount)
                                        {
                                            writer.ApplyBulk();
                                            bulkCount = 0;
                                        }
                                    }
                                    if (bulkCount > 0)
                                    {
                                        writer.ApplyBulk();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // bSuccess is not set back to true in this loop: after one
                                    // culture fails, later cultures are still written but their
                                    // transactions also end with false, and no old table is
                                    // deleted.
                                    LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                                    errors += "Error migrating old vocs: " + ex.Message + "\r\n";
                                    bSuccess = false;
                                }
                                finally
                                {
                                    if (writer != null)
                                        writer.Close();
                                    ms.DB.EndTransactionInternal(bSuccess);
                                }
                            }

                            // The table is recorded for deletion whether or not it had rows, so
                            // empty old tables are dropped too.
                            oldDbTables.Add(dbSysTable);
                        }
                        #endregion
                    }

                    // Old per-culture tables are dropped only when every culture was migrated
                    // without an error.
                    if (bSuccess)
                    {
                        // Delete Obsolete Tables
                        for (int j = 0; j < oldDbTables.Count; j++)
                        {
                            ms.DB.DeleteTableIfExists(oldDbTables[j]);
                        }
                        // All Done Successfully
                    }
                }
            }
            else
            {
                // No old originals table means nothing to migrate; the method returns an empty
                // string.
                bSuccess = true;
            }
            #endregion
            // On failure the collected messages are returned; on success or when nothing was done
            // the result is an empty string.
            if (!bSuccess)
                return errors;
            return "";
        }

        /// <summary>
        /// Copies PLATFORM translations onto design-template originals: for each active
        /// DesignTemplates original whose text equals a PLATFORM translation row's original, a new
        /// ALFA_VOCABULARIES row is written under source DesignTemplates with that translation and
        /// cultures. Work is staged in a temporary table that finally drops on every path. Returns
        /// an empty string on success or when the migration already ran, otherwise an error
        /// message.
        /// </summary>
        public string DesignTemplatesVocabulariesMigration10_9()
        {
            string retVal = "";

            // The staging table name is "T" plus the first 28 characters of a new AlfaGuid, so
            // each call uses its own table.
            string tmpTableName = "T" + AlfaGuid.New().Substring(0, 28);

            try
            {
                // Any existing DesignTemplates translation row means the migration already ran, so
                // the method returns at once and a second call does not insert the rows again.
                string strSql = "SELECT COUNT(1) A_TOTAL FROM ALFA_VOCABULARIES WHERE SOURCE = 'DesignTemplates'";
                AlfaDataSet ds = ms.GetDataSetSql(strSql);
                if (ds.GetInt(0, "A_TOTAL") > 0)
                {
                    // already updated
                    return retVal;
                }

                #region Delete old tables 
                ms.DB.DeleteTableIfExists(tmpTableName);
                #endregion

                #region Create Temporary Tables In DB
                strSql = "";
                // Oracle builds the table with CREATE TABLE ... AS SELECT and other drivers with
                // SELECT ... INTO; either way one statement creates and fills the staging table.
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql = "CREATE TABLE " + tmpTableName + " AS ";
                }                    
                strSql += "SELECT SV.REFSTR, SV.ORIGINAL, SV.SOURCE, V.TRANSLATION,V.CUSTOMER_TRANSLATION, SV.ACCESSIBILITY, V.AUTOMATED_TRANSLATION, SV.HASHED_ID, V.ORIG_CULTURE, V.CULTURE, V.HASHED_ID AS OLD_HASHED_ID ";
                if (ms.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                {
                    strSql += " INTO " + tmpTableName + " ";
                }                    
                // Joins on the original text: DesignTemplates originals with OBSOLETE = 0, which
                // also leaves out rows whose OBSOLETE is NULL, paired with every PLATFORM
                // translation row of any culture holding the same ORIGINAL. SV supplies REFSTR,
                // SOURCE and HASHED_ID, V the translations and cultures, and V.HASHED_ID is kept
                // as OLD_HASHED_ID for the check below.
                strSql += " FROM ALFA_VOCABULARIES V, ALFA_SYS_VOCABULARY SV  "+
                        " WHERE V.ORIGINAL = SV.ORIGINAL AND SV.SOURCE = 'DesignTemplates' "+
                        " AND V.SOURCE = 'PLATFORM' AND SV.OBSOLETE = 0 ";

                // Grouping on every selected column removes duplicate rows the join can produce,
                // acting like DISTINCT.
                strSql += " GROUP BY SV.REFSTR, SV.ORIGINAL, SV.SOURCE, V.TRANSLATION,V.CUSTOMER_TRANSLATION, SV.ACCESSIBILITY, V.AUTOMATED_TRANSLATION, SV.HASHED_ID, V.ORIG_CULTURE, V.CULTURE, V.HASHED_ID ";

                ms.DB.ExecuteSql(strSql);
                #endregion

                #region delete removed entries from PLATFORM vocabulary                
                strSql = "SELECT * FROM " + tmpTableName;
                ds = ms.GetDataSetSql(strSql);

                // For each staged row the PLATFORM hash is recomputed from the original; rows
                // whose stored PLATFORM HASHED_ID differs are removed from staging, so only
                // translation rows whose hash matches their own original text are copied.
                for (int j = 0; j < ds.Count; j++)
                {
                    string original = ds.GetString(j, "ORIGINAL");
                    string source = "PLATFORM";
                    string oldHashedId = ds.GetString(j, "OLD_HASHED_ID");
                    string vocHashedId = Sha1Hash(source + "_" + original);
                    if (oldHashedId != vocHashedId)
                    {                        
                        // The names are crossed: origCulture holds CULTURE and translationCulture
                        // holds ORIG_CULTURE. The DELETE below compares each value back to the
                        // column it came from, so the match is still correct.
                        int origCulture = ds.GetInt(j, "CULTURE");
                        int translationCulture = ds.GetInt(j, "ORIG_CULTURE");
                        string hashedId = ds.GetString(j, "HASHED_ID");
                        AlfaReference refStr = ds.GetReference(j, "REFSTR");

                        // Removes the staged row by REFSTR, HASHED_ID, both cultures and a
                        // differing OLD_HASHED_ID; values are embedded as literals, the two
                        // cultures unquoted because they are integers.
                        strSql = $" DELETE FROM {tmpTableName} WHERE REFSTR = '{refStr.ToString()}' AND HASHED_ID = '{hashedId}' AND OLD_HASHED_ID != '{vocHashedId}' AND CULTURE = { origCulture } AND ORIG_CULTURE = { translationCulture }";
                        
                        ms.DB.ExecuteSql(strSql);
                    }
                }
                #endregion

                #region Copy from Temporary Tables To DB
                // The staging table is read back after the deletes; each remaining row becomes one
                // new translation row.
                strSql = "SELECT * FROM " + tmpTableName;
                ds = ms.GetDataSetSql(strSql);

                var classVocs = ms.FindClassByName(DBTABLE_VOCS);

                // insertIfNotExists serves as the insert transaction's success flag and turns true
                // only after the last flush.
                var insertIfNotExists = false;

                if (ds.Count > 0)
                {
                    ms.DB.StartTransactionInternal();

                    insertIfNotExists = false;

                    // Reserves one id per staged row; row i gets nextVocInstId + i.
                    int nextVocInstId = ms.DB.ModelSource.ReserveInstanceId(classVocs, ds.Count);

                    AlfaDbWriter writer = null;
                    try
                    {
                        string DBTABLE_VOCS_TMP = classVocs.DBTableName;
                        writer = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                        writer.Open(DBTABLE_VOCS_TMP);

                        int bulkCount = 0;
                        int bulkBaseCount = 5000;                        

                        for (int i = 0; i < ds.Count; i++)
                        {
                            string strOriginal = ds.GetString(i, "ORIGINAL");
                            string strSource = ds.GetString(i, "SOURCE");
                            string accessibility = ds.GetString(i, "ACCESSIBILITY");                            
                            // HASHED_ID is the DesignTemplates original's hash taken from SV, so
                            // the new row pairs with that original rather than with the PLATFORM
                            // one.
                            string vocHashedId = ds.GetString(i, "HASHED_ID");
                            bool autoTrans = ds.GetBool(i, "AUTOMATED_TRANSLATION");
                            // ORIG_CULTURE and CULTURE come from the PLATFORM translation row, so
                            // each staged row keeps its own target culture.
                            int origCulture = ds.GetInt(i, "ORIG_CULTURE");
                            int translationCulture = ds.GetInt(i, "CULTURE");
                            string translation = ds.GetString(i, "TRANSLATION");
                            string customerTranlsation = ds.GetString(i, "CUSTOMER_TRANSLATION");

                            writer.AddRecord();

                            int newAlfaInstId = nextVocInstId + i;
                            string newRefstr = classVocs.Id.ToString() + "-" + newAlfaInstId.ToString() + "-0";

                            writer.PutStringField(writer.GetFieldIndex("REFSTR"), newRefstr, false);
                            writer.PutStringField(writer.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);
                            writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), strOriginal, false);
                            writer.PutStringField(writer.GetFieldIndex("SOURCE"), strSource, false);
                            // Empty translation columns are left unset instead of being written as
                            // empty strings.
                            if (!string.IsNullOrEmpty(translation))
                                writer.PutStringField(writer.GetFieldIndex("TRANSLATION"), translation);
                            if (!string.IsNullOrEmpty(customerTranlsation))
                                writer.PutStringField(writer.GetFieldIndex("CUSTOMER_TRANSLATION"), customerTranlsation);

                            writer.PutStringField(writer.GetFieldIndex("ACCESSIBILITY"), accessibility);
                            writer.PutStringField(writer.GetFieldIndex("HASHED_ID"), vocHashedId);

                            writer.PutBoolField(writer.GetFieldIndex("AUTOMATED_TRANSLATION"), autoTrans);
                            writer.PutIntField(writer.GetFieldIndex("ORIG_CULTURE"), origCulture);
                            writer.PutIntField(writer.GetFieldIndex("CULTURE"), translationCulture);
                            writer.PutIntField(writer.GetFieldIndex("MANDATEMASK"), 1);
                            writer.PutIntField(writer.GetFieldIndex("ALFA_INSTID"), newAlfaInstId);
                            bulkCount++;
                            // every (bulkCount) commit
                            if (bulkCount >= bulkBaseCount)
                            {
                                writer.ApplyBulk();
                                bulkCount = 0;
                            }
                        }
                        if (bulkCount > 0)
                        {
                            writer.ApplyBulk();
                        }
                        insertIfNotExists = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                        // An insert failure is logged and returned as the message; finally ends
                        // the transaction with insertIfNotExists still false.
                        retVal = "DesignTemplatesVocabulariesMigration error: " + ex.Message;
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Close();
                        ms.DB.EndTransactionInternal(insertIfNotExists);
                    }                    
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Failures outside the insert, such as in the staging SQL, are logged and returned
                // as the message.
                LogHelper.WriteDebug(LogSubjects.General, "DesignTemplatesVocabulariesMigration error: " + ex.Message, null);
                retVal = "DesignTemplatesVocabulariesMigration error: " + ex.Message;
            }
            finally
            {
                // Runs on every path, including the early return when the migration already ran,
                // so the staging table does not outlive the call.
                ms.DB.DeleteTableIfExists(tmpTableName);
            }

            return retVal;
        }

        /// <summary>
        /// Sets ORIG_CULTURE to 1033 wherever it is null in the originals, occurrence and
        /// translation tables, in that order. The updates are not wrapped in a transaction here: if
        /// one fails, earlier ones stay applied, later ones are skipped and the error text is
        /// returned. Running it again changes nothing more, since only null values are touched.
        /// </summary>
        public string VocabulariesMigration10_7()
        {
            string retVal = "";

            try
            {                
                string sql = " UPDATE ALFA_SYS_VOCABULARY SET ORIG_CULTURE = 1033 WHERE ORIG_CULTURE IS NULL";
                ms.DB.ExecuteSql(sql);

                sql = " UPDATE ALFA_VOC_OCCURRENCES SET ORIG_CULTURE = 1033 WHERE ORIG_CULTURE IS NULL";
                ms.DB.ExecuteSql(sql);

                sql = " UPDATE ALFA_VOCABULARIES SET ORIG_CULTURE = 1033 WHERE ORIG_CULTURE IS NULL";
                ms.DB.ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, "VocabulariesMigration10_7 error: " + ex.Message, null);
                retVal = "VocabulariesMigration10_7 error: " + ex.Message;
            }

            return retVal;
        }

        /// <summary>
        /// Same two phases as VocabulariesMigration10_6_step2: ALFA_SYSTEMVOCABULARY into the
        /// originals class table, then each culture's ALFA_VOCABULARY_&lt;LCID&gt; into the
        /// translation class table, dropping the per-culture tables when all succeeded. The
        /// difference is at the end: on success this method also drops ALFA_SYSTEMVOCABULARY.
        /// Returns an empty string on success or with nothing to migrate, otherwise the collected
        /// error text.
        /// </summary>
        public string VocabulariesMigration10_6()
        {
            bool bSuccess = false;
            string errors = "Errors migrating 10.6 vocs: \r\n";
            // 10.6 update already performed, no need to migrate
            AlfaClass sysVocClass = ms.FindClassByName(DBTABLE_SYS_VOC);
            // A missing originals class returns the empty string, the success value.
            if (sysVocClass == null)
            {
                return "";
            }
            
            string dbSysTable = OLD_DBSYSTABLE;
            #region Vocabulary migration - Original Table 
            // The per-culture tables are only migrated when the old originals table exists.
            if (ms.DB.IsTableInDatabase(dbSysTable))
            {
                Dictionary<string, AlfaReference> currentVocStrings = new Dictionary<string, AlfaReference>();
                
                string strSql = "SELECT * FROM " + dbSysTable;
                AlfaDataSet ds = ms.GetDataSetSql(strSql);
                if (ds.Count > 0)
                { 
                    // One transaction spans the whole originals copy; its outcome is bSuccess,
                    // passed in finally.
                    ms.DB.StartTransactionInternal();
                    int nextSysVocInstId = ms.DB.ModelSource.ReserveInstanceId(sysVocClass, ds.Count);

                    AlfaDbWriter writer = null;
                    try
                    { 
                        string DBTABLE_SYS_VOC_TMP = sysVocClass.DBTableName;

                        writer = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                        writer.Open(DBTABLE_SYS_VOC_TMP);

                        int bulkCount = 0;
                        int bulkBaseCount = 5000;

                        for (int i = 0; i < ds.Count; i++)
                        {
                            string strOriginal = ds.GetString(i, "ORIGINAL");
                            // Originals over 850 characters are cut to 850 before hashing, so the
                            // hash matches the stored text.
                            if (strOriginal.Length > 850)
                                strOriginal = strOriginal.Substring(0, 850);

                            string strSource = ds.GetString(i, "SOURCE");
                            string accessibility = ds.GetString(i, "ACCESSIBILITY");                            
                            string vocHashedId = Sha1Hash(strSource + "_" + strOriginal);

                            writer.AddRecord();

                            int newAlfaInstId = nextSysVocInstId + i;
                            // REFSTR classId-instanceId-0 and ALFA_INSTID share the reserved id
                            // nextSysVocInstId + i.
                            string newRefstr = sysVocClass.Id.ToString() + "-" + newAlfaInstId.ToString() + "-0";
                            if (!currentVocStrings.ContainsKey(vocHashedId))
                                currentVocStrings.Add(vocHashedId, new AlfaReference(newRefstr));

                            writer.PutStringField(writer.GetFieldIndex("REFSTR"), newRefstr, false);
                            writer.PutStringField(writer.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);
                            writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), strOriginal, false);
                            writer.PutStringField(writer.GetFieldIndex("SOURCE"), strSource, false);

                            writer.PutStringField(writer.GetFieldIndex("ACCESSIBILITY"), accessibility);
                            writer.PutStringField(writer.GetFieldIndex("HASHED_ID"), vocHashedId);

                            writer.PutBoolField(writer.GetFieldIndex("OBSOLETE"), false);
                            writer.PutDateTimeField(writer.GetFieldIndex("CREATE_DATE"), DateTime.Now);
                            writer.PutIntField(writer.GetFieldIndex("MANDATEMASK"), 1);
                            writer.PutIntField(writer.GetFieldIndex("ALFA_INSTID"), newAlfaInstId);

                            // Rows are flushed every 5,000 and the remainder after the loop.
                            bulkCount++;
                            // every (bulkCount) commit
                            if (bulkCount >= bulkBaseCount)
                            {                                
                                writer.ApplyBulk();
                                bulkCount = 0;
                            }
                        }
                        if (bulkCount > 0)
                        {                             
                            writer.ApplyBulk();
                        }
                        bSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged, appended to the errors and stops the translation
                        // phase.
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                        errors += "Error migrating old sys vocs: " + ex.Message + "\r\n";
                        bSuccess = false;
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Close();
                        ms.DB.EndTransactionInternal(bSuccess);
                    }
                }
                else
                {
                    // An empty old originals table counts as success.
                    bSuccess = true;
                }
               #endregion

               #region Vocabulary migration - Vocs Table
                if (bSuccess)
                {
                    AlfaClass vocsClass = ms.FindClassByName(DBTABLE_VOCS);
                    // Without the translation class the method returns the empty string and leaves
                    // both kinds of old table in place.
                    if (vocsClass == null)
                    {
                        return "";
                    }

                    AlfaStrArray oldDbTables = new AlfaStrArray();

                    #region Read table
                    for (int j = 0; j < ms.MultiCultureManager.MMCultures.Count; j++)
                    {
                        AlfaMMCulture mmc = ms.MultiCultureManager.MMCultures[j];
                        // Cultures with base LCID 1033 are not migrated and their table name is
                        // never built.
                        if (mmc.BaseCulture == 1033)
                        {
                            continue;
                        }
                        dbSysTable = OLD_DBTABLE_PREFIX + mmc.BaseCulture.ToString();

                        if (ms.DB.IsTableInDatabase(dbSysTable))
                        {
                            string strVocSql = "SELECT * FROM " + dbSysTable;
                            AlfaDataSet vocDs = ms.GetDataSetSql(strVocSql);
                            if (vocDs.Count > 0)
                            {
                                ms.DB.StartTransactionInternal();
                                // One id per row of this culture's old table, taken from the
                                // translation class.
                                int nextSysVocInstId = ms.DB.ModelSource.ReserveInstanceId(vocsClass, vocDs.Count);

                                AlfaDbWriter writer = null;
                                try
                                {
                                    string DBTABLE_SYS_VOC_TMP = vocsClass.DBTableName;
                                    writer = ms.DB.CreateWriter(DbWriteOperation.InsertBatch);
                                    writer.Open(DBTABLE_SYS_VOC_TMP);

                                    int bulkCount = 0;
                                    int bulkBaseCount = 5000;

                                    for (int i = 0; i < vocDs.Count; i++)
                                    {
                                        string strOriginal = vocDs.GetString(i, "ORIGINAL");
                                        // The 850-character cut is applied again so translation
                                        // hashes equal the hashes of their originals.
                                        if (strOriginal.Length > 850)
                                            strOriginal = strOriginal.Substring(0, 850);

                                        string strSource = vocDs.GetString(i, "SOURCE");
                                        string translation = vocDs.GetString(i, "TRANSLATION");
                                        string customerTranlsation = vocDs.GetString(i, "CUSTOMER_TRANSLATION");
                                        string accessibility = vocDs.GetString(i, "ACCESSIBILITY");
                                        bool autoTrans = vocDs.GetBool(i, "AUTOMATED_TRANSLATION");

                                        string vocHashedId = Sha1Hash(strSource + "_" + strOriginal);

                                        writer.AddRecord();

                                        int newAlfaInstId = nextSysVocInstId + i;
                                        string newRefstr = vocsClass.Id.ToString() + "-" + newAlfaInstId.ToString() + "-0";

                                        writer.PutStringField(writer.GetFieldIndex("REFSTR"), newRefstr, false);
                                        writer.PutStringField(writer.GetFieldIndex("INSTGUID"), AlfaGuid.New(), false);
                                        writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), strOriginal, false);
                                        writer.PutStringField(writer.GetFieldIndex("SOURCE"), strSource, false);
                                        if (!string.IsNullOrEmpty(translation))
                                            writer.PutStringField(writer.GetFieldIndex("TRANSLATION"), translation);
                                        if (!string.IsNullOrEmpty(customerTranlsation))
                                            writer.PutStringField(writer.GetFieldIndex("CUSTOMER_TRANSLATION"), customerTranlsation);
                                        writer.PutBoolField(writer.GetFieldIndex("AUTOMATED_TRANSLATION"), autoTrans);
                                        writer.PutStringField(writer.GetFieldIndex("ACCESSIBILITY"), accessibility);
                                        writer.PutStringField(writer.GetFieldIndex("HASHED_ID"), vocHashedId);

                                        if (string.IsNullOrEmpty(vocHashedId))
                                            vocHashedId = Sha1Hash(strSource + "_" + strOriginal);
                                        // CULTURE comes from the culture being migrated, since
                                        // each old table held one culture.
                                        writer.PutIntField(writer.GetFieldIndex("CULTURE"), mmc.BaseCulture);
                                        writer.PutIntField(writer.GetFieldIndex("MANDATEMASK"), 1);
                                        writer.PutIntField(writer.GetFieldIndex("ALFA_INSTID"), newAlfaInstId);

                                        bulkCount++;
                                        // every (bulkCount) commit
                                        if (bulkCount >= bulkBaseCount)
                                        {                                            
                                            writer.ApplyBulk();
                                            bulkCount = 0;
                                        }
                                    }
                                    if (bulkCount > 0)
                                    {
                                        writer.ApplyBulk();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // bSuccess keeps its earlier value on success; once false,
                                    // later cultures still run but end their transactions with
                                    // false.
                                    LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                                    errors += "Error migrating old vocs: " + ex.Message + "\r\n";
                                    bSuccess = false;
                                }
                                finally
                                {
                                    if (writer != null)
                                        writer.Close();
                                    ms.DB.EndTransactionInternal(bSuccess);
                                }
                            }
                            
                            // Recorded for deletion whether or not the table had rows.
                            oldDbTables.Add(dbSysTable);
                        }
                        #endregion
                    }

                    // Per-culture tables are dropped only when all cultures succeeded.
                    if (bSuccess)
                    {
                        // Delete Obsolete Tables
                        for (int j = 0; j < oldDbTables.Count; j++)
                        {
                            ms.DB.DeleteTableIfExists(oldDbTables[j]);
                        }
                        // All Done Successfully
                    }
                }
            }
            else
            {
                // Nothing to migrate counts as success, and the old originals table is then
                // dropped as well.
                bSuccess = true;
            }
            #endregion
            // On failure the error text is returned and ALFA_SYSTEMVOCABULARY is kept; on success
            // it is dropped before the empty string is returned.
            if (!bSuccess)
                return errors;
            //Drop Old Table
            ms.DB.DeleteTableIfExists(OLD_DBSYSTABLE);
            return "";
        }

        /// <summary>
        /// Applies the single-vocabulary overload to every vocabulary of the compilation, or only
        /// to the one whose key equals source when source is not empty. Each call passes the
        /// vocabulary's own Source, so the overload's source filter always passes.
        /// </summary>
        public void ObsoleteContentsOriginalTable(AlfaVocCompilation currentVocs, string source = "")
        {
            Dictionary<string, AlfaVocabulary>.Enumerator vocEnum = currentVocs.GetEnumerator();

            while (vocEnum.MoveNext())
            {
                if (!string.IsNullOrEmpty(source))
                {
                    if (vocEnum.Current.Key != source)
                    {
                        continue;
                    }
                }
                AlfaVocabulary voc = vocEnum.Current.Value;
                ObsoleteContentsOriginalTable(voc, voc.Source);
            }
        }

        /// <summary>
        /// Marks every design-template original not yet obsolete as obsolete, with OBSOLETE_DATE
        /// set to now as formatted for the active driver by AlfaSql.GetDateTimeSql; rows already
        /// obsolete keep their earlier date.
        /// </summary>
        public void ObsoleteContentsDesignTemplateStrings()
        {
            string strSql = $" UPDATE {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC} SET OBSOLETE = 1, OBSOLETE_DATE = {AlfaSql.GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver)} WHERE (OBSOLETE IS NULL OR OBSOLETE = 0) ";
            ms.DB.ExecuteSql(strSql);

        }

        /// <summary>
        /// Three updates in a fixed order. First every active original of the vocabulary's source
        /// is marked obsolete. Then, across all sources, active occurrences are marked obsolete
        /// when no original with the same hash and original culture exists, and finally when their
        /// original exists but is obsolete. The last step reads the OBSOLETE flags the first step
        /// has just set.
        /// </summary>
        public void ObsoleteContentsOriginalTable(AlfaVocabulary aVoc, string source = "")
         {
            // An empty source applies the update to aVoc's own source; a non-empty source
            // differing from aVoc.Source makes the call do nothing.
            if (!string.IsNullOrEmpty(source))
            {
                if (aVoc.Source != source)
                {
                    return;
                }
            }
            // The OBSOLETE filter keeps already obsolete rows out of the update, so their
            // OBSOLETE_DATE is preserved.
            string strSql = " UPDATE ALFA_SYS_VOCABULARY \r\n"
                          + " SET OBSOLETE = 1, OBSOLETE_DATE = " + AlfaSql.GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver) + "\r\n"
                          + " WHERE (OBSOLETE IS NULL OR OBSOLETE = 0) \r\n";            
            // The source is quote-escaped by SqlText before being placed in the literal.
            strSql = strSql  + " AND SOURCE = '" + SqlText(aVoc.Source) + "' ";
            ms.DB.ExecuteSql(strSql);                        

            strSql = " UPDATE ALFA_VOC_OCCURRENCES \r\n"
                          + " SET OBSOLETE = 1, OBSOLETE_DATE = " + AlfaSql.GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver) + "\r\n"
                          + " WHERE (OBSOLETE IS NULL OR OBSOLETE = 0) \r\n";
            // Occurrences link to originals by ORI_HASHED_ID = HASHED_ID with equal ORIG_CULTURE;
            // an occurrence whose original row was deleted has no match and becomes obsolete here.
            strSql = strSql + " AND NOT EXISTS ( SELECT 1 FROM ALFA_SYS_VOCABULARY WHERE ALFA_SYS_VOCABULARY.HASHED_ID = ALFA_VOC_OCCURRENCES.ORI_HASHED_ID AND ALFA_SYS_VOCABULARY.ORIG_CULTURE = ALFA_VOC_OCCURRENCES.ORIG_CULTURE )";
            ms.DB.ExecuteSql(strSql);

            strSql = " UPDATE ALFA_VOC_OCCURRENCES \r\n"
                          + " SET OBSOLETE = 1, OBSOLETE_DATE = " + AlfaSql.GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver) + "\r\n"
                          + " WHERE (OBSOLETE IS NULL OR OBSOLETE = 0) \r\n";
            // Catches occurrences whose original still exists but is obsolete, including originals
            // marked by the first update.
            strSql = strSql + " AND EXISTS ( SELECT 1 FROM ALFA_SYS_VOCABULARY WHERE ALFA_SYS_VOCABULARY.HASHED_ID = ALFA_VOC_OCCURRENCES.ORI_HASHED_ID AND OBSOLETE = 1 AND ALFA_SYS_VOCABULARY.ORIG_CULTURE = ALFA_VOC_OCCURRENCES.ORIG_CULTURE ) ";
            ms.DB.ExecuteSql(strSql);
        }

        /// <summary>
        /// Creates the history table with CULTURE, SOURCE, UPDATE_FILE, UPDATE_TIME and the two
        /// counts in the order of DBHISTORY_COLS, since SaveHistory and ReadUpdateHistory address
        /// these columns by position.
        /// </summary>
        public void CreateHistoryTable()
        {
            AlfaDbTable table = new AlfaDbTable(AlfaDBTranslationManager.DBTABLE_HISTORY);
            AlfaDbColumn col = new AlfaDbColumn(AlfaDBTranslationManager.DBHISTORY_COLS.CULTURE.ToString(), AlfaDbColumnType.Integer);
            table.AddColumn(col);

            col = new AlfaDbColumn(AlfaDBTranslationManager.DBHISTORY_COLS.SOURCE.ToString(),AlfaDbColumnType.UnicodeString, 128, false);
            table.AddColumn(col);

            // UPDATE_FILE holds up to 256 non-Unicode characters, while SOURCE holds 128 Unicode
            // characters.
            col = new AlfaDbColumn(AlfaDBTranslationManager.DBHISTORY_COLS.UPDATE_FILE.ToString(), AlfaDbColumnType.String, 256, false);
            table.AddColumn(col);

            col = new AlfaDbColumn(AlfaDBTranslationManager.DBHISTORY_COLS.UPDATE_TIME.ToString(), AlfaDbColumnType.Date);
            table.AddColumn(col);

            col = new AlfaDbColumn(AlfaDBTranslationManager.DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT.ToString(), AlfaDbColumnType.Integer);
            table.AddColumn(col);

            col = new AlfaDbColumn(AlfaDBTranslationManager.DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT.ToString(), AlfaDbColumnType.Integer);
            table.AddColumn(col);

            db.CreateTable(table);
        }
        /// <summary>
        /// Drops the whole history table; SaveHistory creates it again on its next call.
        /// </summary>
        public void DeleteHistoryTable()
        {
            db.DeleteTableIfExists(AlfaDBTranslationManager.DBTABLE_HISTORY);
        }

        /// <summary>
        /// Deletes all history rows but keeps the table; a missing table is skipped, and any
        /// database error is only logged, so the caller gets no signal of failure.
        /// </summary>
        public void EmptyHistoryTable()
        {

            try
            {
                if (db.IsTableInDatabase(AlfaDBTranslationManager.DBTABLE_HISTORY))
                {
                    string strSql = "DELETE FROM ALFA_VOCABULARY_HISTORY";
                    db.ExecuteSql(strSql);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
        }
         

        /// <summary>
        /// Builds the compilation of all originals, one AlfaVocabulary per source, each with the
        /// invariant culture. The older ALFA_SYSTEMVOCABULARY is read while it exists, otherwise
        /// ALFA_SYS_VOCABULARY; with neither no rows are read. Rows of source Extensions are left
        /// out, and the PLATFORM, DesignTemplates, METAMODEL and GUIDEPAGES vocabularies exist in
        /// the result even without rows.
        /// </summary>
        public AlfaVocCompilation ReadOriginalCompilation()
        {
            AlfaVocCompilation comp = new AlfaVocCompilation();

            // isHesaplama turns false only when neither originals table exists, and the read is
            // then skipped.
            bool isHesaplama = true;
            string DBSYSTABLE = DBTABLE_SYS_VOC;
            if (db.IsTableInDatabase(OLD_DBSYSTABLE))
            {
                DBSYSTABLE = OLD_DBSYSTABLE;
            }
            else if (db.IsTableInDatabase(DBSYSTABLE) == false)
            {
                isHesaplama = false;
            }

            if (isHesaplama)
            {
                // != 'Extensions' also leaves out rows whose SOURCE is NULL, because a comparison
                // with NULL is never true in SQL.
                string strSql = "SELECT * FROM " + DBSYSTABLE + " WHERE SOURCE != 'Extensions' ";
                
                using (AlfaDbReader reader = db.CreateReader())
                {
                    reader.Execute(strSql);
                    reader.Init();

                    // Each optional column's index is checked against -1 below, so the same loop
                    // reads both the full new table and the three-column old table; ORIGINAL,
                    // SOURCE and ACCESSIBILITY are read without a check and have to exist in
                    // either.
                    int refIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.REFSTR.ToString());
                    int GUIDIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.INSTGUID.ToString());
                    int origIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.ORIGINAL.ToString());
                    int sourceIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.SOURCE.ToString());
                    int accessIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.ACCESSIBILITY.ToString());
                    int hashedIdIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.HASHED_ID.ToString());
                    int obsoleteIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.OBSOLETE.ToString());
                    int scInfoIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.SOURCE_CONTEXT.ToString());
                    int createDateindx = reader.GetFieldIndex(DBSYSTABLE_COLS.CREATE_DATE.ToString());
                    int reviewDateindx = reader.GetFieldIndex(DBSYSTABLE_COLS.REVIEW_DATE.ToString());
                    int reviewerindx = reader.GetFieldIndex(DBSYSTABLE_COLS.REVIEWER.ToString());
                    int obsoleteDateIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.OBSOLETE_DATE.ToString());
                    int implementationDateIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.IMPLEMENTATION_DATE.ToString());
                    int implementerIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.IMPLEMENTER.ToString());
                    int changeRequestedIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.CHANGE_REQUESTED.ToString());
                    int proposedChangeIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.PROPOSED_CHANGE.ToString());
                    int reviewCommentIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.REVIEW_COMMENT.ToString());
                    int implementedChangeIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.IMPLEMENTED_CHANGE.ToString());
                    int implementationCommentIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.IMPLEMENTATION_COMMENT.ToString());
                    int replacesIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.REPLACES.ToString());
                    int origCultureIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.ORIG_CULTURE.ToString());
                    int devOwnerIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.DEVOWNER.ToString());
                    int scDetail = reader.GetFieldIndex(DBSYSTABLE_COLS.SOURCE_CONTEXT_DETAIL.ToString());
                    int requiresReviewDiscussion = reader.GetFieldIndex(DBSYSTABLE_COLS.REQUIRESREVIEWDISCUSSION.ToString());
                    int requiresDeveloperReview = reader.GetFieldIndex(DBSYSTABLE_COLS.REQUIRESDEVELOPERREVIEW.ToString());
                    int automaticallyImplemented = reader.GetFieldIndex(DBSYSTABLE_COLS.AUTOMATICALLY_IMPLEMENTED.ToString());
                    int changeSetIdIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.CHANGESET_ID.ToString());
                    int workItemIdIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.WORK_ITEM_ID.ToString());
                    int isMasterOriginalIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.IS_MASTER_ORIGINAL.ToString());

                    while (reader.NextRecord())
                    {
                        bool info;
                        
                        AlfaVocEntry entry = new AlfaVocEntry();
                        if(refIndx > -1)
                            entry.Reference = reader.GetReferenceField(refIndx, out info);
                        if (GUIDIndx > -1)
                            entry.InstGuid = reader.GetStringField(GUIDIndx, out info);
                        entry.Original = reader.GetStringField(origIndx, out info);
                        string strSource = reader.GetStringField(sourceIndx, out info);

                        string acc = reader.GetStringField(accessIndx, out info);                        
                        // The stored text is turned back into an accessibility value by
                        // AccessibilityUtils.Parse; the writers store
                        // entry.Accessibility.ToString().
                        entry.Accessibility = AccessibilityUtils.Parse(acc);
                        if (hashedIdIndx > -1)
                            entry.HashedId = reader.GetStringField(hashedIdIndx, out info);
                        if (obsoleteIndx > -1)
                            entry.Obsolete = reader.GetBoolField(obsoleteIndx, out info);
                        // SOURCE_CONTEXT holds the serialized source-context info;
                        // ReadSourceContextInfo restores it on the entry and SaveOriginalTable
                        // writes it back through SourceContextInfo().
                        if (scInfoIndx > -1)
                            entry.ReadSourceContextInfo(reader.GetStringField(scInfoIndx, out info));

                        if (createDateindx > -1)
                            entry.CreateDate = reader.GetDateTimeField(createDateindx, out info);
                        if (reviewDateindx > -1)
                            entry.ReviewDate = reader.GetDateTimeField(reviewDateindx, out info);
                        if (reviewerindx > -1)
                            entry.Reviewer = reader.GetReferenceField(reviewerindx, out info);
                        if (obsoleteDateIndx > -1)
                            entry.ObsoleteDate = reader.GetDateTimeField(obsoleteDateIndx, out info);
                        if (implementationDateIndx > -1)
                            entry.ImplementationDate = reader.GetDateTimeField(implementationDateIndx, out info);
                        if (implementerIndx > -1)
                            entry.Implementer = reader.GetReferenceField(implementerIndx, out info);
                        if (changeRequestedIndx > -1)
                            entry.ChangeRequested = reader.GetBoolField(changeRequestedIndx, out info);
                        if (proposedChangeIndx > -1)
                            entry.ProposedChange = reader.GetStringField(proposedChangeIndx, out info);
                        if (reviewCommentIndx > -1)
                            entry.ReviewComment = reader.GetStringField(reviewCommentIndx, out info);
                        if (implementedChangeIndx > -1)
                            entry.ImplementedChange = reader.GetStringField(implementedChangeIndx, out info);
                        if (implementationCommentIndx > -1)
                            entry.ImplementationComment = reader.GetStringField(implementationCommentIndx, out info);
                        if (replacesIndx > -1)
                            entry.Replaces = reader.GetReferenceField(replacesIndx, out info);
                        if (origCultureIndx > -1)
                            entry.OrigCulture = reader.GetIntField(origCultureIndx, out info);
                        // An ORIG_CULTURE read as int.MinValue, which this code treats as missing,
                        // becomes 1033; SaveOriginalTable applies the same default before writing.
                        if (entry.OrigCulture == int.MinValue)
                            entry.OrigCulture = 1033;
                        if (devOwnerIndx > -1)
                            entry.DevOwner = reader.GetStringField(devOwnerIndx, out info);
                        if (scDetail > -1)
                            entry.SourceContextDetail = reader.GetStringField(scDetail, out info);
                        if (requiresReviewDiscussion > -1)
                            entry.RequiresReviewDiscussion = reader.GetBoolField(requiresReviewDiscussion, out info);
                        if (requiresDeveloperReview > -1)
                            entry.RequiresDeveloperReview = reader.GetBoolField(requiresDeveloperReview, out info);
                        if (automaticallyImplemented > -1)
                            entry.AutomaticallyImplemented = reader.GetBoolField(automaticallyImplemented, out info);
                        if (changeSetIdIndx > -1)
                            entry.ChangesetId = reader.GetStringField(changeSetIdIndx, out info);
                        if (workItemIdIndx > -1)
                            entry.WorkitemId = reader.GetStringField(workItemIdIndx, out info);
                        if (isMasterOriginalIndx > -1)
                            entry.IsMasterOriginal = reader.GetBoolField(isMasterOriginalIndx, out info);

                        Tr.RescanString(entry);
                        
                        // Entries are grouped by SOURCE; the first row of a new source creates its
                        // vocabulary with the invariant culture's LCID.
                        AlfaVocabulary voc = comp.GetVocabulary(strSource);

                        if (voc == null)
                        {
                            voc = new AlfaVocabulary(CultureInfo.InvariantCulture.LCID, strSource);
                            comp.AddVocabulary(voc);
                        }
                        voc.Entries.Add(entry);
                    }
                }
            }
        
            // These four vocabularies are ensured after reading, so they are present even when the
            // table is missing or holds no rows for them.
            comp.CreateVocIfNotExists("PLATFORM");
            comp.CreateVocIfNotExists("DesignTemplates");
            comp.CreateVocIfNotExists("METAMODEL");
            comp.CreateVocIfNotExists("GUIDEPAGES");
            return comp;
        }

        /// <summary>
        /// Reads every occurrence row with only REFSTR, OCC_HASHED_ID and WORK_ITEM_URL; columns
        /// not found leave the entry's defaults. Unlike ReadDesignTemplateOriginals it does not
        /// first check that the table exists. SaveVocabularyOccurrences takes a list of the same
        /// type and matches rows back by OCC_HASHED_ID.
        /// </summary>
        public List<AlfaVocEntryOccurrences> ReadVocOccurrences()
        {
            List<AlfaVocEntryOccurrences> list = new List<AlfaVocEntryOccurrences>();

            string strSql = "SELECT * FROM " + DBTABLE_VOC_OCCURRENCES;

            using (AlfaDbReader reader = db.CreateReader())
            {
                reader.Execute(strSql);
                reader.Init();

                int refIndx = reader.GetFieldIndex("REFSTR");
                int hashIndx = reader.GetFieldIndex("OCC_HASHED_ID");
                int workItemIndx = reader.GetFieldIndex("WORK_ITEM_URL");

                while (reader.NextRecord())
                {
                    bool info;
                    AlfaVocEntryOccurrences entry = new AlfaVocEntryOccurrences();
                    if (refIndx > -1)
                        entry.Reference = reader.GetReferenceField(refIndx, out info);
                    if (hashIndx > -1)
                        entry.HashedId = reader.GetStringField(hashIndx, out info);
                    if (workItemIndx > -1)
                        entry.WorkitemUrl = reader.GetStringField(workItemIndx, out info);

                    list.Add(entry);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads all design-template originals into a list; a missing table gives an empty list.
        /// CLASSNAME, FIELDNAME, MEMBERNAME and ORIGINAL are read without an index check, the other
        /// columns only when present.
        /// </summary>
        public AlfaDesignTemplateOriginals ReadDesignTemplateOriginals()
        {
            AlfaDesignTemplateOriginals list = new AlfaDesignTemplateOriginals();

            if (!db.IsTableInDatabase(AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC))
            {
                return list;
            }


            string strSql = "SELECT * FROM " + AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC;

            using (AlfaDbReader reader = db.CreateReader())
            {
                reader.Execute(strSql);
                reader.Init();

                int refIndx = reader.GetFieldIndex("REFSTR");
                int ClassNameIndx = reader.GetFieldIndex("CLASSNAME");
                int FieldNameIndx = reader.GetFieldIndex("FIELDNAME");
                int MemberNameIndx = reader.GetFieldIndex("MEMBERNAME");
                int origIndx = reader.GetFieldIndex("ORIGINAL");
                int CreateDateIndx = reader.GetFieldIndex("CREATE_DATE");
                int UpdateDateIndx = reader.GetFieldIndex("UPDATE_DATE");
                int IdentifierIndx = reader.GetFieldIndex("IDENTIFIERPATH");
                int ReviewerIndx = reader.GetFieldIndex("REVIEWER");
                int RequiresDiscIndx = reader.GetFieldIndex("REQUIRES_DISCUSSION");
                int CommentsIndx = reader.GetFieldIndex("A_COMMENTS");
                int LastOriginalIndx = reader.GetFieldIndex("LASTORIGINAL");
                int CS_FileNameIndx = reader.GetFieldIndex("CS_FILENAME");
                int ObsoleteIndx = reader.GetFieldIndex("OBSOLETE");
                int ObsoleteDateIndx = reader.GetFieldIndex("OBSOLETE_DATE");

                while (reader.NextRecord())
                {
                    bool info;

                    AlfaDesignTemplateOriginal entry = new AlfaDesignTemplateOriginal();
                    // REFSTR is what SaveDesignTemplateStrings uses to tell entries already in the
                    // table from new ones: entries with a REFSTR are updated, entries without one
                    // are matched by path or inserted.
                    if (refIndx > -1)
                        entry.Refstr = reader.GetReferenceField(refIndx, out info);
                    entry.ClassName = reader.GetStringField(ClassNameIndx, out info);
                    entry.FieldName = reader.GetStringField(FieldNameIndx, out info);
                    entry.MemberName = reader.GetStringField(MemberNameIndx, out info);
                    entry.Original = reader.GetStringField(origIndx, out info);                    

                    if (CreateDateIndx > -1)
                        entry.CreateDate = reader.GetDateTimeField(CreateDateIndx, out info);
                    if (UpdateDateIndx > -1)
                        entry.LastUpdate = reader.GetDateTimeField(UpdateDateIndx, out info);
                    if (IdentifierIndx > -1)
                        entry.Identifier = reader.GetStringField(IdentifierIndx, out info);
                    if (ReviewerIndx > -1)
                        entry.Reviewer = reader.GetReferenceField(ReviewerIndx, out info);
                    if (RequiresDiscIndx > -1)
                        entry.RequiresDiscussion = reader.GetBoolField(RequiresDiscIndx, out info);
                    if (CommentsIndx > -1)
                        entry.Comments = reader.GetStringField(CommentsIndx, out info);
                    if (LastOriginalIndx > -1)
                        entry.LastOriginal = reader.GetStringField(LastOriginalIndx, out info);
                    if (CS_FileNameIndx > -1)
                        entry.CS_FileName = reader.GetStringField(CS_FileNameIndx, out info);
                    if (ObsoleteIndx > -1)
                        entry.Obsolete = reader.GetBoolField(ObsoleteIndx, out info);
                    if (ObsoleteDateIndx > -1)
                        entry.ObsoleteDate = reader.GetDateTimeField(ObsoleteDateIndx, out info);

                    list.Add(entry);
                }
            }

            return list;
        }

        /// <summary>
        /// Appends one message per text longer than 2000 characters, labelled by kind, so one entry
        /// can add up to three messages. 2000 is also the size of the ORIGINAL and translation
        /// columns CreateEmptyTmpTranslationTable creates.
        /// </summary>
        public void CheckStringLength(AlfaVocabulary aVoc, AlfaStrArray errors)
        {
            Dictionary<string, AlfaVocEntry>.Enumerator entryEnum = aVoc.Entries.GetEnumerator();

            while (entryEnum.MoveNext())
            {
                AlfaVocEntry entry = entryEnum.Current.Value;
                if (entry.Original.Length > 2000)
                {
                    errors.Add("Original:" + entry.Original);
                }
                if (entry.Translation.Length > 2000)
                {
                    errors.Add("Standard Translation:" + entry.Translation);
                }
                if (entry.CustomerTranslation.Length > 2000)
                {
                    errors.Add("Custom Translation:" + entry.CustomerTranslation);
                }
            }
        }

        /// <summary>
        /// Writes the occurrences of entries that carry source-context info: one row per entry and
        /// context key, keyed by OCC_HASHED_ID. Rows are first built in memory and bulk-inserted
        /// into an empty copy of ALFA_VOC_OCCURRENCES; existing occurrences are updated from it,
        /// matched copy rows are deleted, and the remainder is inserted with new ids. Errors are
        /// logged and not rethrown, and the copy table is dropped in finally.
        /// </summary>
        private void SaveOccurrences(List<AlfaVocEntry> vocEntriesToCheck, AlfaStrArray sources, bool bObsoleteEntries)
        {
            AlfaClass occClass = ms.FindClassByName(DBTABLE_VOC_OCCURRENCES);
            if (occClass == null)
            {
                return;
            }
            // The copy table has the occurrence table's columns and no rows; it is created before
            // the empty-list check below.
            AlfaClass tmpOccClass = CreateTmpClass(occClass);

            // The copy table was already created above, so it is dropped before this early
            // return.
            if (vocEntriesToCheck.Count == 0)
            {
                ms.DB.DeleteTableIfExists(tmpOccClass.DBTableName);
                return;
            }

            AlfaInstArray tempInstances = new AlfaInstArray();

            try
            {
                // When obsoleting, every active occurrence of the saved sources is marked obsolete
                // first; the UPDATE from the copy table further down writes back each
                // still-produced occurrence's own OBSOLETE value, so occurrences not produced
                // again stay obsolete.
                if (bObsoleteEntries)
                {
                    // With no sources the filter becomes SOURCE IN (''), matching only rows whose
                    // source is the empty string.
                    string strSourceIn = "('')";
                    if (sources.Count > 0)
                    {
                        strSourceIn = sources.ToString_NativeSql();
                    }
                    string strOccObsolete = "UPDATE " + occClass.DBTableName + " SET OBSOLETE = 1, OBSOLETE_DATE = GETDATE() WHERE ISNULL(OBSOLETE,0) = 0 ";
                    strOccObsolete = strOccObsolete + " AND SOURCE IN " + strSourceIn;
                    ms.ExecuteNativeSqlDirect(strOccObsolete);
                }

                try
                {
                    LogHelper.WriteDebug(LogSubjects.General, "SaveOccurrencesAmm start", null);

                    LogHelper.WriteDebug(LogSubjects.General, "Reserve instances", null);

                    AlfaClass sysVocClass = ms.FindClassByName(DBTABLE_SYS_VOC);

                    // strInstID numbers the copy-table rows only, starting at 1; real ids are
                    // assigned later in SQL from a fresh reservation.
                    long strInstID = 1;

                    
                    LogHelper.WriteDebug(LogSubjects.General, "generate Create/Update instances in memory", null);

                    for (int i = 0; i < vocEntriesToCheck.Count; i++)
                    {
                        AlfaVocEntry entry = vocEntriesToCheck[i];
                        // SourceContextInfoHash maps a source-context key to its technical info;
                        // each pair becomes one occurrence, and an entry with none produces no
                        // rows.
                        Hashtable ht = entry.SourceContextInfoHash;
                        if (ht.Count == 0)
                            continue;

                        foreach (DictionaryEntry dictEntry in ht)
                        {
                            string sCompKey = (string)dictEntry.Key;
                            string sOccTechInfo = (string)dictEntry.Value;
                            // OCC_HASHED_ID hashes the original's hash, the key and the info
                            // joined by underscores, e.g. "<HashedId>_K_I" for key K and info I;
                            // the same original used in two places gives two occurrence hashes.
                            string vocOccHashedId = Sha1Hash(entry.HashedId + "_" + (sCompKey) + "_" + (sOccTechInfo));

                            AlfaInstance inst = tmpOccClass.CreateInstance(strInstID);
                            strInstID++;

                            inst.PutValue(DBVOCTABLE_COLS.ORIGINAL.ToString(), entry.Original);
                            inst.PutValue(DBVOCTABLE_COLS.SOURCE.ToString(), entry.Source);
                            inst.PutValue("ORI_HASHED_ID", entry.HashedId.ToString());

                            inst.PutValue(DBSYSTABLE_COLS.OBSOLETE.ToString(), entry.Obsolete);
                            inst.PutValue("SOURCE_CONTEXT", sCompKey);
                            inst.PutValue("SOURCE_TECHINFO", sOccTechInfo);
                            // A CreateDate equal to DateTime.MinValue, which is also
                            // default(DateTime), counts as unset and is replaced by the current
                            // time.
                            if (entry.CreateDate != default(DateTime) && entry.CreateDate != DateTime.MinValue)
                                inst.PutValue("CREATE_DATE", entry.CreateDate);
                            else
                                inst.PutValue("CREATE_DATE", DateTime.Now);
                            // Only obsolete entries carry an OBSOLETE_DATE, falling back to now
                            // when the entry has none.
                            if (entry.Obsolete)
                            {
                                if (entry.ObsoleteDate != default(DateTime) && entry.ObsoleteDate != DateTime.MinValue)
                                    inst.PutValue("OBSOLETE_DATE", entry.ObsoleteDate);
                                else
                                    inst.PutValue("OBSOLETE_DATE", DateTime.Now);
                            }

                            // ORIGINAL_REF points at the ALFA_SYS_VOCABULARY row: the class id is
                            // the originals class, instance and company ids come from the entry's
                            // Reference, which SaveOriginalTable sets to the saved original's
                            // reference before calling this method.
                            if (!AlfaReference.IsNullOrEmpty(entry.Reference))
                            {
                                AlfaReference origRef = new AlfaReference(sysVocClass.Id, entry.Reference.InstanceId, entry.Reference.CompanyId);
                                inst.PutValue("ORIGINAL_REF", origRef);
                            }
                            inst.PutValue("OCC_HASHED_ID", vocOccHashedId);
                            inst.PutValue("ORIG_CULTURE", entry.OrigCulture);
                            tempInstances.Add(inst);
                        }
                    }

                    LogHelper.WriteDebug(LogSubjects.General, "RestoreInstances", null);
                    if (tempInstances.Count > 0)
                    {
                        // Bulk-inserts the in-memory rows into the copy table, 5,000 per apply.
                        AddVocInstancesBulk(tempInstances, tmpOccClass);

                        string DBTABLE_OCC_TMP = tmpOccClass.DBTableName;

                        // Existing occurrences, matched by OCC_HASHED_ID and ORIG_CULTURE, take
                        // the copy's OBSOLETE flag and date, original reference and original hash;
                        // their other columns, such as CREATE_DATE and WORK_ITEM_URL, are kept.
                        string strSql = " UPDATE ALFA_VOC_OCCURRENCES ";
                        strSql += " SET OBSOLETE = B.OBSOLETE ";
                        strSql += " , OBSOLETE_DATE = B.OBSOLETE_DATE ";
                        strSql += " , ORIGINAL_REF = B.ORIGINAL_REF ";
                        strSql += " , ORI_HASHED_ID = B.ORI_HASHED_ID ";

                        strSql += " FROM ALFA_VOC_OCCURRENCES A ";
                        strSql += " JOIN " + DBTABLE_OCC_TMP + " B ";
                        strSql += "     ON A.OCC_HASHED_ID = B.OCC_HASHED_ID AND A.ORIG_CULTURE = B.ORIG_CULTURE ";

                        ms.ExecuteNativeSqlDirect(strSql);

                        // After the update, copy rows already known by occurrence hash and
                        // original culture are removed. Only the rows left over are inserted.
                        string deleteSql = "DELETE FROM " + DBTABLE_OCC_TMP + " \r\n";
                        deleteSql += $" WHERE EXISTS (SELECT 1 FROM {AlfaDBTranslationManager.DBTABLE_VOC_OCCURRENCES} O  WHERE O.OCC_HASHED_ID = {DBTABLE_OCC_TMP}.OCC_HASHED_ID AND O.ORIG_CULTURE = {DBTABLE_OCC_TMP}.ORIG_CULTURE ) ";
                        ms.ExecuteNativeSqlDirect(deleteSql);

                        strSql = "SELECT COUNT(1) AS A_TOTAL FROM " + DBTABLE_OCC_TMP;
                        // knownInstCount is the number of rows still in the copy table, that is,
                        // occurrences not yet in ALFA_VOC_OCCURRENCES.
                        int knownInstCount = ms.GetDataSetSql(strSql).GetInt(0, "A_TOTAL");

                        if (knownInstCount > 0)
                        {
                            // New ids are strInstID + row number, with the row number starting at
                            // 1. For example, a reservation returning 500 gives 501, 502, and so
                            // on. One id more than the row count is reserved for that.
                            strInstID = ms.DB.ReserveInstanceId(occClass.Id, knownInstCount + 1);

                            string insertSql = " INSERT INTO ALFA_VOC_OCCURRENCES (REFSTR, INSTGUID, ORIGINAL, SOURCE, ORI_HASHED_ID, OBSOLETE, SOURCE_CONTEXT, SOURCE_TECHINFO, CREATE_DATE, OBSOLETE_DATE, ORIGINAL_REF, OCC_HASHED_ID, ORIG_CULTURE, WORK_ITEM_URL, MANDATEMASK, ALFA_INSTID)  SELECT ";

                            // REFSTR is built in SQL as classId-newId-0; SQL Server uses CONCAT
                            // and the other branch the || operator.
                            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                            {
                                insertSql = insertSql + " CONCAT('" + occClass.Id.ToString() + "-',CONCAT(TMP1.ALFA_INSTID_NEW,'-0')) AS REFSTR, \r\n";
                            }
                            else
                            {
                                insertSql = insertSql + " '" + occClass.Id.ToString() + "-'||TMP1.ALFA_INSTID_NEW||'-0' AS REFSTR, \r\n";
                            }

                            // New rows get CREATE_DATE = now from AlfaSql.GetDateTimeSql instead
                            // of the copy's CREATE_DATE; INSTGUID and ALFA_INSTID come from the
                            // columns the inner query computes.
                            insertSql = insertSql + " TMP1.INSTGUID_NEW, TMP1.ORIGINAL, TMP1.SOURCE, TMP1.ORI_HASHED_ID, TMP1.OBSOLETE, TMP1.SOURCE_CONTEXT, TMP1.SOURCE_TECHINFO, " + AlfaSql.GetDateTimeSql(DateTime.Now, ms.Alias.DatabaseDriver) + " AS CREATE_DATE, TMP1.OBSOLETE_DATE, TMP1.ORIGINAL_REF, TMP1.OCC_HASHED_ID, TMP1.ORIG_CULTURE, TMP1.WORK_ITEM_URL, TMP1.MANDATEMASK, TMP1.ALFA_INSTID_NEW";

                            insertSql += " FROM (\t \r\n";
                            insertSql += " SELECT TMP.*, ";
                            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                            {
                                // ROW_NUMBER ordered by ORIGINAL numbers the new rows from 1, so
                                // ids run from strInstID + 1 upward; the Oracle branch uses
                                // ROWNUM, which also starts at 1.
                                insertSql = insertSql + " " + strInstID + " + ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) AS ALFA_INSTID_NEW ";
                                // NEWID() without its dashes is 32 hex characters, and SQL
                                // Server's SUBSTRING from position 0 with length 33 returns those
                                // first 32; the Oracle branch draws a 33-character random string
                                // instead.
                                insertSql += " , SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33) AS INSTGUID_NEW \r\n";
                            }
                            else
                            {
                                insertSql = insertSql + " " + strInstID + " + ROWNUM AS ALFA_INSTID_NEW ";
                                insertSql += " , dbms_random.string('X', 33) AS INSTGUID_NEW\t\r\n";
                            }

                            insertSql = insertSql + " FROM " + DBTABLE_OCC_TMP + " TMP ) TMP1 \r\n";
                            ms.ExecuteNativeSqlDirect(insertSql);
                        }
                    }

                    LogHelper.WriteDebug(LogSubjects.General, "Save Occurrences End", null);
                }
                catch (Exception ex)
                {
                    // Errors while building or merging occurrences are logged and not rethrown, so
                    // SaveOriginalTable continues and the originals already written stay.
                    LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                }

            }
            catch (Exception ex2)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex2.Message, ex2);
            }
            finally
            {
                // Drops the copy table on every path once it was created.
                if(tmpOccClass != null) 
                    ms.DB.DeleteTableIfExists(tmpOccClass.DBTableName);
            }

        }

        /// <summary>
        /// Writes the originals of one vocabulary into the older ALFA_SYSTEMVOCABULARY with only
        /// ORIGINAL, SOURCE and ACCESSIBILITY. Entries are de-duplicated by original + "_" +
        /// source, and originals over 600 characters are reported through errInfo when given and
        /// not written. Rows are only appended; DeleteFromOldOriginalTable removes a source's
        /// earlier rows.
        /// </summary>
        public void SaveOriginalTableOldVersion(AlfaVocabulary aVoc, ITranslationErrorInfo errInfo)
        {
            AlfaDbWriter writer = null;
            db.StartTransactionInternal();
            bool bSuccess = false;
            Hashtable ht = new Hashtable();
            Dictionary<string, AlfaVocEntry>.Enumerator entryEnum = aVoc.Entries.GetEnumerator();
            while (entryEnum.MoveNext())
            {
                AlfaVocEntry entry = entryEnum.Current.Value;
                // Original Save in source PLATFORM gives key "Save_PLATFORM"; a later entry with
                // the same original in this vocabulary is dropped without a report.
                string key = entry.Original + "_" + aVoc.Source;
                if (!ht.Contains(key))
                {
                    // An over-long original never enters ht, so every entry holding it is reported
                    // again.
                    if (entry.Original.Length > 600)
                    {
                        if (errInfo != null)
                            errInfo.AddTrNotSavedOriginal(aVoc.Source, entry);
                        continue;
                    }
                    else
                    {
                        ht.Add(key, entry);
                    }
                }
            }

            try
            {
                writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                writer.Open(OLD_DBSYSTABLE);
                int bulkCount = 0;
                int bulkBaseCount = 5000;
                IDictionaryEnumerator htEnum = ht.GetEnumerator();
                while (htEnum.MoveNext())
                {
                    AlfaVocEntry entry = (AlfaVocEntry)htEnum.Value;
                    writer.AddRecord();
                    writer.PutStringField(writer.GetFieldIndex(DBSYSTABLE_COLS.ORIGINAL.ToString()), entry.Original, false);
                    writer.PutStringField(writer.GetFieldIndex(DBSYSTABLE_COLS.SOURCE.ToString()), aVoc.Source.ToString());
                    writer.PutStringField(writer.GetFieldIndex(DBSYSTABLE_COLS.ACCESSIBILITY.ToString()), entry.Accessibility.ToString());
                    bulkCount++;
                    // every (bulkCount) commit
                    if (bulkCount >= bulkBaseCount)
                    {
                        writer.ApplyBulk();
                        bulkCount = 0;
                    }
                }
                if (bulkCount > 0)
                {
                    writer.ApplyBulk();
                }
                bSuccess = true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                db.EndTransactionInternal(bSuccess);
            }
            return;
        }

        /// <summary>
        /// Records one rescan in ALFA_SYSVOC_RESCAN with the current user, executedBy as text and
        /// the current time. Nothing is recorded for ScanExecutedBy.Undefined, the default, or when
        /// the log class is not in the model.
        /// </summary>
        public void SaveScanDate(AlfaTranslationManager.ScanExecutedBy executedBy = AlfaTranslationManager.ScanExecutedBy.Undefined)
        {
            if (executedBy != AlfaTranslationManager.ScanExecutedBy.Undefined)
            {
                AlfaClass logClass = ms.FindClassByName(DBTABLE_SYSVOC_RESCAN_LOG);
                if (logClass != null)
                {
                    AlfaInstArray insts = new AlfaInstArray();
                    AlfaInstance inst = ms.CreateInstance(logClass);
                    inst.PutValue("USER", ms.User.Reference);
                    inst.PutValue("EXECUTEDBY", executedBy.ToString());
                    inst.PutValue("SCAN_DATE", DateTime.Now);
                    insts.Add(inst);
                    ms.DB.InsertInstances(logClass, insts);
                }
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when the log table is missing or the query yields no data set,
        /// otherwise the largest SCAN_DATE. With an empty table MAX returns one row holding NULL,
        /// so the result is whatever GetDate gives for a null value.
        /// </summary>
        public DateTime GetLastScanDate()
        {
            if (!db.IsTableInDatabase(DBTABLE_SYSVOC_RESCAN_LOG))
            {
                return DateTime.MinValue;
            }
            string strSql = "SELECT MAX(SCAN_DATE) AS SCAN_DATE FROM ALFA_SYSVOC_RESCAN";
            AlfaDataSet ds = ms.GetDataSetSql(strSql);
            if (ds == null)
            {
                return DateTime.MinValue;
            }
            return ds.GetDate(0, "SCAN_DATE");
        }

        /// <summary>
        /// Merges design-template originals into ALFA_DESIGNTEMPLATE_ORIGINALS through three
        /// staging tables: tmpTableNameNewEntries holds entries that already have a REFSTR and
        /// updates rows by REFSTR; tmpTableName holds entries without one; tmpTable2Name receives
        /// those of them whose IDENTIFIERPATH already exists and updates rows by path. Unchanged
        /// rows are filtered out first, the rest of tmpTableName is inserted with new ids, and
        /// finally drops all three tables.
        /// </summary>
        public virtual void SaveDesignTemplateStrings(AlfaDesignTemplateOriginals entries, ITranslationErrorInfo errInfo)
        {
            // Each staging name is "T" plus the first 23 characters of a new AlfaGuid with dashes
            // removed, 24 characters in all.
            string tmpTableNameNewEntries = "T" + AlfaGuid.New().Replace("-", "").Substring(0, 23);
            string tmpTableName = "T" + AlfaGuid.New().Replace("-", "").Substring(0, 23);
            string tmpTable2Name = "T" + AlfaGuid.New().Replace("-", "").Substring(0, 23);

            try
            {
                // Without the main table there is nothing to merge into; finally still runs
                // DeleteTableIfExists on the three names.
                if (!ms.DB.IsTableInDatabase(AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC))
                {
                    return;
                }

                int countNew = 0;

                int totalNewEntries = 0;

                #region Delete old tables 
                // Drops any table already holding one of the generated names before the CREATE
                // statements.
                ms.DB.DeleteTableIfExists(tmpTableNameNewEntries);
                ms.DB.DeleteTableIfExists(tmpTableName);
                ms.DB.DeleteTableIfExists(tmpTable2Name);

                #endregion

                #region Create Temporary Tables In DB
                string strSql = "";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTableNameNewEntries + " AS ";
                }
                // The statement creates the staging table with the selected columns; only rows
                // whose CLASSNAME is 'NAN' would be copied along.
                strSql += " SELECT REFSTR, ORIGINAL, CLASSNAME,FIELDNAME,MEMBERNAME,CREATE_DATE,UPDATE_DATE,IDENTIFIERPATH,REVIEWER,REQUIRES_DISCUSSION,A_COMMENTS,CS_FILENAME,LASTORIGINAL,OBSOLETE,OBSOLETE_DATE ";
                if (ms.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " INTO " + tmpTableNameNewEntries + " ";
                }
                strSql += " FROM ALFA_DESIGNTEMPLATE_ORIGINALS WHERE CLASSNAME = 'NAN'";

                ms.DB.ExecuteSql(strSql);

                 
                strSql = "";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTableName + " AS ";
                }
                // Same layout without REFSTR: these rows get a REFSTR only in the final INSERT.
                strSql += " SELECT ORIGINAL, CLASSNAME,FIELDNAME,MEMBERNAME,CREATE_DATE,UPDATE_DATE,IDENTIFIERPATH,REVIEWER,REQUIRES_DISCUSSION,A_COMMENTS,CS_FILENAME,LASTORIGINAL,OBSOLETE,OBSOLETE_DATE ";                 
                if (ms.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " INTO " + tmpTableName + " ";
                }
                strSql += " FROM ALFA_DESIGNTEMPLATE_ORIGINALS WHERE CLASSNAME = 'NAN'";

                ms.DB.ExecuteSql(strSql);

                strSql = "";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTable2Name + " AS ";
                }
                strSql += " SELECT ORIGINAL, CLASSNAME,FIELDNAME,MEMBERNAME,CREATE_DATE,UPDATE_DATE,IDENTIFIERPATH,REVIEWER,REQUIRES_DISCUSSION,A_COMMENTS,CS_FILENAME,LASTORIGINAL,OBSOLETE,OBSOLETE_DATE ";
                if (ms.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " INTO " + tmpTable2Name + " ";
                }
                strSql += " FROM ALFA_DESIGNTEMPLATE_ORIGINALS WHERE CLASSNAME = 'NAN'";

                ms.DB.ExecuteSql(strSql);

                // Indexes serve the later joins: REFSTR for updating existing entries and
                // IDENTIFIERPATH for the path-matched update; tmpTableName gets no index.
                ms.DB.ExecuteSql($"CREATE INDEX {tmpTableNameNewEntries}I on {tmpTableNameNewEntries}(REFSTR)");
                ms.DB.ExecuteSql($"CREATE INDEX {tmpTable2Name}I on {tmpTable2Name}(IDENTIFIERPATH)");

                #endregion

                #region Copy from Entries To Temporary Tables

                // aClass supplies the class id for new REFSTR values and the id reservation.
                AlfaClass aClass = ms.FindClassByName(DBTABLE_DESIGNTEMPLATE_SYS_VOC);
                AlfaDbWriter writer = null;
                db.StartTransactionInternal();
                bool bSuccess = false;
                if (aClass != null)
                {
                    try
                    {
                        writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                        writer.Open(tmpTableNameNewEntries);
                        int bulkCount = 0;
                        int bulkBaseCount = 5000;
                        for (int i = 0; i < entries.Count; i++)
                        {
                            AlfaDesignTemplateOriginal entry = entries.Entries[i];
                            // First pass: only entries that already have a REFSTR go into the
                            // REFSTR staging table.
                            if (!AlfaReference.IsNullOrEmpty(entry.Refstr))
                            {
                                writer.AddRecord();
                                writer.PutReferenceField(writer.GetFieldIndex("REFSTR"), entry.Refstr);
                                writer.PutStringField(writer.GetFieldIndex("CLASSNAME"), entry.ClassName);
                                writer.PutStringField(writer.GetFieldIndex("FIELDNAME"), entry.FieldName);
                                writer.PutStringField(writer.GetFieldIndex("MEMBERNAME"), entry.MemberName);
                                if (!string.IsNullOrEmpty(entry.Original))
                                    writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), entry.Original);

                                // An unset CreateDate becomes now; UPDATE_DATE is written only
                                // when set and stays NULL otherwise, which matters to the date
                                // checks further down.
                                var now = DateTime.Now;
                                if (entry.CreateDate != default(DateTime) && entry.CreateDate != DateTime.MinValue)
                                    writer.PutDateTimeField(writer.GetFieldIndex("CREATE_DATE"), entry.CreateDate);
                                else
                                    writer.PutDateTimeField(writer.GetFieldIndex("CREATE_DATE"), now);

                                if (entry.LastUpdate != default(DateTime) && entry.LastUpdate != DateTime.MinValue)
                                    writer.PutDateTimeField(writer.GetFieldIndex("UPDATE_DATE"), entry.LastUpdate);
                                // An entry without an identifier gets
                                // ClassName___FieldName___MemberName, joined by three underscores,
                                // e.g. "Cls___Fld___Mem", and the value is stored back on the
                                // entry object. IDENTIFIERPATH is what the later steps match on.
                                if (string.IsNullOrEmpty(entry.Identifier))
                                {
                                    entry.Identifier = entry.ClassName + "___" + entry.FieldName + "___" + entry.MemberName;
                                }
                                writer.PutStringField(writer.GetFieldIndex("IDENTIFIERPATH"), entry.Identifier);
                                if (!AlfaReference.IsNullOrEmpty(entry.Reviewer))
                                    writer.PutReferenceField(writer.GetFieldIndex("REVIEWER"), entry.Reviewer);
                                writer.PutBoolField(writer.GetFieldIndex("REQUIRES_DISCUSSION"), entry.RequiresDiscussion);
                                if (!string.IsNullOrEmpty(entry.Comments))
                                    writer.PutStringField(writer.GetFieldIndex("A_COMMENTS"), entry.Comments);
                                if (!string.IsNullOrEmpty(entry.CS_FileName))
                                    writer.PutStringField(writer.GetFieldIndex("CS_FILENAME"), entry.CS_FileName);
                                
                                if (!string.IsNullOrEmpty(entry.LastOriginal))
                                    writer.PutStringField(writer.GetFieldIndex("LASTORIGINAL"), entry.LastOriginal);

                                writer.PutBoolField(writer.GetFieldIndex("OBSOLETE"), entry.Obsolete);
                                if (entry.ObsoleteDate != default(DateTime) && entry.ObsoleteDate != DateTime.MinValue)
                                    writer.PutDateTimeField(writer.GetFieldIndex("OBSOLETE_DATE"), entry.ObsoleteDate);                                
                                bulkCount++;
                                // every (bulkCount) commit
                                if (bulkCount >= bulkBaseCount)
                                {
                                    writer.ApplyBulk();
                                    bulkCount = 0;
                                }
                            }
                        }
                        // Flushes the rows still pending after the loop.
                        if (bulkCount >= 0)
                        {
                            writer.ApplyBulk();
                            bulkCount = 0;
                        }
                        bSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Close();
                        // The first staging insert ends here; the second one runs in its own
                        // transaction.
                        db.EndTransactionInternal(bSuccess);
                    }

                    //New Entries
                    writer = null;
                    db.StartTransactionInternal();
                    bSuccess = false;

                    try
                    {
                        writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                        writer.Open(tmpTableName);
                        int bulkCount = 0;
                        int bulkBaseCount = 5000;
                        for (int i = 0; i < entries.Count; i++)
                        {
                            AlfaDesignTemplateOriginal entry = entries.Entries[i];
                            // Second pass: entries without a REFSTR; totalNewEntries counts them
                            // for the id reservation.
                            if (AlfaReference.IsNullOrEmpty(entry.Refstr))
                            {
                                writer.AddRecord();
                                totalNewEntries++;
                                writer.PutStringField(writer.GetFieldIndex("CLASSNAME"), entry.ClassName);
                                writer.PutStringField(writer.GetFieldIndex("FIELDNAME"), entry.FieldName);
                                writer.PutStringField(writer.GetFieldIndex("MEMBERNAME"), entry.MemberName);
                                if (!string.IsNullOrEmpty(entry.Original))
                                    writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), entry.Original);

                                var now = DateTime.Now;
                                if (entry.CreateDate != default(DateTime) && entry.CreateDate != DateTime.MinValue)
                                    writer.PutDateTimeField(writer.GetFieldIndex("CREATE_DATE"), entry.CreateDate);
                                else
                                    writer.PutDateTimeField(writer.GetFieldIndex("CREATE_DATE"), now);

                                if (entry.LastUpdate != default(DateTime) && entry.LastUpdate != DateTime.MinValue)
                                    writer.PutDateTimeField(writer.GetFieldIndex("UPDATE_DATE"), entry.LastUpdate);
                                if (string.IsNullOrEmpty(entry.Identifier))
                                {
                                    entry.Identifier = entry.ClassName + "___" + entry.FieldName + "___" + entry.MemberName;
                                }
                                writer.PutStringField(writer.GetFieldIndex("IDENTIFIERPATH"), entry.Identifier);
                                if (!AlfaReference.IsNullOrEmpty(entry.Reviewer))
                                    writer.PutReferenceField(writer.GetFieldIndex("REVIEWER"), entry.Reviewer);
                                writer.PutBoolField(writer.GetFieldIndex("REQUIRES_DISCUSSION"), entry.RequiresDiscussion);
                                if (!string.IsNullOrEmpty(entry.Comments))
                                    writer.PutStringField(writer.GetFieldIndex("A_COMMENTS"), entry.Comments);
                                if (!string.IsNullOrEmpty(entry.CS_FileName))
                                    writer.PutStringField(writer.GetFieldIndex("CS_FILENAME"), entry.CS_FileName);
                                if (!string.IsNullOrEmpty(entry.LastOriginal))
                                    writer.PutStringField(writer.GetFieldIndex("LASTORIGINAL"), entry.LastOriginal);
                                writer.PutBoolField(writer.GetFieldIndex("OBSOLETE"), entry.Obsolete);
                                if (entry.ObsoleteDate != default(DateTime) && entry.ObsoleteDate != DateTime.MinValue)
                                    writer.PutDateTimeField(writer.GetFieldIndex("OBSOLETE_DATE"), entry.ObsoleteDate);                                
                                bulkCount++;
                                // every (bulkCount) commit
                                if (bulkCount >= bulkBaseCount)
                                {
                                    writer.ApplyBulk();
                                    bulkCount = 0;
                                }
                            }
                        }

                        if (bulkCount >= 0)
                        {
                            writer.ApplyBulk();                            
                            bulkCount = 0;
                        }

                        // Reserves totalNewEntries + 1 ids; the final INSERT gives row n the id
                        // countNew + n with n starting at 1, so a reservation returning 300 for
                        // three new rows yields 301, 302 and 303. It is made before the filtering
                        // below, so ids of rows removed there stay unused.
                        if (totalNewEntries > 0)
                        {
                            countNew = ms.DB.ModelSource.ReserveInstanceId(aClass.Id, totalNewEntries + 1);
                        }

                        bSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Close();
                        db.EndTransactionInternal(bSuccess);
                    }

                }
                #endregion
                // Removes from tmpTableName each row whose IDENTIFIERPATH already exists with the
                // same original and whose UPDATE_DATE is NULL or not later than the stored one. A
                // staged date later than the stored one, or a set staged date against a NULL
                // stored date, keeps the row.
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql = " DELETE FROM " + tmpTableName + " ";
                    // In the Oracle branch the stored ORIGINAL is the right-hand side of LIKE and
                    // so acts as the pattern; NULL originals never satisfy LIKE, so the second
                    // statement handles paths where both originals are NULL.
                    strSql += $" WHERE EXISTS( SELECT 1 FROM {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC} WHERE IDENTIFIERPATH = {tmpTableName}.IDENTIFIERPATH AND {tmpTableName}.ORIGINAL LIKE {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.ORIGINAL ";
                    strSql += $" AND ({tmpTableName}.UPDATE_DATE IS NULL OR ({tmpTableName}.UPDATE_DATE IS NOT NULL AND {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE IS NOT NULL AND {tmpTableName}.UPDATE_DATE <= {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE)) ) ";
                    ms.DB.ExecuteSql(strSql);

                    strSql = " DELETE FROM " + tmpTableName + " ";
                    strSql += $" WHERE EXISTS( SELECT 1 FROM {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC} WHERE IDENTIFIERPATH = {tmpTableName}.IDENTIFIERPATH AND {tmpTableName}.ORIGINAL IS NULL AND {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.ORIGINAL IS NULL ";
                    strSql += $" AND ({tmpTableName}.UPDATE_DATE IS NULL OR ({tmpTableName}.UPDATE_DATE IS NOT NULL AND {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE IS NOT NULL AND {tmpTableName}.UPDATE_DATE <= {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE)) ) ";
                    ms.DB.ExecuteSql(strSql);

                }
                else
                {
                    strSql = " DELETE FROM " + tmpTableName + " ";
                    // ISNULL maps a NULL original to '-' on both sides, so two NULL originals
                    // count as equal in a single statement.
                    strSql += $" WHERE EXISTS( SELECT 1 FROM {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC} WHERE IDENTIFIERPATH = {tmpTableName}.IDENTIFIERPATH AND ISNULL({tmpTableName}.ORIGINAL, '-') = ISNULL({AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.ORIGINAL,'-') ";
                    strSql += $" AND ({tmpTableName}.UPDATE_DATE IS NULL OR ({tmpTableName}.UPDATE_DATE IS NOT NULL AND {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE IS NOT NULL AND {tmpTableName}.UPDATE_DATE <= {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE)) ) ";
                    ms.DB.ExecuteSql(strSql);
                }


                // Rows left in tmpTableName whose path already exists in the main table are copied
                // to tmpTable2Name, then removed from tmpTableName, leaving only paths the main
                // table does not have; those are inserted at the end.
                strSql = $" INSERT INTO {tmpTable2Name} SELECT * FROM {tmpTableName} WHERE EXISTS (SELECT 1 FROM {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC} WHERE IDENTIFIERPATH = {tmpTableName}.IDENTIFIERPATH) ";
                ms.DB.ExecuteSql(strSql);

                strSql = $" DELETE FROM {tmpTableName} WHERE EXISTS (SELECT 1 FROM {tmpTable2Name} WHERE IDENTIFIERPATH = {tmpTableName}.IDENTIFIERPATH) ";
                ms.DB.ExecuteSql(strSql);

                #region Copy from Temporary Tables
                strSql = "";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    // Oracle MERGE updates each matched main row from the REFSTR staging table;
                    // other drivers do the same through UPDATE ... FROM with a join on REFSTR.
                    strSql += " MERGE INTO ALFA_DESIGNTEMPLATE_ORIGINALS ";
                    strSql += " USING " + tmpTableNameNewEntries + " ";
                    strSql += $" ON ({AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.REFSTR = {tmpTableNameNewEntries}.REFSTR) ";
                    strSql += " WHEN MATCHED THEN UPDATE SET  ";
                    strSql += $"  {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE = {tmpTableNameNewEntries}.UPDATE_DATE ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.ORIGINAL = {tmpTableNameNewEntries}.ORIGINAL ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.CREATE_DATE = {tmpTableNameNewEntries}.CREATE_DATE ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.CLASSNAME = {tmpTableNameNewEntries}.CLASSNAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.FIELDNAME = {tmpTableNameNewEntries}.FIELDNAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.MEMBERNAME = {tmpTableNameNewEntries}.MEMBERNAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.IDENTIFIERPATH = {tmpTableNameNewEntries}.IDENTIFIERPATH ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.REVIEWER = {tmpTableNameNewEntries}.REVIEWER ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.REQUIRES_DISCUSSION = {tmpTableNameNewEntries}.REQUIRES_DISCUSSION ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.A_COMMENTS = {tmpTableNameNewEntries}.A_COMMENTS ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.CS_FILENAME = {tmpTableNameNewEntries}.CS_FILENAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.LASTORIGINAL = {tmpTableNameNewEntries}.LASTORIGINAL ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.OBSOLETE = {tmpTableNameNewEntries}.OBSOLETE ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.OBSOLETE_DATE = {tmpTableNameNewEntries}.OBSOLETE_DATE ";                   
                    // Rows staged with REFSTR '9-9-9' are excluded from this update, here and in
                    // the other branch.
                    strSql = strSql + " WHERE " + tmpTableNameNewEntries + ".REFSTR != '9-9-9' ";

                }
                else
                {
                    // Every listed column of the matched row is overwritten with the staged value,
                    // including CREATE_DATE and IDENTIFIERPATH.
                    strSql += " UPDATE ALFA_DESIGNTEMPLATE_ORIGINALS ";
                    strSql += " SET ORIGINAL = B.ORIGINAL ";
                    strSql += " , UPDATE_DATE = B.UPDATE_DATE ";
                    strSql += " , CREATE_DATE = B.CREATE_DATE ";
                    strSql += " , CLASSNAME = B.CLASSNAME ";
                    strSql += " , FIELDNAME = B.FIELDNAME ";
                    strSql += " , MEMBERNAME = B.MEMBERNAME ";
                    strSql += " , IDENTIFIERPATH = B.IDENTIFIERPATH ";
                    strSql += " , REVIEWER = B.REVIEWER ";
                    strSql += " , REQUIRES_DISCUSSION = B.REQUIRES_DISCUSSION ";
                    strSql += " , A_COMMENTS = B.A_COMMENTS ";
                    strSql += " , CS_FILENAME = B.CS_FILENAME ";
                    strSql += " , LASTORIGINAL = B.LASTORIGINAL ";
                    strSql += " , OBSOLETE = B.OBSOLETE ";
                    strSql += " , OBSOLETE_DATE = B.OBSOLETE_DATE ";

                    strSql += " FROM ALFA_DESIGNTEMPLATE_ORIGINALS A ";
                    strSql += " JOIN " + tmpTableNameNewEntries + " B ";
                    strSql += "     ON A.REFSTR = B.REFSTR ";
                    strSql += " WHERE B.REFSTR  != '9-9-9' ";
                }

                ms.DB.ExecuteSql(strSql);

                strSql = "";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql += " MERGE INTO ALFA_DESIGNTEMPLATE_ORIGINALS ";
                    strSql += " USING " + tmpTable2Name + " ";
                    // Second update, keyed on IDENTIFIERPATH, which is therefore absent from the
                    // SET list in both branches; Oracle does not allow MERGE to update a column
                    // used in its ON clause.
                    strSql += $" ON ({AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.IDENTIFIERPATH = {tmpTable2Name}.IDENTIFIERPATH) ";
                    strSql += " WHEN MATCHED THEN UPDATE SET  ";
                    strSql += $"  {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.UPDATE_DATE = {tmpTable2Name}.UPDATE_DATE ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.ORIGINAL = {tmpTable2Name}.ORIGINAL ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.CREATE_DATE = {tmpTable2Name}.CREATE_DATE ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.CLASSNAME = {tmpTable2Name}.CLASSNAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.FIELDNAME = {tmpTable2Name}.FIELDNAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.MEMBERNAME = {tmpTable2Name}.MEMBERNAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.REVIEWER = {tmpTable2Name}.REVIEWER ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.REQUIRES_DISCUSSION = {tmpTable2Name}.REQUIRES_DISCUSSION ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.A_COMMENTS = {tmpTable2Name}.A_COMMENTS ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.CS_FILENAME = {tmpTable2Name}.CS_FILENAME ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.LASTORIGINAL = {tmpTable2Name}.LASTORIGINAL ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.OBSOLETE = {tmpTable2Name}.OBSOLETE ";
                    strSql += $" , {AlfaDBTranslationManager.DBTABLE_DESIGNTEMPLATE_SYS_VOC}.OBSOLETE_DATE = {tmpTable2Name}.OBSOLETE_DATE ";
                }
                else
                {
                    strSql += " UPDATE ALFA_DESIGNTEMPLATE_ORIGINALS ";
                    strSql += " SET ORIGINAL = B.ORIGINAL ";
                    strSql += " , UPDATE_DATE = B.UPDATE_DATE ";
                    strSql += " , CREATE_DATE = B.CREATE_DATE ";
                    strSql += " , CLASSNAME = B.CLASSNAME ";
                    strSql += " , FIELDNAME = B.FIELDNAME ";
                    strSql += " , MEMBERNAME = B.MEMBERNAME ";                  
                    strSql += " , REVIEWER = B.REVIEWER ";
                    strSql += " , REQUIRES_DISCUSSION = B.REQUIRES_DISCUSSION ";
                    strSql += " , A_COMMENTS = B.A_COMMENTS ";
                    strSql += " , CS_FILENAME = B.CS_FILENAME ";
                    strSql += " , LASTORIGINAL = B.LASTORIGINAL ";
                    strSql += " , OBSOLETE = B.OBSOLETE ";
                    strSql += " , OBSOLETE_DATE = B.OBSOLETE_DATE ";

                    strSql += " FROM ALFA_DESIGNTEMPLATE_ORIGINALS A ";
                    strSql += " JOIN " + tmpTable2Name + " B ";
                    strSql += "     ON A.IDENTIFIERPATH = B.IDENTIFIERPATH ";
                }

                ms.DB.ExecuteSql(strSql);

                // Inserts the rows still in tmpTableName as new entries; the inner query adds
                // ALFA_INSTID, INSTGUID and MANDATEMASK = 1 to each staged row, and the outer
                // select builds REFSTR from the class id and that id.
                strSql = " INSERT INTO ALFA_DESIGNTEMPLATE_ORIGINALS (REFSTR, INSTGUID, ORIGINAL, CLASSNAME, FIELDNAME, MEMBERNAME, IDENTIFIERPATH, CREATE_DATE, UPDATE_DATE, REVIEWER, REQUIRES_DISCUSSION, A_COMMENTS, CS_FILENAME, LASTORIGINAL, OBSOLETE, OBSOLETE_DATE,MANDATEMASK, ALFA_INSTID)  SELECT ";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    // The alias REFSTR_1 has no effect: INSERT ... SELECT maps columns by
                    // position, so the select list must follow the INSERT column list.
                    strSql = strSql + " CONCAT('" + aClass.Id.ToString() + "-',CONCAT(TMP1.ALFA_INSTID,'-0')) AS REFSTR_1, \r\n";
                }
                else
                {
                    strSql = strSql + " '" + aClass.Id.ToString() + "-'||TMP1.ALFA_INSTID||'-0' AS REFSTR_1, \r\n";
                }

                strSql += " TMP1.INSTGUID, TMP1.ORIGINAL, TMP1.CLASSNAME, TMP1.FIELDNAME, TMP1.MEMBERNAME, TMP1.IDENTIFIERPATH, TMP1.CREATE_DATE, TMP1.UPDATE_DATE, TMP1.REVIEWER, TMP1.REQUIRES_DISCUSSION, TMP1.A_COMMENTS,TMP1.CS_FILENAME, TMP1.LASTORIGINAL, TMP1.OBSOLETE, TMP1.OBSOLETE_DATE, TMP1.MANDATEMASK, TMP1.ALFA_INSTID";
                strSql += " FROM (\t \r\n";
                strSql += " SELECT TMP.*, ";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    // Ids are countNew plus ROW_NUMBER ordered by ORIGINAL in SQL Server and
                    // countNew plus ROWNUM in Oracle, both counting from 1.
                    strSql = strSql + " " + countNew + " + ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) AS ALFA_INSTID ";
                    strSql += " , SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33) AS INSTGUID\t\r\n";
                }
                else//oracle
                {
                    strSql = strSql + " " + countNew + " + ROWNUM AS ALFA_INSTID ";
                    strSql += " , dbms_random.string('X', 33) AS INSTGUID\t\r\n";
                }
                strSql += " , 1 MANDATEMASK\t\r\n";
                strSql = strSql + " FROM " + tmpTableName + " TMP ) TMP1 \r\n";

                ms.DB.ExecuteSql(strSql);
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure is only logged and not rethrown.
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
            finally
            {
                // All three staging tables are dropped on every path, including the early return.
                ms.DB.DeleteTableIfExists(tmpTableNameNewEntries);
                ms.DB.DeleteTableIfExists(tmpTableName);
                ms.DB.DeleteTableIfExists(tmpTable2Name);

            }
            return;
        }

        /// <summary>Saves current original compilation.</summary>
        public void SaveOriginalTable(List<AlfaVocabulary> vocs, ITranslationErrorInfo errInfo, bool bObsoleteEntries = true)
        {
            // Entries of all vocabularies are collected by original, source and culture. Existing
            // ones (with a Reference) go into a copy table and are merged into ALFA_SYS_VOCABULARY
            // by ALFA_INSTID; new ones get reserved ids and are inserted directly. With
            // bObsoleteEntries, active originals of the saved sources whose hash is not among the
            // updated rows are marked obsolete before the new rows are inserted. Entries with
            // source context then go to SaveOccurrences.
            List<AlfaVocEntry> sourceInTrs = new List<AlfaVocEntry>();
            AlfaClass aClass = ms.FindClassByName(DBTABLE_SYS_VOC);
            if (aClass == null)
            {
                return;
            }
            // Empty copy of ALFA_SYS_VOCABULARY; it holds the existing entries to update and
            // serves as the list of still-present hashes for the obsolete step.
            AlfaClass tmpAClass = CreateTmpClass(aClass);

            try
            {
                AlfaStrArray sources = new AlfaStrArray();

                Hashtable htEntries = new Hashtable();

                LogHelper.WriteDebug(LogSubjects.General, "Check not saved originals (lenght too long)", null);

                int countNew = 0;

                foreach (AlfaVocabulary voc in vocs)
                {
                    // Distinct source names, used for the obsolete filters here and in
                    // SaveOccurrences.
                    if (!sources.Contains(voc.Source))
                        sources.Add(voc.Source);

                    Dictionary<string, AlfaVocEntry>.Enumerator entryEnum = voc.Entries.GetEnumerator();
                    while (entryEnum.MoveNext())
                    {
                        AlfaVocEntry entry = entryEnum.Current.Value;
                        // Key is original + "_" + source + "_" + culture; the first entry with a
                        // key is kept and later ones are dropped without a report.
                        string key = entry.Original + "_" + voc.Source + "_" + voc.Culture.ToString();
                        if (!htEntries.Contains(key))
                        {
                            // Originals over 600 characters are reported through errInfo when
                            // given and never reach the database.
                            if (entry.Original.Length > 600)
                            {
                                if (errInfo != null)
                                    errInfo.AddTrNotSavedOriginal(voc.Source, entry);
                                continue;
                            }
                            else
                            {
                                htEntries.Add(key, entry);
                                // Entries without a Reference are new and each needs an id;
                                // countNew sizes the reservation.
                                if (AlfaReference.IsNullOrEmpty(entry.Reference))
                                    countNew++;
                            }
                        }
                    }
                }

                string strSourceIn = "('')";
                if (sources.Count > 0)
                {
                    strSourceIn = sources.ToString_NativeSql();
                }

                AlfaInstArray newInsts = new AlfaInstArray();
                AlfaInstArray updInsts = new AlfaInstArray();
                LogHelper.WriteDebug(LogSubjects.General, "Reserve instances", null);
                long nextInstanceId = 0;
                if (countNew > 0)
                {
                    // Reserves countNew ids; new instances take nextInstanceId, nextInstanceId + 1
                    // and so on, in the Hashtable's enumeration order.
                    nextInstanceId = ms.ReserveInstanceId(aClass.Id, countNew);
                }

                LogHelper.WriteDebug(LogSubjects.General, "Create/Update ALFA_SYS_VOCABULARY instances in memory ", null);
                try
                {
                    if (htEntries.Count > 0)
                    {
                        IDictionaryEnumerator htEnum = htEntries.GetEnumerator();
                        while (htEnum.MoveNext())
                        {
                            // The key is split on "_" and the source taken second from the end,
                            // before the culture, so underscores inside the original do not shift
                            // it; "A_B_PLATFORM_1031" gives PLATFORM.
                            AlfaStrArray authors = new AlfaStrArray((string)htEnum.Key, "_");

                            string strSource = authors[authors.Count - 2];
                            
                            AlfaVocEntry entry = (AlfaVocEntry)htEnum.Value;

                            AlfaInstance inst = null;

                            
                            // New entries become instances of the real class, inserted at the end;
                            // existing ones become copy-class instances keeping their instance id,
                            // reference and GUID, so the later UPDATE can join on ALFA_INSTID.
                            if (AlfaReference.IsNullOrEmpty(entry.Reference))
                            {
                                inst = aClass.CreateInstance(nextInstanceId);
                                newInsts.Add(inst);
                                nextInstanceId++;
                            }
                            else
                            {
                                inst = ms.CreateInstance(tmpAClass, entry.Reference.InstanceId);
                                inst.Reference.Set(entry.Reference);
                                inst.Guid = entry.InstGuid;
                                updInsts.Add(inst);
                            }

                            inst.PutValue(DBVOCTABLE_COLS.ORIGINAL.ToString(), entry.Original);
                            inst.PutValue(DBVOCTABLE_COLS.SOURCE.ToString(), strSource);
                            

                            inst.PutValue(DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), entry.Accessibility.ToString());

                            // A missing hash is computed as Sha1Hash(source + "_" + original) and
                            // stored on the entry, so SaveOccurrences sees the same value as
                            // ORI_HASHED_ID.
                            if (string.IsNullOrEmpty(entry.HashedId))
                                entry.HashedId = Sha1Hash(strSource + "_" + entry.Original);
                            inst.PutValue(DBVOCTABLE_COLS.HASHED_ID.ToString(), entry.HashedId);
                            inst.PutValue(DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), entry.OrigCulture);

                            inst.PutValue(DBSYSTABLE_COLS.OBSOLETE.ToString(), entry.Obsolete);

                            // Serialized source-context info; non-empty info fills SOURCE_CONTEXT
                            // and also marks the entry for SaveOccurrences.
                            string strSCInfo = entry.SourceContextInfo();
                            if (!string.IsNullOrEmpty(strSCInfo))
                                inst.PutValue(DBSYSTABLE_COLS.SOURCE_CONTEXT.ToString(), strSCInfo);
                            if (entry.CreateDate != default(DateTime) && entry.CreateDate != DateTime.MinValue)
                                inst.PutValue(DBSYSTABLE_COLS.CREATE_DATE.ToString(), entry.CreateDate);
                            else
                                inst.PutValue(DBSYSTABLE_COLS.CREATE_DATE.ToString(), DateTime.Now);
                            if (entry.ReviewDate != default(DateTime) && entry.ReviewDate != DateTime.MinValue)
                                inst.PutValue(DBSYSTABLE_COLS.REVIEW_DATE.ToString(), entry.ReviewDate);
                            // OBSOLETE_DATE is written only for an obsolete entry that has a date.
                            if (entry.ObsoleteDate != default(DateTime) && entry.ObsoleteDate != DateTime.MinValue && entry.Obsolete)
                                inst.PutValue(DBSYSTABLE_COLS.OBSOLETE_DATE.ToString(), entry.ObsoleteDate);
                            if (entry.ImplementationDate != default(DateTime) && entry.ImplementationDate != DateTime.MinValue)
                                inst.PutValue(DBSYSTABLE_COLS.IMPLEMENTATION_DATE.ToString(), entry.ImplementationDate);
                            if (!AlfaReference.IsNullOrEmpty(entry.Reviewer))
                                inst.PutValue(DBSYSTABLE_COLS.REVIEWER.ToString(), entry.Reviewer);
                            if (!AlfaReference.IsNullOrEmpty(entry.Implementer))
                                inst.PutValue(DBSYSTABLE_COLS.IMPLEMENTER.ToString(), entry.Implementer);
                            inst.PutValue(DBSYSTABLE_COLS.CHANGE_REQUESTED.ToString(), entry.ChangeRequested);
                            if (!string.IsNullOrEmpty(entry.ProposedChange))
                                inst.PutValue(DBSYSTABLE_COLS.PROPOSED_CHANGE.ToString(), entry.ProposedChange);
                            if (!string.IsNullOrEmpty(entry.ReviewComment))
                                inst.PutValue(DBSYSTABLE_COLS.REVIEW_COMMENT.ToString(), entry.ReviewComment);
                            if (!string.IsNullOrEmpty(entry.ImplementedChange))
                                inst.PutValue(DBSYSTABLE_COLS.IMPLEMENTED_CHANGE.ToString(), entry.ImplementedChange);
                            if (!string.IsNullOrEmpty(entry.ImplementationComment))
                                inst.PutValue(DBSYSTABLE_COLS.IMPLEMENTATION_COMMENT.ToString(), entry.ImplementationComment);
                            if (!AlfaReference.IsNullOrEmpty(entry.Replaces))
                                inst.PutValue(DBSYSTABLE_COLS.REPLACES.ToString(), entry.Replaces);
                            // A missing original culture (int.MinValue) defaults to 1033 on the
                            // entry, and this write replaces the ORIG_CULTURE value put above.
                            if (entry.OrigCulture == int.MinValue)
                                entry.OrigCulture = 1033;
                            inst.PutValue(DBSYSTABLE_COLS.ORIG_CULTURE.ToString(), entry.OrigCulture);                            
                            if (!string.IsNullOrEmpty(entry.DevOwner))
                                inst.PutValue(DBSYSTABLE_COLS.DEVOWNER.ToString(), entry.DevOwner);
                            if (!string.IsNullOrEmpty(entry.SourceContextDetail))
                                inst.PutValue(DBSYSTABLE_COLS.SOURCE_CONTEXT_DETAIL.ToString(), entry.SourceContextDetail);                            
                            // The three review flags are written only when true.
                            if (entry.RequiresReviewDiscussion)
                                inst.PutValue(DBSYSTABLE_COLS.REQUIRESREVIEWDISCUSSION.ToString(), entry.RequiresReviewDiscussion);
                            if (entry.RequiresDeveloperReview)
                                inst.PutValue(DBSYSTABLE_COLS.REQUIRESDEVELOPERREVIEW.ToString(), entry.RequiresDeveloperReview);
                            if (entry.AutomaticallyImplemented)
                                inst.PutValue(DBSYSTABLE_COLS.AUTOMATICALLY_IMPLEMENTED.ToString(), entry.AutomaticallyImplemented);
                            if (!string.IsNullOrEmpty(entry.ChangesetId))
                                inst.PutValue(DBSYSTABLE_COLS.CHANGESET_ID.ToString(), entry.ChangesetId);
                            if (!string.IsNullOrEmpty(entry.WorkitemId))
                                inst.PutValue(DBSYSTABLE_COLS.WORK_ITEM_ID.ToString(), entry.WorkitemId);
                            inst.PutValue(DBSYSTABLE_COLS.IS_MASTER_ORIGINAL.ToString(), entry.IsMasterOriginal);
                            // Entries with source context are collected for SaveOccurrences with
                            // source, reference and GUID taken from the instance, so a new entry's
                            // occurrences point at its new original row.
                            if (!string.IsNullOrEmpty(strSCInfo))
                            {
                                entry.Source = strSource;
                                sourceInTrs.Add(entry);
                                entry.Reference = inst.Reference;
                                entry.InstGuid = inst.Guid;
                            }

                            inst.PutValue(DBVOCTABLE_COLS.ORIGINAL.ToString(), entry.Original);
                            inst.PutValue(DBVOCTABLE_COLS.SOURCE.ToString(), strSource);                            
                            inst.PutValue(DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), entry.Accessibility.ToString());
                        }
                    }
                }
                catch (Exception ex2)
                {
                    // An error while building instances is logged; everything built before it is
                    // still written below.
                    LogHelper.WriteDebug(LogSubjects.Database, ex2.Message, ex2);
                }
                //Restore Instances

                if (updInsts.Count > 0)
                {
                    // Existing entries go into the copy table, then one UPDATE ... FROM JOIN on
                    // ALFA_INSTID copies the listed columns into ALFA_SYS_VOCABULARY. ORIGINAL,
                    // SOURCE, HASHED_ID and ORIG_CULTURE are not in the SET list, so an existing
                    // row keeps its text and key.
                    AddVocInstancesBulk(updInsts, tmpAClass);

                    string DBTABLE_SYS_TMP = tmpAClass.DBTableName;
                    string strSql = " UPDATE ALFA_SYS_VOCABULARY ";
                    strSql += " SET OBSOLETE = B.OBSOLETE ";
                    strSql += " , SOURCE_CONTEXT = B.SOURCE_CONTEXT ";
                    strSql += " , ACCESSIBILITY = B.ACCESSIBILITY ";
                    strSql += " , REVIEW_DATE = B.REVIEW_DATE ";
                    strSql += " , REVIEWER = B.REVIEWER ";
                    strSql += " , IMPLEMENTER = B.IMPLEMENTER ";
                    strSql += " , OBSOLETE_DATE = B.OBSOLETE_DATE ";
                    strSql += " , IMPLEMENTATION_DATE = B.IMPLEMENTATION_DATE ";
                    strSql += " , CHANGE_REQUESTED = B.CHANGE_REQUESTED ";
                    strSql += " , PROPOSED_CHANGE = B.PROPOSED_CHANGE ";
                    strSql += " , REVIEW_COMMENT = B.REVIEW_COMMENT ";
                    strSql += " , IMPLEMENTED_CHANGE = B.IMPLEMENTED_CHANGE ";
                    strSql += " , IMPLEMENTATION_COMMENT = B.IMPLEMENTATION_COMMENT ";                    
                    strSql += " , DEVOWNER = B.DEVOWNER ";
                    strSql += " , SOURCE_CONTEXT_DETAIL = B.SOURCE_CONTEXT_DETAIL ";
                    strSql += " , REQUIRESDEVELOPERREVIEW = B.REQUIRESDEVELOPERREVIEW ";
                    strSql += " , REQUIRESREVIEWDISCUSSION = B.REQUIRESREVIEWDISCUSSION ";
                    strSql += " , REPLACES = B.REPLACES ";
                    strSql += " , AUTOMATICALLY_IMPLEMENTED = B.AUTOMATICALLY_IMPLEMENTED ";
                    strSql += " , CHANGESET_ID  = B.CHANGESET_ID  ";
                    strSql += " , WORK_ITEM_ID = B.WORK_ITEM_ID ";
                    strSql += " , IS_MASTER_ORIGINAL = B.IS_MASTER_ORIGINAL ";
                    strSql += " , CREATE_DATE = B.CREATE_DATE ";

                    strSql += " FROM ALFA_SYS_VOCABULARY A ";
                    strSql += " JOIN " + DBTABLE_SYS_TMP + " B ";
                    strSql += "     ON A.ALFA_INSTID = B.ALFA_INSTID ";

                    ms.ExecuteNativeSqlDirect(strSql);
                }

                //Obsoletes
                if (bObsoleteEntries)
                {
                    // Marks obsolete each active original of the saved sources whose HASHED_ID is
                    // not in the copy table. It runs before the new rows are inserted, so they are
                    // not touched; with bObsoleteEntries false stale originals stay active.
                    string strSql = "UPDATE " + aClass.DBTableName + " \r\n";
                    strSql += "SET OBSOLETE = 1, OBSOLETE_DATE = GETDATE() \r\n";
                    strSql += "WHERE NOT EXISTS ( \r\n";
                    strSql += "  SELECT 1 FROM " + tmpAClass.DBTableName + " T \r\n";
                    strSql += "   WHERE T.HASHED_ID = " + aClass.DBTableName + ".HASHED_ID ) \r\n";
                    strSql += "AND ISNULL(OBSOLETE,0) = 0 AND SOURCE IN " + strSourceIn;
                    ms.ExecuteNativeSqlDirect(strSql);
                }


                if (newInsts.Count > 0)
                {
                    // New originals are inserted straight into ALFA_SYS_VOCABULARY after the
                    // obsolete step.
                    AddVocInstancesBulk(newInsts, aClass);
                }

                LogHelper.WriteDebug(LogSubjects.General, "SaveOccurrences", null);
                // Occurrences are saved last, once every original they reference exists.
                SaveOccurrences(sourceInTrs, sources, bObsoleteEntries);

                LogHelper.WriteDebug(LogSubjects.General, "End SaveOriginalTable New", null);

                return;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
            finally
            {
                // The copy table is dropped after an error as well as after the return inside try.
                if (tmpAClass != null)
                    ms.DB.DeleteTableIfExists(tmpAClass.DBTableName);
            }
        }

        /// <summary>
        /// Writes WORK_ITEM_URL values from the list onto existing ALFA_VOC_OCCURRENCES rows
        /// matched by OCC_HASHED_ID; entries without a Reference are skipped. Values pass through a
        /// staging table of OCC_HASHED_ID and WORK_ITEM_URL that finally drops. No occurrence rows
        /// are inserted or deleted, and errors are only logged.
        /// </summary>
        public void SaveVocabularyOccurrences(List<AlfaVocEntryOccurrences> list, ITranslationErrorInfo errInfo)
        {
            // Staging name: "T" plus 23 characters of a new AlfaGuid without dashes.
            string tmpTableName = "T" + AlfaGuid.New().Replace("-", "").Substring(0, 23);
           
            try
            {
                AlfaClass occClass = ms.FindClassByName(DBTABLE_VOC_OCCURRENCES);
                if (occClass == null)
                {
                    return;
                }

                #region Delete old tables 
                ms.DB.DeleteTableIfExists(tmpTableName);
                #endregion

                #region Create Temporary Tables In DB

                string strSql = "";

                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTableName + " AS ";
                }               
                strSql += " SELECT OCC_HASHED_ID, WORK_ITEM_URL ";
                if (ms.Alias.DatabaseDriver != AlfaDbDriverType.Oracle)
                {
                    strSql = strSql + " INTO " + tmpTableName + " ";
                }
                // Creates the staging table with the two selected columns; only rows whose SOURCE
                // is 'NAN' would be copied along.
                strSql += " FROM ALFA_VOC_OCCURRENCES WHERE SOURCE = 'NAN'";

                ms.DB.ExecuteSql(strSql);

                // Index on OCC_HASHED_ID for the join of the final update.
                ms.DB.ExecuteSql($"CREATE INDEX {tmpTableName}I on {tmpTableName}(OCC_HASHED_ID)");

                #endregion

                #region Copy from Entries To Temporary Tables

                AlfaDbWriter writer = null;
                db.StartTransactionInternal();
                bool bSuccess = false;
                if (occClass != null)
                {
                    try
                    {
                        writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                        writer.Open(tmpTableName);                        

                        int bulkCount = 0;
                        int bulkBaseCount = 5000;                        

                        if (list.Count > 0)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                AlfaVocEntryOccurrences entry  = list[i];
                                if (!AlfaReference.IsNullOrEmpty(entry.Reference))
                                {
                                    writer.AddRecord();
                                    writer.PutStringField(writer.GetFieldIndex("OCC_HASHED_ID"), entry.HashedId, false);
                                    // An empty URL is left unset in staging; the final update
                                    // still copies the staged value for that hash.
                                    if (!string.IsNullOrEmpty(entry.WorkitemUrl))
                                        writer.PutStringField(writer.GetFieldIndex("WORK_ITEM_URL"), entry.WorkitemUrl);
                                    bulkCount++;
                                    // every (bulkCount) commit
                                    if (bulkCount >= bulkBaseCount)
                                    {                                        
                                        writer.ApplyBulk();
                                        bulkCount = 0;
                                    }
                                }
                            }
                        }

                        // Flushes the rows still pending after the loop.
                        if (bulkCount >= 0)
                        {
                            writer.ApplyBulk();
                            bulkCount = 0;
                        }
                        bSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Close();
                        db.EndTransactionInternal(bSuccess);
                    }
                }
                #endregion
                strSql = "";
                // Oracle uses MERGE with WHEN MATCHED, other drivers UPDATE ... FROM JOIN. The
                // match uses OCC_HASHED_ID alone, so rows sharing a hash under different
                // ORIG_CULTURE values all take the URL; occurrences not staged keep theirs.
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    strSql += " MERGE INTO ALFA_VOC_OCCURRENCES ";
                    strSql += " USING " + tmpTableName + " ";
                    strSql += $" ON ({AlfaDBTranslationManager.DBTABLE_VOC_OCCURRENCES}.OCC_HASHED_ID = {tmpTableName}.OCC_HASHED_ID) ";
                    strSql += $" WHEN MATCHED THEN UPDATE SET {AlfaDBTranslationManager.DBTABLE_VOC_OCCURRENCES}.WORK_ITEM_URL = {tmpTableName}.WORK_ITEM_URL ";
                }
                else
                {
                    strSql += " UPDATE ALFA_VOC_OCCURRENCES ";
                    strSql += " SET WORK_ITEM_URL = B.WORK_ITEM_URL ";

                    strSql += " FROM ALFA_VOC_OCCURRENCES A ";
                    strSql += " JOIN " + tmpTableName + " B ";
                    strSql += "     ON A.OCC_HASHED_ID = B.OCC_HASHED_ID ";
                }
                ms.DB.ExecuteSql(strSql);

                return;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
            finally
            {
                ms.DB.DeleteTableIfExists(tmpTableName);
            }
        }
        #endregion

        #region Vocabulary Management        
        /// <summary>
        /// Builds an in-memory class named &lt;main name&gt;_TMP with the main class's properties
        /// and creates its table as an empty copy of the main table: SELECT * INTO ... WHERE 1 = 0
        /// copies the columns but no rows. Any table of that name is dropped first. The name is
        /// fixed per class, and callers drop the table in their finally blocks.
        /// </summary>
        private AlfaClass CreateTmpClass(AlfaClass aMainClass)
        {
            AlfaClass bla = new AlfaClass();

            bla.Name = aMainClass.Name + "_TMP";

            foreach (AlfaProperty aProp in aMainClass.Properties)
            {
                bla.AddProperty(aProp);
            }

            bla.CreateGlobalProperties();

            bla.TechName = bla.Name;

            ms.DB.DeleteTableIfExists(bla.DBTableName);
            string Sql = $"SELECT * INTO {bla.DBTableName} FROM {aMainClass.DBTableName} WHERE 1 = 0";            
            
            ms.ExecuteNativeSqlDirect(Sql);

            bla.RescanProperties(false);
            
            return bla;
        }

        /// <summary>Resets the instance id counters of the vocabulary classes to their current maximum ids.</summary>
        public void ResetVocInstanceIdsToRestoreVocs()
        {
            // For each of the three vocabulary classes in the model, sets its
            // ALFAINSTID.INSTCOUNTER to MAX(ALFA_INSTID) + 1 so the next reservation starts after
            // the highest stored id. An empty table gives MAX NULL, read as int.MinValue and taken
            // as 0, so the counter becomes 1; a table whose maximum is 57 gives 58.
            AlfaClass aClass = ms.FindClassByName(DBTABLE_VOC_OCCURRENCES);
            if (aClass != null)
            {
                string strSql = "SELECT MAX(ALFA_INSTID) MAXID FROM " + aClass.DBTableName;
                int maxId = ms.GetDataSetSql(strSql).GetInt(0, "MAXID");
                if (maxId == int.MinValue)
                {
                    maxId = 0;
                }
                maxId++;
                strSql = " UPDATE ALFAINSTID SET INSTCOUNTER = " + maxId.ToString() + " WHERE CLASSID = '" + aClass.Id.ToString() + "'";
                ms.DB.ExecuteSql(strSql);
            }

            aClass = ms.FindClassByName(DBTABLE_SYS_VOC);
            if (aClass != null)
            {
                string strSql = "SELECT MAX(ALFA_INSTID) MAXID FROM " + aClass.DBTableName;
                int maxId = ms.GetDataSetSql(strSql).GetInt(0, "MAXID");
                if (maxId == int.MinValue)
                {
                    maxId = 0;
                }
                maxId++;
                strSql = " UPDATE ALFAINSTID SET INSTCOUNTER = " + maxId.ToString() + " WHERE CLASSID = '" + aClass.Id.ToString() + "'";
                ms.DB.ExecuteSql(strSql);
            }

            aClass = ms.FindClassByName(DBTABLE_VOCS);
            if (aClass != null)
            {
                string strSql = "SELECT MAX(ALFA_INSTID) MAXID FROM " + aClass.DBTableName;
                int maxId = ms.GetDataSetSql(strSql).GetInt(0, "MAXID");
                if (maxId == int.MinValue)
                {
                    maxId = 0;
                }
                maxId++;
                strSql = " UPDATE ALFAINSTID SET INSTCOUNTER = " + maxId.ToString() + " WHERE CLASSID = '" + aClass.Id.ToString() + "'";
                ms.DB.ExecuteSql(strSql);
            }
        }

        /// <summary>Deletes vocabulary contents</summary>
        public void DeleteContentsFromOriginals(string aSource = "", bool deleteRelatedVocs = false)
        {
            // With a source, deletes that source's originals and, with deleteRelatedVocs, its
            // occurrences and its translations in all cultures. With an empty source, deletes
            // every original and, with deleteRelatedVocs, empties the occurrence and translation
            // tables with TRUNCATE. The N prefix makes the literal Unicode, and SqlText doubles
            // quotes.
            string sSql = "DELETE FROM ALFA_SYS_VOCABULARY";
            if (!string.IsNullOrEmpty(aSource))
            {                
                sSql = sSql + " WHERE " + DBSYSTABLE_COLS.SOURCE.ToString() + " = N'" + SqlText(aSource) + "' ";
            }
            db.ExecuteSql(sSql);

            if (deleteRelatedVocs){
                if (!string.IsNullOrEmpty(aSource))
                {
                    sSql = "DELETE FROM ALFA_VOC_OCCURRENCES";
                    sSql = sSql + " WHERE " + DBSYSTABLE_COLS.SOURCE.ToString() + " = N'" + SqlText(aSource) + "' ";
                    db.ExecuteSql(sSql);

                    // translation vocs
                    sSql = "DELETE FROM ALFA_VOCABULARIES";
                    sSql = sSql + " WHERE " + DBSYSTABLE_COLS.SOURCE.ToString() + " = N'" + SqlText(aSource) + "' ";
                    db.ExecuteSql(sSql);
                }
                else
                {
                    sSql = "TRUNCATE TABLE ALFA_VOC_OCCURRENCES";
                    db.ExecuteSql(sSql);
                    sSql = "TRUNCATE TABLE ALFA_VOCABULARIES";
                    db.ExecuteSql(sSql);
                }
            }
        }

        public void DeleteFromOldOriginalTable(string aSource)
        {
            // Deletes one source's rows from the old originals table; there is no existence check,
            // so the table has to exist.
            string sSql = "DELETE FROM ALFA_SYSTEMVOCABULARY WHERE " + DBSYSTABLE_COLS.SOURCE.ToString() + " = N'" + SqlText(aSource) + "'";
            db.ExecuteSql(sSql);
        }

        /// <summary>Creates a temporary translation table in database.</summary>
        public virtual void CreateEmptyTmpTranslationTable(string tableName)
        {
            // Drops any table of that name and creates it with six columns: ORIGINAL and SOURCE,
            // the two translation texts of up to 2000 Unicode characters each, ACCESSIBILITY and
            // AUTOMATED_TRANSLATION. The two translation columns pass true as the last argument
            // where ORIGINAL and SOURCE pass false; there are no HASHED_ID or ORIG_CULTURE
            // columns.
            db.DeleteTableIfExists(tableName);
            AlfaDbTable table = new AlfaDbTable(tableName);
            AlfaDbColumn col = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ORIGINAL.ToString(), AlfaDbColumnType.UnicodeString, 2000, false);
            table.AddColumn(col);
            col = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.SOURCE.ToString(), AlfaDbColumnType.UnicodeString, 128, false);
            table.AddColumn(col);
            col = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.TRANSLATION.ToString(), AlfaDbColumnType.UnicodeString, 2000, true);
            table.AddColumn(col);
            col = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString(), AlfaDbColumnType.UnicodeString, 2000, true);
            table.AddColumn(col);
            col = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), AlfaDbColumnType.String, 32, false);
            table.AddColumn(col);
            col = new AlfaDbColumn(AlfaDBTranslationManager.DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), AlfaDbColumnType.Bool);
            table.AddColumn(col);
            db.CreateTable(table);
        }

        /// <summary>Deletes (old) translation table.</summary>
        public virtual void DeleteOldTranslationTable(int iCulture)
        {
            // Per-culture name built from the prefix and the LCID.
            string DBTABLE_TR = OLD_DBTABLE_PREFIX + iCulture.ToString();
            db.DeleteTableIfExists(DBTABLE_TR);
        }

        /// <summary>Deletes contents from translation table.</summary>
        public void DeleteFromTranslationTable(int iCulture)
        {
            // Deletes every translation row of one culture. When the culture's ALFA_INSTID values
            // span more than 50,000, rows go in id ranges of 50,000, one statement each; otherwise
            // one DELETE runs. MINID 1 and MAXID 120,000 give 1 to 50,000, 50,001 to 100,000 and
            // 100,001 to 150,000, after which minId 150,001 exceeds maxId and the loop stops.
            string DBTABLE_TR = DBTABLE_VOCS;
            if (db.IsTableInDatabase(DBTABLE_TR))
            {
                string strSql = $"SELECT MIN(ALFA_INSTID) MINID, MAX(ALFA_INSTID) MAXID, COUNT(1) A_TOTAL FROM {DBTABLE_TR} WHERE {DBVOCTABLE_COLS.CULTURE.ToString()} = {iCulture}";
                AlfaDataSet ds = ms.GetDataSetSql(strSql);
                int totalInsts = ds.GetInt(0, "A_TOTAL");
                if (totalInsts > 0)
                {
                    int batchCount = 50000;

                    int maxId = ds.GetInt(0, "MAXID");
                    int minId = ds.GetInt(0, "MINID");
                    // The id span decides, not the row count: ten rows with ids 1 and 60,002 still
                    // take the batched path.
                    if (maxId - minId > batchCount)
                    {
                        int currentMaxId = minId + batchCount - 1;

                        while (minId <= maxId)
                        {
                            strSql = $" DELETE FROM { DBTABLE_TR } WHERE {DBVOCTABLE_COLS.CULTURE.ToString()} = {iCulture} AND ALFA_INSTID BETWEEN {minId} AND {currentMaxId}";
                            db.ExecuteSql(strSql);

                            minId += batchCount;
                            currentMaxId = minId + batchCount - 1;
                        }
                        return;
                    }

                    strSql = $" DELETE FROM {DBTABLE_TR} WHERE {DBVOCTABLE_COLS.CULTURE.ToString()} = {iCulture}";
                    db.ExecuteSql(strSql);

                }
            }
        }

        public virtual void DeleteAutomatedTexts(int iCulture)
        {
            // Removes instance translations in which the culture is either source or target;
            // without the ALFA_INSTANCE_VOCABULARY class no query runs.
            if (!ms.Classes.Contains("ALFA_INSTANCE_VOCABULARY"))
            {
                return;
            }
            var strInstTransTable = "ALFA_INSTANCE_VOCABULARY";
            string strSql = "DELETE FROM " + strInstTransTable + " WHERE FROM_CULTURE = " + iCulture + " OR TO_CULTURE = " + iCulture;
            db.ExecuteSql(strSql);            
        }

        public virtual void DeleteInstanceAutomatedTexts(string propName, int classId)
        {            
            // First clears AUTOMATED_TRANSLATION on instance translations found through the
            // ALFA_INSTANCE_VOC_AUTO rows of this property on objects of the class, subject to the
            // NOT EXISTS condition, then deletes those link rows. The order matters, since the
            // UPDATE finds its rows through the link rows the DELETE removes. A_REF LIKE
            // 'classId-%' matches class 42 in "42-7-0" but not "420-7-0".
            var strInstTransTable = "ALFA_INSTANCE_VOCABULARY";
            var strInstTransAutoTable = "ALFA_INSTANCE_VOC_AUTO";
            string strSql = "UPDATE " + strInstTransTable;            
            strSql += " SET AUTOMATED_TRANSLATION = 0 ";
            strSql += " WHERE A_TR_REF IN ( ";
            strSql += " SELECT A_TR_REF FROM " + strInstTransAutoTable + " WHERE PROP_NAME = '" + SqlText(propName) + "' AND A_REF LIKE '" + classId.ToString() + "-%' ";
            strSql += ") AND NOT EXISTS ( ";
            strSql += " SELECT A_TR_REF FROM " + strInstTransAutoTable + " WHERE A_REF NOT LIKE '" + classId.ToString() + "-%' ";
            strSql += ") ";
            db.ExecuteSql(strSql);

            string strDeleteSql = "DELETE FROM " + strInstTransAutoTable + " WHERE PROP_NAME = '" + SqlText(propName) + "' AND A_REF LIKE '" + classId.ToString() + "-%' ";
            db.ExecuteSql(strDeleteSql);
        }

        /// <summary>Reads current temporary translation compilation. </summary>
        public virtual AlfaVocCompilation ReadTmpTranslationCompilation(int iCulture, bool bIncludeEmpty = false)
        {
            // Reads one culture's translations into a compilation grouped by source: from
            // ALFA_VOCABULARIES filtered by CULTURE without source Extensions, or, when that table
            // is missing, the whole older ALFA_VOCABULARY_<LCID>; with neither an empty
            // compilation is returned. Read errors are logged and the entries read so far
            // returned; bIncludeEmpty adds the untranslated originals.
            AlfaVocCompilation comp = new AlfaVocCompilation(iCulture);

            string DBTABLE_TR = DBTABLE_VOCS;
            string strSql = "SELECT * FROM " + DBTABLE_TR + " WHERE CULTURE = " + iCulture + " AND SOURCE != 'Extensions' ";

            if (!db.IsTableInDatabase(DBTABLE_TR))
            {
                // An old per-culture table holds one culture and gets no Extensions filter.
                DBTABLE_TR = OLD_DBTABLE_PREFIX + iCulture.ToString();
                strSql = "SELECT * FROM " + DBTABLE_TR;
                if (!db.IsTableInDatabase(DBTABLE_TR))
                {
                    return comp;
                }
            }

            try
            {
                using (AlfaDbReader reader = db.CreateReader())
                {
                    reader.Execute(strSql);
                    reader.Init();

                    // REFSTR and INSTGUID are found by the originals enum's names, which are the
                    // same column names in the translation table.
                    int refIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.REFSTR.ToString());
                    int GUIDIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.INSTGUID.ToString());
                    int origIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIGINAL.ToString());
                    int sourceIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.SOURCE.ToString());
                    int translationIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.TRANSLATION.ToString());
                    int customTranslationIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString());
                    int accessIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                    int autoTransIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());

                    int hashedIdIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.HASHED_ID.ToString());
                    int origCultureIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIG_CULTURE.ToString());
                    
                    while (reader.NextRecord())
                    {
                        AlfaVocEntry entry = new AlfaVocEntry();

                        bool info = false;

                        if (refIndx > -1)
                            entry.Reference = reader.GetReferenceField(refIndx, out info);
                        if (GUIDIndx > -1)
                            entry.InstGuid = reader.GetStringField(GUIDIndx, out info);

                        entry.Original = reader.GetStringField(origIndx, out info);
                        string strSource = reader.GetStringField(sourceIndx, out info);
                        entry.Translation = reader.GetStringField(translationIndx, out info);
                        entry.CustomerTranslation = reader.GetStringField(customTranslationIndx, out info);

                        entry.Accessibility = AccessibilityUtils.Parse(reader.GetStringField(accessIndx, out info));

                        // AUTOMATED_TRANSLATION and HASHED_ID are optional so older tables without
                        // them can be read.
                        if (autoTransIndx > -1)
                            entry.auto = reader.GetBoolField(autoTransIndx, out info);

                        if (hashedIdIndx > -1)
                            entry.HashedId = reader.GetStringField(hashedIdIndx, out info);

                        // Rows without a stored hash get Sha1Hash(source + "_" + original), the
                        // value SaveOriginalTable computes, so they still pair with their
                        // original.
                        if (string.IsNullOrEmpty(entry.HashedId))
                            entry.HashedId = Sha1Hash(strSource + "_" + entry.Original);

                        if (origCultureIndx > -1)
                            entry.OrigCulture = reader.GetIntField(origCultureIndx, out info);
                        
                        Tr.RescanString(entry);
                        
                        AlfaVocabulary voc = comp.GetVocabulary(strSource);

                        if (voc == null)
                        {
                            // Vocabularies take the requested culture, unlike
                            // ReadOriginalCompilation, which uses the invariant one.
                            voc = new AlfaVocabulary(iCulture, strSource);
                            comp.AddVocabulary(voc);
                        }
                        voc.Entries.Add(entry);
                    }

                    
                }

                if (bIncludeEmpty)
                {
                    // The untranslated originals are added to the same compilation object.
                    comp = this.ReadEmptyTranslationCompilation(iCulture, comp);
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }

            return comp;
        }


        /// <summary>Adds the originals that have no translation for a culture to a compilation.</summary>
        public virtual AlfaVocCompilation ReadEmptyTranslationCompilation(int iCulture, AlfaVocCompilation comp)
        {
            // A null compilation is replaced by a new one for iCulture; without both tables it is
            // returned unchanged.
            if (comp == null)
                comp = new AlfaVocCompilation(iCulture);

            if (!db.IsTableInDatabase(DBTABLE_SYS_VOC) || !db.IsTableInDatabase(DBTABLE_VOCS))
            {
                return comp;
            }
            
            // Selects active originals with no translation row for the culture, matched on
            // HASHED_ID and ORIG_CULTURE, so an original translated only under another original
            // culture still counts as untranslated. The entries carry original, accessibility,
            // hash and original culture, but no translation, reference or GUID.
            string strSql = "SELECT ORIGINAL, SOURCE, ACCESSIBILITY, HASHED_ID, ORIG_CULTURE ";            
            strSql += " FROM ALFA_SYS_VOCABULARY ";            
            strSql += $" WHERE NOT EXISTS ( SELECT 1 FROM { DBTABLE_VOCS } T WHERE T.HASHED_ID = { DBTABLE_SYS_VOC }.HASHED_ID AND T.CULTURE = {iCulture} AND T.ORIG_CULTURE = { DBTABLE_SYS_VOC }.ORIG_CULTURE )";            
            strSql += " AND (OBSOLETE IS NULL OR OBSOLETE = 0) ";

            try
            {
                using (AlfaDbReader reader = db.CreateReader())
                {
                    reader.Execute(strSql);
                    reader.Init();
                    
                    int origIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIGINAL.ToString());
                    int sourceIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.SOURCE.ToString());                    
                    int accessIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ACCESSIBILITY.ToString());                    

                    int hashedIdIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.HASHED_ID.ToString());
                    int origCultureIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIG_CULTURE.ToString());
                    

                    while (reader.NextRecord())
                    {
                        AlfaVocEntry entry = new AlfaVocEntry();

                        bool info = false;
                                                
                        entry.Original = reader.GetStringField(origIndx, out info);
                        string strSource = reader.GetStringField(sourceIndx, out info);


                        entry.Accessibility = AccessibilityUtils.Parse(reader.GetStringField(accessIndx, out info));

                        
                        if (hashedIdIndx > -1)
                            entry.HashedId = reader.GetStringField(hashedIdIndx, out info);

                        if (string.IsNullOrEmpty(entry.HashedId))
                            entry.HashedId = Sha1Hash(strSource + "_" + entry.Original);

                        if (origCultureIndx > -1)
                            entry.OrigCulture = reader.GetIntField(origCultureIndx, out info);                        

                        Tr.RescanString(entry);

                        // Entries join an existing vocabulary of the same source when one was
                        // already created, e.g. by ReadTmpTranslationCompilation.
                        AlfaVocabulary voc = comp.GetVocabulary(strSource);

                        if (voc == null)
                        {
                            voc = new AlfaVocabulary(iCulture, strSource);
                            comp.AddVocabulary(voc);
                        }
                        voc.Entries.Add(entry);
                    }


                }                
            }
            catch (Exception ex)
            {
                // Errors are logged and the compilation is returned with whatever was added.
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }

            return comp;
        }

        /// <summary>
        /// Fills trTable with one culture's translations across all sources, Extensions included.
        /// The key is source + "_" + the original passed through Tr.PreprocessString, the value the
        /// translation from GetTranslation passed through the same call. Only entries IsTranslated
        /// accepts and whose processed translation is not empty are added; nothing happens without
        /// ALFA_VOCABULARIES.
        /// </summary>
        public virtual void ReadTmpRuntimeTranslations(int iCulture, Dictionary<string, string> trTable)
        {
            string DBTABLE_TR = DBTABLE_VOCS;
            if (db.IsTableInDatabase(DBTABLE_TR))
            {
                string strSql = "SELECT * FROM " + DBTABLE_TR + " WHERE CULTURE = " + iCulture;

                using (AlfaDbReader reader = db.CreateReader())
                {
                    reader.Execute(strSql);
                    reader.Init();

                    int refIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.REFSTR.ToString());
                    int GUIDIndx = reader.GetFieldIndex(DBSYSTABLE_COLS.INSTGUID.ToString());
                    int origIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIGINAL.ToString());
                    int sourceIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.SOURCE.ToString());
                    int translationIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.TRANSLATION.ToString());
                    int customTranslationIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString());
                    int accessIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                    int autoTransIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());

                    int hashedIdIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.HASHED_ID.ToString());
                    int origCultureIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIG_CULTURE.ToString());


                    while (reader.NextRecord())
                    {
                        AlfaVocEntry entry = new AlfaVocEntry();

                        bool info;

                        if (refIndx > -1)
                            entry.Reference = reader.GetReferenceField(refIndx, out info);
                        if (GUIDIndx > -1)
                            entry.InstGuid = reader.GetStringField(GUIDIndx, out info);

                        entry.Original = reader.GetStringField(origIndx, out info);
                        string strSource = reader.GetStringField(sourceIndx, out info);
                        entry.Translation = reader.GetStringField(translationIndx, out info);
                        entry.CustomerTranslation = reader.GetStringField(customTranslationIndx, out info);

                        entry.Accessibility = AccessibilityUtils.Parse(reader.GetStringField(accessIndx, out info));

                        int fIndex = reader.GetFieldIndex(DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());
                        if (fIndex > -1)
                            entry.auto = reader.GetBoolField(autoTransIndx, out info);

                        if (hashedIdIndx > -1)
                            entry.HashedId = reader.GetStringField(hashedIdIndx, out info);

                        if (string.IsNullOrEmpty(entry.HashedId))
                            entry.HashedId = Sha1Hash(strSource + "_" + entry.Original);

                        if (origCultureIndx > -1)
                            entry.OrigCulture = reader.GetIntField(origCultureIndx, out info);

                        Tr.RescanString(entry);

                        if (entry.IsTranslated)
                        {
                            string translation = Tr.PreprocessString(entry.GetTranslation());
                            if (!string.IsNullOrEmpty(translation))
                            {
                                string key = strSource + "_" + Tr.PreprocessString(entry.Original);
                                // The indexer assigns rather than adds, so a repeated key does not
                                // throw and the last row read wins.
                                trTable[key] = translation;                                
                            }
                        }
                    }
                }
            }
        }
        /// <summary>Reads information of a translation source</summary>
        /// <param name="iCulture">Target culture.</param>
        /// <param name="aSource">Vocabulary source.</param>
        public AlfaVocInfo ReadVocabulyInfo(int iCulture, string aSource)
        {
            // Counts, for one culture and source, rows with a non-empty standard translation and
            // rows with a non-empty custom translation. Both counts are scalar subqueries over a
            // query of the culture's rows cut to one row by GetSqlWithLimit; when the culture has
            // no rows at all the data set is empty and the new AlfaVocInfo keeps its initial
            // counts.
            AlfaVocInfo ret = new AlfaVocInfo(iCulture, aSource);

            if (db.IsTableInDatabase(DBTABLE_VOCS))
            {
                // In the format string {0} is the culture, {1} the escaped source and {2} the
                // table name.
                string strSql = string.Format(
                    @"SELECT (SELECT COUNT(TRANSLATION) FROM {2} WHERE CULTURE = {0} AND TRANSLATION IS NOT NULL AND TRANSLATION != '' AND SOURCE = '{1}') AS STND,
									(SELECT COUNT(CUSTOMER_TRANSLATION) FROM {2} WHERE CULTURE = {0} AND CUSTOMER_TRANSLATION IS NOT NULL AND CUSTOMER_TRANSLATION != '' AND SOURCE = '{1}') AS CSTM	
									FROM {2} WHERE CULTURE = {0}"
                    , iCulture, SqlText(aSource), DBTABLE_VOCS);

                strSql = db.GetSqlWithLimit(strSql, 1);

                AlfaDataSet ds = db.GetDataSet(strSql);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    ret.StandardTranslationCount = ds.GetInt(0, "STND");
                    ret.CustomTranslationCount = ds.GetInt(0, "CSTM");
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies one vocabulary's translations into ALFA_INSTANCE_VOCABULARY in two steps. First,
        /// instance translations whose original and culture pair match a translation row of this
        /// source take that translation, unless some instance row already holds the same original
        /// and translation for the culture or the row is listed in ALFA_INSTANCE_VOC_AUTO. Second,
        /// originals of culture 1033 with no instance row for the pair are inserted. Staging tables
        /// carry random suffixes; errors are logged.
        /// </summary>
        public void RegisterTranslationsForAutomatedVocabulary(AlfaVocabulary aVoc)
        {
            try
            {
                AlfaClass instVocClass = db.ModelSource.FindClassByName("ALFA_INSTANCE_VOCABULARY");
                if (instVocClass == null || !instVocClass.HasTable)
                {
                    // this project has no instance translation table! exiting now
                    return;
                }
                  
                string source = aVoc.Source;
                int toCulture = aVoc.Culture;

                if (toCulture == 127 || toCulture == 1033)
                {
                    return;
                }

                string strTransDBTable = DBTABLE_VOCS;
                // Below database version 10060000 the per-culture table is read, and the CULTURE
                // filter further down is added only from that version on.
                if (AlfaDBVersion.Version < 10060000)
                {
                    strTransDBTable = OLD_DBTABLE_PREFIX + toCulture.ToString();
                }

                if (!db.IsTableInDatabase(strTransDBTable))
                {
                    return;
                }

                AlfaIntArray cultureLCIDS = ms.MultiCultureManager.CultureLCIDs;
                // Returns when no cultures are registered or the target culture is not one of
                // them.
                if (cultureLCIDS?.Count == 0 || !cultureLCIDS.Contains(toCulture))
                {
                    return;
                }

                // IN list of all registered LCIDs, e.g. " IN (1031,1036) ".
                string strIn = " IN (" + String.Join<int>(',', cultureLCIDS) + ") \r\n ";

                // 20 characters of a new GUID without dashes make the staging names unique per
                // call; the insert step later takes a fresh suffix.
                string tmpSuffix = AlfaGuid.New().Replace("-", "");
                tmpSuffix = tmpSuffix.Substring(0, 20);
                string tmpTable100Name = "AUTO_TR0_" + tmpSuffix;

                string strSql = " ";
                if (db.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTable100Name + " AS ";
                }                    
                // Stage 1: this culture's translation rows of the source whose original culture is
                // registered, with TRANSLATION falling back to CUSTOMER_TRANSLATION when null;
                // this stage always reads ALFA_VOCABULARIES.
                strSql += " SELECT V.ORIGINAL, V.SOURCE, V.CULTURE, V.ORIG_CULTURE, CASE WHEN V.TRANSLATION IS NULL THEN V.CUSTOMER_TRANSLATION ELSE V.TRANSLATION END TRANSLATION  ";
                if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    strSql = strSql + " INTO " + tmpTable100Name;
                }
                strSql += " FROM ALFA_VOCABULARIES V ";

                strSql = strSql + " WHERE V.CULTURE = " + toCulture + " \r\n";
                strSql = strSql + " AND V.ORIG_CULTURE " + strIn + " ";
                strSql = strSql + " AND V.SOURCE = '" + SqlText(source) + "' ";

                db.ExecuteSql(strSql);

                // delete duplicate values and copy once
                string tmpTable101Name = "AUTO_TRC_" + tmpSuffix;
                strSql = "";
                if (db.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTable101Name  +  " AS ";
                }
                // Stage 2: REFSTRs of instance translations from the row's original culture to the
                // target culture with the same original text, paired with the staged translation.
                strSql += " SELECT B.REFSTR, V.TRANSLATION ";
                if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    strSql = strSql + " INTO " + tmpTable101Name;
                }
                strSql += $" FROM {tmpTable100Name} V, ALFA_INSTANCE_VOCABULARY B ";
                strSql += " WHERE B.FROM_CULTURE = V.ORIG_CULTURE AND B.TO_CULTURE = " + toCulture;
                if (db.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                {
                    // Oracle compares only the first 850 characters of the instance original, cast
                    // to VARCHAR2(850), the same 850-character limit originals get elsewhere; SQL
                    // Server compares the full text.
                    strSql += " AND CAST(SUBSTR(B.ORIGINAL,1,850) AS VARCHAR2(850)) = V.ORIGINAL \r\n";
                }
                else
                {
                    strSql += " AND B.ORIGINAL = V.ORIGINAL \r\n";
                }
                // Skips pairs where some instance translation in either direction for this culture
                // already holds exactly this original and translation.
                strSql += " AND NOT EXISTS ( SELECT 1 FROM  ALFA_INSTANCE_VOCABULARY C \r\n";
                strSql += " WHERE C.TRANSLATION = V.TRANSLATION AND C.ORIGINAL = V.ORIGINAL \r\n";
                strSql += $" AND ( C.FROM_CULTURE = {toCulture} OR C.TO_CULTURE = {toCulture} ) \r\n";
                strSql += " ) \r\n";

                db.ExecuteSql(strSql);

                string tmpTable101IndexName = "AUTOTRC" + tmpSuffix + "I1";
                // Index on REFSTR for the DELETE and the update join that follow.
                string indexSql = "CREATE INDEX " + tmpTable101IndexName + " ON " + tmpTable101Name + "(REFSTR)";
                db.ExecuteSql(indexSql);

                // Instance translations listed in ALFA_INSTANCE_VOC_AUTO by A_TR_REF are left
                // unchanged.
                strSql = $" DELETE FROM {tmpTable101Name} WHERE EXISTS( SELECT 1 FROM  ALFA_INSTANCE_VOC_AUTO T WHERE {tmpTable101Name}.REFSTR = T.A_TR_REF )";
                db.ExecuteSql(strSql);

                try
                {
                    string strMssql = $"SELECT COUNT(1) AS TOTAL FROM {tmpTable101Name} ";
                    AlfaDataSet ds = db.ModelSource.GetDataSetSql(strMssql);
                    int totalInsts = ds.GetInt(0, "TOTAL");

                    if (totalInsts > 0)
                    {
                        if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            strSql = " UPDATE ALFA_INSTANCE_VOCABULARY  ";
                            // COMPUTED_TRANSLATION: in SQL Server SUBSTRING(x, 0, 401) keeps the
                            // first 400 characters, '[' becomes '%' and trailing spaces are
                            // trimmed, so "a[b] " becomes "a%b]". Oracle uses SUBSTR and replaces
                            // '_' instead.
                            strSql += " SET LAST_UPDATE = GETDATE(), COMPUTED_TRANSLATION = RTRIM(REPLACE(SUBSTRING(T.TRANSLATION,0,401),'[','%')), TRANSLATION = T.TRANSLATION ";

                            strSql = strSql + " FROM " + tmpTable101Name + " T\t\t  ";
                            strSql += " WHERE ALFA_INSTANCE_VOCABULARY.REFSTR = T.REFSTR\t ";

                            db.ExecuteSql(strSql);
                        }
                        else
                        {
                            strSql = " UPDATE   ALFA_INSTANCE_VOCABULARY A\t ";
                            strSql += " SET   (\t  ";
                            strSql += "\t\t\t\tA.LAST_UPDATE, A.TRANSLATION,\t  ";
                            strSql += "\t\t\t\tA.COMPUTED_TRANSLATION\t  ";
                            strSql += "\t\t\t)  =  (\t\t\t\t\t  ";
                            strSql += "\t\t\t\t\t\tSELECT   SYSDATE, T.TRANSLATION,\t ";
                            strSql += "\t\t\t\t\t\t\t\t\tRTRIM(REPLACE(SUBSTR(T.TRANSLATION,0,401),'_','%'))\t  ";
                            strSql = strSql + "\t\t\t\t\t\tFROM     " + tmpTable101Name + " T\t\t\t\t\t\t  ";
                            // ROWNUM < 2 makes the subquery return one staging row even when
                            // several share the REFSTR.
                            strSql += "\t\t\t\t\t\tWHERE    T.REFSTR = A.REFSTR AND ROWNUM < 2";
                            strSql += "\t\t\t\t\t)\t ";

                            db.ExecuteSql(strSql);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure of the update step is logged and the insert step still runs.
                    LogHelper.WriteDebug(LogSubjects.General, "RegisterTranslationsForAutomatedVocabulary update error: " + ex.Message, null);
                }

                tmpSuffix = AlfaGuid.New().Replace("-", "");
                tmpSuffix = tmpSuffix.Substring(0, 20);
                string tmpTable102Name = "AUTO_TR_" + tmpSuffix;

                strSql = " ";
                if (db.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                {
                    strSql = strSql + " CREATE TABLE " + tmpTable102Name + " AS ";
                }                    
                // Stage 3 groups candidates by original and translation; MAX over the automated
                // flag marks the group automated when any of its rows is, so flags 0 and 1 give 1.
                strSql += " SELECT MAX(CASE WHEN AUTOMATED_TRANSLATION = 1 THEN 1 ELSE 0 END) AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION, ";
                if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    // COMPUTED_ORIGINAL and COMPUTED_TRANSLATION follow the substituted,
                    // shortened, trimmed form SaveAutoTranslationForInstance builds in C#.
                    strSql += " RTRIM(REPLACE(SUBSTRING(ORIGINAL,0,401),'[','%')) AS COMPUTED_ORIGINAL, ";
                    strSql += " RTRIM(REPLACE(SUBSTRING(TRANSLATION,0,401),'[','%')) AS COMPUTED_TRANSLATION ";
                }
                else
                {
                    strSql += " RTRIM(REPLACE(SUBSTR(ORIGINAL,0,401),'_','%')) AS COMPUTED_ORIGINAL, ";
                    strSql += " RTRIM(REPLACE(SUBSTR(TRANSLATION,0,401),'_','%')) AS COMPUTED_TRANSLATION ";
                }

                if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    strSql = strSql + " INTO " + tmpTable102Name;
                }
                strSql += " FROM ( ";
                // The inner query numbers the rows, T1 groups them by flag, original and
                // translation, and the outer query by original and translation only; the row
                // numbers do not reach the result.
                strSql += " SELECT AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION, MAX(ROWNUM1) AS ROWNUM1 FROM ( ";
                strSql += " SELECT AUTOMATED_TRANSLATION, ORIGINAL, CASE WHEN V.TRANSLATION IS NULL THEN V.CUSTOMER_TRANSLATION ELSE V.TRANSLATION END TRANSLATION ";
                if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    strSql += " , ROW_NUMBER() OVER(ORDER BY ORIGINAL) AS ROWNUM1 ";
                }
                else
                {
                    strSql += " , ROWNUM AS ROWNUM1 ";
                }

                // Reads ALFA_VOCABULARIES, or the per-culture table below version 10060000.
                strSql = strSql + " FROM " + strTransDBTable + " V ";
                strSql = strSql + " WHERE V.SOURCE = '" + SqlText(source) + "' ";

                if (AlfaDBVersion.Version >= 10060000)
                {
                    strSql = strSql + " AND V.CULTURE = " + toCulture + " \r\n";
                }

                // Only originals of culture 1033 are considered, matching the FROM_CULTURE 1033
                // the insert writes.
                strSql = strSql + " AND V.ORIG_CULTURE = 1033 \r\n";
                // Excludes originals that already have an instance translation for this culture
                // pair: LIKE on the COMPUTED_ORIGINAL prefix narrows the candidates before the
                // exact comparison, which Oracle again limits to 850 characters.
                strSql += " AND NOT EXISTS (\t ";
                strSql += "\tSELECT 1 FROM ALFA_INSTANCE_VOCABULARY A\t ";
                strSql = strSql + "\tWHERE A.FROM_CULTURE = V.ORIG_CULTURE AND A.TO_CULTURE = " + toCulture;
                strSql = strSql + " AND V.ORIG_CULTURE " + strIn + " \r\n";
                if (db.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                {
                    strSql += " AND V.ORIGINAL LIKE CONCAT(A.COMPUTED_ORIGINAL,'%') ";
                    strSql += " AND V.ORIGINAL = A.ORIGINAL ";
                }
                else
                {
                    strSql += " AND V.ORIGINAL LIKE A.COMPUTED_ORIGINAL||'%' ";
                    strSql += " AND V.ORIGINAL = CAST(SUBSTR(A.ORIGINAL,1,850) AS VARCHAR2(850))  ";
                }
                strSql += ")) T1 GROUP BY AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION ";
                strSql += " ) T GROUP BY ORIGINAL, TRANSLATION";

                try
                {
                    db.ExecuteSql(strSql);

                    string strCountSql = $"SELECT COUNT(1) AS TOTAL FROM {tmpTable102Name}";
                    int totalInstc = db.ModelSource.GetDataSetSql(strCountSql).GetInt(0, "TOTAL");

                    if (totalInstc > 0)
                    { 
                        // Reserves totalInstc + 1 ids; row n of the insert gets next + n with n
                        // from 1, so a reservation of 900 for two rows gives 901 and 902.
                        int next = db.ModelSource.ReserveInstanceId(instVocClass, totalInstc + 1);
                        strSql = "";
                        strSql += " INSERT INTO ALFA_INSTANCE_VOCABULARY (LAST_UPDATE, AUTOMATED_TRANSLATION, ORIGINAL, TRANSLATION, FROM_CULTURE, TO_CULTURE, ALFA_INSTID, MANDATEMASK, INSTGUID, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, REFSTR) \r\n";

                        if (db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            strSql += " SELECT GETDATE(), ";
                        }
                        else
                        {
                            strSql += " SELECT SYSDATE, ";
                        }
                        // FROM_CULTURE is the literal 1033 and TO_CULTURE the vocabulary's
                        // culture.
                        strSql = strSql + " TMP1.AUTOMATED_TRANSLATION, TMP1.ORIGINAL, TMP1.TRANSLATION, 1033, " + toCulture.ToString() + ", TMP1.ALFA_INSTID, TMP1.MANDATEMASK, TMP1.INSTGUID, TMP1.COMPUTED_ORIGINAL, TMP1.COMPUTED_TRANSLATION, ";
                        if (db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            strSql = strSql + " CONCAT('" + instVocClass.Id.ToString() + "-',CONCAT(TMP1.ALFA_INSTID,'-0')) AS REFSTR \r\n";
                        }
                        else
                        {
                            strSql = strSql + " '" + instVocClass.Id.ToString() + "-'||TMP1.ALFA_INSTID||'-0' AS REFSTR \r\n";
                        }
                        strSql += " FROM (\t \r\n";
                        strSql += " SELECT TMP.*, ";
                        if (db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            strSql = strSql + " " + next + " + ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) AS ALFA_INSTID ";
                            strSql += " , SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33) AS INSTGUID\t\r\n";
                        }
                        else
                        {
                            strSql = strSql + " " + next + " + ROWNUM AS ALFA_INSTID ";
                            strSql += " , dbms_random.string('X', 33) AS INSTGUID\t\r\n";
                        }
                        strSql += " , 1 MANDATEMASK\t\r\n";
                        strSql = strSql + " FROM " + tmpTable102Name + " TMP) TMP1 \r\n";

                        db.ExecuteSql(strSql);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, "RegisterTranslationsForAutomatedVocabulary error: " + ex.Message, null);
                }

                // The staging tables are dropped after both steps; the inner try blocks keep a
                // failure in either step from skipping these drops.
                db.DeleteTableIfExists(tmpTable101Name);
                db.DeleteTableIfExists(tmpTable100Name);
                db.DeleteTableIfExists(tmpTable102Name);                
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, "RegisterTranslationsForAutomatedVocabulary error: " + ex.Message, null);
            }
        }

        /// <summary>Saves a automatically created Vocabulary into the database.</summary>
        public virtual QuanoLix.AlfaStrArray SaveOldTranslationVocabulary(AlfaVocabulary aVoc, ITranslationErrorInfo errInfo)
        {
            // Appends one vocabulary's translated entries to the older per-culture table
            // ALFA_VOCABULARY_<LCID>. Entries are de-duplicated by original + "_" + source, and a
            // key seen again is added to the returned list. Texts over 600 characters, checked as
            // original, standard then custom translation, are reported through errInfo when given
            // and skipped. Errors are logged; finally closes the writer and ends the transaction.
            QuanoLix.AlfaStrArray retVal = new QuanoLix.AlfaStrArray();

            AlfaDbWriter writer = null;
            db.StartTransactionInternal();
            bool bSuccess = false;

            try
            {
                string vocTable = OLD_DBTABLE_PREFIX + aVoc.Culture.ToString();

                writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                writer.Open(vocTable);
                Hashtable htDistinct = new Hashtable();
                int bulkCount = 0;
                int bulkBaseCount = 5000;
                Dictionary<string, AlfaVocEntry>.Enumerator entryEnum = aVoc.Entries.GetEnumerator();
                while (entryEnum.MoveNext())
                {
                    AlfaVocEntry entry = entryEnum.Current.Value;
                    if (entry.IsTranslated)
                    {
                        // Original Save in source PLATFORM gives key "Save_PLATFORM"; a second
                        // translated entry with that key is not written and the key is returned
                        // instead.
                        string key = entry.Original + "_" + aVoc.Source;
                        if (!htDistinct.Contains(key))
                        {
                            if (entry.Original.Length > 600)
                            {
                                if (errInfo == null)
                                    continue;
                                errInfo.AddTrNotSavedOriginal(aVoc.Source, entry);
                                continue;
                            }
                            if (entry.Translation.Length > 600)
                            {
                                if (errInfo == null)
                                    continue;
                                errInfo.AddTrNotSavedStandardTranslation(aVoc.Culture, aVoc.Source, entry);
                                continue;
                            }
                            if (entry.CustomerTranslation.Length > 600)
                            {
                                if (errInfo == null)
                                    continue;
                                errInfo.AddTrNotSavedCustomTranslation(aVoc.Culture, aVoc.Source, entry);
                                continue;
                            }

                            writer.AddRecord();
                            writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.ORIGINAL.ToString()), entry.Original, false);
                            writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.SOURCE.ToString()), aVoc.Source.ToString());
                            // Empty translations are written as null rather than as empty strings.
                            if (string.IsNullOrEmpty(entry.Translation))
                            {
                                writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.TRANSLATION.ToString()), null, false);
                            }
                            else
                            {
                                writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.TRANSLATION.ToString()), entry.Translation, false);
                            }
                            if (string.IsNullOrEmpty(entry.CustomerTranslation))
                            {
                                writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString()), null, false);
                            }
                            else
                            {
                                writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString()), entry.CustomerTranslation, false);
                            }

                            writer.PutStringField(writer.GetFieldIndex(DBVOCTABLE_COLS.ACCESSIBILITY.ToString()), entry.Accessibility.ToString());
                            writer.PutBoolField(writer.GetFieldIndex(DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString()), entry.AutomatedTranslation);
                            htDistinct.Add(key, entry);
                        }
                        else
                        {
                            retVal.Add(key);
                        }

                        if (bulkCount >= bulkBaseCount)
                        {                           
                            writer.ApplyBulk();                            
                            bulkCount = 0;
                        }
                    }
                }

                writer.ApplyBulk();
                bSuccess = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                db.EndTransactionInternal(bSuccess);
            }

            return retVal;
        }

        public virtual void UpdateTranslationVocabulary_Remove(AlfaVocabulary aVoc, ITranslationErrorInfo errInfo, string tmpTable)
        {
            // Deletes this source's translation rows in this culture whose HASHED_ID and
            // ORIG_CULTURE pair does not appear in tmpTable, so tmpTable needs those two columns.
            // Nothing happens when tmpTable does not exist, and errors are only logged.
            try
            {
                if (ms.DB.IsTableInDatabase(tmpTable))
                {
                    string strSql = $" DELETE FROM {DBTABLE_VOCS} WHERE NOT EXISTS (SELECT 1 FROM {tmpTable} T WHERE T.HASHED_ID = {DBTABLE_VOCS}.HASHED_ID AND T.ORIG_CULTURE = {DBTABLE_VOCS}.ORIG_CULTURE ) AND SOURCE = '{SqlText(aVoc.Source)}' AND CULTURE = {aVoc.Culture}";
                    ms.DB.ExecuteSql(strSql);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }        
        }

        /// <summary>Saves a  Vocabulary into the database with new structure. </summary> 
        public virtual QuanoLix.AlfaStrArray UpdateTranslationVocabulary(List<AlfaVocabulary> vocs, ITranslationErrorInfo errInfo)
        {
            // Saves the translated entries of all given vocabularies into ALFA_VOCABULARIES the
            // way SaveOriginalTable saves originals: entries keyed by original, source and
            // culture; new ones get reserved ids and are inserted, existing ones go through the
            // copy table and an UPDATE joined on ALFA_INSTID. Then rows of the saved sources whose
            // hash has no original left are deleted. Entries with texts over 600 characters are
            // reported and skipped.
            bool loggingEnabled = false;
            if (loggingEnabled)
            {
                LogHelper.WriteDebug(LogSubjects.General, "UpdateTranslationVocabulary start", null);
            }
            AlfaStrArray retVal = new AlfaStrArray();
            Hashtable htDistinct = new Hashtable();

            AlfaClass aClass = ms.FindClassByName(DBTABLE_VOCS);
            if (aClass == null)
            {
                return retVal;
            }

            AlfaClass tmpAClass = CreateTmpClass(aClass);
            int countNew = 0;
            AlfaStrArray sources = new AlfaStrArray();
            try
            {
                foreach (AlfaVocabulary voc in vocs)
                {
                    try
                    {
                        if (!sources.Contains(voc.Source))
                            sources.Add(voc.Source);

                        try
                        {
                            if (loggingEnabled)
                            {
                                LogHelper.WriteDebug(LogSubjects.General, "loop over entries to detect new/update", null);
                            }
                            Dictionary<string, AlfaVocEntry>.Enumerator entryEnum = voc.Entries.GetEnumerator();
                            while (entryEnum.MoveNext())
                            {
                                AlfaVocEntry entry = entryEnum.Current.Value;
                                if (entry.IsTranslated)
                                {
                                    // Key example: original Save, source PLATFORM, culture 1031
                                    // gives "Save_PLATFORM_1031"; only the first entry with a key
                                    // is kept.
                                    string key = entry.Original + "_" + voc.Source + "_" + voc.Culture.ToString();
                                    if (!htDistinct.Contains(key))
                                    {
                                        // The original is checked first, then the standard, then
                                        // the custom translation; only the first over-long text is
                                        // reported.
                                        if (entry.Original.Length > 600)
                                        {
                                            if (errInfo != null)
                                                errInfo.AddTrNotSavedOriginal(voc.Source, entry);
                                        }
                                        else if (entry.Translation.Length > 600)
                                        {
                                            if (errInfo != null)
                                                errInfo.AddTrNotSavedStandardTranslation(voc.Culture, voc.Source, entry);
                                        }
                                        else if (entry.CustomerTranslation.Length > 600)
                                        {
                                            if (errInfo != null)
                                                errInfo.AddTrNotSavedCustomTranslation(voc.Culture, voc.Source, entry);
                                        }
                                        else
                                        {
                                            // Only entries passing all three checks are counted
                                            // and kept.
                                            if (AlfaReference.IsNullOrEmpty(entry.Reference))
                                                countNew++;
                                            htDistinct.Add(key, entry);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                LogHelper.WriteDebug(LogSubjects.General, "Reserve instances", null);
                long nextInstanceId2 = 0;
                if (countNew > 0)
                {
                    // One id per new entry, taken in the Hashtable's enumeration order.
                    nextInstanceId2 = ms.ReserveInstanceId(aClass.Id, countNew);
                }

                AlfaInstArray newInstances = new AlfaInstArray();
                AlfaInstArray updInstances = new AlfaInstArray();
                LogHelper.WriteDebug(LogSubjects.General, "Create/Update ALFA_SYS_VOCABULARY instances in memory ", null);
                try
                {
                    if (htDistinct.Count > 0)
                    {
                        IDictionaryEnumerator htEnum = htDistinct.GetEnumerator();
                        while (htEnum.MoveNext())
                        {
                            AlfaStrArray authors = new AlfaStrArray((string)htEnum.Key, "_");

                            // The culture is the last key part; a part that does not parse leaves
                            // culture at 0, the value TryParse sets on failure.
                            int culture;
                            int.TryParse(authors[authors.Count - 1], out culture);

                            string strSource = authors[authors.Count - 2];

                            AlfaVocEntry entry = (AlfaVocEntry)htEnum.Value;

                            AlfaInstance inst = null;

                            if (AlfaReference.IsNullOrEmpty(entry.Reference))
                            {
                                inst = aClass.CreateInstance(nextInstanceId2);
                                newInstances.Add(inst);
                                nextInstanceId2++;
                            }
                            else
                            {
                                inst = ms.CreateInstance(tmpAClass, entry.Reference.InstanceId);                                
                                inst.Reference.Set(entry.Reference);
                                inst.Guid = entry.InstGuid;
                                updInstances.Add(inst);
                            }

                            inst.PutValue(DBVOCTABLE_COLS.ORIGINAL.ToString(), entry.Original);
                            inst.PutValue(DBVOCTABLE_COLS.SOURCE.ToString(), strSource);
                            // Empty translations are cleared on the instance instead of stored as
                            // empty strings, and the UPDATE below copies the copy table's value
                            // into the column.
                            if (string.IsNullOrEmpty(entry.Translation))
                            {
                                inst.ClearValue(DBVOCTABLE_COLS.TRANSLATION.ToString(), false);
                            }
                            else
                            {
                                inst.PutValue(DBVOCTABLE_COLS.TRANSLATION.ToString(), entry.Translation);
                            }
                            if (string.IsNullOrEmpty(entry.CustomerTranslation))
                            {
                                inst.ClearValue(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString(), false);
                            }
                            else
                            {
                                inst.PutValue(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString(), entry.CustomerTranslation);
                            }

                            inst.PutValue(DBVOCTABLE_COLS.ACCESSIBILITY.ToString(), entry.Accessibility.ToString());
                            inst.PutValue(DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString(), entry.AutomatedTranslation);
                            inst.PutValue(DBVOCTABLE_COLS.CULTURE.ToString(), culture);

                            if (string.IsNullOrEmpty(entry.HashedId))
                                entry.HashedId = Sha1Hash(strSource + "_" + entry.Original);
                            inst.PutValue(DBVOCTABLE_COLS.HASHED_ID.ToString(), entry.HashedId);		// 10.4
                            inst.PutValue(DBVOCTABLE_COLS.ORIG_CULTURE.ToString(), entry.OrigCulture);		// 10.5

                        }
                    }

                    // New rows are inserted first; they are not in the copy table, and the UPDATE
                    // below joins only copy rows.
                    if (newInstances.Count > 0)
                    {
                        AddVocInstancesBulk(newInstances, aClass);
                    }

                    if (updInstances.Count > 0)
                    {
                        AddVocInstancesBulk(updInstances, tmpAClass);

                        string DBTABLE_SYS_TMP = tmpAClass.DBTableName;
                        // Existing rows take the new TRANSLATION, CUSTOMER_TRANSLATION,
                        // ACCESSIBILITY and AUTOMATED_TRANSLATION; text, source, culture and hash
                        // stay unchanged.
                        string strSql = " UPDATE ALFA_VOCABULARIES ";
                        strSql += " SET TRANSLATION = B.TRANSLATION ";
                        strSql += " , CUSTOMER_TRANSLATION = B.CUSTOMER_TRANSLATION ";
                        strSql += " , ACCESSIBILITY = B.ACCESSIBILITY ";
                        strSql += " , AUTOMATED_TRANSLATION = B.AUTOMATED_TRANSLATION ";

                        strSql += " FROM ALFA_VOCABULARIES A ";
                        strSql += " JOIN " + DBTABLE_SYS_TMP + " B ";
                        strSql += "     ON A.ALFA_INSTID = B.ALFA_INSTID ";
                        ms.ExecuteNativeSqlDirect(strSql);
                    }

                    if (sources.Count > 0)
                    {
                        string strSourceIn = sources.ToString_NativeSql();
                        // Deletes translation rows of the saved sources, in every culture, whose
                        // HASHED_ID has no row at all in ALFA_SYS_VOCABULARY; obsolete originals
                        // still count as present, so their translations are kept.
                        string strObsolete = "DELETE FROM " + aClass.DBTableName + " \r\n";
                        strObsolete += " WHERE NOT EXISTS ( \r\n";
                        strObsolete += $" SELECT 1 FROM {AlfaDBTranslationManager.DBTABLE_SYS_VOC} S WHERE S.HASHED_ID = {aClass.DBTableName}.HASHED_ID ";
                        strObsolete = strObsolete + " ) AND SOURCE IN " + strSourceIn + " ";
                        ms.ExecuteNativeSqlDirect(strObsolete);
                    }
                }
                catch (Exception ex2)
                {
                    // Errors are logged under the general subject without the exception object.
                    LogHelper.WriteDebug(LogSubjects.General, ex2.Message, null);
                }
                if (loggingEnabled)
                {
                    LogHelper.WriteDebug(LogSubjects.General, "end", null);
                }
            }
            finally
            {
                // The copy table is dropped after success and failure alike.
                if (tmpAClass != null)
                    ms.DB.DeleteTableIfExists(tmpAClass.DBTableName);
            }
            
            return retVal;
        }

        /// <summary>
        /// Inserts instances into aClass's table through one batch writer, applying every 5,000
        /// instances and after the last; each apply runs in its own transaction opened with
        /// IsolationLevel.ReadUncommitted. For 12,001 instances the applies happen at indexes
        /// 4,999, 9,999 and 12,000. With none the writer is just opened and closed, and errors
        /// reach the caller after the writer is closed.
        /// </summary>
        private void AddVocInstancesBulk(AlfaInstArray insts, AlfaClass aClass)
        {
            int total = insts.Count;
            AlfaDbClassCursor cursor = new AlfaDbClassCursor(db, aClass);
            AlfaDbWriter writer = cursor.OpenWriter(DbWriteOperation.InsertBatch, total);
            int addCount = 5000;
            try
            {
                // reuse writer (bulk op)
                int bulkCount = 0;
                for (int i = 0; i < insts.Count; i++)
                {
                    AlfaInstance inst = insts[i];

                    cursor.InsertInstance(writer, inst);
                    bulkCount++;

                    // every (bulk_count) commit                    
                    if (bulkCount >= addCount || i == total - 1)
                    {
                        bulkCount = 0;                                                 
                        this.db.StartTransactionInternal(IsolationLevel.ReadUncommitted);
                        bool bSuccess = false;
                        try
                        {
                            writer.ApplyBulk();
                            bSuccess = true;
                        }
                        finally
                        {
                            // The transaction is ended with bSuccess even when ApplyBulk throws;
                            // the exception then travels on to the caller.
                            ms.DB.EndTransactionInternal(bSuccess);
                        }
                    }
                }                
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                writer.Close();                
            }
        }


        /// <summary>Saves value of an automatic translation dataset.</summary>
        public void SaveAutoTranslationForInstance(AlfaDataSet aDS, int iCulture)
        {
            // Stores automatic translations from a data set as new ALFA_INSTANCE_VOCABULARY rows.
            // A first pass walks backwards, so RemoveAt does not shift rows still to be visited,
            // and drops rows with ISOLD "S", rows whose original already exists as an instance
            // original for this culture pair and rows whose original already exists as a
            // translation in the reverse direction. The rest are written in one transaction with
            // reserved ids; the data set is changed in place.
            string DBTABLE_TRI = "ALFA_INSTANCE_VOCABULARY";

            for (int i = aDS.Count - 1; i >= 0; i--)
            {
                // A row that fails here is left in the data set and the loop goes on.
                try
                {
                    string origOrig = aDS.GetString(i, "ORIGINAL");
                    string isOld = aDS.GetString(i, "ISOLD");
                    int origCulture = 1033;

                    // TryParse sets origCulture to 0 on failure, so 1033 is assigned again; a
                    // missing or non-numeric ORIG_CULTURE means 1033.
                    if (!int.TryParse(aDS.GetString(i, "ORIG_CULTURE"), out origCulture))
                        origCulture = 1033;

                    if (isOld == "S")
                    {
                        aDS.Rows.RemoveAt(i);
                        continue;
                    }                    

                    // Single quotes are doubled for the SQL literal, e.g. it's becomes it''s.
                    string sAutoOrigVal = origOrig.Replace("'", "''");
                    // Counts instance rows holding this exact original; LIKE against
                    // COMPUTED_ORIGINAL plus '%' narrows by the stored prefix. FROM_CULTURE is the
                    // row's original culture and TO_CULTURE the target.
                    string searchSql = " SELECT COUNT(1) AS TOTAL FROM " + DBTABLE_TRI + " WHERE ORIGINAL = '" + sAutoOrigVal + "' ";
                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    {
                        searchSql += " AND '" + sAutoOrigVal + "' LIKE CONCAT(COMPUTED_ORIGINAL,'%') ";
                    }
                    else
                    {
                        searchSql += " AND '" + sAutoOrigVal + "' LIKE COMPUTED_ORIGINAL||'%' ";
                    }

                    searchSql += " AND FROM_CULTURE = " + origCulture + " ";
                    searchSql = searchSql + " AND TO_CULTURE = " + iCulture;
                    AlfaDataSet ds2 = ms.GetDataSetSql(searchSql);
                    if (ds2 != null)
                    {
                        if (ds2.GetInt(0, "TOTAL") > 0)
                        {
                            aDS.Rows.RemoveAt(i);
                        }
                        else
                        {
                            // Reverse check: the value already stored as a translation from the
                            // target culture back to the row's original culture.
                            searchSql = " SELECT COUNT(1) AS TOTAL FROM " + DBTABLE_TRI + " WHERE TRANSLATION = '" + sAutoOrigVal + "' ";
                            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                            {
                                searchSql += " AND '" + sAutoOrigVal + "' LIKE CONCAT(COMPUTED_TRANSLATION,'%') ";
                            }
                            else
                            {
                                searchSql += " AND '" + sAutoOrigVal + "' LIKE COMPUTED_TRANSLATION||'%' ";
                            }

                            searchSql += " AND TO_CULTURE = " + origCulture + " ";
                            searchSql = searchSql + " AND FROM_CULTURE = " + iCulture;
                            ds2 = ms.GetDataSetSql(searchSql);
                            if (ds2 != null)
                            {
                                if (ds2.GetInt(0, "TOTAL") > 0)
                                {
                                    aDS.Rows.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Nothing to write once every row was filtered out, and then no ids are reserved.
            if (aDS.Count == 0)
            {
                return;
            }

            AlfaClass aClass = ms.FindClassByName(DBTABLE_TRI);
            // One id per remaining row; row i gets next + i, so skipped rows leave gaps, e.g. next
            // 100 with row 1 skipped gives ids 100 and 102.
            int next = db.ModelSource.ReserveInstanceId(aClass, aDS.Count);

            AlfaDbWriter writer = null;
            db.StartTransactionInternal();
            bool bSuccess = false;            

            try
            {
                writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                writer.Open(DBTABLE_TRI);

                int bulkCount = 0;
                int bulkBaseCount = 5000;

                for (int i = 0; i < aDS.Count; i++)
                {
                    try
                    {
                        string origOrig = aDS.GetString(i, "ORIGINAL");
                        int origCulture = 1033;
                        if (!int.TryParse(aDS.GetString(i, "ORIG_CULTURE"), out origCulture))
                            origCulture = 1033;
                        string origTrans = "";
                        // Developers store the standard TRANSLATION column, others
                        // CUSTOMER_TRANSLATION; rows whose chosen text is empty are skipped.
                        if (ms.ExpandManager.IsDeveloper)
                        {
                            origTrans = aDS.GetString(i, "TRANSLATION");
                        }
                        else
                        {
                            origTrans = aDS.GetString(i, "CUSTOMER_TRANSLATION");
                        }

                        if (string.IsNullOrEmpty(origTrans))
                            continue;

                        // Texts over 2000 characters are cut to their first 2000.
                        if (origTrans.Length > 2000)
                        {
                            origTrans = origTrans.Substring(0, 2000);
                        }

                        writer.AddRecord();

                        int newAlfaInstId = next + i;
                        string newRefstr = aClass.Id.ToString() + "-" + newAlfaInstId.ToString() + "-0";

                        writer.PutStringField(writer.GetFieldIndex("REFSTR"), newRefstr, false);
                        writer.PutStringField(writer.GetFieldIndex("INSTGUID"), QuanoLix.AlfaGuid.New(), false);
                        writer.PutStringField(writer.GetFieldIndex("ORIGINAL"), origOrig, false);
                        writer.PutStringField(writer.GetFieldIndex("TRANSLATION"), origTrans);

                        // COMPUTED_ORIGINAL: SQL Server replaces '[' with '%', other drivers '_'
                        // with '%', then the text is cut to 400 characters and trailing spaces
                        // trimmed, so "A_B " on Oracle gives "A%B". Lookups then compare against
                        // it with LIKE, where '%' acts as a wildcard.
                        string tmp = origOrig;
                        if (db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            tmp = tmp.Replace("[", "%");
                        }
                        else
                        {
                            tmp = tmp.Replace("_", "%");
                        }
                        if (tmp.Length > 400)
                        {
                            tmp = tmp.Substring(0, 400);
                        }
                        tmp = tmp.TrimEnd(' ');
                        writer.PutStringField(writer.GetFieldIndex("COMPUTED_ORIGINAL"), tmp, false);

                        // COMPUTED_TRANSLATION is built the same way from the stored translation.
                        tmp = origTrans;
                        if (db.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            tmp = tmp.Replace("[", "%");
                        }
                        else
                        {
                            tmp = tmp.Replace("_", "%");
                        }
                        if (tmp.Length > 400)
                        {
                            tmp = tmp.Substring(0, 400);
                        }
                        tmp = tmp.TrimEnd(' ');
                        writer.PutStringField(writer.GetFieldIndex("COMPUTED_TRANSLATION"), tmp);

                        writer.PutIntField(writer.GetFieldIndex("FROM_CULTURE"), origCulture);
                        writer.PutIntField(writer.GetFieldIndex("TO_CULTURE"), iCulture);
                        writer.PutDateTimeField(writer.GetFieldIndex("LAST_UPDATE"), DateTime.Now);
                        // Every row written here is flagged automated, from origCulture to
                        // iCulture, with MANDATEMASK 1.
                        writer.PutBoolField(writer.GetFieldIndex("AUTOMATED_TRANSLATION"), true);
                        writer.PutIntField(writer.GetFieldIndex("MANDATEMASK"), 1);
                        writer.PutIntField(writer.GetFieldIndex("ALFA_INSTID"), newAlfaInstId);

                        bulkCount++;
                        // every (bulkCount) commit
                        if (bulkCount >= bulkBaseCount)
                        {
                            writer.ApplyBulk();
                            bulkCount = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row is logged and skipped; the other rows are still written.
                        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    }
                }
                writer.ApplyBulk();
                bSuccess = true;
                // The return inside try still runs finally, which ends the transaction with
                // bSuccess true.
                return;
            }
            catch (Exception ex2)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex2.Message, ex2);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                db.EndTransactionInternal(bSuccess);
            }
            return;
        }
        #endregion

        #region History Management

        // bulk save operation for updated/selected translation elis. Multiple is okay.
        public void SaveHistory(AlfaVocUpdateHistoryInfoArray infos)
        {
            // Appends one history row per info in a single transaction, creating the table first
            // when missing. Fields are addressed by position 0 to 5, which must match
            // DBHISTORY_COLS and CreateHistoryTable's column order. Errors are logged and end the
            // transaction with false.
            if (!db.IsTableInDatabase(DBTABLE_HISTORY))
            {
                CreateHistoryTable();
            }

            AlfaDbWriter writer = null;
            db.StartTransactionInternal();
            bool bSuccess = false;
            try
            {
                writer = db.CreateWriter(DbWriteOperation.InsertBatch);
                writer.Open(DBTABLE_HISTORY);
                int bulkCount = 0;
                int bulkBaseCount = 5000;
                for (int i = 0; i < infos.Count; i++)
                {
                    AlfaVocUpdateHistoryInfo info = infos[i];
                    writer.AddRecord();
                    // Index 0 is CULTURE, 1 SOURCE, 2 UPDATE_FILE, 3 UPDATE_TIME, 4 the standard
                    // count and 5 the custom count.
                    writer.PutIntField(0, info.Culture);
                    writer.PutStringField(1, info.Source, false);
                    writer.PutStringField(2, info.UpdateFile, false);
                    writer.PutDateTimeField(3, info.UpdateTime);
                    writer.PutIntField(4, info.StandardTransCount);
                    writer.PutIntField(5, info.CustomTransCount);

                    if (bulkCount >= bulkBaseCount)
                    {                        
                        writer.ApplyBulk();
                        bulkCount = 0;
                    }
                }
                writer.ApplyBulk();
                bSuccess = true;
                return;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                db.EndTransactionInternal(bSuccess);
            }
            return;
        }

        /// <summary>
        /// Removes duplicate history rows: the distinct rows are grouped into
        /// ALFA_VOCABULARY_HISTORY_TMP, the history table is emptied, the rows are copied back and
        /// the scratch table dropped, all in one transaction. A scratch table left from an earlier
        /// run is dropped first. There is no catch, so an exception ends the transaction with false
        /// and propagates.
        /// </summary>
        public void RescanHistory()
        {
            db.DeleteTableIfExists(DBTABLE_HISTORY_TMP);

            db.StartTransactionInternal();

            bool success = false;

            try
            {
                string sql;

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // create tmp table with distictness
                if (db.DriverType == AlfaDbDriverType.Oracle)
                {
                    // Grouping on all six columns keeps one row per identical set of values, so
                    // two identical rows for the same file collapse into one.
                    sb.AppendLine("CREATE TABLE ALFA_VOCABULARY_HISTORY_TMP AS ");

                    // Interpolating a DBHISTORY_COLS member writes its name, so the column list
                    // follows the enum order.
                    sb.AppendLine(@$"SELECT {DBHISTORY_COLS.CULTURE},{DBHISTORY_COLS.SOURCE},{DBHISTORY_COLS.UPDATE_FILE},{DBHISTORY_COLS.UPDATE_TIME},
										{DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT},{DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT} FROM {DBTABLE_HISTORY}");

                    sb.AppendLine(@$"GROUP BY {DBHISTORY_COLS.CULTURE},{DBHISTORY_COLS.SOURCE},{DBHISTORY_COLS.UPDATE_FILE},{DBHISTORY_COLS.UPDATE_TIME},
											 {DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT},{DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT}");

                    sql = sb.ToString();
                    db.ExecuteSql(sql);
                }
                else
                {
                    sb.AppendLine(@$"SELECT {DBHISTORY_COLS.CULTURE},{DBHISTORY_COLS.SOURCE},{DBHISTORY_COLS.UPDATE_FILE},{DBHISTORY_COLS.UPDATE_TIME},
										{DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT},{DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT}");

                    sb.AppendLine("INTO ALFA_VOCABULARY_HISTORY_TMP");
                    sb.AppendLine("FROM ALFA_VOCABULARY_HISTORY");

                    sb.AppendLine(@$"GROUP BY {DBHISTORY_COLS.CULTURE},{DBHISTORY_COLS.SOURCE},{DBHISTORY_COLS.UPDATE_FILE},{DBHISTORY_COLS.UPDATE_TIME},
											 {DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT},{DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT}");

                    sql = sb.ToString();
                    db.ExecuteSql(sql);
                }

                // clear tables
                sql = "DELETE FROM ALFA_VOCABULARY_HISTORY";
                db.ExecuteSql(sql);

                // insert back
                sql = @$"INSERT INTO {DBTABLE_HISTORY} 
							SELECT {DBHISTORY_COLS.CULTURE},{DBHISTORY_COLS.SOURCE},{DBHISTORY_COLS.UPDATE_FILE},{DBHISTORY_COLS.UPDATE_TIME},
									 {DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT},{DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT} 
							FROM {DBTABLE_HISTORY_TMP}";
                // INSERT without a column list relies on the scratch table's columns being in the
                // history table's order, which the SELECT above produces by listing them in enum
                // order.
                db.ExecuteSql(sql);

                // drop table
                sql = "DROP TABLE ALFA_VOCABULARY_HISTORY_TMP";
                db.ExecuteSql(sql);

                success = true;
            }
            finally
            {
                db.EndTransactionInternal(success);
            }
        }

        /// <summary>Reads history info for a certain culture and source</summary>
        public AlfaVocUpdateHistoryInfoArray ReadUpdateHistory(int iCulture, string aSource)
        {
            // Returns history rows newest first, then by source and culture; a missing table gives
            // an empty array. The invariant value means all cultures and a blank source all
            // sources, so culture 1031 with source PLATFORM gives WHERE CULTURE = 1031 AND SOURCE
            // = N'PLATFORM'. Fields are read by position through DBHISTORY_COLS, so SELECT * must
            // return the columns in that order.
            AlfaVocUpdateHistoryInfoArray arr = new AlfaVocUpdateHistoryInfoArray();
            if (!db.IsTableInDatabase(DBTABLE_HISTORY))
            {
                return arr;
            }
            string strWhere = "";
            if (iCulture != AlfaMultiCultureManager.Invariant)
            {
                strWhere = $"WHERE {DBHISTORY_COLS.CULTURE} = {iCulture}";
            }
            if (!string.IsNullOrWhiteSpace(aSource))
            {
                if (strWhere != "")
                {
                    strWhere = strWhere + " AND ";
                }
                else
                {
                    strWhere = "WHERE ";
                }
                strWhere = strWhere + $"{DBHISTORY_COLS.SOURCE} = N'{SqlText(aSource)}'";
            }
            var strSql = $"SELECT * FROM {DBTABLE_HISTORY} {strWhere} ORDER BY UPDATE_TIME DESC, SOURCE, CULTURE";
            using (AlfaDbReader reader = db.CreateReader())
            {
                reader.Execute(strSql);
                reader.Init();
              
                while (reader.NextRecord())
                {
                    bool info;
                    AlfaVocUpdateHistoryInfo aHistoryInfo = new AlfaVocUpdateHistoryInfo()
                    {
                        Culture = reader.GetIntField((int)DBHISTORY_COLS.CULTURE, out info),
                        Source = reader.GetStringField((int)DBHISTORY_COLS.SOURCE, out info),
                        UpdateFile = reader.GetStringField((int)DBHISTORY_COLS.UPDATE_FILE, out info),
                        UpdateTime = reader.GetDateTimeField((int)DBHISTORY_COLS.UPDATE_TIME, out info),
                        StandardTransCount = reader.GetIntField((int)DBHISTORY_COLS.STANDARD_TRANSLATION_COUNT, out info),
                        CustomTransCount = reader.GetIntField((int)DBHISTORY_COLS.CUSTOM_TRANSLATION_COUNT, out info)
                    };
                    arr.Add(aHistoryInfo);
                }
            }
            return arr;
        }

        #endregion

        #region Dictionary Management
        /// <summary>Deletes contents from (old) translation vocabulary.</summary>
        public virtual void DeleteFromOldTranslationVocabulary(int iCulture, string aSource)
        {
            // Targets the old per-culture table; nothing happens when it does not exist.
            string DBTABLE_TR = OLD_DBTABLE_PREFIX + iCulture.ToString();
            if (db.IsTableInDatabase(DBTABLE_TR))
            {
                string strSql = "DELETE FROM " + DBTABLE_TR + " WHERE SOURCE = N'" + SqlText(aSource) + "' ";
                db.ExecuteSql(strSql);
            }
        }

        /// <summary>Deletes contents from translation vocabulary.</summary>
        public virtual void DeleteFromTranslationVocabulary(int iCulture, string aSource)
        {
            // Deletes one source's rows of one culture from ALFA_VOCABULARIES; a missing table is
            // skipped.
            string DBTABLE_TR = DBTABLE_VOCS;
            if (db.IsTableInDatabase(DBTABLE_TR))
            {
                string strSql = "DELETE FROM " + DBTABLE_TR + " WHERE " + DBVOCTABLE_COLS.CULTURE.ToString() + " = " + iCulture + " AND " + DBVOCTABLE_COLS.SOURCE.ToString() + " = N'" + SqlText(aSource) + "' ";
                db.ExecuteSql(strSql);
            }
        }

        /// <summary>
        /// Reads one source's translations in one culture into a single vocabulary; without the
        /// table it is returned empty. Unlike ReadTmpTranslationCompilation it reads no REFSTR or
        /// INSTGUID, so entries carry no reference, and AUTOMATED_TRANSLATION is read without
        /// checking that the column exists.
        /// </summary>
        public virtual AlfaVocabulary ReadTmpTranslationVocabulary(int iCulture, string aSource)
        {
            string DBTABLE_TR = DBTABLE_VOCS;
            AlfaVocabulary aVoc = new AlfaVocabulary
            {
                Culture = iCulture,
                Source = aSource
            };
            if (!db.IsTableInDatabase(DBTABLE_TR))
            {
                return aVoc;
            }
            string strSql = "SELECT * FROM " + DBTABLE_TR + " WHERE " + DBVOCTABLE_COLS.SOURCE.ToString() + " = N'" + SqlText(aSource) + "' AND CULTURE = " + iCulture + " ";

            using (AlfaDbReader reader = db.CreateReader())
            {
                reader.Execute(strSql);
                reader.Init();

                int origIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIGINAL.ToString());
                int translationIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.TRANSLATION.ToString());
                int customTranslationIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.CUSTOMER_TRANSLATION.ToString());
                int accessIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ACCESSIBILITY.ToString());
                int autoTransIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.AUTOMATED_TRANSLATION.ToString());

                int hashedIdIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.HASHED_ID.ToString());
                int origCultureIndx = reader.GetFieldIndex(DBVOCTABLE_COLS.ORIG_CULTURE.ToString());


                while (reader.NextRecord())
                {
                    bool info;
                    AlfaVocEntry vocEntry = new AlfaVocEntry
                    {
                        Original = reader.GetStringField(origIndx, out info),
                        Translation = reader.GetStringField(translationIndx, out info),
                        CustomerTranslation = reader.GetStringField(customTranslationIndx, out info),
                        Accessibility = AccessibilityUtils.Parse(reader.GetStringField(accessIndx, out info)),
                        auto = reader.GetBoolField(autoTransIndx, out info)
                    };

                    if (hashedIdIndx > -1)
                        vocEntry.HashedId = reader.GetStringField(hashedIdIndx, out info);

                    // A missing stored hash is computed from aSource and the original, the same
                    // value used when originals are saved.
                    if (string.IsNullOrEmpty(vocEntry.HashedId))
                        vocEntry.HashedId = Sha1Hash(aSource + "_" + vocEntry.Original);

                    if (origCultureIndx > -1)
                        vocEntry.OrigCulture = reader.GetIntField(origCultureIndx, out info);

                    Tr.RescanString(vocEntry);
                    aVoc.Entries.Add(vocEntry);
                }
            }
            return aVoc;
        }
        #endregion
    }
}
