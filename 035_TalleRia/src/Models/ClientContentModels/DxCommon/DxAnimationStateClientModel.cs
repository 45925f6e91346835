/*
 * Animated properties of an element: left and top, opacity, scale and a nested position config,
 * all of them nullable.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
    public class DxAnimationStateClientModel
    {
        public int? Left { get; set; }
        public double? Opacity { get; set; }
        public DxPositionConfigClientModel? Position { get; set; }
        public double? Scale { get; set; }
        public int? Top { get; set; }
    }
}
