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

        /// <summary>Name of the control that shows a report's result data set (only written, so the value is its name).</summary>
        public const string DataSetName = "DataSet";

        /// <summary>Source of a selector-based object view that shows any object (only written, so the value is its name).</summary>
        public const string GenericObjectViewer = "GenericObjectViewer";

        #region Sub types

        public const string DataSet = "DataSet";
        public const string DataTable = "DataTable";
        public const string View = "View";
        public const string PUBLICATION = "Publication";
        public const string EmbeddedHtml = "EmbeddedHtml";
        public const string ExternalHtml = "ExternalHtml";
        /// <summary>Sub type of the control that opens the view's diagram in the designer (AlfaView hides it outside data entry mode).</summary>
        public const string OPENDIAGRAM = "OpenDiagram";

        /// <summary>
        /// Sub types of input controls, written into SubType by name.
        /// </summary>
        public enum SubTypes
        {
            StringEnum,
            InputSearch,
            /// New members: kinds of their own that the callers name and no existing member holds.
            BusinessGraphics = 2,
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

        /// <summary>
        /// A free marker a user of the definition sets for its own purpose, e.g.
        /// ControlDefTagForViewControlSettingsDialog while the control is offered in the view control
        /// settings dialog (ToString then shows the caption too). Not serialized.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// The name the control had before GenerateControlName prefixed it; null or empty while the
        /// control was never renamed (GetControlOriginalName then returns Name).
        /// </summary>
        public string OriginalName { get; set; }

        #region Type names for callers that write them by name

        /// <summary>The values of Type, named like the control types (ControlTypeNames).</summary>
        public static class Types
        {
            public const string Panel = ControlTypeNames.Panel;
            public const string Button = BUTTON;
            public const string Edit = EDIT;
            public const string ComboBox = COMBOBOX;
            public const string GroupBox = GROUPBOX;
            public const string StaticText = STATIC_TEXT;
            public const string Picture = ControlTypeNames.Picture;
            public const string RadioButtonGroup = ControlTypeNames.RadioButtonGroup;
            public const string Presentation = PRESENTATION;
        }

        /// <summary>The same values of Type; callers also take them by nameof.</summary>
        public static class ControlTypes
        {
            public const string Panel = PANEL;
            public const string Button = BUTTON;
        }

        /// <summary>The same values of Type.</summary>
        public static class AlfaControlTypes
        {
            public const string Panel = PANEL;
            public const string Button = BUTTON;
            public const string Presentation = PRESENTATION;
            public const string Legend = ControlTypeNames.Legend;
        }

        /// <summary>The values of SubType of a presentation control.</summary>
        public static class AlfaControlSubTypes
        {
            public const string DataSet = AlfaControlDef.DataSet;
        }

        /// <summary>
        /// Values of Source of a presentation control: the name of the view definition's
        /// presentation object it shows (inferred from Design_POSettingsSubViewFactory, which adds
        /// a presentation object named "PO" beside the control whose Source is PO).
        /// </summary>
        public static class AlfaControlSource
        {
            public const string PO = "PO";
        }

        /// <summary>The values of Dock; callers take them by nameof.</summary>
        public static class DockStyle
        {
            public const string Top = TOP;
            public const string Bottom = BOTTOM;
            public const string Fill = FILL;
        }

        #endregion
    }
}
