/*
 * Builds a grid of the business-support records whose Object is the presentation's base reference,
 * and handles the create, add, edit and action events for that grid. OnGetData reads the view
 * definition, queries the supports together with their plan or strategy name, and loads lookup
 * sets for the X side (business process or domain) and the Y side (org unit or market product). It
 * then merges those sets into prefixed extra columns and can add an aspects column taken from the
 * relations table. The bsClassName field links the handlers: OnGetData sets it, and the AlignDates
 * action in OnExecuteAction builds column names from it, so that action depends on an earlier data
 * load.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using PrideRen;
using MibeNor;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler registered by its attribute; the framework calls each overridden
    /// handler on the matching UI event.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_ProvidedBusinessSupport : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first OnGetData call and kept for later loads; its AspectClasses count
        /// decides whether the Aspects column is built.
        /// </summary>
        private ITMapDef mapDef = null;
        /// <summary>
        /// Starts as "BusinessSupport" and is replaced on every OnGetData. OnExecuteAction reads it
        /// to form column names such as "TacticalBusinessSupport.Object", so it must match the
        /// class of the dataset currently shown.
        /// </summary>
        private string bsClassName = "BusinessSupport";

        public ORG_ProvidedBusinessSupport()
            : base()
        {
        }

        /// <summary>
        /// Produces the result dataset in stages: query the supports, load four lookup sets, add
        /// their columns, copy values row by row, set captions, optionally add aspects, then sort
        /// and publish. Any exception is stored in the error state.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // EnableButtons is a virtual hook that runs before anything is loaded; derived
                // handlers can override it.
                EnableButtons(anObject);

                if (mapDef == null)
                {
                    mapDef = ITMapDef.CreateMapDef(this.Cntx);
                }

                anObject.ObjectDef.AllowWizardOverload = false;

                // The old dataset is cleared first and the new one is assigned only on success at
                // the end, so after a failure the grid has no data rather than stale rows.
                anObject.DataSet = null;

                // The class name and show-property lists used below are only read after the
                // definition has been read here.
                ReadDefinition(anObject);

                bsClassName = vx.ClassName;

                string columns = vx.GetClassShowProps(bsClassName);
                AlfaStrArray arr = new AlfaStrArray(columns, ',');
                // For tactical and strategic supports, ObjectState is removed from the stored
                // class entry itself. The GetClassShowProps calls that follow, including the
                // caption loop further down, therefore return the list without it.
                if (bsClassName.Equals("TacticalBusinessSupport")
                    || bsClassName.Equals("StrategicBusinessSupport"))
                {
                    AlfaClassEntry classEntry = vx.Entries.Find(bsClassName);

                    arr.Remove("ObjectState");
                    classEntry.ShowProps = arr.ToCommaString();
                }
                columns = vx.GetClassShowProps(bsClassName);
                // Strategic supports get no date columns added; other classes get StartDate and
                // EndDate appended when they are not already in the list.
                if (!bsClassName.Equals("StrategicBusinessSupport"))
                {
                    if (columns.IndexOf("StartDate") == -1) columns += ",StartDate";
                    if (columns.IndexOf("EndDate") == -1) columns += ",EndDate";
                }
                // Object, XObject and YObject are always fetched because the filter, the lookup
                // references and the AlignDates action all read them.
                columns += ",Object,XObject,YObject";

                arr = new AlfaStrArray(columns, ',');

                // Example: with class TacticalBusinessSupport and show props "Name,Relevance", the
                // list becomes "TacticalBusinessSupport.Name,…,TacticalBusinessSupport.YObject"
                // followed by "ITMasterPlan.Name", which the join below supplies.
                arr.AddPrefix(bsClassName + ".");
                if (bsClassName.Equals("TacticalBusinessSupport"))
                {
                    arr.Add("ITMasterPlan.Name");
                }
                if (bsClassName.Equals("StrategicBusinessSupport"))
                {
                    arr.Add("ITStrategy.Name");
                }

                // Keeps only supports whose Object is the base reference and whose XObject and
                // YObject are both set. The base reference is inserted into the filter text inside
                // quotes.
                string s = string.Format("(AND {0}.Object = '{1}' {0}.XObject IS NOT NULL {0}.YObject IS NOT NULL)",
                                         bsClassName, anObject.BaseReference);

                AlfaSql alfaSql = new AlfaSql(bsClassName, arr.ToCommaString());
                alfaSql.SetVersion5();

                // Only tactical and strategic supports are joined, to their plan or strategy, so
                // the extra Name column added above can be resolved.
                if (bsClassName.Equals("TacticalBusinessSupport"))
                {
                    alfaSql.Join = "INNERJOIN ITMasterPlan ON TacticalBusinessSupport.ITMasterPlan = ITMasterPlan.REFSTR";
                }
                if (bsClassName.Equals("StrategicBusinessSupport"))
                {
                    alfaSql.Join = "INNERJOIN ITStrategy ON StrategicBusinessSupport.ITStrategy = ITStrategy.REFSTR";
                }
                alfaSql.Where = s;
                AlfaDataSet resultDataSet = Cntx.GetDataSet(alfaSql);

                // RemoveIfClass changes the array in place and is checked against the
                // BusinessProcess class id. The later row loop looks up process rows only for
                // XObject references of that class.
                AlfaRefArray procRefs = resultDataSet.GetColumnRefArray(bsClassName + ".XObject");
                procRefs.RemoveDuplications();

                AlfaClass procClass = Cntx.FindClassByName("BusinessProcess");
                procRefs.RemoveIfClass(procClass.Id, false);
                string procProps = vx.GetClassShowProps("BusinessProcess");
                // If the view defines no columns for the lookup class, a default list is used; the
                // same fallback pattern repeats for the other three lookups.
                if (procProps == "")
                {
                    procProps = "LevelID,Name";
                }
                AlfaDataSet procDataSet = Cntx.GetDataSet(procRefs, procProps, "");
                // The lookup set gets JoinColumns applied to LevelID and Name with a space
                // separator, and is then sorted by Name alone.
                procDataSet.JoinColumns("LevelID,Name", "Name", " ");
                procDataSet.SortColumns.Clear();
                procDataSet.SortColumns.Add("Name");

                // XObject references are read again because the previous array was already
                // narrowed in place for processes; this copy is narrowed for domains instead.
                procRefs = resultDataSet.GetColumnRefArray(bsClassName + ".XObject");
                procRefs.RemoveDuplications();

                AlfaClass domClass = Cntx.FindClassByName("Domain");
                procRefs.RemoveIfClass(domClass.Id, false);
                string domProps = vx.GetClassShowProps("Domain");
                if (domProps == "")
                {
                    domProps = "LevelID,Name";
                }
                AlfaDataSet domDataSet = Cntx.GetDataSet(procRefs, domProps, "");
                domDataSet.JoinColumns("LevelID,Name", "Name", " ");
                domDataSet.SortColumns.Clear();
                domDataSet.SortColumns.Add("Name");

                // The Y side is handled the same way: one fresh reference array is narrowed to org
                // units, and another one below is narrowed to market products.
                procRefs = resultDataSet.GetColumnRefArray(bsClassName + ".YObject");
                procRefs.RemoveDuplications();

                AlfaClass orgClass = Cntx.FindClassByName("OrgaUnit");
                procRefs.RemoveIfClass(orgClass.Id, false);
                string orgProps = vx.GetClassShowProps("OrgaUnit");
                if (orgProps == "")
                {
                    orgProps = "Name";
                }
                AlfaDataSet orgDataSet = Cntx.GetDataSet(procRefs, orgProps, "");

                procRefs = resultDataSet.GetColumnRefArray(bsClassName + ".YObject");
                procRefs.RemoveDuplications();

                AlfaClass prodClass = Cntx.FindClassByName("MarketProduct");
                procRefs.RemoveIfClass(prodClass.Id, false);
                string prodProps = vx.GetClassShowProps("MarketProduct");
                if (prodProps == "")
                {
                    prodProps = "Name";
                }
                AlfaDataSet prodDataSet = Cntx.GetDataSet(procRefs, prodProps, "");

                resultDataSet.SortColumns.Clear();

                // Column metadata is rebuilt from scratch on every load, and the number of fixed
                // columns is taken from the view definition.
                resultDataSet.Info = new AlfaDataSetInfo();

                resultDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                resultDataSet.Info.Layout = AlfaDataSetLayout.Resizable;

                // Lookup columns are added only when the lookup returned at least one row, because
                // each column's type is taken from row 0. With no rows, no "Proc." columns exist,
                // and the fill loop never writes them because IndexOf finds nothing.
                if (procDataSet.Count != 0)
                {
                    for (int i = 0; i < procDataSet.Columns.Count; i++)
                    {
                        // The "Proc." prefix keeps lookup columns apart from the support's own
                        // columns and from each other, for example "Proc.Name" next to
                        // "Domain.Name". The caption joins the translated class caption with the
                        // property caption.
                        string colName = "Proc." + procDataSet.Columns[i];
                        resultDataSet.AddColumn(colName, procDataSet[0][i].Type, false);
                        AlfaProperty prop = procClass.GetProperty(procDataSet.Columns[i]);
                        string caption = Tr.TranslateMM(procClass.Caption) + " " + Cntx.GetPropertyCaption(procClass, prop, true);
                        // The column just added is the last one, so its index is Count − 1.
                        resultDataSet.Info.CreateColInfo(caption,
                            resultDataSet.Columns.Count - 1);
                    }
                }
                // The domain, org-unit and product blocks repeat the process block, with prefixes
                // "Domain.", "Org." and "Prod.".
                if (domDataSet.Count != 0)
                {
                    for (int i = 0; i < domDataSet.Columns.Count; i++)
                    {
                        string colName = "Domain." + domDataSet.Columns[i];
                        resultDataSet.AddColumn(colName, domDataSet[0][i].Type, false);
                        AlfaProperty prop = domClass.GetProperty(domDataSet.Columns[i]);
                        string caption = Tr.TranslateMM(domClass.Caption) + " " + Cntx.GetPropertyCaption(domClass, prop, true);
                        resultDataSet.Info.CreateColInfo(caption,
                            resultDataSet.Columns.Count - 1);
                    }
                }
                if (orgDataSet.Count != 0)
                {
                    for (int i = 0; i < orgDataSet.Columns.Count; i++)
                    {
                        string colName = "Org." + orgDataSet.Columns[i];
                        resultDataSet.AddColumn(colName, orgDataSet[0][i].Type, false);
                        AlfaProperty prop = orgClass.GetProperty(orgDataSet.Columns[i]);
                        string caption = Tr.TranslateMM(orgClass.Caption) + " " + Cntx.GetPropertyCaption(orgClass, prop, true);
                        resultDataSet.Info.CreateColInfo(caption,
                            resultDataSet.Columns.Count - 1);
                    }
                }
                if (prodDataSet.Count != 0)
                {
                    for (int i = 0; i < prodDataSet.Columns.Count; i++)
                    {
                        string colName = "Prod." + prodDataSet.Columns[i];
                        resultDataSet.AddColumn(colName, prodDataSet[0][i].Type, false);
                        AlfaProperty prop = prodClass.GetProperty(prodDataSet.Columns[i]);
                        string caption = Tr.TranslateMM(prodClass.Caption) + " " + Cntx.GetPropertyCaption(prodClass, prop, true);
                        resultDataSet.Info.CreateColInfo(caption,
                            resultDataSet.Columns.Count - 1);
                    }
                }

                // For each result row, the X reference fills the Proc columns if its class is
                // BusinessProcess and the Domain columns otherwise. The Y reference fills the Org
                // columns if its class is OrgaUnit and the Prod columns otherwise. When the
                // reference is not found in the lookup set, those cells stay empty.
                for (int i = 0; i < resultDataSet.Count; i++)
                {
                    AlfaReference objectRef = AlfaReference.Empty;
                    int pos = -1;

                    objectRef = resultDataSet.GetReference(i, bsClassName + ".XObject");
                    if (objectRef.ClassId == procClass.Id)
                    {
                        pos = procDataSet.Rows.IndexOf(objectRef);
                        if (pos != -1)
                        {
                            for (int j = 0; j < procDataSet.Columns.Count; j++)
                            {
                                resultDataSet.PutValue(i, "Proc." + procDataSet.Columns[j], procDataSet[pos][j]);
                            }
                        }
                    }
                    else
                    {
                        // Any XObject that is not a process is looked up in the domain set; if it
                        // is missing there too, nothing is written.
                        pos = domDataSet.Rows.IndexOf(objectRef);
                        if (pos != -1)
                        {
                            for (int j = 0; j < domDataSet.Columns.Count; j++)
                            {
                                resultDataSet.PutValue(i, "Domain." + domDataSet.Columns[j], domDataSet[pos][j]);
                            }
                        }
                    }

                    objectRef = resultDataSet.GetReference(i, bsClassName + ".YObject");
                    if (objectRef.ClassId == orgClass.Id)
                    {
                        pos = orgDataSet.Rows.IndexOf(objectRef);
                        if (pos != -1)
                        {
                            for (int j = 0; j < orgDataSet.Columns.Count; j++)
                            {
                                resultDataSet.PutValue(i, "Org." + orgDataSet.Columns[j], orgDataSet[pos][j]);
                            }
                        }
                    }
                    else
                    {
                        // Any YObject that is not an org unit is looked up in the product set,
                        // with the same not-found handling.
                        pos = prodDataSet.Rows.IndexOf(objectRef);
                        if (pos != -1)
                        {
                            for (int j = 0; j < prodDataSet.Columns.Count; j++)
                            {
                                resultDataSet.PutValue(i, "Prod." + prodDataSet.Columns[j], prodDataSet[pos][j]);
                            }
                        }
                    }
                }
                // Captions for the support's own columns come only from the show-property list.
                // Properties the class does not define are skipped, and appended columns such as
                // Object that are not in the list get no caption here.
                arr = new AlfaStrArray(vx.GetClassShowProps(bsClassName), ',');

                AlfaClass bsClass = Cntx.FindClassByName(bsClassName);

                for (int i = 0; i < arr.Count; i++)
                {
                    AlfaProperty prop = bsClass.GetProperty(arr[i]);
                    if (prop != null)
                    {
                        string caption = Cntx.GetPropertyCaption(bsClass, prop, true);
                        resultDataSet.Info.CreateColInfo(caption,
                            resultDataSet.Columns.IndexOf(bsClass.Name + "." + arr[i]));
                    }
                }
                // The joined plan or strategy column is captioned with the translated caption of
                // that class.
                if (bsClassName.Equals("TacticalBusinessSupport"))
                {
                    bsClass = Cntx.FindClassByName("ITMasterPlan");
                    resultDataSet.Info.CreateColInfo(
                        Tr.TranslateMM(bsClass.Caption),
                        resultDataSet.Columns.IndexOf("ITMasterPlan.Name"));
                }
                if (bsClassName.Equals("StrategicBusinessSupport"))
                {
                    bsClass = Cntx.FindClassByName("ITStrategy");
                    resultDataSet.Info.CreateColInfo(
                        Tr.TranslateMM(bsClass.Caption),
                        resultDataSet.Columns.IndexOf("ITStrategy.Name"));
                }
                // The Aspects column is added only when the map definition has aspect classes; its
                // values are read straight from the relations store with native SQL.
                if (mapDef.AspectClasses.Count > 0)
                {
                    resultDataSet.AddColumn("Aspects", AlfaValueType.String, false);
                    resultDataSet.Info.CreateColInfo(SolTr.Translate("Aspects"),
                        resultDataSet.GetColIndex("Aspects"), 10);

                    AlfaRefArray refArr = resultDataSet.GetRowsReferences();

                    // The query runs only when there are row references, so the IN list is never
                    // empty.
                    if (refArr.Count > 0)
                    {
                        s = "SELECT FROMREF, TOREF FROM RELATIONS WHERE " +
                            "FROMREF IN " + refArr.ToString_NativeSql() +
                            " AND PROPERTY = N'Aspects'";

                        AlfaDataSet set = Cntx.ModelSource.GetDataSetSql(s);

                        // The table maps each support reference to the list of aspect short names
                        // found for it. Aspects with an empty short name are ignored.
                        Hashtable hashTable = new Hashtable();

                        for (int i = 0; i < set.Count; i++)
                        {
                            AlfaReference busSuppRef = set.GetReference(i, "FROMREF");
                            AlfaReference aspectRef = set.GetReference(i, "TOREF");

                            s = ITMap.GetAspectShortName(Cntx, aspectRef);
                            if (!string.IsNullOrEmpty(s))
                            {
                                AlfaStrArray arr2 = (AlfaStrArray)hashTable[busSuppRef];
                                if (arr2 == null)
                                {
                                    arr2 = new AlfaStrArray();
                                    hashTable[busSuppRef] = arr2;
                                }
                                arr2.Adjoin(s);
                            }
                        }
                        for (int i = 0; i < resultDataSet.Count; i++)
                        {
                            // Rows with no entry in the table keep an empty Aspects cell. Example:
                            // two relation rows for the same support, with short names A and B,
                            // end up as one cell built by ToCommaString.
                            AlfaStrArray aspectArr = (AlfaStrArray)hashTable[resultDataSet[i].Reference];
                            if (aspectArr != null)
                            {
                                resultDataSet.PutValue(i, "Aspects", aspectArr.ToCommaString());
                            }
                        }
                    }
                }

                // Rows are sorted on every column, in the column order built above.
                resultDataSet.SortColumns.Set(resultDataSet.Columns);

                resultDataSet.Sort();

                anObject.DataSet = resultDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Sets the ViewPoint global to the base object's class name plus "AsProvider", for example
        /// "OrgaUnitAsProvider". It also writes the base reference into the new instance's Object,
        /// so the new record matches the filter used by OnGetData.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string className1 = Cntx.GetClassName(anObject.BaseReference);
                anObject.Globals["ViewPoint"] = className1 + "AsProvider";

                Cntx.PutValue(anInfo.Reference, "Object", anObject.BaseReference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Dispatches on the action name. Process and domain extensions share one call, and
        /// org-unit and product extensions share the other; each selected reference is passed with
        /// anInfo.Reference. An empty selection returns without any change, and an unknown action
        /// name raises a translated exception that ends in the error state.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ExtendProcess":
                    case "ExtendDomain":
                        AlfaRefArray procRefs = anObject.GetSelection();
                        if (procRefs.Count == 0) return;
                        for (int i = 0; i < procRefs.Count; i++)
                        {
                            BusinessSupportManager.ExtendBusinessSupportToProcess(
                                Cntx, procRefs[i], anInfo.Reference);
                        }
                        break;
                    case "ExtendOrga":
                    case "ExtendProduct":
                        AlfaRefArray orgRefs = anObject.GetSelection();
                        if (orgRefs.Count == 0) return;
                        for (int i = 0; i < orgRefs.Count; i++)
                        {
                            BusinessSupportManager.ExtendBusinessSupportToOrganization(
                                Cntx, orgRefs[i], anInfo.Reference);
                        }
                        break;
                    default:
                        throw (new AlfaSolutionException(SolTr.Translate("Invalid operation.")));
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Has two modes: multi-edit of the selected rows through a temporary context instance, or
        /// choosing a single-record editor view from the support class and its X and Y classes. The
        /// base handler runs afterwards unless the method returns early.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "BS_MultiEdit")
                {
                    // With no dataset loaded, the method returns at once, and base.OnBeforeEdit is
                    // skipped as well.
                    if (anObject.DataSet == null)
                    {
                        return;
                    }
                    if (anObject.DataSet.Selection.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("No business supports have been selected."));
                    }

                    // The selected references go into the BSP_References global. The temporary
                    // CntxBusinessSupport instance is seeded with StartDate, EndDate, ObjectState
                    // and Relevance from the dataset's first row.
                    anObject.Globals["BSP_References"] = anObject.DataSet.Selection;
                    AlfaClass cntxClass = Cntx.ModelSource.FindClassByName("CntxBusinessSupport");

                    AlfaInstance tmpInst = Cntx.ModelSource.CreateTmpInstance(cntxClass);
                    AlfaInstance origInst = Cntx.GetInstance(anObject.DataSet[0].Reference);
                    Cntx.ModelSource.CopyInstance(origInst, tmpInst,
                        "StartDate,EndDate,ObjectState,Relevance");
                    anInfo.Instance = tmpInst;
                    // A view given by the caller is kept; BSP_MultiEditor is only the default.
                    if (anInfo.View == "")
                    {
                        anInfo.View = "BSP_MultiEditor";
                    }
                }
                else
                {
                    // Single edit: the view name is built from the edited record's class and the
                    // classes of its XObject and YObject.
                    string className1 = Cntx.GetClassName(anObject.BaseReference);
                    string className2 = Cntx.GetClassName(anInfo.Reference);

                    anObject.Globals["ViewPoint"] = className1 + "AsProvider";

                    AlfaReference xObject = Cntx.GetRefValue(anInfo.Reference, "XObject");
                    string classNameX = Cntx.GetClassName(xObject);

                    AlfaReference yObject = Cntx.GetRefValue(anInfo.Reference, "YObject");
                    string classNameY = Cntx.GetClassName(yObject);

                    AlfaReference objectRef = Cntx.GetRefValue(anInfo.Reference, "Object");
                    string classNameO = Cntx.GetClassName(objectRef);

                    // Example: a TacticalBusinessSupport with a Domain on X and a MarketProduct on
                    // Y gets "BSP_ORG_DOM_PROD_Editor_Tactical". A combination not listed here, or
                    // another support class, leaves anInfo.View unchanged.
                    if (className2.Equals("BusinessSupport"))
                    {
                        if (classNameX.Equals("BusinessProcess") && classNameY.Equals("OrgaUnit"))
                            anInfo.View = "BSP_ORG_PROC_ORG_Editor";
                        if (classNameX.Equals("BusinessProcess") && classNameY.Equals("MarketProduct"))
                            anInfo.View = "BSP_ORG_PROC_PROD_Editor";
                        if (classNameX.Equals("Domain") && classNameY.Equals("OrgaUnit"))
                            anInfo.View = "BSP_ORG_DOM_ORG_Editor";
                        if (classNameX.Equals("Domain") && classNameY.Equals("MarketProduct"))
                            anInfo.View = "BSP_ORG_DOM_PROD_Editor";
                    }
                    if (className2.Equals("TacticalBusinessSupport"))
                    {
                        if (classNameX.Equals("BusinessProcess") && classNameY.Equals("OrgaUnit"))
                            anInfo.View = "BSP_ORG_PROC_ORG_Editor_Tactical";
                        if (classNameX.Equals("BusinessProcess") && classNameY.Equals("MarketProduct"))
                            anInfo.View = "BSP_ORG_PROC_PROD_Editor_Tactical";
                        if (classNameX.Equals("Domain") && classNameY.Equals("OrgaUnit"))
                            anInfo.View = "BSP_ORG_DOM_ORG_Editor_Tactical";
                        if (classNameX.Equals("Domain") && classNameY.Equals("MarketProduct"))
                            anInfo.View = "BSP_ORG_DOM_PROD_Editor_Tactical";
                    }
                    if (className2.Equals("StrategicBusinessSupport"))
                    {
                        if (classNameX.Equals("BusinessProcess") && classNameY.Equals("OrgaUnit"))
                            anInfo.View = "BSP_ORG_PROC_ORG_Editor_Strategic";
                        if (classNameX.Equals("BusinessProcess") && classNameY.Equals("MarketProduct"))
                            anInfo.View = "BSP_ORG_PROC_PROD_Editor_Strategic";
                        if (classNameX.Equals("Domain") && classNameY.Equals("OrgaUnit"))
                            anInfo.View = "BSP_ORG_DOM_ORG_Editor_Strategic";
                        if (classNameX.Equals("Domain") && classNameY.Equals("MarketProduct"))
                            anInfo.View = "BSP_ORG_DOM_PROD_Editor_Strategic";
                    }
                }
                // The base handler runs after the view has been chosen, so it sees the chosen
                // view.
                base.OnBeforeEdit(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// The base handler runs first for every action; this class adds only AlignDates. If the
        /// presentation object is not a dataset presentation, the cast fails and the catch records
        /// the error.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnExecuteAction(anObject, anInfo);

                // AlignDates does nothing when the dataset is missing or empty, or when nothing is
                // selected.
                if (anInfo.Name == "AlignDates")
                {
                    AlfaDataSet dataSet = ((AlfaPresentationDataSet)anObject).DataSet;
                    if (dataSet == null || dataSet.Count == 0)
                    {
                        return;
                    }
                    if (anObject.GetSelection().Count == 0)
                    {
                        return;
                    }
                    // Column names come from bsClassName, so they match the class of the last
                    // OnGetData load. The dates of all referenced objects are fetched in one call.
                    AlfaRefArray objRefs = dataSet.GetColumnRefArray(bsClassName + ".Object");
                    objRefs.RemoveDuplications();

                    AlfaDataSet objSet = Cntx.GetDataSet(objRefs, "StartDate,EndDate", "");

                    string retiredObjectState = ObjectStateManager.GetRetiredStateName(Cntx);

                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        if (dataSet[i].IsSelected)
                        {
                            int pos = objSet.Rows.IndexOf(dataSet.GetReference(i, bsClassName + ".Object"));
                            if (pos != -1)
                            {
                                DateTime startDate = objSet.GetDate(pos, "StartDate");
                                DateTime endDate = objSet.GetDate(pos, "EndDate");
                                // A support is aligned only when its object has both dates;
                                // DateTime.MinValue counts as unset. Supports in the retired
                                // state, and instances that could not be opened for update, are
                                // skipped.
                                if (startDate != DateTime.MinValue && endDate != DateTime.MinValue)
                                {
                                    AlfaInstance inst = Cntx.GetInstanceForUpdate(dataSet[i].Reference);

                                    if (inst != null)
                                    {
                                        if (Cntx.GetStrValue(inst, "ObjectState", false) != retiredObjectState)
                                        {
                                            DateTime currSupportDate = Cntx.GetDateTimeValue(inst, "StartDate");
                                            // Example: the object runs from day 10 to day 50. A
                                            // support start of 5, of 50 (start must be before the
                                            // end), or unset becomes 10, while 20 is kept. An end
                                            // of 10 (must be after the start), of 60, or unset
                                            // becomes 50, while 30 is kept. Both checks compare
                                            // against the object's dates, not the support's new
                                            // start.
                                            if ((currSupportDate == DateTime.MinValue) || (currSupportDate < startDate) || (currSupportDate >= endDate))
                                            {
                                                inst.PutValue("StartDate", startDate);
                                            }
                                            currSupportDate = Cntx.GetDateTimeValue(inst, "EndDate");
                                            if ((currSupportDate == DateTime.MinValue) || (currSupportDate <= startDate) || (currSupportDate > endDate))
                                            {
                                                inst.PutValue("EndDate", endDate);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Runs at the start of every OnGetData, before any data is read; derived handlers can
        /// override it.
        /// </summary>
        protected virtual void EnableButtons(AlfaPresentationObject anObject)
        {
            ITMapDef mapDef = ITMapDef.CreateMapDef(Cntx);
        }
    }
}
