/*
 * Holds a license key version, which defaults to V5 unless a caller sets it.
 */
namespace AlfaCore.Licensing
{
    public class LicenseVersion
    {
        public KeyVersion Version = KeyVersion.V5;
    }
}
