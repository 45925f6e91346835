using System;

namespace PrideRen
{
    public partial class AlfaPresentationObject
    {
        /// <summary>
        /// The filter summary of a view embedded in a cockpit: the text listing the filter values
        /// (shown as the hint of the filter button) and the sign telling whether filters are set,
        /// which selects the button's icon.
        /// </summary>
        public class CockpitEmbeddedFilteSummaryDef
        {
            /// <summary>
            /// The state of the filters. Green: a value is defined; Orange: context entries exist
            /// but none holds a value; Red: a mandatory control is undefined; none: no filter at all.
            /// Plus, Active and NotActive are the states of a global filter button.
            /// </summary>
            public enum FilterSign
            {
                none,
                Green,
                Orange,
                Red,
                Plus,
                Active,
                NotActive,
            }

            /// <summary>The filter settings as text, "" when there are none.</summary>
            public string Summary { get; set; } = string.Empty;

            public FilterSign Sign { get; set; } = FilterSign.none;

            /// <summary>The icon (CSS classes) of the filter button for the current sign.</summary>
            public string GetFilterIconName()
            {
                return GetFilterIconName(Sign);
            }

            /// <summary>
            /// The icon (CSS classes) of a filter button: "applied" when a filter value is set,
            /// "not applied" when one is missing or none holds a value, the plain icon otherwise.
            /// </summary>
            public static string GetFilterIconName(FilterSign aSign)
            {
                switch (aSign)
                {
                    case FilterSign.Green:
                    case FilterSign.Plus:
                    case FilterSign.Active:
                        return MibeNor.Model.UI.StyleSheetMap.FilterLinesApplied;
                    case FilterSign.Orange:
                    case FilterSign.Red:
                        return MibeNor.Model.UI.StyleSheetMap.FilterLinesNotApplied;
                    default:
                        return MibeNor.Model.UI.StyleSheetMap.FilterLines;
                }
            }
        }
    }
}
