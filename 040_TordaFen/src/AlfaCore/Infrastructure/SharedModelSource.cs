namespace AlfaCore.Infrastructure;

/// <summary>
/// Holds a model source together with the identifiers of its content; the properties are init-only.
/// </summary>
public class SharedModelSource
{
    /// <summary>
    /// Shared Model Source
    /// </summary>
    public AlfaModelSource? ModelSource { get; init; }

    /// <summary>
    /// MMDB Guid Of Content
    /// </summary>
    public string? DatabaseMMGuid { get; init; }

    /// <summary>
    /// ModelSourceInstanceGuid Of Content
    /// </summary>
    public string? ModelSourceInstanceID { get; init; }
}
