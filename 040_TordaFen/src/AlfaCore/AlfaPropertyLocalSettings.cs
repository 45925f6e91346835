using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// What a class sets for one of its (inherited) properties in its own scope: the property
	/// groups the property is shown in and its access right in the user interface. A null access
	/// right leaves the property's own in force.
	/// </summary>
	public class AlfaPropertyLocalSettings : IAlfaDesignLightInfo, IAlfaXmlSerializable
	{
		public const string XMLTAG = "AlfaPropertyLocalSettings";

		public AlfaPropertyLocalSettings()
		{
		}

		public AlfaPropertyLocalSettings(string aPropName)
		{
			Name = aPropName ?? "";
		}

		/// <summary>The name of the property the settings are for.</summary>
		public string Name { get; set; } = "";

		/// <summary>The name of the class whose scope the settings are for.</summary>
		public string ClassName { get; set; } = "";

		public AlfaStrArray Group { get; set; } = new AlfaStrArray();

		public PropAccessRight? AccessRight { get; set; }

		public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Public;

		public Visibility Visibility { get; set; } = default(Visibility);

		/// <summary>Whether the property may be enabled for data capture templates; kept in the XML when false.</summary>
		public bool CanEnableDataCaptureTemplates { get; set; } = true;

		/// <summary>
		/// Whether the class enables the property for data capture templates; null leaves the
		/// property's own setting in force.
		/// </summary>
		public bool? EnableForDataCaptureTemplates { get; set; }

		public string XmlElementTag
		{
			get { return XMLTAG; }
		}

		/// <summary>
		/// Takes the settings (groups, access right, accessibility, visibility) of another entry for
		/// the same property; name and class stay.
		/// </summary>
		public void ReplaceSettingsFrom(AlfaPropertyLocalSettings aSource)
		{
			Group = new AlfaStrArray();
			for (int i = 0; i < aSource.Group.Count; i++)
				Group.Add(aSource.Group[i]);
			AccessRight = aSource.AccessRight;
			Accessibility = aSource.Accessibility;
			Visibility = aSource.Visibility;
			CanEnableDataCaptureTemplates = aSource.CanEnableDataCaptureTemplates;
			EnableForDataCaptureTemplates = aSource.EnableForDataCaptureTemplates;
		}

		public void ReadXml(XmlReader reader)
		{
			Name = reader.GetAttribute("Name") ?? "";
			ClassName = reader.GetAttribute("ClassName") ?? "";
			Group = new AlfaStrArray(reader.GetAttribute("Group") ?? "", ',');
			string s = reader.GetAttribute("AccessRight");
			AccessRight = string.IsNullOrEmpty(s) ? (PropAccessRight?)null : (PropAccessRight)Enum.Parse(typeof(PropAccessRight), s);
			s = reader.GetAttribute("Accessibility");
			if (!string.IsNullOrEmpty(s))
				Accessibility = (AlfaAccessibility)Enum.Parse(typeof(AlfaAccessibility), s);
			s = reader.GetAttribute("Visibility");
			if (!string.IsNullOrEmpty(s))
				Visibility = (Visibility)Enum.Parse(typeof(Visibility), s);
			s = reader.GetAttribute("CanEnableDataCaptureTemplates");
			CanEnableDataCaptureTemplates = string.IsNullOrEmpty(s) || XmlConvert.ToBoolean(s);
			s = reader.GetAttribute("EnableForDataCaptureTemplates");
			EnableForDataCaptureTemplates = string.IsNullOrEmpty(s) ? (bool?)null : XmlConvert.ToBoolean(s);
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", Name);
			xmlWriter.WriteAttributeString("ClassName", ClassName);
			xmlWriter.WriteAttributeString("Group", Group.ToCommaString());
			if (AccessRight.HasValue)
				xmlWriter.WriteAttributeString("AccessRight", AccessRight.Value.ToString());
			xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility", Visibility.ToString());
			if (!CanEnableDataCaptureTemplates)
				xmlWriter.WriteAttributeString("CanEnableDataCaptureTemplates", XmlConvert.ToString(false));
			if (EnableForDataCaptureTemplates.HasValue)
				xmlWriter.WriteAttributeString("EnableForDataCaptureTemplates", XmlConvert.ToString(EnableForDataCaptureTemplates.Value));
			xmlWriter.WriteEndElement();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
