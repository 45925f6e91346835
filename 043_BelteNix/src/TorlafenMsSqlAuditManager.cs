/*
 * Generates and installs SQL Server audit triggers that copy each inserted, updated or deleted row
 * of a class table, and of the RELATIONS table, into the matching audit table.
 * CreateClassAuditTrigger collects the audited column names and a parallel list of values per
 * column, then issues insert, update and delete triggers as raw T-SQL through db.ExecuteSql. The
 * update trigger text comes from CreateUpdateTrigger, which can splice in extra statements from
 * UpdateTriggerAddOns, built with CombineNames_Values, for one named table. Every trigger looks up
 * the acting user and the transaction marker in ALFA_USER_AUDIT by a per-connection identifier,
 * and its CATCH block re-raises errors prefixed with the trigger name and line.
 */
using System;
using QuanoLix;
using AlfaCore;

namespace BelteNix
{
    /// <summary>
    /// MS SQL specific audit manager; all SQL it builds uses T-SQL syntax such as TRY/CATCH,
    /// RAISERROR and the inserted/deleted pseudo tables.
    /// </summary>
    public class AlfaMsSqlAuditManager : DBAuditManager
    {
        public AlfaMsSqlAuditManager(AlfaDatabase aDb) : base(aDb)
        {
        }

        /// <summary>
        /// Table read by every trigger to map the connection identifier in ALFA_WSID to the current
        /// ALFA_USER and ALFA_TR values.
        /// </summary>
        public const string AUDIT_TR_TABLE_NAME = "ALFA_USER_AUDIT";

        /// <summary>
        /// Rebuilds the three class triggers in order: insert (AUTR1), update (AUTR2) and delete
        /// (AUTR3), each a separate ExecuteSql call.
        /// </summary>
        public override void CreateClassAuditTrigger(AlfaClass aClass, AlfaIntArray aCultures)
        {
            // Existing triggers are dropped first because CREATE TRIGGER fails when a trigger of
            // the same name already exists.
            DeleteClassAuditTrigger(aClass);
            string tableName = aClass.DBTableName;
            string auditTableName = aClass.AuditTableName;
            // Fixed audit columns come first; their positions 0 to 4 are later overwritten in
            // triggerFields, so this order must not change.
            AlfaStrArray allFieldNames = new AlfaStrArray()
            {
                "AUDIT_TIME1", "AUDIT_TIME2", "AUDIT_USER", "DELETE_USER", "AUDIT_TR", "REFSTR", "INSTGUID"
            };
            // Column list for the EXCEPT change test used when some property is not audited; it
            // holds no audit-only columns.
            AlfaStrArray allFieldNames2 = new AlfaStrArray()
            {
                "REFSTR",
                "INSTGUID"
            };
            AlfaPropertyArray globalProperties = aClass.GlobalProperties;
            // Becomes true if any global property is a non-auditable container; this switches the
            // update trigger from SELECT * comparison to comparing only the listed columns.
            bool bNotAuditTableProps = false;
            for (int iArrIndex = 0; iArrIndex < globalProperties.Count; iArrIndex++)
            {
                AlfaProperty p = globalProperties[iArrIndex];
                if (p.IsNotAudiatableContainer)
                    bNotAuditTableProps = true;
                if (!p.Auditable)
                    continue;
                string dbFieldName = aClass.DBFieldName(p);
                // For an Unknown type, a probe query against the audit table decides whether the
                // column exists there; if the query throws, the property is skipped from both
                // lists.
                if (p.Type == AlfaValueType.Unknown)
                {
                    bool bDataTypeSet;
                    try
                    {
                        db.ExecuteSql(" SELECT COUNT(1) FROM " + auditTableName + " WHERE " + dbFieldName + " IS NULL ");
                        bDataTypeSet = true;
                    }
                    catch (Exception)
                    {
                        bDataTypeSet = false;
                    }

                    if (!bDataTypeSet)
                        //For this property, the data type could not been determined, ignore it
                        continue;
                }

                // Each audited column is added to both lists so the insert list and the
                // change-detection list stay in step.
                allFieldNames.Add(dbFieldName);
                allFieldNames2.Add(dbFieldName);
                // One extra column per culture, named field_culture, e.g. field TITLE with
                // cultures 7 and 9 adds TITLE_7 and TITLE_9.
                if (aClass.EnableInstanceTranslation && p.IsTranslatable)
                {
                    foreach (int cult in aCultures)
                    {
                        string sDestNm = dbFieldName + "_" + cult;
                        allFieldNames.Add(sDestNm);
                        allFieldNames2.Add((sDestNm));
                    }
                }

                // Properties without effective rich text stop here; the rest also get the
                // rich-text column names from DBSchemeManager.
                if (!aClass.GetEffectiveHasRichText(p))
                    continue;

                int defaultCulture = db.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode;
                foreach (string sDestNm in DBSchemeManager.GetRichTextFieldNames(
                             dbFieldName, aCultures, aClass.EnableInstanceTranslation && p.IsTranslatable,
                             defaultCulture))
                {
                    allFieldNames.Add(sDestNm);
                    allFieldNames2.Add((sDestNm));
                }
            }

            // These columns are appended after all properties so that both lists end with them.
            // The update trigger reads REFSTR and TORLAFEN_INSTID from the EXCEPT result.
            allFieldNames.Add("MANDATEMASK");
            allFieldNames.Add("ALFA_INSTID");
            allFieldNames2.Add("MANDATEMASK");
            allFieldNames2.Add("ALFA_INSTID");
            // triggerFields lines up with allFieldNames position by position, so audit column i
            // receives triggerFields[i]; the entries not replaced below stay plain column names
            // read from the inserted row.
            AlfaStrArray triggerFields = new AlfaStrArray(allFieldNames);
            // Trigger names derive from the class id, e.g. id 42 gives C42_AUTR1, C42_AUTR2 and
            // C42_AUTR3.
            string triggerName = "C" + aClass.Id + "_AUTR1";
            // Start time and user come from trigger variables, end time and delete user start as
            // NULL, and AUDIT_TR takes the looked-up transaction marker.
            triggerFields[0] = "@TrigTime";
            triggerFields[1] = "NULL";
            triggerFields[2] = "@USERNAME";
            triggerFields[3] = "NULL";
            triggerFields[4] = "@TR";
            // If no ALFA_USER row matches the connection identifier, the identifier itself is
            // stored as the user.
            string sqlCode =
                "CREATE TRIGGER " + triggerName + " ON " + tableName + " FOR INSERT\r\nAS\r\nDECLARE @TrigTime DateTime\r\nDECLARE @USERNAME NVARCHAR(64)\r\nDECLARE @TR varchar(33)\r\nDECLARE @HOSTNAME " +
                db.ConvertColumnTypeToSqlDataTypeName(db.Get_ALFA_WSID_Column()) + "\r\nBEGIN TRY\r\n" +
                "SET @TrigTime = getDate()\r\nSET @HOSTNAME = " + db.UniqueConnectionIdentifierInDatabase + "\r\n" +
                "SELECT @USERNAME = ALFA_USER, @TR = ALFA_TR FROM " + AUDIT_TR_TABLE_NAME + " WHERE ALFA_WSID = @HOSTNAME\r\n" +
                "IF (@USERNAME IS NULL ) SET @USERNAME = @HOSTNAME\r\nBEGIN\r\n" +
                "INSERT INTO " + auditTableName + "\r\n(" + allFieldNames.ToCommaString() + ")" +
                "\r\nSELECT " + triggerFields.ToCommaString() + "\r\nFROM inserted\r\nEND;\r\nEND TRY" +
                "\r\nBEGIN CATCH\r\nDECLARE @ErrorMessage NVARCHAR(4000);\r\nDECLARE @ErrorSeverity INT;\r\nDECLARE @ErrorState INT;\r\n" +
                "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
                "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
                "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";
            db.ExecuteSql(sqlCode);

            // The update trigger reuses both column lists and triggerFields, so it has to run
            // after they are final.
            sqlCode = CreateUpdateTrigger(aClass, bNotAuditTableProps, allFieldNames, allFieldNames2, triggerFields);
            db.ExecuteSql(sqlCode);

            // The delete trigger writes no new row; it closes the open audit row of each deleted
            // REFSTR by setting AUDIT_TIME2 and DELETE_USER.
            triggerName = "C" + aClass.Id + "_AUTR3";
            sqlCode =
                "CREATE TRIGGER " + triggerName + " ON " + tableName + " FOR DELETE\r\nAS\r\nDECLARE @TrigTime DateTime\r\nDECLARE @USERNAME NVARCHAR(64)\r\nDECLARE @TR varchar(33)\r\nDECLARE @HOSTNAME " +
                db.ConvertColumnTypeToSqlDataTypeName(db.Get_ALFA_WSID_Column()) + "\r\nBEGIN TRY\r\n" +
                "SET @TrigTime = getDate()\r\nSET @HOSTNAME = " + db.UniqueConnectionIdentifierInDatabase + "\r\n" +
                "SELECT @USERNAME = ALFA_USER, @TR = ALFA_TR FROM " + AUDIT_TR_TABLE_NAME + " WHERE ALFA_WSID = @HOSTNAME\r\n" +
                "IF (@USERNAME IS NULL ) SET @USERNAME = @HOSTNAME\r\nIF (EXISTS(SELECT REFSTR FROM DELETED))\r\nBEGIN\r\n  " +
                "UPDATE " + auditTableName + " SET AUDIT_TIME2 = @TrigTime, DELETE_USER = @USERNAME WHERE AUDIT_TIME2 IS NULL AND REFSTR IN (SELECT REFSTR FROM DELETED)" +
                "\r\nEND;\r\nEND TRY" +
                "\r\nBEGIN CATCH\r\nDECLARE @ErrorMessage NVARCHAR(4000);\r\nDECLARE @ErrorSeverity INT;\r\nDECLARE @ErrorState INT;\r\n" +
                "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
                "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
                "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";
            db.ExecuteSql(sqlCode);
        }

        /// <summary>
        /// Same pattern for the fixed RELATIONS table, with only insert and delete triggers and no
        /// transaction marker.
        /// </summary>
        public override void CreateRelationAuditTrigger()
        {
            DeleteRelationAuditTrigger();
            string tableName = "RELATIONS";
            string auditTableName = "RELATIONS_AU";
            AlfaStrArray allFieldNames = new AlfaStrArray()
                {"AUDIT_TIME1", "AUDIT_TIME2", "AUDIT_USER", "DELETE_USER", "FROMREF", "PROPERTY", "TOREF"};

            // Only the four leading time and user columns get variables; FROMREF, PROPERTY and
            // TOREF are copied from the inserted row.
            AlfaStrArray triggerFields = new AlfaStrArray(allFieldNames);
            triggerFields[0] = "@TrigTime";
            triggerFields[1] = "NULL";
            triggerFields[2] = "@USERNAME";
            triggerFields[3] = "NULL";
            string triggerName = "REL_AUTR1";
            string sqlCode = "CREATE TRIGGER " + triggerName + " ON " + tableName + " FOR INSERT\r\nAS\r\nDECLARE @TrigTime DateTime" +
                             "\r\nDECLARE @USERNAME NVARCHAR(64)\r\nDECLARE @HOSTNAME " +
                             db.ConvertColumnTypeToSqlDataTypeName(db.Get_ALFA_WSID_Column()) + "\r\nBEGIN TRY\r\n" +
                             "SET @TrigTime = getDate()\r\nSET @HOSTNAME = " + db.UniqueConnectionIdentifierInDatabase + "\r\nSET @USERNAME = " +
                             "(SELECT ALFA_USER FROM " + AUDIT_TR_TABLE_NAME + " WHERE ALFA_WSID = @HOSTNAME)\r\n" +
                             "IF (@USERNAME IS NULL ) SET @USERNAME = @HOSTNAME\r\nBEGIN\r\nINSERT INTO " + auditTableName + "\r\n" +
                             "(" + allFieldNames.ToCommaString() + ")\r\n" +
                             "SELECT " + triggerFields.ToCommaString() + "\r\n" +
                             "FROM inserted\r\n" +
                             "END;\r\nEND TRY" +
                             "\r\nBEGIN CATCH\r\nDECLARE @ErrorMessage NVARCHAR(4000);\r\nDECLARE @ErrorSeverity INT;\r\nDECLARE @ErrorState INT;\r\n" +
                             "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
                             "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
                             "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";
            db.ExecuteSql(sqlCode);

            triggerName = "REL_AUTR2";
            // A relation row has no single key here, so the open audit row is matched on the
            // FROMREF, PROPERTY and TOREF triple.
            sqlCode = "CREATE TRIGGER " + triggerName + " ON " + tableName + "\r\nAFTER DELETE \r\nAS\r\nDECLARE @TrigTime DateTime" +
                      "\r\nDECLARE @USERNAME NVARCHAR(64)\r\nDECLARE @HOSTNAME " +
                      db.ConvertColumnTypeToSqlDataTypeName(db.Get_ALFA_WSID_Column()) + "\r\nBEGIN TRY\r\n" +
                      "SET @TrigTime = getDate()\r\nSET @HOSTNAME = " + db.UniqueConnectionIdentifierInDatabase + "\r\nSET @USERNAME = " +
                      "(SELECT ALFA_USER FROM " + AUDIT_TR_TABLE_NAME + " WHERE ALFA_WSID = @HOSTNAME)\r\n" +
                      "IF (@USERNAME IS NULL ) SET @USERNAME = @HOSTNAME\r\nBEGIN\r\n" +
                      "   UPDATE RELATIONS_AU SET AUDIT_TIME2 = @TrigTime, DELETE_USER = @USERNAME\r\n" +
                      "   FROM DELETED WHERE (RELATIONS_AU.FROMREF = DELETED.FROMREF AND RELATIONS_AU.PROPERTY = DELETED.PROPERTY AND RELATIONS_AU.TOREF = DELETED.TOREF AND RELATIONS_AU.AUDIT_TIME2 IS NULL)" +
                      "\r\nEND\r\nEND TRY" +
                      "\r\nBEGIN CATCH\r\nDECLARE @ErrorMessage NVARCHAR(4000);\r\nDECLARE @ErrorSeverity INT;\r\nDECLARE @ErrorState INT;\r\n" +
                      "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
                      "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
                      "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";
            db.ExecuteSql(sqlCode);
        }

        //Returns a list with all field assignments in form of "Field_name = i.Trigger_field"
        private AlfaStrArray CombineNames_Values(AlfaStrArray aFieldNames, AlfaStrArray aTriggerFields)
        {
            AlfaStrArray anCombinedArray = new AlfaStrArray();
            // On a length mismatch the result is empty, because names and values are paired by
            // index.
            if (aFieldNames.Count != aTriggerFields.Count)
                return anCombinedArray;

            int iCounter = 0;
            aFieldNames.ForEach((string aFieldName) =>
            {
                // Variables and NULL go in as written; anything else counts as a column of alias
                // i, e.g. REFSTR becomes " REFSTR = i.REFSTR" and AUDIT_TIME2 becomes "
                // AUDIT_TIME2 = NULL".
                string sField = (aTriggerFields[iCounter].StartsWith("@") ||
                                 string.Equals(aTriggerFields[iCounter], "NULL", StringComparison.OrdinalIgnoreCase))
                    ? aTriggerFields[iCounter]
                    : "i." + aTriggerFields[iCounter];
                anCombinedArray.Add(" " + aFieldName + " = " + sField);
                iCounter++;
            });

            return anCombinedArray;
        }

        private string CreateUpdateTrigger(AlfaClass aClass, bool bNotAuditTableProps,
            AlfaStrArray aFieldNames, AlfaStrArray aFieldNames2, AlfaStrArray aTriggerFields)
        {
            string tableName = aClass.DBTableName;
            string auditTableName = aClass.AuditTableName;
            string triggerAddOns = UpdateTriggerAddOns(aClass, aFieldNames, aTriggerFields);

            string triggerName = "C" + aClass.Id + "_AUTR2";
            string sqlCode =
                "CREATE TRIGGER " + triggerName + " ON " + tableName + " FOR UPDATE\r\nAS\r\nDECLARE @TrigTime DateTime" +
                "\r\nDECLARE @USERNAME NVARCHAR(64)\r\nDECLARE @TR varchar(33)\r\nDECLARE @HostName " +
                db.ConvertColumnTypeToSqlDataTypeName(db.Get_ALFA_WSID_Column()) + "\r\nBEGIN TRY\r\n" +
                "SET @TrigTime = getDate()\r\nSET @HOSTNAME = " + db.UniqueConnectionIdentifierInDatabase + "\r\n" +
                "SELECT @USERNAME = ALFA_USER, @TR = ALFA_TR FROM " + AUDIT_TR_TABLE_NAME + " WHERE ALFA_WSID = @HostName\r\n" +
                "IF (@USERNAME IS NULL ) SET @USERNAME = @HostName\r\nIF (EXISTS(SELECT REFSTR FROM INSERTED))\r\nBEGIN\r\n" +
                "    DECLARE @aTable TABLE(REFSTR varchar(33), ALFA_INSTID int)\r\n";
            if (!bNotAuditTableProps)
            {
                //Table has no not-audited props then we can save only changed rows. Find all changed rows excluding audit fields
                sqlCode += "    INSERT INTO @aTable (REFSTR, ALFA_INSTID) SELECT T1.REFSTR, T1.ALFA_INSTID " +
                           "FROM ((SELECT * FROM INSERTED) EXCEPT (SELECT * FROM DELETED)) T1\r\n";
            }
            else
                sqlCode += $"    INSERT INTO @aTable (REFSTR, ALFA_INSTID) SELECT T1.REFSTR, T1.ALFA_INSTID " +
                           $"FROM ((SELECT {aFieldNames2.ToCommaString()} FROM INSERTED) " +
                           $"EXCEPT (SELECT {aFieldNames2.ToCommaString()} FROM DELETED)) T1\r\n";

            // Closing every open row for the changed REFSTRs leaves at most one open row per
            // instance once the new version is inserted.
            sqlCode += "    UPDATE " + auditTableName + " SET AUDIT_TIME2 = @TrigTime WHERE AUDIT_TIME2 IS NULL" +
                       " AND REFSTR IN (SELECT REFSTR FROM @aTable)\r\n";
            // The add-on text ends with IF (@@ROWCOUNT = 0), so for the one registered table the
            // INSERT below runs only when the add-on UPDATE changed no row.
            if (!string.IsNullOrWhiteSpace(triggerAddOns))
                sqlCode += triggerAddOns;
            // Only rows whose REFSTR landed in @aTable get a new audit row; unchanged rows in a
            // multi-row update are skipped.
            sqlCode += "   INSERT INTO " + auditTableName + " (" + aFieldNames.ToCommaString() + ")" +
                       " (SELECT " + aTriggerFields.ToCommaString() + " FROM INSERTED" +
                       " WHERE INSERTED.REFSTR IN (SELECT REFSTR FROM @aTable))\r\n";
            // Without add-ons, closed rows with the same AUDIT_TR are removed, so within one
            // marker only the newest open version of a changed instance remains.
            if (string.IsNullOrWhiteSpace(triggerAddOns))
                sqlCode +=
                    "    DELETE FROM " + auditTableName + " WHERE AUDIT_TR = @TR AND AUDIT_TIME2 IS NOT NULL" +
                    " AND REFSTR IN (SELECT REFSTR FROM @aTable)\r\n";
            sqlCode +=
                "END;\r\nEND TRY" +
                "\r\nBEGIN CATCH\r\nDECLARE @ErrorMessage NVARCHAR(4000);\r\nDECLARE @ErrorSeverity INT;\r\nDECLARE @ErrorState INT;\r\n" +
                "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
                "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
                "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\nEND CATCH;";
            return sqlCode;
        }

        /// <summary>
        /// Returns extra T-SQL only for the ALFA_USERLOGIN_DETAIL table; for any other table it
        /// returns an empty string, and CreateUpdateTrigger then takes its default path.
        /// </summary>
        private string UpdateTriggerAddOns(AlfaClass aClass, AlfaStrArray aFieldNames, AlfaStrArray aTriggerFields)
        {
            string sAddConditions = string.Empty;
            string sRegisteredClass = "ALFA_USERLOGIN_DETAIL";
            const string sLF = " \r\n";

            if (!string.Equals(aClass.DBTableName, sRegisteredClass, StringComparison.OrdinalIgnoreCase))
                return sAddConditions;

            AlfaStrArray combinedArray = CombineNames_Values(aFieldNames, aTriggerFields);
            // Rewrites every audit column in place from INSERTED for rows in @aTable that share
            // the current @TR, instead of keeping a new row for each update.
            sAddConditions = "    UPDATE " + aClass.AuditTableName + " SET " + combinedArray.ToCommaString();
            sAddConditions += " from INSERTED as i where " + aClass.AuditTableName + ".ALFA_INSTID IN ( SELECT ALFA_INSTID FROM @aTable ) and AUDIT_TR = @TR " +
                             sLF;
            sAddConditions += sLF;
            // This dangling IF takes the next statement that CreateUpdateTrigger appends, the
            // audit INSERT, as its body.
            sAddConditions += "IF (@@ROWCOUNT = 0) " + sLF;
            return sAddConditions;
        }
    }
}
