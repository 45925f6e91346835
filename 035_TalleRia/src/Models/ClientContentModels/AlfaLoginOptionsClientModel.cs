/*
 * Holds two optional strings, varName and eData, and has no behavior of its own.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaLoginOptionsClientModel
    {
        public string? varName { get; set; }

        public string? eData { get; set; }
    }
}
