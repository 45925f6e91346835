/*
 * Base for control models, with nullable visible and disabled flags that are unset by default.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxBaseControlClientModel
    {
        public bool? Visible { get; set; }
        public bool? Disabled { get; set; }
    }
}
