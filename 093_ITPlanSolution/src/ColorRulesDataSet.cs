/*
 * Builds a two-level tree of color rules grouped by rule group, and runs or clears the selected
 * rules on user actions. OnGetData fetches groups with their rules, adds a separate group for
 * rules that have none, and sets translated column captions. OnExecuteAction passes each selected
 * row's reference to a new ColorRuleManager.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution {
	[AlfaClass("PresentationObjectHandler")]
	public class ColorRulesDataSet : AlfaExecutable {
		public ColorRulesDataSet() : base() {
		}
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject) {
			try {
				// Cleared first so that if a query below throws, the presentation object has no
				// data set and only the error state is set.
				anObject.DataSet = null;
				// The left join keeps groups that have no rules, so they still appear as rows.
				// Rows are sorted by group name, then rule name.
				AlfaSql sql = new AlfaSql("ColorRuleGroup", "ColorRuleGroup.Name,ColorRule.Group,ColorRule.REFSTR,ColorRule.Name,ColorRule.Color,ColorRule.IsActive,ColorRule.ActivationDate,ColorRule.ObjectsCount", "ColorRuleGroup.Name,ColorRule.Name");
				sql.Join = "LEFTJOIN ColorRule ON ColorRule.Group = ColorRuleGroup.REFSTR";
				// The grouping columns named in this instruction string are dropped right after
				// the data set is fetched.
				sql.Instructions = "GROUPBY_EX(\"ColorRule.Group\",\"ColorRule.REFSTR\",\"ColorRuleGroup\", 0);";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				ds.RemoveColumns("ColorRule.REFSTR,ColorRule.Group");
				// Second query: rules whose Group is null, which the join from groups cannot
				// reach.
				sql = new AlfaSql("ColorRule", "ColorRule.Name,ColorRule.Color,ColorRule.IsActive,ColorRule.ActivationDate,ColorRule.ObjectsCount", "ColorRule.Name");
				sql.SetVersion5();
				sql.Where = "ColorRule.Group IS NULL";
				AlfaDataSet ds2 = Cntx.GetDataSet(sql);
				// Adds a leading group-name column so the rows of ds2 have the same column layout
				// as ds before they are nested under it.
				ds2.InsertColumn(0, "ColorRuleGroup.Name", AlfaValueType.String, false);
				// The extra group row is appended only when ungrouped rules exist. It gets a
				// translated caption and holds those rules as children.
				if (ds2.Count > 0) {
					ds.AddEmptyRow();
					ds.PutValue(ds.Count - 1, "ColorRuleGroup.Name", SolTr.Translate("The rules have not been assigned to a group."));
					ds[ds.Count - 1].AddRows(ds2.Rows);
				}
				ds.IsTree = true;
				ds.Info = new AlfaDataSetInfo();
				// Row numbers are shown only when the view is not embedded in a hosting content
				// area.
				ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
				ds.Info.TreeLevel = 2;
				ds.TreeInfoType = DSTreeInfoType.RowId;
				ds.Info.CreateColInfo(SolTr.Translate("Group"), ds.GetColIndex("ColorRuleGroup.Name"), 55);
				ds.Info.CreateColInfo(SolTr.Translate("Rule"), ds.GetColIndex("ColorRule.Name"), 55);
				// The Color subtype marks this column's values as colors rather than plain text.
				ds.Info.CreateColInfo(SolTr.Translate("Color"), ds.GetColIndex("ColorRule.Color"), 10).SubType = AlfaDataSetColSubType.Color;
				ds.Info.CreateColInfo(SolTr.Translate("Is Active"), ds.GetColIndex("ColorRule.IsActive"), 10);
				ds.Info.CreateColInfo(SolTr.Translate("Activation Date"), ds.GetColIndex("ColorRule.ActivationDate"), 15);
				ds.Info.CreateColInfo(SolTr.Translate("Objects Found"), ds.GetColIndex("ColorRule.ObjectsCount"), 10);
				anObject.DataSet = ds;
			}
			catch (Exception e) {
				// Failures are recorded in the error state instead of propagating to the caller.
				anObject.ErrorState.Set(e);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo) {
			try {
				switch (anInfo.Name) {
					case "ApplyRule":
						// Each selected row's rule is executed with empty references for both
						// arguments. The refresh and the message are set only if at least one row
						// is selected.
						for (int i = 0; i < anObject.DataSet.Count; i++) {
							if (!anObject.DataSet[i].IsSelected) continue;
							AlfaReference refValue = anObject.DataSet[i].Reference;
							ColorRuleManager crm = new ColorRuleManager(base.Cntx, refValue);
							crm.ExecuteRule(AlfaReference.Empty, AlfaReference.Empty);
							anInfo.NextOperation = ButtonOperation.Refresh;
							anInfo.Message = SolTr.Translate("The selected rules have been activated.");
						}
						break;
					case "ClearRuleObjects":
						// Same selection walk as ApplyRule, but calls ClearRuleObjects on each
						// selected rule. Any other action name does nothing.
						for (int i = 0; i < anObject.DataSet.Count; i++) {
							if (!anObject.DataSet[i].IsSelected) continue;
							AlfaReference refValue = anObject.DataSet[i].Reference;
							ColorRuleManager crm = new ColorRuleManager(base.Cntx, refValue);
							crm.ClearRuleObjects();
							anInfo.NextOperation = ButtonOperation.Refresh;
							anInfo.Message = SolTr.Translate("The selected rules have been deactivated.");
						}
						break;
				}
			}
			catch (Exception e) {
				anObject.ErrorState.Set(e);
			}
		}
	}
}
