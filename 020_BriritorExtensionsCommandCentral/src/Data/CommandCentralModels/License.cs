/*
 * License as received from the source. Every field is a string, including the dates and the raw
 * LicenseKey, and nothing is parsed here.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;


namespace Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels
{
    public class License : ICommandCentralData
    {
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
        /// The BriritorModels License has no field matching LicenseKey.
        /// </summary>
        public string LicenseKey { get; set; }
    }
}
