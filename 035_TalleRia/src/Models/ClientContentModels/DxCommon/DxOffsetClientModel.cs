/*
 * An X and Y offset; neither value is nullable, so each defaults to 0 when not set.
 */
namespace TalleRia.Models.ClientContentModels.DxCommon
{
    public class DxOffsetClientModel
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
