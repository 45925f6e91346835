/*
 * Generic list control model: column headers, rows of cells and optional groups, plus select-all,
 * search, reorder and layout settings. ColHeaders and Rows have private setters and start null;
 * the Add methods create them on first use, so a model that never calls them keeps null there.
 * GroupedGenericList, by contrast, starts as an empty list.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class GenericListModel : AlfaControlModelBase
    {
        /// <summary>
        /// Kinds of cell that GenericListRowModel.AddEmptyCell can create.
        /// </summary>
        public enum CellTypes
        {
            Boolean,
            Text,
            Image,
            Shape,
        }

        /// <summary>
        /// Sets a fixed "GenericList" tag rather than deriving it from the type name.
        /// </summary>
        public GenericListModel()
        {
            ControlModelType = "GenericList";
        }

        public bool ShowColHeaders { get; set; } = true;

        public List<GenericListGroup> GroupedGenericList { get; set; } = new List<GenericListGroup>();


        public string SelectAllButtonCaption { get; set; } = string.Empty;

        public string UnselectAllButtonCaption { get; set; } = string.Empty;

        public string SelectAllButtonId { get; set; } = string.Empty;

        public string UnselectAllButtonId { get; set; } = string.Empty;

        public bool CanReorder { get; set; }

        public bool CanToggleAllSelection { get; set; }

        public bool EnableSearch { get; set; } = true;

        public List<string> ColHeaders { get; private set; }

        public List<GenericListRowModel> Rows { get; private set; } 

        /// <summary>
        /// Headers are appended in call order; duplicates and null are kept as given.
        /// </summary>
        public void AddColHeader(string aHeadder)
        {
            if (ColHeaders == null)
                ColHeaders = new List<string>();
            ColHeaders.Add(aHeadder);
        }

        /// <summary>
        /// Returns the added row so the caller can fill its cells with AddEmptyCell.
        /// </summary>
        public GenericListRowModel AddEmptyRow()
        {
            if (Rows == null)
                Rows = new List<GenericListRowModel>();
            var row = new GenericListRowModel();
            Rows.Add(row);
            return row;
        }

        /// <summary>
        /// AddRange throws ArgumentNullException for a null argument, after Rows has already been
        /// created.
        /// </summary>
        public void AddRows(List<GenericListRowModel> RowsToaddd)
        {
            if (Rows == null)
                Rows = new List<GenericListRowModel>();

            Rows.AddRange(RowsToaddd);
        }


        /// <summary>
        /// Placeholder caption for searching input.
        /// </summary>
        public string SearchPlaceholderCaption { get; set; }

        /// <summary>
        /// Icon for searching input.
        /// </summary>
        public string SearchIcon { get; set; }

        public bool Grouped { get; set; }

        public bool CollapsibleGroups { get; set; }

        public bool HasBorder { get; set; }

        /// <summary>
        /// Height of content in one item. Used when there is collapsabale items to set full height of element.
        /// </summary>
        public int? Height { get; set; }
    }
}
