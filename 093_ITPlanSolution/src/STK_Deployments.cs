/*
 * When a deployment is created from a stack, it is registered with the stack first and then its
 * object state is updated. Any failure is recorded in the presentation's error state.
 */
using System;
using AlfaCore;
using ObdaLix;
using QuanoLix;
using ZendeLin;
using PrideRen;
namespace ITPlanSolution
 {
	[AlfaClass("PresentationObjectHandler")]
	public class STK_Deployments: ObjectRelationDataSet
	{
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				StackManager.CreateStackDeployment(Cntx, anObject.BaseReference, anInfo.Reference);
				DeploymentManager.UpdateObjectState(Cntx, anInfo.Reference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

	}
}
