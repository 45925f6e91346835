/*
 * Maps each style group type name to a theme factory and forwards requests to it. The constructor
 * walks the names from UIStyleGroup.GetGroupTypeNames, parses each into UIStyleGroupType and
 * registers one theme instance per recognised value. Both public methods look the factory up by
 * the same name and delegate to it. The theme instances are created once and reused by every later
 * call on this factory.
 */
using QuanoLix;
using AlfaCore.UIThemes.Models;
using System;
using System.Collections.Generic;

namespace AlfaCore.UIThemes
{
    public class UIThemeModelFactory
    {
        private Dictionary<string, IUIThemeModelFactory> _factories;
        private IUIThemeModelFactory _uiThemeModelFactory;
        /// <summary>
        /// Field initializers run before the constructor body, so the names are ready when the loop
        /// below starts.
        /// </summary>
        private string[] groupTypes = UIStyleGroup.GetGroupTypeNames();
        public UIThemeModelFactory()
        {
            _factories = new Dictionary<string, IUIThemeModelFactory>();
            foreach (string typeName in groupTypes)
            {
                // A name that parses to a value with no case below gets no entry, and a later
                // lookup with that name throws KeyNotFoundException. A repeated name makes
                // Dictionary.Add throw.
                UIStyleGroupType uIStyleGroupType = EnumExtensions.ParseEnum<UIStyleGroupType>(typeName);
                switch (uIStyleGroupType)
                {
                    case UIStyleGroupType.Global:
                        _factories.Add(typeName, new GlobalTheme());
                        break;
                    case UIStyleGroupType.Masthead:
                        _factories.Add(typeName, new MastHeadTheme());
                        break;
                    case UIStyleGroupType.Navigation:
                        _factories.Add(typeName, new NavigationTheme());
                        break;
                    case UIStyleGroupType.Indicator:
                        _factories.Add(typeName, new IndicatorTheme());
                        break;
                    case UIStyleGroupType.Graphic:
                        _factories.Add(typeName, new GraphicTheme());
                        break;
                    case UIStyleGroupType.Enum:
                        _factories.Add(typeName, new EnumTheme());
                        break;
                    case UIStyleGroupType.Custom:
                        _factories.Add(typeName, new CustomTheme());
                        break;
                }
            }
        }

        public List<UIStyleAttribute> GetDefaultStyleAttributes(string uIGroupType)
        {
            _uiThemeModelFactory = _factories[uIGroupType];
            return _uiThemeModelFactory.GetDefaultStyleAttributes();
        }

        public UIStyleAttribute GetStyleAttribute(string uIGroupType)
        {
            _uiThemeModelFactory = _factories[uIGroupType];
            return _uiThemeModelFactory.GetStyleAttribute();
        }
    }
}
