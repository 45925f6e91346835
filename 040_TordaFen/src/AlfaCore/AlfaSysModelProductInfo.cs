using System;
using System.Linq;

namespace AlfaCore
{
    /// <summary>
    /// The product version of the system meta-model that this build brings: the newest member of
    /// AlfaProductVersions.
    /// </summary>
    public static class AlfaSysModelProductInfo
    {
        /// <summary>The number of the newest product version (e.g. 10031 for V10031).</summary>
        public static int LastProductVersionNumber
        {
            get { return Enum.GetValues(typeof(AlfaProductVersions)).Cast<AlfaProductVersions>().Max(v => (int)v); }
        }
    }
}
