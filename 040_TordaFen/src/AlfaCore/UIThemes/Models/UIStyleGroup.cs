/*
 * A named, typed group of UI styles with accessibility and visibility, stored as XML under the
 * UIStyleGroup tag. The element carries Name, Caption and Type, and then holds the style list and
 * the technical info as children. ReadXml expects the children in the order WriteXml emits them.
 * Static lists sort the group types into private, protected, public and custom-attribute sets, and
 * static helpers query those sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.UIThemes.Models
{
    [Serializable]
    public partial class UIStyleGroup : UIModel, IAlfaDesignLightInfo, IIxviDexInfo 
    {
        public new const string XMLTAG = "UIStyleGroup";
        /// <summary>
        /// These lists are shared by all instances. The Get... methods below return the list
        /// objects themselves, not copies.
        /// </summary>
        private static List<UIStyleGroupType> PrivateGroupTypes = new List<UIStyleGroupType> { UIStyleGroupType.Navigation, UIStyleGroupType.Masthead, UIStyleGroupType.Global };
        private static List<UIStyleGroupType> ProtectedGroupTypes = new List<UIStyleGroupType> { UIStyleGroupType.Indicator, UIStyleGroupType.Enum };
        private static List<UIStyleGroupType> GroupTypes = new List<UIStyleGroupType> { UIStyleGroupType.Navigation, UIStyleGroupType.Masthead, UIStyleGroupType.Indicator, UIStyleGroupType.Enum, UIStyleGroupType.Graphic, UIStyleGroupType.Custom, UIStyleGroupType.Global };
        private static List<UIStyleGroupType> PublicGroupTypes = new List<UIStyleGroupType> { UIStyleGroupType.Custom };
        private static List<UIStyleGroupType> CustomAttributeGroupTypes = new List<UIStyleGroupType> { UIStyleGroupType.Custom, UIStyleGroupType.Graphic };

        #region Properties

        public UIStyleGroupType Type { get; set; }

        public AlfaAccessibility Accessibility { get; set; }

        public Visibility Visibility { get; set; }

		virtual public UIStyleList UIStyles { get; set; } = new UIStyleList();

        /// <summary>
        /// Exposes TechInfo as an XML string. The getter first replaces a null TechInfo with new
        /// IxviDexInfo(true, true). The setter treats null, empty or whitespace input as a reset to
        /// such a fresh instance.
        /// </summary>
        [XmlIgnore]
        public string strTechInfo
        {
            get
            {
                if (TechInfo == null)
                    TechInfo = new IxviDexInfo(true, true);
                return XmlSerializableUtils.WriteXml(TechInfo);
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The XML is parsed into a temporary instance, and TechInfo is then set to a
                    // new IxviDexInfo built from it.
                    var info = new IxviDexInfo(true, true);
                    XmlSerializableUtils.ReadXml(info, value);
                    TechInfo = new IxviDexInfo(info);
                }
                else
                    TechInfo = new IxviDexInfo(true, true);
            }
        }

        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true,true);

        #endregion Properties

        #region Constructors

        public UIStyleGroup()
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Falls back to the type when Name is unset. For example, an unnamed Custom group displays
        /// as its enum name.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Name))
                return Type.ToString();
            return Name;
        }
        #endregion Public Methods

        #region ITorlafenDesignLightInfo Interface Implementation

        public override string XmlElementTag => XMLTAG;

        public override void ReadXml(XmlReader reader)
        {
			Name = XmlSerializableUtils.GetString(reader, nameof(Name)); ;
			Caption = XmlSerializableUtils.GetString(reader, nameof(Caption));
            // Custom is passed as the default value for Type.
            Type = XmlSerializableUtils.GetEnum(reader, nameof(Type), UIStyleGroupType.Custom);

            // A self-closing element has no children, so UIStyles and TechInfo keep whatever they
            // already held.
            if (reader.IsEmptyElement)
                return;

            UIStyles.ReadXml(reader);
            // If UIStyles.ReadXml stopped on an end tag that is not this group's own, the reader
            // steps past it so that a following TechInfo element can be detected.
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name != XMLTAG)
            {
                reader.Read();
                reader.MoveToContent();
            }

            if (reader.Name == IxviDexInfo.XMLTAG)
                TechInfo.ReadXml(reader);
        }

        /// <summary>
        /// The writing order matters: the style list comes before TechInfo, which is the order
        /// ReadXml consumes them.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Name), Name, false);
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Caption), Caption, false); ;
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Type), Type.GetEnumName(), false);
            UIStyles.WriteXml(xmlWriter);
            TechInfo.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        #endregion ITorlafenDesignLightInfo Interface Implementation

        #region Static Methods

        public static string[] GetGroupTypeNames()
        {
            return Enum.GetNames(typeof(UIStyleGroupType));
        }

        public static bool IsPrivateGroup(string groupName)
        {
            // The given name is compared with the GetEnumName result of each private type, using
            // List.Contains with default string equality, so the case must match exactly.
            return PrivateGroupTypes.Select(gType => gType.GetEnumName()).ToList().Contains(groupName);
        }
        public static bool IsPrivateGroup(UIStyleGroupType groupType)
        {
            return PrivateGroupTypes.Contains(groupType);
        }
        public static bool IsPublicGroup(UIStyleGroupType groupType)
        {
            // Only Custom counts here. The result comes from a direct comparison, not from the
            // PublicGroupTypes list.
            return groupType == UIStyleGroupType.Custom;
        }

        public static bool IsProtectedGroupType(UIStyleGroupType groupType)
        {
            return ProtectedGroupTypes.Contains(groupType);
        }

        public static bool IsCustomAttributeGroup(UIStyleGroupType groupType)
        {
            return CustomAttributeGroupTypes.Contains(groupType);
        }

        public static List<UIStyleGroupType> GetAllStyleGroupTypes()
        {
            return GroupTypes;
        }

        public static List<UIStyleGroupType> GetProtectedGroupTypes()
        {
            return ProtectedGroupTypes;
        }
        public static List<UIStyleGroupType> GetPublicGroupTypes()
        {
            return PublicGroupTypes;
        }
        public static List<UIStyleGroupType> GetCustomAttributeGroupTypes()
        {
            return CustomAttributeGroupTypes;
        }
    }
    #endregion Static Methods
}
