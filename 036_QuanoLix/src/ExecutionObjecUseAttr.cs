/*
 * Defines one named attribute of an execution-object usage and two list types that hold such
 * attributes and usages. The attribute reads its name, value and parameter reference from XML
 * attributes and writes them back as a single element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;
using Newtonsoft.Json;

namespace QuanoLix
{
	public class ExecutionObjecUseAttr : IAlfaXmlSerializable
	{
		public const string XMLTAG = "ExecutionObjecUseAttr";

        [JsonIgnore]
        public string XmlElementTag => XMLTAG;

        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public string ParameterRef { get; set; } = "";

        public void ReadXml(XmlReader reader)
		{
            Name = XmlSerializableUtils.GetStringValue(reader, "Name");
            Value = XmlSerializableUtils.GetStringValue(reader, "Value");
            ParameterRef = XmlSerializableUtils.GetStringValue(reader, "ParameterRef");

            // Only the attributes are read. A non-empty element is advanced up to the first end
            // tag so the caller continues after it.
            if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name", Name);
			xmlWriter.WriteAttributeString("Value", Value);
			xmlWriter.WriteAttributeString("ParameterRef", ParameterRef);
			xmlWriter.WriteEndElement();
		}


        #region Object overrides

        public override string ToString()
		{
			// For example, Name "Mode" with Value "" gives "Mode", and with Value "Fast" gives
			// "Mode Fast".
			return (Value == "") ? Name : Name + " " + Value;
		}

		public override int GetHashCode()
		{
			// The hash uses Name only, so attributes with the same name fall into the same bucket.
			return Name.GetHashCode();
		}
		
		#endregion
	}

	public class ExecutionObjecUseAttrArray : List<ExecutionObjecUseAttr>
	{
		public ExecutionObjecUseAttr this[string aName]
		{
			get
			{
				// Returns the first attribute whose name matches exactly with ordinal comparison,
				// or null if there is none.
				return base.Find(obj => obj.Name == aName);
			}
		}
	}

	public class ExecutionObjectUseArray : List<AlfaExecObjectUsage>  { }
}
