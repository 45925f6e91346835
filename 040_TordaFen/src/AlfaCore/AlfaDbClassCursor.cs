/*
 * Moves instances of one model class between that class's database table and in-memory instance
 * objects, reading and writing rows through the database's reader and writer objects. Every row
 * holds the reference string in column 0 and the GUID in column 1. The class's persistent global
 * properties follow from column 2 in property order, so the read path (CreateInstanceFromRecord,
 * Record2Instance, ReadPropertyValue) and the write path (Instance2Record) must walk the columns
 * in the same sequence. GetCursorInfo must run on each opened cursor first, because it records
 * where the optional mandate and instance-ID columns sit, and both paths use those positions.
 * Relation-backed references are not stored in the row; the read methods fetch them afterwards
 * through a relation manager and copy them in with AddInstanceRelations.
 */
namespace AlfaCore;

using System;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;

/// <summary>
/// Each public method here opens, uses and closes its own reader or writer, except the Open*
/// methods, GetNextInstance and InsertInstance, where the caller owns the cursor and must close it.
/// </summary>
public class AlfaDbClassCursor
{
  protected AlfaClass pClass = null;
  protected AlfaDatabase db;

  public AlfaClass DbClass
  {
    get { return pClass; }
  }

  /// <summary>
  /// Column indexes set by GetCursorInfo; -1 means the column was not found, and then the mandate
  /// or instance ID is neither read nor written. They are assigned only when a column is found and
  /// are never reset, so a value found by an earlier cursor stays in place.
  /// </summary>
  private int fldMandate = -1; // mandate mask column
  private int fldInstID = -1;   // ID column
  private const int HeaderOffset = 2;

  public AlfaDbClassCursor(AlfaDatabase aDatabase, AlfaClass aClass)
  {
    pClass = aClass;
    db = aDatabase;
  }

  //-----Methods used when iterating more instances---------------------

  public virtual AlfaDbReader OpenReader()
  {
    // Opens the whole class table and records the control-column positions, so GetNextInstance can
    // be called on the returned reader until it yields null; the caller closes the reader.
    string tableName = db.GetClassTableName(pClass);
    AlfaDbReader rdr = db.CreateReader();
    rdr.Open(tableName);

    GetCursorInfo(rdr);

    return rdr;
  }

  public virtual AlfaDbWriter OpenWriter(DbWriteOperation anOperation)
  {
    // The returned writer is already open with its column positions recorded and is ready for
    // InsertInstance calls; the caller applies the changes and closes it.
    string tableName = db.GetClassTableName(pClass);
    AlfaDbWriter wrt = db.CreateWriter(anOperation);
    wrt.Open(tableName);

    GetCursorInfo(wrt);

    return wrt;
  }

  public virtual AlfaDbWriter OpenWriter(DbWriteOperation anOperation, int anExpectedRowCount)
  {
    string tableName = db.GetClassTableName(pClass);
    // Same as the other overload, but passes the expected number of rows to the writer factory.
    AlfaDbWriter wrt = db.CreateWriter(anOperation, anExpectedRowCount);
    wrt.Open(tableName);

    GetCursorInfo(wrt);

    return wrt;
  }

  public virtual AlfaInstance GetNextInstance(AlfaDbReader dbReader)
  {
    // Advances the caller's reader by one row; null marks the end of the rows.
    bool hasRec = dbReader.NextRecord();
    if (!hasRec)
    {
      return null;
    }
    else
    {
      return CreateInstanceFromRecord(dbReader);
    }
  }

  public virtual AlfaInstance ReadInstance(AlfaReference aRef)
  {
    AlfaDbReader rdr = null;
    AlfaInstance inst = null;
    bool supportRef;
    AlfaRelationManager relMgr = null;

    try
    {
      rdr = db.CreateReader();

      string className = pClass.DBTableName;

      // A zero instance ID returns null before any query is run; the finally block still disposes
      // the reader created above.
      if (aRef.InstanceId == 0)
      {
        return null;
      }

      // The reference's string form is matched against the REFSTR column, and only the first
      // returned row is used.
      string selectCmd = "SELECT * FROM " + className + " WHERE REFSTR = '" + aRef + "'";
      rdr.Execute(selectCmd);
      rdr.ReadTableSchema();

      supportRef = pClass.HasRefSupport();

      // The relation manager is created even when the class has no reference support; it is used
      // only when supportRef is true and a row was found.
      relMgr = db.CreateRelationManager();

      rdr.Init();
      // With no matching row the reader is closed here and then disposed by the finally block.
      if (!rdr.NextRecord())
      {
        rdr.Close();
        return null;
      }

      // Column positions are taken from this query's result after its schema is read, so the
      // mandate index matches the layout that CreateInstanceFromRecord reads.
      GetCursorInfo(rdr);

      inst = CreateInstanceFromRecord(rdr);
    }
    finally
    {
      rdr?.Dispose();
    }

    // Relations are read after the reader is disposed and fill the reference properties that
    // Record2Instance left cleared.
    if (inst != null && supportRef && relMgr != null)
    {
      AlfaRelationArray relArray = relMgr.ReadInstanceRelations(aRef);
      AddInstanceRelations(inst, relArray);
    }

    return inst;
  }

  /// <summary>
  /// Loads the rows for a list of references in batches and attaches each loaded instance to its
  /// matching entry, marking that entry Success; this method does not touch entries that get no
  /// row. Returns the number of rows turned into instances.
  /// </summary>
  public virtual int ReadInstances(AlfaInstRefArray iRefs)
  {
    if (iRefs.Count == 0)
    {
      return 0;
    }

    AlfaRelationManager relMgr = null;

    if (pClass.HasRefSupport())
    {
      relMgr = db.CreateRelationManager();
    }

    string className = pClass.DBTableName;
    int cntRead = 0;
    int iBase = 0;

    using (AlfaDbReader rdr = db.CreateReader())
    {
    while (iBase < iRefs.Count)
    {
      // Each pass covers at most CursorReadSize references: with 250 references and a read size of
      // 100, the passes cover indexes [0,100), [100,200) and [200,250).
      int iTo = iBase + db.ModelSource.Alias.ServerOptions.CursorReadSize;
      if (iTo > iRefs.Count)
      {
        iTo = iRefs.Count;
      }

      // Builds one IN list per batch with each reference string quoted, for example SELECT * FROM
      // T WHERE REFSTR IN (  'r1' , 'r2' ).
      StringBuilder cmdBuilder = new StringBuilder("SELECT * FROM " + className + " WHERE REFSTR IN ( ");
      for (int i = iBase; i < iTo; i++)
      {
        AlfaInstRef iRef = iRefs[i];
        if (i == iBase)
        {
          cmdBuilder.Append($" '{iRef}' ");
        }
        else
        {
          cmdBuilder.Append($", '{iRef}' ");
        }
      }
      cmdBuilder.Append(")");

      string selectCmd = cmdBuilder.ToString();

      try
      {
        rdr.Execute(selectCmd);
        rdr.ReadTableSchema();

        //-----Finding of proper positions of control fields.
        GetCursorInfo(rdr);

        rdr.Init();
        while (rdr.NextRecord())
        {
          AlfaInstance inst = CreateInstanceFromRecord(rdr);
          if (inst != null)
          {
            cntRead++;

            // Rows can come back in any order, so each instance is matched to its entry by
            // instance ID within the current batch only. Setting i to iTo stops the search at the
            // first match, so with duplicate IDs in one batch only the earliest entry is filled.
            for (int i = iBase; i < iTo; i++)
            {
              AlfaInstRef iRef = iRefs[i];
              if (iRef.InstanceId == inst.Id)
              {
                iRef.Instance = inst;
                iRef.Flag = IRFlag.Success;
                i = iTo;
              }
            }
          }
        } // while

        iBase = iTo;
      }
      finally
      {
        // The reader is closed after every batch, so the same reader can execute the next batch's
        // query.
        rdr.Close();
      }
    }
    }

    // Relations for all entries are read in one call after every batch has loaded.
    if (relMgr != null)
    {
      relMgr.ReadInstanceRelations(iRefs, pClass);
    }

    return cntRead;
  }

  /// <summary>
  /// Appends every instance in the class table to the given array and returns how many were added;
  /// rows for which the class creates no instance are skipped.
  /// </summary>
  public virtual int ReadAllInstances(AlfaInstArray instances)
  {
    AlfaDbReader rdr = db.CreateReader();

    // A null reader yields zero without touching the array.
    if (rdr == null)
    {
      return 0;
    }

    string className = pClass.DBTableName;

    AlfaRelationManager relMgr = null;
    if (pClass.HasRefSupport())
    {
      relMgr = db.CreateRelationManager();
    }

    int nRead = 0;
    // Loaded instances are also collected as references, so their relations can be read in a
    // single call after the reader is disposed.
    AlfaInstRefArray refs = new AlfaInstRefArray();
    try
    {
      rdr.Open(className);

      GetCursorInfo(rdr);

      rdr.Init();
      while (rdr.NextRecord())
      {
        AlfaInstance inst = CreateInstanceFromRecord(rdr);
        if (inst != null)
        {
          instances.Add(inst);
          refs.Add(inst);
          nRead++;
        }
      } //while(rdr.NextRecord())  
    }
    finally
    {
      rdr.Dispose();
    }

    if (relMgr != null && refs.Count > 0)
    {
      relMgr.ReadInstanceRelations(refs, pClass);
    }
    return nRead;
  }

  public virtual AlfaInstance GetInstanceByGuid(string anInstGuid)
  {
    AlfaDbReader rdr = null;
    string className = pClass.DBTableName;

    // Single quotes in the GUID are doubled, so a quote inside the GUID stays part of the string
    // literal.
    string selectCmd = "SELECT * FROM " + className + " WHERE INSTGUID = '" + anInstGuid?.Replace("'", "''") + "'";
    bool supportRef = pClass.HasRefSupport();
    AlfaRelationManager relMgr = db.CreateRelationManager();
    AlfaInstance inst = null;

    try
    {
      rdr = db.CreateReader();
      rdr.Execute(selectCmd);
      rdr.ReadTableSchema();

      GetCursorInfo(rdr);

      rdr.Init();
      // Only the first matching row is read; with no row, inst stays null and the relation lookup
      // is skipped.
      if (rdr.NextRecord())
      {
        inst = CreateInstanceFromRecord(rdr);
      }
    }
    finally
    {
      rdr?.Dispose();
    }

    if (supportRef && relMgr != null && inst != null)
    {
      AlfaReference instRef = inst.Reference;
      AlfaRelationArray relArray = relMgr.ReadInstanceRelations(instRef);
      AddInstanceRelations(inst, relArray);
    }
    return inst;
  }

  /// <summary>
  /// Writes all instances into one writer and calls ApplyChanges only after every record has been
  /// built, so an exception inside the loop closes the writer without applying anything.
  /// </summary>
  public virtual void InsertInstances(AlfaInstArray instances)
  {
    AlfaDbWriter wrt = db.CreateWriter(DbWriteOperation.Insert);

    string tableName = pClass.DBTableName;
    try
    {
      wrt.Open(tableName);
    }
    catch (Exception)
    {
      // When the table cannot be opened, it is created from the class definition and opened once
      // more; a second failure propagates to the caller.
      db.CreateInstanceTable(pClass);
      wrt.Open(tableName);
    }

    GetCursorInfo(wrt);

    try
    {
      wrt.Init();

      for (int i = 0; i < instances.Count; i++)
      {
        AlfaInstance inst = instances[i];
        wrt.AddRecord();
        // Instance2Record lists every column it filled from a blob, and those blobs are released
        // right after the record is built, before the next AddRecord.
        AlfaIntArray blobFields = new AlfaIntArray(20);
        Instance2Record(wrt, inst, blobFields);

        for (int ifb = 0; ifb < blobFields.Count; ifb++)
        {
          wrt.FreeBlob(blobFields[ifb]);
        }
      }

      wrt.ApplyChanges();
    }
    finally
    {
      wrt.Close();
    }
  }

  /// <summary>
  /// Appends one record to a writer the caller opened, for example through OpenWriter with an
  /// insert operation, which has already run GetCursorInfo; the caller applies the changes and
  /// closes the writer.
  /// </summary>
  public virtual void InsertInstance(AlfaDbWriter dbWriter, AlfaInstance anInstance)
  {
    dbWriter.AddRecord();

    AlfaIntArray blobFields = new AlfaIntArray(20);
    Instance2Record(dbWriter, anInstance, blobFields);
    for (int ib = 0; ib < blobFields.Count; ib++)
    {
      dbWriter.FreeBlob(blobFields[ib]);
    }
  }

  /// <summary>
  /// Writes all instances through one update writer. With bUpdateOnlyChangedProperties set, only
  /// the columns of properties marked changed, plus the mandate column, are flagged on the writer.
  /// Fewer affected rows than instances always ends in an exception.
  /// </summary>
  public virtual void UpdateInstances(AlfaInstArray instances, bool bUpdateOnlyChangedProperties = false)
  {
    string tableName = db.GetClassTableName(pClass);
    AlfaDbWriter wrt = db.CreateWriter(DbWriteOperation.Update);
    wrt.Open(tableName);
    GetCursorInfo(wrt);

    int nRows = instances.Count;
    int nAffRows = 0;
    try
    {
      wrt.Init();

      for (int i = 0; i < nRows; i++)
      {
        wrt.AddRecord();
        AlfaIntArray blobFields = new AlfaIntArray(20);
        Instance2Record(wrt, instances[i], blobFields, bUpdateOnlyChangedProperties);
        for (int ifb = 0; ifb < blobFields.Count; ifb++)
        {
          wrt.FreeBlob(blobFields[ifb]);
        }
      }

      nAffRows = wrt.ApplyChanges();
    }
    finally
    {
      if (wrt != null)
      {
        // The writer's changed-column list is cleared before closing, on success and on failure
        // alike.
        wrt.ClearChangedColumnIndex();
        wrt.Close();
      }
    }

    // Example: three instances with two rows affected. The message first lists all three
    // references. Then each instance is written again on its own writer, and only those whose
    // single update affects no row are appended after the not-found label.
    if (nAffRows < instances.Count)
    {
      StringBuilder notFoundRefs = new StringBuilder();
      for (int i = 0; i < instances.Count; i++)
      {
        if (i > 0)
        {
          notFoundRefs.Append(" ");
        }
        notFoundRefs.Append(instances[i].Reference.ToString());
      }
      notFoundRefs.Append(" " + Tr.Translate("not found") + ": ");
      for (int i = 0; i < instances.Count; i++)
      {
        // Each retry uses a fresh writer, so ApplyChanges reports the row count for that one
        // instance alone; retries for rows that exist write them again.
        wrt = null;
        try
        {
          wrt = db.CreateWriter(DbWriteOperation.Update);
          wrt.Open(tableName);
          GetCursorInfo(wrt);

          wrt.Init();

          wrt.AddRecord();
          AlfaIntArray blobFields = new AlfaIntArray(20);
          Instance2Record(wrt, instances[i], blobFields, bUpdateOnlyChangedProperties);
          for (int ifb = 0; ifb < blobFields.Count; ifb++)
          {
            wrt.FreeBlob(blobFields[ifb]);
          }
          if (wrt.ApplyChanges() == 0)
          {
            notFoundRefs.Append(" " + instances[i].Reference.ToString());
          }
        }
        finally
        {
          if (wrt != null)
          {
            wrt.Close();
          }
        }
      }

      // Reached whenever the batch count fell short, even if every individual retry then affected
      // a row.
      throw new AlfaCoreException(
        Tr.Translate("Your changes have not been saved to the database.") + "\r\n"
        + Tr.Translate("Either the object has been recently deleted by another user,") + "\r\n"
        + Tr.Translate("or an administrator is currently blocking access to the database.") + "\r\n"
        + string.Format(Tr.Translate("Updated {0} from {1}"), nAffRows, instances.Count) + "\r\n"
        + Tr.Translate("References") + ": " + notFoundRefs.ToString());
    }
  }

  /// <summary>
  /// Replaces the INTERNALREFS column of one row addressed by the reference string in column 0; no
  /// other property column is filled for that record.
  /// </summary>
  public virtual void WriteInstanceEmbeddedRefs(AlfaInstRef anInstRef, AlfaBuffer refBuffer)
  {
    string tableName = db.GetClassTableName(pClass);
    AlfaDbWriter wrt = db.CreateWriter(DbWriteOperation.Update);
    wrt.Open(tableName);
    GetCursorInfo(wrt);

    int internalRefFld = -1;
    int fieldsCount = wrt.GetFieldsCount();

    // The column is located by name in the writer's layout; a table without it raises an exception
    // before the writer is initialised.
    for (int i = 0; i < fieldsCount; i++)
    {
      if (wrt.GetFieldName(i) == "INTERNALREFS")
      {
        internalRefFld = i;
        break;
      }
    }

    if (internalRefFld < 0)
    {
      throw new AlfaCoreException(Tr.Translate("The instance table does not have the column: INTERNALREFS"));
    }

    try
    {
      wrt.Init();

      wrt.AddRecord();
      wrt.PutStringField(0, anInstRef.ToString());

      // A null or zero-size buffer stores an empty field instead of an empty blob.
      if (refBuffer == null || refBuffer.Size == 0)
      {
        wrt.PutEmptyField(internalRefFld);
      }
      else
      {
        wrt.PutBlobField(internalRefFld, refBuffer);
      }

      wrt.ApplyChanges();
    }
    finally
    {
      wrt.Close();
    }
  }

  /// <summary>
  /// Runs one DELETE statement per reference, each executed on its own.
  /// </summary>
  public virtual void DeleteInstances(AlfaRefArray refs)
  {
    string tableName = db.GetClassTableName(pClass);

    for (int i = 0; i < refs.Count; i++)
    {
      string cmdText = "DELETE FROM " + tableName + " WHERE REFSTR = '" + refs[i]?.ToString() + "'";
      db.ExecuteSql(cmdText);
    }
  }

  /// <summary>
  /// Copies relations into properties by property index. A single-reference property takes the
  /// target, and a later relation for the same index overwrites an earlier one. A reference array
  /// gets the target appended. Indexes outside the property list and properties of other types are
  /// ignored.
  /// </summary>
  public void AddInstanceRelations(AlfaInstance inst, AlfaRelationArray rels)
  {
    int ni = rels.Count;
    for (int i = 0; i < ni; i++)
    {
      AlfaRelation rel = rels[i];

      if (rel.PropId >= 0 && rel.PropId < inst.Properties.Count)
      {
        AlfaValue pv = inst.Properties[rel.PropId];

        if (pv.Type == AlfaValueType.Reference)
        {
          pv.Set(rel.ToRef);
        }
        else if (pv.Type == AlfaValueType.ReferenceArray)
        {
          ((AlfaRefCValue)pv).Add(rel.ToRef);
        }
      }//if
    }
  }

  /// <summary>
  /// Builds an instance from the reader's current row. The instance ID comes from parsing the
  /// reference string in column 0, and the GUID is column 1. When the class returns no instance,
  /// the row is skipped by returning null.
  /// </summary>
  protected AlfaInstance CreateInstanceFromRecord(AlfaDbReader aReader)
  {
    bool isNullValue;

    string refString = aReader.GetStringField(0, out isNullValue);
    string instGuid = aReader.GetStringField(1, out isNullValue);

    AlfaReference aRef = new AlfaReference(refString);

    AlfaInstance inst = pClass.CreateInstance(aRef.InstanceId, instGuid);
    if (inst == null)
    {
      return null;
    }

    Record2Instance(aReader, inst);

    // The mandate mask is applied only when GetCursorInfo found its column and the row holds a
    // value; otherwise the instance keeps the mandates it was created with.
    if (fldMandate != -1)
    {
      int nMandate = aReader.GetIntField(fldMandate, out isNullValue);
      if (!isNullValue)
      {
        inst.Mandates = nMandate;
      }
    }

    return inst;
  }

  /// <summary>
  /// Fills the properties from the current row starting at column 2, letting ReadPropertyValue
  /// advance the column index by however many columns each property occupies.
  /// </summary>
  protected void Record2Instance(AlfaDbReader dbReader, AlfaInstance inst)
  {
    QuanoLix.AlfaIntArray cultures = db.ModelSource.MultiCultureManager.DataCultures;

    AlfaPropertyArray pGlbProps = pClass.GlobalProperties;
    int np = pGlbProps.Count;
    int iField = 2;
    for (int i = 0; i < np; i++)
    {
      AlfaValue valProperty = inst.Properties[i];
      AlfaProperty aProp = pGlbProps[i];

      // For static and calculated properties is not SQL field defined => not to proceed with these properties
      if (aProp.IsPersistent && !aProp.IsStatic && !aProp.IsCalculated)
      {
        try
        {
          // Relation-backed reference arrays and shadow references have no column, so they are
          // cleared without advancing iField and filled later from relations; the continue still
          // runs the finally block.
          if (aProp.Type == AlfaValueType.ReferenceArray && aProp.HasRefSupport)
          {
            valProperty.Clear();
            continue;
          }
          else if (aProp.Type == AlfaValueType.Reference && aProp.IsShadow)
          {
            valProperty.Clear();
            continue;
          }
          ReadPropertyValue(dbReader, ref iField, aProp, valProperty, false, inst.Class);
        }
        finally
        {
          // Clearing the changed flag after every load means freshly read values, cleared ones
          // included, are not flagged when the instance is later written in changed-only mode.
          valProperty.ClearChanged();
        }
      }
    }
  }

  /// <summary>
  /// Reads one property starting at column iField and leaves iField on the next property's first
  /// column. Most types use one column. Translatable strings and texts also consume their
  /// translation columns, and rich-text texts consume their rich-text columns, through helpers that
  /// advance iField by reference. NULL and empty strings clear the value.
  /// </summary>
  private void ReadPropertyValue(
    AlfaDbReader dbReader, ref int iField, AlfaProperty prop, AlfaValue val, bool bSql, AlfaClass aClass)
  {
    bool isNull = false;

    switch (prop.Type)
    {
      case AlfaValueType.Integer:
        {
          int datum = dbReader.GetIntField(iField++, out isNull);
          if (isNull)
          {
            val.Clear();
          }
          else
          {
            ((AlfaIntValue)val).Datum = datum;
          }
          break;
        }
      case AlfaValueType.Bindata:
        {
          // Bindata comes from a blob when the column's type is byte[] and from a string column
          // otherwise, mirroring the same check in Instance2Record.
          if (dbReader.GetFieldType(iField) == Type.GetType("System.Byte[]"))
          {
            val.Clear();
            using (AlfaBuffer blob = new AlfaBuffer())
            {
              dbReader.OpenBlob(iField);
              // An empty blob leaves the value cleared; the blob is freed whether or not data was
              // read.
              if (dbReader.GetBlobField(iField, blob, out isNull) > 0)
              {
                val.GetFromBuffer(blob);
              }
              dbReader.FreeBlob(iField);
            }
            iField++;
          }
          else
          {
            string datum = dbReader.GetStringField(iField++, out isNull);
            if (isNull || datum.Equals(""))
            {
              val.Clear();
            }
            else
            {
              ((AlfaBindataValue)val).Datum = datum;
            }
          }
          break;
        }
      case AlfaValueType.Real:
        {
          double datum = dbReader.GetDoubleField(iField++, out isNull);
          if (isNull)
          {
            val.Clear();
          }
          else
          {
            ((AlfaRealValue)val).Datum = datum;
          }
          break;
        }
      case AlfaValueType.Reference:
        {
          AlfaReference datum = dbReader.GetReferenceField(iField++, out isNull);
          // An empty reference is treated the same as NULL.
          if (isNull || datum.IsEmpty)
          {
            val.Clear();
          }
          else
          {
            ((AlfaRefValue)val).Datum = datum;
          }
          break;
        }
      case AlfaValueType.String:
        {
          string datum = dbReader.GetStringField(iField++, out isNull);
          if (isNull || datum.Equals(""))
          {
            val.Clear();
          }
          else
          {
            // Decryption runs only on non-empty stored values of encrypted properties.
            if (prop.IsEncrypted)
            {
              datum = AlfaSymmetricCryptographyManager.DecryptDataFromString(datum, "");
            }
            val.Set(datum);
          }
          // Translation columns follow the main column and are read even when the main value was
          // NULL, so the column count per property stays fixed.
          if (aClass.EnableInstanceTranslation && prop.IsTranslatable)
          {
            AlfaTrValue.ReadTranslationsFromRecord(db.ModelSource, val, dbReader, ref iField, bSql);
          }
          break;
        }
      case AlfaValueType.Text:
        {
          string datum = dbReader.GetTextField(iField++, out isNull);
          if (isNull || datum.Equals(""))
          {
            val.Clear();
          }
          else
          {
            if (prop.IsEncrypted)
            {
              datum = AlfaSymmetricCryptographyManager.DecryptDataFromString(datum, "");
            }
            val.Set(datum);
          }

          if (aClass.EnableInstanceTranslation && prop.IsTranslatable)
          {
            AlfaTrValue.ReadTranslationsFromRecord(db.ModelSource, val, dbReader, ref iField, bSql);
          }
          // Rich-text columns come after the translation columns, the same order in which
          // Instance2Record writes them.
          if (pClass.GetEffectiveHasRichText(prop))
          {
            AlfaTrValue.ReadRichTextTranslationsFromRecord(
              db.ModelSource,
              (AlfaTextValue)val,
              dbReader,
              ref iField,
              bSql,
              aClass.EnableInstanceTranslation && prop.IsTranslatable);
          }
          break;
        }
      case AlfaValueType.DateTime:
      case AlfaValueType.Date:
      case AlfaValueType.Time:
        {
          DateTime datum = dbReader.GetDateTimeField(iField++, out isNull);
          if (isNull)
          {
            val.Clear();
          }
          else
          {
            ((AlfaDateTimeValue)val).Datum = datum;
          }
          break;
        }
      case AlfaValueType.Boolean:
        {
          bool datum = dbReader.GetBoolField(iField++, out isNull);
          if (isNull)
          {
            val.Clear();
          }
          else
          {
            ((AlfaBoolValue)val).Datum = datum;
          }
          break;
        }
      case AlfaValueType.StringArray:
        {
          string datum = dbReader.GetStringField(iField++, out isNull);
          if (isNull || datum.Equals(""))
          {
            val.Clear();
          }
          else
          {
            val.Set(datum);
          }
          break;
        }
      case AlfaValueType.Url:
        {
          string datum = dbReader.GetStringField(iField++, out isNull);
          if (isNull || datum.Equals(""))
          {
            val.Clear();
          }
          else
          {
            ((AlfaUrlValue)val).SetFromText(datum);
          }
          break;
        }
      case AlfaValueType.Email:
        {
          string datum = dbReader.GetStringField(iField++, out isNull);
          if (isNull || datum.Equals(""))
          {
            val.Clear();
          }
          else
          {
            ((AlfaEmailValue)val).SetFromText(datum);
          }
          break;
        }
      case AlfaValueType.ReferenceArray:
        {
          // Trim removes the leading space that Instance2Record puts before a stored reference
          // array.
          string datum = dbReader.GetStringField(iField++, out isNull).Trim();
          if (isNull || string.IsNullOrEmpty(datum))
          {
            val.Clear();
          }
          else
          {
            val.Set(datum);
          }
          break;
        }
      case AlfaValueType.ByteArray:
        {
          val.Clear();

          using (AlfaBuffer blob = new AlfaBuffer())
          {
            dbReader.OpenBlob(iField);
            // Only a blob longer than two bytes is loaded into the value; a shorter one leaves it
            // cleared.
            if (dbReader.GetBlobField(iField, blob, out isNull) > 2)
            {
              ((AlfaBufferValue)val).Set(blob);
            }
            dbReader.FreeBlob(iField);
          }
          iField++;
          break;
        }
      //---C 16.12.2010: Premenne datatypu uvedenyeho v case ukazuju na stringove columns.
      case AlfaValueType.StatC:
      case AlfaValueType.FStatC:
      case AlfaValueType.DirC:
      case AlfaValueType.FCommand:
      case AlfaValueType.FCommand2:
      case AlfaValueType.ODirC:
        {
          // These types sit in string columns and are parsed through SetFromDB, the counterpart of
          // ToDBString on the write side.
          string datum = dbReader.GetStringField(iField++, out isNull);
          if (isNull || datum.Equals(""))
          {
            val.Clear();
          }
          else
          {
            val.SetFromDB(datum);
          }
          break;
        }
      default:
        {
          // Every other type is stored as a blob and decoded with GetFromBuffer.
          val.Clear();
          using (AlfaBuffer blob = new AlfaBuffer())
          {
            dbReader.OpenBlob(iField);
            if (dbReader.GetBlobField(iField, blob, out isNull) > 0)
            {
              val.GetFromBuffer(blob);
            }
            dbReader.FreeBlob(iField);
          }
          iField++;
          break;
        }
    }
  }

  /// <summary>
  /// Scans the cursor's column names for the mandate-mask and instance-ID columns and stores their
  /// indexes. It must run after the cursor is opened or its schema read, and before any record is
  /// converted in either direction.
  /// </summary>
  protected void GetCursorInfo(IAlfaDbCursor dbCursor)
  {
    int nFields = dbCursor.GetFieldsCount();

    for (int i = 0; i < nFields; i++)
    {
      switch (dbCursor.GetFieldName(i))
      {
        case "MANDATEMASK":
          fldMandate = i;
          break;
        case "ALFA_INSTID":
          fldInstID = i;
          break;
      }
    }
  }

  /// <summary>
  /// Writes given instance into a record by given writer.
  /// </summary>
  /// <param name="aWriter">input dbWriteriInstance is written into this record</param>
  /// <param name="inst">input instance to be written into the table</param>
  /// <param name="blobFields">Output. ID's of columns used to store BLOBs are stored in this array.</param>
  /// <param name="bUpdateOnlyChangedProperties">input indicates whether only changed properties are
  /// to be updated</param>
  protected void Instance2Record(AlfaDbWriter aWriter, AlfaInstance inst, AlfaIntArray blobFields,
    bool bUpdateOnlyChangedProperties = false)
  {
    // Resets this instance's changed-column list in the writer before new indexes are added below.
    aWriter.ClearChangedColumnIndex(inst.Reference);

    // The header fills columns 0 and 1 and throws on an empty GUID before any property column is
    // written.
    WriteInstanceHeader(aWriter, inst);

    int iField;
    int nProperties;
    AlfaPropertyArray pGlbProps;

    iField = 2;

    QuanoLix.AlfaIntArray cultures = db.ModelSource.MultiCultureManager.DataCultures;

    pGlbProps = pClass.GlobalProperties;
    nProperties = pGlbProps.Count;
    for (int i = 0; i < nProperties; i++)
    {
      AlfaProperty prop = pGlbProps[i];
      // For static and calculated properties is not SQL field defined => not to proceed with these properties
      if (prop.IsPersistent && !prop.IsStatic && !prop.IsCalculated)
      {
        if (prop.Type == AlfaValueType.ReferenceArray && prop.HasRefSupport)
        {
          continue;
        }
        if (prop.Type == AlfaValueType.Reference && prop.IsShadow)
        {
          continue;
        }

        AlfaValue val = inst.Properties[i];
        // Remembers where this property's columns start, so all of them, translations included,
        // can be flagged as changed below.
        int beginIField = iField; //C 13.11.2013
        switch (val.Type)
        {
          case AlfaValueType.Integer:
            if (prop.IsCounter)
            {
              //C: IDs of instances of static class are negative! Hence, when the instance of static
              //class has been created at the moment, when the counter property has not been set yet,
              //it would be stored (in postgres DB) with the same NEGATIVE ID.
              int ddd;
              // A counter is derived from the instance ID when it is undefined or above
              // CounterStart. With CounterStart 1000 and id 42, an undefined value or a value of
              // 1500 is written as 1042, while a stored 800 is written unchanged.
              if (!val.Defined() || ((AlfaIntValue)val).Datum > prop.CounterStart)
              {
                ddd = prop.CounterStart + inst.id;
                aWriter.PutIntField(iField++, ddd);
              }
              else
              {
                aWriter.PutIntField(iField++, ((AlfaIntValue)val).Datum);
              }
            }
            else
            {
              if (!val.Defined())
              {
                aWriter.PutEmptyField(iField++);
              }
              else
              {
                aWriter.PutIntField(iField++, ((AlfaIntValue)val).Datum);
              }
            }
            break;

          case AlfaValueType.Real:

            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              double n = ((AlfaRealValue)val).Datum;
              aWriter.PutDoubleField(iField++, n);
            }
            break;

          case AlfaValueType.Reference:

            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              AlfaReference refDatum = ((AlfaRefValue)val).Datum;
              aWriter.PutReferenceField(iField++, refDatum);
            }
            break;

          case AlfaValueType.Bindata:
            // The column type decides the storage: a byte[] column takes the value as a blob,
            // listed in blobFields for the caller to free, and any other column takes the value's
            // string.
            if (aWriter.GetFieldType(iField) == Type.GetType("System.Byte[]"))
            {
              aWriter.OpenBlob(iField);
              if (!val.Defined())
              {
                aWriter.PutEmptyField(iField);
              }
              else
              {
                using (AlfaBuffer blob = new AlfaBuffer())
                {
                  val.PutIntoBuffer(blob);
                  aWriter.PutBlobField(iField, blob);
                  blobFields.Add(iField);
                }
              }
              iField++;
            }
            else
            {
              if (!val.Defined())
              {
                aWriter.PutEmptyField(iField++);
              }
              else
              {
                string datum = ((AlfaBindataValue)val).Datum;
                aWriter.PutStringField(iField++, datum);
              }
            }
            break;

          case AlfaValueType.String:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              string datum = ((AlfaStrValue)val).Datum;
              // Text longer than the property size is cut before encryption: size 10 turns
              // "HelloWorld!!" into "HelloWorld". The limit therefore applies to the plain text,
              // not to the stored string.
              if (datum.Length > prop.Size)
              {
                datum = datum.Substring(0, prop.Size);
              }

              if (prop.IsEncrypted)
              {
                datum = AlfaSymmetricCryptographyManager.EncryptDataToString(datum, "", false);
              }

              if (prop.Name == "PASSWORD" || inst.Class.Name == "ALFA_SYS_VOCABULARY"
                || inst.Class.Name == "ALFA_VOCABULARIES" || inst.Class.Name == "ALFA_VOC_OCCURRENCES")
              {
                aWriter.PutStringField(iField++, datum, false);
              }
              else
              {
                aWriter.PutStringField(iField++, datum);
              }
            }
            if (inst.Class.EnableInstanceTranslation && prop.IsTranslatable)
            {
              // One column per data culture follows the main column, in the culture list's order.
              // A missing or undefined translation writes an empty field, so later columns keep
              // their positions. Translations are also cut to the property size.
              for (int cid = 0; cid < cultures.Count; cid++)
              {
                AlfaTrValue trv = val.GetTranslation(cultures[cid]);
                if (trv == null || !trv.Defined())
                {
                  aWriter.PutEmptyField(iField++);
                }
                else
                {
                  string datum = trv.Datum;
                  if (datum.Length > prop.Size)
                  {
                    datum = datum.Substring(0, prop.Size);
                  }
                  aWriter.PutStringField(iField++, datum);
                }
              }
            }
            break;

          case AlfaValueType.DateTime:
          case AlfaValueType.Date:
          case AlfaValueType.Time:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              DateTime datum = ((AlfaDateTimeValue)val).Datum;
              aWriter.PutDateTimeField(iField++, datum);
            }
            break;

          case AlfaValueType.Boolean:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              bool datum = ((AlfaBoolValue)val).Datum;
              aWriter.PutBoolField(iField++, datum);
            }
            break;

          case AlfaValueType.StringArray:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              string datum = ((AlfaStrCValue)val).Datum.ToText();
              aWriter.PutStringField(iField++, datum);
            }
            break;

          case AlfaValueType.Url:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              string datum = ((AlfaUrlValue)val).ToText();
              aWriter.PutStringField(iField++, datum);
            }
            break;

          case AlfaValueType.Email:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              string datum = ((AlfaEmailValue)val).ToText();
              aWriter.PutStringField(iField++, datum);
            }
            break;

          case AlfaValueType.Text:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              // Unlike strings, text values are not cut to the property size.
              string datum = val.ToString();

              if (prop.IsEncrypted)
              {
                datum = AlfaSymmetricCryptographyManager.EncryptDataToString(datum, "", false);
              }

              aWriter.PutStringField(iField++, datum);
            }

            if (inst.Class.EnableInstanceTranslation && prop.IsTranslatable)
            {
              for (int cid = 0; cid < cultures.Count; cid++)
              {
                AlfaTrValue trv = val.GetTranslation(cultures[cid]);
                if (trv == null || !trv.Defined())
                {
                  aWriter.PutEmptyField(iField++);
                }
                else
                {
                  string datum = trv.Datum;
                  aWriter.PutStringField(iField++, datum);
                }
              }
            }
            if (pClass.GetEffectiveHasRichText(prop))
            {
              // Rich-text columns follow the translation columns. The number written equals the
              // number of culture IDs this helper returns, and the read side must consume the same
              // count.
              var cultCodes = DBSchemeManager.GetRichTextCultureIds(
                cultures,
                inst.Class.EnableInstanceTranslation && prop.IsTranslatable,
                db.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode);

              foreach (int cid in cultCodes)
              {
                AlfaTrValue trv = ((AlfaTextValue)val).GetRichTrValue(cid, db.ModelSource.MultiCultureManager.DefaultOrConfigCultureCode);
                if (trv == null || !trv.Defined())
                {
                  aWriter.PutEmptyField(iField++);
                }
                else
                {
                  string datum = trv.Datum;
                  aWriter.PutStringField(iField++, datum);
                }
              }
            }
            break;

          case AlfaValueType.ReferenceArray:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              // A space is put in front of the stored text; the read side trims it off.
              string datum = " " + ((AlfaRefCValue)val).Datum.ToString();
              aWriter.PutStringField(iField++, datum);
            }
            break;

          case AlfaValueType.Picture:
            // Blob columns are opened before writing and, when data is put, listed in blobFields,
            // so the caller frees them once the record is complete.
            aWriter.OpenBlob(iField);
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField);
            }
            else
            {
              using (AlfaBuffer blob = new AlfaBuffer())
              {
                ((AlfaPicValue)val).PutIntoBuffer(blob);
                aWriter.PutBlobField(iField, blob);
                blobFields.Add(iField);
              }
            }
            iField++;
            break;

          case AlfaValueType.ByteArray:
            aWriter.OpenBlob(iField);
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField);
            }
            else
            {
              AlfaBufferValue bv = (AlfaBufferValue)val;
              // The value's own buffer is passed through PutBlobFieldAsReference instead of being
              // written into a new AlfaBuffer.
              aWriter.PutBlobFieldAsReference(iField, bv.Datum);
              blobFields.Add(iField);
            }
            iField++;
            break;
          //------C 16.12.2010: Premenne datatypu uvedenyeho v case maju definovanu columnu stringoveho type.
          case AlfaValueType.StatC:
          case AlfaValueType.FStatC:
          case AlfaValueType.DirC:
          case AlfaValueType.FCommand:
          case AlfaValueType.FCommand2:
          case AlfaValueType.ODirC:
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField++);
            }
            else
            {
              string datum = val.ToDBString();
              aWriter.PutStringField(iField++, datum);
            }
            break;
          //------
          default:
            aWriter.OpenBlob(iField);
            if (!val.Defined())
            {
              aWriter.PutEmptyField(iField);
            }
            else
            {
              using (AlfaBuffer blob = new AlfaBuffer())
              {
                val.PutIntoBuffer(blob);
                aWriter.PutBlobField(iField, blob);
                blobFields.Add(iField);
              }
            }
            iField++;
            break;
        }

        // For a changed translatable string starting at column 5 with three data cultures, columns
        // 5 to 8 are flagged; a property that wrote no column flags nothing.
        if (bUpdateOnlyChangedProperties && val.IsChanged() && beginIField != iField)
        {
          for (int i1 = beginIField; i1 < iField; i1++)
          {
            aWriter.AddChangedColumnIndex(inst.Reference, i1);
          }
        }
      }//if property is persistent
    } //for each property in global list of properties ---------------------------------------------

    // A class without mandates stores a mask of 1. In changed-only mode the mandate column is
    // always flagged, whether or not the mandates changed.
    if (fldMandate != -1)
    {
      if (inst.Class.HasMandates)
      {
        aWriter.PutIntField(fldMandate, inst.Mandates);
      }
      else // class does not have mandates => all mandates 
      {
        aWriter.PutIntField(fldMandate, 1);
      }
      if (bUpdateOnlyChangedProperties)
      {
        aWriter.AddChangedColumnIndex(inst.Reference, fldMandate);
      }
    }

    if (fldInstID != -1)
    {
      // When present, the instance-ID column gets the instance's id on every write.
      aWriter.PutIntField(fldInstID, inst.id);
    }
  }

  /// <summary>
  /// Writes the reference string to column 0 and the GUID to column 1; an empty GUID stops the
  /// write with an exception naming the instance.
  /// </summary>
  protected void WriteInstanceHeader(AlfaDbWriter aWriter, AlfaInstance inst)
  {
    aWriter.PutStringField(0, inst.Reference.ToString());
    if (inst.Guid.Equals(""))
    {
      throw new AlfaCoreException(
        string.Format(Tr.Translate("Instance {0} cannot be inserted/updated. The GUID is empty.")
        , inst.Reference));
    }
    aWriter.PutStringField(1, inst.Guid);
  }
}
