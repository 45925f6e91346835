/*
 * Turns control geometry and formatting into CSS. Inline styles depend on the positioning mode
 * held in the shared ViewCompositionState: absolute mode emits inset and size properties chosen by
 * the dock value, while relative mode emits only the position. Lengths go through
 * IClientMediaUnitProvider, and user styles are appended after dimension keys are filtered out.
 * Icon paths are handed to the optional icon URL provider.
 */
using MibeNor.Configuration;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.Model.Response.FormattedText;
using TalleRia.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalleRia.Support
{
    /// <summary>
    /// Responsible for calculates values for control styles.
    /// </summary>
    public class ControlStylesHelper
    {
        private readonly IClientMediaUnitProvider _unitProvider;
        /// <summary>
        /// This state is shared, so a mode change made through SetNewMode changes the output of
        /// later calls on this helper.
        /// </summary>
        private readonly ViewCompositionState _compositionState;
        private readonly IIconSourceUrlProvider _iconUrlProvider;

        public ControlStylesHelper(IClientMediaUnitProvider unitProvider, ViewCompositionState compositionState, IIconSourceUrlProvider iconUrlProvider)
        {
            _unitProvider = unitProvider;
            _compositionState = compositionState;
            _iconUrlProvider = iconUrlProvider;
        }

        public string GetPositioningStyle()
        {
            if (_compositionState.PositioningMode == ElementsPositioningTypes.Absolute) return $"position:absolute";
            return $"position:relative;"; //default
        }

        /// <summary>
        /// Gets the styles from the immutable dictionary except those whose keys are contained in the array excludedKeys.
        /// </summary>
        /// <param name="userStyles"></param>
        /// <param name="keysToExclude"></param>
        /// <returns></returns>
        private IEnumerable<string> GetFilteredUserStyles(Dictionary<string, string> userStyles, IEnumerable<string> keysToExclude)
        {
            // A null dictionary yields nothing. Because this is an iterator, the filtering happens
            // lazily, when string.Join enumerates the result.
            if (userStyles != null)
            {
                string[] excludedKeys = keysToExclude.ToArray();
                // Key matching is exact and case-sensitive, so "Width" is not excluded while
                // "width" is.
                foreach (var pair in userStyles.Where(pair => !excludedKeys.Contains(pair.Key)))
                {
                    yield return $"{pair.Key}:{pair.Value}";
                }
            }
        }

        public string CreateStyleStringForControlLabel(ControlRectangle rect)
        {
            // Raises the label 21 units above the control's top before building its style; for
            // example, Top 100 becomes 79. An empty dictionary is passed, so no user styles are
            // added.
            rect.Top = rect.Top - 21;
            return CreateStyleString(rect, new Dictionary<string, string>());
        }

        /// <summary>
        /// Creates css-styles string for Rectangle provided with respect to current composition state of ControlViewHelper.
        /// 
        /// Expected and controlled values for "dock" are "Top", "Bottom", "Left", "Right", "None", "Fill".
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="userStyles"></param>
        /// <returns></returns>
        public string CreateStyleString(ControlRectangle rect, Dictionary<string, string> userStyles)
        {
            // Each side is built on demand by a local function, so only the properties a dock case
            // needs are converted. The inset-inline and inset-block properties follow the writing
            // direction, so in a right-to-left layout "start" is the right edge.
            string left() => "inset-inline-start:" + toCssStr(rect.Left);
            string right() => "inset-inline-end:" + toCssStr(rect.Right);
            string top() => "inset-block-start:" + toCssStr(rect.Top);
            string bottom() => "inset-block-end:" + toCssStr(rect.Bottom);
            // A negative width or height gives an empty string, which the final Where removes. For
            // example, Width -1 means no width property is written.
            string width() => rect.Width < 0 ? string.Empty : "width:" + toCssStr(rect.Width);
            string height() => rect.Height < 0 ? string.Empty : "height:" + toCssStr(rect.Height);

            if (_compositionState.PositioningMode == ElementsPositioningTypes.Absolute)
            {
                // The capacity of 5 covers the position entry plus at most four properties from
                // any dock case.
                List<string> css = new (5) { "position:absolute" };

                // Dock is compared as an exact, case-sensitive string. A null or unknown value
                // falls to default, which leaves only "position:absolute".
                switch (rect.Dock)
                {
                    case "None":
                        css.Add(left());
                        css.Add(top());
                        css.Add(width());
                        css.Add(height());
                        break;
                    // Top and Bottom pin both horizontal edges so the control stretches across its
                    // width, and they keep a fixed height.
                    case "Top":
                        css.Add(left());
                        css.Add(top());
                        css.Add(height());
                        css.Add(right());
                        break;
                    // Left and Right pin the top and bottom edges so the control stretches
                    // vertically, and they keep a fixed width.
                    case "Left":
                        css.Add(left());
                        css.Add(top());
                        css.Add(width());
                        css.Add(bottom());
                        break;
                    case "Right":
                        css.Add(right());
                        css.Add(top());
                        css.Add(width());
                        css.Add(bottom());
                        break;
                    case "Bottom":
                        css.Add(left());
                        css.Add(bottom());
                        css.Add(height());
                        css.Add(right());
                        break;
                    // Fill pins all four edges and sets no width or height.
                    case "Fill":
                        css.Add(left());
                        css.Add(top());
                        css.Add(right());
                        css.Add(bottom());
                        break;
                    default:
                        break;
                }

                // User styles come after the computed entries, and their dimension keys are
                // dropped so they cannot override the geometry taken from rect.
                return string.Join(";", css
                    .Concat(GetFilteredUserStyles(userStyles, allDimensionsKeys))
                    .Where(s => !string.IsNullOrEmpty(s)));
            }
            else
            {
                // Relative mode ignores rect entirely; only the position and the filtered user
                // styles are emitted.
                List<string> css = new (3) { $"position:relative;" };

                return string.Join(";", css
                    .Concat(GetFilteredUserStyles(userStyles, allDimensionsKeys))
                    .Where(s => !string.IsNullOrEmpty(s)));
            }
        }

        private string toCssStr(int num)
        {
            return _unitProvider.GetCssUnits(num);
        }

        /// <summary>
        /// Formats with no matching case add nothing. A repeated format adds its class again, and
        /// an empty collection returns an empty string.
        /// </summary>
        public string GetFormatClasses(ICollection<TextFormattingTypes> formats)
        {
            var classesList = new List<string>();
            foreach (var item in formats)
            {
                switch (item)
                {
                    case TextFormattingTypes.Italic:
                        classesList.Add("text-italic");
                        break;
                    case TextFormattingTypes.Bold:
                        classesList.Add("text-bold");
                        break;
                    case TextFormattingTypes.StrikeThrough:
                        classesList.Add("text-strike-through");
                        break;
                }
            }

            return string.Join(" ", classesList);
        }

        /// <summary>
        /// Returns the icon source url from the icon url provider, or the path itself when there is no provider.
        /// </summary>
        /// <param name="iconPath">Engine returns:images/icons/checkmark.png or images/icons/checkbox/null.png</param>
        /// <returns></returns>
        public string GetIconSourceUrl(string iconPath)
        {
            // Null and empty paths both return an empty string without consulting the provider.
            if (string.IsNullOrEmpty(iconPath))
            {
                return string.Empty;
            }
            // A missing provider, or a provider that returns null, both leave the original path
            // unchanged.
            return _iconUrlProvider?.GetIconSourceUrl(iconPath) ?? iconPath;
        }

        //a cache for filter, to avoid excess allocations
        private static readonly string[] allDimensionsKeys = { "width", "height", "top", "bottom", "left", "right" };
    }
}
