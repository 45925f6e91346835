namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Answer of an ADIF log request: the file the log was written to.
    /// </summary>
    public class RestAdifLogResponse : RestResponseBase
    {
        public string ExportFile { get; set; } = "";
    }
}
