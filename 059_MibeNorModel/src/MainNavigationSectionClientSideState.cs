namespace MibeNor.Model;

/// <summary>
/// NOTE: This class is strictly an actual structure of the client-server data for navigation tree state. 
/// Do NOT modify the structure of the client-server data strucure for navigation state through this class.
/// </summary>
public class MainNavigationSectionClientSideState
{
    /// <summary>
    /// Every member is nullable, so a field the client leaves out stays null rather than taking a
    /// default.
    /// </summary>
    public string? DragReference { get; set; }

    public string[]? SelectedNode { get; set; }

    /// <summary>
    /// ScrollOffset and Width are typed object so that whatever JSON shape the client sends is kept
    /// as is.
    /// </summary>
    public object? ScrollOffset { get; set; }

    public bool? Collapsed { get; set; }

    public object? Width { get; set; }
}
