using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of the client drop-down box: a text field that opens a list (ListOptions) of the
    /// items in DataSource.
    /// </summary>
    public class DxDropDownBoxClientModel
    {
        public bool? AcceptCustomValue { get; set; }

        public IList<DxListItemClientModel> DataSource { get; set; }

        public string DisplayExpr { get; set; }

        public string ValueExpr { get; set; }

        /// <summary>
        /// The selected keys; a single key or a collection of keys.
        /// </summary>
        public object Value { get; set; }

        public string SelectionMode { get; set; }

        public string Placeholder { get; set; }

        public string NoDataText { get; set; }

        public bool? ShowClearButton { get; set; }

        public DxListClientModel ListOptions { get; set; }

        public DxPopupClientModel DropDownOptions { get; set; }

        public int? SelectedValueOffset { get; set; }

        public IDictionary<string, string> ElementAttr { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        public bool? Visible { get; set; }

        public string CheckedIconPath { get; set; }

        public string MaxSelectedItemsExceededErrorMessage { get; set; }

        /// <summary>
        /// How many items the drop-down shows when it is first loaded.
        /// </summary>
        public int? OnloadDropdownMaxItemsCount { get; set; }
    }
}
