/*
 * Lets a type return the translatable strings it holds as a TranslatableStringArray.
 */
namespace AlfaCore
{
    using Newtonsoft.Json;

    using QuanoLix;
    using AlfaCore.ModelSource.ModelSourceServices;

    // aux interfaces
    public interface IAlfaTranslationScanner
    {
        TranslatableStringArray GetTranslatableStrings();
    }
}
