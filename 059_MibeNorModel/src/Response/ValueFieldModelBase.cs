/*
 * Holds a field's value and its display data for the client: raw and formatted text, colors,
 * icons, hint, link data, range and multi-select selections, object selector mode, upload limits
 * and a dropdown item limit. LinkTarget is left out of System.Text.Json output, while the rest are
 * plain settable members. Many flags are nullable, so unset can be told apart from false.
 */
using MibeNor.Model.UITheme;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class ValueFieldModelBase
    {
        #region SERVER-ONLY PROPERTIES:

        /// <summary>
        /// This JsonIgnore is the System.Text.Json attribute; Newtonsoft.Json does not read it.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string LinkTarget { get; set; } = "";

        #endregion
        #region PROPERTIES USED BY CLIENT
        /// <summary>
        /// Typed as object, so one model can carry values of any type.
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public string FormattedDateTimeText { get; set; }
        public bool UseTextForDisplay { get; set; } = false;
        public bool? IsEditable
        {
            get;
            set;
        }
        public string BgColor
        {
            get;
            set;
        }
        public string FgColor
        {
            get;
            set;
        }
        public string BorderColor
        {
            get;
            set;
        }

        public string Placeholder { get; set; } = string.Empty;

        public string Hint { get; set; } = string.Empty;

        /// <summary>
        /// A public field, not a property, defaulting to "Regular".
        /// </summary>
        public string HintType = "Regular";

        public string IconPath
        {
            get;
            set;
        }

        /// <summary>
        /// List of icons to support multiple icons for user and personal filter
        /// </summary>
        public List<string> IconPaths { get; set; }

        public bool? MayHaveIcon { get; set; }

        /// <summary>
        /// Nullable but starts false, unlike MayHaveIcon, which starts null.
        /// </summary>
        public bool? IsRange { get; set; } = false;

        public bool? RichTextSupport { get; set; } = false;

        public bool? IsColor { get; set; } = false;
        public bool? IsPicture { get; set; } = false;
        public bool? IsUrl { get; set; } = false;

        public string[] RefUrls
        {
            get;
            set;
        }
        public string Href
        {
            get;
            set;
        }
        public string IconAltText
        {
            get;
            set;
        }


        public string NativeValue
        {
            get;
            set;
        }

        public string NativeHtmlValue { get; set; }

        public bool IsMultiSelect
        {
            get;
            set;
        }

        /// <summary>
        /// Range selections are kept both as indexes and as values; nothing here keeps the two
        /// lists in step, and both start null.
        /// </summary>
        public List<int> RangeSelectedIndexes
        {
            get;
            set;
        }

        public List<string> RangeSelectedValues
        {
            get;
            set;
        }
        /// <summary>
        /// Only the last four members have explicit numbers; TenantSelectorDefinedForClass is 3,
        /// one past SelectorWithAdvancedSearch's implicit 2, so the values run 0 to 6 with no gap.
        /// </summary>
        public enum ObjectSelectorModes
        {
            None = 0,
            SimpleSelector,
            SelectorWithAdvancedSearch,
            TenantSelectorDefinedForClass = 3,
            SelectorDefined = 4,
            SearchComboFullscreen = 5,
            SearchComboDropdown = 6,
        }
        public ObjectSelectorModes? ObjectSelectorMode { get; set; }

        /// <summary>
        /// No restrictions object is created here; it stays null until set.
        /// </summary>
        public FileUploadRestrictionsModel UploadRestrictions { get; set; }

        /// <summary>
        /// Property to set the item count limit for the dropdown, if count of items exceeds, if count of items exceeds will show error message to user.
        /// </summary>
        public int? OnloadDropdownMaxItemsCount { get; set; } = null;

        /// <summary>
        /// Property to get the onload dropdown max items count excceded error message to user from server.
        /// </summary>
        public string MaxSelectedItemsExceededErrorMessage { get; set; }
        #endregion
    }
}
