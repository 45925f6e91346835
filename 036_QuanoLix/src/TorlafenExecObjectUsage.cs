/*
 * Records one use of an execution object, holding its name, its type and a list of named
 * attributes, and stores them as one XML element with the attributes as child elements. Reading
 * fills the attribute list from the child elements, and GetParameterNames collects the parameter
 * references from that list.
 */
using System;
using System.Xml;
using QuanoLix;
using Newtonsoft.Json;

namespace QuanoLix
{
	public class AlfaExecObjectUsage : IAlfaXmlSerializable
	{
		public const string XMLTAG = "ExecutionObjectUse";
        [JsonIgnore]
        public string XmlElementTag => XMLTAG;
        [JsonIgnore]
        public bool IsEmpty => string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Type);

        public string Name { get; set; } = "";
        public string Type { get; set; } = "";

        public ExecutionObjecUseAttrArray Attributes = new ExecutionObjecUseAttrArray();


        #region Object overrides

        public override bool Equals(object obj)
		{
			if (obj is string)
				return Name.Equals((string)obj);

			return base.Equals(obj);
		}

		public override string ToString()
		{
			return Name;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}
		
		#endregion

		public void ReadXml(XmlReader reader)
		{
			Name = XmlSerializableUtils.GetStringValue(reader, "Name");
			Type = XmlSerializableUtils.GetStringValue(reader, "Type");

			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:

						// Child elements with other tags are ignored. Each attribute reads through
						// to its own end tag, so the loop goes on with the next sibling.
						if (reader.Name == ExecutionObjecUseAttr.XMLTAG)
						{
							ExecutionObjecUseAttr attr = new ExecutionObjecUseAttr();
							attr.ReadXml(reader);
							Attributes.Add(attr);
						}

						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("Name", Name);
			xmlWriter.WriteAttributeString("Type", Type);

			for (var a = 0; a < Attributes.Count; a++ )
			{
				Attributes[a].WriteXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Извлечь имена всех входных параметров
		/// </summary>
		public AlfaStrArray GetParameterNames()
		{
			var res = new AlfaStrArray();

			foreach (var attr in Attributes)
			{
				// Every attribute adds its reference in list order, including empty strings and
				// duplicates.
				res.Add(attr.ParameterRef);
			}

			return res;
		}

	}
}
