using QuanoLix;
using TorlafenCore;
using TorlafenCore.Design.ExpandModule;
using TorlafenCore.DOM;
using TorlafenCore.DomObjects;
using TorlafenCore.Utils;
using PrideRen;
using PrideRen.ExplorerUtils;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
	/// <summary>
	/// Adds nothing to the base view handler; only the parameterless base constructor runs.
	/// </summary>
	public class MMDesigner_ViewHandler : Designer_ViewBased_ViewHandler
	{
		public MMDesigner_ViewHandler() : base()
		{
		}
	}
}
