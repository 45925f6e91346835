namespace MibeNor.Model.Response
{
    /// <summary>
    /// Encapsulates information that the client will use to activate
    /// some form of automatic downloading of the file in question.
    /// Don't forget to attach the Accept:application/octet-stream HTTP header
    /// to cause the html client to proffer the download rather than trying to render
    /// in the browser.
    /// </summary>
    public class FileDownloadResponseModel : ResponseModelPart
    {
        /// <summary>
        /// Use with PresentationEvent such as PresentationRequests and PresentationEvents
        /// </summary>
		public const string PresentationEventTypeName =
            "Download_File";

		/// <summary>
		/// This is the name of the property/parameter that gets passed to the
		/// server as the token of the file to download.
		/// </summary>
		public const string FileTokenPropertyName =
            "fileToken";

        /// <summary>
        /// The name of the clientscript function to be invoked with parameters
        /// containing the exact server extension method to be requested.
        /// 
        /// This should tie in with the normal pipeline using an operation trigger.
        /// </summary>
        public const string ClientSideOperationName =
            "download-file";

        /// <summary>
        /// Gets or sets the file name to use when saving to permanent media to
        /// give in the HTTP download response.
        /// </summary>
        public string FinalFileName
        {
            // Starts null. It is kept separate from the server path, so the name the file is saved
            // under need not match the stored file.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the fully qualified path and file name to the physical file
        /// stored on the server's file system.
        /// </summary>
        public string PhysicalFilePath
        {
            // Full path on the server. It starts null, and its existence is not checked here.
            get;
            set;
        }
    }
}
