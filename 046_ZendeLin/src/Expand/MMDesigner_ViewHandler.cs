using QuanoLix;
using AlfaCore;
using AlfaCore.Design.ExpandModule;
using AlfaCore.DOM;
using AlfaCore.DomObjects;
using AlfaCore.Utils;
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
