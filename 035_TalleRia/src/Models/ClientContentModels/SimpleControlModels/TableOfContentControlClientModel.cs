namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// A table of contents: one entry per item, each with its rendered template.
/// </summary>
public class TableOfContentControlClientModel : AlfaControlClientModelBase
{
    public List<TableOfContentControlItemClientModel> Items { get; set; }
}
