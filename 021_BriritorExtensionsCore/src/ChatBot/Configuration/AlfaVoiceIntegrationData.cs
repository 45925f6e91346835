/*
 * Holds the voice deployment state for a model source and writes it back. The constructor loads
 * the named XML object and parses it into retry settings, base models and endpoints with their
 * URLs. The loaded object is kept so Save can replace its XML with a fresh serialization of the
 * in-memory lists and store it. Reading matches elements by name at any depth. That is what lets
 * it pick up the BaseModel and Endpoint elements that WriteXml nests inside the MSAzure,
 * BaseModels and Endpoints wrappers. UpdateBaseModelId changes one model's Id and saves at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Xml;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using static AlfaCore.Voice.VoiceSupportManager;

namespace Briritor.Extensions.Core.ChatBot.Configuration
{
    public class AlfaVoiceIntegrationData : IAlfaXmlSerializable
    {
        private const string ALFA_VOICE_INTEGRATION_DATA = "AlfaVoiceIntegrationData";
        private AlfaModelSource _ms;
        /// <summary>
        /// Kept from construction so Save writes back into the same object that was loaded.
        /// </summary>
        private AlfaXmlObject _xmlObj;
        /// <summary>
        /// Each retry value stays 0 when its attribute is missing from the Settings element.
        /// </summary>
        public VoiceSettings Settings = new VoiceSettings();
        public List<VoiceBaseModel> BaseModels { get; set; } = new List<VoiceBaseModel>();
        public List<VoiceEndpoint> Endpoints { get; set; } = new List<VoiceEndpoint>();
        public string XmlElementTag { get { return null; } }

        public AlfaVoiceIntegrationData(AlfaModelSource ms)
        {
            _ms = ms;
            _xmlObj = CommonUtils.GetXmlObject(_ms.Context, ALFA_VOICE_INTEGRATION_DATA);
            // The stored XML is parsed as it is, with no server-variable substitution, unlike the
            // config class.
            ReadXml(_xmlObj.XmlDef);
        }

        private void ReadXml(string xmlDef)
        {
            using (StringReader textReader = new StringReader(xmlDef))
            {
                using (XmlReader reader = XmlReader.Create(textReader))
                {
                    ReadXml(reader);
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Reading starts before the first node, so rootDepth is 0 and only the document
            // element's end tag stops the loop.
            int rootDepth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Matching ignores depth and case, so a Settings element under MSAzure is
                        // found. A second Settings element would overwrite values from the first.
                        if (string.Equals(reader.Name, "Settings", StringComparison.OrdinalIgnoreCase))
                        {
                            ReadSettings(reader);
                        }
                        else if (string.Equals(reader.Name, "BaseModel", StringComparison.OrdinalIgnoreCase))
                        {
                            VoiceBaseModel baseModel = new VoiceBaseModel();
                            // BaseModel reading takes attributes only and leaves the reader on the
                            // element, so the loop's next Read moves past it.
                            baseModel.ReadXml(reader);
                            BaseModels.Add(baseModel);
                        }
                        else if (string.Equals(reader.Name, "Endpoint", StringComparison.OrdinalIgnoreCase))
                        {
                            VoiceEndpoint endpoint = new VoiceEndpoint();
                            // Endpoint reading consumes everything up to its own end tag,
                            // including its Url children, before this loop continues.
                            endpoint.ReadXml(reader);
                            Endpoints.Add(endpoint);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == rootDepth)
                            return;
                        break;
                }
            }
            while (reader.Read());
        }

        private void ReadSettings(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "createdatasetretryafter":
                        // An empty or non-numeric value throws FormatException; "30" becomes 30.
                        Settings.CreateDatasetRetryAfter = Convert.ToInt32(attribValue);
                        break;
                    case "createmodelretryafter":
                        Settings.CreateModelRetryAfter = Convert.ToInt32(attribValue);
                        break;
                    case "createendpointretryafter":
                        Settings.CreateEndpointRetryAfter = Convert.ToInt32(attribValue);
                        break;
                }
            }

            reader.MoveToElement();
        }

        public string ToXml()
        {
            using (StringWriter textWriter = new StringWriter())
            {
                // The writer's using block ends before textWriter is read, so the text is taken
                // only after the writer has been disposed.
                using (AlfaXmlWriter writer = new AlfaXmlWriter(textWriter))
                {
                    writer.Formatting = Formatting.Indented;
                    WriteXml(writer);
                }
                return textWriter.ToString();
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            // start
            writer.WriteStartElement(ALFA_VOICE_INTEGRATION_DATA);
            writer.WriteStartElement("MSAzure");
            writer.WriteStartElement("Settings");
            // All three retry values are always written. So a saved document read back yields the
            // same Settings: CreateModelRetryAfter 30 is written as "30" and parsed back to 30.
            writer.WriteAttributeString("CreateDatasetRetryAfter", Settings.CreateDatasetRetryAfter.ToString());
            writer.WriteAttributeString("CreateModelRetryAfter", Settings.CreateModelRetryAfter.ToString());
            writer.WriteAttributeString("CreateEndpointRetryAfter", Settings.CreateEndpointRetryAfter.ToString());
            writer.WriteEndElement(); // Settings
            // This fixes the element order in the output. The reader does not depend on it,
            // because it matches by name.
            WriteBaseModels(writer);
            WriteEndpoints(writer);
            writer.WriteEndElement(); // MSAzure
            writer.WriteEndElement(); // AlfaVoiceIntegrationData
        }

        private void WriteBaseModels(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("BaseModels");
            foreach (VoiceBaseModel baseModel in BaseModels)
            {
                baseModel.WriteXml(writer);
            }
            writer.WriteEndElement(); // Base Models
        }

        private void WriteEndpoints(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Endpoints");
            foreach (VoiceEndpoint endpoint in Endpoints)
            {
                endpoint.WriteXml(writer);
            }
            writer.WriteEndElement(); // Endpoints
        }

        public void UpdateBaseModelId(string locale, string name, string id)
        {
            // Single throws InvalidOperationException when no base model matches or more than one
            // does. The == comparison is exact, so "en-us" does not match "en-US".
            BaseModels.Single(x => x.Locale == locale && x.Name == name).Id = id;

            // Save serializes the whole object, so any other in-memory edits are persisted along
            // with this Id.
            Save();
        }

        public void Save()
        {
            // XmlDef is rebuilt from the in-memory state alone. Elements or attributes that the
            // readers skip are therefore not written back.
            _xmlObj.XmlDef = ToXml();
            // Changed is set before the save call, which receives the object already holding its
            // new XmlDef.
            _xmlObj.Changed = true;
            CommonUtils.SaveXmlObjectToDB(_ms.Context, _xmlObj, false);
        }
    }

    public class VoiceSettings
    {
        public int CreateDatasetRetryAfter { get; set; }
        public int CreateModelRetryAfter { get; set; }
        public int CreateEndpointRetryAfter { get; set; }
    }

    public class VoiceBaseModel : IAlfaXmlSerializable
    {
        public string Id { get; set; }
        public string Locale { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The value is parsed with Convert.ToSingle and written with ToString, both in the invariant
        /// culture, so the decimal point is kept whatever the current culture.
        /// </summary>
        public float Version { get; set; }
        public string Kind { get; set; }
        public string XmlElementTag { get { return null; } }

        /// <summary>
        /// Reads attributes only. A BaseModel element carries no content, which matches what
        /// WriteXml produces.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "locale":
                        Locale = attribValue;
                        break;
                    case "name":
                        Name = attribValue;
                        break;
                    case "version":
                        Version = Convert.ToSingle(attribValue, CultureInfo.InvariantCulture);
                        break;
                    case "kind":
                        Kind = attribValue;
                        break;
                    case "id":
                        Id = attribValue;
                        break;
                }
            }
            reader.MoveToElement();
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("BaseModel");
            // Names are written capitalized; the reader lower-cases names, so the two agree.
            writer.WriteAttributeString("Locale", Locale);
            writer.WriteAttributeString("Name", Name);
            // Uses the invariant culture, the same as Convert.ToSingle when reading.
            writer.WriteAttributeString("Version", Version.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Kind", Kind);
            writer.WriteAttributeString("Id", Id);
            writer.WriteEndElement();
        }
    }

    public class VoiceEndpoint : IAlfaXmlSerializable
    {
        /// <summary>
        /// Defaults to false, so an Endpoint element without IsActive reads as inactive.
        /// </summary>
        public bool IsActive { get; set; }
        public string Locale { get; set; }
        public string Id { get; set; }
        public string DatasetId { get; set; }
        public string ModelId { get; set; }
        public List<VoiceEndpointUrl> Urls { get; set; } = new List<VoiceEndpointUrl>();
        public string XmlElementTag { get { return null; } }

        public void ReadXml(XmlReader reader)
        {
            // Attributes come first so a self-closing Endpoint still sets them. The reader is back
            // on the Endpoint element when Depth is read.
            ReadXmlAttributes(reader);
            
            int depth = reader.Depth;

            if (reader.IsEmptyElement)
                return;

            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Url elements are found at any depth under the Endpoint, so the Urls
                        // wrapper that WriteUrls emits needs no case of its own.
                        if (string.Equals(reader.Name, "Url", StringComparison.OrdinalIgnoreCase))
                        {
                            VoiceEndpointUrl url = new VoiceEndpointUrl();
                            url.ReadXml(reader);
                            Urls.Add(url);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        break;
                }
            }
            while (reader.Read());
        }

        private void ReadXmlAttributes(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);

                string attribName = reader.Name.ToLowerInvariant();
                string attribValue = reader.Value.Trim();

                switch (attribName)
                {
                    case "isactive":
                        IsActive = Convert.ToBoolean(attribValue);
                        break;
                    case "locale":
                        Locale = attribValue;
                        break;
                    case "id":
                        Id = attribValue;
                        break;
                    case "datasetid":
                        DatasetId = attribValue;
                        break;
                    case "modelid":
                        ModelId = attribValue;
                        break;
                }
            }

            reader.MoveToElement();
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Endpoint");
            // Written as "true" or "false", which Convert.ToBoolean reads back.
            writer.WriteAttributeString("IsActive", IsActive.ToString().ToLower());
            writer.WriteAttributeString("Locale", Locale);
            writer.WriteAttributeString("Id", Id);
            // Written as DataSetId, while the reader matches "datasetid" after lower-casing, so
            // the differing capitals still round-trip.
            writer.WriteAttributeString("DataSetId", DatasetId);
            writer.WriteAttributeString("ModelId", ModelId);
            WriteUrls(writer);
            writer.WriteEndElement();
        }

        private void WriteUrls(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Urls");
            foreach (VoiceEndpointUrl url in Urls)
            {
                url.WriteXml(writer);
            }
            writer.WriteEndElement(); // Urls
        }
    }

    public class VoiceEndpointUrl : IAlfaXmlSerializable
    {
        public UsageType Type { get; set; }
        public string Value { get; set; }
        public string XmlElementTag { get { return null; } }

        public VoiceEndpointUrl() { }

        public VoiceEndpointUrl(UsageType type, string value)
        {
            Type = type;
            Value = value;
        }

        public void ReadXml(XmlReader reader)
        {
            // The attribute name is matched exactly here, unlike the case-ignoring loops
            // elsewhere. The value must be a UsageType member name, or Enum.Parse throws
            // ArgumentException.
            reader.MoveToAttribute("UsageType");
            Type = (UsageType)Enum.Parse(typeof(UsageType), reader.Value.Trim());
            reader.MoveToElement();
            // Read moves to the Url's first child, the CDATA section that WriteXml emits, and its
            // text becomes Value. The reader stays there, and the enclosing Endpoint loop
            // continues from that node.
            reader.Read();
            Value = reader.Value;
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Url");
            writer.WriteAttributeString("UsageType", Type.ToString());
            // CDATA keeps URL text, such as a query string with '&', as written, without entity
            // escaping.
            writer.WriteCData(Value);
            writer.WriteEndElement();
        }
    }
}
