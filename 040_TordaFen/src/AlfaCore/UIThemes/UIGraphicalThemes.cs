/*
 * Collects chart colors from the current user's UI theme and picks one of them by position.
 * GetThemeForGraphic walks the BarChartStyleGroup groups and takes each Color-typed attribute in
 * Order sequence. For each one it prefers the stored value over the default. SetColor then indexes
 * into that list.
 */
using AlfaCore.UIThemes.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore.UIThemes
{
    /// <summary>
    /// UIGraphicalThemes contains the methods that are used for getting the ThemeColors and
    /// setting colors
    /// </summary>
    public class UIGraphicalThemes
    {
        public const string BarChartStyleGroup = "BarChartStyleGroup";

        public static List<string> GetThemeForGraphic(AlfaModelSource ms)
        {
            List<string> colorList = new List<string>();

            // A null source or theme yields an empty list rather than null.
            if (ms == null) return colorList;

            UITheme uiTheme = ms.User.GetCurrentUIThemeWithDefaultValues(ms);
            if (uiTheme == null) return colorList;

            foreach (UIStyleGroup item in uiTheme.UIThemeStyleGroups)
            {
                if (item.Name == BarChartStyleGroup)
                {
                    foreach (UIStyle uiStyle in item.UIStyles)
                    {
                        foreach (UIStyleAttribute uiStyleAttribute in uiStyle.UIStyleAttributes.OrderBy(item => item.Order).ToList())
                        {
                            if (uiStyleAttribute.Type.ToString() == "Color")
                            {
                                // A null or empty stored value falls back to the attribute's own
                                // Value.
                                string color = string.IsNullOrEmpty(uiStyleAttribute.StyleAttributeValue?.Value) ? uiStyleAttribute.Value : uiStyleAttribute.StyleAttributeValue.Value;
                                colorList.Add(color);
                            }
                        }
                    }
                }
            }
            return colorList;
        }

        public static string SetColor(string color, List<string> themeColors, int count)
        {
            string returnColor = "";

            try
            {
                // With three colors, count 2 returns the third color, and count 3 or more returns
                // an empty string.
                if (themeColors.Count <= count)
                {
                    return returnColor;
                }

                returnColor = themeColors[count];
            }
            catch (Exception)
            {
                // A null list or a negative count lands here and also yields an empty string.
                return returnColor;
            }
            return returnColor;
        }
    }
}
