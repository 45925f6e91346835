/*
 * Serializes a named, described set of class button settings and a list of such sets.
 * ClassPOSettingsArray.ReadXml rebuilds its list from ClassPOSetting elements and hands each one
 * to ClassPOSettings.ReadXml, which reads Name, Description and ClassName from the reader and then
 * fills ButtonSettings from ClassButtonSettings child elements. WriteXml on both types nests the
 * same elements in the same shape.
 */
using System.Collections.Generic;
using System.Xml;

namespace QuanoLix
{
    public partial class ClassPOSettings : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ClassPOSetting";

        public string Name { get; set; }
        public string Description { get; set; }

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        public List<ClassButtonSettings> ButtonSettings { get; set; } = new List<ClassButtonSettings>();

        #region ClassName

        /// <summary>
        /// <para>Необязательный частичный Тип класса объекта TorlafenF_ISI info owners_ISI.name ctype_ISI.contentobject (не тотально)</para>
        /// <para>Не совместим с полем TypeGenericStr</para>
        /// </summary>
        public string ClassName { get; set; }

        #endregion

        public void ReadXml(XmlReader reader)
        {
            Name = XmlSerializableUtils.GetString(reader , "Name");
            Description = XmlSerializableUtils.GetString(reader, "Description");
            // ClassName is assigned only when the stored value is not blank, so an absent or
            // whitespace value leaves the current ClassName untouched (null on a fresh instance).
            if (!string.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(reader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(reader, "ClassName");
            }
            // An empty element has no children and no end tag, so reading must stop here.
            if (reader.IsEmptyElement) return;
            // Returns at the first end tag met, so each ClassButtonSettings.ReadXml call must
            // leave the reader past its own end tag; ButtonSettings is not cleared, so reading
            // into a reused instance appends to it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "ClassButtonSettings")
                        {
                            var set = new ClassButtonSettings();
                            set.ReadXml(reader);
                            ButtonSettings.Add(set);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Добавляет в Массив "ClassPOSettings" запись для элемента Class
        /// </summary>
        /// <param name="xmlWriter"></param>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            // A blank ClassName is left out of the output, matching the read side, which then
            // keeps ClassName null.
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }
            XmlSerializableUtils.WriteString(xmlWriter, "Name", Name);
            XmlSerializableUtils.WriteString(xmlWriter, "Description", Description);
            ButtonSettings.ForEach(item => item.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        }

    }

    /// <summary>
    /// Класс для описания набора ClassOperSettingsArray А также всех существующих процессов для которых были бензаданы их состояния и кнопки.
    /// </summary>
    public class ClassPOSettingsArray : List<ClassPOSettings>, IAlfaXmlSerializable
    {
        public ClassPOSettings POSettings { get; set; }

        public string XmlElementTag
        {
            get { return "ClassPOSettingsArray"; }
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // Clear first so a reread replaces earlier items instead of adding to them.
            Clear();
            if (xmlReader.IsEmptyElement) return;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == ClassPOSettings.XMLTAG)
                        {
                            var set = new ClassPOSettings();
                            set.ReadXml(xmlReader);
                            Add(set);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // The wrapper is written even for an empty list, giving an empty ClassPOSettingsArray
            // element.
            xmlWriter.WriteStartElement("ClassPOSettingsArray");
            ForEach(set=> set.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        }
    }
}
