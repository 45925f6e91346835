/*
 * Presentation object that adds only a text for the no-data case.
 */
namespace MibeNor.Model.Response
{
    public class NoDataPresentationControlModel : PresentationObjectModel
    {
        public string NoDataText { get; set; }
    }
}
