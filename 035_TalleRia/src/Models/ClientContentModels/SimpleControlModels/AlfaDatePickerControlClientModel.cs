namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A date picker; Options are passed to the client date box.
/// </summary>
public class AlfaDatePickerControlClientModel : AlfaControlClientModelBase
{
    public DxDateBoxClientModel Options { get; set; }
}
