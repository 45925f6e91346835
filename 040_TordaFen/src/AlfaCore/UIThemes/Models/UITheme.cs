/*
 * A UI theme: its flags, type, accessibility and visibility, plus a list of style groups and
 * technical info, serialized under the UITheme tag. ReadXml mirrors WriteXml. It reads the scalar
 * values first, then merges the group list, then reads TechInfo.
 */
using System;
using System.Data;
using QuanoLix;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;

namespace AlfaCore.UIThemes.Models
{
    [Serializable]
    public partial class UITheme : UIModel, IIxviDexInfo ,IAlfaDesignLightInfo
    {
        public new const string XMLTAG = "UITheme";

        #region Properties

		public bool IsDefault { get; set; }

        public bool IsCustomerConfigurable { get; set; }

        public bool IsActive { get; set; }

        public UIThemeType Type { get; set; }

        public AlfaAccessibility Accessibility { get; set; }

        public Visibility Visibility { get; set; }

		/// <summary>
		/// The list is initialized non-null so that ReadXml can merge into it directly. Reading
		/// into an existing theme updates groups with matching names and appends the others.
		/// </summary>
		public UIStyleGroupList UIThemeStyleGroups { get; set; } = new UIStyleGroupList();

		/// <summary>
		/// A string view of TechInfo. A null TechInfo, or blank input to the setter, yields a fresh
		/// IxviDexInfo(true, true).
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
                    var info = new IxviDexInfo(true, true);
                    XmlSerializableUtils.ReadXml(info, value);
                    TechInfo = new IxviDexInfo(info);
                }
                else
                    TechInfo = new IxviDexInfo(true, true);
            }
        }

        public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true, true);

        #endregion Properties

        public override string XmlElementTag => XMLTAG;

        public override void ReadXml(XmlReader xmlReader)
        {
            Name = XmlSerializableUtils.GetString(xmlReader, nameof(Name));
            Caption = XmlSerializableUtils.GetString(xmlReader, nameof(Caption));
            // Accessibility and Visibility fall back to each enum's default value when absent,
            // while Type falls back to Light.
            Accessibility = XmlSerializableUtils.GetEnum(xmlReader, nameof(Accessibility), default(AlfaAccessibility));
            Visibility = XmlSerializableUtils.GetEnum(xmlReader, nameof(Visibility), default(Visibility));
            IsActive = XmlSerializableUtils.GetBoolean(xmlReader, nameof(IsActive));
            IsDefault = XmlSerializableUtils.GetBoolean(xmlReader, nameof(IsDefault));
            IsCustomerConfigurable = XmlSerializableUtils.GetBoolean(xmlReader, nameof(IsCustomerConfigurable));
            Type = XmlSerializableUtils.GetEnum(xmlReader, nameof(Type), UIThemeType.Light);
            // A self-closing UITheme element has no group list or TechInfo children to read.
            if (xmlReader.IsEmptyElement)
                return;

            UIThemeStyleGroups.ReadXml(xmlReader);
            // After the group list is read, the reader steps past an end tag that is not this
            // theme's own, so that a following TechInfo element can be recognized.
            if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name != XMLTAG)
            {
                xmlReader.Read();
                xmlReader.MoveToContent();
            }

            if (xmlReader.Name == IxviDexInfo.XMLTAG)
                TechInfo.ReadXml(xmlReader);
        }

        /// <summary>
        /// The boolean flags are written with WriteBoolean, matching the GetBoolean reads. The
        /// groups must precede TechInfo to match ReadXml.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Name), Name, false);
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Caption), Caption, false); ;
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Accessibility), Accessibility.GetEnumName(), false);
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Visibility), Visibility.GetEnumName(), false);
            XmlSerializableUtils.WriteBoolean(xmlWriter, nameof(IsActive), IsActive);
            XmlSerializableUtils.WriteBoolean(xmlWriter, nameof(IsDefault), IsDefault);
			XmlSerializableUtils.WriteBoolean(xmlWriter, nameof(IsCustomerConfigurable), IsCustomerConfigurable);
            XmlSerializableUtils.WriteString(xmlWriter, nameof(Type), Type.GetEnumName(), false);

            UIThemeStyleGroups.WriteXml(xmlWriter); 
            TechInfo.WriteXml(xmlWriter);

            xmlWriter.WriteEndElement();
		}

		#region Constructors

		public UITheme()
        {
        }
        #endregion Constructors

    }
}
