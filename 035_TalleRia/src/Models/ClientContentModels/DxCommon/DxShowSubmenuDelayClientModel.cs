/*
 * Hide and show delays for a submenu; both are plain ints, so each is 0 when not set.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
    public class DxShowSubmenuDelayClientModel
    {
        public int Hide { get; set; }
        public int Show { get; set; }
    }
}
