namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The answer to a picture upload: the picture now shown, the uploaded file's name and whether
    /// the upload was accepted.
    /// </summary>
    public class PictureUploadResultClientModel : ControlDataBaseClientModel
    {
        public string? PictureSrc { get; set; }

        public string? ClientFileName { get; set; }

        public bool IsValid { get; set; }

        public string? ValidationErrorMessage { get; set; }
    }
}
