/*
 * Caption bar item that adds nothing to the base, so it carries text only.
 */
namespace MibeNor.Model.Response.AlfaControlModels
{
    public class PresentationObjectCaptionbarItemTextModel : PresentationObjectCaptionbarItemBaseModel
    {

    }
}
