/*
 * Shared base for ADIF import and export event templates. It stores the scheme name, the file
 * location, variable names with their SQL, and run flags such as Verbose, WithoutCommit and
 * synchronous execution with a timeout. ReadXmlAttrs and WriteXmlAttrs extend the base template's
 * attribute serialization, so these values round-trip as attributes on the template's XML element.
 * Subclasses supply only the element tag and the event type.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore.Events
{
    public abstract class AEMF_AdifEventTemplate : AEMF_EventTemplate
    {
        public string Scheme { get; set; } = "";

        public string FolderPath { get; set; } = "";

        public string FileName { get; set; } = "";

        /// <summary>
        /// Filled from a comma-separated attribute on read and written back as a comma string.
        /// </summary>
        public AlfaStrArray VarNames { get; set; } = new();

        public string VarSql { get; set; } = "";
        /// <summary>
        /// Both obsolete properties read and write VarSql, so all three names refer to one value.
        /// </summary>
        [Obsolete()]
        public string VarAlfaSql_Design
        {
            get => VarSql;
            set => VarSql = value;
        }
        [Obsolete()]
        public string VarNativeSql_Design
        {
            get => VarSql;
            set => VarSql = value;
        }

        public bool Verbose { get; set; } = false;

        public bool WithoutCommit { get; set; } = false;

        public bool ParseUserArgs { get; set; } = false;

        public bool Synchron { get; set; } = false;

        /// <summary>
        /// Timeout value, defaulting to 60. Its unit is set by the code that consumes it.
        /// </summary>
        public int SynchronTimeout { get; set; } = 60;

        public AEMF_AdifEventTemplate() : base()
        {
            
        }

        /// <summary>
        /// Synchron and SynchronTimeout keep their defaults (false, 60) when their attributes
        /// are absent from the XML.
        /// </summary>
        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            // Base attributes are read first, then this class's own attributes.
            base.ReadXmlAttrs(xmlReader);

            Scheme = XmlSerializableUtils.GetStringValue(xmlReader, nameof(Scheme));

            FileName = XmlSerializableUtils.GetStringValue(xmlReader, nameof(FileName));

            FolderPath = XmlSerializableUtils.GetStringValue(xmlReader, nameof(FolderPath));

            VarSql = XmlSerializableUtils.GetStringValue(xmlReader, nameof(VarSql));

            // Splits the attribute on commas into the existing VarNames array instead of assigning
            // a new one.
            XmlSerializableUtils.GetStrArrayValue(xmlReader, nameof(VarNames), VarNames, ',');

            Verbose = XmlSerializableUtils.GetBoolValue(xmlReader, nameof(Verbose));

            WithoutCommit = XmlSerializableUtils.GetBoolValue(xmlReader, nameof(WithoutCommit));

            // ParseUserArgs and Synchron use the reader that takes an explicit default of false
            // for missing attributes.
            ParseUserArgs = XmlSerializableUtils.GetBoolean(xmlReader, nameof(ParseUserArgs), false);

            Synchron = XmlSerializableUtils.GetBoolean(xmlReader, nameof(Synchron), false);

            string synchronTimeout = xmlReader.GetAttribute(nameof(SynchronTimeout));
            if (!string.IsNullOrEmpty(synchronTimeout))
                SynchronTimeout = XmlConvert.ToInt32(synchronTimeout);
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);

            xmlWriter.WriteAttributeString(nameof(Scheme), Scheme);

            xmlWriter.WriteAttributeString(nameof(FileName), FileName);

            xmlWriter.WriteAttributeString(nameof(FolderPath), FolderPath);

            xmlWriter.WriteAttributeString(nameof(VarSql), VarSql);

            // VarNames is joined with commas, matching the separator used on read.
            xmlWriter.WriteAttributeString(nameof(VarNames), VarNames.ToCommaString());

            // XmlConvert writes booleans as "true" or "false".
            xmlWriter.WriteAttributeString(nameof(Verbose), XmlConvert.ToString(Verbose));
            xmlWriter.WriteAttributeString(nameof(WithoutCommit), XmlConvert.ToString(WithoutCommit));

            XmlSerializableUtils.WriteBoolean(xmlWriter, nameof(ParseUserArgs), ParseUserArgs);

            XmlSerializableUtils.WriteBoolean(xmlWriter, nameof(Synchron), Synchron);
            xmlWriter.WriteAttributeString(nameof(SynchronTimeout), XmlConvert.ToString(SynchronTimeout));
        }
    }
}
