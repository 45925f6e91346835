/*
 * Describes a list control: an options object holding search, selection and layout flags plus an
 * ordered list of column definitions. Columns are created only through AddColumnDefinition,
 * because the column constructor is internal. The class also builds and parses two encoded
 * strings. One is an image definition made of three parts joined by a fixed delimiter. The other
 * is a checkbox control id built from a column name and a row number, which GetBoolColumnName
 * turns back into the column name.
 */
using QuanoLix;
using System;
using System.Collections.Generic;

namespace QuanoLix
{
    public partial class GenericListDef : AlfaControlDef
    {
        /// <summary>
        /// The options object is created once and exposed read-only, so callers can change its
        /// settings but cannot replace it.
        /// </summary>
        private ListOptionsDef optionsDef = new ListOptionsDef();

        public ListOptionsDef ListOptions => optionsDef;

        public GenericListDef() : base()
        {
            Type = "GenericList";
            // The constructor sets a default search icon, so a new list starts with one even
            // though the option itself defaults to empty.
            optionsDef.SearchIcon = "torlafen torlafen-icon-search";
        }       

        public partial class ListOptionsDef
        {
            private List<ListColumnDef> colDefs = new List<ListColumnDef>();

            public bool CanToggleAllSelection { get; set; } = true;

            public bool CanSearch { get; set; } = true;

            public bool ShowColHeaders { get; set; } = true;

            /// <summary>
            /// The private setter keeps the list instance fixed; callers change its contents
            /// instead.
            /// </summary>
            public List<string> SearchedColumns { get; private set; } = new List<string>();
            public string CanDragRowColName { get; set; } = string.Empty;
            public bool CanReorder { get; set; }
            public bool HasBorder { get; set; }
            public string RowDisabledColName { get; set; } = string.Empty;
            public string SearchPlaceholderText { get; set; } = string.Empty;
            public string SearchIcon { get; set; } = string.Empty;
            public List<ListColumnDef> ColumnDefs => colDefs;

            public ListColumnDef AddColumnDefinition(ColumnType aColType, string cellTextColName, string cellSubTextColName = "", string cellInfoColName = "", 
                string columnHeaderText = "", bool bEditable = false)
            {
                // The new column is added to ColumnDefs in call order and is also returned so the
                // caller can keep using it.
                ListColumnDef colDef = new ListColumnDef(aColType, cellTextColName, cellSubTextColName, cellInfoColName, columnHeaderText, bEditable);
                colDefs.Add(colDef);
                return colDef;
            }

            private const string ImageDefinitionDelimeter = "_imgdel_";
            public static string CreateImageDefinitionString(string imageName, string imageSource, string imageSize)
            {
                // For example, ("logo", "res", "16") gives "logo_imgdel_res_imgdel_16".
                return $"{imageName}{ImageDefinitionDelimeter}{imageSource}{ImageDefinitionDelimeter}{imageSize}";
            }

            public static (string imageName, string imageSource, string imageSize) GetImageDefinitionFromString(string imageDefStr)
            {
                // The input must split into at least three parts. A string with fewer than two
                // delimiters makes the indexing throw IndexOutOfRangeException.
                var arStr = imageDefStr.Split(ImageDefinitionDelimeter);
                return (arStr[0], arStr[1], arStr[2]);
            }

            public enum ColumnType
            {
                Image,
                Boolean,
                Text,
            }

            public partial class ListColumnDef
            {
                internal ListColumnDef(ColumnType aColType, string cellValueColName, string cellSubTextColName = "", string cellInfoColName = "",
                string columnHeaderText = "", bool bEditable = false)
                {
                    Type = aColType;
                    CellValueColName = cellValueColName;
                    CellSubTextColName = cellSubTextColName;
                    CellInfoColName = cellInfoColName;
                    ColumnHeaderText = columnHeaderText;
                    Editable = bEditable;
                }

                public const string BoolIdDel = "_bi_";
                public const string BoolDesignIdDel = "_bidt_";
                public const string BoolColName = "Selected";
                public ColumnType Type { get; private set; }
                public string CellValueColName { get; private set; }
                public string CellSubTextColName { get; private set; }
                public string CellInfoColName { get; private set; }
                public string ColumnHeaderText { get; private set; }
                public bool Editable { get; private set; }

                /// <summary>
                /// For CellValueColName "Selected" and row 3, runtime gives "Selected_bi_3", and
                /// design time with control "List1" gives "List1Selected_bidt_3". The invariant
                /// culture keeps the row digits the same under any current culture.
                /// </summary>
                public string GetCheckBoxControlId(int rowId, bool bDesignTime, string aControlName)
                {
                    if (bDesignTime)
                    {
                        return $"{aControlName}{CellValueColName}{BoolDesignIdDel}{rowId.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                    }
                    else
                        return $"{CellValueColName}{BoolIdDel}{rowId.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                }

                /// <summary>
                /// This reverses GetCheckBoxControlId, and bDesignTime must match the flag used to
                /// build the id.
                /// </summary>
                public static string GetBoolColumnName(string aControlId, int rowId, bool bDesignTime, string aControlName)
                {
                    if (!bDesignTime)
                    {
                        // Every occurrence of the row suffix is removed, so "Selected_bi_3" with
                        // row 3 gives "Selected".
                        return aControlId.Replace($"{BoolIdDel}{rowId.ToString(System.Globalization.CultureInfo.InvariantCulture)}", "");
                    }
                    else
                    {
                        var colName = aControlId.Replace($"{BoolDesignIdDel}{rowId.ToString(System.Globalization.CultureInfo.InvariantCulture)}", "");
                        // From "List1Selected" the control-name prefix "List1" is stripped to give
                        // "Selected". If the control name is empty or is not a prefix, the name is
                        // returned as it is.
                        return !string.IsNullOrEmpty(aControlName) && colName.StartsWith(aControlName, StringComparison.Ordinal)
                            ? colName.Substring(aControlName.Length)
                            : colName;
                    }
                }
            }
        }
    }
}
