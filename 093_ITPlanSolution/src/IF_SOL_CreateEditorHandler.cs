/*
 * Supports creating a planned information flow. The application list merges a project's as-is and
 * solution applications and peripherals, and each non-application row gets a comment naming its
 * class, with the retired state added when it is deleted. The rows are sorted by name and version.
 * On exit the handler checks dates, sets FromOwner and ToOwner to the chosen From and To objects,
 * generates the name, and sets version "1.0 Plan" and the plan object state.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  #region IF_SOL_CreateEditorHandler

    [AlfaClassAttribute("EditorHandler")]
  public class IF_SOL_CreateEditorHandler :ArtifactEditorHandler
  {
    public IF_SOL_CreateEditorHandler()
    {
    }

    [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      base.OnEnterView(aView);
      if (aView.ErrorState.IsError)
        return;

      // nothing else to do
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetApplications(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference project = Cntx.GetRefValue(aView.BaseReference, "Project");

        AlfaRefArray refs = ArchitecturePlanManager.GetAsIsApplications(Cntx, project);
        refs.Adjoin(ArchitecturePlanManager.GetAsIsPeripherals(Cntx, project));

        AlfaDataSet asIsDs = Cntx.GetDataSet(refs, "Name,Version", "");
        // A null dataset is replaced by an empty one with the same columns, so the column and
        // merge calls below still work.
        if (asIsDs == null)
          asIsDs = Cntx.CreateDataSet("Name,Version", "");
        // As-is rows default to Deleted false, so only solution rows, which bring their own
        // Deleted value, can be shown as retired.
        asIsDs.AddColumn("Deleted", AlfaValueType.Boolean, false); // store delete flag for later comment generation

        refs = ArchitecturePlanManager.GetSolutionApplications(Cntx, project);
        refs.Adjoin(ArchitecturePlanManager.GetSolutionPeripherals(Cntx, project));

        AlfaDataSet ds = Cntx.GetDataSet(refs, "Name,Version,Deleted", "");

        asIsDs.AddDataSet(ds, false);
        asIsDs.AddColumn("Comment", AlfaValueType.Text);

        int appId = Cntx.GetClassId("Application");
        string retiredCaption = ObjectStateManager.GetRetiredStateName(Cntx);
        retiredCaption = Tr.TranslateMM(retiredCaption);
        for (int i = 0; i < asIsDs.Count; i++)
        {
          AlfaReference objRef = asIsDs[i].Reference;
          // Rows of class Application get no comment.
          if (objRef.ClassId != appId)
          {
            string className = Cntx.GetClassCaption(objRef);
            bool deleted = asIsDs.GetBool(i, "Deleted");
            // Example: a deleted non-application row whose class caption is "Printer", with a
            // retired state translated as "Retired", gets " *** Retired Printer ***".
            asIsDs.SetValue(asIsDs[i], "Comment", string.Format(" *** {0}{1} ***", deleted ? retiredCaption + " " : "", className));
          }
        }
        // The flag is needed only to build the comments, so it is dropped before the list is
        // shown.
        asIsDs.RemoveColumn("Deleted");

        asIsDs.SortColumns.Clear();
        asIsDs.SortColumns.Add("Name");
        asIsDs.SortColumns.Add("Version");
        asIsDs.Sort();

        // get and update selected references
        AlfaReference selRef = Cntx.GetRefValue(aView.BaseReference, aCtrl.PropertyName);
        if (!selRef.IsEmpty)
        {
          asIsDs.Select(selRef, true);
        }

        aCtrl.DataSet = asIsDs;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;

      base.OnExitView(aView, bRes);
      if (aView.ErrorState.IsError)
        return;

      try
      {
        CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");
        AlfaReference oRef = Cntx.GetRefValue(aView.BaseReference, "From");
        AlfaReference iRef = Cntx.GetRefValue(aView.BaseReference, "To");

        // Owners are set from the chosen objects before CreateName runs.
        Cntx.AddRelation(aView.BaseReference, "FromOwner", oRef);
        Cntx.AddRelation(aView.BaseReference, "ToOwner", iRef);
        AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
        InformationFlowManager.CreateName(Cntx, inst);
        Cntx.PutValue(aView.BaseReference, "Version", "1.0 Plan");
        string state = ObjectStateManager.GetPlanStateName(Cntx);
        inst.PutValue("ObjectState", state);
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }
  }
  #endregion
}
