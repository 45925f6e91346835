/*
 * Placeholder model naming a control type and subtype; its empty constructor sets no type tag.
 */
namespace MibeNor.Model.Response
{
    public class NotImplementedModel : AlfaControlModelBase
    {
        public NotImplementedModel()
        {
        }

        public string ControlType { get; set; }

        public string ControlSubtype { get; set; }
    }
}
