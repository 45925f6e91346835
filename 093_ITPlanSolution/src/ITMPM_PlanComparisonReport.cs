/*
 * Builds a tree report that compares the tactical business support states of two master plans. One
 * plan comes from the base reference and the other from the context reference. OnGetData reads
 * both plans through two ITMasterMap instances configured the same way and keys every state row by
 * its X, Y and object references. It then files each row under one of three bold groups: common to
 * both, unique to the first plan, or unique to the second. OnExecuteAction writes the XClass and
 * YClass choices into the context instance, and OnGetData reads those values back to filter the
 * maps and set the toggle buttons.
 */
using System.Collections;
using System;
using System.Web;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_PlanComparisonReport : AlfaExecutable
    {
        public ITMPM_PlanComparisonReport() {}
		
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
        	try {
				// Cleared first, so the early return below and any exception leave the view with
				// no data instead of an earlier result.
				anObject.DataSet = null;
				
				AlfaReference masterPlanRef = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
				AlfaReference masterPlanRef2 = Cntx.GetRefValue(anObject.ContextReference, "ITMasterPlan");
				// Both plans are required. If either reference is empty, the method returns with
				// DataSet still null.
				if (masterPlanRef.IsEmpty || masterPlanRef2.IsEmpty) return;
				
				string yClass = Cntx.GetStrValue(anObject.ContextReference, "YClass");
				
				string yClassCaption = "";
				
				// Any YClass other than exactly "Organization", including an empty value, is
				// treated as Product, and the button states always mirror that choice.
				if (yClass == "Organization")
				{
					anObject.SetButtonCheckState("Organization", true);
					anObject.SetButtonCheckState("Product", false);
					yClassCaption = SolTr.Translate("Organization");
				}
				else
				{
					anObject.SetButtonCheckState("Organization", false);
					anObject.SetButtonCheckState("Product", true);
					yClassCaption = SolTr.Translate("Market Product");
				}
				
				string xClass = Cntx.GetStrValue(anObject.ContextReference, "XClass");
				string xClassCaption = "";
				
				// As with YClass, any value other than "Process" falls to Domain.
				if (xClass == "Process")
				{
					anObject.SetButtonCheckState("Process", true);
					anObject.SetButtonCheckState("Domain", false);
					xClassCaption = SolTr.Translate("Business Process");
				}
				else
				{
					anObject.SetButtonCheckState("Process", false);
					anObject.SetButtonCheckState("Domain", true);
					xClassCaption = SolTr.Translate("Domain");
				}
					
				ITMasterMap masterMap = new ITMasterMap(Cntx, anObject.BaseReference, masterPlanRef);
				string masterPlanName = Cntx.GetStrValue(masterPlanRef, "Name");
				string masterPlanName2 = Cntx.GetStrValue(masterPlanRef2, "Name");
				
				// Both maps get the same settings so their States sets can be compared: tactical
				// support only, no release status, relevance or strategy filter, no aggregation or
				// consolidation, and both dates left at DateTime.MinValue.
				masterMap.ShowTacticalBusinessSupport = true;
				masterMap.ShowOperationalBusinessSuport = false;
				masterMap.ReleaseStatus = "";
				masterMap.Relevance = "";
				masterMap.StrategyRef = AlfaReference.Empty;
				masterMap.AggregateStates = false;
				masterMap.AppConsolidation = false;
				masterMap.ICTConsolidation = false;
				masterMap.StartDate = DateTime.MinValue;
				masterMap.EndDate = DateTime.MinValue;
				masterMap.XClass = xClass;
				masterMap.YClass = yClass;
				
				masterMap.Read();
				
				AlfaDataSet ds1 = masterMap.States;
				AlfaDataSet xyRefList = masterMap.Objects;
				// The first map is kept because masterMap is reassigned to the second plan, while
				// the first plan's XObjects and YObjects are still needed for captions.
				ITMasterMap masterMap1 = masterMap;
				
				masterMap = new ITMasterMap(Cntx, anObject.BaseReference, masterPlanRef2);
				masterMap.ShowOperationalBusinessSuport = false;
				masterMap.ShowTacticalBusinessSupport = true;
				masterMap.ReleaseStatus = "";
				masterMap.Relevance = "";
				masterMap.StrategyRef = AlfaReference.Empty;
				masterMap.AggregateStates = false;
				masterMap.AppConsolidation = false;
				masterMap.ICTConsolidation = false;
				masterMap.StartDate = DateTime.MinValue;
				masterMap.EndDate = DateTime.MinValue;
				masterMap.XClass = xClass;
				masterMap.YClass = yClass;
				
				masterMap.Read();

				AlfaDataSet ds2 = masterMap.States;
				AlfaDataSet xyRefList2 = masterMap.Objects;
				
				// t1 maps each composite key in the second plan's states to the index of its first
				// row, and later duplicates are ignored. For example, references x, y and a give
				// the key "x_y_a", each part written as its ref string.
				Hashtable t1 = new Hashtable();
				
				if (ds2 != null)
				{
					for (int i = 0; i < ds2.Count; i++)
					{
						AlfaReference xRef = ds2.GetReference(i, "XObject");
						AlfaReference yRef = ds2.GetReference(i, "YObject");
						AlfaReference aRef = ds2.GetReference(i, "Object");
						
						string key = xRef.ToRefString() + "_" + yRef.ToRefString() + "_" + aRef.ToRefString();
						
						if (t1[key] == null)
							t1.Add(key, i);
					}
				}
				
				AlfaDataSet ds = Cntx.CreateDataSet("", "");
				
				// TBSSelected is given no header in the column info below. It carries the second
				// plan's state reference.
				ds.AddColumn("Name", AlfaValueType.Reference, false);
				ds.AddColumn("XObject", AlfaValueType.Reference, false);
				ds.AddColumn("YObject", AlfaValueType.Reference, false);
				ds.AddColumn("Object", AlfaValueType.Reference, false);
				ds.AddColumn("StartDateCurrent", AlfaValueType.Date, false);
				ds.AddColumn("EndDateCurrent", AlfaValueType.Date, false);
				ds.AddColumn("StatusCurrent", AlfaValueType.Reference, false);
				ds.AddColumn("StartDateSelected", AlfaValueType.Date, false);
				ds.AddColumn("EndDateSelected", AlfaValueType.Date, false);
				ds.AddColumn("StatusSelected", AlfaValueType.Reference, false);
				ds.AddColumn("TBSSelected", AlfaValueType.Reference, false);
				
				AlfaDataSetInfo info = new AlfaDataSetInfo();
				ds.Info = info;
				
				// The column info forms a two-level header: an untitled group over Name, a group
				// over the three key columns, and one group per plan, named after that plan,
				// holding its start date, end date and status.
				info.CreateColInfo("", -1).CreateColInfo(SolTr.Translate("Group"), ds.GetColIndex("Name"), 80);
				
				AlfaDataSetColInfo col2 = info.CreateColInfo(SolTr.Translate("Tactical Business Support"), -1);
				col2.CreateColInfo(xClassCaption, ds.GetColIndex("XObject"));
				col2.CreateColInfo(yClassCaption, ds.GetColIndex("YObject"));
				col2.CreateColInfo(SolTr.Translate("ICT Object / Organization / Application"), ds.GetColIndex("Object"));
				
				AlfaDataSetColInfo col3 = info.CreateColInfo(masterPlanName, -1);
				col3.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDateCurrent"));
				col3.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDateCurrent"));
				col3.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex("StatusCurrent"));
				
				AlfaDataSetColInfo col4 = info.CreateColInfo(masterPlanName2, -1);
				col4.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDateSelected"));
				col4.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDateSelected"));
				col4.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex("StatusSelected"));
				
				// Rows created with CreateSubRow on the three group rows become their children in
				// the tree.
				ds.IsTree = true;
				
				TextAttributes tab = Cntx.ModelSource.GuiScheme.DSFont;
				Font font = ds.GetFont(tab.Name, tab.Size, FontStyle.Bold);
				
				AlfaDataSetRow commonRow = ds.AddRow(SolTr.Translate("Common to Both Master Plans"));
				commonRow.RowInfo = new AlfaDataSetRowInfo(font);
				
				AlfaDataSetRow currentRow = ds.AddRow(SolTr.Translate("Unique To ") + masterPlanName);
				currentRow.RowInfo = new AlfaDataSetRowInfo(font);
				
				AlfaDataSetRow selectedRow = ds.AddRow(SolTr.Translate("Unique To ") + masterPlanName2);
				selectedRow.RowInfo = new AlfaDataSetRowInfo(font);
				
				// t2 collects the keys from the first plan that matched the second plan, so the
				// last loop can skip them.
				Hashtable t2 = new Hashtable();
					
				if (ds1 != null)
				{
					for (int i = 0; i < ds1.Count; i++)
					{
						AlfaReference xRef = ds1.GetReference(i, "XObject");
						AlfaReference yRef = ds1.GetReference(i, "YObject");
						AlfaReference aRef = ds1.GetReference(i, "Object");
						
						string key = xRef.ToRefString() + "_" + yRef.ToRefString() + "_" + aRef.ToRefString();
						
						Object exists2 = t1[key];
						
						AlfaDataSetRow row;
						
						// Key not found in the second plan: the row goes under the first plan's
						// unique group, and only its Current columns are filled.
						if (exists2 == null)
						{
							row = currentRow.CreateSubRow();
						}
						else
						{
							if (t2[key] == null)
								t2.Add(key, key);
								
							// Every matching first-plan row becomes a common row. If the first
							// plan holds the same key twice, both rows copy the Selected values
							// from the same first-matching row of the second plan.
							row = commonRow.CreateSubRow();
							
							int index = (int)exists2;
							
							ds.SetValue(row, "StartDateSelected", ds2.GetValue(index, "StartDate"));
							ds.SetValue(row, "EndDateSelected", ds2.GetValue(index, "EndDate"));
							ds.SetValue(row, "StatusSelected", ds2.GetValue(index, "Status"));
							ds.SetValue(row, "TBSSelected", ds2[index].Reference);
						}
						
						// The row reference is the first plan's state, even for common rows. The
						// second plan's state is kept in TBSSelected.
						row.Reference = ds1[i].Reference;
						
						// masterMap1 holds the first plan, so X and Y captions come from its
						// lists; an X or Y object missing there leaves the cell empty.
						int idx = masterMap1.XObjects.Rows.IndexOf(xRef);
						
						if (idx != -1)
							ds.SetValue(row, "XObject", masterMap1.XObjects.GetRefImage(idx, " "));
							
						idx = masterMap1.YObjects.Rows.IndexOf(yRef);
						
						if (idx != -1)
							ds.SetValue(row, "YObject", masterMap1.YObjects.GetRefImage(idx, " "));
							
						idx = xyRefList.Rows.IndexOf(aRef);
						
						if (idx != -1)
							ds.SetValue(row, "Object", xyRefList.GetRefImage(idx, " "));
							
						ds.SetValue(row, "StartDateCurrent", ds1.GetValue(i, "StartDate"));
						ds.SetValue(row, "EndDateCurrent", ds1.GetValue(i, "EndDate"));
						ds.SetValue(row, "StatusCurrent", ds1.GetValue(i, "Status"));
					}
				}
				
				// Second-plan rows whose key matched are skipped. Every remaining row, duplicates
				// included, goes under the second plan's unique group with only its Selected
				// columns filled.
				if (ds2 != null)
				{
					for (int i = 0; i < ds2.Count; i++)
					{
						AlfaReference xRef = ds2.GetReference(i, "XObject");
						AlfaReference yRef = ds2.GetReference(i, "YObject");
						AlfaReference aRef = ds2.GetReference(i, "Object");
						
						string key = xRef.ToRefString() + "_" + yRef.ToRefString() + "_" + aRef.ToRefString();
						
						Object exists2 = t2[key];
						
						AlfaDataSetRow row = null;
						
						if (exists2 == null)
						{
							row = selectedRow.CreateSubRow();
							row.Reference = ds2[i].Reference;
							
							ds.SetValue(row, "StartDateSelected", ds2.GetValue(i, "StartDate"));
							ds.SetValue(row, "EndDateSelected", ds2.GetValue(i, "EndDate"));
							ds.SetValue(row, "StatusSelected", ds2.GetValue(i, "Status"));
							ds.SetValue(row, "TBSSelected", ds2[i].Reference);
								
							// Captions here come from masterMap, which now holds the second plan.
							int idx = masterMap.XObjects.Rows.IndexOf(xRef);
							
							if (idx != -1)
								ds.SetValue(row, "XObject", masterMap.XObjects.GetRefImage(idx, " "));
								
							idx = masterMap.YObjects.Rows.IndexOf(yRef);
							
							if (idx != -1)
								ds.SetValue(row, "YObject", masterMap.YObjects.GetRefImage(idx, " "));
								
							idx = xyRefList2.Rows.IndexOf(aRef);
							
							if (idx != -1)
								ds.SetValue(row, "Object", xyRefList2.GetRefImage(idx, " "));
						}
					}
				}
					
				// The data set is sorted by the three caption columns. The sort columns are then
				// cleared so no sort setting stays on the data set handed to the view.
				ds.ExpandAllRows();
				ds.SortColumns.Clear();
				ds.SortColumns.Add(new AlfaStrArray("XObject,YObject,Object", ','));
				ds.Sort();
				ds.SortColumns.Clear();
				
				anObject.DataSet = ds;
			}
			catch (Exception exc) {
				// Any failure is reported through the presentation object's error state. DataSet
				// stays null because it was cleared at the start.
				anObject.ErrorState.Set(exc);
			}
        }
        
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Each button stores its choice in the context instance and calls
				// UpdateContextInstance. Action names other than these four are ignored.
				switch(anInfo.Name)
				{
					case "Process":
						Cntx.PutValue(anObject.ContextReference, "XClass", "Process");
						anObject.View.UpdateContextInstance();
						break;
					case "Domain":
						Cntx.PutValue(anObject.ContextReference, "XClass", "Domain");
						anObject.View.UpdateContextInstance();
						break;
					case "Organization":
						Cntx.PutValue(anObject.ContextReference, "YClass", "Organization");
						anObject.View.UpdateContextInstance();
						break;
					case "Product":
						Cntx.PutValue(anObject.ContextReference, "YClass", "Product");
						anObject.View.UpdateContextInstance();
						break;
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}
    }
}
