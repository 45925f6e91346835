namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A group box or property group without controls of its own: only its caption is shown.
    /// </summary>
    public class GroupBoxClientModel : AlfaControlClientModelBase
    {
        public string? Caption { get; set; }
    }
}
