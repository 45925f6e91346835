/*
 * Builds a Gantt report that crosses one process-side object with one organization-side object and
 * shows the applications that link them over time. OnGetData works out which object is which from
 * the class of the base reference, and builds the inherited map if none is set yet. It reads the
 * map's lifecycle states and then fills the diagram in a fixed order: a process row, an
 * organization row, then one indented row per application. The states the map reads feed every
 * application row, and GetApplicationSupport supplies each row's caption and, for a single state,
 * its row index. Any exception is stored in the presentation object's error state rather than
 * rethrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_ProcOrgAppReport : ITMap_Handler
    {
        public ITMPM_ProcOrgAppReport()
        {

        }


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                Init(anObject);

                // The current object supplies one axis, and the other comes from the presentation
                // globals. If the base class matches neither pair below, both stay empty and the
                // method returns without drawing anything.
                AlfaReference mapRef = (AlfaReference)anObject.Globals["ITMap"];
                AlfaReference xRef = AlfaReference.Empty;
                AlfaReference yRef = AlfaReference.Empty;

                String activeClass = this.Cntx.GetClassName(anObject.BaseReference);
                if (activeClass == "OrgaUnit" || activeClass == "MarketProduct")
                {
                    xRef = (AlfaReference)anObject.Globals["XObject"];
                    yRef = anObject.BaseReference;
                }
                if (activeClass == "BusinessProcess" || activeClass == "Domain")
                {
                    xRef = anObject.BaseReference;
                    yRef = (AlfaReference)anObject.Globals["YObject"];
                }
            
                if (mapRef == null || xRef == null || yRef == null || 
                    mapRef.IsEmpty || xRef.IsEmpty || yRef.IsEmpty)
                {
                    return;
                }

                // A map that already exists is reused as it is. Otherwise a temporary one is built
                // from the plan and from everything reachable through ConsistsOf under each side.
                if (map == null)
                {
                    AlfaReference itMasterPlan = this.Cntx.GetRefValue(mapRef, "ITMasterPlan");
                    AlfaRefArray inventory3 = this.Cntx.GetAllObjectsRecursive(xRef, "ConsistsOf");
                    AlfaRefArray inventory2 = this.Cntx.GetAllObjectsRecursive(yRef, "ConsistsOf");
                    map = ITMasterMap.CreateTmpMap(this.Cntx, itMasterPlan, inventory3, inventory2);
                }
                if (map == null)
                    return;

                map.ReadSettings(anObject.ContextReference, null);
                
                // These values are set after ReadSettings so that stored settings cannot override
                // them. Levels of 0 and unaggregated states give one state row per application
                // relation, which the application rows rely on.
                map.ReadLifeCycle = true;
                map.XLevel = 0;
                map.YLevel = 0;
                map.AggregateStates = false;
                map.Read();

                if (map.ShowTacticalBusinessSupport == false)
                {
                    // This runs before any rows are built, so the removed states appear in no
                    // application row.
                    ITMap.RemoveTacticalBusinessSupport(this.Cntx, map.States);
                }
                
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                SolutionCommonUtil.CreateDefaultGanttDiagram(this.Cntx, anObject, "", map.TimeStep);

                CreateProcessRow(anObject, xRef);
                CreateOrganizationRow(anObject, yRef);
                CreateApplicationRows(anObject);

                // The map's period is used only when both bounds are set. Otherwise the layout
                // helper derives the range from the items already added, which is why this step
                // comes after the rows are created.
                if (map.StartDate!=DateTime.MinValue && map.EndDate!=DateTime.MinValue)
                {
                    anObject.GanttDiagram.Begin = map.StartDate;
                    anObject.GanttDiagram.End = map.EndDate;
                } else
                {
                    AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
                }

                TimeSpan tsp = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
                // Ranges shorter than ten whole days are widened to twelve months from the start.
                // A range with begin equal to end would otherwise give an unreadable chart.
                if (tsp.Days < 10)
                {
                    anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
                }

                if (bShowEnterpriseMilestones==true)
                {
                    CreateEnterpriseMilestones(anObject);
                }
                CreateGanttLegend(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        private void CreateProcessRow(AlfaPresentationGanttDiagram anObject, AlfaReference xRef)
        {
            // If the process object yields no data row, the process row is skipped, but the later
            // rows are still drawn.
            AlfaDataSet dst = CommonUtil.GetDataSetEx(this.Cntx, xRef, "LevelID,Name", "");
            if (dst.Count == 0)
            {
                return;
            }
            AlfaRefImage ritmp = dst.GetRefImage(0, " ");
            // The row caption is the class caption followed by the object's image in quotes. For
            // example, class caption C and image N give the caption C "N".
            ritmp.Image = Cntx.GetClassCaption(xRef) + " \"" + ritmp.Image + "\"";
               
            AlfaGanttDiagramRow cr = anObject.GanttDiagram.CreateRow(ritmp);
            objectColors.SetGanttRowStyle(cr, cr.RefImage.Reference);
        }

        private void CreateOrganizationRow(AlfaPresentationGanttDiagram anObject, AlfaReference yRef)
        {
            AlfaDataSet dst = CommonUtil.GetDataSetEx(this.Cntx, yRef, "Name", "");
            if (dst.Count == 0)
            {
                return;
            }
            AlfaRefImage ritmp = dst.GetRefImage(0, " ");
            ritmp.Image = Cntx.GetClassCaption(yRef) + " \"" + ritmp.Image + "\"";

            AlfaGanttDiagramRow cr = anObject.GanttDiagram.CreateRow(ritmp);
            objectColors.SetGanttRowStyle(cr, cr.RefImage.Reference);
        }

        private void CreateApplicationRows(AlfaPresentationGanttDiagram anObject)
        {
            // The rows of map.States are lifecycle relation objects. Each row's Object column is
            // the application that the relation concerns.
            AlfaDataSet dst = map.States;
            if (AlfaDataSet.IsNullOrEmpty(dst))
            {
                return;
            }
            AlfaRefArray lifeCycleObjects = dst.GetRowsReferences();
            Hashtable applicationsLifeCycle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(this.Cntx, lifeCycleObjects);

            AlfaRefArray yObjects = dst.GetColumnRefArray("Object");
            // An application can appear in several state rows, so duplicates are removed to give
            // exactly one Gantt row per application.
            yObjects.RemoveDuplications();
            // These are the application's own start and end dates, which are kept apart from the
            // dates of its relation states.
            AlfaDataSet appDst = CommonUtil.GetDataSetEx(this.Cntx, yObjects, "StartDate,EndDate", "");

            for (int yPos = 0; yPos < yObjects.Count; yPos++)
            {
                AlfaReference appRef = yObjects[yPos];
                DateTime appStart = DateTime.MinValue;
                DateTime appEnd = DateTime.MinValue;
                String tmpCaption = "";

                int oo = GetApplicationSupport(dst, appRef, ref appStart, ref appEnd, ref tmpCaption);

                AlfaRefImage ritmp = new AlfaRefImage(appRef, tmpCaption);
                // The three leading spaces indent application captions under the process and
                // organization rows.
                ritmp.Image = "   " + ritmp.Image;
             
                AlfaGanttDiagramRow cr = anObject.GanttDiagram.CreateRow(ritmp);
                objectColors.SetGanttRowStyle(cr, cr.RefImage.Reference);

                // Lifecycle bars are drawn only when GetApplicationSupport found exactly one state
                // row. In that case that row's own dates and lifecycle entries fill the row.
                if (oo != -1)
                {
                    AlfaReference rtmp = dst[oo].Reference;
                    appStart = dst.GetDate(oo, "StartDate");
                    appEnd = dst.GetDate(oo, "EndDate");
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, cr, rtmp, appStart, appEnd, applicationsLifeCycle, true);
                }
                oo = appDst.Rows.IndexOf(appRef);
                if (oo != -1)
                {
                    appStart = appDst.GetDate(oo, "StartDate");
                    appEnd = appDst.GetDate(oo, "EndDate");
                    // The application's own run is added as a start-end line only when both of its
                    // dates are set, and it is drawn whether or not a lifecycle was filled above.
                    if (appStart != DateTime.MinValue && appEnd != DateTime.MinValue)
                    {
                        AlfaGanttItem gRun = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, appStart, appEnd);
                        gRun.ItemType = AlfaGanttItemType.StartEndLine;
                        gRun.SetDefaultTimeLineColor(this.Cntx);
                        cr.Items.Add(gRun);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every state row whose Object equals anObjRef. It widens tmpStart and tmpEnd to the
        /// earliest start and latest end, using DateTime.MinValue to mean not set yet. aName takes
        /// the ObjectName of the last matching row. It returns that row's index only when exactly
        /// one row matched. Zero matches give -1 and leave aName unchanged, and two or more matches
        /// also give -1.
        /// </summary>
        private int GetApplicationSupport(AlfaDataSet ds, AlfaReference anObjRef, ref DateTime tmpStart, ref DateTime tmpEnd, ref string aName)
        {
            AlfaIntArray idxList = new AlfaIntArray();
            for (int oo = 0; oo < ds.Count; oo++)
            {
                AlfaReference yRef2 = ds.GetReference(oo, "Object");
                if (yRef2.Equals(anObjRef))
                {
                    DateTime tmpVal = ds.GetDate(oo, "StartDate");
                    if (tmpStart == DateTime.MinValue || tmpVal < tmpStart)
                    {
                        tmpStart = tmpVal;
                    }
                    tmpVal = ds.GetDate(oo, "EndDate");
                    if (tmpEnd == DateTime.MinValue || tmpVal > tmpEnd)
                    {
                        tmpEnd = tmpVal;
                    }
                    aName = ds.GetString(oo, "ObjectName");
                    idxList.Add(oo);
                }
            }
            if (idxList.Count == 1)
            {
                return idxList[0];
            }

            return -1;
        }
    }
}
