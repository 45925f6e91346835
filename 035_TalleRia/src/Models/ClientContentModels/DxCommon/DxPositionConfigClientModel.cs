namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// Placement relative to a target. At and My use this same type, so the settings can nest.
    /// </summary>
    public class DxPositionConfigClientModel
    {
        public DxPositionConfigClientModel? At { get; set; }
        public string? Boundary { get; set; }
        public DxOffsetClientModel? BoundaryOffset { get; set; }
        public DxCollisionResolutionClientModel? Collision { get; set; }
        public DxPositionConfigClientModel? My { get; set; }
        public string? Of { get; set; }
        public DxOffsetClientModel? Offset { get; set; }
    }
}
