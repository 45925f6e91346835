using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using Tr = ITPlanSolution.SolTr;

namespace ITPlanSolution
{
  /// <summary>
  /// Charts each provided service's average quality against the highest quality of matching
  /// services from its supporting processes and products.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class APP_ServiceQualityBarChart : AlfaExecutable
  {
    public APP_ServiceQualityBarChart()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationBusinessGraphics anObject)
    {
      try
      {
        AlfaReference rService = Cntx.GetRefValue(anObject.ContextReference,
          "BusinessService");

        // Allow the box diagram to show a single business service' 
        // evaluations in the diagram grid.ph grid
        if (!rService.IsEmpty)
        {
          // When the context names a business service, only that service is charted, with one bar
          // pair per evaluation type.
          CreateOneBusinessServiceChart(anObject, rService);
          return;
        }
        AlfaReference r = anObject.BaseReference;

        // Get the provided services.
        AlfaDataSet dsServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, r);
        if (dsServices.Count == 0)
          return;
        dsServices.GetColumnRefArray("Function");

        EvaluationManager evalMan = new EvaluationManager(Cntx);
        AlfaDataSet dsAvEvals = evalMan.GetAvaliableEvaluationTypes("BusinessService");
        if (dsAvEvals == null)
          return;
        AlfaRefArray arAv = dsAvEvals.GetRowsReferences();
        AlfaDataSet dsEvals = evalMan.CreateObjectsIndicatorDataSet(dsServices, arAv, false);
        if (dsEvals == null || dsEvals.Count == 0)
          return;

        // Get the evaluated providers (supporting businesses)
        AlfaSql sq = new AlfaSql("BusinessSupport", "XObject,YObject");
        sq.Where = "Object Contains '" + r + "'";
        AlfaDataSet dsSupp = Cntx.GetDataSet(sq);
        AlfaRefArray ar = dsSupp.GetColumnRefArray("XObject");
        // Install pro.12278 29.03.07
        ar.RemoveIfClass(Cntx.GetClassId("BusinessProcess"), false);

        ar.Adjoin(Cntx.GetRefArrayValue(r, "Processes"));
        ar.Adjoin(Cntx.GetRefArrayValue(r, "Products"));
        // Install pro.12278 29.03.07
        AlfaRefArray sup2 = dsSupp.GetColumnRefArray("YObject");
        // Market products are dropped from YObject before it joins the supporting objects.
        sup2.RemoveIfClass(Cntx.GetClassId("MarketProduct"), false);
        // Install end
        ar.Adjoin(sup2);
        ar.RemoveDuplications();

        // Without supporting objects, nothing is drawn, not even the provided quality.
        if (ar.Count == 0)
          return;

        AlfaDataSet dsSups = Cntx.GetDataSet(ar, "Name", "Name");

        // Find the business services that provide the functions for the
        // The processes and products that support the current object.
        sq = new AlfaSql("BusinessService", "Name,Function");
        // CONTAINSOR matches services whose provider is any of the supporting objects.
        sq.Where = "Provider CONTAINSOR '" + ar.ToCommaString() + "'";
        AlfaDataSet dsProvidedServices = Cntx.GetDataSet(sq);

        // Get the average indicators: olny one item per service
        AlfaDataSet dsSupIndicators = evalMan.CreateObjectsIndicatorDataSet(dsProvidedServices, arAv, false);

        // Futher it is better to build up all functions dataset and evaluate all of
        // them to the max level of the graph, The present implementation assumes
        // one service per supporting entity. It may not be true, thus it is the future
        // optimization.

        AlfaStrArray star = new AlfaStrArray();
        star.Add(Tr.Translate("Provided Quality"));
        star.Add(Tr.Translate("Requested Quality (max)"));

        EasyBarChart eb = new EasyBarChart(AlfaCore.Tr.TranslateMM(anObject.Control.View.ViewDef.Caption), star);

        // Create the items for the bar chart.
        for (int i = 0; i < dsEvals.Count; i++)
        {
          // Row i of dsEvals is read against row i of dsServices, so both are assumed to keep the
          // same row order.
          string name = dsServices.GetString(i, "Name");
          EasyBarChartItem item = eb.CreateItem(name);
          double val = GetAverageEvaluation(dsEvals, i);
          item.SetValue(0, val);

          AlfaReference rFunc = dsServices.GetReference(i, "Function");
          double maxSupp = 0.0;

          if (dsSupIndicators != null)
          {
            for (int k = 0; k < dsSupIndicators.Count; k++)
            {
              // Row k of dsSupIndicators is matched to row k of dsProvidedServices in the same
              // way.
              if (dsProvidedServices.GetReference(k, "Function").Equals(rFunc))
              {
                // The requested quality is the best average among supporting services with the
                // same function, or 0 when there is none.
                maxSupp = Math.Max(GetAverageEvaluation(dsSupIndicators, k), maxSupp);
              }
            }
          }
          item.SetValue(1, maxSupp);
        }

        AlfaBarchartGraphics g = eb.CreateGraphicObject();
        g.Horizontal = true;
        g.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
        g.XAxisName = Tr.Translate("Quality");

        anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)g;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Averages every second value from index 2 onward. Undefined values count as 0 but still count
    /// toward the total. For example, 4 and undefined give 2.
    /// </summary>
    double GetAverageEvaluation(AlfaDataSet ds, int iRow)
    {
      double r = 0.0;
      AlfaDataSetRow row = ds[iRow];
      int yes = 0;
      for (int j = 2; j < row.Values.Count; j += 2)
      {
        ++yes;
        AlfaValue val = row[j];
        if (val.Defined())
          r += ((AlfaRealValue)val).Datum;
      }
      if (yes != 0)
        r /= yes;
      return r;
    }

    private void CreateOneBusinessServiceChart(AlfaPresentationBusinessGraphics anObject, AlfaReference aServRef)
    {
      AlfaReference r = anObject.BaseReference;

      AlfaDataSet dsService = Cntx.GetDataSet(aServRef, "Name,Function", "");
      if (dsService.Count == 0)
        return;
      AlfaReference rF = dsService.GetReference(0, "Function");

      EvaluationManager evalMan = new EvaluationManager(Cntx);
      AlfaDataSet dsAvEvals = evalMan.GetAvaliableEvaluationTypes("BusinessService");
      if (dsAvEvals == null)
        return;
      AlfaRefArray arAv = dsAvEvals.GetRowsReferences();
      AlfaDataSet dsEvals = evalMan.CreateObjectsIndicatorDataSet(dsService, arAv, false);
      if (dsEvals == null || dsEvals.Count == 0)
        return;

      // Get the evaluated providers (supporting businesses)
      AlfaSql sq = new AlfaSql("BusinessSupport", "XObject,YObject");
      sq.Where = "Object Contains '" + r + "'";
      AlfaDataSet dsSupp = Cntx.GetDataSet(sq);
      AlfaRefArray ar = dsSupp.GetColumnRefArray("XObject");
      ar.Adjoin(Cntx.GetRefArrayValue(r, "Processes"));
      ar.Adjoin(Cntx.GetRefArrayValue(r, "Products"));
      // Install pro.12278 29.03.07
      AlfaRefArray sup2 = dsSupp.GetColumnRefArray("YObject");
      sup2.RemoveIfClass(Cntx.GetClassId("MarketProduct"), false);
      // Install end
      ar.Adjoin(sup2);

      ar.RemoveDuplications();
      Cntx.GetDataSet(ar, "Name", "Name");
      if (ar.Count == 0)
        ar.Add(AlfaReference.Empty);

      // Find the business services that provide the functions for the
      // The processes and products that support the current object.
      sq = new AlfaSql("BusinessService", "Name,Function");
      sq.Where = "Provider CONTAINSOR '" + ar.ToCommaString() + "'";
      AlfaDataSet dsProvidedServices = Cntx.GetDataSet(sq);

      // Remove services with the different functions - see the presintation option BusinessServiceUniqueness
      for (int i = dsProvidedServices.Count - 1; i >= 0; i--)
      {
        // Only supporting services with the same function as the charted service are kept.
        if (!dsProvidedServices.GetReference(i, "Function").Equals(rF))
        {
          dsProvidedServices.Rows.RemoveAt(i);
        }
      }

      // Get the average indicators: olny one item per service
      AlfaDataSet dsSupIndicators = evalMan.CreateObjectsIndicatorDataSet(dsProvidedServices, arAv, false);

      // Futher it is better to build up all functions dataset and evaluate all of
      // them to the max level of the graph, The present implementation assumes
      // one service per supporting entity. It may not be true, thus it is the future
      // optimization.
      AlfaStrArray star = new AlfaStrArray();
      star.Add(Tr.Translate("Provided Quality"));
      star.Add(Tr.Translate("Requested Quality (max)"));

      EasyBarChart eb = new EasyBarChart(dsService.GetString(0, "Name") + " " +
        Tr.Translate("Business Service Quality"), star);

      AlfaDataSetColInfoArray esvc = dsEvals.Info.GetEndColumns();
      // Evaluation captions start at end column 1, and each one matches a data column 2, 4, and so
      // on.
      int iEsvc = 1;
      // Create the items for the bar chart.
      for (int i = 2; i < dsEvals.Columns.Count; i += 2)
      {
        string name = esvc[iEsvc].ShowName;
        EasyBarChartItem item = eb.CreateItem(name);

        AlfaRealValue val = (AlfaRealValue)dsEvals[0][i];
        if (val.Defined())
          item.SetValue(0, val.Datum);
        else
          item.SetValue(0, 0.0);

        double maxSupp = 0.0;
        // Futher it is better to build up all functions dataset and evaluate all of
        // them to the max level of the graph, The present implementation assumes
        // one service per supporting entity. It may not be true, thus it is the future
        // optimization.
        if (dsSupIndicators != null)
        {
          for (int k = 0; k < dsSupIndicators.Count; k++)
          {
            // The same column index i is used in both data sets, so both must keep the same column
            // layout.
            val = (AlfaRealValue)dsSupIndicators[k][i];
            if (val.Defined())
              maxSupp = Math.Max(val.Datum, maxSupp);
          }
        }
        item.SetValue(1, maxSupp);
        ++iEsvc;
      }

      AlfaBarchartGraphics g = eb.CreateGraphicObject();
      g.Horizontal = true;
      g.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
      g.XAxisName = Tr.Translate("Quality");

      anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)g;
    }
  }
}
