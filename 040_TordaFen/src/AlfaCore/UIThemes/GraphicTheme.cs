/*
 * Theme factory for the graphic group, built around a single builder over a UIStyleColor. Both the
 * default list and the single attribute come from that builder.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public class GraphicTheme : UIGroupTheme
    {
        public GraphicTheme()
        {
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleColor()));
        }

        public override List<UIStyleAttribute> GetDefaultStyleAttributes()
        {
            List<UIStyleAttribute> uIStyleAttributeList = new List<UIStyleAttribute>();
            foreach (UIStyleAttributeBuilder uIStyleAttributeBuilder in _uIStyleAttributeBuilders)
            {
                uIStyleAttributeList.Add(uIStyleAttributeBuilder.CreateStyleAttribute());
            }
            return uIStyleAttributeList;
        }

        /// <summary>
        /// Overrides the base Style-based attribute. Every builder is asked for an attribute but
        /// only the last one is kept, so with the one registered builder this returns the color
        /// attribute, and with an empty list it returns null.
        /// </summary>
        public override UIStyleAttribute GetStyleAttribute()
        {
            UIStyleAttribute uIStyleAttribute = null;
            foreach (UIStyleAttributeBuilder uIStyleAttributeBuilder in _uIStyleAttributeBuilders)
            {
                uIStyleAttribute = uIStyleAttributeBuilder.CreateStyleAttribute();
            }
            return uIStyleAttribute;
        }
    }
}
