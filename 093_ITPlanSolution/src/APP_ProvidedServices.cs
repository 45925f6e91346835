/*
 * Builds and edits a list of the business services tied to an object. OnGetData starts from the
 * base handler's rows and adds the services in the object's "RoutedServices" relation, each
 * labelled with its provider's name and version. OnAddInstance routes a newly exposed service to
 * the object. OnDetachInstance either drops the routing relation or deletes a service the object
 * provides. OnGetSelector offers the services of the object's local components for reuse. The
 * handlers that catch errors store them on the presentation object instead of rethrowing them.
 */
using System;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;
using Tr = ITPlanSolution.SolTr;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class APP_ProvidedServices : BSVC_ServicesDataSet
  {
    //////////////////////////////////////////////////
    //             Class implementation             //
    //////////////////////////////////////////////////

    public APP_ProvidedServices(): base()
    {
      bAllowClipboard = false;
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The ds must be null before the call to avoid duplication
        ((PageableDataSetBasedPO)anObject).DataSet = null;

        // The base handler may leave a dataset on anObject; the routed rows built below are
        // appended to it, or become the dataset if none was set.
        base.OnGetData(anObject);

        // Now add the Business Services created by this object
        AlfaRefArray ar = Cntx.GetRefArrayValue(anObject.BaseReference, "RoutedServices");
        // With no routed services, the base handler's result stands unchanged.
        if (ar.Count == 0) return;

        AlfaClass serviceClass = Cntx.FindClassByName("BusinessService");
        AlfaStrArray st = new AlfaStrArray("Name,Function,Object,Provider,CostCoverage", ',');

        // The BusinessService class's public properties are appended to the fixed column list, so
        // extra properties also appear for routed rows.
        AlfaStrArray stProps = serviceClass.PublicPropertyNames;
        if (stProps.Count != 0)
          st.Adjoin(stProps);

        AlfaDataSet ds = Cntx.GetDataSet(ar, st.ToCommaString(), "Name");
        // The CostCoverage column is cleared for the routed rows.
        ds.ClearColums("CostCoverage");

        ar = ds.GetColumnRefArray("Provider");
        // Duplicate providers are removed so each provider object is read only once; dsObjects is
        // then searched by provider reference in the loop below.
        ar.RemoveDuplications();
        AlfaDataSet dsObjects = Cntx.GetDataSet(ar, "Name,Version", "Name,Version");

        ds.AddColumn("ObjectName", AlfaValueType.String, true);
        for (int i = 0; i < ds.Count; i++)
        {
          // Routed rows get black text on a lemon chiffon background, which sets them apart from
          // the base handler's rows.
          ds[i].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LemonChiffon);
          AlfaReference rProv = ds.GetReference(i, "Provider");
          int indObj = dsObjects.Rows.IndexOf(rProv);

          // A provider missing from dsObjects leaves ObjectName empty; otherwise Name and Version
          // are joined with a space, so "CRM" and "2.1" give "CRM 2.1".
          if (indObj != -1)
            ds.SetValue(i, "ObjectName", dsObjects.GetCombinedString(indObj, "Name,Version", " ", true));
        }

        ds.SortColumns.Clear();
        // Sorting by provider label first and service name second groups the routed services under
        // their provider.
        ds.SortColumns.Set("ObjectName,Name", ',');
        ds.Sort();

        // Without a view definition that has a class name, a default layout is built with service,
        // provider and cost coverage columns at widths 50, 30 and 20; otherwise the view
        // definition formats the dataset.
        if (vx == null || vx.ClassName == "")
        {
          ds.Info = new AlfaDataSetInfo();
          if (vx != null) ds.Info.FixedColCount = vx.NumberOfFixedColumns;
          ds.Info.CreateColInfo(Tr.Translate("Business Service"), ds.Columns.IndexOf("Name"), 50);
          ds.Info.CreateColInfo(Tr.Translate("Provider"), ds.Columns.IndexOf("ObjectName"), 30);
          ds.Info.CreateColInfo(Tr.Translate("Cost Coverage"), ds.Columns.IndexOf("CostCoverage"), 20);
        }
        else
          vx.CreateDataSetInfo(ds, null);

        if (anObject.DataSet == null)
          anObject.DataSet = ds;
        else
          anObject.DataSet.AddDataSet(ds, false);
      }
      catch (Exception ex)
      {
        // A failure is shown in the caption bar rather than propagated, so the presentation still
        // opens.
        anObject.CaptionBarException = ex;
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // An alias should be created for the exposed business services
        switch (anInfo.Name)
        {
          // ExposeService routes the chosen service to this object; every other action falls back
          // to the base behaviour.
          case "ExposeService":
            BusinessServiceManager.RouteService(Cntx, anObject.BaseReference, anInfo.Reference);
            break;
          default:
            base.OnAddInstance(anObject, anInfo);
            break;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaReference o = anInfo.Reference;
        // A service found in RoutedServices only loses its routing relation. Any other service is
        // deleted through BusinessServiceManager as a component service of this object.
        if (Cntx.GetRefArrayValue(anObject.BaseReference, "RoutedServices").Contains(o))
        {
          Cntx.RemoveRelation(anObject.BaseReference, "RoutedServices", anInfo.Reference);
        }
        else
        {
          BusinessServiceManager.DeleteComponentBusinessService(Cntx, anObject.BaseReference, anInfo.Reference);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        switch (anInfo.Name)
        {
          case "ReuseService":
            AlfaReference r1 = anObject.BaseReference;
            AlfaRefArray ar1 = ApplicationManager.GetLocalComponents(Cntx, r1);
            // arExisting holds the functions this object already provides, for the uniqueness
            // check below.
            AlfaRefArray arExisting = BusinessServiceManager.GetObjectProvidedServices(Cntx, r1).GetColumnRefArray("Function");

            AlfaDataSet dsResult = Cntx.CreateDataSet();
            dsResult.AddColumn("Service", AlfaValueType.String, true);
            dsResult.AddColumn("Provider", AlfaValueType.String, true);

            for (int i = 0; i < ar1.Count; i++)
            {
              AlfaDataSet ds1 = BusinessServiceManager.GetObjectServices(Cntx, ar1[i]);
              for (int j = 0; j < ds1.Count; j++)
              {
                AlfaReference rP = ds1.GetReference(j, "Provider");
                // Services provided by the object itself are not offered for reuse.
                if (rP.Equals(r1)) continue;

                AlfaReference rF = ds1.GetReference(j, "Function");
                // When BusinessServiceUniqueness is on, a service whose function the object
                // already provides is left out; when it is off, every remaining component service
                // is listed.
                if (!(SolutionOptionsManager.GetOptions(Cntx).BusinessServiceUniqueness && arExisting.Contains(rF)))
                {
                  dsResult.AddEmptyRow();
                  // The row carries the service's own reference, so picking a row selects that
                  // business service.
                  dsResult[dsResult.Count - 1].Reference = ds1[j].Reference;
                  dsResult.PutValue(dsResult.Count - 1, "Service", ds1.GetString(j, "Name"));
                  dsResult.PutValue(dsResult.Count - 1, "Provider", Cntx.ModelSource.GetRefImage(rP));
                }
              }
            }

            // Add the info for the selector control to show correctly the columns.
            dsResult.Info = new AlfaDataSetInfo();
            dsResult.Info.CreateColInfo(Tr.Translate("Business Service"), dsResult.GetColIndex("Service"), 50);
            dsResult.Info.CreateColInfo(Tr.Translate("Provider"), dsResult.GetColIndex("Provider"), 50);

            anInfo.SelectorInfo.DataSet = dsResult;
            anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
            anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
            break;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
