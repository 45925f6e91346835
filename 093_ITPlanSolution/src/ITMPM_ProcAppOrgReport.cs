/*
 * Draws a Gantt chart for the X object held in Globals["XObject"]. The chart shows that object,
 * the object at the base reference used as the application, and one row per Y object of the map in
 * Globals["ITMap"] with the periods in which the application supports it. OnGetData loads the
 * shared map settings from the context, sets up the diagram and calls the three row builders in
 * display order. CreateOrganizationRows relies on GetApplicationDataSet to query support records
 * and on GetOrgaSupport to merge them per Y object. The map field supplies the Y class, relevance,
 * support kinds and date window that every step uses.
 */
using System.Collections;
using System;
using System.Web;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_ProcAppOrgReport : ITMap_Handler
    {
        public ITMPM_ProcAppOrgReport() {}
		
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
        	try {
        		Init(anObject);
				map = new ITMap(Cntx);
				map.ReadSettings(anObject.ContextReference);
				
				AlfaReference planRef = anObject.BaseReference;
				AlfaReference mapRef = (AlfaReference)anObject.Globals["ITMap"];
				AlfaReference xRef = (AlfaReference)anObject.Globals["XObject"];
				
				// If the map or X object global is missing, nothing more is drawn.
				if (mapRef == null || xRef == null || planRef == null) return;
				
				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);
				
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, "", map.TimeStep, AlfaGanttStyle.DetailedGantt);
				
				// Row order in the diagram follows call order: the X object, then the application,
				// then the indented Y objects.
				CreateProcessRow(anObject, xRef);
				CreateApplicationRow(anObject, planRef);
				CreateOrganizationRows(anObject, mapRef, xRef, planRef, map.StartDate, map.EndDate);
				
				// An explicit window from the map settings wins. Otherwise the layout is fitted to
				// the items.
				if (map.StartDate != DateTime.MinValue && map.EndDate != DateTime.MinValue)
				{
					anObject.GanttDiagram.Begin = map.StartDate;
					anObject.GanttDiagram.End = map.EndDate;
				}
				else
					AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
				
				TimeSpan diff = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
					
				// Short spans are widened to a year. For example, Begin 1 March and End 5 March
				// give 4 days, so End becomes 1 March of the next year.
				if (diff.Days < 10)
					anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
				
				if (bShowEnterpriseMilestones)
					CreateEnterpriseMilestones(anObject);
		
				CreateGanttLegend(anObject);
			}
			catch (Exception exc) {
				anObject.ErrorState.Set(exc);
			}
        }
        
        private void CreateProcessRow(AlfaPresentationGanttDiagram anObject, AlfaReference xRef)
        {
        	// The label reads the class caption followed by the LevelID and Name in quotes.
        	// Nothing is drawn if the object yields no row.
        	AlfaDataSet ds = CommonUtil.GetDataSetEx(Cntx, xRef, "LevelID,Name", "");
			
			if (ds.Count == 0)
				return;
				
			AlfaRefImage aRefImage = ds.GetRefImage(0, " ");
			aRefImage.Image = Cntx.GetClassCaption(xRef) + " \"" + aRefImage.Image + "\"";
			
			AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(aRefImage);
			objectColors.SetGanttRowStyle(row, row.RefImage.Reference);
		}
		
		private void CreateApplicationRow(AlfaPresentationGanttDiagram anObject, AlfaReference appRef)
		{
			AlfaDataSet ds = Cntx.GetDataSet(appRef, "Name,Version,StartDate,EndDate", "");
			
			if (ds.Count == 0)
				return;
				
			// FillGanttRow receives this life-cycle hash together with the application's own start
			// and end dates.
			Hashtable hash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, ds.GetRowsReferences());
			
			AlfaRefImage aRefImage = ds.GetRefImage(0, "Name,Version", " ");
			DateTime start = ds.GetDate(0, "StartDate");
			DateTime end = ds.GetDate(0, "EndDate");
			AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(aRefImage);
			objectColors.SetGanttRowStyle(row, row.RefImage.Reference);
			ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, aRefImage.Reference, start, end, hash, true);
		}
		
		private void CreateOrganizationRows(AlfaPresentationGanttDiagram anObject, AlfaReference mapRef, 
			AlfaReference xRef, AlfaReference appRef, DateTime aStart, DateTime anEnd)
		{
			AlfaInstance instance = Cntx.GetInstance(mapRef);
			
			if (instance == null)
				return;
				
			AlfaReference planRef = Cntx.GetRefValue(instance, "ITMasterPlan");
			// YObjects1 is used for the Organization class, and YObjects2 for any other YClass.
			AlfaRefArray yObjects = Cntx.GetRefArrayValue(instance, "YObjects1");
			
			if (map.YClass != "Organization")
				yObjects = Cntx.GetRefArrayValue(instance, "YObjects2");
				
			AlfaDataSet meetsSupportDataSet = GetApplicationDataSet(planRef, appRef, xRef, yObjects, aStart, anEnd);
			
			// With no support records, an empty hash is used.
			Hashtable hash = meetsSupportDataSet == null ? new Hashtable() : ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, meetsSupportDataSet.GetRowsReferences());
			
			AlfaDataSet yObjectsDataSet = CommonUtil.GetDataSetEx(Cntx, yObjects, "Name", "");
				
			for (int i = 0; i < yObjectsDataSet.Count; i++)
			{
				AlfaRefImage aRefImage = yObjectsDataSet.GetRefImage(i, " ");
				// Three leading spaces indent Y object labels under the process and application
				// rows.
				aRefImage.Image = "   " + aRefImage.Image;
				
				AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(aRefImage);
				objectColors.SetGanttRowStyle(row, row.RefImage.Reference);
				
				DateTime tmpStart = DateTime.MinValue;
				DateTime tmpEnd = DateTime.MinValue;
				
				int idx = meetsSupportDataSet == null ? -1 : GetOrgaSupport(meetsSupportDataSet, yObjectsDataSet[i].Reference, ref tmpStart, ref tmpEnd);
				
				// The row stays without items when no support record matched. This includes a null
				// support set, because the dates then stay at DateTime.MinValue.
				if (tmpStart == DateTime.MinValue || tmpEnd == DateTime.MinValue)
					continue;
					
				// Index -1 here means at least two records matched, so one start-end line spans
				// from the earliest start to the latest end.
				if (idx == -1)
				{
					AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), tmpStart, tmpEnd);
					item.ItemType = AlfaGanttItemType.StartEndLine;
					item.SetDefaultTimeLineColor(Cntx, null);
					row.Items.Add(item);
				}
				else
				{
					AlfaReference meetRef = meetsSupportDataSet[idx].Reference;
					
					// A single match with life-cycle data is filled from the hash. Otherwise a
					// plain item covers the matched dates.
					if (hash[meetRef] != null)
						ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, meetRef, DateTime.MinValue, DateTime.MinValue, hash, true);
					else
					{
						AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, new AlfaRefImage(), tmpStart, tmpEnd);
						row.Items.Add(item);
					}
				}
			}
		}
		
		private AlfaDataSet GetApplicationDataSet(AlfaReference aPlanRef, AlfaReference appRef, 
			AlfaReference xRef, AlfaRefArray yRefs, DateTime aStart, DateTime anEnd)
		{
			int myOrgClassID = Cntx.GetClassId("OrgaUnit");
			int myProductClassID = Cntx.GetClassId("MarketProduct");
			
			// Support is gathered for each object reached from xRef through ConsistsOf, and all
			// results are merged.
			AlfaRefArray xRefs = Cntx.GetAllObjectsRecursive(xRef, "ConsistsOf");
			
			AlfaDataSet meetsSupportDataSet = null;
			
			for (int i = 0; i < xRefs.Count; i++)
			{
				AlfaDataSet ds1 = null;
				AlfaDataSet ds2 = null;
				
				if (map.ShowTacticalBusinessSupport)
				{
					AlfaSql sql = new AlfaSql("TacticalBusinessSupport", "Object,XObject,YObject,Status,StartDate,EndDate,Relevance,ObjectState");
					// Tactical rows must belong to the plan, name the application and the current
					// X object, and have a Y object and both dates. The AND wrapper below joins
					// these conditions.
					sql.Where = "ITMasterPlan Contains '" + aPlanRef + 
								"' Object Contains '" + appRef + 
								"' XObject Contains '" + xRefs[i] + 
								"' YObject IS NOT NULL StartDate IS NOT NULL EndDate IS NOT NULL ";
						
					if (map.Relevance != "")
						sql.Where += "Relevance >= '" + map.Relevance + "'";
						
					sql.Where = "(AND " + sql.Where + ")";
						
					ds1 = Cntx.GetDataSet(sql);
				}
					
				if (map.ShowOperationalBusinessSuport)
				{
					// Operational support has no plan condition but excludes objects in the
					// retired state. Its rows are appended to the tactical ones.
					AlfaSql sql = new AlfaSql("BusinessSupport", "Object,XObject,YObject,Status,StartDate,EndDate,Relevance,ObjectState");
					sql.Where = sql.Where + "Object Contains '" + appRef + 
								"' XObject Contains '" + xRefs[i] + 
								"' YObject IS NOT NULL StartDate IS NOT NULL EndDate IS NOT NULL ";
								
					if (map.Relevance != "")
						sql.Where += "Relevance >= '" + map.Relevance + "' ";
						
					sql.Where += "ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(Cntx) + "' ";
					sql.Where = "(AND " + sql.Where + ")";
						
					ds2 = Cntx.GetDataSet(sql);
						
					if (ds1 != null)
						ds1.AddDataSet(ds2);
					else
						ds1 = ds2;
				}
					
				if (ds1 != null)
				{
					ITMap.SetDateFilter(ds1, aStart, anEnd);
		
					// Rows are removed from the end backwards so RemoveAt does not shift rows
					// still to be checked. A YClass other than Organization or Product keeps every
					// row.
					for (int j = ds1.Count - 1; j >= 0; j--)
					{
						AlfaReference yRef = ds1.GetReference(j, "YObject");
						
						if (map.YClass == "Organization" && yRef.ClassId != myOrgClassID)
								ds1.Rows.RemoveAt(j);
						
						if (map.YClass == "Product" && yRef.ClassId != myProductClassID)
								ds1.Rows.RemoveAt(j);
					}
						
					if (meetsSupportDataSet == null)
						meetsSupportDataSet = ds1;
					else
						meetsSupportDataSet.AddDataSet(ds1);
				}
			}
				
			// Returns null when neither query ran or no X objects were found.
			return meetsSupportDataSet;
		}
		
		/// <summary>
		/// Returns the index of the support row for yRef only when exactly one row matches. The
		/// dates are widened over every match.
		/// </summary>
		private int GetOrgaSupport(AlfaDataSet ds, AlfaReference yRef,
			ref DateTime tmpStart, ref DateTime tmpEnd)
		{
			AlfaIntArray ints2 = new AlfaIntArray();
			
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference yRef2 = ds.GetReference(i, "YObject");
				// A row counts when yRef is among the objects GetAllObjectsRecursive returns
				// through BelongsTo for the row's YObject, so support given to a unit counts for
				// the yRef it belongs to.
				AlfaRefArray aRefs = Cntx.GetAllObjectsRecursive(yRef2, "BelongsTo");
				
				if (aRefs.Contains(yRef))
				{
					DateTime start = ds.GetDate(i, "StartDate");
					
					// For example, matches spanning March–June and May–September give tmpStart
					// March and tmpEnd September, and -1 is returned because two rows matched.
					if (tmpStart == DateTime.MinValue || start < tmpStart) 
						tmpStart = start;
						
					DateTime end = ds.GetDate(i, "EndDate");
					
					if (tmpEnd == DateTime.MinValue || end > tmpEnd) 
						tmpEnd = end;
					
					ints2.Add(i);
				}
			}
			
			int ret = -1;
			
			if (ints2.Count == 1)
				ret = ints2[0];
				
			return ret;
		}
    }
}
