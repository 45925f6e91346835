/*
 * Caption bar item that adds a stack trace to its text.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectCaptionbarItemExceptionModel : PresentationObjectCaptionbarItemBaseModel
    {
        public string StackTrace { get; set; }
    }
}
