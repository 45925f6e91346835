using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// A login, password or session check has failed. It is either numbered (AlfaError) or one of
/// the user-management failures (AlfaExceptions); an empty message takes the code's description.
/// </summary>
[Serializable]
public partial class AlfaLoginException : AlfaException
{
    #region Constructors

    public AlfaLoginException(AlfaError anError) : base(anError) { }

    /// <summary>
    /// The given message replaces the code's description (which it takes when empty); the code
    /// stays available as Error.
    /// </summary>
    /// <param name="aDetails">further information, appended to the message when not empty</param>
    public AlfaLoginException(AlfaError anError, string aMessage, string aDetails)
        : base(GetCodeByError(anError), ComposeMessage(string.IsNullOrEmpty(aMessage) ? AlfaExceptionHelper.GetMessage(anError) : aMessage, aDetails)) { }

    public AlfaLoginException(AlfaExceptions anError) : base(GetMessage(anError)) { }

    public AlfaLoginException(AlfaExceptions anError, Exception anInner) : base(anInner, GetMessage(anError)) { }

    /// <param name="aDetails">further information, appended to the message when not empty</param>
    public AlfaLoginException(AlfaExceptions anError, string aMessage, string aDetails)
        : base(ComposeMessage(string.IsNullOrEmpty(aMessage) ? GetMessage(anError) : aMessage, aDetails)) { }

    protected AlfaLoginException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion

    /// <summary>
    /// The translated description of a user-management failure.
    /// </summary>
    public static string GetMessage(AlfaExceptions anError)
    {
        return Tr.Translate(anError.GetDescription());
    }

    private static string ComposeMessage(string aMessage, string aDetails)
    {
        return string.IsNullOrEmpty(aDetails) ? aMessage : aMessage + " " + aDetails;
    }
}
