using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Names for the <see cref="AlfaError"/> codes that the core's view and template code throws.
/// </summary>
public static class AlfaCoreErrors
{
    /// <summary>The class named for a template instance is not defined in the model.</summary>
    public const AlfaError TEMPLATE_CLASS_NO_CLASS_DEFINITION = AlfaError.MS_CLASS_NOT_FOUND;
}
