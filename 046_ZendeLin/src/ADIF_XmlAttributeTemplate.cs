using TorlafenCore.Events;

namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF xml atribute.
/// </summary>
[TorlafenClass("TorlafenDesignTemplate")]
public class ADIF_XmlAttributeTemplate
{
	#region data members
	/// <summary>
	/// Xml atribute name.
	/// </summary>
	[TorlafenDMember("Name", "Name", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? name;
	/// <summary>
	/// Xml atribute value.
	/// </summary>
	[TorlafenDMember("Value", "Value", EditInExpand = ExpandEditModes.NoboldOnly)]
	public string? value;
	#endregion data members
}
