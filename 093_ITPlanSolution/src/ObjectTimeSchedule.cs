/*
 * Builds a Gantt schedule of ICT objects and their related objects, with lifecycle phases, a
 * styled legend and optional enterprise milestones, and handles the toolbar actions that toggle
 * its view flags. ReadGanttContext loads the flags from the presentation context. CreateGantt then
 * adds rows, and GetLifeCycleDef caches each row class's lifecycle in statusColorHash. After the
 * rows, the date range is clamped, rows are sorted and milestones are added, and CreateGanttLegend
 * builds the legend from statusColorHash, objectColors and milestoneIcons. OnExecuteAction only
 * writes flags back to the context and refreshes the view, so the fields change on the next
 * ReadGanttContext. ObjectClassColors caches colors and pictures per class (and stereotype) for
 * rows, items, cells and the "Object Type" legend group.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    /// <summary>
    /// Presentation handler that turns two data sets into a Gantt diagram. Its fields carry state
    /// between ReadGanttContext, CreateGantt and the legend methods.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectsTimeSchedule : AlfaExecutable
    {
        /// <summary>
        /// When true, CreateGantt sorts the finished rows, by date or by name depending on
        /// bSortByDate.
        /// </summary>
        protected bool bSortSchedule = true;
        protected string defStatus = "Production";
        protected bool bSortByDate = false;
        /// <summary>
        /// Reloaded from the context and mirrored into the toolbar check state by
        /// SetGanttButtonState.
        /// </summary>
        protected bool bShowICTObjects = false;
        protected bool bShowEnterpriseMilestones = false;
        protected bool bShowLocalComponentLifecycle = false;

        /// <summary>
        /// Maps a class id (int) to its ObjectLifeCycle. GetLifeCycleDef fills it and
        /// CreateGanttLegend reads it. CreateGantt never clears it, so entries from earlier builds
        /// stay until ClearGanttHashes runs.
        /// </summary>
        protected Hashtable statusColorHash = new Hashtable();
        protected ObjectClassColors objectColors = null;
        /// <summary>
        /// Milestone items shown in the legend. They are replaced by CreateEnterpriseMilestones or
        /// reset by ReadGanttContext, and otherwise keep their earlier content.
        /// </summary>
        protected AlfaGanttItemArray milestoneIcons = new AlfaGanttItemArray();
        

        public ObjectsTimeSchedule()
        {

        }

        //*************************************************
        protected void CreateGantt(AlfaPresentationGanttDiagram anObject, string aCaption, string aStep, AlfaDataSet dsICT, AlfaDataSet dsObjects)
        {
            try
            {
               // A fresh color cache per build means the "Object Type" legend lists only the
               // classes styled in this diagram.
               objectColors = new ObjectClassColors(Cntx);

                // The diagram is dropped and rebuilt by the helper. Every later step dereferences
                // anObject.GanttDiagram, so a failed rebuild ends in the catch below.
                anObject.GanttDiagram = null;
                SolutionCommonUtil.CreateDefaultGanttDiagram(this.Cntx, anObject, aCaption, aStep, default(AlfaGanttStyle));

                // The references from both sets are merged and deduplicated, so lifecycles are
                // fetched in one call and a reference present in both sets is looked up once.
                AlfaRefArray objectsInProject = dsObjects.GetRowsReferences();
                if (false == AlfaDataSet.IsNullOrEmpty(dsICT))
                {
                    objectsInProject.Add(dsICT.GetRowsReferences());
                }
                objectsInProject.RemoveDuplications();
                Hashtable objLifeCycles = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(this.Cntx, objectsInProject);

                // True whenever the lookup returned a hash, even an empty one; false only for
                // null.
                anObject.GanttDiagram.HasLifeCycle = objLifeCycles != null;

                // First pass: each ICT object becomes a top-level row. The inner loop scans every
                // row of dsObjects and nests those whose ICTObject equals this ICT reference, so
                // the work grows as ICT count times object count.
                for (int i = 0; i < dsICT.Count; i++)  // Add ICT
                {
                    // Called only to cache the class lifecycle in statusColorHash for the legend;
                    // the returned value is not used here.
                    GetLifeCycleDef(dsICT[i].Reference.ClassId);

                    // The "Name" column forms the row caption; child rows below join
                    // "Name,Version" with a space into one caption.
                    AlfaRefImage anImage = dsICT.GetRefImage(i, "Name", " ");
                    DateTime aDate = dsICT.GetDate(i, "StartDate");
                    DateTime anEndDate = dsICT.GetDate(i, "EndDate");

                    // The parent row is styled before its children are created under it with
                    // aRow1.CreateRow.
                    AlfaGanttDiagramRow aRow1 = anObject.GanttDiagram.CreateRow(anImage);
                    objectColors.SetGanttRowStyle(aRow1, anImage.Reference);

                    ObjectLifeCycleManagerHelper.FillGanttRow(this.Cntx, aRow1, anImage.Reference, aDate, anEndDate, objLifeCycles, true);

                    for (int j = 0; j < dsObjects.Count; j++)
                    {
                        if (dsObjects.GetReference(j, "ICTObject").Equals(dsICT[i].Reference))
                        {
                            anImage = dsObjects.GetRefImage(j, "Name,Version", " ");
                            aDate = dsObjects.GetDate(j, "StartDate");
                            anEndDate = dsObjects.GetDate(j, "EndDate");

                            AlfaGanttDiagramRow aRow2 = aRow1.CreateRow(anImage);
                            objectColors.SetGanttRowStyle(aRow2, anImage.Reference);
                            
                            GetLifeCycleDef(anImage.Reference.ClassId);

                            ObjectLifeCycleManagerHelper.FillGanttRow(this.Cntx, aRow2, anImage.Reference, aDate, anEndDate, objLifeCycles, true);
                        }
                    }
                }

                // Second pass: objects not nested under any ICT row become top-level rows.
                for (int i = 0; i < dsObjects.Count; i++)  // Add other objects
                {

                    // When dsObjects has no ICTObject column, ict stays AlfaReference.Empty and
                    // that value is what gets looked up among dsICT's rows.
                    AlfaReference ict = AlfaReference.Empty;

                    if (dsObjects.Columns.IndexOf("ICTObject") != -1)
                    {
                        ict = dsObjects.GetReference(i, "ICTObject");
                    }
                    // Objects whose ICTObject is one of dsICT's rows were already nested in the
                    // first pass, so skipping them keeps each object in one place.
                    if (dsICT.Rows.IndexOf(ict) == -1)
                    {
                        GetLifeCycleDef(dsObjects[i].Reference.ClassId);

                        AlfaRefImage anImage = dsObjects.GetRefImage(i, "Name,Version", " ");
                        DateTime aDate = dsObjects.GetDate(i, "StartDate");
                        DateTime anEndDate = dsObjects.GetDate(i, "EndDate");

                        AlfaGanttDiagramRow aRow1 = anObject.GanttDiagram.CreateRow(anImage);
                        objectColors.SetGanttRowStyle(aRow1, anImage.Reference);
                 
                        ObjectLifeCycleManagerHelper.FillGanttRow(this.Cntx, aRow1, anImage.Reference, aDate, anEndDate, objLifeCycles, true);
                    }
                }

                // Runs after all rows exist, so the range adjustment sees the full set of dates;
                // sorting and milestones come after it.
                AdjustDiagramBeginEnd(anObject);

                if (bSortSchedule)
                {
                    // bSortByDate false is the by-name order that the SortByName action stores.
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);
                }

                
                if (bShowEnterpriseMilestones)
                {
                    // When the flag is off, milestoneIcons keeps whatever ReadGanttContext or an
                    // earlier build left in it, and the legend shows that.
                    CreateEnterpriseMilestones(anObject);
                }

                // Built last so that it sees the lifecycles, classes and milestones gathered by
                // all the steps above.
                CreateGanttLegend(anObject);
            }
            catch (Exception e)
            {
                // Errors are recorded on the presentation object instead of thrown, so the diagram
                // may be left partly built.
                anObject.ErrorState.Set((Exception)e, AppError.Error);
            }
        }        


        //*************************************************
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Actions are dispatched by name; unmatched names do nothing.
                switch (anInfo.Name)
                {
                    case "GenerateTimeStatusPlan":
                        ObjectLifeCycleManager.CreateDefaultLifeCycle(this.Cntx, anInfo.Reference);
                        break;

                    case "DeleteSchedule":
                        // Delete rights on the target instance are tested bitwise. The exception
                        // is caught below and shown through ErrorState, so no rows are deleted.
                        if ((this.Cntx.RightsManager.GetInstanceRights(anInfo.Reference) & AccessRights.Delete) == 0)
                        {
                            throw new QuanoLix.AlfaSolutionException(SolTr.Translate("You do not have the access permissions required to edit the selected object."));
                        }

                        // Removes every TimeStatus row whose Owner equals the target reference,
                        // with the reference formatted into the SQL text.
                        AlfaDeleteSql deleteSql = new AlfaDeleteSql("TimeStatus");
                        deleteSql.Where = string.Format("Owner = '{0}'", anInfo.Reference);
                        this.Cntx.ModelSource.ExecuteCommandSql(deleteSql);

                        break;

                    case "SortByDate":
                        // Only the context value changes here; bSortByDate picks it up when
                        // ReadGanttContext runs during the refresh.
                        this.Cntx.PutValue(anObject.ContextReference, "SortByDate", true);
                        anObject.View.UpdateContextInstance();
                        break;

                    case "SortByName":
                        this.Cntx.PutValue(anObject.ContextReference, "SortByDate", false);
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowICTObjects":
                        // Reads the stored flag and writes its negation. For example, stored false
                        // is written as true, while the field still holds false until the next
                        // ReadGanttContext.
                        bShowICTObjects = this.Cntx.GetBoolValue(anObject.ContextReference, "ShowICTObjects");
                        this.Cntx.PutValue(anObject.ContextReference, "ShowICTObjects", !bShowICTObjects);
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowEnterpriseMilestones":
                        bShowEnterpriseMilestones = this.Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
                        this.Cntx.PutValue(anObject.ContextReference, "ShowEnterpriseMilestones", !bShowEnterpriseMilestones);
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowLocalComponentLifecycle":
                        bShowLocalComponentLifecycle = this.Cntx.GetBoolValue(anObject.ContextReference, "ShowLocalComponentLifecycle");
                        this.Cntx.PutValue(anObject.ContextReference, "ShowLocalComponentLifecycle", !bShowLocalComponentLifecycle);
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShiftTime":
                        // The current selection and the action info go to the helper, which
                        // prepares the time shift.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(this.Cntx, anObject.GetSelection(), anInfo);
                        break;

                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set((Exception)e, AppError.Error);
            }
        }

        /// <summary>
        /// Reloads all view flags from the context and resets the color cache and milestone icons;
        /// it should run before CreateGantt so the flags reflect the latest toggles.
        /// </summary>
        protected virtual void ReadGanttContext(AlfaPresentationObject anObject)
        {
            objectColors = new ObjectClassColors(Cntx);
            milestoneIcons = new AlfaGanttItemArray();
            bSortByDate = this.Cntx.GetBoolValue(anObject.ContextReference, "SortByDate");
            bShowICTObjects = this.Cntx.GetBoolValue(anObject.ContextReference, "ShowICTObjects");
            bShowEnterpriseMilestones = this.Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
            bShowLocalComponentLifecycle = this.Cntx.GetBoolValue(anObject.ContextReference, "ShowLocalComponentLifecycle");
        }

        /// <summary>
        /// SortByDate and SortByName are always opposite. The states mirror the fields, so this
        /// belongs after ReadGanttContext.
        /// </summary>
        protected virtual void SetGanttButtonState(AlfaPresentationObject anObject)
        {
            anObject.SetButtonCheckState("SortByDate", bSortByDate);
            anObject.SetButtonCheckState("SortByName", !bSortByDate);
            anObject.SetButtonCheckState("ShowICTObjects", bShowICTObjects);
            anObject.SetButtonCheckState("ShowEnterpriseMilestones", bShowEnterpriseMilestones);
            anObject.SetButtonCheckState("ShowLocalComponentLifecycle", bShowLocalComponentLifecycle);
        }

        //*************************************************
        protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
        {
            // Replaces the milestone list with the one the manager produces, which the legend then
            // shows.
            milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(this.Cntx, anObject);
        }

        //*************************************************
        protected void AdjustDiagramBeginEnd(AlfaPresentationGanttDiagram anObject)
        {
            // Returns with nothing changed when no diagram exists, for example after a failed
            // CreateGantt.
            if (anObject.GanttDiagram == null)
                return;

            AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
            // Begin and End are read after AdjustLayout, so they reflect its result.
            TimeSpan aSpan = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
            // The threshold is 10 days: a span of 5 days moves End to 12 months after Begin, while
            // a span of 20 days is kept.
            if (aSpan.Days < 10) // minimum 12 months
            {
                anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
            }
            DateTime aBegin = anObject.GanttDiagram.Begin;
            DateTime anEnd = anObject.GanttDiagram.End;

            // Compares calendar years only, so a 41-year gap triggers this and a 40-year gap does
            // not.
            if (anEnd.Year - aBegin.Year > 40) // Ohh, too much
            {
                // End is capped at today plus 40 years and Begin is raised to End minus 40 years.
                // For example, Begin 60 years ago and End 10 years ahead keeps End and moves Begin
                // to 30 years ago.
                DateTime changedDate = DateTime.Today.AddYears(40);
                if (changedDate < anEnd) // +40
                    anEnd = changedDate;
                changedDate = anEnd.AddYears(-40);
                if (changedDate > aBegin)
                    aBegin = changedDate;
                anObject.GanttDiagram.Begin = aBegin;
                anObject.GanttDiagram.End = anEnd;
            }
        }

        //*************************************************
        protected virtual AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject)
        {
            // The legend exists only when at least one source has content; otherwise null is
            // passed to the milestone group and returned.
            AlfaPOLegend aLegend = null;
            if (statusColorHash.Count > 0 || false == objectColors.IsEmpty || milestoneIcons.Count > 0)
            {
                aLegend = anObject.CreateLegend();
            }

            // Classes that share one lifecycle object are merged into one legend group whose
            // caption lists all of them.
            if (statusColorHash.Count != 0)
            {
                AlfaObjectArray planDefs = new AlfaObjectArray();
                IDictionaryEnumerator cEnum = statusColorHash.GetEnumerator();
                while (cEnum.MoveNext())
                {
                    // Hashtable enumeration order is unspecified, so the order of groups and of
                    // class names in a caption can vary.
                    int classID = (int)cEnum.Key;
                    string sClassName = Tr.TranslateMM(Cntx.GetClassCaption(classID));
                    ObjectLifeCycle cycle = (ObjectLifeCycle)cEnum.Value;
                    if (planDefs.IndexOfObject(cycle) == -1)
                    {
                        planDefs.Add(cycle);
                        // TmpClassNames is cleared when a cycle is first seen in this pass, so
                        // names from an earlier legend build do not pile up.
                        cycle.TmpClassNames.Clear();
                        cycle.TmpClassNames.Add(sClassName);
                    }
                    else
                    {
                        cycle.TmpClassNames.Add(sClassName);
                    }
                }

                for (int i = 0; i < planDefs.Count; i++)
                {
                    ObjectLifeCycle cycle = (ObjectLifeCycle)planDefs[i];

                    // The caption joins the class names with ", " and adds the translated word
                    // "Lifecycle". For example, classes A and B on one cycle give "A, B
                    // Lifecycle".
                    AlfaPOLegendGroup g = aLegend.CreateGroup(cycle.TmpClassNames.ToString(", ") + " " + SolTr.Translate("Lifecycle"));

                    g.Layout = AlfaPOLegendLayoutType.Vertical;
                    g.ColumnCount = 6;

                    AlfaPOLegendItem item = null;
                    // One rectangle per phase, in phase order, with a translated hint only when
                    // the phase has one.
                    for (int k = 0; k < cycle.Phases.Count; k++)
                    {
                        string cap = cycle.Phases[k].NameTr;
                        Color col = cycle.Phases[k].Color;
                        item = g.CreateRectangle(cap, col);

                        if (false == string.IsNullOrEmpty(cycle.Phases[k].Hint))
                        {
                            item.Hint = Tr.TranslateMM(cycle.Phases[k].Hint);
                        }
                    }

                    // Each group ends with an "Active Period" rectangle colored by the base class
                    // BackColor, or red when the class has no settings.
                    Color col1 = Color.Red;
                    AlfaClassSettings settings = Cntx.GetClassSettings(anObject.BaseReference);
                    if (settings != null)
                    {
                        col1 = settings.BackColor;
                    }

                    item = g.CreateRectangle(SolTr.Translate("Active Period"), col1);
                    item.Hint = SolTr.Translate("The Active Period corresponds to the object's start and end dates.");
                }
            }

            if (false == objectColors.IsEmpty)
            {
                // CreateLegendGroup also returns early on an empty cache; the check here only
                // avoids the call.
                objectColors.CreateLegendGroup(aLegend);
            }

            CreateMilestoneLegendGroup(aLegend);

            return aLegend;
        }

        //*************************************************
        protected void CreateMilestoneLegendGroup(AlfaPOLegend aLegend)
        {
            MilestoneManager.CreateGanttMilestoneLegendGroup(aLegend, milestoneIcons);
        }

        //*************************************************
        protected ObjectLifeCycle GetLifeCycleDef(int aClassID)
        {
            // The Hashtable indexer yields null for a missing key, which sends the lookup on to
            // the model.
            ObjectLifeCycle cycle= (ObjectLifeCycle)statusColorHash[aClassID];
            if (cycle != null)
            {
                return cycle;
            }
            string sClassName = Cntx.GetClassName(aClassID);
            // Null results are not cached, so a class with no name or no lifecycle is looked up
            // again on every call.
            if (string.IsNullOrEmpty(sClassName))
            {
                return null;
            }

            cycle = ObjectLifeCycleManager.GetClassLifeCycle(this.Cntx, sClassName);
            if (cycle == null)
            {
                return null;
            }
            // Add cannot hit a duplicate here, because the key was just found missing.
            statusColorHash.Add(aClassID, cycle);
            return cycle;
        }

        //*************************************************
        protected void AdjonPlanDef(ArrayList planDefs, ObjectLifeCycle aCycle, string aClass)
        {
            // Entries are compared with == on the cycle. The first match gets the class through
            // Classes.Adjoin; with no match a new entry is appended holding only this class.
            for (int i = 0; i < planDefs.Count; i++)
            {
                LifecycleClases item = (LifecycleClases)planDefs[i];
                
                if (item.Cycle == aCycle)
                {
                    item.Classes.Adjoin(aClass);
                    return;
                }
            }
            LifecycleClases t = new LifecycleClases(aCycle, aClass);
            planDefs.Add(t);
        }

        //*************************************************
        protected void ClearGanttHashes()
        {
            statusColorHash.Clear();
            // objectColors starts as null until ReadGanttContext or CreateGantt creates it.
            if (objectColors != null)
                objectColors.Clear();
        }
    }

    //****************************************
    public class LifecycleClases
    {
       /// <summary>
       /// Pairs one lifecycle with the class names that use it; the constructor seeds the list with
       /// a single class.
       /// </summary>
       public ObjectLifeCycle Cycle;
       public AlfaStrArray Classes = new AlfaStrArray();

        public LifecycleClases(ObjectLifeCycle aCycle, string aClass)
        {
            Cycle = aCycle;
            Classes.Add(aClass);
        }
    }

    //****************************************
    public class ObjectClassColors
    {
        /// <summary>
        /// Cache entry for one class key: its picture and colors, defaulting to WhiteSmoke and
        /// Black.
        /// </summary>
        protected class Info
        {
            public string Picture;
            public Color BackColor = Color.WhiteSmoke;
            public Color TextColor = Color.Black;
        }

        protected IAlfaContext cntx;
        /// <summary>
        /// Keyed by class name, with an optional ":stereotype" suffix, so one class with different
        /// stereotypes gets separate entries.
        /// </summary>
        protected Hashtable objectInfoHash = new Hashtable();        
        /// <summary>
        /// Fallbacks used when the class setting comes back Transparent. Changing them affects only
        /// classes not yet cached.
        /// </summary>
        protected Color objColor = Color.WhiteSmoke;
        protected Color objTextColor = Color.Black;

        public ObjectClassColors(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        public Color DefObjColor { get { return objColor; } set { objColor = value; } }
        public Color DefObjTextColor { get { return objTextColor; } set { objTextColor = value; } }

        public IAlfaContext Cntx { get { return cntx; } }

        /// <summary>
        /// Any color or style lookup adds an entry, so a class counts here, and appears in the
        /// legend, after its first lookup.
        /// </summary>
        public bool IsEmpty { get { return objectInfoHash.Count == 0; } }

        public void Clear()
        {
            objectInfoHash.Clear();
        }

        /// <summary>
        /// Overrides the colors of an entry, creating it if needed. An entry created here has no
        /// picture, and GetClassInfo returns it without loading class settings.
        /// </summary>
        public void SetClassColors(string aClassName, Color aBackColor, Color aTextColor)
        {
            Info aColor = objectInfoHash[aClassName] as Info;

            if (aColor == null)
            {
                aColor = new Info();
                objectInfoHash[aClassName] = aColor;
            }

            aColor.BackColor = aBackColor;
            aColor.TextColor = aTextColor;
        }

        /// <summary>
        /// Cached entries are returned as they are; a new entry is stored first and then filled
        /// from the class settings.
        /// </summary>
        protected Info GetClassInfo(string aClassName)
        {
            Info aColor = objectInfoHash[aClassName] as Info;
            if (aColor != null)
                return aColor;

            aColor = new Info();
            objectInfoHash[aClassName] = aColor;



            Color aBgColor = Color.Empty;
            aBgColor = PrideRen.CommonUtil.GetClassBgColor(Cntx, aClassName);

            // Transparent is treated as "no class color" and replaced by the default.
            if (aBgColor == Color.Transparent)
            {
                aBgColor = objColor;
            }

            aColor.BackColor = aBgColor;
            aColor.Picture = Cntx.ModelSource.Solution.GetClassPic(aClassName);

            Color aTextColor = PrideRen.CommonUtil.GetClassTextColor(Cntx, aClassName);
            if (aTextColor == Color.Transparent)
            {
                aTextColor = objTextColor;
            }

            aColor.TextColor = aTextColor;

            return aColor;
        }

        public Color GetObjectColor(AlfaReference aRef)
        {
            // The key comes from GetClassAndStereotypeName, whereas the string overloads build
            // "Class:Stereotype" themselves.
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
            return GetClassColor(aClassName);
        }

        public Color GetObjectColor(AlfaReference aRef, string aStereotype)
        {
            string aClassName = Cntx.GetClassName(aRef);
            // An empty stereotype keeps the plain class name. A null stereotype is not equal to
            // "", so it produces the class name followed by a colon.
            if (aStereotype != "")
            {
                aClassName = aClassName + ":" + aStereotype;
            }
            return GetClassColor(aClassName);
        }

        public Color GetClassColor(string aClassName)
        {
            return GetClassInfo(aClassName).BackColor;
        }

        public Color GetObjectTextColor(AlfaReference aRef)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
            return GetClassTextColor(aClassName);
        }

        public Color GetObjectTextColor(AlfaReference aRef, string aStereotype)
        {
            string aClassName = Cntx.GetClassName(aRef);
            if (aStereotype != "")
            {
                aClassName = aClassName + ":" + aStereotype;
            }
            return GetClassTextColor(aClassName);
        }

        public Color GetObjectTextColor(AlfaReference aRef, int iStereotype)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef, iStereotype);
            return GetClassTextColor(aClassName);
        }

        public Color GetClassTextColor(string aClassName)
        {
            return GetClassInfo(aClassName).TextColor;
        }

        /// <summary>
        /// Adds one entry per cached class with its translated caption: a colored rectangle when
        /// the GUI scheme styles row headers by color, otherwise the class icon.
        /// </summary>
        public void CreateLegendGroup(AlfaPOLegend aLegend)
        {
            if (objectInfoHash.Count == 0)
                return;

            AlfaPOLegendGroup g = aLegend.CreateGroup(SolTr.Translate("Object Type"));

            g.Layout = AlfaPOLegendLayoutType.Vertical;
            g.ColumnCount = 6;

            IDictionaryEnumerator cEnum = objectInfoHash.GetEnumerator();

            while (cEnum.MoveNext())
            {
                string className = (string)cEnum.Key;
                className = PrideRen.CommonUtil.GetClassTrCaption(Cntx, className);
                Info objectInfo = cEnum.Value as Info;

                if (Cntx.ModelSource.GuiScheme.GanttRowHeaderStyle == AlfaGuiScheme.GanttRowHeaderStyling.Color)
                {
                    g.CreateRectangle(className, objectInfo.BackColor);
                }
                else
                {
                    g.CreateIcon(objectInfo.Picture, AlfaIconType.ClassCommon, className);
                }
            }
        }

        /// <summary>
        /// In color mode the row background gets the class color; otherwise the color is cleared
        /// and the class picture is used. The text color is set in both modes.
        /// </summary>
        public void SetGanttRowStyle(AlfaGanttDiagramRow aRow, AlfaReference aRef)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);
            
            Info aColor = GetClassInfo(aClassName);

            if (Cntx.ModelSource.GuiScheme.GanttRowHeaderStyle == AlfaGuiScheme.GanttRowHeaderStyling.Color)
            {
                aRow.Color = aColor.BackColor;
            }
            else
            {
                aRow.Color = Color.Empty;
                aRow.Picture = aColor.Picture;
            }
            aRow.TextColor = aColor.TextColor;
        }

        public void SetGanttRowStyle(AlfaGanttDiagramRow aRow, string aClassName)
        {
            Info aColor = GetClassInfo(aClassName);

            if (Cntx.ModelSource.GuiScheme.GanttRowHeaderStyle == AlfaGuiScheme.GanttRowHeaderStyling.Color)
            {
                aRow.Color = aColor.BackColor;
            }
            else
            {
                aRow.Color = Color.Empty;
                aRow.Picture = aColor.Picture;
            }
            aRow.TextColor = aColor.TextColor;
        }

        /// <summary>
        /// Same styling as the other overloads, returning the back color so the caller can reuse
        /// it.
        /// </summary>
        public Color SetGanttRowStyle(AlfaGanttDiagramRow aRow, AlfaReference aRef, string aStereotype)
        {
            string aClassName = this.Cntx.GetClassName(aRef);

            if (aStereotype != "")
            {
                aClassName = aClassName + ":" + aStereotype;
            }

            Info aColor = this.GetClassInfo(aClassName);

            if (Cntx.ModelSource.GuiScheme.GanttRowHeaderStyle == AlfaGuiScheme.GanttRowHeaderStyling.Color)
            {
                aRow.Color = aColor.BackColor;
            }
            else
            {
                aRow.Color = Color.Empty;
                aRow.Picture = aColor.Picture;
            }
            aRow.TextColor = aColor.TextColor;

            return aColor.BackColor;
        }

        public Color SetGanttRowStyle(AlfaGanttDiagramRow aRow, AlfaReference aRef, int iStereotype)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef, iStereotype);

            Info aColor = GetClassInfo(aClassName);

            if (Cntx.ModelSource.GuiScheme.GanttRowHeaderStyle == AlfaGuiScheme.GanttRowHeaderStyling.Color)
            {
                aRow.Color = aColor.BackColor;
            }
            else
            {
                aRow.Color = Color.Empty;
                aRow.Picture = aColor.Picture;
            }
            aRow.TextColor = aColor.TextColor;

            return aColor.BackColor;
        }

        /// <summary>
        /// The cell foreground takes the text color and the background takes the class back color;
        /// the back color is returned.
        /// </summary>
        public Color SetDataSetCellColors(AlfaDataSetCellInfo aCellInfo, AlfaReference aRef, string aStereotype)
        {
            string aClassName = this.Cntx.GetClassName(aRef);

            if (aStereotype != "")
            {
                aClassName = aClassName + ":" + aStereotype;
            }

            Info aColor = GetClassInfo(aClassName);

            aCellInfo.FgColor = aColor.TextColor;
            aCellInfo.BgColor = aColor.BackColor;

            return aColor.BackColor;
        }

        public Color SetDataSetCellColors(AlfaDataSetCellInfo aCellInfo, AlfaReference aRef, int iStereotype)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef, iStereotype);

            Info aColor = GetClassInfo(aClassName);

            aCellInfo.FgColor = aColor.TextColor;
            aCellInfo.BgColor = aColor.BackColor;

            return aColor.BackColor;
        }

        /// <summary>
        /// Items take both colors whatever the row-header style is, unlike rows, which may show a
        /// picture instead.
        /// </summary>
        public void SetGanttItemStyle(AlfaGanttItem anItem, AlfaReference aRef, string aStereotype)
        {
            string aClassName = this.Cntx.GetClassName(aRef);

            if (aStereotype != "")
            {
                aClassName = aClassName + ":" + aStereotype;
            }

            Info aColor = GetClassInfo(aClassName);

            anItem.Color = aColor.BackColor;
            anItem.TextColor = aColor.TextColor;
        }

        public void SetGanttItemStyle(AlfaGanttItem anItem, AlfaReference aRef, int iStereotype)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef, iStereotype);

            Info aColor = GetClassInfo(aClassName);

            anItem.Color = aColor.BackColor;
            anItem.TextColor = aColor.TextColor;
        }

        public void SetGanttItemStyle(AlfaGanttItem anItem, AlfaReference aRef)
        {
            string aClassName = Cntx.ModelSource.GetClassAndStereotypeName(aRef);

            Info aColor = GetClassInfo(aClassName);

            anItem.Color = aColor.BackColor;
            anItem.TextColor = aColor.TextColor;
        }
    }
}
