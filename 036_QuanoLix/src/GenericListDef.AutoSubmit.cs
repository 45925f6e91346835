namespace QuanoLix
{
    public partial class GenericListDef
    {
        public partial class ListOptionsDef
        {
            /// <summary>
            /// Adds a column like the other overload and marks whether a change of its cell submits
            /// at once (inferred from the comment at the call in DataWorkbenchCustomizeColumnsFactory:
            /// "each toggle submit[s] at once instead of waiting for the Update button").
            /// autoSubmit has no default, so calls without it keep resolving to the other overload.
            /// </summary>
            public ListColumnDef AddColumnDefinition(ColumnType aColType, string cellTextColName, bool autoSubmit, string cellSubTextColName = "", string cellInfoColName = "",
                string columnHeaderText = "", bool bEditable = false)
            {
                ListColumnDef colDef = AddColumnDefinition(aColType, cellTextColName, cellSubTextColName, cellInfoColName, columnHeaderText, bEditable);
                colDef.AutoSubmit = autoSubmit;
                return colDef;
            }

            public partial class ListColumnDef
            {
                /// <summary>
                /// True when a change of the column's cell (e.g. a checkbox toggle) is submitted at once.
                /// </summary>
                public bool AutoSubmit { get; internal set; }
            }
        }
    }
}
