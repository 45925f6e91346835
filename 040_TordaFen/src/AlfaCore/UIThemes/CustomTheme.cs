/*
 * Supplies the default style attributes for the custom group. The constructor registers one
 * builder over a new Style, and GetDefaultStyleAttributes returns one newly created attribute per
 * registered builder, in registration order.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public class CustomTheme : UIGroupTheme
    {
        public CustomTheme()
        {
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new Style()));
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
