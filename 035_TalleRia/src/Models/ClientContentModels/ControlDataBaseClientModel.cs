/*
 * Base for control data models; the sender starts as an empty string.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class ControlDataBaseClientModel
    {
        public string Sender { get; set; } = string.Empty;
    }
}
