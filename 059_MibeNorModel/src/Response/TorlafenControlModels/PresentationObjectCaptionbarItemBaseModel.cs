namespace MibeNor.Model.Response.TorlafenControlModels
{
    /// <summary>
    /// Base for every caption bar item; each carries at least display text.
    /// </summary>
    public class PresentationObjectCaptionbarItemBaseModel
    {
        public string Text { get; set; }
    }
}
