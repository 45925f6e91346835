/*
 * Supplies the default style attributes for the Global style group, which UIThemeModelFactory
 * registers under the Global group type. The constructor fills the inherited builder list with
 * thirteen builders covering colours, logos and state colours. GetDefaultStyleAttributes walks
 * that list and returns one attribute per builder, in the same order. GetStyleAttribute is
 * inherited unchanged, so it builds from a plain Style rather than from these builders.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    /// <summary>
    /// Defaults shared by the whole interface: primary colours, header colours, logos, new-button
    /// colours, hover and selected-state colours.
    /// </summary>
    public class GlobalTheme : UIGroupTheme
    {
        public GlobalTheme()
        {
            // The order of these Add calls sets the order of the list that
            // GetDefaultStyleAttributes returns, so inserting or moving a line here changes that
            // order.
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStylePrimaryColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleMastheadTextColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleMastheadBackgroundColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleMastheadBorderColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBigLogo()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBigLogoTooltip()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBigLogoUrl()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleSmallLogo()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleNewButtonBackgroundColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleNewButtonTextColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStylePrimaryBackgroundHoverStateColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStylePrimarySelectedTextColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleLeftNavHoverTextColor()));
        }

        /// <summary>
        /// Returns one new attribute per builder, in registration order.
        /// </summary>
        public override List<UIStyleAttribute> GetDefaultStyleAttributes()
        {
            List<UIStyleAttribute> uIStyleAttributeList = new List<UIStyleAttribute>();
            // The builder list is a public field, so builders added after construction also
            // produce entries here.
            foreach (UIStyleAttributeBuilder uIStyleAttributeBuilder in _uIStyleAttributeBuilders)
            {
                uIStyleAttributeList.Add(uIStyleAttributeBuilder.CreateStyleAttribute());
            }
            return uIStyleAttributeList;
        }
    }
}
