/*
 * Presentation handler for lists of data quality rules. OnGetData tags each row with an "Active"
 * or "Inactive" category from IsActive, fetching the flags in one SQL query when the column is
 * absent. CreateAsCopy duplicates copy selected properties and add "_Copy" to the name. The
 * Activate and Deactivate actions set IsActive on the selected rules, or on the clicked rule,
 * inside one in-memory transaction. A MoveExisting add records the rule's current parents first,
 * lets the base add it, and then detaches the old parents through UpdateRelations.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion

namespace ITPlanSolution
{
  [AlfaClass(AlfaClassNames.PresentationObjectHandler)]
  public class DQRG_DataQualityRulesDataSet : ObjectRelationDataSet
  {
    //-----------------------------------------------------------------

    public DQRG_DataQualityRulesDataSet()
    {

    }

    //------------------------------------------------------------------------------
    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      
      // The base fills the dataset first, and everything below only decorates its rows.
      base.OnGetData(anObject);

    
      if (anObject.DataSet != null) // Data received?
      {

        // A negative index means the view did not request IsActive.
        int colIsActiveIndex = anObject.DataSet.GetColIndex("IsActive");

        if (colIsActiveIndex<0)// Do we have a request for the DataActive property ?
        {
          // The column is added to the dataset. The row categories below come from a separate
          // query, not from this column.
          anObject.DataSet.AddColumn("IsActive", AlfaValueType.Boolean, false);

          // This is an expensive operation:
          // add the DataQuality Property to the dataset
          // loop and set it


          AlfaRefArray observablesRefarr = anObject.DataSet.GetRowsReferences();

          // With no rows, no query is sent and no categories are set.
          if ( observablesRefarr.Count > 0 )
          {
            // One query covers all rows through an IN list of the row references, returning REFSTR
            // and ISACTIVE.
            string gsql = string.Concat("SELECT REFSTR, ISACTIVE FROM DATAQUALITYRULE WHERE REFSTR IN ", observablesRefarr.ToString_AQL());

            AlfaDataSet ruleActiveStatus = Cntx.ModelSource.GetDataSetSql(gsql);

            // Keys the result rows by REFSTR so that FindRowsByReference can match them to the
            // list rows.
            ruleActiveStatus.SetRowReferenceFromColumn("REFSTR");
            
            // Index 1 is ISACTIVE's position in the SELECT list, with REFSTR at 0.
            colIsActiveIndex = 1;
            for (int i=0; i < anObject.DataSet.Count; i++ )
            {
              // A null result means no rule row matched, so that row gets no category. When there
              // are matches, only the first is read.
              List<AlfaDataSetRow> listoSubRows = ruleActiveStatus.FindRowsByReference(anObject.DataSet[i].Reference);
              if (listoSubRows != null)
              {
                if (listoSubRows[0].GetBool(colIsActiveIndex))
                  anObject.DataSet[i].AddCategory("Active");
                else
                  anObject.DataSet[i].AddCategory("Inactive");
              }
            }
          }

        }

        else
        {
          // add cateogory for the data quality rules
          for (int i = 0; i < anObject.DataSet.Count; i++)
          {

            // When the column is already present, the category is taken straight from each row's
            // value.
            if (anObject.DataSet[i].GetBool(colIsActiveIndex)== true)
              anObject.DataSet[i].AddCategory("Active");
            else
              anObject.DataSet[i].AddCategory("Inactive");
          }
        }
      }
    }

    //------------------------------------------------------------------------------
    
    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_DUPLICATE_INSTANCE)]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo,AlfaReference aSrcRef)
    {
      try
      {
        //-----------------------------------------------------------------


        if (anInfo.Name == "CreateAsCopy")
        {
          AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);

          if (srcInst == null)
            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));

          // The rule's properties are copied onto the new instance before the base duplicate logic
          // runs.
          CopyDataQualityRule(srcInst, anInfo.Instance);
          base.OnDuplicateInstance(anObject, anInfo,aSrcRef);
        }

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //------------------------------------------------------------------------------
    
    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_EXECUTE_ACTION)]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
   {
      switch (anInfo.Name)
      {
        case "Deactivate":
          AlfaRefArray activeRefs = null;
          
          // Multi-select buttons act on the whole current selection. Otherwise only the clicked
          // row's reference is used.
          if (anInfo.Button.MultiSelect)
            activeRefs = anObject.GetSelection();
          else
          {
            activeRefs = new AlfaRefArray();
            activeRefs.Add(anInfo.Reference);
          }

          // Every update runs in one in-memory transaction. bSuccess stays false if any update
          // throws, and the finally block always ends the transaction with that outcome.
          Cntx.ModelSource.StartInMemoryTransaction();
          bool bSuccess = false;
          try
          {

            for (int i = 0; i < activeRefs.Count; i++)
            {
              AlfaInstance ainst = Cntx.ModelSource.GetInstanceForUpdate(activeRefs[i]);
              ainst.PutValue("IsActive", false);

            }
            bSuccess = true;
          }
          catch (Exception e)
          {
            anObject.ErrorState.Set(e, AppError.Error);
          }
          finally
          {
            Cntx.ModelSource.EndInMemoryTransaction(bSuccess);
          }

          // The message and refresh are set only when every rule was updated.
          if (bSuccess)
          {

            anInfo.Message = SolTr.Translate(AlfaInfo.DWB_CONTENT_UPDATED.GetDescription());
            anInfo.NextOperation = ButtonOperation.Refresh;
          }
          break;

        // Same flow as "Deactivate", but sets IsActive to true.
        case "Activate":


          AlfaRefArray actRefs = null;

          if (anInfo.Button.MultiSelect)
            actRefs = anObject.GetSelection();
          else
          {
            actRefs = new AlfaRefArray();
            actRefs.Add(anInfo.Reference);
          }

          Cntx.ModelSource.StartInMemoryTransaction();
          bool bSuccess2 = false;
          try
          {

            for (int i = 0; i < actRefs.Count; i++)
            {
              AlfaInstance ainst = Cntx.ModelSource.GetInstanceForUpdate(actRefs[i]);
              ainst.PutValue("IsActive", true);

            }
            bSuccess2 = true;
          }
          catch (Exception e)
          {
            anObject.ErrorState.Set(e, AppError.Error);
          }
          finally
          {
            Cntx.ModelSource.EndInMemoryTransaction(bSuccess2);
          }

          if (bSuccess2)
          {

            anInfo.Message = SolTr.Translate(AlfaInfo.DataIsSaved.GetDescription());
            anInfo.NextOperation = ButtonOperation.Refresh;
          }
          break;

        // Any other action name goes to the base handler.
        default:
          base.OnExecuteAction(anObject, anInfo);
          break;

      }//switch


    }//method End

    //------------------------------------------------------------------------------
   
    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_ADD_INSTANCE)]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        try
        {
          // The parents are read before the base add, so the list holds only the old parents, not
          // the one being added. UpdateRelations then removes links to exactly those old parents.
          if (anInfo.Name == "MoveExisting")
          {
            AlfaRefArray parents = Cntx.GetRefArrayValue(anInfo.Reference, vx.BackRelation);
            base.OnAddInstance(anObject, anInfo);
            UpdateRelations(anInfo.Reference, parents);
            
          }
          else
          {
            base.OnAddInstance(anObject, anInfo);

          }
        }
        catch (Exception e)
        {
          anObject.ErrorState.Set(e, AppError.Error);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }//method End

    //------------------------------------------------------------------------------

    private void UpdateRelations(AlfaReference aRuleRef, AlfaRefArray parents)
    {
      // An empty parent list ends early. A null list passes this check, and the loop below then
      // runs zero times.
      if (parents != null && parents.Count == 0)
        return;

      AlfaModelSource ms = Cntx.ModelSource;
      // Opens its own transaction only when none is active, and ends only a transaction it
      // started.
      bool doTry = ms.GetActiveTransaction() == null;

      if (doTry)
        ms.StartInMemoryTransaction();

      bool success = false;
      try
      {
        if (!aRuleRef.IsEmpty)
        {
          // If the instance is not found, nothing is removed, but success is still set.
          AlfaInstance instItem = Cntx.GetInstanceForUpdate(aRuleRef);
          if (instItem != null)
          {
            // Removes the rule's vx.BackRelation links to the old parents. When vx.Relation is
            // non-empty, it also removes each parent's vx.Relation link to the rule.
            Cntx.RemoveRelations(aRuleRef, vx.BackRelation, parents);

            for (int i = 0; i < parents?.Count; i++)
            {
              if (vx.Relation != "")
                Cntx.RemoveRelation(parents[i], vx.Relation, aRuleRef);
            }
          }
        }
        // Reached only without an exception, so the finally block ends a self-started transaction
        // with failure when any removal throws.
        success = true;
      }
      finally
      {
        if (doTry)
          Cntx.EndTransaction(success);
      }
    }

    /// <summary>
    /// Copies fields from fromInst onto toInst in several CopyInstance calls, each given a
    /// comma-separated property list.
    /// </summary>
    public void CopyDataQualityRule(AlfaInstance fromInst, AlfaInstance toInst)
    {
      Hashtable refMap = new Hashtable();
      refMap.Add(fromInst.Reference, toInst.Reference);

      AlfaModelSource ms = Cntx.ModelSource;
      ms.CopyInstance(fromInst, toInst, "Description,Resolution,RuleType,Severity,RuleDefinition,IsActive,ValidFrom,ValidTo");
      ms.CopyInstance(fromInst, toInst, "TargetClasses,TargetProperties");
      ms.CopyInstance(fromInst, toInst, "DataQualityRuleTypeGroups");

      // The name is copied and then overwritten with a suffix when the source name is defined, for
      // example "CheckEmail" becomes "CheckEmail_Copy". An undefined source name keeps the plain
      // copied value.
      ms.CopyInstance(fromInst, toInst, "Name");
      AlfaStrValue nameVal = fromInst.GetStrValue("Name");
      if (nameVal != null && nameVal.Defined())
        ms.PutValue(toInst, "Name", nameVal.Datum + "_Copy");


    }

  }//class end

}
