/*
 * Replaces user-name text with anonymized values in class audit tables, the RELATIONS_AU table and
 * a fixed set of internal tables, and also picks the classes that need anonymizing. Each column
 * pass runs in the same order. First, InsertNewUsersInTmp adds to TMP_ANON_USER_TABLE the values
 * that match no PERSON user name or tech name, each with a random string of equal length, and
 * those values are swapped for that random text. Then values matching a PERSON row not excluded
 * from anonymization are set to that row's REFSTR. The SQL Server branches build these updates
 * here as UPDATE ... FROM statements, while other drivers go through AnonymizeNoPersonUserOracle
 * and AnonymizeInPersonUserOracle. The random step runs only when SomePersonRefsToAnonymize is
 * false; when it is true, the REFSTR step is limited to personRefsToAnonymize.
 */
#pragma warning disable 1591

using System;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaAnonymizationManager : AlfaExecutable, IAlfaAnonymizationManager, System.IDisposable
    {
        /// <summary>
        /// Returns the names of classes that have a table, are marked for anonymization and have at
        /// least one property whose type is not ToBeLeftUnchanged. As a side effect it sets the
        /// containsRandomTexts field once a returned class has a String or Text property set to
        /// ToBeRandomized; this method only ever sets it to true. Example: a class whose only
        /// anonymized property is a randomized Date is returned but leaves the flag alone, while a
        /// randomized String property sets it.
        /// </summary>
        public AlfaStrArray GetClassesToAnonymize()
        {
            AlfaStrArray classes = new AlfaStrArray();
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                AlfaClass crtClass = (AlfaClass)ms.Classes[i];

                // When specific person refs are targeted, every class not named Person is skipped,
                // so only Person can be returned.
                if ((SomePersonRefsToAnonymize) && (crtClass.Name != "Person"))
                    continue;

                // Classes without a table or not marked for anonymization are never returned.
                if ((crtClass.ShouldBeAnonymized) && (crtClass.HasTable))
                {
                    bool anonymizeClass = false;
                    PropertyAnonymizationInfoArray anonProperties = crtClass.PropertyAnonymization;
                    // The first property with a type other than ToBeLeftUnchanged is enough to
                    // include the class; the scan stops there.
                    for (int j = 0; j < anonProperties.Count; j++)
                    {
                        AlfaProperty prop = crtClass.GetProperty(anonProperties[j].PropName);
                        if (anonProperties[j].AnonymType != global::QuanoLix.AnonymizationType.ToBeLeftUnchanged)
                        {
                            anonymizeClass = true;
                            break;
                        }
                    }

                    if (anonymizeClass)
                    {
                        classes.Add(crtClass.Name);
                        // Once an earlier class has set the flag, the text-property scan is
                        // skipped for all later classes.
                        if (!containsRandomTexts)
                        {
                            for (int k = 0; k < anonProperties.Count; k++)
                            {
                                AlfaProperty prop = crtClass.GetProperty(anonProperties[k].PropName);
                                // Only String and Text properties count for the flag; a randomized
                                // property of any other type does not set it.
                                if ((prop.Type == AlfaValueType.String) || (prop.Type == AlfaValueType.Text))
                                {
                                    if (anonProperties[k].AnonymType == AnonymizationType.ToBeRandomized)
                                    {
                                        containsRandomTexts = true;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return classes;
        }

        /// <summary>
        /// Anonymizes the user columns of aClass's audit table. With afterCopyToAudit false it
        /// covers AUDIT_USER and DELETE_USER. When AliasUserName is set it also covers
        /// CREATION_USER and LAST_UPDATE_USER, matched on PERSON.USER_NAME; without it those two go
        /// to AnonymizeAuditUserTechName and are matched on TECH_NAME. With afterCopyToAudit true
        /// only AUDIT_USER is handled, and only in rows whose AUDIT_TIME2 is null. The chunkSize
        /// argument is used as the offset limit for chunking, not as the chunk size.
        /// </summary>
        public void AnonymizeAuditUser(AlfaClass aClass, int chunkSize, bool afterCopyToAudit = false)
        {
            // A class without auditing has no audit table to update.
            if (!aClass.Audit)
                return;
            // Nothing to do unless Person is anonymized by user name or by tech name.
            if (!IsPersonAnonymized && !IsPersonAnonymizedByTechName)
                return;

            AlfaStrArray auditProperties = new AlfaStrArray();
            // These columns are matched on PERSON.USER_NAME, so they are collected only when user
            // names are anonymized; with tech-name anonymization alone the list stays empty.
            if (IsPersonAnonymized)
            {
                auditProperties.Add("AUDIT_USER");
                // After CopyToAudit, DELETE_USER and the creation and update columns are skipped.
                if (!afterCopyToAudit)
                {
                    auditProperties.Add("DELETE_USER");
                    // Each of the two columns is added only if the class actually has it.
                    if (AliasUserName)
                    {
                        if (aClass.GlobalProperties.Contains("CREATION_USER"))
                            auditProperties.Add("CREATION_USER");
                        if (aClass.GlobalProperties.Contains("LAST_UPDATE_USER"))
                            auditProperties.Add("LAST_UPDATE_USER");
                    }
                }
            }

            // Without AliasUserName the creation and update columns are handled by the tech-name
            // helper, which runs before any column of this method.
            if ((!afterCopyToAudit) && (!AliasUserName) && (IsPersonAnonymizedByTechName))
            {
                AnonymizeAuditUserTechName(aClass, chunkSize);
            }

            // The incoming value becomes the offset limit, and ALFA_INSTID chunking with
            // maxChunkSize is switched on only when that value is larger. Example with
            // maxChunkSize 10000: an incoming 25000 gives offsets 0, 10000, 20000 passed to
            // GetMaxIdNextChunk. An incoming 8000 leaves chunkSize at 0, so the column is updated
            // in one pass with no range filter.
            int hasMaxChunkSize = chunkSize;
            chunkSize = 0;
            if (hasMaxChunkSize > this.maxChunkSize)
            {
                chunkSize = this.maxChunkSize;
            }

            // Shared by both update statements of each chunk and rebuilt from empty before each
            // use.
            string filter = "";

            for (int j = 0; j < auditProperties.Count; j++)
            {
                string colName = auditProperties[j];
                // With chunking off, these start values (maxId 0, minId -1) let the main loop run
                // exactly once; maxId is then set to -1.
                int maxId = 0;
                int minId = -1;
                int offset = 0;
                string and = "";
                // The first chunk lookup is made only when chunking; its minId and maxId bound the
                // first update.
                if (chunkSize > 0)
                    this.GetMaxIdNextChunk(offset, chunkSize, aClass.AuditTableName, colName, out minId, out maxId);
                // A maxId of -1 is treated as an empty chunk: the offset moves on one chunk at a
                // time until a chunk is found or the offset reaches the incoming limit.
                while ((maxId == -1) && (offset < hasMaxChunkSize))
                {
                    offset += chunkSize;
                    this.GetMaxIdNextChunk(offset, chunkSize, aClass.AuditTableName, colName, out minId, out maxId);
                }
                // One iteration per chunk. It stops when no chunk is found (maxId -1) or, while
                // chunking, when the returned range is inverted (minId above maxId).
                while ((maxId > -1) && !((minId > maxId) && (chunkSize > 0)))
                {
                    // Rebuilt each chunk. ALFA_INSTID is qualified with the audit table name
                    // because the updates also name TMP or PERSON in their FROM.
                    if (chunkSize > 0)
                        and = " AND " + aClass.AuditTableName + ".ALFA_INSTID BETWEEN " + minId.ToString() + " AND " + maxId.ToString();
                    // Appended after the range, so after CopyToAudit only rows whose AUDIT_TIME2
                    // is null are touched.
                    if (afterCopyToAudit)
                        and += " AND " + aClass.AuditTableName + ".AUDIT_TIME2 IS NULL";
                    string SQL = "";

                    if (!SomePersonRefsToAnonymize)//Cazul in care avem un singur Person tergetat pentru anonimizare  nu trebuie s template-urim utilizatorii nc apareti din personref-ul targetat, avem nevoie de User pentru audit
                    {
                        // Registers random replacements for this column's person-less values,
                        // limited to the current chunk by the same filter.
                        InsertNewUsersInTmp(aClass.AuditTableName, colName, and);

                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            AnonymizeNoPersonUserOracle(aClass.AuditTableName, colName, and, true, false);
                        }
                        else
                        {

                            // Each value found in TMP.USER_TEXT is replaced by its stored
                            // TMP.RANDOM; values without an entry are left for the PERSON step.
                            SQL = "UPDATE " + aClass.AuditTableName;
                            SQL += " SET " + aClass.AuditTableName + "." + colName + " =  ";
                            filter = "";
                            filter = filter + " TMP.RANDOM" + " FROM " + TMP_ANON_USER_TABLE + " TMP ";
                            filter = filter + " WHERE " + aClass.AuditTableName + "." + colName + " = TMP.USER_TEXT ";
                            filter += " AND " + aClass.AuditTableName + "." + colName + " IS NOT NULL ";
                            if (!string.IsNullOrEmpty(and))
                                filter += and;
                            SQL += filter;
                            ms.ExecuteNativeSqlDirect(SQL, true);
                        }
                    }


                    // Values equal to a PERSON.USER_NAME are replaced by that person's REFSTR.
                    if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    {
                        AnonymizeInPersonUserOracle(aClass.AuditTableName, colName, and, "USER_NAME", true, false);
                    }
                    else
                    {

                        SQL = "";
                        SQL += "UPDATE " + aClass.AuditTableName;
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            SQL += " SET " + colName + " = ";
                        }
                        else
                        {
                            SQL += " SET " + colName + " = (SELECT ";
                        }

                        filter = "";
                        filter += " P.REFSTR FROM PERSON P ";
                        filter += " WHERE " + aClass.AuditTableName + "." + colName + " = P.USER_NAME ";
                        filter += " AND " + aClass.AuditTableName + "." + colName + " IS NOT NULL ";
                        // Persons with a non-zero EXCLUDEDFROMANONYMIZATION are never used as a
                        // match, so their user names stay in the audit rows.
                        filter += " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0) ";
                        if (!string.IsNullOrEmpty(and))
                            filter += and;
                        // With targeted refs, only those persons' user names are replaced.
                        if (SomePersonRefsToAnonymize)
                            filter += " AND P.REFSTR IN " + personRefsToAnonymize.ToString_NativeSql();
                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            SQL += filter + " )";
                            SQL += " WHERE EXISTS (SELECT " + filter + " )";
                        }
                        else
                            SQL += filter;
                        ms.ExecuteNativeSqlDirect(SQL, true);
                    }

                    // Advances to the next chunk and looks it up, skipping empty chunks as at the
                    // start; with chunking off, maxId -1 ends the loop after the single pass.
                    offset += chunkSize;
                    minId = maxId + 1;
                    if (chunkSize > 0)
                    {
                        GetMaxIdNextChunk(offset, chunkSize, aClass.AuditTableName, colName, out minId, out maxId);
                        while ((maxId == -1) && (offset < hasMaxChunkSize))
                        {
                            offset += chunkSize;
                            this.GetMaxIdNextChunk(offset, chunkSize, aClass.AuditTableName, colName, out minId, out maxId);
                        }
                    }
                    else
                        maxId = -1;
                }
            }
        }

        /// <summary>
        /// Adds to TMP_ANON_USER_TABLE each distinct non-null value of tableName.colName that
        /// matches no PERSON.USER_NAME, no non-null PERSON.TECH_NAME, no USER_TEXT already there
        /// and not the BRIRITOR_SYSADMIN user, each paired with a random string. The filter is
        /// appended right after the WHERE conditions, so it must be empty, null or start with AND;
        /// a null filter adds nothing to the string. Work tables are named TMP plus the first 15
        /// characters of a new AlfaGuid with dashes removed, and each is dropped before creation
        /// and again after use.
        /// </summary>
        public void InsertNewUsersInTmp(string tableName, string colName, string filter = null)
        {
            // The first work table collects the unmatched values; the second holds them grouped
            // for the final insert.
            string newTable = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
            string newTable2 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);
            string SQL = "";
            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
            {
                // Skipping values already in TMP_ANON_USER_TABLE keeps repeated calls for other
                // chunks or columns from adding the same USER_TEXT twice.
                SQL = SQL + " SELECT " + tableName + "." + colName + " AS USER_TEXT " + "\r\n";
                SQL = SQL + " INTO " + newTable + " " + "\r\n";
                SQL = SQL + " FROM " + tableName + " " + "\r\n";
                SQL = SQL + " WHERE 1 = 1 " + "\r\n";
                SQL = SQL + " AND NOT EXISTS(SELECT 1 FROM PERSON WHERE USER_NAME = " + tableName + "." + colName + " " + "\r\n";
                SQL = SQL + " UNION SELECT 1 FROM PERSON WHERE TECH_NAME = " + tableName + "." + colName + " AND TECH_NAME IS NOT NULL " + "\r\n";
                SQL = SQL + " UNION SELECT 1 FROM " + TMP_ANON_USER_TABLE + " WHERE USER_TEXT = " + tableName + "." + colName + " ) " + "\r\n";

                // The BRIRITOR_SYSADMIN user name never receives a random replacement.
                SQL = SQL + " AND " + tableName + "." + colName + " != '" + AlfaUserManager.BRIRITOR_SYSADMIN + "' " + "\r\n";
                SQL = SQL + " AND " + tableName + "." + colName + " IS NOT NULL " + "\r\n";
                SQL = SQL + filter;
                // Grouping collapses repeated occurrences of a user into one row.
                SQL = SQL + " GROUP BY " + tableName + "." + colName + " " + "\r\n";
                // The generated name is dropped first because SELECT INTO fails when the target
                // table already exists.
                ms.DB.DeleteTableIfExists(newTable);
                ms.ExecuteNativeSqlDirect(SQL);

                SQL = " ";
                // Copies the grouped values into the second work table; the first is dropped right
                // after.
                SQL = SQL + " SELECT USER_TEXT INTO " + newTable2 + " FROM " + newTable + " GROUP BY USER_TEXT " + "\r\n";
                ms.DB.DeleteTableIfExists(newTable2);
                ms.ExecuteNativeSqlDirect(SQL);

                ms.DB.DeleteTableIfExists(newTable);
            }
            else
            {

                // Other drivers first copy the column, converted with TO_NCHAR, into a work table
                // with the filter applied to the source rows. The later steps then read only that
                // copy.
                string tmpTableName1 = "TMP" + AlfaGuid.New().Replace("-", "").Substring(0, 15);

                SQL = "";
                SQL = SQL + " CREATE TABLE " + tmpTableName1 + " AS SELECT  TO_NCHAR(" + colName + ") AS USER_TEXT1 FROM  " + tableName + " " + "\r\n";
                // Here the filter follows the null test, so its column references must belong to
                // tableName.
                SQL = SQL + " WHERE " + colName + " IS NOT NULL " + filter;
                ms.DB.DeleteTableIfExists(tmpTableName1);
                ms.ExecuteNativeSqlDirect(SQL);

                SQL = "";
                SQL = SQL + " CREATE TABLE " + newTable + " AS " + " \r\n";
                SQL += " SELECT USER_TEXT1 " + " \r\n";
                SQL = SQL + " FROM " + tmpTableName1 + " " + " \r\n";
                SQL += " WHERE 1 = 1 " + " \r\n";
                // The TMP_ANON_USER_TABLE comparison below converts USER_TEXT with TO_NCHAR so
                // both sides have the same text type.
                SQL += " AND NOT EXISTS(SELECT 1 FROM PERSON WHERE USER_NAME = USER_TEXT1 " + " \r\n";
                SQL += " UNION SELECT 1 FROM PERSON WHERE TECH_NAME = USER_TEXT1 AND TECH_NAME IS NOT NULL " + " \r\n";
                SQL = SQL + " UNION SELECT 1 FROM " + TMP_ANON_USER_TABLE + " WHERE TO_NCHAR(USER_TEXT) = USER_TEXT1 ) " + " \r\n";

                // Same exclusions and grouping as the SQL Server branch, applied to the NCHAR
                // copy, which is then dropped.
                SQL = SQL + " AND USER_TEXT1 != '" + AlfaUserManager.BRIRITOR_SYSADMIN + "' " + " \r\n";
                SQL += " GROUP BY USER_TEXT1 " + " \r\n";
                ms.DB.DeleteTableIfExists(newTable);
                ms.ExecuteNativeSqlDirect(SQL);
                ms.DB.DeleteTableIfExists(tmpTableName1);

                SQL = " ";
                // Renames the column to USER_TEXT so the shared insert below reads the same column
                // name on both drivers.
                SQL = SQL + " CREATE TABLE " + newTable2 + " AS " + " \r\n";
                SQL = SQL + " SELECT USER_TEXT1 AS USER_TEXT FROM " + newTable + " GROUP BY USER_TEXT1 " + " \r\n";
                ms.DB.DeleteTableIfExists(newTable2);
                ms.ExecuteNativeSqlDirect(SQL);

                ms.DB.DeleteTableIfExists(newTable);
            }

            // Each new value gets a RANDOM of the same length. On SQL Server SUBSTRING starts at
            // position 0 with length LEN+1, and since position 0 holds no character this yields
            // exactly LEN characters of the NEWID() text; for example a 6-character user gets 6
            // characters. Other drivers use dbms_random.string with option 'P' (printable
            // characters).
            string strSQLAddValues = " INSERT INTO " + TMP_ANON_USER_TABLE + " (USER_TEXT, RANDOM) ";
            strSQLAddValues += " SELECT TMP.USER_TEXT, " + " \r\n";
            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                strSQLAddValues += " SUBSTRING(CONVERT(varchar(4000), NEWID()), 0, LEN(TMP.USER_TEXT)+1) AS RANDOM" + "\r\n";
            else
                strSQLAddValues += " dbms_random.string('P', LENGTH(TMP.USER_TEXT)) AS RANDOM" + "\r\n";
            strSQLAddValues = strSQLAddValues + " FROM " + newTable2 + " TMP " + "\r\n";
            ms.ExecuteNativeSqlDirect(strSQLAddValues, true);

            // Drops the last work table.
            ms.DB.DeleteTableIfExists(newTable2);
        }

        /// <summary>
        /// Anonymizes the user column of one archived instance in memory. The table tech name
        /// selects the column, and the criterion picks AnonymizeUserNameValue for USER_NAME or
        /// AnonymizeUserTechNameValue for TECH_NAME. A null instance or a table not listed here
        /// leaves nothing changed. For ALFA_EVENT_BUS the criterion is the alias's
        /// UserTrackingName; if that equals neither name, the value is written back without either
        /// call.
        /// </summary>
        void AnonymizeUserInternalTablesArchive(AlfaInstance inst)
        {
            if (inst == null)
                return;
            string colName = "";
            // USER_NAME is the default criterion; only the tables that set TECH_NAME below differ.
            string colCriteria = "USER_NAME";
            string tableName = inst.Class.TechName;
            if (tableName == "ALFA_EVENT_BUS")
            {
                colName = "USER_INFO";
                colCriteria = ms.Alias.UserTrackingName;
            }
            if (tableName == "ALFA_USER_AUDIT")
            {
                colName = "ALFA_USER";
            }
            if (tableName == "ALFA_MMCHANGES_LOG")
            {
                colName = "USER_NAME";
                colCriteria = "TECH_NAME";
            }
            if (tableName == "ALFA_MMUPDATE_HISTORY")
            {
                colName = "PERSON_NAME";
                colCriteria = "TECH_NAME";
            }
            if (tableName == "ALFA_USERLOGIN_TRACKING")
            {
                colName = "USER_NAME";
            }
            if (tableName == "ALFA_RECENTOBJECTS")
            {
                colName = "USER_NAME";
            }
            if (tableName == "UO_VM")
            {
                colName = "USER_NAME";
            }
            if (tableName == "SAAS_IMPORT_JOB")
            {
                colName = "USERNAME";
            }
            if (tableName == "ASSIGNMENTNOTEPAD")
            {
                colName = "NOTEUSER";
                colCriteria = "TECH_NAME";
            }
            if (tableName == "ITMAPNOTEPAD")
            {
                colName = "NOTEUSER";
                colCriteria = "TECH_NAME";
            }
            if (tableName == "COLLABORATIONPOST")
            {
                colName = "POSTUSERNAME";
                colCriteria = "TECH_NAME";
            }


            if (!string.IsNullOrEmpty(colName))
            {
                // The column is looked up by tech name; a class without it is left untouched.
                AlfaProperty prop = inst.Class.GlobalProperties.FindByTechName(colName);
                if (prop != null)
                {
                    AlfaValue val = inst.GetValue(prop.Name);

                    if (colCriteria == "USER_NAME")
                    {
                        AnonymizeUserNameValue(val);
                    }
                    if (colCriteria == "TECH_NAME")
                    {
                        AnonymizeUserTechNameValue(val);
                    }

                    inst.PutValue(colName, val);
                }
            }
        }

        /// <summary>
        /// Lists the internal tables whose user text must be anonymized, based on Person's
        /// USER_NAME and TECH_NAME settings. It returns empty unless
        /// GetClassAnonymizationProperties marks one of the two as something other than
        /// ToBeLeftUnchanged. Which tables are added then depends on Person's own
        /// PropertyAnonymization: ALFA_EVENT_BUS for either column, five tables for USER_NAME and
        /// five for TECH_NAME. Any exception is swallowed and the list as filled so far is
        /// returned.
        /// </summary>
        public AlfaStrArray InternalUserTablesToAnonymize()
        {
            AlfaStrArray tablesArray = new AlfaStrArray();
            try
            {

                AlfaClass personClass = ms.FindClassByName("Person");
                PropertyAnonymizationInfo pi;

                if (!personClass.ShouldBeAnonymized)
                    return tablesArray;
                // ShouldBeAnonymized is known to be true here, so both flags start true and are
                // cleared by the checks below.
                bool bUserNamesAnonymizable = personClass.ShouldBeAnonymized;
                pi = GetClassAnonymizationProperties(personClass).GetItem("USER_NAME");
                if ((pi == null) || (pi.AnonymType == AnonymizationType.ToBeLeftUnchanged))
                    bUserNamesAnonymizable = false;

                bool bTechNamesAnonymizable = personClass.ShouldBeAnonymized;
                pi = GetClassAnonymizationProperties(personClass).GetItem("TECH_NAME");
                if ((pi == null) || (pi.AnonymType == AnonymizationType.ToBeLeftUnchanged))
                    bTechNamesAnonymizable = false;

                // Early exit when neither column is anonymized in the class settings.
                if (!(bUserNamesAnonymizable | bTechNamesAnonymizable))
                    return tablesArray;

                bool anonymizeUserName = false;
                bool anonymizeTechName = false;
                PropertyAnonymizationInfoArray anonProperties = personClass.PropertyAnonymization;
                // A second check against Person's PropertyAnonymization decides which table groups
                // are added.
                if (anonProperties != null)
                {
                    for (int j = 0; j < anonProperties.Count; j++)
                    {
                        // Duplicate entries for a property only set the same flag again.
                        if ((anonProperties[j].PropName == "USER_NAME") && (anonProperties[j].AnonymType != AnonymizationType.ToBeLeftUnchanged))
                            anonymizeUserName = true;
                        if ((anonProperties[j].PropName == "TECH_NAME") && (anonProperties[j].AnonymType != AnonymizationType.ToBeLeftUnchanged))
                            anonymizeTechName = true;
                    }
                }

                if (!(anonymizeUserName || anonymizeTechName))
                    return tablesArray;

                // The event bus holds user text for either kind of name, so it is listed whenever
                // either column qualifies.
                tablesArray.Add("ALFA_EVENT_BUS");

                if (anonymizeUserName)
                {
                    tablesArray.Add("ALFA_USER_AUDIT");

                    tablesArray.Add("ALFA_MMCHANGES_LOG");
                    tablesArray.Add("ALFA_USERLOGIN_TRACKING");
                    tablesArray.Add("ALFA_RECENTOBJECTS");
                    tablesArray.Add("UO_VM");
                }
                if (anonymizeTechName)
                {
                    tablesArray.Add("ASSIGNMENTNOTEPAD");
                    tablesArray.Add("ALFA_MMUPDATE_HISTORY");
                    tablesArray.Add("ITMAPNOTEPAD");
                    tablesArray.Add("COLLABORATIONPOST");
                    tablesArray.Add("SAAS_IMPORT_JOB");
                }

            }
            catch (System.Exception)
            {
            }

            return tablesArray;
        }

        /// <summary>
        /// Anonymizes the user columns of the tables from InternalUserTablesToAnonymize with direct
        /// SQL. For each table, collectionName is the column holding user text and colName is the
        /// PERSON column it is matched on: USER_NAME by default, TECH_NAME for the notepad, post
        /// and update-history tables, and the alias's UserTrackingName for the event bus.
        /// bAddUserFromCollection only changes the last argument passed to the non-SQL Server
        /// helpers. Each table is updated in one pass without chunking.
        /// </summary>
        void AnonymizeUserInternalTables()
        {
            AlfaStrArray tablesArray = InternalUserTablesToAnonymize();

            for (int i = 0; i < tablesArray.Count; i++)
            {
                string collectionName = "";
                string colName = "USER_NAME";
                string idCol = "ALFA_INSTID";
                bool bAddUserFromCollection = false;
                string tableName = tablesArray[i];
                if (tableName == "ALFA_USER_AUDIT")
                {
                    collectionName = "ALFA_USER";
                    bAddUserFromCollection = true;
                    idCol = "CREATION_DATE";
                }
                if (tableName == "ALFA_MMCHANGES_LOG")
                {
                    collectionName = "USER_NAME";
                    idCol = "ACTION_TIME";
                    bAddUserFromCollection = true;
                }
                if (tableName == "ALFA_MMUPDATE_HISTORY")
                {
                    collectionName = "PERSON_NAME";
                    idCol = "ALFA_INSTID";
                    colName = "TECH_NAME";
                    bAddUserFromCollection = false;
                }
                if (tableName == "ALFA_USERLOGIN_TRACKING")
                {
                    collectionName = "USER_NAME";
                    idCol = "LOGIN_TIME";
                    bAddUserFromCollection = true;
                }
                if (tableName == "ALFA_EVENT_BUS")
                {
                    collectionName = "USER_INFO";
                    colName = ms.Alias.UserTrackingName;
                    bAddUserFromCollection = false;
                }

                if (tableName == "ALFA_RECENTOBJECTS")
                {
                    collectionName = "USER_NAME";
                    idCol = "INSTID";
                }
                if (tableName == "UO_VM")
                {
                    collectionName = "USER_NAME";
                }

                if (tableName == "SAAS_IMPORT_JOB")
                {
                    collectionName = "USERNAME";
                    idCol = "UPLOADTIME";
                    bAddUserFromCollection = true;
                }
                if (tableName == "ASSIGNMENTNOTEPAD")
                {
                    collectionName = "NOTEUSER";
                    colName = "TECH_NAME";
                }
                if (tableName == "ITMAPNOTEPAD")
                {
                    collectionName = "NOTEUSER";
                    colName = "TECH_NAME";
                }
                if (tableName == "COLLABORATIONPOST")
                {
                    collectionName = "POSTUSERNAME";
                    colName = "TECH_NAME";
                }

                // Counts rows with a non-null user column; a table with none is skipped.
                string strSQL = "SELECT COUNT(1) AS TOTAL FROM " + tableName + " WHERE " + collectionName + " IS NOT NULL";
                int total = 0;
                AlfaDataSet dsTotal = ms.GetDataSetSql(strSQL);
                // A null or empty result leaves total at 0, which also skips the table.
                if (!AlfaDataSet.IsNullOrEmpty(dsTotal))
                {
                    total = (int)dsTotal.GetInt(0, "TOTAL");
                }

                // Clears the chunkSize field; no range filter is used for these tables.
                this.chunkSize = 0;

                if (total != 0)
                {
                    // Only the single column collectionName is processed.
                    AlfaStrArray userColNamesArray = new AlfaStrArray();
                    userColNamesArray.Add(collectionName);

                    for (int j = 0; j < userColNamesArray.Count; j++)
                    {
                        try
                        {
                            string colUserName = userColNamesArray[j];
                            string maxId = "0";
                            string and = "";
                            // Runs once: maxId is set to -1 at the end of the body.
                            while (maxId != "-1")
                            {
                                string SQL = "";

                                // Both branches build the same SQL Server statements; only the
                                // last helper argument differs, true here and false in the other
                                // branch.
                                if (!bAddUserFromCollection)
                                {
                                    if (!SomePersonRefsToAnonymize)//Cazul in care avem un singur Person tergetat pentru anonimizare  nu trebuie s template-urim utilizatorii nc apareti din personref-ul targetat, avem nevoie de User pentru audit
                                    {
                                        // Random replacements for person-less values of the whole
                                        // table, since the filter stays empty.
                                        InsertNewUsersInTmp(tableName, colUserName, and);

                                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                                        {
                                            AnonymizeNoPersonUserOracle(tableName, colUserName, and, true, true);
                                        }
                                        else
                                        {

                                            SQL = "UPDATE " + tableName;
                                            SQL = SQL + " SET " + tableName + "." + colUserName + " = " + "TMP.RANDOM ";
                                            SQL = SQL + " FROM " + TMP_ANON_USER_TABLE + " TMP ";
                                            SQL = SQL + " WHERE " + tableName + "." + colUserName + " = TMP.USER_TEXT ";
                                            SQL = SQL + " AND " + tableName + "." + colUserName + " IS NOT NULL ";
                                            if (!string.IsNullOrEmpty(and))
                                                SQL += and;
                                            ms.ExecuteNativeSqlDirect(SQL, true);
                                        }
                                    }

                                    if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                                    {
                                        AnonymizeInPersonUserOracle(tableName, colUserName, and, colName, true, true);
                                    }
                                    else
                                    {

                                        SQL = "";
                                        SQL = SQL + "UPDATE " + tableName;
                                        SQL = SQL + " SET " + colUserName + " = " + " P.REFSTR ";
                                        SQL = SQL + " FROM PERSON P ";
                                        // Matching uses the per-table PERSON column in colName, so
                                        // notepad and post tables are matched on TECH_NAME.
                                        SQL = SQL + " WHERE " + tableName + "." + colUserName + " = P." + colName + " ";
                                        SQL = SQL + " AND " + tableName + "." + colUserName + " IS NOT NULL ";
                                        // Persons with a non-zero EXCLUDEDFROMANONYMIZATION keep
                                        // their names in these tables.
                                        SQL = SQL + " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0) ";
                                        if (!string.IsNullOrEmpty(and))
                                            SQL += and;
                                        if (SomePersonRefsToAnonymize)
                                            SQL = SQL + " AND P.REFSTR IN " + personRefsToAnonymize.ToString_NativeSql();

                                        
                                        ms.ExecuteNativeSqlDirect(SQL, true);
                                    }

                                }
                                else
                                {
                                    if (!SomePersonRefsToAnonymize)//Cazul in care avem un singur Person tergetat pentru anonimizare  nu trebuie s template-urim utilizatorii nc apareti din personref-ul targetat, avem nevoie de User pentru audit
                                    {
                                        InsertNewUsersInTmp(tableName, colUserName, and);

                                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                                        {
                                            AnonymizeNoPersonUserOracle(tableName, colUserName, and, true, false);
                                        }
                                        else
                                        {

                                            SQL = "UPDATE " + tableName;
                                            SQL = SQL + " SET " + tableName + "." + colUserName + " = " + "TMP.RANDOM ";
                                            SQL = SQL + " FROM " + TMP_ANON_USER_TABLE + " TMP ";
                                            SQL = SQL + " WHERE " + tableName + "." + colUserName + " = TMP.USER_TEXT ";
                                            SQL = SQL + " AND " + tableName + "." + colUserName + " IS NOT NULL ";
                                            if (!string.IsNullOrEmpty(and))
                                                SQL += and;
                                            ms.ExecuteNativeSqlDirect(SQL, true);
                                        }
                                    }

                                    if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                                    {
                                        AnonymizeInPersonUserOracle(tableName, colUserName, and, colName, true, false);
                                    }
                                    else
                                    {

                                        SQL = "";
                                        SQL = SQL + "UPDATE " + tableName;
                                        SQL = SQL + " SET " + colUserName + " = " + " P.REFSTR ";
                                        SQL = SQL + " FROM PERSON P ";
                                        SQL = SQL + " WHERE " + tableName + "." + colUserName + " = P." + colName + " ";
                                        SQL = SQL + " AND " + tableName + "." + colUserName + " IS NOT NULL ";
                                        SQL = SQL + " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0) ";
                                        if (!string.IsNullOrEmpty(and))
                                            SQL += and;
                                        if (SomePersonRefsToAnonymize)
                                            SQL = SQL + " AND P.REFSTR IN " + personRefsToAnonymize.ToString_NativeSql();

                                        ms.ExecuteNativeSqlDirect(SQL, true);
                                    }
                                }
                                maxId = "-1";
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // An error during the updates is logged and reported, and the loop
                            // moves on to the next table.
                            LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                            ReportError(Tr.Translate("An error has occurred during the anonymization process (internal tables with user info):") + " " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Anonymizes AUDIT_USER and, before CopyToAudit, DELETE_USER of the RELATIONS_AU table;
        /// any other table name returns at once. Both columns are matched on PERSON.USER_NAME and
        /// are collected only when user names are anonymized. It always runs in a single pass
        /// without chunking. After CopyToAudit only rows whose AUDIT_TIME2 is null are updated.
        /// </summary>
        private void AnonymizeAuditUserRelations(string tableName, int chunkSize, bool afterCopyToAudit = false)
        {
            if (tableName != "RELATIONS_AU")
                return;

            string tableNameAudit = tableName;

            if (string.IsNullOrEmpty(tableName))
                return;
            if (!IsPersonAnonymized && !IsPersonAnonymizedByTechName)
                return;

            // The chunkSize argument is overwritten, so the loop below runs once per column with
            // no range filter.
            chunkSize = 0;

            AlfaStrArray auditProperties = new AlfaStrArray();
            if (IsPersonAnonymized)
            {
                auditProperties.Add("AUDIT_USER");
                if (!afterCopyToAudit)
                {
                    auditProperties.Add("DELETE_USER");
                }
            }

            for (int j = 0; j < auditProperties.Count; j++)
            {
                string colName = auditProperties[j];
                string maxId = "0";
                string and = "";
                while (maxId != "-1")
                {
                    // The filter is built once per column, since the loop body runs a single time.
                    if (afterCopyToAudit)
                        and = and + " AND " + tableNameAudit + ".AUDIT_TIME2 IS NULL";
                    string SQL = "";

                    if (!SomePersonRefsToAnonymize)//Cazul in care avem un singur Person tergetat pentru anonimizare  nu trebuie s template-urim utilizatorii nc apareti din personref-ul targetat, avem nevoie de User pentru audit
                    {
                        InsertNewUsersInTmp(tableNameAudit, colName, and);
                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            AnonymizeNoPersonUserOracle(tableNameAudit, colName, and, true, false);
                        }
                        else
                        {

                            SQL = "UPDATE " + tableNameAudit;
                            SQL = SQL + " SET " + tableNameAudit + "." + colName + " = " + "TMP.RANDOM ";
                            SQL = SQL + " FROM " + TMP_ANON_USER_TABLE + " TMP ";
                            SQL = SQL + " WHERE " + tableNameAudit + "." + colName + " = TMP.USER_TEXT ";
                            SQL = SQL + " AND " + tableNameAudit + "." + colName + " IS NOT NULL ";
                            if (!string.IsNullOrEmpty(and))
                                SQL += and;
                            ms.ExecuteNativeSqlDirect(SQL, true);
                        }
                    }

                    if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    {
                        // Second step: values equal to a PERSON.USER_NAME become that person's
                        // REFSTR.
                        AnonymizeInPersonUserOracle(tableName, colName, and, "USER_NAME", true, false);
                    }
                    else
                    {

                        SQL = "";
                        SQL = SQL + "UPDATE " + tableNameAudit;
                        SQL = SQL + " SET " + colName + " =  ";
                        string filter = "";
                        filter = filter + " P.REFSTR FROM PERSON P ";
                        filter = filter + " WHERE " + tableNameAudit + "." + colName + " = P.USER_NAME ";
                        filter = filter + " AND " + tableNameAudit + "." + colName + " IS NOT NULL ";
                        filter += " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0) ";
                        if (!string.IsNullOrEmpty(and))
                            filter += and;
                        if (SomePersonRefsToAnonymize)
                            filter += " AND P.REFSTR IN " + personRefsToAnonymize.ToString_NativeSql();
                        SQL += filter;
                        ms.ExecuteNativeSqlDirect(SQL, true);
                    }
                    maxId = "-1";
                }
            }
        }

        /// <summary>
        /// Anonymizes CREATION_USER and LAST_UPDATE_USER of aClass's audit table by matching them
        /// against PERSON.TECH_NAME. It runs only when Person is anonymized by tech name and
        /// AliasUserName is off. Columns the class lacks are skipped, and with neither present it
        /// returns. Chunking works as in AnonymizeAuditUser, except that empty chunks are not
        /// skipped: any lookup returning maxId -1 ends that column.
        /// </summary>
        void AnonymizeAuditUserTechName(AlfaClass aClass, int chunkSize)
        {
            if (!aClass.Audit)
                return;
            if (!IsPersonAnonymizedByTechName || AliasUserName)
                return;

            AlfaStrArray auditUserTechNameProperties = new AlfaStrArray();

            if (aClass.GlobalProperties.Contains("CREATION_USER"))
                auditUserTechNameProperties.Add("CREATION_USER");
            if (aClass.GlobalProperties.Contains("LAST_UPDATE_USER"))
                auditUserTechNameProperties.Add("LAST_UPDATE_USER");

            // No creation or update column on the class means nothing to do.
            if (auditUserTechNameProperties.Count == 0)
                return;

            // Same chunk setup as AnonymizeAuditUser: ranges only when the incoming value exceeds
            // maxChunkSize.
            int hasMaxChunkSize = chunkSize;
            chunkSize = 0;
            if (hasMaxChunkSize > this.maxChunkSize)
            {
                chunkSize = this.maxChunkSize;
            }

            for (int j = 0; j < auditUserTechNameProperties.Count; j++)
            {
                string colName = auditUserTechNameProperties[j];
                int maxId = 0;
                int minId = -1;
                int offset = 0;
                string and = "";
                if (chunkSize > 0)
                    this.GetMaxIdNextChunk(offset, chunkSize, aClass.AuditTableName, colName, out minId, out maxId);
                while ((maxId > -1) && !((minId > maxId) && (chunkSize > 0)))
                {
                    if (chunkSize > 0)
                        and = " AND " + aClass.AuditTableName + ".ALFA_INSTID BETWEEN " + minId.ToString() + " AND " + maxId.ToString() + " ";
                    string SQL = "";
                    string filter = "";
                    if (!SomePersonRefsToAnonymize)//Cazul in care avem un singur Person tergetat pentru anonimizare  nu trebuie s template-urim utilizatorii nc apareti din personref-ul targetat, avem nevoie de User pentru audit
                    {
                        // Person-less values in the current chunk receive random replacements
                        // first.
                        InsertNewUsersInTmp(aClass.AuditTableName, colName, and);

                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            AnonymizeNoPersonUserOracle(aClass.AuditTableName, colName, and, true, false);
                        }
                        else
                        {

                            SQL = "UPDATE " + aClass.AuditTableName;
                            SQL = SQL + " SET " + aClass.AuditTableName + "." + colName + " = ";
                            filter = "";
                            filter = filter + " TMP.RANDOM " + " FROM " + TMP_ANON_USER_TABLE + " TMP ";
                            filter = filter + " WHERE " + aClass.AuditTableName + "." + colName + " = TMP.USER_TEXT ";
                            filter += " AND " + aClass.AuditTableName + "." + colName + " IS NOT NULL ";
                            if (!string.IsNullOrEmpty(and))
                                filter += and;
                            SQL += filter;
                            ms.ExecuteNativeSqlDirect(SQL, true);
                        }
                    }

                    if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    {
                        // TECH_NAME is the PERSON column matched here, unlike USER_NAME in the
                        // other audit methods.
                        AnonymizeInPersonUserOracle(aClass.AuditTableName, colName, and, "TECH_NAME", true, false);
                    }
                    else
                    {

                        SQL = "";
                        filter = "";
                        SQL = SQL + "UPDATE " + aClass.AuditTableName;
                        if (ms.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                        {
                            SQL = SQL + " SET " + colName + " = ";
                        }
                        else
                        {
                            SQL = SQL + " SET " + colName + " = " + " (SELECT ";
                        }
                        filter += " P.REFSTR FROM PERSON P ";
                        filter = filter + " WHERE " + aClass.AuditTableName + "." + colName + " = P.TECH_NAME ";
                        filter = filter + " AND " + aClass.AuditTableName + "." + colName + " IS NOT NULL ";
                        // Persons flagged with a non-zero EXCLUDEDFROMANONYMIZATION are not used
                        // as a match.
                        filter += " AND (P.EXCLUDEDFROMANONYMIZATION IS NULL OR P.EXCLUDEDFROMANONYMIZATION = 0) ";
                        if (!string.IsNullOrEmpty(and))
                            filter += and;
                        if (SomePersonRefsToAnonymize)
                            filter = filter + " AND P.REFSTR IN " + personRefsToAnonymize.ToString_NativeSql();
                        if (this.ms.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                        {
                            SQL += filter + " )";
                            SQL = SQL + " WHERE EXISTS (SELECT " + filter + " )";
                        }
                        else
                            SQL += filter;
                        ms.ExecuteNativeSqlDirect(SQL, true);
                    }

                    // Moves to the next chunk; with chunking off, maxId -1 ends the single pass.
                    offset += chunkSize;
                    minId = maxId + 1;
                    if (chunkSize > 0)
                    {
                        GetMaxIdNextChunk(offset, chunkSize, aClass.AuditTableName, colName, out minId, out maxId);
                    }
                    else
                        maxId = -1;
                }
            }
        }

        /// <summary>
        /// Anonymizes the given properties of aClass through AnonymizeProperty, then rebuilds the
        /// audit side when the class is audited and audit is active. An error on one property is
        /// logged and reported, and the remaining properties are still processed. total is passed
        /// on to AnonymizeAuditUser as the offset limit for chunking.
        /// </summary>
        public void AnonymizeClassData(
            AlfaClass aClass, PropertyAnonymizationInfoArray propertiesArray, int total, DateTime start)
        {
            DateTime end = DateTime.Now;
            AlfaIntArray cultureManager = this.ms.MultiCultureManager.DataCultures;
            // Audit state is read once before any property is changed, and the audit steps below
            // depend on this value.
            var currentAuditActive = ms.IsAuditActive;

            for (int i = 0; i < propertiesArray.Count; i++)
            {
                var prop = aClass.GetProperty(propertiesArray[i].PropName);
                try
                {
                    this.AnonymizeProperty(prop, aClass, total);
                }
                catch (System.Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                    this.ReportError(Tr.Translate("Property") + ": " + prop.Name + " " + Tr.Translate("An error has occurred during the anonymization process:") + " " + ex.Message);
                }
            }

            // The audit steps run in a fixed order: delete, copy, then anonymize AUDIT_USER.
            if (aClass.Audit & currentAuditActive)
            {
                // Deletes audit rows whose AUDIT_TIME1 is later than start and whose AUDIT_TIME2
                // is set.
                string SQL = "DELETE FROM " + aClass.AuditTableName +
                  " WHERE AUDIT_TIME1 > " + AlfaSql.GetDateTimeSql(start, this.ms.Alias.DatabaseDriver) +
                  " AND AUDIT_TIME2 IS NOT NULL ";
                this.ms.ExecuteNativeSqlDirect(SQL, false);
                // After CopyToAudit, AnonymizeAuditUser with afterCopyToAudit true replaces only
                // AUDIT_USER, and only in rows whose AUDIT_TIME2 is null.
                this.CopyToAudit(propertiesArray, aClass, total);
                this.AnonymizeAuditUser(aClass, total, true);
            }
        }
    }
}
