/*
 * Registers a view handler whose two attribute-bound entry points have empty bodies.
 */
using System.Linq.Expressions;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
	[AlfaClass("ViewHandler")]
	public class PropertyGroupViewHandler : AlfaExecutable
	{
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}

		/// <summary>
		/// This method is bound to the OnButtonClick event, although it is named OnSubmit.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnButtonClick")]
		public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
		{
			
		}
	}
}
