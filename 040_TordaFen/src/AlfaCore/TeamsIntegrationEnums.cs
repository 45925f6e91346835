/*
 * Declares the endpoint names and permission levels that the endpoint settings read from XML; each
 * member's serialization names equal its own name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore 
{
	/// <summary>
	/// Have kept these unchanged in order to preserve compatibility
	/// </summary>
	public enum TeamsIntegrationEndpointNames
	{
		[EnumMember(Value = "openhrConnect")]
		[XmlEnum(Name = "openhrConnect")]
		openhrConnect,

		[EnumMember(Value = "openhrEmployee")]
		[XmlEnum(Name = "openhrEmployee")]
		openhrEmployee,

		[EnumMember(Value = "openhrPeople")]
		[XmlEnum(Name = "openhrPeople")]
		openhrPeople
	}

	[TypeConverter(typeof(QuanoLix.AlfaEnumWithDescriptionAttributeConverter<TeamsIntegrationPermissionTypes>))]
	public enum TeamsIntegrationPermissionTypes
	{
		/// <summary>
		/// As the zero value, None is also what Enum.TryParse leaves in PermissionType when the
		/// settings reader fails to parse a name.
		/// </summary>
		[EnumMember(Value = "None")]
		[XmlEnum(Name = "None")]
		[JsonLabelId("55042")]
		None,

		[EnumMember(Value = "Tenant")]
		[XmlEnum(Name = "Tenant")]
		[JsonLabelId("55043")]
		Tenant,

		[EnumMember(Value = "Selected")]
		[XmlEnum(Name = "Selected")]
		[JsonLabelId("55044")]
		Selected
	}
}
