using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace TordaFen
{
    /// <summary>
    /// The manager of relationships storage.
    /// </summary>
    public class TorlafenRelationManager
    {
        protected TorlafenDatabase db;
        protected TorlafenModelSource ms;
        public const string TABLE_NAME = "RELATIONS";

        public TorlafenRelationManager(TorlafenModelSource aMs)
        {
            ms = aMs;
            db = ms.DB;
        }

        public TorlafenRelationManager(TorlafenModelSource aMs, TorlafenDatabase aDb)
        {
            ms = aMs;
            db = aDb;
        }

        #region Creating Database

        /// <summary>
        /// Drops any existing table and recreates it, so all stored links are lost. The primary key
        /// covers FROMREF, TOREF and PROPERTY, so each property can hold a given link only once.
        /// </summary>
        public virtual void CreateTable()
        {
            DeleteTable();

            TorlafenDbTable tblDef = new TorlafenDbTable(TABLE_NAME);
            tblDef.AddColumn(new TorlafenDbColumn("FROMREF", TorlafenDbColumnType.String, 20, true));
            tblDef.AddColumn(new TorlafenDbColumn("PROPERTY", TorlafenDbColumnType.UnicodeString, 64, true));
            tblDef.AddColumn(new TorlafenDbColumn("TOREF", TorlafenDbColumnType.String, 20, true));
            tblDef.AddColumn(new TorlafenDbColumn("INTEGRITYP", TorlafenDbColumnType.Integer, 0, true));

            TorlafenDbIndex index = new TorlafenDbIndex("REL_KEY", TorlafenDbIndexType.Primary, false, false);
            index.AddColumn("FROMREF", 1);
            index.AddColumn("TOREF", 3);
            index.AddColumn("PROPERTY", 2);
            tblDef.AddIndex(index);

            string sql = db.GetTableCreateSqlQuery(tblDef);
            db.ExecuteSql(sql);

            // -- for speed reasons
            sql = "CREATE INDEX REL_TOREF_KEY ON RELATIONS (TOREF)";
            db.ExecuteSql(sql);
            sql = "CREATE INDEX REL_FROMREF_KEY ON RELATIONS (FROMREF)";
            db.ExecuteSql(sql);

            // The trigger is created after the table and its indexes, since it is attached to this
            // table.
            db.CreateRelationsIntegrityTrigger();
        }
        public virtual void DeleteTable()
        {
            try
            {
                db.DeleteTable(TABLE_NAME);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
            }
        }

        public virtual bool CreateTableIndexes()
        {
            return false;
        }
        public virtual bool DropAllTableIndexes()
        {
            return false;
        }

        #endregion

        #region Insert methods
        /// <summary>
        /// On MSSQL each insert first checks that both objects still exist. Other drivers insert
        /// without that check. Returns the number of relations that changed at least one row.
        /// </summary>
        public virtual int InsertRelationsWithCheck(TorlafenClass aClass, TorlafenRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenRelation aRel = relations[i];

                if (this.db.DriverType == TorlafenDbDriverType.MSSQL)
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

        public virtual int InsertRelations(TorlafenClass aClass, TorlafenRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenRelation aRel = relations[i];

                if (InsertRelationInternal(aClass, aRel))
                    res++;
            }
            return res;
        }

        public virtual int InsertRelations(TorlafenRelationArray relations)
        {
            int effectedRows = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenRelation aRel = relations[i];
                string sql = this.GetInsertRelationSql(aRel);
                if (!string.IsNullOrEmpty(sql))
                {
                    if (db.DriverType == TorlafenDbDriverType.Oracle)
                    {
                        try
                        {
                            effectedRows += db.ExecuteSql("BEGIN\n" + sql + ";\nEND;");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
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
                            LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
                        }

                    }
                }
            }
            return effectedRows;
        }

        /// <summary>
        /// A single-reference property is stored as a column in the source class table, so it
        /// becomes an UPDATE. Any other property becomes a row in RELATIONS. An empty string means
        /// there is nothing to store.
        /// </summary>
        private string GetInsertRelationSql(TorlafenRelation aRel)
        {
            TorlafenClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
            if (aClass == null)
                return "";

            string sql = "";
            // PropId indexes GlobalProperties directly, so it must be in range for the source
            // class.
            TorlafenProperty aProp = aClass.GlobalProperties[aRel.PropId];
            if (!aProp.IsPersistent)
                return "";

            if (aProp.Type == TorlafenValueType.REFERENCE)
            {
                sql = "UPDATE " + aClass.DBTableName + " SET " + aClass.DBFieldName(aProp) +
                    " = " + "'" + aRel.ToRef.ToString() + "'" +
                    " WHERE REFSTR = " + "'" + aRel.FromRef.ToString() + "'";
            }
            else
            {

                // INTEGRITYP is 1 for integrity properties and 0 otherwise.
                // ReadInstanceIntegrityRelations selects on this value.
                int integrityp = 0;
                if (aProp.IsIntegrity)
                    integrityp = 1;

                sql = "INSERT INTO RELATIONS " +
                        " (FROMREF, PROPERTY, TOREF, INTEGRITYP) " +
                        String.Format(" VALUES( '{0}', N'{1}', '{2}', {3} )",
                        aRel.FromRef, aProp.Name, aRel.ToRef, integrityp);
            }

            return sql;
        }

        /// <summary>
        /// Only persistent, non-static reference properties are written. Anything else yields an
        /// empty string and is skipped by the caller.
        /// </summary>
        private string GetInsertRelationSql(TorlafenSlimRelation aRel)
        {
            TorlafenClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
            if (aClass == null)
                return "";

            TorlafenProperty aProp = aClass.GetProperty(aRel.Property);
            if (aProp.IsStatic || !aProp.IsPersistent || !aProp.IsReference())
                return "";

            string sql = "";
            if (aProp.Type == TorlafenValueType.REF_ARRAY)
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
        /// Returns true if at least one row changed. Failed statements are logged and skipped, not
        /// rethrown.
        /// </summary>
        public virtual bool InsertRelations(TorlafenSlimRelationArray relations)
        {
            int effectedRows = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenSlimRelation aRel = relations[i];
                string sql = GetInsertRelationSql(aRel);
                if (!string.IsNullOrEmpty(sql))
                {

                    if (db.DriverType == TorlafenDbDriverType.Oracle)
                    {
                        try
                        {
                            effectedRows += db.ExecuteSql("BEGIN\n" + sql + ";\nEND;");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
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
                            LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
                        }

                    }
                }
            }

            if (effectedRows > 0)
                return true;

            return false;
        }

        private string GetInsertRelationInternalSql(TorlafenClass aClass, TorlafenRelation aRel)
        {
            TorlafenProperty aProp = aClass.GlobalProperties[aRel.PropId];
            if (!aProp.IsPersistent)
                return "";

            string sql = "";
            if (aProp.Type == TorlafenValueType.REFERENCE)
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
        /// Builds one statement per relation and sends them in groups of at most 50, to keep each
        /// combined script small. Oracle needs the group wrapped in a BEGIN/END block; other
        /// drivers take a newline-joined script. With 120 relations this makes batches of 50, 50
        /// and 20.
        /// </summary>
        public int InsertRelationsInternal(TorlafenClass aClass, TorlafenRelationArray aRels)
        {
            int effectedRows = 0;
            TorlafenStrArray sqls = new TorlafenStrArray(100);

            for (int i = 0; i < aRels.Count; i++)
            {
                string sql = GetInsertRelationInternalSql(aClass, aRels[i]);
                if (sql == "")
                    continue;

                sqls.Add(sql + ";");

                // To avoid too complex sqls combination
                if (sqls.Count >= 50)
                {
                    // A failed batch is logged and skipped. Its rows are not retried, and they are
                    // not counted in the result.
                    if (db.DriverType == TorlafenDbDriverType.Oracle)
                    {
                        try
                        {
                            effectedRows += db.ExecuteSql("BEGIN\n" + sqls.ToText("\n") + "\nEND;");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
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
                            LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
                        }

                    }
                    sqls.Clear();
                }
            }

            // Sends the remainder smaller than 50 that the loop left behind.
            if (sqls.Count > 0)
            {
                if (db.DriverType == TorlafenDbDriverType.Oracle)
                {
                    try
                    {
                        effectedRows += db.ExecuteSql("BEGIN\n" + sqls.ToText("\n") + "\nEND;");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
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
                        LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
                    }
                }
                sqls.Clear();
            }

            return effectedRows;

        }

        public virtual bool InsertRelationInternal(TorlafenClass aClass, TorlafenRelation aRel)
        {
            string sql = GetInsertRelationInternalSql(aClass, aRel);
            try
            {
                return db.ExecuteSql(sql) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Builds an MSSQL IF EXISTS script, so nothing is written when a referenced object row is
        /// missing. In that case ExecuteSql reports no changed rows and the method returns false.
        /// </summary>
        public virtual bool InsertRelationWithCheck(TorlafenClass aClass, TorlafenRelation aRel)
        {
            TorlafenProperty aProp = aClass.GlobalProperties[aRel.PropId];
            if (!aProp.IsPersistent)
                return false;

            TorlafenClass toClass = ms.FindClassById(aRel.ToRef.ClassId);
            if (toClass == null)
                return false;

            string sql = "";
            if (aProp.Type == TorlafenValueType.REFERENCE)
            {
                sql = "IF EXISTS (SELECT TORLAFEN_INSTID FROM {0} WHERE TORLAFEN_INSTID = {1})\r\n" +
                    "UPDATE {2} SET {3} = '{4}' WHERE TORLAFEN_INSTID = {5}";
                sql = string.Format(sql, toClass.DBTableName, aRel.ToRef.InstanceId, aClass.DBTableName, aClass.DBFieldName(aProp), aRel.ToRef, aRel.FromRef.InstanceId);
            }
            else
            {
                int integrityp = 0;
                if (aProp.IsIntegrity)
                    integrityp = 1;

                sql = "IF EXISTS (SELECT TORLAFEN_INSTID FROM {0} WHERE TORLAFEN_INSTID = {1})\r\n" +
                    "IF EXISTS (SELECT TORLAFEN_INSTID FROM {2} WHERE TORLAFEN_INSTID = {3})\r\n" +
                    "INSERT INTO {4} (FROMREF,PROPERTY,TOREF,INTEGRITYP) VALUES( '{5}'," +
                    "N'{6}','{7}',{8} )";
                sql = string.Format(sql, aClass.DBTableName, aRel.FromRef.InstanceId, toClass.DBTableName, aRel.ToRef.InstanceId,
                    TorlafenRelationManager.TABLE_NAME, aRel.FromRef, aProp.Name, aRel.ToRef, integrityp);
            }

            try
            {
                return db.ExecuteSql(sql) > 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.TORDAFEN, ex.Message, ex);
                return false;
            }
        }



        /// <summary>
        /// Deleting first makes the given array the complete set of outgoing links for the object.
        /// Any link not in it is gone afterwards.
        /// </summary>
        public virtual int UpdateRelationsComplete(TorlafenReference aRef, TorlafenRelationArray relations)
        {
            DeleteInstanceRelations(aRef);
            return InsertRelations(relations);
        }
        #endregion

        #region Read methods

        /// <summary>
        /// A single reference is read from the class table column and gives at most one relation.
        /// Other properties are read from RELATIONS.
        /// </summary>
        public virtual TorlafenRelationArray ReadInstanceRelations(TorlafenClass aClass, TorlafenReference aRef, int aPropId)
        {
            TorlafenProperty aProp = aClass.GlobalProperties[aPropId];
            if (aProp.Type == TorlafenValueType.REFERENCE)
            {
                TorlafenRelationArray result = new TorlafenRelationArray();

                string embededSql = "SELECT " + aClass.DBFieldName(aProp) +
                    " FROM " + aClass.DBTableName +
                    " WHERE REFSTR = '" + aRef + "'";

                using var reader = db.CreateReader();
                reader.Execute(embededSql);
                if (reader.NextRecord())
                {
                    bool isNull = false;
                    string resStr = reader.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        TorlafenRelation rel = new TorlafenRelation(aRef, aPropId, new TorlafenReference(resStr));
                        result.Add(rel);
                    }
                }

                return result;
            }

            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "'" +
                " AND PROPERTY = '" + aProp.Name + "'";

            return ReadRelations(sql);
        }

        public virtual TorlafenRelationArray ReadInstanceRelations(TorlafenReference aRef)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "' ORDER BY PROPERTY";
            return ReadRelations(sql);
        }

        /// <summary>
        /// Fills reference-array values on already loaded instances in three passes. Pass one
        /// copies outgoing links by FROMREF. Pass two fills shadow properties from links that point
        /// at these instances. Pass three fills reference-array shadows from single-reference
        /// columns in the back classes.
        /// </summary>
        public virtual void ReadInstanceRelations(TorlafenInstRefArray iRefs, TorlafenClass aClass)
        {
            // Remove repeated
            var instHash = iRefs.Cast<TorlafenInstRef>().Select(iRef => iRef.Instance).Where(inst => inst != null)
                                  .GroupBy(ai => ai.Reference).ToDictionary(g => g.Key, g => g.ToList());

            // An empty key set would produce an empty IN list, so the method returns before any
            // query is built.
            if (!instHash.Any()) return;

            string sql;

            // The keys are split into IN lists sized by the driver, so a large batch never exceeds
            // the database limit on expression length.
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

                        // Only values already present as reference arrays are extended. A property
                        // with no value on the instance, or of another type, is skipped silently.
                        foreach (var val in instHash[fromRef].Select(inst => inst.GetValue(propName)).Where(val => val != null && val.Type == TorlafenValueType.REF_ARRAY))
                        {
                            ((TorlafenRefCValue)val).Add(toRef);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }


            //TO REF!
            var shadowProps = aClass.GlobalProperties.Select(aProp => aProp).Where(val => val.IsShadow).ToArray();

            if (shadowProps.Count() == 0)
                return;

            //We need ShadowPropList as well!
            TorlafenStrArray arraytoRefProps = new TorlafenStrArray();
            for(int i=0; i<shadowProps.Count();i++)
            {
                TorlafenProperty aProp = shadowProps[i];

                if (aProp == null)
                    continue;

                TorlafenProperty shadow = ms.ClassModelManager.GetBackProperty(aProp); 
                if (shadow != null && shadow.Type == TorlafenValueType.REF_ARRAY && aProp.Type == TorlafenValueType.REFERENCE)
                {
                    foreach (var inst in instHash.Values)
                    {
                        if (inst != null)
                        {
                            for (int j = 0; j < inst.Count; j++)
                            {
                                // The index is looked up on each instance's own class, because
                                // grouped instances may belong to subclasses with a different
                                // property layout.
                                var idx = inst[j].Class.GlobalProperties.FindIndex(p => p.Name == aProp.Name);
                                inst[j].Properties[idx] = new TorlafenRefCValue();
                            }
                        }
                    }
                }

                // Names collected here drive the third pass, which reads back references stored as
                // table columns instead of RELATIONS rows.
                if (shadow != null && aProp.Type == TorlafenValueType.REF_ARRAY)
                {
                    arraytoRefProps.Add(aProp.Name);
                }
            }

            foreach (string chunk in db.GetSizeAwareInExpressions(instHash.Keys))
            {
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

                        // A row matches a shadow property when its PROPERTY column equals that
                        // shadow's back reference. Other rows are ignored.
                        var prop = shadowProps.FirstOrDefault(p => p.BackReference.Equals(propName), null);
                        if (prop == null)
                            continue;

                        foreach (var val in instHash[toRef].Select(inst => inst.GetValue(prop.Name)).Where(val => val != null && val.Type == TorlafenValueType.REF_ARRAY))
                        {
                            ((TorlafenRefCValue)val).Add(fromRef);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            }

            // Runs after the TOREF pass, so values it adds are appended to arrays that pass
            // already filled.
            CheckRefArrayToRefShadowProps(shadowProps, ref instHash, arraytoRefProps);
        }

        /// <summary>
        /// For each reference-array shadow whose back property is a single reference column, every
        /// class holding that back property is queried, and the referring objects are appended to
        /// the shadow on the matching loaded instances.
        /// </summary>
        private void CheckRefArrayToRefShadowProps(TorlafenProperty[] shadowProps, ref Dictionary<TorlafenReference, List<TorlafenInstance>> instHash, TorlafenStrArray arraytoRefProps)
        {
            for (int i = 0; i < shadowProps.Count(); i++)
            {
                TorlafenProperty prop = shadowProps[i];

                if (prop == null)
                    continue;

                if (prop.Type == TorlafenValueType.REF_ARRAY && arraytoRefProps.Contains(prop.Name))
                {
                    foreach (string cr in this.db.GetSizeAwareInExpressions(instHash.Keys))
                    {
                        string sql = "";
                        TorlafenClassArray aClasses = ms.ClassModelManager.GetBackPropertyClasses(prop);
                        // A null class list gives a false comparison, so the loop does not run.
                        for (int k = 0; k < aClasses?.Count; k++)
                        {
                            TorlafenClass aClass = aClasses[k];
                            if (aClass == null)
                                continue;

                            TorlafenProperty aProp = aClass.GlobalProperties.Find(prop.BackReference);
                            if (aProp != null && aProp.Type == TorlafenValueType.REFERENCE)
                            {

                                // The column holds the target's reference string, so the loaded
                                // keys can be matched directly in the IN list.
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

                                        var inst = instHash[toRef];

                                        for (int j = 0; j < inst.Count; j++)
                                        {
                                            var aInst = inst[j];
                                            if (aInst == null || aInst.Class == null)
                                                continue;

                                            var propA = aInst.Class.GlobalProperties.Find(prop.Name);
                                            if (prop != null && prop.Type == TorlafenValueType.REF_ARRAY)
                                            {
                                                // If the instance has no array value yet, a new one
                                                // is created and stored back with PutValue.
                                                TorlafenRefCValue refVal = aInst.GetRefCValue(prop.Name);
                                                if (refVal == null)
                                                    refVal = new TorlafenRefCValue();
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
        /// Column order 0 to 3 must match the table layout: FROMREF, PROPERTY, TOREF, INTEGRITYP. A
        /// property name unknown to the class leaves PropId at the index lookup result.
        /// </summary>
        public virtual TorlafenRelationArray ReadInstanceRelations(TorlafenInstance anInst)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + anInst.Reference + "' ORDER BY PROPERTY";
            TorlafenRelationArray relations = new TorlafenRelationArray();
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
                int integrityType = reader.GetIntField(3, out isNull);

                TorlafenRelation rel = new TorlafenRelation(new TorlafenReference(fromRef));
                rel.ToRef = new TorlafenReference(toRef);
                TorlafenClass aClass = anInst.Class;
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
        /// Builds a data set with one row per reference and one reference-array column per
        /// comma-separated property name. A reference with an unknown class keeps an empty row. An
        /// unknown property name throws.
        /// </summary>
        public virtual TorlafenDataSet GetRelationsDataSet(TorlafenRefArray refs, string props)
        {
            TorlafenStrArray lstProps = new TorlafenStrArray(props, ',');
            TorlafenDataSet res = new TorlafenDataSet();
            res.ModelSource = ms;
            for (int i = 0; i < lstProps.Count; i++) //добавляем колонки
                res.AddColumn(lstProps[i], TorlafenValueType.REF_ARRAY, false);

            for (int i = 0; i < refs.Count; i++)
            {
                TorlafenReference aRef = refs[i];
                res.AddEmptyRow(aRef);
                TorlafenClass iClass = ms.FindClassById(aRef.ClassId);
                if (iClass == null)
                    continue;

                for (int j = 0; j < lstProps.Count; j++)
                {
                    int propId = iClass.GetPropertyIndex(lstProps[j]);
                    if (propId == -1)
                        throw new TordaFenException(String.Format(Tr.Translate("The property does not exist {0} {1}."), iClass.Name, lstProps[j]));

                    //если это свойство - ссылка, то сами свойства мы не читаем из базы
                    //(ReadPrimaryProperties отрабатывает только с простыми значениями)
                    TorlafenRelationArray relations = null;
                    TorlafenProperty prop = iClass.GlobalProperties[propId];
                    if (prop.Type == TorlafenValueType.REFERENCE)
                    {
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
                        TorlafenRefArray pVal = relations.ToReferences();
                        // res.Count - 1 is the row just added for this reference.
                        res.SetValue(res.Count - 1, lstProps[j], pVal);
                    }
                }
            }

            return res;
        }

        public virtual TorlafenRelationArray ReadEmbededRelation(TorlafenClass aClass, TorlafenReference aRef, int aPropIndex)
        {
            TorlafenProperty aProp = aClass.GlobalProperties[aPropIndex];

            string sql = "SELECT " + aClass.DBFieldName(aProp) +
                " FROM " + aClass.DBTableName +
                " WHERE REFSTR = '" + aRef + "'";

            TorlafenRelationArray result = new TorlafenRelationArray();
            using (var reader = db.CreateReader())
            {
                reader.Execute(sql);

                bool isNull = false;
                while (reader.NextRecord())
                {
                    string resStr = reader.GetStringField(0, out isNull);
                    if (!isNull)
                    {
                        TorlafenRelation rel = new TorlafenRelation(aRef);
                        rel.ToRef = new TorlafenReference(resStr);
                        rel.PropId = aPropIndex;
                        result.Add(rel);
                    }
                }
            }
            return result;
        }

        public virtual TorlafenRelationArray ReadInstanceIntegrityRelations(TorlafenReference aRef)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF = '" + aRef + "' AND INTEGRITYP = 1";
            return ReadRelations(sql);
        }

        public virtual TorlafenRelationArray ReadToInstanceRelations(TorlafenReference aRef)
        {
            TorlafenRelationArray relationArray = new TorlafenRelationArray();
            string sql = "SELECT * FROM RELATIONS WHERE TOREF = '" + aRef + "'";
            return ReadRelations(sql);
        }

        public virtual bool RelationsFromExist(TorlafenReference aRef)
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
        public virtual bool RelationsToExist(TorlafenReference aRef)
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

        public virtual bool DeleteInstanceRelations(TorlafenReference aRef)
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
        public virtual bool DeleteToInstanceRelations(TorlafenReference aRef)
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

        public virtual int DeleteRelations(TorlafenRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenRelation aRel = relations[i];
                TorlafenClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
                if (aClass == null)
                    continue;

                if (DeleteRelationInternal(aClass, aRel))
                    res++;
            }
            return res;
        }

        public virtual int DeleteRelations(TorlafenSlimRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenSlimRelation aRel = relations[i];
                TorlafenClass aClass = ms.FindClassById(aRel.FromRef.ClassId);
                if (aClass == null)
                    continue;


                int propId = aClass.GetPropertyIndex(aRel.Property);
                if (propId == -1)
                    continue;

                TorlafenRelation relation = new TorlafenRelation(aRel.FromRef, aRel.ToRef, propId);

                if (DeleteRelationInternal(aClass, relation))
                    res++;
            }
            return res;
        }

        public virtual int DeleteRelations(TorlafenClass aClass, TorlafenRelationArray relations)
        {
            int res = 0;
            for (int i = 0; i < relations.Count; i++)
            {
                TorlafenRelation aRel = relations[i];
                if (DeleteRelationInternal(aClass, aRel))
                    res++;
            }
            return res;
        }

        /// <summary>
        /// Removes one link and its mirror. A single reference is cleared by setting its column to
        /// NULL. A reference-array link is deleted from RELATIONS. If the property has a back
        /// reference, the matching entry on the target object is removed as well. Returns true if
        /// either statement changed a row.
        /// </summary>
        protected virtual bool DeleteRelationInternal(TorlafenClass fromClass, TorlafenRelation aRel)
        {
            TorlafenProperty aProp = fromClass.GlobalProperties[aRel.PropId];
            int affectedRows = 0;
            string sql = "";
            if (aProp.Type == TorlafenValueType.REFERENCE)
            {
                sql = "UPDATE " + fromClass.DBTableName + " SET " + fromClass.DBFieldName(aProp) +
                    " = NULL WHERE REFSTR = " + "'" + aRel.FromRef + "'";
            }

            if (aProp.Type == TorlafenValueType.REF_ARRAY)
            {
                sql = "DELETE FROM RELATIONS WHERE FROMREF = " + "'" + aRel.FromRef + "'" +
                    " AND PROPERTY = N'" + aProp.Name + "'";

                // With no usable target (null, or class id not above zero), every link of this
                // property from the source is deleted, not just one.
                if (aRel.ToRef != null && aRel.ToRef.ClassId > 0)
                    sql += " AND TOREF = '" + aRel.ToRef + "'";
            }

            if (sql != "")
                affectedRows += db.ExecuteSql(sql);

            // The back side is looked up on the target's class. If that class or property is not
            // found, only the forward change counts toward the result.
            if (aProp.BackReference != "" && aRel.ToRef != null)
            {
                TorlafenClass toClass = ms.FindClassById(aRel.ToRef.ClassId);
                if (toClass == null)
                    return affectedRows > 0;

                aProp = toClass.GetProperty(aProp.BackReference);
                if (aProp == null)
                    return affectedRows > 0;

                sql = "";
                if (aProp.Type == TorlafenValueType.REFERENCE)
                {
                    sql = "UPDATE " + toClass.DBTableName + " SET " + toClass.DBFieldName(aProp) +
                        " = NULL WHERE REFSTR = " + "'" + aRel.ToRef + "'";
                }

                if (aProp.Type == TorlafenValueType.REF_ARRAY)
                {
                    // The mirror row runs from the target back to the source, so FROMREF and TOREF
                    // are swapped relative to the forward row.
                    sql = "DELETE FROM RELATIONS WHERE FROMREF = " + "'" + aRel.ToRef + "'" +
                        " AND PROPERTY = N'" + aProp.Name + "' AND TOREF = '" + aRel.FromRef + "'";
                }

                if (sql != "")
                    affectedRows += db.ExecuteSql(sql);
            }

            return affectedRows > 0;

        }
        #endregion

        public void DeleteRelationsBulk(TorlafenReference fromRef, TorlafenRelationArray toRemoveBulk)
        {
            TorlafenClass aClass = ms.FindClassById(fromRef.ClassId);
            if (aClass == null)
                return;

            // All listed properties of the source are removed, whatever their target. An empty
            // array would leave an empty parenthesis in the statement.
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

        public void InsertRelationsBulk(TorlafenReference fromRef, TorlafenRelationArray toAddBulk)
        {
            TorlafenClass aClass = ms.FindClassById(fromRef.ClassId);
            if (aClass == null)
                return;

            // INTEGRITYP is not given in this statement. All rows go in one multi-row VALUES
            // statement.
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
        /// References are stored as strings starting with the class id and a dash, so a LIKE prefix
        /// selects one class. For class 12 the pattern is '12-%'.
        /// </summary>
        public virtual TorlafenRelationArray ReadClassRelations(int classId)
        {
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF like '" + classId + "-%' " +
                "ORDER BY FROMREF,PROPERTY";
            return ReadRelations(sql);

        }

        public virtual TorlafenRelationArray ReadClassPropRelations(int aClassId, int aPropIndex)
        {
            TorlafenProperty aProp = ms.FindClassById(aClassId).GlobalProperties[aPropIndex];

            string sql = "SELECT * FROM RELATIONS WHERE FROMREF like '" + aClassId + "-%' " +
                "AND PROPERTY = '" + aProp.Name + "' " +
                "ORDER BY FROMREF,PROPERTY";

            return ReadRelations(sql);
        }

        public virtual TorlafenRelationArray ReadClassPropRelations(TorlafenClass aClass, TorlafenPropertyArray props)
        {
            string sFilter = "";
            for (int i = 0; i < props.Count; i++)
            {
                if (sFilter != "")
                    sFilter += " OR ";
                sFilter += " PROPERTY = '" + props[i].Name + "'";
            }
            if (sFilter == "")
                return new TorlafenRelationArray();
            sFilter = " AND ( " + sFilter + " ) ";
            string sql = "SELECT * FROM RELATIONS WHERE FROMREF like '" + aClass.Id + "-%' " +
                sFilter +
                "ORDER BY FROMREF,PROPERTY";

            return ReadRelations(sql);
        }

        public virtual void DeleteClassRelations(int classId)
        {
            string sql = "DELETE FROM RELATIONS WHERE FROMREF like '" + classId + "-%'";
            db.ExecuteSql(sql);
            TorlafenClass aClass = ms.FindClassById(classId);
            if (aClass == null)
                return;
        }

        public virtual void DeleteToClassRelations(int classId)
        {
            string sql = "DELETE FROM RELATIONS WHERE TOREF like '" + classId + "-%'";
            db.ExecuteSql(sql);
        }

        public virtual void DeleteToClassRefs(int aClassID)
        {
            TorlafenClass aClass = ms.FindClassById(aClassID);
            if (aClass == null)
                return;

            DeleteToClassRefs(aClass);
        }

        /// <summary>
        /// Clears single-reference columns in other classes that point at objects of this class.
        /// These links are columns, not RELATIONS rows.
        /// </summary>
        public virtual void DeleteToClassRefs(TorlafenClass aClass)
        {
            for (int i = 0; i < aClass.RelationsInfo.Count; i++)
            {
                ClassRelationInfo rel = aClass.RelationsInfo[i];

                TorlafenClass rClass = db.ModelSource.FindClassByName(rel.ClassName);
                if (rClass == null || !rClass.HasTable)
                    continue;

                TorlafenProperty rProp = rClass.GetProperty(rel.PropName);
                if (rProp == null)
                    continue;
                if (rProp.IsStatic || !rProp.IsPersistent)
                    continue;
                if (rProp.Type != TorlafenValueType.REFERENCE)
                    continue;

                string dbField = rClass.DBFieldName(rProp);
                string sql = $" UPDATE {rClass.DBTableName} SET {dbField} = NULL " +
                            $"WHERE {dbField} LIKE '{aClass.Id}-%'";
                db.ExecuteSql(sql);
            }

        }

        protected virtual void DeleteEmptyTypeRefs(Hashtable emptyTypeInfoRefDefMap,
            TorlafenClass aClass)
        {
            IDictionaryEnumerator Enu = emptyTypeInfoRefDefMap.GetEnumerator();
            while (Enu.MoveNext())
            {
                string className = (string)Enu.Key;
                TorlafenClass cClass = ms.FindClassByName(className);
                if (cClass == null)
                    continue;
                if (cClass.Equals(aClass))
                    continue;
                TorlafenIntArray propList = (TorlafenIntArray)Enu.Value;

                for (int i = 0; i < propList.Count; i++)
                {
                    string sql = " UPDATE " + cClass.DBTableName + " SET ";
                    int propCounter = propList[i];
                    // Property indexes outside the class's current property list are skipped.
                    if (propCounter >= cClass.GlobalProperties.Count)
                        continue;
                    TorlafenProperty aProp = cClass.GlobalProperties[propCounter];

                    string dbField = cClass.DBFieldName(aProp.Name);
                    sql += dbField + " = NULL ";

                    sql += " WHERE " + dbField +
                        " like '" + aClass.Id + "-%'";

                    db.ExecuteSql(sql);
                }
            }
        }

        protected virtual void DeleteToChildClassRefs(Hashtable refDefMap, TorlafenClass childClass, TorlafenClass parentClass)
        {
            if (refDefMap.Contains(parentClass.Name))
            {
                Hashtable childrenRefsMap = (Hashtable)refDefMap[parentClass.Name];
                IDictionaryEnumerator Enu = childrenRefsMap.GetEnumerator();

                while (Enu.MoveNext())
                {

                    string className = (string)Enu.Key;

                    TorlafenClass rfClass = ms.FindClassByName(className);
                    if (rfClass == null)
                        continue;

                    TorlafenIntArray propList = (TorlafenIntArray)Enu.Value;

                    for (int i = 0; i < propList.Count; i++)
                    {
                        string sql = " UPDATE " + rfClass.DBTableName + " SET ";
                        TorlafenProperty aProp = rfClass.GlobalProperties[propList[i]];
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
        /// Sets Flag to 1 on each relation that exists in RELATIONS and to 0 otherwise. Returns how
        /// many exist.
        /// </summary>
        public virtual int CheckRelations(TorlafenRelationArray aRels)
        {
            int p = 0;
            for (int i = 0; i < aRels.Count; i++)
            {
                TorlafenRelation aRel = aRels[i];

                //инициализируем флаг результата
                aRel.Flag = 0;

                TorlafenProperty aProp = ms.FindClassById(aRel.FromRef.ClassId).GlobalProperties[aRel.PropId];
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

        public TorlafenRelationArray GetRelationsBySql(string aNativeSql)
        {
            return ReadRelations(aNativeSql);
        }

        public int DeleteRelationFromTable(TorlafenRelation aRel)
        {
            TorlafenProperty aProp = ms.FindClassById(aRel.FromRef.ClassId).GlobalProperties[aRel.PropId];
            string sql = "DELETE FROM RELATIONS " +
                         "WHERE FROMREF = '" + aRel.FromRef + "' " +
                         "AND PROPERTY = N'" + aProp.Name + "' " +
                         "AND TOREF = '" + aRel.ToRef + "'";
            return db.ExecuteSql(sql);
        }

        /// <summary>
        /// Deletes RELATIONS rows that no longer point between live objects: property index out of
        /// range, property no longer a reference array, or either end missing from its class's
        /// reference map. Returns the number of deleted rows. Classes without a table get an empty
        /// map, so every link from or to them is removed.
        /// </summary>
        public int RescanRelations()
        {
            // The maps for all classes are built before any row is checked, because the target of
            // a link can belong to any class, including one later in the list.
            Hashtable classGUIDsMap = new Hashtable();
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                TorlafenClass aClass = ms.Classes[i];
                Hashtable guidsM = new Hashtable();
                if (aClass.HasTable)
                    db.CreateReferenceGuidMap(aClass, guidsM);

                classGUIDsMap.Add(aClass.Id, guidsM);
            }

            int res = 0;
            for (int i = 0; i < ms.Classes.Count; i++)
            {
                TorlafenClass aClass = ms.Classes[i];
                Hashtable thisGuidsMap = (Hashtable)(classGUIDsMap[aClass.Id]);
                TorlafenPropertyArray aProps = aClass.GlobalProperties;

                TorlafenRelationArray fromRelations = ReadClassRelations(aClass.Id);

                for (int j = 0; j < fromRelations.Count; j++)
                {
                    TorlafenRelation rel = fromRelations[j];

                    // неправильный PropId
                    if (rel.PropId < 0 || rel.PropId >= aProps.Count)
                    {
                        res += DeleteRelationFromTable(rel);
                        continue;
                    }

                    // Свойство не является массивом ссылок, удаляем его из таблицы relations
                    if (aProps[rel.PropId].Type != TorlafenValueType.REF_ARRAY)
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

                    // The map lookup is by reference. A missing key yields null, which marks the
                    // source object as gone.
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

                    // Same test for the target object: no entry in its class map means the link
                    // points at a deleted object.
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
        /// Rows whose source class or property is no longer in the model are dropped from the
        /// result. Expects the columns in table order.
        /// </summary>
        protected virtual TorlafenRelationArray ReadRelations(string sql)
        {
            TorlafenRelationArray relations = new TorlafenRelationArray();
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
                    // Any nonzero value counts as an integrity link.
                    int integrityType = reader.GetIntField(3, out isNull);

                    TorlafenRelation rel = new TorlafenRelation(new TorlafenReference(fromGuid));
                    rel.ToRef = new TorlafenReference(toGuid);
                    TorlafenClass aClass = ms.FindClassById(rel.FromRef.ClassId);
                    if (aClass == null)
                        continue;

                    rel.PropId = aClass.GetPropertyIndex(propName);
                    if (rel.PropId != -1)
                    {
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
