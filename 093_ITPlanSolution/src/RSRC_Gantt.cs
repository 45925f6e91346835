/*
 * Draws a Gantt diagram of resource entries linked to the base object, with one row per entry
 * labelled "object name/resource name". The rows are seen from the provider side or the requestor
 * side depending on ControlParameters. OnGetData resets the per-call state and reads the sort and
 * milestone flags from the context instance, then builds an empty diagram and fills it. It then
 * clamps the time range, optionally sorts the rows and adds enterprise milestones, and finally
 * builds a legend from the colors and milestone icons gathered along the way. resourceHash and
 * milestoneIcons are shared between these steps, so the legend depends on FillGantt and
 * CreateEnterpriseMilestones having run before it. OnExecuteAction changes the context flags and
 * asks the view to update the context instance.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class RSRC_Gantt: AlfaExecutable
	{
		/// <summary>
		/// Nothing in this class changes this flag, so rows are sorted on every OnGetData unless a
		/// derived class clears it.
		/// </summary>
		protected bool bSortSchedule = true;
		protected bool bSortByDate;
		protected bool bShowEnterpriseMilestones;
		protected string defStatus = "Production";
		/// <summary>
		/// Keys have the form "ITResource:" plus the row's stereotype index and map to a row color;
		/// CreateGanttLegend turns each key into one legend rectangle, so many rows of one
		/// stereotype give a single entry.
		/// </summary>
		protected System.Collections.Hashtable resourceHash = new System.Collections.Hashtable();
		protected AlfaGanttItemArray milestoneIcons = new AlfaGanttItemArray();
		protected ObjectClassColors objectColors;

		public RSRC_Gantt()
		{
		}
		
		[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				// The handler keeps these fields between calls; without clearing them, legend
				// entries and icons from an earlier diagram would carry over.
				milestoneIcons.Clear();
				resourceHash.Clear();

				string sTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
				ReadGanttContext(anObject);
				// The check states mirror the flags that ReadGanttContext has just read, so it
				// must run first.
				SetGanttButtonState(anObject);
				
				anObject.GanttDiagram = null;
				
				string sView = "";
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, sView, sTimeStep, AlfaGanttStyle.DetailedGantt);

				FillGantt(anObject);
				// The range is clamped after filling, because AdjustLayout derives Begin and End
				// from the rows just added.
				AdjustDiagramBeginEnd(anObject);

				if(bSortSchedule)
				{
					GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);
				}

				if(bShowEnterpriseMilestones)
				{
					CreateEnterpriseMilestones(anObject);
				}
				
				CreateGanttLegend(anObject);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
		protected virtual void FillGantt(AlfaPresentationGanttDiagram anObject)
		{
			AlfaGanttDiagram diagram = anObject.GanttDiagram;
			ResourceManager mngr = new ResourceManager(Cntx);
			mngr.ReadXml();
			
			AlfaStrArray props = new AlfaStrArray("Name,StartDate,EndDate,Count", ',');

			AlfaDataSet dsResource = null;
			// Any other ControlParameters value leaves dsResource null, so the method returns with
			// an empty diagram and no caption set here.
			switch(anObject.ControlParameters)
			{
			case "Provider":
				dsResource = mngr.GetResourceDataSetByProvider(anObject.BaseReference, props);
				diagram.Caption = SolTr.Translate("Requestor/Resource");
				break;
			case "Requestor":
				dsResource = mngr.GetResourceDataSetByRequestor(anObject.BaseReference, props);
				diagram.Caption = SolTr.Translate("Provider/Resource");
				break;
			}
			
			if(AlfaDataSet.IsNullOrEmpty(dsResource))
			{
				return;
			}
			
			for(int i = 0; i < dsResource.Count; i++)
			{
				AlfaReference objRef = dsResource[i].Reference;
				string objName = dsResource.GetString(i, "Object.Name") + "/" + dsResource.GetString(i, "ITResource.Name");
				DateTime start = dsResource.GetDate(i, "ITResource.StartDate");
				DateTime end = dsResource.GetDate(i, "ITResource.EndDate");
				double dCount = dsResource.GetReal(i, "ITResource.Count");

				AlfaRefImage img = new AlfaRefImage(objRef, objName);
				AlfaGanttDiagramRow gRow = diagram.CreateRow(img);
				objectColors.SetGanttRowStyle(gRow, objRef, dsResource[i].Stereotype);
				// Each row overwrites the entry for its stereotype, so the legend shows the color
				// of the last row seen with that stereotype.
				resourceHash["ITResource:" + dsResource[i].Stereotype] = gRow.Color;
				
				img = new AlfaRefImage(dsResource[i].Reference, "");
				AlfaGanttItem gItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, img, start, end);
				objectColors.SetGanttItemStyle(gItem, objRef, dsResource[i].Stereotype);
				// double.MinValue marks a missing Count, and in that case the bar is drawn with no
				// caption.
				if(dCount != double.MinValue)
				{
					gItem.Caption = dCount.ToString();
				}
				
				gRow.Items.Add(gItem);
			}
		}
		
		[AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
				case "SortByDate":
					Cntx.PutValue(anObject.ContextReference, "SortByDate", true);
					anObject.View.UpdateContextInstance();
				break;
				case "SortByName":
					Cntx.PutValue(anObject.ContextReference, "SortByDate", false);
					anObject.View.UpdateContextInstance();
				break;
				case "ShowEnterpriseMilestones":
					// This toggles the stored flag by writing its negation; the field itself is
					// read again from the context in ReadGanttContext on the next OnGetData.
					bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
					Cntx.PutValue(anObject.ContextReference, "ShowEnterpriseMilestones", !bShowEnterpriseMilestones);
					anObject.View.UpdateContextInstance();
				break;
				case "ShiftTime":
					ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
				break;
				}	
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
		protected virtual void ReadGanttContext(AlfaPresentationObject anObject)
		{
			objectColors = new ObjectClassColors(Cntx);
			bSortByDate = Cntx.GetBoolValue(anObject.ContextReference, "SortByDate");
			bShowEnterpriseMilestones = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
		}
		
		protected virtual void SetGanttButtonState(AlfaPresentationObject anObject)
		{
			anObject.SetButtonCheckState("SortByDate", bSortByDate);
			anObject.SetButtonCheckState("SortByName", !bSortByDate);				
			anObject.SetButtonCheckState("ShowEnterpriseMilestones", bShowEnterpriseMilestones);	
		}

		protected void CreateEnterpriseMilestones(AlfaPresentationGanttDiagram anObject)
		{
			milestoneIcons = MilestoneManager.CreateGanttEnterpriseMilestones(Cntx, anObject);
		}

		protected void AdjustDiagramBeginEnd(AlfaPresentationGanttDiagram anObject)
		{
			if(anObject.GanttDiagram == null)
			{
				return;
			}

			AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
			
			// TimeSpan.Days counts whole days, so a range of 5 days is widened to End = Begin plus
			// 12 months, giving near-empty diagrams a readable span.
			TimeSpan timeSpan = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
			if(timeSpan.Days < 10)
			{
				anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
			}
			
			DateTime start = anObject.GanttDiagram.Begin;
			DateTime end = anObject.GanttDiagram.End;
			
			// Only calendar years are compared. If End lies more than 40 years after today, End is
			// pulled back to today plus 40 years. Begin is then raised to no earlier than 40 years
			// before the new End, so the window shrinks to about 40 years.
			if(((end.Year - start.Year) > 40))
			{
				DateTime date = DateTime.Today.AddYears(40);
				if(date < end)
					end = date;
				
				date = end.AddYears(-40);
				if(date > start)
					start = date;
					
				anObject.GanttDiagram.Begin = start;
				anObject.GanttDiagram.End = end;
			}
		}
		

		protected virtual AlfaPOLegend CreateGanttLegend(AlfaPresentationObject anObject)
		{
			AlfaPOLegend legend = null;
			// A legend object is created only when there are resource colors or milestone icons to
			// show.
			if(resourceHash.Count > 0 || milestoneIcons.Count > 0)
			{
				legend = anObject.CreateLegend();
			}
			
			if(resourceHash.Count != 0)
			{
				AlfaPOLegendGroup lGroup = legend.CreateGroup(SolTr.Translate("Resources"));
				lGroup.Layout = AlfaPOLegendLayoutType.Vertical;
				lGroup.ColumnCount = 6;

				System.Collections.IDictionaryEnumerator enumerator = resourceHash.GetEnumerator();
				
				while(enumerator.MoveNext())
				{
					string sKey = enumerator.Key as string;
					System.Drawing.Color col = (System.Drawing.Color) enumerator.Value;
					string sCaption = "";
					AlfaClass cls = null;
					// The key is split on ':'. "ITResource:-1" keeps the class caption, while
					// "ITResource:2" is labelled with the caption of stereotype 2 when the class
					// has stereotypes.
					AlfaStrArray a = new AlfaStrArray(sKey, ':');
					if(a.Count > 1)
					{
						cls = Cntx.FindClassByName(a[0]);
						sCaption = cls.Caption;
					}
					
					if(a.Count == 2)
					{
						int index = int.Parse(a[1]);
						if((index >= 0) && cls.HasStereotypes)
						{
							sCaption = Tr.TranslateMM(cls.Stereotypes[index].Caption);
						}
					}
					
					lGroup.CreateRectangle(sCaption, col, System.Drawing.Color.White);
				}
			}
			
			// The milestone group is added after the resource group, using the icons stored by
			// CreateEnterpriseMilestones.
			CreateMilestoneLegendGroup(legend);
			return legend;
		}
		
		protected void CreateMilestoneLegendGroup(AlfaPOLegend aLegend)
		{
			MilestoneManager.CreateGanttMilestoneLegendGroup(aLegend, milestoneIcons);
		}
	}
}
