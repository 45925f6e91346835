/*
 * Describes one named parameter: its value type, optional default, mandatory flag, accessibility,
 * visibility and SQL text, all kept as attributes of a Parameter element. ReadXml and WriteXml
 * round-trip these attributes, and DefaultValueString converts the default to and from text
 * through the current Type. AlfaParameterDefArray keeps parameters in a list addressed by exact
 * name.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaParameterDef : IAlfaXmlSerializable, IAlfaDesignLightInfo
    {
        public const string XMLTAG = "Parameter";

        public string XmlElementTag { get { return XMLTAG; } }

        public string Name { get; set; } = "";
        public string Comment { get; set; } = "";
        public AlfaValueType Type { get; set; }
        public bool Mandatory { get; set; }
        public AlfaValue DefaultValue { get; set; }
        /// <summary>
        /// Reinterprets the same Type storage as the other enum by a cast, so a value means the
        /// same thing in both only where the two enums share underlying numbers.
        /// </summary>
        public AlfaParamDefValueType CustomValueType
        {
            get => (AlfaParamDefValueType)Type;
            set => Type = (AlfaValueType)value;
        } // IAlfaDesignLightInfo
        public AlfaAccessibility Accessibility { get; set; }
        public Visibility Visibility { get; set; }
        public string VarSql { get; set; } = "";

        public string DefaultValueString // IAlfaDesignLightInfo
        {
            get 
            {
                if (DefaultValue == null) return "";
                return this.DefaultValue.ToString();
            }
            // Blank text clears the default. Any other text is parsed into a new value of the
            // current Type, so Type must be set before this.
            set 
            {
                if (value == null || value == "") 
                {
                    this.DefaultValue = null;
                    return;
                }
                this.DefaultValue = AlfaValue.MakeValue(this.Type);
                this.DefaultValue.Set(value);
            }
        }

        public AlfaParameterDef() { }

        public AlfaParameterDef(AlfaParameterDef aDef)
        {
            XmlSerializableUtils.CopyTo(aDef, this);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Hash and equality use Name only, case-sensitive. Equals also accepts a plain string, so
        /// a definition named Limit equals the string Limit.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is string str){
                return Name.Equals(str);
            }
            else {
                return Name.Equals(((AlfaParameterDef)obj).Name);
            }
        }

        public void ReadXml(XmlReader xmlReader)
        {
            this.Mandatory = XmlSerializableUtils.GetBoolValue(xmlReader, "Mandatory");
            this.Name = XmlSerializableUtils.GetStringValue(xmlReader, "Name");
            this.Comment = XmlSerializableUtils.GetStringValue(xmlReader, "Comment");
            this.Accessibility = AccessibilityUtils.Parse(xmlReader.GetAttribute("Accessibility"));
            this.Visibility = VisibilityUtils.Parse(xmlReader.GetAttribute("Visibility"));
            // Type changes only when the attribute parses, so a missing or unknown Type keeps the
            // value already held.
            AlfaValueType eType;
            if (XmlSerializableUtils.GetEnumValue<AlfaValueType>(xmlReader, "Type", out eType)){
                this.Type = eType;
            }
            // A default of the read Type is created even when there is no DefaultValue attribute.
            // A failure in creating or parsing it is only logged, and VarSql is still read
            // afterwards.
            try
            {

                this.DefaultValue = AlfaValue.MakeValue(this.Type);
                string defaultValue = xmlReader.GetAttribute("DefaultValue");
                if (!string.IsNullOrWhiteSpace(defaultValue))
                {
                    this.DefaultValue.Set(defaultValue);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
            }

            this.VarSql = XmlSerializableUtils.GetStringValue(xmlReader, "VarSql");
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", this.Name);
            xmlWriter.WriteAttributeString("Comment", this.Comment);
            xmlWriter.WriteAttributeString("Mandatory", System.Xml.XmlConvert.ToString(this.Mandatory));
            xmlWriter.WriteAttributeString("Type", this.Type.ToString());
            xmlWriter.WriteAttributeString("Accessibility", this.Accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", this.Visibility.ToString());
            // The attribute is left out when the default is null or undefined; reading that back
            // yields an undefined default of the same Type.
            if (this.DefaultValue != null && this.DefaultValue.Defined())
            {
                xmlWriter.WriteAttributeString("DefaultValue", this.DefaultValue.ToString());
            }
            xmlWriter.WriteAttributeString("VarSql", this.VarSql);
            xmlWriter.WriteEndElement();
        }

    }

    public class AlfaParameterDefArray : System.Collections.Generic.List<AlfaParameterDef>
    {

        /// <summary>
        /// Get returns null when no name matches. Set removes the first match and appends the value
        /// at the end, so a replaced entry moves to the end of the list.
        /// </summary>
        public AlfaParameterDef this[string aName]
        {
            get
            {
                return this.Find(p => p.Name == aName);
            }
            set
            {
                AlfaParameterDef found = this.Find(p => p.Name == aName);
                if (found != null)
                    this.Remove(found);
                this.Add(value);
            }
        }

        /// <summary>
        /// Example: with P and P_1 present, the loop tries P, then P_1, then P_2, and returns P_2.
        /// A name not yet present comes back unchanged.
        /// </summary>
        public string CreateUniqueName(String aName)
        {
            int i = 1;
            string newName = aName;
            while (this.Find(p => p.Name == newName) != null)
            {
                newName = aName + "_" + i++;
            }
            return newName;
        }

    }

}
