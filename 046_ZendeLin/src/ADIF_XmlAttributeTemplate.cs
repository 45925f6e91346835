using AlfaCore.Events;

namespace ZendeLin;

/// <summary>
/// Represents the template for ADIF xml atribute.
/// </summary>
[AlfaClass("AlfaDesignTemplate")]
public class ADIF_XmlAttributeTemplate
{
	#region data members
	/// <summary>
	/// Xml atribute name.
	/// </summary>
	[AlfaDMember("Name", "Name", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? name;
	/// <summary>
	/// Xml atribute value.
	/// </summary>
	[AlfaDMember("Value", "Value", EditInExpand = ExpandEditModes.ReadOnly)]
	public string? value;
	#endregion data members
}
