/*
 * Creates a variant of a business process by passing the new instance and the base process to
 * BusinessProcessManager.CreateProcessVariant. Any failure is set on the object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
	public class PROC_VariantsDataSet : ObjectRelationDataSet
	{
		public PROC_VariantsDataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				BusinessProcessManager.CreateProcessVariant(Cntx, anObject.BaseReference, anInfo.Instance);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
