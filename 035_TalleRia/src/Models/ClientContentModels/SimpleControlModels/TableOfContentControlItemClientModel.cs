namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// One entry of a table of contents with its data quality counts.
/// </summary>
public class TableOfContentControlItemClientModel
{
    public string? Id { get; set; }

    public string? Caption { get; set; }

    public int? Error { get; set; }

    public int? Warning { get; set; }

    public int? Hint { get; set; }

    public string? Template { get; set; }

    public string? NoViolationsText { get; set; }
}
