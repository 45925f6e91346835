namespace AlfaCore;

/// <summary>
/// A rights failure of an AlfaException (AlfaException.ExceptionError): the user, or the server,
/// lacks the right for the action. The web designers rethrow these instead of showing them as a
/// design error. Zero is no such failure.
/// </summary>
public enum ExceptionError
{
    NotSufficientRights = 1,
    NotSufficientServerRight = 2,
}
