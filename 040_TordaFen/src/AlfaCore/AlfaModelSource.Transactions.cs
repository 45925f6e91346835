/*
 * Carries out a transaction against the database in a fixed order: conditions, actions and direct
 * SQL run first, then deletes, relation changes, inserts, updates, mandate masks and post-steps,
 * all inside one database transaction that this code opens only when none is active. References
 * touched along the way are gathered in a hashtable and, only after a successful commit, handed to
 * the data-action, data-quality and indicator rescans. The direct insert, update and delete
 * helpers follow the same pattern: an optional own transaction committed on success and rolled
 * back on failure, then rescans or an update of loaded in-memory instances. Other members upload
 * and read chunked binary data, allocate and remove mandate bits in MANDATEMASK columns, copy
 * files to and from the external storage path, and build class and stereotype names and captions.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using ObdaLix;
using MibeNor;
using Lucene.Net.Index;
using AlfaLuceneService;
using System.Net.Mail;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using AlfaCore.DataQualityRules;
using MimeKit;
using System.Linq;
namespace AlfaCore
{
  public partial class AlfaModelSource : IAlfaClassesService, IAlfaClassInstancesService, IAlfaTransactionsService, IAlfaDataSetService, IAlfaCultureService, IAlfaConditionExecutionService
  {
    /// <summary>
    /// An empty transaction returns an empty result without touching the database; otherwise the
    /// work runs under the current user's name.
    /// </summary>
    public virtual AlfaTransactionResult ExecuteTransaction(AlfaTransaction aTrans)
    {
      AlfaTransactionResult retVal = new AlfaTransactionResult();
      if (aTrans.IsEmpty()) return retVal;
      return ExecuteDBTransaction(aTrans, user.Name);
    }
    /// <summary>
    /// Executes db transaction.
    /// </summary>
    /// <param name="aTrans">Transaction to execute.</param>
    /// <param name="aUserName">User for whom the result will be computed.</param>
    /// <returns>Returns the result of the execution.</returns>
    public AlfaTransactionResult ExecuteDBTransaction(AlfaTransaction aTrans, string aUserName)
    {
      AlfaTransactionResult retVal = new AlfaTransactionResult();
      // The emptiness check comes before the database check, so an empty transaction succeeds even
      // when no database exists.
      if (aTrans.IsEmpty()) return retVal;
      if (this.DB == null) throw new AlfaCoreException(Tr.Translate("A database does not exist."));
      if (IsServer) this.DB.CheckTransaction(aTrans);
      // The emptiness test is repeated after the server-side check, so a transaction that the
      // check leaves with nothing to do returns an empty result without opening a transaction.
      if (aTrans.IsEmpty()) return retVal;
      // Keyed by reference, filled by the MergeReferences and MergeRelations calls in the steps
      // below, and read only after commit by the rescan events.
      Hashtable refsToRescan = new Hashtable();
      bool bStartTransaction = false;
      try
      {
        // Only the call that opened the transaction commits or rolls it back; when nested in an
        // outer transaction, that decision stays with the outer caller.
        if (this.DB.Transaction == null)
        {
          this.DB.StartTransaction();
          bStartTransaction = true;
        }
        // The transaction is executed in the database
        // 1. Execute the pre-conditions
        for (int i = 0; i < aTrans.PreConditions.Count; i++)
        {
          // A failing condition throws, which reaches the catch below and rolls back if this call
          // owns the transaction.
          this.ExecuteTransactionCondition(aTrans.PreConditions[i]);
        }
        // 2. Execute the pre-actions
        for (int i = 0; i < aTrans.PreActions.Count; i++)
        {
          this.ExecuteTransactionAction(aTrans.PreActions[i]);
        }
        // 3. Execute SQL object with execution type DBMS directly
        for (int i = 0; i < aTrans.SqlObjects.Count; i++)
        {
          // Steps 3 and 9 walk the same list, filtered by ExecutionType, so a DBMS object runs
          // here, an OnTransactionEnd object runs after the updates, and objects of any other type
          // run in neither step.
          DrabeDexObject sqlObj = (DrabeDexObject)aTrans.SqlObjects[i];
          if (sqlObj.ExecutionType == AQLExecutionType.DBMS)
          {
            ExecuteCommandSqlDirect(sqlObj);
          }
        }
        // 4. Delete the instances
        if (aTrans.InstancesToDelete.Count > 0)
        {
          // Sort the references by class and do delete from each class, recomputing
          AlfaRefArray refArray = new AlfaRefArray(aTrans.InstancesToDelete);
          // The loop relies on each sort call filling classRefs with a further group of one class
          // and returning that class id; an empty group ends it.
          while (true)
          {
            AlfaRefArray classRefs = new AlfaRefArray();
            int classid = SortReferencesByClass(refArray, classRefs);
            if (classRefs.Count == 0) break;
            AlfaClass cl = FindClassById(classid);
            if (cl == null) throw new AlfaCoreException(Tr.Translate("The class has not been found."));
            // Shadow properties are gathered before DeleteInstances runs and passed to
            // MergeReferences afterwards, so the merge gets data computed while the instances
            // still exist.
            Hashtable shProperties = ClassModelManager.GetShadowProperties(cl, classRefs, this);
            this.DB.DeleteInstances(cl, classRefs);
            DataQualityRulesManager.MergeReferences(classRefs, ref refsToRescan, shProperties, this);
          }
        }
        // 5. Delete relations which are not deleted by instance delete
        if (aTrans.RelationsToDelete.Count > 0)
        {
          // Sort the references by class and do delete from each class, recomputing
          AlfaRelationArray refArray = new AlfaRelationArray(aTrans.RelationsToDelete);
          while (true)
          {
            AlfaRelationArray classRelations = new AlfaRelationArray();
            int classid = SortRelationsByClass(refArray, classRelations);
            if (classRelations.Count == 0) break;
            AlfaClass cl = FindClassById(classid);
            // Unlike instance deletion, a relation group whose class is unknown is skipped instead
            // of failing the whole transaction.
            if (cl == null) continue;
            retVal.DeletedRelationsCount += this.DB.DeleteRelations(cl, classRelations);
            DataQualityRulesManager.MergeRelations(classRelations, ref refsToRescan, this);
          }
        }
        // 6. Insert the instances
        if (aTrans.InstancesToInsert.Count > 0)
        {
          // Sort the references by class and do delete from each class, recomputing
          AlfaInstArray instArray = new AlfaInstArray(aTrans.InstancesToInsert);
          while (true)
          {
            AlfaInstArray classInst = new AlfaInstArray();
            int classid = SortInstancesByClass(instArray, classInst);
            if (classInst.Count == 0) break;
            AlfaClass cl = FindClassById(classid);
            if (cl == null) throw new AlfaCoreException(Tr.Translate("The class has not been found."));
            this.DB.InsertInstances(cl, classInst);
            // The last argument is true for inserted references here and false for updated ones in
            // step 8.
            DataQualityRulesManager.MergeReferences(classInst, ref refsToRescan, this, true);
          }
        }
        // 7. Insert the relations
        if (aTrans.RelationsToInsert.Count > 0)
        {
          // Remove the back relatins that are going to be inserted.
          AlfaRelationArray refArray = new AlfaRelationArray(aTrans.RelationsToInsert);
          // This runs once before grouping, so the removal applies to relations of every class.
          this.DB.RemoveBackRelations(refArray); // This remove back relations which are going to be inserted.
          // Sort the references by class and do delete from each class, recomputing
          while (true)
          {
            AlfaRelationArray classRelations = new AlfaRelationArray();
            int classid = SortRelationsByClass(refArray, classRelations);
            if (classRelations.Count == 0) break;
            AlfaClass cl = FindClassById(classid);
            if (cl == null) continue;
            // The returned count adds to CreatedRelationsCount, as deletions add to
            // DeletedRelationsCount in step 5.
            retVal.CreatedRelationsCount += this.DB.InsertRelationsWithCheck(cl, classRelations);
            DataQualityRulesManager.MergeRelations(classRelations, ref refsToRescan, this);
          }
        }
        // 8. Update the class instances
        if (aTrans.InstancesToUpdate.Count > 0)
        {
          // Updates run after inserts and relation changes; the third argument passes the
          // transaction's choice to write only changed properties.
          this.DB.UpdateInstances(aTrans.InstancesToUpdate, true, aTrans.UpdateOnlyChangedProperties);
          DataQualityRulesManager.MergeReferences(aTrans.InstancesToUpdate, ref refsToRescan, this, false);
        }
        // 9. Execute SQL object with execution type OnTransactionEnd directly
        for (int i = 0; i < aTrans.SqlObjects.Count; i++)
        {
          DrabeDexObject sqlObj = (DrabeDexObject)aTrans.SqlObjects[i];
          if (sqlObj.ExecutionType == AQLExecutionType.OnTransactionEnd)
          {
            ExecuteCommandSqlDirect(sqlObj);
          }
        }
        // 10. Update the instances mandates
        if (MandateManager.HasMandates)
        {
          // Masks are recomputed for every inserted instance and for each explicit mandate update,
          // skipping references this transaction deletes or removes through IntegrityDelete.
          for (int i = 0; i < aTrans.InstancesToInsert.Count; i++)
          {
            // note: !this could impact the performance if DB is Oracle
            AlfaReference conRef = aTrans.InstancesToInsert[i].Reference;
            UpdateInstanceMandateInternal(conRef);
          }
          for (int i = 0; i < aTrans.MandateUpdates.Count; i++)
          {
            AlfaReference conRef = aTrans.MandateUpdates[i];
            if (aTrans.InstancesToDelete.Contains(conRef)) continue;
            if (aTrans.IntegrityDelete.Contains(conRef)) continue;
            UpdateInstanceMandateInternal(conRef);
          }
        }
        // 11. Execute the post-conditions
        for (int i = 0; i < aTrans.PostConditions.Count; i++)
        {
          // Post-conditions see every change made above inside the still open transaction, so a
          // violation here rolls back all of it.
          this.ExecuteTransactionCondition(aTrans.PostConditions[i]);
        }
        // 12. Execute the post-actions
        for (int i = 0; i < aTrans.PostActions.Count; i++)
        {
          this.ExecuteTransactionAction(aTrans.PostActions[i]);
        }
        this.DB.CompleteTransaction();
        // CompleteTransaction runs even inside an outer transaction; the commit itself happens
        // only when this call opened the transaction.
        if (bStartTransaction) this.DB.EndTransaction(true);
      }
      catch (Exception ex)
      {
        // After the message is written and an owned transaction is rolled back, the exception is
        // rethrown, so none of the rescans below run for a failed transaction.
        System.Console.WriteLine(ex.Message);
        if (bStartTransaction) this.DB.EndTransaction(false);
        throw ex;
      }

      // Data action rules and the rescans run only after the try block has finished, so the
      // database changes are already committed when they start.
      if (aTrans.DataActionRulesExecInfos?.Count > 0)
      {
        // General Rules Flex Action
        foreach (DataActionRules.DataActionRulesExecutionInfo dataActionRulesExecInfo in aTrans.DataActionRulesExecInfos)
        {
          if (dataActionRulesExecInfo?.DataActions.Count > 0)
          {
            DataActionManager.ExecuteDataActionRules(dataActionRulesExecInfo);
          }
        }
      }

      // General Rules Flex Action
      DataQualityManager.GenerateRescanDataQualityRulesEvent(refsToRescan);

      //Indicator Values
      GenerateRescanIndicatorsFlexEvent(refsToRescan);

      if (retVal.BackRelations.Count > 0) RemoveRelationsFromMemory(retVal.BackRelations);
      return retVal;
    }

    /// <summary>
    /// Does nothing without a service provider; the evaluation manager is created on first use and
    /// kept in _evManager for later calls. Any exception is written to the debug log and swallowed,
    /// so indicator problems never reach the caller.
    /// </summary>
    private void GenerateRescanIndicatorsFlexEvent(Hashtable refsToRescan)
    {
      try
      {
        if (ServiceProvider == null) return;
        if (_evManager == null)
        {
          _evManager = new EvaluationManager(this.Context);
        }
        _evManager.GenerateRescanIndicatorsFlexEvent(refsToRescan);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.All, e.Message);
      }
    }

    /// <summary>
    /// Runs the condition query with its base and context references and SQL parameters. A Positive
    /// condition demands at least one row, any other result type demands none; for example a
    /// Positive condition whose query returns 0 rows throws with the condition's message.
    /// </summary>
    private void ExecuteTransactionCondition(AlfaTACondition aCond)
    {
      GeneralQueryExecutor executor = new GeneralQueryExecutor(this);
      AlfaDataSet dataSet = executor.ExecuteQuery(aCond.Query, "", aCond.BaseRef, aCond.ContextRef, aCond.SqlParams);
      if (aCond.ResultType == AlfaRuleResultType.Positive)
      {
        if (dataSet.Count == 0) throw new AlfaSolutionException(aCond.Message, aCond);
      }
      else
      {
        if (dataSet.Count != 0) throw new AlfaSolutionException(aCond.Message, aCond);
      }
    }

    private void ExecuteTransactionAction(AlfaTAAction anAction)
    {
    }

    /// <summary>
    /// Returns silently when the class is unknown, has no mandates, has no code executor or lacks
    /// an OnGetMandateMask method. Otherwise it calls that method with the class and the reference
    /// and writes the resulting integer into MANDATEMASK of the row with that REFSTR. Any failure,
    /// including a result that is not an int, is only logged, leaving the stored mask unchanged.
    /// </summary>
    private void UpdateInstanceMandateInternal(AlfaReference aRef)
    {
      AlfaClass cls = FindClassById(aRef.ClassId);
      if (cls == null) return;
      if (cls.HasMandates == false) return;
      AlfaCodeExecutor mandateExecutor = cls.CodeExecutor;
      if (mandateExecutor == null) return;
      AlfaMethod getMask = cls.FindMethodByType("OnGetMandateMask");
      if (getMask == null) return;
      try
      {
        object[] args = new object[2];
        args[0] = cls;
        args[1] = aRef;
        var val = mandateExecutor.Execute(this.Context, getMask.MethodInfo, args, null);
        var mask = (int)val;
        string updateSql = string.Format("UPDATE {0} SET MANDATEMASK = {1} WHERE REFSTR = '{2}'", cls.DBTableName, mask, aRef.ToString());
        this.ExecuteNativeSqlDirect(updateSql, false);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.All, e.Message, e);
      }
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example it's
    /// becomes it''s; a null value yields null.
    /// </summary>
    private static string EscapeSqlLiteral(object value)
    {
      return value?.ToString()?.Replace("'", "''");
    }

    #region Native database methods

    public void InsertInstancesIntoDatabase(AlfaInstArray instances)
    {
      // This overload always opens its own transaction.
      InsertInstancesIntoDatabase(instances, true);
    }

    /// <summary>
    /// Groups the instances by class and writes them per class, recording each reference in
    /// refsToRescan with its data-quality changed properties. The finally block commits only when
    /// every group succeeded and rolls back otherwise, while the exception continues to the caller;
    /// the rescan events fire only after success.
    /// </summary>
    public virtual void InsertInstancesIntoDatabase(AlfaInstArray instances, bool bTransaction)
    {
      Hashtable refsToRescan = new Hashtable();
      if (bTransaction) this.DB.StartTransaction();
      bool OK = false;
      try
      {
        AlfaInstArray tmpInstArray = new AlfaInstArray(instances);
        while (true)
        {
          AlfaInstArray classInst = new AlfaInstArray();
          int classid = SortInstancesByClass(tmpInstArray, classInst);
          if (classInst.Count == 0) break;
          AlfaClass cl = FindClassById(classid);
          if (cl == null) throw new AlfaCoreException(Tr.Translate("The class has not been found."));
          // Each full batch of 200 goes through InsertInstances and the remainder through
          // InsertInstancesBulk; for 450 instances of one class that is two calls of 200 and one
          // bulk call of 50.
          const int bulkSize = 200;
          AlfaInstArray bulk = new AlfaInstArray(bulkSize);
          for (int i = 0; i < classInst.Count; i++)
          {
            bulk.Add(classInst[i]);
            // Changed property names accumulate across repeats of the same reference; the flag
            // stored with them is true here and false in UpdateInstancesDirect.
            AlfaStrArray dqChangedProps = ((Tuple<AlfaStrArray, bool>)refsToRescan[classInst[i].Reference])?.Item1;
            if (dqChangedProps == null) dqChangedProps = new AlfaStrArray();
            dqChangedProps.Add(classInst[i].DataQualityChangedProperties);
            refsToRescan[classInst[i].Reference] = new Tuple<AlfaStrArray, bool>(dqChangedProps, true);
            if (bulk.Count == bulkSize)
            {
              this.DB.InsertInstances(cl, bulk);
              bulk.Clear();
            }
          }
          if (bulk.Count > 0)
          {
            this.DB.InsertInstancesBulk(cl, bulk);
          }
        }
        OK = true;
      }
      finally
      {
        if (bTransaction) this.DB.EndTransaction(OK);
      }
      if (OK)
      {
        // General Rules Flex Action
        DataQualityManager.GenerateRescanDataQualityRulesEvent(refsToRescan);

        //Indicator Values
        GenerateRescanIndicatorsFlexEvent(refsToRescan);
      }
    }

    /// <summary>
    /// Does nothing without a database. When a transaction is already open the update joins it, so
    /// commit or rollback stays with its owner. For null instances the loop runs zero times,
    /// because comparing with a null count is false.
    /// </summary>
    public void UpdateInstancesDirect(AlfaInstArray instances, bool bUpdateRelations, bool bTransaction, List<DataActionRules.DataActionRulesExecutionInfo> dataActionRulesExecInfos = null)
    {
      if (this.DB == null) return;
      if (this.DB.Transaction != null) bTransaction = false; // if transaction is already opened, then it is not needed to open it again
      if (bTransaction) this.DB.StartTransaction();
      Hashtable refsToRescan = new Hashtable();
      bool OK = false;
      try
      {
        for (int i = 0; i < instances?.Count; i++)
        {
          AlfaStrArray dqChangedProps = ((Tuple<AlfaStrArray, bool>)refsToRescan[instances[i].Reference])?.Item1;
          if (dqChangedProps == null) dqChangedProps = new AlfaStrArray();
          dqChangedProps.Add(instances[i].DataQualityChangedProperties);
          refsToRescan[instances[i].Reference] = new Tuple<AlfaStrArray, bool>(dqChangedProps, false);
        }
        // Relation updates follow bUpdateRelations; the last argument is false, so these updates
        // never ask for only changed properties.
        this.DB.UpdateInstances(instances, bUpdateRelations, false);
        OK = true;
      }
      finally
      {
        if (bTransaction) this.DB.EndTransaction(OK);
      }
      // Data action rules and the rescans run only after the update succeeded and any own
      // transaction was committed.
      if (OK)
      {
        if (dataActionRulesExecInfos?.Count > 0)
        {
          // General Rules Flex Action
          foreach (DataActionRules.DataActionRulesExecutionInfo dataActionRulesExecInfo in dataActionRulesExecInfos)
          {
            if (dataActionRulesExecInfo?.DataActions.Count > 0)
            {
              DataActionManager.ExecuteDataActionRules(dataActionRulesExecInfo);
            }
          }
        }
        // General Rules Flex Action
        DataQualityManager.GenerateRescanDataQualityRulesEvent(refsToRescan);

        //Indicator Values
        GenerateRescanIndicatorsFlexEvent(refsToRescan);
      }
    }

    public void InsertRelationsIntoDatabase(AlfaRelationArray relations)
    {
      InsertRelationsIntoDatabase(relations, true);
    }

    /// <summary>
    /// After the database insert succeeds, a loaded instance at FromRef is brought in line: a
    /// single reference property is set to ToRef, replacing its value, and a reference collection
    /// gets ToRef adjoined. Instances not in memory are left alone.
    /// </summary>
    public void InsertRelationsIntoDatabase(AlfaRelationArray relations, bool bTransaction)
    {
      if (bTransaction) this.DB.StartTransaction();
      bool OK = false;
      try
      {
        this.DB.InsertRelations(relations);
        OK = true;
      }
      finally
      {
        if (bTransaction) this.DB.EndTransaction(OK);
      }
      if (!OK) return;
      for (int i = 0; i < relations.Count; i++)
      {
        AlfaRelation rel = relations[i];
        AlfaInstance instance = FindInstanceInMemory(rel.FromRef);
        if (instance != null)
        {
          AlfaValue val = instance.Properties[rel.PropId];
          if (val.Type == AlfaValueType.Reference)
          {
            ((AlfaRefValue)val).Set(rel.ToRef);
          }
          else
          {
            ((AlfaRefCValue)val).Adjoin(rel.ToRef);
          }
        }
      }
    }

    public void InsertRelationsIntoDatabase(AlfaSlimRelationArray relations)
    {
      InsertRelationsIntoDatabase(relations, true);
    }

    /// <summary>
    /// Works like the AlfaRelationArray overload, but finds the property value through GetValue
    /// with the relation's property instead of indexing by PropId.
    /// </summary>
    public void InsertRelationsIntoDatabase(AlfaSlimRelationArray relations, bool bTransaction)
    {
      if (bTransaction) this.DB.StartTransaction();
      bool OK = false;
      try
      {
        this.DB.InsertRelations(relations);
        OK = true;
      }
      finally
      {
        if (bTransaction) this.DB.EndTransaction(OK);
      }
      if (!OK) return;
      for (int i = 0; i < relations.Count; i++)
      {
        AlfaSlimRelation rel = relations[i];
        AlfaInstance instance = FindInstanceInMemory(rel.FromRef);
        if (instance != null)
        {
          AlfaValue val = instance.GetValue(rel.Property);
          if (val.Type == AlfaValueType.Reference)
          {
            ((AlfaRefValue)val).Set(rel.ToRef);
          }
          else
          {
            ((AlfaRefCValue)val).Adjoin(rel.ToRef);
          }
        }
      }
    }

    public void DeleteRelationsFromDatabase(AlfaRelationArray relations)
    {
      DeleteRelationsFromDatabase(relations, true);
    }

    /// <summary>
    /// After the database delete succeeds, a loaded instance at FromRef is updated: a single
    /// reference property is cleared whatever it currently points to, and a collection drops ToRef
    /// when it holds data.
    /// </summary>
    public void DeleteRelationsFromDatabase(AlfaRelationArray relations, bool bTransaction)
    {
      if (bTransaction) this.DB.StartTransaction();
      bool OK = false;
      try
      {
        this.DB.DeleteRelations(relations);
        OK = true;
      }
      finally
      {
        if (bTransaction) this.DB.EndTransaction(OK);
      }
      if (!OK) return;
      for (int i = 0; i < relations.Count; i++)
      {
        AlfaRelation rel = relations[i];
        AlfaInstance instance = FindInstanceInMemory(rel.FromRef);
        if (instance != null)
        {
          AlfaValue val = instance.Properties[rel.PropId];
          if (val.Type == AlfaValueType.Reference)
          {
            val.Clear();
          }
          else
          {
            ((AlfaRefCValue)val).Datum?.Remove(rel.ToRef);
          }
        }
      }
    }

    public void DeleteRelationsFromDatabase(AlfaSlimRelationArray relations)
    {
      DeleteRelationsFromDatabase(relations, true);
    }

    /// <summary>
    /// Same as the AlfaRelationArray overload, with the property value found through GetValue.
    /// </summary>
    public void DeleteRelationsFromDatabase(AlfaSlimRelationArray relations, bool bTransaction)
    {
      if (bTransaction) this.DB.StartTransaction();
      bool OK = false;
      try
      {
        this.DB.DeleteRelations(relations);
        OK = true;
      }
      finally
      {
        if (bTransaction) this.DB.EndTransaction(OK);
      }
      if (!OK) return;
      for (int i = 0; i < relations.Count; i++)
      {
        AlfaSlimRelation rel = relations[i];
        AlfaInstance instance = FindInstanceInMemory(rel.FromRef);
        if (instance != null)
        {
          AlfaValue val = instance.GetValue(rel.Property);
          if (val.Type == AlfaValueType.Reference)
          {
            val.Clear();
          }
          else
          {
            ((AlfaRefCValue)val).Datum?.Remove(rel.ToRef);
          }
        }
      }
    }
    #endregion

    #region IAlfaSecurity Members
    /// <summary>
    /// True for Master and any user type ordered above it; without a current user the answer is
    /// false.
    /// </summary>
    public bool IsMasterUser()
    {
      if (user == null) return false;
      if (user.Type >= UserType.Master) return true;
      return false;
    }

    /// <summary>
    /// Writes the stream from its current position as numbered portions starting at 0. The chunk
    /// setting is in megabytes and -1 means one portion for the whole stream; for example 25 MB
    /// with a chunk of 10 gives portions 0, 1 and 2 of 10, 10 and 5 MB. An internal transaction is
    /// opened only when none is active.
    /// </summary>
    public void UploadBindata(IDocBinData aBinData, Stream aStream, bool bCommited)
    {
      int st_length = (int)aStream.Length;
      int portionNo = 0;
      int chunkSize = Alias.IDocChunk;
      int readLength = 0;
      AlfaBindataManager bindMan = null;
      bool bTransaction = false;
      bindMan = new AlfaBindataManager(this.DB);
      bindMan.InitForWrite();
      bTransaction = !this.DB.IsInTransaction;
      if (bTransaction) this.DB.StartTransactionInternal();
      bool OK = false;
      try
      {
        while (readLength < st_length)
        {
          byte[] bData = null;
          int portionLength = st_length - readLength;
          if (chunkSize != -1)
            portionLength = Math.Min(portionLength, chunkSize * 1024 * 1024);
          bData = new byte[portionLength];
          aStream.Read(bData, 0, portionLength);
          readLength = readLength + portionLength;
          bindMan.WriteBindataPortion(aBinData.NewGuid, bData, portionNo, bCommited);
          portionNo++;
        }
        OK = true;
      }
      finally
      {
        if (bindMan != null)
        {
          bindMan.Dispose();
          // When the upload replaces earlier data, the rows of the old GUID are deleted and the
          // document's BINDATA column is pointed at the new GUID before an owned transaction ends.
          if (!string.IsNullOrEmpty(aBinData.OldGuid))
          {
            string delSql = string.Format("DELETE FROM ALFA_BINDATA WHERE BINDATAGUID = '{0}'", EscapeSqlLiteral(aBinData.OldGuid));
            this.DB.ExecuteSql(delSql);
            delSql = string.Format("UPDATE ALFA_IDOCUMENT SET BINDATA = '{0}' WHERE REFSTR = '{1}'", EscapeSqlLiteral(aBinData.NewGuid), EscapeSqlLiteral(aBinData.IDocRef));
            this.DB.ExecuteSql(delSql);
          }
          if (bTransaction) this.DB.EndTransactionInternal(OK);
        }
        else if (!string.IsNullOrEmpty(aBinData.OldGuid))
        {
          string sql = string.Format("DELETE FROM ALFA_BINDATA WHERE BINDATAGUID = '{0}';", EscapeSqlLiteral(aBinData.OldGuid)) + "\n";
          sql += string.Format("UPDATE ALFA_IDOCUMENT SET BINDATA = '{0}' WHERE REFSTR = '{1}';", EscapeSqlLiteral(aBinData.NewGuid), EscapeSqlLiteral(aBinData.IDocRef));
          this.ExecuteNativeSqlDirect(sql, true);
        }
      }
    }

    /// <summary>
    /// Admin and master-definition users always pass. The first user-group entry whose group is
    /// among the user's virtual groups decides alone, even against the node's general rights; for
    /// example, with node rights Read|Write and a matching entry of Read only, a Write request is
    /// refused. Without a matching entry, the node's own Rights decide.
    /// </summary>
    public bool HasRightsOnIDoc(DocNodeInfo aNode, IDocRights aRights)
    {
      if (RightsManager.IsAdminUser() || RightsManager.HasMasterDefRights()) return true;
      if (IDocUserRightsArray.IsNullOrEmpty(aNode.UserGroupRights) == false)
      {
        for (int i = 0; i < aNode.UserGroupRights.Count; i++)
        {
          IDocUserRights right = aNode.UserGroupRights[i];
          if (right.UserGroup.IsEmpty == false)
          {
            AlfaRefArray userGroups = RightsManager.UserGroups;
            AlfaRefArray virtroles = RightsManager.GetUserVirtualUserGroups(userGroups);
            if (virtroles.Contains(right.UserGroup)) return ((right.Rights & aRights) != 0);
          }
        }
      }
      if ((aNode.Rights & aRights) != 0) return true;
      return false;
    }

    #endregion

    #region BinData methods
    /// <summary>
    /// Portions are numbered from 0 as UploadBindata writes them, so valid indexes for
    /// GetBindataPortion run from 0 to this count minus 1.
    /// </summary>
    public int GetBindataPortionsCount(string aGuid)
    {
      AlfaBindataManager mgr = new AlfaBindataManager(this.DB);
      return mgr.GetBindataPortionCount(aGuid);
    }

    public byte[] GetBindataPortion(string aGuid, int aPortion)
    {
      AlfaBindataManager mgr = new AlfaBindataManager(this.DB);
      return mgr.ReadBindataPortion(aGuid, aPortion);
    }
    #endregion

    #region IAlfaMandate Members

    /// <summary>
    /// Mandate IDs lie between 1 and 31, and a new mandate gets the lowest free one; with existing
    /// IDs 1, 2 and 4, the slots read 1, 2, 0, 4 and the new ID is 3. A duplicate name is rejected.
    /// An in-memory transaction is opened only when none is active and ends with commit only when
    /// the instance was created.
    /// </summary>
    public AlfaInstance CreateNewMandate(string aNewName)
    {
      AlfaClass cls = FindClassByName("ALFA_MANDATE");
      if (cls == null) throw new AlfaCoreException(string.Format(Tr.Translate("The class {0} does not exist."), "ALFA_MANDATE"));
      bool OK = false;
      bool bStartTran = GetActiveTransaction() == null;
      if (bStartTran) StartInMemoryTransaction(true);
      try
      {
        AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME,ID");
        AlfaDataSet dSet = GetDataSet(sql);
        // The limit counts every mandate row, including rows whose ID lies outside 1 to 31 and so
        // takes no slot.
        if (dSet.Count >= 31) throw new AlfaCoreException(Tr.Translate("The maximum number of mandates has been exhausted."));
        int[] ids = new int[31];
        for (int i = 0; i < ids.Length; i++)
        {
          ids[i] = 0;
        }
        for (int i = 0; i < dSet.Count; i++)
        {
          if (dSet.GetString(i, "NAME") == aNewName)
          {
            throw new AlfaCoreException(string.Format(Tr.Translate("The mandate {0} already exists."), aNewName));
          }
          int id = dSet.GetInt(i, "ID");
          if (id >= 1 && id <= 31)
          {
            int index = id - 1;
            ids[index] = id;
          }
        }
        int newId = 0;
        for (int i = 0; i < ids.Length; i++)
        {
          if (ids[i] == 0)
          {
            newId = i + 1;
            break;
          }
        }
        if (newId == 0) throw new AlfaCoreException(Tr.Translate("Cannot generate an ID for the mandate."));
        AlfaInstance instMandate = CreateInstance(cls);
        instMandate.PutValue("NAME", aNewName);
        instMandate.PutValue("ID", newId);
        OK = true;
        return instMandate;
      }
      finally
      {
        if (bStartTran) EndInMemoryTransaction(OK, false);
      }
    }

    /// <summary>
    /// Unlike creation, this always opens its own in-memory transaction. The ID is read before the
    /// cascade delete; if the instance is not found, the finally block ends the transaction without
    /// commit and nothing else happens.
    /// </summary>
    public void DeleteMandate(AlfaReference aRef)
    {
      AlfaClass cls = FindClassByName("ALFA_MANDATE");
      if (cls == null) throw new AlfaCoreException(string.Format(Tr.Translate("The class {0} does not exist."), "ALFA_MANDATE"));
      StartInMemoryTransaction(true);
      bool OK = false;
      int newId = 0;
      try
      {
        AlfaInstance instance = GetActualInstance(aRef);
        if (instance == null) return;
        AlfaIntValue idVal = instance.GetIntValue("ID");
        if (idVal != null)
        {
          if (idVal.Defined()) newId = idVal.Datum;
        }
        DeleteInstanceCascade(aRef);
        OK = true;
      }
      finally
      {
        EndInMemoryTransaction(OK, false);
      }
      if (newId == 0) return;
      // The mandate with ID n owns bit 2^n, so the inverted value clears only that bit; for ID 3,
      // 2^3 is 8 and ~8 is -9, which keeps every other bit. IDs start at 1, so bit value 1 is
      // never cleared here, and it is the value given back to rows whose mask drops to 0.
      newId = (~((int)Math.Pow(2, newId)));
      for (int i = 0; i < Classes.Count; i++)
      {
        cls = Classes[i];
        if (cls.HasMandates)
        {
          var sql = "UPDATE " + cls.DBTableName + " SET MANDATEMASK = bitand(MANDATEMASK," + newId.ToString() + ")";
          this.ExecuteNativeSqlDirect(sql, true);
          sql = "UPDATE " + cls.DBTableName + " SET MANDATEMASK = 1 WHERE MANDATEMASK = 0";
          this.ExecuteNativeSqlDirect(sql, true);
        }
      }
    }
    #endregion

    #region IAlfaExternalFiles Members
    /// <summary>
    /// The storage directory must already exist, and an existing file of the same name is deleted
    /// first. The source stream is read from its current position in blocks of 4096 * 5000 bytes,
    /// each written and flushed, until Read returns 0; the caller keeps ownership of aStream.
    /// </summary>
    public void CopyFileToExternalStorage(string aFileName, Stream aStream)
    {
      DirectoryInfo di = new DirectoryInfo(docManager.StoragePath);
      if (!di.Exists)
      {
        throw new AlfaCoreException(string.Format(Tr.Translate("The external document storage {0} does not exist."), docManager.StoragePath));
      }
      aFileName = Path.Combine(di.FullName, aFileName);
      FileInfo fi = new FileInfo(aFileName);
      if (fi.Exists)
      {
        File.Delete(aFileName);
      }
      FileStream writeStream = null;
      try
      {
        writeStream = fi.Create();
        int bufferSize = 4096 * 5000;
        byte[] buffer = new byte[bufferSize];
        int length;
        do
        {
          length = aStream.Read(buffer, 0, bufferSize);
          if (length > 0)
          {
            writeStream.Write(buffer, 0, length);
            writeStream.Flush();
          }
        } while (length > 0);
      }
      finally
      {
        if (writeStream != null) writeStream.Dispose();
      }
    }

    /// <summary>
    /// A storage path that cannot be turned into a directory is logged and reported as an
    /// AlfaSolutionException, while a missing directory or file raises IOException. The file is
    /// copied in blocks of 1024 * 4000 bytes and the target is flushed once at the end without
    /// being closed.
    /// </summary>
    public void DownloadExternalStorageFile(string aFileName, Stream aStream)
    {
      DirectoryInfo di = null;
      try
      {
        di = new DirectoryInfo(docManager.StoragePath);
      }
      catch (Exception e)
      {
        LogHelper.WriteDebug(LogSubjects.All, e.Message, e);
        throw new AlfaSolutionException(Tr.Translate("Empty or invalid external storage path."));
      }
      if (!di.Exists)
      {
        throw new IOException(string.Format(Tr.Translate("The external document storage {0} does not exist."), docManager.StoragePath));
      }
      aFileName = Path.Combine(di.FullName, aFileName);
      FileInfo fi = new FileInfo(aFileName);
      if (!fi.Exists)
      {
        throw new IOException(string.Format(Tr.Translate("The external document {0} does not exist."), aFileName));
      }
      FileStream readStream = null;
      try
      {
        readStream = fi.OpenRead();
        int bufferSize = 1024 * 4000;
        while (true)
        {
          byte[] buffer = new byte[bufferSize];
          int length = readStream.Read(buffer, 0, bufferSize);
          if (length <= 0) break;
          aStream.Write(buffer, 0, length);
        }
        aStream.Flush();
      }
      finally
      {
        if (readStream != null) readStream.Dispose();
      }
    }

    #endregion


    #region ClassInstanceDataExtensions
    /// <summary>
    /// Returns the class name, or class and stereotype joined by a colon, such as Asset:Vehicle; an
    /// unknown class gives an empty string. The instance is looked up in TmpInstanceHash, then in
    /// memory, and only when both miss is the Stereotype column read from the database by REFSTR.
    /// </summary>
    public string GetClassAndStereotypeName(AlfaReference aRef)
    {
      AlfaClass cls = FindClassById(aRef.ClassId);
      if (cls == null) return "";
      if (!cls.HasStereotypes) return cls.Name;
      if (!cls.HasTable) return cls.Name;
      AlfaInstance instance = null;
      if (TmpInstanceHash != null)
      {
        instance = (AlfaInstance)TmpInstanceHash[aRef];
      }
      if (instance == null)
      {
        instance = FindInstanceInMemory(aRef);
      }
      if (instance != null)
      {
        AlfaValue val = instance.GetValue("Stereotype");
        // A loaded instance decides on its own, so an empty stereotype there yields the bare class
        // name without asking the database.
        if (!AlfaValue.IsNullOrEmpty(val)) return cls.Name + ":" + val.ToString();
        else return cls.Name;
      }
      AlfaSql sql = new AlfaSql(cls.Name, "Stereotype", "");
      sql.Where = "REFSTR = '" + EscapeSqlLiteral(aRef.ToRefString()) + "'";
      AlfaDataSet dSet = GetDataSet(sql);
      if (dSet.Count > 0)
      {
        string stereotype = dSet.GetString(0, "Stereotype");
        if (stereotype != "") return cls.Name + ":" + stereotype;
      }
      return cls.Name;
    }

    /// <summary>
    /// Returns an empty string when the class, its stereotype list or the named stereotype is
    /// missing; an empty caption falls back to the stereotype name, translated when bTranslated is
    /// set.
    /// </summary>
    public string GetClassAndStereotypeCaption(AlfaClass aClass, string stereotypeName, bool bTranslated = true)
    {
      if (aClass == null) return "";
      if (aClass.Stereotypes == null) return "";
      AlfaStereotype stereotype = aClass.Stereotypes.Find(stereotypeName);
      if (stereotype == null) return "";
      string text = stereotype.Caption;
      if (string.IsNullOrEmpty(text)) text = stereotype.Name;
      if (bTranslated)
        text = Tr.TranslateMM(text);
      return text;
    }

    /// <summary>
    /// Splits the name at the colon and uses only the first two parts. For an unknown class, the
    /// stereotype part is returned unless bAppendStereotype is set, otherwise the whole input, in
    /// both cases untranslated.
    /// </summary>
    public string GetClassAndStereotypeCaption(string fullClassName, bool bTranslated = true, bool bAppendStereotype = false)
    {
      if (string.IsNullOrEmpty(fullClassName)) return "";
      string text = "";
      AlfaStrArray names = new AlfaStrArray(fullClassName, ":");
      AlfaClass cls = FindClassByName(names[0]);
      if (cls == null)
      {
        if (!bAppendStereotype && names.Count > 1)
        {
          // we should give priority to stereotype name if there is no such class
          text = names[1];
        }
        else
        {
          text = fullClassName;
        }
        return text;
      }
      string stereotypeText = "";
      string className = string.IsNullOrEmpty(cls.Caption) ? cls.Name : cls.Caption;
      if (bTranslated)
        className = Tr.TranslateMM(className);
      text = className;

      // With a stereotype part, the result is that stereotype's caption, its name or the raw text
      // when not found, either alone or, with bAppendStereotype, after the class caption; for
      // Asset:Vehicle without appending only the Vehicle caption is returned.
      string stereotypeName = (names.Count > 1) ? names[1] : "";
      if (!string.IsNullOrEmpty(stereotypeName))
      {
        stereotypeText = names[1];
        if (cls.Stereotypes != null)
        {
          AlfaStereotype stereotype = cls.Stereotypes.Find(stereotypeName);
          if (stereotype != null)
          {
            stereotypeText = string.IsNullOrEmpty(stereotype.Caption) ? stereotype.Name : stereotype.Caption;
          }
        }
        if (bTranslated)
          stereotypeText = Tr.TranslateMM(stereotypeText);
        if (bAppendStereotype)
        {
          text = text + ":" + stereotypeText;
        }
        else
        {
          text = stereotypeText;
        }
      }
      return text;
    }
    #endregion
  }
}
