/*
 * Models a checkbox control that can also render as a switch. Setting Style keeps the raw value
 * and also rewrites the inherited control type, so the two always change together.
 */
using System;

namespace MibeNor.Model.Response
{

public partial class CheckBoxModel : AlfaControlModelBase
{	
	public CheckBoxModel() : base()
	{
		controlModelType = "CheckBox";
	}

	public Boolean Checked
	{
		get { return _checked; }
		set { _checked = value; }
	}
	
	public bool DisableSwitchOnOffTexts
	{   
	    get { return _disableSwitchOnOffTexts; }
	    set { _disableSwitchOnOffTexts = value; }
	}
	
	/// <summary>
	/// It can be "CheckBox" or "Switch".
	/// </summary>
	public string Style
	{
        get { return _style; }
        set 
        {
            _style = value;
            // Only the exact string CheckBox keeps the CheckBox type. The value checkbox, a null,
            // or any other value gives Switch.
            controlModelType = value == "CheckBox" ? "CheckBox" : "Switch";
        }
	}
	
	#region Fields
	private bool _checked;
	
	private bool _disableSwitchOnOffTexts;

	private string _style = "CheckBox";
	#endregion
}

}
