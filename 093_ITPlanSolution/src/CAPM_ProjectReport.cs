/*
 * Lists the projects connected to the capabilities selected in the map summary, which arrive
 * through Globals["Capabilities"]. Applications using those capabilities are found with
 * CapabilityUsage. Demands and projects linked by architecture to either the applications or the
 * capabilities are merged, and projects the demands are assigned to are added. Each project row
 * gets one picture or numeric column per available project indicator type. A budget column is
 * taken from the project's business case, converted to the currency chosen in the context.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using System;
using System.Drawing;


namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class CAPM_ProjectReport : AlfaExecutable
  {
    public CAPM_ProjectReport()
    {
    }
    
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try {
        ((PageableDataSetBasedPO)anObject).DataSet = null;
        AlfaRefArray caps = (AlfaRefArray)anObject.Globals["Capabilities"];
        if (caps == null)
          return;

        BusinessCaseManager mngr = new BusinessCaseManager(Cntx);
        AlfaReference cur = Cntx.GetRefValue(anObject.ContextReference, "Currency");
        // The chosen currency drives both the budget conversion and the symbol in the budget
        // column header.
        mngr.SetDefaultCurrency(cur);
        Currency curDef = mngr.DefaultCurrency;

        // get apps related to capability
        CapabilityUsage capUsage = new CapabilityUsage(Cntx);
        capUsage.ConsiderApplications = true;
        capUsage.ConsiderFunctions = true;
        capUsage.ConsiderServices = true;
        capUsage.Maturity = CapMaturity.Maturity2;
        capUsage.Create(caps);

        AlfaRefArray appRefs = new AlfaRefArray();
        if (capUsage.AppDataSet != null)
          appRefs = capUsage.AppDataSet.GetRowsReferences();
        AlfaSql sql = null;
        AlfaRefArray ref1 = null;
        AlfaRefArray projRefs = new AlfaRefArray();
        AlfaRefArray demRefs = new AlfaRefArray();
        if (appRefs.Count > 0)
        {
          // Adjoin merges the lookups into the accumulated lists; each lookup runs only for a
          // non-empty input list.
          demRefs.Adjoin(DemandManager.GetDemandsByArchitecture(Cntx, appRefs));
          projRefs.Adjoin(ProjectManager.GetProjectsByArchitecture(Cntx, appRefs));
        }
        if (caps.Count > 0)
        {
          demRefs.Adjoin(DemandManager.GetDemandsByArchitecture(Cntx, caps));
          projRefs.Adjoin(ProjectManager.GetProjectsByArchitecture(Cntx, caps));
        }
        if (demRefs.Count > 0)
        {
          // Projects that any of the found demands are assigned to, found through
          // Demand.AssignedToProject.
          sql = new AlfaSql("Project", "","");
          sql.Join = "INNERJOIN Demand ON Demand.AssignedToProject = Project.REFSTR";
          sql.Where = "Demand.REFSTR ContainsOR '" + demRefs.ToCommaString() + "'";
          ref1 = Cntx.GetDataSet(sql).GetRowsReferences();
          projRefs.Adjoin(ref1);
        }
        // A single table is built from all gathered project references, sorted by Name.
        AlfaDataSet dsData = Cntx.GetDataSet(projRefs, "Name,Number,Status,StartDate,EndDate,BusinessCase", "Name");
        if (AlfaDataSet.IsNullOrEmpty(dsData))
          return;
        
        // Name becomes "Name Number", joined with a space.
        dsData.JoinColumns("Name,Number","Name"," ");
        ((PageableDataSetBasedPO)anObject).DataSet = dsData;
        
        dsData.Info = new AlfaDataSetInfo();
        dsData.Info.RowHeight = 24;
        dsData.Info.CreateColInfo(SolTr.Translate("Project"), dsData.GetColIndex("Name"), 30);

        ProjectEvaluationManager evalMngr = new ProjectEvaluationManager(Cntx);
        AlfaDataSet indTypes = evalMngr.GetAvaliableIndicatorTypes("Project");
        for (int i=0; i < indTypes.Count; i++)
        {
          // add indicator columns
          string name = indTypes.GetString(i, "Name");
          // The "_I_" prefix keeps indicator columns apart from project properties; the same
          // prefix is rebuilt in the fill loop to find the column.
          string colname = "_I_" + name;
          dsData.AddColumn(colname, AlfaValueType.String, false);
          dsData.Info.CreateColInfo(name, dsData.GetColIndex(colname), 10).SubType = AlfaDataSetColSubType.Picture;
        }

        string monUnit = Cntx.CustomUnitManager.MonetaryUnit;      
        dsData.AddColumn("OverallBudget", AlfaValueType.Real, false);
        dsData.Info.CreateColInfo(SolTr.Translate("Overall Budget") + " (" + curDef.Symbol + ")", dsData.GetColIndex("OverallBudget"), 20);
        dsData.Info.CreateColInfo(SolTr.Translate("Status"), dsData.GetColIndex("Status"), 20);
        dsData.Info.CreateColInfo(SolTr.Translate("Start Date"), dsData.GetColIndex("StartDate"), 15);
        dsData.Info.CreateColInfo(SolTr.Translate("End Date"), dsData.GetColIndex("EndDate"), 15);


        for (int i = 0; i < dsData.Count; i++)
        {
          AlfaDataSet inds = evalMngr.GetObjectIndicatorsDataSet(dsData[i].Reference);

          for (int j = 0; j < inds.Count; j++)
          {
            double val = inds.GetReal(j, "Value");
            // Missing values, unknown indicator types and types without a column are skipped,
            // leaving the cell empty.
            if (val == double.MinValue)  continue;
            AlfaReference refInd = inds.GetReference(j, "IndicatorType");
            IndicatorType ind = evalMngr.GetIndicatorType(refInd);
            if (ind == null)  continue;
            string colname = "_I_" + ind.Name;
            if (!dsData.Columns.Contains(colname)) continue;
            // A picture name is stored as "Icon:" plus the name for the Picture column subtype;
            // otherwise the value is shown with two decimals, e.g. 3.5 as "3.50".
            string pic = ind.GetIndicatorPicture(val);
            if (pic != "")
            {
              pic = "Icon:" + pic;
              dsData.PutValue(i, colname, pic);
            } 
            else
            {
              dsData.PutValue(i, colname, val.ToString("N2"));
            }
          }

          AlfaReference caseRef = dsData.GetReference(i, "BusinessCase");
          if (!caseRef.IsEmpty)
          {
            // The same manager is re-initialised per project; values are converted before
            // CalculateByValues so OverallBudget is in the chosen currency.
            mngr.Init(caseRef);
            mngr.MonetaryManager.ConvertValuesToCurrency(mngr.Values, curDef.Reference);
            mngr.CalculateByValues();
            // Zero and missing budgets leave the cell empty.
            if (mngr.OverallBudget != 0 && mngr.OverallBudget != double.MinValue)
                dsData.PutValue(i, "OverallBudget", mngr.OverallBudget);

          }
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }
  }
}
