/*
 * Abstract base for group theme factories. Subclass constructors fill the public builder list,
 * which already exists when they run because field initializers come first. Subclasses turn that
 * list into default attributes, and GetStyleAttribute defaults to a new Style-based attribute.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public abstract class UIGroupTheme : IUIThemeModelFactory
    {
        public List<UIStyleAttributeBuilder> _uIStyleAttributeBuilders = new List<UIStyleAttributeBuilder>();

        protected UIGroupTheme()
        {
        }

        public abstract List<UIStyleAttribute> GetDefaultStyleAttributes();

        public virtual UIStyleAttribute GetStyleAttribute()
        {
            UIStyleAttributeBuilder builder = new UIStyleAttributeBuilder(new Style());
            return builder.CreateStyleAttribute();
        }
    }
}
