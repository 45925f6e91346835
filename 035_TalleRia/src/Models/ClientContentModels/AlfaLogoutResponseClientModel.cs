/*
 * Response type with no members and an empty constructor.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaLogoutResponseClientModel
    {
        public AlfaLogoutResponseClientModel()
        {
        }
    }
}
