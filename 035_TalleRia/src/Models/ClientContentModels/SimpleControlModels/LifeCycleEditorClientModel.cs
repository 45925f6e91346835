namespace TalleRia.Models.ClientContentModels.SimpleControlModels;

/// <summary>
/// The life cycle editor: its phases, the active phase, the align button and its texts.
/// </summary>
public class LifeCycleEditorClientModel : AlfaControlClientModelBase
{
    public bool isRTL { get; set; }

    public string? InvalidInputErrorMessage { get; set; }

    public string? InvalidStartDateErrorMessage { get; set; }

    public string? InvalidEndDateErrorMessage { get; set; }

    public string? YearsText { get; set; }

    public string? MonthsText { get; set; }

    public string? DaysText { get; set; }

    public LifeCycleEditorPhaseClientModel[] Phases { get; set; }

    public LifeCycleEditorPhaseClientModel? ActivePhase { get; set; }

    public AlfaButtonControlClientModel? AlignButton { get; set; }
}
