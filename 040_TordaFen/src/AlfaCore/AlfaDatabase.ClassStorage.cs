using System;
using System.Data;
using System.IO;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
  public abstract partial class AlfaDatabase
  {
    /// <summary>
    /// Opens a writer on the class table (ALFACLASS) for the given operation. The caller writes
    /// the class rows, applies the changes and closes the writer.
    /// </summary>
    public AlfaDbWriter OpenClassWriter(DbWriteOperation anOperation)
    {
      AlfaDbWriter writer = CreateWriter(anOperation);
      try
      {
        writer.Open(classTableName);
      }
      catch
      {
        writer.Close();
        throw;
      }
      return writer;
    }

    /// <summary>
    /// Drops the database indexes of the class's keys (AlfaClass.Keys). The primary key and the
    /// CLASS_KEY index on REFSTR are left in place. Keys without a technical name have no index.
    /// </summary>
    public virtual void DropClassKeys(AlfaClass aClass)
    {
      foreach (AlfaClassKey key in aClass.Keys)
      {
        if (string.IsNullOrEmpty(key.TechName))
          continue;
        DeleteKey(aClass, key);
      }
    }

    /// <summary>
    /// Creates the database indexes of the class's keys; with bCreatePrimaryKey the primary key
    /// and the REFSTR index of the instance table are created first. Keys without a technical
    /// name get one first. A key whose index cannot be created is logged and skipped, so the
    /// other keys are still created.
    /// </summary>
    public virtual void CreateClassKeys(AlfaClass aClass, bool bCreatePrimaryKey)
    {
      if (bCreatePrimaryKey)
        CreateClassPrimaryKey(aClass);

      aClass.CreateClassKeyTechNames();
      foreach (AlfaClassKey key in aClass.Keys)
      {
        try
        {
          AddKey(aClass, key);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
        }
      }
    }

    /// <summary>
    /// SQL type of the column that stores the property in its instance table.
    /// </summary>
    public virtual string GetSqlDataTypeForProperty(AlfaProperty aProp)
    {
      return GetPropertyColumnSqlType(aProp);
    }

    /// <summary>
    /// SQL type of a single reference column (a reference string such as "42-17"), the same type
    /// the instance tables use for Reference properties.
    /// </summary>
    public virtual string GetSqlDataTypeForReferenceProperty(bool bAllowNulls)
    {
      return GetColumnTypeSqlName(AlfaDbColumnType.String, 33, bAllowNulls);
    }

    /// <summary>
    /// The names of the secondary indexes of a class table (the drivers that can list them
    /// override this); none here.
    /// </summary>
    public virtual AlfaStrArray GetClassTableSecondaryIndexes(string aTableName)
    {
      return new AlfaStrArray();
    }

    /// <summary>
    /// The column of the class table (ALFACLASS) that holds the class definition as the XML of
    /// AlfaClass.WriteXml. Beside CLASSID and CLASSNAME this column is this project's choice: the
    /// rest of the definition has no columns of its own.
    /// </summary>
    public const string ClassDefColumnName = "CLASSDEF";

    /// <summary>
    /// Reads every class of the class table (ALFACLASS) into the model source's Classes; those
    /// without parent names also go into RootClasses. The definition comes from the CLASSDEF
    /// XML; CLASSID and CLASSNAME decide the id and name. A row without a definition gives a
    /// class with only its id and name. The model source links parents on its rescan.
    /// </summary>
    public virtual void ReadAllClasses()
    {
      AlfaModelSource ms = ModelSource;
      if (ms == null)
        throw new InvalidOperationException("The database has no model source to read the classes into.");

      string sql = "SELECT CLASSID, CLASSNAME, " + ClassDefColumnName + " FROM " + classTableName + " ORDER BY CLASSID";
      IDataReader reader = null;
      IDbCommand command = null;
      try
      {
        command = CreateCommandObject(sql);
        reader = ExecuteReader(command, CommandBehavior.SequentialAccess);
        while (reader.Read())
        {
          int classId = Convert.ToInt32(reader.GetValue(0));
          string className = reader.IsDBNull(1) ? "" : Convert.ToString(reader.GetValue(1)).TrimEnd();
          string classDef = reader.IsDBNull(2) ? null : Convert.ToString(reader.GetValue(2));

          AlfaClass aClass = string.IsNullOrEmpty(classDef) ? new AlfaClass() : ClassFromXml(classDef);
          aClass.Id = classId;
          aClass.Name = className;
          aClass.Changed = false;
          ms.Classes.Add(aClass);
          if (aClass.ParentNames == "")
            ms.RootClasses.Add(aClass);
        }
      }
      finally
      {
        reader?.Close();
        reader?.Dispose();
        command?.Dispose();
      }
    }

    /// <summary>
    /// Writes the definitions of the classes into the class table, each replacing the stored row
    /// of its class id (see WriteClassDef). The writer is closed even when a write fails.
    /// </summary>
    public virtual void WriteClasses(AlfaClassArray aClasses)
    {
      AlfaDbWriter writer = OpenClassWriter(DbWriteOperation.Insert);
      try
      {
        foreach (AlfaClass aClass in aClasses)
          WriteClassDef(writer, aClass);
        writer.ApplyChanges();
      }
      finally
      {
        writer.Close();
      }
    }

    /// <summary>
    /// Adds the row of a class to a writer opened on the class table (OpenClassWriter with the
    /// Insert operation): CLASSID, CLASSNAME and the definition as XML in CLASSDEF. A row already
    /// stored under the class id is deleted first, so new and updated classes both end up as one
    /// row once the caller applies the writer's changes.
    /// </summary>
    public virtual void WriteClassDef(AlfaDbWriter aWriter, AlfaClass aClass)
    {
      DeleteClassRow(aClass.Id);

      aWriter.AddRecord();
      aWriter.PutIntField(aWriter.GetFieldIndex("CLASSID"), aClass.Id);
      aWriter.PutStringField(aWriter.GetFieldIndex("CLASSNAME"), aClass.Name);
      int defIndex = aWriter.GetFieldIndex(ClassDefColumnName);
      if (defIndex >= 0)
        aWriter.PutStringField(defIndex, ClassToXml(aClass), false);
      aClass.Changed = false;
    }

    /// <summary>
    /// Removes the class from the class table; with bDeleteTable its instance table is dropped too,
    /// with bDeleteAuditTable its audit table.
    /// </summary>
    public virtual void DeleteClass(AlfaClass aClass, bool bDeleteTable, bool bDeleteAuditTable)
    {
      DeleteClassRow(aClass.Id);
      if (bDeleteTable)
        DeleteInstanceTable(aClass);
      if (bDeleteAuditTable && !string.IsNullOrEmpty(aClass.AuditTableName))
        DeleteTableIfExists(aClass.AuditTableName);
    }

    /// <summary>Deletes the row of the class id from the class table; the id goes in as a parameter.</summary>
    private void DeleteClassRow(int aClassId)
    {
      IDbCommand command = null;
      try
      {
        command = CreateCommandObject("DELETE FROM " + classTableName + " WHERE CLASSID = " + ParamPrefix + "CLASSID");
        IDbDataParameter param = CreateParameterObject();
        param.ParameterName = ParamPrefix + "CLASSID";
        param.DbType = DbType.Int32;
        param.Direction = ParameterDirection.Input;
        param.Value = aClassId;
        command.Parameters.Add(param);
        ExecuteNonQuery(command);
      }
      finally
      {
        command?.Dispose();
      }
    }

    /// <summary>The XML of a class definition as AlfaClass.WriteXml writes it.</summary>
    private static string ClassToXml(AlfaClass aClass)
    {
      using (StringWriter text = new StringWriter())
      {
        AlfaXmlWriter writer = new AlfaXmlWriter(text);
        aClass.WriteXml(writer);
        writer.Flush();
        return text.ToString();
      }
    }

    /// <summary>A class read from the XML of its definition (the first AlfaClass element).</summary>
    private static AlfaClass ClassFromXml(string aXml)
    {
      AlfaClass aClass = new AlfaClass();
      using (XmlTextReader reader = new XmlTextReader(new StringReader(aXml)))
      {
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaClass.XMLTAG)
          {
            aClass.ReadXml(reader);
            break;
          }
        }
      }
      return aClass;
    }
  }
}
