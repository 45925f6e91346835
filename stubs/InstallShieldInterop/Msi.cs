// Stand-in for InstallShield's InstallShield.Interop.Msi (not served by NuGet): only the members
// this product calls; the messages go to Windows Installer through msi.dll.
using System;
using System.Runtime.InteropServices;

namespace InstallShield.Interop
{
    /// <summary>
    /// Access to the running Windows Installer session from a managed custom action.
    /// </summary>
    public static partial class Msi
    {
        /// <summary>
        /// Wraps the installer handle that Windows Installer passes to a custom action. The handle
        /// stays owned by Windows Installer and is not closed on Dispose.
        /// </summary>
        public static Install CustomActionHandle(int handle)
        {
            return new Install(handle);
        }

        private static class NativeMethods
        {
            [DllImport("msi.dll", CharSet = CharSet.Unicode)]
            internal static extern int MsiCreateRecord(uint cParams);

            [DllImport("msi.dll", CharSet = CharSet.Unicode)]
            internal static extern uint MsiRecordSetString(int hRecord, uint iField, string szValue);

            [DllImport("msi.dll", CharSet = CharSet.Unicode)]
            internal static extern int MsiProcessMessage(int hInstall, int eMessageType, int hRecord);

            [DllImport("msi.dll")]
            internal static extern uint MsiCloseHandle(int hAny);
        }
    }
}
