using System.Linq.Expressions;
using TorlafenCore;
using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// The attributes register this handler and its methods under the view handler names, so the
	/// method names themselves do not matter.
	/// </summary>
	[TorlafenClass("ViewHandler")]
	public class PropertyGroupViewHandler : TorlafenExecutable
	{
		[TorlafenMethod("ViewHandler", "OnEnterView")]
		public void OnEnterView(ITorlafenView aView)
		{
		}

		/// <summary>
		/// This is bound to the button click event, although the method is named OnSubmit.
		/// </summary>
		[TorlafenMethod("ViewHandler", "OnButtonClick")]
		public void OnSubmit(ITorlafenView aView, ITorlafenControl aControl)
		{
			
		}
	}
}
