using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QuanoLix.Utilities;

namespace QuanoLix
{
    /// <summary>
    /// <para>JSON: src: ~/js/torlafen/torlafen-utils.js</para>
    /// Класс для описания назначения произвольных групп свойств для разных классов объектов Torlafen Системы.
    /// В БД описаний объекта класса в ProjectPortalDBCS.ini фигурируют с Префиксом [m]:
    /// [m]Classes, [m]Properties
    /// Эти классы (данные) устанавливаются в rws.cs:TorlafenRAVAdapter:
    /// protected virtual void ReadProjectPropertiesDescriptions(string[] classNames, object[] infoIndic) 
    /// </summary>
    public class AlfaClassPropGroups : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ClassPropGroups";

        /// <summary>
        /// Расширить группу свойств могут как кнопки- подпункты, так и ссылки на поля. 
        /// Например, расширить группу свойств полей таблицы отчетной формы может кнопка
        /// - обратившаясь к файлу Web - справки.
        /// </summary>
        public AlfaStrArray AddedGrpProperties { get; set; } = new AlfaStrArray();

        /// <summary>
        /// Определяет динамически возникшую группу, название БД, ини секции и таблицы
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Содержимое для заголовка. 
        /// С 9.3 хранит имя формы для кеширования
        /// </summary>
        public string Caption { get; set; } = "";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }


        public void ReadXml(XmlReader reader)
        {
            // All three attributes are read before the reader leaves the start tag.
            Caption = XmlSerializableUtils.GetString(reader, "Caption");
            Name = XmlSerializableUtils.GetString(reader, "Name");
            // The attribute holds one comma-separated string, for example "A,B" gives two entries.
            // This means names cannot contain commas.
            AddedGrpProperties = XmlSerializableUtils.GetStringArray(reader, "AddedGrpProperties", ',');
            // A self-closing element returns here so that no sibling nodes are consumed.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // A nested element with the same tag is fully read so the reader moves
                        // past its content. Its values are not stored on this instance.
                        if (reader.Name == XMLTAG)
                        {
                            var set = new AlfaClassPropGroups();
                            set.ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // The first end tag reached is this element's own, because nested elements
                        // are consumed by their own ReadXml.
                        return;
                }
            }
        }

        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption);
            XmlSerializableUtils.WriteString(xmlWriter, "Name", Name);
            // AddedGrpProperties is written as one attribute and read back by splitting on commas.
            XmlSerializableUtils.WriteStrArray(xmlWriter, "AddedGrpProperties", AddedGrpProperties);
            xmlWriter.WriteEndElement();
        }

    }

    /// <summary>
    /// <para/>Набор групп свойств, см: rws.cs::TorlafenRAVAdapter: protected List< TorlafenClassPropGroups> ObjectGroupsProperties { get; }
    /// <para/>Класс не обьявлен в T4 шаблоне в Internal\RAV\Custom\MetaObjectsCustom\TorlafenClassPropGroupsArray.cs
    /// </summary>
    public class AlfaClassPropGroupsArray : List<AlfaClassPropGroups>, IAlfaXmlSerializable
    {
        public const string XMLTAG = "ClassPropGroupsArray"; 

        /// <summary>
        /// Используется при разборе из XML<para/>
        /// <example>Для внутреннего использования: израсходован в 9.1, при этом класс достался в пользование из TorlafenF_ISI</example><para/>
        /// <example>Скорее всего для временного хранения элемента при разборе из XML</example>
        /// </summary>
        public AlfaClassPropGroups PropGroups { get; set; }

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        public void ReadXml(XmlReader xmlReader)
        {
            // Reading replaces the current groups. An empty element leaves the list empty.
            Clear();
            if (xmlReader.IsEmptyElement) return;
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // This literal must stay equal to TorlafenClassPropGroups.XMLTAG, which is
                        // what WriteXml emits for each group.
                        if (xmlReader.Name == "ClassPropGroups")
                        {
                            var set = new AlfaClassPropGroups();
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
            // An empty list writes no element at all, rather than an empty ClassPropGroupsArray
            // element.
            if (!this.Any()) return;
            xmlWriter.WriteStartElement(XMLTAG);
            ForEach(set => set.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
        } 

    }
}
