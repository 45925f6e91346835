using System;
using BellaTra;
using TorlafenCore;
using QuanoLix;

namespace ZalsaLio
{
	/// <summary>
	/// Represents the class definition for TorlafenInputFormControl.
	/// </summary>
	[TorlafenClass("ZalsaLioTemplate")]
	public class TorlafenInputFormControlTemplate
	{
    /// <summary>
    /// Marked DoNotUse like the control type below, so the control's identity is not changed while
    /// it is expanded inside the form's control list.
    /// </summary>
    [TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.DoNotUse)]
    public string name;

    /// <summary>
    /// Uses the multi-line text editor, so the caption may hold line breaks.
    /// </summary>
    [TorlafenDMember("Caption", "Caption", EditorType = typeof(TorlafenPropGridTextEditor))]
    public string aText;

    [TorlafenDMember("Hint", "Hint", EditorType = typeof(TorlafenPropGridTextEditor))]
    public string hint;

    /// <summary>
    /// The display key is "FormType", the same key as the form's own type member, but here the
    /// value is held as a free string.
    /// </summary>
    [TorlafenDMember("Control Type", "FormType", EditInExpand = ExpandEditModes.DoNotUse)]
    public string type;

    /// <summary>
    /// HasConverter means a converter supplies the allowed choices, not free text.
    /// </summary>
    [TorlafenDMember("Sub-Type", "SubType", HasConverter = true)]
    public string subType;

    /// <summary>
    /// Goes through a converter too, so the choices can come from the object class of the form.
    /// </summary>
    [TorlafenDMember("Property", "PropertyName", HasConverter = true)]
    public string propName;

    [TorlafenDMember("Value Type", "ValueType")]
    public TorlafenValueType valueType;

    [TorlafenDMember("Disabled for Object", "DisabledForObject")]
    public bool bDisabledForObject;

    [TorlafenDMember("Disabled as Text", "DisabledAsText")]
    public bool bDisabledAsText;

    [TorlafenDMember("Read-Only", "ReadOnly")]
    public bool bReadOnly;

    /// <summary>
    /// This is free text, and no format for it is enforced here.
    /// </summary>
    [TorlafenDMember("Range", "Range", EditorType = typeof(TorlafenPropGridTextEditor))]
    public string range;

    /// <summary>
    /// Grouped under "Coordinates" with format. An unset size stays 0.
    /// </summary>
    [TorlafenDMember("Size", "Size", Group = "Coordinates")]
    public int size;

    [TorlafenDMember("Format", "Format", Group = "Coordinates")]
    public string format;

    [TorlafenDMember("Value", "Value", EditorType = typeof(TorlafenPropGridTextEditor))]
    public string aValue;
	}
}
