/*
 * Sets the data and meta-model cultures by integer id, and reports the current data culture and
 * whether data is translated.
 */
namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaCultureService
    {
        int SetDataCulture(int iCulture);
        int SetMMCulture(int iCulture);
        int DataCulture { get; }
        bool IsDataTranslated { get; }
    }
}
