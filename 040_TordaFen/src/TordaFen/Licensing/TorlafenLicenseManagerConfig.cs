/*
 * Holds settings that name an assembly, a class, two methods, a creator type and a service
 * address, each with a built-in default. The constructor that takes a model source loads these
 * settings from the XML definition stored under the "LicenseManager" tag, which it gets through
 * the view manager. ReadXml copies the attributes it recognises from the current element and
 * ignores any others. WriteXml emits the values as attributes of a single element with the same
 * tag, so a written configuration can be read back by the same code.
 */
using System.Xml;
using QuanoLix;

namespace AlfaCore.Licensing
{
    public class AlfaLicenseManagerConfig : IAlfaXmlSerializable
    {
        public const string XMLTAG = "LicenseManager";

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        
        /// <summary>
        /// These defaults remain in effect for any attribute the stored XML does not supply.
        /// </summary>
        public string AssemblyName = "ITPlan";
        public string AssemblyClass = "ITPlanSolution.LicenseServerManager";
        public string ActivateLicenseMethod = "ActivateLicense";
        public string ApplyLicenseMethod = "ApplyLicense";
        public string LicenseCreatorType = "External";

        public string Service = "http://localhost/pit102";
        public AlfaLicenseManagerConfig() { }

        public AlfaLicenseManagerConfig(AlfaModelSource ms)
        {
            ReadFromDatabase(ms);
        }

        public void ReadFromDatabase(AlfaModelSource ms)
        {
            QuanoLix.AlfaXmlObject xmlObject = ms.ViewManager.GetXmlObjectDef(XMLTAG);
            // When no definition is stored under the tag, nothing is read and every field keeps
            // its default.
            if (xmlObject != null)
                XmlSerializableUtils.ReadXml((IAlfaXmlSerializable)this, XMLTAG, xmlObject.XmlDef);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The loop walks attributes by index, so their order in the XML does not matter, and a
            // repeated attribute name would overwrite the earlier value.
            for(int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "AssemblyName")
                    AssemblyName = reader.Value;
                else if (reader.Name == "AssemblyClass")
                    AssemblyClass = reader.Value;
                else if (reader.Name == "ActivateLicenseMethod")
                    ActivateLicenseMethod = reader.Value;
                else if (reader.Name == "ApplyLicenseMethod")
                    ApplyLicenseMethod = reader.Value;
                else if (reader.Name == "Service")
                    Service = reader.Value;
                else if (reader.Name == "LicenseCreatorType")
                    LicenseCreatorType = reader.Value;
            }                    
        }

        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("AssemblyName", AssemblyName);
            xmlWriter.WriteAttributeString("AssemblyClass", AssemblyClass);
            xmlWriter.WriteAttributeString("ActivateLicenseMethod", ActivateLicenseMethod);
            xmlWriter.WriteAttributeString("ApplyLicenseMethod", ApplyLicenseMethod);
            xmlWriter.WriteAttributeString("Service", Service);

            xmlWriter.WriteEndElement();
        }
    }
}
