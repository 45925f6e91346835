/*
 * Generates Oracle row-level triggers that keep audit tables in step with a class table and with
 * the RELATIONS table. For a class, one column list is built from the fixed audit columns, the
 * auditable properties with their per-culture copies, and two trailing columns. A value list is
 * derived from it for each trigger, so the two lists must keep the same order and length. Each
 * trigger reads the session's user, and for classes a transaction value, from ALFA_USER_AUDIT,
 * then inserts an open audit row, closes the open row by setting AUDIT_TIME2, or does both. Every
 * trigger text is passed to db.ExecuteSql as soon as it is built.
 */
using System;
using QuanoLix;
using AlfaCore;


namespace BrasaTo
{
    /// <summary>
    /// Creates the audit triggers for an Oracle database.
    /// </summary>
    public class AlfaOracleAuditManager : DBAuditManager
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aDb">The database to which this TorlafenDBAuditManager is associated, as an TorlafenDatabase object.</param>
        public AlfaOracleAuditManager(AlfaDatabase aDb) : base(aDb) {; }

        #region Class Audit
 

        /// <summary>
        /// Creates the audit triggers that fill the audit table of a class.
        /// </summary>
        /// <param name="aClass">Class.</param>
        /// <param name="aCultures">Cultures of the translatable properties.</param>
        public override void CreateClassAuditTrigger(AlfaClass aClass, AlfaIntArray aCultures)
        {
            // Runs before any trigger text is built, so the class triggers are always created from
            // the current property list.
            DeleteClassAuditTrigger(aClass);

            string TableName = aClass.DBTableName;
            string AuditTableName = aClass.AuditTableName;
            
            // The first five entries are replaced by index further down with trigger variables or
            // NULL, so their positions here matter. REFSTR and INSTGUID keep the row prefix and
            // are copied from the table row.
            AlfaStrArray colNames = new AlfaStrArray() { "AUDIT_TIME1", "AUDIT_TIME2", "AUDIT_USER", "DELETE_USER", "AUDIT_TR", "REFSTR", "INSTGUID" };

            AlfaPropertyArray allProperties = aClass.GlobalProperties;
            for (int i = 0; i < allProperties.Count; i++)
            {
                AlfaProperty prop = allProperties[i];
                if (!prop.Auditable) continue;
                
                string colName = aClass.DBFieldName(prop);
                // For an Integer property, the column is probed with a query on the audit table.
                // If that query throws, for example because the audit table lacks the column, the
                // property is left out of the audit column list entirely.
                if (prop.Type == AlfaValueType.Integer)
                {
                    bool success = false;
                    try
                    {
                        db.ExecuteSql(" SELECT COUNT(1) FROM " + AuditTableName + " WHERE " + colName + " IS NULL ");
                        success = true;
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                    if (!success) continue;
                }
                
                colNames.Add(colName);
                if (prop.IsTranslatable)
                {
                    for (int c = 0; c < aCultures.Count; c++)
                    {
                        // Each translatable property adds one column per culture, named
                        // column_culture. A column TITLE with cultures 7 and 9 gives TITLE,
                        // TITLE_7 and TITLE_9, in that order.
                        string fldName = string.Format("{0}_{1}", colName, aCultures[c]);
                        colNames.Add(fldName);
                    }
                }
            }
            
            // These two are appended after all property columns, so they always end the list and
            // are copied from the row like any property.
            colNames.Add("MANDATEMASK");
            colNames.Add("ALFA_INSTID");

            // Copies the column list and prefixes every name with :NEW., so values line up with
            // columns. Entries 0 to 4 are then overwritten because those audit-only columns do not
            // exist on the table row.
            AlfaStrArray colFlds = new AlfaStrArray(colNames);
            colFlds.AddPrefix(":NEW.");
            colFlds[0] = "aTrigTime";
            colFlds[1] = "NULL";
            colFlds[2] = "aUserName";
            colFlds[3] = "NULL";
            colFlds[4] = "aTR";

            string TrigName;
            string TrigText;
            
            #region Trigger DataBase

            // Trigger names derive from the class Id: class 42 gets C42_AUTR1 for insert,
            // C42_AUTR2 for update and C42_AUTR3 for delete.
            TrigName = string.Format("C{0}_AUTR1", aClass.Id);
            
            // *********************************
            // Trigger Audit-Insert
            // *********************************
            TrigText = "CREATE OR REPLACE TRIGGER " + TrigName + " AFTER INSERT ON " + TableName + "\n";
            TrigText += "FOR EACH ROW\n";
            TrigText += "DECLARE\n";
            TrigText += "aTrigTime TIMESTAMP(9);\n";
            TrigText += "aUserName VARCHAR2(64);\n";
            TrigText += "aTr VARCHAR(33);\n";
            // The user and transaction come from the TORLAFEN_USER_AUDIT row for the current
            // session user; if there are several rows, the last one fetched wins.
            TrigText += "CURSOR aCur IS SELECT * FROM ALFA_USER_AUDIT WHERE ALFA_WSID = ALFA_INTEGRA.GetUser;\n";
            TrigText += "BEGIN\n";
            TrigText += "   aTrigTime := SYSTIMESTAMP();\n";
            TrigText += "   aUserName := NULL;\n";
            TrigText += "   FOR aRecord IN aCur LOOP\n";
            TrigText += "     aUserName := aRecord.ALFA_USER;\n";
            TrigText += "     aTr := aRecord.ALFA_TR;\n";
            TrigText += "   END LOOP;\n";
            // If no ALFA_USER_AUDIT row matched, the user falls back to ALFA_INTEGRA.GetUser,
            // while aTr stays NULL.
            TrigText += "   IF (aUserName IS NULL ) THEN aUserName := ALFA_INTEGRA.GetUser; END IF;\n";
            TrigText += "   INSERT INTO " + AuditTableName + " (" + colNames.ToCommaString();
            TrigText += ") VALUES(" + colFlds.ToCommaString() + ");\n";
            TrigText += "END;";

            // Each trigger runs as soon as its text is built. An exception here leaves any earlier
            // trigger in place and skips the update and delete triggers.
            db.ExecuteSql(TrigText);

            // *********************************
            // Update-Trigger - Audit
            // *********************************
            colFlds = new AlfaStrArray(colNames);
            colFlds.AddPrefix(":NEW.");
            // AUDIT_TIME1 of the new row gets the same aTrigTime that closes the previous row
            // below, so consecutive audit rows for one REFSTR meet without a gap.
            colFlds[0] = "aTrigTime";
            colFlds[1] = "NULL";
            colFlds[2] = "aUserName";
            colFlds[3] = "NULL";
            colFlds[4] = "aTR";
            TrigName = "C" + aClass.Id.ToString() + "_AUTR2";

            TrigText = "CREATE OR REPLACE TRIGGER " + TrigName + " AFTER UPDATE ON " + TableName + "\n";
            TrigText += "FOR EACH ROW\n";
            TrigText += "DECLARE\n";
            TrigText += "aTrigTime TIMESTAMP(9);\n";
            TrigText += "aUserName VARCHAR2(64);\n";
            TrigText += "aTr VARCHAR(33);\n";
            TrigText += "CURSOR aCur IS SELECT * FROM ALFA_USER_AUDIT WHERE ALFA_WSID = ALFA_INTEGRA.GetUser;\n";
            TrigText += "BEGIN\n";
            TrigText += "   aTrigTime := SYSTIMESTAMP();\n";
            TrigText += "   aUserName := NULL;\n";
            TrigText += "   FOR aRecord IN aCur LOOP\n";
            TrigText += "     aUserName := aRecord.ALFA_USER;\n";
            TrigText += "     aTr := aRecord.ALFA_TR;\n";
            TrigText += "   END LOOP;\n";
            TrigText += "   IF ( aUserName IS NULL ) THEN aUserName := ALFA_INTEGRA.GetUser; END IF;\n";
            // Closes the currently open audit row for this REFSTR by stamping its end time. This
            // must run before the insert below; otherwise the fresh row, whose AUDIT_TIME2 is
            // NULL, would match and be closed as well.
            TrigText += "   UPDATE " + AuditTableName + " SET " + AuditTableName + ".AUDIT_TIME2 = aTrigTime WHERE (" + AuditTableName + ".REFSTR = :NEW.REFSTR AND " + AuditTableName + ".AUDIT_TIME2 IS NULL);\n";
            TrigText += "   INSERT INTO " + AuditTableName + " (" + colNames.ToCommaString() + ") VALUES(" + colFlds.ToCommaString() + ");\n";
            // When a transaction value is known, closed rows written under that same transaction
            // for this REFSTR are removed. Two updates in one transaction therefore keep the row
            // closed from the earlier transaction plus only the newest open row.
            TrigText += "   IF ( aTR IS NOT NULL ) THEN\n";
            TrigText += "     DELETE FROM " + AuditTableName + " WHERE (AUDIT_TR = aTR AND AUDIT_TIME2 IS NOT NULL AND REFSTR = :NEW.REFSTR);\n";
            TrigText += "   END IF;\n";
            TrigText += "END;";

            db.ExecuteSql(TrigText);
            
            // ***********************
            // Delete-Trigger - Audit
            // ***********************
            colFlds = new AlfaStrArray(colNames);
            colFlds.AddPrefix(":OLD.");
            colFlds[0] = "aTrigTime";
            colFlds[1] = "NULL";
            colFlds[2] = "aUserName";
            colFlds[3] = "NULL";
            colFlds[4] = "aTR";
            TrigName = "C" + aClass.Id.ToString() + "_AUTR3";

            TrigText = "CREATE OR REPLACE TRIGGER " + TrigName + " AFTER DELETE ON " + TableName + "\n";
            TrigText += "FOR EACH ROW\n";
            TrigText += "DECLARE\n";
            TrigText += "aTrigTime TIMESTAMP(9);\n";
            TrigText += "aUserName VARCHAR2(64);\n";
            TrigText += "aTr VARCHAR(33);\n";
            TrigText += "CURSOR aCur IS SELECT * FROM ALFA_USER_AUDIT WHERE ALFA_WSID = ALFA_INTEGRA.GetUser;\n";
            TrigText += "BEGIN\n";
            TrigText += "   aTrigTime := SYSTIMESTAMP();\n";
            TrigText += "   aUserName := NULL;\n";
            TrigText += "   FOR aRecord IN aCur LOOP\n";
            TrigText += "     aUserName := aRecord.ALFA_USER;\n";
            TrigText += "     aTr := aRecord.ALFA_TR;\n";
            TrigText += "   END LOOP;\n";
            TrigText += "   IF (aUserName IS NULL ) THEN aUserName := ALFA_INTEGRA.GetUser; END IF;\n";
            // A delete adds no audit row. It only closes the open row for the REFSTR and records
            // who deleted it, so the object's history ends with a closed row carrying DELETE_USER.
            TrigText += "   UPDATE " + AuditTableName + " SET " + AuditTableName + ".AUDIT_TIME2 = aTrigTime, DELETE_USER = aUserName WHERE (" + AuditTableName + ".REFSTR = :OLD.REFSTR AND " + AuditTableName + ".AUDIT_TIME2 IS NULL);\n";
            TrigText += "END;";



            db.ExecuteSql(TrigText);
            #endregion
        }

        #endregion

        #region Relation Audit
        
        /// <summary>
        /// Creates an audit trigger for TorlafenRelation table.
        /// </summary>
        public override void CreateRelationAuditTrigger()
        {
            // Called before the two RELATIONS triggers are created, mirroring the class method.
            DeleteRelationAuditTrigger();

            string TableName = "RELATIONS";
            string AuditTableName = "RELATIONS_AU";
            string TrigName;
            string TrigText;
            
            // Relation audit rows have no transaction column, so these triggers read only the user
            // from TORLAFEN_USER_AUDIT.
            AlfaStrArray Cols = new AlfaStrArray() { "AUDIT_TIME1", "AUDIT_TIME2", "AUDIT_USER", "DELETE_USER", "FROMREF", "PROPERTY", "TOREF" };

            // The copy holds exactly seven values for the seven columns, so each index set below
            // must match its position in Cols.
            AlfaStrArray ColValues = new AlfaStrArray(Cols);
            ColValues[0] = "aTrigTime";
            ColValues[1] = "NULL";
            ColValues[2] = "aUserName";
            ColValues[3] = "NULL";
            // A relation row is identified by its FROMREF, PROPERTY and TOREF triple, copied here
            // from the inserted row.
            ColValues[4] = ":NEW.FROMREF";
            ColValues[5] = ":NEW.PROPERTY";
            ColValues[6] = ":NEW.TOREF";

            #region Trigger Database
            
            TrigName = "REL_AUTR1";
            
            // *********************************
            // Insert-Trigger
            // *********************************
            TrigText = "CREATE OR REPLACE TRIGGER " + TrigName + " AFTER INSERT ON " + TableName + "\n";
            TrigText += "FOR EACH ROW\n";
            TrigText += "DECLARE\n";
            TrigText += "aTrigTime TIMESTAMP(9);\n";
            TrigText += "aUserName VARCHAR2(64);\n";
            TrigText += "CURSOR aCur IS SELECT * FROM ALFA_USER_AUDIT WHERE ALFA_WSID = ALFA_INTEGRA.GetUser;\n";
            TrigText += "BEGIN\n";
            TrigText += "   aTrigTime := SYSTIMESTAMP();\n";
            TrigText += "   aUserName := NULL;\n";
            TrigText += "   FOR aRecord IN aCur LOOP\n";
            TrigText += "     aUserName := aRecord.ALFA_USER;\n";
            TrigText += "   END LOOP;\n";
            TrigText += "   IF (aUserName IS NULL ) THEN aUserName := ALFA_INTEGRA.GetUser; END IF;\n";
            // Writes the open audit row for the new relation, with AUDIT_TIME2 and DELETE_USER
            // NULL until the delete trigger fills them.
            TrigText += "   INSERT INTO " + AuditTableName + " (" + Cols.ToCommaString() + ") VALUES(" + ColValues.ToCommaString() + ");\n";
            TrigText += "END;";
            
            db.ExecuteSql(TrigText);

            // *********************************
            // Delete-Trigger
            // *********************************
            TrigName = "REL_AUTR2";

            // RELATIONS gets no update trigger, so only insert and delete of a relation are
            // recorded.
            TrigText = "CREATE OR REPLACE TRIGGER " + TrigName + " AFTER DELETE ON " + TableName + "\n";
            TrigText += "FOR EACH ROW\n";
            TrigText += "DECLARE\n";
            TrigText += "aTrigTime TIMESTAMP(9);\n";
            TrigText += "aUserName VARCHAR2(64);\n";
            TrigText += "CURSOR aCur IS SELECT * FROM ALFA_USER_AUDIT WHERE ALFA_WSID = ALFA_INTEGRA.GetUser;\n";
            TrigText += "BEGIN\n";
            TrigText += "  aTrigTime := SYSTIMESTAMP();\n";
            TrigText += "  aUserName := NULL;\n";
            TrigText += "  FOR aRecord IN aCur LOOP\n";
            TrigText += "     aUserName := aRecord.ALFA_USER;\n";
            TrigText += "  END LOOP;\n";
            TrigText += "  IF (aUserName IS NULL ) THEN aUserName := ALFA_INTEGRA.GetUser; END IF;\n";
            TrigText += "  UPDATE " + AuditTableName + " SET " + AuditTableName + ".AUDIT_TIME2 = aTrigTime, DELETE_USER = aUserName\n";
            // Matches the open audit row by the full triple, because RELATIONS rows have no single
            // reference column. Rows already closed keep their earlier end time.
            TrigText += "  WHERE (" + AuditTableName + ".FROMREF = :OLD.FROMREF AND " + AuditTableName + ".PROPERTY = :OLD.PROPERTY AND " + AuditTableName + ".TOREF = :OLD.TOREF AND " + AuditTableName + ".AUDIT_TIME2 IS NULL);\n";
            TrigText += "END;";

            // If this statement throws, REL_AUTR1 already exists and inserts are audited, but
            // deletes of relations are not.
            db.ExecuteSql(TrigText);         
            #endregion 
        }

        #endregion
    }
}
