using System;
using System.Collections;

using QuanoLix;

namespace AlfaCore
{
  public abstract partial class AlfaDatabase
  {
    /// <summary>
    /// Deletes from the relations table the rows of reference-array relations that are about to be
    /// inserted (a back relation written for the other side may stand there already), so that the
    /// insert does not store a link twice. Single references live in the class tables and are left.
    /// </summary>
    public void RemoveBackRelations(AlfaRelationArray relations)
    {
      string sql = "DELETE FROM " + AlfaRelationManager.TABLE_NAME + " WHERE FROMREF = " + ParamPrefix + "FROMREF" +
        " AND PROPERTY = " + ParamPrefix + "PROPERTY AND TOREF = " + ParamPrefix + "TOREF";
      for (int i = 0; i < relations.Count; i++)
      {
        AlfaRelation aRel = relations[i];
        if (aRel.ToRef == null)
          continue;
        AlfaClass fromClass = modelSource.FindClassById(aRel.FromRef.ClassId);
        if (fromClass == null)
          continue;
        AlfaProperty aProp = fromClass.GlobalProperties[aRel.PropId];
        if (aProp.Type != AlfaValueType.ReferenceArray)
          continue;
        AlfaNameObjectCollection pars = new AlfaNameObjectCollection();
        pars.Add("FROMREF", aRel.FromRef.ToString());
        pars.Add("PROPERTY", aProp.Name);
        pars.Add("TOREF", aRel.ToRef.ToString());
        ExecuteSqlWithParams(sql, pars);
      }
    }

    /// <summary>
    /// A writer for the given operation whose row buffer is sized for the expected number of rows.
    /// </summary>
    public AlfaDbWriter CreateWriter(DbWriteOperation anOperation, int anExpectedRowCount)
    {
      AlfaDbWriter writer = CreateWriter(anOperation);
      writer.SetRowsCount(anExpectedRowCount);
      return writer;
    }

    /// <summary>
    /// Raised by CancelCurrentOperation: the running database command of the context stops.
    /// </summary>
    public event EventHandler CancelCurrentOperationEvent;

    /// <summary>Asks the listeners (the running commands) to cancel the current operation.</summary>
    public void CancelCurrentOperation()
    {
      CancelCurrentOperationEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Maximum number of elements in one SQL IN() of the model source's database; the default
    /// when no database is open.
    /// </summary>
    public static int MaxNumberInElements(AlfaModelSource aMS)
    {
      AlfaDatabase db = aMS?.DB;
      return db != null ? db.MaxNumberElementsInInExpression : DEFAULT_MAX_IN_ELEMENTS;
    }

    /// <summary>Closes and forgets the open reader of the database, if there is one.</summary>
    public void CloseReaderIfAny()
    {
      AlfaDbReader reader = DbReader;
      if (reader == null)
        return;
      DbReader = null;
      try
      {
        reader.Close();
        reader.Dispose();
      }
      catch (Exception e)
      {
        LogHelper.WriteError(LogSubjects.Database, "Close DbReader", e);
      }
    }

    /// <summary>Table that holds the instances of the class.</summary>
    public virtual string GetClassTableName(AlfaClass aClass)
    {
      return aClass.DBTableName;
    }

    public AlfaRelationManager CreateRelationManager()
    {
      return new AlfaRelationManager(modelSource, this);
    }

    public AlfaGuidManager CreateGuidManager()
    {
      return new AlfaGuidManager(this);
    }

    /// <summary>True when the class's table holds a row for the reference.</summary>
    public virtual bool IsInstanceInDatabase(AlfaClass aClass, AlfaReference aRef)
    {
      if (aClass == null || !aClass.HasTable || AlfaReference.IsNullOrEmpty(aRef))
        return false;
      object res = ExecuteScalar("SELECT COUNT(*) FROM " + GetClassTableName(aClass) + " WHERE REFSTR = " + aRef.ToSqlString());
      return res != null && !(res is DBNull) && Convert.ToInt64(res) > 0;
    }

    /// <summary>GUID stored with the instance (INSTGUID); empty when the instance is not found.</summary>
    public virtual string GetGuidByReference(AlfaReference aRef)
    {
      if (AlfaReference.IsNullOrEmpty(aRef) || modelSource == null)
        return "";
      AlfaClass aClass = modelSource.FindClassById(aRef.ClassId);
      if (aClass == null || !aClass.HasTable)
        return "";
      object res = ExecuteScalar("SELECT INSTGUID FROM " + GetClassTableName(aClass) + " WHERE REFSTR = " + aRef.ToSqlString());
      return res == null || res is DBNull ? "" : res.ToString().Trim();
    }

    /// <summary>Cursor over the instances of the class.</summary>
    public virtual AlfaDbClassCursor CreateClassCursor(AlfaClass aClass)
    {
      return new AlfaDbClassCursor(this, aClass);
    }

    /// <summary>
    /// Inserts the instances (all of aClass) into the class's table, creating the table when it
    /// does not exist yet.
    /// </summary>
    public virtual void InsertInstances(AlfaClass aClass, AlfaInstArray instances)
    {
      if (instances == null || instances.Count == 0)
        return;
      CreateClassCursor(aClass).InsertInstances(instances);
    }

    /// <summary>
    /// Inserts a batch of instances of aClass with one writer, all rows applied in one call.
    /// </summary>
    public virtual void InsertInstancesBulk(AlfaClass aClass, AlfaInstArray instances)
    {
      InsertInstances(aClass, instances);
    }

    /// <summary>Drops the table of the class's instances if it exists.</summary>
    public virtual void DeleteInstanceTable(AlfaClass aClass)
    {
      DeleteTableIfExists(GetClassTableName(aClass));
    }

    /// <summary>
    /// Adds GUID (INSTGUID) -> reference of every instance of the class to aGuidRefMap; returns
    /// how many were added. Instances without a GUID are skipped.
    /// </summary>
    public virtual long CreateGuidReferenceMap(AlfaClass aClass, Hashtable aGuidRefMap)
    {
      long count = 0;
      ReadGuidsAndReferences(aClass, (guid, aRef) =>
      {
        aGuidRefMap[guid] = aRef;
        count++;
      });
      return count;
    }

    /// <summary>
    /// Adds reference -> GUID (INSTGUID) of every instance of the class to aRefGuidMap; returns
    /// how many were added. Instances without a GUID are skipped.
    /// </summary>
    public virtual long CreateReferenceGuidMap(AlfaClass aClass, Hashtable aRefGuidMap)
    {
      long count = 0;
      ReadGuidsAndReferences(aClass, (guid, aRef) =>
      {
        aRefGuidMap[aRef] = guid;
        count++;
      });
      return count;
    }

    private void ReadGuidsAndReferences(AlfaClass aClass, Action<string, AlfaReference> anAction)
    {
      if (aClass == null || !aClass.HasTable)
        return;
      using (AlfaDbReader reader = CreateReader())
      {
        reader.Execute("SELECT INSTGUID, REFSTR FROM " + GetClassTableName(aClass));
        reader.Init();
        while (reader.NextRecord())
        {
          bool isNull;
          string guid = reader.GetStringField(0, out isNull);
          if (isNull || string.IsNullOrWhiteSpace(guid))
            continue;
          string refStr = reader.GetStringField(1, out isNull);
          AlfaReference aRef;
          if (isNull || !AlfaReference.TryParse(refStr.Trim(), out aRef))
            continue;
          anAction(guid.Trim(), aRef);
        }
      }
    }

    /// <summary>Creates the instance table of the class under its own table name.</summary>
    public void CreateInstanceTable(AlfaClass aClass)
    {
      CreateInstanceTable(aClass, GetClassTableName(aClass), false);
    }

    /// <summary>
    /// Creates an instance table of the class; an existing table of that name is dropped first.
    /// aTableName need not be the class's DBTableName (temporary tables). bCreatePrimaryKey: true
    /// for secondary or audit tables, false for base and temporary tables. The SQL drivers
    /// override this with their own column types.
    /// </summary>
    public virtual void CreateInstanceTable(AlfaClass aClass, string aTableName, bool bCreatePrimaryKey)
    {
      DeleteTableIfExists(aTableName);

      System.Text.StringBuilder sql = new System.Text.StringBuilder();
      sql.Append("CREATE TABLE ").Append(aTableName).Append(" (");
      sql.Append("REFSTR ").Append(GetColumnTypeSqlName(AlfaDbColumnType.String, 20, false)).Append(",");
      sql.Append("INSTGUID ").Append(GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true)).Append(",");

      AlfaIntArray dataLcids = modelSource != null ? modelSource.MultiCultureManager.DataCultures : null;
      AlfaPropertyArray props = aClass.GlobalProperties;
      for (int i = 0; i < props.Count; i++)
      {
        AlfaProperty prop = props[i];
        if (!prop.IsPersistent || prop.IsStatic || prop.IsCalculated)
          continue;
        // Collections with reference support live in the RELATIONS table.
        if (prop.HasRefSupport && prop.IsContainer())
          continue;

        string fieldName = aClass.DBFieldName(prop);
        string sqlType = GetPropertyColumnSqlType(prop);
        sql.Append(fieldName).Append(" ").Append(sqlType).Append(",");

        // Translatable properties get one more column per data culture (NAME_1031, NAME_1036).
        if (prop.IsTranslatable && dataLcids != null)
        {
          for (int j = 0; j < dataLcids.Count; j++)
            sql.Append(fieldName).Append("_").Append(dataLcids[j].ToString()).Append(" ").Append(sqlType).Append(",");
        }
      }

      sql.Append("MANDATEMASK ").Append(GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true)).Append(",");
      sql.Append("ALFA_INSTID ").Append(GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, false));
      if (bCreatePrimaryKey)
        sql.Append(", CONSTRAINT ").Append(aClass.DBPrimaryKey).Append(" PRIMARY KEY (ALFA_INSTID)");
      sql.Append(")");
      ExecuteSql(sql.ToString());
    }

    /// <summary>
    /// Column type of a property in an instance table; the same widths ConvertField casts to.
    /// </summary>
    protected virtual string GetPropertyColumnSqlType(AlfaProperty aProp)
    {
      switch (aProp.Type)
      {
        case AlfaValueType.String:
          // One character more than the property size: size 40 gives a column of 41.
          return GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, aProp.Size + 1, true);
        case AlfaValueType.RichText:
          return GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 0x201, true);
        case AlfaValueType.Integer:
          return GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true);
        case AlfaValueType.Real:
          return GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true);
        case AlfaValueType.Boolean:
          return GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true);
        case AlfaValueType.Reference:
          return GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true);
        case AlfaValueType.ByteArray:
          return GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true);
      }
      if (aProp.IsDateTime)
        return GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true);
      return GetColumnTypeSqlName(AlfaDbColumnType.Text, 0, true);
    }

    /// <summary>
    /// Deletes all rows of the class's table; with bDeleteRelations the relations from its
    /// instances, with bDeleteToRelations the relations pointing to them.
    /// </summary>
    public virtual void EmptyInstanceTable(AlfaClass aClass, bool bDeleteRelations, bool bDeleteToRelations)
    {
      if (aClass == null || !aClass.HasTable)
        return;
      ExecuteSql("DELETE FROM " + GetClassTableName(aClass));
      AlfaRelationManager relMan = CreateRelationManager();
      if (bDeleteRelations)
        relMan.DeleteClassRelations(aClass.Id);
      if (bDeleteToRelations)
        relMan.DeleteToClassRelations(aClass.Id);
    }

    /// <summary>Reads the instances of the references (all of aClass) into them; returns how many were read.</summary>
    public virtual int ReadInstances(AlfaClass aClass, AlfaInstRefArray iRefs)
    {
      if (aClass == null || iRefs == null || iRefs.Count == 0)
        return 0;
      return CreateClassCursor(aClass).ReadInstances(iRefs);
    }

    /// <summary>Adds every instance of the class's table to instances; returns how many were read.</summary>
    public virtual int ReadAllInstances(AlfaClass aClass, AlfaInstArray instances)
    {
      if (aClass == null || !aClass.HasTable)
        return 0;
      return CreateClassCursor(aClass).ReadAllInstances(instances);
    }

    /// <summary>
    /// Writes the instances (of any classes) to their tables, class by class. With
    /// bUpdateRelations their reference collections replace their rows in RELATIONS.
    /// </summary>
    public virtual void UpdateInstances(AlfaInstArray instances, bool bUpdateRelations, bool bUpdateOnlyChangedProperties = false)
    {
      if (instances == null || instances.Count == 0)
        return;

      System.Collections.Generic.Dictionary<AlfaClass, AlfaInstArray> byClass = new System.Collections.Generic.Dictionary<AlfaClass, AlfaInstArray>();
      System.Collections.Generic.List<AlfaClass> order = new System.Collections.Generic.List<AlfaClass>();
      for (int i = 0; i < instances.Count; i++)
      {
        AlfaInstance inst = instances[i];
        AlfaClass aClass = inst.Class ?? modelSource?.FindClassById(inst.ClassId);
        if (aClass == null)
          throw new AlfaCoreException(Tr.Translate("The class has not been found."));
        AlfaInstArray list;
        if (!byClass.TryGetValue(aClass, out list))
        {
          list = new AlfaInstArray();
          byClass.Add(aClass, list);
          order.Add(aClass);
        }
        list.Add(inst);
      }

      foreach (AlfaClass aClass in order)
        CreateClassCursor(aClass).UpdateInstances(byClass[aClass], bUpdateOnlyChangedProperties);

      if (!bUpdateRelations)
        return;
      AlfaRelationManager relMan = CreateRelationManager();
      for (int i = 0; i < instances.Count; i++)
      {
        AlfaInstance inst = instances[i];
        AlfaClass aClass = inst.Class ?? modelSource.FindClassById(inst.ClassId);
        AlfaRelationArray rels = new AlfaRelationArray();
        AlfaPropertyArray props = aClass.GlobalProperties;
        for (int p = 0; p < props.Count; p++)
        {
          if (props[p].HasRefSupport && props[p].IsContainer())
            inst.GetPropertyAsRelArray(p, rels);
        }
        relMan.UpdateRelationsComplete(inst.Reference, rels);
      }
    }

    /// <summary>Deletes the rows of the references (all of aClass) from the class's table.</summary>
    public virtual void DeleteInstances(AlfaClass aClass, AlfaRefArray refs)
    {
      if (aClass == null || refs == null || refs.Count == 0)
        return;
      CreateClassCursor(aClass).DeleteInstances(refs);
    }

    /// <summary>
    /// Inserts the relations from one instance in one statement (the multi-row INSERT of the relation
    /// manager); a driver whose SQL has another form (Oracle's INSERT ALL) overrides it.
    /// </summary>
    public virtual void InsertRelationsBulk(AlfaReference fromRef, AlfaRelationArray toAddBulk)
    {
      CreateRelationManager().InsertRelationsBulk(fromRef, toAddBulk);
    }

    /// <summary>
    /// Creates the licensing procedure spInsertAlfaUserLoginDetailAU, which writes user-login rows of a
    /// licence policy for a date range (042 and 057 write it in their SQL); a driver without one
    /// creates nothing, as 041 and 050 do.
    /// </summary>
    public virtual void CreateSP_Licensing()
    {
    }

    /// <summary>Inserts the relations; returns how many were inserted.</summary>
    public virtual int InsertRelations(AlfaRelationArray relations)
    {
      return CreateRelationManager().InsertRelations(relations);
    }

    /// <summary>Inserts the relations (all from instances of aClass) that are not stored yet; returns how many were inserted.</summary>
    public virtual int InsertRelationsWithCheck(AlfaClass aClass, AlfaRelationArray relations)
    {
      return CreateRelationManager().InsertRelationsWithCheck(aClass, relations);
    }

    /// <summary>Deletes the relations; returns how many were deleted.</summary>
    public virtual int DeleteRelations(AlfaRelationArray relations)
    {
      return CreateRelationManager().DeleteRelations(relations);
    }

    /// <summary>Inserts the slim relations; false when the relation manager wrote none.</summary>
    public virtual bool InsertRelations(AlfaSlimRelationArray relations)
    {
      return CreateRelationManager().InsertRelations(relations);
    }

    /// <summary>Deletes the slim relations; returns how many were deleted.</summary>
    public virtual int DeleteRelations(AlfaSlimRelationArray relations)
    {
      return CreateRelationManager().DeleteRelations(relations);
    }

    /// <summary>Deletes the relations (all from instances of aClass); returns how many were deleted.</summary>
    public virtual int DeleteRelations(AlfaClass aClass, AlfaRelationArray relations)
    {
      return CreateRelationManager().DeleteRelations(aClass, relations);
    }

    /// <summary>References of the instances that have a relation to aRef, each once.</summary>
    public virtual AlfaRefArray GetToInstanceReferences(AlfaReference aRef)
    {
      AlfaRefArray result = new AlfaRefArray();
      System.Collections.Generic.HashSet<string> seen = new System.Collections.Generic.HashSet<string>();
      AlfaRelationArray rels = CreateRelationManager().ReadToInstanceRelations(aRef);
      for (int i = 0; i < rels.Count; i++)
      {
        AlfaReference fromRef = rels[i].FromRef;
        if (!AlfaReference.IsNullOrEmpty(fromRef) && seen.Add(fromRef.ToString()))
          result.Add(fromRef);
      }
      return result;
    }

    /// <summary>Adds the reference of every instance in the class's table to aRefs; returns how many were added.</summary>
    public virtual long EnumerateReferences(AlfaClass aClass, AlfaRefArray aRefs)
    {
      long count = 0;
      if (aClass == null || !aClass.HasTable)
        return 0;
      using (AlfaDbReader reader = CreateReader())
      {
        reader.Execute("SELECT REFSTR FROM " + GetClassTableName(aClass));
        reader.Init();
        while (reader.NextRecord())
        {
          bool isNull;
          string refStr = reader.GetStringField(0, out isNull);
          AlfaReference aRef;
          if (isNull || !AlfaReference.TryParse(refStr.Trim(), out aRef))
            continue;
          aRefs.Add(aRef);
          count++;
        }
      }
      return count;
    }

    /// <summary>
    /// Drops every view of the database (the names that GetAllViewNamesSql lists) and returns the
    /// names of the dropped views. A view that cannot be dropped is logged and left out.
    /// </summary>
    public AlfaStrArray DeleteAllDbViews()
    {
      AlfaStrArray viewNames = new AlfaStrArray();
      using (AlfaDbReader reader = CreateReader())
      {
        reader.Execute(GetAllViewNamesSql());
        reader.Init();
        while (reader.NextRecord())
        {
          bool isNull;
          string viewName = reader.GetStringField(0, out isNull);
          if (!isNull && !string.IsNullOrWhiteSpace(viewName))
            viewNames.Add(viewName.Trim());
        }
      }
      AlfaStrArray deleted = new AlfaStrArray();
      foreach (string viewName in viewNames)
      {
        try
        {
          DeleteView(viewName);
          deleted.Add(viewName);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
        }
      }
      return deleted;
    }
      /// <summary>
    /// ConvertField for a column without culture suffix (iCulture -1) or for one culture column
    /// that is not the rich text column.
    /// </summary>
    public string ConvertField(AlfaClass newClass, AlfaProperty newProp, AlfaClass oldClass, AlfaProperty oldProp, int iCulture = -1)
    {
      return ConvertField(newClass, newProp, oldClass, oldProp, iCulture, false);
    }

    /// <summary>
    /// Creates the system indexes of the audit table of <paramref name="aClass"/>, as
    /// DBAuditManager.GetSystemIndexes defines them (names AU_&lt;class id&gt;_KEY, _KEY1, _KEY2;
    /// DBAuditManager.DropAuditSysIndexes drops them by those names). Errors reach the caller.
    /// </summary>
    public virtual void CreateAuditSysIndexes(AlfaClass aClass)
    {
      AlfaAuditKeyArray keys = DBAuditManager.GetSystemIndexes(aClass);
      for (int i = 0; i < keys.Count; i++)
      {
        AlfaAuditKey key = keys[i];
        ExecuteSql("CREATE INDEX " + key.TechName + " ON " + aClass.AuditTableName + " (" + key.Properties + ")");
      }
    }

    /// <summary>
    /// Names of the indexes on the audit table <paramref name="anAuditTableName"/> that are not
    /// system indexes (those named AU_..._KEY, _KEY1, _KEY2) and not the primary key: the custom
    /// audit indexes, which DBAuditManager.DropAuditCustomIndexes drops.
    /// </summary>
    public virtual AlfaStrArray GetClassAuditIndexes(string anAuditTableName)
    {
      string sql;
      if (driverType == AlfaDbDriverType.Oracle)
        sql = "SELECT INDEX_NAME FROM USER_INDEXES WHERE TABLE_NAME = '" + anAuditTableName.ToUpperInvariant().Replace("'", "''") + "'"
          + " AND INDEX_NAME NOT IN (SELECT CONSTRAINT_NAME FROM USER_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'P' AND TABLE_NAME = '" + anAuditTableName.ToUpperInvariant().Replace("'", "''") + "')";
      else
        sql = "SELECT name FROM sys.indexes WHERE object_id = OBJECT_ID('" + anAuditTableName.Replace("'", "''") + "') AND name IS NOT NULL AND is_primary_key = 0";

      AlfaStrArray ret = new AlfaStrArray();
      System.Data.IDataReader reader = null;
      System.Data.IDbCommand command = null;
      try
      {
        command = CreateCommandObject(sql);
        reader = ExecuteReader(command, System.Data.CommandBehavior.SequentialAccess);
        while (reader.Read())
        {
          string name = reader.GetString(0);
          if (!IsAuditSysIndexName(name))
            ret.Add(name);
        }
      }
      finally
      {
        reader?.Close();
        reader?.Dispose();
        command?.Dispose();
      }
      return ret;
    }

    protected static bool IsAuditSysIndexName(string aName)
    {
      string n = aName.ToUpperInvariant();
      return n.StartsWith("AU_") && (n.EndsWith("_KEY") || n.EndsWith("_KEY1") || n.EndsWith("_KEY2"));
    }

    /// <summary>
    /// The SQL type name (bare when nulls are allowed) of a column of the given type, as used for function
    /// parameters and table-variable columns. Inferred from the calls in CTEToUDFConverter: with
    /// isUnicode a String column becomes its Unicode form; a length of 0 takes the driver default.
    /// </summary>
    public string GetColumnTypeSqlName(AlfaDbColumnType aType, int aLength = 0, bool bAllowNulls = true, bool isUnicode = false)
    {
      AlfaDbColumnType type = isUnicode && aType == AlfaDbColumnType.String ? AlfaDbColumnType.UnicodeString : aType;
      return GetColumnTypeSqlName(type, aLength, bAllowNulls);
    }
  }

}
