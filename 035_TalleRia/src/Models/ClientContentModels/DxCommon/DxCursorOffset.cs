namespace TalleRia.Models.ClientContentModels.DxCommon
{
    /// <summary>
    /// Both properties are private, so a default serializer reads no members from this class.
    /// </summary>
    public class DxCursorOffset
    {
        private int? X { get; set; }
        private int? Y { get; set; }
    }
}
