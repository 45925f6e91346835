namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// One phase of the life cycle editor with its active switch and its start and end pickers.
/// </summary>
public class LifeCycleEditorPhaseClientModel
{
    public string? PhaseID { get; set; }

    public string? Color { get; set; }

    public string? Caption { get; set; }

    public string? Hint { get; set; }

    public int Position { get; set; }

    public int DefLength { get; set; }

    public bool IsActivePeriodStart { get; set; }

    public bool IsActivePeriodEnd { get; set; }

    public string? DurationId { get; set; }

    public AlfaSwitchControlClientModel ActiveCheckbox { get; set; }

    public AlfaDatePickerControlClientModel StartDate { get; set; }

    public AlfaDatePickerControlClientModel EndDate { get; set; }
}
