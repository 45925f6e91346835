using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Control type names as the view code compares them with <see cref="AlfaControl.Type"/>.
	/// Each constant is the stored type string of <see cref="ControlTypeNames"/>, so the names stay
	/// exactly those saved in view definitions. The old top-level presentation kinds (DataSet,
	/// Diagram, AffinityMatrix, GanttDiagram) keep their former type strings.
	/// </summary>
	/// <remarks>
	/// Internal: other assemblies have their own ControlType (e.g. an enum of the questionnaire
	/// editor) and must not see this one beside it.
	/// </remarks>
	internal static class ControlType
	{
		public const string caPanel                     = ControlTypeNames.Panel;
		public const string caFlowPanel                 = ControlTypeNames.FlowPanel;
		public const string caGroupBox                  = ControlTypeNames.GroupBox;
		public const string Page                        = ControlTypeNames.Page;
		public const string caStaticText                = ControlTypeNames.StaticText;
		public const string caWidgetText                = ControlTypeNames.WidgetText;
		public const string caGvText                    = ControlTypeNames.GVText;
		public const string caIcon                      = ControlTypeNames.Icon;
		public const string caValueControl              = ControlTypeNames.ValueControl;
		public const string caEdit                      = ControlTypeNames.Edit;
		public const string caMemo                      = ControlTypeNames.Memo;
		public const string caEditableComboBox          = ControlTypeNames.EditableComboBox;
		public const string caRadioGroup                = ControlTypeNames.RadioButtonGroup;
		public const string caComboBox                  = ControlTypeNames.ComboBox;
		public const string caCheckBox                  = ControlTypeNames.CheckBox;
		public const string caTime                      = ControlTypeNames.TimePicker;
		public const string caEditSearch                = ControlTypeNames.EditSearch;
		public const string caRoleEditSearch            = ControlTypeNames.RoleEditSearch;
		public const string caFileSelector              = ControlTypeNames.FileSelector;
		public const string caCheckedListBox            = ControlTypeNames.CheckedListBox;
		public const string caReorder                   = ControlTypeNames.ReorderControl;
		public const string caCheckedReorder            = ControlTypeNames.CheckedReorderControl;
		public const string caListBox                   = ControlTypeNames.ListBox;
		public const string caList                      = ControlTypeNames.GenericList;
		public const string caPicture                   = ControlTypeNames.Picture;
		public const string caWidgetPicture             = ControlTypeNames.WidgetPicture;
		public const string caCheckedComboBox           = ControlTypeNames.CheckedComboBox;
		public const string caLifecycleEditor           = ControlTypeNames.LifecycleEditor;
		public const string caDDColorPicker             = ControlTypeNames.DDColorPicker;
		public const string caEventNotificationsBox     = ControlTypeNames.EventNotificationsBox;
		public const string caDataQualityFindingsControl = ControlTypeNames.DataQualityFindingsControl;
		public const string caUrlEditor                 = ControlTypeNames.UrlEditor;
		public const string caDataGrid                  = ControlTypeNames.DataGrid;
		public const string caSlider                    = ControlTypeNames.Slider;
		public const string caPresentation              = ControlTypeNames.Presentation;

		// Former top-level presentation kinds; AlfaControlDef turns them into Presentation with
		// this name as SubType when it reads an old definition.
		public const string caGanttDiagram              = "GanttDiagram";
		public const string caAffinityMatrix            = "AffinityMatrix";
		public const string caDiagram                   = "Diagram";
		public const string caDataSet                   = "DataSet";
	}
}
