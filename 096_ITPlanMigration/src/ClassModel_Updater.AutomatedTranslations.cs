/*
 * Removes duplicate automated-translation rows from ALFA_INSTANCE_VOCABULARY and
 * ALFA_INSTANCE_VOC_AUTO and writes the surviving translation values back into the class tables.
 * It also flags vocabulary rows as automated per culture, deletes VOC_AUTO rows for the classes in
 * AlfaTranslationManager.MMClassesForTranslations, turns off name auto-translation on a fixed list
 * of classes, and renames the ReferenceDataConfig XML object. Each public method is a separate
 * design-script handler sharing only Cntx.ModelSource. The SQL text is built per driver: SQL
 * Server syntax when DatabaseDriver is SqlServer, and CREATE TABLE AS, SUBSTR, ROWNUM and || for
 * every other driver.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanMigration
{
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// Deduplicates in two phases. Phase one groups ALFA_INSTANCE_VOCABULARY by ORIGINAL,
        /// FROM_CULTURE and TO_CULTURE. It keeps the highest REFSTR in each group, repoints
        /// VOC_AUTO.A_TR_REF to that row and deletes the other rows. Phase two groups
        /// ALFA_INSTANCE_VOC_AUTO by A_REF, CULTURE and PROP_NAME in the same way and deletes all
        /// but the highest REFSTR. Only if both phases finish does the finally block rewrite the
        /// affected class columns from the survivors. It then drops the six work tables.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveDuplicateAutomatedTranslations(AlfaMMDesignHelper aHelper)
        {
            // Work tables, three per phase: the duplicate keys, the surviving max REFSTR per key,
            // and a loser-to-survivor map. They stay alive until the final cleanup because the
            // class-table rewrite in the finally block reads the two maps.
            String table1 = "ALFA_TMP_AUTOTR_DUP";
            String table2 = "ALFA_TMP_AUTOTR_DUP_MAX_REF";
            String table3 = "ALFA_TMP_AUTOTR_DUP_ALL_REF";
            String table4 = "ALFA_TMP_INSAUT_DUP";
            String table5 = "ALFA_TMP_INSAUT_DUP_MAX_REF";
            String table6 = "ALFA_TMP_INSAUT_DUP_ALL_REF";
            // Becomes true only after the last delete succeeds, so an exception anywhere in either
            // phase skips the class-table rewrite.
            bool deleteRecords = false;
            try
            {
                // Drops tables left over from an earlier run, so that the CREATE TABLE AS and
                // SELECT INTO statements below do not fail on an existing name.
                Cntx.ModelSource.DB.DeleteTableIfExists(table1);
                Cntx.ModelSource.DB.DeleteTableIfExists(table2);
                Cntx.ModelSource.DB.DeleteTableIfExists(table3);
                Cntx.ModelSource.DB.DeleteTableIfExists(table4);
                Cntx.ModelSource.DB.DeleteTableIfExists(table5);
                Cntx.ModelSource.DB.DeleteTableIfExists(table6);
                String sql = "";
                // Non-SQL Server drivers get CREATE TABLE x AS SELECT, while SQL Server gets
                // SELECT ... INTO x after the column list; the same split is repeated for every
                // work table.
                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    sql += " CREATE TABLE " + table1 + " AS ";
                sql += " SELECT ORIGINAL, FROM_CULTURE, TO_CULTURE ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " INTO " + table1;
                sql += " FROM ALFA_INSTANCE_VOCABULARY ";
                sql += " GROUP BY ORIGINAL, FROM_CULTURE, TO_CULTURE ";
                // Keeps only key triples that occur more than once; a vocabulary with no
                // duplicates leaves every work table empty, and every later statement then changes
                // no rows.
                sql += " HAVING COUNT(1) > 1 ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                // Index names are the table name plus a digit.
                sql += " CREATE INDEX " + table1 + "2 ON " + table1 + " (FROM_CULTURE)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table1 + "3 ON " + table1 + " (TO_CULTURE)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    sql += " CREATE TABLE " + table2 + " AS ";
                // The highest REFSTR per key is the survivor. Example: rows R1, R3 and R2 for the
                // same key give a single row with REFSTR R3.
                sql += " SELECT B.ORIGINAL, B.FROM_CULTURE, B.TO_CULTURE, MAX(B.REFSTR) AS REFSTR ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " INTO " + table2;
                sql += " FROM " + table1 + " A, ALFA_INSTANCE_VOCABULARY B ";
                sql += " WHERE A.FROM_CULTURE = B.FROM_CULTURE ";
                sql += " AND A.ORIGINAL = B.ORIGINAL ";
                sql += " AND A.TO_CULTURE = B.TO_CULTURE ";
                // Adds a pattern test on top of the equality join. On SQL Server each '[' in
                // B.COMPUTED_ORIGINAL becomes '%', and on other drivers each '_' does; a trailing
                // '%' is then appended. For example, COMPUTED_ORIGINAL 'ab[1]' yields 'ab%1]%', so
                // ORIGINAL must start with 'ab', contain '1]' later, and may have any tail.
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " AND A.ORIGINAL LIKE CONCAT(REPLACE(B.COMPUTED_ORIGINAL,'[','%'),'%') ";
                else
                    sql += " AND A.ORIGINAL LIKE REPLACE(B.COMPUTED_ORIGINAL,'_','%')||'%' ";
                sql += " GROUP BY B.ORIGINAL, B.FROM_CULTURE, B.TO_CULTURE ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table2 + "1 ON " + table2 + " (REFSTR)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table2 + "2 ON " + table2 + " (FROM_CULTURE)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table2 + "3 ON " + table2 + " (TO_CULTURE)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    sql += " CREATE TABLE " + table3 + " AS ";
                // Builds the map from every non-surviving REFSTR to its survivor. It repeats the
                // same key and pattern join, so a row only enters the map if it also met the
                // pattern test.
                sql += " SELECT A.REFSTR AS MAX_REFSTR, B.REFSTR ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " INTO " + table3;
                sql += " FROM " + table2 + " A, ALFA_INSTANCE_VOCABULARY B ";
                sql += " WHERE A.FROM_CULTURE = B.FROM_CULTURE ";
                sql += " AND A.ORIGINAL = B.ORIGINAL ";
                sql += " AND A.TO_CULTURE = B.TO_CULTURE ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " AND A.ORIGINAL LIKE CONCAT(REPLACE(B.COMPUTED_ORIGINAL,'[','%'),'%') ";
                else
                    sql += " AND A.ORIGINAL LIKE REPLACE(B.COMPUTED_ORIGINAL,'_','%')||'%' ";
                // Leaves the survivor out of its own group. In the R1, R3, R2 example, the map
                // holds (R3,R1) and (R3,R2).
                sql += " AND A.REFSTR != B.REFSTR ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table3 + "1 ON " + table3 + " (REFSTR)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table3 + "2 ON " + table3 + " (MAX_REFSTR)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                // Repoints VOC_AUTO references before the delete below, so no A_TR_REF is left
                // pointing at a removed row. The EXISTS guard stops the subquery from setting
                // unmapped rows to NULL.
                String sql2 = "UPDATE ALFA_INSTANCE_VOC_AUTO SET A_TR_REF = " +
                              "(SELECT MAX_REFSTR FROM " + table3 + " WHERE REFSTR = ALFA_INSTANCE_VOC_AUTO.A_TR_REF)";
                sql2 += " WHERE EXISTS(SELECT MAX_REFSTR FROM " + table3 + " WHERE REFSTR = ALFA_INSTANCE_VOC_AUTO.A_TR_REF)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql2);
                // Deletes exactly the rows listed as losers in the map; survivors are never in the
                // REFSTR column.
                String sql3 = "DELETE FROM ALFA_INSTANCE_VOCABULARY WHERE REFSTR IN (SELECT REFSTR FROM " + table3 + ")";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql3);
                sql = "";
                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    sql += " CREATE TABLE " + table4 + " AS ";
                // Phase two: VOC_AUTO rows are duplicates when they share the instance (A_REF),
                // culture and property name.
                sql += " SELECT A_REF, CULTURE, PROP_NAME ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " INTO " + table4;
                sql += " FROM ALFA_INSTANCE_VOC_AUTO ";
                sql += " GROUP BY A_REF, CULTURE, PROP_NAME ";
                sql += " HAVING COUNT(1) > 1 ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table4 + "1 ON " + table4 + " (PROP_NAME)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table4 + "2 ON " + table4 + " (A_REF)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table4 + "3 ON " + table4 + " (CULTURE)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    sql += " CREATE TABLE " + table5 + " AS ";
                // The highest REFSTR again survives for each instance, culture and property
                // triple.
                sql += " SELECT B.CULTURE, B.PROP_NAME, B.A_REF, MAX(B.REFSTR) AS REFSTR ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " INTO " + table5;
                sql += " FROM " + table4 + " A, ALFA_INSTANCE_VOC_AUTO B ";
                sql += " WHERE A.CULTURE = B.CULTURE ";
                sql += " AND A.PROP_NAME = B.PROP_NAME ";
                sql += " AND A.A_REF = B.A_REF ";
                sql += " GROUP BY B.CULTURE, B.PROP_NAME, B.A_REF ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table5 + "1 ON " + table5 + " (REFSTR)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table5 + "2 ON " + table5 + " (PROP_NAME)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table5 + "3 ON " + table5 + " (CULTURE)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table5 + "4 ON " + table5 + " (A_REF)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                if (Cntx.ModelSource.Alias.DatabaseDriver != AlfaDbDriverType.SqlServer)
                    sql += " CREATE TABLE " + table6 + " AS ";
                sql += " SELECT A.REFSTR AS MAX_REFSTR, B.REFSTR ";
                if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                    sql += " INTO " + table6;
                sql += " FROM " + table5 + " A, ALFA_INSTANCE_VOC_AUTO B ";
                sql += " WHERE A.CULTURE = B.CULTURE ";
                sql += " AND A.PROP_NAME = B.PROP_NAME ";
                sql += " AND A.A_REF = B.A_REF ";
                // Excludes the survivor, leaving only the rows to delete in the map.
                sql += " AND A.REFSTR != B.REFSTR ";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table6 + "1 ON " + table6 + " (REFSTR)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                sql = "";
                sql += " CREATE INDEX " + table6 + "2 ON " + table6 + " (MAX_REFSTR)";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
                // No references are repointed in this phase; the losing VOC_AUTO rows are just
                // removed.
                String sql4 = "DELETE FROM ALFA_INSTANCE_VOC_AUTO WHERE REFSTR IN (SELECT REFSTR FROM " + table6 + ")";
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql4);

                deleteRecords = true;
            }
            catch (Exception Exception)
            {
                // The error is logged and swallowed, and deleteRecords stays false.
                LogHelper.WriteDebug(LogSubjects.Exception, Exception.Message, Exception, false);
            }
            finally
            {
                try
                {
                    // Both maps exist at this point because the try block reached its last
                    // statement.
                    if (deleteRecords)
                    {
                        String sql5 = "";
                        // Finds the distinct classes owning VOC_AUTO rows whose A_TR_REF was
                        // repointed to a phase-one survivor.
                        String sql6 = " SELECT A_CLASS_ID FROM ALFA_INSTANCE_VOC_AUTO A, " + table3 + " B WHERE B.MAX_REFSTR = A.A_TR_REF GROUP BY A_CLASS_ID";
                        AlfaDataSet dsCls = Cntx.ModelSource.GetDataSetSql(sql6);
                        if (dsCls != null)
                        {
                            for (int j = 0; j < dsCls.Count; j++)
                            {
                                try
                                {
                                    AlfaClass c = Cntx.ModelSource.FindClassById(dsCls.GetInt(j, "A_CLASS_ID"));
                                    // A class id with no class in the model is skipped.
                                    if (c == null) continue;

                                    AlfaPropertyArray properties = c.GetAutoTranslatableProperties();
                                    for (int i = 0; i < properties.Count; i++)
                                    {
                                        String propName = properties[i].Name;
                                        int opt = 0;
                                        if (properties[i].Type != AlfaValueType.Text)
                                            opt = properties[i].Size;
                                        // Each auto-translatable property is written once for
                                        // every culture.
                                        for (int cIndex = 0; cIndex < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; cIndex++)
                                        {
                                            int cult = Cntx.ModelSource.MultiCultureManager.MMCultures[cIndex].BaseCulture;
                                            String propTechName = properties[i].TechName;
                                            // The default culture writes the base column, and
                                            // every other culture writes TechName plus '_' plus
                                            // its BaseCulture. For example, TechName NAME with
                                            // culture 2000 targets column NAME_2000.
                                            if (!Cntx.ModelSource.MultiCultureManager.MMCultures[cIndex].IsDefault)
                                                propTechName += "_" + cult.ToString();
                                            sql5 = " UPDATE " + c.DBTableName;
                                            sql5 += " SET " + propTechName + " = ";
                                            // At most one row may feed the scalar subquery: TOP 1
                                            // on SQL Server, and ROWNUM < 2 appended to the WHERE
                                            // clause on other drivers.
                                            if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                            {
                                                sql5 += " ( SELECT TOP 1 ";
                                                // Non-Text values are cut to the property Size. With
                                                // Size 50, the expression becomes SUBSTRING(...
                                                // ,1,50), or SUBSTR on other drivers.
                                                if (properties[i].Type != AlfaValueType.Text)
                                                    sql5 += " SUBSTRING( ";
                                            }
                                            else
                                            {
                                                sql5 += " ( SELECT ";
                                                if (properties[i].Type != AlfaValueType.Text)
                                                    sql5 += " SUBSTR( ";
                                            }
                                            // The TRANSLATION is used when the vocabulary target
                                            // culture matches the VOC_AUTO row culture; otherwise
                                            // ORIGINAL is written.
                                            sql5 += " CASE WHEN B.TO_CULTURE = A.CULTURE THEN TRANSLATION ELSE ORIGINAL END ";
                                            if (properties[i].Type != AlfaValueType.Text)
                                                sql5 += " ,1," + opt.ToString() + ") ";
                                            // Correlates on the class table's REFSTR, so each
                                            // instance row reads its own VOC_AUTO entry for this
                                            // property and culture.
                                            sql5 += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B, " + table3 + " C ";
                                            sql5 += " WHERE A.A_TR_REF = B.REFSTR ";
                                            sql5 += " AND A.A_TR_REF = C.MAX_REFSTR ";
                                            sql5 += " AND " + c.DBTableName + ".REFSTR = A.A_REF ";
                                            // Single quotes in the property name are doubled so
                                            // the literal stays intact.
                                            sql5 += " AND A.PROP_NAME = '" + propName.Replace("'", "''") + "' ";
                                            sql5 += " AND A.CULTURE = '" + cult.ToString() + "' ";
                                            if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                                sql5 += " ) ";
                                            else
                                                sql5 += " AND ROWNUM < 2 ) ";
                                            // Repeats the subquery joins so rows without a
                                            // matching entry keep their current value instead of
                                            // being set to NULL.
                                            sql5 += " WHERE EXISTS (";
                                            sql5 += " SELECT 1 ";
                                            sql5 += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B, " + table3 + " C ";
                                            sql5 += " WHERE A.A_TR_REF = B.REFSTR ";
                                            sql5 += " AND A.A_TR_REF = C.MAX_REFSTR ";
                                            sql5 += " AND " + c.DBTableName + ".REFSTR = A.A_REF ";
                                            sql5 += " AND A.PROP_NAME = '" + propName.Replace("'", "''") + "' ";
                                            sql5 += " AND A.CULTURE = '" + cult.ToString() + "' ";
                                            sql5 += " )";

                                            // A failure for one property or culture drops to the
                                            // per-class catch, which skips the rest of that class
                                            // and moves on to the next class.
                                            Cntx.ModelSource.ExecuteNativeSqlDirect(sql5);
                                        }
                                    }
                                }
                                catch (Exception Exception) { LogHelper.WriteDebug(LogSubjects.Exception, Exception.Message, Exception, false); }
                            }
                        }
                        // Second pass, for phase two: the classes whose VOC_AUTO rows are the
                        // surviving REFSTRs in the phase-two map.
                        String sql7 = " SELECT A_CLASS_ID FROM ALFA_INSTANCE_VOC_AUTO A, " + table6 + " B WHERE B.MAX_REFSTR = A.REFSTR GROUP BY A_CLASS_ID";
                        dsCls = Cntx.ModelSource.GetDataSetSql(sql7);
                        if (dsCls != null)
                        {
                            for (int j = 0; j < dsCls.Count; j++)
                            {
                                try
                                {
                                    AlfaClass c = Cntx.ModelSource.FindClassById(dsCls.GetInt(j, "A_CLASS_ID"));
                                    if (c == null) continue;

                                    // The rest matches the first pass, except that the join keys
                                    // on A.REFSTR rather than A.A_TR_REF.
                                    AlfaPropertyArray properties = c.GetAutoTranslatableProperties();
                                    for (int i = 0; i < properties.Count; i++)
                                    {
                                        int opt = 0;
                                        if (properties[i].Type != AlfaValueType.Text)
                                            opt = properties[i].Size;
                                        String propName = properties[i].Name;
                                        for (int cIndex = 0; cIndex < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; cIndex++)
                                        {
                                            int cult = Cntx.ModelSource.MultiCultureManager.MMCultures[cIndex].BaseCulture;
                                            String propTechName = properties[i].TechName;
                                            if (!Cntx.ModelSource.MultiCultureManager.MMCultures[cIndex].IsDefault)
                                                propTechName += "_" + cult.ToString();
                                            sql5 = " UPDATE " + c.DBTableName;
                                            sql5 += " SET " + propTechName + " = ";
                                            if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                            {
                                                sql5 += " ( SELECT TOP 1 ";
                                                if (properties[i].Type != AlfaValueType.Text)
                                                    sql5 += " SUBSTRING( ";
                                            }
                                            else
                                            {
                                                sql5 += " ( SELECT ";
                                                if (properties[i].Type != AlfaValueType.Text)
                                                    sql5 += " SUBSTR( ";
                                            }
                                            sql5 += " CASE WHEN B.TO_CULTURE = A.CULTURE THEN TRANSLATION ELSE ORIGINAL END ";
                                            if (properties[i].Type != AlfaValueType.Text)
                                                sql5 += " ,1," + opt.ToString() + ") ";
                                            sql5 += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B, " + table6 + " C ";
                                            sql5 += " WHERE A.A_TR_REF = B.REFSTR ";
                                            // Here the VOC_AUTO row itself must be a phase-two
                                            // survivor, and its A_TR_REF supplies the vocabulary
                                            // row.
                                            sql5 += " AND A.REFSTR = C.MAX_REFSTR ";
                                            sql5 += " AND " + c.DBTableName + ".REFSTR = A.A_REF ";
                                            sql5 += " AND A.PROP_NAME = '" + propName.Replace("'", "''") + "' ";
                                            sql5 += " AND A.CULTURE = '" + cult.ToString() + "' ";
                                            if (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer)
                                                sql5 += " ) ";
                                            else
                                                sql5 += " AND ROWNUM < 2 ) ";
                                            sql5 += " WHERE EXISTS (";
                                            sql5 += " SELECT 1 ";
                                            sql5 += " FROM ALFA_INSTANCE_VOC_AUTO A, ALFA_INSTANCE_VOCABULARY B, " + table6 + " C ";
                                            sql5 += " WHERE A.A_TR_REF = B.REFSTR ";
                                            sql5 += " AND A.REFSTR = C.MAX_REFSTR ";
                                            sql5 += " AND " + c.DBTableName + ".REFSTR = A.A_REF ";
                                            sql5 += " AND A.PROP_NAME = '" + propName.Replace("'", "''") + "' ";
                                            sql5 += " AND A.CULTURE = '" + cult.ToString() + "' ";
                                            sql5 += " )";

                                            // As in the first pass, an exception goes to the
                                            // per-class catch, which skips the rest of that class.
                                            Cntx.ModelSource.ExecuteNativeSqlDirect(sql5);
                                        }
                                    }
                                }
                                catch (Exception Exception) { LogHelper.WriteDebug(LogSubjects.Exception, Exception.Message, Exception, false); }
                            }
                        }
                    }
                }
                catch (Exception Exception) 
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, Exception.Message, Exception, false);
                }
                finally
                {
                    // Always runs, whether the earlier steps succeeded or failed, so no work
                    // tables survive the call.
                    Cntx.ModelSource.DB.DeleteTableIfExists(table1);
                    Cntx.ModelSource.DB.DeleteTableIfExists(table2);
                    Cntx.ModelSource.DB.DeleteTableIfExists(table3);
                    Cntx.ModelSource.DB.DeleteTableIfExists(table4);
                    Cntx.ModelSource.DB.DeleteTableIfExists(table5);
                    Cntx.ModelSource.DB.DeleteTableIfExists(table6);
                }
            }
        }

        /// <summary>
        /// Sets AUTOMATED_TRANSLATION = 1 in each non-default culture table
        /// ALFA_VOCABULARY_&lt;BaseCulture&gt;. A row is flagged when an instance-vocabulary row
        /// with FROM_CULTURE 1033 and TO_CULTURE equal to that culture is automated, has the same
        /// ORIGINAL and matches the LIKE test. Each culture runs in its own transaction.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateAutomatedTranslationInVoc(AlfaMMDesignHelper aHelper){
            try
            {
                for (int cIndex = 0; cIndex < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; cIndex++)
                {
                    // Only becomes true when the UPDATE returns without an exception; otherwise
                    // EndTransaction receives false.
                    bool haveChanges = false;
                    // The transaction is opened before the skip checks, so the finally block still
                    // closes it when continue leaves the iteration.
                    Cntx.StartTransaction();
                    try{
                        AlfaMMCulture currentCulture = Cntx.ModelSource.MultiCultureManager.MMCultures[cIndex];
                        // The default culture is skipped because it has no per-culture vocabulary
                        // table to update.
                        if (currentCulture.IsDefault)
                            continue;
                        String vocTable = "ALFA_VOCABULARY_" + currentCulture.BaseCulture.ToString();
                        // Cultures whose vocabulary table does not exist are skipped rather than
                        // left to fail.
                        if (!Cntx.ModelSource.DB.IsTableInDatabase(vocTable))
                            continue;
                        AlfaNativeSql updVoc = new AlfaNativeSql(
                            " UPDATE " + vocTable + " " + 
                            " SET AUTOMATED_TRANSLATION = 1 " +
                            " WHERE EXISTS ( " +
                            " \tSELECT 1 FROM ALFA_INSTANCE_VOCABULARY A  " + 
                            " \tWHERE " + vocTable + ".ORIGINAL = A.ORIGINAL " +
                            " \tAND " + vocTable + ".ORIGINAL LIKE A.COMPUTED_ORIGINAL " + (Cntx.ModelSource.Alias.DatabaseDriver == AlfaDbDriverType.SqlServer ? "+" : "||") + " '%' " +
                            " \tAND A.AUTOMATED_TRANSLATION = 1  " +
                            " \tAND A.AUTOMATED_TRANSLATION != " + vocTable + ".AUTOMATED_TRANSLATION " +
                            " \tAND A.FROM_CULTURE = 1033 " +
                            " \tAND A.TO_CULTURE = " + currentCulture.BaseCulture.ToString() + " )");
                        Cntx.ModelSource.ExecuteCommandSql(updVoc);
                        haveChanges = true;
                    }
                    catch (Exception Exception)
                    {
                        LogHelper.WriteDebug(LogSubjects.Exception, Exception.Message, Exception, false);
                    }
                    finally
                    {
                        // Each culture commits or ends on its own, so a failure in one culture
                        // does not affect the others.
                        Cntx.EndTransaction(haveChanges);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes all VOC_AUTO rows for each class named in
        /// AlfaTranslationManager.MMClassesForTranslations. Names with no matching class are
        /// skipped.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RemoveMMClassesFromALFA_INSTANCE_VOC_AUTO(AlfaMMDesignHelper aHelper){
            AlfaModelSource models = Cntx.ModelSource;
            for (int i = 0; i < AlfaTranslationManager.MMClassesForTranslations.Count; i++)
            {
                AlfaClass mmClass = models.FindClassByName(AlfaTranslationManager.MMClassesForTranslations[i]);
                if (mmClass == null)
                    continue;
                // The class is identified by its numeric Id, so no quoting is needed.
                String sql = "DELETE FROM ALFA_INSTANCE_VOC_AUTO WHERE A_CLASS_ID = " + mmClass.Id.ToString();
                models.ExecuteNativeSqlDirect(sql, true);
            }
        }

        /// <summary>
        /// For each class on the fixed list, it leaves exactly one automated-translation entry for
        /// the name property, with AutoTranslate set to false. It saves the metamodel once after
        /// the loop.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateNameAutomatedTranslations(AlfaMMDesignHelper aHelper){
            for (int index = 0; index < Cntx.ModelSource.Classes.Count; index++) {
                AlfaClass cls = Cntx.ModelSource.Classes[index];
                // Names are trimmed before comparison, so padded class names still match; the
                // comparison stays case-sensitive.
                if (cls.Name.Trim() == "Application" || 
                    cls.Name.Trim() == "Component" || 
                    cls.Name.Trim() == "ComponentCatalogElement" || 
                    cls.Name.Trim() == "ConnectionDataFormat" || 
                    cls.Name.Trim() == "ConnectionFrequency" || 
                    cls.Name.Trim() == "ConnectionMethod" || 
                    cls.Name.Trim() == "ConnectionType" || 
                    cls.Name.Trim() == "Device" || 
                    cls.Name.Trim() == "InformationFlow" || 
                    cls.Name.Trim() == "InterfaceSystem" || 
                    cls.Name.Trim() == "LocalComponent" || 
                    cls.Name.Trim() == "Peripheral" || 
                    cls.Name.Trim() == "PlatformCatalogElement" || 
                    cls.Name.Trim() == "PlatformElement" || 
                    cls.Name.Trim() == "PlatformInformationFlow" || 
                    cls.Name.Trim() == "PlatformLayer" || 
                    cls.Name.Trim() == "PlatformTier" || 
                    cls.Name.Trim() == "PlatformTemplate" || 
                    cls.Name.Trim() == "SolutionApplication" || 
                    cls.Name.Trim() == "SolutionComponent" || 
                    cls.Name.Trim() == "SolutionDevice" || 
                    cls.Name.Trim() == "SolutionInformationFlow" || 
                    cls.Name.Trim() == "SolutionLocalComponent" || 
                    cls.Name.Trim() == "SolutionPeripheral" || 
                    cls.Name.Trim() == "SolutionPlatformElement" || 
                    cls.Name.Trim() == "SolutionPlatformInformationFlow" || 
                    cls.Name.Trim() == "SolutionStandardPlatform" || 
                    cls.Name.Trim() == "StandardPlatform" || 
                    cls.Name.Trim() == "Stack" || 
                    cls.Name.Trim() == "StackElement" || 
                    cls.Name.Trim() == "StackItem" || 
                    cls.Name.Trim() == "Technology" || 
                    cls.Name.Trim() == "TechnologyGroup" || 
                    cls.Name.Trim() == "Threat" || 
                    cls.Name.Trim() == "ThreatGroup" || 
                    cls.Name.Trim() == "Vendor" || 
                    cls.Name.Trim() == "VendorProduct") {
                    PropertyAutoTrInfoArray propertiesToAutoTranslate = cls.PropertyAutomatedTranslation;
                    String nameProperty = "";
                    // The name property is looked up as 'Name' first and then 'NAME'. If neither
                    // exists, nameProperty stays empty and the entry below is added with an empty
                    // PropName.
                    if (cls.GlobalProperties.Contains("Name"))
                        nameProperty = "Name";
                    else if (cls.GlobalProperties.Contains("NAME"))
                        nameProperty = "NAME";
                    // A class with no settings yet gets a new array, so the entry can still be
                    // added.
                    if (propertiesToAutoTranslate == null)
                        propertiesToAutoTranslate = new PropertyAutoTrInfoArray();
                    // Walks backwards so RemoveAt does not shift entries that are still to be
                    // checked; this removes every existing entry for the name property.
                    for (int p = propertiesToAutoTranslate.Count - 1; p >= 0; p--) {
                        if (propertiesToAutoTranslate[p].PropName == nameProperty)
                            propertiesToAutoTranslate.RemoveAt(p);
                    }
                    // Adds the single replacement entry, so calling the method again still leaves
                    // one entry rather than piling up copies.
                    PropertyAutoTrInfo propInfo = new PropertyAutoTrInfo();
                    propInfo.PropName = nameProperty;
                    propInfo.AutoTranslate = false;
                    propertiesToAutoTranslate.Add(propInfo);
                    cls.PropertyAutomatedTranslation = propertiesToAutoTranslate;
                    // Marks both the class and the manager as changed, so SaveIntoDatabase below
                    // persists the new settings.
                    cls.Changed = true;
                    aHelper.MMManager.ClassChanged = true;
                }
            }
            // Saves only when the manager flag is set, so a model with none of the listed classes
            // triggers no save.
            if (aHelper.MMManager.ClassChanged)
                aHelper.MMManager.SaveIntoDatabase();
        }

        /// <summary>
        /// Renames the ReferenceDataConfig XML object to BriritorIntegrationConfig and stores it
        /// again. If the object does not exist, it returns without change.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateRefDataConfig(AlfaMMDesignHelper aHelper){
            AlfaXmlObject alfaXmlObject = Cntx.ModelSource.ViewManager.GetXmlObjectDef("ReferenceDataConfig");
            if (alfaXmlObject == null)
                return;
            // String.Replace changes every occurrence in the XML text, including occurrences
            // inside longer names and values, not just the root element.
            alfaXmlObject.XmlDef = alfaXmlObject.XmlDef.Replace("ReferenceDataConfig", "BriritorIntegrationConfig");
            alfaXmlObject.XmlDef = alfaXmlObject.XmlDef.Replace("MasterRepositories", "Connection");
            alfaXmlObject.Name = "BriritorIntegrationConfig";
            // ChangeObject must come before SaveIntoDatabase so the saved object carries the new
            // name and definition.
            Cntx.ModelSource.ViewManager.ChangeObject(alfaXmlObject);
            Cntx.ModelSource.ViewManager.SaveIntoDatabase(alfaXmlObject);
        }
    }
}
