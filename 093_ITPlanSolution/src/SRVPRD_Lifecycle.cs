/*
 * Draws a Gantt chart of service product lifecycles, with a child row for each item of a product
 * showing the linked object's lifecycle. OnGetData reads the view's context flags, sets the button
 * check states, builds a fresh diagram and fills it from the base object. It then fixes the date
 * range, sorts rows, adds optional enterprise milestones and builds a legend. GetLifeCycleDef
 * fills statusColorHash while rows are created, and CreateGanttLegend later turns that hash, the
 * class colours and the milestone icons into legend groups. OnExecuteAction handles toolbar
 * actions: some change data, and others store sort or milestone flags in the context instance,
 * which the next load reads back.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class SRVPRD_Lifecycle : AlfaExecutable
    {
        /// <summary>
        /// No code in this class assigns it after initialisation, so the schedule is sorted on each
        /// load.
        /// </summary>
        protected bool bSortSchedule = true;
        protected bool bSortByDate = false;
        protected bool bShowEnterpriseMilestones = false;
        protected string defStatus = "Production";
        /// <summary>
        /// Maps a class id (int) to that class's ObjectLifeCycle. Several class ids may point to
        /// one lifecycle object. Nothing here clears it, so entries remain across loads.
        /// </summary>
        protected Hashtable statusColorHash = new Hashtable();
        protected ObjectClassColors objectColors = null;
        /// <summary>
        /// Replaced on each load and filled only when enterprise milestones are shown; the legend
        /// reads it.
        /// </summary>
        protected AlfaGanttItemArray milestoneIcons = new AlfaGanttItemArray();


        public SRVPRD_Lifecycle()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // TimeStep is read before the diagram exists because it is passed to the default
                // diagram creation.
                string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                // This must run before FillGantt, which uses the objectColors it creates, and
                // before the button states, which use the flags it reads.
                this.ReadGanttContext(anObject);
                this.SetGanttButtonState(anObject);

                // The previous diagram is dropped so the helper builds a new one, with an empty
                // style string.
                anObject.GanttDiagram = null;
                string diagStyle = "";
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, diagStyle, timeStep, AlfaGanttStyle.DetailedGantt);

                this.FillGantt(anObject);
                this.AdjustDiagramBeginEnd(anObject);
                // Sorting follows the range adjustment and orders rows by date or by name,
                // depending on the context flag.
                if (bSortSchedule)
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);

                // Reset on every load so the legend shows no stale milestones when the flag is
                // off.
                milestoneIcons = new AlfaGanttItemArray();
                if (bShowEnterpriseMilestones)
                    this.CreateEnterpriseMilestones(anObject);

                this.CreateGanttLegend(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// The base object's class chooses the products. For OrgaUnit, it takes products whose
        /// PROVIDER is in the BelongsTo hierarchy reached backwards from the unit. For
        /// ServiceProductGroup, it takes products related through ServiceProducts to any group in
        /// that hierarchy. For ServiceProduct, it takes that product alone. Any other class leaves
        /// the diagram empty.
        /// </summary>
        protected virtual void FillGantt(AlfaPresentationGanttDiagram anObject)
        {
            AlfaGanttDiagram diag = anObject.GanttDiagram;
            AlfaClass createClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
            if (createClass == null)
                return;

            AlfaDataSet ds = null;
            switch (createClass.Name)
            {
                case "OrgaUnit":
                {
                    AlfaRefArray left = Cntx.GetAllObjectsRecursiveBack(anObject.BaseReference, "BelongsTo");
                    string strProdSQL = String.Format("SELECT REFSTR,NAME,VERSION,STARTDATE,ENDDATE,OBJECTSTATE,STEREOTYPE FROM SERVICEPRODUCT WHERE {0}", AlfaSql.GetSQLStatement_IN("PROVIDER", left));
                        ds = Cntx.ModelSource.GetDataSetSql(strProdSQL);
                    break;
                }
                case "ServiceProductGroup":
                {
                    AlfaRefArray prodGroups = Cntx.GetAllObjectsRecursiveBack(anObject.BaseReference, "BelongsTo");
                    // Retrieve service product references from current product group or product groups in hierarchy
                    string strRelProduct = String.Format("SELECT TOREF FROM RELATIONS WHERE ({0}) AND PROPERTY = N'ServiceProducts'", AlfaSql.GetSQLStatement_IN("FROMREF", prodGroups));
                    AlfaRefArray products = Cntx.ModelSource.GetDataSetSql(strRelProduct).GetColumnRefArray("TOREF");
                    // With no related products, this returns before an IN clause is built from an
                    // empty list.
                    if (products.Count <= 0) 
                        return;

                    // Remove duplications. Service product can belong to multiple service product groups.
                    products.RemoveDuplications();
                    // Load product info to dataset
                    string strProdSQL = String.Format("SELECT REFSTR,NAME,VERSION,STARTDATE,ENDDATE,OBJECTSTATE,STEREOTYPE FROM SERVICEPRODUCT WHERE {0}", AlfaSql.GetSQLStatement_IN("REFSTR", products));
                        ds = Cntx.ModelSource.GetDataSetSql(strProdSQL);
                   break;
                }
                case "ServiceProduct":
                {
                    // Doubling single quotes keeps the reference inside the quoted SQL literal.
                    string strProdSQL = String.Format("SELECT REFSTR,NAME,VERSION,STARTDATE,ENDDATE,OBJECTSTATE,STEREOTYPE FROM SERVICEPRODUCT WHERE REFSTR = '{0}'", Convert.ToString(anObject.BaseReference).Replace("'", "''"));
                    ds = Cntx.ModelSource.GetDataSetSql(strProdSQL);
                    break;
                }
            }
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            // Name ill be the concatination of "Name" + [Version]
            ds.JoinColumns("NAME,VERSION", "NAME", " v. ");
            // Sort service products by name
            ds.SortByColumn("NAME");
            // Set row reference for each product based on "REFSTR" column
            ds.SetRowReferenceFromColumn("REFSTR");

            // Load lifecycle time status definition for all service products
            AlfaRefArray refArr = ds.GetRowsReferences();
            // Lifecycle phases for all products, and then for all objects linked by their items,
            // are loaded in bulk before the row loop.
            Hashtable hashPhase = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refArr);
            // Load service items for all service products
            string strServItemSQL = String.Format("SELECT OBJECT FROM SERVICEITEM WHERE {0}", AlfaSql.GetSQLStatement_IN("OWNER", refArr));
            AlfaDataSet serviceItemDS = Cntx.ModelSource.GetDataSetSql(strServItemSQL);
            // Get object references for service items ang load APJ to hash
            refArr = serviceItemDS.GetColumnRefArray("OBJECT");
            refArr.RemoveDuplications();
            Hashtable hashServItemPhase = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refArr);

            // Create Product Manager to load items subset
            ServiceProductManager localMngr = new ServiceProductManager(Cntx);
            // Find service product class to resolve stereotype indexes
            AlfaClass productClass = Cntx.FindClassByName("ServiceProduct");
            // Each product becomes a top-level row labelled with name and version joined by " v.
            // ", e.g. "Mail" and "2" give "Mail v. 2", in name order.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaRefImage rimg = ds.GetRefImage(i, "NAME", " ");
                DateTime start = ds.GetDate(i, "STARTDATE");
                DateTime finish = ds.GetDate(i, "ENDDATE");
                string strStereotype = ds.GetString(i, "STEREOTYPE");

                // The call registers the class's lifecycle in statusColorHash so the legend can
                // list its phases.
                ObjectLifeCycle lifeCycle = this.GetLifeCycleDef(rimg.ClassId);

                AlfaGanttDiagramRow pRow = diag.CreateRow(rimg);
                pRow.Stereotype = productClass.GetStereotypeIndex(strStereotype);
                this.objectColors.SetGanttRowStyle(pRow, rimg.Reference, strStereotype);
                // Bars come from the product's start and end dates and its entry in hashPhase.
                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, pRow, rimg.Reference, start, finish, hashPhase, true);

                // Get collection of predefined items for current product
                serviceItemDS = localMngr.GetProductItemsDataSet(rimg.Reference, new AlfaStrArray("Name"));
                if (AlfaDataSet.IsNullOrEmpty(serviceItemDS))
                    continue;

                for (int ri = 0; ri < serviceItemDS.Count; ri++)
                {
                    AlfaReference holderRef = serviceItemDS.GetReference(ri, "itmRef");
                    string holderName = serviceItemDS.GetString(ri, "itmName");
                    string objName = serviceItemDS.GetString(ri, "objName");
                    // An item without its own name is labelled with the linked object's name.
                    if (string.IsNullOrEmpty(holderName))
                        holderName = objName;
                    start = serviceItemDS.GetDate(ri, "objStartDate");
                    finish = serviceItemDS.GetDate(ri, "objEndDate");
                    AlfaReference objRef = serviceItemDS.GetReference(ri, "objRef");
                    string objStereotype = serviceItemDS.GetString(ri, "objStereotype");

                    // The child row is labelled with the item but styled and filled from the
                    // linked object's reference, dates and stereotype.
                    AlfaGanttDiagramRow holderRow = pRow.CreateRow(new AlfaRefImage(holderRef, holderName));
                    lifeCycle = this.GetLifeCycleDef(objRef.ClassId);
                    this.objectColors.SetGanttRowStyle(holderRow, objRef, objStereotype);
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, holderRow, objRef, start, finish, hashServItemPhase, true);
                }
            }
        }

        /// <summary>
        /// Adds one row per item of product aRef under aProductRow and loads the phases of their
        /// objects. When an item's object is itself a ServiceProduct, it recurses into that product
        /// below the item row. aStack holds products already expanded: if A contains B and B
        /// contains A, B's item A gets a row but is not expanded again.
        /// </summary>
        protected void CreateItemRows(ServiceProductManager aMngr, AlfaGanttDiagramRow aProductRow, AlfaReference aRef, AlfaRefArray aStack)
        {
            AlfaDataSet ds = aMngr.GetProductItemsDataSet(aRef, new AlfaStrArray("Name"));
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            AlfaRefArray refArr = ds.GetColumnRefArray("objRef");
            refArr.RemoveDuplications();
            // With no linked objects, no rows are added.
            if (refArr.Count == 0)
                return;

            Hashtable hashPhase = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refArr);

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference holderRef = ds.GetReference(i, "itmRef");
                string holderName = ds.GetString(i, "itmName");
                string objName = ds.GetString(i, "objName");
                if (string.IsNullOrEmpty(holderName))
                    holderName = objName;
                DateTime start = ds.GetDate(i, "objStartDate");
                DateTime finish = ds.GetDate(i, "objEndDate");
                AlfaReference objRef = ds.GetReference(i, "objRef");
                string objStereotype = ds.GetString(i, "objStereotype");

                AlfaGanttDiagramRow holderRow = aProductRow.CreateRow(new AlfaRefImage(holderRef, holderName));
                ObjectLifeCycle lifeCycle = this.GetLifeCycleDef(objRef.ClassId);
                this.objectColors.SetGanttRowStyle(holderRow, objRef, objStereotype);
                ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, holderRow, objRef, start, finish, hashPhase, true);

                string strClass = Cntx.GetClassName(objRef);
                if (!strClass.Equals("ServiceProduct"))
                    continue;

                if (!aStack.Contains(objRef))
                {
                    aStack.Add(objRef);
                    CreateItemRows(aMngr, holderRow, objRef, aStack);
                }
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Unknown action names return without any effect.
                switch (anInfo.Name)
                {
                    case "GenerateTimeStatusPlan":
                        ObjectLifeCycleManager.CreateDefaultLifeCycle(Cntx, anInfo.Reference);
                        break;
                    case "DeleteSchedule":
                        // The Edit bit must be set in the user's rights on the object before all
                        // TimeStatus rows it owns are deleted.
                        if ((Cntx.RightsManager.GetInstanceRights(anInfo.Reference) & AccessRights.Edit) == 0)
                            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected object."));

                        AlfaDeleteSql sqlCmd = new AlfaDeleteSql("TimeStatus");
                        sqlCmd.Where = string.Format("Owner = '{0}'", Convert.ToString(anInfo.Reference).Replace("'", "''"));
                        Cntx.ModelSource.ExecuteCommandSql(sqlCmd);
                        break;
                    case "SortByDate":
                        // The sort flag is stored in the context instance, and ReadGanttContext
                        // reads it back on the next load.
                        Cntx.PutValue(anObject.ContextReference, "SortByDate", true);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "SortByName":
                        Cntx.PutValue(anObject.ContextReference, "SortByDate", false);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "ShowEnterpriseMilestones":
                        // Toggles the flag: the stored value is read and its negation is written
                        // back.
                        this.bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
                        Cntx.PutValue(
                            anObject.ContextReference, 
                            "ShowEnterpriseMilestones", 
                            !this.bShowEnterpriseMilestones);
                        anObject.View.UpdateContextInstance();
                        break;
                    case "ShiftTime":
                        // Shift preparation works on the current selection in the view.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                        break;
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        protected virtual void ReadGanttContext(AlfaPresentationObject anObject)
        {
            // A new colour set is created on each load, so row styles and the colour legend
            // reflect only this load.
            objectColors = new ObjectClassColors(Cntx);

            bSortByDate = Cntx.GetBoolValue(anObject.ContextReference, "SortByDate");
            bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
        }

        protected virtual void SetGanttButtonState(AlfaPresentationObject anObject)
        {
            anObject.SetButtonCheckState("SortByDate", this.bSortByDate);
            anObject.SetButtonCheckState("SortByName", !this.bSortByDate);
            anObject.SetButtonCheckState("ShowEnterpriseMilestones", this.bShowEnterpriseMilestones);
        }

        protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
        {
            milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);
        }

        /// <summary>
        /// If the laid-out range is under 10 days, the end is moved to 12 months after the begin.
        /// If the years differ by more than 40, the end is capped at today plus 40 years and the
        /// begin at no earlier than the end minus 40 years. For example, a range from 10 years ago
        /// to 100 years ahead becomes today to today plus 40 years.
        /// </summary>
        protected void AdjustDiagramBeginEnd(AlfaPresentationGanttDiagram anObject)
        {
            if (anObject.GanttDiagram == null)
                return;

            AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
            TimeSpan span = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
            if (span.Days < 10)
                anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

            DateTime start = anObject.GanttDiagram.Begin;
            DateTime end = anObject.GanttDiagram.End;
            if (end.Year - start.Year > 40)
            {
                DateTime span40 = DateTime.Today.AddYears(40);
                if (span40 < end)
                    end = span40;

                span40 = end.AddYears(-40);
                if (span40 > start)
                    start = span40;
                anObject.GanttDiagram.Begin = start;
                anObject.GanttDiagram.End = end;
            }
        }

        /// <summary>
        /// A legend is created only when lifecycles, class colours or milestones exist; otherwise
        /// legend stays null.
        /// </summary>
        protected virtual AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject)
        {
            AlfaPOLegend legend = null;
            if ((this.statusColorHash.Count > 0) || !this.objectColors.IsEmpty || (this.milestoneIcons.Count > 0))
                legend = anObject.CreateLegend();

            if (this.statusColorHash.Count != 0)
            {
                AlfaObjectArray lifeCycles = new AlfaObjectArray();
                // Class ids that share one lifecycle object are merged into a single group.
                // TmpClassNames is cleared the first time each lifecycle is seen, so names from
                // earlier loads do not pile up. For example, classes A and B with the same
                // lifecycle give one group titled with both captions and "Lifecycle".
                foreach (DictionaryEntry entry in this.statusColorHash)
                {
                    int key = (int)entry.Key;
                    string className = Tr.TranslateMM(Cntx.GetClassCaption(key));
                    ObjectLifeCycle defStatus = (ObjectLifeCycle)entry.Value;
                    if (lifeCycles.IndexOfObject(defStatus) == -1)
                    {
                        lifeCycles.Add(defStatus);
                        defStatus.TmpClassNames.Clear();
                        defStatus.TmpClassNames.Add(className);
                    }
                    else
                    {
                        defStatus.TmpClassNames.Add(className);
                    }
                }
                for (int item = 0; item < lifeCycles.Count; item++)
                {
                    ObjectLifeCycle defStatus = (ObjectLifeCycle)lifeCycles[item];
                    AlfaPOLegendGroup group = legend.CreateGroup(defStatus.TmpClassNames.ToString(", ") + " " + SolTr.Translate("Lifecycle"));
                    group.Layout = AlfaPOLegendLayoutType.Vertical;
                    // Phase entries are laid out vertically in six columns.
                    group.ColumnCount = 6;

                    AlfaPOLegendItem legendItem = null;
                    // Each phase adds one coloured rectangle, with an optional hint. Every group
                    // ends with the Active Period icon.
                    for (int phase = 0; phase < defStatus.Phases.Count; phase++)
                    {
                        string name = defStatus.Phases[phase].NameTr;
                        Color color = defStatus.Phases[phase].Color;
                        legendItem = group.CreateRectangle(name, color);
                        if (!string.IsNullOrEmpty(defStatus.Phases[phase].Hint))
                            legendItem.Hint = Tr.TranslateMM(defStatus.Phases[phase].Hint);
                    }
                    legendItem = group.CreateIcon("GantAnchor", AlfaIconType.FromList, SolTr.Translate("Active Period"));
                    legendItem.Hint = SolTr.Translate("The Active Period corresponds to the object's start and end dates.");
                }
            }

            if (!this.objectColors.IsEmpty)
                this.objectColors.CreateLegendGroup(legend);

            this.CreateMilestoneLegendGroup(legend);

            return legend;
        }

        protected void CreateMilestoneLegendGroup(AlfaPOLegend aLegend)
        {
            MilestoneManager.CreateGanttMilestoneLegendGroup(aLegend, milestoneIcons);
        }

        /// <summary>
        /// Looks up the cache first. When the class name or its lifecycle is missing, it returns
        /// null without caching, so the lookup is repeated on the next call for that class.
        /// </summary>
        protected ObjectLifeCycle GetLifeCycleDef(int aClassID)
        {
            ObjectLifeCycle plan = (ObjectLifeCycle)statusColorHash[aClassID];
            if (plan != null)
                return plan;

            string strClassName = Cntx.GetClassName(aClassID);
            if (string.IsNullOrEmpty(strClassName))
                return null;

            plan = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, strClassName);
            if (plan == null)
                return null;

            statusColorHash.Add(aClassID, plan);
            return plan;
        }

    }
}
