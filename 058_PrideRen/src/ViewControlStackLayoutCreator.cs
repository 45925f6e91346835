using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Orders controls for a stacked layout. Controls are grouped into rows by Top in 10-unit
    /// bands, then into columns by Left in 10-unit bands, then read out band by band across the
    /// columns. Negative Top and Left are clamped to 0 on the controls themselves.
    /// </summary>
    internal class ViewControlStackLayoutCreator
    {
        private TorlafenControlArray controls;
        private List<List<TorlafenControl>> cols = new List<List<TorlafenControl>>();

        private ViewControlStackLayoutCreator(TorlafenControlArray Controls)
        {
            controls = Controls;
        }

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

        private static readonly ISet<string> _controlTypesToExcludeFromLayout =
            new HashSet<string>
            {
                "Presentation",
                "Tab", // this is the page header that shows up from having tab pages route('Page')
                "Page", // page of a tab control
                "LifecycleEditor"
            };

        /// <summary>
        /// Controls whose type is in neither set are left out of the result. Excluded controls are
        /// appended after the laid-out ones, in their original order.
        /// </summary>
        public static TorlafenControlArray AdjustControlsForStackLayout(TorlafenControlArray controls)
        {
            var controlsToExcludeFromLayout = controls.Where(c => ExcludeFromLayout(c))
                .ToList();
            var adjustedControls = CreateLayout(controls);
            adjustedControls.AddRange(controlsToExcludeFromLayout);
            return adjustedControls;
        }

        private static TorlafenControlArray CreateLayout(TorlafenControlArray controls)
        {
            return GetOrdered(GetColumns(GetRows(new TorlafenControlArray(controls.Where(c => TakesPartInLayout(c)).ToList()))));
        }

        private static List<List<TorlafenControl>> GetRows(TorlafenControlArray controls)
        {
            // Top-bottom pass.
            var rows = new List<List<TorlafenControl>>(controls.Count);
            // Bands include both ends, so a Top of 10 goes to band 0..10, not 10..20. Example:
            // Tops 0, 10, 15 give rows [0, 10] and [15]. The number of passes grows with the
            // largest Top: a Top of 1000 takes about 100.
            for (int baseTop = 0; controls.Count > 0; baseTop += VertStep)
            {
                List<TorlafenControl> row = null;
                for (int i = controls.Count - 1; i >= 0; i--)
                {
                    var current = controls[i];
                    current.Top = System.Math.Max(0, current.Top);
                    if (current.Top >= baseTop && current.Top <= (baseTop + VertStep))
                    {
                        if (row == null)
                        {
                            row = new List<TorlafenControl>();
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

        private static List<List<TorlafenControl>> GetColumns(List<List<TorlafenControl>> rows)
        {
            // Left-right pass.
            var cols = new List<List<TorlafenControl>>();
            foreach (var row in rows)
            {
                // Rows are sorted by Left descending and then scanned from the end, so each row is
                // visited left to right.
                row.Sort((x, y) => y.Left.CompareTo(x.Left));
            }

            // Column bands are half-open, [baseLeft, baseLeft + 10). A column gathers matching
            // controls from every row, in row order.
            for (int baseLeft = 0; rows.Where(r => r.Count > 0).Any(); baseLeft += HorStep)
            {
                List<TorlafenControl> col = null;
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
                                col = new List<TorlafenControl>();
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

        private static TorlafenControlArray GetOrdered(List<List<TorlafenControl>> cols)
        {
            // Sort columns top-bottom and compose a list
            // that keeps cells in order.
            var ordered = new TorlafenControlArray();
            // Each column is sorted by Top descending and scanned backwards, so cells come out by
            // ascending Top. Each band is read across all columns before moving to the next band.
            // Unlike GetRows, the bands are half-open here.
            for (int baseTop = 0; cols.Where(col => col.Count > 0).Any(); baseTop += VertStep)
            {
                foreach (var currentCol in cols)
                {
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

            // Moves the default submit button to the end only when there is exactly one. With none
            // or several, the order stays as it is.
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

        private static bool TakesPartInLayout(TorlafenControl c)
        {
            return _controlTypesThatParticipateInLayout.Contains(c.Type);
        }

        private static bool ExcludeFromLayout(TorlafenControl c)
        {
            return _controlTypesToExcludeFromLayout.Contains(c.Type);
        }
    }
}
