/*
 * Converts the theme manager's style groups and themes, reached through the model source, into
 * grid row objects for editing, and converts edited grid rows back into new model lists. There are
 * two read paths. GetUIStyleGroupGridList walks groups, then styles, then attributes, and uses
 * each attribute's own Value. GetUIThemeGridList walks themes, then groups, then styles, then
 * attributes sorted by Order, and uses each attribute's StyleAttributeValue.
 * ConvertToUIStyleGroupList and ConvertToUIThemeList reverse those two paths through private
 * per-level converters. On the way out, attribute values pass through ConvertValueToObject, and on
 * the way back through ConvertObjectToValue, so colour text becomes a Color in the grid and
 * returns as HTML colour text.
 */
#region "Import"

using System.Linq;
using System.Collections.Generic;
using AlfaCore;
using AlfaCore.UIThemes.Models;
using PrideRen.UIThemes.Models;

#endregion

namespace AlfaDesign
{
    public class UIThemeGridModelConvertor
    {
        #region "Constructor"
        /// <summary>
        /// Set once by the constructor. Only the two Get methods read it, through ThemeManager; the
        /// Convert methods work purely on their arguments.
        /// </summary>
        protected AlfaModelSource _ms;
        public UIThemeGridModelConvertor(AlfaModelSource ms)
        {
            _ms = ms;
        }
        #endregion
        #region "Public methods"
        /// <summary>
        /// Builds a fresh three-level tree of group, style and attribute rows. Attributes keep the
        /// source collection's order here, unlike the theme path, which sorts by Order. Changed is
        /// not copied, so every row returned starts with the grid's own default for it.
        /// </summary>
        public UIStyleGroupGridList GetUIStyleGroupGridList()
        {
            UIStyleGroupGridList result = new UIStyleGroupGridList();
            foreach (UIStyleGroup uiGroup in _ms.ThemeManager.StyleGroups)
            {
                UIStyleGroupGrid groupGrid = new UIStyleGroupGrid();
                groupGrid.Name = uiGroup.Name;
                groupGrid.Reference = uiGroup.Reference;
                groupGrid.Type = uiGroup.Type;
                groupGrid.TechInfo = uiGroup.TechInfo;
                groupGrid.Caption = uiGroup.Caption;
                groupGrid.Accessibility = uiGroup.Accessibility;
                groupGrid.Visibility = uiGroup.Visibility;
                foreach (UIStyle uiStyle in uiGroup.UIStyles)
                {
                    UIStyleGrid styleGrid = new UIStyleGrid();
                    styleGrid.Reference = uiStyle.Reference;
                    styleGrid.Name = uiStyle.Name;
                    styleGrid.Caption = uiStyle.Caption;
                    styleGrid.StyleGroup = uiStyle.StyleGroup;
                    groupGrid.UIStyles.Add(styleGrid);
                    foreach (UIStyleAttribute attribute in uiStyle.UIStyleAttributes)
                    {
                        UIStyleAttributeGrid attrGrid = new UIStyleAttributeGrid();
                        attrGrid.Reference = attribute.Reference;
                        attrGrid.Type = attribute.Type;
                        // Only Color attributes change form here. For example, "#FF0000" becomes a
                        // System.Drawing.Color, while String, Int, File and any other type keep
                        // the raw text.
                        attrGrid.Value = ConvertValueToObject(attribute.Type, attribute.Value);
                        attrGrid.Caption = attribute.Caption;
                        attrGrid.Description = attribute.Description;
                        attrGrid.Name = attribute.Name;
                        attrGrid.Style = attribute.Style;
                        attrGrid.Order = attribute.Order;
                        styleGrid.UIStyleAttributes.Add(attrGrid);
                    }
                }
                result.Add(groupGrid);
            }
            return result;
        }
        /// <summary>
        /// Builds theme rows with nested theme group, style and attribute value rows. Each row
        /// below a theme also records that theme's Reference, so edited rows can be tied back to
        /// their owning theme.
        /// </summary>
        public UIThemeGridList GetUIThemeGridList()
        {
            UIThemeGridList result = new UIThemeGridList();
            foreach (UITheme uiTheme in _ms.ThemeManager.Themes)
            {
                UIThemeGrid uiGrid = new UIThemeGrid();
                uiGrid.Name = uiTheme.Name;
                uiGrid.Caption = uiTheme.Caption;
                uiGrid.Accessibility = uiTheme.Accessibility;
                uiGrid.Default = uiTheme.IsDefault;
                uiGrid.TechInfo = uiTheme.TechInfo;
                uiGrid.CustomerConfigurable = uiTheme.IsCustomerConfigurable;
                uiGrid.Visibility = uiTheme.Visibility;
                uiGrid.Reference = uiTheme.Reference;
                uiGrid.IsActive = uiTheme.IsActive;
                uiGrid.Type = uiTheme.Type;
                result.Add(uiGrid);
                // Groups are read from the theme's own UIThemeStyleGroups, not from the
                // manager-wide StyleGroups used by GetUIStyleGroupGridList.
                foreach (UIStyleGroup uiGroup in uiTheme.UIThemeStyleGroups)
                {
                    UIThemeStyleGroupGrid uiStyleGroupGrid = new UIThemeStyleGroupGrid();
                    uiStyleGroupGrid.Name = uiGroup.Name;
                    uiStyleGroupGrid.Caption = uiGroup.Caption;
                    uiStyleGroupGrid.Reference = uiGroup.Reference;
                    // The parent theme's Reference is stored on each group row as a foreign key.
                    uiStyleGroupGrid.Theme = uiTheme.Reference;
                    uiStyleGroupGrid.Type = uiGroup.Type;
                    uiStyleGroupGrid.Caption = uiGroup.Caption;
                    uiGrid.UIThemeStyleGroupGrids.Add(uiStyleGroupGrid);
                    foreach (UIStyle uiStyle in uiGroup.UIStyles)
                    {
                        UIThemeStyleGrid uiStyleGrid = new UIThemeStyleGrid();
                        uiStyleGrid.Reference = uiStyle.Reference;
                        uiStyleGrid.Name = uiStyle.Name;
                        uiStyleGrid.Caption = uiStyle.Caption;
                        uiStyleGrid.StyleGroup = uiStyle.StyleGroup;
                        // Sorts ascending by Order, and OrderBy is stable, so equal Order values
                        // keep their source order. The value rows carry no Order field, so this
                        // position is the only ordering the grid receives.
                        foreach (UIStyleAttribute attribute in uiStyle.UIStyleAttributes.OrderBy(itm => itm.Order).ToList())
                        {
                            UIThemeStyleAttributeValueGrid attrGrid = new UIThemeStyleAttributeValueGrid();
                            attrGrid.Name = attribute.Name;
                            attrGrid.Type = attribute.Type;
                            attrGrid.Caption = attribute.Caption;
                            // The value comes from the attribute's theme-specific
                            // StyleAttributeValue rather than attribute.Value. An attribute whose
                            // StyleAttributeValue is null makes this line throw
                            // NullReferenceException.
                            attrGrid.Value = ConvertValueToObject(attribute.Type, attribute.StyleAttributeValue.Value);
                            // Two keys are kept per row: StyleAttribute holds the attribute's
                            // Reference, and Reference holds the value record's Reference.
                            // ConvertToUIThemeStyleAttributeList maps them back to those same two
                            // places.
                            attrGrid.StyleAttribute = attribute.Reference;
                            attrGrid.Reference = attribute.StyleAttributeValue.Reference;
                            attrGrid.Theme = uiTheme.Reference;                            
                            attrGrid.Style = attribute.Style;
                            uiStyleGrid.UIStyleAttributeValues.Add(attrGrid);
                        }
                        uiStyleGroupGrid.UIThemeStyleGrids.Add(uiStyleGrid);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Reverse of GetUIStyleGroupGridList. It also copies Changed from each grid row, a field
        /// the read path never sets, so the model can tell which items were edited. Styles and
        /// their attributes are rebuilt by ConvertToUIStyleList.
        /// </summary>
        public UIStyleGroupList ConvertToUIStyleGroupList(UIStyleGroupGridList uiGroupGrids)
        {
            UIStyleGroupList result = new UIStyleGroupList();
            foreach (UIStyleGroupGrid uiGroup in uiGroupGrids)
            {
                UIStyleGroup group = new UIStyleGroup
                {
                    Name = uiGroup.Name,
                    TechInfo = uiGroup.TechInfo,
                    Caption = uiGroup.Caption,
                    Reference = uiGroup.Reference,
                    Type = uiGroup.Type,
                    Accessibility = uiGroup.Accessibility,
                    Visibility = uiGroup.Visibility,
                    Changed = uiGroup.Changed,
                    UIStyles = ConvertToUIStyleList(uiGroup.UIStyles)
                };
                result.Add(group);
            }
            return result;
        }
        /// <summary>
        /// Reverse of GetUIThemeGridList. It copies Changed and the theme-level flags, and
        /// delegates the nested groups to ConvertToUIThemeStyleGroupList. An empty input list
        /// yields an empty result.
        /// </summary>
        public UIThemeList ConvertToUIThemeList(UIThemeGridList themeGridIItems)
        {
            UIThemeList result = new UIThemeList();
            foreach (UIThemeGrid uiGrid in themeGridIItems)
            {
                UITheme uiItem = new UITheme
                {
                    Name = uiGrid.Name,
                    Caption = uiGrid.Caption,
                    Accessibility = uiGrid.Accessibility,
                    IsDefault = uiGrid.Default,
                    TechInfo = uiGrid.TechInfo,
                    IsCustomerConfigurable = uiGrid.CustomerConfigurable,
                    Reference = uiGrid.Reference,
                    Visibility = uiGrid.Visibility,
                    Changed = uiGrid.Changed,
                    IsActive = uiGrid.IsActive,
                    Type = uiGrid.Type,
                    UIThemeStyleGroups = ConvertToUIThemeStyleGroupList(uiGrid.UIThemeStyleGroupGrids)
                };
                result.Add(uiItem);
            }
            return result;
        }
        #endregion

        #region "private methods"
        /// <summary>
        /// Rebuilds model styles for the plain style group path, including Changed. It hands each
        /// style's attribute rows to ConvertToUIStyleAttributeList.
        /// </summary>
        private UIStyleList ConvertToUIStyleList(List<UIStyleGrid> gridStyles)
        {
            UIStyleList result = new UIStyleList();
            foreach (UIStyleGrid gridStyle in gridStyles)
            {
                UIStyle uiStyle = new UIStyle
                {
                    Name = gridStyle.Name,
                    Caption = gridStyle.Caption,
                    Reference = gridStyle.Reference,
                    StyleGroup = gridStyle.StyleGroup,
                    Changed = gridStyle.Changed,
                    UIStyleAttributes = ConvertToUIStyleAttributeList(gridStyle.UIStyleAttributes)
                };
                result.Add(uiStyle);
            }
            return result;
        }
        /// <summary>
        /// Rebuilds model attributes for the plain style group path. Order is restored from the
        /// grid row here, and Value is turned back into text by ConvertObjectToValue.
        /// </summary>
        private UIStyleAttributeList ConvertToUIStyleAttributeList(List<UIStyleAttributeGrid> styleAttributes)
        {
            UIStyleAttributeList result = new UIStyleAttributeList();
            foreach (UIStyleAttributeGrid attributeGrid in styleAttributes)
            {
                UIStyleAttribute uiStyleAttribute = new UIStyleAttribute
                {
                    Name = attributeGrid.Name,
                    Caption = attributeGrid.Caption,
                    Description = attributeGrid.Description,
                    Reference = attributeGrid.Reference,
                    Type = attributeGrid.Type,
                    Style = attributeGrid.Style,
                    Value = ConvertObjectToValue(attributeGrid.Type, attributeGrid.Value),
                    Changed = attributeGrid.Changed,
                    Order = attributeGrid.Order
                };
                result.Add(uiStyleAttribute);
            }
            return result;
        }
        /// <summary>
        /// Rebuilds theme groups with only Name, Caption, Reference and Type, the group fields
        /// GetUIThemeGridList fills. Accessibility, Visibility, TechInfo and Changed are left at
        /// the UIStyleGroup defaults.
        /// </summary>
        private UIStyleGroupList ConvertToUIThemeStyleGroupList(List<UIThemeStyleGroupGrid> uiThemeStyleGroupGrids)
        {
            UIStyleGroupList result = new UIStyleGroupList();
            foreach (UIThemeStyleGroupGrid uiThemeStyleGroupGrid in uiThemeStyleGroupGrids)
            {
                UIStyleGroup group = new UIStyleGroup
                {
                    Name = uiThemeStyleGroupGrid.Name,
                    Caption = uiThemeStyleGroupGrid.Caption,
                    Reference = uiThemeStyleGroupGrid.Reference,
                    Type = uiThemeStyleGroupGrid.Type,
                    UIStyles = ConvertToUIThemeStyleList(uiThemeStyleGroupGrid.UIThemeStyleGrids)
                };
                result.Add(group);
            }
            return result;
        }
        /// <summary>
        /// Rebuilds the styles of a theme group. Changed is not set at style level on this path;
        /// edits are tracked on the nested attribute values instead.
        /// </summary>
        private UIStyleList ConvertToUIThemeStyleList(List<UIThemeStyleGrid> uiThemeStyleGrids)
        {
            UIStyleList result = new UIStyleList();
            foreach (UIThemeStyleGrid uiThemeStylGrid in uiThemeStyleGrids)
            {
                UIStyle uiStyle = new UIStyle
                {
                    Name = uiThemeStylGrid.Name,
                    Caption = uiThemeStylGrid.Caption,
                    Reference = uiThemeStylGrid.Reference,
                    StyleGroup = uiThemeStylGrid.StyleGroup,
                    UIStyleAttributes = ConvertToUIThemeStyleAttributeList(uiThemeStylGrid.UIStyleAttributeValues)
                };
                result.Add(uiStyle);
            }
            return result;
        }
        /// <summary>
        /// Rebuilds attributes for the theme path. The attribute's Reference comes from the row's
        /// StyleAttribute field. The row's own Reference, Theme and Changed go into a new nested
        /// UIStyleAttributeValue, which is the object marked as changed. Order is not restored,
        /// since the value rows carry no Order field.
        /// </summary>
        private UIStyleAttributeList ConvertToUIThemeStyleAttributeList(List<UIThemeStyleAttributeValueGrid> attributeValueGrids)
        {
            UIStyleAttributeList result = new UIStyleAttributeList();
            foreach(UIThemeStyleAttributeValueGrid attributeValueGrid in attributeValueGrids)
            {
                UIStyleAttribute uiStyleAttribute = new UIStyleAttribute
                {
                    Name = attributeValueGrid.Name,
                    Caption = attributeValueGrid.Caption,
                    Reference = attributeValueGrid.StyleAttribute,
                    Type = attributeValueGrid.Type,
                    Style = attributeValueGrid.Style,
                    StyleAttributeValue = new UIStyleAttributeValue
                    {
                        Reference = attributeValueGrid.Reference,
                        Value = ConvertObjectToValue(attributeValueGrid.Type, attributeValueGrid.Value),
                        StyleAttribute = attributeValueGrid.StyleAttribute,
                        Theme = attributeValueGrid.Theme,
                        Changed = attributeValueGrid.Changed
                    }
                };
                result.Add(uiStyleAttribute);
            }
            return result;
        }
        /// <summary>
        /// Turns stored attribute text into the object a grid cell holds. Only Color parses,
        /// through ColorTranslator.FromHtml; every other case, including the default, returns the
        /// same string unchanged.
        /// </summary>
        private object ConvertValueToObject(UIStyleAttributeValueType type, string value)
        {
            switch (type)
            {
                case UIStyleAttributeValueType.Color:
                    return System.Drawing.ColorTranslator.FromHtml(value);
                case UIStyleAttributeValueType.String:
                    return value;
                case UIStyleAttributeValueType.Int:
                    return value;
                case UIStyleAttributeValueType.File:
                    return value;
                default: return value;
            }
            
        }
        /// <summary>
        /// Turns a grid cell value back into stored text. It is the inverse of
        /// ConvertValueToObject, with an empty-value guard in front.
        /// </summary>
        private string ConvertObjectToValue(UIStyleAttributeValueType type, object value)
        {
            // Null or whitespace-only values short-circuit to an empty string, so the Color cast
            // below never meets null or blank text.
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return string.Empty;
            }
            switch (type)
            {
                case UIStyleAttributeValueType.Color:
                    // The cell value must be a boxed System.Drawing.Color, or the cast throws
                    // InvalidCastException. ToHtml drops alpha and gives a colour name for known
                    // colours. For example, Color.Red gives "Red", while a colour parsed from
                    // "#FF0000" gives "#FF0000".
                    return System.Drawing.ColorTranslator.ToHtml((System.Drawing.Color)value);
                case UIStyleAttributeValueType.String:
                    return value.ToString();
                case UIStyleAttributeValueType.Int:
                    return value.ToString();
                case UIStyleAttributeValueType.File:
                    return value.ToString();
                default: return value.ToString();
            }
        }
        #endregion
    }
}
