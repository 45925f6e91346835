/*
 * Carries the configuration for a searchable single-value picker whose items come from DataSource.
 * DisplayExpr and ValueExpr default to the field names value and key, and search and the drop-down
 * button start enabled. Every other option stays null until a caller sets it. Nullable bools and
 * ints keep an unset option distinct from false or zero.
 */
using DevExtreme.AspNet.Mvc;
using System.Collections.Generic;


namespace TalleRia.Models.ClientContentModels
{
    public class DxSelectBoxClientModel : DxBaseControlClientModel
    {
        public string Label
        {
            get;
            set;
        }

        public string Hint { get; set; }


        /// <summary>
        /// Typed as object, so a value of any key type can be stored.
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        public int? MinSearchLength
        {
            get;
            set;
        }
        public int? SearchTimeout
        {
            get;
            set;
        }
        public string Placeholder { get; set; }

        public string SearchExpr
        {
            get;
            set;
        }
        /// <summary>
        /// With the defaults, each item shows its value field and is identified by its key field.
        /// Both are field names, not data.
        /// </summary>
        public string DisplayExpr
        {
            get;
            set;
        } = "value";
        public string ValueExpr
        {
            get;
            set;
        } = "key";
        public IList<DxSelectBoxItemClientModel> DataSource
        {
            get;
            set;
        }
        public IDictionary<string, string> ElementAttr
        {
            get;
            set;
        }
        public const string SearchMode_StartsWith = "startswith";
        public const string SearchMode_Contains = "contains";
        /// <summary>
        /// Meant to take one of the two SearchMode constants. It starts null, so no mode is chosen
        /// here.
        /// </summary>
        public string SearchMode { get; set; }
        public const string StandardButton_DropDown = "dropDown";
        public const string StandardButton_Clear = "clear";
        /// <summary>
        /// An object array, so it can mix the StandardButton name strings with button objects such
        /// as DxSelectBoxButtonClientModel.
        /// </summary>
        public object[] Buttons { get; set; }
        public string NoDataText { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public int? TabIndex { get; set; }
        public bool? Grouped { get; set; }
        public bool? SearchEnabled { get; set; } = true;
        public bool? ShowDropDownButton { get; set; } = true;
        public bool? ShowClearButton { get; set; }
        public bool? AcceptCustomValue { get; set; }
        public DxPopupClientModel DropDownOptions { get; set; }
        public string ValueChangedEventName { get; set; }
        public string Text { get; set; }
    }
}
