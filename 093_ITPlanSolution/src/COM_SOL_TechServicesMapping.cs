/*
 * Builds and edits the mapping between a component's business services, their operations and
 * technical service operations. GetServicesMappingDataSet merges two kinds of technical mapping
 * with the business services into one flat grid, which OnGetData shows and OnBeforeNavigate reads
 * through its hidden reference columns. OnGetSelector gathers the technical operations the user
 * can pick. OnAddInstance takes those picks together with the selected grid row and passes them to
 * CreateServiceMapping, which adds only the mappings that do not already exist. All queries are
 * filtered by the component reference that the page is based on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_SOL_TechServicesMapping : AlfaExecutable
    {
        /// <summary>
        /// Created lazily on first access through ComponentMngr and then reused for the life of the
        /// handler.
        /// </summary>
        private ComponentManager _compMngr;
        private ComponentManager ComponentMngr
        {
            get
            {
                if (_compMngr == null)
                {
                    _compMngr = SolutionFactory.CreateComponentManager(Cntx);
                }
                return _compMngr;
            }
        }

        public COM_SOL_TechServicesMapping()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The old data set is cleared first, so if building the new one throws, the page
                // is left with no data rather than stale rows.
                anObject.DataSet=null;
                AlfaDataSet ds = GetServicesMappingDataSet(anObject.BaseReference);
                
                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;

                // Only these four text columns get column infos and so appear in the grid. The
                // reference columns stay hidden but can still be read by the navigation and add
                // handlers.
                ds.Info.CreateColInfo(SolTr.Translate("Business Service"), ds.Columns.IndexOf("BusinessService"));
                ds.Info.CreateColInfo(SolTr.Translate("Business Function Operation"), ds.Columns.IndexOf("BusinessOperation"));
                ds.Info.CreateColInfo(SolTr.Translate("Technical Service"), ds.Columns.IndexOf("TechService"));
                ds.Info.CreateColInfo(SolTr.Translate("Technical Service Operation"), ds.Columns.IndexOf("TechOperation"));

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Nothing is done unless operations were picked in the selector and a grid row is
                // selected.
                if (anInfo.RefBlock.Count == 0)
                {
                    return;
                }
                AlfaIntArray selIndexes = anObject.DataSet.SelectedIndexes;
                if (selIndexes.Count == 0)
                {
                    return;
                }

                // Produces a Where such as "(OR RefStr = 'a' RefStr = 'b' )", one RefStr term per
                // picked reference, all inside a single OR group.
                AlfaSql selSql = new AlfaSql("SolutionServiceOperation", "Service");
                selSql.Where = "(OR ";
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    selSql.Where += "RefStr = '" + anInfo.RefBlock[i]?.ToString() + "' ";
                }
                selSql.Where += ")";
                Cntx.GetDataSet(selSql);

                // Only the first selected row counts. A business-service header row has an empty
                // OperationRef, which gives a service-level mapping; an operation row gives an
                // operation-level mapping.
                int index = selIndexes[0];
              
                
                AlfaReference bsRef = anObject.DataSet.GetReference(index, "BusinessServiceRef");
                // OperationRef is a string column, so it is turned back into a reference here.
                AlfaReference operRef = new AlfaReference(anObject.DataSet.GetString(index, "OperationRef")); ;            

                CreateServiceMapping(anObject.BaseReference, bsRef, operRef, anInfo.RefBlock);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Sets the navigation target from the hidden reference columns of the first selected row.
        /// If no row is selected, anInfo.Reference is left as it was.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaIntArray selIndexes = anObject.DataSet.SelectedIndexes;
                if (selIndexes.Count == 0)
                {
                    return;
                }
                int index = selIndexes[0];
               
                switch (anInfo.Name)
                {                    
                    case "NavigateToBusinessService":
                        // No empty check is made here, because every grid row gets
                        // BusinessServiceRef filled in.
                        anInfo.Reference = anObject.DataSet.GetReference(index, "BusinessServiceRef");
                        break;
                    case "NavigateToBusinessOperation":
                        anInfo.Reference = new AlfaReference(anObject.DataSet.GetString(index, "OperationRef"));
                        // Header rows and service-level mapping rows have no OperationRef. The
                        // exception is caught below and shown through ErrorState.
                        if (anInfo.Reference.IsEmpty)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The business function operation has not been defined."));
                        }
                        break;
                    
                    case "NavigateToService":
                        // Business-service and operation rows have no technical columns, so
                        // navigating from them ends in this error.
                        anInfo.Reference = new AlfaReference(anObject.DataSet.GetString(index, "TechServiceRef"));
                        if (anInfo.Reference.IsEmpty)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The technical service has not been defined."));
                        }
                        break;
                    case "NavigateToServiceOperation":
                        anInfo.Reference = new AlfaReference(anObject.DataSet.GetString(index, "TechOperationRef"));
                        if (anInfo.Reference.IsEmpty)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The technical service operation has not been defined."));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds a multi-select list of technical service operations from up to four queries. It
        /// covers solution services of linked solution components, plain services of linked
        /// components, solution services owned directly by local components, and plain services
        /// hosted on the platform's elements.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddServiceOperations")
                {
                    AlfaReference comRef = anObject.BaseReference;
                    // A local component is replaced by its owner, so all the queries below filter
                    // on the owning component.
                    if (Cntx.GetClassName(comRef) == "SolutionLocalComponent")
                    {
                        comRef = Cntx.GetRefValue(comRef, "Owner");
                    }
                    AlfaSql selSql = null;
                  
                        // Solution service operations whose service belongs to a solution
                        // component that a local component of comRef links to.
                        selSql = new AlfaSql("SolutionServiceOperation", "SolutionService.Name,SolutionServiceOperation.Name", "SolutionService.Name,SolutionServiceOperation.Name");
                        selSql.Join = "InnerJoin SolutionService ON SolutionServiceOperation.Service = SolutionService.RefStr\r\n" +
                            "InnerJoin SolutionComponent ON SolutionService.Owner = SolutionComponent.RefStr\r\n" +
                            "InnerJoin SolutionLocalComponent ON SolutionLocalComponent.Component = SolutionComponent.RefStr";
                        selSql.Where = "SolutionLocalComponent.Owner Contains '" + comRef?.ToString() + "'";
                   

                    AlfaDataSet selSet = Cntx.GetDataSet(selSql);

                    // The same path for plain Service and Component classes. Its columns are
                    // renamed below so that it can be appended to the solution-class result.
                    selSql = new AlfaSql("ServiceOperation", "Service.Name,ServiceOperation.Name", "Service.Name,ServiceOperation.Name");
                    selSql.Join = "InnerJoin Service ON ServiceOperation.Service = Service.RefStr\r\n" +
                        "InnerJoin Component ON Service.Owner = Component.RefStr\r\n" +
                        "InnerJoin SolutionLocalComponent ON SolutionLocalComponent.Component = Component.RefStr";
                    selSql.Where = "SolutionLocalComponent.Owner Contains '" + comRef?.ToString() + "'";

                    AlfaDataSet add = Cntx.GetDataSet(selSql);

                    add.RenameColumn("Service.Name", "SolutionService.Name");
                    add.RenameColumn("ServiceOperation.Name", "SolutionServiceOperation.Name");
                    // An empty first result is swapped out instead of appended to, so the next
                    // result gives the column layout.
                    if (selSet.Count == 0)
                    {
                        selSet = add;
                    }
                    else
                    {
                        selSet.AddDataSet(add, false);
                    }
                    // Solution services whose owner is a local component of comRef itself, joined
                    // without going through a component class.
                    selSql = new AlfaSql("SolutionServiceOperation", "SolutionService.Name,SolutionServiceOperation.Name", "SolutionService.Name,SolutionServiceOperation.Name");
                    selSql.Join = "InnerJoin SolutionService ON SolutionServiceOperation.Service = SolutionService.RefStr\r\n" +
                        "InnerJoin SolutionLocalComponent ON SolutionService.Owner = SolutionLocalComponent.RefStr";
                    selSql.Where = "SolutionLocalComponent.Owner Contains '" + comRef?.ToString() + "'";
                    AlfaDataSet add1 = Cntx.GetDataSet(selSql);
                    if (selSet.Count == 0)
                    {
                        selSet = add1;
                    }
                    else
                    {
                        selSet.AddDataSet(add1, false);
                    }
                    //Adding New technical services from Hosting platform (without mapping)
                    AlfaReference platformRef = Cntx.GetRefValue(comRef, "Platform");
                    if (!platformRef.IsEmpty)
                    {
                        // Every element reached through ConsistsOf from the platform, minus the
                        // platform itself. If only the platform is left, this step is skipped.
                        AlfaRefArray hostServersRefs = Cntx.GetAllObjectsRecursive(platformRef, "ConsistsOf");
                        hostServersRefs.Remove(platformRef);
                        if (hostServersRefs.Count > 0)
                        {
                            selSql = new AlfaSql("ServiceOperation", "Service.Name,ServiceOperation.Name", "Service.Name,ServiceOperation.Name");
                            selSql.Join = "InnerJoin Service ON ServiceOperation.Service = Service.RefStr\r\n" +
                                "InnerJoin Component ON Service.Owner = Component.RefStr\r\n" +
                                "InnerJoin PlatformElement ON PlatformElement.Component = Component.RefStr";
                            // ContainsOR matches an owner against any reference in the
                            // comma-separated list.
                            selSql.Where = "PlatformElement.Owner ContainsOR '" + hostServersRefs.ToCommaString() + "'";

                            AlfaDataSet hostServersDS = Cntx.GetDataSet(selSql);

                            hostServersDS.RenameColumn("Service.Name", "SolutionService.Name");
                            hostServersDS.RenameColumn("ServiceOperation.Name", "SolutionServiceOperation.Name");
                            if (selSet.Count == 0)
                            {
                                selSet = hostServersDS;
                            }
                            else
                            {
                                // Host operations are added only when their row reference is not
                                // already present, so an operation found by an earlier query is
                                // not listed twice.
                                for (int i = 0; i < hostServersDS.Count; i++)
                                {
                                    AlfaReference hostServerOperRef = hostServersDS[i].Reference;
                                    if (selSet.Rows.IndexOf(hostServerOperRef) == -1)
                                        selSet.Rows.Add(hostServersDS[i]);
                                }
                            }
                        }
                    }
                    // The service name is blanked in each row that follows a row with the same
                    // name, so it shows once per run. For example, A/op1, A/op2, B/op3 becomes A,
                    // blank, B. This depends on the current row order, since only neighbouring
                    // rows are compared.
                    string lastServiceName = "";
                    for (int i = 0; i < selSet.Count; i++)
                    {
                        string serviceName = selSet.GetString(i, "SolutionService.Name");
                        if (lastServiceName == serviceName)
                        {
                            selSet.PutValue(i, "SolutionService.Name", "");                           
                        }
                        else
                        {
                            lastServiceName = serviceName;
                        }
                    }
                    selSet.SortColumns.Clear();
                    selSet.Info = new AlfaDataSetInfo();
                    // Column 0 is the service name and column 1 is the operation name. All the
                    // renames above give every query these two columns.
                    selSet.Info.CreateColInfo(SolTr.Translate("Technical Service"), 0, 50);
                    selSet.Info.CreateColInfo(SolTr.Translate("Technical Service Operation"), 1, 50);

                    anInfo.SelectorInfo.Caption= SolTr.Translate("Select Technical Service Operation");
                    anInfo.SelectorInfo.MultiSelect = true;
                    anInfo.SelectorInfo.DataSet = selSet;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns a flat grid. For each distinct business service there is a header row, then its
        /// service-level mappings, then each operation followed by that operation's mappings. Row
        /// references are the business service, mapping or operation, in that order.
        /// </summary>
        public AlfaDataSet GetServicesMappingDataSet(AlfaReference aComRef)
        {
            AlfaSql selSql = new AlfaSql("ServiceMapping", "ServiceMapping.BusinessService,ServiceMapping.BusinessOperation,Service.Name,Service.RefStr,ServiceOperation.Name,ServiceOperation.RefStr", "Service.Name,ServiceOperation.Name");
            selSql.Join = "InnerJoin Service ON ServiceMapping.TechnicalService = Service.RefStr\r\n" +
                "InnerJoin ServiceOperation ON ServiceMapping.TechnicalOperation = ServiceOperation.RefStr";
            // First the mappings whose technical side is a plain Service and ServiceOperation.
            selSql.Where = "ServiceMapping.Object Contains '" + aComRef?.ToString() + "'";

            AlfaDataSet mappedDS = Cntx.GetDataSet(selSql);

            selSql = new AlfaSql("ServiceMapping", "ServiceMapping.BusinessService,ServiceMapping.BusinessOperation,SolutionService.Name,SolutionService.RefStr,SolutionServiceOperation.Name,SolutionServiceOperation.RefStr", "SolutionService.Name,SolutionServiceOperation.Name");
            selSql.Join = "InnerJoin SolutionService ON ServiceMapping.TechnicalService = SolutionService.RefStr\r\n" +
                "InnerJoin SolutionServiceOperation ON ServiceMapping.TechnicalOperation = SolutionServiceOperation.RefStr";
            selSql.Where = "ServiceMapping.Object Contains '" + aComRef?.ToString() + "'";

            AlfaDataSet mappedDS1 = Cntx.GetDataSet(selSql);
            // The mappings to solution service classes are renamed to the plain-class column
            // names, so the loops below read both through one set of names.
            mappedDS1.RenameColumn("SolutionService.Name", "Service.Name");
            mappedDS1.RenameColumn("SolutionService.RefStr", "Service.RefStr");
            mappedDS1.RenameColumn("SolutionServiceOperation.Name", "ServiceOperation.Name");
            mappedDS1.RenameColumn("SolutionServiceOperation.RefStr", "ServiceOperation.RefStr");
           
            if (mappedDS.Count == 0)
            {
                mappedDS = mappedDS1;
            }
            else
            {
                mappedDS.AddDataSet(mappedDS1, true);
            }

            selSql = new AlfaSql("SolutionBusinessService", "SolutionBusinessService.Name,SolutionBusinessService.Caption,Operation.Name,Operation.RefStr", "SolutionBusinessService.Name,Operation.Name");
            // Left joins keep business services that have no operations. Such a service gives one
            // row with an empty Operation.RefStr, and later that row adds no operation line.
            selSql.Join = "LeftJoin BusinessFunction ON SolutionBusinessService.Function = BusinessFunction.RefStr\r\n" +
                "LeftJoin Operation ON (AND SolutionBusinessService.Operations = Operation.RefStr Operation.BusinessFunction = BusinessFunction.RefStr)";
            selSql.Where = "SolutionBusinessService.Object Contains '" + aComRef?.ToString() + "'";
            AlfaDataSet allBS = Cntx.GetDataSet(selSql);



            // The displayed business service name is replaced using the caption column before the
            // rename.
            BusinessServiceManager.ReplaceNameWithCaption(Cntx, allBS, "SolutionBusinessService.Name", "SolutionBusinessService.Caption");

            allBS.RenameColumn("SolutionBusinessService.Name", "BusinessService.Name");

            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("BusinessServiceRef", AlfaValueType.Reference, false);
            ds.AddColumn("BusinessService", AlfaValueType.String, false);
            ds.AddColumn("BusinessOperation", AlfaValueType.String, false);
            ds.AddColumn("OperationRef", AlfaValueType.String, false);
            ds.AddColumn("TechService", AlfaValueType.String, false);
            ds.AddColumn("TechServiceRef", AlfaValueType.String, false);
            ds.AddColumn("TechOperation", AlfaValueType.String, false);
            ds.AddColumn("TechOperationRef", AlfaValueType.String, false);

            // After duplicates are removed, each business service is handled once, even though
            // allBS has one row per operation.
            AlfaRefArray busServRefs = allBS.GetRowsReferences();
            busServRefs.RemoveDuplications();
            for (int i = 0; i < busServRefs.Count; i++)
            {
                int ind = allBS.Rows.IndexOf(busServRefs[i]);

                string busServ = allBS.GetString(ind, "BusinessService.Name");

                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Reference = busServRefs[i];
                ds.PutValue(ds.Count - 1, "BusinessServiceRef", busServRefs[i]);
                ds.PutValue(ds.Count - 1, "BusinessService", busServ);
                // Service-level mappings are those for this business service that have no business
                // operation. Each gets a row that holds only the technical columns and
                // BusinessServiceRef.
                for(int jj = 0; jj < mappedDS.Count; jj++)
                {
                    AlfaReference busRef = mappedDS.GetReference(jj, "ServiceMapping.BusinessService");
                    AlfaReference busOpRef = mappedDS.GetReference(jj, "ServiceMapping.BusinessOperation");
                    string TechnServiceRef = mappedDS.GetString(jj, "Service.RefStr");
                    string TechnServiceOpRef = mappedDS.GetString(jj, "ServiceOperation.RefStr");
                    if (busRef.Equals(busServRefs[i]) && busOpRef.IsEmpty)
                    {
                        ds.AddEmptyRow().Reference = mappedDS[jj].Reference;
                        ds.PutValue(ds.Count - 1, "BusinessServiceRef", busServRefs[i]);
                        string technServ = mappedDS.GetString(jj, "Service.Name");
                        ds.PutValue(ds.Count - 1, "TechService", technServ);
                        ds.PutValue(ds.Count - 1, "TechServiceRef", TechnServiceRef);
                        string technServOp = mappedDS.GetString(jj, "ServiceOperation.Name");
                        ds.PutValue(ds.Count - 1, "TechOperation", technServOp);
                        ds.PutValue(ds.Count - 1, "TechOperationRef", TechnServiceOpRef);
                    }
                }
                // The loop goes from the service's first row and stops at the first row with
                // another reference, so it relies on one service's rows being adjacent in allBS.
                for (int j = ind; j < allBS.Count; j++)
                {
                    if (!allBS[j].Reference.Equals(busServRefs[i]))
                    {
                        break;
                    }
                    string busOper = allBS.GetString(j, "Operation.Name");
                    string busOperRef = allBS.GetString(j, "Operation.RefStr");
                    if (busOperRef != "")
                    {
                        row = ds.AddEmptyRow();
                        row.Reference = new AlfaReference(busOperRef);
                        ds.PutValue(ds.Count - 1, "BusinessServiceRef", busServRefs[i]);
                        ds.PutValue(ds.Count - 1, "BusinessOperation", busOper);
                        ds.PutValue(ds.Count - 1, "OperationRef", busOperRef);
                        // Operation-level mappings are matched by operation reference alone,
                        // compared as strings, and are listed under the operation with
                        // OperationRef filled in. For example, service S with operations O1 and
                        // O2, plus mappings M1 (S, no operation) and M2 (S, O1), gives the rows S,
                        // M1, O1, M2, O2.
                        for(int ii =0;ii < mappedDS.Count;ii++)
                        {
                            AlfaReference busRef = mappedDS.GetReference(ii, "ServiceMapping.BusinessService");
                            AlfaReference busOpRef = mappedDS.GetReference(ii, "ServiceMapping.BusinessOperation");
                            string TechnServiceRef = mappedDS.GetString(ii, "Service.RefStr");
                            string TechnServiceOpRef = mappedDS.GetString(ii, "ServiceOperation.RefStr");
                            if(busOperRef==busOpRef.ToString())
                            {
                                ds.AddEmptyRow().Reference = mappedDS[ii].Reference;
                                ds.PutValue(ds.Count - 1, "BusinessServiceRef", busServRefs[i]);
                                ds.PutValue(ds.Count - 1, "OperationRef", busOperRef);
                                string technServ = mappedDS.GetString(ii, "Service.Name");
                                ds.PutValue(ds.Count - 1, "TechService", technServ);
                                ds.PutValue(ds.Count - 1, "TechServiceRef", TechnServiceRef);
                                string technServOp = mappedDS.GetString(ii, "ServiceOperation.Name");
                                ds.PutValue(ds.Count - 1, "TechOperation", technServOp);
                                ds.PutValue(ds.Count - 1, "TechOperationRef", TechnServiceOpRef);
                            }
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Adds a ServiceMapping for each picked technical operation that the component lacks, with
        /// the given business service and operation. An empty busOperRef makes the mapping
        /// service-level.
        /// </summary>
        public void CreateServiceMapping(AlfaReference compRef, AlfaReference busServRef, AlfaReference busOperRef, AlfaRefArray techOperations)
        {
            // The transaction lock is keyed by component, so two mapping creations for the same
            // component are serialized.
            Cntx.SetTrLock("CreateServiceMapping_" + compRef?.ToString());
            int solServiceOpId = Cntx.GetClassId("ServiceOperation");
            // The picks are split by class. Those of class ServiceOperation are read from that
            // class, and all the rest are read as SolutionServiceOperation. Both queries load the
            // Service column, which becomes the mapping's TechnicalService.
            AlfaRefArray busOpersRefs = techOperations.GetArrayIfClass(solServiceOpId, true);
            AlfaDataSet opersDS = null;
            if (busOpersRefs.Count > 0)
            {
                AlfaSelectSql selSql = new AlfaSelectSql("ServiceOperation", busOpersRefs, "Service");
                opersDS = Cntx.GetDataSet(selSql);
            }
            AlfaRefArray techLocOpersRefs = techOperations.Difference(busOpersRefs);
            if (techLocOpersRefs.Count > 0)
            {
                AlfaSelectSql selSql = new AlfaSelectSql("SolutionServiceOperation", techLocOpersRefs, "Service");
                AlfaDataSet add = Cntx.GetDataSet(selSql);
                if (opersDS == null || opersDS.Count == 0)
                {
                    opersDS = add;
                }
                else
                {
                    opersDS.AddDataSet(add, false);
                }
            }
            // If neither query returns a row, nothing is created.
            if (opersDS == null || opersDS.Count == 0)
            {
                return;
            }
            AlfaSql selectSql = new AlfaSql("ServiceMapping", "BusinessService,BusinessOperation,TechnicalService,TechnicalOperation", "");
            selectSql.Where = "Object Contains '" + compRef?.ToString() + "'";
            // Existing mappings are loaded once, before the loop.
            AlfaDataSet smDs = Cntx.GetDataSet(selectSql);
            for (int i = 0; i < opersDS.Count; i++)
            {
                AlfaReference TechService = opersDS.GetReference(i, "Service");
                AlfaReference opRef = opersDS[i].Reference;
                bool Exist = false;
                for (int j = 0; j < smDs.Count; j++)
                {
                    AlfaReference busServ1 = smDs.GetReference(j, "BusinessService");
                    AlfaReference busOp1 = smDs.GetReference(j, "BusinessOperation");
                    AlfaReference techServ1 = smDs.GetReference(j, "TechnicalService");
                    AlfaReference techOp1 = smDs.GetReference(j, "TechnicalOperation");
                    // A mapping counts as existing only when all four references match, so the
                    // same technical operation can still be mapped under another business service
                    // or operation.
                    if (busServ1.Equals(busServRef) && busOp1.Equals(busOperRef) &&
                        techServ1.Equals(TechService) && techOp1.Equals(opRef))
                    {
                        Exist = true;
                        break;
                    }
                }
                if (!Exist)
                {
                    AlfaInstance mapping = Cntx.CreateInstance("ServiceMapping");
                    mapping.PutValue("Object", compRef);
                    mapping.PutValue("BusinessService", busServRef);
                    mapping.PutValue("BusinessOperation", busOperRef);
                    mapping.PutValue("TechnicalService", TechService);
                    mapping.PutValue("TechnicalOperation", opRef);
                }
            }
        }
    }
}
