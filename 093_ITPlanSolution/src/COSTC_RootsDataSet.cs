/*
 * Duplicates an instance for a presentation object in two steps: the ObjectRelationDataSet base
 * class copies the instance, then CostCentreManager builds the cost centre data for the copy,
 * anInfo.Reference, from aSrcRef.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// COSTC_RootsDataSet
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class COSTC_RootsDataSet : ObjectRelationDataSet
	{
		public COSTC_RootsDataSet()
		{
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnDuplicateInstance
		//
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Same duplication order as the overview: base copy first, then the cost centre
				// data copied from aSrcRef.
				base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
				CostCentreManager xManager = new CostCentreManager(Cntx);
				xManager.CreateCostCentre(anInfo.Reference, aSrcRef);
			}
			catch (Exception x)
			{
				// A failure in either step is recorded here, not rethrown, so a failing
				// CreateCostCentre leaves the base copy in place.
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}
	}
}
