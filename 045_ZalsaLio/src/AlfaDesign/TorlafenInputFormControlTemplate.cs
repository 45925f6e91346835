/*
 * Describes one input-form control as a class of public fields. Each field carries an AlfaDMember
 * attribute that pairs a display label with a second name and may set editing options: read-only
 * in expand mode, a text editor type, a converter flag, or a group.
 */
using System;
using BellaTra;
using AlfaCore;
using QuanoLix;

namespace AlfaDesign
{
	/// <summary>
	/// Represents the class definition for TorlafenInputFormControl.
	/// </summary>
	[AlfaClass("AlfaDesignTemplate")]
	public class AlfaInputFormControlTemplate
	{
    [AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
    public string name;

    [AlfaDMember("Caption", "Caption", EditorType = typeof(AlfaPropGridTextEditor))]
    public string aText;

    [AlfaDMember("Hint", "Hint", EditorType = typeof(AlfaPropGridTextEditor))]
    public string hint;

    /// <summary>
    /// The attribute's second name is FormType, which differs from the field name.
    /// </summary>
    [AlfaDMember("Control Type", "FormType", EditInExpand = ExpandEditModes.ReadOnly)]
    public string type;

    /// <summary>
    /// subType and propName are the only fields in this class that set HasConverter.
    /// </summary>
    [AlfaDMember("Sub-Type", "SubType", HasConverter = true)]
    public string subType;

    [AlfaDMember("Property", "PropertyName", HasConverter = true)]
    public string propName;

    [AlfaDMember("Value Type", "ValueType")]
    public AlfaValueType valueType;

    [AlfaDMember("Disabled for Object", "DisabledForObject")]
    public bool bDisabledForObject;

    [AlfaDMember("Disabled as Text", "DisabledAsText")]
    public bool bDisabledAsText;

    [AlfaDMember("Read-Only", "ReadOnly")]
    public bool bReadOnly;

    [AlfaDMember("Range", "Range", EditorType = typeof(AlfaPropGridTextEditor))]
    public string range;

    /// <summary>
    /// size and format are the only fields placed in the Coordinates group.
    /// </summary>
    [AlfaDMember("Size", "Size", Group = "Coordinates")]
    public int size;

    [AlfaDMember("Format", "Format", Group = "Coordinates")]
    public string format;

    [AlfaDMember("Value", "Value", EditorType = typeof(AlfaPropGridTextEditor))]
    public string aValue;
	}
}
