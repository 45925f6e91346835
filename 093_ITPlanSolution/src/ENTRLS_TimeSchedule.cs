/*
 * Builds a Gantt time schedule for enterprise releases. OnGetData reads the context settings and
 * creates one top-level row per release, ordered by name. CreateReleaseRow nests project rows and
 * non-project architecture rows under each release, and CreateProjectRow adds child rows for each
 * project's to-be applications and components. GetArchitectureObjects merges Application,
 * Component and StandardPlatform data into one dataset for those rows. msTemplates and
 * ahmsTemplates are recreated empty on each fetch, are passed to every milestone call while rows
 * are drawn, and are then read by CreateGanttLegend, so the legend has to be built after all rows.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ENTRLS_TimeSchedule : ObjectsTimeSchedule {
    /// <summary>
    /// Milestone templates handed to every CreateAllMilestoneItemsForObject call during a fetch;
    /// CreateGanttLegend later turns them into legend groups.
    /// </summary>
    private MilestoneTemplateArray msTemplates;
    private MilestoneTemplateArray ahmsTemplates;
    /// <summary>
    /// Created together with prjMngr only when prjMngr is still null, so the definitions loaded by
    /// ReadXml are kept across later fetches by the same handler instance.
    /// </summary>
    private MilestoneManager msMngr;
    private EnterpriseReleaseManager erm;
    /// <summary>
    /// Null until the first OnGetData; that null check triggers the one-time creation of this
    /// manager and msMngr.
    /// </summary>
    protected ProjectManager prjMngr;
    protected bool bShowMilestones; // Determines if milestones should be shown on the time schedule
    protected bool bHideMismatched; // Determines if non matching entries should be hidden
    private string baseClassName = ""; // Determines the class of the base object
    /// <summary>
    /// Each drawn project's stereotype is added here through Adjoin; nothing in this class resets
    /// it between fetches.
    /// </summary>
    private AlfaStrArray stereotypes = new ();
    protected AlfaStrArray statuses = new ();

    // Item statuses to include
    protected AlfaStrArray itemStatuses = new ();

    public ENTRLS_TimeSchedule() { }

    //---------------------------------------------------------------------------
    // Retrieves/creates the data
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationGanttDiagram anObject) {
        // Any exception below is caught and stored on the presentation object's error state
        // instead of being propagated.
        try {
            // Read context settings
            ReadGanttContext(anObject);
            SetGanttButtonState(anObject);
            // A fresh release manager is built on every fetch, unlike prjMngr and msMngr.
            erm = new EnterpriseReleaseManager(Cntx);

            // Clearing the diagram first means that an early return below leaves no diagram rather
            // than stale rows.
            anObject.GanttDiagram = null;

            // Reset before any rows are drawn so the legend reflects only milestones from this
            // fetch.
            msTemplates = new MilestoneTemplateArray();
            ahmsTemplates = new MilestoneTemplateArray();

            if (prjMngr == null) {
                prjMngr = new ProjectManager(Cntx);
                prjMngr.Init();
                // Get all milestone definitions
                msMngr = new MilestoneManager(Cntx);
                msMngr.ReadXml();
            }

            var refInfo = ReportUtility.GetReportBaseObjectsInfo(Cntx, anObject, anObject.BaseReference);
            // No base objects means nothing to chart; the diagram stays null.
            if (refInfo.Refs.Count == 0) {
                return;
            }

            AlfaRefArray itemRefs = new ();
            baseClassName = refInfo.ClassName;
            // Only EnterpriseRelease base objects are charted; any other class leaves itemRefs
            // empty and the method returns at the next check.
            if (baseClassName == "EnterpriseRelease") {
                itemRefs.Add(refInfo.Refs);
            }

            if (itemRefs.Count == 0) return;

            var timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
            bShowMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowMilestones");
            bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
            DateTime firstDate = Cntx.GetDateTimeValue(anObject.ContextReference, "FirstDate");
            DateTime lastDate = Cntx.GetDateTimeValue(anObject.ContextReference, "LastDate");
            // An end date before the start date is dropped, so only Begin is forced; e.g. a
            // LastDate one week before FirstDate is discarded.
            if (firstDate != DateTime.MinValue && lastDate != DateTime.MinValue && lastDate < firstDate) {
                lastDate = DateTime.MinValue;
            }

            bHideMismatched = Cntx.GetBoolValue(anObject.ContextReference, "HideMismatched");
            // Get the wanted object statuses
            var strStatuses = Cntx.GetStrValue(anObject.ContextReference, "ItemStatuses", false);
            itemStatuses = new AlfaStrArray();
            itemStatuses.SetFromText(strStatuses);

            // The default diagram must exist before the loop below, which calls CreateRow on
            // anObject.GanttDiagram.
            SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Time Schedule"),
                timeStep);

            // Reads the four columns for all releases sorted by Name; each dataset row becomes one
            // top-level Gantt row.
            var ds = Cntx.GetDataSet(itemRefs, "Name,Status,StartDate,EndDate", "Name");
            for (var ix = 0; ix < ds.Count; ++ix) {
                // The reference is taken from the dataset row itself, since the dataset is sorted
                // by Name.
                var rowRef = ds[ix].Reference;
                var rowName = ds.GetString(ix, "Name");
                AlfaRefImage rowImage = new (rowRef, rowName);

                var grow = anObject.GanttDiagram.CreateRow(rowImage);
                CreateReleaseRow(anObject, ds, ix, grow);
            }

            // FirstDate and LastDate are applied after the layout adjustment, so they overwrite
            // whatever Begin and End it leaves.
            AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

            if (firstDate != DateTime.MinValue) {
                anObject.GanttDiagram.Begin = firstDate;
            }

            if (lastDate != DateTime.MinValue) {
                anObject.GanttDiagram.End = lastDate;
            }

            // Make sure that we have a visible area...
            var ts = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
            // TimeSpan.Days counts whole days and is negative when End precedes Begin; in either
            // case a span under 10 days is widened, e.g. Begin plus 5 days becomes Begin plus 12
            // months.
            if (ts.Days < 10) {
                anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
            }

            if (bShowEnterpriseMilestones) {
                CreateEnterpriseMilestones(anObject);
            }

            // Called last because it reads the milestone templates collected while the rows were
            // created.
            CreateGanttLegend(anObject);
        } catch (Exception ex) {
            anObject.ErrorState.Set(ex);
        }
    }

    //---------------------------------------------------------------------------
    // Executes one of the custom actions (actions without a specified class).
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
        try {
            // Writes the negation of the stored ShowMilestones value back to the context and
            // refreshes the view context; bShowMilestones keeps the old value until the context is
            // read again. All other actions go to the base handler.
            if (anInfo.Name == "ShowMilestones") {
                bShowMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowMilestones");
                Cntx.PutValue(anObject.ContextReference, "ShowMilestones", !bShowMilestones);
                anObject.View.UpdateContextInstance();
            } else {
                base.OnExecuteAction(anObject, anInfo);
            }
        } catch (Exception ex) {
            anObject.ErrorState.Set(ex);
        }
    }

    //---------------------------------------------------------------------------
    // Creates a row in the Gantt diagram that represents an EnterpriseRelease
    // ds - A dataset
    // iRow - Index of row to fill
    //---------------------------------------------------------------------------
    private void CreateReleaseRow(AlfaPresentationGanttDiagram anObject, AlfaDataSet ds, int iRow,
        AlfaGanttDiagramRow aReleaseRow) {
        // Draws the release bar, optional milestones, one child row per project item, and then
        // rows for the release's non-project architecture items.
        var releaseImage = aReleaseRow.RefImage;

        var startDate = ds.GetDate(iRow, "StartDate");
        var endDate = ds.GetDate(iRow, "EndDate");
        AlfaGanttItem ganttItem = new (Cntx.ModelSource.GuiScheme, releaseImage, startDate, endDate);
        aReleaseRow.Items.Add(ganttItem);
        // Set row and item color
        objectColors.SetGanttRowStyle(aReleaseRow, releaseImage.Reference);
        objectColors.SetGanttItemStyle(ganttItem, releaseImage.Reference);

        // If the color is not set, use default
        if (ganttItem.Color == Color.Transparent || ganttItem.Color == Color.Empty) {
            ganttItem.Color = Color.PaleTurquoise;
        }

        // Create milestone items on row
        if (bShowMilestones) {
            // msMngr is set here because OnGetData creates it on the first fetch, before any row
            // is built.
            msMngr.CreateAllMilestoneItemsForObject(aReleaseRow, releaseImage.Reference, msTemplates, ahmsTemplates);
        }

        // Get all items in this release
        var dsItem = erm.GetReleaseItems(releaseImage.Reference);
        // setProjs holds every project among the release items, whatever their status; chosenProjs
        // holds only those with a status in itemStatuses; their difference is kept as a hash for
        // quick lookup.
        var setProjs = erm.GetProjectObjects(dsItem, null);
        var chosenProjs = erm.GetProjectObjects(dsItem, itemStatuses);
        var oldProj = new RefHashArray(setProjs.Difference(chosenProjs));

        AlfaRefArray itemRefs = setProjs;
        // Example: setProjs {A,B,C} and chosenProjs {A,C} give rows A and C when mismatches are
        // hidden, and otherwise rows A, B and C with B greyed out.
        if (bHideMismatched) {
            itemRefs = chosenProjs;
        }

        for (var i = 0; i < itemRefs.Count; i++) {
            var projRef = itemRefs[i];
            ProjectNode projNode = prjMngr.GetProjectStructure(projRef);

            // The image variable is reused to label the project child row.
            releaseImage = new AlfaRefImage(projNode.Reference, projNode.Name);
            var grow = aReleaseRow.CreateRow(releaseImage);
            CreateProjectRow(anObject, projNode, grow);
            // Greying happens after CreateProjectRow, so the project's nested architecture rows
            // are greyed as well.
            if (!bHideMismatched && oldProj.Contains(projNode.Reference)) {
                DisableRow(grow);
            }
        }

        //Release here refers the business platform version bearing planned architrcture changes
        CreateReleaseArchitectureRows(aReleaseRow, dsItem);
    }

    //---------------------------------------------------------------------------
    // Disables everything to do with this row to reflect row is outdated
    // aGanttRow - row to disable
    //---------------------------------------------------------------------------
    private void DisableRow(AlfaGanttDiagramRow aGanttRow) {
        // Marks a row as outdated by colouring the row and its item backgrounds light gray, then
        // recurses so every descendant row is greyed too.
        var color = Color.LightGray;
        aGanttRow.Color = color;
        for (var ix = 0; ix < aGanttRow.Items.Count; ++ix) {
            aGanttRow.Items[ix].BackColor = color;
        }

        // check for child rows and disable those as well
        if (aGanttRow.Rows.Count > 0) {
            for (var ix = 0; ix < aGanttRow.Rows.Count; ++ix) {
                DisableRow(aGanttRow.Rows[ix]);
            }
        }
    }

    //---------------------------------------------------------------------------
    // Iterates through a given set of relation objects, calls for the converted
    // objects and fills the given row with convert objects.
    //---------------------------------------------------------------------------
    private void CreateReleaseArchitectureRows(AlfaGanttDiagramRow aParentRow, AlfaDataSet dsItems) {
        // Project objects are removed from both the full and the chosen release objects, so
        // projects are not drawn twice.
        var allArchObjs = erm.GetReleaseObjects(dsItems, null);
        var chosenArchObjs = erm.GetReleaseObjects(dsItems, itemStatuses);
        var objProjs = erm.GetProjectObjects(dsItems, null);
        var diffObjs = allArchObjs.Difference(objProjs);
        var chosenDiffObjs = chosenArchObjs.Difference(objProjs);
        // The non-project items whose status is outside itemStatuses; they are drawn greyed unless
        // mismatches are hidden.
        var oldArchObjs = new RefHashArray(diffObjs.Difference(chosenDiffObjs));

        AlfaRefArray itemRefs = diffObjs;
        if (bHideMismatched) {
            itemRefs = chosenDiffObjs;
        }

        var ds = GetArchitectureObjects(itemRefs);
        // Returns when none of the objects are of the three supported classes.
        if (AlfaDataSet.IsNullOrEmpty(ds)) {
            return;
        }

        var rowRefs = ds.GetRowsReferences();
        // Life-cycle history is fetched once for all rows and shared by each FillGanttRow call.
        var history = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, rowRefs);
        for (var ix = 0; ix < ds.Count; ++ix) {
            AlfaRefImage objImage = ds.GetRefImage(ix, "Name", " ");
            var startDate = ds.GetDate(ix, "StartDate");
            var endDate = ds.GetDate(ix, "EndDate");
            var grow = aParentRow.CreateRow(objImage);
            objectColors.SetGanttRowStyle(grow, ds[ix].Reference);

            GetLifeCycleDef(grow.RefImage.Reference.ClassId);

            ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, grow, objImage.Reference, startDate, endDate, history);
            if (!bHideMismatched && oldArchObjs.Contains(objImage.Reference)) {
                DisableRow(grow);
            }
        }
    }

    //---------------------------------------------------------------------------
    // Iterates through a given set of relation objects, calls for the converted
    // objects and fills the given row with convert objects.
    //---------------------------------------------------------------------------
    private void CreateArchitectureRows(AlfaGanttDiagramRow aParentRow, AlfaRefArray archObjs) {
        // Same row building as CreateReleaseArchitectureRows but without status filtering or
        // greying; used for a project's to-be objects.
        var ds = GetArchitectureObjects(archObjs);
        if (AlfaDataSet.IsNullOrEmpty(ds)) {
            return;
        }

        var rowRefs = ds.GetRowsReferences();
        var history = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, rowRefs);
        for (var ix = 0; ix < ds.Count; ++ix) {
            AlfaRefImage objImage = ds.GetRefImage(ix, "Name", " ");
            var startDate = ds.GetDate(ix, "StartDate");
            var endDate = ds.GetDate(ix, "EndDate");
            var grow = aParentRow.CreateRow(objImage);
            objectColors.SetGanttRowStyle(grow, ds[ix].Reference);

            GetLifeCycleDef(grow.RefImage.Reference.ClassId);

            ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, grow, objImage.Reference, startDate, endDate,
                history);
        }
    }

    //---------------------------------------------------------------------------
    // Get a dataset containig needed entries
    // relObjs - Objects to read
    //---------------------------------------------------------------------------
    private AlfaDataSet GetArchitectureObjects(AlfaRefArray relObjs) {
        AlfaDataSet allRown = null;
        AlfaDataSet rown = null;
        AlfaSql sql = null;
        // Each of the three classes is queried separately and appended; objects of any other class
        // are not included. The method returns null when no object matches any class.
        var setRels = relObjs.GetArrayIfClass(Cntx.GetClassId("Application"), true);
        if (setRels.Count > 0) {
            sql = new AlfaSelectSql("Application", setRels, "Name,Version,StartDate,EndDate");
            rown = Cntx.GetDataSet(sql);
            // Combines Name and Version into the Name column, which the callers read for each
            // row's image.
            rown.JoinColumns("Name,Version", "Name");
            // The first non-empty class dataset becomes the accumulator; later datasets are
            // appended to it.
            if (allRown == null) {
                allRown = rown;
            } else {
                allRown.AddDataSet(rown, false);
            }
        }

        setRels = relObjs.GetArrayIfClass(Cntx.GetClassId("Component"), true);
        if (setRels.Count > 0) {
            sql = new AlfaSelectSql("Component", setRels, "Name,Version,StartDate,EndDate");
            rown = Cntx.GetDataSet(sql);
            rown.JoinColumns("Name,Version", "Name");
            if (allRown == null) {
                allRown = rown;
            } else {
                allRown.AddDataSet(rown, false);
            }
        }

        setRels = relObjs.GetArrayIfClass(Cntx.GetClassId("StandardPlatform"), true);
        if (setRels.Count > 0) {
            sql = new AlfaSelectSql("StandardPlatform", setRels, "Name,Version,StartDate,EndDate");
            rown = Cntx.GetDataSet(sql);
            rown.JoinColumns("Name,Version", "Name");
            if (allRown == null) {
                allRown = rown;
            } else {
                allRown.AddDataSet(rown, false);
            }
        }

        return allRown;
    }

    //---------------------------------------------------------------------------
    // Creates a row in the Gantt diagram that represents a Project
    // anObject - Gantt object
    // aPrjNode - Project node
    //---------------------------------------------------------------------------
    private void CreateProjectRow(AlfaPresentationGanttDiagram anObject, ProjectNode aPrjNode, AlfaGanttDiagramRow aGanttRow) {
        stereotypes.Adjoin(aPrjNode.Stereotype);
        var prjImage = aPrjNode.RefImage;
        // The bar spans the project node's start and end.
        AlfaGanttItem ganttItem = new (Cntx.ModelSource.GuiScheme, prjImage, aPrjNode.Start, aPrjNode.End);
        aGanttRow.Items.Add(ganttItem);

        // Set row and item color
        objectColors.SetGanttRowStyle(aGanttRow, prjImage.Reference, aPrjNode.Stereotype);
        objectColors.SetGanttItemStyle(ganttItem, aPrjNode.Reference, aPrjNode.Stereotype);

        // If the color is not set, use default
        if (ganttItem.Color == Color.Transparent || ganttItem.Color == Color.Empty) {
            ganttItem.Color = Color.PaleGoldenrod;
        }

        // Create milestone items on row
        if (bShowMilestones) {
            msMngr.CreateAllMilestoneItemsForObject(aGanttRow, aPrjNode.Reference, msTemplates, ahmsTemplates);
        }

        // Get the proper to_be objects for this project
        var archObjs = ArchitecturePlanManager.GetToBeInventoryApplications(Cntx, aPrjNode.Reference);
        archObjs.Add(ArchitecturePlanManager.GetToBeInventoryComponents(Cntx, aPrjNode.Reference));

        CreateArchitectureRows(aGanttRow, archObjs);
    }

    //---------------------------------------------------------------------------
    // Returns the solution class that should be used when creating IT objects in
    // the solution
    // anObjClassName - Name of the object class the object to be created in the
    //      solution
    //---------------------------------------------------------------------------
    protected string GetSolutionClass(string anObjClassName) {
        // Maps five inventory class names to their Solution counterparts; any other name is
        // returned unchanged, e.g. "Component" gives "SolutionComponent" and "Server" stays
        // "Server".
        var resultClassName = anObjClassName;
        switch (anObjClassName) {
            case "Application":
                resultClassName = "SolutionApplication";
                break;
            case "Component":
                resultClassName = "SolutionComponent";
                break;
            case "Device":
                resultClassName = "SolutionDevice";
                break;
            case "Peripheral":
                resultClassName = "SolutionPeripheral";
                break;
            case "StandardPlatform":
                resultClassName = "SolutionStandardPlatform";
                break;
        }

        return resultClassName;
    }

    //---------------------------------------------------------------------------
    // Restores the gantt context
    //---------------------------------------------------------------------------
    protected override void ReadGanttContext(AlfaPresentationObject anObject) {
        // The base context is read first, then the milestone flag that OnGetData and
        // CreateReleaseRow depend on.
        base.ReadGanttContext(anObject);
        bShowMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowMilestones");
    }

    //---------------------------------------------------------------------------
    // Sets the state of the sgant related standard GUI buttons
    //---------------------------------------------------------------------------
    protected override void SetGanttButtonState(AlfaPresentationObject anObject) {
        base.SetGanttButtonState(anObject);
        // OnGetData calls this after ReadGanttContext, so the button check reflects the flag just
        // read.
        anObject.SetButtonCheckState("ShowMilestones", bShowMilestones);
    }

    //---------------------------------------------------------------------------
    // Creates the GUI legend of the used statuses
    //---------------------------------------------------------------------------
    protected override AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject) {
        var legend = base.CreateGanttLegend(anObject);
        // A legend is created here only when milestones are shown and at least one template was
        // collected.
        if (legend == null && bShowMilestones) {
            if (msTemplates.Count > 0 || ahmsTemplates.Count > 0) {
                legend = anObject.CreateLegend();
            }
        }

        if (bShowMilestones) {
            MilestoneManager.CreateProjectMilestoneLegendGroups(legend, msTemplates, ahmsTemplates);
        }

        return legend;
    }
}
