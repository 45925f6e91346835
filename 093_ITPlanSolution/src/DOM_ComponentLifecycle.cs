/*
 * Builds a Gantt diagram of the components reached from the base object: DomainManager supplies
 * the components, their name, version, dates and state are read, and they are optionally filtered
 * to one state. Lifecycle data for the remaining components is fetched in one batch, and each
 * component gets one row filled from it. Base class flags then decide sorting and enterprise
 * milestones before the legend is added.
 */
using System;
using System.Collections;
using QuanoLix;
using ZendeLin;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_ComponentLifecycle : ObjectsTimeSchedule
    {  
        public DOM_ComponentLifecycle() :
            base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // Always create a new DataSet with entities to display
                string strTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
                string state = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);

                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                anObject.GanttDiagram = null;

                DomainManager domainManager = new DomainManager(Cntx);
                AlfaDataSet ds1 = domainManager.GetDomainObjectsDataSet(anObject.BaseReference, "Component", false, null, null);
                // With no components the method returns, leaving GanttDiagram null.
                if (AlfaDataSet.IsNullOrEmpty(ds1))
                    return;

                AlfaRefArray refs = ds1.GetRowsReferences();
                if (refs.Count == 0) return;

                AlfaDataSet ds3 = Cntx.GetDataSet(refs, "Name,Version,StartDate,EndDate,ObjectState", "Name,Version");

                // Walking backwards keeps RemoveAt from skipping rows; an empty state keeps every
                // row.
                for (int i = ds3.Count - 1; i >= 0; i--)
                {
                    if (state != "" && state != ds3.GetString(i, "ObjectState", false))
                        ds3.Rows.RemoveAt(i);
                }

                // Fetched after filtering, so lifecycle data covers only the rows drawn.
                Hashtable hs = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, ds3.GetRowsReferences());

                string strMessage = "";

                anObject.GanttDiagram = null;
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx,anObject, strMessage, strTimeStep, PrideRen.AlfaGanttStyle.DetailedGantt);

                for (int i = 0; i < ds3.Count; i++)
                {
                    // Name and version are joined with " v.", giving labels such as "Name v.2".
                    AlfaRefImage aRefImage = ds3.GetRefImage(i, "Name,Version", " v.");
                    DateTime dtStart = ds3.GetDate(i, "StartDate");
                    DateTime dtEnd = ds3.GetDate(i, "EndDate");

                    // Loads the lifecycle definition for each row's class before the row is styled
                    // and filled.
                    GetLifeCycleDef(aRefImage.Reference.ClassId);

                    AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(aRefImage);
                    objectColors.SetGanttRowStyle(row, aRefImage.Reference);

                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, aRefImage.Reference, dtStart, dtEnd, hs, true);
                }

                // Fits the diagram's start and end to the rows just added.
                AdjustDiagramBeginEnd(anObject);

                if (bSortSchedule)
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);

                if (bShowEnterpriseMilestones)
                    CreateEnterpriseMilestones(anObject);

                CreateGanttLegend(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }

        }


    }

}
