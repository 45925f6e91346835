using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaDesign;
using PrideRen;
using FlexCel.Core;
using ITPlanSolution;

namespace ITPlanSolution
{
    /// <summary>Base class for all IT maps handlers</summary>
    ///<category>PresentationObjectHandler</category>
    [AlfaClass("PresentationObjectHandler")]
    public class ITMap_Handler : ObjectsTimeSchedule
    {
        /// <summary>
        /// Map model that holds the axis objects, the support states, the blueprint and the display
        /// settings. Several methods return early when it is null, but CreateLegend, SetMatrixSize,
        /// GetClassBColor, GetClassFColor and ClearCellNotepad use it without a check, so it must
        /// be set before they run.
        /// </summary>
        protected ITMap map;

        /// <summary>
        /// Reset to false by Init and set to true by CreateItemAttributes as soon as one item has
        /// received aspect text.
        /// </summary>
        protected bool bAspects;

        /// <summary>
        /// Class id of BusinessAppraisal. CreateMapItems and GetStateImage compare state references
        /// against it to treat appraisals differently from supports.
        /// </summary>
        protected int iBA;

        protected int iICT;

        protected int iORG;

        protected int iICTVirtual;

        /// <summary>
        /// Class ids are cached as integers so that per-item checks compare ClassId values instead
        /// of looking up class names.
        /// </summary>
        protected int iApp;

        /// <summary>
        /// Class id of StrategicBusinessSupport, which GetClassBColor and GetClassFColor map to the
        /// strategy colours.
        /// </summary>
        protected int iSBS;

        protected int iTBS;

        protected int iOBS;

        protected int iSolBS;

        /// <summary>
        /// Resolves the same class name, OrgaUnit, as iORG, so both fields hold equal ids.
        /// </summary>
        protected int iOrga;

        protected int iProduct;

        protected int iProcess;

        /// <summary>
        /// Number of blueprint lines placed between the header and the first Y object: rows in XY
        /// layout, columns in YX layout. CreateBluePrintItems and ClearCellNotepad read
        /// map.BluePrintOffset instead, so this value must equal the map's value or the cell
        /// positions will not line up.
        /// </summary>
        protected int bluePrintOffset;

        /// <summary>
        /// Class name of the presentation object's base reference, filled by Init. "ITMapView"
        /// means the base is a view that points at the map rather than the map itself.
        /// </summary>
        protected string baseClassName = "";

        protected string bsClassName = "";

        /// <summary>
        /// Reference to the map instance itself: the base reference, or the view's ITMap value when
        /// the base is a view. OnMoveItem passes it to MoveAxisObject so that axis reordering is
        /// stored on the map.
        /// </summary>
        protected AlfaReference mapRef = AlfaReference.Empty;

        /// <summary>
        /// Earliest start date among the time-tagged items, where MinValue means none was found.
        /// CreateTimeInfo computes it and CreateLegend shows it.
        /// </summary>
        protected DateTime gStart = DateTime.MinValue;

        /// <summary>
        /// Latest end date among the time-tagged items, with MinValue meaning unset, as for gStart.
        /// </summary>
        protected DateTime gEnd = DateTime.MinValue;

        protected bool bClearSettings = true;

        /// <summary>
        /// Image text of the item last chosen with FindEqual. Init loads it from the context value
        /// "LastMarker", and FindEqual and RemoveEqualFlag keep the field and the context value in
        /// step.
        /// </summary>
        protected string lastMarker = "";

        /// <summary>
        /// Maps a business appraisal reference to its List&lt;IndicatorInfo&gt;.
        /// ReadBusinessAppraisalIndicators rebuilds it and FillBusinessAppraisalItem reads it by
        /// item reference.
        /// </summary>
        protected Hashtable baIndicatorHash = new Hashtable();

        /// <summary>
        /// Indicator types met while reading appraisal indicators, kept unique by name;
        /// AddIndicatorLegend creates one legend group per entry.
        /// </summary>
        protected IndicatorTypeArray indTypes = new IndicatorTypeArray();

        /// <summary>
        /// BusinessAppraisal class icon cached by Init. FillBusinessAppraisalItem uses it as the
        /// picture of every appraisal item.
        /// </summary>
        protected string baIcon = "";

        /// <summary>Constructor</summary>
        public ITMap_Handler()
        { }

        /// <summary>Init</summary>
        /// <param name="anObj">Object</param>
        protected void Init(AlfaPresentationObject anObj)
        {
            // The class name is read before mapRef is resolved, so it describes the presentation
            // object's own base and not the map.
            baseClassName = Cntx.GetClassName(anObj.BaseReference);
            mapRef = anObj.BaseReference;
            // A view instance wraps a map. Following its ITMap value makes mapRef name the map, so
            // moves change the map and not the view.
            if (baseClassName == "ITMapView")
            {
                mapRef = Cntx.GetRefValue(anObj.BaseReference, "ITMap");
            }
            bAspects = false;
            // Class ids are resolved once per Init so that item creation can compare the integer
            // ClassId of each reference.
            iBA = Cntx.GetClassId("BusinessAppraisal");
            iICT = Cntx.GetClassId("ICTObject");
            iORG = Cntx.GetClassId("OrgaUnit");
            iICTVirtual = Cntx.GetClassId("ICTObjectVirtual");
            iApp = Cntx.GetClassId("Application");
            iSBS = Cntx.GetClassId("StrategicBusinessSupport");
            iTBS = Cntx.GetClassId("TacticalBusinessSupport");
            iOBS = Cntx.GetClassId("BusinessSupport");
            iSolBS = Cntx.GetClassId("SolutionBusinessSupport");
            iOrga = Cntx.GetClassId("OrgaUnit");
            iProduct = Cntx.GetClassId("MarketProduct");
            iProcess = Cntx.GetClassId("BusinessProcess");
            // Restores the FindEqual marker from the context so the chosen marker survives a
            // rebuild of the handler state.
            lastMarker = Cntx.GetStrValue(anObj.ContextReference, "LastMarker");
            baIcon = Cntx.GetClassIcon("BusinessAppraisal");
        }

        /// <summary>OnDetachInstance</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public virtual void OnDetachInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference obj = anInfo.Reference;
                // Only the grid position decides the axis, and map.Axis is not consulted. Column 0
                // below the fixed rows removes a Y object, and row 0 right of the fixed columns
                // removes an X object. Detaching from inner cells or from the fixed corner does
                // nothing here.
                if (anInfo.Column == 0 && anInfo.Row >= anObject.FixedRowCount)
                {
                    map.RemoveYObject(anInfo.Reference);
                }
                if (anInfo.Row == 0 && anInfo.Column >= anObject.FixedColCount)
                {
                    map.RemoveXObject(anInfo.Reference);
                }
            }
            catch (Exception e)
            {
                // Errors are recorded on the matrix instead of being thrown, as in every event
                // handler here.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnDeleteInstance</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public virtual void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deleting a notepad entry is handled by clearing all notes of the current cell.
                // The early return skips the virtual-object check below.
                if (Cntx.GetClassName(anInfo.Reference) == "ITMapNotepad")
                {
                    ClearCellNotepad(anObject);
                    return;
                }
                AlfaReference vobj = Cntx.GetRefValue(anInfo.Reference, "Object");
                // A virtual ICT object exists only through its supports, so it is removed once at
                // most one tactical or strategic support still points at it. For example, 1
                // tactical and 0 strategic gives a sum of 1 and the object is deleted, while 1 and
                // 1 gives 2 and it is kept. Other support classes are not counted.
                if (Cntx.GetClassName(vobj) == "ICTObjectVirtual") //Remove the virtual if the last one
                {
                    string aClass = Cntx.GetClassName(anInfo.Reference);
                    AlfaSql s = new AlfaSql("TacticalBusinessSupport", "");
                    // The object reference is written into the filter text as a quoted string; the
                    // same pattern is used for the strategic query.
                    s.Where = "Object Contains '" + vobj + "'";
                    AlfaDataSet ds = Cntx.GetDataSet(s);
                    s = new AlfaSql("StrategicBusinessSupport", "");
                    s.Where = "Object Contains '" + vobj + "'";
                    AlfaDataSet ds2 = Cntx.GetDataSet(s);
                    if (ds.Count + ds2.Count <= 1)
                    {
                        Cntx.DeleteInstance(vobj);
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnAddInstance</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The action name chooses the target axis. Organizations and products join the Y
                // axis, and processes and domains join the X axis.
                switch (anInfo.Name)
                {
                    case "AddOrganization":
                    case "AddProduct":
                        map.AddYObject(anInfo.Reference);
                        break;
                    case "AddProcess":
                    case "AddDomain":
                        map.AddXObject(anInfo.Reference);
                        break;
                    case "ReplaceVirtualObjectWithICTObject":
                    case "ReplaceVirtualObjectWithApplication":
                        // The first selected item is taken as the virtual object to replace with
                        // the chosen ICT object or application. An empty selection does nothing.
                        AlfaRefArray objs = anObject.GetSelection();
                        if (objs.Count == 0)
                        {
                            break;
                        }
                        AlfaReference vobj = objs[0];
                        map.ReplaceVirtualObject(vobj, anInfo.Reference);
                        break;
                    case "AddXObjectsFromMap":
                        // The three merge actions differ only in the last argument, 0, 1 or 2,
                        // which follows the action names X, Y and XY. The source is the chosen map
                        // and the target is this presentation object's base.
                        ITMap.MergeMapAxis(Cntx, anInfo.Reference, anObject.BaseReference, 0x0);
                        break;
                    case "AddYObjectsFromMap":
                        ITMap.MergeMapAxis(Cntx, anInfo.Reference, anObject.BaseReference, 0x1);
                        break;
                    case "AddXYObjectsFromMap":
                        ITMap.MergeMapAxis(Cntx, anInfo.Reference, anObject.BaseReference, 0x2);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnExecuteAction</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without a map no action runs, including the toggles that only touch the context.
                if (map == null)
                {
                    return;
                }
                switch (anInfo.Name)
                {
                    case "ShowBaseItemOnly":
                        // The flag is inverted and written back. UpdateContextInstance then makes
                        // the view read the changed context, which is how every toggle below takes
                        // effect.
                        bool bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowBaseItemOnly");
                        bVal = !bVal;
                        Cntx.PutValue(anObject.ContextReference, "ShowBaseItemOnly", bVal);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "GenerateXml":
                        GenerateXml(anObject);
                        break;
                    case "ExcludeObject":
                        ExcludeObject(anObject, anInfo);
                        break;
                    case "ClearCellNotepad":
                        ClearCellNotepad(anObject);
                        break;
                    case "OperationalView":
                        // Operational and tactical view are set as opposites. Old operational
                        // false gives operational true and tactical false, and old true gives
                        // operational false and tactical true, so exactly one is on afterwards.
                        bool bVal1 = Cntx.GetBoolValue(anObject.ContextReference, "OperationalView");
                        Cntx.PutValue(anObject.ContextReference, "OperationalView", !bVal1);
                        Cntx.PutValue(anObject.ContextReference, "TacticalView", bVal1);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "TacticalView":
                        // Mirror of the operational toggle, so the two flags again end up
                        // opposite.
                        bool bVal2 = Cntx.GetBoolValue(anObject.ContextReference, "TacticalView");
                        Cntx.PutValue(anObject.ContextReference, "TacticalView", !bVal2);
                        Cntx.PutValue(anObject.ContextReference, "OperationalView", bVal2);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "CompareMode":
                        // Compare mode is a plain toggle with no linked flag.
                        bool bVal3 = Cntx.GetBoolValue(anObject.ContextReference, "CompareMode");
                        Cntx.PutValue(anObject.ContextReference, "CompareMode", !bVal3);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "ShowEnterpriseMilestones":
                        bool bTmp1 = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
                        Cntx.PutValue(anObject.ContextReference, "ShowEnterpriseMilestones", !bTmp1);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "FindEqual":
                        // The handler is assumed to drive a matrix, and the cast throws for any
                        // other presentation object; the catch turns that into an error state.
                        AlfaMatrix matrix = (AlfaMatrix)anObject;
                        if (matrix.SelectedItem != null)
                        {
                            // The selected item's image text becomes the marker. It is stored in
                            // both the field and the context so Init can restore it, and every
                            // item with the same text is marked. With no selection only the GUI
                            // rescan is requested.
                            lastMarker = matrix.SelectedItem.Image;
                            Cntx.PutValue(anObject.ContextReference, "LastMarker", lastMarker);
                            MatrixUtil matrixUtil = new MatrixUtil();
                            matrixUtil.MarkEqualItems(matrix, lastMarker);
                            anObject.View.UpdateContextInstance();
                        }
                        anInfo.RescanGUIAfterExecution = true;
                        break;
                    case "RemoveEqualFlag":
                        AlfaMatrix matrix2 = (AlfaMatrix)anObject;
                        // The marker is cleared in the field and removed from the context, so a
                        // rebuild does not mark items again.
                        lastMarker = "";
                        Cntx.ClearValue(anObject.ContextReference, "LastMarker");
                        MatrixUtil matrixUtil2 = new MatrixUtil();
                        matrixUtil2.RemoveEqualFlag(matrix2);
                        anInfo.RescanGUIAfterExecution = true;
                        anObject.View.UpdateContextInstance();
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnBeforeNavigate</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (map == null)
                {
                    return;
                }
                // The report receives the map object through the presentation object's Globals and
                // not through anInfo.
                if (anInfo.Name == "MapObjectsReport")
                {
                    anObject.Globals["ITMap"] = map;
                    return;
                }
                if (anInfo.Name == "NavigateToObject")
                {
                    AlfaReference aRef = anInfo.Reference;
                    string clname = Cntx.GetClassName(aRef);
                    // Navigating from a support goes to its provider. The first choice is the
                    // selected item's Reference1, which CreateMapItems sets to the provider
                    // object; if that is empty, the support's Object value is used. Writing
                    // anInfo.Reference changes the navigation target.
                    if (clname == "StrategicBusinessSupport" || clname == "TacticalBusinessSupport" || clname == "SolutionBusinessSupport" || clname == "BusinessSupport")
                    {
                        aRef = ((AlfaMatrix)anObject).SelectedItem.Reference1;
                        if (aRef.IsEmpty)
                        {
                            aRef = anInfo.Reference;
                            aRef = Cntx.GetRefValue(anInfo.Reference, "Object");
                        }
                        anInfo.Reference = aRef;
                        clname = Cntx.GetClassName(aRef);
                    }
                    // Virtual ICT objects have no profile page. The exception ends in the catch
                    // below, so the user sees the message and navigation does not proceed.
                    if (clname == "ICTObjectVirtual")
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Virtual ICT objects do not have an object profile.") + "\r\n" + SolTr.Translate("All information is contained in the associated business support."));
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnBeforeEdit</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public virtual void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // View options edit the context instance directly, and the map is passed through
                // Globals so the dialog can read it.
                if (anInfo.Name.Equals("ViewOptions"))
                {
                    anObject.Globals["ITMap"] = map;
                    anInfo.Instance = anObject.ContextInstance;
                    return;
                }
                string AssistantName = "CntxITMapAssistant";
                // The assistant edits a temporary instance of CntxITMapAssistant and reads the map
                // and matrix from Globals.
                if (anInfo.Name.Equals("ITMapAssistant"))
                {
                    anObject.Globals["ITMap"] = map;
                    anObject.Globals["Matrix"] = (AlfaMatrix)anObject;
                    AlfaClass aClass = Cntx.FindClassByName(AssistantName);
                    AlfaInstance inst = Cntx.ModelSource.CreateTmpInstance(aClass);
                    anInfo.Instance = inst;
                    return;
                }
                // Everything below needs matrix cells, so other presentation objects stop here
                // after the assistant and view-option cases.
                if (!(anObject is AlfaMatrix))
                {
                    return;
                }
                AlfaMatrix aMatrix = (AlfaMatrix)anObject;
                string className = Cntx.GetClassName(anInfo.Reference);
                // Editing a note requires an inner cell. Row 0 and column 0 hold the axis headers
                // and are rejected.
                if (anInfo.Name.Equals("Notepad") || className.Equals("ITMapNotepad"))
                {
                    if (aMatrix.CurrentCell == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Select a cell."));
                    }
                    int row = aMatrix.CurrentCell.Row;
                    int col = aMatrix.CurrentCell.Column;
                    if (col <= 0 || row <= 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("You must select a valid cell."));
                    }
                    // The header item above the cell and the header item left of it give the
                    // cell's axis objects. In XY the column header is the X object and the row
                    // header the Y object; YX swaps them.
                    AlfaMatrixCell colCell = aMatrix.GetCell(row, 0);
                    AlfaMatrixCell rowCell = aMatrix.GetCell(0, col);
                    AlfaReference XObj = rowCell.Items[0].Reference;
                    AlfaReference YObj = colCell.Items[0].Reference;
                    if (map.Axis == "YX")
                    {
                        XObj = colCell.Items[0].Reference;
                        YObj = rowCell.Items[0].Reference;
                    }
                    // A note belongs to the map's owner and not to the map: the strategy, master
                    // plan or project, reached through the view first when needed.
                    // ClearCellNotepad and CreateNotepadItems resolve the owner the same way, and
                    // all three must agree for notes to be found.
                    AlfaReference nRef = anObject.BaseReference;
                    className = Cntx.GetClassName(nRef);
                    if (className == "ITMapView")
                    {
                        nRef = Cntx.GetRefValue(nRef, "ITMap");
                        className = Cntx.GetClassName(nRef);
                    }
                    switch (className)
                    {
                        case "ITStrategyMap":
                            nRef = Cntx.GetRefValue(nRef, "ITStrategy");
                            break;
                        case "ITMasterPlanMap":
                            nRef = Cntx.GetRefValue(nRef, "ITMasterPlan");
                            break;
                        case "ITSolutionMap":
                            nRef = Cntx.GetRefValue(nRef, "Project");
                            break;
                    }
                    // The temporary instance carries the owner and the two axis objects, and the
                    // edit dialog opens on it.
                    AlfaInstance inst1 = Cntx.CreateTmpInstance("CntxITMapNotepad");
                    inst1.PutValue("BASE", nRef);
                    inst1.PutValue("XObject", XObj);
                    inst1.PutValue("YObject", YObj);
                    anInfo.Instance = inst1;
                    return;
                }
                // All other edits are tagged with the ITMap viewpoint through Globals; only axis
                // quick edit also receives the map itself.
                anObject.Globals["ViewPoint"] = "ITMap";
                if (anInfo.Name == "AxisesQuickEdit")
                {
                    anObject.Globals["ITMap"] = map;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnAfterEdit</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        ///<param name="bRes">Edit result</param>
        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                // After a confirmed appraisal edit the automatic indicator of the edited reference
                // is recomputed. The return skips the view-option refresh.
                if (bRes && anInfo.Instance != null && anInfo.Instance.Class.Name.Equals("BusinessAppraisal"))
                {
                    EvaluationManager eval = new EvaluationManager(Cntx);
                    eval.ComputeAutoIndicator(anInfo.Reference);
                    return;
                }
                // View options change the context instance, so the view is refreshed to apply
                // them.
                if (anInfo.Name.Equals("ViewOptions"))
                {
                    anObject.View.UpdateContextInstance();
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnGetSelector</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string name = anInfo.Button.Name;
                // Copy targets for a row are the map's Y objects minus the current selection.
                // Organization maps keep them in YObjects1 and product maps in YObjects2.
                if (name == "CopyRow")
                {
                    // Nothing can be copied when the map has no support states.
                    if (map.States == null || map.States.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("There are no business supports to be copied."));
                    }
                    AlfaRefArray yrefs = Cntx.GetRefArrayValue(anObject.BaseReference, "YObjects1");
                    if (map.YClass == "Product")
                    {
                        yrefs = Cntx.GetRefArrayValue(anObject.BaseReference, "YObjects2");
                    }
                    // Removing the selection keeps the source rows out of the target list.
                    yrefs = yrefs.Difference(anObject.GetSelection());
                    if (yrefs.Count > 0)
                    {
                        AlfaDataSet ds = CommonUtil.GetDataSetEx(Cntx, yrefs, "Name", "");
                        ds.Caption = "Select Target Rows";
                        anInfo.SelectorInfo.DataSet = ds;
                        anInfo.SelectorInfo.SelectableClasses.Clear();
                        // The selectable classes are rebuilt from the offered rows so that any of
                        // them can be picked in the selector.
                        for (int i = 0; i < ds.Count; i++)
                        {
                            anInfo.SelectorInfo.SelectableClasses.Adjoin(Cntx.GetClassName(ds[i].Reference));
                        }
                        return;
                    }
                    // Reached only when every Y object was removed as part of the selection or the
                    // list was empty.
                    throw new AlfaSolutionException(SolTr.Translate("There are no target rows to be copied."));
                }
                else if (name == "CopyColumn")
                {
                    if (map.States == null || map.States.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("There are no business supports to be copied."));
                    }
                    // Process maps keep X objects in XObjects1 and domain maps in XObjects2.
                    AlfaRefArray xrefs = Cntx.GetRefArrayValue(anObject.BaseReference, "XObjects1");
                    if (map.XClass == "Domain")
                    {
                        xrefs = Cntx.GetRefArrayValue(anObject.BaseReference, "XObjects2");
                    }
                    xrefs = xrefs.Difference(anObject.GetSelection());
                    if (xrefs.Count > 0)
                    {
                        // Columns are labelled "LevelID. Name". For example, LevelID "2" and Name
                        // "Sales" are joined into "2. Sales" in the Name column.
                        AlfaDataSet ds = CommonUtil.GetDataSetEx(Cntx, xrefs, "LevelID,Name", "");
                        ds.JoinColumns("LevelID,Name", "Name", ". ");
                        ds.Caption = "Select Target Columns";
                        anInfo.SelectorInfo.DataSet = ds;
                        anInfo.SelectorInfo.SelectableClasses.Clear();
                        for (int i = 0; i < ds.Count; i++)
                        {
                            anInfo.SelectorInfo.SelectableClasses.Adjoin(Cntx.GetClassName(ds[i].Reference));
                        }
                        return;
                    }
                    // Reached only when no target column remains; button names other than the two
                    // copy buttons leave the selector untouched.
                    throw new AlfaSolutionException(SolTr.Translate("There are no target columns to be copied."));
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>OnMoveItem</summary>
        ///<category>PresentationObjectHandler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="In" name="anInfo">Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public virtual void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaActionDropInfo dest = (AlfaActionDropInfo)anInfo.Argument;
                // There are three cases. A drag within header row 0 reorders X columns, a drag
                // within header column 0 reorders Y rows, and anything else moves or copies a
                // support between inner cells. Subtracting the fixed counts gives axis positions:
                // with FixedColCount 1, a drag from column 3 to column 5 gives fromCol 2 and toCol
                // 4.
                if (anInfo.Row == 0 && dest.Row == 0 && anInfo.Column >= anObject.FixedColCount && dest.Column >= anObject.FixedColCount)
                {
                    int fromCol = anInfo.Column - anObject.FixedColCount;
                    int toCol = dest.Column - anObject.FixedColCount;
                    if (anInfo.Column != dest.Column)
                    {
                        // The map decides whether its X order may change, for example when it is
                        // derived from another structure; a refusal is reported as an error.
                        if (!map.IsXObjectMoveable())
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Object can not be moved."));
                        }
                        ITMap.MoveAxisObject(Cntx, mapRef, anInfo.Reference, fromCol, toCol);
                    }
                    return;
                }
                else if (anInfo.Column == 0 && dest.Column == 0 && anInfo.Row >= anObject.FixedRowCount && dest.Row >= anObject.FixedRowCount)
                {
                    int fromRow = anInfo.Row - anObject.FixedRowCount;
                    int toRow = dest.Row - anObject.FixedRowCount;
                    if (anInfo.Row != dest.Row)
                    {
                        // Y reordering is checked separately from X, so one axis can be fixed
                        // while the other moves.
                        if (!map.IsYObjectMoveable())
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Object can not be moved."));
                        }
                        ITMap.MoveAxisObject(Cntx, mapRef, anInfo.Reference, fromRow, toRow);
                    }
                    return;
                }
                else
                {
                    // The grid position from dest is what reaches the map calls as fromRow and
                    // fromCol; the position from anInfo is only used in the bounds and no-op
                    // checks.
                    int fromRow = dest.Row - anObject.FixedRowCount;
                    int fromCol = dest.Column - anObject.FixedColCount;
                    int toRow = anInfo.Row - anObject.FixedRowCount;
                    int toCol = anInfo.Column - anObject.FixedColCount;
                    // A negative index means a header or blueprint cell is involved, and such a
                    // move is invalid.
                    if (fromRow >= 0 && fromCol >= 0 && toRow >= 0 && toCol >= 0)
                    {
                        // Dropping a support back on its own cell does nothing.
                        if (fromRow == toRow && fromCol == toCol)
                        {
                            return;
                        }
                        AlfaReference obj = anInfo.Reference;
                        // Its result is not read, so only an exception from it can stop the
                        // change. Note the argument order: CanAddObject takes row then column,
                        // while MoveState and CopyState take column then row.
                        map.CanAddObject(obj, AlfaReference.Empty, fromRow, fromCol);
                        // The drop's Copy flag chooses CopyState, which keeps the original, over
                        // MoveState.
                        if (!dest.Copy)
                        {
                            map.MoveState(obj, fromCol, fromRow);
                            return;
                        }
                        map.CopyState(obj, fromCol, fromRow);
                        return;
                    }
                    throw new AlfaSolutionException(SolTr.Translate("Invalid operation."));
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Reports whether a strategic support exists for the same strategy, X object, Y object and
        /// ICT object. A reference that is not an ICTObject is first replaced by its ICTObject
        /// value, and an empty result gives false.
        /// </summary>
        private bool CheckStrategyComplience(AlfaReference aStrategyRef, AlfaReference xRef, AlfaReference yRef, AlfaReference anObjRef)
        {
            if (map == null)
            {
                return false;
            }
            int clId = Cntx.GetClassId("ICTObject");
            if (anObjRef.ClassId != clId)
            {
                anObjRef = Cntx.GetRefValue(anObjRef, "ICTObject");
            }
            if (anObjRef.IsEmpty)
            {
                return false;
            }
            AlfaSql sql = new AlfaSql("StrategicBusinessSupport", "Object");
            // All four conditions are combined with AND in the query's prefix form, with each
            // reference quoted as text.
            sql.Where = "(AND ITStrategy Contains '" + aStrategyRef + "' XObject Contains '" + xRef + "' YObject Contains '" + yRef + "' Object Contains '" + anObjRef + "')";
            AlfaDataSet Ds = Cntx.GetDataSet(sql);
            if (Ds.Count > 0)
            {
                return true;
            }
            return false;
        }

        ///<summary> SetButtons </summary>
        ///<param name="anObj"> Object </param>
        protected virtual void SetButtons(AlfaPresentationObject anObject)
        {
            // With no map every button is disabled and no other rule applies.
            if (map == null)
            {
                anObject.EnableAllButtons(false);
                return;
            }
            // In notepad mode the buttons are not re-enabled and keep whatever state they already
            // had; the rules below then only disable or hide.
            if (!map.ShowNotepad)
            {
                anObject.EnableAllButtons(true);
            }
            bool bXMove = map.IsXObjectMoveable();
            bool bYMove = map.IsYObjectMoveable();
            // Quick axis editing is useful only when at least one axis may be reordered.
            if (!bXMove && !bYMove)
            {
                anObject.EnableButton("AxisesQuickEdit", false);
            }
            // Supports need both an X and a Y object to sit between, so their creation buttons are
            // disabled when either axis is empty.
            if (map.XObjects == null || map.XObjects.Count == 0 || map.YObjects == null || map.YObjects.Count == 0)
            {
                anObject.EnableButton("&ICTObject", false);
                anObject.EnableButton("&ICTObjectVirtual", false);
                anObject.EnableButton("&Application", false);
                anObject.EnableButton("&BusinessSupport", false);
            }
            AlfaButton button = anObject.FindButtonByName("GenerateXml");
            // The XML button is hidden when the model has no expand manager or when it is in
            // expanded mode.
            if (button != null && (Cntx.ModelSource.ExpandManager == null || Cntx.ModelSource.ExpandManager.IsExpand))
            {
                button.Visible = false;
            }
            AlfaButton button2 = anObject.FindButtonByName("AddProcess");
            AlfaButton button3 = anObject.FindButtonByName("AddDomain");
            // Process maps offer adding processes and hide adding domains, and every other X class
            // does the reverse.
            if (button2 != null)
            {
                if (map.XClass == "Process")
                {
                    button2.Visible = true;
                }
                else
                {
                    button2.Visible = false;
                }
            }
            if (button3 != null)
            {
                if (map.XClass == "Process")
                {
                    button3.Visible = false;
                }
                else
                {
                    button3.Visible = true;
                }
            }
            button2 = anObject.FindButtonByName("AddOrganization");
            button3 = anObject.FindButtonByName("AddProduct");
            // AddOrganization visibility is only set when both buttons exist, while AddProduct is
            // handled on its own below.
            if (button2 != null && button3 != null)
            {
                if (map.YClass == "Organization")
                {
                    button2.Visible = true;
                }
                else
                {
                    button2.Visible = false;
                }
            }
            if (button3 != null)
            {
                if (map.YClass == "Organization")
                {
                    button3.Visible = false;
                }
                else
                {
                    button3.Visible = true;
                }
            }
            // Inventory buttons need the ShowInventory context flag, a map that is not a blueprint
            // and notepad mode off. The provider checks further down can still hide OBS_APP and
            // OBS_ORG afterwards.
            bool val = Cntx.GetBoolValue(anObject.ContextReference, "ShowInventory");
            button2 = anObject.FindButtonByName("&OBS_APP");
            if (button2 != null)
            {
                button2.Visible = val && !map.IsBluePrint && !map.ShowNotepad;
            }
            button2 = anObject.FindButtonByName("&OBS_ORG");
            if (button2 != null)
            {
                button2.Visible = val && !map.IsBluePrint && !map.ShowNotepad;
            }
            button2 = anObject.FindButtonByName("CreateOperationalBusinessSupport");
            if (button2 != null)
            {
                button2.Visible = val && !map.IsBluePrint && !map.ShowNotepad;
            }
            // Toggle buttons show the current context flags as checked states.
            bool oper = Cntx.GetBoolValue(anObject.ContextReference, "OperationalView");
            anObject.SetButtonCheckState("OperationalView", oper);
            oper = Cntx.GetBoolValue(anObject.ContextReference, "TacticalView");
            anObject.SetButtonCheckState("TacticalView", oper);
            oper = Cntx.GetBoolValue(anObject.ContextReference, "CompareMode");
            anObject.SetButtonCheckState("CompareMode", oper);
            // Map is never null here because of the early return above. Each support level (SBS,
            // TBS, OBS) hides the provider buttons whose class is missing from the map
            // definition's provider list.
            if (map != null)
            {
                if (!map.MapDef.SBSProviders.Contains("ICTObject"))
                {
                    button2 = anObject.FindButtonByName("&SBS_ICTO");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.SBSProviders.Contains("ICTObjectVirtual"))
                {
                    button2 = anObject.FindButtonByName("&SBS_ICTOV");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.SBSProviders.Contains("OrgaUnit"))
                {
                    button2 = anObject.FindButtonByName("&SBS_ORG");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.SBSProviders.Contains("SystemBuildingBlock"))
                {
                    button2 = anObject.FindButtonByName("&SBS_SBB");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.TBSProviders.Contains("ICTObject"))
                {
                    button2 = anObject.FindButtonByName("&TBS_ICTO");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.TBSProviders.Contains("ICTObjectVirtual"))
                {
                    button2 = anObject.FindButtonByName("&TBS_ICTOV");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.TBSProviders.Contains("OrgaUnit"))
                {
                    button2 = anObject.FindButtonByName("&TBS_ORG");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.TBSProviders.Contains("SystemBuildingBlock"))
                {
                    button2 = anObject.FindButtonByName("&TBS_SBB");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.TBSProviders.Contains("Application"))
                {
                    button2 = anObject.FindButtonByName("&TBS_APP");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.OBSProviders.Contains("Application"))
                {
                    button2 = anObject.FindButtonByName("&OBS_APP");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                if (!map.MapDef.OBSProviders.Contains("OrgaUnit"))
                {
                    button2 = anObject.FindButtonByName("&OBS_ORG");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
                // The appraisal button is hidden when appraisals are switched off in the map
                // definition.
                if (!map.MapDef.BusinessAppraisalDef.IsActive)
                {
                    button2 = anObject.FindButtonByName("&BusinessAppraisal");
                    if (button2 != null)
                    {
                        button2.Visible = false;
                    }
                }
            }
        }

        ///<summary> Create Service decoration </summary>
        ///<param anObj="Writebale"> The matrix</param>
        ///<param anItem="Writebale"> The matric item </param>
        ///<param aStateRef="In">The item aStateRef</param>
        ///<param anObjRef="In">The item anObjRef</param>
        ///<param xRef="In">The xRef</param>
        public void CreateServiceDecoration(AlfaMatrix anObject, AlfaMatrixItem anItem, AlfaReference aStateRef, AlfaReference anObjRef, AlfaReference xRef)
        {
            if (map == null)
            {
                return;
            }
            // Gauges appear only when the map shows services and the state has a BusinessServices
            // relation row.
            if (!map.ShowServices)
            {
                return;
            }
            AlfaDataSet ds = Cntx.GetRelationsDataSet(aStateRef, "BusinessServices");
            if (ds.Count == 0)
            {
                return;
            }
            string aClass = Cntx.GetClassName(anObjRef);
            int totalServices = 0;
            // The denominator is the number of services the provider can offer: services it
            // provides plus services routed through it. A virtual provider uses the X axis object
            // instead and counts the services whose Provider is that object.
            if (!aClass.Equals("ICTObjectVirtual"))
            {
                totalServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, anObjRef).Count;
                AlfaRefArray refArray = Cntx.GetRefArrayValue(anObjRef, "RoutedServices");
                totalServices += refArray.Count;
            }
            else
            {
                anObjRef = xRef;
                AlfaSql sqlz = new AlfaSql("BusinessService", "");
                sqlz.Where = "Provider Contains '" + anObjRef + "'";
                totalServices = Cntx.GetDataSet(sqlz).Count;
            }
            // A zero total returns before the division below, so no gauge is drawn.
            if (totalServices == 0)
            {
                return;
            }
            // The gauge is the share of offered services used by this support, taken from the
            // first relation row. For example, 3 of 12 services gives 3 / 12 × 100 = 25.
            float percent = ds.GetRefArray(0, "BusinessServices").Count * 1f / (totalServices * 1f) * 100f;
            anItem.GaugeColor = Color.Blue;
            anItem.GaugeValue = percent;
            // ShowDetails makes the cell draw the gauge.
            anObject.GetCell(anItem.Row, anItem.Column).ShowDetails = true;
        }

        ///<summary> Creates the item attributes </summary>
        ///<param anItem="Writebale"> The Item </param>
        ///<param anObjState="In">The item anObjState</param>
        ///<param aBSState="In">The item aBSState</param>
        public void CreateItemAttributes(AlfaMatrixItem anItem, string anObjState, string aBSState, string anAspectStr)
        {
            string val = "";
            // Attribute slot 0 shows the object state and the support state abbreviations. With
            // both present they are separated by three spaces; with only the object state it
            // stands alone. With only the support state, ten spaces pad it so it lines up under
            // the second column.
            if (anObjState != "" && aBSState != "")
            {
                val = ObjectStateManager.GetStateAbbreviation(Cntx, anObjState) + "   " + ObjectStateManager.GetStateAbbreviation(Cntx, aBSState);
            }
            if (aBSState == "")
            {
                val = ObjectStateManager.GetStateAbbreviation(Cntx, anObjState);
            }
            // When both states are empty, this last branch still runs, so the attribute holds the
            // padding plus whatever abbreviation an empty name yields.
            if (anObjState == "")
            {
                val = "          " + ObjectStateManager.GetStateAbbreviation(Cntx, aBSState);
            }
            if (val != "")
            {
                anItem.AddAttribute(new MatrixAttribute(val, 0));
            }
            if (!string.IsNullOrEmpty(anAspectStr))
            {
                // Aspects are comma separated. Up to three go in slot 1, and any more go in slot
                // 2. For example, "A,B,C,D,E" gives "A,B,C" and "D,E", while exactly three stay in
                // slot 1.
                AlfaStrArray sa = new AlfaStrArray(anAspectStr, ',');
                if (sa.Count > 3)
                {
                    val = new AlfaStrArray(sa.GetRange(0, 3)).ToCommaString();
                    anItem.AddAttribute(new MatrixAttribute(val, 1));
                    val = new AlfaStrArray(sa.GetRange(3, sa.Count - 3)).ToCommaString();
                    anItem.AddAttribute(new MatrixAttribute(val, 2));
                }
                else
                {
                    anItem.AddAttribute(new MatrixAttribute(anAspectStr, 1));
                }
                bAspects = true;
            }
        }

        /// <summary>Create a legend</summary>
        ///<param name="anObj">Object</param>
        ///<category>ITMap_Handler</category>
        ///<returns>POLegend</returns>
        ///<exception cref="AlfaSolutionException"></exception>
        public virtual AlfaPOLegend CreateLegend(AlfaMatrix anObject)
        {
            // A fresh map definition supplies the level colours, while map.MapDef supplies the
            // blueprint colour and fonts, so both must hold the same settings for the legend to
            // match the cells.
            ITMapDef mapDef = ITMapDef.CreateMapDef(Cntx);
            AlfaPOLegend legend = anObject.CreateLegend();
            legend.Layout = AlfaPOLegendLayoutType.Vertical;
            AlfaPOLegendGroup group = legend.CreateGroup();
            group.Text = SolTr.Translate("Business Supports");
            group.ColumnCount = 5;
            // The blueprint swatch appears only when the map has a blueprint.
            if (!map.BluePrintRef.IsEmpty)
            {
                group.CreateRectangle(SolTr.Translate("Blueprint"), map.MapDef.BluePrintBColor);
            }
            group.CreateRectangle(SolTr.Translate("Strategy"), mapDef.GetStrategy_BColor(anObject));
            // Strategy maps show only the strategy level. Other maps add tactic and operation, and
            // solution maps also add solution and retired solution.
            if (!(map is ITStrategyMap))
            {
                group.CreateRectangle(SolTr.Translate("Tactic"), mapDef.GetTactic_BColor(anObject));
                group.CreateRectangle(SolTr.Translate("Operation"), mapDef.GetOperation_BColor(anObject));
            }
            if (map is ITSolutionMap)
            {
                group.CreateRectangle(SolTr.Translate("Solution"), mapDef.GetSolution_BColor(anObject));
                group.CreateRectangle(SolTr.Translate("Solution (retired)"), mapDef.GetSolutionRetired_BColor(anObject));
            }
            if (map != null)
            {
                // Each colour rule used on the map gets a swatch unless its colour is Color.Empty.
                AlfaStrArray colorrules = map.GetUsedColorRules();
                for (int i = 0; i < colorrules.Count; i++)
                {
                    Color c = map.GetUsedColor(colorrules[i]);
                    if (c != Color.Empty)
                    {
                        group.CreateRectangle(colorrules[i], c);
                    }
                }
            }

            group = legend.CreateGroup();
            group.ColumnCount = 3;
            group.Text = SolTr.Translate("Object States");
            // Plan, active and retired states each get a box with their abbreviation, captioned
            // with the translated name, and only when that state is defined.
            ObjectPhase statedef = ObjectStateManager.GetPlanStateDef(Cntx);
            if (statedef != null)
            {
                string name = statedef.Name;
                string txt = ObjectStateManager.GetStateAbbreviation(Cntx, name);
                AlfaPOLegendItem matrixLegendItem = group.CreateRectangleWithCaption(statedef.NameTr, txt, Color.White, Color.Black, AlfaMilestoneShape.Rectangle);
                matrixLegendItem.Hint = statedef.Hint;
            }
            statedef = ObjectStateManager.GetActiveStateDef(Cntx);
            if (statedef != null)
            {
                string name2 = statedef.Name;
                string txt2 = ObjectStateManager.GetStateAbbreviation(Cntx, name2);
                AlfaPOLegendItem matrixLegendItem = group.CreateRectangleWithCaption(statedef.NameTr, txt2, Color.White, Color.Black, AlfaMilestoneShape.Rectangle);
                matrixLegendItem.Hint = statedef.Hint;
            }
            statedef = ObjectStateManager.GetRetiredStateDef(Cntx);
            if (statedef != null)
            {
                string name3 = statedef.Name;
                string txt3 = ObjectStateManager.GetStateAbbreviation(Cntx, name3);
                group.CreateRectangleWithCaption(statedef.NameTr, txt3, Color.White, Color.Black, AlfaMilestoneShape.Rectangle).Hint = statedef.Hint;
            }
            // The aspects group appears only when the map uses aspects, and each entry is
            // captioned "Class: Name" with the short name in the box.
            ITMapAspectNameArray aspects2 = map.GetUsedAspects();
            if (aspects2.Count > 0)
            {
                group = legend.CreateGroup();
                group.ColumnCount = 1;
                group.Text = SolTr.Translate("Aspects");
                group.Layout = AlfaPOLegendLayoutType.Vertical;
                for (int i = 0; i < aspects2.Count; i++)
                {
                    ITMapAspectName ana = aspects2[i];
                    group.CreateRectangleWithCaption(Tr.TranslateMM(ana.ClassName) + ": " + ana.Name, ana.ShortName, Color.White, Color.DarkGray, AlfaMilestoneShape.Rectangle);
                }
            }
            // The time group needs both dates from CreateTimeInfo, so a legend built before it, or
            // with no dated items, has no time group.
            if (map != null && map.ShowTimeInfo && gStart != DateTime.MinValue && gEnd != DateTime.MinValue)
            {
                group = legend.CreateGroup();
                group.Text = SolTr.Translate("Time Info");
                group.ColumnCount = 2;
                group.CreateRectangleWithCaption("-", gStart.ToShortDateString(), Color.White, Color.DarkGray, AlfaMilestoneShape.Rectangle);
                group.CreateRectangleWithCaption("", gEnd.ToShortDateString(), Color.White, Color.DarkGray, AlfaMilestoneShape.Rectangle);
            }
            // Indicator groups are appended last. The fonts are cloned so the matrix holds its own
            // Font objects separate from the map definition's.
            AddIndicatorLegend(anObject);
            anObject.ItemFont = (Font)map.MapDef.ItemFont.Clone();
            anObject.DecorationFont = (Font)map.MapDef.DecorationFont.Clone();
            anObject.AttributeFont = (Font)map.MapDef.AttributeFont.Clone();
            return legend;
        }

        ///<summary> Creates the time info </summary>
        ///<param anObj="Writebale"> The matrix </param>
        public void CreateTimeInfo(AlfaMatrix anObject)
        {
            // The range is reset first so a range from an earlier build cannot remain when time
            // info is off or no dates are found.
            gStart = DateTime.MinValue;
            gEnd = DateTime.MinValue;
            if (map == null || !map.ShowTimeInfo)
            {
                return;
            }
            // First pass: the earliest start and the latest end among items tagged with
            // StartEndObject. MinValue counts as unset and is skipped, so the two bounds may come
            // from different items.
            for (int i = 0; i < anObject.Cells.Count; i++)
            {
                AlfaMatrixCell cell = anObject.Cells[i];
                if (cell.Items == null)
                {
                    continue;
                }
                for (int j = 0; j < cell.Items.Count; j++)
                {
                    AlfaMatrixItem item = cell.Items[j];
                    if (!(item.Tag is StartEndObject))
                    {
                        continue;
                    }
                    StartEndObject timeInfo = (StartEndObject)item.Tag;
                    if (timeInfo.Start != DateTime.MinValue && (gStart == DateTime.MinValue || timeInfo.Start < gStart))
                    {
                        gStart = timeInfo.Start;
                    }
                    if (timeInfo.End != DateTime.MinValue && (gEnd == DateTime.MinValue || timeInfo.End > gEnd))
                    {
                        gEnd = timeInfo.End;
                    }
                }
            }
            // Bars are drawn only when both bounds exist and start is before end, which also keeps
            // the total span above zero for the divisions below.
            if (!(gStart == DateTime.MinValue) && !(gEnd == DateTime.MinValue) && !(gStart >= gEnd))
            {
                TimeSpan totalt = gEnd.Subtract(gStart);
                for (int k = 0; k < anObject.Cells.Count; k++)
                {
                    AlfaMatrixCell cell2 = anObject.Cells[k];
                    if (cell2.Items == null)
                    {
                        continue;
                    }
                    for (int l = 0; l < cell2.Items.Count; l++)
                    {
                        AlfaMatrixItem item2 = cell2.Items[l];
                        if (!(item2.Tag is StartEndObject))
                        {
                            continue;
                        }
                        StartEndObject timeInfo2 = (StartEndObject)item2.Tag;
                        // Items missing either date get no bar, and ShowDetails is turned on only
                        // for cells that contain a bar.
                        if (!(timeInfo2.Start == DateTime.MinValue) && !(timeInfo2.End == DateTime.MinValue))
                        {
                            cell2.ShowDetails = true;
                            TimeSpan offsett = timeInfo2.Start.Subtract(gStart);
                            TimeSpan durationt = timeInfo2.End.Subtract(timeInfo2.Start);
                            // Offset and width are fractions of the whole range in days. E.g.
                            // range of 100 days, item from day 20 to day 50: offset 0.2, width
                            // 0.3. Parts of a day are counted, so a range under one day works too.
                            item2.DetailsOffset = (float)(offsett.TotalDays / totalt.TotalDays);
                            item2.DetailsWidth = (float)(durationt.TotalDays / totalt.TotalDays);
                        }
                    }
                }
            }
        }

        ///<summary> Gets the class b color </summary>
        ///<param anObj="In"> The Object </param>
        ///<param aRef="In"> The A reference </param>
        ///<param aStereotype="In"> The A stereotype </param>
        ///<returns>System.Drawing.Color</returns>
        protected Color GetClassBColor(AlfaPresentationObject anObject, AlfaReference aRef, string aStereotype)
        {
            // Unless the definition asks for class colours, the four support levels use the level
            // colours. Any other reference, or class colours on, uses the class settings for the
            // class name and stereotype, and white when no settings exist.
            if (!map.MapDef.UseSupportClassColor)
            {
                if (aRef.ClassId == iSBS)
                {
                    return map.MapDef.GetStrategy_BColor(anObject);
                }
                if (aRef.ClassId == iTBS)
                {
                    return map.MapDef.GetTactic_BColor(anObject);
                }
                if (aRef.ClassId == iOBS)
                {
                    return map.MapDef.GetOperation_BColor(anObject);
                }
                if (aRef.ClassId == iSolBS)
                {
                    return map.MapDef.GetSolution_BColor(anObject);
                }
            }
            string className = anObject.ModelSource.Context.GetClassName(aRef);
            AlfaClassSettings cset = anObject.ModelSource.Solution.GetClassSettings(className, aStereotype);
            if (cset != null)
            {
                return cset.BackColor;
            }
            return Color.White;
        }

        ///<summary> Gets the class b color </summary>
        ///<param anObj="In"> The Object </param>
        ///<param aRef="In"> The A reference </param>
        ///<param aStereotype="In"> The A stereotype </param>
        ///<returns>System.Drawing.Color</returns>
        protected Color GetClassFColor(AlfaPresentationObject anObject, AlfaReference aRef, string aStereotype)
        {
            // Foreground counterpart of GetClassBColor with the same order of checks; the fallback
            // is black.
            if (!map.MapDef.UseSupportClassColor)
            {
                if (aRef.ClassId == iSBS)
                {
                    return map.MapDef.GetStrategy_FColor(anObject);
                }
                if (aRef.ClassId == iTBS)
                {
                    return map.MapDef.GetTactic_FColor(anObject);
                }
                if (aRef.ClassId == iOBS)
                {
                    return map.MapDef.GetOperation_FColor(anObject);
                }
                if (aRef.ClassId == iSolBS)
                {
                    return map.MapDef.GetSolution_FColor(anObject);
                }
            }
            string className = anObject.ModelSource.Context.GetClassName(aRef);
            AlfaClassSettings cset = anObject.ModelSource.Solution.GetClassSettings(className, aStereotype);
            if (cset != null)
            {
                return cset.ForeColor;
            }
            return Color.Black;
        }

        /// <summary>ExcludeObject</summary>
        ///<param name="anObj">Object</param>
        ///<param name="anInfo">Action info</param>
        ///<category>ITMap_Handler</category>
        protected void ExcludeObject(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // This local shadows the mapRef field and uses the base reference directly, so for a
            // view the hidden lists are stored on the view instance.
            AlfaReference mapRef = anObject.BaseReference;
            string aClass = Cntx.GetClassName(anInfo.Reference);
            // Each class has its own hidden list: processes and domains use the X lists 1 and 2,
            // organization units and products use the Y lists 1 and 2, and provider objects use
            // HiddenObjects.
            switch (aClass)
            {
                case "BusinessProcess":
                    Cntx.AddRelation(mapRef, "HiddenXObjects1", anInfo.Reference);
                    return;
                case "Domain":
                    Cntx.AddRelation(mapRef, "HiddenXObjects2", anInfo.Reference);
                    return;
                case "OrgaUnit":
                    Cntx.AddRelation(mapRef, "HiddenYObjects1", anInfo.Reference);
                    return;
                case "MarketProduct":
                    Cntx.AddRelation(mapRef, "HiddenYObjects2", anInfo.Reference);
                    return;
                case "ICTObject":
                case "ICTObjectVirtual":
                case "Application":
                    Cntx.AddRelation(mapRef, "HiddenObjects", anInfo.Reference);
                    return;
                // Excluding a support hides its provider object, not the support itself. Classes
                // not listed are ignored.
                case "BusinessSupport":
                case "StrategicBusinessSupport":
                case "TacticalBusinessSupport":
                    {
                        AlfaReference bsRef = Cntx.GetRefValue(anInfo.Reference, "Object");
                        Cntx.AddRelation(mapRef, "HiddenObjects", bsRef);
                        break;
                    }
            }
        }

        /// <summary>Use color map</summary>
        ///<param name="aMatrix">Matrix</param>
        ///<category>ITMap_Utility</category>
        protected void SetItemsCustomColor(AlfaMatrix aMatrix)
        {
            // Custom colours apply only when the map uses a colour map.
            if (map == null || !map.UseColorMap)
            {
                return;
            }
            for (int c = 0; c < aMatrix.ColCount; c++)
            {
                for (int r = 0; r < aMatrix.RowCount; r++)
                {
                    AlfaMatrixCell cell = aMatrix.GetCell(r, c);
                    if (cell == null)
                    {
                        continue;
                    }
                    // With ICT or application consolidation on, an item stands for its provider
                    // held in Reference1, so the colour is looked up for the provider. Empty
                    // references are skipped, and Color.Empty keeps the item's current colour.
                    for (int i = 0; i < cell.Items.Count; i++)
                    {
                        AlfaReference addRef = cell.Items[i].Reference;
                        if (map.ICTConsolidation || map.AppConsolidation)
                        {
                            addRef = cell.Items[i].Reference1;
                        }
                        if (!addRef.IsEmpty)
                        {
                            Color c2 = map.GetCustomColor(addRef);
                            if (c2 != Color.Empty)
                            {
                                cell.Items[i].BColor = c2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Create Xml for suppliers</summary>
        ///<param name="anObj">Object</param>
        ///<category>ITMap_Default</category>
        protected void GenerateXml(AlfaPresentationObject anObject)
        {
            if (map == null)
            {
                return;
            }
            // The matrix is written as UTF-8 XML into a memory buffer. Flush pushes buffered
            // output into the stream, and rewinding to position 0 lets the reader start at the
            // beginning.
            AlfaMatrix matrix = (AlfaMatrix)anObject;
            MemoryStream mstream = null;
            try
            {
                mstream = new MemoryStream(1024);
                AlfaXmlWriter writer = new AlfaXmlWriter(mstream, Encoding.UTF8);
                matrix.WriteXml(writer);
                writer.Flush();
                mstream.Position = 0L;
                new StreamReader(mstream).ReadToEnd();
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
            finally
            {
                // The stream is closed on success and on error; the null check covers a failure
                // before it was created.
                mstream?.Close();
            }
        }

        /// <summary>Set matrix size</summary>
        ///<param name="anObj">Object</param>
        ///<category>ITMap_Handler</category>
        protected void SetMatrixSize(AlfaMatrix anObject)
        {
            int cols = 0;
            int rows = 0;
            // Axis counts come from the map, and an empty or null axis counts as 0.
            if (!AlfaDataSet.IsNullOrEmpty(map.XObjects))
            {
                cols = map.XObjects.Count;
            }
            if (!AlfaDataSet.IsNullOrEmpty(map.YObjects))
            {
                rows = map.YObjects.Count;
            }
            // Blueprint lines are added only when there is at least one X column. For example, 4 X
            // objects, 3 Y objects and offset 2 give cols 4 and rows 5.
            if (cols > 0)
            {
                rows += bluePrintOffset;
            }
            if (map.Axis == "YX")
            {
                int tmp = cols;
                cols = rows;
                rows = tmp;
            }
            // One extra column and row are added for the headers. The example gives a width of 5
            // and a height of 6, and YX gives a width of 6 and a height of 5.
            anObject.MatrixSize = new Size(cols + 1, rows + 1);
            anObject.FixedColCount = 1;
            anObject.FixedRowCount = 1;
            // The blueprint lines join the fixed area, rows in XY and columns in YX. Offset 2
            // gives a fixed count of 3, so those lines act like headers when dragging and
            // detaching.
            if (bluePrintOffset != 0)
            {
                if (map.Axis.Equals("XY"))
                {
                    anObject.FixedRowCount = bluePrintOffset + 1;
                }
                else
                {
                    anObject.FixedColCount = bluePrintOffset + 1;
                }
            }
        }

        /// <summary>Creates the map items</summary>
        ///<param name="anObj">Object</param>
        ///<param name="aViewMode">View mode</param>
        ///<param name="xMove">X-axis movable</param>
        ///<param name="yMove">Y-axis movable</param>
        ///<param name="bTimeInfo">Time info boolean</param>
        ///<param name="bServiceInfo">Service info boolean</param>
        ///<category>ITMap_Handler</category>
        protected virtual void CreateMapItems(AlfaMatrix anObject, AppViewMode aViewMode, bool xMove, bool yMove, bool bTimeInfo, bool bServiceInfo)
        {
            anObject.AutoExtendHeightForIndicators = false;
            AlfaMatrixItem item = null;
            string iconText = "";
            // The corner cell shows the base object. Its picture falls back to the class picture,
            // using the stereotype that GetBaseRefImage returns through iconText.
            AlfaRefImage rImage = GetBaseRefImage(anObject, ref iconText);
            if (!rImage.Reference.IsEmpty)
            {
                item = anObject.CreateItem(0, 0, rImage);
                item.Picture = Cntx.ModelSource.GetInstanceIcon(rImage.Reference, "");
                if (item.Picture == "")
                {
                    item.Picture = map.MapDef.GetClassPicture(anObject, Cntx.GetClassName(anObject.BaseReference), iconText);
                }
                item.BColor = GetClassBColor(anObject, anObject.BaseReference, iconText);
                item.FColor = GetClassFColor(anObject, anObject.BaseReference, iconText);
            }
            if (map.XObjects != null)
            {
                // X objects go in row 0 at column i + 1, or in column 0 at row i + 1 for YX. Each
                // header cell's hint is the item text, which CreateCellHints later combines for
                // inner cells.
                for (int i = 0; i < map.XObjects.Count; i++)
                {
                    int iRow = 0;
                    int iCol = i + 1;
                    if (map.Axis == "YX")
                    {
                        int tmp = iCol;
                        iCol = iRow;
                        iRow = tmp;
                    }
                    rImage = map.GetAxisRefImage(map.XObjects, i, ref iconText);
                    item = anObject.CreateItem(iRow, iCol, rImage);
                    string aClass = Cntx.GetClassName(rImage.Reference);
                    item.Picture = map.GetObjectIcon(anObject, map.XObjects, i, iconText);
                    if (map.MapDef.UseAxisClassColor)
                    {
                        item.BColor = GetClassBColor(anObject, rImage.Reference, iconText);
                        item.FColor = GetClassFColor(anObject, rImage.Reference, iconText);
                    }
                    // Headers can only be dragged in normal view mode and only when that axis may
                    // move.
                    if (anObject.ViewMode == AppViewMode.Normal)
                    {
                        item.CanDrag = xMove;
                    }
                    item.Category = "XObject";
                    anObject.GetCell(item.Row, item.Column).Hint = item.Image;
                }
            }
            if (map.YObjects != null)
            {
                for (int j = 0; j < map.YObjects.Count; j++)
                {
                    // Y objects start after the blueprint lines: offset 2 and j 0 give row 3. In
                    // YX they sit in row 0 at column offset + j + 1.
                    int iRow2 = bluePrintOffset + j + 1;
                    int iCol2 = 0;
                    if (map.Axis == "YX")
                    {
                        int tmp2 = iCol2;
                        iCol2 = iRow2;
                        iRow2 = tmp2;
                    }
                    rImage = map.GetAxisRefImage(map.YObjects, j, ref iconText);
                    item = anObject.CreateItem(iRow2, iCol2, rImage);
                    string aClass = Cntx.GetClassName(rImage.Reference);
                    item.Picture = map.GetObjectIcon(anObject, map.YObjects, j, iconText);
                    if (map.MapDef.UseAxisClassColor)
                    {
                        item.BColor = GetClassBColor(anObject, rImage.Reference, iconText);
                        item.FColor = GetClassFColor(anObject, rImage.Reference, iconText);
                    }
                    if (anObject.ViewMode == AppViewMode.Normal)
                    {
                        item.CanDrag = yMove;
                    }
                    item.Category = "YObject";
                    anObject.GetCell(item.Row, item.Column).Hint = item.Image;
                }
            }
            // In notepad mode only hints and notes are shown, every inner cell accepts drops, and
            // no supports or blueprint items are created.
            if (map.ShowNotepad)
            {
                CreateCellHints(anObject);
                CreateNotepadItems(anObject);
                for (int r = 1; r < anObject.MatrixSize.Height; r++)
                {
                    for (int c = 1; c < anObject.MatrixSize.Width; c++)
                    {
                        anObject.GetCell(r, c).AllowedCategory = "BSCell";
                    }
                }
                return;
            }
            CreateBluePrintItems(anObject);
            // Blueprint rows (columns in YX) do not accept dropped supports.
            for (int r2 = 1 + (map.Axis == "YX" ? 0 : bluePrintOffset); r2 < anObject.MatrixSize.Height; r2++)
            {
                for (int c2 = 1 + (map.Axis == "YX" ? bluePrintOffset : 0); c2 < anObject.MatrixSize.Width; c2++)
                {
                    anObject.GetCell(r2, c2).AllowedCategory = "BSCell";
                }
            }
            // Each state row gives a provider object and its X and Y axis objects; states whose
            // axis objects are not on the map are skipped.
            AlfaDataSet yObjDs = map.States;
            if (AlfaDataSet.IsNullOrEmpty(yObjDs))
            {
                return;
            }
            int col3 = yObjDs.Columns.IndexOf("Object");
            int cXid = yObjDs.Columns.IndexOf("XObject");
            int cYid = yObjDs.Columns.IndexOf("YObject");
            for (int i2 = 0; i2 < yObjDs.Count; i2++)
            {
                AlfaReference objRef = yObjDs[i2].GetReference(col3);
                AlfaReference XObjRef = yObjDs[i2].GetReference(cXid);
                AlfaReference YObjRef = yObjDs[i2].GetReference(cYid);
                string BSClassName = Cntx.GetClassName(objRef);
                string stereoType = yObjDs.GetString(i2, "ObjectStereotype", false);
                string imgName = yObjDs.GetString(i2, "ObjectIcon", false);
                // Despite the names, iRow2 is the X index and iCol2 the Y index, both positions
                // within the axis lists.
                int iRow2 = map.XObjects.Rows.IndexOf(XObjRef);
                if (iRow2 == -1)
                {
                    continue;
                }
                int iCol2 = map.YObjects.Rows.IndexOf(YObjRef);
                if (iCol2 == -1)
                {
                    continue;
                }
                // A null image from GetStateImage means the state is not drawn.
                AlfaRefImage stateImage = GetStateImage(i2);
                if (!(stateImage == null))
                {
                    // Grid row = Y index + 1 + offset and column = X index + 1, swapped for YX.
                    // For example, X index 0, Y index 1 and offset 2 give row 4, column 1.
                    int tmp3 = iCol2 + 1 + bluePrintOffset;
                    int iCol3 = iRow2 + 1;
                    if (map.Axis == "YX")
                    {
                        int tmp4 = iCol3;
                        iCol3 = tmp3;
                        tmp3 = tmp4;
                    }
                    item = anObject.CreateItem(tmp3, iCol3, stateImage);
                    // Tag1 holds the state reference, Reference1 the provider, Reference2 the X
                    // object and Reference3 the Y object. Tag starts as the state's class id and
                    // is replaced by a StartEndObject when time info is on.
                    item.Tag1 = yObjDs[i2].Reference;
                    item.Reference1 = objRef;
                    item.Reference2 = XObjRef;
                    item.Reference3 = YObjRef;
                    item.Tag = yObjDs[i2].Reference.ClassId;
                    item.Picture = imgName;
                    if (item.Picture == "")
                    {
                        item.Picture = map.MapDef.GetClassPicture(anObject, BSClassName, stereoType);
                    }
                    item.BColor = GetClassBColor(anObject, yObjDs[i2].Reference, stereoType);
                    item.FColor = GetClassFColor(anObject, yObjDs[i2].Reference, stereoType);
                    string aspectSt = "";
                    if (yObjDs.GetColIndex("Aspect") != -1)
                    {
                        aspectSt = yObjDs.GetString(i2, "Aspect");
                    }
                    // Appraisals get category BA and cannot be dragged, and
                    // FillBusinessAppraisalItem replaces their text with an icon and indicators.
                    if (stateImage.Reference.ClassId == iBA)
                    {
                        item.Category = "BA";
                        item.CanDrag = false;
                        FillBusinessAppraisalItem(anObject, item, aspectSt);
                    }
                    else
                    {
                        // Supports are BS, plus ICTOVirtual when the provider is a virtual ICT
                        // object, and are draggable only in normal view mode.
                        item.Category = "BS";
                        if (objRef.ClassId == iICTVirtual)
                        {
                            item.Category = "BS,ICTOVirtual";
                        }
                        if (aViewMode == AppViewMode.Normal)
                        {
                            item.CanDrag = true;
                        }
                        // Without date columns a MinValue pair is stored, which CreateTimeInfo
                        // ignores.
                        if (bTimeInfo)
                        {
                            if (yObjDs.GetColIndex("StartDate") != -1 && yObjDs.GetColIndex("EndDate") != -1)
                            {
                                item.Tag = new StartEndObject(yObjDs.GetDate(i2, "StartDate"), yObjDs.GetDate(i2, "EndDate"));
                            }
                            else
                            {
                                item.Tag = new StartEndObject(DateTime.MinValue, DateTime.MinValue);
                            }
                        }
                        if (bServiceInfo)
                        {
                            CreateServiceDecoration(anObject, item, yObjDs[i2].Reference, objRef, XObjRef);
                        }
                        // UserData joins provider reference, state class id, aspect reference ("*"
                        // when aspects are ignored or absent) and category. Here the last
                        // separator is "_ " with a space, while CreateBluePrintItems uses "_", so
                        // keys from the two never coincide.
                        string aspRef = "*";
                        if (!map.IgnoreAspectsForJoining && yObjDs.GetColIndex("AspectRef") != -1)
                        {
                            aspRef = yObjDs.GetString(i2, "AspectRef");
                        }
                        item.UserData = objRef.ToString() + yObjDs[i2].Reference.ClassId + "_" + aspRef + "_ " + item.Category;
                        // State attributes appear only in vertical orientation with attributes
                        // enabled.
                        if (anObject.Orientation == POOrientation.Vertical && map.ShowAttributes)
                        {
                            string objSt = yObjDs.GetString(i2, "ObjectState", false);
                            string bSt = yObjDs.GetString(i2, "BSState", false);
                            CreateItemAttributes(item, objSt, bSt, aspectSt);
                        }
                    }
                    // Subclasses hook in here for both support and appraisal items; the default
                    // does nothing.
                    CompleteMapItemCreation(yObjDs, i2, item);
                }
            }
        }

        /// <summary>FillBusinessAppraisalItem</summary>
        ///<param aim="InOut" name="anObj">Object</param>
        ///<param aim="InOut" name="anItem">Item</param>
        ///<category>ITMap_Handler</category>
        protected void FillBusinessAppraisalItem(AlfaMatrix anObject, AlfaMatrixItem anItem, string anAspectStr)
        {
            // The item's text moves into its hint and the cell shows only the appraisal icon. With
            // both headers present the hint reads "text: row header / column header".
            string image = anItem.Image;
            anItem.Image = "";
            anItem.Picture = baIcon;
            AlfaMatrixItem rowItem = null;
            AlfaMatrixItem colItem = null;
            AlfaMatrixCell top = anObject.GetCell(0, anItem.Column);
            if (top != null && top.Items.Count > 0)
            {
                colItem = top.Items[0];
            }
            top = anObject.GetCell(anItem.Row, 0);
            if (top != null && top.Items.Count > 0)
            {
                rowItem = top.Items[0];
            }
            if (rowItem != null && colItem != null)
            {
                image = image + ": " + rowItem.Image + " / " + colItem.Image;
            }
            anItem.Hint = image;
            if (map.ShowAttributes)
            {
                // Aspect text goes in attribute slot 0 when attributes are shown.
                anItem.AddAttribute(new MatrixAttribute(anAspectStr, 0));
            }
            // Indicators come from the hash filled by ReadBusinessAppraisalIndicators; if that has
            // not run, or the appraisal has no entries, none are added.
            List<IndicatorInfo> indicators = baIndicatorHash[anItem.Reference] as List<IndicatorInfo>;
            if (indicators != null)
            {
                anItem.Indicators.AddRange(indicators);
            }
        }

        /// <summary>CreateCellHints</summary>
        ///<param aim="InOut" name="anObj">Matrix</param>
        ///<category>ITMap_Handler</category>
        protected void CreateCellHints(AlfaMatrix anObject)
        {
            // Inner cells with no hint get the column header's hint and the row header's hint on
            // two lines, so header hints must already be set.
            for (int col = 1; col < anObject.ColCount; col++)
            {
                for (int row = 1; row < anObject.RowCount; row++)
                {
                    int r = row;
                    int c = col;
                    AlfaMatrixCell cell = anObject.GetCell(r, c);
                    if (!(cell.Hint != ""))
                    {
                        AlfaMatrixCell topCell = anObject.GetCell(0, c);
                        AlfaMatrixCell leftCell = anObject.GetCell(r, 0);
                        if (topCell != null && leftCell != null)
                        {
                            cell.Hint = topCell.Hint + "\r\n" + leftCell.Hint;
                        }
                    }
                }
            }
        }

        ///<summary> Create BluePrint Items </summary>
        ///<param anObj="Writebale"> The matrix </param>
        protected void CreateBluePrintItems(AlfaMatrix anObject)
        {
            // Nothing is drawn without blueprint lines, blueprint states or blueprint Y objects.
            if (map == null || map.BluePrintOffset == 0)
            {
                return;
            }
            if (AlfaDataSet.IsNullOrEmpty(map.BluePrint.States))
            {
                return;
            }
            AlfaDataSet yObjDs = map.BluePrint.YObjects;
            if (AlfaDataSet.IsNullOrEmpty(yObjDs))
            {
                return;
            }
            // Blueprint Y objects fill the fixed lines from row 1 in column 0, or row 0 from
            // column 1 in YX, and take the blueprint colours.
            int iRow = 1;
            int iCol = 0;
            for (int i = 0; i < yObjDs.Count; i++)
            {
                AlfaMatrixItem item = null;
                string aClass = Cntx.GetClassName(yObjDs[i].Reference);
                string iconText = "";
                AlfaRefImage rImage3 = map.GetAxisRefImage(yObjDs, i, ref iconText);
                if (map.Axis == "XY")
                {
                    item = anObject.CreateItem(iRow, iCol, rImage3);
                }
                else
                {
                    item = anObject.CreateItem(iCol, iRow, rImage3);
                }
                item.Picture = map.GetObjectIcon(anObject, yObjDs, i, iconText);
                item.BColor = map.MapDef.BluePrintBColor;
                item.FColor = map.MapDef.BluePrintFColor;
                anObject.GetCell(item.Row, item.Column).Hint = item.Image;
                item.Category = "BluePrintYObject";
                // On a strategy map whose blueprint is not a strategy blueprint, categories get
                // the Tmp suffix.
                if (map is ITStrategyMap && !map.BluePrint.IsStrategyBluePrint)
                {
                    item.Category = "BluePrintYObjectTmp";
                }
                iRow++;
            }
            // Each blueprint state is placed in its blueprint row. Its blueprint X node is
            // expanded to the children and parents found in the blueprint X tree, and an item goes
            // in each of those that appears on this map's X axis.
            yObjDs = map.BluePrint.States;
            for (int i2 = 0; i2 < yObjDs.Count; i2++)
            {
                AlfaReference yRef = yObjDs.GetReference(i2, "XObject");
                if (yRef.IsEmpty)
                {
                    continue;
                }
                AlfaReference bsRef = yObjDs.GetReference(i2, "YObject");
                if (bsRef.IsEmpty)
                {
                    continue;
                }
                AlfaReference objRef = yObjDs.GetReference(i2, "Object");
                string BSClassName = Cntx.GetClassName(objRef);
                string stereoType = yObjDs.GetString(i2, "ObjectStereotype", false);
                string objName = yObjDs.GetString(i2, "ObjectName");
                string imgName = yObjDs.GetString(i2, "ObjectIcon");
                // The blueprint row index is 0-based. For example, index 0 and X index 2 give cell
                // (1, 3) in XY and (3, 1) in YX.
                iRow = map.BluePrint.YObjects.Rows.IndexOf(bsRef);
                if (iRow == -1)
                {
                    continue;
                }
                RefTreeNode node = map.BluePrint.XTree.FindNode(yRef);
                if (node == null)
                {
                    continue;
                }
                AlfaRefArray nodeRefs = new AlfaRefArray();
                node.GetAllChildren(nodeRefs);
                node.GetAllParents(nodeRefs);
                // A reference found both as child and parent would create two items in one cell,
                // so duplicates are removed first.
                nodeRefs.RemoveDuplications();
                for (int k = 0; k < nodeRefs.Count; k++)
                {
                    iCol = map.XObjects.Rows.IndexOf(nodeRefs[k]);
                    if (iCol == -1)
                    {
                        continue;
                    }
                    AlfaRefImage st = new AlfaRefImage(yObjDs[i2].Reference, objName);
                    AlfaMatrixItem item2 = null;
                    if (map.Axis == "XY")
                    {
                        item2 = anObject.CreateItem(iRow + 1, iCol + 1, st);
                    }
                    else
                    {
                        item2 = anObject.CreateItem(iCol + 1, iRow + 1, st);
                    }
                    item2.Tag = yObjDs[i2].Reference.ClassId;
                    item2.Reference1 = objRef;
                    item2.Reference2 = nodeRefs[k];
                    item2.Reference3 = bsRef;
                    item2.Picture = imgName;
                    if (item2.Picture == "")
                    {
                        item2.Picture = map.MapDef.GetClassPicture(anObject, BSClassName, stereoType);
                    }
                    item2.BColor = map.MapDef.BluePrintBColor;
                    item2.FColor = map.MapDef.BluePrintFColor;
                    item2.CanDrag = false;
                    item2.Category = "BluePrintBS";
                    if (map is ITStrategyMap && !map.BluePrint.IsStrategyBluePrint)
                    {
                        item2.Category = "BluePrintBSTmp";
                    }
                    // The cell's menu is replaced by an empty button array.
                    AlfaMatrixCell cell = anObject.GetCell(item2.Row, item2.Column);
                    if (cell != null)
                    {
                        cell.Menu = new AlfaButtonArray();
                    }
                    string aspRef = "*";
                    if (yObjDs.GetColIndex("AspectRef") != -1)
                    {
                        aspRef = yObjDs.GetString(i2, "AspectRef");
                    }
                    // The same key format as map supports but with "_" before the category.
                    item2.UserData = objRef.ToString() + yObjDs[i2].Reference.ClassId + "_" + aspRef + "_" + item2.Category;
                    if (anObject.Orientation == POOrientation.Vertical && map.ShowAttributes)
                    {
                        string aspectSt = "";
                        if (yObjDs.GetColIndex("Aspect") != -1)
                        {
                            aspectSt = yObjDs.GetString(i2, "Aspect");
                        }
                        string objSt = yObjDs.GetString(i2, "ObjectState", false);
                        string bSt = yObjDs.GetString(i2, "BSState", false);
                        CreateItemAttributes(item2, objSt, bSt, aspectSt);
                    }
                    CompleteMapItemCreation(yObjDs, i2, item2);
                }
            }
        }

        /// <summary>Get base object ref image</summary>
        ///<category>ITMap_Handler</category>
        ///<param name="anObj">Object</param>
        ///<param aim="InOut" name="aStereotype">Stereotype</param>
        ///<returns>AlfaRefImage</returns>
        protected AlfaRefImage GetBaseRefImage(AlfaPresentationObject anObject, ref string aStereotype)
        {
            // An empty base gives an empty image, and CreateMapItems then creates no corner item.
            // A missing instance gives the reference with empty text.
            if (anObject.BaseReference.IsEmpty)
            {
                return new AlfaRefImage();
            }
            AlfaInstance baseInst = Cntx.GetInstance(anObject.BaseReference);
            if (baseInst == null)
            {
                return new AlfaRefImage(anObject.BaseReference, "");
            }
            string name = "";
            AlfaStrArray temp = new AlfaStrArray("BusinessSupport,TacticalBusinessSupport,StrategicBusinessSupport", ',');
            // A base that is itself a support is labelled with its provider's name when that name
            // is not empty.
            if (temp.Contains(baseInst.Class.Name))
            {
                name = Cntx.GetStrValue(baseInst, "Object.Name");
                if (name != "")
                {
                    return new AlfaRefImage(anObject.BaseReference, name);
                }
            }
            // Otherwise the label is built as "LevelID. Name v.Version", each part only when
            // present. For example, "2", "CRM" and "3" give "2. CRM v.3". The stereotype is
            // returned through the ref parameter.
            if (baseInst.Class.HasStereotypes)
            {
                aStereotype = Cntx.GetStrValue(baseInst, "Stereotype");
            }
            if (baseInst.Class.HasProperty("Name"))
            {
                name = Cntx.GetStrValue(anObject.BaseReference, "Name", true);
            }
            if (baseInst.Class.HasProperty("Version"))
            {
                string temp2 = Cntx.GetStrValue(anObject.BaseReference, "Version");
                if (temp2 != "")
                {
                    name = name + " v." + temp2;
                }
            }
            if (baseInst.Class.HasProperty("LevelID"))
            {
                string temp3 = Cntx.GetStrValue(anObject.BaseReference, "LevelID");
                if (temp3 != "")
                {
                    name = temp3 + ". " + name;
                }
            }
            if (name != "")
            {
                return new AlfaRefImage(anObject.BaseReference, name);
            }
            return new AlfaRefImage();
        }

        /// <summary>Get BS state image</summary>
        ///<param name="iRow">Current row</param>
        ///<category>ITMap_Handler</category>
        ///<returns>AlfaRefImage</returns>
        protected virtual AlfaRefImage GetStateImage(int iRow)
        {
            // Appraisal states get a fixed translated label, which FillBusinessAppraisalItem later
            // moves into the hint; other states use the map's image.
            if (map.States[iRow].Reference.ClassId == iBA)
            {
                return new AlfaRefImage(map.States[iRow].Reference, SolTr.Translate("Business Appraisal"));
            }
            return map.GetStateImage(iRow);
        }

        /// <summary>Works after all items are created</summary>
        ///<param name="ds">Dataset</param>
        ///<param name="iRow">Row index</param>
        ///<param name="anItem">Active item</param>
        ///<category>ITMap_Handler</category>
        protected virtual void CompleteMapItemCreation(AlfaDataSet ds, int iRow, AlfaMatrixItem anItem)
        { }

        /// <summary>Clear BS notepad</summary>
        ///<category>ITMap_Default</category>
        ///<param name="anObj">Object</param>
        protected void ClearCellNotepad(AlfaPresentationObject anObject)
        {
            AlfaMatrix matrix = (AlfaMatrix)anObject;
            if (matrix.CurrentCell == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Select a cell."));
            }
            // Grid position becomes axis index: the header is subtracted, then the blueprint
            // offset from the row in XY or the column in YX. In XY with offset 2, row 4 and column
            // 3 give iRow 1 and iCol 2.
            int iRow = matrix.CurrentCell.Row - 1;
            int iCol = matrix.CurrentCell.Column - 1;
            if (map.Axis.Equals("XY"))
            {
                iRow -= map.BluePrintOffset;
            }
            else
            {
                iCol -= map.BluePrintOffset;
            }
            // Header and blueprint cells give a negative index and are rejected.
            if (iCol < 0 || iRow < 0)
            {
                throw new AlfaSolutionException(SolTr.Translate("You must select a valid cell."));
            }
            AlfaReference XObj = AlfaReference.Empty;
            AlfaReference YObj = AlfaReference.Empty;
            // In XY the column index selects the X object; in YX the row index does.
            if (map.Axis == "XY")
            {
                XObj = map.XObjects[iCol].Reference;
                YObj = map.YObjects[iRow].Reference;
            }
            else
            {
                XObj = map.XObjects[iRow].Reference;
                YObj = map.YObjects[iCol].Reference;
            }
            AlfaReference nRef = anObject.BaseReference;
            string className = Cntx.GetClassName(nRef);
            if (className == "ITMapView")
            {
                nRef = Cntx.GetRefValue(nRef, "ITMap");
                className = Cntx.GetClassName(nRef);
            }
            switch (className)
            {
                case "ITStrategyMap":
                    nRef = Cntx.GetRefValue(nRef, "ITStrategy");
                    break;
                case "ITMasterPlanMap":
                    nRef = Cntx.GetRefValue(nRef, "ITMasterPlan");
                    break;
                case "ITSolutionMap":
                    nRef = Cntx.GetRefValue(nRef, "Project");
                    break;
            }
            // Every note stored for this owner and cell pair is deleted in one command.
            AlfaDeleteSql sql = new AlfaDeleteSql("ITMapNotepad");
            sql.Where = "(AND ";
            sql.Where = sql.Where + "Object Contains '" + nRef + "' XObject Contains '" + XObj + "' YObject Contains '" + YObj + "' ";
            sql.Where += ")";
            Cntx.ModelSource.ExecuteCommandSql(sql);
        }

        /// <summary>Create the ITMap Notepad items</summary>
        ///<param name="anObj">Object</param>
        ///<category>ITMap_Handler</category>
        protected void CreateNotepadItems(AlfaMatrix anObject)
        {
            AlfaReference nRef = anObject.BaseReference;
            string className = Cntx.GetClassName(nRef);
            if (className == "ITMapView")
            {
                nRef = Cntx.GetRefValue(nRef, "ITMap");
                className = Cntx.GetClassName(nRef);
            }
            switch (className)
            {
                case "ITStrategyMap":
                    nRef = Cntx.GetRefValue(nRef, "ITStrategy");
                    break;
                case "ITMasterPlanMap":
                    nRef = Cntx.GetRefValue(nRef, "ITMasterPlan");
                    break;
                case "ITSolutionMap":
                    nRef = Cntx.GetRefValue(nRef, "Project");
                    break;
            }
            // Notes of the owner are read newest first, so each cell's first index points to its
            // newest note.
            AlfaSql sql = new AlfaSql("ITMapNotepad", "NoteText,XObject,YObject,NoteDate", "NoteDate");
            sql.Where = $"Object = '{nRef}'";
            sql.SortOrder = SqlSortOrder.Descending;
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (ds.Count == 0)
            {
                return;
            }
            // Row indices are grouped by the key "X_Y", keeping the newest-first order.
            Hashtable hash = new Hashtable();
            for (int j = 0; j < ds.Count; j++)
            {
                string key = ds.GetReference(j, "XObject") + "_" + ds.GetReference(j, "YObject");
                AlfaIntArray ids = (AlfaIntArray)hash[key];
                if (ids == null)
                {
                    ids = new AlfaIntArray();
                    hash[key] = ids;
                }
                ids.Add(j);
            }
            // Header items give the row and column objects. In YX the row header holds the X
            // object, so the key is built the other way round to stay "X_Y".
            for (int row = 1; row < anObject.RowCount; row++)
            {
                AlfaReference YObj = anObject.GetCell(row, 0).Items[0].Reference;
                for (int col = 1; col < anObject.ColCount; col++)
                {
                    AlfaReference XObj = anObject.GetCell(0, col).Items[0].Reference;
                    string key2 = XObj + "_" + YObj;
                    if (map.Axis == "YX")
                    {
                        key2 = YObj + "_" + XObj;
                    }
                    AlfaIntArray ids2 = (AlfaIntArray)hash[key2];
                    if (ids2 == null)
                    {
                        continue;
                    }
                    string txt = "";
                    // Empty notes add nothing to txt, so the first non-empty note, the newest,
                    // becomes a cell-sized item referencing that note, and the loop stops.
                    for (int i = 0; i < ids2.Count; i++)
                    {
                        txt += ds.GetString(ids2[i], "NoteText");
                        if (txt == "")
                        {
                            continue;
                        }
                        AlfaMatrixItem item = null;
                        if (map.Axis.Equals("XY"))
                        {
                            item = anObject.CreateItem(row, col, new AlfaRefImage(ds[ids2[i]].Reference, txt));
                        }
                        else
                        {
                            item = anObject.CreateItem(row, col, new AlfaRefImage(ds[ids2[i]].Reference, txt));
                        }
                        item.Category = "NP";
                        item.Picture = "Edit";
                        item.CellSize = true;
                        break;
                    }
                }
            }
        }

        ///<summary>Shows direct relationships</summary>
        ///<param name="anObj">Matrix</param>
        ///<category>ITMap_Handler</category>
        protected virtual void ShowDirecrRelationships(AlfaMatrix anObject)
        {
            // Shading applies only when the context flag is on, both axes are filled, and the map
            // has processes on X and organizations on Y.
            if (!Cntx.GetBoolValue(anObject.ContextReference, "ShowDirectRelationships") || map == null || map.XObjects == null || map.XObjects.Count == 0 || map.YObjects == null || map.YObjects.Count == 0 || map.XClass != "Process" || map.YClass != "Organization")
            {
                return;
            }
            AlfaRefArray xrefs = map.XObjects.GetRowsReferences();
            // Each process's executing organizations give the keys "organization_process".
            AlfaDataSet ds = Cntx.GetDataSet(xrefs, "ExecutingOrganizations", "");
            Hashtable hash = new Hashtable();
            for (int r = 0; r < ds.Count; r++)
            {
                AlfaRefArray refs = ds.GetRefArray(r, "ExecutingOrganizations");
                for (int i = 0; i < refs.Count; i++)
                {
                    string key = refs[i].ToString() + "_" + ds[r].Reference.ToString();
                    if (!hash.ContainsKey(key))
                    {
                        hash.Add(key, 1);
                    }
                }
            }
            // Inner cells whose organization and process are not linked are shaded light grey. In
            // XY the row header is the organization, so the key is row_column; in YX it is
            // column_row, giving the same "organization_process" form.
            for (int row = 1; row < anObject.RowCount; row++)
            {
                for (int col = 1; col < anObject.ColCount; col++)
                {
                    AlfaMatrixCell cell = anObject.GetCell(row, col);
                    AlfaMatrixCell colCell = anObject.GetCell(0, col);
                    AlfaMatrixCell rowCell = anObject.GetCell(row, 0);
                    AlfaReference XObj = colCell.Items[0].Reference;
                    AlfaReference YObj = rowCell.Items[0].Reference;
                    string key2 = "";
                    if (map.Axis == "XY")
                    {
                        key2 = YObj + "_" + XObj;
                    }
                    else
                    {
                        key2 = XObj + "_" + YObj;
                    }
                    if (!hash.ContainsKey(key2))
                    {
                        cell.BColor = Color.LightGray;
                    }
                }
            }
        }

        ///<summary>Read business appraisal indicators data</summary>
        ///<category>ITMap_Handler</category>
        protected void ReadBusinessAppraisalIndicators()
        {
            // Cleared first so appraisals from an earlier build do not keep their indicators.
            baIndicatorHash.Clear();
            AlfaStrArray indicators = map.MapDef.BusinessAppraisalDef.Indicators;
            // With no configured indicator names, or an empty axis, nothing is read.
            if (indicators.Count == 0)
            {
                return;
            }
            AlfaRefArray xRefs = map.XObjects.GetRowsReferences();
            AlfaRefArray yRefs = map.YObjects.GetRowsReferences();
            if (xRefs.Count == 0 || yRefs.Count == 0)
            {
                return;
            }
            // Native SQL joins appraisals to their indicators and indicator types. It keeps
            // appraisals whose X and Y objects are on the map, whose type name is configured, and
            // whose value and type are not null; the placeholders are filled with native SQL
            // lists.
            string sql = "SELECT BS.REFSTR BSREF, INDTYP.REFSTR IndType, INDTYP.NAME IndTypeName, IND.VALUE IndValue FROM BUSINESSAPPRAISAL BS\r\nINNER JOIN INDICATOR IND ON (IND.OBJECT = BS.REFSTR AND IND.VALUE IS NOT NULL AND IND.INDICATORTYPE IS NOT NULL)\r\nINNER JOIN INDICATORTYPE INDTYP ON (INDTYP.REFSTR = IND.INDICATORTYPE)\r\nWHERE (BS.XOBJECT IN {0} AND BS.YOBJECT IN {1} AND INDTYP.NAME IN {2})";
            sql = string.Format(sql, xRefs.ToString_NativeSql(), yRefs.ToString_NativeSql(), indicators.ToString_NativeSql());
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }
            EvaluationManager evalManager = new EvaluationManager(Cntx);
            for (int r = 0; r < ds.Count; r++)
            {
                AlfaReference bsRef = ds.GetReference(r, "BSREF");
                AlfaReference indType = ds.GetReference(r, "IndType");
                string indTypeName = ds.GetString(r, "IndTypeName");
                double val = ds.GetReal(r, "IndValue");
                // The position of the type name in the configured list becomes the indicator's
                // slot index.
                int index = indicators.IndexOf(indTypeName);
                if (index == -1)
                {
                    continue;
                }
                // Indicators are collected per appraisal reference. The list is created before the
                // type check, so an unknown type leaves an empty list.
                List<IndicatorInfo> info = baIndicatorHash[bsRef] as List<IndicatorInfo>;
                if (info == null)
                {
                    info = new List<IndicatorInfo>();
                    baIndicatorHash[bsRef] = info;
                }
                IndicatorType def = evalManager.GetIndicatorType(indType);
                if (def != null)
                {
                    IndicatorInfo indicatorInfo = new IndicatorInfo();
                    info.Add(indicatorInfo);
                    indicatorInfo.IndicatorIndex = index;
                    // The hover area reads "type name - translated meaning of the value", and the
                    // picture is chosen by the value.
                    string title = def.Name + " - " + def.GetSemanticValueTr(val).ToTranslatedString();
                    AlfaItemActiveArea area = new AlfaItemActiveArea();
                    indicatorInfo.Area = area;
                    area.Image = title;
                    string ind = def.GetIndicatorPicture(val);
                    indicatorInfo.IndicatorName = ind;
                    // Types are added once per name so the legend shows each only once.
                    if (indTypes.FindByName(def.Name) == null)
                    {
                        indTypes.Add(def);
                    }
                }
            }
        }

        ///<summary> Adds the indicator legend to the matrix </summary>
        ///<param name="anObj">Matrix</param>
        public void AddIndicatorLegend(AlfaMatrix anObject)
        {
            for (int t = 0; t < indTypes.Count; t++)
            {
                IndicatorType title = indTypes[t];
                // Types without icons or an icon group are skipped, as are groups with no icons
                // and types with no icon rows.
                if (!title.HasIcons() || !(title.IconGroup != ""))
                {
                    continue;
                }
                AlfaIconGroupDef group = Cntx.ModelSource.ViewManager.GetIconGroupDef(title.IconGroup);
                if (group == null || group.Icons.Count == 0)
                {
                    continue;
                }
                AlfaDataSet ds = title.GetIconDataSet(Cntx.ModelSource, title.IconGroup);
                if (ds.Count <= 0)
                {
                    continue;
                }
                AlfaPOLegendGroup gr = anObject.Legend.CreateGroup();
                gr.Text = title.Name;
                gr.ColumnCount = 3;
                for (int i = 0; i < ds.Count; i++)
                {
                    double minVal = ds.GetReal(i, "Min");
                    double maxVal = ds.GetReal(i, "Max");
                    string icon = ds.GetString(i, "Icon");
                    (AlfaIconType iconType, string iconName) = AlfaIconManager.ParseIconFullName(icon);
                    icon = iconName;
                    string caption = ds.GetString(i, "Caption");
                    string text = "";
                    // A caption, when present, is translated and used as the text. Otherwise the
                    // text describes the value band, as below.
                    if (caption != "")
                    {
                        text = Tr.TranslateMM(caption);
                    }
                    if (text == "")
                    {
                        // Both ends open, or both MinValue, give no text. An open minimum gives "
                        // < max", an open maximum gives " > min", and otherwise "min - max" with
                        // two decimals. For example, Min 0 and Max 2.5 give "0.00 - 2.50".
                        if (minVal == double.MinValue && maxVal == double.MaxValue || (minVal == double.MinValue && maxVal == double.MinValue))
                        {
                            text = "";
                        }
                        else if (minVal == double.MinValue)
                        {
                            text = " < " + maxVal.ToString("F2");
                        }
                        else if (maxVal == double.MaxValue || maxVal == double.MinValue)
                        {
                            text = " > " + minVal.ToString("F2");
                        }
                        else
                        {
                            text = minVal.ToString("F2") + " - " + maxVal.ToString("F2");
                        }
                    }
                    if (icon != "")
                    {
                        gr.CreateIcon(icon, iconType, text);
                    }
                }
            }
            // Fonts are cloned again, so a call outside CreateLegend also leaves the matrix with
            // its own font objects.
            anObject.ItemFont = (Font)map.MapDef.ItemFont.Clone();
            anObject.DecorationFont = (Font)map.MapDef.DecorationFont.Clone();
            anObject.AttributeFont = (Font)map.MapDef.AttributeFont.Clone();
        }
    }
}
