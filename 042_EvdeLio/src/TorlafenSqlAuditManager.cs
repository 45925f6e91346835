/*
 * Generates SQL Server audit triggers and installs them through the base class's db connection:
 * one set for a model class table and one for the RELATIONS table. Each trigger writes into a
 * matching audit table, where a row counts as open while AUDIT_TIME2 is NULL. Insert triggers add
 * an open row, update triggers close the open row and add a new one, and delete triggers only
 * close rows. Both methods first call the base class's delete method and then run each CREATE
 * TRIGGER through db.ExecuteSql. The generated CATCH blocks re-raise any error with the trigger
 * name and the failing line prefixed.
 */
using System;
using AlfaCore;
using QuanoLix;

namespace EvdeLio
{
    public class AlfaSqlAuditManager : DBAuditManager
    {
        public AlfaSqlAuditManager(AlfaDatabase aDB) : base(aDB)
        {
        }

        /// <summary>
        /// Creates the C&lt;Id&gt;_AUTR1, _AUTR2 and _AUTR3 triggers for insert, update and delete
        /// on the class table. aCultures supplies the culture codes appended to translatable field
        /// names.
        /// </summary>
        public override void CreateClassAuditTrigger(AlfaCore.AlfaClass aClass, AlfaIntArray aCultures)
        {
            // Runs the delete method before the create statements, because SQL Server rejects
            // CREATE TRIGGER when a trigger of that name already exists.
            DeleteClassAuditTrigger(aClass);
            string lClassTableName = aClass.DBTableName;
            string lAuditTableName = aClass.AuditTableName;
            // The first five entries must stay in this order, because positions 0 to 4 are
            // replaced by trigger expressions further down.
            AlfaStrArray lAuditTriggerFields = new AlfaStrArray();
            lAuditTriggerFields.Add("AUDIT_TIME1");
            lAuditTriggerFields.Add("AUDIT_TIME2");
            lAuditTriggerFields.Add("AUDIT_USER");
            lAuditTriggerFields.Add("DELETE_USER");
            lAuditTriggerFields.Add("AUDIT_TR");
            lAuditTriggerFields.Add("REFSTR");
            lAuditTriggerFields.Add("INSTGUID");
            // Holds only the data columns, without the audit bookkeeping columns; the update
            // trigger compares these when lPropertyManagerExists is set.
            AlfaStrArray lInsertFields = new AlfaStrArray();
            lInsertFields.Add("REFSTR");
            lInsertFields.Add("INSTGUID");
            AlfaPropertyArray lGlobalProperties = aClass.GlobalProperties;
            // Set by any global property flagged IsNotAudiatableContainer, checked before the
            // Auditable test, so even a non-auditable property sets it.
            bool lPropertyManagerExists = false;
            for (int i = 0; i < lGlobalProperties.Count; i++)
            {
                AlfaProperty lProp = lGlobalProperties[i];
                if (lProp.IsNotAudiatableContainer)
                    lPropertyManagerExists = true;
                if (!lProp.Auditable)
                    continue;
                string lFieldName = aClass.DBFieldName(lProp);
                if (lProp.Type == AlfaValueType.Bindata)
                {
                    // skip blob fields that are missing in the audit table
                    bool lBlobExists = false;
                    // Probes the audit table with a query. Any exception, not only a missing
                    // column, counts as absent, and the field is then left out of both lists.
                    try
                    {
                        db.ExecuteSql(" SELECT COUNT(1) FROM " + lAuditTableName + " WHERE " + lFieldName + " IS NULL ");
                        lBlobExists = true;
                    }
                    catch (Exception)
                    {
                        lBlobExists = false;
                    }
                    if (!lBlobExists)
                        continue;
                }
                lAuditTriggerFields.Add(lFieldName);
                lInsertFields.Add(lFieldName);
                // Adds one column per culture; for example, field NAME with cultures 7 and 9 adds
                // NAME_7 and NAME_9.
                if (lProp.IsTranslatable)
                {
                    for (int j = 0; j < aCultures.Count; j++)
                    {
                        string lFieldNameCulture = lFieldName + "_" + aCultures[j];
                        lAuditTriggerFields.Add(lFieldNameCulture);
                        lInsertFields.Add(lFieldNameCulture);
                    }
                }
                // Appends the extra rich-text column names that DBSchemeManager derives from the
                // field, using the default or configured culture code.
                if (aClass.GetEffectiveHasRichText(lProp))
                {
                    int lCulture = db.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode;
                    foreach (string g in DBSchemeManager.GetRichTextFieldNames(lFieldName, aCultures, lProp.IsTranslatable, lCulture))
                    {
                        lAuditTriggerFields.Add(g);
                        lInsertFields.Add(g);
                    }
                }
            }

            // These two columns close both lists, so the audit table receives them in every
            // trigger.
            lAuditTriggerFields.Add("MANDATEMASK");
            lAuditTriggerFields.Add("ALFA_INSTID");
            lInsertFields.Add("MANDATEMASK");
            lInsertFields.Add("ALFA_INSTID");

            // Built from the audit column list so the SELECT lines up column by column with the
            // INSERT list. AUDIT_TIME1 gets the trigger time, AUDIT_TIME2 and DELETE_USER get NULL
            // so the row is open, AUDIT_USER gets the resolved user and AUDIT_TR gets the
            // transaction. All other columns are read from inserted by name.
            AlfaStrArray lInsertedArray = new AlfaStrArray(lAuditTriggerFields);
            // A class with Id 12 gets triggers C12_AUTR1, C12_AUTR2 and C12_AUTR3.
            string triggerName = "C" + aClass.Id.ToString() + "_AUTR1";
            lInsertedArray[0] = "@TrigTime";
            lInsertedArray[1] = "NULL";
            lInsertedArray[2] = "@USERNAME";
            lInsertedArray[3] = "NULL";
            lInsertedArray[4] = "@TR";
            // The user and transaction come from TORLAFEN_USER_AUDIT for the current host. When no
            // row matches, the host name stands in as the user and @TR stays NULL.
            string lText =
            "CREATE TRIGGER " + triggerName + " ON " + lClassTableName + " FOR INSERT\r\n" +
            "AS\r\n" +
            "DECLARE @TrigTime DateTime\r\n" +
            "DECLARE @USERNAME NVARCHAR(64)\r\n" +
            "DECLARE @TR varchar(33)\r\n" +
            "BEGIN TRY\r\n" +
            "SET @TrigTime = getDate()\r\n" +
            "SELECT @USERNAME = ALFA_USER, @TR = ALFA_TR FROM ALFA_USER_AUDIT WHERE ALFA_WSID = HOST_NAME()\r\n" +
            "IF (@USERNAME IS NULL ) SET @USERNAME = HOST_NAME()\r\n" +
            "BEGIN\r\n" +
            "INSERT INTO " + lAuditTableName + "\r\n" +
            "(" + lAuditTriggerFields.ToCommaString() + ")\r\n" +
            "SELECT " + lInsertedArray.ToCommaString() + "\r\n" +
            "FROM inserted\r\n" +
            "END;\r\n" +
            "END TRY\r\n" +
            "BEGIN CATCH\r\n" +
            "DECLARE @ErrorMessage NVARCHAR(4000);\r\n" +
            "DECLARE @ErrorSeverity INT;\r\n" +
            "DECLARE @ErrorState INT;\r\n" +
            "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
            "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
            "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\n" +
            "END CATCH;";
            db.ExecuteSql(lText);
            triggerName = "C" + aClass.Id.ToString() + "_AUTR2";
            lText =
            "CREATE TRIGGER " + triggerName + " ON " + lClassTableName + " FOR UPDATE\r\n" +
            "AS\r\n" +
            "DECLARE @TrigTime DateTime\r\n" +
            "DECLARE @USERNAME NVARCHAR(64)\r\n" +
            "DECLARE @TR varchar(33)\r\n" +
            "BEGIN TRY\r\n" +
            "SET @TrigTime = getDate()\r\n" +
            "SELECT @USERNAME = ALFA_USER, @TR = ALFA_TR FROM ALFA_USER_AUDIT WHERE ALFA_WSID = HOST_NAME()\r\n" +
            "IF (@USERNAME IS NULL ) SET @USERNAME = HOST_NAME()\r\n" +
            "IF (EXISTS(SELECT REFSTR FROM INSERTED))\r\n" +
            "BEGIN\r\n" +
            "    DECLARE @aTable TABLE(REFSTR varchar(33))\r\n";
            // Collects the REFSTR of rows whose values actually changed, using inserted EXCEPT
            // deleted, so a row updated to identical values produces no audit entry. When a
            // container property exists, only lInsertFields are compared instead of all columns,
            // so changes limited to other columns drop out too.
            if (!lPropertyManagerExists)
                lText += "    INSERT INTO @aTable (REFSTR) SELECT T1.REFSTR FROM ((SELECT * FROM INSERTED) EXCEPT (SELECT * FROM DELETED)) T1\r\n";
            else
                lText += "    INSERT INTO @aTable (REFSTR) SELECT T1.REFSTR FROM ((SELECT " + lInsertFields.ToCommaString() + " FROM INSERTED) EXCEPT (SELECT " + lInsertFields.ToCommaString() + " FROM DELETED)) T1" + "\r\n";
            // The order matters. First the open audit row of each changed record is closed. Then a
            // new open row is inserted; reversing these two would close the new row as well. Last,
            // closed rows written under the same @TR are deleted, so repeated updates inside one
            // transaction leave only the row from before it and the latest one. When @TR is NULL,
            // AUDIT_TR = @TR matches nothing under default ANSI_NULLS, and no rows are removed.
            lText +=
            "    UPDATE " + lAuditTableName + " SET AUDIT_TIME2 = @TrigTime WHERE AUDIT_TIME2 IS NULL AND REFSTR IN (SELECT REFSTR FROM @aTable)\r\n" +
            "    INSERT INTO " + lAuditTableName + " (" + lAuditTriggerFields.ToCommaString() + ") (SELECT " + lInsertedArray.ToCommaString() + " FROM INSERTED WHERE INSERTED.REFSTR IN (SELECT REFSTR FROM @aTable))\r\n" +
            "    DELETE FROM " + lAuditTableName + " WHERE AUDIT_TR = @TR AND AUDIT_TIME2 IS NOT NULL AND REFSTR IN (SELECT REFSTR FROM @aTable)\r\n" +
            "END;\r\n" +
            "END TRY\r\n" +
            "BEGIN CATCH\r\n" +
            "DECLARE @ErrorMessage NVARCHAR(4000);\r\n" +
            "DECLARE @ErrorSeverity INT;\r\n" +
            "DECLARE @ErrorState INT;\r\n" +
            "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
            "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
            "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\n" +
            "END CATCH;";
            db.ExecuteSql(lText);
            // The delete trigger adds no row. It stamps AUDIT_TIME2 and DELETE_USER on the open
            // audit rows of the deleted records, so their history ends there.
            triggerName = "C" + aClass.Id.ToString() + "_AUTR3";
            lText =
            "CREATE TRIGGER " + triggerName + " ON " + lClassTableName + " FOR DELETE\r\n" +
            "AS\r\n" +
            "DECLARE @TrigTime DateTime\r\n" +
            "DECLARE @USERNAME NVARCHAR(64)\r\n" +
            "DECLARE @TR varchar(33)\r\n" +
            "BEGIN TRY\r\n" +
            "SET @TrigTime = getDate()\r\n" +
            "SELECT @USERNAME = ALFA_USER, @TR = ALFA_TR FROM ALFA_USER_AUDIT WHERE ALFA_WSID = HOST_NAME()\r\n" +
            "IF (@USERNAME IS NULL ) SET @USERNAME = HOST_NAME()\r\n" +
            "IF (EXISTS(SELECT REFSTR FROM DELETED))\r\n" +
            "BEGIN\r\n" +
            "  UPDATE " + lAuditTableName + " SET AUDIT_TIME2 = @TrigTime, DELETE_USER = @USERNAME WHERE AUDIT_TIME2 IS NULL AND REFSTR IN (SELECT REFSTR FROM DELETED)\r\n" +
            "END;\r\n" +
            "END TRY\r\n" +
            "BEGIN CATCH\r\n" +
            "DECLARE @ErrorMessage NVARCHAR(4000);\r\n" +
            "DECLARE @ErrorSeverity INT;\r\n" +
            "DECLARE @ErrorState INT;\r\n" +
            "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
            "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
            "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\n" +
            "END CATCH;";
            db.ExecuteSql(lText);
        }

        /// <summary>
        /// Builds the insert and delete triggers for RELATIONS, writing to RELATIONS_AU. There is
        /// no update trigger and no transaction column, so nothing is pruned per transaction.
        /// </summary>
        public override void CreateRelationAuditTrigger()
        {
            DeleteRelationAuditTrigger();
            string lClassTableName = "RELATIONS";
            string lAuditTableName = "RELATIONS_AU";
            AlfaStrArray lAuditTriggerFields = new AlfaStrArray();
            lAuditTriggerFields.Add("AUDIT_TIME1");
            lAuditTriggerFields.Add("AUDIT_TIME2");
            lAuditTriggerFields.Add("AUDIT_USER");
            lAuditTriggerFields.Add("DELETE_USER");
            lAuditTriggerFields.Add("FROMREF");
            lAuditTriggerFields.Add("PROPERTY");
            lAuditTriggerFields.Add("TOREF");
            // Only positions 0 to 3 are replaced; FROMREF, PROPERTY and TOREF are copied from
            // inserted.
            AlfaStrArray lInsertedArray = new AlfaStrArray(lAuditTriggerFields);
            lInsertedArray[0] = "@TrigTime";
            lInsertedArray[1] = "NULL";
            lInsertedArray[2] = "@USERNAME";
            lInsertedArray[3] = "NULL";

            string triggerName = "REL_AUTR1";
            string lText =
            "CREATE TRIGGER " + triggerName + " ON " + lClassTableName + " FOR INSERT\r\n" +
            "AS\r\n" +
            "DECLARE @TrigTime DateTime\r\n" +
            "DECLARE @USERNAME NVARCHAR(64)\r\n" +
            "BEGIN TRY\r\n" +
            "SET @TrigTime = getDate()\r\n" +
            "SET @USERNAME = (SELECT ALFA_USER FROM ALFA_USER_AUDIT WHERE ALFA_WSID = HOST_NAME())\r\n" +
            "IF (@USERNAME IS NULL ) SET @USERNAME = HOST_NAME()\r\n" +
            "BEGIN\r\n" +
            "INSERT INTO " + lAuditTableName + "\r\n" +
            "(" + lAuditTriggerFields.ToCommaString() + ")\r\n" +
            "SELECT " + lInsertedArray.ToCommaString() + "\r\n" +
            "FROM inserted\r\n" +
            "END;\r\n" +
            "END TRY\r\n" +
            "BEGIN CATCH\r\n" +
            "DECLARE @ErrorMessage NVARCHAR(4000);\r\n" +
            "DECLARE @ErrorSeverity INT;\r\n" +
            "DECLARE @ErrorState INT;\r\n" +
            "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
            "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
            "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\n" +
            "END CATCH;";
            db.ExecuteSql(lText);

            // Relation rows have no REFSTR, so this trigger matches audit rows on all three
            // columns FROMREF, PROPERTY and TOREF. It closes only rows whose AUDIT_TIME2 is still
            // NULL.
            triggerName = "REL_AUTR2";
            lText =
            "CREATE TRIGGER " + triggerName + " ON " + lClassTableName + "\r\n" +
            "AFTER DELETE \r\n" +
            "AS\r\n" +
            "DECLARE @TrigTime DateTime\r\n" +
            "DECLARE @USERNAME NVARCHAR(64)\r\n" +
            "BEGIN TRY\r\n" +
            "SET @TrigTime = getDate()\r\n" +
            "SET @USERNAME = (SELECT ALFA_USER FROM ALFA_USER_AUDIT WHERE ALFA_WSID = HOST_NAME())\r\n" +
            "IF (@USERNAME IS NULL ) SET @USERNAME = HOST_NAME()\r\n" +
            "BEGIN\r\n" +
            "   UPDATE RELATIONS_AU SET AUDIT_TIME2 = @TrigTime, DELETE_USER = @USERNAME\r\n" +
            "   FROM DELETED WHERE (RELATIONS_AU.FROMREF = DELETED.FROMREF AND RELATIONS_AU.PROPERTY = DELETED.PROPERTY AND RELATIONS_AU.TOREF = DELETED.TOREF AND RELATIONS_AU.AUDIT_TIME2 IS NULL)\r\n" +
            "END\r\n" +
            "END TRY\r\n" +
            "BEGIN CATCH\r\n" +
            "DECLARE @ErrorMessage NVARCHAR(4000);\r\n" +
            "DECLARE @ErrorSeverity INT;\r\n" +
            "DECLARE @ErrorState INT;\r\n" +
            "SELECT @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE();\r\n" +
            "SET @ErrorMessage = '" + triggerName + " Line: ' + CONVERT(VARCHAR(5), ERROR_LINE()) + ': ' + @ErrorMessage\r\n" +
            "RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);\r\n" +
            "END CATCH;";
            // After this runs, both relation triggers are installed.
            db.ExecuteSql(lText);
        }

    }
}
