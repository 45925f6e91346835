/*
 * Builds and fills a matrix map whose X axis holds business processes and domains and whose Y axis
 * holds organisation units and market products, with business support instances in the cells.
 * GetStatesDataSet merges the cell rows from up to four sources: business appraisals, strategic
 * support, tactical support tied to the base plan, and operating support. The create and copy
 * methods make or copy a support instance, relate it to the cell's X and Y references and give it
 * a start and end date. The static factories make a temporary ITMasterPlanMap instance and fill
 * its four axis properties, XObjects1, XObjects2, YObjects1 and YObjects2, from the chosen
 * objects. They then call Read, so the states the map loads match those axes.
 * CreateTmpMapFromObjects picks the way it gathers axis objects from the class name of the
 * selected objects.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    //----------------------------------------------------------------------
    // Topology:
    // BusinessProcesses x OrgaUnits
    //----------------------------------------------------------------------
    public class ITMasterMap : ITMap
    {
        /// <summary>
        /// Plan this map works against. It stays Empty when the context-only constructor is used,
        /// and GetStatesDataSet then leaves out tactical support.
        /// </summary>
        protected AlfaReference basePlanRef = AlfaReference.Empty;

        /// <summary>
        /// Binds only the context. basePlanRef stays Empty and isBluePrint is not read from any
        /// plan.
        /// </summary>
        public ITMasterMap(IAlfaContext aCntx) : base(aCntx)
		{
            // Both constructors set this, so the default cell class of either kind of map is
            // TacticalBusinessSupport.
            elementClass = "TacticalBusinessSupport";
		}

		/// <summary>
		/// Binds the map to a stored map instance and to the plan whose tactical support it shows.
		/// </summary>
		public ITMasterMap (IAlfaContext aCntx, AlfaReference aMapRef, AlfaReference aPlanRef) : base(aCntx, aMapRef)
        {
            // Must be assigned before the IsBluePrint lookup below, because that lookup reads
            // basePlanRef and would otherwise query an Empty reference.
            this.basePlanRef = aPlanRef;
            elementClass = "TacticalBusinessSupport";
            // The blueprint flag comes from the plan object, not from the map instance.
            isBluePrint = cntx.GetBoolValue(basePlanRef, "IsBluePrint");
        }

        /// <summary>
        /// Read-only access to the plan passed to the three-argument constructor.
        /// </summary>
        public AlfaReference BasePlanRef
        {
            get
            {
                return basePlanRef;
            }
        }

        //----------------------------------------------------------------------
        public override AlfaDataSet GetStatesDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
        {
            // The visible axes are worked out from every reference in the X and Y trees, not from
            // the arrays passed in.
            AlfaRefArray xa = xTree.GetAllReferences();
            AlfaRefArray ya = yTree.GetAllReferences();

            // References the user has hidden on either axis are removed before any query, so no
            // rows are fetched for them.
            xa = xa.Difference(hiddenXRefs);
            ya = ya.Difference(hiddenYRefs);

            // An active map filter hides more references. The same HiddenRefs set is taken off
            // both axes because it can hold objects of either axis class.
            if (mapFilter != null)
            {
                xa = xa.Difference(mapFilter.HiddenRefs);
                ya = ya.Difference(mapFilter.HiddenRefs);
            }

            // ret stays null until a source returns rows. If all four sources are off or empty,
            // the method returns null rather than an empty data set.
            AlfaDataSet ret = null;

            // Sources are merged in a fixed order: appraisal, strategic, tactical, operating. The
            // first non-empty set becomes ret and each later one is appended with AddDataSet. For
            // example, with no appraisal rows, three strategic rows and two tactical rows, ret is
            // the strategic set with the two tactical rows added to it.
            if (bShowBAppraisal && mapDef.BusinessAppraisalDef.IsActive)
            {
                AlfaDataSet dsApp = GetAppraisalDataSet(xa, ya);
                if (!AlfaDataSet.IsNullOrEmpty(dsApp))
                {
                    if (ret == null)
                    {
                        ret = dsApp;
                    }
                    else
                    {
                        ret.AddDataSet(dsApp, false);
                    }
                }
            }

            // Strategic support is only fetched while a strategy is selected, since the query is
            // scoped to strategyRef.
            if (!strategyRef.IsEmpty)
            {
                AlfaDataSet dsStrat = GetStrategicBusinessSupportDataSet(xa, ya, strategyRef);
                if (!AlfaDataSet.IsNullOrEmpty(dsStrat))
                {
                    if (ret == null)
                    {
                        ret = dsStrat;
                    }
                    else
                    {
                        ret.AddDataSet(dsStrat, false);
                    }
                }
            }

            // Tactical support needs both a base plan to scope the query and the show-tactical
            // flag switched on.
            if (!basePlanRef.IsEmpty && bShowTBS)
            {
                AlfaDataSet dsTBS = GetTacticalBusinessSupportDataSet(xa, ya, basePlanRef);
                if (!AlfaDataSet.IsNullOrEmpty(dsTBS))
                {
                    if (ret == null)
                    {
                        ret = dsTBS;
                    }
                    else
                    {
                        ret.AddDataSet(dsTBS, false);
                    }
                }
            }

            // Operating support depends only on its show flag and is scoped by neither plan nor
            // strategy.
            if (bShowOBS)
            {
                AlfaDataSet dsOBS = GetOperatingBusinessSupportDataSet(xa, ya);
                if (!AlfaDataSet.IsNullOrEmpty(dsOBS))
                {
                    if (ret == null)
                    {
                        ret = dsOBS;
                    }
                    else
                    {
                        ret.AddDataSet(dsOBS, false);
                    }
                }
            }

            // May be null, so callers have to allow for the no-rows case.
            return ret;
        }

        //----------------------------------------------------------------------
        public override AlfaInstance CreateNewStateForVirtualObject(AlfaReference aStateRef, int x, int y)
        {
            // create new tactical businness support
            base.CreateNewStateForVirtualObject(aStateRef, x, y);
            // The base call creates the tactical support, and the instance is fetched again by
            // reference so its dates can be set. Start is today and end is five years later, using
            // DateTime.AddYears on the same calendar day.
            AlfaInstance stateInst = cntx.GetInstance(aStateRef);
            DateTime dt = DateTime.Today;
            stateInst.PutValue("StartDate", dt);
            stateInst.PutValue("EndDate", dt.AddYears(5));

            return stateInst;
        }

        //----------------------------------------------------------------------
        public AlfaInstance CreateNewState(AlfaReference anObjRef, int x, int y, string aClassName)
        {
            // Checked for every class, although only the tactical branch reads the map's
            // ITMasterPlan relation.
            if (mapInst == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Cannot find the map object."));
            }

            AlfaInstance stateInst = null;

            // Tactical support goes through the base creation and is then tied to the master plan
            // stored on the map instance, so queries scoped by ITMasterPlan will find it.
            if (aClassName == "TacticalBusinessSupport")
            {
                stateInst = base.CreateNewState(anObjRef, x, y);
                cntx.AddRelation(stateInst.Reference, "ITMasterPlan", cntx.GetRefValue(mapInst, "ITMasterPlan"));
            }
            else
            {
                // Every other class is created by BusinessSupportManager. x and y are indexes into
                // xRefs and yRefs and must lie within them, or the indexer fails before anything
                // is created.
                stateInst = BusinessSupportManager.CreateBusinessSupport(cntx, aClassName, anObjRef, xRefs[x], yRefs[y]);
            }

            // Both branches end with the same default span, from today to five years ahead,
            // overwriting any dates set while the instance was created.
            DateTime dt = DateTime.Today;
            stateInst.PutValue("StartDate", dt);
            stateInst.PutValue("EndDate", dt.AddYears(5));

            return stateInst;
        }

        //----------------------------------------------------------------------
        public AlfaInstance CreateNewStrategicState(AlfaReference anObjRef, int x, int y)
        {
            // A strategic support must be scoped to a strategy. Without one it could not be
            // related to ITStrategy, so creation is refused before any instance exists.
            if (strategyRef.IsEmpty)
            {
                throw new AlfaSolutionException(SolTr.Translate("No strategy has been selected."));
            }

            // CreateInstance can return null when the class cannot be instantiated in this
            // context. The code turns that into a translated error naming the class.
            AlfaInstance inst = cntx.CreateInstance("StrategicBusinessSupport");
            if (inst == null)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("You cannot create an object of the class {0}."), "StrategicBusinessSupport"));
            }

            // Four relations: the supporting object, the cell's X and Y objects chosen by index,
            // and the current strategy. Unlike CreateNewState, no dates are set here.
            cntx.AddRelation(inst.Reference, "Object", anObjRef);
            cntx.AddRelation(inst.Reference, "XObject", xRefs[x]);
            cntx.AddRelation(inst.Reference, "YObject", yRefs[y]);
            cntx.AddRelation(inst.Reference, "ITStrategy", strategyRef);

            return inst;
        }

        //----------------------------------------------------------------------
        public AlfaInstance CreateNewBusinessAppraisal(AlfaInstance anInst, int x, int y)
        {
            // The caller creates the appraisal instance. This only places it in cell (x, y) by
            // relating it to that column's and row's objects, and returns the same instance.
            cntx.AddRelation(anInst.Reference, "XObject", xRefs[x]);
            cntx.AddRelation(anInst.Reference, "YObject", yRefs[y]);

            return anInst;
        }

        //----------------------------------------------------------------------
        public override AlfaInstance CopyState(AlfaReference aStateRef, int x, int y)
        {
            // The source is fetched before the base copy so that its class and its plan or
            // strategy relation can be read afterwards.
            AlfaInstance fromInst = cntx.GetInstance(aStateRef);
            AlfaInstance inst = base.CopyState(aStateRef, x, y);

            // A tactical copy keeps the source's master plan, so it stays in the same plan's
            // queries.
            if (fromInst.Class.Name.Equals("TacticalBusinessSupport"))
            {
                AlfaReference planRef = cntx.GetRefValue(fromInst, "ITMasterPlan");
                cntx.AddRelation(inst.Reference, "ITMasterPlan", planRef);
            }

            // A strategic copy keeps the source's strategy. The two class checks are independent,
            // and any other class gets only the dates copied.
            if (fromInst.Class.Name.Equals("StrategicBusinessSupport"))
            {
                AlfaReference stratRef = cntx.GetRefValue(fromInst, "ITStrategy");
                cntx.AddRelation(inst.Reference, "ITStrategy", stratRef);
            }

            // The copy inherits the source's start and end dates instead of the five-year default
            // used for new states.
            inst.PutValue("StartDate", cntx.GetDateTimeValue(fromInst, "StartDate"));
            inst.PutValue("EndDate", cntx.GetDateTimeValue(fromInst, "EndDate"));

            return inst;
        }

        //----------------------------------------------------------------------
        public static ITMasterMap CreateTmpMap(IAlfaContext aCntx, AlfaReference aPlanRef, AlfaRefArray xRefs, AlfaRefArray yRefs)
        {
            // The map is held by a temporary ITMasterPlanMap instance created through the model
            // source, not by a stored object.
            AlfaClass anClass = aCntx.ModelSource.FindClassByName("ITMasterPlanMap");
            AlfaInstance inst = aCntx.ModelSource.CreateTmpInstance(anClass);
            //ITMasterPlan is 1-1 base, so we should not get objects attached to master plan
            inst.PutValue("ITMasterPlan", aPlanRef);
            // The same X references go into both X slots and the same Y references into both Y
            // slots. The caller's arrays are therefore not split by class here.
            inst.PutValue("XObjects1", xRefs);
            inst.PutValue("XObjects2", xRefs);
            inst.PutValue("YObjects1", yRefs);
            inst.PutValue("YObjects2", yRefs);

            // The constructor reads IsBluePrint from aPlanRef, so the plan must be a valid
            // reference.
            return new ITMasterMap(aCntx, inst.Reference, aPlanRef);
        }

        //----------------------------------------------------------------------
        public static ITMasterMap CreateTmpMapFromObject(IAlfaContext aCntx, AlfaReference aContextRef, AlfaReference aSemRef, bool aShowBaseItemsOnly, string aParam)
        {
            // A single object is wrapped in a one-element array, and its class name picks the
            // branch in CreateTmpMapFromObjects.
            AlfaRefArray semRefs = new AlfaRefArray(aSemRef);
            string semClassName = aCntx.GetClassName(aSemRef);
            return CreateTmpMapFromObjects(aCntx, aContextRef, semRefs, semClassName, aShowBaseItemsOnly, aParam);
        }

        //----------------------------------------------------------------------
        public static ITMasterMap CreateTmpMapFromObjects(IAlfaContext aCntx, AlfaReference aContextRef,
            AlfaRefArray semRefs, string aClassName, bool aShowBaseItemsOnly, string aParam)
        {
            // The master plan comes from the context object's ITMasterPlan value and scopes every
            // tactical query made through this map.
            AlfaReference masterPlanRef = aCntx.GetRefValue(aContextRef, "ITMasterPlan");
            AlfaClass anClass = aCntx.ModelSource.FindClassByName("ITMasterPlanMap");
            AlfaInstance mapInst = aCntx.ModelSource.CreateTmpInstance(anClass);
            mapInst.PutValue("ITMasterPlan", masterPlanRef);
            ITMasterMap map = new ITMasterMap(aCntx, mapInst.Reference, masterPlanRef);
            // Settings are read from the context object first. The appraisal flag is forced off
            // afterwards, so whatever ReadSettings loaded for it is overridden.
            map.ReadSettings(aContextRef, null);
            map.ShowBusinessAppraisal = false;

            // With no selected objects, the map keeps its settings but gets no axis values and
            // Read is not called.
            if (semRefs.Count == 0)
            {
                return map;
            }

            AlfaSql sql = null;
            AlfaDataSet ds = null;

            // These class ids sort axis references. Processes go to XObjects1, domains to
            // XObjects2, organisation units to YObjects1 and market products to YObjects2.
            int appClassId = aCntx.GetClassId("Application");
            int processClassId = aCntx.GetClassId("BusinessProcess");
            int domainClassId = aCntx.GetClassId("Domain");
            int orgClassId = aCntx.GetClassId("OrgaUnit");
            int prodClassId = aCntx.GetClassId("MarketProduct");
            int icoClassId = aCntx.GetClassId("ICTObject");

            // Filled by whichever branch collects axes. The default branch stores them still
            // empty.
            AlfaRefArray xRefs1 = new AlfaRefArray();
            AlfaRefArray xRefs2 = new AlfaRefArray();
            AlfaRefArray yRefs1 = new AlfaRefArray();
            AlfaRefArray yRefs2 = new AlfaRefArray();

            switch (aClassName)
            {
                case "BusinessFunction":
                    // Operating support reached from the selected business functions through their
                    // business services, joining BusinessSupport to BusinessService to
                    // BusinessFunction.
                    sql = new AlfaSql("BusinessSupport", "BusinessSupport.Object,BusinessSupport.XObject,BusinessSupport.YObject,BusinessSupport.StartDate,BusinessSupport.EndDate,BusinessSupport.ObjectState");
                    sql.Join = "InnerJoin BusinessService ON BusinessSupport.BusinessServices = BusinessService.RefStr\r\nInnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr";
                    // CONTAINSOR matches a row whose function is any of the comma-separated
                    // selected references.
                    sql.Where = "BusinessFunction.RefStr CONTAINSOR '" + semRefs.ToCommaString() + "'";
                    ds = aCntx.GetDataSet(sql);
                    // Columns are renamed to the bare names so the tactical and strategic sets
                    // appended below line up with this one, and so the filters and loops can read
                    // XObject, YObject and Object.
                    ds.RenameColumn("BusinessSupport.Object", "Object");
                    ds.RenameColumn("BusinessSupport.XObject", "XObject");
                    ds.RenameColumn("BusinessSupport.YObject", "YObject");
                    ds.RenameColumn("BusinessSupport.StartDate", "StartDate");
                    ds.RenameColumn("BusinessSupport.EndDate", "EndDate");
                    ds.RenameColumn("BusinessSupport.ObjectState", "ObjectState");

                    //We add TacticalBusinessSupport columns whenever InternalPlan option is enabled 
                    //in MainAppraisalChart. MasterPlanRef is checked to ensure it is not null
                    if (!map.MasterPlanRef.IsEmpty && map.ShowTacticalBusinessSupport)
                    {
                        sql = new AlfaSql("TacticalBusinessSupport", "TacticalBusinessSupport.Object,TacticalBusinessSupport.XObject,TacticalBusinessSupport.YObject,TacticalBusinessSupport.StartDate,TacticalBusinessSupport.EndDate,TacticalBusinessSupport.ObjectState");
                        sql.Join = "InnerJoin BusinessService ON TacticalBusinessSupport.BusinessServices = BusinessService.RefStr\r\nInnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr";
                        // Same function join as above, narrowed with AND to tactical support whose
                        // ITMasterPlan is the map's master plan.
                        sql.Where = "(AND BusinessFunction.RefStr CONTAINSOR '" + semRefs.ToCommaString() + "' TacticalBusinessSupport.ITMasterPlan Contains '" + map.MasterPlanRef + "')";
                        AlfaDataSet tmpDS = aCntx.GetDataSet(sql);
                        tmpDS.RenameColumn("TacticalBusinessSupport.Object", "Object");
                        tmpDS.RenameColumn("TacticalBusinessSupport.XObject", "XObject");
                        tmpDS.RenameColumn("TacticalBusinessSupport.YObject", "YObject");
                        tmpDS.RenameColumn("TacticalBusinessSupport.StartDate", "StartDate");
                        tmpDS.RenameColumn("TacticalBusinessSupport.EndDate", "EndDate");
                        tmpDS.RenameColumn("TacticalBusinessSupport.ObjectState", "ObjectState");
                        ds.AddDataSet(tmpDS, false);
                    }

                    //We add StrategicBusinessSupport to the dataset only when a strategy is set.
                    //This ensures there is no error during data instancing when strategy is not set.
                    if (!map.StrategyRef.IsEmpty)
                    {
                        sql = new AlfaSql("StrategicBusinessSupport", "StrategicBusinessSupport.Object,StrategicBusinessSupport.XObject,StrategicBusinessSupport.YObject,StrategicBusinessSupport.StartDate,StrategicBusinessSupport.EndDate,StrategicBusinessSupport.ObjectState");
                        sql.Join = "InnerJoin BusinessService ON StrategicBusinessSupport.BusinessServices = BusinessService.RefStr\r\nInnerJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr";
                        sql.Where = "(AND BusinessFunction.RefStr CONTAINSOR '" + semRefs.ToCommaString() + "' StrategicBusinessSupport.ITStrategy Contains '" + map.StrategyRef + "')";
                        AlfaDataSet tmpDS = aCntx.GetDataSet(sql);
                        tmpDS.RenameColumn("StrategicBusinessSupport.Object", "Object");
                        tmpDS.RenameColumn("StrategicBusinessSupport.XObject", "XObject");
                        tmpDS.RenameColumn("StrategicBusinessSupport.YObject", "YObject");
                        tmpDS.RenameColumn("StrategicBusinessSupport.StartDate", "StartDate");
                        tmpDS.RenameColumn("StrategicBusinessSupport.EndDate", "EndDate");
                        tmpDS.RenameColumn("StrategicBusinessSupport.ObjectState", "ObjectState");
                        ds.AddDataSet(tmpDS, false);
                    }

                    // Axis, retired and date filters are applied before the axes are collected, so
                    // filtered-out rows add no row or column to the map.
                    SetAxisFilter(aCntx, ds, map.XClass, map.YClass);
                    SetShowRetiredBSFilter(aCntx, ds, map.ShowRetiredBS);
                    SetDateFilter(ds, map.startDate, map.endDate);
                    // Collects the supporting objects of the rows left after filtering, for the
                    // base-items-only pruning below.
                    AlfaRefArray semBSRefs = new AlfaRefArray();

                    // Each row is sorted into the axis arrays by class id. A reference of any
                    // other class is ignored for that axis, but its Object is still collected.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference xref = ds.GetReference(i, "XObject");
                        if (xref.ClassId == processClassId)
                        {
                            xRefs1.Adjoin(xref);
                        }
                        if (xref.ClassId == domainClassId)
                        {
                            xRefs2.Adjoin(xref);
                        }
                        AlfaReference yref = ds.GetReference(i, "YObject");
                        if (yref.ClassId == orgClassId)
                        {
                            yRefs1.Adjoin(yref);
                        }
                        if (yref.ClassId == prodClassId)
                        {
                            yRefs2.Adjoin(yref);
                        }
                        semBSRefs.Adjoin(ds.GetReference(i, "Object"));
                    }

                    // Empty references are removed before they are stored on the map instance.
                    xRefs1.RemoveEmpty();
                    xRefs2.RemoveEmpty();
                    yRefs1.RemoveEmpty();
                    yRefs2.RemoveEmpty();

                    // All four axis properties are stored before Read, so the states the map loads
                    // cover exactly the collected rows and columns.
                    mapInst.PutValue("XObjects1", xRefs1);
                    mapInst.PutValue("XObjects2", xRefs2);
                    mapInst.PutValue("YObjects1", yRefs1);
                    mapInst.PutValue("YObjects2", yRefs2);
                    map.Read();

                    // No states means nothing to prune, so the map is returned as read.
                    if (AlfaDataSet.IsNullOrEmpty(map.dsStates))
                    {
                        return map;
                    }

                    // When only base items are wanted, a state is kept only if its Object was
                    // found for the selected functions. Rows are walked from the end so RemoveAt
                    // does not shift rows not yet visited. For example, removing index 3 of five
                    // rows leaves indexes 0 to 2 untouched.
                    if (aShowBaseItemsOnly)
                    {
                        for (int i = map.dsStates.Count - 1; i >= 0; i--)
                        {
                            AlfaReference bsRef = map.dsStates.GetReference(i, "Object");
                            if (!semBSRefs.Contains(bsRef))
                            {
                                map.dsStates.Rows.RemoveAt(i);
                            }
                        }
                    }

                    return map;

                case "OrganizationGroup":
                case "OrgaUnit":
                    // For single organisation units the selected references are used as they are.
                    AlfaRefArray orgRefs = new AlfaRefArray(semRefs);
                    if (aClassName == "OrganizationGroup")
                    {
                        // A group is expanded through ConsistsOf recursively, and the
                        // Organizations of every group found are collected, with duplicates
                        // removed.
                        orgRefs = aCntx.GetAllObjectsRecursive(semRefs, "ConsistsOf");
                        orgRefs = aCntx.GetDataSet(orgRefs, "Organizations", "").GetColumnRefArray("Organizations");
                        orgRefs.RemoveDuplications();
                    }

                    // With no organisation units left, the map is returned without axes or a Read.
                    if (orgRefs.Count == 0)
                    {
                        return map;
                    }
                    // With an empty parameter the organisations themselves form the Y axis. They
                    // go into YObjects1 with the Y class set to Organization, and the X axis is
                    // then derived from the states read.
                    if (aParam == "")
                    {
                        map.YClass = "Organization";
                        mapInst.PutValue("YObjects1", orgRefs);
                        map.Read();
                        // Here the filters run on the map's states after Read, unlike the branches
                        // that filter a query result first.
                        SetAxisFilter(aCntx, map.States, map.XClass, map.YClass);
                        SetShowRetiredBSFilter(aCntx, map.States, map.ShowRetiredBS);
                        if (map.dsStates != null)
                        {
                            // The X objects are taken from the XObject column of the remaining
                            // states, with empties and duplicates removed, then narrowed by the
                            // process or domain class id to match the map's X class.
                            xRefs1 = map.dsStates.GetColumnRefArray("XObject");
                            xRefs1.RemoveEmpty();
                            xRefs1.RemoveDuplications();
                            AlfaClassEntry xce = map.GetXClassEntry();
                            if (map.XClass == "Process")
                            {
                                xRefs1.RemoveIfClass(processClassId, false);
                            }
                            if (map.XClass == "Domain")
                            {
                                xRefs1.RemoveIfClass(domainClassId, false);
                            }
                            // The X header data set is built with the show and sort properties of
                            // the map's X class entry.
                            map.dsXObjects = CommonUtil.GetDataSetEx(aCntx, xRefs1, xce.ShowProps, xce.SortProps);
                        }

                        return map;
                    }
                    else if (aParam == "Owner")
                    {
                        sql = new AlfaSql("ICTObject", "");
                        sql.Where = "Owner ContainsOR '" + orgRefs.ToCommaString() + "'";
                        ds = aCntx.GetDataSet(sql);
                        AlfaRefArray ownerIctRefs = ds.GetRowsReferences();
                        AlfaRefArray ownerAppRefs = new AlfaRefArray();
                        for (int i = 0; i < ownerIctRefs.Count; i++)
                        {
                            sql = new AlfaSql("Application", "");
                            sql.Where = "ICTObject Contains '" + ownerIctRefs[i] + "'";
                            ds = aCntx.GetDataSet(sql);
                            ownerAppRefs.Adjoin(ds.GetRowsReferences());
                        }
                        // Owned ICT objects are passed as ictRefs and their applications as
                        // appRefs. The helper fills and reads the map.
                        CreateTmpMapForICTObjectsAndApplications(aCntx, map, ownerIctRefs, ownerAppRefs, aShowBaseItemsOnly);
                        return map;
                    }

                    // Any other parameter value returns null, so callers must handle a null map
                    // here.
                    return null;

                case "MarketProduct":
                    // The selected products form the Y axis in YObjects2, with Y class Product.
                    // The X axis is derived from the states read, as in the organisation branch.
                    AlfaRefArray prodRefs = new AlfaRefArray(semRefs);

                    map.YClass = "Product";
                    mapInst.PutValue("YObjects2", prodRefs);
                    map.Read();
                    SetAxisFilter(aCntx, map.States, map.XClass, map.YClass);
                    SetShowRetiredBSFilter(aCntx, map.States, map.ShowRetiredBS);
                    if (map.dsStates != null)
                    {
                        xRefs1 = map.dsStates.GetColumnRefArray("XObject");
                        xRefs1.RemoveEmpty();
                        xRefs1.RemoveDuplications();
                        AlfaClassEntry xce = map.GetXClassEntry();
                        if (map.XClass == "Process")
                        {
                            xRefs1.RemoveIfClass(processClassId, false);
                        }
                        if (map.XClass == "Domain")
                        {
                            xRefs1.RemoveIfClass(domainClassId, false);
                        }
                        map.dsXObjects = CommonUtil.GetDataSetEx(aCntx, xRefs1, xce.ShowProps, xce.SortProps);
                    }

                    return map;

                case "BusinessProcessGroup":
                case "BusinessProcess":
                    // Selected processes become XObjects1 directly. A group is first expanded
                    // through ConsistsOf and its BusinessProcesses.
                    AlfaRefArray processRefs = new AlfaRefArray(semRefs);
                    if (aClassName == "BusinessProcessGroup")
                    {
                        processRefs = aCntx.GetAllObjectsRecursive(semRefs, "ConsistsOf");
                        processRefs = aCntx.GetDataSet(processRefs, "BusinessProcesses", "").GetColumnRefArray("BusinessProcesses");
                        processRefs.RemoveDuplications();
                    }

                    mapInst.PutValue("XObjects1", processRefs);

                    // The X class is set before Read so the map loads its states against the
                    // process axis.
                    map.XClass = "Process";
                    map.Read();
                    SetAxisFilter(aCntx, map.States, map.XClass, map.YClass);
                    SetShowRetiredBSFilter(aCntx, map.States, map.ShowRetiredBS);

                    if (map.dsStates != null)
                    {
                        // The Y axis is rebuilt from the YObject column of the states read, with
                        // empties and duplicates removed.
                        yRefs1 = map.dsStates.GetColumnRefArray("YObject");
                        yRefs1.RemoveEmpty();
                        yRefs1.RemoveDuplications();

                        // For an Organization Y class the rows are narrowed by the organisation
                        // unit class id and shown with the OrgaUnit class entry. Otherwise the
                        // market product id and the MarketProduct entry are used. A missing entry
                        // throws instead of building headers without properties.
                        if (map.YClass == "Organization")
                        {
                            yRefs1.RemoveIfClass(orgClassId, false);
                            AlfaClassEntry ce = map.MapDef.GetClassEntry("OrgaUnit");
                            if (ce == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the class entry for Y1 objects."));
                            }
                            map.dsYObjects = CommonUtil.GetDataSetEx(aCntx, yRefs1, ce.ShowProps, ce.SortProps);
                        }
                        else
                        {
                            yRefs1.RemoveIfClass(prodClassId, false);
                            AlfaClassEntry ce = map.MapDef.GetClassEntry("MarketProduct");
                            if (ce == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the class entry for Y2 objects."));
                            }
                            map.dsYObjects = CommonUtil.GetDataSetEx(aCntx, yRefs1, ce.ShowProps, ce.SortProps);
                        }
                    }

                    return map;

                case "DomainGroup":
                case "Domain":
                    // Mirrors the process branch on the domain slot: selected or expanded domains
                    // go to XObjects2 and the Y axis is derived from the resulting states.
                    AlfaRefArray domainRefs = new AlfaRefArray(semRefs);

                    if (aClassName == "DomainGroup")
                    {
                        domainRefs = aCntx.GetAllObjectsRecursive(semRefs, "ConsistsOf");
                        domainRefs = aCntx.GetDataSet(domainRefs, "Domains", "").GetColumnRefArray("Domains");
                        domainRefs.RemoveDuplications();
                    }

                    mapInst.PutValue("XObjects2", domainRefs);
                    map.XClass = "Domain";
                    map.Read();
                    SetAxisFilter(aCntx, map.States, map.XClass, map.YClass);
                    SetShowRetiredBSFilter(aCntx, map.States, map.ShowRetiredBS);

                    if (map.dsStates != null)
                    {
                        yRefs1 = map.dsStates.GetColumnRefArray("YObject");
                        yRefs1.RemoveEmpty();
                        yRefs1.RemoveDuplications();

                        if (map.YClass == "Organization")
                        {
                            yRefs1.RemoveIfClass(orgClassId, false);
                            AlfaClassEntry ce = map.MapDef.GetClassEntry("OrgaUnit");
                            if (ce == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the class entry for Y1 objects."));
                            }
                            map.dsYObjects = CommonUtil.GetDataSetEx(aCntx, yRefs1, ce.ShowProps, ce.SortProps);
                        }
                        else
                        {
                            yRefs1.RemoveIfClass(prodClassId, false);
                            AlfaClassEntry ce = map.MapDef.GetClassEntry("MarketProduct");
                            if (ce == null)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("Cannot find the class entry for Y2 objects."));
                            }
                            map.dsYObjects = CommonUtil.GetDataSetEx(aCntx, yRefs1, ce.ShowProps, ce.SortProps);
                        }
                    }

                    return map;

                case "Application":
                    // The ICTObject values of the selected objects become ictRefs and the selected
                    // objects themselves become appRefs for the helper.
                    AlfaRefArray apps = aCntx.GetDataSet(semRefs, "ICTObject", "").GetColumnRefArray("ICTObject");
                    apps.RemoveEmpty();
                    apps.RemoveDuplications();
                    AlfaRefArray ict = new AlfaRefArray(semRefs);
                    CreateTmpMapForICTObjectsAndApplications(aCntx, map, apps, ict, aShowBaseItemsOnly);
                    return map;

                case "ApplicationGroup":
                    // The group is expanded through ConsistsOf, its Applications are collected,
                    // and their ICTObject values are added, each list without duplicates or
                    // empties.
                    AlfaRefArray allAppRefs = aCntx.GetAllObjectsRecursive(semRefs, "ConsistsOf");
                    AlfaRefArray appRefs = aCntx.GetDataSet(allAppRefs, "Applications", "").GetColumnRefArray("Applications");
                    appRefs.RemoveDuplications();
                    appRefs.RemoveEmpty();
                    AlfaRefArray ictRefs = CommonUtil.GetDataSetEx(aCntx, appRefs, "ICTObject", "").GetColumnRefArray("ICTObject");
                    ictRefs.RemoveDuplications();
                    ictRefs.RemoveEmpty();
                    CreateTmpMapForICTObjectsAndApplications(aCntx, map, ictRefs, appRefs, aShowBaseItemsOnly);
                    return map;

                case "Project":
                    AlfaRefArray allRefs = new AlfaRefArray();
                    // The architecture elements of every selected project are gathered, cleaned
                    // per project and merged.
                    for (int i = 0; i < semRefs.Count; i++)
                    {
                        AlfaReference tgtRef = semRefs[i];
                        AlfaRefArray refs = ProjectManager.GetArchitectureElements(aCntx, tgtRef);
                        refs.RemoveEmpty();
                        refs.RemoveDuplications();
                        allRefs.Adjoin(refs);
                    }
                    // The merged elements are narrowed by the Application class id and,
                    // separately, by the ICTObject class id. The ICTObject values of the first
                    // array are added to the second.
                    AlfaRefArray appArr = new AlfaRefArray(allRefs);
                    appArr.RemoveIfClass(aCntx.GetClassId("Application"), false);
                    AlfaRefArray ictArr = new AlfaRefArray(allRefs);
                    ictArr.RemoveIfClass(aCntx.GetClassId("ICTObject"), false);
                    AlfaDataSet appIctDs = CommonUtil.GetDataSetEx(aCntx, appArr, "ICTObject", "");
                    ictArr.Adjoin(appIctDs.GetColumnRefArray("ICTObject"));
                    ictArr.RemoveDuplications();
                    ictArr.RemoveEmpty();
                    CreateTmpMapForICTObjectsAndApplications(aCntx, map, ictArr, appArr, aShowBaseItemsOnly);
                    return map;

                case "ICTObject":
                    // The selected objects are kept as the ICT side, and the applications whose
                    // ICTObject contains any of them are looked up as the application side.
                    AlfaRefArray semAppRefs = new AlfaRefArray(semRefs);
                    AlfaRefArray semIctRefs;
                    sql = new AlfaSql("Application", "");
                    sql.Where = "ICTObject ContainsOR '" + semRefs.ToCommaString() + "'";
                    ds = aCntx.GetDataSet(sql);
                    semIctRefs = ds.GetRowsReferences();

                    // Passed in the order ictRefs = selected objects, appRefs = found
                    // applications, matching the helper's parameters.
                    CreateTmpMapForICTObjectsAndApplications(aCntx, map, semAppRefs, semIctRefs, aShowBaseItemsOnly);
                    return map;

                case "BusinessSupport":
                case "TacticalBusinessSupport":
                    AlfaRefArray ictObjectRefs1 = new AlfaRefArray();
                    AlfaRefArray appObjRefs1 = new AlfaRefArray();
                    // The supporting Object values of the selected business supports are
                    // collected, without empties or duplicates.
                    AlfaRefArray allObjRefs = aCntx.GetDataSet(semRefs, "Object", "").GetColumnRefArray("Object");
                    allObjRefs.RemoveEmpty();
                    allObjRefs.RemoveDuplications();
                    // The objects are split by class into ICT objects and applications.
                    ictObjectRefs1 = allObjRefs.GetArrayIfClass(icoClassId, true);
                    appObjRefs1 = allObjRefs.GetArrayIfClass(appClassId, true);

                    // If any object belongs to either class, the split arrays are used. If none
                    // does, every object is passed as both the ICT and the application list, so
                    // the helper still gets something to query.
                    if (ictObjectRefs1.Count > 0 || appObjRefs1.Count > 0)
                    {
                        CreateTmpMapForICTObjectsAndApplications(aCntx, map, ictObjectRefs1, appObjRefs1, aShowBaseItemsOnly);
                    }
                    else
                    {
                        CreateTmpMapForICTObjectsAndApplications(aCntx, map, allObjRefs, allObjRefs, aShowBaseItemsOnly);
                    }

                    return map;

                case "SolutionBusinessSupport":
                    // Each selected solution support yields its Project and its Object, and both
                    // lists are cleaned of empties and duplicates.
                    AlfaDataSet sbsDS = aCntx.GetDataSet(semRefs, "Project,Object", "");
                    AlfaRefArray sbsProjectRefs = sbsDS.GetColumnRefArray("Project");
                    sbsProjectRefs.RemoveEmpty();
                    sbsProjectRefs.RemoveDuplications();

                    AlfaRefArray sbsObjRefs = sbsDS.GetColumnRefArray("Object");
                    sbsObjRefs.RemoveEmpty();
                    sbsObjRefs.RemoveDuplications();

                    sql = new AlfaSql("SolutionBusinessSupport", "XObject,YObject,Object,StartDate,EndDate,ObjectState");
                    // Finds every solution support that belongs to one of those projects and
                    // supports one of those objects.
                    sql.Where = "(AND Project ContainsOR '" + sbsProjectRefs.ToCommaString() +
                        "' Object ContainsOR '" + sbsObjRefs.ToCommaString() + "')";
                    ds = aCntx.GetDataSet(sql);
                    SetDateFilter(ds, map.StartDate, map.EndDate);
                    SetAxisFilter(aCntx, ds, map.XClass, map.YClass);
                    SetShowRetiredBSFilter(aCntx, ds, map.ShowRetiredBS);

                    AlfaRefArray sbsIctObjectRefs1 = new AlfaRefArray();

                    // For base-items-only, the ICT objects of the solution objects are collected
                    // so that their states survive the pruning below.
                    if (aShowBaseItemsOnly)
                    {
                        AlfaRefArray sbsRemainingRefs = new AlfaRefArray(sbsObjRefs);
                        // Nothing else in this loop shrinks sbsRemainingRefs, so it only ends if
                        // SortReferencesByClass takes out the references it returns in
                        // sbsTempIctObjRefs.
                        while (sbsRemainingRefs.Count > 0)
                        {
                            AlfaRefArray sbsTempIctObjRefs = new AlfaRefArray();
                            int sbsNewClassId = aCntx.ModelSource.SortReferencesByClass(sbsRemainingRefs, sbsTempIctObjRefs);
                            if (sbsNewClassId != 0)
                            {
                                AlfaClass cls = aCntx.ModelSource.FindClassById(sbsNewClassId);
                                // Only classes that declare an ICTObject property are queried for
                                // it. A class id of 0 or an unknown class is skipped.
                                if (cls != null && cls.GetProperty("ICTObject") != null)
                                {
                                    AlfaRefArray tmp = aCntx.GetDataSet(sbsTempIctObjRefs, "ICTObject", "").GetColumnRefArray("ICTObject");
                                    tmp.RemoveEmpty();
                                    tmp.RemoveDuplications();
                                    sbsIctObjectRefs1.Adjoin(tmp);
                                }
                            }
                        }
                    }

                    // Axes are collected as in the function branch, but no Object list is built,
                    // because pruning uses the solution objects and their ICT objects instead.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference xref = ds.GetReference(i, "XObject");
                        if (xref.ClassId == processClassId)
                        {
                            xRefs1.Adjoin(xref);
                        }
                        if (xref.ClassId == domainClassId)
                        {
                            xRefs2.Adjoin(xref);
                        }
                        AlfaReference yref = ds.GetReference(i, "YObject");
                        if (yref.ClassId == orgClassId)
                        {
                            yRefs1.Adjoin(yref);
                        }
                        if (yref.ClassId == prodClassId)
                        {
                            yRefs2.Adjoin(yref);
                        }
                    }

                    xRefs1.RemoveEmpty();
                    xRefs2.RemoveEmpty();
                    yRefs1.RemoveEmpty();
                    yRefs2.RemoveEmpty();

                    mapInst.PutValue("XObjects1", xRefs1);
                    mapInst.PutValue("XObjects2", xRefs2);
                    mapInst.PutValue("YObjects1", yRefs1);
                    mapInst.PutValue("YObjects2", yRefs2);
                    map.Read();

                    if (AlfaDataSet.IsNullOrEmpty(map.dsStates))
                    {
                        return map;
                    }

                    if (aShowBaseItemsOnly)
                    {
                        for (int i = map.dsStates.Count - 1; i >= 0; i--)
                        {
                            AlfaReference bsRef = map.dsStates.GetReference(i, "Object");
                            // A state survives only if its Object is one of the solution objects
                            // or one of their ICT objects.
                            if (!sbsIctObjectRefs1.Contains(bsRef) && !sbsObjRefs.Contains(bsRef))
                            {
                                map.dsStates.Rows.RemoveAt(i);
                            }
                        }
                    }

                    return map;

                case "Demand":
                    // Like the project branch, but the architecture elements come from each
                    // selected demand.
                    AlfaRefArray demands = new AlfaRefArray();
                    for (int i = 0; i < semRefs.Count; i++)
                    {
                        AlfaReference tgtRef = semRefs[i];
                        AlfaRefArray refs = DemandManager.GetArchitectureElements(aCntx, tgtRef);
                        refs.RemoveEmpty();
                        refs.RemoveDuplications();
                        demands.Adjoin(refs);
                    }
                    AlfaRefArray appArrDems = new AlfaRefArray(demands);
                    appArrDems.RemoveIfClass(aCntx.GetClassId("Application"), false);
                    AlfaRefArray ictArrDems = new AlfaRefArray(demands);
                    ictArrDems.RemoveIfClass(aCntx.GetClassId("ICTObject"), false);
                    AlfaDataSet appIctDsDems = CommonUtil.GetDataSetEx(aCntx, appArrDems, "ICTObject", "");
                    ictArrDems.Adjoin(appIctDsDems.GetColumnRefArray("ICTObject"));
                    ictArrDems.RemoveDuplications();
                    ictArrDems.RemoveEmpty();
                    CreateTmpMapForICTObjectsAndApplications(aCntx, map, ictArrDems, appArrDems, aShowBaseItemsOnly);
                    return map;

                case "EnterpriseRelease":
                    EnterpriseReleaseManager erm = new EnterpriseReleaseManager(aCntx);
                    // A RefHashArray merges the application objects of every selected release.
                    RefHashArray allObjects = new RefHashArray();
                    for (int i = 0; i < semRefs.Count; i++)
                    {
                        AlfaReference semRef = semRefs[i];
                        AlfaRefArray refs = erm.GetApplicationObjects(semRef, true);
                        allObjects.Adjoin(refs);
                    }
                    AlfaRefArray arrApps = new AlfaRefArray();
                    // The ICT objects referenced by those application objects go in as ictRefs,
                    // and the release's application objects go in as appRefs.
                    AlfaDataSet newAppds = CommonUtil.GetDataSetEx(aCntx, allObjects.RefArray, "ICTObject", "");
                    arrApps.Adjoin(newAppds.GetColumnRefArray("ICTObject"));
                    arrApps.RemoveDuplications();
                    arrApps.RemoveEmpty();
                    CreateTmpMapForICTObjectsAndApplications(aCntx, map, arrApps, allObjects.RefArray, aShowBaseItemsOnly);
                    return map;

                case "SystemBuildingBlock":
                    // An empty data set with the six expected columns is built first. If neither
                    // tactical nor strategic support is queried, the filters and the loop below
                    // still find those columns and simply see no rows.
                    ds = aCntx.CreateDataSet();
                    ds.AddColumn("Object", AlfaValueType.Reference, false);
                    ds.AddColumn("XObject", AlfaValueType.Reference, false);
                    ds.AddColumn("YObject", AlfaValueType.Reference, false);
                    ds.AddColumn("StartDate", AlfaValueType.Date, false);
                    ds.AddColumn("EndDate", AlfaValueType.Date, false);
                    ds.AddColumn("ObjectState", AlfaValueType.Reference, false);
                    if (!map.MasterPlanRef.IsEmpty && map.ShowTacticalBusinessSupport)
                    {
                        sql = new AlfaSql("TacticalBusinessSupport", "TacticalBusinessSupport.Object,TacticalBusinessSupport.XObject,TacticalBusinessSupport.YObject,TacticalBusinessSupport.StartDate,TacticalBusinessSupport.EndDate,TacticalBusinessSupport.ObjectState");
                        sql.SetVersion5();
                        // Unlike the function branch, support rows are matched directly on their
                        // Object against the selected building blocks, with no service join.
                        sql.Where = "(AND TacticalBusinessSupport.Object CONTAINSOR '" + semRefs.ToCommaString() + "' TacticalBusinessSupport.ITMasterPlan Contains '" + map.MasterPlanRef + "')";
                        AlfaDataSet tmpDS = aCntx.GetDataSet(sql);
                        tmpDS.RenameColumn("TacticalBusinessSupport.Object", "Object");
                        tmpDS.RenameColumn("TacticalBusinessSupport.XObject", "XObject");
                        tmpDS.RenameColumn("TacticalBusinessSupport.YObject", "YObject");
                        tmpDS.RenameColumn("TacticalBusinessSupport.StartDate", "StartDate");
                        tmpDS.RenameColumn("TacticalBusinessSupport.EndDate", "EndDate");
                        tmpDS.RenameColumn("TacticalBusinessSupport.ObjectState", "ObjectState");
                        ds.AddDataSet(tmpDS, false);
                    }

                    if (!map.StrategyRef.IsEmpty)
                    {
                        sql = new AlfaSql("StrategicBusinessSupport", "StrategicBusinessSupport.Object,StrategicBusinessSupport.XObject,StrategicBusinessSupport.YObject,StrategicBusinessSupport.StartDate,StrategicBusinessSupport.EndDate,StrategicBusinessSupport.ObjectState");
                        sql.SetVersion5();
                        sql.Where = "(AND StrategicBusinessSupport.Object CONTAINSOR '" + semRefs.ToCommaString() + "' StrategicBusinessSupport.ITStrategy Contains '" + map.StrategyRef + "')";
                        AlfaDataSet tmpDS = aCntx.GetDataSet(sql);
                        tmpDS.RenameColumn("StrategicBusinessSupport.Object", "Object");
                        tmpDS.RenameColumn("StrategicBusinessSupport.XObject", "XObject");
                        tmpDS.RenameColumn("StrategicBusinessSupport.YObject", "YObject");
                        tmpDS.RenameColumn("StrategicBusinessSupport.StartDate", "StartDate");
                        tmpDS.RenameColumn("StrategicBusinessSupport.EndDate", "EndDate");
                        tmpDS.RenameColumn("StrategicBusinessSupport.ObjectState", "ObjectState");
                        ds.AddDataSet(tmpDS, false);
                    }
                    SetAxisFilter(aCntx, ds, map.XClass, map.YClass);
                    SetShowRetiredBSFilter(aCntx, ds, map.ShowRetiredBS);
                    // Filtering, axis collection, Read and pruning follow the same steps as the
                    // function branch.
                    SetDateFilter(ds, map.startDate, map.endDate);
                    AlfaRefArray semBSRef = new AlfaRefArray();

                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaReference xref = ds.GetReference(i, "XObject");
                        if (xref.ClassId == processClassId)
                        {
                            xRefs1.Adjoin(xref);
                        }
                        if (xref.ClassId == domainClassId)
                        {
                            xRefs2.Adjoin(xref);
                        }
                        AlfaReference yref = ds.GetReference(i, "YObject");
                        if (yref.ClassId == orgClassId)
                        {
                            yRefs1.Adjoin(yref);
                        }
                        if (yref.ClassId == prodClassId)
                        {
                            yRefs2.Adjoin(yref);
                        }
                        semBSRef.Adjoin(ds.GetReference(i, "Object"));
                    }

                    xRefs1.RemoveEmpty();
                    xRefs2.RemoveEmpty();
                    yRefs1.RemoveEmpty();
                    yRefs2.RemoveEmpty();

                    mapInst.PutValue("XObjects1", xRefs1);
                    mapInst.PutValue("XObjects2", xRefs2);
                    mapInst.PutValue("YObjects1", yRefs1);
                    mapInst.PutValue("YObjects2", yRefs2);
                    map.Read();

                    if (AlfaDataSet.IsNullOrEmpty(map.dsStates))
                    {
                        return map;
                    }

                    if (aShowBaseItemsOnly)
                    {
                        for (int i = map.dsStates.Count - 1; i >= 0; i--)
                        {
                            AlfaReference bsRef = map.dsStates.GetReference(i, "Object");
                            if (!semBSRef.Contains(bsRef))
                            {
                                map.dsStates.Rows.RemoveAt(i);
                            }
                        }
                    }

                    return map;
                default:
                    // Unhandled classes store four empty axes and call Read, giving a map with
                    // settings but no rows or columns.
                    xRefs1.RemoveEmpty();
                    xRefs2.RemoveEmpty();
                    yRefs1.RemoveEmpty();
                    yRefs2.RemoveEmpty();

                    mapInst.PutValue("XObjects1", xRefs1);
                    mapInst.PutValue("XObjects2", xRefs2);
                    mapInst.PutValue("YObjects1", yRefs1);
                    mapInst.PutValue("YObjects2", yRefs2);
                    map.Read();

                    return map;
            }
        }

        //----------------------------------------------------------------------
        public static ITMasterMap CreateCapabilityTmpMap(IAlfaContext aCntx, AlfaReference aContextRef, AlfaRefArray xRefs, AlfaRefArray yRefs)
        {
            // The master plan is read from the context object and passed to the constructor, and
            // the map's settings come from the same object.
            AlfaReference masterPlanRef = aCntx.GetRefValue(aContextRef, "ITMasterPlan");
            AlfaClass anClass = aCntx.ModelSource.FindClassByName("ITMasterPlanMap");
            AlfaInstance mapInst = aCntx.ModelSource.CreateTmpInstance(anClass);
            ITMasterMap map = new ITMasterMap(aCntx, mapInst.Reference, masterPlanRef);
            map.ReadSettings(aContextRef, null);

            int processClassId = aCntx.GetClassId("BusinessProcess");
            int domainClassId = aCntx.GetClassId("Domain");
            int orgClassId = aCntx.GetClassId("OrgaUnit");
            int prodClassId = aCntx.GetClassId("MarketProduct");

            AlfaRefArray xRefs1 = new AlfaRefArray();
            AlfaRefArray xRefs2 = new AlfaRefArray();
            AlfaRefArray yRefs1 = new AlfaRefArray();
            AlfaRefArray yRefs2 = new AlfaRefArray();
            // The given X references are split by class: processes to XObjects1, domains to
            // XObjects2, anything else dropped. For example, a process P, a domain D and an
            // application A give X1 = [P] and X2 = [D].
            for (int i = 0; i < xRefs.Count; i++)
            {
                if (xRefs[i].ClassId == processClassId)
                {
                    xRefs1.Add(xRefs[i]);
                }
                if (xRefs[i].ClassId == domainClassId)
                {
                    xRefs2.Add(xRefs[i]);
                }
            }
            // The Y side is split the same way into organisation units and market products. Add
            // keeps any duplicates that were passed in.
            for (int i = 0; i < yRefs.Count; i++)
            {
                if (yRefs[i].ClassId == orgClassId)
                {
                    yRefs1.Add(yRefs[i]);
                }
                if (yRefs[i].ClassId == prodClassId)
                {
                    yRefs2.Add(yRefs[i]);
                }
            }

            mapInst.PutValue("XObjects1", xRefs1);
            mapInst.PutValue("XObjects2", xRefs2);
            mapInst.PutValue("YObjects1", yRefs1);
            mapInst.PutValue("YObjects2", yRefs2);

            // Read runs after all four axes are stored, so the states loaded match them.
            map.Read();

            return map;
        }

        //----------------------------------------------------------------------
        private static void CreateTmpMapForICTObjectsAndApplications(IAlfaContext aCntx, ITMasterMap aMap, AlfaRefArray ictRefs, AlfaRefArray appRefs, bool aShowBaseItemsOnly)
        {
            // ds stays null until a query runs. If none runs, the method returns without changing
            // the map.
            AlfaDataSet ds = null;
            AlfaSql sql = null;

            //Get strategic support for whole architecture instances w.r.t. strategy and relevance if strategy is set.
            if (ictRefs.Count != 0 && !aMap.strategyRef.IsEmpty)
            {
                sql = new AlfaSql("StrategicBusinessSupport", "XObject,YObject,StartDate,EndDate,ObjectState");
                sql.Where = "(AND ITStrategy Contains '" + aMap.strategyRef + "' Object ContainsOR '" + ictRefs.ToCommaString() + "' ";
                if (aMap.releaseStatus != "")
                {
                    sql.Where += " Status = '" + aMap.releaseStatus + "' ";
                }
                if (aMap.Relevance != "")
                {
                    sql.Where += "Relevance >= '" + aMap.Relevance + "' ";
                }
                sql.Where += ")";
                ds = aCntx.GetDataSet(sql);
            }

            // Holds the ICT and application references together. It scopes the tactical query and
            // the base-items-only pruning.
            AlfaRefArray allRefsArr = new AlfaRefArray();

            //All refs are allRefsArr.
            allRefsArr.Add(ictRefs);
            allRefsArr.Add(appRefs);

            // Tactical and operating support are only queried when at least one reference was
            // given.
            if (allRefsArr.Count > 0)
            {
                //Get tactical support based on master plan ref.
                if (!aMap.masterPlanRef.IsEmpty)
                {
                    // Tactical support is scoped to the map's master plan and to any of the given
                    // objects.
                    sql = new AlfaSql("TacticalBusinessSupport", "XObject,YObject,StartDate,EndDate,ObjectState");
                    sql.Where = "(AND ITMasterPlan Contains '" + aMap.masterPlanRef + "' Object ContainsOR '" + allRefsArr.ToCommaString() + "' ";
                    if (aMap.releaseStatus != "")
                    {
                        sql.Where += " Status = '" + aMap.releaseStatus + "' ";
                    }
                    if (aMap.relevance != "")
                    {
                        sql.Where += "Relevance >= '" + aMap.relevance + "' ";
                    }
                    // When retired support is hidden, rows in the retired object state are
                    // excluded in the query itself, before the filter below runs.
                    if (!aMap.bShowRetiredBS)
                    {
                        sql.Where += "ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(aCntx) + "' ";
                    }
                    sql.Where += ")";
                    // Tactical rows are appended to the strategic rows if those exist, and
                    // otherwise start the data set.
                    if (ds != null)
                    {
                        ds.AddDataSet(aCntx.GetDataSet(sql), false);
                    }
                    else
                    {
                        ds = aCntx.GetDataSet(sql);
                    }
                }

                //Get operative support.
                if (aMap.bShowOBS && appRefs.Count > 0)
                {
                    sql = new AlfaSql("BusinessSupport", "XObject,YObject,StartDate,EndDate,ObjectState");
                    sql.Where = "(AND Object ContainsOR '" + appRefs.ToCommaString() + "' ";
                    if (aMap.relevance != "")
                    {
                        sql.Where += "Relevance >= '" + aMap.relevance + "' ";
                    }
                    sql.Where += ")";
                    if (ds != null)
                    {
                        ds.AddDataSet(aCntx.GetDataSet(sql), false);
                    }
                    else
                    {
                        ds = aCntx.GetDataSet(sql);
                    }
                }
            }

            // With no rows, the map's axes are not touched and Read is not called. A freshly made
            // map from the factories keeps only its settings.
            if (ds == null || ds.Count == 0)
            {
                return;
            }

            // The filters run on the merged rows before the axes are collected, so filtered rows
            // add no headers.
            SetAxisFilter(aCntx, ds, aMap.XClass, aMap.YClass);
            SetShowRetiredBSFilter(aCntx, ds, aMap.ShowRetiredBS);
            SetDateFilter(ds, aMap.startDate, aMap.endDate);
            AlfaRefArray xRefs1 = new AlfaRefArray();
            AlfaRefArray xRefs2 = new AlfaRefArray();
            AlfaRefArray yRefs1 = new AlfaRefArray();
            AlfaRefArray yRefs2 = new AlfaRefArray();

            int processClassId = aCntx.GetClassId("BusinessProcess");
            int domainClassId = aCntx.GetClassId("Domain");
            int orgClassId = aCntx.GetClassId("OrgaUnit");
            int prodClassId = aCntx.GetClassId("MarketProduct");

            // Rows are sorted into the four axis arrays by class id. References of other classes
            // are left out.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference xref = ds.GetReference(i, "XObject");
                if (xref.ClassId == processClassId)
                {
                    xRefs1.Adjoin(xref);
                }
                if (xref.ClassId == domainClassId)
                {
                    xRefs2.Adjoin(xref);
                }
                AlfaReference yref = ds.GetReference(i, "YObject");
                if (yref.ClassId == orgClassId)
                {
                    yRefs1.Adjoin(yref);
                }
                if (yref.ClassId == prodClassId)
                {
                    yRefs2.Adjoin(yref);
                }
            }

            xRefs1.RemoveEmpty();
            xRefs2.RemoveEmpty();
            yRefs1.RemoveEmpty();
            yRefs2.RemoveEmpty();

            // The axes are stored on the map's own instance before Read, so the states loaded
            // match them.
            aMap.mapInst.PutValue("XObjects1", xRefs1);
            aMap.mapInst.PutValue("XObjects2", xRefs2);
            aMap.mapInst.PutValue("YObjects1", yRefs1);
            aMap.mapInst.PutValue("YObjects2", yRefs2);
            aMap.Read();

            // When base items only are wanted, a state is kept only if its Object is one of the
            // passed ICT or application references. Rows are removed from the end so the remaining
            // indexes stay valid.
            if (aShowBaseItemsOnly && aMap.dsStates != null)
            {
                for (int i = aMap.dsStates.Count - 1; i >= 0; i--)
                {
                    AlfaReference bsRef = aMap.dsStates.GetReference(i, "Object");
                    if (!allRefsArr.Contains(bsRef))
                    {
                        aMap.dsStates.Rows.RemoveAt(i);
                    }
                }
            }
        }
    }
}
