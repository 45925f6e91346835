/*
 * ADIF import event template. On top of the shared ADIF settings it adds DeleteImportFile, which
 * is serialized as an attribute. It can also rebuild its parameter list from an ADIF import
 * scheme.
 */
using QuanoLix;
using System.Xml;

namespace AlfaCore.Events
{
    public class AEMF_AdifImportEventTemplate : AEMF_AdifEventTemplate
    {
        public const string XMLTAG = "AdifImportEventTemplate";

        public override string XmlElementTag => XMLTAG;

        public override EventTypes EventType => EventTypes.Briritor_StartAdifImport;

        /// <summary>
        /// Defaults to true, both for a new object and when the attribute is missing from the XML.
        /// </summary>
        public bool DeleteImportFile { get; set; } = true;

        public AEMF_AdifImportEventTemplate() : base()
        {
            
        }


        protected override void ReadXmlAttrs(XmlReader xmlReader)
        {
            base.ReadXmlAttrs(xmlReader);

            // Read with GetBoolValue, which takes no explicit default; a missing attribute keeps true.
            DeleteImportFile = xmlReader.GetAttribute(nameof(DeleteImportFile)) == null || XmlSerializableUtils.GetBoolValue(xmlReader, nameof(DeleteImportFile));
        }

        protected override void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
        {
            base.WriteXmlAttrs(xmlWriter);

            // Always written, so a saved template carries an explicit value.
            xmlWriter.WriteAttributeString(nameof(DeleteImportFile), XmlConvert.ToString(DeleteImportFile));

        }

        /// <summary>
        /// Replaces all existing parameters with copies of the scheme's parameters, so any edits to
        /// the previous list are lost. Each scheme parameter is copied into a new AlfaParameterDef
        /// through XmlSerializableUtils.Copy, using "Parameter" as the element name.
        /// </summary>
        public void CreateParametersFromAdifScheme(ADIF_ImportScheme scheme)
        {
            Parameters.Clear();

            scheme.Parameters.ForEach(aParam =>
            {
                AlfaParameterDef def = new();
                XmlSerializableUtils.Copy(aParam, "Parameter", def);
                Parameters.Add(def);
            });
        }
    }
}
