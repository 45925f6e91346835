/*
 * Builds a stack's delivery list. It has one row per component element and per configuration item,
 * including those that come from the component stacks of the stack's platform elements. Each row
 * shows its release and its validity dates. Supporting data comes from four batch lookups that are
 * matched to rows by reference index. A date cell is shaded when it starts after the stack starts
 * or ends before the stack ends. The AlignStack action reads the dates back from the displayed
 * table and narrows the stack's own start and end to the window that every row shares.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using AlfaCore;
using ObdaLix;
using QuanoLix;
using ZendeLin;
using PrideRen;
namespace ITPlanSolution
 {
	[AlfaClass("PresentationObjectHandler")]
	public class STK_DeliveryList: STK_Base
	{
		#region Methods

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationObject aPresObject)
		{
			try
			{
				AlfaPresentationDataSet anObject = (AlfaPresentationDataSet) aPresObject;
				// The caption is a legend for the abbreviations used in the Category column.
				anObject.CaptionBarString = SolTr.Translate("SP - Standard Platform") + "   " + SolTr.Translate("COM - Component") + "    " + SolTr.Translate("CFI - Configuration Item");

				// Cleared first, so an early return or an exception leaves no stale table behind.
				anObject.DataSet = null;
				AlfaReference stack = anObject.BaseReference;
				AlfaDataSet stackDS = Cntx.GetDataSet(stack, "Name,Version,Owner,StartDate,EndDate", "");
				if (stackDS.Count == 0)
				{
					return;
				}

				DateTime stackStartDate = stackDS.GetDate(0, "StartDate");
				DateTime stackEndDate = stackDS.GetDate(0, "EndDate");
				AlfaReference releaseBaseline = stackDS.GetReference(0, "Owner");
				
				AlfaDataSet componentDS = StackManager.GetStackComponentElements(Cntx, stack, false);
				AlfaDataSet platformDS = StackManager.GetStackPlatformElements(Cntx, stack, false);
				AlfaDataSet itemDS = StackManager.GetStackItems(Cntx, stack, false);

				// Each platform element's component stack adds its own component elements and
				// items to the lists. Rows whose Stack is not this stack are later marked "SP".
				AlfaRefArray platformStackArray = platformDS.GetColumnRefArray("ComponentStack");
				for (int i = 0; i < platformStackArray.Count; i++)
				{
					AlfaDataSet stackComponentDS = StackManager.GetStackComponentElements(Cntx, platformStackArray[i], false);
					if (stackComponentDS.Count != 0)
					{
						componentDS.AddDataSet(stackComponentDS, false);
					}
					
					AlfaDataSet stackItemDS = StackManager.GetStackItems(Cntx, platformStackArray[i], false);
					if (stackItemDS.Count != 0)
					{
						itemDS.AddDataSet(stackItemDS, false);
					}
				}

				AlfaRefArray componentArray = componentDS.GetColumnRefArray("Component");
				// First lookup: the Name, Version, Standard flag, Owner and Component field of
				// each element's component. Rows are later found by the element's Component
				// reference.
				AlfaDataSet componentInfo = Cntx.GetDataSet(componentArray, "Name,Version,Component,Standard,Owner", "");

				componentArray = componentInfo.GetColumnRefArray("Component");
				// Second lookup: dates for the Component field of each looked-up component,
				// together with the components referenced by the items.
				componentArray.Adjoin(itemDS.GetColumnRefArray("Component"));
				AlfaDataSet compDateInfo = Cntx.GetDataSet(componentArray, "Name,Version,StartDate,EndDate", "");

				componentArray = componentDS.GetColumnRefArray("ComponentStack");
				componentArray.Adjoin(itemDS.GetColumnRefArray("ComponentStack"));
				// Third lookup: release name and dates for each distinct component stack, with
				// duplicates removed before the read.
				componentArray.RemoveDuplications();
				AlfaDataSet releaseData = Cntx.GetDataSet(componentArray, "Name,Version,StartDate,EndDate", "");
				
				componentArray = componentInfo.GetColumnRefArray("Owner");
				// Fourth lookup: dates of each component's Owner, which are the defaults for that
				// component's row.
				AlfaDataSet relDateData = Cntx.GetDataSet(componentArray, "StartDate,EndDate", "");
				
				AlfaDataSet result = Cntx.CreateDataSet("", "");
				result.AddColumn("Status", AlfaValueType.String, false);
				result.AddColumn("Category", AlfaValueType.String, false);
				result.AddColumn("Item", AlfaValueType.String, true);
				result.AddColumn("Release", AlfaValueType.String, false);
				result.AddColumn("StartDate", AlfaValueType.Time, false);
				result.AddColumn("EndDate", AlfaValueType.Time, false);
				result.AddColumn("Comments", AlfaValueType.Text, false);

				AlfaDataSetRow newRow = null;
				for (int i = 0; i < componentDS.Count; i++)
				{
					// An element whose component could not be read is left out of the list
					// entirely.
					int idx = componentInfo.Rows.IndexOf(componentDS.GetReference(i, "Component"));
					if (idx != -1)
					{
						newRow = result.AddEmptyRow(componentDS[i].Reference);

						if (!componentDS.GetReference(i, "Stack").Equals(stack))
						{
							result.SetValue(newRow, "Status", "SP");
						}
						
						result.SetValue(newRow, "Category", "COM");
						result.SetValue(newRow, "Comments", componentDS.GetString(i, "Description"));

						// Dates are taken from three sources, and each later source overrides the
						// earlier one. The order is the owner's dates, then a standard component's
						// own dates, then the component stack's release dates. MinValue stands for
						// "no date" when none is found.
						DateTime startDate = DateTime.MinValue;
						DateTime endDate = DateTime.MinValue;

						AlfaReference relBaseline = componentInfo.GetReference(idx, "Owner");
						int bIdx = relDateData.Rows.IndexOf(relBaseline);
						if (bIdx != -1)
						{
							startDate = relDateData.GetDate(bIdx, "StartDate");
							endDate = relDateData.GetDate(bIdx, "EndDate");
						}

						string name = componentInfo.GetCombinedString(idx, "Name,Version", " v.", true);
						// For a standard component, the referenced component's name and dates
						// replace the element's own.
						if (componentInfo.GetBool(idx, "Standard"))
						{
							AlfaReference component = componentInfo.GetReference(idx, "Component");
							int dIdx = compDateInfo.Rows.IndexOf(component);
							if (dIdx != -1)
							{
								name = compDateInfo.GetCombinedString(dIdx, "Name,Version", " v.", true);
								startDate = compDateInfo.GetDate(dIdx, "StartDate");
								endDate = compDateInfo.GetDate(dIdx, "EndDate");
							}
						}
						
						result.SetValue(newRow, "Item", name);

						AlfaReference cStack = componentDS.GetReference(i, "ComponentStack");
						int relIdx = releaseData.Rows.IndexOf(cStack);
						if (relIdx != -1)
						{
							result.SetValue(newRow, "Release", releaseData.GetCombinedString(relIdx, "Name,Version", " #", true));
							startDate = releaseData.GetDate(relIdx, "StartDate");
							endDate = releaseData.GetDate(relIdx, "EndDate");
						}

						result.SetValue(newRow, "StartDate", startDate);
						result.SetValue(newRow, "EndDate", endDate);

						// The row just added is the last one, hence result.Count - 1. A row with
						// no end date (MinValue) is shaded whenever the stack has an end date.
						if (startDate > stackStartDate)
						{
							(result.CreateCellInfo(result.Count - 1, result.Columns.IndexOf("StartDate"), true)).BgColor = Color.LightSalmon;
						}
						
						if (endDate < stackEndDate)
						{
							(result.CreateCellInfo(result.Count - 1, result.Columns.IndexOf("EndDate"), true)).BgColor = Color.LightSalmon;
						}
					}
				}

				for (int i = 0; i < itemDS.Count; i++)
				{
					// Item rows are always added, but Item, Release and dates are only filled in
					// when the item's component has date data.
					newRow = result.AddEmptyRow(itemDS[i].Reference);
					result.SetValue(newRow, "Category", "CFI");
					result.SetValue(newRow, "Item", itemDS.GetString(i, "Name"));
					result.SetValue(newRow, "Comments", itemDS.GetString(i, "Description"));

					if (!itemDS.GetReference(i, "Stack").Equals(stack))
					{
						result.SetValue(newRow, "Status", "SP");
					}

					int idx = compDateInfo.Rows.IndexOf(itemDS.GetReference(i, "Component"));
					if (idx != -1)
					{
						string name = compDateInfo.GetCombinedString(idx, "Name,Version", " v.", true);
						result.SetValue(newRow, "Item", name);
						
						DateTime startDate = compDateInfo.GetDate(idx, "StartDate");
						DateTime endDate = compDateInfo.GetDate(idx, "EndDate");
						
						AlfaReference cStack = itemDS.GetReference(i, "ComponentStack");
						int relIdx = releaseData.Rows.IndexOf(cStack);
						if (relIdx != -1)
						{
							result.SetValue(newRow, "Release", releaseData.GetCombinedString(relIdx, "Name,Version", " #", true));
							startDate = releaseData.GetDate(relIdx, "StartDate");
							endDate = releaseData.GetDate(relIdx, "EndDate");
						}
						
						result.SetValue(newRow, "StartDate", startDate);
						result.SetValue(newRow, "EndDate", endDate);

						if (startDate > stackStartDate)
						{
							(result.CreateCellInfo(result.Count - 1, result.Columns.IndexOf("StartDate"), true)).BgColor = Color.LightSalmon;
						}
						
						if (endDate < stackEndDate)
						{
							(result.CreateCellInfo(result.Count - 1, result.Columns.IndexOf("EndDate"), true)).BgColor = Color.LightSalmon;
						}
					}
				}
				
				result.Sort();
				// Column headers and widths come next. The Release column is shown under the
				// heading "Stack".
				result.SortColumns.Set("Status,Category,Item,Release,StartDate,EndDate", ',');
				
				result.Info = new AlfaDataSetInfo();
				result.Info.ShowRowNumbers = false;
				result.Info.CreateColInfo("SP", result.Columns.IndexOf("Status"), 3);
				result.Info.CreateColInfo(SolTr.Translate("Category"), result.Columns.IndexOf("Category"), 12);
				result.Info.CreateColInfo(SolTr.Translate("Item"), result.Columns.IndexOf("Item"), 25);
				result.Info.CreateColInfo(SolTr.Translate("Stack"), result.Columns.IndexOf("Release"), 20);
				result.Info.CreateColInfo(SolTr.Translate("Start Date"), result.Columns.IndexOf("StartDate"), 10);
				result.Info.CreateColInfo(SolTr.Translate("End Date"), result.Columns.IndexOf("EndDate"), 10);
				result.Info.CreateColInfo(SolTr.Translate("Comments"), result.Columns.IndexOf("Comments"), 20);

				// The presentation only receives the table once it is completely built.
				anObject.DataSet = result;
			}
			catch (Exception e)
			{
				aPresObject.ErrorState.Set(e, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference stack = anObject.BaseReference;

				if (anInfo.Name == "AlignStack")
				{
					// The latest start and earliest end are taken across all displayed rows, and
					// MinValue cells are skipped. For example, starts at months 2 and 5 with ends
					// at months 9 and 12 give the window 5 to 9.
					DateTime stackMaxStart = DateTime.MinValue;
					DateTime stackMinEnd = DateTime.MinValue;
					
					// This reads the table last built by OnGetData, not fresh data.
					AlfaDataSet dataSet = ((AlfaPresentationDataSet) anObject).DataSet;
					for (int i = 0; i < dataSet.Count; i++)
					{
						DateTime start = dataSet.GetDate(i, "StartDate");
						if (start != DateTime.MinValue)
						{
							if (stackMaxStart == DateTime.MinValue)
							{
								stackMaxStart = start;
							}

							if (start > stackMaxStart)
							{
								stackMaxStart = start;
							}
						}

						DateTime end = dataSet.GetDate(i, "EndDate");
						if (end != DateTime.MinValue)
						{
							if (stackMinEnd == DateTime.MinValue)
							{
								stackMinEnd = end;
							}

							if (end < stackMinEnd)
							{
								stackMinEnd = end;
							}
						}
					}

					// If no row has a start or no row has an end, nothing is changed.
					if (stackMaxStart != DateTime.MinValue && stackMinEnd != DateTime.MinValue)
					{
						// An empty or inverted window means the rows share no common period. A
						// message is returned and the stack is left untouched.
						if (stackMaxStart >= stackMinEnd)
						{
							anInfo.NextOperation = ButtonOperation.Create;
							anInfo.Message = SolTr.Translate("The stack's start/end date cannot be aligned.");
							anInfo.Message = anInfo.Message + "\r\n" + SolTr.Translate("Some components in the stack do not overlap in time.");
							return;
						}

						dataSet = Cntx.GetDataSet(stack, "StartDate,EndDate", "");
				
						DateTime stackStartDate = dataSet.GetDate(0, "StartDate");
						DateTime stackEndDate = dataSet.GetDate(0, "EndDate");
						// The stack's dates can only be narrowed: an empty or earlier start is
						// raised, and an empty or later end is lowered.
						if (stackStartDate == DateTime.MinValue || stackStartDate < stackMaxStart)
						{
							stackStartDate = stackMaxStart;
						}

						if (stackEndDate == DateTime.MinValue || stackEndDate > stackMinEnd)
						{
							stackEndDate = stackMinEnd;
						}
						
						// Keeping one original date can still give start at or after end. In that
						// case both dates take the computed window.
						if (stackStartDate >= stackEndDate)
						{
							stackStartDate = stackMaxStart;
							stackEndDate = stackMinEnd;
						}

						AlfaInstance i = Cntx.GetInstanceForUpdate(stack);
						i.PutValue("EndDate", stackEndDate);
						i.PutValue("StartDate", stackStartDate);
					}
				}
				else
				{
					// All other actions fall back to the STK_Base handling.
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}
}
