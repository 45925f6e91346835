/*
 * Response part carrying only a sender ID string.
 */
namespace MibeNor.Model.Response
{
    public class RemovePopupModel : ResponseModelPart
    {
        public string SenderId { get; set; }
    }
}
