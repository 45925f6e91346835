/*
 * Holds a piece of dynamically compiled source code with three lists of references, and
 * round-trips it through XML attributes. A list type reads and writes many such entries inside one
 * wrapping element. Each entry is a single element whose attributes carry the source text and the
 * comma-joined reference lists. When reading, the array walks the reader forward and creates one
 * entry per matching element until it meets its own end tag. ToBeDeleted lives only in memory and
 * makes an entry count as empty.
 */
using System.Collections.Generic;

namespace QuanoLix
{
    [System.Serializable]
    public class AlfaDynamicCodeInfo : IAlfaXmlSerializable
    {  
        /// <summary>
        /// Класс многократно десериализуется/сериализуется. Т.к. XmlElementTag не сериализуется, то вынуждены его вынести в константу
        /// </summary>
        public const string XMLTAG = "AlfaDynamicCodeInfo";        
        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag {
            get {
                return XMLTAG;
            }
        }
        
        [Newtonsoft.Json.JsonIgnore]
        public bool ToBeDeleted = false;
        private AlfaStrArray systemRefs = new AlfaStrArray(), platformRefs = new AlfaStrArray(), solutionRefs = new AlfaStrArray();
        private string sourceCode = "";

        public AlfaDynamicCodeInfo()
        { }

        public AlfaDynamicCodeInfo(AlfaDynamicCodeInfo aCodeInfo)
        {
            // ToBeDeleted is not written by WriteXml, so it is copied by hand after the serialized
            // fields.
            XmlSerializableUtils.Copy(aCodeInfo, XMLTAG, this);
            ToBeDeleted = aCodeInfo.ToBeDeleted;
        }
        
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEmpty { get {
                // A blank source or a pending deletion both count as empty, so an entry with
                // references but no code is still empty.
                return string.IsNullOrEmpty(sourceCode) || ToBeDeleted; 
            }}
        public override string ToString()
        {
            return sourceCode;
        }
        public string SourceCode { get { return sourceCode; } set { sourceCode = value; } }
        public AlfaStrArray SystemReferences { get { return systemRefs; } set { systemRefs = value; } }
        public AlfaStrArray PlatfromReferences { get { return platformRefs; } set { platformRefs = value; } }
        public AlfaStrArray SolutionReferences { get { return solutionRefs; } set { solutionRefs = value; } }

        public void Clear()
        {
            ToBeDeleted = false;
            sourceCode = "";
            systemRefs.Clear();
            platformRefs.Clear();
            solutionRefs.Clear();
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // SourceCode is always written, even when empty, while each reference list is written
            // only when it has items; two system references "A" and "B" become
            // SystemReferences="A,B".
            writer.WriteAttributeString("SourceCode", sourceCode);
            if (systemRefs.Count > 0) writer.WriteAttributeString("SystemReferences", systemRefs.ToCommaString());
            if (platformRefs.Count > 0) writer.WriteAttributeString("PlatfromReferences", platformRefs.ToCommaString());
            if (solutionRefs.Count > 0) writer.WriteAttributeString("SolutionReferences", solutionRefs.ToCommaString());
            writer.WriteEndElement();
        }
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Clearing first makes any attribute missing from the element read back as empty
            // source or an empty list instead of a leftover value; only attributes of the current
            // element are read, and the reader is not moved.
            Clear();
            string val;
            if ((val = reader.GetAttribute("SourceCode")) != null) sourceCode = val;
            if ((val = reader.GetAttribute("SystemReferences")) != null) systemRefs = new AlfaStrArray(val, ',');
            // The attribute names here must stay identical to those in WriteXml, or a list written
            // there is silently dropped on reload.
            if ((val = reader.GetAttribute("PlatfromReferences")) != null) platformRefs = new AlfaStrArray(val, ',');
            if ((val = reader.GetAttribute("SolutionReferences")) != null) solutionRefs = new AlfaStrArray(val, ',');
        }
    }

    public class AlfaDynamicCodeInfoArray : System.Collections.Generic.List<AlfaDynamicCodeInfo>, IAlfaXmlSerializable
    {
        // Класс многократно десериализуется/сериализуется. Т.к. XmlElementTag не сериализуется, то вынуждены его вынести в константу
        public const string XMLTAG = "AlfaDynamicCodeInfoArray";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            for (int i = 0; i < Count; i++) this[i].WriteXml(writer);

            writer.WriteEndElement();
        }
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A self-closing array element has no children and no end tag, so the loop below would
            // read past it into the following content; returning here prevents that.
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == XMLTAG && reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                // Each entry is built from its element's attributes alone; anything else inside
                // the array is skipped until the array's own end element stops the loop.
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == AlfaDynamicCodeInfo.XMLTAG)
                {
                    AlfaDynamicCodeInfo dynCodeInfo = new AlfaDynamicCodeInfo();
                    dynCodeInfo.ReadXml(reader);
                    Add(dynCodeInfo);
                }
                else
                    if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == XMLTAG)
                    break;
            }
        }
    }
}
