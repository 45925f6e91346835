namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Request of an ADIF export: the name of the file to write and the document folder it goes
    /// to (empty: the answer carries the file).
    /// </summary>
    public class RestAdifExportRequest : RestAdifRequestBase
    {
        public string ExportFileName { get; set; } = "";

        public string FolderPath { get; set; } = "";
    }
}
