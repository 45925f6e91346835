/*
 * Carries one stored occurrence of a vocabulary text between objects, a binary stream and XML.
 * PutIntoStream and GetFromStream must keep the same field order. The reference goes through the
 * AlfaVocEntry helpers, so a missing one is written as an empty string and read back as null.
 * WriteXml emits one Occurrence element, and the static ReadXmlOccurrences collects such elements
 * from a surrounding container element into a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One stored occurrence of a vocabulary text (ALFA_VOC_OCCURRENCES): its hash, the row
    /// reference and the work item it is tracked under.
    /// </summary>
    public class AlfaVocEntryOccurrences
    {
        public const string XMLTAG_Occurrences = "AlfaVocEntryOccurrences";
        public const string XMLTAG = "Occurrence";

        public AlfaReference Reference { get; set; }
        public string HashedId { get; set; }
        public string WorkitemUrl { get; set; }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            // This write order is the binary layout that GetFromStream reads back, and a null
            // HashedId or WorkitemUrl comes back as an empty string.
            AlfaVocEntry.WriteRef(aWriter, Reference);
            aWriter.Write(HashedId ?? string.Empty);
            aWriter.Write(WorkitemUrl ?? string.Empty);
        }

        /// <summary>Reads an occurrence written by PutIntoStream.</summary>
        public void GetFromStream(BinaryReader aReader)
        {
            Reference = AlfaVocEntry.ReadRef(aReader);
            HashedId = aReader.ReadString();
            WorkitemUrl = aReader.ReadString();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            if (!AlfaReference.IsNullOrEmpty(Reference))
                writer.WriteAttributeString("Reference", Reference.ToString());
            // HashedId is always written, even when empty, while WorkitemUrl is left out when
            // empty, so on reading the first comes back as "" and the second as null.
            writer.WriteAttributeString("HashedId", HashedId ?? string.Empty);
            if (!string.IsNullOrEmpty(WorkitemUrl))
                writer.WriteAttributeString("WorkitemUrl", WorkitemUrl);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the occurrences of the XMLTAG_Occurrences element the reader stands on, up to its
        /// closing tag.
        /// </summary>
        public static List<AlfaVocEntryOccurrences> ReadXmlOccurrences(XmlReader reader)
        {
            List<AlfaVocEntryOccurrences> list = new List<AlfaVocEntryOccurrences>();
            // An empty container has no closing tag, so reading on would walk into the nodes that
            // follow it.
            if (reader.IsEmptyElement)
                return list;
            while (reader.Read())
            {
                // The loop stops with the reader on the container's closing tag; if there is none,
                // it runs to the end of the input.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG_Occurrences)
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == XMLTAG)
                {
                    AlfaVocEntryOccurrences occ = new AlfaVocEntryOccurrences();
                    string s = reader.GetAttribute("Reference");
                    if (!AlfaReference.IsNullOrEmpty(s))
                        occ.Reference = new AlfaReference(s);
                    occ.HashedId = reader.GetAttribute("HashedId");
                    occ.WorkitemUrl = reader.GetAttribute("WorkitemUrl");
                    list.Add(occ);
                }
            }
            return list;
        }
    }
}
