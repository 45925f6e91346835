/*
 * Builds the milestone view for the object in BaseReference and commits ad hoc milestones from it.
 * OnGetData loads regular and ad hoc milestones through CreateMilestoneDataSet, merges them and
 * sorts them by plan date; each milestone becomes a parent row with its history entries as child
 * rows. While building, the templates seen are stored in mTemplate and ahmTemplate.
 * OnCreateInstance later reads them to prefill new ad hoc milestones, so it relies on OnGetData
 * having run first. OnExecuteAction marks the selected ad hoc milestones as committed with a
 * direct update.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_Milestones : AlfaExecutable
	{
		/// <summary>
		/// Created on the first OnGetData and kept across calls; CreateMilestoneDataSet looks up
		/// captions through it for regular milestones.
		/// </summary>
		MilestoneManager mm;
		string mTemplate = "";
		string ahmTemplate = "";

		public PRJ_Milestones()
		{
		}

		//get the milestones by template
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaReference bref = anObject.BaseReference;
				if (mm == null)
				{
					mm = new MilestoneManager(Cntx);
					mm.ReadXml();
				}
				// Reset on each load so a template from a previous base object does not carry over
				// into OnCreateInstance or the button check.
				mTemplate = "";
				ahmTemplate = "";
				AlfaDataSet ds = CreateMilestoneDataSet(bref, "Milestone");
				AlfaDataSet ad = CreateMilestoneDataSet(bref, "AdHocMilestone");
				ds.AddDataSet(ad, false);
				int planDateCol = ds.GetColIndex("PlanDate");
				if (planDateCol != -1 && ds.Count > 0)
				{
					AlfaIntArray sortCols = new AlfaIntArray();
					sortCols.Add(planDateCol);
					ds.Rows.Sort(sortCols, false);
				}
				anObject.DataSet = ds;
				AlfaButton b = anObject.FindButtonByName("CreateMilestones");
				// mTemplate becomes non-empty only when a regular milestone row with a template
				// was read, so creating milestones is disabled once the object already has them.
				if (b != null && mTemplate != "")
					b.Enabled = false;
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			if (anInfo.Name == "CreateAdHocMilestone")
			{
				Cntx.AddRelation(anInfo.Reference, "Object", anObject.BaseReference);
				//We want only one selected template for creating ad hoc milestones
				string templ = !string.IsNullOrEmpty(ahmTemplate) ? ahmTemplate : mTemplate;
				if (!string.IsNullOrEmpty(templ))
					anInfo.Instance.PutValue("Template", templ);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CommitAdHocMilestones")
				{
					AlfaRefArray refs = anObject.GetSelection();
					int acid = Cntx.GetClassId("AdHocMilestone");
					// Only AdHocMilestone references are kept; regular milestones in the selection
					// are ignored, and an empty result skips the update.
					AlfaRefArray adhRefs = refs.GetArrayIfClass(acid, true);
					if (adhRefs.Count > 0)
					{
						AlfaUpdateSql uSql = new AlfaUpdateSql("AdHocMilestone");
						uSql.Update = "Commited = 1";
						uSql.Where = "REFSTR ContainsOR" + adhRefs.ToSqlString();
						Cntx.ModelSource.ExecuteCommandSql(uSql);
					}
				}
			}
			catch (System.Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		AlfaDataSet CreateMilestoneDataSet(AlfaReference aBaseRef, string aClassName)
		{
			bool isAdHocView = aClassName == "AdHocMilestone";
			// Commited is only stored on ad hoc milestones; regular milestones get the column
			// added after the query so both datasets share one layout for AddDataSet.
			AlfaStrArray cols = AlfaStrArray.FromCommaString("RefStr,Template,Name,Caption,PlanDate,OriginalPlanDate,Completed");
			if (isAdHocView)
				cols.Add("Commited");
			cols.AddPrefix(aClassName + ".");
			AlfaStrArray histCols = AlfaStrArray.FromCommaString("RefStr,ChangeDate,OldDate,Comment");
			histCols.AddPrefix("MilestoneHistory.");
			// Ordering by milestone RefStr keeps all joined history rows of one milestone next to
			// each other, which the grouping loop below depends on.
			AlfaStrArray order = AlfaStrArray.FromCommaString("PlanDate,RefStr");
			order.AddPrefix(aClassName + ".");
			order.Add("MilestoneHistory.Timestamp");
			cols.Add(histCols);
			AlfaSql sql = new AlfaSql(aClassName, cols.ToCommaString(), order.ToCommaString());
			sql.Join = "LEFTJOIN MilestoneHistory ON MilestoneHistory.Milestone = " + aClassName + ".RefStr";
			sql.Where = aClassName + ".Object Contains " + aBaseRef.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			// Only the milestone class prefix is removed; history columns keep "MilestoneHistory."
			// and are addressed by that name below.
			ds.Columns.RemovePrefix(aClassName + ".");
			if (!isAdHocView)
			{
				int cpc = ds.GetColIndex("Completed");
				ds.InsertColumn(cpc + 1, "Commited", AlfaValueType.Boolean, false);
			}
			AlfaDataSet rDs = ds.CreateEmptyCopy(false);
			rDs.IsTree = true;
			rDs.SortColumns.Clear();
			AlfaDataSetRow lastRow = null;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow r = ds[i];
				// A new parent row starts whenever the reference changes. For example, milestone A
				// with two history entries yields two joined rows: the first creates A's parent,
				// and both become children.
				if (lastRow == null || !lastRow.Reference.Equals(r.Reference))
				{
					string tmpl = ds.GetString(i, "Template");
					string mst = ds.GetString(i, "Name");
					string capt = ds.GetString(i, "Caption");
					// Regular milestones are always shown as committed; ad hoc ones show their
					// stored flag.
					bool commited = true;
					if (!isAdHocView)
					{
						MilestoneDef d = mm.FindMilestone(tmpl, mst);
						if (d != null)
							capt = d.Caption;
						capt = Tr.TranslateMM(capt);
						mTemplate = tmpl;
					}
					else
					{
						commited = ds.GetBool(i, "Commited");
						if (!string.IsNullOrEmpty(tmpl))
							ahmTemplate = tmpl;
					}
					lastRow = rDs.AddEmptyRow(r.Reference);
					lastRow.Category = "OBRATIX";
					rDs.SetValue(lastRow, "Name", mst);
					rDs.SetValue(lastRow, "Caption", capt);
					rDs.SetValue(lastRow, "PlanDate", ds.GetValue(i, "PlanDate"));
					rDs.SetValue(lastRow, "OriginalPlanDate", ds.GetValue(i, "OriginalPlanDate"));
					rDs.SetValue(lastRow, "Completed", ds.GetValue(i, "Completed"));
					rDs.SetValue(lastRow, "Commited", commited);
				}
				AlfaReference hRef = ds.GetReference(i, "MilestoneHistory.RefStr");
				// A milestone without history still has one row from the left join, but its
				// history RefStr is empty, so no child is added.
				if (!hRef.IsEmpty)
				{
					lastRow.AddRow(r);
					r.Reference = hRef;
					// rDs is an empty copy of ds with the same columns, so its indices are valid
					// on the source row; milestone values are cleared so children show only
					// history data.
					r.Values[rDs.GetColIndex("Caption")].Clear();
					r.Values[rDs.GetColIndex("PlanDate")].Clear();
					r.Values[rDs.GetColIndex("OriginalPlanDate")].Clear();
					r.Values[rDs.GetColIndex("Completed")].Clear();
				}
			}
			// Children were added in timestamp order, and reversing puts them in the opposite
			// order under each parent.
			for (int r = 0; r < rDs.Count; r++)
			{
				if (rDs[r].Rows != null && rDs[r].Rows.Count > 0)
					rDs[r].Rows.Reverse();
			}
			rDs.Info = new AlfaDataSetInfo();
			rDs.Info.CreateColInfo(SolTr.Translate("Milestone"), rDs.GetColIndex("Caption"), 50);
			rDs.Info.CreateColInfo(SolTr.Translate("Target Date"), rDs.GetColIndex("PlanDate"), 15);
			rDs.Info.CreateColInfo(SolTr.Translate("Original Target Date"), rDs.GetColIndex("OriginalPlanDate"), 15);
			rDs.Info.CreateColInfo(SolTr.Translate("Completed"), rDs.GetColIndex("Completed"), 15);
			rDs.Info.CreateColInfo(SolTr.Translate("Commited"), rDs.GetColIndex("Commited"), 15);
			rDs.Info.CreateColInfo(SolTr.Translate("Date of Change"), rDs.GetColIndex("MilestoneHistory.ChangeDate"), 15);
			rDs.Info.CreateColInfo(SolTr.Translate("Previous Target Date"), rDs.GetColIndex("MilestoneHistory.OldDate"), 15);
			rDs.Info.CreateColInfo(SolTr.Translate("Comment"), rDs.GetColIndex("MilestoneHistory.Comment"), 50);
			return rDs;
		}
	}
}
