/*
 * A portfolio view handler that adds nothing of its own. Entering the view runs the inherited
 * ObjectGroupPortfolioViewHandler behaviour.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for BSP_APP_PortfolioViewHandler.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class BSP_APP_PortfolioViewHandler : ObjectGroupPortfolioViewHandler
	{
		public BSP_APP_PortfolioViewHandler()
		{
		}		
		
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);
		}

	}
}
