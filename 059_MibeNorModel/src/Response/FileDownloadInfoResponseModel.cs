namespace MibeNor.Model.Response
{
    /// <summary>
    /// Description of FileDownloadResponseModel.
    /// </summary>
    public class FileDownloadInfoResponseModel : ResponseModelPart
    {
        /// <summary>
        /// The name of the clientscript function to be invoked with parameters
        /// containing the exact server extension method to be requested.
        /// 
        /// This should tie in with the normal PE pipeline using an operation trigger.
        /// </summary>
        public const string ClientSideOperationName = "download-file";

        /// <summary>
        /// The same "download-file" operation name is also declared in FileDownloadResponseModel,
        /// so keep the two equal.
        /// </summary>
        public string FileToken { get; set; }
    }
}
