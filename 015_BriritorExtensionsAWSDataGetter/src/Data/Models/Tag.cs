using System;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;

namespace Briritor.Extensions.AWSDataGetter.Data.Models
{
    /// <summary>
    /// One key/value tag of an AWS resource. The resource fields record what the tag is attached
    /// to; they are fixed when the tag is created, before its key and value are read.
    /// </summary>
    public class Tag
    {
        public Tag()
        {
        }

        public Tag(string resourceId, string resourceType)
        {
            ResourceId = resourceId;
            ResourceType = resourceType;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        // Variables to store the associated resource which the Tag is attached to.
        public string ResourceId { get; set; }

        public string ResourceType { get; set; }

        /// <summary>
        /// Reads key and value from the element the reader stands on, until that element ends.
        /// Names are matched without regard to case.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int startDepth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!reader.IsEmptyElement)
                        {
                            switch (reader.Name.ToLower())
                            {
                                case "key":
                                    Key = reader.ReadString();
                                    break;
                                case "value":
                                    Value = reader.ReadString();
                                    break;
                            }
                        }

                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == startDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Reads key and value from the JSON object that is open on entry, until it closes.
        /// </summary>
        public void ReadJson(AlfaJsonReader reader)
        {
            var entryDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != entryDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value.ToString().ToLower())
                    {
                        case "key":
                            Key = reader.ReadAsString();
                            break;

                        case "value":
                            Value = reader.ReadAsString();
                            break;
                    }
                }
            }
        }
    }
}
