// Stand-in for Aspose.Tasks.License (paid licence, not to use): SetLicense grants nothing; the stand-in needs no licence.
using System;
using System.IO;

namespace Aspose.Tasks
{
    public class License
    {
        /// <summary>Accepts the call; no licence is checked or granted by the stand-in.</summary>
        public void SetLicense(string licenseName)
        {
            if (licenseName == null)
            {
                throw new ArgumentNullException(nameof(licenseName));
            }
        }

        public void SetLicense(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
        }
    }
}
