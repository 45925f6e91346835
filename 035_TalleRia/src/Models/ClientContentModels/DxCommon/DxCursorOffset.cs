namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// The cursor's offset from the dragged item, in pixels.
    /// </summary>
    public class DxCursorOffset
    {
        public int? X { get; set; }
        public int? Y { get; set; }
    }
}
