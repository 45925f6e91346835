/*
 * Fills an organisational-unit list with the unit stored on the view's base object plus every unit
 * reached from it through BelongsTo recursively, shown by Name.
 */
using System;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class GoalSelectorViewHandler : AlfaExecutable
	{
		public GoalSelectorViewHandler()
		{
		}

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {

        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetOrgaUnits(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference orgaUnit = new AlfaReference(Cntx.GetStrValue(aView.BaseReference, "OrgaUnit"));
                // With no stored unit the method returns early, and the control keeps whatever
                // data set it already had.
                if (orgaUnit.IsEmpty)
                {
                    return;
                }

                AlfaRefArray orgaUnits = Cntx.GetAllObjectsRecursive(orgaUnit, "BelongsTo");
                aCtrl.DataSet = Cntx.GetDataSet(orgaUnits, "Name", "Name");
                // An empty row is added at the top, and the stored unit is then preselected by
                // reference rather than by position.
                aCtrl.DataSet.InsertRow(0, AlfaReference.Empty);
                aCtrl.DataSet.Select(orgaUnit, true);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
	}
}
