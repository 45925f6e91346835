/*
 * Stores and loads links between model instances, keeping them in two places. A single-reference
 * property lives in a column of the owning class's table, found by REFSTR. A reference-array
 * property lives as rows of the RELATIONS table holding FROMREF, PROPERTY, TOREF and INTEGRITYP.
 * Insert, delete and read methods first resolve the class and property behind a relation, then
 * pick the column or the table to match. They then build SQL text and run it through the shared
 * database object. The readers turn result rows back into relation objects, or fill the reference
 * values of loaded instances, by column position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The manager of relationships storage.
    /// </summary>
    public class AlfaRelationManager
    {
        /// <summary>
        /// Database that every statement runs on. It is taken from the model source, or given
        /// separately by the second constructor.
        /// </summary>
        protected AlfaDatabase db;
        /// <summary>
        /// Model source used to resolve class ids and class names into classes, and property names
        /// into properties, before SQL is built.
        /// </summary>
        protected AlfaModelSource ms;
        /// <summary>
        /// Only some statements use this constant; many SQL strings below write the table name out
        /// as RELATIONS, so those would not follow a change here.
        /// </summary>
        public const string TABLE_NAME = "RELATIONS";

        /// <summary>
        /// Uses the model source's own database for all storage work.
        /// </summary>
        public AlfaRelationManager(AlfaModelSource aMs)
        {
            ms = aMs;
            db = ms.DB;
        }

        /// <summary>
        /// Lets the relations be stored in a database other than the model source's.
        /// DeleteToClassRefs still looks up classes through db.ModelSource, which can then differ
        /// from ms.
        /// </summary>
        public AlfaRelationManager(AlfaModelSource aMs, AlfaDatabase aDb)
        {
            ms = aMs;
            db = aDb;
        }

        #region Creating Database

        /// <summary>
        /// Rebuilds the table from scratch, so any existing relation rows are lost. The column
        /// order FROMREF, PROPERTY, TOREF, INTEGRITYP matters, because ReadRelations and
        /// ReadInstanceRelations read SELECT * results by position 0 to 3.
        /// </summary>
        public virtual void CreateTable()
        {
            // DeleteTable swallows errors, so a table that does not exist yet does not stop the
            // create.
            DeleteTable();

            AlfaDbTable tblDef = new AlfaDbTable(TABLE_NAME);
            tblDef.AddColumn(new AlfaDbColumn("FROMREF", AlfaDbColumnType.String, 20, true));
            tblDef.AddColumn(new AlfaDbColumn("PROPERTY", AlfaDbColumnType.UnicodeString, 64, true));
            tblDef.AddColumn(new AlfaDbColumn("TOREF", AlfaDbColumnType.String, 20, true));
            tblDef.AddColumn(new AlfaDbColumn("INTEGRITYP", AlfaDbColumnType.Integer, 0, true));

            // The primary key spans FROMREF, TOREF and PROPERTY, so the same link from one
            // instance through one property to one target can be stored only once.
            AlfaDbIndex index = new AlfaDbIndex("REL_KEY", AlfaDbIndexType.Primary, false, false);
            index.AddColumn("FROMREF", 1);
            index.AddColumn("TOREF", 3);
            index.AddColumn("PROPERTY", 2);
            tblDef.AddIndex(index);

            // The database object turns the table definition into SQL for its own driver.
            string sql = db.GetTableCreateSqlQuery(tblDef);
            db.ExecuteSql(sql);

            // -- for speed reasons
            sql = "CREATE INDEX REL_TOREF_KEY ON RELATIONS (TOREF)";
            db.ExecuteSql(sql);
            sql = "CREATE INDEX REL_FROMREF_KEY ON RELATIONS (FROMREF)";
            db.ExecuteSql(sql);

            // The trigger is created last, after the table and its indexes exist.
            db.CreateRelationsIntegrityTrigger();
        }
        /// <summary>
        /// Errors are logged at debug level and not rethrown, so callers can drop the table whether
        /// or not it exists.
        /// </summary>
        public virtual void DeleteTable()
        {
            try
            {
                db.DeleteTable(TABLE_NAME);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }
        }

        /// <summary>
        /// The base implementation does nothing and reports false.
        /// </summary>
        public virtual bool CreateTableIndexes()
        {
            return false;
        }
        /// <summary>
        /// The base implementation does nothing and reports false.
        /// </summary>
        public virtual bool DropAllTableIndexes()
        {
            return false;
        }

        #endregion

        #region Insert methods
        /// <summary>
        /// Returns how many relations were stored. On SQL Server each relation is checked for
        /// existing endpoint rows first. Other drivers insert without the check.
        /// </summary>
        public virtual int InsertRelationsWithCheck(AlfaClass aClass, AlfaRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaRelation aRel = relations[i];

                // The check builds T-SQL IF EXISTS statements, so it is used only for the SQL
                // Server driver.
                if (this.db.DriverType == AlfaDbDriverType.SqlServer)
                {
                    if (InsertRelationWithCheck(aClass, aRel))
                        res++;
                }
                else
                {
                    if (InsertRelationInternal(aClass, aRel))
                        res++;
                }
            }
            return res;
        }

        /// <summary>
        /// Inserts each relation on its own through InsertRelationInternal and counts the ones that
        /// reported affected rows.
        /// </summary>
        public virtual int InsertRelations(AlfaClass aClass, AlfaRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaRelation aRel = relations[i];

                if (InsertRelationInternal(aClass, aRel))
                    res++;
            }
            return res;
        }

        /// <summary>
        /// Looks up each relation's class from its FromRef, so one array may hold relations of
        /// several classes. Relations with an unknown class or a non-persistent property give empty
        /// SQL and are skipped.
        /// </summary>
        public virtual int InsertRelations(AlfaRelationArray relations)
        {
            int effectedRows = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaRelation aRel = relations[i];
                string sql = this.GetInsertRelationSql(aRel);
                if (!string.IsNullOrEmpty(sql))
                {
                    // On Oracle the statement is wrapped in a BEGIN ... END anonymous block before
                    // it is run.
                    if (db.DriverType == AlfaDbDriverType.Oracle)
                    {
                        try
                        {
                            // A failing statement is logged and skipped, so the loop goes on and
                            // the failure adds nothing to the count.
                            effectedRows += db.ExecuteSql("BEGIN\n" + sql + ";\nEND;");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            effectedRows += db.ExecuteSql(sql);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }

                    }
                }
            }
            // The sum of rows that ExecuteSql reported, not the number of relations. Skipped or
            // failed relations add zero.
            return effectedRows;
        }

        /// <summary>
        /// Returns an empty string when the source class is unknown or the property is not
        /// persistent. Callers treat that as "nothing to store".
        /// </summary>
        private string GetInsertRelationSql(AlfaRelation aRel)
        {
            AlfaClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
            if (aClass == null)
                return "";

            string sql = "";
            // PropId is an index into the class's GlobalProperties list, not a property id.
            AlfaProperty aProp = aClass.GlobalProperties[aRel.PropId];
            if (!aProp.IsPersistent)
                return "";

            // A single reference is written into the owner's own row. Every other property type is
            // stored as a RELATIONS row.
            if (aProp.Type == AlfaValueType.Reference)
            {
                sql = "UPDATE " + aClass.DBTableName + " SET " + aClass.DBFieldName(aProp) +
                    " = " + "'" + aRel.ToRef.ToString() + "'" +
                    " WHERE REFSTR = " + "'" + aRel.FromRef.ToString() + "'";
            }
            else
            {

                int integrityp = 0;
                if (aProp.IsIntegrity)
                    integrityp = 1;

                // The N'' prefix makes the property name a Unicode literal, which matches the
                // UnicodeString PROPERTY column. INTEGRITYP is 1 only for integrity properties.
                sql = "INSERT INTO RELATIONS " +
                        " (FROMREF, PROPERTY, TOREF, INTEGRITYP) " +
                        String.Format(" VALUES( '{0}', N'{1}', '{2}', {3} )",
                        aRel.FromRef, aProp.Name, aRel.ToRef, integrityp);
            }

            return sql;
        }

        /// <summary>
        /// Resolves the property by name. It skips static, non-persistent and non-reference
        /// properties. Here only ReferenceArray goes to RELATIONS, and any other reference type
        /// updates the owner's column.
        /// </summary>
        private string GetInsertRelationSql(AlfaSlimRelation aRel)
        {
            AlfaClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
            if (aClass == null)
                return "";

            AlfaProperty aProp = aClass.GetProperty(aRel.Property);
            if (aProp.IsStatic || !aProp.IsPersistent || !aProp.IsReference())
                return "";

            string sql = "";
            if (aProp.Type == AlfaValueType.ReferenceArray)
            {
                int integrityp = 0;
                if (aProp.IsIntegrity)
                    integrityp = 1;

                sql =
                    "INSERT INTO RELATIONS " +
                    " ( FROMREF, PROPERTY, TOREF, INTEGRITYP ) " +
                    $" VALUES ('{aRel.FromRef}', N'{aProp.Name}', '{aRel.ToRef}', {integrityp} )";
            }
            else
            {
                sql = "UPDATE " + aClass.DBTableName + " SET " + aClass.DBFieldName(aProp) +
                        " = " + "'" + aRel.ToRef.ToString() + "'" +
                        " WHERE REFSTR = " + "'" + aRel.FromRef.ToString() + "'";
            }

            return sql;
        }

        /// <summary>
        /// Returns true if at least one statement affected a row. Errors are logged per relation
        /// and do not stop the loop.
        /// </summary>
        public virtual bool InsertRelations(AlfaSlimRelationArray relations)
        {
            int effectedRows = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaSlimRelation aRel = relations[i];
                string sql = GetInsertRelationSql(aRel);
                if (!string.IsNullOrEmpty(sql))
                {

                    if (db.DriverType == AlfaDbDriverType.Oracle)
                    {
                        try
                        {
                            effectedRows += db.ExecuteSql("BEGIN\n" + sql + ";\nEND;");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            effectedRows += db.ExecuteSql(sql);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }

                    }
                }
            }

            if (effectedRows > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Builds the same SQL as GetInsertRelationSql(AlfaRelation), but for a class the caller
        /// has already resolved. It does no class lookup, so aClass must be the class of
        /// aRel.FromRef.
        /// </summary>
        private string GetInsertRelationInternalSql(AlfaClass aClass, AlfaRelation aRel)
        {
            AlfaProperty aProp = aClass.GlobalProperties[aRel.PropId];
            if (!aProp.IsPersistent)
                return "";

            string sql = "";
            if (aProp.Type == AlfaValueType.Reference)
            {
                sql = "UPDATE " + aClass.DBTableName + " SET " + aClass.DBFieldName(aProp) +
                    " = " + "'" + aRel.ToRef.ToString() + "'" +
                    " WHERE REFSTR = " + "'" + aRel.FromRef.ToString() + "'";
            }
            else
            {
                int integrityp = 0;
                if (aProp.IsIntegrity)
                    integrityp = 1;

                sql = "INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF,INTEGRITYP) " +
                    $"VALUES( '{aRel.FromRef}', N'{aProp.Name}', '{aRel.ToRef}', {integrityp} )";
            }
            return sql;
        }

        /// <summary>
        /// Runs the statements in batches of up to 50 per database call. For example, 120 relations
        /// run as three calls of 50, 50 and 20 statements. Returns the summed affected-row counts.
        /// </summary>
        public int InsertRelationsInternal(AlfaClass aClass, AlfaRelationArray aRels)
        {
            int effectedRows = 0;
            AlfaStrArray sqls = new AlfaStrArray(100);

            for (int i = 0; i < aRels.Count; i++)
            {
                string sql = GetInsertRelationInternalSql(aClass, aRels[i]);
                if (sql == "")
                    continue;

                // Each statement gets its own terminator so that several can be joined into one
                // command text.
                sqls.Add(sql + ";");

                // To avoid too complex sqls combination
                if (sqls.Count >= 50)
                {
                    if (db.DriverType == AlfaDbDriverType.Oracle)
                    {
                        try
                        {
                            // Oracle needs the joined statements inside one BEGIN ... END block.
                            // If the batch fails, it is logged and its rows are not counted.
                            effectedRows += db.ExecuteSql("BEGIN\n" + sqls.ToText("\n") + "\nEND;");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Other drivers get the statements as one multi-statement text,
                            // separated by line breaks.
                            effectedRows += db.ExecuteSql(sqls.ToText("\r\n"));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                        }

                    }
                    sqls.Clear();
                }
            }

            // Sends what is left after the loop, which is fewer than 50 statements. Nothing is
            // sent when every relation was skipped.
            if (sqls.Count > 0)
            {
                if (db.DriverType == AlfaDbDriverType.Oracle)
                {
                    try
                    {
                        effectedRows += db.ExecuteSql("BEGIN\n" + sqls.ToText("\n") + "\nEND;");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    }
                }
                else
                {
                    try
                    {
                        effectedRows += db.ExecuteSql(sqls.ToText("\r\n"));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    }
                }
                sqls.Clear();
            }

            return effectedRows;

        }

        /// <summary>
        /// Stores one relation and reports true only when the database reports affected rows.
        /// Exceptions are logged and turned into false.
        /// </summary>
        public virtual bool InsertRelationInternal(AlfaClass aClass, AlfaRelation aRel)
        {
            string sql = GetInsertRelationInternalSql(aClass, aRel);
            try
            {
                return db.ExecuteSql(sql) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false without touching the database when the property is not persistent or the
        /// target class is unknown. Otherwise the SQL itself checks, by ALFA_INSTID, that the
        /// endpoint rows exist before it writes.
        /// </summary>
        public virtual bool InsertRelationWithCheck(AlfaClass aClass, AlfaRelation aRel)
        {
            AlfaProperty aProp = aClass.GlobalProperties[aRel.PropId];
            if (!aProp.IsPersistent)
                return false;

            AlfaClass toClass = ms.FindClassById(aRel.ToRef.ClassId);
            if (toClass == null)
                return false;

            string sql = "";
            if (aProp.Type == AlfaValueType.Reference)
            {
                // For a single reference, only the target row must exist. The owner row is then
                // updated by its instance id, not by REFSTR.
                sql = "IF EXISTS (SELECT ALFA_INSTID FROM {0} WHERE ALFA_INSTID = {1})\r\n" +
                    "UPDATE {2} SET {3} = '{4}' WHERE ALFA_INSTID = {5}";
                sql = string.Format(sql, toClass.DBTableName, aRel.ToRef.InstanceId, aClass.DBTableName, aClass.DBFieldName(aProp), aRel.ToRef, aRel.FromRef.InstanceId);
            }
            else
            {
                int integrityp = 0;
                if (aProp.IsIntegrity)
                    integrityp = 1;

                // For an array link, both the source and the target rows must exist before the
                // RELATIONS row is inserted. Nested IF EXISTS guards make the insert a no-op
                // otherwise, which gives 0 rows and a false result.
                sql = "IF EXISTS (SELECT ALFA_INSTID FROM {0} WHERE ALFA_INSTID = {1})\r\n" +
                    "IF EXISTS (SELECT ALFA_INSTID FROM {2} WHERE ALFA_INSTID = {3})\r\n" +
                    "INSERT INTO {4} (FROMREF,PROPERTY,TOREF,INTEGRITYP) VALUES( '{5}'," +
                    "N'{6}','{7}',{8} )";
                sql = string.Format(sql, aClass.DBTableName, aRel.FromRef.InstanceId, toClass.DBTableName, aRel.ToRef.InstanceId,
                    AlfaRelationManager.TABLE_NAME, aRel.FromRef, aProp.Name, aRel.ToRef, integrityp);
            }

            try
            {
                return db.ExecuteSql(sql) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                return false;
            }
        }



        /// <summary>
        /// Replaces every RELATIONS row that starts at aRef with the given set. Only array links
        /// are cleared, so single-reference columns keep their values unless the new relations
        /// overwrite them.
        /// </summary>
        public virtual int UpdateRelationsComplete(AlfaReference aRef, AlfaRelationArray relations)
        {
            DeleteInstanceRelations(aRef);
            return InsertRelations(relations);
        }
        #endregion

        #region Read methods

        /// <summary>
        /// Reads the links of one property of one instance. A single reference comes from the
        /// owner's column and gives zero or one relation. An array property comes from RELATIONS.
        /// </summary>
        public virtual AlfaRelationArray ReadInstanceRelations(AlfaClass aClass, AlfaReference aRef, int aPropId)
        {
            AlfaProperty aProp = aClass.GlobalProperties[aPropId];
            if (aProp.Type == AlfaValueType.Reference)
            {
                AlfaRelationArray result = new AlfaRelationArray();

                string embededSql = "SELECT " + aClass.DBFieldName(aProp) +
                    " FROM " + aClass.DBTableName +
                    " WHERE REFSTR = '" + aRef + "'";

                using var reader = db.CreateReader();
                reader.Execute(embededSql);
                // Only the first row is used. A NULL column gives an empty result, not a relation
                // with an empty target.
                if (reader.NextRecord())
                {
                    bool isNull = false;
                    string resStr = reader.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        AlfaRelation rel = new AlfaRelation(aRef, aPropId, new AlfaReference(resStr));
                        result.Add(rel);
                    }
                }

                return result;
            }

            // Rows are turned into relations by ReadRelations, which drops rows whose property
            // name the source class does not know.
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "'" +
                " AND PROPERTY = '" + aProp.Name + "'";

            return ReadRelations(sql);
        }

        /// <summary>
        /// Reads every array link that starts at aRef, sorted by property name.
        /// </summary>
        public virtual AlfaRelationArray ReadInstanceRelations(AlfaReference aRef)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "' ORDER BY PROPERTY";
            return ReadRelations(sql);
        }

        /// <summary>
        /// Fills the reference-array values of already-loaded instances in place, first from the
        /// rows they own. It then fills shadow properties from rows of other instances that point
        /// at them.
        /// </summary>
        public virtual void ReadInstanceRelations(AlfaInstRefArray iRefs, AlfaClass aClass)
        {
            // Remove repeated
            var instHash = iRefs.Cast<AlfaInstRef>().Select(iRef => iRef.Instance).Where(inst => inst != null)
                                  .GroupBy(ai => ai.Reference).ToDictionary(g => g.Key, g => g.ToList());

            if (!instHash.Any()) return;

            string sql;

            // The database splits the keys into IN-lists of a size it can handle, so large sets
            // become several queries.
            foreach (string chunk in db.GetSizeAwareInExpressions(instHash.Keys))
            {
                sql = $"SELECT PROPERTY,TOREF,FROMREF FROM {TABLE_NAME} WHERE FROMREF IN ({chunk})";

                try
                {
                    using var rReader = db.CreateReader();
                    rReader.Execute(sql);
                    while (rReader.NextRecord())
                    {
                        bool isNull;
                        string propName = rReader.GetStringField(0, out isNull);

                        var toRef = rReader.GetReferenceField(1, out isNull);
                        var fromRef = rReader.GetReferenceField(2, out isNull);

                        // The link is added to every instance with that reference whose value for
                        // the property is a ReferenceArray. Instances without such a value get
                        // nothing.
                        foreach (var val in instHash[fromRef].Select(inst => inst.GetValue(propName)).Where(val => val != null && val.Type == AlfaValueType.ReferenceArray))
                        {
                            ((AlfaRefCValue)val).Add(toRef);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are written to the console and rethrown, so a failing chunk stops the
                    // whole load.
                    Console.WriteLine(e);
                    throw;
                }
            }


            //TO REF!
            var shadowProps = aClass.GlobalProperties.Select(aProp => aProp).Where(val => val.IsShadow).ToArray();

            if (shadowProps.Count() == 0)
                return;

            //We need ShadowPropList as well!
            AlfaStrArray arraytoRefProps = new AlfaStrArray();
            for(int i=0; i<shadowProps.Count();i++)
            {
                AlfaProperty aProp = shadowProps[i];

                if (aProp == null)
                    continue;

                AlfaProperty shadow = ms.ClassModelManager.GetBackProperty(aProp); 
                // A single-reference shadow whose back property is an array gets a fresh, empty
                // AlfaRefCValue on every instance. That gives the TOREF pass below a
                // ReferenceArray value to append to.
                if (shadow != null && shadow.Type == AlfaValueType.ReferenceArray && aProp.Type == AlfaValueType.Reference)
                {
                    foreach (var inst in instHash.Values)
                    {
                        if (inst != null)
                        {
                            for (int j = 0; j < inst.Count; j++)
                            {
                                // The index is looked up in each instance's own class, since
                                // instances sharing a reference may have different class objects.
                                var idx = inst[j].Class.GlobalProperties.FindIndex(p => p.Name == aProp.Name);
                                inst[j].Properties[idx] = new AlfaRefCValue();
                            }
                        }
                    }
                }

                if (shadow != null && aProp.Type == AlfaValueType.ReferenceArray)
                {
                    arraytoRefProps.Add(aProp.Name);
                }
            }

            foreach (string chunk in db.GetSizeAwareInExpressions(instHash.Keys))
            {
                // Second pass: rows pointing at the loaded instances. The FROMREF of each row
                // becomes a value of the matching shadow property.
                sql = $"SELECT PROPERTY,TOREF,FROMREF FROM {TABLE_NAME} WHERE TOREF IN ({chunk})";

                try
                {
                    using var rReader = db.CreateReader();
                    rReader.Execute(sql);
                    while (rReader.NextRecord())
                    {
                        bool isNull;
                        string propName = rReader.GetStringField(0, out isNull);

                        var toRef = rReader.GetReferenceField(1, out isNull);
                        var fromRef = rReader.GetReferenceField(2, out isNull);

                        // A row is matched to a shadow property whose BackReference equals the
                        // stored property name. Rows no shadow property answers are skipped.
                        var prop = shadowProps.FirstOrDefault(p => p.BackReference.Equals(propName));
                        if (prop == null)
                            continue;

                        // Only values that are ReferenceArray receive the source reference, which
                        // includes the ones reset to an empty AlfaRefCValue above.
                        foreach (var val in instHash[toRef].Select(inst => inst.GetValue(prop.Name)).Where(val => val != null && val.Type == AlfaValueType.ReferenceArray))
                        {
                            ((AlfaRefCValue)val).Add(fromRef);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }

            // Array shadows backed by single-reference columns are not in RELATIONS, so a separate
            // pass reads them from the owning tables.
            CheckRefArrayToRefShadowProps(shadowProps, ref instHash, arraytoRefProps);
        }

        /// <summary>
        /// For each array shadow property named in arraytoRefProps, it looks through every class
        /// that carries the back property as a single-reference column. It selects the rows whose
        /// column points at a loaded instance and appends each row's REFSTR to that instance's
        /// shadow array.
        /// </summary>
        private void CheckRefArrayToRefShadowProps(AlfaProperty[] shadowProps, ref Dictionary<AlfaReference, List<AlfaInstance>> instHash, AlfaStrArray arraytoRefProps)
        {
            for (int i = 0; i < shadowProps.Count(); i++)
            {
                AlfaProperty prop = shadowProps[i];

                if (prop == null)
                    continue;

                if (prop.Type == AlfaValueType.ReferenceArray && arraytoRefProps.Contains(prop.Name))
                {
                    foreach (string cr in this.db.GetSizeAwareInExpressions(instHash.Keys))
                    {
                        string sql = "";
                        AlfaClassArray aClasses = ms.ClassModelManager.GetBackPropertyClasses(prop);
                        // When GetBackPropertyClasses returns null, the lifted comparison k < null
                        // is false and the loop does not run.
                        for (int k = 0; k < aClasses?.Count; k++)
                        {
                            AlfaClass aClass = aClasses[k];
                            if (aClass == null)
                                continue;

                            AlfaProperty aProp = aClass.GlobalProperties.Find(prop.BackReference);
                            if (aProp != null && aProp.Type == AlfaValueType.Reference)
                            {

                                // TOREF here is the owner class's reference column and FROMREF is
                                // the row's own REFSTR. Both are aliased so the reader can take
                                // them by position.
                                sql = $"SELECT {aProp.TechName} AS TOREF, REFSTR AS FROMREF FROM {aClass.DBTableName} WHERE {aProp.TechName} IN ({cr})";

                                try
                                {
                                    using var rReader = db.CreateReader();
                                    rReader.Execute(sql);
                                    while (rReader.NextRecord())
                                    {
                                        var propName = aProp.Name;

                                        var toRef = rReader.GetReferenceField(0, out bool isNull);
                                        var fromRef = rReader.GetReferenceField(1, out isNull);

                                        // The key exists because the IN-list held only loaded
                                        // references.
                                        var inst = instHash[toRef];

                                        for (int j = 0; j < inst.Count; j++)
                                        {
                                            var aInst = inst[j];
                                            if (aInst == null || aInst.Class == null)
                                                continue;

                                            var propA = aInst.Class.GlobalProperties.Find(prop.Name);
                                            if (prop != null && prop.Type == AlfaValueType.ReferenceArray)
                                            {
                                                // A missing array value is created, and PutValue
                                                // stores it back on the instance, so the first link
                                                // found also creates the value.
                                                AlfaRefCValue refVal = aInst.GetRefCValue(prop.Name);
                                                if (refVal == null)
                                                    refVal = new AlfaRefCValue();
                                                refVal.Add(fromRef);
                                                aInst.PutValue(prop.Name, refVal);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like ReadRelations, but the property index is resolved against the given instance's
        /// class. Rows whose property name is unknown are still returned, with PropId -1.
        /// </summary>
        public virtual AlfaRelationArray ReadInstanceRelations(AlfaInstance anInst)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + anInst.Reference + "' ORDER BY PROPERTY";
            AlfaRelationArray relations = new AlfaRelationArray();
            using (var reader = db.CreateReader())
            {
            reader.Execute(sql);
            string fromRef = "";
            string toRef = "";
            string propName = "";
            bool isNull = false;
            while (reader.NextRecord())
            {
                fromRef = reader.GetStringField(0, out isNull);
                propName = reader.GetStringField(1, out isNull);
                toRef = reader.GetStringField(2, out isNull);
                // INTEGRITYP is read by position 3, so this depends on the RELATIONS column order
                // set up in CreateTable.
                int integrityType = reader.GetIntField(3, out isNull);

                AlfaRelation rel = new AlfaRelation(new AlfaReference(fromRef));
                rel.ToRef = new AlfaReference(toRef);
                AlfaClass aClass = anInst.Class;
                rel.PropId = aClass.GetPropertyIndex(propName);

                if (integrityType == 0)
                    rel.IsIntegrity = false;
                else
                    rel.IsIntegrity = true;

                relations.Add(rel);
            }
            }

            return relations;
        }

        /// <summary>
        /// Builds a data set with one row per reference and one ReferenceArray column per
        /// comma-separated property name. For example, props "Owner,Tags" gives the columns Owner
        /// and Tags.
        /// </summary>
        public virtual AlfaDataSet GetRelationsDataSet(AlfaRefArray refs, string props)
        {
            AlfaStrArray lstProps = new AlfaStrArray(props, ',');
            AlfaDataSet res = new AlfaDataSet();
            res.ModelSource = ms;
            for (int i = 0; i < lstProps.Count; i++) //добавляем колонки
                res.AddColumn(lstProps[i], AlfaValueType.ReferenceArray, false);

            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference aRef = refs[i];
                // The row is added before the class lookup, so a reference with an unknown class
                // still gets an empty row and row positions match refs.
                res.AddEmptyRow(aRef);
                AlfaClass iClass = ms.FindClassById(aRef.ClassId);
                if (iClass == null)
                    continue;

                for (int j = 0; j < lstProps.Count; j++)
                {
                    int propId = iClass.GetPropertyIndex(lstProps[j]);
                    // Unlike the skip-on-unknown readers, an unknown property name here throws and
                    // stops the whole data set.
                    if (propId == -1)
                        throw new AlfaCoreException(String.Format(Tr.Translate("The property does not exist {0} {1}."), iClass.Name, lstProps[j]));

                    //если это свойство - ссылка, то сами свойства мы не читаем из базы
                    //(ReadPrimaryProperties отрабатывает только с простыми значениями)
                    AlfaRelationArray relations = null;
                    AlfaProperty prop = iClass.GlobalProperties[propId];
                    if (prop.Type == AlfaValueType.Reference)
                    {
                        // Single references come from the owner's column, and arrays from
                        // RELATIONS. Both give relation arrays that become reference lists.
                        relations = ReadEmbededRelation(iClass, aRef, propId);
                    }
                    else
                    {
                        string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "'" +
                            " AND PROPERTY = '" + prop.Name + "'";
                        relations = ReadRelations(sql);
                    }

                    if (relations.Count > 0)
                    {
                        AlfaRefArray pVal = relations.ToReferences();
                        // The row just added is always the last one, so Count - 1 addresses it.
                        res.SetValue(res.Count - 1, lstProps[j], pVal);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Reads a single-reference column of one instance as relations. Each non-NULL value in the
        /// result becomes one relation carrying the given property index.
        /// </summary>
        public virtual AlfaRelationArray ReadEmbededRelation(AlfaClass aClass, AlfaReference aRef, int aPropIndex)
        {
            AlfaProperty aProp = aClass.GlobalProperties[aPropIndex];

            string sql = "SELECT " + aClass.DBFieldName(aProp) +
                " FROM " + aClass.DBTableName +
                " WHERE REFSTR = '" + aRef + "'";

            AlfaRelationArray result = new AlfaRelationArray();
            using (var reader = db.CreateReader())
            {
                reader.Execute(sql);

                bool isNull = false;
                while (reader.NextRecord())
                {
                    string resStr = reader.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        AlfaRelation rel = new AlfaRelation(aRef);
                        rel.ToRef = new AlfaReference(resStr);
                        rel.PropId = aPropIndex;
                        result.Add(rel);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads only the links stored with INTEGRITYP = 1, which the insert methods write for
        /// properties marked IsIntegrity.
        /// </summary>
        public virtual AlfaRelationArray ReadInstanceIntegrityRelations(AlfaReference aRef)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "' AND INTEGRITYP = 1";
            return ReadRelations(sql);
        }

        /// <summary>
        /// Reads all array links that point at aRef, from whatever instance or class they start.
        /// </summary>
        public virtual AlfaRelationArray ReadToInstanceRelations(AlfaReference aRef)
        {
            AlfaRelationArray relationArray = new AlfaRelationArray();
            string sql = "SELECT * FROM RELATIONS WHERE TOREF = '" + aRef + "'";
            return ReadRelations(sql);
        }

        /// <summary>
        /// Reads only the first row of the COUNT query. The result is true for any non-zero count,
        /// and false when the count is 0 or no row comes back.
        /// </summary>
        public virtual bool RelationsFromExist(AlfaReference aRef)
        {
            string sql = "SELECT COUNT(FROMREF) FROM RELATIONS WHERE FROMREF = '" + aRef + "'";

            using var reader = db.CreateReader();
            reader.Execute(sql);

            int cnt = 0;
            while (reader.NextRecord())
            {
                bool isNull = false;
                cnt = reader.GetIntField(0, out isNull);
                break;
            }

            if (cnt != 0)
                return true;

            return false;
        }
        /// <summary>
        /// Same as RelationsFromExist, but counts the rows that point at aRef.
        /// </summary>
        public virtual bool RelationsToExist(AlfaReference aRef)
        {
            string sql = "SELECT COUNT(TOREF) FROM RELATIONS WHERE TOREF = '" + aRef + "'";

            using var reader = db.CreateReader();
            reader.Execute(sql);

            int cnt = 0;
            while (reader.NextRecord())
            {
                bool isNull = false;
                cnt = reader.GetIntField(0, out isNull);
                break;
            }

            if (cnt != 0)
                return true;

            return false;
        }

        #endregion

        #region Delete methods

        /// <summary>
        /// Removes every RELATIONS row that starts at aRef. Single-reference columns are not
        /// touched. Errors are printed to the console and reported as false.
        /// </summary>
        public virtual bool DeleteInstanceRelations(AlfaReference aRef)
        {
            try
            {
                string sql = "DELETE FROM RELATIONS WHERE FROMREF = '" + aRef + "'";
                db.ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Removes every RELATIONS row that points at aRef. Columns in other tables that refer to
        /// it stay as they are.
        /// </summary>
        public virtual bool DeleteToInstanceRelations(AlfaReference aRef)
        {
            try
            {
                string sql = "DELETE FROM RELATIONS WHERE TOREF = '" + aRef + "'";
                db.ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each relation's class comes from its FromRef, and relations of unknown classes are
        /// skipped. Returns how many deletions reported affected rows.
        /// </summary>
        public virtual int DeleteRelations(AlfaRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaRelation aRel = relations[i];
                AlfaClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
                if (aClass == null)
                    continue;

                if (DeleteRelationInternal(aClass, aRel))
                    res++;
            }
            return res;
        }

        /// <summary>
        /// Slim relations name their property, so the name is turned into an index first. Names the
        /// class lacks are skipped.
        /// </summary>
        public virtual int DeleteRelations(AlfaSlimRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaSlimRelation aRel = relations[i];
                AlfaClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
                if (aClass == null)
                    continue;


                int propId = aClass.GetPropertyIndex(aRel.Property);
                if (propId == -1)
                    continue;

                AlfaRelation relation = new AlfaRelation(aRel.FromRef, aRel.ToRef, propId);

                if (DeleteRelationInternal(aClass, relation))
                    res++;
            }
            return res;
        }

        /// <summary>
        /// Uses the given class for every relation, so all of them must start at instances of
        /// aClass.
        /// </summary>
        public virtual int DeleteRelations(AlfaClass aClass, AlfaRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                AlfaRelation aRel = relations[i];
                if (DeleteRelationInternal(aClass, aRel))
                    res++;
            }
            return res;
        }

        /// <summary>
        /// Removes one link and then its reverse side. Single references are cleared to NULL and
        /// array links are deleted from RELATIONS. SQL errors are not caught here and reach the
        /// caller.
        /// </summary>
        protected virtual bool DeleteRelationInternal(AlfaClass fromClass, AlfaRelation aRel)
        {
            AlfaProperty aProp = fromClass.GlobalProperties[aRel.PropId];
            int affectedRows = 0;
            string sql = "";
            if (aProp.Type == AlfaValueType.Reference)
            {
                sql = "UPDATE " + fromClass.DBTableName + " SET " + fromClass.DBFieldName(aProp) +
                    " = NULL WHERE REFSTR = " + "'" + aRel.FromRef + "'";
            }

            if (aProp.Type == AlfaValueType.ReferenceArray)
            {
                // Without a target, meaning ToRef is null or its ClassId is 0 or less, every
                // target of this property is deleted for the source instance, not just one link.
                sql = "DELETE FROM RELATIONS WHERE FROMREF = " + "'" + aRel.FromRef + "'" +
                    " AND PROPERTY = N'" + aProp.Name + "'";

                if (aRel.ToRef != null && aRel.ToRef.ClassId > 0)
                    sql += " AND TOREF = '" + aRel.ToRef + "'";
            }

            if (sql != "")
                affectedRows += db.ExecuteSql(sql);

            // A property with a BackReference has a mirror property on the target class. That side
            // is cleared too, so the two directions stay in step.
            if (aProp.BackReference != "" && aRel.ToRef != null)
            {
                AlfaClass toClass = ms.FindClassById(aRel.ToRef.ClassId);
                if (toClass == null)
                    return affectedRows > 0;

                aProp = toClass.GetProperty(aProp.BackReference);
                if (aProp == null)
                    return affectedRows > 0;

                sql = "";
                if (aProp.Type == AlfaValueType.Reference)
                {
                    // A single-reference back property is set to NULL on the target row without
                    // checking which instance it currently names.
                    sql = "UPDATE " + toClass.DBTableName + " SET " + toClass.DBFieldName(aProp) +
                        " = NULL WHERE REFSTR = " + "'" + aRel.ToRef + "'";
                }

                if (aProp.Type == AlfaValueType.ReferenceArray)
                {
                    // An array back property loses only the row from the target back to this
                    // source.
                    sql = "DELETE FROM RELATIONS WHERE FROMREF = " + "'" + aRel.ToRef + "'" +
                        " AND PROPERTY = N'" + aProp.Name + "' AND TOREF = '" + aRel.FromRef + "'";
                }

                if (sql != "")
                    affectedRows += db.ExecuteSql(sql);
            }

            // True when either side changed at least one row.
            return affectedRows > 0;

        }
        #endregion

        /// <summary>
        /// Deletes, in one statement, every row from fromRef whose property is one of the listed
        /// ones, whatever the target. Only PropId of each relation is used, so listing two targets
        /// of one property repeats the same condition.
        /// </summary>
        public void DeleteRelationsBulk(AlfaReference fromRef, AlfaRelationArray toRemoveBulk)
        {
            AlfaClass aClass = ms.FindClassById(fromRef.ClassId);
            if (aClass == null)
                return;

            string sql = $@"DELETE FROM {TABLE_NAME} WHERE FROMREF = {fromRef.ToSqlString()} AND (";

            for (int i = 0; i < toRemoveBulk.Count; i++)
            {
                var aProp = aClass.GlobalProperties[toRemoveBulk[i].PropId];
                sql += "PROPERTY = N'" + aProp.Name + "'";
                if (i < toRemoveBulk.Count - 1)
                    sql += " OR ";
            }

            sql += ")";
            db.ExecuteSql(sql);
        }

        /// <summary>
        /// Inserts all links in one multi-row INSERT. INTEGRITYP is not given, so those rows get
        /// the column's default handling.
        /// </summary>
        public void InsertRelationsBulk(AlfaReference fromRef, AlfaRelationArray toAddBulk)
        {
            AlfaClass aClass = ms.FindClassById(fromRef.ClassId);
            if (aClass == null)
                return;

            string sql = $@"INSERT INTO RELATIONS (FROMREF, PROPERTY, TOREF) VALUES";

            for (int i = 0; i < toAddBulk.Count; i++)
            {
                var aProp = aClass.GlobalProperties[toAddBulk[i].PropId];

                sql += $@"(N{fromRef.ToSqlString()}, '{aProp.Name}', {toAddBulk[i].ToRef.ToSqlString()})";

                if (i < toAddBulk.Count - 1)
                    sql += ",";
            }

            db.ExecuteSql(sql);
        }

        #region ForClass methods

        /// <summary>
        /// Source references of a class start with its id and a dash. For class 12 the pattern
        /// '12-%' matches its references, but not those of class 123, because the dash must follow
        /// right after the id.
        /// </summary>
        public virtual AlfaRelationArray ReadClassRelations(int classId)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF like '" + classId + "-%' " +
                "ORDER BY FROMREF,PROPERTY";
            return ReadRelations(sql);

        }

        /// <summary>
        /// Throws when the class id is unknown, because the lookup result is used directly.
        /// </summary>
        public virtual AlfaRelationArray ReadClassPropRelations(int aClassId, int aPropIndex)
        {
            AlfaProperty aProp = ms.FindClassById(aClassId).GlobalProperties[aPropIndex];

            string sql = "SELECT * FROM RELATIONS WHERE FROMREF like '" + aClassId + "-%' " +
                "AND PROPERTY = '" + aProp.Name + "' " +
                "ORDER BY FROMREF,PROPERTY";

            return ReadRelations(sql);
        }

        /// <summary>
        /// Builds one OR condition over the property names. An empty property list returns an empty
        /// array without querying.
        /// </summary>
        public virtual AlfaRelationArray ReadClassPropRelations(AlfaClass aClass, AlfaPropertyArray props)
        {
            string sFilter = "";
            for (int i = 0; i < props.Count; i++)
            {
                if (sFilter != "")
                    sFilter += " OR ";
                sFilter += " PROPERTY = '" + props[i].Name + "'";
            }
            if (sFilter == "")
                return new AlfaRelationArray();
            sFilter = " AND ( " + sFilter + " ) ";
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF like '" + aClass.Id + "-%' " +
                sFilter +
                "ORDER BY FROMREF,PROPERTY";

            return ReadRelations(sql);
        }

        /// <summary>
        /// Deletes the RELATIONS rows owned by instances of the class. Single-reference columns
        /// elsewhere are handled by DeleteToClassRefs.
        /// </summary>
        public virtual void DeleteClassRelations(int classId)
        {
            string sql = "DELETE FROM RELATIONS WHERE FROMREF like '" + classId + "-%'";
            db.ExecuteSql(sql);
            AlfaClass aClass = ms.FindClassById(classId);
            if (aClass == null)
                return;
        }

        /// <summary>
        /// Deletes every RELATIONS row that points at any instance of the class, using the same
        /// id-dash pattern.
        /// </summary>
        public virtual void DeleteToClassRelations(int classId)
        {
            string sql = "DELETE FROM RELATIONS WHERE TOREF like '" + classId + "-%'";
            db.ExecuteSql(sql);
        }

        /// <summary>
        /// Does nothing when the id is unknown.
        /// </summary>
        public virtual void DeleteToClassRefs(int aClassID)
        {
            AlfaClass aClass = ms.FindClassById(aClassID);
            if (aClass == null)
                return;

            DeleteToClassRefs(aClass);
        }

        /// <summary>
        /// Uses the class's RelationsInfo, which lists the classes and property names that may
        /// refer to it. Each persistent, non-static single-reference column in a class with a table
        /// is set to NULL where it points at this class. Array links are left to
        /// DeleteToClassRelations.
        /// </summary>
        public virtual void DeleteToClassRefs(AlfaClass aClass)
        {
            for (int i = 0; i < aClass.RelationsInfo.Count; i++)
            {
                ClassRelationInfo rel = aClass.RelationsInfo[i];

                AlfaClass rClass = db.ModelSource.FindClassByName(rel.ClassName);
                if (rClass == null || !rClass.HasTable)
                    continue;

                AlfaProperty rProp = rClass.GetProperty(rel.PropName);
                if (rProp == null)
                    continue;
                if (rProp.IsStatic || !rProp.IsPersistent)
                    continue;
                if (rProp.Type != AlfaValueType.Reference)
                    continue;

                string dbField = rClass.DBFieldName(rProp);
                string sql = $" UPDATE {rClass.DBTableName} SET {dbField} = NULL " +
                            $"WHERE {dbField} LIKE '{aClass.Id}-%'";
                db.ExecuteSql(sql);
            }

        }

        /// <summary>
        /// The map goes from a class name to an AlfaIntArray of property indices. Each listed
        /// column is set to NULL where it points at aClass. The class itself and indices beyond the
        /// property count are skipped.
        /// </summary>
        protected virtual void DeleteEmptyTypeRefs(Hashtable emptyTypeInfoRefDefMap,
            AlfaClass aClass)
        {
            IDictionaryEnumerator Enu = emptyTypeInfoRefDefMap.GetEnumerator();
            while (Enu.MoveNext())
            {
                string className = (string)Enu.Key;
                AlfaClass cClass = ms.FindClassByName(className);
                if (cClass == null)
                    continue;
                if (cClass.Equals(aClass))
                    continue;
                AlfaIntArray propList = (AlfaIntArray)Enu.Value;

                for (int i = 0; i < propList.Count; i++)
                {
                    string sql = " UPDATE " + cClass.DBTableName + " SET ";
                    int propCounter = propList[i];
                    if (propCounter >= cClass.GlobalProperties.Count)
                        continue;
                    AlfaProperty aProp = cClass.GlobalProperties[propCounter];

                    string dbField = cClass.DBFieldName(aProp.Name);
                    sql += dbField + " = NULL ";

                    sql += " WHERE " + dbField +
                        " like '" + aClass.Id + "-%'";

                    db.ExecuteSql(sql);
                }
            }
        }

        /// <summary>
        /// refDefMap is keyed by parent class name, and each value is a Hashtable from a referring
        /// class name to property indices. The listed columns are set to NULL where they point at
        /// the child class. The indices must be valid for that class, as they are used without a
        /// range check.
        /// </summary>
        protected virtual void DeleteToChildClassRefs(Hashtable refDefMap, AlfaClass childClass, AlfaClass parentClass)
        {
            if (refDefMap.Contains(parentClass.Name))
            {
                Hashtable childrenRefsMap = (Hashtable)refDefMap[parentClass.Name];
                IDictionaryEnumerator Enu = childrenRefsMap.GetEnumerator();

                while (Enu.MoveNext())
                {

                    string className = (string)Enu.Key;

                    AlfaClass rfClass = ms.FindClassByName(className);
                    if (rfClass == null)
                        continue;

                    AlfaIntArray propList = (AlfaIntArray)Enu.Value;

                    for (int i = 0; i < propList.Count; i++)
                    {
                        string sql = " UPDATE " + rfClass.DBTableName + " SET ";
                        AlfaProperty aProp = rfClass.GlobalProperties[propList[i]];
                        {
                            string dbField = rfClass.DBFieldName(aProp.Name);
                            sql += dbField + " = NULL ";

                            sql += " WHERE " + dbField +
                                " like '" + childClass.Id + "-%'";

                            db.ExecuteSql(sql);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks each relation with Flag 1 if the exact source, property and target row exists in
        /// RELATIONS, and Flag 0 otherwise. Returns how many were found.
        /// </summary>
        public virtual int CheckRelations(AlfaRelationArray aRels)
        {
            int p = 0;
            for (int i = 0; i < aRels.Count; i++)
            {
                AlfaRelation aRel = aRels[i];

                //инициализируем флаг результата
                aRel.Flag = 0;

                // Throws if the source class id is unknown, because the lookup result is used
                // directly.
                AlfaProperty aProp = ms.FindClassById(aRel.FromRef.ClassId).GlobalProperties[aRel.PropId];
                string sql = "SELECT * FROM RELATIONS " +
                    "WHERE FROMREF = '" + aRels[i].FromRef + "' " +
                    "AND PROPERTY = '" + aProp.Name + "' " +
                    "AND TOREF = '" + aRel.ToRef + "'";

                using var reader = db.CreateReader();
                reader.Execute(sql);
                reader.Init();
                if (reader.NextRecord())
                {
                    aRels[i].Flag = 1;
                    p++;
                }
            }
            return p;
        }

        #endregion

        /// <summary>
        /// The caller's query must return FROMREF, PROPERTY, TOREF and INTEGRITYP as its first four
        /// columns, because ReadRelations reads by position.
        /// </summary>
        public AlfaRelationArray GetRelationsBySql(string aNativeSql)
        {
            return ReadRelations(aNativeSql);
        }

        /// <summary>
        /// Deletes the exact source, property and target row and returns the number of rows
        /// removed. An unknown source class throws.
        /// </summary>
        public int DeleteRelationFromTable(AlfaRelation aRel)
        {
            AlfaProperty aProp = ms.FindClassById(aRel.FromRef.ClassId).GlobalProperties[aRel.PropId];
            string sql = "DELETE FROM RELATIONS " +
                         "WHERE FROMREF = '" + aRel.FromRef + "' " +
                         "AND PROPERTY = N'" + aProp.Name + "' " +
                         "AND TOREF = '" + aRel.ToRef + "'";
            return db.ExecuteSql(sql);
        }

        /// <summary>
        /// Deletes RELATIONS rows that no longer fit the model or data and returns the number of
        /// rows removed. A row goes when its property index is out of range or not a reference
        /// array, or when its source or target instance is not among the references loaded for its
        /// class.
        /// </summary>
        public int RescanRelations()
        {
            // Maps each class id to the references loaded for that class. A class without a table
            // gets an empty map, so links from or to it are treated as dangling. Hashtable.Add
            // throws if two classes share an id.
            Hashtable classGUIDsMap = new Hashtable();
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                AlfaClass aClass = ms.Classes[i];
                Hashtable guidsM = new Hashtable();
                if (aClass.HasTable)
                    db.CreateReferenceGuidMap(aClass, guidsM);

                classGUIDsMap.Add(aClass.Id, guidsM);
            }

            int res = 0;
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                AlfaClass aClass = ms.Classes[i];
                Hashtable thisGuidsMap = (Hashtable)(classGUIDsMap[aClass.Id]);
                AlfaPropertyArray aProps = aClass.GlobalProperties;

                // ReadClassRelations already drops rows whose property name the class lacks, so
                // those rows are never seen here and stay in the table.
                AlfaRelationArray fromRelations = ReadClassRelations(aClass.Id);

                for (int j = 0; j < fromRelations.Count; j++)
                {
                    AlfaRelation rel = fromRelations[j];

                    // неправильный PropId
                    if (rel.PropId < 0 || rel.PropId >= aProps.Count)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }

                    // Свойство не является массивом ссылок, удаляем его из таблицы relations
                    if (aProps[rel.PropId].Type != AlfaValueType.ReferenceArray)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }

                    // не найден gui(из класса с которого ведется ссылка) в guid класса по значению References
                    if (thisGuidsMap == null)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }

                    if ((string)thisGuidsMap[rel.FromRef] == null)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }

                    // не найден guid класса по значению классификатора
                    Hashtable toguidsm = (Hashtable)(classGUIDsMap[rel.ToRef.ClassId]);
                    if (toguidsm == null)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }

                    if (toguidsm[rel.ToRef] == null)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }
                }
            }
            return res;
        }

        #region Help methods
        /// <summary>
        /// Turns the rows of any RELATIONS-shaped query into relations, reading columns 0 to 3 as
        /// FROMREF, PROPERTY, TOREF and INTEGRITYP. Rows are dropped when the source class is
        /// unknown or the property name does not resolve to an index.
        /// </summary>
        protected virtual AlfaRelationArray ReadRelations(string sql)
        {
            AlfaRelationArray relations = new AlfaRelationArray();
            using (var reader = db.CreateReader())
            {
                reader.Execute(sql);
                string fromGuid = "";
                string toGuid = "";
                string propName = "";

                bool isNull = false;
                while (reader.NextRecord())
                {
                    fromGuid = reader.GetStringField(0, out isNull);
                    propName = reader.GetStringField(1, out isNull);
                    toGuid = reader.GetStringField(2, out isNull);
                    int integrityType = reader.GetIntField(3, out isNull);

                    AlfaRelation rel = new AlfaRelation(new AlfaReference(fromGuid));
                    rel.ToRef = new AlfaReference(toGuid);
                    // The property name is resolved against the source class, which is taken from
                    // the id at the start of FromRef.
                    AlfaClass aClass = ms.FindClassById(rel.FromRef.ClassId);
                    if (aClass == null)
                        continue;

                    rel.PropId = aClass.GetPropertyIndex(propName);
                    if (rel.PropId != -1)
                    {
                        // Any non-zero INTEGRITYP counts as an integrity link, though the inserts
                        // here write only 0 or 1.
                        if (integrityType == 0)
                            rel.IsIntegrity = false;
                        else
                            rel.IsIntegrity = true;

                        relations.Add(rel);
                    }
                }
            }
            return relations;
        }
        #endregion
    }
}
