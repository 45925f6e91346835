/*
 * Response part with no members of its own beyond those inherited.
 */
namespace MibeNor.Model.Response
{
    public class ExecutePendingEventResponsePart : ResponseModelPart
    {
        public ExecutePendingEventResponsePart()
        {
        }
    }
}
