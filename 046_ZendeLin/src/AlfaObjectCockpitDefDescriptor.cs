using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of an object cockpit of an object view: the grid shows the members of
	/// AlfaObjectCockpitDefTemplate; the object view is the design-light information.
	/// </summary>
	public class AlfaObjectCockpitDefDescriptor : AlfaObjDescriptor
	{
		public AlfaObjectCockpitDefDescriptor(IAlfaPropertyGrid aGrid, AlfaObjectViewDef anObjectView, AlfaObjectCockpitDef aCockpit)
			: base(aGrid, aCockpit, "Briritor Object Cockpit", "ZendeLin.AlfaObjectCockpitDefTemplate,ZendeLin", false, anObjectView)
		{
		}
	}
}
