/*
 * Shows a device composition's Stereotype in a disabled control. When the DeviceComposition class
 * defines a stereotype matching the stored value, the control shows its translated caption.
 * Otherwise it shows the raw stored value. Entering and leaving the view do nothing else.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class DVCCOMP_EditorHandler : AlfaExecutable
	{

		public DVCCOMP_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetStereotype(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Disabled before anything else, so the control stays read-only even if reading
				// the value throws.
				aCtrl.Enabled = false;
				string value = Cntx.GetStrValue(aView.BaseReference,
														"Stereotype");
				AlfaClass dcClass = Cntx.FindClassByName("DeviceComposition");
				if (dcClass !=null)
				{
					AlfaStereotype stereotype = dcClass.Stereotypes.Find(value);
					if (stereotype != null)
					{
						value = Tr.TranslateMM(stereotype.Caption);
					}
				}
				// Still the raw stored string when the class or the stereotype is not found.
				aCtrl.Data = value;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{

			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}
	}
}
