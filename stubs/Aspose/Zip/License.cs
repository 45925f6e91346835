// Stand-in for Aspose.Zip.License (Aspose needs a paid licence key, not to use): SetLicense reads nothing into a licence; the stand-in needs none.
using System;
using System.IO;

namespace Aspose.Zip
{
    public class License
    {
        /// <summary>Accepts the call; no licence is checked or granted by the stand-in.</summary>
        public void SetLicense(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
        }

        public void SetLicense(string licenseName)
        {
            if (licenseName == null)
            {
                throw new ArgumentNullException(nameof(licenseName));
            }
        }
    }
}
