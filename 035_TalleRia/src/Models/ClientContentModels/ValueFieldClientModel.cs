namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The value of a value field as the client edits and shows it: the value itself, the editor
    /// that suits it (text area, rich text, switch, picture upload, object selector, range drop-down)
    /// and how it is shown (colour, picture, link).
    /// </summary>
    public class ValueFieldClientModel
    {
        public object? Value { get; set; }

        public string? Text { get; set; }

        public string? NativeValue { get; set; }

        public string? Placeholder { get; set; }

        public bool UseTextForDisplay { get; set; }

        public bool? IsEditable { get; set; }

        public bool IsNavigationItem { get; set; }

        public string[]? NavigationItemIds { get; set; }

        public bool? IsColor { get; set; }

        public bool? IsPicture { get; set; }

        public bool? IsUrl { get; set; }

        public string? Href { get; set; }

        public bool? IsSwitch { get; set; }

        public bool? IsTextArea { get; set; }

        public DxTextAreaClientModel? TextArea { get; set; }

        public bool? IsRichText { get; set; }

        public DxHtmlEditorClientModel? HtmlEditorOptions { get; set; }

        public string? EditCellTemplate { get; set; }

        public DxFileUploaderClientModel? FileUploaderOptions { get; set; }

        public bool? IsObjectSelector { get; set; }

        public AlfaEditSearchDropDownBoxControlClientModel? EditSearchDropDownBox { get; set; }

        public bool? IsDropDownBox { get; set; }

        public DxDropDownBoxClientModel? DropDownBox { get; set; }
    }
}
