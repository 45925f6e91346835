/*
 * Theme factory for the masthead group. The constructor registers nine builders: text and
 * background color, the logo, big-logo and small-logo entries, a tooltip and a URL for the big
 * logo, border color and a new-button background color. GetDefaultStyleAttributes creates one
 * attribute per builder, so callers get nine attributes in registration order.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public class MastHeadTheme : UIGroupTheme
    {
        public MastHeadTheme()
        {
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBackgroundColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleLogo()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBigLogo()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBigLogoTooltip()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBigLogoUrl()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleSmallLogo()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBorderColor()));
            // Registration order is the order of the returned list, so inserting a builder earlier
            // shifts the position of every later attribute.
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleNewButtonBackgroundColor()));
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
