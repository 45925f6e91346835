/*
 * Reorders a view's controls from their pixel positions into one sequence for a stacked layout.
 * Controls of types listed as taking part are grouped into 10-unit bands by Top (rows), then
 * regrouped into 10-unit bands by Left (columns). They are then read out band by band of Top and
 * column by column, which gives reading order. Excluded types are appended after them, and types
 * in neither set are dropped. Negative Top and Left values on the controls are set to 0 along the
 * way, and a single default submit button is moved to the end.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    internal class ViewControlStackLayoutCreator
    {
        private AlfaControlArray controls;
        private List<List<AlfaControl>> cols = new List<List<AlfaControl>>();

        private ViewControlStackLayoutCreator(AlfaControlArray Controls)
        {
            controls = Controls;
        }

        /// <summary>
        /// Height of a Top band and width of a Left band, in the same units as the controls' Top
        /// and Left.
        /// </summary>
        private static readonly int VertStep = 10;
        private static readonly int HorStep = 10;

        private static readonly ISet<string> _controlTypesThatParticipateInLayout =
            new HashSet<string>
            {
                "Button",
                "CheckBox",
                "CheckedComboBox",
                "CheckedListBox",
                "CheckedReorderControl",
                "ComboBox",
                "EditableComboBox",

                "Edit",
                "Picture",
                "EditSearch",
                "RoleEditSearch",
                "TimePicker",
                "ListBox",
                "Memo",
                "ValueControl",
                "StaticText",

                "Page",
                "Panel",
                "GroupBox",
                "RadioButton",
                "RadioButtonGroup",
                "ReorderControl",

                "EventNotificationsBox",
                "EventNotificationItem",

                "Slider",

                "FileSelector",
                "Accordion",
                "GenericList",
                "Icon",
                "DataQualityFindingsControl",
                "Html",
                "FilterBuilder",
                "SearchControl"
            };

        /// <summary>
        /// "Page" is in both sets. TakesPartInLayout honours the exclusion, so a Page is appended
        /// after the laid-out controls instead of being placed among them.
        /// </summary>
        private static readonly ISet<string> _controlTypesToExcludeFromLayout =
            new HashSet<string>
            {
                "Presentation",
                "Tab", // this is the page header that shows up from having tab pages route('Page')
                "Page", // page of a tab control
                "LifecycleEditor"
            };

        /// <summary>
        /// Returns the laid-out controls first, in reading order, then the excluded controls in
        /// their input order. A control whose type is in neither set is missing from the result.
        /// </summary>
        public static AlfaControlArray AdjustControlsForStackLayout(AlfaControlArray controls)
        {
            var controlsToExcludeFromLayout = controls.Where(c => ExcludeFromLayout(c))
                .ToList();
            var adjustedControls = CreateLayout(controls);
            adjustedControls.AddRange(controlsToExcludeFromLayout);
            return adjustedControls;
        }

        private static AlfaControlArray CreateLayout(AlfaControlArray controls)
        {
            // Works on a new array built from the participating controls, which GetRows empties as
            // it assigns them to rows.
            return GetOrdered(GetColumns(GetRows(new AlfaControlArray(controls.Where(c => TakesPartInLayout(c)).ToList()))));
        }

        private static List<List<AlfaControl>> GetRows(AlfaControlArray controls)
        {
            // Top-bottom pass.
            var rows = new List<List<AlfaControl>>(controls.Count);
            // Each pass takes the controls with baseTop <= Top <= baseTop + 10, with both ends
            // inclusive, and removes them. After clamping, every Top is at least 0, so every
            // control is taken in some pass. For example, Tops 0, 10, 15 and 20 give rows {0, 10}
            // and {15, 20}. Bands with no control add no row.
            for (int baseTop = 0; controls.Count > 0; baseTop += VertStep)
            {
                List<AlfaControl> row = null;
                for (int i = controls.Count - 1; i >= 0; i--)
                {
                    var current = controls[i];
                    current.Top = System.Math.Max(0, current.Top);
                    if (current.Top >= baseTop && current.Top <= (baseTop + VertStep))
                    {
                        if (row == null)
                        {
                            row = new List<AlfaControl>();
                        }

                        row.Add(current);
                        controls.RemoveAt(i);
                    }
                }

                if (row != null)
                {
                    rows.Add(row);
                }
            }

            return rows;
        }

        private static List<List<AlfaControl>> GetColumns(List<List<AlfaControl>> rows)
        {
            // Left-right pass.
            var cols = new List<List<AlfaControl>>();
            foreach (var row in rows)
            {
                // Sorted by Left, descending, so the backward loop below visits each row in
                // ascending Left.
                row.Sort((x, y) => y.Left.CompareTo(x.Left));
            }

            // Each pass gathers into one column, from all rows in top-to-bottom order, the
            // controls with baseLeft <= Left < baseLeft + 10; the upper end is exclusive here. For
            // example, rows with Lefts {0, 120} and {5, 125} give columns {0, 5} and {120, 125}.
            for (int baseLeft = 0; rows.Where(r => r.Count > 0).Any(); baseLeft += HorStep)
            {
                List<AlfaControl> col = null;
                foreach (var currentRow in rows)
                {
                    for (int i = currentRow.Count - 1; i >= 0; i--)
                    {
                        var current = currentRow[i];
                        current.Left = System.Math.Max(0, current.Left);
                        if (current.Left >= baseLeft && current.Left < (baseLeft + HorStep))
                        {
                            if (col == null)
                            {
                                col = new List<AlfaControl>();
                            }

                            col.Add(current);
                            currentRow.RemoveAt(i);
                        }
                    }
                }

                if (col != null)
                {
                    cols.Add(col);
                }
            }

            return cols;
        }

        private static AlfaControlArray GetOrdered(List<List<AlfaControl>> cols)
        {
            // Sort columns top-bottom and compose a list
            // that keeps cells in order.
            var ordered = new AlfaControlArray();
            // Bands here use Top < baseTop + 10, exclusive, unlike GetRows. So a control at Top 10
            // that shared a row with Top 0 is output in the 10 band. Within a band, columns are
            // visited in ascending Left-band order and each column yields its controls in
            // ascending Top.
            for (int baseTop = 0; cols.Where(col => col.Count > 0).Any(); baseTop += VertStep)
            {
                foreach (var currentCol in cols)
                {
                    // Sorting descending lets the backward loop read ascending Top, and removing
                    // entries keeps the rest sorted.
                    currentCol.Sort((x, y) => y.Top.CompareTo(x.Top));
                    for (int i = currentCol.Count - 1; i >= 0; i--)
                    {
                        var current = currentCol[i];
                        current.Top = System.Math.Max(0, current.Top);
                        if (current.Top >= baseTop && current.Top < (baseTop + VertStep))
                        {
                            ordered.Add(current);
                            currentCol.RemoveAt(i);
                        }
                    }
                }
            }

            // Moved to the end only when exactly one button is both a submit button and marked for
            // the default position. With none, or with several, the order is kept.
            var defaultSubmitButtons = ordered.Where(c => c.Type == "Button" && c.ControlDef.Submit &&
                                                          c.ControlDef.DefaultSubmitButtonPosition).ToList();
            if (defaultSubmitButtons.Count == 1)
            {
                var defaultSubmitButton = defaultSubmitButtons.First();
                ordered.Remove(defaultSubmitButton);
                ordered.Add(defaultSubmitButton); // default submit button gets added last
            }

            return ordered;
        }

        private static bool TakesPartInLayout(AlfaControl c)
        {
            // The type must be listed as taking part and must not be listed for exclusion.
            return _controlTypesThatParticipateInLayout.Contains(c.Type) && !ExcludeFromLayout(c);
        }

        private static bool ExcludeFromLayout(AlfaControl c)
        {
            return _controlTypesToExcludeFromLayout.Contains(c.Type);
        }
    }
}
