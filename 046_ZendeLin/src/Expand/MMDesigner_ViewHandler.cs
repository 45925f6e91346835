/*
 * Adds nothing to the view-based handler base; the constructor only calls base.
 */
using QuanoLix;
using AlfaCore;
using static AlfaCore.Design.ExpandModule;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
	public class MMDesigner_ViewHandler : Designer_ViewBased_ViewHandler
	{
		public MMDesigner_ViewHandler() : base()
		{
		}
	}
}
