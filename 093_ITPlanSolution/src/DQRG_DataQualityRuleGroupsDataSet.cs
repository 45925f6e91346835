/*
 * Handles delete and create events for data quality rule groups. On the enable pass of a delete,
 * it asks for confirmation only when the group has 'DataQualityRules' or 'ConsistsOf' children. On
 * the real delete, it walks the group tree breadth-first. Each child that no other parent
 * references is deleted, and child groups are queued so that their own children are visited next.
 * On create, it leaves the new instance as the only entry in the view's new-reference list.
 */
#region

using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion

namespace ITPlanSolution
{
  [AlfaClass(AlfaClassNames.PresentationObjectHandler)]
  public class DQRG_DataQualityRuleGroupsDataSet : ObjectRelationDataSet
  {
    //-----------------------------------------------------------------

    public DQRG_DataQualityRuleGroupsDataSet()
    {

    }

    /// <summary>
    /// Counts RELATIONS rows leaving aRef under either child property. COUNT always yields one row,
    /// so row 0 can be read directly, and any count above zero means the group has children.
    /// </summary>
    private bool ContainsSubElements(AlfaReference aRef)
    {
      string sql = $"SELECT COUNT(1) AS A_COUNT FROM RELATIONS WHERE FROMREF = '{aRef}' AND PROPERTY IN ('DataQualityRules','ConsistsOf')";
      AlfaDataSet conflicts = Cntx.ModelSource.GetDataSetSql(sql);


      return conflicts.GetInt(0, "A_COUNT")>0 ;
    }

    //------------------------------------------------------------------------------

    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_DELETE_INSTANCE)]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // The enable pass only decides whether to ask. Throwing ActionEnableException carries the
      // confirmation question, and returning raises no question.
      if (anInfo.EnableAction == true)
      {
        if (ContainsSubElements(anInfo.Reference))
        {
          throw new ActionEnableException(SolTr.Translate("If you delete this data quality group, all related subordinate data quality groups and their data quality rules that are not referenced by another data quality group will be irrevocably deleted. Do you want to proceed?"));
        }
        return;
      }

      try
      {
        // RemovedRefs records every object deleted so far in this run. DelRefs is a work queue of
        // groups, seeded with the group being deleted.
        AlfaRefArray RemovedRefs = new AlfaRefArray();
        AlfaRefArray DelRefs = new AlfaRefArray();
        DelRefs.Add(anInfo.Reference);

        AlfaClass DataQualityRuleGroup = Cntx.ModelSource.FindClassByName("DataQualityRuleGroup");


        // DelRefs.Count is re-read on every pass, so groups appended below are processed too. For
        // example, deleting G with child group H and rule R (both only under G) deletes H and R on
        // pass 0 and queues H, and pass 1 then handles H's children.
        for (int i = 0; i < DelRefs.Count; i++)
        {
          // Selects children of the current group that have no parent other than the current
          // group. Children shared with another group survive.
          string sql = "SELECT R1.TOREF FROM RELATIONS R1  \r\n";
          sql += $" WHERE R1.PROPERTY IN ('DataQualityRules','ConsistsOf') AND R1.FROMREF = '{DelRefs[i]}'\r\n";
          sql += " AND NOT EXISTS (SELECT 1 FROM RELATIONS WHERE PROPERTY IN ('DataQualityRules','ConsistsOf') \r\n";
          sql += $" AND FROMREF != '{DelRefs[i]}' AND TOREF = R1.TOREF \r\n";
          sql += " ) \r\n";
          // Excludes objects already deleted earlier in the walk, so none is deleted twice.
          if (RemovedRefs != null && RemovedRefs.Count > 0)
            sql += " AND R1.TOREF NOT IN " + RemovedRefs.ToString_AQL() + " \r\n";


          AlfaDataSet ds = null;
          // If the query fails, an empty TOREF dataset stands in. That group then yields no
          // deletions and the walk goes on with the next queued group.
          try
          {
            ds = Cntx.ModelSource.GetDataSetSql(sql);
          }
          catch (Exception)
          {
            ds = new AlfaDataSet();
            ds.AddColumn("TOREF", AlfaValueType.Reference, false);
          }

          for (int k = 0; k < ds?.Count; k++)
          {
            AlfaReference toref = ds.GetReference(k, "TOREF");
            // collect all removed elements in order to not to try to remove them any more
            RemovedRefs.Add(toref);
            // Only child groups are queued for descent. Rules are deleted but not searched for
            // children.
            if (toref.ClassId == DataQualityRuleGroup.Id)
              DelRefs.Add(toref);

            // delete related object
            Cntx.DeleteInstance(toref);

          }

        }
      }
      catch (Exception e)
      {
        // Errors are recorded on the presentation object rather than thrown. Objects deleted
        // before the error are not rolled back by this method.
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //------------------------------------------------------------------------------
    [AlfaMethod(AlfaClassNames.PresentationObjectHandler, AlfaMethodNames.ON_CREATE_INSTANCE)]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        base.OnCreateInstance(anObject, anInfo);

        // Both new-reference lists filled by the base call are cleared, and only the created
        // instance is put back into the view's list.
        anObject.View.NewReferences.Clear();
        anObject.NewReferences.Clear();
        anObject.View.NewReferences.Add(anInfo.Instance.Reference);
      }
      catch (Exception e)
      {

        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    //------------------------------------------------------------------------------
  }

}
