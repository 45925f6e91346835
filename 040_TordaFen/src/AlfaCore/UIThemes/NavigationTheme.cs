/*
 * Two group theme factories. NavigationTheme registers builders for color, background color and
 * border color, and MainContentTheme registers color and background color. In both,
 * GetDefaultStyleAttributes creates one attribute per builder in registration order, and
 * GetStyleAttribute keeps the UIGroupTheme behaviour of building from a new Style.
 */
using AlfaCore.UIThemes.Models;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public class NavigationTheme : UIGroupTheme
    {
        public NavigationTheme()
        {
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBackgroundColor()));
            _uIStyleAttributeBuilders.Add(new UIStyleAttributeBuilder(new UIStyleBorderColor()));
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

    /// <summary>
    /// Same pattern as NavigationTheme without the border-color builder, so its default list has
    /// two entries: color first, then background color.
    /// </summary>
    public class MainContentTheme : UIGroupTheme
    {
        public MainContentTheme()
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
