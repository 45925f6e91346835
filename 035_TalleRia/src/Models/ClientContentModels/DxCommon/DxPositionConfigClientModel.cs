namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// Placement relative to a target. At and My each give a horizontal and a vertical side.
    /// </summary>
    public class DxPositionConfigClientModel
    {
        public DxRelativePositionClientModel? At { get; set; }
        public string? Boundary { get; set; }
        public DxOffsetClientModel? BoundaryOffset { get; set; }
        public DxCollisionResolutionClientModel? Collision { get; set; }
        public DxRelativePositionClientModel? My { get; set; }
        public string? Of { get; set; }
        public DxOffsetClientModel? Offset { get; set; }
    }
}
