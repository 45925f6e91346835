namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// One item of a slider: its slider options, the labels at both ends, its lock button and, in
/// "Date" mode, the date of its minimum.
/// </summary>
public class AlfaSliderItemClientModel
{
    public string? ContainerId { get; set; }

    public string? ParentContainerId { get; set; }

    public DxSliderClientModel Options { get; set; }

    public string? MinLabel { get; set; }

    public string? MaxLabel { get; set; }

    public AlfaSliderButtonClientModel SliderButton { get; set; }

    public AlfaSliderDateClientModel? MinDate { get; set; }
}
