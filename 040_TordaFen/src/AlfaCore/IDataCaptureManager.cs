/*
 * Generates and fetches data-capture templates and imports data from a stream.
 * GenerateTemplateFile takes aFileName by ref, so it can give the caller a new file name, and both
 * it and ImportData return an ErrorState.
 */
namespace AlfaCore
{
    using QuanoLix;
    using System.IO;

    public interface IDataCaptureManager : AlfaCore.Events.IEventResultHandler
    {
        ErrorState GenerateTemplateFile(AlfaReference templRef, ref string aFileName);
        bool IsDownloadTemplateAvailable(AlfaReference templRef);
        string GetTemplateFile(AlfaReference templRef);
        ErrorState ImportData(string aFileName, Stream inStream);
    }
}
