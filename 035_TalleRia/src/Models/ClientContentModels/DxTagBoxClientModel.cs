/*
 * Configures a multi-value tag picker whose selectable items come from DataSource as list items.
 * Like the select box model, it defaults ValueExpr to key and DisplayExpr to value. It also starts
 * with Multiline set to false and SearchMode set to startswith. The selection can be held both in
 * Value and in SelectedItemKeys.
 */
using DevExtreme.AspNet.Mvc;
using System.Collections.Generic;


namespace TalleRia.Models.ClientContentModels
{
    public class DxTagBoxClientModel : DxBaseControlClientModel
    {
        public bool? AcceptCustomValue { get; set; }
        public string Height
        {
            get;
            set;
        }
        public string Label
        {
            get;
            set;
        }
        public string ValueExpr
        {
            get;
            set;
        } = "key";
        public string DisplayExpr
        {
            get;
            set;
        } = "value";
        public IList<DxListItemClientModel> DataSource
        {
            get;
            set;
        }
        /// <summary>
        /// An explicit false rather than null, so this option is set on every new instance.
        /// </summary>
        public bool? Multiline { get; set; } = false;



        public IList<string> SelectedItemKeys
        {
            get;
            set;
        }
        public object[] Buttons { get; set; }

        public string Placeholder { get; set; }
        public bool? ShowClearButton { get; set; }
        public bool? ShowSelectionControls { get; set; }
        public string Text { get; set; }
        public string NoDataText { get; set; }
        public int? TabIndex { get; set; }
        public object Value
        {
            get;
            set;
        }
        /// <summary>
        /// An int here while Height is a string, so width can only be given as a plain number.
        /// </summary>
        public int? Width { get; set; }


        public string SelectAllText
        {
            get;
            set;
        }
        public bool? SearchEnabled { get; set; }
        public string SearchExpr { get; set; }
        public const string SearchMode_StartsWith = "startswith";
        public const string SearchMode_Contains = "contains";
        /// <summary>
        /// Defaults to the startswith constant. In the select box model, search mode starts null
        /// instead.
        /// </summary>
        public string SearchMode { get; set; } = SearchMode_StartsWith;


        /// <summary>
        /// A plain string with no constants declared for it in this class.
        /// </summary>
        public string SelectionMode { get; set; } 
        public const string ApplyValueMode_Instantly = "instantly";
        /// <summary>
        /// Instantly is the only apply mode constant declared. Any other string passes unchecked.
        /// </summary>
        public string ApplyValueMode { get; set; } 
        public int? MaxDisplayedTags { get; set; }
        public bool? ShowMultiTagOnly { get; set; }

        public DxPopupClientModel DropDownOptions { get; set; }
        public IDictionary<string, string> ElementAttr { get; set; }
        public string Name { get; set; }
    }
}
