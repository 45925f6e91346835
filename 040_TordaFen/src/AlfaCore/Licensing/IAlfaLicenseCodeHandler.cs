/*
 * Handles a licence code by activating or applying it against a licence manager, and reports the
 * result as an ErrorState.
 */
using QuanoLix;

namespace AlfaCore.Licensing
{
    public interface IAlfaLicenseCodeHandler
    {
        ErrorState ActivateLicense(AlfaLicenseManager licManager, AlfaLicenseCodeMethodArg arg);
        ErrorState ApplyLicense(AlfaLicenseManager licManager, AlfaLicenseCodeMethodArg arg);
    }
}
