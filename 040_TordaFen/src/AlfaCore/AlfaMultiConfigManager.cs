/*
 * Tracks which database configuration is current and which are named primary and secondary, and
 * gates updates between them. ReadFromDatabase drives it: it clears the names, loads the stored
 * MultipleConfiguration XML definition through ReadXml, then takes the current name from the
 * database info. Active is true only when all three names are nonblank. IsPrimary and IsSecondary
 * compare the current name case-insensitively, and IsUpdateAllowed refuses writes into the primary
 * configuration from any other.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    public sealed class AlfaMultiConfigManager : IAlfaXmlSerializable
    {
        public const string XMLOBJECT = "MultipleConfiguration";
        public const string XMLTAG = "MultiConfig";

        public string XmlElementTag { get { return XMLTAG; } }

        /// <summary>
        /// Model source that supplies the view manager holding the XML definition and the database
        /// whose info names the current configuration.
        /// </summary>
        private AlfaModelSource ms;

        public bool Active { get; private set; }
        public string CurrentConfig { get; private set; } = "";
        public string PrimaryConfig { get; private set; } = "";
        public string SecondaryConfig { get; private set; } = "";

        public AlfaMultiConfigManager(AlfaModelSource ms)
        {
            this.ms = ms;
        }

        /// <summary>
        /// Active is not reset here; only ReadFromDatabase recomputes it.
        /// </summary>
        public void Clear()
        {
            CurrentConfig = "";
            PrimaryConfig = "";
            SecondaryConfig = "";
        }

        public void ReadFromDatabase()
        {
            // Clearing first means a missing or blank definition, or no database, leaves empty
            // names rather than ones kept from an earlier read.
            Clear();

            AlfaXmlObject dafinition = ms.ViewManager.GetXmlObjectDef(XMLOBJECT);
            if (dafinition != null && !string.IsNullOrWhiteSpace(dafinition.XmlDef))
            {
                XmlSerializableUtils.ReadXml(this, XMLTAG, dafinition.XmlDef);
            }

            if (ms.DB != null)
            {
                this.CurrentConfig = ms.DB.DbInfo.Configuration;
            }

            // Example: PrimaryConfig is PRODUCTION and SecondaryConfig is REPOSITORY, but there is
            // no database, so CurrentConfig stays empty and Active is false.
            Active = !String.IsNullOrWhiteSpace(this.CurrentConfig) 
                && !String.IsNullOrWhiteSpace(this.PrimaryConfig) 
                && !String.IsNullOrWhiteSpace(this.SecondaryConfig);
        }

        public bool IsPrimary
        {
            get { return !string.IsNullOrWhiteSpace(CurrentConfig)
                && CurrentConfig.Equals(PrimaryConfig, StringComparison.InvariantCultureIgnoreCase); }
        }

        public bool IsSecondary
        {
            get { return !string.IsNullOrWhiteSpace(CurrentConfig)
                && CurrentConfig.Equals(SecondaryConfig, StringComparison.InvariantCultureIgnoreCase); }
        }

        /// <summary>
        /// PrimaryConfig and SecondaryConfig attributes are read, then ConfigInfo elements; a
        /// ConfigInfo with empty Dependencies becomes primary, any other becomes secondary, and a
        /// later element of the same kind overwrites an earlier one.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            this.PrimaryConfig = XmlSerializableUtils.GetString(xmlReader, "PrimaryConfig");
            this.SecondaryConfig = XmlSerializableUtils.GetString(xmlReader, "SecondaryConfig");
            // A self-closing MultiConfig has no ConfigInfo children, so only the attributes apply;
            // the loop below would otherwise read on past this element.
            if (xmlReader.IsEmptyElement) return;

            /* Sample of file
                <MultiConfig>
                  <ConfigInfo Name = "PRODUCTION" Dependencies = "" />
                  <ConfigInfo Name = "REPOSITORY" Dependencies = "PRODUCTION" />
                </MultiConfig>
             */
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == AlfaMMConfigInfo.XMLTAG)
                {
                    var cfg = new AlfaMMConfigInfo();
                    cfg.ReadXml(xmlReader);
                    if (cfg.Dependencies == "") 
                    {
                        this.PrimaryConfig = cfg.Name;
                    }
                    else 
                    {
                        this.SecondaryConfig = cfg.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Writes PrimaryConfig and SecondaryConfig as attributes, which ReadXml also accepts.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);

            XmlSerializableUtils.WriteString(xmlWriter, "PrimaryConfig", this.PrimaryConfig, false);
            XmlSerializableUtils.WriteString(xmlWriter, "SecondaryConfig", this.SecondaryConfig, false);

            xmlWriter.WriteEndElement();
        }

        public bool IsUpdateAllowed(IIxviDexInfo srcObj, IIxviDexInfo trgObj)
        {
            // This comparison is case-sensitive, unlike IsPrimary. Example: with Primary
            // PRODUCTION, a PRODUCTION target and a REPOSITORY source give false, while a target
            // in any other configuration is allowed whatever the source.
            if (trgObj.TechInfo.Configuration == this.PrimaryConfig
                && srcObj.TechInfo.Configuration != this.PrimaryConfig) 
            {
                return false; // update in primary configuration is allowed only from primary
            }

            return true;
        }
    }
}
