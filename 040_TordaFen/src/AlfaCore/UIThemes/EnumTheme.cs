/*
 * Supplies the default style attributes for the Enum style group. The constructor fills the
 * inherited builder list with four colour builders, and GetDefaultStyleAttributes turns each
 * builder into an attribute. GetStyleAttribute is not overridden, so the base version applies: it
 * builds from a plain Style and ignores these four builders.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    /// <summary>
    /// List defaults: text, chart, background and border colours.
    /// </summary>
    public class EnumTheme : UIGroupTheme
    {
        public EnumTheme()
        {
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleChartColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBackgroundColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBorderColor()));
        }

        /// <summary>
        /// Returns one new attribute per builder, in registration order.
        /// </summary>
        public override List<UIStyleAttribute> GetDefaultStyleAttributes()
        {
            // A new list is made on every call, so callers can add to or reorder the result
            // without changing the registered builders.
            List<UIStyleAttribute> uIStyleAttributeList = new List<UIStyleAttribute>();
            foreach (UIStyleAttributeBuilder uIStyleAttributeBuilder in _uIStyleAttributeBuilders)
            {
                uIStyleAttributeList.Add(uIStyleAttributeBuilder.CreateStyleAttribute());
            }
            return uIStyleAttributeList;
        }
    }
}
