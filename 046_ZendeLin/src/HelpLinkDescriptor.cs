/*
 * Binds a help link node to the grid under the caption "Help Link", with members taken from the
 * HelpLinkTemplate class.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class HelpLinkDescriptor : DesignerNodeDescriptor
	{
		public HelpLinkDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Help Link", "ZendeLin.HelpLinkTemplate,ZendeLin")
       {}
    }
}
