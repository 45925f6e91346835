namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A date sent as its parts, so the client builds it in its own time zone.
/// </summary>
public class AlfaSliderDateClientModel
{
    public int Day { get; set; }

    public int Month { get; set; }

    public int Year { get; set; }
}
