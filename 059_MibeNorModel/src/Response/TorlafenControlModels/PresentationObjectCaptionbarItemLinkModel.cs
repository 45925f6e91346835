namespace MibeNor.Model.Response.TorlafenControlModels
{
    /// <summary>
    /// Caption bar item that adds a title and an identifier to its text.
    /// </summary>
    public class PresentationObjectCaptionbarItemLinkModel : PresentationObjectCaptionbarItemBaseModel
    {
        public string Title { get; set; }
        public string Id { get; set; }
    }
}
