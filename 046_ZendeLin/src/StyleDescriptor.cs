/*
 * Grid descriptor for a style that, when built, shows each layout member (background color, size,
 * borders, font and padding) only if the style reports that property as used. The style node is
 * kept in a field so that EnableField can query it by member name.
 */
using System;
using System.Drawing;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public class StyleDescriptor : DesignerNodeDescriptor
	{
        private GPStyle style;

		public StyleDescriptor(IAlfaPropertyGrid aGrid, GPDesignerNode aNode, GPDesigner aDesigner) :
			base(aGrid, aNode, aDesigner, "Style", "ZendeLin.StyleTemplate,ZendeLin")
        {
            this.style = (GPStyle) this.baseObject;

            // Visibility is fixed at construction, since ChangeMember only forwards to the base
            // and does not recompute it.
            EnableField("BackgroundColor");
            EnableField("Height");
            EnableField("Width");
            EnableField("WidthUnits");
            EnableField("BorderBottom");
            EnableField("BorderLeft");
            EnableField("BorderRight");
            EnableField("BorderTop");
            EnableField("Font");
            EnableField("Padding");
            EnableField("PaddingBottom");
            EnableField("PaddingLeft");
            EnableField("PaddingRight");
            EnableField("PaddingTop");
        }

        private void EnableField(String fieldName)
        {
            AlfaMemberDescriptor md = FindMember(fieldName);
            // The grid member name is also the key passed to IsPropertyUsed, so each name here
            // must work for both.
            bool visible = style.IsPropertyUsed(fieldName);
            md.Visible = visible;
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
		{
			return base.ChangeMember(md, aVal);
		}		
    }
}
