namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// The lock button of a slider item.
/// </summary>
public class AlfaSliderButtonClientModel
{
    public string? ContainerId { get; set; }

    public DxButtonClientModel Options { get; set; }
}
