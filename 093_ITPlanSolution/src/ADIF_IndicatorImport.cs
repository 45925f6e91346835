/*
 * Imports rows into indicator classes on top of the generic ADIF import. Entries whose class
 * derives from "Indicator" get special handling; all other entries fall back to the base
 * behaviour. For an indicator entry, the temp table gets extra columns for the existing record's
 * reference and old values. A generated bind query fills those columns from the target table, and
 * then empty or unchanged rows are deleted before the base update and create steps run.
 * DoInterceptedProcess runs the whole import: it prepares the database, uploads every source into
 * temp tables, processes each active entry inside one transaction, and then commits or rolls back
 * and runs the post-import steps. Database sources without their own connection string are
 * replaced by a nested set that fills in the indicator name and semantic value while uploading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.ExceptionServices;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace ITPlanSolution
{
  public class ADIF_IndicatorImport : ADIF_Import
  {
    /// <summary>
    /// When not null, every debug message is routed to this import instead of this instance's own
    /// handler, so messages appear in the original import's log.
    /// </summary>
    protected AlfaCore.ADIF_Import orgImport;
    /// <summary>
    /// Created at the start of DoInterceptedProcess and handed to the nested database import sets
    /// in UploadData, so it must exist before any upload runs.
    /// </summary>
    protected EvaluationManager ev;

    public ADIF_IndicatorImport (AlfaCore.ADIF_Import anOrgImport) : base()
    {
      orgImport = anOrgImport;
    }

    /// <summary>
    /// Returns the value given by db.StartTransaction. Temp tables are created by PrepareDatabase
    /// before UploadData fills them, and all entry processing then shares one transaction that is
    /// committed only if every entry and the reconcile step succeed.
    /// </summary>
    public string DoInterceptedProcess()
    {
      ev = new EvaluationManager(Cntx);
      string tr = "";
      InitClasses();
      string msg = AlfaCore.Tr.Translate("Prepare database...");
      DebugProcess(scheme, msg);
      PrepareDatabase();

      UploadData(tempDir);
      // Opened after the upload and closed in the finally block below, so it is released whether
      // the transaction commits or rolls back.
      Cntx.ModelSource.DB.CreateSystemConnection(Cntx.ModelSource.Alias.ServerOptions.ADIFExecutionTimeout, "ADIF_IndicatorImport");

      ADIF_ImportEntryArray entries = scheme.GetAllEntries();

      bool doCommit = false;
      Exception commitError = null;
      tr = db.StartTransaction();
      try
      {
        for (int i = 0; i < entries.Count; i++)
        {
          ADIF_ImportEntry entry = entries[i];
          // Entries run in the order the scheme returns them; inactive entries are skipped
          // entirely, including their OnStart and OnComplete actions.
          if (entry.IsRuntimeActive)
          {
            string processMsg = string.Format(AlfaCore.Tr.Translate("Process Entry {0}"), entry.Name);
            DebugProcess(entry, processMsg);
            ProcessEntry(entry);
          }
        }

        // Reconciliation runs only when automated translations are enabled, and inside the same
        // transaction as the entries.
        if (AlfaCore.AlfaTranslationServicesManager.AutomatedTranslationsEnabled)
        {
          ReconcileData(entries);
        }

        // Reached only when no entry threw, so any exception leaves this false and the finally
        // block rolls back.
        doCommit = true;
      }
      catch (Exception ex)
      {
        // The error is logged and rethrown unchanged; the rollback happens in the finally block
        // before the exception leaves the method.
        LogHelper.WriteError(LogSubjects.ADIF, $"ADIF.DoImport", ex);
        throw;
      }
      finally
      {
        // A failure while rolling back is only logged here. A failed commit skips the post-commit
        // steps and is rethrown after the finally block. An exception from the try
        // block still propagates after the finally block.
        try
        {
          if (doCommit)
          {
            DebugProcess(this, AlfaCore.Tr.Translate("Initiating transaction COMMIT on database."));
          }
          else
          {
            DebugProcess(this, AlfaCore.Tr.Translate("Initiating transaction ROLLBACK on database."), null, LogLevelDepth.Debug);
          }
          db.EndTransaction(doCommit);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
          if (doCommit)
          {
            commitError = ex;
            doCommit = false;
          }
        }
        // squeeze audit tables
        if (doCommit)
        {
          // Audit squeezing, workflow start and event registration run only after a successful
          // commit, while PostImport below runs in every case.
          SqueezeAuditTables(entries);
        }
        // perform post import actions
        PostImport();
        // initial upgrade started workflows
        if (doCommit)
        {
          StartWorkflows();
        }
        // register events
        if (doCommit)
        {
          RegisterEvents(entries);
        }
        Cntx.ModelSource.DB.CloseSystemConnection();
      }

      if (commitError != null)
      {
        // Capture(...).Throw() rethrows the commit failure with its original stack trace, and only
        // after all cleanup in the finally block has run.
        ExceptionDispatchInfo.Capture(commitError).Throw();
      }
      return tr;
    }

    /// <summary>
    /// Forwards to the wrapped import when there is one and otherwise uses the base handler, so a
    /// message is never written twice.
    /// </summary>
    public override void DebugProcess(object aDebugObject, string anInfo, object aRes, LogLevelDepth logLevel = LogLevelDepth.Debug)
    {
      if (orgImport != null)
      {
        orgImport.DebugProcess(aDebugObject, anInfo, aRes, logLevel);
        return;
      }
      base.DebugProcess(aDebugObject, anInfo, aRes, logLevel);
    }

    /// <summary>
    /// For indicator classes, builds one column per attribute and then REFSTR, OLDSEMVAL__ and
    /// OLDVAL__; ProjectIndicator classes also get OLDCURRVAL__ and OLDTARGETVAL__. ProcessEntry's
    /// bind query fills these columns from the target table so that changes can be detected.
    /// Classes that are not indicators, or entries without a class, use the base table layout.
    /// </summary>
    protected override void CreateTempDatabaseTable(ADIF_ImportEntry anEntry)
    {
      if (anEntry.Class == null || !anEntry.Class.HasParent("Indicator"))
      {
        base.CreateTempDatabaseTable(anEntry);
        return;
      }

      string tableName = anEntry.TempDBTable;
      bool isActive = false;
      // The internal transaction commits only if ExecuteSql returned normally; otherwise isActive
      // stays false and the finally block rolls it back.
      db.StartTransactionInternal();
      try
      {
        // drop table if exists
        db.DeleteTableIfExists(tableName);
        // create table table
        StringBuilder sql = new StringBuilder();
        sql.AppendLine("CREATE TABLE " + tableName + "(");
        for (int i = 0; i < anEntry.Attributes.Count; i++)
        {
          ADIF_Attribute attr = anEntry.Attributes[i];
          // A separator goes before every column except the first; for attributes A and B the text
          // reads "CREATE TABLE T(", "    A", ",", "    B", ",", "    REFSTR ..." and so on.
          if (i > 0)
          {
            sql.AppendLine(",");
          }
          sql.Append("    " + GetColumnSqlString(attr));
        }
        sql.AppendLine(",");
        sql.Append("    REFSTR " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 32));
        sql.AppendLine(",");
        sql.Append("    OLDSEMVAL__ " + db.GetColumnTypeSqlName(AlfaDbColumnType.String, 128));
        sql.AppendLine(",");
        sql.Append("    OLDVAL__ " + db.GetColumnTypeSqlName(AlfaDbColumnType.Double));
        if (anEntry.Class.HasParent("ProjectIndicator"))
        {
          sql.AppendLine(",");
          sql.Append("    OLDCURRVAL__ " + db.GetColumnTypeSqlName(AlfaDbColumnType.Double));
          sql.AppendLine(",");
          sql.Append("    OLDTARGETVAL__ " + db.GetColumnTypeSqlName(AlfaDbColumnType.Double));
        }
        sql.AppendLine(")");
        string s = sql.ToString();
        string msg = string.Format(AlfaCore.Tr.Translate("Creating temporary database table for {0}."), anEntry.Name) + ":\r\n" + s;
        DebugProcess(anEntry, msg);
        // create table
        ExecuteSql(anEntry, s);
        isActive = true;
      }
      finally
      {
        db.EndTransactionInternal(isActive);
      }
    }

    /// <summary>
    /// Walks the scheme's items in order and uploads each runtime-active import set according to
    /// its concrete type. Items that are not import sets are skipped, as are sets of any type not
    /// handled below.
    /// </summary>
    protected override void UploadData(string anImportDir)
    {
      for (int i = 0; i < scheme.Items.Count; i++)
      {
        ADIF_ImportSet impset = scheme.Items[i] as ADIF_ImportSet;
        if (impset == null) continue;
        if (!impset.IsRuntimeActive) continue;

        if (impset is ADIF_XmlImportSet xmlSet)
        {
          if (string.IsNullOrEmpty(xmlSet.ImportFile)) continue;
          string msg = "";
          // The extension check is case-insensitive through ToLower and only chooses the debug
          // message; UploadFile is called the same way for JSON, XML and other files.
          if (xmlSet.ImportFile.ToLower().EndsWith(".json"))
          {
            msg = string.Format(AlfaCore.Tr.Translate("Process JSON Source: {0}"), xmlSet.Name);
          }
          else if (xmlSet.ImportFile.ToLower().EndsWith(".xml"))
          {
            msg = string.Format(AlfaCore.Tr.Translate("Process XML Source: {0}"), xmlSet.Name);
          }
          else
          {
            msg = string.Format(AlfaCore.Tr.Translate("Process Source: {0}"), xmlSet.Name);
          }

          DebugProcess(xmlSet, msg);
          xmlSet.UploadFile(Cntx.ModelSource, anImportDir, GetSqlParams());
          continue;
        }
        else if (impset is ADIF_DatabaseImportSet dbSet)
        {
          string msg = string.Format(AlfaCore.Tr.Translate("Process Database Source: {0}"), dbSet.Name);
          DebugProcess(dbSet, msg);
          // With no connection string of its own, the source query runs against this import's own
          // database. A nested indicator set is built with that connection string and driver and
          // reuses the same entry objects, so indicator names and semantic values are filled in
          // during upload.
          if (dbSet.ConnectionString.IsEmptyOrNull())
          {
            ADIF_IndicatorDBImportSet newDbSet = new ADIF_IndicatorDBImportSet(this.scheme, ev);
            // copy connection parameters
            newDbSet.ConnectionString = this.Database.GetConnectionString(Cntx.ModelSource.Alias);
            newDbSet.DriverType = this.Database.DriverType;
            // copy entries
            newDbSet.Entries.AddRange(dbSet.Entries);
            dbSet = newDbSet;
          }
          dbSet.UploadTables(Cntx.ModelSource);
          continue;
        }
        else if (impset is ADIF_ADImportSet adSet)
        {
          string msg = string.Format(AlfaCore.Tr.Translate("Process Active Directory Source: {0}"), adSet.Name);
          DebugProcess(adSet, msg);
          adSet.UploadTables(Cntx.ModelSource);
          continue;
        }
        else if (impset is ADIF_FileImportSet fileSet)
        {
          string msg = string.Format(AlfaCore.Tr.Translate("Process File Source: {0}"), fileSet.Name);
          DebugProcess(fileSet, msg);
          // A file set uploads each of its runtime-active entries on its own; inactive entries
          // leave their temp tables empty.
          for (int j = 0; j < fileSet.Entries.Count; j++)
          {
            if (fileSet.Entries[j].IsRuntimeActive)
            {
              UploadDataFromFile(anImportDir, fileSet.Entries[j]);
            }
          }
          continue;
        }
      }
    }

    /// <summary>
    /// For indicator entries, the steps run in this order: OnStart methods and local commands, the
    /// bind queries, deletion of empty and unchanged rows, the update timestamp, update of existing
    /// instances, creation of new ones, email checks, then OnComplete commands and methods. Entries
    /// that are not indicators go to the base implementation.
    /// </summary>
    protected override void ProcessEntry(ADIF_ImportEntry anEntry)
    {
      if (anEntry.Class == null || !anEntry.Class.HasParent("Indicator"))
      {
        base.ProcessEntry(anEntry);
        return;
      }

      ADIF_SqlCommandArray cmds = null;

      ExecuteMethods(anEntry, "OnStart");
      cmds = anEntry.SqlCommands.GetByType("OnStart", ADIF_SqlCommandType.All, ADIF_SqlCommandObject.local);
      ExecuteCommands(cmds, db);

      AlfaStrArray srcColumns = anEntry.GetClassDBColumns();
      AlfaStrArray destColumns = anEntry.GetClassTargetColumns();
      string dbTableName = anEntry.TempDBTable;
      string valTableName = anEntry.ClassTechName;
      // Returning here skips everything after OnStart, including the OnComplete commands and
      // methods.
      if (srcColumns.Count == 0 || destColumns.Count == 0 || dbTableName == "" || valTableName == "")
      {
        return;
      }

      ADIF_AttributeArray attrs = new ADIF_AttributeArray();
      for (int i = 0; i < anEntry.Attributes.Count; i++)
      {
        ADIF_Attribute attr = anEntry.Attributes[i];
        // Only key attributes with both a temp column and a class property take part in the join
        // that matches incoming rows to existing records.
        if (attr.IsKey && !string.IsNullOrEmpty(attr.DBColumn) && attr.Property != null)
        {
          attrs.Add(attr);
        }
      }

      ADIF_SqlCommand aCmd = null;

      // User-defined DataBind statements come first; the generated bind query is appended to this
      // array, so it runs after them.
      cmds = anEntry.SqlCommands.GetByType("DataBind", ADIF_SqlCommandType.DMLStatement);

      if (attrs.Count > 0)
      {
        string sql = "";
        // Oracle gets a correlated-subquery UPDATE; other drivers use the UPDATE ... FROM form.
        // With key attributes Code and Aspect, the condition reads "T.CODE = V.CODE AND (T.ASP =
        // V.ASP OR (T.ASP IS NULL AND V.ASP IS NULL))".
        if (dbDriver == AlfaDbDriverType.Oracle)
        {
          sql = $"UPDATE {dbTableName} SET ({dbTableName}.REFSTR,{dbTableName}.OLDVAL__,{dbTableName}.OLDSEMVAL__) = (SELECT {valTableName}.REFSTR,{valTableName}.VALUE,{valTableName}.SEMANTICVALUE FROM {valTableName} WHERE ";
          if (anEntry.Class.HasParent("ProjectIndicator"))
          {
            sql = $"UPDATE {dbTableName} SET ({dbTableName}.REFSTR,{dbTableName}.OLDVAL__,{dbTableName}.OLDSEMVAL__,{dbTableName}.OLDCURRVAL__,{dbTableName}.OLDTARGETVAL__) = (SELECT {valTableName}.REFSTR,{valTableName}.VALUE,{valTableName}.SEMANTICVALUE,{valTableName}.CURRENTVALUE,{valTableName}.TARGETVALUE FROM {valTableName} WHERE ";
          }

          for (int i = 0; i < attrs.Count; i++)
          {
            if (i > 0)
            {
              sql += " AND ";
            }
            ADIF_Attribute attr = attrs[i];

            // Aspect is compared null-safely because a plain equality never matches when both
            // sides are NULL, which would leave aspect-less indicators unbound.
            if (attr.PropertyName == "Aspect")
            {
              sql += $"({dbTableName}.{attr.DBColumn} = {valTableName}.{anEntry.Class.DBFieldName(attr.Property)} OR ({dbTableName}.{attr.DBColumn} IS NULL AND {valTableName}.{anEntry.Class.DBFieldName(attr.Property)} IS NULL))";
            }
            else
            {
              sql += $"{dbTableName}.{attr.DBColumn} = " + valTableName + "." + anEntry.Class.DBFieldName(attr.Property);
            }
          }
          sql += ")";
        }
        else
        {
          sql = $"UPDATE {dbTableName} SET {dbTableName}.REFSTR = {valTableName}.REFSTR,{dbTableName}.OLDVAL__={valTableName}.VALUE,{dbTableName}.OLDSEMVAL__={valTableName}.SEMANTICVALUE  FROM {valTableName} WHERE (";
          if (anEntry.Class.HasParent("ProjectIndicator"))
          {
            sql = $"UPDATE {dbTableName} SET {dbTableName}.REFSTR = {valTableName}.REFSTR,{dbTableName}.OLDVAL__={valTableName}.VALUE,{dbTableName}.OLDSEMVAL__={valTableName}.SEMANTICVALUE,{dbTableName}.OLDCURRVAL__={valTableName}.CURRENTVALUE,{dbTableName}.OLDTARGETVAL__={valTableName}.TARGETVALUE  FROM {valTableName} WHERE (";
          }
          for (int i = 0; i < attrs.Count; i++)
          {
            if (i > 0)
            {
              sql += " AND ";
            }
            ADIF_Attribute attr = attrs[i];
            if (attr.PropertyName == "Aspect")
            {
              sql += $"({dbTableName}.{attr.DBColumn} = {valTableName}.{anEntry.Class.DBFieldName(attr.Property)} OR ({dbTableName}.{attr.DBColumn} IS NULL AND {valTableName}.{anEntry.Class.DBFieldName(attr.Property)} IS NULL))";
            }
            else
            {
              sql += $"{dbTableName}.{attr.DBColumn} = " + valTableName + "." + anEntry.Class.DBFieldName(attr.Property);
            }
          }
          sql += ")";
        }

        aCmd = new ADIF_SqlCommand();
        aCmd.Text = sql;
        aCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
        aCmd.Type = "DataBind";
        aCmd.Name = "Auto generated DataBind query";
        cmds.Add(aCmd);
      }

      // With no user DataBind command and no usable key attribute, the entry stops here and none
      // of the delete, update or OnComplete steps run.
      if (cmds.Count == 0)
      {
        return;
      }

      string dbg;
      string s;
      int cnt;
      dbg = string.Format(AlfaCore.Tr.Translate("Process binding in {0}"), anEntry.Name);
      DebugProcess(anEntry, dbg);
      for (int i = 0; i < cmds.Count; i++)
      {
        // Inactive commands are skipped. The count logged for each command is the value ExecuteSql
        // returns for it.
        if (cmds[i].IsActive)
        {
          s = cmds[i].GetDriverSpecificText(db.DriverType).Trim();
          s = GetParametrizedSql(s);
          dbg = AlfaCore.Tr.Translate("Execute bind query");
          DebugProcess(cmds[i], dbg + "\r\n" + s);
          cnt = ExecuteSql(cmds[i], s);
          dbg = string.Format(AlfaCore.Tr.Translate("{0} have been bound"), cnt);
          DebugProcess(cmds[i], dbg);
        }
      }
      // delete existing empty indicators
      aCmd = new ADIF_SqlCommand();
      // Deletes existing target records that were matched by the bind (REFSTR set) but whose
      // incoming INDVAL is null, so an empty import value removes the indicator.
      aCmd.Text = $"DELETE FROM {valTableName} WHERE REFSTR IN (SELECT REFSTR FROM {dbTableName} WHERE REFSTR IS NOT NULL AND INDVAL IS NULL)";
      aCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
      aCmd.Type = "IndicatorProcessing";
      aCmd.Name = "Delete existing empty indicators query";
      ExecuteProcessSql(aCmd, SolTr.Translate("Execute query to delete existing empty indicators"));

      // remove records with empty value, remove records with unchanged value
      aCmd = new ADIF_SqlCommand();
      // Leaves only new or changed rows for UpdateInstances and
      // CreateNewInstances_BlockProcessing. For example, INDVAL 5 with OLDVAL__ 5 and equal
      // semantic values is deleted, while INDVAL 5 with OLDVAL__ NULL (no match) is kept because
      // comparing with NULL is never true.
      aCmd.Text = $"DELETE FROM {dbTableName} WHERE INDVAL IS NULL OR (INDVAL = OLDVAL__ AND SEMVAL = OLDSEMVAL__)";
      if (anEntry.Class.HasParent("ProjectIndicator"))
      {
        aCmd.Text = $"DELETE FROM {dbTableName} WHERE INDVAL IS NULL OR (INDVAL = OLDVAL__ AND SEMVAL = OLDSEMVAL__ AND CURRENTVALUE = OLDCURRVAL__ AND TARGETVALUE = OLDTARGETVAL__)";
      }
      aCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
      aCmd.Type = "IndicatorProcessing";
      aCmd.Name = "Remove empty or unchanged indicators query";
      ExecuteProcessSql(aCmd, SolTr.Translate("Execute query to delete new indicator records not resulting in change to existing indicators"));

      // set new upd time
      aCmd = new ADIF_SqlCommand();
      // Every remaining row gets the same database timestamp before instances are updated or
      // created from the table.
      aCmd.Text = $"UPDATE {dbTableName} SET UPDATETIME = ALFA_SYSTIMESTAMP";
      aCmd.CommandType = ADIF_SqlCommandType.DMLStatement;
      aCmd.Type = "IndicatorProcessing";
      aCmd.Name = "Set new update time query";
      ExecuteProcessSql(aCmd, SolTr.Translate("Set Update Time"));

      // update old data
      UpdateInstances(anEntry);

      // create new data
      CreateNewInstances_BlockProcessing(anEntry);

      UpdateInvalidEmails(anEntry);

      cmds = anEntry.SqlCommands.GetByType("OnComplete", ADIF_SqlCommandType.All, ADIF_SqlCommandObject.local);
      ExecuteCommands(cmds, db);
      ExecuteMethods(anEntry, "OnComplete");
    }

    /// <summary>
    /// Resolves the driver-specific text, substitutes parameters, executes it and logs the returned
    /// count, the same way as the bind loop above.
    /// </summary>
    protected void ExecuteProcessSql(ADIF_SqlCommand aCmd, string aMsg)
    {
      string s;
      int cnt;
      s = aCmd.GetDriverSpecificText(db.DriverType).Trim();
      s = GetParametrizedSql(s);
      DebugProcess(aCmd, aMsg + "\r\n" + s);
      cnt = ExecuteSql(aCmd, s);
      aMsg = string.Format(AlfaCore.Tr.Translate("{0} have been bound"), cnt);
      DebugProcess(aCmd, aMsg);
    }

    /// <summary>
    /// Replaces database import sets that have no connection string of their own; it carries the
    /// evaluation manager so indicator types can be resolved per row.
    /// </summary>
    private class ADIF_IndicatorDBImportSet : ADIF_DatabaseImportSet
    {
      private EvaluationManager ev;

      public ADIF_IndicatorDBImportSet(ADIF_ImportScheme aScheme, EvaluationManager anEV) :
          base(aScheme)
      {
        ev = anEV;
      }

      /// <summary>
      /// Copies source rows into the entry's temp table. Along the way it resolves each row's
      /// IndicatorType column through the evaluation manager, writes that type's name into the Name
      /// column, and writes the semantic value derived from the numeric Value. Entries that are not
      /// indicators use the base upload.
      /// </summary>
      protected override void UploadEntryData(ADIF_ImportEntry anEntry, ADIF_SqlCommand aCmd)
      {
        if (anEntry.Class == null || !anEntry.Class.HasParent("Indicator"))
        {
          base.UploadEntryData(anEntry, aCmd);
          return;
        }

        if (!aCmd.IsActive) return;
        // get SQL text
        string sql = aCmd.GetDriverSpecificText(driverType).Trim();
        if (string.IsNullOrEmpty(sql)) return;

        sql = scheme.Owner.GetParametrizedSql(sql);
        string msg = string.Format(AlfaCore.Tr.Translate("Upload data to {0} using {1}"), anEntry.TempDBTable, aCmd.Name) + ":\r\n" + sql;
        scheme.Owner.DebugProcess(aCmd, msg);
        AlfaDbReader rdr = null;
        AlfaDbWriter wrtr = null;
        int cnt = 0;
        bool doCommit = false;
        scheme.Owner.Database.StartTransactionInternal();
        try
        {
          // open data reader
          rdr = importDB.CreateReader();
          rdr.Execute(sql);
          int ctr = 200;
          // open writer
          wrtr = scheme.Owner.Database.CreateWriter(DbWriteOperation.Insert);
          wrtr.Open(anEntry.TempDBTable);
          int cnt1 = rdr.GetFieldsCount();
          ADIF_AttributeArray attrs = new ADIF_AttributeArray(cnt1);
          // Keyed by position in attrs, since iWrtrFld grows exactly when an attribute is added,
          // so writerFieldTypes[i] in the row loop pairs with attrs[i].
          Dictionary<int, Tuple<int, Type>> writerFieldTypes = new Dictionary<int, Tuple<int, Type>>();
          int iWrtrFld = 0;
          ADIF_Attribute attr;
          int valIndex;
          Type valType;
          for (int i = 0; i < cnt1; i++)
          {
            // find attribute by imported column
            attr = anEntry.FindAttributeByImportColumn(rdr.GetFieldName(i));
            if (attr != null && !string.IsNullOrEmpty(attr.DBColumn))
            {
              // Stores the reader's column position on the attribute; the row loop reads source
              // values through it.
              attr.ColumnIndex = i;
              // get valIndex of dbtable attribute
              valIndex = wrtr.GetFieldIndex(attr.DBColumn);
              if (valIndex != -1)
              {
                valType = wrtr.GetFieldType(valIndex);
                attrs.Add(attr);
                attr.SetDBFieldInfo(valIndex, valType);
                writerFieldTypes.Add(iWrtrFld, new Tuple<int, Type>(valIndex, valType));
                iWrtrFld++;
              }
            }
          }

          ADIF_Attribute valAttr = anEntry.Attributes.FindByProperty("SemanticValue");
          // When the source has no column for SemanticValue, the attribute still needs writer
          // field info so the computed semantic value can be written into the temp table.
          if (valAttr != null && valAttr.ColumnIndex == -1)
          {
            int valIndex3 = wrtr.GetFieldIndex(valAttr.DBColumn);
            if (valIndex3 != -1)
            {
              valAttr.SetDBFieldInfo(valIndex3, wrtr.GetFieldType(valIndex3));
            }
          }

          ADIF_Attribute nameAttr = anEntry.Attributes.FindByProperty("Name");
          if (nameAttr != null)
          {
            int valIndex4 = wrtr.GetFieldIndex(nameAttr.DBColumn);
            if (valIndex4 != -1)
            {
              nameAttr.SetDBFieldInfo(valIndex4, wrtr.GetFieldType(valIndex4));
            }
          }

          ADIF_Attribute typeAttr = anEntry.Attributes.FindByProperty("IndicatorType");
          ADIF_Attribute valueAttr = anEntry.Attributes.FindByProperty("Value");

          // Returns with doCommit still false, so the finally block rolls back the internal
          // transaction, and the completion message and index creation are skipped.
          if (attrs.Count == 0)
          {
            return;
          }

          // fetch data from source & insert it in a destination table
          while (rdr.NextRecord())
          {
            wrtr.AddRecord();
            ctr++;
            cnt++;

            // walk imported columns and update new records with data
            AlfaReference refVal = null;
            // Stays double.MinValue when the row has no usable numeric value, and that value is
            // passed to GetSemanticValue.
            var numVal = double.MinValue;
            for (int i = 0; i < attrs.Count; i++)
            {
              attr = attrs[i];
              Tuple<int, Type> wt = writerFieldTypes[i];
              int rdrFldIndex = attr.ColumnIndex;
              int wrtrFldIndex = wt.Item1;
              if (rdrFldIndex != -1 && wrtrFldIndex != -1)
              {
                bool isNull = true;
                object v = GetFieldValue(rdr, rdrFldIndex, out isNull);
                if (!isNull && v != null && wt.Item2 != null)
                {
                  // transform data if needed
                  if (attr == typeAttr)
                  {
                    // If the text cannot be made into a reference, refVal stays null and the row
                    // is written without a resolved type.
                    try
                    {
                      refVal = new AlfaReference(v as string);
                    }
                    catch
                    {
                    }
                  }
                  anEntry.WriteDataField(attr, wrtr, v);
                  if (attr == valueAttr)
                  {
                    // Reads the value back from the writer after WriteDataField, so numVal
                    // reflects the column's stored type and is taken only when it is a double.
                    v = wrtr.GetCurrRowValue(wrtrFldIndex);
                    if (v != DBNull.Value && v is double d)
                    {
                      numVal = d;
                    }
                  }
                }
              }
            }
            // The type's name and semantic value are written after all source columns, so they
            // override any Name or SemanticValue taken from the source.
            IndicatorType indType = ev.GetIndicatorType(refVal);
            if (indType != null)
            {
              anEntry.WriteDataField(nameAttr, wrtr, indType.Name);
              string semVal = indType.GetSemanticValue(numVal);
              if (!semVal.IsEmptyOrNull())
              {
                anEntry.WriteDataField(valAttr, wrtr, semVal);
              }
            }

            if (ctr == 200)
            {
              ctr = 0;
              wrtr.ApplyChanges();
            }
          }
          // apply changes for not yet updated instances
          if (ctr > 0)
          {
            ctr = 0;
            wrtr.ApplyChanges();
          }
          doCommit = true;
        }
        finally
        {
          // The reader is disposed and the writer closed in every case; the internal transaction
          // commits only when the whole read loop finished.
          rdr?.Dispose();
          wrtr?.Close();
          scheme.Owner.Database.EndTransactionInternal(doCommit);
        }

        msg = string.Format(AlfaCore.Tr.Translate("Data have been uploaded to {0}. {1} records."),
          anEntry.TempDBTable, cnt);
        scheme.Owner.DebugProcess(aCmd, msg);

        // create indexes for database table
        scheme.Owner.CreateTableIndexes(anEntry);
      }
    }
  }
}
