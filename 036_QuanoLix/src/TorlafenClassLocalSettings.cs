/*
 * Stores, for each class name, a list of base property names, and reads and writes these settings
 * as XML. AlfaLocalSolution holds the list and looks entries up by exact ClassName, returning the
 * first match. In XML an AlfaLocalSolution element contains one AlfaClassLocalSettings element per
 * entry, and each of these carries its data only in ClassName and BaseProperties attributes.
 * Equality, hashing, ordering and ToString of a settings entry all depend only on its ClassName.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml;


namespace QuanoLix
{
    public class AlfaLocalSolution: IAlfaXmlSerializable
    {
        public AlfaClassLocalSettingsArray ClassSettings { get; set; } = new AlfaClassLocalSettingsArray();
        public const string XMLTAG = "AlfaLocalSolution";
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }
        /// <summary>
        /// Compares with string ==, which is exact and case-sensitive, and returns null when no
        /// entry matches.
        /// </summary>
        public AlfaClassLocalSettings GetClassSettings(string aClassName)
        {
            return ClassSettings.Find(delegate (AlfaClassLocalSettings cs)
                { return (cs.ClassName == aClassName); });

        }
        /// <summary>
        /// An unknown class name gets a new empty array, not null; that array is not added to
        /// ClassSettings.
        /// </summary>
        public AlfaStrArray GetClassBaseProperties(string aClassName)
        {
            AlfaClassLocalSettings se = ClassSettings.Find(delegate (AlfaClassLocalSettings cs)
                { return (cs.ClassName == aClassName); });
            if (se != null)
            {
                return se.BaseProperties;
            }
            return new AlfaStrArray();
        }

        #region ITorlafenXmlSerializable Members

        /// <summary>
        /// The reader must be on the solution's start element. Entries are appended to the current
        /// ClassSettings without clearing it.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            if (xmlReader.IsEmptyElement)
                return;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only the TorlafenClassLocalSettings attributes are read. Any nested
                        // content is not consumed here.
                        if (xmlReader.Name == AlfaClassLocalSettings.XMLTAG)
                        {
                            AlfaClassLocalSettings it = new AlfaClassLocalSettings();
                            it.ReadXml(xmlReader);
                            ClassSettings.Add(it);
                        }
                        break;
                    // The first end element read ends the loop. This matches the output of
                    // WriteXml, where each settings element is self-closing and the first end
                    // element is the solution's own.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes one child element per entry, in list order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaLocalSolution.XMLTAG);

            foreach (AlfaClassLocalSettings sett in ClassSettings)
            {
                sett.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        #endregion
    }

    public class AlfaClassLocalSettings : IAlfaXmlSerializable, IComparable
    {
        public const string XMLTAG = "AlfaClassLocalSettings";
        [JsonIgnore]
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }
        public string ClassName { get; set; } = "";
        public AlfaStrArray BaseProperties { get; set; } = new AlfaStrArray();


        public AlfaClassLocalSettings()
        {
        }

        public AlfaClassLocalSettings(AlfaClassLocalSettings srcObj)
        {
            XmlSerializableUtils.Copy(srcObj, XMLTAG, this);
        }

        public override string ToString()
        {
            return ClassName.ToString();
        }

        public override int GetHashCode()
        {
            return ClassName.GetHashCode();
        }

        /// <summary>
        /// With a string argument, this compares ClassName with it directly, so
        /// settings.Equals("Foo") is true when ClassName is "Foo", while "Foo".Equals(settings) is
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            // both are string
            if (obj is string)
            {
                return ClassName.Equals(obj);
            }
            // both are TorlafenClassLocalSettings
            else if (obj is AlfaClassLocalSettings)
            {
                return ClassName.Equals(((AlfaClassLocalSettings)obj).ClassName);
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Any object other than a settings entry goes to string.CompareTo(object), which accepts a
        /// string or null and throws ArgumentException for other types.
        /// </summary>
        public int CompareTo(Object obj)
        {
            AlfaClassLocalSettings cmp = obj as AlfaClassLocalSettings;
            if (cmp != null)
                return ClassName.CompareTo(cmp.ClassName);
            else
                return ClassName.CompareTo(obj);
        }

        #region ITorlafenXmlSerializable Members

        public void ReadXml(XmlReader xmlReader)
        {
            // Reads the same two attribute names that WriteXml writes, passing ',' as the
            // separator for the property list.
            ClassName = XmlSerializableUtils.GetStringValue(xmlReader, "ClassName");
            XmlSerializableUtils.GetStrArrayValue(xmlReader, "BaseProperties", BaseProperties, ',');
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaClassLocalSettings.XMLTAG);

            xmlWriter.WriteAttributeString("ClassName", this.ClassName);
            xmlWriter.WriteAttributeString("BaseProperties", this.BaseProperties.ToCommaString());

            xmlWriter.WriteEndElement();
        }

        #endregion
    }


    /// <summary>
    /// Summary description for TorlafenClassLocalSettingsArray.  Holds an ordered collection of <c>TorlafenClassLocalSettings</c> objects.
    /// </summary>
    public class AlfaClassLocalSettingsArray : List<AlfaClassLocalSettings>
    {

        /// <summary>
        /// Names come out in list order; duplicates are kept.
        /// </summary>
        public AlfaStrArray GetAllClassNames()
        {
            AlfaStrArray arr = new AlfaStrArray();
            foreach (AlfaClassLocalSettings detail in this)
            {
                arr.Add(detail.ClassName);
            }
            return arr;
        }
    }
}
