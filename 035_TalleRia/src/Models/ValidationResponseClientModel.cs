using TalleRia.Models.ClientContentModels;

namespace TalleRia.Models
{
    /// <summary>
    /// Result of a validation sent back to the control named by Sender; ValidationMessage is
    /// shown when IsValid is false.
    /// </summary>
    public class ValidationResponseClientModel : ControlDataBaseClientModel
    {
        public bool IsValid { get; set; }

        public string? ValidationMessage { get; set; }
    }
}
