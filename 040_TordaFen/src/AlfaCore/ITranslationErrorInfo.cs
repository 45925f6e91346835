/*
 * Collects translation errors: originals that were not found or not saved, and standard or custom
 * translations not saved for a given locale number.
 */
namespace AlfaCore
{
    public interface ITranslationErrorInfo
    {
        void AddTrNotFoundOriginal(string source, AlfaVocEntry anEntry);
        void AddTrNotSavedOriginal(string source, AlfaVocEntry anEntry);
        void AddTrNotSavedStandardTranslation(int iLocale, string source, AlfaVocEntry anEntry);
        void AddTrNotSavedCustomTranslation(int iLocale, string source, AlfaVocEntry anEntry);
    }
}
