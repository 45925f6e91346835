/*
 * Caption bar item that adds a title and an id to its text.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectCaptionbarItemLinkModel : PresentationObjectCaptionbarItemBaseModel
    {
        public string Title { get; set; }
        public string Id { get; set; }
    }
}
