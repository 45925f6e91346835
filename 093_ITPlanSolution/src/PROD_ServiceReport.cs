/*
 * Builds a service report for the market products below an organization unit, a product group or a
 * single market product. The context's ReportType sets the depth: "1" lists the services each
 * product provides, "2" adds the applications that provide the same function, and "3" lists the
 * providers of the services' consumed services instead. The class of the base object decides how
 * the products are collected, and each path expands them through "ConsistsOf". BuildProductRow
 * appends rows in nested order, from product to service to application. Applications are filtered
 * by the optional ObjectState from the context.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PROD_ServiceReport : AlfaExecutable
    {
        #region  Constructors

        public PROD_ServiceReport()
            : base()
        {
        }

        #endregion

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                string reportType = Cntx.GetStrValue(anObject.ContextReference, "ReportType");
                // An empty state value later means that applications are not filtered by state.
                string appState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
                // Only the part before the first dot is kept, so a value of "2.1" is treated as
                // "2".
                AlfaStrArray reportArray = new(reportType, '.');
                if (reportArray.Count > 0)
                {
                    reportType = reportArray[0];
                }

                // Any other type leaves all flags false, so only product rows are written and the
                // service and application columns get no header info.
                bool bShowServices = false;
                bool bShowApplications = false;
                bool bConsumedServices = false;
                if (reportType == "1")
                {
                    bShowServices = true;
                }
                if (reportType == "2")
                {
                    bShowServices = true;
                    bShowApplications = true;
                }
                if (reportType == "3")
                {
                    bShowServices = true;
                    bShowApplications = true;
                    bConsumedServices = true;
                }

                AlfaRefArray productRefs = new AlfaRefArray();
                string className = Cntx.GetClassName(anObject.BaseReference);
                // For any other class productRefs stays empty and the report has no rows.
                switch (className)
                {
                    case "OrgaUnit":
                        productRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Products");
                        AlfaDataTree anOrgProductsTree = new AlfaDataTree();
                        // The tree follows "ConsistsOf" from market products, and the references
                        // of all its nodes become the product list.
                        anOrgProductsTree.AddClassEntry("MarketProduct", "ConsistsOf", "");
                        Cntx.GetDataTree(productRefs, anOrgProductsTree);
                        productRefs = anOrgProductsTree.GetAllNodes().GetReferences();
                        break;
                    case "MarketProductGroup":
                        // The groups reached through "ConsistsOf" are read first, and their
                        // "Objects" column supplies the starting products for the tree.
                        productRefs = Cntx.GetAllObjectsRecursive(anObject.BaseReference, "ConsistsOf");
                        productRefs = Cntx.GetDataSet(productRefs, "Objects", "").GetColumnRefArray("Objects");
                        AlfaDataTree aPgProductsTree = new AlfaDataTree();
                        aPgProductsTree.AddClassEntry("MarketProduct", "ConsistsOf", "");
                        Cntx.GetDataTree(productRefs, aPgProductsTree);
                        productRefs = aPgProductsTree.GetAllNodes().GetReferences();
                        break;
                    case "MarketProduct":
                        AlfaDataTree aProductTree = new AlfaDataTree();
                        aProductTree.AddClassEntry("MarketProduct", "ConsistsOf", "");
                        Cntx.GetDataTree(anObject.BaseReference, aProductTree);
                        productRefs = aProductTree.GetAllNodes().GetReferences();
                        break;
                }
                // The order of this data set sets the order of the product blocks in the report.
                AlfaDataSet aDataSet = Cntx.GetDataSet(productRefs, "Name", "Name");

                // Prepare result data set
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Product", AlfaValueType.String, true);
                ds.AddColumn("Services", AlfaValueType.String, true);
                ds.AddColumn("Application", AlfaValueType.String, true);
                ds.Info = new AlfaDataSetInfo();
                // Row numbers are shown only when the view is not embedded in a content area.
                ds.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);
                ds.Info.CreateColInfo(SolTr.Translate("Market Product"), 0, 40);
                // For type "1" the Services column is given the width of both columns and the
                // Application column gets no header info.
                if (reportType == "1") // services only
                {
                    ds.Info.CreateColInfo(SolTr.Translate("Services"), 1, 60);
                }
                if (reportType == "2" || reportType == "3") // with applications
                {
                    ds.Info.CreateColInfo(SolTr.Translate("Services"), 1, 30);
                    ds.Info.CreateColInfo(SolTr.Translate("Application"), 2, 30);
                }
                // Add product rows and optionally further rows
                for (int i = 0; i < aDataSet.Count; i++)
                {
                    // Each call appends to ds, so a product row is directly followed by its
                    // service rows and their application rows.
                    BuildProductRow(ds, aDataSet, i, bShowServices, bShowApplications, bConsumedServices, appState);
                }
                // Clearing the sort columns leaves the rows in insertion order, which is what
                // groups services under products and applications under services.
                ds.SortColumns.Clear();

                (anObject as PageableDataSetBasedPO).DataSet = ds;
            }
            catch (Exception error)
            {
                anObject.ErrorState.Set(error, AppError.Error);
            }
        }

        private void BuildProductRow(AlfaDataSet ds, AlfaDataSet dsSource, int index, bool bShowServices, bool bShowApplications, bool bConsumedServices, string anAppState)
        {
            // The class id limits the provider query below to objects of the Application class.
            int aClassId = Cntx.GetClassId("Application");

            // The product row's reference is used for the service lookup before row is reused for
            // later rows.
            AlfaDataSetRow row = ds.AddEmptyRow(dsSource[index].Reference);
            row[0].Set(dsSource.GetString(index, "Name"));
            if (bShowServices)
            {
                AlfaDataSet anServiceDs = BusinessServiceManager.GetObjectProvidedServices(Cntx, row.Reference);
                AlfaRefArray serviceRefs = anServiceDs.GetRowsReferences();
                // In consumed mode each service row also carries the providers of the services it
                // consumes.
                if (bConsumedServices)
                {
                    anServiceDs = Cntx.GetDataSet(serviceRefs, "Name,Function,ConsumedServices.Provider", "Name");
                }
                else
                {
                    anServiceDs = Cntx.GetDataSet(serviceRefs, "Name,Function", "Name");
                }
                for (int i = 0; i < anServiceDs.Count; i++)
                {
                    row = ds.AddEmptyRow(anServiceDs[i].Reference);
                    row[1].Set(anServiceDs.GetString(i, "Name"));
                    AlfaReference function = anServiceDs.GetReference(i, "Function");
                    if (bShowApplications)
                    {
                        AlfaRefArray anAppRefArr = new AlfaRefArray();
                        AlfaDataSet anAppDs;
                        if (bConsumedServices)
                        {
                            // Type "3" takes the providers of the consumed services instead of
                            // querying for the function.
                            anAppRefArr = anServiceDs.GetRefArray(i, "ConsumedServices.Provider");
                        }
                        else
                        {
                            AlfaSql anAppSql = new AlfaSql("BusinessService", "Provider", "");
                            // This selects business services whose Function contains this
                            // service's function and whose Provider is of the Application class,
                            // with the class id in plain decimal.
                            anAppSql.Where = "(AND Function Contains '" + function + "' Provider TypeOf '" + aClassId.ToString("D") + "')";
                            anAppRefArr = Cntx.GetDataSet(anAppSql).GetColumnRefArray("Provider");
                        }
                        // An application reached through several services is listed only once
                        // under this service.
                        anAppRefArr.RemoveDuplications();
                        anAppDs = Cntx.GetDataSet(anAppRefArr, "Name,Version,ObjectState", "Name,Version");
                        for (int x = 0; x < anAppDs.Count; x++)
                        {
                            string objState = anAppDs.GetString(x, "ObjectState", false);
                            // With an empty state every application is listed; otherwise only
                            // those whose ObjectState equals the context value.
                            if ((anAppState == "") || (objState == anAppState))
                            {
                                row = ds.AddEmptyRow(anAppDs[x].Reference);
                                // The application text is name, version and state joined with
                                // single spaces.
                                row[2].Set(anAppDs.GetString(x, "Name") + " " + anAppDs.GetString(x, "Version") + " " + objState);
                            }
                        }
                    }
                }
            }
        }
    }
}
