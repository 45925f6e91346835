using System;

namespace EvlaVex.License
{
    /// <summary>
    /// Represents a software license record associated with a specific installation, containing key information about
    /// the license type and its content.
    /// </summary>
    /// <remarks>Holds the installation identifier, the type of installation, the license string and an
    /// encrypted license value as public fields.</remarks>
    [Serializable]
    public class LicenseItem
    {
        /// <summary>
        /// Under [Serializable], serialization writes these public fields by name, so renaming or
        /// removing one changes the stored shape.
        /// </summary>
        public string InstallationId;
        public string InstallationType;
        public string License;
        public string LicenseEncrypted;
    }
}
