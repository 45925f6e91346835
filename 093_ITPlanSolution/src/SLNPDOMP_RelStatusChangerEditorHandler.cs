/*
 * Handles release status changes for SolutionDomainProject. Exit handling is delegated to
 * ObjectReleaseStatusEditorHandler, and on a confirmed exit the class's editable status set is
 * read and split on commas.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class SLNPDOMP_RelStatusChangerEditorHandler : ObjectReleaseStatusEditorHandler
	{
		public SLNPDOMP_RelStatusChangerEditorHandler() { }

		#region Eventhandler

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				string aDestState = aView.GetControlValue("NewStatus");

				// The base exit receives bRes unchanged and runs whether or not it is true.
				base.OnExitView(aView, bRes);

				if (bRes)
				{
					string strEditableSet = Cntx.ReleaseStatusManager.GetEditableStatusSet("SolutionDomainProject");

					AlfaStrArray EditableSetStates = new AlfaStrArray(strEditableSet, ',');
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion Eventhandler
	}

}
