/*
 * Holds one row of the update history and writes it to a binary stream, reads it back, or writes
 * it as an XML element. The binary layout is fixed by the order of writes in PutIntoStream, and
 * GetFromStream must mirror it field for field.
 */
using System;
using System.IO;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One row of the vocabulary update history: which file updated which source of which
    /// culture when, and how many standard and customer translations it brought.
    /// </summary>
    public class AlfaVocUpdateHistoryInfo
    {
        public const string XMLTAG = "AlfaVocUpdateHistoryInfo";

        /// <summary>LCID of the updated culture.</summary>
        public int Culture { get; set; }
        public string Source { get; set; }
        public string UpdateFile { get; set; }
        public DateTime UpdateTime { get; set; }
        public int StandardTransCount { get; set; }
        public int CustomTransCount { get; set; }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(Culture);
            // Null strings are written as "", so after a round trip they come back as empty
            // strings rather than null.
            aWriter.Write(Source ?? string.Empty);
            aWriter.Write(UpdateFile ?? string.Empty);
            // Only the ticks are stored, so the DateTimeKind is lost: a local or UTC time reads
            // back as Unspecified with the same clock value.
            aWriter.Write(UpdateTime.Ticks);
            aWriter.Write(StandardTransCount);
            aWriter.Write(CustomTransCount);
        }

        /// <summary>Reads a row written by PutIntoStream.</summary>
        public void GetFromStream(BinaryReader aReader)
        {
            Culture = aReader.ReadInt32();
            Source = aReader.ReadString();
            UpdateFile = aReader.ReadString();
            UpdateTime = new DateTime(aReader.ReadInt64());
            StandardTransCount = aReader.ReadInt32();
            CustomTransCount = aReader.ReadInt32();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // XmlConvert writes the culture and the counts culture-invariantly, so the attributes
            // do not depend on the current locale.
            writer.WriteAttributeString("Culture", XmlConvert.ToString(Culture));
            writer.WriteAttributeString("Source", Source ?? string.Empty);
            writer.WriteAttributeString("UpdateFile", UpdateFile ?? string.Empty);
            writer.WriteAttributeString("UpdateTime", XmlConvert.ToString(UpdateTime, XmlDateTimeSerializationMode.Unspecified));
            writer.WriteAttributeString("StandardTransCount", XmlConvert.ToString(StandardTransCount));
            writer.WriteAttributeString("CustomTransCount", XmlConvert.ToString(CustomTransCount));
            writer.WriteEndElement();
        }
    }
}
