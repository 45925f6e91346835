using System.Xml;
using Newtonsoft.Json;
using QuanoLix.Utilities;

namespace QuanoLix
{
    /// <summary>
    /// Настройки для операций (кнопок действий) КЛАССА
    /// </summary>
    public class ClassOperSettings : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ClassOperSetting";

        #region BACKWARD

        /// <summary>
        /// Опер. совместимость: Версия 11.7
        /// Чтение/запись настроек
        /// </summary>
        public BackwardCompatibilityInfo_117 BackwardCompatibility_1172;
        /// <summary>
        /// Внутренний класс для настроек обратной совместимости с 11.7
        /// После итераций отладки 11.7 от некоторых атрибутов левой операции было решено отказаться:
        /// <list type="bullet">
        /// <item>Для новой "левой" операции (MainOperBtnX) представление не обязательно: возьмется дефолтное первое.</item>
        /// <item>Из механизма проверки на дубликаты операции исключается задание Представлений ObjectView, ListView, EditView.</item>
        /// </list>
        /// Атрибуты, от которыз прщего отказались, но они пока еще  г.б. это задаются в Правах Доступа в виде обьектов Полей - сохраняем для временной обратной совместимости.
        /// Кроме того, ввелся атрибут <list type="bullet"><item>Обьект исп. в усл-ии видимости и дезактивации: TorlafenExecObjectUsage.WhereStr для вычисляемого обьекта, = false при отсутствии выч.
        /// обьекта, а так же undefined и пустая строка для требования отсут-я в таблице записи для задан. ключа (ObjectID=MainRowID)</item>
        /// </list>
        /// </summary>
        public class BackwardCompatibilityInfo_117
        {
            /// <summary>
            /// Если задано эти 2 атрибута: ObjectName и OwnerType, то в xml-формате ClassOperSetting блок новой ExecutionObjectUse пишется, в противном случае нет.
            /// Если блок новой ExecutionObjectUse не записывается, то ниже атрибуты заполняются в которых только одно слово Undefined при нулевым в ExecutionObjectUse.ObjName и пустом в ExecutionObjectUse.OwnerType.
            /// Поэтому считаю незаданность отрицательным результатом.
            /// Атрибуты ObjectVisibilitiCondName, ObjectReadOnlyCondName также не используется в проверках.
            /// </summary>
            /// <param name="reader"></param>
            /// <returns>Если есть хоть одно задание - то неявно записывается элемент в xml-формате.</returns>
            /// 
            internal bool ReadXml(XmlReader reader)
            {
                // Attributes are read while the reader is still on the start tag. The caller must
                // call this before the reader moves on to child nodes.
                ObjectName = XmlSerializableUtils.GetString(reader, "ObjectName");
                OwnerType = XmlSerializableUtils.GetString(reader, "OwnerType");
                OwnerName = XmlSerializableUtils.GetString(reader, "OwnerName");
                // Если задан тип владельца и обьекта (пусть и *), то Вычисляемый обьект условий вид-ти и дезактиации используется.
                return ObjectName.IsDefined() || OwnerType.IsDefined() || OwnerName.IsDefined();
            }
            /// <summary>
            /// All three attributes are written even when they are empty strings. The block only
            /// exists when reading found a defined value.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                XmlSerializableUtils.WriteString(writer, "ObjectName", ObjectName);
                XmlSerializableUtils.WriteString(writer, "OwnerType", OwnerType);
                XmlSerializableUtils.WriteString(writer, "OwnerName", OwnerName);
            }

            /// <summary>
            /// 11.7: переход с ExecObjName,ExecObjType на  ExecutionObject.Name & ExecutionObject.Type
            /// </summary>
            public string ObjectName { get; set; } = "";
            /// <summary>
            /// Только при 11,7 записанном формате при несохраненном новом ExecutionObject.OwnerName
            /// </summary>
            public string OwnerName { get; set; } = "";
            /// <summary>
            /// 11.7: переход с ExecObjName,ExecObjType на  ExecutionObject.Name & ExecutionObject.OwnerType
            /// </summary>
            public string OwnerType { get; set; } = "";
        }

        #endregion

        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Имя операции.
        /// Если это ОП, то:
        /// ObjectOperations[i].MainOperBtnX//Main_Design//, с указанием обязательной операции, выступающей как подпись этой кнопки, где х - индекс подпункта меню в этом массиве.
        /// Если это ФП, (foldersProperties), то:
        /// ObjectOperations[i].OperName. 
        /// </summary>
        public string OperName { get; set; } = "";

        /// <summary>
        /// Настройка для илон кнопки выполнения операции, подпись для кнопок 
        /// Если это ОП, то:
        /// ObjectOperations[i].MainOperBtnX//Main_Design//, с указанием обязательной операции, выступающей как подпись этой кнопки, где х - индекс подпункта меню в этом массиве.
        /// Если это ФП, (foldersProperties), то:
        /// ObjectOperations[i].ButtonPrompt. 
        /// </summary>
        public string Caption { get; set; } = "";

        /// <summary>
        /// Имя представления, которое будет открыто при нажатии кнопки действий
        /// Если это ОП, то:
        /// ObjectOperations[i].MainOperBtnXView//Main_Design//., где х - индекс подпункта меню в этом массиве.
        /// Если это ФП, (foldersProperties), то:
        /// ObjectOperations[i].OperView
        /// </summary>
        public string View { get; set; } = "";
        /// <summary>
        /// Имя селектора, для которого открывается операция.
        /// Если это ОП, то:
        /// ObjectOperations[i].MainOperBtnX2Selector//Main_Design//., где х - индекс подпункта меню в этом массиве.
        /// Если это ФП, (foldersProperties), то:
        /// ObjectOperations[i].Selector
        /// </summary>
        public string Selector { get; set; } = "";
        /// <summary>
        /// Уровень доступа к кнопке не зависимости от операции
        /// Если это ОП, то:
        /// ObjectOperations[i].MainOperBtnX2AccessRigth//Main_Design//, где х - индекс подпункта меню в этом массиве.
        /// Если это ФП, (foldersProperties), то:
        /// ObjectOperations[i].AccessRigth */
        /// </summary>
        public ButtonAccessRight AccessRight { get; set; } = ButtonAccessRight.Access;
        /// <summary>
        /// Путь к картинке для панели. указывается только для операций класса. Название картинки. Имена меню-кнопок обращаются к RAV->Pictures,а если код ‘[', то как есть, с указанием пути для скобок.
        /// Если это ОП, то:
        /// ObjectOperations[i].MainOperBtnXPicture//Main_Design//, где х - индекс подпункта меню в этом массиве.
        /// Если это ФП, (foldersProperties), то:
        /// ObjectOperations[i].Picture */
        /// 
        /// 09.06.2016 а точнее 08.12.2015 в Main_Design настройка объявлена из Main_Design, 
        /// </summary>
        public string Picture { get; set; } = string.Empty;

        #region ClassName

        /// <summary>
        /// <para>Необязательный частичный Тип класса объекта TorlafenF_ISI info owners_ISI.name ctype_ISI.contentobject (не тотально)</para>
        /// <para>Не совместим с полем TypeGenericStr</para>
        /// </summary>
        public string ClassName { get; set; }

        #endregion

        /// <summary>
        /// Где можно расположить ссылку на открытие операции
        /// </summary>
        public ButtonLocation Location { get; set; }

        /// <summary>
        /// Для сериализации JSON - получить уровень доступа в текстовом виде
        /// </summary>
        [JsonIgnore]
        public string AccessRight_Design
        {
            get { return AccessRight.ToString(); }
            set
            {
                // An unparsable string leaves AccessRight unchanged instead of resetting it to
                // Access.
                ButtonAccessRight er = ButtonAccessRight.Access;
                if (System.Enum.TryParse(value, out er))
                {
                    AccessRight = er;
                }
            }
        }

        private ExecutionObjectUseArray _visibilityConds = new ExecutionObjectUseArray();
        /// <summary>
        /// Условия видимости кнопки
        /// </summary>
        public ExecutionObjectUseArray VisibilityConditions
        {
            get{return _visibilityConds;}
            set
            {
                _visibilityConds = value;
                // The Type is stamped on each item so that after saving, ReadXml routes these
                // entries back into the visibility list. A null value would throw here.
                _visibilityConds.ForEach(i => i.Type = "VisibilityConditions");
            }
        }

        private AlfaExecObjectUsage _readOnlyCond = new AlfaExecObjectUsage();
        /// <summary>
        /// Условия отключения кнопки/запрета клика
        /// </summary>
        public AlfaExecObjectUsage ReadOnlyCondition
        {
            get {  return _readOnlyCond; }
            set
            {
               _readOnlyCond = value;
                // The Type is stamped for the same round trip. Without it, a saved entry would be
                // read back into neither condition.
                _readOnlyCond.Type = "ReadOnlyCondition";
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // All attributes are read before the child loop below, because the reader leaves the
            // start tag once Read is called.
            OperName = XmlSerializableUtils.GetString(reader , "OperName");
            AccessRight = XmlSerializableUtils.GetEnum<ButtonAccessRight>(reader , "AccessRight", ButtonAccessRight.Access);
            Caption = XmlSerializableUtils.GetString(reader,"Caption");
            View = XmlSerializableUtils.GetString(reader,"View");
            Selector = XmlSerializableUtils.GetString(reader , "Selector");
            Picture = XmlSerializableUtils.GetString(reader , "Picture");
            // A blank or missing ClassName attribute leaves the property at its previous value,
            // null on a new instance, rather than setting an empty string.
            if (!string.IsNullOrWhiteSpace(XmlSerializableUtils.GetString(reader, "ClassName")))
            {
                ClassName = XmlSerializableUtils.GetString(reader, "ClassName");
            }
            Location = XmlSerializableUtils.GetEnum<ButtonLocation>(reader, "Location", ButtonLocation.NoPreference);
            // The legacy holder is created to probe the attributes. It is then cleared to null
            // when none are defined, so WriteXml writes no legacy attributes for it.
            BackwardCompatibility_1172 = new BackwardCompatibilityInfo_117();
            if (!BackwardCompatibility_1172.ReadXml(reader))
            {
                BackwardCompatibility_1172 = null; // Нет обратной совместимости
            }
            // A self-closing element has no children and no end tag. Looping here would consume
            // the parent's following nodes.
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "ExecutionObjectUse")
                        {
                            var useObject = new AlfaExecObjectUsage();
                            useObject.ReadXml(reader);
                            // Empty usages are dropped on read, matching WriteXml, which never
                            // writes them.
                            if (useObject.IsEmpty) continue;
                            if (useObject.Type == "VisibilityConditions")
                            {
                                // Entries are appended to the current list, which is not cleared
                                // first. Reading into an instance that already has conditions adds
                                // to them.
                                _visibilityConds.Add(useObject);
                            }
                            else if (useObject.Type == "ReadOnlyCondition")
                            {
                                // If several read-only entries appear, the last one read is kept.
                                _readOnlyCond = useObject;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                    // The first end tag seen here is taken as the end of this element. Each
                    // child's ReadXml must leave the reader on that child's own end tag, or this
                    // element ends early.
                    return;
                }
            }
        }
		
		/// <summary>
		/// Запись параметров
		/// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "OperName", OperName);
            XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);
            XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption);
            XmlSerializableUtils.WriteString(xmlWriter, "View", View);
            XmlSerializableUtils.WriteString(xmlWriter, "Selector", Selector);
            XmlSerializableUtils.WriteString(xmlWriter, "Picture", Picture);
            XmlSerializableUtils.WriteEnum(xmlWriter, "Location", Location);
            // ClassName is written only when it is non-blank, matching the read rule that ignores
            // blank values.
            if (!string.IsNullOrWhiteSpace(ClassName))
            {
                XmlSerializableUtils.WriteString(xmlWriter, "ClassName", ClassName);
            }
            // The legacy attributes go out before any child element, since an XmlWriter cannot add
            // attributes to an element once its content has started.
            if (BackwardCompatibility_1172 != null)
            {
                BackwardCompatibility_1172.WriteXml(xmlWriter);
            }
            // A null or empty read-only condition is omitted. Reading then leaves the default
            // empty instance.
            if (_readOnlyCond != null && !_readOnlyCond.IsEmpty )
            {
                _readOnlyCond.WriteXml(xmlWriter);
            }
            // Each non-empty visibility condition becomes its own ExecutionObjectUse child with
            // Type VisibilityConditions, as set by the property setter.
            _visibilityConds.ForEach(v=> { if (!v.IsEmpty) v.WriteXml(xmlWriter); });
            xmlWriter.WriteEndElement();
        }

    }
}
