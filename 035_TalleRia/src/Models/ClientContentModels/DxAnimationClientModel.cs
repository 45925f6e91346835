/*
 * Holds separate animation configurations for the hide and show transitions.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxAnimationClientModel
    {
        public DxAnimationItemConfigClientModel Hide { get; set; }

        public DxAnimationItemConfigClientModel Show { get; set; }
    }
}
