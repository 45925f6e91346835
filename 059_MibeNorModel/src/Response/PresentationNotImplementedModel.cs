/*
 * Placeholder presentation object naming control type, subtype and presentation type; its
 * constructor only calls the base, keeping the "Presentation" tag.
 */
namespace MibeNor.Model.Response
{
    public class PresentationNotImplementedModel : PresentationObjectModel
    {
        public PresentationNotImplementedModel() :
            base()
        {
        }

        public string ControlType { get; set; }

        public string ControlSubtype { get; set; }

        public string PresentationType { get; set; }
    }
}
