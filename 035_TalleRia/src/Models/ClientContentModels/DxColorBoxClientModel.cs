/*
 * Color box model that adds value, label, name and tab index to the base visibility and disabled
 * flags.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxColorBoxClientModel : DxBaseControlClientModel
    {
        public string? Value { get; set; }
        public string? Label { get; set; }
        public string? Name { get; set; }
        public int? TabIndex { get; set; }
    }
}
