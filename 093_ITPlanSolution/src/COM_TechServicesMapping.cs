/*
 * Shows and edits how business service operations map to technical service operations for the base
 * object. OnGetData loads the mapping rows from the component manager and captions four columns.
 * OnGetSelector builds the pick list of technical service operations reachable from the base
 * object, and OnAddInstance maps the picked ones to the business operation of the first selected
 * row. OnBeforeNavigate turns a column of the selected row into a navigation target. One component
 * manager is created on first use and shared by these handlers.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_TechServicesMapping : AlfaExecutable
    {
        /// <summary>
        /// Cached after the first use of ComponentMngr.
        /// </summary>
        private ComponentManager _compMngr = null;

        public COM_TechServicesMapping()
        {
        }

        /// <summary>
        /// Creates the manager through the solution factory on first access and returns the same
        /// one afterwards.
        /// </summary>
        private ComponentManager ComponentMngr
        {
            get
            {
                if (_compMngr == null)
                    _compMngr = SolutionFactory.CreateComponentManager(Cntx);
                return _compMngr;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that a failure leaves no earlier list on screen.
                anObject.DataSet = null;
                AlfaDataSet ds = ComponentMngr.GetServicesMappingDataSet(anObject.BaseReference);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                // Each caption is tied to a column found by name, so the order of columns in the
                // mapping data set does not matter.
                ds.Info.CreateColInfo(SolTr.Translate("Business Service"), ds.Columns.IndexOf("BusinessService"));
                ds.Info.CreateColInfo(SolTr.Translate("Business Function Operation"), ds.Columns.IndexOf("BusinessOperation"));
                ds.Info.CreateColInfo(SolTr.Translate("Technical Service"), ds.Columns.IndexOf("TechService"));
                ds.Info.CreateColInfo(SolTr.Translate("Technical Service Operation"), ds.Columns.IndexOf("TechOperation"));
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Nothing happens unless operations were picked and a mapping row is selected.
                if (anInfo.RefBlock.Count == 0)
                    return;
                AlfaIntArray selIdxs = anObject.DataSet.SelectedIndexes;
                if (selIdxs.Count == 0)
                    return;

                // Builds an OR filter over the picked references, e.g. two picks A and B give "(OR
                // RefStr = 'A' RefStr = 'B' )".
                AlfaSql sql = new AlfaSql("ServiceOperation", "Service");
                sql.Where = "(OR ";
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                    sql.Where += "RefStr = '" + anInfo.RefBlock[i]?.ToString() + "' ";
                sql.Where += ")";
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // Only the first selected row decides which business service and operation the
                // picks are mapped to.
                int idx = selIdxs[0];
                AlfaReference busServRef = anObject.DataSet.GetReference(idx, "BusinessServiceRef");
                // The operation is held as a string column and turned into a reference; the
                // business service column is read as a reference directly.
                AlfaReference busFunOpRef = new AlfaReference(anObject.DataSet.GetString(idx, "OperationRef"));
                ComponentMngr.CreateServiceMapping(anObject.BaseReference, busServRef, busFunOpRef, anInfo.RefBlock);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaIntArray selIdxs = anObject.DataSet.SelectedIndexes;
                if (selIdxs.Count == 0)
                    return;
                int idx = selIdxs[0];
                // Each case reads a different column of the first selected row; unlisted action
                // names leave Reference unchanged. Only the business service case accepts an empty
                // reference, the others throw with a translated message.
                switch(anInfo.Name)
                {
                    case "NavigateToBusinessService":
                        anInfo.Reference = anObject.DataSet.GetReference(idx, "BusinessServiceRef");
                        break;
                    case "NavigateToBusinessOperation":
                        anInfo.Reference = new AlfaReference(anObject.DataSet.GetString(idx, "OperationRef"));
                        if (anInfo.Reference.IsEmpty)
                            throw new AlfaSolutionException(SolTr.Translate("The business function operation has not been defined."));
                        break;
                    case "NavigateToService":
                        anInfo.Reference = new AlfaReference(anObject.DataSet.GetString(idx, "TechServiceRef"));
                        if (anInfo.Reference.IsEmpty)
                            throw new AlfaSolutionException(SolTr.Translate("The technical service has not been defined."));
                        break;
                    case "NavigateToServiceOperation":
                        anInfo.Reference = new AlfaReference(anObject.DataSet.GetString(idx, "TechOperationRef"));
                        if (anInfo.Reference.IsEmpty)
                            throw new AlfaSolutionException(SolTr.Translate("The technical service operation has not been defined."));
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddServiceOperations")
                {
                    AlfaReference targetRef = anObject.BaseReference;
                    // For a LocalComponent, its Owner becomes the target, so the search covers
                    // everything the owner holds.
                    if (Cntx.GetClassName(targetRef) == "LocalComponent")
                        targetRef = Cntx.GetRefValue(targetRef, "Owner");
                    // First source: operations of services owned by Components that the target's
                    // LocalComponents point to.
                    AlfaSql query = new AlfaSql("ServiceOperation", "Service.Name,ServiceOperation.Name", "Service.Name,ServiceOperation.Name");
                    query.Join = 
                        @"InnerJoin Service ON ServiceOperation.Service = Service.RefStr
InnerJoin Component ON Service.Owner = Component.RefStr
InnerJoin LocalComponent ON LocalComponent.Component = Component.RefStr";
                    query.Where = "LocalComponent.Owner Contains '" + targetRef + "'";
                    AlfaDataSet ds = Cntx.GetDataSet(query);

                    // Second source: operations of services owned directly by the target's
                    // LocalComponents.
                    query = new AlfaSql("ServiceOperation", "Service.Name,ServiceOperation.Name", "Service.Name,ServiceOperation.Name");
                    query.Join =
                        @"InnerJoin Service ON ServiceOperation.Service = Service.RefStr
InnerJoin LocalComponent ON Service.Owner = LocalComponent.RefStr";
                    query.Where = "LocalComponent.Owner Contains '" + targetRef + "'";
                    AlfaDataSet ds2 = Cntx.GetDataSet(query);

                    // An empty first result is replaced; otherwise the second result is appended
                    // through AddDataSet, with no duplicate check here.
                    if (ds.Count == 0)
                        ds = ds2;
                    else
                        ds.AddDataSet(ds2, false);

                    AlfaReference platformRef = Cntx.GetRefValue(targetRef, "Platform");
                    if(!platformRef.IsEmpty)
                    {
                        // Collects everything reachable from the platform through ConsistsOf,
                        // minus the platform itself.
                        AlfaRefArray refs = Cntx.GetAllObjectsRecursive(platformRef, "ConsistsOf");
                        refs.Remove(platformRef);
                        if(refs.Count > 0)
                        {
                            query = new AlfaSql("ServiceOperation", "Service.Name,ServiceOperation.Name", "Service.Name,ServiceOperation.Name");
                            query.Join =
                                @"InnerJoin Service ON ServiceOperation.Service = Service.RefStr
InnerJoin Component ON Service.Owner = Component.RefStr
InnerJoin PlatformElement ON PlatformElement.Component = Component.RefStr";
                            // Third source: operations of services whose Components sit in
                            // PlatformElements owned by any of those objects.
                            query.Where = "PlatformElement.Owner ContainsOR '" + refs.ToCommaString() + "'";
                            ds2 = Cntx.GetDataSet(query);

                            if (ds.Count == 0)
                                ds = ds2;
                            else
                            {
                                // Rows already present by reference are skipped, so an operation
                                // found by an earlier query is not listed twice.
                                for(int i = 0; i < ds2.Count; i++)
                                {
                                    AlfaReference r = ds2[i].Reference;
                                    if(ds.Rows.IndexOf(r) == -1)
                                        ds.Rows.Add(ds2[i]);
                                }
                            }
                        }
                    }
                    // Blanks a service name equal to the one on the row above. For example, rows
                    // (Orders, Get), (Orders, Put), (Billing, Pay) show Orders only once. A
                    // service whose rows are not next to each other after merging is named again.
                    string lastName = "";
                    for(int i = 0; i < ds.Count; i++)
                    {
                        string serviceName = ds.GetString(i, "Service.Name");
                        if (lastName == serviceName)
                            ds.PutValue(i, "Service.Name", "");
                        else
                            lastName = serviceName;
                    }
                    ds.SortColumns.Clear();
                    ds.Info = new AlfaDataSetInfo();
                    // Two equal-width columns, service and operation, both with 50 as the width
                    // argument.
                    ds.Info.CreateColInfo(SolTr.Translate("Technical Service"), 0, 50);
                    ds.Info.CreateColInfo(SolTr.Translate("Technical Service Operation"), 1, 50);
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Technical Service Operation");
                    anInfo.SelectorInfo.MultiSelect = true;
                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
