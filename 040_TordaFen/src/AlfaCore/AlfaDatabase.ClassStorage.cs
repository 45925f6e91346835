using System;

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
  }
}
