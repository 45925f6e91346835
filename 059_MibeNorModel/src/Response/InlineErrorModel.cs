/*
 * Inline error model carrying a presentation object caption; it sets no type tag of its own.
 */
namespace MibeNor.Model.Response
{
    public class InlineErrorModel : AlfaControlModelBase
    {
        public string PresentationObjectCaption { get; set; }
    }
}
