/*
 * Registers a capture-objects view handler whose OnEnterView does nothing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class LCS_UserDeployments_ViewHandler :  ARTIFACT_CaptureObjects_ViewHandler
	{
		public LCS_UserDeployments_ViewHandler() {}
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
	}
}
