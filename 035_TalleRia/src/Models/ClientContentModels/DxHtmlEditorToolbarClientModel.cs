namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The toolbar of the rich text editor; sent empty, the client fills in its items.
    /// </summary>
    public class DxHtmlEditorToolbarClientModel
    {
    }
}
