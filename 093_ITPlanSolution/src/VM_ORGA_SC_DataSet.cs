/*
 * Narrows the selector for this presentation object so that ScorecardTemplate candidates are
 * limited to those whose Status matches the approved status from the release status manager. Any
 * failure is written to the object's error state instead of being thrown.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    // ReSharper disable InconsistentNaming
    [AlfaClass("PresentationObjectHandler")]
    public class VM_ORGA_SC_DataSet: VM_ObjectRelation_DataSet
	{
		public VM_ORGA_SC_DataSet()
		{
		}

       [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
       public override  void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
       {
			try
			{
				// The approved status text goes into a single-quoted like clause.
				string sSql = "Status like '" + this.Cntx.ReleaseStatusManager.GetApprovedStatus("ScorecardTemplate") + "'";
                anInfo.SelectorInfo.AddClassSql("ScorecardTemplate", sSql);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
        }
    }

	// ReSharper restore InconsistentNaming
}
