/*
 * Keeps per-user settings rows in a database table and moves them between the table, XML files and
 * a binary archive stream. The abstract base holds the model source, the table name and the user
 * column, and it drives the shared steps: recreate, delete, rescan for vanished users, and
 * file-to-stream wrappers. Subclasses supply the table layout and the stream formats.
 * AlfaPOConfigurationManager stores one OBJECTCONF text per user, object name and object type. It
 * caches what it reads or writes in a hash keyed "user_name_type", and that cache must be updated
 * whenever rows are deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using System.IO;
using System.Xml;

namespace AlfaCore
{
  public abstract class AlfaConfigurationManager
  {
    protected AlfaModelSource ms;
    public AlfaConfigurationManager(AlfaModelSource aMs)
    {
      ms = aMs;
    }
    
    /// <summary>
    /// Drops the table and builds it again from GetAlfaDbTable, so all rows are lost. If a subclass
    /// returns null, the table stays dropped.
    /// </summary>
    public virtual void Recreate()
    {
      ms.DB.DeleteTableIfExists(dbTableName);
      AlfaDbTable table = GetAlfaDbTable();
      if (table != null)
      {
        ms.DB.CreateTable(table);
      }
    }
    
    public virtual void RemoveAll()
    {
      string strSql = "DELETE FROM " + dbTableName;
      ms.ExecuteNativeSqlDirect(strSql, true);
    }

    public virtual void Remove(AlfaReference anUser)
    {
      string strSql = "DELETE FROM " + dbTableName;
      // A null user reference is written as an empty string, so it deletes the rows whose user
      // column is empty.
      strSql = strSql + " WHERE " + usrPropName + " = '" + (anUser?.ToString() ?? "").Replace("'", "''") + "'";
      ms.ExecuteNativeSqlDirect(strSql, true);
    }

    /// <summary>
    /// Each subclass sets this in its constructor; every SQL statement here is built from it.
    /// </summary>
    protected string dbTableName = "";
    protected string usrPropName = "USERNAME";

    /// <summary>
    /// Collects the user column values that do not match any existing user, then deletes each one
    /// through the virtual Remove, and returns how many were removed.
    /// </summary>
    public virtual int Rescan()
    {
      AlfaSql userSql = new AlfaSql(AlfaUser.AlfaClass, "");
      AlfaRefArray validArray = ms.GetDataSet(userSql).GetRowsReferences();
      validArray.RemoveDuplications();
      // The empty reference counts as valid, so rows stored with no user are never removed by this
      // scan.
      validArray.Add(AlfaReference.Empty);
      AlfaRefArray removeArray = new AlfaRefArray();
      AlfaDbReader reader = ms.DB.CreateReader();
      
      try
      {
        string sqlStr = "SELECT " + usrPropName + " FROM " + dbTableName;
        reader.Execute(sqlStr);
        bool bNull;
        while (reader.NextRecord())
        {
          AlfaReference usrRef = new AlfaReference(reader.GetStringField(0, out bNull));
          if (validArray.IndexOf(usrRef) == -1)
          {
            removeArray.Adjoin(usrRef);
          }
        }
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
        reader?.Dispose();
      }

      // Deletes run only after the reader is closed, so no reader is left open while the rows are
      // deleted.
      for (int i = 0; i < removeArray.Count; i++)
      {
        Remove(removeArray[i]);
      }
      return removeArray.Count;
    }

    /// <summary>
    /// Opens or overwrites the file and passes it to the stream overload; the finally block closes
    /// the file even if writing throws.
    /// </summary>
    public virtual void ReadFromDBToXml(string aFileName)
    {
      FileStream fileStream = null;
      try
      {
        fileStream = new FileStream(aFileName, FileMode.Create, FileAccess.Write);

        this.ReadFromDBToXml(fileStream);
      }
      finally
      {
        if (fileStream != null)
        {
          fileStream.Close();
        }
      }
    }

    /// <summary>
    /// Returns whatever the stream overload reports, which for AlfaPOConfigurationManager is
    /// whether the expected root element was found.
    /// </summary>
    public virtual bool WriteToDBFromXml(string aFileName)
    {
      FileStream fileStream = null;
      try
      {
        fileStream = new FileStream(aFileName, FileMode.Open, FileAccess.Read);

        return this.WriteToDBFromXml(fileStream); 
      }
      finally
      {
        if (fileStream != null)
        {
          fileStream.Close();
        }
      }
    }

    public abstract bool WriteToDBFromXml(Stream aStream);
    public abstract void ReadFromDBToXml(Stream aStream);
    public abstract AlfaDbTable GetAlfaDbTable();
    public abstract void PutIntoStream(BinaryWriter aWriter);
  }

  public class AlfaPOConfigurationManager : AlfaConfigurationManager
  {
    public const string DbTableName = "ALFA_OBJECTUSERSETTINGS";
    /// <summary>
    /// Cache of OBJECTCONF strings keyed "user_name_type". For example, user "u1", object "Grid"
    /// and type "View" give the key "u1_Grid_View".
    /// </summary>
    private Hashtable confHash = new Hashtable();

    public AlfaPOConfigurationManager(AlfaModelSource aMs) : base(aMs)
    {
      dbTableName = DbTableName;
    }

    public override AlfaDbTable GetAlfaDbTable()
		{
			AlfaDbTable tableDescr = new AlfaDbTable(dbTableName);
      tableDescr.AddColumn(new AlfaDbColumn("OBJECTNAME", AlfaDbColumnType.String, 512, false));
      tableDescr.AddColumn(new AlfaDbColumn("OBJECTTYPE", AlfaDbColumnType.String, 128, false));
      tableDescr.AddColumn(new AlfaDbColumn("USERNAME", AlfaDbColumnType.String, 128, true));
      tableDescr.AddColumn(new AlfaDbColumn("OBJECTCONF", AlfaDbColumnType.Text, 0, true));
      // The primary key covers name, type and user together, so each user has at most one row per
      // object name and type.
      AlfaDbIndex indexDescr = new AlfaDbIndex("ID_OBJUSRSET", AlfaDbIndexType.Primary, false, false);
      indexDescr.AddColumn("OBJECTNAME", 1);
      indexDescr.AddColumn("OBJECTTYPE", 2);
      indexDescr.AddColumn("USERNAME", 3);
      tableDescr.AddIndex(indexDescr);
	    return tableDescr;
		}

    public void Remove(string anOwner, string anObjName, string anObjType)
    {
      string strSql = "DELETE FROM " + dbTableName;
      strSql = strSql + " WHERE USERNAME = '" + anOwner.Replace("'", "''") + 
        "' AND OBJECTNAME like '" + anObjName.Replace("'", "''") +
        "' AND OBJECTTYPE like '" + anObjType.Replace("'", "''") + "'";
      ms.ExecuteNativeSqlDirect(strSql);
      // Drops the cached entry too, so a later ReadFromDB goes back to the table instead of
      // returning the deleted configuration.
      string hashIdString = anOwner + "_" + anObjName + "_" + anObjType;
      if (confHash.ContainsKey(hashIdString))
      {
        confHash.Remove(hashIdString); 
      }
    }

    public void Remove(string anUser, AlfaStrArray anObjNames, string anObjType, bool bClearHash)
    {
      // An empty type deletes nothing. Empty names in the list are skipped, and a null list runs
      // the loop zero times.
      if (anObjType == "")
      {
        return;
      }
      for (int i = 0; i < anObjNames?.Count; i++)
      {
        string objName = anObjNames[i];
        if (objName == "")
        {
          continue;
        }
        string hashIdString = anUser + "_" + objName + "_" + anObjType;
        Remove(anUser, objName, anObjType);
        if (bClearHash && confHash.ContainsKey(hashIdString))
        {
          confHash.Remove(hashIdString); 
        }
      }
    }

    /// <summary>
    /// With bInsertOnly false (as in the recent-objects table), the row of the same user, name and
    /// type is deleted first; true only inserts.
    /// </summary>
    public void WriteToDB(string anUser, string anObjName, string anObjType, string anObjConf, bool bInsertOnly = false)
    {
      if (anObjName == "" || anObjType == "")
      {
        return;
      }
      // If the cache already holds the same text for this key, nothing is written. The cache is
      // set before the database write.
      string hashIdString = anUser + "_" + anObjName + "_" + anObjType;
      string prevObjConf = (string)confHash[hashIdString];
      if (prevObjConf != null)
      {
        if (prevObjConf == anObjConf)
        {
          return;
        }
      }
      confHash[hashIdString] = anObjConf;
      AlfaDbWriter writer = null;
      // The transaction is committed only if every step through ApplyChanges succeeds; otherwise
      // EndTransactionInternal receives false. The writer is closed before the transaction ends.
      ms.DB.StartTransactionInternal();
      bool transactionSuccessful = false;
      try
      {
        // Deleting the existing row first lets the insert that follows replace it without breaking
        // the primary key on name, type and user.
        if (!bInsertOnly)
        {
          string strSql = "DELETE FROM " + dbTableName;
          strSql = strSql + " WHERE USERNAME = '" + anUser.Replace("'", "''") + 
            "' AND OBJECTNAME like '" + anObjName.Replace("'", "''") +
            "' AND OBJECTTYPE like '" + anObjType.Replace("'", "''") + "'";
          ms.DB.ExecuteSql(strSql);
        }

        writer = ms.DB.CreateWriter(DbWriteOperation.Insert);
        writer.Open(dbTableName);

        writer.AddRecord();
        // Field indexes 0 to 3 follow the column order declared in GetAlfaDbTable: OBJECTNAME,
        // OBJECTTYPE, USERNAME, OBJECTCONF.
        writer.PutStringField(0, anObjName);
        writer.PutStringField(1, anObjType);
        writer.PutStringField(2, anUser);
        writer.PutStringField(3, anObjConf);

        writer.ApplyChanges();
        transactionSuccessful = true;
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
        ms.DB.EndTransactionInternal(transactionSuccessful);
      }
    }

    public string ReadFromDB(string anOwner, string anObjName, string anObjType)
    {
      string hashIdString = anOwner + "_" + anObjName + "_" + anObjType;
      
      string confStr = (string)confHash[hashIdString];
      // A cache hit avoids the query. A miss with no matching row returns "" and caches nothing,
      // so the next call queries again.
      if (confStr != null)
      {
        return confStr;
      }
      string strSql = "SELECT OBJECTCONF FROM " + dbTableName;
		  strSql = strSql + " WHERE USERNAME = '" + anOwner.Replace("'", "''") + 
        "' AND OBJECTNAME like '" + anObjName.Replace("'", "''") +
        "' AND OBJECTTYPE like '" + anObjType.Replace("'", "''") + "'";
      AlfaDataSet aSet = ms.GetDataSetSql(strSql);
      if (AlfaDataSet.IsNullOrEmpty(aSet))
      {
        return "";
      }
		  // The first matching row wins, and its text is cached for later calls with the same
		  // owner, name and type.
		  confStr = aSet[0].GetString(0, true);
      confHash[hashIdString] = confStr;
		  return confStr;
    }

    /// <summary>
    /// Reads every object of one type for an owner straight from the table, bypassing and not
    /// filling the cache. It returns object name to configuration, or an empty collection when
    /// there are no rows.
    /// </summary>
    public AlfaNameValueCollection ReadEx(string anOwner, string anObjType)
    {
      string strSql = "SELECT OBJECTNAME,OBJECTCONF FROM " + dbTableName;
		  strSql = strSql + " WHERE USERNAME = '" + anOwner.Replace("'", "''") + 
        "' AND OBJECTTYPE like '" + anObjType.Replace("'", "''") + "'";

      AlfaDataSet aSet = ms.GetDataSetSql(strSql);
      if (AlfaDataSet.IsNullOrEmpty(aSet))
      {
        return new AlfaNameValueCollection();
      }
      AlfaNameValueCollection settingsHash = new AlfaNameValueCollection(aSet.Count);
      for (int i = 0; i < aSet.Count; i++)
      {
        string objName = aSet[i].GetString(0, true);
        string objConf = aSet[i].GetString(1, true);
        settingsHash.Add(objName, objConf);
      }
      return settingsHash;
    }

    public override int Rescan()
    {
      // Rows are removed for two separate reasons: their user column holds a reference to a user
      // that no longer exists, or their view object type is known but the object itself is gone.
      AlfaSql userSql = new AlfaSql(AlfaUser.AlfaClass, "USER_NAME");
      AlfaRefArray validArray = ms.GetDataSet(userSql).GetRowsReferences();
      validArray.Add(AlfaReference.Empty);

      string strSql = "SELECT " + usrPropName +  ",OBJECTNAME,OBJECTTYPE FROM " + dbTableName;
      AlfaDataSet aSet = ms.GetDataSetSql(strSql);
      if (AlfaDataSet.IsNullOrEmpty(aSet))
      {
        return 0;
      }

      AlfaStrArray sqlArray = new AlfaStrArray();
      for (int i = 0; i < aSet.Count; i++)
      {
        string userRefStr = aSet[i].GetString(0, true);
        // A user name in the column (as most settings are written) is no reference and is not checked.
        if (AlfaReference.TryParse(userRefStr, out AlfaReference userRef) && validArray.IndexOf(userRef) == -1)
        {
          // The returned count is the number of queued statements, not distinct rows. A missing
          // user with three rows queues three identical deletes and counts 3.
          strSql = "DELETE FROM " + dbTableName + " WHERE " + usrPropName + " = '" + (userRefStr ?? "").Replace("'", "''") + "'";
          sqlArray.Add(strSql);
        }
        string viewObjName = aSet[i].GetString(1, true);
        string viewObjType = aSet[i].GetString(2, true);
        // Types the view manager does not recognise are kept without looking for the object.
        if (!ms.ViewManager.IsViewObjectValidType(viewObjType))
        {
          continue;
        }
        if (ms.ViewManager.FindViewObject(viewObjType, viewObjName) == null)
        {
          strSql = "DELETE FROM " + dbTableName + " WHERE OBJECTTYPE = '" + viewObjType.Replace("'", "''") + "' AND OBJECTNAME = '" + viewObjName.Replace("'", "''") + "'";
          sqlArray.Add(strSql);
        }
      }

      if (sqlArray.Count > 0)
      {
        // All queued deletes are executed in one call, after the scan over the data set is
        // finished.
        ms.ExecuteNativeSqlDirect(sqlArray, true);
      }

      return sqlArray.Count;
    }

    public override void ReadFromDBToXml(Stream aStream)
    {
      AlfaXmlWriter writer = null;
      try
      {
        writer = new AlfaXmlWriter(aStream, Encoding.UTF8);
        writer.WriteStartElement("AlfaObjectUserSettings");

        // Columns are read by index 0 to 3 as OBJECTNAME, OBJECTTYPE, USERNAME, OBJECTCONF, the
        // order GetAlfaDbTable declares. The root element is written even when the table is empty.
        string strSql = "SELECT * FROM " + dbTableName;
        AlfaDataSet aSet = ms.GetDataSetSql(strSql);
        if (!AlfaDataSet.IsNullOrEmpty(aSet))
        {
          for (int i = 0; i < aSet.Count; i++)
          {
            writer.WriteStartElement("AlfaObjectUserSettingsEntry");
            writer.WriteAttributeString("OBJECTNAME", aSet[i].GetString(0, true)); 
            writer.WriteAttributeString("OBJECTTYPE", aSet[i].GetString(1, true)); 
            writer.WriteAttributeString("USERNAME", aSet[i].GetString(2, true)); 
            writer.WriteAttributeString("OBJECTCONF", aSet[i].GetString(3, true)); 
            writer.WriteEndElement();
          }
        }

        writer.WriteEndElement();
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
    }

    public override bool WriteToDBFromXml(Stream aStream)
    {
      XmlTextReader reader = null;
      bool bRequiredTag = false;
      try
      {
        reader = new XmlTextReader(aStream);
        // With no resolver, external resources named in the document are not fetched.
        reader.XmlResolver = null;
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            if (reader.Name.Equals("AlfaObjectUserSettings"))
            {
              bRequiredTag = true;
            }

            // Entries count only after the AlfaObjectUserSettings start tag has been seen; entries
            // before it are ignored.
            if (reader.Name.Equals("AlfaObjectUserSettingsEntry") && bRequiredTag)
            {
              string objName = "";
              string objType = "";
              string usrStr = "";
              string objConf = "";
              for (int i = 0; i < reader.AttributeCount; i++)
              {
                reader.MoveToAttribute(i);
                if (reader.Name == "OBJECTNAME")
                {
                  objName = reader.Value;
                }
                else if (reader.Name == "OBJECTTYPE")
                {
                  objType = reader.Value;
                }
                else if (reader.Name == "USERNAME")
                {
                  usrStr = reader.Value;
                }
                else if (reader.Name == "OBJECTCONF")
                {
                  objConf = reader.Value;
                }
              }
              reader.MoveToElement();
              // Entries missing a user, name or type are skipped. Each kept entry goes through
              // WriteToDB, so it replaces any existing row and updates the cache.
              if (usrStr != "" && objName != "" && objType != "")
              {
                this.WriteToDB(usrStr, objName, objType, objConf);
              }
            }
          }

          // Reading stops at the closing root tag, so anything after it in the stream is not read.
          if (reader.NodeType == XmlNodeType.EndElement 
            && reader.Name.Equals("AlfaObjectUserSettings"))
          {
            break;
          }
        }
        return bRequiredTag;
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
    }

    /// <summary>
    /// Reads the format PutIntoStream writes: a count, then four strings per row. The method only
    /// inserts, without deleting first, and it does not touch the cache.
    /// </summary>
    public int RestoreFromArchive(BinaryReader aReader)
    {
      int recCount = aReader.ReadInt32();
      if (recCount == 0)
      {
        // A zero count returns before any transaction or writer is opened.
        return 0;
      }

      AlfaDbWriter writer = null;
      ms.DB.StartTransactionInternal();
      bool transactionSuccessful = false;
      try
      {
        writer = ms.DB.CreateWriter(DbWriteOperation.Insert);
        writer.Open(dbTableName);

        for (int i = 0; i < recCount; i++)
        {
          string objName = aReader.ReadString();
          string objType = aReader.ReadString();
          string usrStr = aReader.ReadString();
          string objConf = aReader.ReadString();

          // All four strings are read before the check, so a skipped row still leaves the stream
          // positioned at the next row.
          if (objName == "" || objType == "")
          {
            continue;
          }
          writer.AddRecord();
          writer.PutStringField(0, objName);
          writer.PutStringField(1, objType);
          writer.PutStringField(2, usrStr);
          writer.PutStringField(3, objConf);
        }

        writer.ApplyChanges();
        transactionSuccessful = true;
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
        ms.DB.EndTransactionInternal(transactionSuccessful);
      }

      // Returns the count read from the stream, which includes any rows skipped for an empty name
      // or type.
      return recCount;
    }

    public override void PutIntoStream(BinaryWriter aWriter)
    {
      // A placeholder count of 0 is written first and patched once the rows are written. For three
      // rows, the method writes 0 and then twelve strings, seeks back to mark, writes 3, and
      // returns to the end.
      long mark = aWriter.BaseStream.Position;
      int recCount = 0;
      aWriter.Write(recCount);

      try
      {
        string strSql = "SELECT * FROM " + dbTableName;
        AlfaDataSet aSet = ms.GetDataSetSql(strSql);
        if (!AlfaDataSet.IsNullOrEmpty(aSet))
        {
          for (int i = 0; i < aSet.Count; i++)
          {
            recCount++;
            aWriter.Write(aSet[i].GetString(0, true)); 
            aWriter.Write(aSet[i].GetString(1, true)); 
            aWriter.Write(aSet[i].GetString(2, true)); 
            aWriter.Write(aSet[i].GetString(3, true)); 
          }
          long lastPos = aWriter.BaseStream.Position;
          aWriter.BaseStream.Position = mark;
          aWriter.Write(recCount);
          aWriter.BaseStream.Position = lastPos;
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
      }
    }
  }
}
