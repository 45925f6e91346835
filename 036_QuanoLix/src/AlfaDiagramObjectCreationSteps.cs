namespace QuanoLix;

/// <summary>
/// Elemanların yaratılma adımlarını belirten sınıftır.
/// </summary>
public enum AlfaDiagramObjectCreationSteps : byte
{
    /// <summary>
    /// Starts at 1, so Multiple is 2.
    /// </summary>
    Single = 1,
    Multiple,
    Second = 5,

    /// New members: kinds of their own that the callers name and no existing member holds.
    FreehandCreation = 7,
}
