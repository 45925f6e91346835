/*
 * Manages the audit tables that mirror each audited class table and the shared RELATIONS_AU table.
 * It builds and rebuilds their schema, indexes and triggers, seeds them from current data,
 * archives and restores their rows through binary streams, builds object history views, and
 * removes repeated audit rows. Instance methods work through the AlfaDatabase in db, while the
 * static query helpers take an AlfaModelSource instead. The audit column layout is fixed by
 * CreateClassAuditTable: seven system columns, then the columns for each auditable property, then
 * MANDATEMASK and ALFA_INSTID. InitClassAuditTable, RebuildClassAuditTable and SqueezeAuditTable
 * depend on that order, and the archive methods write each section as a name, an Int32 count and
 * the records, which RestoreAudit reads back in the same order.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Abstract base class. CreateClassAuditTrigger and CreateRelationAuditTrigger always throw
    /// here, so a driver-specific subclass must override them before RebuildClassAuditTable can
    /// complete.
    /// </summary>
    public abstract class DBAuditManager
    {
        /// <summary>
        /// Set once in the constructor and shared by every instance method; the DB property exposes
        /// it read-only.
        /// </summary>
        protected AlfaDatabase db;

        public DBAuditManager(AlfaDatabase aDB)
        {
            db = aDB;
        }

        public AlfaDatabase DB
        {
            get { return this.db; }
        }
        /// <summary>
        /// This is the suffix text for audit table names. ArchiveAudit and RestoreAudit append the
        /// same literal to DBTableName themselves instead of reading this property.
        /// </summary>
        public static string AuditTableSuffix
        {
            get { return "_AU";}
        }
        /// <summary>
        /// Turns every audit trigger on or off, as given by bFlag, inside one transaction. It first
        /// handles the two triggers on RELATIONS, then C{Id}_AUTR1 to C{Id}_AUTR3 on each class
        /// that has a table and auditing. For example, a class with Id 12 toggles C12_AUTR1,
        /// C12_AUTR2 and C12_AUTR3 on its DBTableName. Each toggle has its own try/catch, so a
        /// missing or failing trigger is only logged and the rest still run.
        /// </summary>
        public virtual void EnableAllAuditTriggers(bool bFlag)
        {
            db.StartTransaction();
            try
            {
                db.EnableTrigger("RELATIONS", "REL_AUTR1", bFlag);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            try
            {
                db.EnableTrigger("RELATIONS", "REL_AUTR2", bFlag);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }

            for (int i = 0; i < db.ModelSource.Classes.Count; i++)
            {
                AlfaClass aClass = db.ModelSource.Classes[i];
                if (aClass.HasTable && aClass.Audit)
                {
                    try
                    {
                        db.EnableTrigger(aClass.DBTableName, "C" + aClass.Id + "_AUTR1", bFlag);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                    try
                    {
                        db.EnableTrigger(aClass.DBTableName, "C" + aClass.Id + "_AUTR2", bFlag);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                    try
                    {
                        db.EnableTrigger(aClass.DBTableName, "C" + aClass.Id + "_AUTR3", bFlag);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                }
            }

            // This line is reached even when individual toggles fail, because each of those
            // failures is caught and logged above.
            db.EndTransaction();
        }

        /// <summary>
        /// Deletes class audit triggers
        /// </summary>
        public virtual void DeleteClassAuditTrigger(AlfaClass aClass)
        {
            string aTable = aClass.DBTableName;

            // Trigger names follow the same C{Id}_AUTR{n} pattern that EnableAllAuditTriggers
            // uses. Each of the three drops is tried on its own, so one missing trigger does not
            // stop the others.
            string aTrigger = "C" + aClass.Id.ToString() + "_AUTR1";
            try
            {
                db.DeleteTrigger(aTrigger);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }

            aTrigger = "C" + aClass.Id.ToString() + "_AUTR2";
            try
            {
                db.DeleteTrigger(aTrigger);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }

            aTrigger = "C" + aClass.Id.ToString() + "_AUTR3";
            try
            {
                db.DeleteTrigger(aTrigger);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Udaljuje audit tabelu vezanu za datu klasu
        /// </summary>
        public virtual void DeleteClassAuditTable(AlfaClass aClass)
        {
            string aTable = aClass.AuditTableName;
            // Only the audit table is removed; the class's audit triggers are left alone, and
            // DeleteClassAuditTrigger removes those.
            db.DeleteTableIfExists(aTable);
        }

        /// <summary>
        /// Creates class audit table
        /// </summary>
        public virtual void CreateClassAuditTable(AlfaClass aClass, string auditTableName, AlfaIntArray aCultures, int adbVersion=99999999)
        {
            // Any existing table of that name and the class's audit indexes are dropped first, so
            // each call builds an empty table from scratch and earlier rows in auditTableName are
            // lost.
            db.DeleteTableIfExists(auditTableName);
            DropAuditIndexes(aClass);

            string sql = "CREATE TABLE " + auditTableName + " (";
            // These are the fixed system columns. AUDIT_TR is immediately followed by REFSTR and
            // INSTGUID, and SqueezeAuditTable reads the column after AUDIT_TR and compares values
            // from INSTGUID onward.
            sql += "AUDIT_TIME1 " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ",";
            sql += "AUDIT_TIME2 " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ",";
            sql += "AUDIT_USER " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ",";
            sql += "DELETE_USER " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ",";
            sql += "AUDIT_TR " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true) + ",";
            sql += "REFSTR " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 20, true) + ",";
            sql += "INSTGUID " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true) + ",";

            AlfaPropertyArray props = aClass.GlobalProperties;
            for (int i = 0; i < props.Count; i++)
            {
                AlfaProperty prop = props[i];
                // Only auditable properties get columns. StringArray properties are left out when
                // adbVersion falls in either range tested below; with the default of 99999999
                // neither range matches, so they are included.
                if (prop.Auditable)
                {
                    //NOTE: od 10.6.0.0 do 10.6.0.7 ovo je izbrisano a onda je opet vraaceno od 10.6.0.7 naovamo, to ne bi trebao da bude problem 
                    //nikada se ne stvara audit tabela na staron nain, kreiranje se vri samo kroz rebuild audit tabele 
                    //a to se do 10.6.0.7 nije desavalo u metodu GenerateDatabase, a za one verzije je tada poeo da se pravi 
                    //audit trigger, a do 10.6.0.7 trigger nije uzimao u obzir RECVISITS i zato je prirodniji zakljuak da se u 
                    //audit tabelu nije kreiralo to polje ili se kreiralo ali je za potrebe triggera zanemareno - 05.04.2016
                    if (prop.Type == AlfaValueType.StringArray && ((adbVersion >= 10060000 && adbVersion < 10060007) || adbVersion < 10050003))
                        continue;
                    // Briefcase strings with reference support and shadow references get no audit
                    // column. RebuildClassAuditTable skips the same two cases when it copies data.
                    if (prop.Type == AlfaValueType.BriefcasesString && prop.HasRefSupport)
                        continue;
                    if (prop.Type == AlfaValueType.Reference && prop.IsShadow)
                        continue;

                    // prop.Size only sets the width of a String column, which gets one extra
                    // character: a Size of 50 yields a UnicodeString of 51.
                    int size = prop.Size;
                    string fieldName = aClass.DBFieldName(prop);
                    string fieldTypeName = "";

                    // Each value type maps to a nullable column. fieldTypeName is reused below for
                    // the per-culture and rich-text columns, and only the cases that assign it
                    // give those extra columns a type name.
                    switch (prop.Type)
                    {
                        case AlfaValueType.Integer:
                            sql += fieldName + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";
                            break;

                        case AlfaValueType.Real:
                            sql += fieldName + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true) + ",";
                            break;

                        case AlfaValueType.String:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, size + 1, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        // Picture values get a 33-character string column, the same width as
                        // AUDIT_TR and INSTGUID.
                        case AlfaValueType.Picture:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        // Reference columns are 20 characters wide, the same as REFSTR.
                        case AlfaValueType.Reference:
                            sql += fieldName + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 20, true) + ",";
                            break;

                        case AlfaValueType.Date:
                        case AlfaValueType.TimeSpan:
                        case AlfaValueType.DateTime:
                            sql += fieldName + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ",";
                            break;
                        
                        case AlfaValueType.Boolean:
                            sql += fieldName + " " + db.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true) + ",";
                            break;

                        case AlfaValueType.Text:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        case AlfaValueType.TextFormattedOriginal:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        // String arrays get a fixed 513-character Unicode column whatever
                        // prop.Size is.
                        case AlfaValueType.StringArray:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 513, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        case AlfaValueType.BriefcasesString:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        case AlfaValueType.ShortDate:
                        case AlfaValueType.Time:
                        case AlfaValueType.MonthYear:
                        case AlfaValueType.DayMonth:
                        case AlfaValueType.Enum:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;

                        // Any value type not listed above falls back to a blob column.
                        default:
                            fieldTypeName = db.GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true);
                            sql += fieldName + " " + fieldTypeName + ",";
                            break;
                    }

                    // Translatable properties get one extra column per culture, named
                    // field_cultureId. For field NAME with cultures 1033 and 1031, this adds
                    // NAME_1033 and NAME_1031 with the same type.
                    if (aClass.EnableInstanceTranslation && prop.IsTranslatable)
                        for (int j = 0; j < aCultures.Count; j++)
                        {
                            string instTransFieldName = fieldName + "_" + aCultures[j].ToString();
                            sql += instTransFieldName + " " + fieldTypeName + ",";
                        }

                    if (aClass.GetEffectiveHasRichText(prop))
                    {
                        // Rich-text columns are named relative to a base culture. That is the
                        // default culture's BaseCulture, or the first culture's BaseCulture when
                        // the default is the invariant culture and other cultures exist.
                        // InitClassAuditTable and RebuildClassAuditTable pick the base culture the
                        // same way, so their column names match these.
                        var bCultureId = db.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                        if (bCultureId == CultureInfo.InvariantCulture.LCID && db.ModelSource.MultiCultureManager.MMCultures?.Count > 0)
                            bCultureId = db.ModelSource.MultiCultureManager.MMCultures[0].BaseCulture;
                        sql += String.Join(string.Empty, DBSchemeManager.GetRichTextFieldNames(fieldName, aCultures,
                            aClass.EnableInstanceTranslation && prop.IsTranslatable, bCultureId).Select(fieldName => fieldName + " " + fieldTypeName + ","));
                    }
                }

            }
            // MANDATEMASK and TORLAFEN_INSTID go last. The squeeze logic compares every column
            // after AUDIT_TR, REFSTR and INSTGUID, so these two take part in that comparison.
            sql += "MANDATEMASK " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";
            // The last column has no trailing comma, so the statement closes right after it.
            sql += "ALFA_INSTID " + db.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true);
            sql += ")";

            db.ExecuteSql(sql);
        }

        /// <summary>
        /// Seeds an empty audit table with a snapshot of the class table, then seeds RELATIONS_AU
        /// with a snapshot of RELATIONS, stamping all copied rows with one time. It returns false
        /// without copying when the count query yields nothing or the audit table already has rows,
        /// and returns true once the class copy has run. If the copy throws, the transaction is
        /// ended with false and the exception propagates, so the relations step is not reached.
        /// </summary>
        public bool InitClassAuditTable(AlfaClass aClass, AlfaIntArray aCultures)
        {
            // The table and its indexes are created only when the table is missing; an existing
            // table is kept and checked for rows below.
            if (!DB.IsTableInDatabase(aClass.AuditTableName))
            {
                DB.AuditManager.CreateClassAuditTable(aClass, aClass.AuditTableName, aCultures);
                DB.AuditManager.CreateAuditIndexes(aClass);
            }

            //da li je vec inicijalizovana?
            DateTime oldest = DateTime.Now;
            string sql2 = String.Format("SELECT COUNT(REFSTR) A_COUNT FROM {0}", aClass.AuditTableName);
            AlfaDataSet ds = db.ModelSource.GetDataSetSql(sql2);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return false;
            }

            // Any existing audit row means the table was already seeded, and returning here keeps
            // the copy from running twice.
            if (ds.GetInt(0, "A_COUNT") != 0)
            {
                return false;
            }




            db.StartTransaction();
            bool bFlag = false;
            try
            {
                //2.Generisi sql
                string sql;
                string sTable;
                string sAuditTable;

                sTable = aClass.DBTableName;
                sAuditTable = aClass.AuditTableName;

                string source = sTable;
                string dest = sAuditTable;

                // One column list serves both sides of INSERT ... SELECT, so every name must exist
                // in both the class table and the audit table. The order is REFSTR, INSTGUID, each
                // auditable property's column with its culture and rich-text columns, then
                // MANDATEMASK and ALFA_INSTID.
                AlfaStrArray ao3 = new AlfaStrArray();
                ao3.Add("REFSTR");
                ao3.Add("INSTGUID");

                AlfaPropertyArray props = aClass.GlobalProperties;
                for (int i = 0; i < props.Count; i++)
                {
                    AlfaProperty prop = props[i];
                    if (prop.Auditable)
                    {
                        string fName = aClass.DBFieldName(prop);

                        ao3.Add(fName);

                        if (aClass.EnableInstanceTranslation && prop.IsTranslatable)
                            for (int j = 0; j < aCultures.Count; j++)
                            {
                                string fNameCult = fName + "_" + aCultures[j];
                                ao3.Add(fNameCult);
                            }

                        if (aClass.GetEffectiveHasRichText(prop))
                        {
                            var bCultureId = db.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                            if (bCultureId == CultureInfo.InvariantCulture.LCID && db.ModelSource.MultiCultureManager.MMCultures?.Count > 0)
                                bCultureId = db.ModelSource.MultiCultureManager.MMCultures[0].BaseCulture;
                            ao3.AddRange(DBSchemeManager.GetRichTextFieldNames(fName, aCultures, aClass.EnableInstanceTranslation && prop.IsTranslatable, bCultureId));
                        }
                    }
                }
                ao3.Add("MANDATEMASK");
                ao3.Add("ALFA_INSTID");

                StringBuilder sqlSB = new StringBuilder();
                // For a class with one auditable field NAME, this produces INSERT INTO the audit
                // table with the comma-joined list REFSTR, INSTGUID, NAME, MANDATEMASK,
                // ALFA_INSTID, and SELECTs that same list FROM the class table.
                sqlSB.AppendLine("INSERT INTO " + dest);
                sqlSB.AppendLine("(" + ao3.ToCommaString() + ")");
                sqlSB.AppendLine("SELECT " + ao3.ToCommaString());
                sqlSB.AppendLine("FROM " + source);
                sql = sqlSB.ToString();

                //3.Izvrsi sql
                db.ExecuteSql(sql);

                //4.Postavljamo da je svakon LastUpdateDate objekta na globalno LastUpdateDate Time
                sql = "UPDATE " + sAuditTable + " SET AUDIT_TIME1 = " + AlfaSql.GetDateTimeSql(oldest, db.DriverType) + ", AUDIT_USER = 'BRIRITOR'";
                // All copied rows get the snapshot time and a fixed AUDIT_USER value. AUDIT_TIME2
                // stays null, which GetObjectsLastUpdate reads as the current version of each
                // object.
                db.ExecuteSql(sql);

                // This flag is set only after both statements succeed, and it is passed to
                // EndTransaction in the finally block.
                bFlag = true;
            }
            finally
            {
                db.EndTransaction(bFlag);
            }

            //relations audit 
            if (!this.DB.IsTableInDatabase("RELATIONS_AU"))
            {
                // The relations audit table is created with its index when missing, then seeded
                // only when its count is zero. Unlike the class check, a null or empty count
                // result skips the seeding instead of returning.
                this.DB.AuditManager.CreateRelationAuditTable(bCreateIndex: true);
            }

            //da li je vec inicijalizovana?
            string sql1 = "SELECT COUNT(FROMREF) A_COUNT FROM RELATIONS_AU";
            AlfaDataSet ds1 = this.DB.ModelSource.GetDataSetSql(sql1);
            if (!AlfaDataSet.IsNullOrEmpty(ds1) && ds1.GetInt(0, "A_COUNT") == 0)
            {
                this.DB.StartTransactionInternal();
                bool ok = false;
                try
                {
                    // Only the relation keys are copied. AUDIT_TIME1 and AUDIT_USER are filled by
                    // the following UPDATE, while DELETE_USER and AUDIT_TIME2 stay null.
                    string sql = @"INSERT INTO RELATIONS_AU (FROMREF,PROPERTY,TOREF) (SELECT FROMREF,PROPERTY,TOREF FROM RELATIONS)";
                    this.DB.ExecuteSql(sql);

                    this.DB.ExecuteSql("UPDATE RELATIONS_AU SET AUDIT_TIME1 = " + AlfaSql.GetDateTimeSql(oldest, this.DB.DriverType) + ", AUDIT_USER = 'BRIRITOR'");
                    ok = true;
                }
                finally
                {
                    this.DB.EndTransactionInternal(ok);
                }
            }
            // The return value reflects only the class-table copy; the relations seeding does not
            // change it.
            return bFlag;
        }

        /// <summary>
        /// System indexes are created first, then the custom ones; DropAuditIndexes pairs the two
        /// drops the same way.
        /// </summary>
        public void CreateAuditIndexes(AlfaClass aClass)
        {
            CreateAuditSysIndexes(aClass);
            CreateAuditCustomIndexes(aClass);
        }

        public void DropAuditIndexes(AlfaClass aClass)
        {
            DropAuditSysIndexes(aClass);
            DropAuditCustomIndexes(aClass);
        }

        public void CreateAuditSysIndexes(AlfaClass aClass)
        {
            // Creation is delegated to the database object, which builds the driver-specific
            // statements.
            DB.CreateAuditSysIndexes(aClass);
        }

        /// <summary>
        /// Returns the three fixed keys that every audit table gets, named from the class Id. For
        /// Id 42 they are AU_42_KEY on AUDIT_TR,REFSTR, AU_42_KEY1 on AUDIT_TIME2, REFSTR, and
        /// AU_42_KEY2 on ALFA_INSTID. DropAuditSysIndexes drops indexes with these same names.
        /// </summary>
        public static AlfaAuditKeyArray GetSystemIndexes(AlfaClass aClass)
        {
            AlfaAuditKeyArray keys = new AlfaAuditKeyArray();
            AlfaAuditKey k0 = new AlfaAuditKey();
            k0.IsSystem = true;
            k0.Name = "AU_" + aClass.Id.ToString() + "_KEY";
            k0.Properties = "AUDIT_TR,REFSTR";
            k0.TechName = k0.Name;
            keys.Add(k0);

            AlfaAuditKey k1 = new AlfaAuditKey();
            k1.IsSystem = true;
            k1.Name = "AU_" + aClass.Id.ToString() + "_KEY1";
            k1.Properties = "AUDIT_TIME2, REFSTR";
            k1.TechName = k1.Name;
            keys.Add(k1);

            AlfaAuditKey k3 = new AlfaAuditKey();
            k3.IsSystem = true;
            k3.Name = "AU_" + aClass.Id.ToString() + "_KEY2";
            k3.Properties = "ALFA_INSTID";
            k3.TechName = k3.Name;
            keys.Add(k3);

            return keys;
        }

        /// <summary>
        /// Returns the same three system keys as GetSystemIndexes, followed by the class's own
        /// AuditKeys in their stored order.
        /// </summary>
        public static AlfaAuditKeyArray GetAllIndexes(AlfaClass aClass)
        {
            AlfaAuditKeyArray list = new AlfaAuditKeyArray();
            AlfaAuditKey k0 = new AlfaAuditKey();
            k0.IsSystem = true;
            k0.Name = "AU_" + aClass.Id.ToString() + "_KEY";
            k0.Properties = "AUDIT_TR,REFSTR";
            k0.TechName = k0.Name;
            list.Add(k0);

            AlfaAuditKey k1 = new AlfaAuditKey();
            k1.IsSystem = true;
            k1.Name = "AU_" + aClass.Id.ToString() + "_KEY1";
            k1.Properties = "AUDIT_TIME2, REFSTR";
            k1.TechName = k1.Name;
            list.Add(k1);

            AlfaAuditKey k3 = new AlfaAuditKey();
            k3.IsSystem = true;
            k3.Name = "AU_" + aClass.Id.ToString() + "_KEY2";
            k3.Properties = "ALFA_INSTID";
            k3.TechName = k3.Name;
            list.Add(k3);

            foreach (AlfaAuditKey key in aClass.AuditKeys)
            {
                list.Add(key);
            }

            return list;
        }

        /// <summary>
        /// Deletes system audit indexes
        /// </summary>
        public virtual void DropAuditSysIndexes(AlfaClass aClass)
        {
            //1.System indexi se brisu samo ako imaju specificno ime
            if (this.db.DriverType == AlfaDbDriverType.Oracle)
            {
                // The Oracle branch runs an anonymous PL/SQL block that drops the index only if
                // USER_INDEXES lists it. {0} becomes the Id plus a suffix, so Id 42 with _KEY1
                // checks for and drops AU_42_KEY1.
                string drop_sql = "DECLARE COUNT_INDEXES INTEGER; BEGIN SELECT COUNT(*) INTO COUNT_INDEXES FROM USER_INDEXES WHERE INDEX_NAME = 'AU_{0}'; IF COUNT_INDEXES > 0 THEN EXECUTE IMMEDIATE 'DROP INDEX AU_{0}'; END IF; END;";
                var drop_sql_i = string.Format(drop_sql, aClass.Id + "_KEY");
                // Each of the three drops is tried on its own, so a failure is logged and the next
                // name is still attempted.
                try
                {
                    this.db.ExecuteSql(drop_sql_i);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                drop_sql_i = string.Format(drop_sql, aClass.Id + "_KEY1");
                try
                {
                    this.db.ExecuteSql(drop_sql_i);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                drop_sql_i = string.Format(drop_sql, aClass.Id + "_KEY2");
                try
                {
                    this.db.ExecuteSql(drop_sql_i);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            else
            {
                // Other drivers use a T-SQL form that looks up the name in sys.indexes for the
                // audit table and drops it as table.index. Here {0} is the audit table name and
                // {1} is the suffixed Id.
                string drop_sql = "IF EXISTS(SELECT * FROM sys.indexes WHERE name= 'AU_{1}'  AND object_id = OBJECT_ID('{0}') ) DROP INDEX {0}.AU_{1}";
                var drop_sql_i = string.Format(drop_sql, aClass.AuditTableName, aClass.Id + "_KEY");
                try
                {
                    this.db.ExecuteSql(drop_sql_i);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                drop_sql_i = string.Format(drop_sql, aClass.AuditTableName, aClass.Id + "_KEY1");
                try
                {
                    this.db.ExecuteSql(drop_sql_i);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
                drop_sql_i = string.Format(drop_sql, aClass.AuditTableName, aClass.Id + "_KEY2");
                try
                {
                    this.db.ExecuteSql(drop_sql_i);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Creates class custom audit index
        /// </summary>
        public void CreateAuditCustomIndexes(AlfaClass aClass)
        {
            // Tries every custom key in order. IsActivated is cleared first and set again only
            // when CREATE INDEX succeeds. A failed statement leaves the database error in
            // SysComments, and a key rejected by IsValidKey stays inactive with no comment.
            for (int i = 0; i < aClass.AuditKeys.Count; i++)
            {
                var key = aClass.AuditKeys[i];
                key.IsActivated = false;
                // IsValidKey may rewrite key.Properties, dropping unknown columns, before the
                // statement below uses it.
                if (IsValidKey(aClass, key))
                {
                    // TechName becomes the index name and Properties the column list; both are put
                    // into the statement as they stand.
                    string keyName = key.TechName;
                    //kreira audit indeks
                    var create_sql = $"CREATE INDEX {keyName} ON {aClass.AuditTableName} ({key.Properties})";
                    try
                    {
                        db.ExecuteSql(create_sql);
                        key.IsActivated = true;
                    }
                    catch (Exception ex)
                    {
                        key.IsActivated = false;
                        key.SysComments = ex.Message;
                    }
                }
            }
        }

        /// <summary>                                                               
        /// Deletes class custom audit indexes
        /// </summary>
        public virtual void DropAuditCustomIndexes(AlfaClass aClass)
        {
            // Drops every index the database reports for the audit table. Oracle takes the bare
            // index name, while other drivers need table.index, and each drop failure is only
            // logged.
            AlfaStrArray indexes = db.GetClassAuditIndexes(aClass.AuditTableName);
            for (int i = 0; i < indexes.Count; i++)
            {
                if (db.DriverType == AlfaDbDriverType.Oracle)
                {
                    string drop_sql = "DROP INDEX " + indexes[i];
                    try
                    {
                        db.ExecuteSql(drop_sql);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    string drop_sql = "DROP INDEX " + aClass.AuditTableName + "." + indexes[i];
                    try
                    {
                        db.ExecuteSql(drop_sql);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    }
                }
            }
        }

        /// <summary>
        /// Provera validnosti kljuca
        /// </summary>
        public bool IsValidKey(AlfaClass aClass, AlfaAuditKey aKey)
        {

            // Splits the key's comma-separated field list; an empty list makes the key invalid
            // before any other check.
            AlfaStrArray arFields = new AlfaStrArray(aKey.Properties.Trim(), ',');
            if (arFields.Count == 0)
            {
                return false;
            }
            
            // INSTGUID, MANDATEMASK and TORLAFEN_INSTID are not in this list, so a key naming them
            // is stripped of those fields.
            AlfaStrArray sysprops = new AlfaStrArray("REFSTR,AUDIT_TIME1,AUDIT_TIME2,AUDIT_USER,DELETE_USER,AUDIT_TR", ',');
            //narednom petljom se provera da li je samo jedna prop nevalidna, ako je sve ostale su obrisane i za te prop mozda nece biti validni klucevi tj. bice nula
            for (int i = arFields.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so that RemoveAt does not shift entries still to be
                // checked. A field is kept when it is one of the listed system columns or a
                // property tech name of the class. For example, REFSTR,XYZ,AUDIT_TIME1 with no
                // property XYZ becomes REFSTR,AUDIT_TIME1.
                if (!sysprops.Contains(arFields[i]) &&
                    aClass.GetPropertyByTechName(arFields[i]) == null)
                {
                    arFields.RemoveAt(i);
                }
            }

            // The filtered list is written back into the key, so this check also changes the
            // caller's key. The key is valid only if at least one field survived.
            aKey.Properties = arFields.ToCommaString();
            if (arFields.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rekonstruise class audit shemu
        /// </summary>
        public void RebuildClassAuditTable(AlfaClass oldClass, AlfaClass newClass, AlfaIntArray oldCultures, AlfaIntArray newCultures)
        {
            // Rebuilds the audit table for a changed class definition while keeping its rows. Old
            // indexes are dropped, a temp table is built to the new layout and matching columns
            // are copied into it. The old table is then dropped, the temp table renamed, and
            // trigger and indexes recreated on the result.
            DropAuditIndexes(oldClass);

            string oldSTable = oldClass.AuditTableName;
            string newSTable = newClass.AuditTempTableName;

            // With no old audit table there is nothing to migrate, so the table, trigger and
            // indexes are built directly under the final name.
            if (!DB.IsTableInDatabase(oldSTable))
            {
                CreateClassAuditTable(newClass, newClass.AuditTableName, newCultures);
                CreateClassAuditTrigger(newClass, newCultures);
                CreateAuditIndexes(newClass);
                return;
            }

            //2.Generisanje temp tabele
            CreateClassAuditTable(newClass, newSTable, newCultures);

            //3.Definisi sql parametre za prebacivanje podataka
            AlfaStrArray selColArr = new AlfaStrArray("AUDIT_TIME1,AUDIT_TIME2,AUDIT_USER,DELETE_USER,AUDIT_TR,REFSTR,INSTGUID");
            // Both lists start with the seven system columns. Every later Add pairs a source
            // expression in selColArr with its target column in inColArr at the same position, and
            // the INSERT ... SELECT relies on that pairing.
            AlfaStrArray inColArr = new AlfaStrArray(selColArr);
            AlfaPropertyArray props = newClass.GlobalProperties;
            for (int i = 0; i < props.Count; i++)
            {
                var nProp = props[i];

                if (!nProp.Auditable)
                    continue;

                // The old property is matched by name first and by Guid second, so a renamed
                // property still carries its data. A property with no match, or one that was not
                // auditable before, is left out of the copy.
                var oProp = oldClass.GetProperty(nProp.Name);
                if (oProp == null)
                    oProp = oldClass.GetPropertyByGuid(nProp.Guid);

                if (oProp == null)
                    continue;

                if (!oProp.Auditable)
                    continue;

                string nFieldName = newClass.DBFieldName(nProp);
                string oFieldName = oldClass.DBFieldName(oProp);

                // Reference properties whose targets are not compatible are not copied.
                if (oProp.IsReference() && nProp.IsReference() && !nProp.IsRefPropertyCompatible(oProp))
                    continue;

                //17.10.2014 - shadow nikada nije ulazio u ovo (razmotriti da li generisati false a ne zadaj sepe, ali to je simatrika u svim metodima za SQZ)
                if (oProp.Type == AlfaValueType.Reference && oProp.IsShadow)
                    continue;


                if (oProp.Type == AlfaValueType.BriefcasesString && oProp.HasRefSupport)
                    continue;


                // ConvertField returns the SELECT expression for the old column; an empty result
                // skips this property and all its culture and rich-text columns.
                oFieldName = db.ConvertField(newClass, nProp, oldClass, oProp);
                if (oFieldName != "")
                {
                    // For string arrays, a probe query on the old column decides whether it can be
                    // read. If the probe throws, the column is selected as NULL AS name, so the
                    // new column starts empty instead of failing the whole INSERT.
                    if (oProp.Type == AlfaValueType.StringArray)
                    {
                        bool bIsValid = false;
                        try
                        {
                            //vrsimo upit samo ako je uspesan ide dalje
                            var checkSql = String.Format(" SELECT COUNT(1) FROM {0} WHERE {1} IS NULL ", oldSTable, oFieldName);
                            db.ExecuteSql(checkSql);
                            bIsValid = true;
                        }
                        catch
                        {
                            bIsValid = false;
                        }

                        if (!bIsValid)
                        {
                            oFieldName = " NULL AS " + oFieldName;
                        }
                    }

                    selColArr.Add(oFieldName);
                    inColArr.Add(nFieldName);

                    //dodato 13.08.2018
                    if (newClass.EnableInstanceTranslation && oldClass.EnableInstanceTranslation && nProp.IsTranslatable && oProp.DataTranslation != AlfaProperty.DataTranslatableOption.None)
                    {
                        // Culture columns are copied only when both class versions use instance
                        // translation and the culture exists in both lists. With old cultures 1033
                        // and 1031 and new cultures 1033 and 1036, only field_1033 is copied.
                        for (int j = 0; j < newCultures.Count; j++)
                        {
                            int culId = newCultures[j];

                            if (oldCultures.IndexOf(culId) == -1)
                                continue;

                            oFieldName = db.ConvertField(newClass, nProp, oldClass, oProp, culId);
                            selColArr.Add(oFieldName);
                            inColArr.Add(nFieldName + "_" + culId.ToString());
                        }
                    }

                    if (newClass.GetEffectiveHasRichText(nProp) && oldClass.GetEffectiveHasRichText(oProp))
                    {
                        // The base culture is chosen as in CreateClassAuditTable, so the target
                        // rich-text column names match the ones that method created.
                        var bCultureId = db.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;
                        if (bCultureId == CultureInfo.InvariantCulture.LCID && db.ModelSource.MultiCultureManager.MMCultures?.Count > 0)
                            bCultureId = db.ModelSource.MultiCultureManager.MMCultures[0].BaseCulture;

                        foreach (var culId in DBSchemeManager.GetRichTextCultureIds(newCultures, oldClass.EnableInstanceTranslation && newClass.EnableInstanceTranslation
                                                                            && nProp.IsTranslatable && oProp.DataTranslation != AlfaProperty.DataTranslatableOption.None, bCultureId))
                        {
                            // A rich-text culture column is copied when it is the base culture, or
                            // when it exists in both the old and the new culture lists.
                            if (bCultureId == culId || (oldCultures.IndexOf(culId) != -1 && newCultures.IndexOf(culId) != -1))
                            {
                                oFieldName = db.ConvertField(newClass, nProp, oldClass, oProp, culId, bRichTextField: true);
                                selColArr.Add(oFieldName);
                                inColArr.Add(nFieldName + AlfaTranslationManager.GetDBColNameRTSufix(bCultureId, culId));
                            }
                        }
                    }

                }
            }
            // The trailing system columns are copied as they are, which keeps the ALFA_INSTID
            // values that SqueezeAuditTable groups by.
            selColArr.Add("MANDATEMASK");
            inColArr.Add("MANDATEMASK");
            selColArr.Add("ALFA_INSTID");
            inColArr.Add("ALFA_INSTID");

            string sql;

            // All rows are copied in one statement using T-SQL table hints (TABLOCK, MAXDOP 1).
            sql = "INSERT INTO " + newSTable + " WITH (TABLOCK) (" + inColArr.ToCommaString() + ") SELECT " + selColArr.ToCommaString() + " FROM " + oldSTable + " WITH (TABLOCK) OPTION (MAXDOP 1)";
            db.ExecuteSql(sql);

            // The old table is dropped only after the copy has run; the temp table then takes the
            // final name.
            db.DeleteTableIfExists(oldSTable);
            db.RenameTable(newSTable, newClass.AuditTableName);

            // Trigger and indexes are recreated on the renamed table; the indexes were dropped at
            // the start of the method.
            CreateClassAuditTrigger(newClass, newCultures);
            CreateAuditIndexes(newClass);
        }

        /// <summary>
        /// Generisanje tabele u koju ce se stavljati audit informacije za relacije
        /// </summary>
        public virtual void CreateRelationAuditTable(bool bCreateIndex)
        {
            string stable = "RELATIONS_AU";

            // Any existing RELATIONS_AU is dropped along with its rows. The new table holds the
            // four audit columns plus the FROMREF, PROPERTY, TOREF key of a relation.
            db.DeleteTableIfExists(stable);
            string sql = "CREATE TABLE " + stable + " (";
            sql += "AUDIT_TIME1 " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ",";
            sql += "AUDIT_TIME2 " + db.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ",";
            sql += "AUDIT_USER " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ",";
            sql += "DELETE_USER " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 64, true) + ",";

            sql += "FROMREF " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 20, true) + ",";
            sql += "PROPERTY " + db.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 64, true) + ",";
            sql += "TOREF " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 20, true);

            sql += ")";

            db.ExecuteSql(sql);

            // Index creation is optional, so callers can add it later through
            // CreateRelationAuditTableIndex.
            if (bCreateIndex)
            {
                CreateRelationAuditTableIndex();
            }
        }

        /// <summary>
        /// Generise indeks za audit tabelu za relacije
        /// </summary>
        public void CreateRelationAuditTableIndex()
        {
            string stable = "RELATIONS_AU";
            string skey = "AU_REL_KEY";
            string sql;
            // The index covers the relation key plus AUDIT_TIME2, which are the columns that
            // GetObjectAuditDataSet and GetObjectsLastUpdate filter on.
            sql = "CREATE INDEX " + skey + " ON " + stable + " (FROMREF,PROPERTY,TOREF,AUDIT_TIME2)";
            db.ExecuteSql(sql);
        }

        /// <summary>
        /// Brise trigger za audit informacije o relacijama
        /// </summary>
        public virtual void DeleteRelationAuditTrigger()
        {
            // Drops the two relation triggers by name, each in its own try so that a missing one
            // is only logged.
            string atrigger = "REL_AUT1";
            try
            {
                db.DeleteTrigger(atrigger);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            atrigger = "REL_AUT2";
            try
            {
                db.DeleteTrigger(atrigger);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Kreira class audit triger za akcije nad objektima
        /// </summary>
        public virtual void CreateClassAuditTrigger(AlfaClass aClass, AlfaIntArray aCultures)
        {
            // The base version always throws; driver-specific subclasses supply the trigger SQL.
            throw new AlfaCoreException(Tr.Translate("The CreateClassAuditTrigger method is not implemented for the current driver."));
        }

        /// <summary>
        /// Kreira class audit triger za akcije nad relacijama
        /// </summary>
        public virtual void CreateRelationAuditTrigger()
        {
            // As with CreateClassAuditTrigger, the base version always throws.
            throw new AlfaCoreException(Tr.Translate("The CreateClassAuditTrigger method is not implemented for the current driver."));
        }

        /// <summary>
        /// Brise audit informacije za relacije datog objekta
        /// </summary>
        public void ClearClassRelationsAudit(AlfaClass aClass)
        {
            string sql = @"DELETE FROM RELATIONS_AU " +
                 "WHERE (FROMREF LIKE '" + aClass.Id.ToString() + "-%' OR " +
                 "TOREF LIKE '" + aClass.Id.ToString() + "-%')";
        }

        /// <summary>
        /// Arhivira klasu
        /// </summary>
        public void ArchiveAudit(AlfaClass aClass, BinaryWriter aWriter, AlfaAnonymizationManager anonymManager = null)
        {
            //upisi naziv tabele
            aWriter.Write(aClass.Name);

            // The class name has just been written; next come an Int32 record count and the
            // records. The count is unknown until reading ends, so a zero placeholder is written,
            // its position remembered, and it is overwritten at the end. RestoreAudit reads this
            // same layout back.
            AlfaDbReader dbReader = null;
            try
            {
                // The table name is DBTableName plus _AU, the same form that RestoreAudit writes
                // into.
                string atable = aClass.DBTableName + "_AU";

                // e1 means the class must be anonymized and a manager was given, so rows are read
                // through OpenAuditOrderBy. e2 means the manager anonymizes persons. Either flag
                // sends every record through AnonymizeValues.
                bool e1 = aClass.ShouldBeAnonymized && anonymManager != null;
                bool e2 = anonymManager != null && anonymManager.IsPersonAnonymized;

                dbReader = db.CreateReader();

                if (!e1)
                {
                    dbReader.Open(atable);
                }
                else
                {
                    dbReader.OpenAuditOrderBy(atable);
                }

                int count = 0;
                long startPristinePos = aWriter.BaseStream.Position;
                aWriter.Write(count);

                AlfaValArray oldValues = new AlfaValArray();
                AlfaValArray oldValuesClone = new AlfaValArray();

                while (dbReader.NextRecord())
                {
                    AlfaStrArray colNames;
                    // ReadAuditRecord returns the values together with their column names, which
                    // the anonymizer needs to locate fields.
                    AlfaValArray values = ReadAuditRecord(dbReader, out colNames);
                    AlfaValArray cloneValues = null;

                    if (e1 || e2)
                    {
                        // The anonymizer gets a copy of the record plus the previous record as it
                        // was before and after anonymization. Its first result replaces the
                        // record, and an optional second result is an extra record written in
                        // front of it.
                        AlfaValArray anonValues = new AlfaValArray();
                        anonValues.CopyFrom(values);
                        var resultList = new System.Collections.Generic.List<AlfaValArray>();
                        resultList = anonymManager.AnonymizeValues(aClass, colNames, anonValues, oldValuesClone, oldValues);

                        if (resultList.Count > 0)
                            values = resultList[0];

                        if (resultList.Count > 1)
                            cloneValues = resultList[1];

                        // These are kept for the next record's call: the copy that was passed in
                        // and the anonymized values just produced.
                        oldValuesClone.CopyFrom(anonValues);
                        oldValues.CopyFrom(values);
                    }

                    //ako je potrebno da se izvrsi kloniranje
                    if (cloneValues != null)
                    {
                        // Clone rows count toward the header, so the count matches the number of
                        // records written, not the number of rows read.
                        cloneValues.PutIntoStream(aWriter);
                        count++;
                    }

                    values.PutIntoStream(aWriter);
                    count++;
                }

                // Seeks back to the placeholder, writes the real count, then returns to the end so
                // the next section appends after this one; the stream must therefore support
                // seeking.
                aWriter.BaseStream.Position = startPristinePos;
                aWriter.Write(count);
                aWriter.Seek(0, SeekOrigin.End);
            }
            finally
            {
                // The reader is closed and disposed even if reading or writing throws.
                if (dbReader != null)
                    dbReader.Close();
                dbReader?.Dispose();
            }
        }
        /// <summary>
        /// trenutno samo etalone
        /// </summary>
        public void ArchiveRelationsAudit(BinaryWriter aWriter, AlfaAnonymizationManager anonymManager = null)
        {
            // Any manager turns anonymization on here, because relations have no per-class flag.
            // The section is headed ALFA_RELATIONS, which RestoreAudit uses to switch to
            // RestoreRelationsAudit.
            bool e1 = anonymManager != null;
            bool e2 = (anonymManager != null) && anonymManager.IsPersonAnonymized;

            aWriter.Write("ALFA_RELATIONS");

            AlfaDbReader dbReader = null;
            try
            {
                string atable = "RELATIONS_AU";
                dbReader = db.CreateReader();
                dbReader.Open(atable);

                int count = 0;
                long startPristinePos = aWriter.BaseStream.Position;
                aWriter.Write(count);


                while (dbReader.NextRecord())
                {
                    AlfaStrArray colNames;
                    AlfaValArray values = ReadAuditRecord(dbReader, out colNames);

                    if (e1 || e2)
                    {
                        AlfaValArray cloneValues = new AlfaValArray();
                        cloneValues.CopyFrom(values);
                        var resultList = new System.Collections.Generic.List<AlfaValArray>();
                        // The class is passed as null and the table name is passed instead. Only
                        // the first result is used, so no clone rows are written for relations.
                        resultList = anonymManager.AnonymizeValues(null, colNames, cloneValues, null, null, atable);

                        if (resultList.Count > 0)
                            values = resultList[0];
                    }

                    values.PutIntoStream(aWriter);
                    count++;
                }

                // Patches the record count the same way as ArchiveAudit, then moves back to the
                // end of the stream.
                aWriter.BaseStream.Position = startPristinePos;
                aWriter.Write(count);
                aWriter.Seek(0, SeekOrigin.End);
            }
            finally
            {
                if (dbReader != null)
                    dbReader.Close();
                dbReader?.Dispose();
            }
        }

        /// <summary>
        /// Cita audit informacije iz datog reader-a
        /// </summary>
        public AlfaValArray ReadAuditRecord(AlfaDbReader dbReader, out AlfaStrArray colNames)
        {
            // Reads the current row column by column, choosing a typed Alfa value from the CLR
            // type the reader reports. A null field yields an unset value of the right type, which
            // restore later writes as an empty field. Decimals are read as doubles and byte arrays
            // become buffer values. Any other type adds no entry, so temp can be shorter than
            // colNames.
            colNames = new AlfaStrArray();

            //sacuvaj polja
            int count = dbReader.GetFieldsCount();
            AlfaValArray temp = new AlfaValArray(count);
            bool isNull = true;
            AlfaReference xObjRef = AlfaReference.Empty;
            AlfaReference xToRef = AlfaReference.Empty;

            for (int i = 0; i < count; i++)
            {
                string fName = dbReader.GetFieldName(i);
                colNames.Add(fName);

                System.Type fType = dbReader.GetFieldType(i);
                try
                {
                    switch (System.Type.GetTypeCode(fType))
                    {
                        case TypeCode.String:
                            string stemp = dbReader.GetStringField(i, out isNull);

                            AlfaStrValue value1 = new AlfaStrValue();
                            if (!isNull)
                                value1.Set(stemp);

                            temp.Add(value1);
                            break;

                        case TypeCode.Int32:
                            int itemp = dbReader.GetIntField(i, out isNull);

                            AlfaIntValue intValue = new AlfaIntValue();
                            if (!isNull)
                                intValue.Set(itemp);

                            temp.Add(intValue);
                            break;

                        case TypeCode.Double:
                            double dtemp = dbReader.GetDoubleField(i, out isNull);

                            AlfaRealValue dValue = new AlfaRealValue();
                            if (!isNull)
                                dValue.Set(dtemp);

                            temp.Add(dValue);
                            break;

                        case TypeCode.DateTime:
                            DateTime ttemp = dbReader.GetDateTimeField(i, out isNull);

                            AlfaDateTimeValue dtValue = new AlfaDateTimeValue();
                            if (!isNull)
                                dtValue.Set(ttemp);

                            temp.Add(dtValue);
                            break;

                        case TypeCode.Boolean:
                            bool btemp = dbReader.GetBoolField(i, out isNull);

                            AlfaBoolValue bValue = new AlfaBoolValue();
                            if (!isNull)
                                bValue.Set(btemp);

                            temp.Add(bValue);
                            break;

                        case TypeCode.Decimal:
                            double pos = dbReader.GetDoubleField(i, out isNull);

                            AlfaRealValue posValue = new AlfaRealValue();
                            if (!isNull)
                                posValue.Set(pos);

                            temp.Add(posValue);
                            break;

                        default:
                            if (fType == Type.GetType("System.Byte[]"))
                            {
                                using (AlfaBuffer mem = new AlfaBuffer())
                                {
                                    dbReader.GetBlobField(i, mem, out isNull);

                                    AlfaBufferValue bufv3 = new AlfaBufferValue();
                                    if (!isNull)
                                    {
                                        mem.Reset();
                                        bufv3.Set(mem);
                                    }
                                    temp.Add(bufv3);
                                }
                            }
                            break;
                    }
                }
                catch (Exception e1)
                {
                    throw e1;
                }
            }

            return temp;
        }

        /// <summary>
        /// Restaurira informacije o class auditu sve iz databinder-a
        /// </summary>
        public bool RestoreAudit(BinaryReader aReader, bool bRestore, ProgressHook aHook, ref int aTotalRecords)
        {
            // Reads one section written by ArchiveAudit or ArchiveRelationsAudit. The name
            // ALFA_RELATIONS goes to RestoreRelationsAudit, and any other name is looked up as a
            // class name.
            string cName = aReader.ReadString();
            //ako je rec o relacijama
            if (cName == "ALFA_RELATIONS")
            {
                return RestoreRelationsAudit(aReader, bRestore, aHook, ref aTotalRecords);
            }

            //Vrati aClass, potrebno je zato sto se ne moze restaurirati cela tabela
            AlfaClass aClass = DB.ModelSource.FindClassByName(cName);

            // A zero count ends the section with success, and aTotalRecords is increased only for
            // non-empty sections.
            int count = aReader.ReadInt32();
            if (count == 0)
            {
                return true;
            }

            //update status
            aTotalRecords = aTotalRecords + count;
            string stitle = String.Format(Tr.Translate("Restore audit for class {0} ({1})"), cName, count);

            // The hook can cancel before any work is done; returning false tells the caller that
            // restore stopped.
            if (aHook != null && !aHook(new ProgressStatus(stitle, 0)))
            {
                return false;
            }

            AlfaValArray vals = null;
            AlfaDbWriter dbWriter = null;
            // With bRestore false no writer is made, but records are still read so the stream
            // moves past the section, which lets the caller skip it.
            if (bRestore)
            {
                dbWriter = DB.CreateWriter(DbWriteOperation.InsertBatch);
                //Otvaranje tabele za upis, tabela mora prethodno biti kreirana
                string auTable = aClass.DBTableName + "_AU";
                dbWriter.Open(auTable);
                dbWriter.Init();
            }

            try
            {
                // Records are buffered in the bulk writer and flushed every 5000 rows and after
                // the last one. Each flush runs ApplyBulk in its own internal read-uncommitted
                // transaction, which is ended with its success flag.
                int i = 0;
                int interval = 5000;
                for (int o = 0; o < count; o++)
                {
                    // One value array is reused for all records and cleared before each read.
                    if (vals == null)
                        vals = new AlfaValArray();
                    else
                        vals.Clear();

                    vals.GetFromStream(aReader);
                    if (dbWriter != null)
                    {
                        dbWriter.AddRecord();
                        int fCount = dbWriter.GetFieldsCount();
                        // Values are matched to writer fields by position. Missing trailing values
                        // leave those fields unwritten, and extra values are ignored.
                        for (int j = 0; j < fCount; j++)
                        {
                            if (j >= vals.Count)
                                break;

                            AlfaValue val = vals[j];
                            // Unset values, such as nulls read by ReadAuditRecord, become empty
                            // fields.
                            if (!vals[j].Defined())
                            {
                                dbWriter.PutEmptyField(j);
                                continue;
                            }
                            var fType = dbWriter.GetFieldType(j);
                            int fProvType = dbWriter.GetProviderType(j);

                            switch (Type.GetTypeCode(fType))
                            {
                                case TypeCode.String:
                                    string sValue = val.ToString();
                                    dbWriter.PutStringField(j, sValue);
                                    break;

                                // Numbers are converted to the column type, so a real value
                                // written to an Int32 column is truncated (3.9 becomes 3). Value
                                // kinds not checked here write nothing for that field.
                                case TypeCode.Int32:
                                    if (val is AlfaIntValue)
                                        dbWriter.PutIntField(j, (val as AlfaIntValue).Datum);
                                    if (val is AlfaRealValue)
                                        dbWriter.PutIntField(j, (int)(val as AlfaRealValue).Datum);
                                    break;

                                case TypeCode.Double:
                                    if (val is AlfaIntValue)
                                        dbWriter.PutDoubleField(j, (val as AlfaIntValue).Datum);
                                    if (val is AlfaRealValue)
                                        dbWriter.PutDoubleField(j, (val as AlfaRealValue).Datum);
                                    break;

                                case TypeCode.DateTime:
                                    dbWriter.PutDateTimeField(j, (val as AlfaDateTimeValue).Datum);
                                    break;

                                // A Boolean column takes bool values directly and treats an
                                // integer or real equal to 1 as true; any other value writes
                                // false.
                                case TypeCode.Boolean:
                                    bool bFlag = false;
                                    if (val is AlfaIntValue && (val as AlfaIntValue).Datum == 1)
                                        bFlag = true;
                                    if (val is AlfaRealValue && (val as AlfaRealValue).Datum == 1)
                                        bFlag = true;
                                    if (val is AlfaBoolValue)
                                        bFlag = (val as AlfaBoolValue).Datum;

                                    dbWriter.PutBoolField(j, bFlag);
                                    break;

                                case TypeCode.Decimal:
                                    double dValue = 0;
                                    if (val is AlfaIntValue)
                                        dValue = (val as AlfaIntValue).Datum;
                                    if (val is AlfaRealValue)
                                        dValue = (val as AlfaRealValue).Datum;
                                    dbWriter.PutDoubleField(j, dValue);
                                    break;

                            }
                        }

                        i++;
                        if (i == interval || o == count - 1)
                        {
                            if (aHook != null)
                            {
                                // Progress uses the zero-based index. With 12000 records, the
                                // flush at o = 4999 reports 41 percent and the last at o = 11999
                                // reports 99. A cancel returns before the pending batch is
                                // applied.
                                int percent = GetPercent(o, count);
                                if (!aHook(new ProgressStatus(stitle, percent, o + 1)))
                                {
                                    return false;
                                }
                            }

                            i = 0;

                            bool bFlag = false;
                            this.DB.StartTransactionInternal(System.Data.IsolationLevel.ReadUncommitted);
                            try
                            {
                                dbWriter.ApplyBulk();
                                bFlag = true;
                            }
                            finally
                            {
                                this.DB.EndTransactionInternal(bFlag);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The writer is closed whether the loop finishes, is cancelled or throws.
                if (dbWriter != null)
                    dbWriter.Close();
            }
            return true;
        }

        private int GetPercent(int x, int aCount)
        {
            // This is an integer percentage truncated toward zero. aCount must be non-zero, which
            // both callers ensure by returning early on a zero count.
            int percent = (int)(((x * 1.0) / (aCount * 1.0)) * 100);
            return percent;
        }

        /// <summary>
        /// Restaurira informacije o relacijskom auditu sve iz databinder-a
        /// </summary>
        public bool RestoreRelationsAudit(BinaryReader aReader, bool bRestore, ProgressHook aHook, ref int aTotalRecords)
        {
            // Follows the same flow as RestoreAudit for the RELATIONS_AU section, whose name has
            // already been read by the caller.
            int count = aReader.ReadInt32();
            if (count == 0)
            {
                return true;
            }

            //update status
            aTotalRecords = aTotalRecords + count;
            string stitle = String.Format(Tr.Translate("Restore audit for relations: ({0})"), count);
            if (aHook != null && !aHook(new ProgressStatus(stitle, 0)))
            {
                return false;
            }

            AlfaDbWriter dbWriter = null;
            AlfaValArray vals = null;


            if (bRestore)
            {
                dbWriter = DB.CreateWriter(DbWriteOperation.InsertBatch);
                //Otvaranje tabele za upis, tabela mora prethodno biti kreirana
                string auTable = "RELATIONS_AU";
                dbWriter.Open(auTable);
                dbWriter.Init();
            }

            try
            {
                int i = 0;
                int interval = 5000;
                for (int o = 0; o < count; o++)
                {
                    if (vals == null)
                        vals = new AlfaValArray();
                    else
                        vals.Clear();

                    vals.GetFromStream(aReader);
                    if (dbWriter != null)
                    {
                        dbWriter.AddRecord();
                        int fCount = dbWriter.GetFieldsCount();
                        for (int j = 0; j < fCount; j++)
                        {
                            // Here each writer field needs a value at its index, and the value
                            // kind must match the column type, because no numeric conversion is
                            // done as in RestoreAudit.
                            AlfaValue val = vals[j];
                            if (!vals[j].Defined())
                            {
                                dbWriter.PutEmptyField(j);
                                continue;
                            }
                            var fType = dbWriter.GetFieldType(j);
                            switch (Type.GetTypeCode(fType))
                            {
                                case TypeCode.String:
                                    dbWriter.PutStringField(j, val.ToString());
                                    break;

                                case TypeCode.Int32:
                                    dbWriter.PutIntField(j, (val as AlfaIntValue).Datum);
                                    break;

                                case TypeCode.Double:
                                case TypeCode.Decimal:
                                    dbWriter.PutDoubleField(j, (val as AlfaRealValue).Datum);
                                    break;

                                case TypeCode.DateTime:
                                    dbWriter.PutDateTimeField(j, (val as AlfaDateTimeValue).Datum);
                                    break;

                                case TypeCode.Boolean:
                                    dbWriter.PutBoolField(j, (val as AlfaBoolValue).Datum);
                                    break;
                            }
                        }

                        i++;
                        if (i == interval || o == count - 1)
                        {
                            if (aHook != null)
                            {
                                int percent = GetPercent(o, count);
                                if (!aHook(new ProgressStatus(stitle, percent, o)))
                                {
                                    return false;
                                }
                            }

                            i = 0;
                            bool bFlag = false;
                            this.DB.StartTransactionInternal(System.Data.IsolationLevel.ReadUncommitted);
                            try
                            {
                                dbWriter.ApplyBulk();
                                bFlag = true;
                            }
                            finally
                            {
                                this.DB.EndTransactionInternal(bFlag);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (dbWriter != null)
                    dbWriter.Close();
            }
            return true;
        }

        /// <summary>
        /// Lists the audited changes one user made to a class since a date: the chosen auditable
        /// properties (briefcase strings excluded) plus AUDIT_TIME1, ordered by time. Each row's
        /// Reference is built from REFSTR, which is then removed from the columns.
        /// </summary>
        public static AlfaDataSet GetObjectsLastUpdateDataSet(AlfaModelSource aMS, AlfaClass aClass, string aShowProps, string aUserName, DateTime aDate)
        {
            if (!aClass.Audit)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Class {0} does not have audit table."), aClass.Name));
            }

            // aShowProps holds property names, not column names, and each one is mapped to its DB
            // column name.
            AlfaStrArray props = new AlfaStrArray(aShowProps, ',');
            AlfaStrArray colNames = new AlfaStrArray();
            for (int i = 0; i < props.Count; i++)
            {
                AlfaProperty prop = aClass.GetProperty(props[i]);
                if (prop.Auditable && prop.Type != AlfaValueType.BriefcasesString)
                {
                    colNames.Add(aClass.DBFieldName(prop));
                }
            }

            colNames.Insert(0, "REFSTR");
            colNames.Add("AUDIT_TIME1");

            // The user name has its single quotes doubled so it stays one SQL literal; for
            // example, ab'c becomes ab''c.
            string sql = "SELECT " + colNames.ToCommaString() + " FROM " + aClass.AuditTableName + " WHERE (AUDIT_TIME1 >= " + AlfaSql.GetDateSql(aDate, aMS.DatabaseDriver) + " AND AUDIT_USER = '" + aUserName?.Replace("'", "''") + "') ORDER BY AUDIT_TIME1";
            AlfaDataSet ds = aMS.GetDataSetSql(sql);

            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].Reference = new AlfaReference(ds.GetString(i, "REFSTR"));
            }

            ds.RemoveColumn("REFSTR");

            return ds;
        }

        /// <summary>
        /// Turns the excluded property names from GetObjectExcludedProps into audit column names.
        /// For each one it adds the tech name, then tech_name_cultureId for each culture with
        /// instance translation, then the rich-text column for each translated or default culture.
        /// Any error is logged and the names gathered so far are returned.
        /// </summary>
        public static AlfaStrArray GetObjectExcludedPropsTechNames(AlfaModelSource aMS, AlfaReference anObjRef)
        {
            AlfaStrArray technames = new AlfaStrArray();

            try
            {
                AlfaStrArray props = GetObjectExcludedProps(aMS, anObjRef);
                if (props.Count > 0)
                {
                    AlfaClass c = aMS.FindClassById(anObjRef.ClassId);
                    for (int j = 0; j < props.Count; j++)
                    {
                        AlfaProperty prop = c.GetProperty(props[j]);
                        if (prop != null && (!String.IsNullOrEmpty(prop.TechName)))
                        {
                            technames.Add(prop.TechName);
                            if (c.EnableInstanceTranslation && prop.IsTranslatable)
                            {
                                for (int k = 0; k < aMS.MultiCultureManager.MMCultures.Count; k++)
                                {
                                    if (!aMS.MultiCultureManager.MMCultures[k].IsInstTrans)
                                        continue;
                                    int bCulId = aMS.MultiCultureManager.MMCultures[k].BaseCulture;
                                    technames.Add(prop.TechName + "_" + bCulId);
                                }
                            }

                            if (c.GetEffectiveHasRichText(prop))
                            {
                                foreach (var mmc in aMS.MultiCultureManager.MMCultures)
                                {
                                    if (!mmc.IsInstTrans && !mmc.IsDefault)
                                        continue;

                                    var fieldColumnNameSuffix = AlfaTranslationManager.GetDBColNameRTSufix(aMS.MultiCultureManager.DefaultCulture.BaseCulture, mmc.BaseCulture);
                                    technames.Add(prop.TechName + fieldColumnNameSuffix);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message);
            }
            return technames;
        }

        /// <summary>
        /// Vraca niz polja koja ne bi trebalo korisnik da vidi (sekvenca)
        /// - problem nastaje kada se ubacuju poruke u sekvence itd (zahteva se izuzimanje dela polja, a mozda uopste ne mora biti razlika 
        /// u podesavanju nur i audit)
        /// </summary>
        public static AlfaStrArray GetObjectExcludedProps(AlfaModelSource aMS, AlfaReference anObjRef)
        {
            // Looks up the solution's class settings under ClassName:Stereotype when the object
            // has a non-empty Stereotype, and under ClassName otherwise; for class Task with
            // stereotype Bug the key is Task:Bug. Errors are logged, and an empty array is
            // returned whenever nothing is found, so callers never get null.
            AlfaStrArray ar = null;
            try
            {
                if (!AlfaReference.IsNullOrEmpty(anObjRef))
                {
                    AlfaClass c = aMS.FindClassById(anObjRef.ClassId);
                    string obj_stereotype = "";
                    if (c.GetProperty("Stereotype") != null)
                    {
                        //bez kontrole da li je rekurzivno, da spreci / da provera stereotype-a
                        obj_stereotype = aMS.Context.GetStrValue(anObjRef, "Stereotype");
                    }

                    string classKey = "";
                    if (!String.IsNullOrEmpty(obj_stereotype))
                    {
                        classKey = c.Name + ":" + obj_stereotype;
                    }
                    else
                    {
                        classKey = c.Name;
                    }
                    AlfaClassSettings cs = aMS.Solution.GetClassSettings(classKey, false);
                    if (cs != null)
                    {
                        ar = cs.GetExcludedProperties();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message);
            }
            if (ar == null)
            {
                ar = new AlfaStrArray();
            }
            return ar;
        }

        /// <summary>
        /// Builds a readable history of one object. Its audit rows become Create Object and Changed
        /// Object events, a deleted object gains an Object Deleted row, and each RELATIONS_AU row
        /// touching the object adds Create Relation and, if deleted, Delete Relation rows. Returns
        /// null for an unknown class or a null data set, and throws when the class is not audited.
        /// </summary>
        public static AlfaDataSet GetObjectAuditDataSet(AlfaModelSource aMS, AlfaReference anObjRef, int aMaxRecords)
        {
            AlfaClass aClass = aMS.FindClassById(anObjRef.ClassId);
            if (aClass == null)
            {
                return null;
            }

            if (!aClass.Audit)
            {
                throw new AlfaCoreException(String.Format(Tr.Translate("Class {0} does not have audit table."), aClass.Name));
            }

            // Rows come back in AUDIT_TIME1 order, so the first row is treated as the creation and
            // the last row is the one checked for a deletion.
            string sql = "SELECT * FROM " + aClass.AuditTableName + " WHERE REFSTR = '" + anObjRef + "' ORDER BY AUDIT_TIME1";
            AlfaDataSet ds = aMS.GetDataSetSql(sql, aMaxRecords);

            if (ds == null)
            {
                return null;
            }

            //brise audit trail
            ds.RemoveColumn("AUDIT_TR");
            ds.RemoveColumn("REFSTR");
            ds.RemoveColumn("INSTGUID");

            //brise kolone koje nemaju smisla
            AlfaStrArray excludedProps = GetObjectExcludedPropsTechNames(aMS, anObjRef);
            for (int i = 0; i < excludedProps.Count; i++)
            {
                // Excluded columns are removed only if present, so a name with no matching column
                // is ignored.
                int ix = ds.GetColIndex(excludedProps[i]);
                if (ix >= 0)
                {
                    ds.RemoveColumn(ix);
                }
            }


            // The columns after DELETE_USER are the property columns and MANDATEMASK. They get
            // display names, and a column with no matching property keeps its DB name.
            int delcol = ds.GetColIndex("DELETE_USER");

            for (int i = delcol + 1; i < ds.Columns.Count; i++)
            {
                string sprop = ds.Columns[i];
                if (sprop.Equals("MANDATEMASK"))
                {
                    ds.Columns[i] = "Mandate Mask";
                    continue;
                }

                AlfaProperty prop = aClass.GetPropertyByTechName(sprop);
                if (prop != null)
                {
                    ds.Columns[i] = prop.Name;
                }
            }


            // Inserting AUDIT EVENT at index 0 shifts DELETE_USER right by one, so inserting at
            // delcol + 1 places the relation columns before it. With AUDIT_TIME1, AUDIT_TIME2,
            // AUDIT_USER and DELETE_USER first (delcol 3), the order becomes AUDIT EVENT,
            // AUDIT_TIME1, AUDIT_TIME2, AUDIT_USER, REL FROM, RELATION, REL TO, DELETE_USER.
            ds.InsertColumn(0, "AUDIT EVENT", AlfaValueType.String);
            ds.InsertColumn(delcol + 1, "REL FROM", AlfaValueType.String);
            ds.InsertColumn(delcol + 2, "RELATION", AlfaValueType.String);
            ds.InsertColumn(delcol + 3, "REL TO", AlfaValueType.String);

            //svim popunjava audit event i postavlja im tag Changed
            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].Tag = "Changed";
                ds.PutValue(i, "AUDIT EVENT", Tr.Translate("Changed Object"));
            }

            if (ds.Count > 0)
            {
                ds.PutValue(0, "AUDIT EVENT", Tr.Translate("Create Object"));

                // A non-empty DELETE_USER on the last row means the object was deleted. The extra
                // row uses that row's AUDIT_TIME2 as the event time and the deleting user as
                // AUDIT_USER.
                string delete_user = ds.GetString(ds.Count - 1, "DELETE_USER");
                DateTime lastUpdateDate = ds.GetDate(ds.Count - 1, "AUDIT_TIME2");
                if (delete_user != "")
                {
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "AUDIT EVENT", Tr.Translate("Object Deleted"));
                    ds.PutValue(ds.Count - 1, "AUDIT_USER", delete_user);
                    ds.PutValue(ds.Count - 1, "AUDIT_TIME1", lastUpdateDate);
                }
            }
            ds.RemoveColumn("DELETE_USER");

            //linkuje ga sa relacijama, odnosi se na tekuci object
            sql = "SELECT * FROM RELATIONS_AU WHERE (FROMREF = '" + anObjRef + "' OR TOREF = '" + anObjRef + "') ORDER BY AUDIT_TIME1";
            AlfaDataSet ds1 = aMS.GetDataSetSql(sql, aMaxRecords);

            // Each source object's excluded property list is cached here, so
            // GetObjectExcludedProps runs once per FROMREF. Relations through an excluded property
            // are not shown.
            Hashtable hEx = new Hashtable();

            for (int i = 0; i < ds1.Count; i++)
            {
                AlfaReference fromRef = ds1.GetReference(i, "FROMREF");
                AlfaReference toRef = ds1.GetReference(i, "TOREF");
                string stringProp = ds1.GetString(i, "PROPERTY");
                if (hEx.ContainsKey(fromRef))
                {
                    if (((AlfaStrArray)hEx[fromRef]).Contains(stringProp))
                        continue;
                }
                else
                {
                    AlfaStrArray expProps = GetObjectExcludedProps(aMS, fromRef);
                    hEx[fromRef] = expProps;
                    if (expProps.Contains(stringProp))
                        continue;
                }

                string auser = ds1.GetString(i, "AUDIT_USER");
                string duser = ds1.GetString(i, "DELETE_USER");

                ds.AddEmptyRow();
                ds[ds.Count - 1].Category = "Relation";
                ds.PutValue(ds.Count - 1, "AUDIT EVENT", Tr.Translate("Create Relation"));
                ds.PutValue(ds.Count - 1, "AUDIT_USER", auser);
                ds.PutValue(ds.Count - 1, "AUDIT_TIME1", ds1.GetDate(i, "AUDIT_TIME1"));
                // Only the other end of the relation is shown and linked as the row's Reference;
                // the object's own side is left blank.
                if (!fromRef.Equals(anObjRef))
                {
                    ds.PutValue(ds.Count - 1, "REL FROM", fromRef.ToString());
                    ds[ds.Count - 1].Reference = fromRef;
                }
                ds.PutValue(ds.Count - 1, "RELATION", ds1.GetString(i, "PROPERTY"));
                if (!toRef.Equals(anObjRef))
                {
                    ds.PutValue(ds.Count - 1, "REL TO", toRef.ToString());
                    ds[ds.Count - 1].Reference = toRef;
                }

                // A deleted relation adds a second row, timed at AUDIT_TIME2, with the deleting
                // user.
                if (duser != "")
                {
                    ds.AddEmptyRow();
                    ds[ds.Count - 1].Category = "Relation";
                    ds.PutValue(ds.Count - 1, "AUDIT EVENT", Tr.Translate("Delete Relation"));
                    ds.PutValue(ds.Count - 1, "AUDIT_USER", duser);
                    ds.PutValue(ds.Count - 1, "AUDIT_TIME1", ds1.GetDate(i, "AUDIT_TIME2"));
                    if (!fromRef.Equals(anObjRef))
                    {
                        ds.PutValue(ds.Count - 1, "REL FROM", fromRef.ToString());
                        ds[ds.Count - 1].Reference = fromRef;
                    }
                    ds.PutValue(ds.Count - 1, "RELATION", ds1.GetString(i, "PROPERTY"));
                    if (!toRef.Equals(anObjRef))
                    {
                        ds.PutValue(ds.Count - 1, "REL TO", toRef.ToString());
                        ds[ds.Count - 1].Reference = toRef;
                    }
                }
            }


            ds.RemoveColumn("AUDIT_TIME2");
            ds.RemoveColumn("ALFA_INSTID");

            ds.RenameColumn("AUDIT_TIME1", "AUDIT TIME");
            ds.RenameColumn("AUDIT_USER", "AUDIT USER");

            // The final sort on AUDIT TIME interleaves the object and relation events into one
            // timeline.
            ds.SortColumns.Clear();
            ds.SortColumns.Add("AUDIT TIME");
            ds.Sort(true);
            return ds;
        }

        /// <summary>
        /// Returns one row for each distinct, non-empty reference that has audit data. Column 0
        /// holds the latest time found among the reference's current audit row (AUDIT_TIME2 null)
        /// and its relation events. Hashtable l maps each reference to -1 until its row is made,
        /// then to that row's index, which removes duplicates and lets the row be found again.
        /// </summary>
        public static AlfaDataSet GetObjectsLastUpdate(AlfaModelSource aMS, AlfaRefArray refs)
        {
            Hashtable l = new Hashtable();
            AlfaRefArray zrefs = new AlfaRefArray(refs.Count);
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference refa = refs[i];

                if (refa.IsEmpty)
                    continue;

                //rastavlja u array
                if (l[refa] != null)
                    continue;
                l.Add(refa, -1);

                zrefs.Add(refa);
            }

            AlfaDataSet ds = new AlfaDataSet();
            ds.ModelSource = aMS;
            ds.AddColumn("LastUpdate", AlfaValueType.DateTime);

            int previousClassId;
            // References are handled one class at a time. SortReferencesByClass fills zar and
            // returns its class id, and a result of 0 ends the loop.
            while (zrefs.Count > 0)
            {
                AlfaRefArray zar = new AlfaRefArray();
                previousClassId = aMS.SortReferencesByClass(zrefs, zar);
                if (previousClassId == 0)
                {
                    break;
                }

                // Unknown classes and classes without auditing are skipped, leaving their
                // references with no row.
                AlfaClass cc = aMS.FindClassById(zar[0].ClassId);
                if (cc != null)
                {
                    if (cc.Audit)
                    {
                        //za class
                        string selWhere = "";
                        for (int i = 0; i < zar.Count; i++)
                        {
                            AlfaReference refa = zar[i];
                            if (i > 0)
                                selWhere = selWhere + " OR ";

                            selWhere = selWhere + " REFSTR = '" + refa + "' ";
                        }

                        // Only rows with no AUDIT_TIME2 are read, and their AUDIT_TIME1 is the
                        // candidate time.
                        string sql = "SELECT REFSTR,AUDIT_TIME1 FROM " + cc.AuditTableName + " WHERE (" + selWhere + ") AND AUDIT_TIME2 IS NULL";
                        AlfaDataSet ds1 = aMS.GetDataSetSql(sql);
                        if (!AlfaDataSet.IsNullOrEmpty(ds1))
                        {
                            for (int i = 0; i < ds1.Count; i++)
                            {
                                string sref = ds1.GetString(i, "REFSTR");
                                DateTime dt = ds1.GetDate(i, "AUDIT_TIME1");
                                // An unset AUDIT_TIME1 reads as DateTime.MinValue and is skipped.
                                if (dt == DateTime.MinValue)
                                    continue;

                                AlfaReference refa = new AlfaReference(sref);
                                //ako je u listi torlafen referenci koja je upisana u databrowser
                                if (l[refa] != null)
                                {
                                    AlfaDataSetRow row = null;
                                    int nrow = (int)l[refa];
                                    if (nrow == -1)
                                    {
                                        row = ds.AddEmptyRow();
                                        row.Reference = refa;
                                        l[refa] = ds.Count - 1;
                                    }
                                    else
                                    {
                                        row = ds[nrow];
                                    }

                                    // The later date is kept: an unset cell or an older value is
                                    // replaced.
                                    DateTime oldestDate = row.GetDate(0);
                                    if (oldestDate == DateTime.MinValue || oldestDate < dt)
                                    {
                                        row[0].Set(dt);
                                    }
                                }
                            }
                        }

                        //za relacije
                        selWhere = "";
                        for (int i = 0; i < zar.Count; i++)
                        {
                            AlfaReference refa = zar[i];

                            if (i > 0)
                                selWhere = selWhere + " OR ";

                            selWhere = selWhere + " FROMREF = '" + refa + "' ";
                        }

                        // A relation row counts when it is still open or was deleted by a user. A
                        // deleted row contributes its deletion time from AUDIT_TIME2 and an open
                        // row its AUDIT_TIME1, so a relation created at 10:00 and deleted at 12:00
                        // gives 12:00. Only the FROMREF side is matched.
                        sql = "SELECT FROMREF,AUDIT_TIME1,AUDIT_TIME2 FROM RELATIONS_AU WHERE (" + selWhere + ") AND (AUDIT_TIME2 IS NULL OR DELETE_USER IS NOT NULL)";
                        ds1 = aMS.GetDataSetSql(sql);
                        if (!AlfaDataSet.IsNullOrEmpty(ds1))
                        {
                            for (int i = 0; i < ds1.Count; i++)
                            {
                                string sref = ds1.GetString(i, "FROMREF");
                                DateTime dt2 = ds1.GetDate(i, "AUDIT_TIME1");
                                DateTime dt1 = ds1.GetDate(i, "AUDIT_TIME2");
                                if (dt1 != DateTime.MinValue)
                                    dt2 = dt1;
                                if (dt2 == DateTime.MinValue)
                                    continue;

                                AlfaReference refa = new AlfaReference(sref);

                                // ako je u novoj listi alfaref-a
                                if (l[refa] != null)
                                {
                                    AlfaDataSetRow row = null;
                                    int nrow = (int)l[refa];
                                    if (nrow == -1)
                                    {
                                        row = ds.AddEmptyRow();
                                        row.Reference = refa;
                                        l[refa] = ds.Count - 1;
                                    }
                                    else
                                    {
                                        row = ds[nrow];
                                    }

                                    //sredjuje tekuce stanje
                                    DateTime curr = row.GetDate(0);
                                    if (curr == DateTime.MinValue || curr < dt2)
                                    {
                                        row[0].Set(dt2);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Removes consecutive audit rows that repeat the same values. For each ALFA_INSTID with
        /// closed, transaction-stamped rows and no DELETE_USER, it reads those rows in AUDIT_TIME2
        /// order. A row equal to the last kept row in every compared column is deleted, and the
        /// kept row's AUDIT_TIME2 is moved to the deleted row's. A temporary AU_{Id}_SQZ index on
        /// the filter columns is made first and dropped at the end.
        /// </summary>
        public void SqueezeAuditTable(AlfaClass aClass)
        {
            string sauTable = aClass.AuditTableName;
            try
            {
                //pravi indeks za sazimanje audit-a
                string create_sql = $"CREATE INDEX AU_{aClass.Id}_SQZ ON {sauTable} (ALFA_INSTID, AUDIT_TR, AUDIT_TIME2, DELETE_USER)";
                // A failure to create the helper index is only logged, and the squeeze still runs
                // without it.
                db.ExecuteSql(create_sql);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }

            try
            {
                AlfaDbReader dr1 = db.CreateReader();

                //izvuci sve instid objekta koji su fizicki obrisani (AUDIT_TIME2 NOT NULL)
                string sql = @"SELECT DISTINCT ALFA_INSTID, REFSTR FROM {0} WHERE (AUDIT_TIME2 IS NOT NULL AND AUDIT_TR IS NOT NULL AND DELETE_USER IS NULL)";
                // Collects the candidate instances. hDel is keyed by ALFA_INSTID, so each instance
                // is processed once and only the key is used later.
                sql = String.Format(sql, sauTable);
                Hashtable hDel = new Hashtable();
                try
                {
                    dr1.Execute(sql);
                    while (dr1.NextRecord())
                    {
                        bool bNull = false;
                        int instid = dr1.GetIntField(0, out bNull);
                        string refstr = dr1.GetStringField(1, out bNull);
                        hDel[instid] = refstr;
                    }
                }
                finally
                {
                    dr1.Dispose();
                }

                //za svaki od instid-a proveri da li je za instid bilo istih transactionid-a
                int countDel = 0;
                int fillCount = 0;
                System.Type[] types = null;
                string[] names = null;
                int fldTime1 = -1;
                int fldTime2 = -1;
                int fldTrans = -1;

                object[] oldVals = null;

                IDictionaryEnumerator eDel = hDel.GetEnumerator();
                while (eDel.MoveNext())
                {
                    countDel++;

                    int instId = (int)eDel.Key;
                    sql = @"SELECT * FROM {0} WHERE (ALFA_INSTID = {1} AND AUDIT_TIME2 IS NOT NULL AND AUDIT_TR IS NOT NULL AND DELETE_USER IS NULL) ORDER BY AUDIT_TIME2";
                    sql = String.Format(sql, sauTable, instId);

                    Hashtable hDel1 = new Hashtable();

                    Hashtable hDel2 = new Hashtable();

                    try
                    {
                        dr1.Execute(sql);

                        // Column types, names, and the positions of AUDIT_TIME1, AUDIT_TIME2 and
                        // AUDIT_TR are read from the first result only. Every later query selects
                        // from the same table, so the layout does not change.
                        if (types == null)
                        {
                            fillCount = dr1.GetFieldsCount();
                            types = new Type[fillCount];
                            names = new string[fillCount];
                            for (int i = 0; i < fillCount; i++)
                            {
                                types[i] = dr1.GetFieldType(i);
                                names[i] = dr1.GetFieldName(i);
                            }
                            fldTime1 = dr1.GetFieldIndex("AUDIT_TIME1");
                            fldTime2 = dr1.GetFieldIndex("AUDIT_TIME2");
                            fldTrans = dr1.GetFieldIndex("AUDIT_TR");
                            oldVals = new object[fillCount];
                        }

                        // previousTr1 holds the value of the column after AUDIT_TR for the current
                        // run of rows, and previousTr2 holds the AUDIT_TR of the last kept row.
                        // Both start empty for each instance.
                        string previousTr1 = "";
                        string previousTr2 = "";

                        while (dr1.NextRecord())
                        {
                            bool bNull = false;
                            DateTime dtTime1 = dr1.GetDateTimeField(fldTime1, out bNull);
                            DateTime dtTime2 = dr1.GetDateTimeField(fldTime2, out bNull);
                            string newTrans = dr1.GetStringField(fldTrans, out bNull);
                            // With the layout from CreateClassAuditTable, the column after
                            // AUDIT_TR is REFSTR, so a run of comparable rows ends when that value
                            // changes.
                            string nextTrans = dr1.GetStringField(fldTrans + 1, out bNull);
                            object[] newVals = new Object[fillCount];

                            // Values from fldTrans + 2 onward are compared. LastUpdate and
                            // LastUpdateUser columns are forced to null, so a change in only those
                            // still counts as equal. Column types not listed below, such as blobs,
                            // stay null and take no part in the comparison.
                            for (int i = fldTrans + 2; i < fillCount; i++)
                            {
                                object value = null;
                                if (types[i] == Type.GetType("System.String"))
                                {
                                    value = dr1.GetStringField(i, out bNull);
                                }
                                else if (types[i] == Type.GetType("System.Int32"))
                                {
                                    value = dr1.GetIntField(i, out bNull);
                                }
                                else if (types[i] == Type.GetType("System.Double"))
                                {
                                    value = dr1.GetDoubleField(i, out bNull);
                                }
                                else if (types[i] == Type.GetType("System.Decimal"))
                                {
                                    value = dr1.GetDoubleField(i, out bNull);
                                }
                                else if (types[i] == Type.GetType("System.DateTime"))
                                {
                                    value = dr1.GetDateTimeField(i, out bNull);
                                }
                                else if (types[i] == Type.GetType("System.Boolean"))
                                {
                                    value = dr1.GetBoolField(i, out bNull);
                                }
                                if (bNull)
                                    value = null;
                                if (names[i].Equals(AlfaInstance.LastUpdateProperty))
                                    value = null;
                                if (names[i].Equals(AlfaInstance.LastUpdateUserProperty))
                                    value = null;

                                newVals[i] = value;
                            }

                            //ako je nova terket
                            if (!previousTr1.Equals(nextTrans))
                            {
                                // The first row of a run becomes the baseline and is always kept.
                                oldVals = newVals;
                                previousTr1 = nextTrans;
                                previousTr2 = newTrans;
                                continue;
                            }
                            else
                            {
                                bool b = true;
                                for (int i = fldTrans + 2; i < fillCount; i++)
                                {
                                    //obavezno se poredi po svim poljima
                                    object oldValue = oldVals[i];
                                    object newValue = newVals[i];
                                    if (oldValue == null && newValue == null)
                                        continue;

                                    // Two nulls count as equal; a single null or two unequal
                                    // values make the row a real change.
                                    if (oldValue == null || newValue == null || !oldValue.Equals(newValue))
                                    {
                                        b = false;
                                        break;
                                    }
                                }
                                if (b)
                                {
                                    // Example: rows T1, T2 and T3 in AUDIT_TIME2 order, where T2
                                    // repeats T1 and T3 differs. T2 is marked for deletion, T1's
                                    // AUDIT_TIME2 is set to T2's, and T3 becomes the new baseline.
                                    // Several repeats in a row leave the last one's time, because
                                    // hDel2 is overwritten each time.
                                    hDel1[newTrans] = true;
                                    if (!String.IsNullOrEmpty(previousTr2))
                                    {
                                        hDel2[previousTr2] = dtTime2;
                                    }
                                    continue;
                                }
                                else
                                {
                                    // A changed row is kept and becomes the baseline for the next
                                    // comparison.
                                    oldVals = newVals;
                                    previousTr2 = newTrans;
                                    continue;
                                }
                            }
                        }
                    }
                    finally
                    {
                        dr1.Close();
                    }
                    if (hDel1.Count > 0)
                    {
                        IDictionaryEnumerator eDel1 = hDel1.GetEnumerator();
                        bool b = false;

                        // The deletes and time updates for one instance run in a single internal
                        // transaction, which is ended with its success flag.
                        db.StartTransactionInternal();
                        try
                        {
                            while (eDel1.MoveNext())
                            {
                                string transaction = (string)eDel1.Key;
                                // Deletion matches by instance and transaction id under the same
                                // filter as the read, so rows with a DELETE_USER or a null
                                // AUDIT_TIME2 are not removed here.
                                sql = String.Format("DELETE FROM {0} WHERE ALFA_INSTID = {1} AND AUDIT_TR = '{2}' AND AUDIT_TIME2 IS NOT NULL AND DELETE_USER IS NULL", sauTable, instId, transaction);
                                db.ExecuteSql(sql);
                            }

                            if (hDel2.Count > 0)
                            {
                                IDictionaryEnumerator eDel2 = hDel2.GetEnumerator();
                                while (eDel2.MoveNext())
                                {
                                    string transaction = (string)eDel2.Key;
                                    DateTime dtime = (DateTime)eDel2.Value;
                                    sql = String.Format("UPDATE {0} SET AUDIT_TIME2 = {3} WHERE ALFA_INSTID = {1} AND AUDIT_TR = '{2}' AND AUDIT_TIME2 IS NOT NULL AND DELETE_USER IS NULL", sauTable, instId, transaction, AlfaSql.GetDateTimeSql(dtime, db.DriverType));
                                    db.ExecuteSql(sql);
                                }
                            }

                            b = true;
                        }
                        finally
                        {
                            db.EndTransactionInternal(b);
                        }
                    }
                }
            }
            finally
            {
                // The helper index is dropped whether the squeeze finished or threw. Oracle takes
                // the bare index name and other drivers take table.index, and a failed drop is
                // only logged.
                try
                {
                    //brise indeks za sazimanje audit-a
                    if (db.DriverType == AlfaDbDriverType.Oracle)
                    {
                        string drop_sql = $"DROP INDEX AU_{aClass.Id}_SQZ";
                        db.ExecuteSql(drop_sql);
                    }
                    else
                    {
                        string drop_sql = $"DROP INDEX {aClass.AuditTableName}.AU_{aClass.Id}_SQZ";
                        db.ExecuteSql(drop_sql);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, e.Message, e, false, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
    }
}
