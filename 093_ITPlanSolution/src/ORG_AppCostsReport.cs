/*
 * Lists an organization's ICT objects, including their descendants, with current and planned costs
 * for a single year in a chosen currency. OnGetData loads the objects with the configured columns
 * and sums the Current and Commited monetary values for each object. It writes those sums into two
 * appended columns and labels the columns with the currency symbol.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Data;

namespace ITPlanSolution
{
  /*
  * Presentation object handler for Application Costs Report
  */
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_AppCostsReport : ObjectRelationDataSet
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ORG_AppCostsReport()
    {
    }

    /// <summary>
    /// Handler for method OnGetData.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        this.ReadDefinition(anObject);
        string yearStr = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
        // A missing or non-numeric StartPoint falls back to the current year.
        int year = DateTime.Today.Year;
        try
        {
          year = int.Parse(yearStr);
        }
        catch { }

        AlfaRefArray objs = OrgaUnitManager.GetICTObjects(Cntx, anObject.BaseReference);
        // Get the object descendants as well
        objs = ICTObjectManager.GetObjects(Cntx, objs);

        AlfaDataSet dsObj = Cntx.GetDataSet(objs, vx.GetDataSetColumns(), vx.SortProps);
        // The two cost columns are appended last; the column info indices Count - 2 and Count - 1
        // below rely on this.
        dsObj.AddColumn("Current", AlfaValueType.Real, true);
        dsObj.AddColumn("Plan", AlfaValueType.Real, true);

        // Costs
        MonetaryManager aMonetaryManager = new MonetaryManager(Cntx);
        aMonetaryManager.StartYear = year;
        // Start and end year are the same, so only that one year's values are read.
        aMonetaryManager.EndYear = year;
        // Objects
        aMonetaryManager.Objects.Set(objs);
        // Monetary code
        aMonetaryManager.MonetaryCodeIds.Add("Commited");
        aMonetaryManager.MonetaryCodeIds.Add("Current");
        // Default currency
        AlfaReference aCurrRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
        aMonetaryManager.SetDefaultCurrency(aCurrRef);
        Currency aCurr = aMonetaryManager.DefaultCurrency;
        // Read values
        AlfaDataSet dsValues = aMonetaryManager.ReadValues();
        // Values are converted to the default currency before summing, so each object's sums are
        // in one currency.
        aMonetaryManager.ConvertValuesToCurrency(dsValues, aCurr.Reference);
        // Fill
        for (int i = 0; i < dsObj.Count; i++)
        {
          AlfaReference objRef = dsObj[i].Reference;
          double curr = aMonetaryManager.GetObjectSum(dsValues, objRef, year, "Current");
          // The Commited code fills the Plan column.
          double commited = aMonetaryManager.GetObjectSum(dsValues, objRef, year, "Commited");
          dsObj[i].Values[dsObj.Columns.IndexOf("Current")].Set(curr);
          dsObj[i].Values[dsObj.Columns.IndexOf("Plan")].Set(commited);
        }
        dsObj.Sort();
        vx.CreateDataSetInfo(dsObj, null);
        // Columns
        string aColName = SolTr.Translate("Current Costs") + " (" + aCurr.Symbol + ")";
        // If column info for this column already exists after CreateDataSetInfo, it is renamed;
        // otherwise it is created with this name.
        AlfaDataSetColInfo cif = dsObj.Info.GetColInfo(dsObj.Columns.Count - 2);
        if (cif == null)
        {
          dsObj.Info.CreateColInfo(aColName, dsObj.Columns.Count - 2, 10, true);
        }
        else
        {
          cif.ShowName = aColName;
        }
        aColName = SolTr.Translate("Plan Costs") + " (" + aCurr.Symbol + ")";
        cif = dsObj.Info.GetColInfo(dsObj.Columns.Count - 1);
        if (cif == null)
        {
          dsObj.Info.CreateColInfo(aColName, dsObj.Columns.Count - 1, 10, true);
        }
        else
        {
          cif.ShowName = aColName;
        }
        // Show
        anObject.DataSet = dsObj;
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }
  }
}
