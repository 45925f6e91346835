/*
 * Refreshes the automatically translated values of chosen properties of one class, and of the
 * vocabulary entries those values came from. For each property and text type it builds one SQL
 * query that joins the class table with ALFA_INSTANCE_VOC_AUTO and ALFA_INSTANCE_VOCABULARY. It
 * then reads the rows in blocks of instance ids, or reads only the given instance. For each row it
 * picks an untouched source culture and asks aMgr for a fresh translation into each eligible
 * target culture, staging the results in two temporary tables. At the end of each block it copies
 * the staged values into the class table and ALFA_INSTANCE_VOCABULARY, then drops the temporary
 * tables.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    public partial class ADIF_AutomatedTranslationsImport : AlfaExecutable
    {
        /// <summary>
        /// Renews automated translations of aProps for aClass across the given cultures. When
        /// aInstRef is null or empty the whole table is scanned and new translations are requested
        /// with publishing on; otherwise only that one instance is handled. lastUpdate equal to
        /// DateTime.MaxValue turns off the age filter. leadLanguage is never used as a target
        /// culture. Failures are logged to anImport.LogWriter and not thrown to the caller.
        /// </summary>
        private void RenewPropertyTranslationsAutomated(AlfaClass aClass, ADIF_Import anImport, AlfaPropertyArray aProps, AlfaIntArray cultures, int defaultMMCulture, DateTime lastUpdate, AlfaReference aInstRef = null, int leadLanguage = 0)
        {
            // Set by the first failing row; every loop below checks it and stops, so one failure
            // ends the whole run after the current block is flushed.
            bool error = false;
            // Width of each instance-id window: a row with ALFA_INSTID n falls in the block (start
            // - 1000, start].
            int block_size = 1000;
            AlfaDatabase anImportDatabase = anImport.Database;
            // Collects the distinct target column names staged in the current block; it drives the
            // per-column UPDATEs and is cleared after each block.
            AlfaStrArray toFieldsUpdated = new AlfaStrArray();
            // Format with four placeholders: the exception message, the class name, and the from
            // and to cultures (left empty when the failure happens before any culture is known).
            string sTaskErrorMessage = SolTr.Translate("An error has occurred renewing data translations:\t'{0}'\tfor the class:\t'{1}') \t from :\t'{2}' \t to '{3}' .");
            // Exclusive upper bound on instance ids to scan; it stays -1 when the row count cannot
            // be read, and then the check below skips all work.
            int iMaxInstance = -1;
            string sCult;

            // A class-wide run asks the database for the highest row number; a single-instance run
            // only needs a bound one past its own id, so the block loop runs exactly once.
            if ((AlfaReference.IsNullOrEmpty(aInstRef)))
            {
                try
                {
                    iMaxInstance = GetMaxRowNumber(aClass.Name);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Performance, ex.Message, ex, false,
                                            nameof(RenewPropertyTranslationsAutomated), @"C:\a\1\s\Solution\PelleTro\ADIF_Handlers\ADIF_AutomatedTranslationsExportImport.cs", 3800);

                    // The error is logged but not rethrown, so the method simply ends with nothing
                    // processed.
                    anImport.LogWriter.WriteError(string.Format(sTaskErrorMessage, ex.Message, aClass.Name, "", ""));
                }
            }
            else
            {
                // Example: InstanceId 42 gives bound 43 and start 42, so the block loop runs a
                // single time.
                iMaxInstance = aInstRef.InstanceId + 1;
            }

            sCult = "";

            // Builds a SQL IN list from the cultures; cultures 1, 2 and 3 become " (1,2,3) ". An
            // empty list gives " () ".
            for (int j = 0; j < cultures.Count; j++)
            {
                if (j > 0)
                {
                    sCult += ",";
                }
                sCult += cultures[j].ToString();
            }
            sCult = " (" + sCult + ") ";

            {
                // Skips everything when GetMaxRowNumber failed and left iMaxInstance at -1.
                if (iMaxInstance >= 0)
                {
                    for (int i = 0; i < aProps.Count; i++)
                    {
                        if (error)
                        {
                            break;
                        }

                        // Plain text is always renewed; the rich-text variant is renewed too when
                        // the class reports rich text for this property, and each variant reads
                        // and writes its own suffixed columns.
                        List<string> lst = new List<string>();
                        lst.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.PlainText.ToString());
                        if (aClass.GetEffectiveHasRichText(aProps[i]))
                        {
                            lst.Add(AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString());
                        }

                        foreach (string sTextType in lst)
                        {
                            // Cache of translations already fetched for this property and text
                            // type, keyed by "from-to-source text". It lives across all blocks, so
                            // the same text is translated only once per run of this loop.
                            Dictionary<string, string> dctTempTranslations = new Dictionary<string, string>();
                            // The query selects the instance ref, the vocabulary entry with its
                            // culture pair, one column per culture aliased by the culture number,
                            // and, further on, IS_AUTO and UPDATE flags per culture.
                            string sSql = "SELECT A.REFSTR, D.REFSTR AS AUTO_REFSTR, D.FROM_CULTURE, D.TO_CULTURE, ";
                            // Three CASE branches built in parallel; together they form a WHERE
                            // that drops only rows where every culture column is NULL.
                            string sCase = " WHERE CASE ";
                            string sCaseV2 = " ";
                            string sCaseV3 = " ";
                            string sCulture;
                            string sSql3 = "";
                            for (int j = 0; j < cultures.Count; j++)
                            {
                                // Matches the joined ALFA_INSTANCE_VOC_AUTO row to this culture
                                // and property; IS_AUTO for culture c becomes 'S' only when that
                                // row's CULTURE is c.
                                sCulture = " C.CULTURE = " + cultures[j].ToString()
                                    + " AND C.PROP_NAME = '" + aProps[i]?.ToString() + "'"
                                    + " AND C.A_REF = A.REFSTR ";
                                string sDate = "";
                                // With an age limit, UPDATE_c is 'S' only when the auto row's
                                // LAST_UPDATE is older than lastUpdate; without one the condition
                                // is the always-true "1 = 1".
                                if (lastUpdate != DateTime.MaxValue)
                                {
                                    sDate = sDate + " C.LAST_UPDATE < " + AlfaSql.GetDateTimeSql(lastUpdate, Cntx.ModelSource.Alias.DatabaseDriver) + " ";
                                }
                                else
                                {
                                    sDate += " 1 = 1 ";
                                }

                                // Column suffix for this culture and text type relative to the
                                // default culture, so property TechName plus suffix names the
                                // physical column holding that culture's value.
                                string sTTSufix = AlfaTranslationManager.GetDBColNameSufix(defaultMMCulture, cultures[j], (sTextType == AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString()));

                                if (j == 0)
                                {
                                    // The first culture starts each list without a leading comma
                                    // or AND; later cultures take the else branch.
                                    sSql = sSql + " A." + aProps[i].TechName + sTTSufix + " AS \"" + cultures[j].ToString() + "\" ";
                                    // Each culture adds an IS_AUTO<c> column and an UPDATE_<c>
                                    // column; both hold 'S' or 'N', and they are read per row
                                    // further down.
                                    sSql3 = sSql3 + ", CASE WHEN (" + sCulture + ") THEN 'S' ELSE 'N' END AS IS_AUTO" + cultures[j].ToString() + " \r\n";
                                    if (lastUpdate != DateTime.MaxValue)
                                    {
                                        sSql3 = sSql3 + ", CASE WHEN (" + sDate + ") THEN 'S' ELSE 'N' END AS UPDATE_" + cultures[j].ToString() + " \r\n";
                                    }
                                    else
                                    {
                                        sSql3 = sSql3 + ", 'S' AS UPDATE_" + cultures[j].ToString() + " \r\n";
                                    }
                                    // First WHEN branch gets IS NULL for the first column, second
                                    // gets IS NOT NULL, third gets IS NULL; later cultures add IS
                                    // NULL, IS NOT NULL and IS NOT NULL respectively.
                                    sCase = sCase + " WHEN A." + aProps[i].TechName + sTTSufix + " IS NULL ";
                                    sCaseV2 = sCaseV2 + " WHEN A." + aProps[i].TechName + sTTSufix + " IS NOT NULL ";
                                    sCaseV3 = sCaseV3 + " WHEN A." + aProps[i].TechName + sTTSufix + " IS NULL ";
                                }
                                else
                                {
                                    sSql = sSql + ", A." + aProps[i].TechName + sTTSufix + " AS \"" + cultures[j].ToString() + "\" ";
                                    sSql3 = sSql3 + " , CASE WHEN (" + sCulture + ") THEN 'S' ELSE 'N' END AS IS_AUTO" + cultures[j].ToString() + " \r\n";
                                    if (lastUpdate != DateTime.MaxValue)
                                    {
                                        sSql3 = sSql3 + ", CASE WHEN (" + sDate + ") THEN 'S' ELSE 'N' END AS UPDATE_" + cultures[j].ToString() + " \r\n";
                                    }
                                    else
                                    {
                                        sSql3 = sSql3 + ", 'S' AS UPDATE_" + cultures[j].ToString() + " \r\n";
                                    }
                                    // For cultures 1 and 2 the result is: all NULL then 1, all NOT
                                    // NULL then 0, first NULL with the rest NOT NULL then 2, else
                                    // 3.
                                    sCase = sCase + " AND A." + aProps[i].TechName + sTTSufix + " IS NULL ";
                                    sCaseV2 = sCaseV2 + " AND A." + aProps[i].TechName + sTTSufix + " IS NOT NULL ";
                                    sCaseV3 = sCaseV3 + " AND A." + aProps[i].TechName + sTTSufix + " IS NOT NULL ";
                                }
                            }

                            // Classes without a LEADLANGUAGE property get a constant 0, so the row
                            // loop can read the column for every class.
                            if (aClass.GlobalProperties.Contains("LEADLANGUAGE"))
                            {
                                sSql += " , A.LEADLANGUAGE ";
                            }
                            else
                            {
                                sSql += " , 0 AS LEADLANGUAGE ";
                            }

                            // Closes each WHEN branch with its result code; only the last one
                            // closes the CASE and compares it with 1.
                            sCase += " THEN 1  \r\n";
                            sCaseV2 += " THEN 0  \r\n";
                            sCaseV3 += " THEN 2  \r\n ELSE 3 END <> 1 ";

                            sSql = sSql + " " + sSql3 + " ";

                            // Uses an implicit join; the two conditions added next link the
                            // instance to its auto row and that row to its vocabulary entry.
                            sSql = sSql + " FROM " + aClass.DBTableName
                            + " A, ALFA_INSTANCE_VOC_AUTO C, ALFA_INSTANCE_VOCABULARY D \r\n"
                            + sCase + sCaseV2 + sCaseV3;
                            sSql += " AND A.REFSTR = C.A_REF \r\n";
                            sSql += " AND D.REFSTR = C.A_TR_REF \r\n";

                            if (!(AlfaReference.IsNullOrEmpty(aInstRef)))
                            {
                                sSql = sSql + " AND A.REFSTR = '" + aInstRef.ToString() + "' \r\n";
                            }
                            // Keeps only auto rows recorded for this property name.
                            sSql = sSql + " AND C.PROP_NAME = '" + aProps[i].Name + "' \r\n";
                            // Drops instances whose DataTranslation setting for this property is
                            // present and set to anything other than 'ManualAndAutomated';
                            // instances with no such setting stay in.
                            sSql = sSql + " AND NOT EXISTS (SELECT 1 FROM ALFA_INSTANCE_PROP_CONFIG WHERE INSTANCE_REF= A.REFSTR AND PROP_NAME = '" +
                                aProps[i].Name + "' AND PROP_ATTRIBUTE = 'DataTranslation' AND A_VALUE != 'ManualAndAutomated' ) \r\n";
                            // Both cultures of the vocabulary entry must be among the requested
                            // cultures.
                            sSql = sSql + " AND D.FROM_CULTURE IN " + sCult + " ";
                            sSql = sSql + " AND D.TO_CULTURE IN " + sCult + " ";
                            // Lower bound of the id scan: 0 for a class-wide run, the instance id
                            // for a single-instance run.
                            int i_minInstance = 0;
                            if (!(AlfaReference.IsNullOrEmpty(aInstRef)))
                            {
                                i_minInstance = aInstRef.InstanceId;
                            }

                            // The increment happens inside the body. Example: iMaxInstance 2500
                            // gives windows (0,1000], (1000,2000] and (2000,3000], after which
                            // start 3000 ends the loop.
                            for (int i_start = i_minInstance; i_start < iMaxInstance;)
                            {
                                if (error)
                                {
                                    break;
                                }

                                // Advances first, so i_start is the inclusive upper edge of the
                                // window used below.
                                i_start += block_size;

                                string sSql2 = "";
                                sSql2 = sSql + "\r\n";

                                if (!(AlfaReference.IsNullOrEmpty(aInstRef)))
                                {
                                    // Moves past the bound so this single-instance pass is the
                                    // last one.
                                    i_start = iMaxInstance + 1;
                                    sSql2 = sSql2 + " AND A.REFSTR = " + aInstRef.ToSqlString() + " \r\n";
                                }
                                else
                                {
                                    // Restricts the query to the current window of ALFA_INSTID
                                    // values.
                                    sSql2 = sSql2 + " AND A.ALFA_INSTID <= " + i_start.ToString() + " \r\n";
                                    sSql2 = sSql2 + " AND A.ALFA_INSTID > " + (i_start - block_size).ToString() + " \r\n";
                                }

                                // The select runs against Cntx.ModelSource, while the staging and
                                // updates below go through instCountDB.
                                AlfaDataSet translations = Cntx.ModelSource.GetDataSetSql(sSql2);

                                if ((translations != null) && (translations.Count > 0))
                                {
                                    if (error)
                                    {
                                        break;
                                    }
                                    // Random 25-character names from a new GUID without dashes, so
                                    // parallel runs and successive blocks get distinct temporary
                                    // tables and indexes.
                                    string strId = AlfaGuid.New().Replace("-", "").Substring(0, 25);
                                    string tmpTable = "TMP_" + strId;
                                    string indexName = "IND_" + strId;
                                    // First staging table: per instance, the target column name
                                    // and the new translation, later copied into the class table.
                                    string tmpTable2Create = "CREATE TABLE " + tmpTable + "\r\n" +
                                        "(\r\n" +
                                        "REFSTR " + anImportDatabase.GetColumnTypeSqlName(AlfaDbColumnType.Text, 20, false) + ", \r\n" +
                                        "TO_FIELD " + anImportDatabase.GetColumnTypeSqlName(AlfaDbColumnType.Text, 30, false) + ", \r\n" +
                                        "TEMP_TRANSLATION " + anImportDatabase.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, false) + ")";

                                    strId = AlfaGuid.New().Replace("-", "").Substring(0, 25);
                                    string tmpTable2 = "TMP_" + strId;
                                    string indexName2 = "IND_" + strId;
                                    // Second staging table: per vocabulary entry, the new
                                    // translation plus a 400-character derived form, later copied
                                    // into ALFA_INSTANCE_VOCABULARY.
                                    string tmpTable2Create2 = "CREATE TABLE " + tmpTable2 + "\r\n" +
                                        "(\r\n" +
                                        "REFSTR " + anImportDatabase.GetColumnTypeSqlName(AlfaDbColumnType.Text, 20, false) + ", \r\n" +
                                        "COMPUTED_TRANSLATION " + anImportDatabase.GetColumnTypeSqlName(AlfaDbColumnType.Text, 400, false) + ", \r\n" +
                                        "TEMP_TRANSLATION " + anImportDatabase.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, false) + ")";

                                    // The tables and indexes are created only when the block
                                    // returned rows, and they are dropped at the end of this same
                                    // block.
                                    instCountDB.ExecuteSql(tmpTable2Create);
                                    instCountDB.ExecuteSql(tmpTable2Create2);
                                    instCountDB.ExecuteSql("CREATE INDEX " + indexName + " ON " + tmpTable + "(REFSTR,TO_FIELD)");
                                    instCountDB.ExecuteSql("CREATE INDEX " + indexName2 + " ON " + tmpTable2 + "(REFSTR)");


                                    // Each row pairs one instance with one vocabulary entry and
                                    // its from/to culture pair.
                                    for (int j = 0; j < translations.Count; j++)
                                    {
                                        if (error)
                                        {
                                            break;
                                        }

                                        // The row's own lead language; together with the
                                        // leadLanguage argument, it is never overwritten as a
                                        // target.
                                        int iLeadLanguage = translations.GetInt(j, "LEADLANGUAGE");
                                        bool bTransactionStarted = false;
                                        int from_culture = 0;
                                        int to_culture = 0;

                                        try
                                        {
                                            // A per-row transaction on the import database is
                                            // opened only when bCommit is set and no transaction
                                            // is active, so an outer transaction is never nested
                                            // or ended here.
                                            if (bCommit)
                                            {
                                                bTransactionStarted = (anImportDatabase.Transaction == null);
                                            }

                                            if (bTransactionStarted)
                                            {
                                                anImportDatabase.StartTransaction();
                                            }

                                            bool bFound = false;
                                            string sValue = "";

                                            // The vocabulary entry, its culture pair, and the
                                            // instance are read once and used by both culture
                                            // searches below.
                                            AlfaReference refTranslation = translations.GetReference(j, "AUTO_REFSTR");
                                            int trFromCulture = translations.GetInt(j, "FROM_CULTURE");
                                            int trToCulture = translations.GetInt(j, "TO_CULTURE");
                                            AlfaReference refInstance = translations.GetReference(j, "REFSTR");

                                            for (int j2 = 0; j2 < cultures.Count; j2++)
                                            {
                                                from_culture = cultures[j2];
                                                if ((from_culture == trFromCulture) || (from_culture == trToCulture))
                                                {
                                                    // Without bSO_EnableTrToPrimary only the default
                                                    // culture may act as source; with it, any culture in
                                                    // the pair may, provided its value is not empty.
                                                    if ((from_culture == defaultMMCulture) || (bSO_EnableTrToPrimary))
                                                    {
                                                        sValue = translations.GetString(j, from_culture.ToString());
                                                        // Without the option an empty default-culture value
                                                        // is still accepted, so sValue may be "" and is then
                                                        // sent on as the source text.
                                                        if ((!string.IsNullOrEmpty(sValue)) || (!bSO_EnableTrToPrimary))
                                                        {
                                                            string sIsAuto = "O";
                                                            try
                                                            {
                                                                sIsAuto = translations.GetString(j, "IS_AUTO" + from_culture.ToString());
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                sIsAuto = "O";
                                                            }

                                                            // A missing column or read failure leaves "O", which
                                                            // never matches, so that culture is not used as
                                                            // source.
                                                            if (sIsAuto == "N")
                                                            {
                                                                bFound = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Without a source culture the row stages nothing, but
                                            // its transaction is still ended below.
                                            if (bFound)
                                            {
                                                for (int j2 = 0; j2 < cultures.Count; j2++)
                                                {
                                                    if (!error)
                                                    {
                                                        to_culture = cultures[j2];
                                                        // Every other culture in the row's pair is a
                                                        // possible target, subject to the checks that
                                                        // follow.
                                                        if (to_culture != from_culture)
                                                        {
                                                            if ((to_culture == trFromCulture) || (to_culture == trToCulture))
                                                            {
                                                                // Only pairs that involve the default culture on one
                                                                // side are renewed.
                                                                if ((from_culture == defaultMMCulture) || (to_culture == defaultMMCulture))
                                                                {
                                                                    // Lead languages, from the argument or from the row,
                                                                    // are treated as authored text and never replaced.
                                                                    if ((to_culture != leadLanguage) && (iLeadLanguage != to_culture))
                                                                    {
                                                                        // Only targets that already hold a value are
                                                                        // refreshed; empty target columns are left empty.
                                                                        if ((!string.IsNullOrEmpty(translations.GetString(j, to_culture.ToString()))))
                                                                        {
                                                                            string sIsAuto = "O";
                                                                            string sUpdate = "O";

                                                                            try
                                                                            {
                                                                                sIsAuto = translations.GetString(j, "IS_AUTO" + to_culture.ToString());
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                sIsAuto = "O";
                                                                            }

                                                                            try
                                                                            {
                                                                                sUpdate = translations.GetString(j, "UPDATE_" + to_culture.ToString());
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                sUpdate = "O";
                                                                            }

                                                                            // The target must be the culture the auto row marks
                                                                            // as generated ('S'), and must be old enough or have
                                                                            // no age limit ('S').
                                                                            if (sIsAuto == "S" && sUpdate == "S")
                                                                            {
                                                                                string sCol = aProps[i].TechName;
                                                                                string sTTtoSufix = AlfaTranslationManager.GetDBColNameSufix(defaultMMCulture, to_culture, (sTextType == AlfaTranslationManager.AlfaTranslatableTextTypes.RichText.ToString()));
                                                                                sCol += sTTtoSufix;
                                                                                bool bPublish = false;
                                                                                // Publishing is requested only in class-wide runs; a
                                                                                // single-instance run fetches the translation
                                                                                // without publishing.
                                                                                if (AlfaReference.IsNullOrEmpty(aInstRef))
                                                                                {
                                                                                    bPublish = true;
                                                                                }

                                                                                string sTrForTarget = "";
                                                                                // Cache key, for example "1-2-Hello" for
                                                                                // English-like culture 1 to culture 2 with source
                                                                                // text Hello.
                                                                                string sStrToSearch = from_culture.ToString() + "-" + to_culture.ToString() + "-" + sValue;

                                                                                if (dctTempTranslations.ContainsKey(sStrToSearch))
                                                                                {
                                                                                    dctTempTranslations.TryGetValue(sStrToSearch, out sTrForTarget);
                                                                                }

                                                                                // An empty cached result is dropped and fetched
                                                                                // again, so a failed or empty translation is retried
                                                                                // for the next row with the same text.
                                                                                if (string.IsNullOrEmpty(sTrForTarget))
                                                                                {
                                                                                    if (dctTempTranslations.ContainsKey(sStrToSearch))
                                                                                    {
                                                                                        dctTempTranslations.Remove(sStrToSearch);
                                                                                    }
                                                                                    AlfaInstance anInstance = null;

                                                                                    // Fetches the translation for the vocabulary entry
                                                                                    // with the run's bCommit and instCountDB; its
                                                                                    // exceptions go to the row's catch, which stops the
                                                                                    // run.
                                                                                    sTrForTarget = aMgr.GetInstanceTranslationsForCultureADIF(refTranslation, sValue, from_culture, to_culture, defaultMMCulture, out anInstance, bCommit, instCountDB, true, bPublish, sTextType);
                                                                                    dctTempTranslations.Add(sStrToSearch, sTrForTarget);
                                                                                }

                                                                                // Text properties are cut to their declared size; a
                                                                                // 60-character result for Size 50 keeps its first 50
                                                                                // characters.
                                                                                if (aProps[i].Type == AlfaValueType.Text && sTrForTarget.Length >= aProps[i].Size)
                                                                                {
                                                                                    sTrForTarget = sTrForTarget.Substring(0, aProps[i].Size);
                                                                                }
                                                                                // Doubles single quotes so the value can be inlined
                                                                                // as an SQL string literal; every staged literal
                                                                                // below uses this escaped text.
                                                                                sTrForTarget = sTrForTarget.Replace("'", "''");
                                                                                string sTrForTarget2 = "";
                                                                                // An empty result is staged as SQL NULL; non-empty
                                                                                // values get an N prefix on SQL Server so they are
                                                                                // read as Unicode literals.
                                                                                if (string.IsNullOrEmpty(sTrForTarget))
                                                                                {
                                                                                    sTrForTarget2 = "NULL";
                                                                                }
                                                                                else
                                                                                {
                                                                                    sTrForTarget2 = "'" + sTrForTarget + "'";
                                                                                    if (anImportDatabase.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                                                                    {
                                                                                        sTrForTarget2 = "N" + sTrForTarget2;
                                                                                    }

                                                                                }

                                                                                // Stages the new value for this instance and target
                                                                                // column; the column name is the property TechName
                                                                                // plus the target culture suffix.
                                                                                string sSqlInsert = "INSERT INTO " + tmpTable + " VALUES ("
                                                                                + refInstance.ToSqlString() + ",'" + sCol + "'," + sTrForTarget2 + ")";

                                                                                string toComputedTranslation = "";
                                                                                // The derived value starts from the escaped text; on
                                                                                // SQL Server each '[' becomes '%', on other drivers
                                                                                // each '_' becomes '%'.
                                                                                string stmpSrc = sTrForTarget;
                                                                                if (instCountDB.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                                                                {
                                                                                    stmpSrc = stmpSrc.Replace("[", "%");
                                                                                }
                                                                                else
                                                                                {
                                                                                    stmpSrc = stmpSrc.Replace("_", "%");
                                                                                }

                                                                                // Fits the 400-character COMPUTED_TRANSLATION column
                                                                                // of the second staging table.
                                                                                if (stmpSrc.Length > 400)
                                                                                {
                                                                                    stmpSrc = stmpSrc.Substring(0, 400);
                                                                                    // If the cut leaves an odd run of trailing quotes,
                                                                                    // it split a doubled quote, so one more character
                                                                                    // goes. Example: a run of 1 becomes 399 characters,
                                                                                    // while a run of 2 is kept.
                                                                                    if ((stmpSrc.Length - stmpSrc.TrimEnd('\'').Length) % 2 != 0)
                                                                                    {
                                                                                        stmpSrc = stmpSrc.Substring(0, 399);
                                                                                    }
                                                                                }

                                                                                // Empty text is staged as NULL, like the translation
                                                                                // itself.
                                                                                if (string.IsNullOrEmpty(stmpSrc))
                                                                                {
                                                                                    toComputedTranslation = "NULL";
                                                                                }
                                                                                else
                                                                                {
                                                                                    toComputedTranslation = "'" + stmpSrc + "'";
                                                                                    if (anImportDatabase.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                                                                    {
                                                                                        toComputedTranslation = "N" + toComputedTranslation;
                                                                                    }
                                                                                }

                                                                                // Stages the vocabulary entry's new translation and
                                                                                // derived value, keyed by the vocabulary REFSTR.
                                                                                string sSql4 = "INSERT INTO " + tmpTable2 + " (REFSTR,COMPUTED_TRANSLATION,TEMP_TRANSLATION) VALUES ("
                                                                                + refTranslation.ToSqlString() + "," + toComputedTranslation + "," + sTrForTarget2 + ")";

                                                                                // Remembers each target column once, so the flush
                                                                                // after the rows issues one UPDATE per column.
                                                                                if (!toFieldsUpdated.Contains(sCol))
                                                                                {
                                                                                    toFieldsUpdated.Add(sCol);
                                                                                }

                                                                                // Any insert failure is rethrown to the row's catch,
                                                                                // which marks the error and rolls back the row's
                                                                                // transaction.
                                                                                try
                                                                                {
                                                                                    instCountDB.ExecuteSql(sSqlInsert);
                                                                                    instCountDB.ExecuteSql(sSql4);
                                                                                }
                                                                                catch (Exception ex)
                                                                                {
                                                                                    throw;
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

                                            // Commits the transaction opened for this record, so
                                            // the staged work of earlier records survives a later
                                            // failure.
                                            if (bTransactionStarted)
                                            {
                                                anImportDatabase.EndTransaction(true);
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // Stops all further rows, blocks, text types and
                                            // properties. What was staged in this block is still
                                            // flushed below before the temp tables are dropped.
                                            error = true;
                                            anImport.LogWriter.WriteError(string.Format(sTaskErrorMessage, ex.Message, aClass.Name, from_culture, to_culture));


                                            // Rolls back only a transaction this row opened; an
                                            // outer transaction is left for its owner.
                                            if (bTransactionStarted)
                                            {
                                                anImportDatabase.EndTransaction(false);
                                            }
                                        }
                                    }

                                    // For text properties the staged value is cut again by the SQL
                                    // engine when copied; other types copy TEMP_TRANSLATION as is.
                                    string sSqlText = "TEMP_TRANSLATION";
                                    if (aProps[i].Type == AlfaValueType.Text)
                                    {
                                        if (anImportDatabase.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                        {
                                            // SUBSTRING from position 0 with length Size+1 yields
                                            // at most Size characters on SQL Server.
                                            sSqlText = "SUBSTRING(TEMP_TRANSLATION,0," + (aProps[i].Size + 1).ToString() + ")";
                                        }
                                        else
                                        {
                                            sSqlText = "SUBSTR(TEMP_TRANSLATION,0," + (aProps[i].Size + 1).ToString() + ")";
                                        }
                                    }

                                    // One UPDATE per touched column copies the staged value into
                                    // every instance of the class table that has a staged row for
                                    // that column.
                                    for (int j = 0; j < toFieldsUpdated.Count; j++)
                                    {
                                        string toUpdateCol = toFieldsUpdated[j];
                                        string sSql5 = " UPDATE " + aClass.DBTableName + " ";
                                        if (anImportDatabase.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                        {
                                            // If an instance was staged more than once for a
                                            // column, only one of its staged values is taken: TOP
                                            // 1 on SQL Server, ROWNUM < 2 on other drivers.
                                            sSql5 = sSql5 + " SET " + toUpdateCol + " = ( SELECT TOP 1 " + sSqlText + " FROM " + tmpTable + " WHERE REFSTR = " + aClass.DBTableName + ".REFSTR AND TO_FIELD = '" + toUpdateCol + "')";
                                        }
                                        else
                                        {
                                            sSql5 = sSql5 + " SET " + toUpdateCol + " = ( SELECT " + sSqlText + " FROM " + tmpTable + " WHERE REFSTR = " + aClass.DBTableName + ".REFSTR AND TO_FIELD = '" + toUpdateCol + "' AND ROWNUM < 2 )";
                                        }
                                        // Limits the update to instances with a staged value, so
                                        // rows outside the block keep their current content.
                                        sSql5 = sSql5 + " WHERE EXISTS ( SELECT " + sSqlText + " FROM " + tmpTable + " WHERE REFSTR = " + aClass.DBTableName + ".REFSTR AND TO_FIELD = '" + toUpdateCol + "')";
                                        try
                                        {
                                            // Failures here are swallowed, so a column that fails
                                            // to update does not stop the remaining columns or the
                                            // vocabulary update.
                                            instCountDB.ExecuteSql(sSql5);
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }

                                    // Writes the new TRANSLATION and COMPUTED_TRANSLATION onto
                                    // each vocabulary entry that has a staged row.
                                    string sSql6 = "UPDATE ALFA_INSTANCE_VOCABULARY SET ";



                                    // Picks a single staged row per entry with the same TOP 1 /
                                    // ROWNUM < 2 split by driver as the class-table update.
                                    if (anImportDatabase.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                    {
                                        sSql6 = sSql6 + " TRANSLATION = (SELECT TOP 1 TEMP_TRANSLATION FROM " + tmpTable2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR)";
                                        sSql6 = sSql6 + " , COMPUTED_TRANSLATION = (SELECT TOP 1 COMPUTED_TRANSLATION FROM " + tmpTable2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR)";
                                    }
                                    else
                                    {
                                        sSql6 = sSql6 + " TRANSLATION = (SELECT TEMP_TRANSLATION FROM " + tmpTable2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR AND ROWNUM < 2)";
                                        sSql6 = sSql6 + " , COMPUTED_TRANSLATION = (SELECT COMPUTED_TRANSLATION FROM " + tmpTable2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR AND ROWNUM < 2)";
                                    }
                                    // Only entries that were staged are changed; other vocabulary
                                    // rows are untouched.
                                    sSql6 = sSql6 + " WHERE EXISTS (SELECT TEMP_TRANSLATION FROM " + tmpTable2 + " WHERE REFSTR = ALFA_INSTANCE_VOCABULARY.REFSTR)";
                                    try
                                    {
                                        // Errors are swallowed, so the temporary tables are still
                                        // dropped after a failed update.
                                        instCountDB.ExecuteSql(sSql6);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    // Drops both staging tables and clears the column list, so the
                                    // next block starts with fresh tables and an empty list.
                                    instCountDB.DeleteTableIfExists(tmpTable);
                                    instCountDB.DeleteTableIfExists(tmpTable2);
                                    toFieldsUpdated.Clear();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
