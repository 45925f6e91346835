namespace ZalvaLix.Support
{
    /// <summary>
    /// Names of the controller actions that routes and the client scripts call.
    /// </summary>
    public static class AlfaControllerActionNames
    {
        public const string GetAutocompleteData = "GetAutocompleteData";

        public const string UploadFile = "UploadFile";

        public const string ChunkFileUpload = "ChunkFileUpload";

        public const string ViewFile = "ViewFile";

        public const string GetOnDemandDataSetData = "GetOnDemandDataSetData";

        public const string DownloadFile = "DownloadFile";

        public const string UpdateOnDemandDataSetData = "UpdateOnDemandDataSetData";

        public const string StartupScript = "StartupScript";
    }
}
