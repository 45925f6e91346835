/*
 * Exit hook that returns early on cancel or on an existing view error and otherwise changes
 * nothing.
 */
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ANSSC_EditorHandler : AlfaExecutable
	{
		public ANSSC_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) return;
			if (aView.ErrorState.IsError) return;
		}
	}
}
