using System;
using System.Xml.Serialization;
using QuanoLix;
using System.Xml;

namespace AlfaCore 
{
	public class TeamsEndpointSettings
	{
		public const string XMLTAG = "EndpointSettings";
		/// <summary>
		/// Defaulting to 'none' to stop accidental exposure of API if it hasn't been explicitly set in config file
		/// </summary>
		public TeamsIntegrationPermissionTypes PermissionType = TeamsIntegrationPermissionTypes.None;
		public TeamsIntegrationEndpointNames Name;
		public string Scope = "";

		public void ReadXml(XmlReader reader)
		{
			string name;

			XmlSerializableUtils.GetStringValue(reader, "PermissionType", out name);
			if (!String.IsNullOrEmpty(name))
			{
				Enum.TryParse(name, out PermissionType);
			}

			XmlSerializableUtils.GetStringValue(reader, "Name", out name);
			if (!String.IsNullOrEmpty(name))
			{
				Enum.TryParse(name, out Name);
			}

			XmlSerializableUtils.GetStringValue(reader, "Scope", out Scope);
		}
	}
}
