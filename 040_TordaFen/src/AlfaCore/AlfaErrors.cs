using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Names for the <see cref="AlfaError"/> codes thrown when the data actions run at the end of a
/// data workbench edit fail.
/// </summary>
public static class AlfaErrors
{
    /// <summary>The data actions failed; the message of the failure is given as argument.</summary>
    public const AlfaError ErrorDataActionRulesWithMessage = AlfaError.DATA_VALIDATION_WITHMSG;

    /// <summary>The data actions failed without a message.</summary>
    public const AlfaError ErrorDataActionRules = AlfaError.DATA_VALIDATION_WITHOUTMSG;
}
