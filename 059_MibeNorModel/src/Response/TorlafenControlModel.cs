/*
 * Defines the common shape of control models sent in responses, a table of control type strings,
 * and a few concrete controls. AlfaControlModelBase keeps each value in a protected field behind a
 * property, so subclass constructors set controlModelType directly: AnchorModel writes Anchor and
 * ButtonModel writes Button, matching the names in ClientControlModelTypes.
 * AppLinkControlModelBase sits between the base and AnchorModel and adds a link.
 * ClientControlModelTypes also offers two predicates that sort a type string into text input
 * kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNor.Model.Common;

namespace MibeNor.Model.Response
{

/// <summary>
/// Each control model starts with empty strings, tab index -1 and its own new rectangle, so these
/// values are not null unless a caller sets them so.
/// </summary>
public abstract class AlfaControlModelBase : ResponseModelPart
{
	public AlfaControlModelBase() : base() { }

    public Dictionary<string, string> Styles{get;set;} = new ();

	public Boolean NotImplemented
	{
		// Computed only from the runtime type, with no setter. It is true for NotImplementedModel,
		// PresentationNotImplementedModel and their subclasses, and false for every other control.
		get { return this is NotImplementedModel || this is PresentationNotImplementedModel; }
	}

	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	public string BriritorType
	{
		get { return briritorType; }
		set { briritorType = value; }
	}

	public string BriritorSubType
	{
		get { return briritorSubType; }
		set { briritorSubType = value; }
	}

	public string ControlModelType
	{
		get { return controlModelType; }
		set { controlModelType = value; }
	}

	public string Caption
	{
		get { return caption; }
		set { caption = value; }
	}

	public string Data
	{
		get { return data; }
		set { data = value; }
	}

	public string Placeholder
	{
		get { return placeholder; }
		set { placeholder = value; }
	}

    public bool UsePlaceHolder {get; set; }

	public string Tooltip
	{
    	    get { return tooltip; }
    	    set { tooltip = value; }
	}

	public bool Submit
	{
		get { return submit; }
		set { submit = value; }
	}

	public bool Mandatory { get; set; }

	public int TabIndex
	{
		get { return tabindex; }
		set { tabindex = value; }
	}

	public ControlRectangle Rectangle
	{
		get { return rect; }
		set { rect=value; }
	}

	public bool Invisible { get; set; }

	public bool Disabled { get; set; }

    #region Read Only Property for client    
    /// <summary>
    /// This property will be produce by client side adapter for future change. For Example: Change Readonly to ReadOnly 
    /// </summary>
    public string? EventsOwnerId {get;set;}
    public string? ControlContainerId {get;set;}
    /// <summary>
    /// Combine the CSs in the styles couple names and values via : and delimiter by ;
    /// </summary>
    public string StylesStr
    { 
        get {
            // Each pair becomes key:value, and the pairs are joined with semicolons in the order
            // the dictionary enumerates them, with no trailing semicolon: color red and width 10px
            // give color:red;width:10px. An empty dictionary gives an empty string, and a null
            // value leaves nothing after its colon.
            string collect = string.Join(";",Styles.Select(kvp=>kvp.Key+":"+kvp.Value));
            return collect;
        }
    }
     
    public bool IsUpdate {get;set;}
    #endregion

    protected bool submit;
	protected string name = string.Empty;
	protected string briritorType = string.Empty;
	protected string briritorSubType = string.Empty;
	protected string controlModelType = string.Empty;
	protected string caption = string.Empty;
	protected string data = string.Empty;
	protected string placeholder = string.Empty;
    protected string nativeValue = string.Empty;
	protected string tooltip = string.Empty;
	protected int tabindex = -1;
	/// <summary>
	/// Each instance gets its own rectangle, so two new controls never start out sharing one.
	/// </summary>
	protected ControlRectangle rect = new ControlRectangle();
	}
}

namespace MibeNor.Model.Response
{

public class ClientControlModelTypes
{
    public const string Button = "Button";

    public const string TextInput = "TextInput";

	public const string TextInputMultiline = "TextInputMultiline";

	public const string TextInputHtml = "TextInputHtml";

	public const string TextInputDropDown = "TextInputDropDown";

	public const string TextInputLookAhead = "TextInputLookAhead";

	public const string CheckBox = "CheckBox";

    /// <summary>
    /// Switch is the type CheckBoxModel reports for any Style other than CheckBox.
    /// </summary>
    public const string Switch = "Switch";
	public const string ComboBox = "ComboBox";

	public const string EditableComboBox = "EditableComboBox";

	public const string CheckedComboBox = "CheckedComboBox";

	public const string Icon = "Icon";

	public const string ListBox = "ListBox";

	public const string CheckedListBox = "CheckedListBox";

	public const string DatePicker = "DatePicker";

	public const string TimePicker = "TimePicker";

	public const string ColorPicker = "ColorPicker";

	public const string ValueControl = "ValueControl";

    public const string PropertyGroupControl = "PropertyGroupControl";

	public const string FilePicker = "FilePicker";

	public const string PicturePicker = "PicturePicker";

	public const string RadioGroup = "RadioGroup";

	public const string EditSearch = "EditSearch";

	public const string StaticText = "StaticText";

	public const string LineSeparator = "LineSeparator";

	public const string ClearFloating = "ClearFloating";

	public const string Anchor = "Anchor";

	public const string ReorderControl = "ReorderControl";

	public const string CheckedReorderControl = "CheckedReorderControl";

	public const string Panel = "Panel";

	public const string GroupBox = "GroupBox";

	public const string Presentation = "Presentation";

	public const string FlowPanel = "FlowPanel";

	public const string LifeCycleEditor = "LifeCycleEditor";

	public const string Legend = "Legend";

	public const string Slider = "Slider";

	public const string EventNotificationsBox = "EventNotificationsBox";

	public const string EventNotificationItem = "EventNotificationItem";

	public const string DataQualityFindingItem = "DataQualityFindingItem";

	public const string EventNotificationCenter = "EventNotificationCenter";

	public const string DataQualityFindingsControl = "DataQualityFindingsControl";

    public const string Accordion = "Accordion";

    public const string GenericList = "GenericList";

	public const string CompositeText = "CompositeText";

	public const string Toast = "Toast";
    
	public const string Shapes = "Shapes";

    #region Widgets    
    public const string WidgetPresentation = "WidgetPresentation";
    public const string WidgetPicture = "WidgetPicture";
    public const string WidgetText = "WidgetText";
    public const string AdaptiveCardWidget = "AdaptiveCardWidget";
    #endregion

    /// <summary>
    /// TextHtml and EmbeddedHtml are spelled in lowercase and with a hyphen, unlike the other
    /// entries. Neither counts as a text input for IsTextInput.
    /// </summary>
    public const string TextHtml = "texthtml";

	public const string EmbeddedHtml = "embedded-html";

	public const string HtmlView = "HtmlView";

	public const string DDColorPicker = "DDColorPicker";

	public const string FilterBuilder = "FilterBuilder";

	public const string SearchControl = "SearchControl";

    public const string NotImplemented = "NotImplemented";

    /// <summary>
    /// Uses == string equality, which is ordinal and case-sensitive: TextInputHtml returns true,
    /// while textinput or null returns false. Exactly five types qualify.
    /// </summary>
    public static bool IsTextInput(string modelType)
    {
        bool result = false;
        if (modelType == TextInput ||
            modelType == TextInputMultiline ||
            modelType == TextInputLookAhead ||
            modelType == TextInputDropDown ||
            modelType == TextInputHtml)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Both qualifying types also pass IsTextInput, so a multiline result implies a text input but
    /// not the reverse: TextInputLookAhead is a text input yet returns false here.
    /// </summary>
    public static bool IsTextInputMultiline(string modelType)
    {
        bool result = false;
        if (modelType == TextInputMultiline || 
            modelType == TextInputHtml)
        {
            result = true;
        }
        return result;
    }
}

}

namespace MibeNor.Model.Response
{

public class AnchorModel : AppLinkControlModelBase
{
	public AnchorModel() : base()
	{
		controlModelType = "Anchor";
	}
}

}

namespace MibeNor.Model.Response
{

public class AppLinkControlModelBase : AlfaControlModelBase
{
	public AppLinkControlModelBase() : base() { }

	/// <summary>
	/// Link starts empty. The base constructor sets no control type, so a plain
	/// AppLinkControlModelBase reports an empty ControlModelType.
	/// </summary>
	public string Link
	{
    	    get { return _link; }
    	    set { _link = value; }
	}

	protected string _link = string.Empty;
}

}

namespace MibeNor.Model.Response
{
	public class ButtonModel : AlfaControlModelBase
	{
		public ButtonModel() : base()
		{
			controlModelType = "Button";
		}
					
		public String? CommandServerEventName { get; set; }

		#region Properties
		public ClientSideActionModel? ClientSideAction { get; set; }

		/// <summary>
		/// A nullable bool, so null leaves the default-button choice unset, which is distinct from
		/// an explicit false.
		/// </summary>
		public Boolean? IsDefaultButton { get; set; }
		#endregion
	}
}
