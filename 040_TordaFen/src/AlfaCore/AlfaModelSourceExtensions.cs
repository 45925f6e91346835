using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Extensions for AlfaModelSource that deal with data cultures.
    /// </summary>
    public static class AlfaModelSourceExtensions
    {

        /// <summary>
        /// Jedná se o kulturu překladu
        /// </summary>
        public static bool IsTranslationCulture(this AlfaModelSource ms) => ms.DataCulture != AlfaMultiCultureManager.Invariant && ms.DataCulture != ms.MultiCultureManager.DefaultCulture.BaseCulture;
    }
}
