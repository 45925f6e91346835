/*
 * Binds the styles node to the grid under the caption "Styles", with members from StylesTemplate.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class StylesDescriptor : DesignerNodeDescriptor
	{
		public StylesDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Styles", "ZendeLin.StylesTemplate,ZendeLin")
		{}
    }
}
