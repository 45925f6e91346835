/*
 * Runs the editor for one data action rule. On entry it caches every data action and this rule's
 * saved details. It then fills the class, operation, property and action lists when the view asks,
 * and each list marks the value already stored on the rule as selected. The operation list reads
 * the class combo, and the property list reads both the class and operation combos, so they follow
 * whatever the user has chosen. On exit it checks for a duplicate rule and rebuilds the rule's
 * details only when the ordered action list differs from what was loaded. Errors in any handler
 * are recorded on the view's error state instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlfaCore;
using AlfaCore.DataActionRules;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Editor for a data action rule: the target class, its operation and, for edit operations, a
	/// property, plus the ordered actions the rule runs.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class DAR_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Every data action, loaded in OnEnterView. It stays null until that runs, and
		/// GetDataActions loops over it.
		/// </summary>
		private List<DataAction> _allActions = null;
		/// <summary>
		/// Saved details of the edited rule. It starts empty, so lookups made before OnEnterView
		/// find nothing, and it is the baseline that HasMappedRulesChanged compares against.
		/// </summary>
		private List<DataActionRuleDetail> _ruleDetails = new List<DataActionRuleDetail>();
		
		public DAR_EditorHandler()
		{
		}

		/// <summary>
		/// Loads both lists once per view entry, so the list handlers and the exit check all work
		/// from the same snapshot of saved details.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				_allActions = this.Cntx.ModelSource.DataActionManager.GetAllDataActions();
				_ruleDetails = this.Cntx.ModelSource.DataActionManager.GetRuleDetails(aView.BaseReference);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void GetClasses(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaClassArray classes = this.Cntx.ModelSource.DataActionManager.GetSupportedClasses();
				// The class stored on the rule is preselected, so an existing rule opens with its
				// class already chosen.
				string sCls = Cntx.GetStrValue(aView.BaseReference, "TargetClass");
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);
				for (int i = 0; i < classes.Count; i++)
				{
					AlfaClass ac = classes[i];
					AlfaDataSetRow row = ds.AddEmptyRow();
					// Stores the class name as the value and shows the translated caption.
					row[0].Set(ac.Name).TranslatedDatum = Tr.TranslateMM(ac.Caption);
					if (ac.Name.Equals(sCls))
					{
						row.IsSelected = true;
					}
				}
				ds.Sort();
				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void GetClassOperations(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Reads the class currently chosen in the combo, not the stored one, so changing
				// the class rebuilds the operations for that class. With no class chosen, the
				// control's data set is left untouched.
				string sCls = aView.FindControl("cmbClass").Data;
				if (string.IsNullOrEmpty(sCls))
				{
					return;
				}
				AlfaClass oCls = Cntx.FindClassByName(sCls);
				string sClsOp = Cntx.GetStrValue(aView.BaseReference, "TargetClassOperation");
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);
				for (int i = 0; i < oCls.Operations.Count; i++)
				{
					ClassOperation clo = oCls.Operations[i];
					AlfaDataSetRow row = ds.AddEmptyRow();
					// The display text joins the translated operation type and the translated
					// caption with a colon, while the stored value stays the bare operation name.
					row[0].Set(clo.Name).TranslatedDatum = Tr.TranslateMM(clo.Type.ToString()) + ": " + Tr.TranslateMM(clo.Caption);

					if (clo.Name.Equals(sClsOp))
					{
						row.IsSelected = true;
					}
				}
				ds.Sort();
				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void GetClassProperties(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The list starts disabled, so every early exit, including one caused by an
				// exception, leaves it disabled. It is re-enabled only after its data set has been
				// filled.
				aCtrl.Enabled = false;
				IAlfaControl clsOpCtrl = aView.FindControl("cmbClassOp");
				// Properties apply only to operations whose name starts with "Edit"; for any other
				// operation the list is left disabled.
				if (!clsOpCtrl.Data.StartsWith("Edit"))
				{
					aCtrl.Data = null;
					return;
				}
				// This point is reached only for Edit operations, and the property list comes from
				// the class currently chosen in the combo.
				string sCls = aView.FindControl("cmbClass").Data;
				AlfaClass oCls = Cntx.FindClassByName(sCls);
				string sClsProp = Cntx.GetStrValue(aView.BaseReference, "TargetClassProperty");
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);
				for (int i = 0; i < oCls.GlobalProperties.Count; i++)
				{
					AlfaProperty clp = oCls.GlobalProperties[i];
					AlfaDataSetRow row = ds.AddEmptyRow();
					row[0].Set(clp.Name).TranslatedDatum = Tr.TranslateMM(clp.Caption);
					if (sClsProp.Equals(clp.Name))
					{
						row.IsSelected = true;
					}
				}
				ds.Sort();
				aCtrl.DataSet = ds;
				aCtrl.Enabled = true;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void GetDataActions(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);

				// Needs _allActions from OnEnterView. If it is still null, the loop throws and the
				// error is recorded on the view.
				for (int i = 0; i < _allActions.Count; i++)
				{
					DataAction action = _allActions[i];
					AlfaDataSetRow row = ds.AddEmptyRow();
					row[0].Set(action.Name);
					row.Reference = action.Reference;
					// Actions already linked to this rule start out ticked.
					if (_ruleDetails.Count > 0 && _ruleDetails.Any(x => x.ActionRef.Equals(action.Reference)))
					{
						row.IsSelected = true;
					}
				}
				ds.Sort();
				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void GetSelectedActions(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Builds the ordered list from the ticked rows of the action checklist, so ticking
				// or unticking an action changes which rows appear here.
				IAlfaControl actionsRoCtrl = aView.FindControl("ccbDataActions");
				AlfaDataSet ds = new AlfaDataSet();
				ds.AddColumn("Name", AlfaValueType.String, true);
				ds.AddColumn("Order", AlfaValueType.Integer, true);

				for (int i = 0; i < actionsRoCtrl.DataSet.Rows.Count; i++)
				{
					AlfaDataSetRow row = actionsRoCtrl.DataSet.Rows[i];
					if (row.IsSelected)
					{
						AlfaDataSetRow dsRow = ds.AddEmptyRow();
						dsRow[0].Set(row.GetString(0, true));
						dsRow.Reference = row.Reference;
						// Looks up the saved detail by action reference so its execution order can
						// be reused.
						DataActionRuleDetail dard = _ruleDetails.Find( x => x.ActionRef.Equals(row.Reference));
						// Actions with no saved order get 9999, so newly ticked actions sort after
						// the saved ones.
						dsRow[1].Set(dard == null ? 9999 : dard.ExecutionOrder);
					}
				}
				// Example: with saved orders A=2 and B=1 and a newly ticked C, the rows come out
				// as B, A, C.
				ds.SortByColumn("Order");
				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				// Throws if another rule already has the same class, operation and property, so
				// nothing is saved for a duplicate.
				ValidateRule(aView);                

				// The row order of this list becomes the execution order.
				List<AlfaReference> orderedActionRefs = aView.FindControl("roDataActions").DataSet.GetRowReferences().ToList();
				// Details are rebuilt only when the list differs, so leaving the view without
				// changes keeps the existing details.
				if (HasMappedRulesChanged(orderedActionRefs))
				{
					CreateDataActionRuleDetails(aView, orderedActionRefs);
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// The captions used in the messages fall back to the raw control value when a row has no
		/// translated caption. The rule's own reference is passed to RuleExists along with the
		/// class, operation and property.
		/// </summary>
		private void ValidateRule(IAlfaView aView)
		{
			IAlfaControl cmbClass = aView.FindControl("cmbClass");
			AlfaDataSetRow clsRow = cmbClass.DataSet.GetFirstSelectedRow();
			string clsName = cmbClass.Data;
			string clsCaption = clsRow.Values[0].TranslatedDatum.ToString();
			if (string.IsNullOrEmpty(clsCaption))
			{
				clsCaption = cmbClass.Data;
			}

			IAlfaControl cmbClassOp = aView.FindControl("cmbClassOp");
			AlfaDataSetRow clsOpRow = cmbClassOp.DataSet.GetFirstSelectedRow();
			string clsOpName = cmbClassOp.Data;
			string clsOpCaption = clsOpRow.Values[0].TranslatedDatum.ToString();
			if (string.IsNullOrEmpty(clsOpCaption))
			{
				clsOpCaption = cmbClassOp.Data;
			}

			IAlfaControl cmbClassProp = aView.FindControl("cmbClassProp");
			string clsPropName = cmbClassProp.Data;
			if (this.Cntx.ModelSource.DataActionManager.RuleExists(clsName, clsOpName, clsPropName, aView.BaseReference))
			{
				// With no property chosen, the message names only the class and the operation.
				if (string.IsNullOrEmpty(clsPropName))
				{
					throw new Exception(Tr.Translate($"A Data Action rule already exists for Class {clsCaption} and Class Operation {clsOpCaption}."));
				}
				string clsPropCaption = cmbClassProp.DataSet.GetFirstSelectedRow().Values[0].TranslatedDatum.ToString();
				if (string.IsNullOrEmpty(clsPropCaption))
				{
					clsPropCaption = cmbClassProp.Data;
				}
				throw new Exception(Tr.Translate($"A Data Action rule already exists for Class {clsCaption}, Class Operation {clsOpCaption} and Class Property {clsPropCaption}."));
			}
		}

		/// <summary>
		/// Compares the count first and then each position, so a pure reorder counts as a change.
		/// For example, saved [A, B] against [B, A] differs at index 0 and returns true.
		/// </summary>
		private bool HasMappedRulesChanged(List<AlfaReference> actionRefs)
		{
			// If there has been changes on rule mappings.
			if (actionRefs.Count != _ruleDetails.Count)
			{
				return true;
			}
			for (int i = 0; i < actionRefs.Count; i++)
			{
				if (!actionRefs[i].Equals(_ruleDetails[i].ActionRef))
				{
					return true;
				}
			}

			return false;
		}

		private void CreateDataActionRuleDetails(IAlfaView aView, List<AlfaReference> orderedActionRefs)
		{
			// Existing details are removed and rebuilt with ExecutionOrder starting at 1,
			// following the list order.
			this.Cntx.ModelSource.DataActionManager.DeleteRuleDetails(aView.BaseReference);
			// Create action rule details in the same order as the datasets view
			for (int i = 0; i < orderedActionRefs.Count; i++)
			{
				// One detail is created per reference. For refs [X, Y, Z], the details get
				// ExecutionOrder 1, 2 and 3, each linked to this rule through its base reference.
				AlfaInstance dtlInstance = Cntx.CreateInstance("DataActionRuleDetail");
				dtlInstance.PutValue("Rule", aView.BaseReference);
				dtlInstance.PutValue("Action", orderedActionRefs[i]);
				dtlInstance.PutValue("ExecutionOrder", (i + 1));
			}
		}
	}
}
