/*
 * Fills an ADIF import entry's attributes from a file stream, and uploads a named file with
 * parameters, returning an int.
 */
namespace AlfaCore
{
    using QuanoLix;
    using System.Collections.Specialized;

    public interface IAdifConnector
    {
        void CreateEntryAttributesFromFile(AlfaFileStream aStream, ADIF_ImportEntry anEntry);

        int UploadFile(string anImportDir, ADIF_ImportEntry anEntry, string aFileName, NameValueCollection aParams);
    }
}
