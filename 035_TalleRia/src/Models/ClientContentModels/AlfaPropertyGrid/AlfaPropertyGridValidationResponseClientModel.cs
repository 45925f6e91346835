/*
 * Extends the validation response sent to the client with a caption.
 */
namespace TalleRia.Models.ClientContentModels.AlfaPropertyGrid
{
    public class AlfaPropertyGridValidationResponseClientModel : ValidationResponseClientModel
    {
        public string? Caption { get; set; }
    }
}
