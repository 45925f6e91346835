/*
 * License record for XML serialization. It has the same string fields as the CommandCentralModels
 * License except LicenseKey, and adds a data connection name and a list of key attributes.
 */
using System.Xml.Serialization;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels
{
    public class License : IBriritorData
    {
        private List<LicenseKeyAttribute> _licenseKeyAttributes;

        public string DataConnectionName { get; set; }

        public string AddedBy { get; set; }

        public string AddedDate { get; set; }

        public string Alias { get; set; }

        public string ExpirationDate { get; set; }

        public string InstallationType { get; set; }

        public string LicenseKeyType { get; set; }

        public string OS { get; set; }

        public string PlatformCodes { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// The items are written as repeated LicenseKeyAttributes elements. The field starts null,
        /// so readers must handle a missing list.
        /// </summary>
        [XmlElement("LicenseKeyAttributes")]
        public List<LicenseKeyAttribute> LicenseKeyAttributes
        {
            get => _licenseKeyAttributes;
            set => _licenseKeyAttributes = value;
        }
    }
}
