/*
 * Control model with no data of its own, marked only by the type string "empty".
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaControlEmptyClientModel : AlfaControlClientModelBase
    {

        public AlfaControlEmptyClientModel()
        {
            this.Type = "empty";
        }
    }
}
