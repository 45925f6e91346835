/*
 * Builds a Gantt diagram of the lifecycles of a catalog's component, platform and ICT object
 * elements. OnGetData resets the presentation object, reads the time step and the Gantt context,
 * and creates an empty default diagram. It then fills the diagram, adjusts its begin and end, and
 * optionally sorts rows and adds enterprise milestones before drawing the legend. FillGantt has to
 * run after the diagram is created, because it adds rows to anObject.GanttDiagram.
 */
using System;
using System.Collections;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COMCT_Lifecycle : ObjectsTimeSchedule
    {
        /// <summary>
        /// The time step handed to the default diagram. It starts as Monthly, but OnGetData
        /// overwrites it with the context's TimeStep value on every call.
        /// </summary>
        protected String step = "Monthly";

        public COMCT_Lifecycle()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // Caption and diagram are cleared first so a failure leaves no diagram from an
                // earlier call.
                anObject.CaptionBarString = "";
                anObject.GanttDiagram = null;
                step = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Component Catalog Elements Lifecycle"), step,
                    AlfaGanttStyle.DetailedGantt);
                FillGantt(anObject, anObject.BaseReference);
                // Range adjustment, sorting and milestones come after filling so that they see
                // every row. The flags tested here are inherited from the base class.
                AdjustDiagramBeginEnd(anObject);
                if (bSortSchedule)
                {
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);
                }
                if (bShowEnterpriseMilestones)
                {
                    CreateEnterpriseMilestones(anObject);
                }
                CreateGanttLegend(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Adds rows in three passes: components, then platforms, then ICT objects, so unsorted
        /// rows appear in that order. Each pass loads the lifecycle definition for its element
        /// class and queries the catalog's elements joined to the object they list. It then fetches
        /// lifecycles for all returned rows at once and adds one coloured row per element, spanning
        /// the element's start and end dates.
        /// </summary>
        protected void FillGantt(AlfaPresentationGanttDiagram anObject, AlfaReference aCatalog)
        {
            //Components
            GetLifeCycleDef(Cntx.GetClassId("ComponentCatalogElement"));
            AlfaSql sql = new AlfaSql("ComponentCatalogElement", "Component.Name,Component.Version,ComponentCatalogElement.StartDate,ComponentCatalogElement.EndDate", "Component.Name,Component.Version");
            sql.Join = @"INNERJOIN Component ON ComponentCatalogElement.Component = Component.REFSTR";
            sql.Where = "ComponentCatalogElement.Catalog = '" + aCatalog + "'";
            AlfaDataSet lstComp = Cntx.GetDataSet(sql);
            // A null or empty result skips the pass, so no lifecycle lookup is made for it.
            if (!AlfaDataSet.IsNullOrEmpty(lstComp))
            {
                Hashtable oCompLifecycle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, lstComp.GetRowsReferences());
                for (int i = 0; i < lstComp.Count; i++)
                {
                    // The label combines name and version with the " v." separator.
                    AlfaRefImage oCompVerImg = lstComp.GetRefImage(i, "Component.Name,Component.Version", " v.");
                    DateTime oStDate = lstComp.GetDate(i, "ComponentCatalogElement.StartDate");
                    DateTime oEnDate = lstComp.GetDate(i, "ComponentCatalogElement.EndDate");
                    AlfaGanttDiagramRow ganttRow = anObject.GanttDiagram.CreateRow(oCompVerImg);
                    objectColors.SetGanttRowStyle(ganttRow, oCompVerImg.Reference);
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, ganttRow, oCompVerImg.Reference, oStDate, oEnDate, oCompLifecycle, true);
                }
            }

            //Platforms
            GetLifeCycleDef(Cntx.GetClassId("PlatformCatalogElement"));
            // Platform elements point to a StandardPlatform through their Platform property. The
            // variables named for components are reused for this pass.
            sql = new AlfaSql("PlatformCatalogElement", "StandardPlatform.Name,StandardPlatform.Version,PlatformCatalogElement.StartDate,PlatformCatalogElement.EndDate", "StandardPlatform.Name,StandardPlatform.Version");
            sql.Join = @"INNERJOIN StandardPlatform ON PlatformCatalogElement.Platform = StandardPlatform.REFSTR";
            sql.Where = "PlatformCatalogElement.Catalog = '" + aCatalog + "'";
            lstComp = Cntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(lstComp))
            {
                Hashtable oCompLifecycle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, lstComp.GetRowsReferences());
                for (int i = 0; i < lstComp.Count; i++)
                {
                    AlfaRefImage oCompVerImg = lstComp.GetRefImage(i, "StandardPlatform.Name,StandardPlatform.Version", " v.");
                    DateTime oStDate = lstComp.GetDate(i, "PlatformCatalogElement.StartDate");
                    DateTime oEnDate = lstComp.GetDate(i, "PlatformCatalogElement.EndDate");
                    AlfaGanttDiagramRow ganttRow = anObject.GanttDiagram.CreateRow(oCompVerImg);
                    objectColors.SetGanttRowStyle(ganttRow, oCompVerImg.Reference);
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, ganttRow, oCompVerImg.Reference, oStDate, oEnDate, oCompLifecycle, true);
                }
            }

            // ICT Objects
            GetLifeCycleDef(Cntx.GetClassId("ICTObjectCatalogElement"));
            sql = new AlfaSql("ICTObjectCatalogElement", "ICTObject.Name,ICTObjectCatalogElement.StartDate,ICTObjectCatalogElement.EndDate", "ICTObject.Name");
            sql.Join = @"INNERJOIN ICTObject ON ICTObjectCatalogElement.ICTObject = ICTObject.REFSTR";
            sql.Where = "ICTObjectCatalogElement.Catalog = '" + aCatalog + "'";
            lstComp = Cntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(lstComp))
            {
                Hashtable oCompLifecycle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, lstComp.GetRowsReferences());
                for (int i = 0; i < lstComp.Count; i++)
                {
                    // ICT objects are labelled by name alone, with an empty separator.
                    AlfaRefImage oCompVerImg = lstComp.GetRefImage(i, "ICTObject.Name", "");
                    DateTime oStDate = lstComp.GetDate(i, "ICTObjectCatalogElement.StartDate");
                    DateTime oEnDate = lstComp.GetDate(i, "ICTObjectCatalogElement.EndDate");
                    AlfaGanttDiagramRow ganttRow = anObject.GanttDiagram.CreateRow(oCompVerImg);
                    objectColors.SetGanttRowStyle(ganttRow, oCompVerImg.Reference);
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, ganttRow, oCompVerImg.Reference, oStDate, oEnDate, oCompLifecycle, true);
                }
            }
        }

    }
}
