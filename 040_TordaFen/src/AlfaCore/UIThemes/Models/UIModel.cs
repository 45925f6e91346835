/*
 * Abstract base for styles, style attributes and attribute values. It holds the common Name and
 * Caption, both defaulting to empty, plus a reference and the Changed and CachedDef flags, and
 * requires each subclass to name its XML element and to read and write itself.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace AlfaCore.UIThemes.Models
{
    public abstract class UIModel : IDefAttributes, IAlfaXmlSerializable
    {
        #region PROPERTIES

        public string Name { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;

        /// <summary>
        /// Excluded from XmlSerializer output, and none of the WriteXml overrides write it either,
        /// so a reference is not carried through a write and read.
        /// </summary>
        [XmlIgnore]
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;

        public bool Changed { get; set; }
        public bool CachedDef { get; set; }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        protected UIModel()
        {
        }

        public abstract string XmlElementTag { get; }

        public abstract void ReadXml(System.Xml.XmlReader xmlReader);

        public abstract void WriteXml(AlfaXmlWriter xmlWriter);

        #endregion CONSTRUCTORS
    }
}
