/*
 * Binds a start page node to the grid under the caption "Start Page", with members from the
 * StartPageTemplate class.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class StartPageDescriptor : DesignerNodeDescriptor
	{
		public StartPageDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Start Page", "ZendeLin.StartPageTemplate,ZendeLin")
		{}
    }
}
