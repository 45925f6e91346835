/*
 * Binds a navigator application link node to the grid with members from the
 * NavigatorAppLinkTemplate class, adding no behaviour of its own.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class NavigatorAppLinkDescriptor : DesignerNodeDescriptor
	{
		public NavigatorAppLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Navigator Application Link", "ZendeLin.NavigatorAppLinkTemplate,ZendeLin")
		{}
    }
}
