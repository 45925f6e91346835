/*
 * Base caption bar item holding only text; the exception, link and text items extend it.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectCaptionbarItemBaseModel
    {
        public string Text { get; set; }
    }
}
