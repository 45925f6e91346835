namespace QuanoLix
{
    public partial class AlfaControlDef
    {
        #region Control types

        public const string PANEL = "Panel";
        public const string BUTTON = "Button";
        public const string EDIT = "Edit";
        public const string EDITSEARCH = "EditSearch";
        public const string MEMO = "Memo";
        public const string COMBOBOX = "ComboBox";
        public const string CHECKBOX = "CheckBox";
        public const string CHECKEDCOMBOBOX = "CheckedComboBox";
        public const string CHECKEDLISTBOX = "CheckedListBox";
        public const string STATIC_TEXT = "StaticText";
        public const string GROUPBOX = "GroupBox";
        public const string PAGE = "Page";
        public const string TAB = "Tab";
        public const string SIMPLETAB = "SimpleTab";
        public const string PRESENTATION = "Presentation";
        public const string HTML = "Html";

        #endregion Control types

        #region Sub types

        public const string DataSet = "DataSet";
        public const string DataTable = "DataTable";
        public const string View = "View";
        public const string PUBLICATION = "Publication";
        public const string EmbeddedHtml = "EmbeddedHtml";
        public const string ExternalHtml = "ExternalHtml";

        /// <summary>
        /// Sub types of input controls, written into SubType by name.
        /// </summary>
        public enum SubTypes
        {
            StringEnum,
            InputSearch
        }

        #endregion Sub types

        #region Dock values

        public const string TOP = "Top";
        public const string BOTTOM = "Bottom";
        public const string FILL = "Fill";

        #endregion Dock values

        /// <summary>
        /// Prefix of a Source that names an external address, e.g. "Url:http://host/page".
        /// </summary>
        public const string UrlPrefix = "Url:";
    }
}
