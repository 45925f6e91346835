namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// The drop-down box of an object selector; ControlOptions are passed to the client widget.
    /// </summary>
    public class AlfaEditSearchDropDownBoxControlClientModel
    {
        public DxDropDownBoxClientModel ControlOptions { get; set; }
    }
}
