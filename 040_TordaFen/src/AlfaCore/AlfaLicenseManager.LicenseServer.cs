using System;

namespace AlfaCore
{
    public partial class AlfaLicenseManager
    {
        /// <summary>
        /// Would store a licence the licence server issued. Issuing licences is not part of this
        /// build: the call is refused, and the licence in force stays as it is.
        /// </summary>
        public void WriteLicenseIntoDatabase(AlfaCore.Licensing.AlfaProductLicense aLicense, string aProductLicenseXml)
        {
            throw new NotSupportedException(Tr.Translate("Licences cannot be issued or applied here."));
        }

        /// <summary>
        /// Would ask the licence server for the product licence of info's serial number and
        /// environment. Issuing licences is not part of this build: the call is refused, and
        /// info.ProductLicense stays as it is.
        /// </summary>
        public void ActivateLicense(AlfaCore.Licensing.AlfaLicenseInfo info, AlfaCore.Licensing.ExecutionModes mode)
        {
            throw new NotSupportedException(Tr.Translate("Licences cannot be issued or applied here."));
        }
    }
}
