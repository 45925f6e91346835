/*
 * Supplies the grid, actions and pickers for the business services routed to the base object.
 * OnGetData builds one row per service in the base object's RoutedServices relation, labels each
 * row with its provider's name and version, and merges the rows into whatever the base handler
 * produced. OnGetSelector builds two pick lists: services of local components that can be reused,
 * and services of other project applications that can be exposed. OnAddInstance routes an exposed
 * pick, and OnDetachInstance either unroutes a service or deletes it. OnDuplicateInstance stamps
 * new copies with the Project reference that OnGetData last stored in prjRef, so duplication
 * depends on OnGetData having run first.
 */
using Syncfusion.XlsIO;
using System.Data;

using System.Drawing;
using System.Drawing.Text;
using System;
using Syncfusion.XlsIO.Implementation;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Search;
using Lucene.Net.Index;
using ObdaLix;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class APP_SOL_ProvidedServices : BSVC_ServicesDataSet
{
    /// <summary>
    /// Holds the base object's Project. It is captured on each OnGetData call and read later by
    /// OnDuplicateInstance, and it stays Empty until OnGetData has read it.
    /// </summary>
    private AlfaReference prjRef = AlfaReference.Empty;

    public APP_SOL_ProvidedServices()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            ((PageableDataSetBasedPO)anObject).DataSet = null;

            base.OnGetData(anObject);

            // This is read before the empty check, so prjRef is refreshed even when no services
            // are routed.
            prjRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
            AlfaRefArray aServices = Cntx.GetRefArrayValue(anObject.BaseReference, "RoutedServices");
            if (aServices.Count == 0)
            {
                // With no routed services, the grid keeps only what the base handler produced.
                return;
            }

            // Gives one row per routed service, sorted by Name. The Provider column holds
            // references that are resolved below.
            AlfaDataSet sDs = Cntx.GetDataSet(aServices, "Name,Function,Object,Provider,CostCoverage", "Name");
            // CostCoverage stays as a column, because a header is created for it further down.
            sDs.ClearColums("CostCoverage");
            // The provider references become the lookup list. Duplicates are removed so that a
            // provider serving several routed services is fetched only once.
            aServices = sDs.GetColumnRefArray("Provider");
            aServices.RemoveDuplications();
            AlfaDataSet aObjects = Cntx.GetDataSet(aServices, "Name,Version", "Name,Version");
            // ObjectName is filled per row below with the provider's label, and it is the first
            // sort key.
            sDs.AddColumn("ObjectName", AlfaValueType.String, true);

            for (int i = 0; i < sDs.Count; i++)
            {
                // Routed rows are painted LemonChiffon, the same colour as the legend rectangle
                // created below.
                sDs[i].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.LemonChiffon);

                AlfaReference objRef = sDs.GetReference(i, "Provider");
                // Finds the provider row by reference. When the provider is not found (-1),
                // ObjectName stays unset for that service. Example: a provider named CRM with
                // version 2.0 gives the label "CRM 2.0", joined by a single space.
                int objIndex = aObjects.Rows.IndexOf(objRef);
                if (objIndex != -1)
                {
                    sDs.SetValue(i, "ObjectName", aObjects.GetCombinedString(objIndex, "Name,Version", " ", true));
                }
            }

            sDs.SortColumns.Clear();
            // Rows end up grouped by provider label, and alphabetical by service name within each
            // provider.
            sDs.SortColumns.Set("ObjectName,Name", ',');
            sDs.Sort();

            sDs.Info = new AlfaDataSetInfo();
            // Widths of 50, 30 and 20 split the grid between service name, provider and cost
            // coverage.
            sDs.Info.CreateColInfo(SolTr.Translate("Business Service"), sDs.Columns.IndexOf("Name"), 50);
            sDs.Info.CreateColInfo(SolTr.Translate("Provider"), sDs.Columns.IndexOf("ObjectName"), 30);
            sDs.Info.CreateColInfo(SolTr.Translate("Cost Coverage"), sDs.Columns.IndexOf("CostCoverage"), 20);

            anObject.CreateLegend(110)
                .CreateGroup()
                .CreateRectangle(SolTr.Translate("Routed Business Services"), Color.LemonChiffon, Color.DarkGray)
                .RectangleSize = new Size(30, 18);

            // If the base handler produced rows of its own, the routed services are appended after
            // them; otherwise they become the whole data set.
            if (((PageableDataSetBasedPO)anObject).DataSet == null)
            {
                ((PageableDataSetBasedPO)anObject).DataSet = sDs;
            }
            else
            {
                ((PageableDataSetBasedPO)anObject).DataSet.AddDataSet(sDs);
            }
        }
        catch (Exception e)
        {
            // Failures are recorded on the presentation object's ErrorState rather than thrown.
            // Every handler in this class does the same.
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // The ExposeService pick comes from the selector built in OnGetSelector. The chosen
            // service reference is routed to the base object.
            if (anInfo.Name == "ExposeService")
            {
                BusinessServiceManager.RouteService(Cntx, anObject.BaseReference, anInfo.Reference);
            }
            else
            {
                base.OnAddInstance(anObject, anInfo);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject,
            AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
        try
        {
            // Both branches duplicate through the base handler. Only CreateNew also sets Project
            // on the new instance, using the prjRef from the last OnGetData.
            if (anInfo.Name == "CreateNew")
            {
                base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                anInfo.Instance.PutValue("Project", prjRef);
            }
            else
            {
                base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            AlfaReference aServiceRef = anInfo.Reference;
            AlfaRefArray aRsArray = Cntx.GetRefArrayValue(anObject.BaseReference, "RoutedServices");
            // A service in RoutedServices only loses its relation to the base object. A service
            // not in that list is handed to DeleteComponentBusinessService instead.
            if (aRsArray.Contains(aServiceRef))
            {
                Cntx.RemoveRelation(anObject.BaseReference, "RoutedServices", anInfo.Reference);
            }
            else
            {
                BusinessServiceManager.DeleteComponentBusinessService(Cntx, anObject.BaseReference, anInfo.Reference);
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            switch (anInfo.Name)
            {
                // Lists services offered by the application's local components so that one can be
                // reused here.
                case "ReuseService":
                    {
                        AlfaReference appRef = anObject.BaseReference;
                        AlfaRefArray aAppArray = ApplicationManager.GetLocalComponents(Cntx, appRef);
                        // These are the services the application already provides. Their Function
                        // references feed the uniqueness filter below.
                        AlfaDataSet sDs = BusinessServiceManager.GetObjectProvidedServices(Cntx, appRef);
                        AlfaRefArray sFunc = sDs.GetColumnRefArray("Function");

                        AlfaDataSet aDs = Cntx.CreateDataSet();
                        aDs.AddColumn("Service", AlfaValueType.String, true);
                        aDs.AddColumn("Provider", AlfaValueType.String, true);

                        for (int i = 0; i < aAppArray.Count; i++)
                        {
                            AlfaDataSet bSet = BusinessServiceManager.GetObjectServices(Cntx, aAppArray[i]);
                            for (int j = 0; j < bSet.Count; j++)
                            {
                                AlfaReference objRef = bSet.GetReference(j, "Provider");
                                // Services provided by the application itself are not offered for
                                // reuse.
                                if (objRef.Equals(appRef))
                                {
                                    continue;
                                }

                                AlfaReference funcRef = bSet.GetReference(j, "Function");
                                // When the BusinessServiceUniqueness option is on, a component
                                // service is skipped if its Function is already covered by one of
                                // the application's own services.
                                if (SolutionOptionsManager.GetOptions(Cntx).BusinessServiceUniqueness)
                                {
                                    if (sFunc.Contains(funcRef))
                                    {
                                        continue;
                                    }
                                }

                                aDs.AddEmptyRow();
                                // The row carries the service's own reference, so picking it
                                // returns that service. The Provider column shows the provider's
                                // display image.
                                aDs[aDs.Count - 1].Reference = bSet[j].Reference;
                                aDs.PutValue(aDs.Count - 1, "Service", bSet.GetString(j, "Name"));
                                aDs.PutValue(aDs.Count - 1, "Provider", Cntx.ModelSource.GetRefImage(objRef));
                            }
                        }

                        aDs.Info = new AlfaDataSetInfo();
                        aDs.Info.CreateColInfo(SolTr.Translate("Business Service"), aDs.GetColIndex("Service"), 50);
                        aDs.Info.CreateColInfo(SolTr.Translate("Provider"), aDs.GetColIndex("Provider"), 50);
                        anInfo.SelectorInfo.DataSet = aDs;
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        anInfo.SelectorInfo.SelectableClasses.Add("SolutionBusinessService");
                    }
                    break;

                // Lists services provided by the project's other as-is and to-be applications that
                // are not yet routed here.
                case "ExposeService":
                    {
                        // This local prjRef shadows the field, which is left unchanged.
                        AlfaReference prjRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
                        AlfaRefArray asIsRef = ArchitecturePlanManager.GetAsIsApplications(Cntx, prjRef);
                        AlfaRefArray toBeRef = ArchitecturePlanManager.GetToBeApplications(Cntx, prjRef);

                        AlfaRefArray aRefs = new AlfaRefArray(asIsRef);
                        aRefs.Adjoin(toBeRef);
                        // The base object is taken out of the list so that it is not offered its
                        // own services.
                        aRefs.Remove(anObject.BaseReference);
                        AlfaDataSet aDs = Cntx.GetDataSet(aRefs, "Name,Version", "Name,Version");
                        AlfaRefArray versionedRoutes = Cntx.GetRefArrayValue(anObject.BaseReference, "RoutedServices");

                        AlfaDataSet rsDs = null;
                        for (int i = 0; i < aDs.Count; i++)
                        {
                            string appPrefix = aDs.GetCombinedString(i, "Name,Version", " ", true);
                            AlfaDataSet sDs = BusinessServiceManager.GetObjectProvidedServices(Cntx, aDs[i].Reference);
                            // Rows are removed from the end toward the start, so each RemoveAt
                            // leaves the indexes still to be visited unchanged.
                            for (int j = sDs.Count - 1; j >= 0; j--)
                            {
                                if (versionedRoutes.Contains(sDs[j].Reference))
                                {
                                    sDs.Rows.RemoveAt(j);
                                }
                            }

                            if (sDs.Count == 0)
                            {
                                continue;
                            }

                            // Every column except Name is dropped. The loop again walks backwards,
                            // so removals do not shift columns not yet checked.
                            for (int j = sDs.Columns.Count - 1; j >= 0; j--)
                            {
                                if (sDs.Columns[j] == "Name")
                                {
                                    continue;
                                }

                                sDs.RemoveColumn(sDs.Columns[j]);
                            }

                            sDs.InsertColumn(0, "Application", AlfaValueType.String, false);
                            // The application label is written only into the first row of each
                            // application's block, so the Provider column shows it once per group.
                            // Example: an application with three unrouted services yields three
                            // rows, with the label only on the first.
                            sDs.PutValue(0, "Application", appPrefix);

                            if (rsDs == null)
                            {
                                rsDs = sDs;
                            }
                            else
                            {
                                rsDs.AddDataSet(sDs);
                            }
                        }

                        // Reaching this point with nothing collected means no other project
                        // application has an unrouted service. The exception ends up on ErrorState
                        // through the catch below.
                        if (rsDs == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("An application with business services to expose has not been found."));
                        }

                        // No sort is requested, so the per-application blocks keep the order in
                        // which they were collected.
                        rsDs.SortColumns.Clear();
                        rsDs.Info = new AlfaDataSetInfo();
                        rsDs.Info.CreateColInfo(SolTr.Translate("Provider"), rsDs.Columns.IndexOf("Application"), 50);
                        rsDs.Info.CreateColInfo(SolTr.Translate("Business Service"), rsDs.Columns.IndexOf("Name"), 50);
                        anInfo.SelectorInfo.DataSet = rsDs;
                        anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                        // Both BusinessService and SolutionBusinessService rows can be picked.
                        anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
                        anInfo.SelectorInfo.SelectableClasses.Add("SolutionBusinessService");
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }
}
}
