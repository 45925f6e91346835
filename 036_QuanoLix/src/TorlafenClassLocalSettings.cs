using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml;


namespace QuanoLix
{
    public class TorlafenLocalSolution: ITorlafenXmlSerializable
    {
        public TorlafenClassLocalSettingsArray ClassSettings { get; set; } = new TorlafenClassLocalSettingsArray();
        public const string XMLTAG = "TorlafenLocalSolution";
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }
        /// <summary>
        /// Exact, case-sensitive match on ClassName. Returns null when no entry has that name.
        /// </summary>
        public TorlafenClassLocalSettings GetClassSettings(string aClassName)
        {
            return ClassSettings.Find(delegate (TorlafenClassLocalSettings cs)
                { return (cs.ClassName == aClassName); });

        }
        /// <summary>
        /// Never returns null. An unknown class gives a new empty array, so edits to that array are
        /// not stored.
        /// </summary>
        public TorlafenStrArray GetClassBaseProperties(string aClassName)
        {
            TorlafenClassLocalSettings se = ClassSettings.Find(delegate (TorlafenClassLocalSettings cs)
                { return (cs.ClassName == aClassName); });
            if (se != null)
            {
                return se.BaseProperties;
            }
            return new TorlafenStrArray();
        }

        #region ITorlafenXmlSerializable Members

        /// <summary>
        /// Child elements are added to ClassSettings without clearing it first, so reading twice
        /// duplicates entries.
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
                        if (xmlReader.Name == TorlafenClassLocalSettings.XMLTAG)
                        {
                            TorlafenClassLocalSettings it = new TorlafenClassLocalSettings();
                            it.ReadXml(xmlReader);
                            ClassSettings.Add(it);
                        }
                        break;
                    // The first end tag ends the read. This assumes class-settings elements are
                    // empty, as WriteXml produces them.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(TorlafenXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(TorlafenLocalSolution.XMLTAG);

            foreach (TorlafenClassLocalSettings sett in ClassSettings)
            {
                sett.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        #endregion
    }

    public class TorlafenClassLocalSettings : ITorlafenXmlSerializable, IComparable
    {
        public const string XMLTAG = "TorlafenClassLocalSettings";
        [JsonIgnore]
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }
        public string ClassName { get; set; } = "";
        public TorlafenStrArray BaseProperties { get; set; } = new TorlafenStrArray();


        public TorlafenClassLocalSettings()
        {
        }

        public TorlafenClassLocalSettings(TorlafenClassLocalSettings srcObj)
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
        /// Equality and the hash code both use ClassName only, so entries for the same class
        /// compare equal whatever their BaseProperties.
        /// </summary>
        public override bool Equals(object obj)
        {
            // both are string
            if (obj is string)
            {
                return ClassName.Equals(obj);
            }
            // both are TorlafenClassLocalSettings
            else if (obj is TorlafenClassLocalSettings)
            {
                return ClassName.Equals(((TorlafenClassLocalSettings)obj).ClassName);
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Anything that is not a settings object is passed to string.CompareTo, which throws
        /// unless obj is a string or null.
        /// </summary>
        public int CompareTo(Object obj)
        {
            TorlafenClassLocalSettings cmp = obj as TorlafenClassLocalSettings;
            if (cmp != null)
                return ClassName.CompareTo(cmp.ClassName);
            else
                return ClassName.CompareTo(obj);
        }

        #region ITorlafenXmlSerializable Members

        public void ReadXml(XmlReader xmlReader)
        {
            ClassName = XmlSerializableUtils.GetStringValue(xmlReader, "ClassName");
            // BaseProperties is stored as one comma-separated attribute, so a property name
            // containing a comma would split on reading.
            XmlSerializableUtils.GetStrArrayValue(xmlReader, "BaseProperties", BaseProperties, ',');
        }

        public void WriteXml(TorlafenXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(TorlafenClassLocalSettings.XMLTAG);

            xmlWriter.WriteAttributeString("ClassName", this.ClassName);
            xmlWriter.WriteAttributeString("BaseProperties", this.BaseProperties.ToCommaString());

            xmlWriter.WriteEndElement();
        }

        #endregion
    }


    /// <summary>
    /// Summary description for TorlafenClassLocalSettingsArray.  Holds an ordered collection of <c>TorlafenClassLocalSettings</c> objects.
    /// </summary>
    public class TorlafenClassLocalSettingsArray : List<TorlafenClassLocalSettings>
    {

        public TorlafenStrArray GetAllClassNames()
        {
            TorlafenStrArray arr = new TorlafenStrArray();
            foreach (TorlafenClassLocalSettings detail in this)
            {
                arr.Add(detail.ClassName);
            }
            return arr;
        }
    }
}
