using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// One culture of the meta-model, keyed by its LCID (BaseCulture). It says whether the culture
    /// is the primary one (IsDefault), whether instance data is translated into it (IsInstTrans),
    /// which UI culture goes with it (ConfigCulture) and which culture its help uses. Stored as an
    /// "AlfaMMCulture" element inside the multi-culture settings.
    /// </summary>
    public class AlfaMMCulture
    {
        public const string XML_ELEMENT = "AlfaMMCulture";

        /// <summary>
        /// LCID of English (United States), the configuration culture.
        /// </summary>
        public const int LCID_EN_US = 1033;

        /// <summary>
        /// Units in which page sizes and margins are entered for this culture.
        /// </summary>
        public enum MeasurmentUnits
        {
            Centimeter = 0,
            Inch = 1,
        }

        private int baseCulture = CultureInfo.InvariantCulture.LCID;
        private int configCulture = LCID_EN_US;
        private int helpCulture = 0;
        private bool bIsDefault = false;
        private bool bIsInstTrans = false;
        private MeasurmentUnits measurmentUnit = MeasurmentUnits.Centimeter;
        private string automatedAssistantParameter = "";
        private string picture = "";

        /// <summary>
        /// Attributes of the stored element that this class does not interpret. They are kept so
        /// that reading and writing a culture loses nothing.
        /// </summary>
        private readonly Dictionary<string, string> otherAttributes = new Dictionary<string, string>();

        public AlfaMMCulture()
        {
        }

        public AlfaMMCulture(int anLCID)
        {
            baseCulture = anLCID;
        }

        /// <summary>
        /// Copy of another culture, with every setting.
        /// </summary>
        public AlfaMMCulture(AlfaMMCulture aSource)
        {
            baseCulture = aSource.baseCulture;
            configCulture = aSource.configCulture;
            helpCulture = aSource.helpCulture;
            bIsDefault = aSource.bIsDefault;
            bIsInstTrans = aSource.bIsInstTrans;
            measurmentUnit = aSource.measurmentUnit;
            automatedAssistantParameter = aSource.automatedAssistantParameter;
            picture = aSource.picture;
            foreach (KeyValuePair<string, string> pair in aSource.otherAttributes)
            {
                otherAttributes[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// LCID of the culture, for example 1031 for German (Germany).
        /// </summary>
        public int BaseCulture
        {
            get { return baseCulture; }
            set { baseCulture = value; }
        }

        /// <summary>
        /// LCID of the user interface culture that goes with this culture.
        /// </summary>
        public int ConfigCulture
        {
            get { return configCulture; }
            set { configCulture = value; }
        }

        /// <summary>
        /// LCID under which help pages are looked up; the culture's own LCID unless set.
        /// </summary>
        public int HelpCulture
        {
            get { return helpCulture > 0 ? helpCulture : baseCulture; }
            set { helpCulture = value; }
        }

        public bool IsDefault
        {
            get { return bIsDefault; }
            set { bIsDefault = value; }
        }

        /// <summary>
        /// True when instance data is translated into this culture (a data culture).
        /// </summary>
        public bool IsInstTrans
        {
            get { return bIsInstTrans; }
            set { bIsInstTrans = value; }
        }

        public MeasurmentUnits MeasurmentUnit
        {
            get { return measurmentUnit; }
            set { measurmentUnit = value; }
        }

        /// <summary>
        /// Value that replaces the solution's automated-assistant placeholder for this culture;
        /// empty when the LCID is to be used.
        /// </summary>
        public string AutomatedAssistantParameter
        {
            get { return automatedAssistantParameter; }
            set { automatedAssistantParameter = value ?? ""; }
        }

        /// <summary>
        /// Gallery icon (for example a flag) shown beside the culture in language selectors;
        /// empty for none.
        /// </summary>
        public string Picture
        {
            get { return picture; }
            set { picture = value ?? ""; }
        }

        /// <summary>
        /// Culture name such as "de-DE"; empty for the invariant culture or an unknown LCID.
        /// </summary>
        public string Name
        {
            get
            {
                CultureInfo ci = TryGetCultureInfo();
                return ci != null ? ci.Name : "";
            }
        }

        /// <summary>
        /// Name in the language of the user interface, for example "German (Germany)". An
        /// unknown LCID gives the number.
        /// </summary>
        public string DisplayName
        {
            get
            {
                CultureInfo ci = TryGetCultureInfo();
                return ci != null ? ci.DisplayName : baseCulture.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Name of the user interface culture (ConfigCulture) in the language of the user
        /// interface. An unknown LCID gives the number.
        /// </summary>
        public string ConfigCultureDisplayName
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(configCulture).DisplayName;
                }
                catch (ArgumentException)
                {
                    return configCulture.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Name in the culture's own language, for example "Deutsch (Deutschland)". An unknown
        /// LCID gives the number.
        /// </summary>
        public string NativeName
        {
            get
            {
                CultureInfo ci = TryGetCultureInfo();
                return ci != null ? ci.NativeName : baseCulture.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A new, writable CultureInfo for BaseCulture. Throws CultureNotFoundException for an
        /// LCID the system does not know.
        /// </summary>
        public CultureInfo CreateCultureInfo()
        {
            return new CultureInfo(baseCulture);
        }

        private CultureInfo TryGetCultureInfo()
        {
            try
            {
                return CultureInfo.GetCultureInfo(baseCulture);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        #region Xml

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XML_ELEMENT);
            writer.WriteAttributeString("BaseCulture", XmlConvert.ToString(baseCulture));
            writer.WriteAttributeString("ConfigCulture", XmlConvert.ToString(configCulture));
            if (helpCulture > 0)
            {
                writer.WriteAttributeString("HelpCulture", XmlConvert.ToString(helpCulture));
            }
            writer.WriteAttributeString("IsDefault", XmlConvert.ToString(bIsDefault));
            writer.WriteAttributeString("IsInstTrans", XmlConvert.ToString(bIsInstTrans));
            writer.WriteAttributeString("MeasurmentUnit", measurmentUnit.ToString());
            if (automatedAssistantParameter != "")
            {
                writer.WriteAttributeString("AutomatedAssistantParameter", automatedAssistantParameter);
            }
            if (picture != "")
            {
                writer.WriteAttributeString("Picture", picture);
            }
            foreach (KeyValuePair<string, string> pair in otherAttributes)
            {
                writer.WriteAttributeString(pair.Key, pair.Value);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the culture element and leaves it on the element's end (or on the
        /// element itself when it is empty).
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            otherAttributes.Clear();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "BaseCulture":
                        baseCulture = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "ConfigCulture":
                        configCulture = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "HelpCulture":
                        helpCulture = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "IsDefault":
                        bIsDefault = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "IsInstTrans":
                        bIsInstTrans = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "MeasurmentUnit":
                        MeasurmentUnits mu;
                        if (Enum.TryParse(reader.Value, true, out mu))
                        {
                            measurmentUnit = mu;
                        }
                        break;
                    case "AutomatedAssistantParameter":
                        automatedAssistantParameter = reader.Value;
                        break;
                    case "Picture":
                        picture = reader.Value;
                        break;
                    default:
                        otherAttributes[reader.Name] = reader.Value;
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }
            // Child content is not used; skip to the end of this element.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    break;
                }
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            AlfaMMCulture other = obj as AlfaMMCulture;
            if (other == null)
            {
                return false;
            }
            if (baseCulture != other.baseCulture || configCulture != other.configCulture
                || helpCulture != other.helpCulture || bIsDefault != other.bIsDefault
                || bIsInstTrans != other.bIsInstTrans || measurmentUnit != other.measurmentUnit
                || automatedAssistantParameter != other.automatedAssistantParameter || picture != other.picture
                || otherAttributes.Count != other.otherAttributes.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> pair in otherAttributes)
            {
                string value;
                if (!other.otherAttributes.TryGetValue(pair.Key, out value) || value != pair.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return baseCulture;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
