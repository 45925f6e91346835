/*
 * This handler extends the artifact editor handler for a compliance set instance. On a confirmed
 * exit it runs the base exit and then asks a compliance manager to check the instance's period.
 * OnGetPolicies fills a control with reports whose category is one of the compliance use case
 * categories or CompliancePrioritization. The list starts with a blank row and has the current
 * PrioritizationPolicy preselected.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class CMPLI_EditorHandler : ArtifactEditorHandler
  {

    [AlfaMethod("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes) return;

      try
      {
        // The base exit runs first, so the period check sees the values it has saved.
        base.OnExitView(aView, bRes);

        // update the CSInstance's period with prioritization that it is based on
        SolutionFactory.CreateComplianceManager(Cntx).CheckCSInstancePeriod(aView.BaseReference);
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetPolicies(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        if (AlfaReference.IsNullOrEmpty(aView.BaseReference)) return;
        AlfaReference selectedPolicyRef = Cntx.GetRefValue(aView.BaseReference, "PrioritizationPolicy");

        AlfaStrArray categories = null;
        // A failure while reading the categories is ignored. The list then falls back to an empty
        // one, to which CompliancePrioritization is added.
        try
        {
          categories = MMUseCaseManager.GetCategories(Cntx.ModelSource, MMUseCaseManager.UseCases.Compliance, MMUseCaseManager.Scopes.Unspecified);
        }
        catch (Exception)
        {//if categories are empty then catch exception 
        }
        if (categories == null) categories = new AlfaStrArray();
        if (!categories.Contains("CompliancePrioritization")) categories.Add("CompliancePrioritization");
        string categoryList = "";
        for (int i = 0; i < categories.Count; i++)
        {
          if (i > 0) categoryList += ",";
          // Each category is quoted, and embedded single quotes are doubled. For example, A and
          // B'C give 'A','B''C'.
          categoryList += "'" + categories[i].Replace("'", "''") + "'";
        }
        if (String.IsNullOrEmpty(categoryList)) return;

        string sql = @" SELECT REFSTR ";
        sql += " FROM ALFA_REPORT ";
        sql += " WHERE CATEGORY IN (" + categoryList + ")";

        AlfaDataSet reportList = Cntx.ModelSource.GetDataSetSql(sql);
        if (reportList.Count == 0) return;

        // The control is emptied only after a non-empty report list is found, so the early returns
        // above leave the control as it was.
        aCtrl.DataSet = Cntx.CreateDataSet("", "");

        // User's reports
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.AddColumn("Name", AlfaValueType.String);
        // A blank row with an empty reference lets the user choose no policy.
        ds.AddEmptyRow(AlfaReference.Empty);

        for (int key = 0; key < reportList.Count; key++)
        {
          AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(reportList.GetReference(key, "REFSTR"));
          AlfaDataSetRow row = ds.AddEmptyRow(report.Reference);

          string sName = "";
          // The translated caption is used, and the translated name is used when the caption is
          // empty.
          sName = Tr.TranslateMM(report.Caption);
          if (String.IsNullOrEmpty(sName))
            sName = Tr.TranslateMM(report.Name);

          row.Values[0].Set(sName);
          // References are compared by their string form. Only the row just added can be selected
          // here.
          if (!AlfaReference.IsNullOrEmpty(selectedPolicyRef) && report.Reference.ToString() == selectedPolicyRef.ToString())
            ds.Select(ds.Count - 1, true);
        }

        ds.SortByColumn("Name");
        aCtrl.DataSet = ds;
      }
      catch (Exception x)
      {
        aView.ErrorState.Set(x, AppError.Error);
      }
    }

  }
	
}
