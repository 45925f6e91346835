/*
 * Builds a lifecycle comparison Gantt chart for the base object. Its own rows form the top level,
 * and beneath them come components, standard platforms, vendor products and the owning
 * applications of local components whose Technologies relation contains it. All related references
 * are gathered first so lifecycle data comes from one call. The related sets are then merged into
 * one sorted list before rows are drawn. Axis limits, optional enterprise milestones and the
 * legend are added only after every row exists. Exceptions go into the presentation object's error
 * state instead of propagating.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class TLG_LifecycleComparisonReport : ObjectsTimeSchedule
    {
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                string timeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);
                 
                // Clearing the diagram first means the early return below leaves an empty view
                // rather than the previous chart.
                anObject.GanttDiagram = null;

                string caption = Cntx.GetClassName(anObject.BaseReference);
                AlfaRefArray strArray = new AlfaRefArray(anObject.BaseReference);

                AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference, "Name,Version,StartDate,EndDate", "");
                
                // The second row loop hangs every child under gr, which the first loop sets;
                // returning here when there is no base row keeps gr from being null there.
                if (ds.Count == 0)
                {
                    return;
                }

                // Name and Version are combined into the Name column with " v." between them, so
                // captions read like "Name v.Version".
                ds.JoinColumns("Name,Version", "Name", " v.");

                AlfaSql sql = new AlfaSql("Component", "Name,Version,StartDate,EndDate", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsComp = Cntx.GetDataSet(sql);
                dsComp.JoinColumns("Name,Version", "Name", " v.");

                sql = new AlfaSql("StandardPlatform", "Name,Version,StartDate,EndDate", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsPlatform = Cntx.GetDataSet(sql);
                dsPlatform.JoinColumns("Name,Version", "Name", " v.");

                sql = new AlfaSql("VendorProduct", "Name,Version,StartDate,EndDate", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsProduct = Cntx.GetDataSet(sql);
                dsProduct.JoinColumns("Name,Version", "Name", " v.");

                // Local components are not drawn as rows; they are queried for their Owner column,
                // which leads to the applications that are drawn.
                sql = new AlfaSql("LocalComponent", "Name,Version,Owner", "Name,Version");
                sql.Where = "Technologies Contains " + anObject.BaseReference.ToSqlString();
                AlfaDataSet dsLocalComp = Cntx.GetDataSet(sql);
                dsLocalComp.JoinColumns("Name,Version", "Name", " v.");
                AlfaRefArray appRefs = dsLocalComp.GetColumnRefArray("Owner");
                // One application owning several matching local components would otherwise be
                // loaded and drawn once per local component.
                appRefs.RemoveDuplications();
                AlfaDataSet dsApp = Cntx.GetDataSet(appRefs, "Name,Version,StartDate,EndDate", "Name,Version");
                dsApp.JoinColumns("Name,Version", "Name", " v.");

                // Every set's row references, including local components that get no row, go into
                // one array so lifecycle data is fetched by a single call; empty and repeated
                // references are dropped first.
                AlfaRefArray refs = new AlfaRefArray();
                refs.Add(ds.GetRowsReferences());
                refs.Add(dsComp.GetRowsReferences());
                refs.Add(dsPlatform.GetRowsReferences());
                refs.Add(dsLocalComp.GetRowsReferences());
                refs.Add(dsProduct.GetRowsReferences());
                refs.Add(dsApp.GetRowsReferences());
                refs.RemoveEmpty();
                refs.RemoveDuplications();

                // The resulting hash is handed to every FillGanttRow call below.
                Hashtable objectsLifeCycle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refs);

                // While the accumulated set is still empty, the next set replaces it instead of
                // being appended. For example, with no applications but three components, dsApp
                // becomes dsComp itself and the platforms are appended to that.
                if (dsApp.Count == 0)
                    dsApp = dsComp;
                else
                    dsApp.AddDataSet(dsComp, false);
                if (dsApp.Count == 0)
                    dsApp = dsPlatform;
                else 
                    dsApp.AddDataSet(dsPlatform, false);
                if (dsApp.Count == 0)
                    dsApp = dsProduct;
                else 
                    dsApp.AddDataSet(dsProduct, false);
                // Sorting after the merge orders the children of all four sources as one list.
                dsApp.Sort();

                string ganttDiagramCaption = SolTr.Translate("Lifecycle Comparison");
                // This creates the GanttDiagram that the CreateRow calls below write into.
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, ganttDiagramCaption, timeStep, AlfaGanttStyle.DetailedGantt);

                AlfaGanttDiagramRow gr = null;
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaRefImage ri = ds.GetRefImage(i, "Name");
                    DateTime sd = ds.GetDate(i, "StartDate");
                    DateTime ed = ds.GetDate(i, "EndDate");

                    // gr is left pointing at the last base row, which becomes the parent of every
                    // child row in the next loop.
                    gr = anObject.GanttDiagram.CreateRow(ri);
                    objectColors.SetGanttRowStyle(gr, ri.Reference);

                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, gr, ri.Reference, sd, ed, objectsLifeCycle, true);

                    GetLifeCycleDef(gr.RefImage.ClassId);
                }

                for (int i = 0; i < dsApp.Count; i++)
                {
                    AlfaRefImage ri = dsApp.GetRefImage(i, "Name");
                    DateTime sd = dsApp.GetDate(i, "StartDate");
                    DateTime ed = dsApp.GetDate(i, "EndDate");

                    // Child rows are nested under the base row rather than added at top level.
                    AlfaGanttDiagramRow gr1 = gr.CreateRow(ri);
                    objectColors.SetGanttRowStyle(gr1, ri.Reference);

                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, gr1, ri.Reference, sd, ed, objectsLifeCycle, true);

                    GetLifeCycleDef(gr1.RefImage.ClassId);
                }

                // Combined "Name v.Version" captions need the wider caption column.
                anObject.GanttDiagram.CaptionWidth = 400;

    
                // This runs after all rows are filled, so the diagram range covers every row's
                // dates.
                AdjustDiagramBeginEnd(anObject);
                if (bShowEnterpriseMilestones)
                {
                    CreateEnterpriseMilestones(anObject);
                }
                CreateGanttLegend(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
