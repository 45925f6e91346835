/*
 * Builds a Gantt diagram for one application within an IT map. It adds a row for the organization
 * object taken from the diagram globals, then a row for the application with its life cycle, then
 * one indented row per process or domain from the map. OnGetData checks the three references,
 * creates the empty diagram, and calls the three row builders in that order, so rows appear as
 * organization, application, then processes. Process rows are filled from tactical and/or
 * operational business-support records, chosen by the map settings and limited to the application,
 * the organization and the map's dates. Any exception is stored in the diagram's error state
 * instead of propagating.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ITMPM_OrgAppProcReport : ITMap_Handler
    {
        public ITMPM_OrgAppProcReport()
            : base()
        {

        }

        /// <summary>
        /// Формирование матрицы по модели
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // Init must run before anything reads Cntx. The map settings must be read before
                // TimeStep, StartDate, EndDate, XClass and the support flags are used further
                // down.
                Init(anObject);
                map = new ITMap(Cntx);
                map.ReadSettings(anObject.ContextReference);
                AlfaReference baseRef = anObject.BaseReference;
                AlfaReference itMapRef = (AlfaReference)anObject.Globals["ITMap"];
                AlfaReference yRef = (AlfaReference)anObject.Globals["YObject"];
                // A missing or empty reference returns before the default diagram is created, so
                // nothing is drawn.
                if (itMapRef == null || yRef == null || baseRef == null || itMapRef.IsEmpty || yRef.IsEmpty || baseRef.IsEmpty)
                    return;

                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, "", map.TimeStep, AlfaGanttStyle.DetailedGantt);

                CreateOrganizationRow(anObject, yRef);
                CreateApplicationRow(anObject, baseRef);
                CreateProcessRows(anObject, itMapRef, yRef, baseRef, map.StartDate, map.EndDate);
                // The map dates set the visible range only when both are present; otherwise the
                // layout helper derives the range from the diagram.
                if (map.StartDate != DateTime.MinValue && map.EndDate != DateTime.MinValue)
                {
                    anObject.GanttDiagram.Begin = map.StartDate;
                    anObject.GanttDiagram.End = map.EndDate;
                }
                else
                    AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
                TimeSpan span = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
                // Widens a collapsed range. For example, Begin 1 March and End 5 March give 4
                // days, so End becomes 1 March of the next year. A negative span (End before
                // Begin) also has Days below 10 and is widened the same way.
                if (span.Days < 10)
                    anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
                if (bShowEnterpriseMilestones)
                    CreateEnterpriseMilestones(anObject);
                CreateGanttLegend(anObject);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Добавление строки для предприятия
        /// </summary>
        private void CreateOrganizationRow(AlfaPresentationGanttDiagram anObject, AlfaReference xRef)
        {
            // With no data for the reference, no organization row is added.
            AlfaDataSet dsOrg = CommonUtil.GetDataSetEx(Cntx, xRef, "Name", "Name");
            if (dsOrg.Count == 0)
                return;
            AlfaRefImage refOrg = dsOrg.GetRefImage(0, " ");
            // The caption becomes the class caption followed by the quoted name, for example Unit
            // "Sales".
            refOrg.Image = Cntx.GetClassCaption(xRef) + " \"" + refOrg.Image + "\"";
            AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refOrg);
            objectColors.SetGanttRowStyle(row, row.RefImage.Reference);
        }

        /// <summary>
        /// Добавление строки для приложения
        /// </summary>
        private void CreateApplicationRow(AlfaPresentationGanttDiagram anObject, AlfaReference appRef)
        {
            AlfaDataSet dsApp = Cntx.GetDataSet(appRef, "Name,Version,StartDate,EndDate", "");
            if (dsApp.Count == 0)
                return;
            // The life-cycle hash is passed to FillGanttRow together with the application's own
            // start and end dates.
            Hashtable htApp = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, dsApp.GetRowsReferences());
            AlfaRefImage refApp = dsApp.GetRefImage(0, "Name,Version", " ");
            AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refApp);
            objectColors.SetGanttRowStyle(row, row.RefImage.Reference);
            DateTime start = dsApp.GetDate(0, "StartDate");
            DateTime end = dsApp.GetDate(0, "EndDate");
            ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, refApp.Reference, start, end, htApp, true);
        }

        /// <summary>
        /// Создание строк для процессов
        /// </summary>
        private void CreateProcessRows(
            AlfaPresentationGanttDiagram anObject,
            AlfaReference aMapRef,
            AlfaReference yRef,
            AlfaReference appRef,
            DateTime aStart,
            DateTime anEnd
            )
        {
            AlfaInstance map = Cntx.GetInstance(aMapRef);
            if (map == null)
                return;
            // Here the local map is the model instance for aMapRef and shadows the ITMap field;
            // the field is reached through this.map.
            AlfaReference planRef = Cntx.GetRefValue(map, "ITMasterPlan");
            AlfaRefArray xRefs = Cntx.GetRefArrayValue(map, "XObjects1");
            // For Domain-based maps the rows come from XObjects2 instead of XObjects1.
            if(this.map.XClass == "Domain")
                xRefs = Cntx.GetRefArrayValue(map, "XObjects2");
            AlfaDataSet dsSupp = GetApplicationDataSet(planRef, appRef, xRefs, yRef, aStart, anEnd);
            // A null support set means neither support kind is enabled. It yields an empty hash,
            // and every process row stays empty because its dates are never set.
            Hashtable htSupp = dsSupp == null ? new Hashtable() : ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, dsSupp.GetRowsReferences());
            AlfaDataSet dsProcess = Cntx.GetDataSet(xRefs, "LevelID,Name", "LevelIDNum");
            // LevelIDNum is dropped, so only LevelID and Name remain for the row image built
            // below.
            dsProcess.RemoveColumn("LevelIDNum");
            for (int i = 0; i < dsProcess.Count; i++)
            {
                AlfaRefImage refs = dsProcess.GetRefImage(i, " ");
                // The leading spaces indent process rows under the application row.
                refs.Image = "   " + refs.Image;
                AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refs);
                objectColors.SetGanttRowStyle(row, refs.Reference);
                DateTime tmpStart = DateTime.MinValue;
                DateTime tmpEnd = DateTime.MinValue;
                // tmpStart and tmpEnd must start at MinValue because GetProcessSupport treats
                // MinValue as "not yet set" when widening the range.
                int suppIndex = dsSupp == null ? -1 : GetProcessSupport(dsSupp, dsProcess[i].Reference, ref tmpStart, ref tmpEnd);
                // If no support record matches, both dates stay unset and the row is left without
                // items.
                if (tmpStart == DateTime.MinValue || tmpEnd == DateTime.MinValue)
                    continue;
                // Several support records for one process are merged into a single rectangle, from
                // the earliest start to the latest end, in the default time-line color.
                if (suppIndex == -1)
                {
                    AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), tmpStart, tmpEnd);
                    item.ItemType = AlfaGanttItemType.Rectangle;
                    item.SetDefaultTimeLineColor(Cntx, null);
                    row.Items.Add(item);
                }
                else if (htSupp[dsSupp[suppIndex].Reference] != null)
                {
                    // A single record that has life-cycle data is drawn by the life-cycle helper,
                    // which is passed MinValue dates rather than the record's own dates.
                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, dsSupp[suppIndex].Reference, DateTime.MinValue, DateTime.MinValue, htSupp, true);
                }
                else
                {
                    // A single record without life-cycle data becomes a plain item spanning its
                    // own start and end.
                    AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), tmpStart, tmpEnd);
                    row.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns support records that link the application to the organization and to some X
        /// object. It returns null when neither tactical nor operational support is enabled, and
        /// otherwise limits the rows to the map's date range and to X objects of the axis class.
        /// </summary>
        private AlfaDataSet GetApplicationDataSet(AlfaReference aPlanRef, AlfaReference appRef, AlfaRefArray xRefs, AlfaReference yRef, DateTime aStart, DateTime anEnd)
        {
            int processClsId = Cntx.GetClassId("BusinessProcess");
            int domainClsId = Cntx.GetClassId("Domain");
            AlfaDataSet dsSupp = null, dsSuppOp = null;
            if(map.ShowTacticalBusinessSupport)
            {
                AlfaSql ss = new AlfaSql("TacticalBusinessSupport", "Object,XObject,YObject,Status,StartDate,EndDate,Relevance,ObjectState");
                // Tactical records are also restricted to the master plan. The conditions are
                // concatenated and then wrapped in "(AND ...)", so all of them must hold.
                ss.Where = "ITMasterPlan Contains '" + aPlanRef + "' Object Contains '" + appRef + "' XObject IS NOT NULL YObject Contains '" + yRef + "' StartDate IS NOT NULL EndDate IS NOT NULL ";
                if(map.Relevance != "")
                    ss.Where += "Relevance >= '" + map.Relevance + "'";
                ss.Where = "(AND " + ss.Where + ")";
                dsSupp = Cntx.GetDataSet(ss);
            }

            if (map.ShowOperationalBusinessSuport)
            {
                AlfaSql ss = new AlfaSql("BusinessSupport", "Object,XObject,YObject,Status,StartDate,EndDate,Relevance,ObjectState");
                ss.Where = ss.Where + "Object Contains '" + appRef + "' XObject IS NOT NULL YObject Contains '" + yRef + "' StartDate IS NOT NULL EndDate IS NOT NULL ";
                if (map.Relevance != "")
                    ss.Where += "Relevance >= '" + map.Relevance + "' ";
                // Operational records in the retired object state are excluded; tactical records
                // are not filtered by state.
                ss.Where += "ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(Cntx) + "' ";
                ss.Where = "(AND " + ss.Where + ")";
                dsSuppOp = Cntx.GetDataSet(ss);

                // When both kinds are enabled, the operational rows are appended to the tactical
                // set.
                if(dsSupp != null)
                    dsSupp.AddDataSet(dsSuppOp, false);
                else
                    dsSupp = dsSuppOp;
            }
            
            if (dsSupp == null)
                return null;
            ITMap.SetDateFilter(dsSupp, aStart, anEnd);
            // The loop runs backwards so that RemoveAt does not shift rows still to be visited.
            // Only the Process and Domain axis classes filter rows; for any other XClass all rows
            // are kept.
            for (int i = dsSupp.Count - 1; i >= 0; i--)
            {
                AlfaReference xRef = dsSupp.GetReference(i, "XObject");
                if (map.XClass == "Process" && xRef.ClassId != processClsId)
                    dsSupp.Rows.RemoveAt(i);
                if (map.XClass == "Domain" && xRef.ClassId != domainClsId)
                    dsSupp.Rows.RemoveAt(i);
            }
            return dsSupp;
        }

        /// <summary>
        /// Scans the rows whose XObject equals xRef, widening tmpStart to the earliest StartDate
        /// and tmpEnd to the latest EndDate. It returns that row's index when exactly one row
        /// matches, and -1 for none or several; the caller tells those apart by whether the dates
        /// were set. For example, rows 2 (Jan–Mar) and 5 (Feb–Jun) give -1 with a range of Jan–Jun.
        /// </summary>
        private int GetProcessSupport(AlfaDataSet ds, AlfaReference xRef, ref DateTime tmpStart, ref DateTime tmpEnd)
        {
            AlfaIntArray suppIndexes = new AlfaIntArray();
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds.GetReference(i, "XObject").Equals(xRef))
                {
                    DateTime start = ds.GetDate(i, "StartDate");
                    if (tmpStart == DateTime.MinValue || start < tmpStart)
                        tmpStart = start;
                    DateTime end = ds.GetDate(i, "EndDate");
                    if (tmpEnd == DateTime.MinValue || end > tmpEnd)
                        tmpEnd = end;
                    suppIndexes.Add(i);
                }
            }

            if (suppIndexes.Count == 1)
                return suppIndexes[0];
            return -1;
        }
    }
}
