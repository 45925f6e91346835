using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  /// <summary>
  /// Reports each provided service's evaluations as a tree. Under each service are the matching
  /// services of its supporting processes and products, each shown with its own evaluations.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class APP_ServiceQualityReport : AlfaExecutable
  {
    public APP_ServiceQualityReport()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        AlfaReference r = anObject.BaseReference;

        // Get the provided services.
        AlfaDataSet dsServicesBase = BusinessServiceManager.GetObjectProvidedServices(Cntx, r);
        if (dsServicesBase.Count == 0)
          return;
        AlfaRefArray ar = dsServicesBase.GetColumnRefArray("Function");

        EvaluationManager evalMan = new EvaluationManager(Cntx);
        AlfaDataSet dsAvEvals = evalMan.GetAvaliableEvaluationTypes("BusinessService");
        if (dsAvEvals == null)
          return;
        AlfaRefArray arAv = dsAvEvals.GetRowsReferences();
        AlfaDataSet dsEvalResult = evalMan.CreateObjectsIndicatorDataSet(dsServicesBase, arAv, false);
        if (dsEvalResult == null || dsEvalResult.Count == 0)
          return;

        // Get the evaluated providers (supporting businesses)
        AlfaSql sq = new AlfaSql("BusinessSupport", "XObject,YObject");
        sq.Where = "Object Contains '" + r + "'";
        AlfaDataSet dsSupp = Cntx.GetDataSet(sq);
        AlfaRefArray ar4 = dsSupp.GetColumnRefArray("XObject");
        // Install pro.12278 29.03.07
        ar4.RemoveIfClass(Cntx.GetClassId("BusinessProcess"), false);
        ar4.Adjoin(Cntx.GetRefArrayValue(r, "Processes"));
        ar4.Adjoin(Cntx.GetRefArrayValue(r, "Products"));
        // Install pro.12278 29.03.07
        AlfaRefArray sup2 = dsSupp.GetColumnRefArray("YObject");
        sup2.RemoveIfClass(Cntx.GetClassId("MarketProduct"), false);
        // Install end       
        ar4.Adjoin(sup2);
        ar4.RemoveDuplications();
        // Supporting objects are gathered the same way as in the quality bar chart.
        AlfaDataSet dsProviders = Cntx.GetDataSet(ar4, "Name,", "Name");

        // Index for copying the references
        Hashtable dsRefByFunction = new Hashtable();    // FuctionRef  -> BusinessService Rows Array
        int iBSource = 0;
        int iNameSource = 0;
        for (int i = 0; i < dsProviders.Count; i++)
        {
          // Find the providers's (objects) business services
          AlfaDataSet dsProvServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, dsProviders[i].Reference);
          dsProvServices.AddColumn("ProviderName", AlfaValueType.String, false);
          dsProvServices.SetColumnValue("ProviderName", dsProviders.GetString(i, "Name"));

          iBSource = dsProvServices.GetColIndex("Provider");
          iNameSource = dsProvServices.GetColIndex("ProviderName");
          // Index into functions
          for (int j = 0; j < dsProvServices.Count; j++)
          {
            AlfaReference rF = dsProvServices.GetReference(j, "Function");
            // Only services whose function the application also provides are indexed. Each
            // function maps to all rows that supply it.
            if (ar.Contains(rF))
            {
              AlfaDataSetRowArray ara = (AlfaDataSetRowArray)dsRefByFunction[rF];
              if (ara == null)
              {
                ara = new AlfaDataSetRowArray();
                dsRefByFunction[rF] = ara;
              }
              ara.Add(dsProvServices[j]);
            }
          }
        }

        // Find all services per functions and create the new structure of the dataset
        // With the reference 2nd level
        for (int i = 0; i < dsEvalResult.Count; i++)
        {
          string sev = dsServicesBase.GetString(i, "Name");
          // Row i of the result matches row i of dsServicesBase, and the Object cell takes the
          // service name.
          dsEvalResult.SetValue(i, "Object", sev);

          AlfaReference rF = dsServicesBase.GetReference(i, "Function");
          AlfaDataSetRowArray ara = (AlfaDataSetRowArray)dsRefByFunction[rF];

          if (ara != null)
          {
            for (int j = 0; j < ara.Count; j++)
            {
              // Because we cannot remove the Reference column the data sorted by the Reference will
              // return with no result. We have to create a new dataset so that there is no other column
              // with the name reference.

              AlfaDataSet ds1 = Cntx.CreateDataSet("Name", "");
              // A data set with only Name is used, so the evaluation is not hidden by an extra
              // reference column.
              ds1.AddEmptyRow(ara[j].Reference);
              ds1 = evalMan.CreateObjectsIndicatorDataSet(ds1, arAv, false);

              if (ds1 != null && ds1.Count > 0)
              {
                AlfaReference rBS = ara[j].GetReference(iBSource);
                // The child row points to the supporting provider, not to the service itself.
                ds1[0].Reference = rBS;

                string sPp = Cntx.GetClassCaption(rBS);
                sPp = Tr.TranslateMM(sPp) + " - " + ara[j].GetString(iNameSource, true);
                ds1.SetValue(0, "Object", sPp);

                dsEvalResult[i].AddRow(ds1[0]);
              }
            }
          }
        }

        // Format for the three level view (without decorative image and columns)
        dsEvalResult.IsTree = true;
        // The first column is renamed for the tree view and row numbers are hidden.
        dsEvalResult.Info.Columns[0].Columns[0].ShowName = "Service";
        dsEvalResult.Info.ShowRowNumbers = false;
          
        ((PageableDataSetBasedPO)anObject).DataSet = dsEvalResult;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
