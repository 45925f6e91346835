/*
 * Defines a string constant for each kind of control, so control types can be stored and compared
 * as text, and marks three of them as panels. IsPanelControl holds the only logic: it looks a name
 * up in a private array built from the Panel, FlowPanel and TableLayoutPanel constants and reports
 * whether it was found.
 */
using System;

namespace QuanoLix
{
	public static class ControlTypeNames
	{
		/// <summary>
		/// Each constant's value is spelled exactly like its identifier, so a type name read back
		/// as text matches one of these fields by plain string equality.
		/// </summary>
		public const string Button           = "Button";
		public const string CheckBox         = "CheckBox";
		public const string CheckedComboBox  = "CheckedComboBox";
		public const string CheckedListBox   = "CheckedListBox";
		public const string CheckedReorderControl = "CheckedReorderControl";
		public const string ComboBox         = "ComboBox";
		public const string DataGrid         = "DataGrid";
		public const string DevExpressDashboard        = "DevExpressDashboard";
		public const string EditableComboBox = "EditableComboBox";
		public const string Edit             = "Edit";
		public const string EditSearch       = "EditSearch";
		public const string RoleEditSearch   = "RoleEditSearch";
		public const string TimePicker		 = "TimePicker";
		public const string FileSelector     = "FileSelector";
		public const string FlowPanel        = "FlowPanel";
		public const string GroupBox         = "GroupBox";
		public const string GVPicture        = "GVPicture";
		public const string GVText           = "GVText";
		public const string Icon             = "Icon";
		public const string LifecycleEditor  = "LifecycleEditor";
		public const string ListBox          = "ListBox";
		public const string Memo             = "Memo";
		public const string Page			 = "Page";
		public const string Panel            = "Panel";
		public const string Picture          = "Picture";
		public const string Presentation     = "Presentation";
		public const string PropertyGrid     = "PropertyGrid";
		public const string RadioButton      = "RadioButton";
		public const string RadioButtonGroup = "RadioButtonGroup";
		public const string ReorderControl   = "ReorderControl";
		public const string Slider           = "Slider";
		public const string StaticText       = "StaticText";
		public const string Tab              = "Tab";
		public const string TableLayoutPanel = "TableLayoutPanel";
		public const string ValueControl     = "ValueControl";
		public const string WidgetPicture    = "WidgetPicture";
		public const string WidgetText       = "WidgetText";
		public const string Html			= "Html";
		public const string UrlEditor		= "UrlEditor";
		public const string SimpleTab		 = "SimpleTab";
		public const string Legend		     = "Legend";
		public const string EventNotificationsBox	= "EventNotificationsBox";
		public const string EventNotificationItem	= "EventNotificationItem";
		public const string EventNotificationCenter	= "EventNotificationCenter";
		public const string Accordion        = "Accordion";
		public const string GenericList 	 = "GenericList";
		public const string DataQualityFindingsControl = "DataQualityFindingsControl";
		public const string DDColorPicker	 = "DDColorPicker";
		public const string FilterBuilder = "FilterBuilder";
		public const string SearchControl = "SearchControl";
		public const string TableOfContent = "TableOfContent";
		public const string ClearAll       = "ClearAll";

		// List of panel control names
		private readonly static string[] _panelControls  = 
		{
			Panel,
			FlowPanel,
			TableLayoutPanel
		};

		/// <summary>
		/// Returns true only for Panel, FlowPanel or TableLayoutPanel; any other name, a name with
		/// different letter case, or null gives false.
		/// </summary>
		public static bool IsPanelControl(string aControlType)
		{
			// Array.IndexOf compares with string equality, which is ordinal and case-sensitive,
			// and returns -1 when nothing matches, so "panel" or "Panel " fails the test.
			return (Array.IndexOf(_panelControls, aControlType) >= 0);
		}

	} // ControlTypeNames
}
