/*
 * This is the editor handler for a compliance policy. On entry it sets the Owner as the status
 * object, loads and sorts the compliance classes, and then runs the base entry. Four control-data
 * handlers fill choice lists: the class list with the current Class selected, object queries for
 * the chosen class, rights queries on Person, and role types. The two query lists keep only Query
 * reports whose category is in the compliance use case or is literally "Compliance", and they
 * preselect the reports the policy already references.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CMPL_PolicyEditorHandler : ArtifactEditorHandler
  {
    private EvaluationManager evalMan;
    private ComplianceManager cmplMan;
    /// <summary>
    /// Loaded and sorted in OnEnterView and read by OnGetClasses, so entry must come before the
    /// class control is filled.
    /// </summary>
    AlfaStrArray allClasses;

    public EvaluationManager EvaluationMan
    {
      get
      {
        if (evalMan == null)
        {
          evalMan = new EvaluationManager(Cntx);
          evalMan.ManagerCompliance = true;
        }
        return evalMan;
      }
    }
    public ComplianceManager ComplianceMan
    {
      get
      {
        if (cmplMan == null) cmplMan = SolutionFactory.CreateComplianceManager(Cntx);
        return cmplMan;
      }
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      try
      {
        // The status object is set before the base entry runs, so the base handler runs after it
        // is set.
        SetStatusObject(Cntx.GetRefValue(aView.BaseReference, "Owner"));
        allClasses = ComplianceMan.ComplianceClasses;
        allClasses.Sort();
        base.OnEnterView(aView);
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string selectedClass = Cntx.GetStrValue(aView.BaseReference, "Class");
        AlfaDataSet ds = Cntx.CreateStringDataSet(allClasses, false, false, false);
        // The loop walks from the end, and every row whose Name equals the stored Class is
        // selected. With an empty Class, only a row with an empty name would match.
        for (int i = ds.Count - 1; i >= 0; i--)
          if (ds.GetString(i, "Name") == selectedClass)
            ds.Select(i, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetObjectQueries(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The control is emptied first, so returning early when no Class is chosen leaves an empty
        // list.
        aCtrl.DataSet = Cntx.CreateDataSet("", "");
        string oClass = Cntx.GetStrValue(aView.BaseReference, "Class");
        if (oClass == "")
          return;

        AlfaRefArray refArray = Cntx.GetRefArrayValue(aView.BaseReference, "ObjectQueries");
        int reportClsID = Cntx.GetClassId("ALFA_REPORT");
        // The stored ObjectQueries are filtered by the ALFA_REPORT class id before they are
        // matched against the report references.
        refArray.RemoveIfClass(reportClsID, false);

        AlfaReportArray reports = AlfaReportManager.ReadReports(Cntx, oClass);

        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String);

        for (int i = 0; i < reports.Count; i++)
        {
          AlfaReport report = reports[i];
          // Only Query reports pass. Their category must be a compliance use case category or
          // equal "Compliance". Each kept report becomes one row whose reference is the report and
          // whose text is its name.
          if (report.Type == AlfaReport.Types.Query)
            if (MMUseCaseManager.CheckReportCategory(
                  Cntx.ModelSource, MMUseCaseManager.UseCases.Compliance, report.Category) || 
                report.Category == "Compliance")
                  ds.AddEmptyRow(report.Reference).Values[0].Set(report.Name);
        }

        // Reports already referenced by the policy are shown as selected.
        for (int i = 0; i < ds.Count; i++)
          if (refArray.Contains(ds[i].Reference))
            ds.Select(i, true);

        aCtrl.DataSet = ds;
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetRightsQueries(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        aCtrl.DataSet = Cntx.CreateDataSet("", "");
        AlfaRefArray refArray = Cntx.GetRefArrayValue(aView.BaseReference, "RightsQueries");

        // Rights queries always come from Person reports, so this list does not depend on the
        // chosen Class and has no early return.
        AlfaReportArray reports = AlfaReportManager.ReadReports(Cntx, "Person");
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String);
        for (int i = 0; i < reports.Count; i++)
        {
          AlfaReport report = reports[i];
          if (report.Type == AlfaReport.Types.Query)
            if (MMUseCaseManager.CheckReportCategory(
                    Cntx.ModelSource, MMUseCaseManager.UseCases.Compliance, report.Category) ||
                report.Category == "Compliance")
                  ds.AddEmptyRow(report.Reference).Values[0].Set(report.Name);
        }

        for (int i = 0; i < ds.Count; i++)
           if (refArray.Contains(ds[i].Reference))
            ds.Select(i, true);

        aCtrl.DataSet = ds;
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }


    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetRoleTypes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        aCtrl.DataSet = Cntx.CreateDataSet("", "");
        string oClass = Cntx.GetStrValue(aView.BaseReference, "Class");
        if (oClass == "")
          return;

        // The role types configured for the class are used. When none are configured, every
        // RoleType sorted by Name is offered instead.
        AlfaRefArray refArray = new ClassConfigurationManager(Cntx).GetConfRefArray(oClass, "RoleTypes");

        AlfaDataSet ds = null;
        if (refArray.Count == 0)
        {
          AlfaSql sql = new AlfaSql("RoleType", "Name", "Name");
          ds = Cntx.GetDataSet(sql);
        }
        else
          ds = Cntx.GetDataSet(refArray, "Name", "Name");

        // refArray is reused to hold the RoleTypes already stored on the policy, which are then
        // selected by reference.
        refArray = Cntx.GetRefArrayValue(aView.BaseReference, "RoleTypes");

        for (int i = 0; i < refArray.Count; i++)
          ds.Select(refArray[i], true);

        aCtrl.DataSet = ds;
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }
}
}
