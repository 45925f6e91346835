using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxAutocomplete
{
    /// <summary>
    /// Autocomplete settings; further members come from DxBaseControlClientModel. SearchEnabled and
    /// ShowDropDownButton start as true, and SearchExpr and ValueExpr start as "value". Data items
    /// therefore need a "value" member unless those two are changed.
    /// </summary>
    public class DxAutoCompleteClientModel : DxBaseControlClientModel
    {
        /// <summary>
        /// Built-in button names. Buttons is object[] so these names can sit in it beside button
        /// objects.
        /// </summary>
        public const string StandardButton_DropDown = "dropDown";
        public const string StandardButton_Clear = "clear";
        /// <summary>
        /// SearchMode values. "startswith" is all lowercase and must keep that spelling.
        /// </summary>
        public const string SearchMode_StartsWith = "startswith";
        public const string SearchMode_Contains = "contains";

        /// <summary>
        /// Gets or sets the selectbox's placeholder text.
        /// </summary>
        public string Placeholder { get; set; }

        /// <summary>
        /// An array of buttons available in the component.
        /// </summary>
        public object[] Buttons { get; set; }
        /// <summary>
        /// Height and Width are strings, unlike the integer TabIndex.
        /// </summary>
        public string Height { get; set; }
        public string Width { get; set; }
        public int? TabIndex { get; set; }
        /// <summary>
        /// Maps attribute name to attribute value for the widget's element.
        /// </summary>
        public IDictionary<string, string> ElementAttr { get; set; }
        /// <summary>
        /// The text displayed next to the selectbox.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The text that appears in the selectbox when it is empty.
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// Typed as object, so the value isn't tied to one data type.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The number of characters that must be entered before searching starts.
        /// </summary>
        public int? MinSearchLength { get; set; }

        /// <summary>
        /// The time interval before search begins.
        /// </summary>
        public int? SearchTimeout { get; set; }

        /// <summary>
        /// Enabling search for the widget.
        /// </summary>
        public bool? SearchEnabled { get; set; } = true;

        /// <summary>
        /// Name of property to get data for search.
        /// </summary>
        public string SearchExpr { get; set; } = "value";

        /// <summary>
        /// Name of property that provides the widget's value.
        /// </summary>
        public string ValueExpr { get; set; } = "value";

        /// <summary>
        /// Method for matching search expression and value.
        /// </summary>
        public string SearchMode { get; set; }

        /// <summary>
        /// The widget data source.
        /// </summary>
        public object DataSource { get; set; }

        /// <summary>
        /// Gets or sets text that is shown in widget when data source is empty.
        /// </summary>
        public string NoDataText { get; set; }

        /// <summary>
        /// Groups elements by key property 
        /// </summary>
        public bool? Grouped { get; set; }

        /// <summary>
        /// Makes the Clear button visible in the component.
        /// </summary>
        public bool? ShowClearButton { get; set; }

        /// <summary>
        /// Shows the DropDown button in the component.
        /// </summary>
        public bool? ShowDropDownButton { get; set; } = true;

        /// <summary>
        /// Allows the user to enter and use a custom value in the component that is not present in the Data Source.
        /// </summary>
        public bool? AcceptCustomValue { get; set; }

        /// <summary>
        /// Options of the drop-down popup.
        /// </summary>
        public DxPopupClientModel DropDownOptions { get; set; }

        /// <summary>
        /// Holds the handler's name as text rather than a delegate, so it can travel in the
        /// serialized settings.
        /// </summary>
        public string ValueChangedEventName { get; set; }
    }
}
