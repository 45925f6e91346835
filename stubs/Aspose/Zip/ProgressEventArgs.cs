// Stand-in for Aspose.Zip.ProgressEventArgs (paid licence, not to use).
using System;

namespace Aspose.Zip
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(ulong proceededBytes)
        {
            ProceededBytes = proceededBytes;
        }

        public ulong ProceededBytes { get; }
    }
}
