namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// How pictures are uploaded into the rich text editor.
    /// </summary>
    public class DxHtmlEditorImageUploadClientModel
    {
        public DxFileUploaderClientModel? FileUploaderOptions { get; set; }
    }
}
