// Stand-in for InstallShield's Msi.Install (InstallShield.Interop.Msi, not served by NuGet): only
// the members this product calls.
using System;

namespace InstallShield.Interop
{
    public static partial class Msi
    {
        /// <summary>
        /// A running install session.
        /// </summary>
        public sealed class Install : IDisposable
        {
            private readonly int handle;

            internal Install(int handle)
            {
                this.handle = handle;
            }

            /// <summary>
            /// Sends the record to the installer (for an info message, to its log) and returns
            /// what MsiProcessMessage answers.
            /// </summary>
            public int ProcessMessage(InstallMessage messageType, Record record)
            {
                if (record == null)
                {
                    throw new ArgumentNullException(nameof(record));
                }

                int recordHandle = record.CreateMsiRecord();
                try
                {
                    return NativeMethods.MsiProcessMessage(handle, (int)messageType, recordHandle);
                }
                finally
                {
                    NativeMethods.MsiCloseHandle(recordHandle);
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
