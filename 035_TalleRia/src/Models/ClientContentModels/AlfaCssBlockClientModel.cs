/*
 * Holds a CSS content string together with the id of its source.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaCssBlockClientModel
    {
        public string? sourceid { get; set; }
        public string? content { get; set; }
    }
}
