/*
 * Adds an object-state filter to a selector view and narrows the Application query to match.
 * OnGetObjectStates fills the state combo with the state names plus a leading "All States" entry
 * and, when the view context has no ObjectState yet, stores the active state there. GetSimpleSql
 * later reads that ObjectState context value and, unless it is "All States", adds an ObjectState
 * condition; it also drops variants unless the cbxVariants control reads TRUE.
 */
using System;
using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class APP_Selector: StandardObjectSelector
	{

		public APP_Selector() { }

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaStrArray names = ObjectStateManager.GetStateNames(Cntx);
				names.Insert(0, "All States");
				AlfaDataSet dset = Cntx.CreateStringDataSet(names, false, false, false);
				CommonUtil.TranslateMMDataSet(dset);
				// Row 0 is the inserted pseudo-entry, so its display text is set here, after the
				// whole data set has been translated.
				dset[0][0].TranslatedDatum = SolTr.Translate("All States");

				string objState = Cntx.GetStrValue(aView.ContextReference, "ObjectState", false);
				
				if (objState == "")
				{
					objState = ObjectStateManager.GetActiveStateName(Cntx);
					Cntx.PutValue(aView.ContextReference, "ObjectState", objState);
				}

				dset.Select(objState, true);

				aCtrl.DataSet = dset;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		
		protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
		{
			AlfaSql sql = base.GetSimpleSql(anObject, aShowProps);

			if (sql.Class == "Application")
			{
				IAlfaControl ctrl = view.FindControlByName("cbxVariants");
				if (ctrl != null && ctrl.Data.ToUpperInvariant() != "TRUE")
				{
					// The where string uses a prefix form, (AND a b), so an existing condition is
					// wrapped together with the new one.
					if (sql.Where == "")
						sql.Where = "VariantOf IS NULL";
					else
						sql.Where = "(AND VariantOf IS NULL " + sql.Where + ")";
				}

				string objState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
				if (objState != "All States")
				{
					string safeState = (objState ?? "").Replace("'", "''");
					if (sql.Where == "")
						sql.Where = sql.Where + " ObjectState like '" + safeState + "'";
					else
						sql.Where = "(AND ObjectState like '" + safeState + "' " + sql.Where + ")";
				}
			}

			return sql;
		}
		
	}
}
