/*
 * Handles creation of an object's deployments: each new instance gets an Object relation to the
 * base object, and any failure is stored in the presentation object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DPL_ObjectDeployments : ObjectRelationDataSet
	{
		public DPL_ObjectDeployments() : base() { }


		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				Cntx.AddRelation(anInfo.Reference, "Object", anObject.BaseReference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

	}
}
