namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// Names of the extension's stored objects.
    /// </summary>
    public static class BriritorCumulocityContants
    {
        /// <summary>
        /// XML object holding the Cumulocity connections (CumulocityConfig); also the key under
        /// which the last run time of the net-change import is looked up.
        /// </summary>
        public const string c8yConfigName = "CumulocityConfig";
    }
}
