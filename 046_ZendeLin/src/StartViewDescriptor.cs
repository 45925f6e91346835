/*
 * Binds a start view node to the grid with members from StartViewTemplate, under the same "Start
 * Page" caption as the start page.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class StartViewDescriptor : DesignerNodeDescriptor
	{
		public StartViewDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Start Page", "ZendeLin.StartViewTemplate,ZendeLin")
		{}
    }
}
