// Stand-in for InstallShield's Msi.InstallMessage (InstallShield.Interop.Msi, not served by NuGet): only
// the members this product calls.

namespace InstallShield.Interop
{
    public static partial class Msi
    {
        /// <summary>
        /// The kinds of message sent with Install.ProcessMessage (INSTALLMESSAGE values).
        /// </summary>
        public enum InstallMessage
        {
            InstallMessageWarning = 0x02000000,
            InstallMessageInfo = 0x04000000,
            Info = InstallMessageInfo,
        }
    }
}
