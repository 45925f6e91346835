/*
 * Hides the control bound to Processing when the edited instance's Object belongs to a class
 * derived from Service or ServiceOperation, and sends any failure to the view's error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class BD_Usage_EditorHandler : AlfaExecutable
	{
		public BD_Usage_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
				AlfaClass aClass = Cntx.ModelSource.FindClassById(objRef.ClassId);
				// An Object whose class is not found in the model leaves the view unchanged.
				if(aClass != null)
				{
					if(aClass.HasParent("Service") || aClass.HasParent("ServiceOperation"))
					{
						IAlfaControl ctrl = aView.FindControlByProperty("Processing");
						if(ctrl != null)
							ctrl.Visible = false;
					}
				}
			}
			catch(Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
