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
}
