using System.ComponentModel;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// Стрелка на конце линии связи
    /// </summary>
    public class AlfaLinkArrow : IAlfaLinkArrow
    {
        /// <summary>
        /// Стиль стрелки
        /// </summary>
        private AlfaLinkArrowStyle style;

        /// <summary>
        /// Размер стрелки
        /// </summary>
        private AlfaLinkArrowSize size = AlfaLinkArrowSize.Middle;

        /// <summary>
        /// Конструктор
        /// </summary>
        public AlfaLinkArrow()
        {
        }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public AlfaLinkArrow(AlfaLinkArrowStyle aStyle, AlfaLinkArrowSize aSize)
        {
            style = aStyle;
            size = aSize;
        }

        /// <summary>
        /// Конструктор, копирующий параметры из существующей стрелки
        /// </summary>
        /// <param name="anArrow">Стрелка, параметры которой копируются в создаваемую стрелку</param>
        public AlfaLinkArrow(AlfaLinkArrow anArrow)
        {
            style = anArrow.style;
            size = anArrow.size;
        }

        #region Реализация IAlfaLinkArrow

        /// <summary>
        /// Стиль стрелки
        /// </summary>
        public AlfaLinkArrowStyle Style
        {
            get
            {
                return style;
            }

            set
            {
                style = value;
            }
        }

        /// <summary>
        /// Размер стрелки
        /// </summary>
        public AlfaLinkArrowSize Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
            }
        }

        /// <summary>
        /// Приводит в начальное состояние
        /// </summary>
        public void Reset()
        {
            style = AlfaLinkArrowStyle.None;
            size = AlfaLinkArrowSize.Middle;
        }

        /// <summary>
        /// Записывает параметры стрелки в буфер
        /// </summary>
        /// <param name="buffer">Буфер</param>
        public void PutIntoBuffer(AlfaBuffer buffer)
        {
            // Element code written ahead of the arrow fields. GetFromBuffer reads and discards it,
            // so the two methods must stay in step.
            int elementCode = 500;

            // Layout is three ints in this order: code, style, size. GetFromBuffer reads them in
            // the same order.
            buffer.Put(elementCode);
            buffer.Put((int)style);
            buffer.Put((int)size);
        }

        /// <summary>
        /// Считывает параметры стрелки из XML
        /// </summary>
        /// <param name="reader">Объект считывания из XML</param>
        public void ReadXmlAttributes(XmlReader reader)
        {
            // Reset comes first so that a missing attribute leaves the default (None, Middle)
            // rather than the value from before.
            Reset();

            string attrValue = reader.GetAttribute("Style");

            if (attrValue != null)
            {
                // The enum type converter parses the text written by WriteXmlAttributes. Text that
                // is not a member name makes ConvertFrom throw.
                style = (AlfaLinkArrowStyle)TypeDescriptor.GetConverter(style).ConvertFrom(attrValue);
            }

            attrValue = reader.GetAttribute("Size");

            if (attrValue != null)
            {
                size = (AlfaLinkArrowSize)TypeDescriptor.GetConverter(size).ConvertFrom(attrValue);
            }
        }

        /// <summary>
        /// Сохраняет параметры стрелки в XML
        /// </summary>
        /// <param name="writer">Объект сохранения в XML</param>
        public void WriteXmlAttributes(AlfaXmlWriter writer)
        {
            // Names are written as enum text, not numbers. This matches the parsing in
            // ReadXmlAttributes.
            writer.WriteAttributeString("Style", (string)TypeDescriptor.GetConverter(style).ConvertTo(style, typeof(string)));
            writer.WriteAttributeString("Size", (string)TypeDescriptor.GetConverter(size).ConvertTo(size, typeof(string)));
        }

        /// <summary>
        /// Считывает параметры стрелки из буфера
        /// </summary>
        /// <param name="buffer">Буфер</param>
        public void GetFromBuffer(AlfaBuffer buffer)
        {
            // The element code is read only to move past it. It is not checked against the code
            // written by PutIntoBuffer.
            buffer.GetInt();   //код элемента буфера
            // The ints are cast straight to the enums without range checks, so an unknown number
            // is kept as it is.
            style = (AlfaLinkArrowStyle)buffer.GetInt();
            size = (AlfaLinkArrowSize)buffer.GetInt();
        }

        /// <summary>
        /// Копирует параметры существующей стрелки
        /// </summary>
        /// <param name="anArrow">Стрелка, параметры которой копируются в данную</param>
        public void Set(AlfaLinkArrow anArrow)
        {
            style = anArrow.style;
            size = anArrow.size;
        }
        #endregion

        #region Методы

        /// <summary>
        /// Возвращает строковое представление объекта
        /// </summary>
        /// <returns>Строковое представление объекта</returns>
        public override string ToString()
        {
            return style.ToString() + ", " + size.ToString();
        }

        /// <summary>
        /// Сравнивает данный объект с существующим
        /// </summary>
        /// <param name="obj">Объект, с которым сравнивается данный</param>
        /// <returns>Равны ли объекты</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance even when the fields are the same.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            AlfaLinkArrow arrow = (AlfaLinkArrow)obj;

            return (style == arrow.style) && (size == arrow.size);
        }

        /// <summary>
        /// Возвращает хэш-код для объекта
        /// </summary>
        /// <returns>Хэш-код для объекта</returns>
        public override int GetHashCode()
        {
            // The hash is built from the same two fields that Equals compares, through ToString,
            // so equal arrows give equal hash codes.
            return ToString().GetHashCode();
        }
        #endregion
    }
}
