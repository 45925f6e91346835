using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of the rich text editor; NativeValue and NativeHtmlValue keep the stored text beside
    /// the value shown.
    /// </summary>
    public class DxHtmlEditorClientModel : DxBaseControlClientModel
    {
        public string? Value { get; set; }

        public string? NativeValue { get; set; }

        public string? NativeHtmlValue { get; set; }

        public string? Placeholder { get; set; }

        public string? Height { get; set; }

        public bool? AllowSoftLineBreak { get; set; }

        public EditorStylingMode? StylingMode { get; set; }

        public DxHtmlEditorMediaResizingClientModel? MediaResizing { get; set; }

        public DxHtmlEditorToolbarClientModel? Toolbar { get; set; }

        public DxHtmlEditorImageUploadClientModel? ImageUpload { get; set; }
    }
}
