using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Names for the <see cref="AlfaError"/> codes that the external-source connectors throw while
/// they create the mapped objects.
/// </summary>
public static class AlfaRuntimeErrors
{
    /// <summary>The external source maps to a class that the model does not define.</summary>
    public const AlfaError alfaExtSrcMappedClassNotExist = AlfaError.MS_CLASS_NOT_FOUND;

    /// <summary>An instance of the mapped class could not be created.</summary>
    public const AlfaError alfaCreatePropagateError = AlfaError.MS_INSATNCE_NOT_CREATED;
}
