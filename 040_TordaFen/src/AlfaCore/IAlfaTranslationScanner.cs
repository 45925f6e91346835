namespace AlfaCore
{
    using Newtonsoft.Json;

    using QuanoLix;
    using AlfaCore.ModelSource.ModelSourceServices;
    using AlfaCore.Constants;

    // aux interfaces
    public interface IAlfaTranslationScanner
    {
        /// <summary>
        /// Returns the strings this object exposes for translation.
        /// </summary>
        TranslatableStringArray GetTranslatableStrings();
    }
}
