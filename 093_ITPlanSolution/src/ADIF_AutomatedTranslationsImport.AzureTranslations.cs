/*
 * Translates vocabulary texts from one source culture into target cultures and stores the results
 * in ALFA_VOCABULARIES and ALFA_INSTANCE_VOCABULARY. GetAutoTranslations first builds a map from
 * each target culture to a quoted source list or ALL. It then reads the vocabularies once through
 * aMgr and, for each matching model culture, stages the originals in temporary tables created
 * through instCountDB. Staged rows are filled from stored translations where a match exists, and
 * the rest are sent to aMgr.GetAutomatedTranslation. The results are then inserted or, in renew
 * mode, used to update existing rows. Temporary tables are created, filled, indexed and read in
 * that order and are dropped in finally blocks; the method returns the number of texts the service
 * translated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaCore;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Syncfusion.XlsIO;
using Lucene.Net.Documents;
using System.Web;
using ZendeLin;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
    public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
    {
        /// <summary>
        /// Function that gets automated translations from Microsoft Azure
        /// </summary>
        /// <param name="accesibility">This parameter represents the type of translation in the ALFA_VOCABULARIES/ALFA_INSTANCE_VOCABULARY. If the value if ALL it refers to COMPANY translations</param>
        /// <param name="idCultureTo">The language to translate to</param>
        /// <param name="fromCulture">The language from translate</param>
        /// <param name="bIsExpand">Flag that indicates where we are translating to customer translations</param>        
        /// <param name="ms">The AlfaModelSource</param> 
        /// <param name="vocs">The vocabularies to be exported. If not specified assumed ALL</param>
        /// <param name="bRenewAutomatedTranslations">Renew the automated translations</param>
        /// <returns>Returns the number of translations</returns> 
        public int GetAutoTranslations(AlfaAccessibility accesibility, int idCultureTo, int fromCulture, bool bIsExpand, AlfaModelSource ms, ADIF_LogWriter logWriter, AlfaVocabularyArray vocs = null, bool bRenewAutomatedTranslations = false)
        {
            // The translation column for the final temporary table and for the vocabulary insert
            // or update is picked here and spliced into that SQL. TRANSLATION is the default.
            // CUSTOMER_TRANSLATION is used whenever bIsExpand is true, and also when bIsExpand is
            // false but the accessibility is Public. For example, bIsExpand false with Public
            // gives CUSTOMER_TRANSLATION, while bIsExpand false with any other accessibility keeps
            // TRANSLATION.
            string defaultTranslationFieldName = "TRANSLATION";
            if (!bIsExpand && accesibility == AlfaAccessibility.Public)
            {
                defaultTranslationFieldName = "CUSTOMER_TRANSLATION";
            }
            else if(bIsExpand)
            {
                defaultTranslationFieldName = "CUSTOMER_TRANSLATION";
            }

            // A request whose target and source cultures are the same is rejected before anything
            // is read or written.
            if(idCultureTo == fromCulture)
            {
                throw new Exception(string.Format(Tr.Translate("Invalid cultures defined {0} {1}."), fromCulture, idCultureTo));
            }
            // This pair check only throws when the source is 1033 and the target is 127 or 1033.
            // Target 1033 with source 1033 is already caught by the equality check above, so here
            // it adds the 127 target case.
            if (idCultureTo == 127 || idCultureTo == 1033)
            {
                if(fromCulture == 1033)
                    throw new Exception(Tr.Translate("Cannot translate to default culture."));
            }

            // Counts service translations that came back non-empty and were added to the cache. It
            // is summed over every culture processed and returned at the end.
            int iNumberOfTexts = 0;
            // Maps a target culture id to either the marker ALL or a comma-separated list of
            // quoted source names. Each entry drives one pass of the outer loop below.
            Dictionary<int, string> cultureTranslations = new Dictionary<int, string>();
            // With no vocabulary filter, a single ALL entry for idCultureTo is created, so the
            // outer loop runs once and no source filtering is applied.
            if (vocs == null ||  vocs.Count == 0)
            {
                cultureTranslations.Add(idCultureTo, "ALL");
            }
            else
            {
                // Loop to add translations for vocs for all the cultures.
                for (int i = 0; i < vocs.Count; i++)
                {
                    // Vocabularies of culture 127 never create an entry. If every passed
                    // vocabulary has that culture, the map stays empty: the originals are still
                    // read, but no culture is processed and 0 is returned.
                    if (vocs[i].Culture == 127) continue;
                    // Each source becomes a quoted SQL literal with its single quotes doubled, and
                    // the literals are joined with commas per culture, for example
                    // 'METAMODEL','GUIDEPAGES'. The result is used in SOURCE IN (...) and as a
                    // lookup of a quoted source name.
                    string voc = "'" + vocs[i].Source?.Replace("'", "''") + "'";
                    // Dictionary.Add throws on an existing key, so the entry is taken out and
                    // re-added with the extended list. Example: two vocabularies of the same
                    // culture with sources METAMODEL and then GUIDEPAGES give 'METAMODEL' first
                    // and then 'METAMODEL','GUIDEPAGES'. A source passed twice simply appears
                    // twice in the IN list.
                    if (cultureTranslations.ContainsKey(vocs[i].Culture))
                    {
                        cultureTranslations.TryGetValue(vocs[i].Culture, out voc);
                        if (!string.IsNullOrEmpty(voc))
                        {
                            voc = voc + ",";
                        }
                        voc = voc + "'" + vocs[i].Source?.Replace("'", "''") + "'";
                        cultureTranslations.Remove(vocs[i].Culture);
                    }
                    // Adds either the first literal for a new culture or the rebuilt list for a
                    // known one.
                    cultureTranslations.Add(vocs[i].Culture, voc);
                }
            }

            // Progress messages are written only when a log writer is given and it is in verbose
            // mode; every later log step follows the same test.
            if (logWriter != null && logWriter.IsVerboseMode)
            {
                string strVerbose = SolTr.Translate("Read Vocabularies");
                logWriter.WriteInfo(strVerbose);
            }
            // The originals are read once, before the culture loop, and flattened into vocsarr,
            // which every culture pass reuses. Entries are filtered later in memory, not by this
            // read.
            AlfaVocCompilation alfaVocCompilationTmp = aMgr.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Manual);
            AlfaVocabularyArray vocsarr = new AlfaVocabularyArray();
            alfaVocCompilationTmp.GetAllVocabularies(vocsarr);

            if (logWriter != null && logWriter.IsVerboseMode)
            {
                string strVerbose = SolTr.Translate("Get texts to translate");
                logWriter.WriteInfo(strVerbose);
            }
            // start loop in the cultures
            foreach (KeyValuePair<int, string> itemCultureVoc in cultureTranslations)
            {
                // idCultureTo is overwritten with the current key, so the culture filter in the
                // inner loop compares against this entry's culture rather than the argument.
                idCultureTo = itemCultureVoc.Key;
                string voc = itemCultureVoc.Value;

                // Keyed by original text and created once per culture entry. A text that occurs in
                // several rows or sources is therefore sent to the service at most once per entry.
                // Empty results are not stored, so such a text is sent again when it occurs in a
                // later row.
                Dictionary<string, string> cachedTranslations = new Dictionary<string, string>();
                // Only model base cultures that equal the current target and differ from the
                // source culture get past the checks. With idCultureTo equal to int.MinValue,
                // every base culture except the source culture would be processed.
                for (int j = 0; j < ms.MultiCultureManager.MMCultures.Count; j++)
                {
                    int idAuxCulture = ms.MultiCultureManager.MMCultures[j].BaseCulture;
                    if (fromCulture == idAuxCulture) continue;
                    if (idCultureTo != int.MinValue && idCultureTo != idAuxCulture) // if we have a predefined culture to translate, we loop only over it
                        continue;
                    if (idAuxCulture == fromCulture) continue; // do not translate from the from culture
                    // Table name used in every vocabulary query and statement below.
                    string vocAlfaVocabularies = "ALFA_VOCABULARIES";
                    
                    // Built fresh for each target culture. Only ORIGINAL, SOURCE and ACCESSIBILITY
                    // are filled below; both translation columns stay empty.
                    AlfaDataSet dsBaseTexts = new AlfaDataSet();
                    dsBaseTexts.AddColumn("ORIGINAL", AlfaValueType.String, true);
                    dsBaseTexts.AddColumn("SOURCE", AlfaValueType.String, true);
                    dsBaseTexts.AddColumn("TRANSLATION", AlfaValueType.String, false);
                    dsBaseTexts.AddColumn("CUSTOMER_TRANSLATION", AlfaValueType.String, false);
                    dsBaseTexts.AddColumn("ACCESSIBILITY", AlfaValueType.String, false);

                    // add already translated vocs to a hashtable
                    Hashtable htAlreadyTranslatedVocsOfCulture = new Hashtable();
                     
                    // For each defined vocabulary add text to translate
                    for (int i = 0; i < vocsarr.Count; i++)
                    {
                        // Every vocabulary read at the start is examined for each target culture,
                        // subject to the default-culture and source-list filters.
                        AlfaVocabulary group = vocsarr[i];

                        // Unless the default culture is 1033, only the model and guide pages vocabularies are used
                        if (ms.MultiCultureManager.DefaultCulture.ConfigCulture != 1033 && group.Source != "METAMODEL" && group.Source != "GUIDEPAGES")
                        {
                            continue;
                        }
                        if(voc != "ALL")
                        {
                            // The quoted source name is looked up in the quoted list, so only
                            // listed source names pass.
                            if (!voc.Contains("'" + group.Source?.Replace("'", "''") + "'"))
                                continue;
                        }
                        // Only entries with the requested accessibility whose original culture is
                        // the source culture become rows. Each such entry adds one row, so the
                        // same original in two sources gives two rows, and they are only merged
                        // later by GROUP BY.
                        foreach (AlfaVocEntry value in group.Entries.Values)
                        {
                            if (value.Accessibility != accesibility || value.OrigCulture != fromCulture)
                                continue;
                            AlfaDataSetRow arow = dsBaseTexts.AddEmptyRow();
                            arow.Values[dsBaseTexts.GetColIndex("ORIGINAL")].Set(value.Original);
                            arow.Values[dsBaseTexts.GetColIndex("SOURCE")].Set(group.Source);
                            arow.Values[dsBaseTexts.GetColIndex("ACCESSIBILITY")].Set(accesibility.ToString());
                        }
                    }

                    // The lookup runs only when none of the default config culture, the target and
                    // the source is 1033. It collects texts that already have a culture 1033
                    // translation, so that later step can translate from that text instead of from
                    // the original.
                    if (ms.MultiCultureManager.DefaultCulture.ConfigCulture != 1033 && idCultureTo != 1033 && fromCulture != 1033)
                    {
                        // fill the hashtable with the texts already translated. We dont't need to call 
                        // the translate engine for getting those texts.
                        string query = " SELECT B.ORIGINAL, B.SOURCE, B.TRANSLATION, B.CUSTOMER_TRANSLATION, B.ACCESSIBILITY, B.ORIG_CULTURE \r\n";
                        query = query + " FROM " + vocAlfaVocabularies + " B \r\n";
                        query += " WHERE ( B.CUSTOMER_TRANSLATION IS NOT NULL OR B.TRANSLATION IS NOT NULL ) \r\n";
                        if (voc != "ALL")
                            query = query + " AND B.SOURCE IN (" + voc + ") \r\n";
                        query = query + " AND B.ACCESSIBILITY = '" + accesibility.ToString() + "' ";
                        query = query + " AND B.CULTURE = " + 1033.ToString();
                        query = query + " AND B.ORIG_CULTURE = " + fromCulture.ToString();
                        // The query restricts by accessibility, source list, culture 1033 and the
                        // source culture as original culture, and it keeps only rows where one of
                        // the two translation columns is set.
                        AlfaDataSet existingtranslations = ms.GetDataSetSql(query);
                        for (int i = 0; i < existingtranslations.Count; i++)
                        {
                            string original = existingtranslations.GetString(i, "ORIGINAL");
                            string src = existingtranslations.GetString(i, "SOURCE");
                            string trad = existingtranslations.GetString(i, "TRANSLATION");
                            // TRANSLATION is preferred; CUSTOMER_TRANSLATION is used only when
                            // TRANSLATION is null or empty.
                            if (string.IsNullOrEmpty(trad))
                            {
                                trad = existingtranslations.GetString(i, "CUSTOMER_TRANSLATION");
                            }
                            if (!string.IsNullOrEmpty(trad))
                            {
                                // The indexer assignment means a later row with the same original
                                // replaces an earlier one instead of throwing, as Add would.
                                htAlreadyTranslatedVocsOfCulture[original] = trad;
                            }
                        }
                    }

                    // Save texts to translate in temporal table
                    string tmpAutoTranslations = "T" + AlfaGuid.New().Replace("-", "").Substring(1, 23);
                    // The name is T followed by 23 characters of the generated id with dashes
                    // removed, starting at index 1, which gives 24 characters. Any table with that
                    // name is dropped first so the CREATE below cannot collide with it.
                    instCountDB.DeleteTableIfExists(tmpAutoTranslations);

                    // Column types come from ms.DB.GetColumnTypeSqlName, so the same DDL works for
                    // each database driver. Text columns get lengths 2000, 2000, 128 and 32,
                    // HASHED_ID gets 40, and AUTOMATED_TRANSLATION is boolean.
                    string sqlsent = "CREATE TABLE " + tmpAutoTranslations + "(\r\nORIGINAL "  +
                        ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 2000, true) + ", \r\nTRANSLATION " +
                        ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 2000, true) + ", \r\nSOURCE " +
                        ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 128, true) + ",\r\nAUTOMATED_TRANSLATION " +
                        ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, false) + ",\r\nACCESSIBILITY " +
                        ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 32, true) + ",\r\nHASHED_ID " +
                        ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 40, false) + ")";

                    // The table must exist before SaveOriginalsTmp receives dsBaseTexts and the
                    // table name, and the indexes are built after that call.
                    instCountDB.ExecuteSql(sqlsent);
                    SaveOriginalsTmp(dsBaseTexts, tmpAutoTranslations, ms);
                    // The SOURCE and ACCESSIBILITY indexes serve the correlated lookups that later
                    // join this table to the vocabulary table.
                    sqlsent = "CREATE INDEX " + tmpAutoTranslations + "_1 ON " + tmpAutoTranslations + "(SOURCE)";
                    instCountDB.ExecuteSql(sqlsent);
                    sqlsent = "CREATE INDEX " + tmpAutoTranslations + "_2 ON " + tmpAutoTranslations + "(ACCESSIBILITY)";
                    instCountDB.ExecuteSql(sqlsent);


                    // Save texts communicated in temporal table with automated translations
                    string tmpAutoTranslationsR = "T" + AlfaGuid.New().Replace("-", "").Substring(1, 23);
                    // tmpAll takes 25 characters after the T, giving a 26-character name. Both
                    // names are dropped before use so the CREATE statements can run, and the three
                    // staging tables are dropped again in the finally block.
                    string tmpAll = "T" + AlfaGuid.New().Replace("-", "").Substring(1, 25);
                    instCountDB.DeleteTableIfExists(tmpAll);
                    instCountDB.DeleteTableIfExists(tmpAutoTranslationsR);

                    // Without renewing, the result table is a GROUP BY copy of every staged row,
                    // which collapses rows equal in all six columns. SQL Server builds the table
                    // with SELECT ... INTO, while other drivers prepend CREATE TABLE ... AS.
                    if (!bRenewAutomatedTranslations)
                    {
                        sqlsent = "";
                        if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            sqlsent = sqlsent + " CREATE TABLE " + tmpAutoTranslationsR + " AS ";
                        }
                        sqlsent = sqlsent + " SELECT ORIGINAL, TRANSLATION, SOURCE, AUTOMATED_TRANSLATION, ACCESSIBILITY, HASHED_ID ";
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            sqlsent = sqlsent + " INTO " + tmpAutoTranslationsR + " ";
                        }
                        sqlsent = sqlsent + " FROM " + tmpAutoTranslations + " \r\n GROUP BY ORIGINAL, TRANSLATION, SOURCE, AUTOMATED_TRANSLATION, ACCESSIBILITY, HASHED_ID \r\n";
                    }
                    else
                    {
                        // In renew mode only staged rows whose HASHED_ID matches a target-culture
                        // vocabulary row with AUTOMATED_TRANSLATION = 1 are copied. The
                        // unqualified AUTOMATED_TRANSLATION and CULTURE in the subquery resolve to
                        // that vocabulary row. Renewing therefore only reprocesses texts that were
                        // earlier stored as automated.
                        sqlsent = "";
                        if (ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            sqlsent = sqlsent + " CREATE TABLE " + tmpAutoTranslationsR + " AS ";
                        }
                        sqlsent = sqlsent + " SELECT ORIGINAL, TRANSLATION, SOURCE, AUTOMATED_TRANSLATION, ACCESSIBILITY, HASHED_ID ";
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            sqlsent = sqlsent + " INTO " + tmpAutoTranslationsR + " ";
                        }
                        sqlsent = sqlsent + " FROM " + tmpAutoTranslations + " T WHERE EXISTS (SELECT 1 FROM " + vocAlfaVocabularies +
                            " V WHERE V.HASHED_ID = T.HASHED_ID AND AUTOMATED_TRANSLATION = 1 AND CULTURE = " + idAuxCulture.ToString() + ") \r\n GROUP BY ORIGINAL, TRANSLATION, SOURCE, AUTOMATED_TRANSLATION, ACCESSIBILITY, HASHED_ID \r\n";
                    }
                    // Runs the table-building statement for the chosen mode. The indexes below are
                    // created on the result table afterwards.
                    instCountDB.ExecuteSql(sqlsent);
                    sqlsent = "CREATE INDEX " + tmpAutoTranslationsR + "_1 ON " + tmpAutoTranslationsR + "(SOURCE)";
                    instCountDB.ExecuteSql(sqlsent);
                    sqlsent = "CREATE INDEX " + tmpAutoTranslationsR + "_2 ON " + tmpAutoTranslationsR + "(ACCESSIBILITY)";
                    instCountDB.ExecuteSql(sqlsent);

                    if (!bRenewAutomatedTranslations)
                    {
                        sqlsent = "";
                        // The EXISTS is correlated through the temporary table name. A staged row
                        // is deleted when the target culture already has a translated vocabulary
                        // row with the same source, accessibility, original and original culture.
                        // The column list inside EXISTS does not affect the result.
                        sqlsent = " DELETE FROM " + tmpAutoTranslationsR + " WHERE EXISTS ( ";
                        sqlsent += " SELECT B.ORIGINAL, B.SOURCE, B.ACCESSIBILITY \r\n";
                        sqlsent = sqlsent + " FROM " + vocAlfaVocabularies + " B \r\n";
                        sqlsent = sqlsent + " WHERE B.CULTURE = " + idAuxCulture.ToString() + " AND ( B.CUSTOMER_TRANSLATION IS NOT NULL OR B.TRANSLATION IS NOT NULL ) \r\n";
                        if (voc != "ALL")
                            sqlsent = sqlsent + " AND B.SOURCE IN (" + voc + ") \r\n";
                        sqlsent = sqlsent + " AND B.ACCESSIBILITY = '" + accesibility.ToString() + "' ";
                        sqlsent = sqlsent + " AND B.SOURCE = " + tmpAutoTranslationsR + ".SOURCE ";
                        sqlsent = sqlsent + " AND B.ACCESSIBILITY = " + tmpAutoTranslationsR + ".ACCESSIBILITY ";
                        sqlsent = sqlsent + " AND B.ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL ";
                        sqlsent = sqlsent + " AND B.ORIG_CULTURE = " + fromCulture.ToString() + " ";
                        sqlsent += ")";

                        // Erase those terms already translated in a previous scan
                        instCountDB.ExecuteSql(sqlsent);

                        // Reuse translations that exist in ALFA_INSTANCE_VOCABULARY
                        if (logWriter != null && logWriter.IsVerboseMode)
                        {
                            string strVerbose = string.Format(SolTr.Translate("Reuse translations from {0}"), AlfaTranslationManager.TRANS_TABLE);
                            logWriter.WriteInfo(strVerbose);
                        }

                        // SQL Server runs four updates in this order: forward manual, forward
                        // automated, reverse manual, reverse automated. Each one is guarded by
                        // EXISTS, so a later match overwrites an earlier one. For example, a row
                        // with a forward manual match and a reverse automated match ends with the
                        // reverse text and the flag set to 1. TOP 1 without ORDER BY picks one of
                        // several matches.
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            // Forward lookup: a stored pair whose ORIGINAL equals the staged text
                            // and whose cultures run source to target supplies the translation.
                            string sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET TRANSLATION =  (SELECT TOP 1 SUBSTRING(TRANSLATION,0,2000) FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 0 ), AUTOMATED_TRANSLATION = 0 ";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 0 )";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET TRANSLATION =  (SELECT TOP 1 SUBSTRING(TRANSLATION,0,2000) FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 1 ), AUTOMATED_TRANSLATION = 1 ";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 1 )";
                            instCountDB.ExecuteSql(sqlDelete);

                            // CASES WHERE TEXT IS INVERSE OF THE COUPLED TRANSLATION (ORIGINAL X  TRADUCCION X ) and we translate TRADUCCION X
                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET TRANSLATION =  (SELECT TOP 1 SUBSTRING(ORIGINAL,0,2000) FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 0 ), AUTOMATED_TRANSLATION = 0 ";
                            // This EXISTS tests the same reverse direction as the SET, so rows
                            // without a reverse match keep their current value.
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 0 )";
                            // Reverse lookup: the stored pair runs target to source, and its
                            // TRANSLATION equals the staged text, so its ORIGINAL is the wanted
                            // target-culture text.
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET TRANSLATION =  (SELECT TOP 1 SUBSTRING(ORIGINAL,0,2000) FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 1 ), AUTOMATED_TRANSLATION = 1 ";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND AUTOMATED_TRANSLATION = 1 )";
                            instCountDB.ExecuteSql(sqlDelete);
                        }
                        else
                        {
                            // Each statement only touches rows that have an exact match, so a
                            // later match replaces an earlier one and rows without any match keep
                            // their value.
                            string sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 1, TRANSLATION = (SELECT SUBSTR(TRANSLATION,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 1 AND ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 1 AND ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + ")";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 0, TRANSLATION = (SELECT SUBSTR(TRANSLATION,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 0 AND ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 0 AND ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + ")";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 1, TRANSLATION = (SELECT SUBSTR(ORIGINAL,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 1 AND TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 1 AND TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + ")";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 0, TRANSLATION = (SELECT SUBSTR(ORIGINAL,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 0 AND TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            sqlDelete += " WHERE EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 0 AND TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + ")";
                            instCountDB.ExecuteSql(sqlDelete);
                        }
                    }
                    else
                    {
                        // Renew mode runs the same four forward and reverse lookups. Each one runs
                        // after the previous statement, so their order decides the value that
                        // remains.
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            string sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 0, TRANSLATION = (SELECT TOP 1 SUBSTRING(TRANSLATION,0,2000) ";
                            sqlDelete += " FROM " + AlfaTranslationManager.TRANS_TABLE + " WHERE AUTOMATED_TRANSLATION = 0 AND ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " )";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 1, TRANSLATION = (SELECT TOP 1 SUBSTRING(TRANSLATION,0,2000) ";
                            sqlDelete += " FROM " + AlfaTranslationManager.TRANS_TABLE + " WHERE AUTOMATED_TRANSLATION = 1 AND ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " )";
                            instCountDB.ExecuteSql(sqlDelete);

                            // CASES WHERE TEXT IS INVERSE OF THE COUPLED TRANSLATION (ORIGINAL X  TRADUCCION X) and we translate TRADUCCION X
                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 0,  TRANSLATION = (SELECT TOP 1 SUBSTRING(ORIGINAL,0,2000) ";
                            sqlDelete += " FROM " + AlfaTranslationManager.TRANS_TABLE + " WHERE AUTOMATED_TRANSLATION = 0 AND TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " )";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 1,  TRANSLATION = (SELECT TOP 1 SUBSTRING(ORIGINAL,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 1 AND TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " )";
                            instCountDB.ExecuteSql(sqlDelete);
                        }
                        else
                        {
                            string sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 1, TRANSLATION = (SELECT SUBSTR(TRANSLATION,0,2000)  FROM ALFA_INSTANCE_VOCABULARY  WHERE AUTOMATED_TRANSLATION = 1 AND ORIGINAL LIKE " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 0, TRANSLATION = (SELECT SUBSTR(TRANSLATION,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 0 AND ORIGINAL LIKE " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            instCountDB.ExecuteSql(sqlDelete);

                            // CASES WHERE TEXT IS INVERSE OF THE COUPLED TRANSLATION (ORIGINAL X  TRADUCCION X ) and we translate TRADUCCION X
                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 1, TRANSLATION = (SELECT SUBSTR(ORIGINAL,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 1 AND TRANSLATION LIKE " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            instCountDB.ExecuteSql(sqlDelete);

                            sqlDelete = " UPDATE " + tmpAutoTranslationsR + " SET AUTOMATED_TRANSLATION = 0, TRANSLATION = (SELECT SUBSTR(ORIGINAL,0,2000)  FROM ALFA_INSTANCE_VOCABULARY WHERE AUTOMATED_TRANSLATION = 0 AND TRANSLATION LIKE " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE =" + idAuxCulture.ToString() + " AND ROWNUM < 2)";
                            instCountDB.ExecuteSql(sqlDelete);
                        }
                    }

                    // Get texts with no translation. We must call the translate service for getting those
                    sqlsent = "SELECT ORIGINAL, TRANSLATION, SOURCE, AUTOMATED_TRANSLATION, ACCESSIBILITY, HASHED_ID FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NULL";
                    // The untranslated rows are loaded into memory. Translations are written into
                    // this dataset by row index, not into the table.
                    AlfaDataSet texttotranslate = instCountDB.GetDataSet(sqlsent);

                    if (logWriter != null && logWriter.IsVerboseMode)
                    {
                        string strVerbose = SolTr.Translate("Get low confidence translations from translate service");
                        logWriter.WriteInfo(strVerbose);
                    }
                    // Any failure from here on is logged and rethrown, and the finally block still
                    // drops the three staging tables.
                    try
                    {
                        for (int i = 0; i < texttotranslate.Count; i++)
                        {
                            // get original
                            string original = texttotranslate.GetString(i, "ORIGINAL", false);
                            // Hashtable returns null for a missing key, so textAlreadyTranslated
                            // is null unless the 1033 lookup found this original.
                            string textAlreadyTranslated = htAlreadyTranslatedVocsOfCulture[original] as string;
                            string colAux = original;
                            string trad = "";
                            if (!cachedTranslations.ContainsKey(colAux))
                            {
                                try
                                {
                                    // Without a culture 1033 text, the original is translated from
                                    // the source culture. With one, that text is translated from
                                    // 1033 instead. Both calls pass a 2000 length limit and the
                                    // "plain" argument. A result that fails ValidateBraces against
                                    // its input is treated as empty.
                                    if (string.IsNullOrEmpty(textAlreadyTranslated))
                                    {
                                        // translate
                                        trad = aMgr.GetAutomatedTranslation(original, idAuxCulture, fromCulture, 2000, "plain");

                                        // Validate braces in the translation a "real" error in azure translations one translated text has been returned with texts in curly braces
                                        if (!AlfaTranslationManager.ValidateBraces(original, trad))
                                        {
                                            trad = "";
                                        }
                                    }
                                    else
                                    {
                                        trad = aMgr.GetAutomatedTranslation(textAlreadyTranslated, idAuxCulture, 1033, 2000, "plain");
                                        if (!AlfaTranslationManager.ValidateBraces(textAlreadyTranslated, trad))
                                        {
                                            trad = "";
                                        }
                                    }
                                }
                                catch (Exception E)
                                {
                                    // Messages carrying the Azure prefix lose it; the regex then
                                    // removes every tag-like <...> segment, and HTML entities are
                                    // decoded. For example, "<Azure Translation Error> <p>Quota
                                    // &amp; limit</p>" becomes "Quota & limit". Every failure is
                                    // rethrown as a new Exception with just the message, which
                                    // ends the whole import.
                                    string message = E.Message;
                                    string pref = "<Azure Translation Error> ";
                                    if (message.StartsWith(pref)) // specific error for excedes usage of api in azure
                                    {
                                        message = message.Substring(pref.Length);
                                        message = HttpUtility.HtmlDecode(Regex.Replace(message, "<(.|\n)*?>", ""));
                                    }
                                    throw new Exception(message);
                                }

                                // Only non-empty results are counted and cached, so the returned
                                // total counts distinct originals the service translated per
                                // culture entry.
                                if (!string.IsNullOrEmpty(trad))
                                {
                                    iNumberOfTexts = iNumberOfTexts + 1;
                                    cachedTranslations.Add(colAux, trad);
                                }
                            }
                            else
                            {
                                // A cache hit reuses the earlier result and does not increase the
                                // count.
                                cachedTranslations.TryGetValue(colAux, out trad);
                            }
                            // Only non-empty translations are copied into the dataset row, with
                            // the automated flag set to true.
                            if (!string.IsNullOrEmpty(trad))
                            {
                                // save colAux back
                                texttotranslate.PutValue(i, "TRANSLATION", trad);
                                texttotranslate.PutValue(i, "AUTOMATED_TRANSLATION", true);
                            }
                        }

                        // delete empty translations
                        string sqldelete = "DELETE FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NULL";
                        // Every row selected above is still null in the table, because its
                        // translation sits only in the in-memory dataset. This delete removes all
                        // of them, translated or not. Only rows that got a text from the lookups
                        // stay before the dataset is handed to SaveAutoTranslationInTmp.
                        instCountDB.ExecuteSql(sqldelete);

                        //  save auto translated 
                        SaveAutoTranslationInTmp(texttotranslate, tmpAutoTranslationsR, instCountDB);

                        // count the automated translations
                        string strSqlInstanceVocabularies = " SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1 GROUP BY ORIGINAL, TRANSLATION";
                        int iRowCount = ms.GetDataSetSql(strSqlInstanceVocabularies).Count;

                        // The class id is used to reserve instance ids and to build REFSTR values
                        // for the vocabulary rows.
                        AlfaClass cls = ms.FindClassByName("ALFA_VOCABULARIES");

                        // Save translations into ALFA_VOCABULARIES ( we must add new rows and the vocabularies that must be updated )
                        CreateEmptyTmpTranslationTable(tmpAll, instCountDB);
                        // Copies the translated rows into tmpAll, placing the text in the column
                        // chosen at the start. The value returned by ExecuteSql becomes iRowCount,
                        // which decides whether the vocabulary insert or update runs and sizes the
                        // id reservation.
                        sqlsent = " INSERT INTO " + tmpAll + " (ORIGINAL, " + defaultTranslationFieldName + ", SOURCE, ACCESSIBILITY, AUTOMATED_TRANSLATION, HASHED_ID) SELECT ORIGINAL, TRANSLATION, SOURCE, ACCESSIBILITY, AUTOMATED_TRANSLATION,HASHED_ID FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL  \r\n " +
                            " AND NOT EXISTS ( SELECT 1 FROM " + tmpAll + " A WHERE A.ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND A.SOURCE = " + tmpAutoTranslationsR + ".SOURCE AND A.ACCESSIBILITY = " + tmpAutoTranslationsR + ".ACCESSIBILITY) ";
                        iRowCount = instCountDB.ExecuteSql(sqlsent);

                        // Without renewing, new rows are inserted into ALFA_VOCABULARIES and then
                        // into the instance vocabulary. Renew mode updates existing rows instead.
                        if (!bRenewAutomatedTranslations)
                        {
                            if (iRowCount > 0)
                            {
                                if (logWriter != null && logWriter.IsVerboseMode)
                                {
                                    string strVerbose = string.Format(SolTr.Translate("Save translations into {0}"), vocAlfaVocabularies);
                                    logWriter.WriteInfo(strVerbose);
                                }
                                // Row numbers start at 1, so the highest id used is instId +
                                // iRowCount, and the extra 1 in the reservation covers instId
                                // itself. Example: instId 500 with three rows gives ALFA_INSTID
                                // 501, 502 and 503, and REFSTR values such as <classId>-501-0.
                                int instId = instCountDB.ReserveInstanceId(cls.Id, iRowCount + 1);
                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    // SQL Server numbers rows with ROW_NUMBER ordered by ORIGINAL
                                    // and builds REFSTR with CONCAT plus '-0'. INSTGUID comes from
                                    // NEWID with its dashes removed. CULTURE is the target,
                                    // ORIG_CULTURE is the source, and MANDATEMASK is 1.
                                    sqlsent = "INSERT INTO "+ vocAlfaVocabularies +" (ORIGINAL, " + defaultTranslationFieldName + ", HASHED_ID, SOURCE, ACCESSIBILITY, AUTOMATED_TRANSLATION ,CULTURE, ORIG_CULTURE, MANDATEMASK,REFSTR,ALFA_INSTID,INSTGUID) \r\n " +
                                              " SELECT TMP.ORIGINAL, TMP." + defaultTranslationFieldName + ", HASHED_ID, SOURCE, ACCESSIBILITY, AUTOMATED_TRANSLATION, " + idAuxCulture.ToString() + "," + fromCulture.ToString() + ", 1,CONCAT('" + cls.Id.ToString() + "-',(" + instId.ToString() + "+ ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) ))+'-0',(" + instId.ToString() + "+ ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL)), SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33)  \r\n " +
                                              "  FROM " + tmpAll + " TMP ";
                                    
                                }
                                else
                                {
                                    // Other drivers number rows with ROWNUM, join REFSTR parts
                                    // with ||, and take INSTGUID from dbms_random.string('X', 33),
                                    // which gives 33 random uppercase alphanumeric characters.
                                    sqlsent = "INSERT INTO "+ vocAlfaVocabularies +" (ORIGINAL, " + defaultTranslationFieldName + ", HASHED_ID, SOURCE, ACCESSIBILITY, AUTOMATED_TRANSLATION ,CULTURE, ORIG_CULTURE, MANDATEMASK,REFSTR,ALFA_INSTID,INSTGUID) \r\n " +
                                              " SELECT TMP.ORIGINAL, TMP." + defaultTranslationFieldName + ", HASHED_ID, TMP.SOURCE, ACCESSIBILITY, AUTOMATED_TRANSLATION, " + idAuxCulture.ToString() + "," + fromCulture.ToString() + ", 1,'" + cls.Id.ToString() + "-'||(" + instId.ToString() + "+ ROWNUM)||'-0',(" + instId.ToString() + "+ROWNUM), dbms_random.string('X', 33)   FROM " + tmpAll + " TMP ";

                                }
                                // Vocabulary writes go through ms, while the temporary-table work
                                // goes through instCountDB.
                                ms.ExecuteNativeSqlDirect(sqlsent);
                            }

                            // Save translations in ALFA_INSTANCE_VOCABULARY
                            cls = ms.FindClassByName("ALFA_INSTANCE_VOCABULARY");
                            // Counts distinct ORIGINAL and TRANSLATION pairs flagged as automated,
                            // including ones reused from the instance vocabulary. Ids are reserved
                            // for all of them even when the NOT EXISTS below skips some, so part
                            // of the reserved range can stay unused.
                            string strSqlInsVocs = " SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1 GROUP BY ORIGINAL, TRANSLATION";
                            iRowCount = ms.GetDataSetSql(strSqlInsVocs).Count;
                            if (iRowCount > 0)
                            {
                                if (logWriter != null && logWriter.IsVerboseMode)
                                {
                                    string strVerbose = string.Format(SolTr.Translate("Save translations into {0}"), AlfaTranslationManager.TRANS_TABLE);
                                    logWriter.WriteInfo(strVerbose);
                                }

                                int instId = instCountDB.ReserveInstanceId(cls.Id, iRowCount + 1);
                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    // A pair is inserted only if no stored row already links the
                                    // text in either direction. That is, no row has the same
                                    // ORIGINAL from source to target, and no row has it as
                                    // TRANSLATION from target to source. In the COMPUTED columns,
                                    // '[' becomes '%' and the text is cut to 400.
                                    sqlsent = "INSERT INTO ALFA_INSTANCE_VOCABULARY (ORIGINAL, TRANSLATION, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, LAST_UPDATE, AUTOMATED_TRANSLATION,FROM_CULTURE, TO_CULTURE,MANDATEMASK,REFSTR,ALFA_INSTID,INSTGUID) \r\n" +
                                              "SELECT TMP.ORIGINAL, TMP.TRANSLATION, SUBSTRING(REPLACE(ORIGINAL,'[','%'),0,400) , SUBSTRING(REPLACE(TRANSLATION,'[','%'),0,400), GETDATE(), 1, " + fromCulture.ToString() + ", " + idAuxCulture.ToString() + ",1,CONCAT('" + cls.Id.ToString() + "-',(" + instId.ToString() + "+ ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) ))+'-0',(" + instId.ToString() + "+ ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL)), SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33)  FROM (SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1  " +
                                              " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ( (ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE = " + idAuxCulture.ToString() + ") OR (TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE = " + idAuxCulture.ToString() + ") ) ) GROUP BY ORIGINAL, TRANSLATION) TMP";
                                }
                                else
                                {
                                    // This branch writes to AlfaTranslationManager.TRANS_TABLE,
                                    // checks existing pairs with LIKE, replaces '_' with '%' in
                                    // the COMPUTED columns, and stamps LAST_UPDATE with SYSDATE.
                                    sqlsent = "INSERT INTO " + AlfaTranslationManager.TRANS_TABLE + " (ORIGINAL, TRANSLATION, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, LAST_UPDATE, AUTOMATED_TRANSLATION,FROM_CULTURE, TO_CULTURE,MANDATEMASK,REFSTR,ALFA_INSTID,INSTGUID) \r\n" +
                                              "SELECT TMP.ORIGINAL, TMP.TRANSLATION, SUBSTR(REPLACE(ORIGINAL,'_','%'),0,400), SUBSTR(REPLACE(TRANSLATION,'_','%'),0,400),  SYSDATE, 1, " + fromCulture.ToString() + ", " + idAuxCulture.ToString() + ",1,'" + cls.Id.ToString() + "-'||(" + instId.ToString() + "+ ROWNUM)||'-0',(" + instId.ToString() + "+ROWNUM), dbms_random.string('X', 33)  FROM (SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1  " +
                                              " AND NOT EXISTS (SELECT 1 FROM " + AlfaTranslationManager.TRANS_TABLE + " WHERE ( (ORIGINAL LIKE " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE = " + idAuxCulture.ToString() + ") OR (TRANSLATION LIKE " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE = " + idAuxCulture.ToString() + ")) ) GROUP BY ORIGINAL, TRANSLATION) TMP";
                                }
                                ms.ExecuteNativeSqlDirect(sqlsent);
                            }
                        }
                        else
                        {
                            
                            // iRowCount here is the tmpAll row count from the copy above. When it
                            // is zero, the vocabulary and instance updates are skipped, but the
                            // insert of new pairs below still runs.
                            if (iRowCount > 0)
                            {
                                // Update ALFA_VOCABULARIES
                                if (logWriter != null && logWriter.IsVerboseMode)
                                {
                                    string strVerbose = string.Format(SolTr.Translate("Update {0} with the renewed texts"), vocAlfaVocabularies);
                                    logWriter.WriteInfo(strVerbose);
                                }
                                // Updates only automated target-culture rows whose original,
                                // source, accessibility, hash and original culture match and whose
                                // stored text differs. Manual rows and unchanged texts are left as
                                // they are. The same conditions appear in both the SET subquery
                                // and the WHERE EXISTS so that only rows with a new value are
                                // touched.
                                string strUpdateInstVoc = $" UPDATE {vocAlfaVocabularies} SET {defaultTranslationFieldName}= (SELECT TMP.{defaultTranslationFieldName} FROM {tmpAll} TMP WHERE TMP.ORIGINAL = {vocAlfaVocabularies}.ORIGINAL ";
                                strUpdateInstVoc += " AND ALFA_VOCABULARIES.SOURCE = TMP.SOURCE AND ALFA_VOCABULARIES.ACCESSIBILITY = TMP.ACCESSIBILITY AND ALFA_VOCABULARIES.HASHED_ID = TMP.HASHED_ID ";
                                strUpdateInstVoc = strUpdateInstVoc + " AND ALFA_VOCABULARIES.AUTOMATED_TRANSLATION = 1 ";
                                strUpdateInstVoc = strUpdateInstVoc + $" AND {vocAlfaVocabularies}.ORIG_CULTURE =  {fromCulture} ";
                                strUpdateInstVoc += $" AND {vocAlfaVocabularies}.{defaultTranslationFieldName} != TMP.{defaultTranslationFieldName} ) ";
                                strUpdateInstVoc += $" WHERE EXISTS (SELECT 1 FROM { tmpAll } TMP WHERE TMP.ORIGINAL = {vocAlfaVocabularies}.ORIGINAL ";
                                strUpdateInstVoc += " AND ALFA_VOCABULARIES.SOURCE = TMP.SOURCE AND ALFA_VOCABULARIES.ACCESSIBILITY = TMP.ACCESSIBILITY AND ALFA_VOCABULARIES.HASHED_ID = TMP.HASHED_ID ";
                                strUpdateInstVoc = strUpdateInstVoc + " AND ALFA_VOCABULARIES.AUTOMATED_TRANSLATION = 1 ";
                                strUpdateInstVoc += $" AND {vocAlfaVocabularies}.{defaultTranslationFieldName} != TMP.{defaultTranslationFieldName}  ";
                                strUpdateInstVoc += $" AND {vocAlfaVocabularies}.ORIG_CULTURE = {fromCulture}  ";
                                strUpdateInstVoc += $" AND {vocAlfaVocabularies}.CULTURE = {idAuxCulture} ) ";
                                ms.ExecuteNativeSqlDirect(strUpdateInstVoc);

                                // Update ALFA_INSTANCE_VOCABULARY
                                string tmpSELREPL = "T" + AlfaGuid.New().Replace("-", "").Substring(1, 25);
                                string tmpSELREPL2 = "T" + AlfaGuid.New().Replace("-", "").Substring(1, 25);

                                instCountDB.DeleteTableIfExists(tmpSELREPL);
                                instCountDB.DeleteTableIfExists(tmpSELREPL2);
                                try {

                                    // ROW BELONGS REFSTR VALUE THE OLD TRANSLATION
                                    string sqlQuery = "";
                                    // Joins each renewed row to stored forward pairs with the same
                                    // original, running source to target. The result keeps the
                                    // stored REFSTR and the stored text as OLD_TRANSLATION. An
                                    // original with several stored pairs gives several rows.
                                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                    {
                                        sqlQuery = sqlQuery + " SELECT T.*, V.REFSTR, V.TRANSLATION AS OLD_TRANSLATION INTO " + tmpSELREPL + " ";
                                    }
                                    else
                                    {
                                        sqlQuery = sqlQuery + " CREATE TABLE " + tmpSELREPL + " AS SELECT T.*, V.REFSTR, V.TRANSLATION AS OLD_TRANSLATION ";
                                    }
                                    sqlQuery = sqlQuery + $" FROM { AlfaTranslationManager.TRANS_TABLE} V, {tmpAutoTranslationsR} T WHERE T.ORIGINAL = V.ORIGINAL ";
                                    sqlQuery = sqlQuery + $" AND V.FROM_CULTURE = {fromCulture} AND V.TO_CULTURE = {idAuxCulture} ";
                                    instCountDB.ExecuteSql(sqlQuery);

                                    // Reverse pairs are stored target to source with the renewed
                                    // text as their TRANSLATION. Their stored ORIGINAL is the old
                                    // target-culture text, so it is kept as OLD_TRANSLATION.
                                    sqlQuery = "";
                                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                    {
                                        sqlQuery = sqlQuery + " SELECT T.*, V.REFSTR, V.ORIGINAL AS OLD_TRANSLATION INTO " + tmpSELREPL2 + " ";
                                    }
                                    else
                                    {
                                        sqlQuery = sqlQuery + " CREATE TABLE " + tmpSELREPL2 + " AS SELECT T.*, V.REFSTR, V.ORIGINAL AS OLD_TRANSLATION ";
                                    }
                                    sqlQuery = sqlQuery + $" FROM { AlfaTranslationManager.TRANS_TABLE} V, {tmpAutoTranslationsR} T WHERE T.ORIGINAL = V.TRANSLATION ";
                                    sqlQuery = sqlQuery + $" AND V.FROM_CULTURE = {idAuxCulture}  AND V.TO_CULTURE = {fromCulture} ";
                                    instCountDB.ExecuteSql(sqlQuery);

                                    // Delete rows with same value 
                                    sqlsent = $" DELETE FROM {tmpAutoTranslationsR} WHERE ORIGINAL IN (SELECT ORIGINAL FROM {tmpSELREPL})";
                                    instCountDB.ExecuteSql(sqlsent);

                                    // After both deletes, tmpAutoTranslationsR holds only texts
                                    // with no stored pair in either direction; these are the only
                                    // ones the insert at the end of renew mode can add.
                                    sqlsent = $" DELETE FROM {tmpAutoTranslationsR} WHERE ORIGINAL IN (SELECT ORIGINAL FROM {tmpSELREPL2})";
                                    instCountDB.ExecuteSql(sqlsent);

                                    // Pairs whose renewed text equals the stored text are removed,
                                    // so the updates below only touch changed rows.
                                    sqlsent = " DELETE FROM " + tmpSELREPL + " WHERE TRANSLATION = OLD_TRANSLATION ";
                                    instCountDB.ExecuteSql(sqlsent);

                                    sqlsent = " DELETE FROM " + tmpSELREPL2 + " WHERE TRANSLATION = OLD_TRANSLATION ";
                                    instCountDB.ExecuteSql(sqlsent);

                                    // We must replace the old vocabularies with new
                                    if (logWriter != null && logWriter.IsVerboseMode)
                                    {
                                        string strVerbose = string.Format(SolTr.Translate("Update {0} with the renewed texts"), AlfaTranslationManager.TRANS_TABLE);
                                        logWriter.WriteInfo(strVerbose);
                                    }
                                    string strUpInsVocRenew = "";
                                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                    {
                                        // Stored forward pairs are matched by REFSTR and get the
                                        // new text, the automated flag, a fresh timestamp and a
                                        // recomputed COMPUTED_TRANSLATION. MAX picks one text when
                                        // a REFSTR occurs more than once in the staging table.
                                        strUpInsVocRenew = $" UPDATE {AlfaTranslationManager.TRANS_TABLE} SET TRANSLATION = ( SELECT MAX(TRANSLATION) FROM {tmpSELREPL} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ), ";
                                        strUpInsVocRenew += $" AUTOMATED_TRANSLATION = 1, LAST_UPDATE = GETDATE(), COMPUTED_TRANSLATION = ( SELECT SUBSTRING(REPLACE(MAX(TRANSLATION),'[','%'),0,400) FROM {tmpSELREPL} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                        strUpInsVocRenew += $" WHERE EXISTS ( SELECT 1 FROM {tmpSELREPL} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                    }
                                    else
                                    {
                                        strUpInsVocRenew = $" UPDATE {AlfaTranslationManager.TRANS_TABLE} SET TRANSLATION = ( SELECT MAX(TRANSLATION) FROM {tmpSELREPL} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ), ";
                                        strUpInsVocRenew += $" AUTOMATED_TRANSLATION = 1, LAST_UPDATE = SYSDATE, COMPUTED_TRANSLATION = ( SELECT SUBSTR(REPLACE(MAX(TRANSLATION),'_','%'),0,400) FROM {tmpSELREPL} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                        strUpInsVocRenew += $" WHERE EXISTS ( SELECT 1 FROM {tmpSELREPL} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                    }
                                    ms.ExecuteNativeSqlDirect(strUpInsVocRenew);

                                    // Reverse pairs get the new target text in ORIGINAL rather
                                    // than TRANSLATION. For example, a stored pair with ORIGINAL
                                    // "Hola", running target to source with TRANSLATION "Hello",
                                    // becomes ORIGINAL "Saludo" when "Hello" is renewed to
                                    // "Saludo".
                                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                    {
                                        strUpInsVocRenew = $" UPDATE {AlfaTranslationManager.TRANS_TABLE} SET ORIGINAL = ( SELECT MAX(TRANSLATION) FROM {tmpSELREPL2} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ), ";
                                        strUpInsVocRenew += $" AUTOMATED_TRANSLATION = 1, LAST_UPDATE = GETDATE(), COMPUTED_ORIGINAL = ( SELECT SUBSTRING(REPLACE(MAX(TRANSLATION),'[','%'),0,400) FROM {tmpSELREPL2} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                        strUpInsVocRenew += $" WHERE EXISTS ( SELECT 1 FROM {tmpSELREPL2} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                    }
                                    else
                                    {
                                        strUpInsVocRenew = $" UPDATE {AlfaTranslationManager.TRANS_TABLE} SET ORIGINAL = ( SELECT MAX(TRANSLATION) FROM {tmpSELREPL2} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ), ";
                                        strUpInsVocRenew += $" AUTOMATED_TRANSLATION = 1, LAST_UPDATE = SYSDATE, COMPUTED_ORIGINAL = ( SELECT SUBSTR(REPLACE(MAX(TRANSLATION),'_','%'),0,400) FROM {tmpSELREPL2} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                        strUpInsVocRenew += $" WHERE EXISTS ( SELECT 1 FROM {tmpSELREPL2} WHERE REFSTR = {AlfaTranslationManager.TRANS_TABLE}.REFSTR ) ";
                                    }
                                    ms.ExecuteNativeSqlDirect(strUpInsVocRenew);

                                    if (logWriter != null && logWriter.IsVerboseMode)
                                    {
                                        string strVerbose = SolTr.Translate("Update automated translations of instances that used the renewed texts");
                                        logWriter.WriteInfo(strVerbose);
                                    }
                                    // Both staging tables are passed on with the column each one
                                    // changed. A returned message is only logged as a warning, and
                                    // it is lost when no log writer is given.
                                    string strError = UpdateAutomatedTextOfInstanceProperty(ms, tmpSELREPL, "TRANSLATION");
                                    if (!string.IsNullOrEmpty(strError) && logWriter != null)
                                    {
                                        logWriter.WriteWarning(strError);
                                    }

                                    strError = UpdateAutomatedTextOfInstanceProperty(ms, tmpSELREPL2, "ORIGINAL");
                                    if (!string.IsNullOrEmpty(strError) && logWriter != null)
                                    {
                                        logWriter.WriteWarning(strError);
                                    }
                                } finally
                                {
					                // The forward and reverse staging tables are dropped even when
					                // an update above fails.
					                instCountDB.DeleteTableIfExists(tmpSELREPL);
                                    instCountDB.DeleteTableIfExists(tmpSELREPL2);
                                }
                            }

                            // Distinct automated pairs are counted again after the deletes above,
                            // so texts that already had a stored pair are no longer counted.
                            string strSqlInsVocs = " SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1 GROUP BY ORIGINAL, TRANSLATION";
                            iRowCount = ms.GetDataSetSql(strSqlInsVocs).Count;
                            if (iRowCount > 0)
                            {
                                // Save new translations in ALFA_INSTANCE_VOCABULARY  after a translation renew. We must check that we don't insert translation
                                // back. We want ( A -> B = B -> A translations remain unchanged)
                                if (logWriter != null && logWriter.IsVerboseMode)
                                {
                                    string strVerbose = string.Format(SolTr.Translate("Insert new low confidence translations into {0}"), AlfaTranslationManager.TRANS_TABLE);
                                    logWriter.WriteInfo(strVerbose);
                                }
                                cls = ms.FindClassByName("ALFA_INSTANCE_VOCABULARY");
                                int instId = instCountDB.ReserveInstanceId(cls.Id, iRowCount + 1);

                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                {
                                    // Same insert as in the non-renew path. The NOT EXISTS still
                                    // blocks a reverse pair, so an existing B to A row is not
                                    // duplicated by a new A to B row.
                                    sqlsent = "INSERT INTO ALFA_INSTANCE_VOCABULARY (ORIGINAL, TRANSLATION, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, LAST_UPDATE, AUTOMATED_TRANSLATION,FROM_CULTURE, TO_CULTURE,MANDATEMASK,REFSTR,ALFA_INSTID,INSTGUID) \r\n" +
                                              "SELECT TMP.ORIGINAL, TMP.TRANSLATION, SUBSTRING(REPLACE(ORIGINAL,'[','%'),0,400) , SUBSTRING(REPLACE(TRANSLATION,'[','%'),0,400), GETDATE(), 1, " + fromCulture.ToString() + ", " + idAuxCulture.ToString() + ",1,CONCAT('" + cls.Id.ToString() + "-',(" + instId.ToString() + "+ ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL) ))+'-0',(" + instId.ToString() + "+ ROW_NUMBER() OVER (ORDER BY TMP.ORIGINAL)), SUBSTRING(REPLACE(CONVERT(varchar(255), NEWID()),'-',''), 0, 33)  FROM (SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1  " +
                                              " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ( (ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE = " + idAuxCulture.ToString() + ") OR (TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE = " + idAuxCulture.ToString() + ") ) ) GROUP BY ORIGINAL, TRANSLATION) TMP";
                                }
                                else
                                {
                                    // Inserts into AlfaTranslationManager.TRANS_TABLE, but the
                                    // existence check reads ALFA_INSTANCE_VOCABULARY and compares
                                    // with = instead of LIKE.
                                    sqlsent = "INSERT INTO " + AlfaTranslationManager.TRANS_TABLE + " (ORIGINAL, TRANSLATION, COMPUTED_ORIGINAL, COMPUTED_TRANSLATION, LAST_UPDATE, AUTOMATED_TRANSLATION,FROM_CULTURE, TO_CULTURE,MANDATEMASK,REFSTR,ALFA_INSTID,INSTGUID) \r\n" +
                                              "SELECT TMP.ORIGINAL, TMP.TRANSLATION, SUBSTR(REPLACE(ORIGINAL,'_','%'),0,400), SUBSTR(REPLACE(TRANSLATION,'_','%'),0,400),  SYSDATE, 1, " + fromCulture.ToString() + ", " + idAuxCulture.ToString() + ",1,'" + cls.Id.ToString() + "-'||(" + instId.ToString() + "+ ROWNUM)||'-0',(" + instId.ToString() + "+ROWNUM), dbms_random.string('X', 33)  FROM (SELECT ORIGINAL, TRANSLATION FROM " + tmpAutoTranslationsR + " WHERE TRANSLATION IS NOT NULL AND AUTOMATED_TRANSLATION = 1  " +
                                              " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_VOCABULARY WHERE ( (ORIGINAL = " + tmpAutoTranslationsR + ".ORIGINAL AND FROM_CULTURE = " + fromCulture.ToString() + " AND TO_CULTURE = " + idAuxCulture.ToString() + ") OR (TRANSLATION = " + tmpAutoTranslationsR + ".ORIGINAL AND TO_CULTURE = " + fromCulture.ToString() + " AND FROM_CULTURE = " + idAuxCulture.ToString() + ")) ) GROUP BY ORIGINAL, TRANSLATION) TMP";

                                }
                                ms.ExecuteNativeSqlDirect(sqlsent);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged at debug level under the Import subject before it
                        // is rethrown to the caller.
                        LogHelper.WriteDebug(LogSubjects.Import, ex.Message, ex, false);
                        throw ex;
                    }
                    finally
                    {
                        // removing temporal tables
                        instCountDB.DeleteTableIfExists(tmpAutoTranslationsR);
                        instCountDB.DeleteTableIfExists(tmpAll);
                        instCountDB.DeleteTableIfExists(tmpAutoTranslations);
                    }
                }
            }
            // The total counts distinct texts the service translated, summed over every culture
            // processed; reused translations are not included.
            return iNumberOfTexts;
        }
    }
}
