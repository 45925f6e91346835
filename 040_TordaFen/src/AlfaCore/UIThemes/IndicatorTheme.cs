/*
 * Theme factory for the indicator group. The constructor registers a color builder and then a
 * background-color builder, and GetDefaultStyleAttributes returns one new attribute per builder in
 * that order, so index 0 is color and index 1 is background color. GetStyleAttribute is inherited
 * from UIGroupTheme.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public class IndicatorTheme : UIGroupTheme
    {
        public IndicatorTheme()
        {
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBackgroundColor()));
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
    }
}
