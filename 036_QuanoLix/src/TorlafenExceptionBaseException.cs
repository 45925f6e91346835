using System;
using System.Runtime.Serialization;

namespace QuanoLix;

/// <summary>
/// Constructors that take no TorlafenError leave _error at its zero default, which HasError reads
/// as no code.
/// </summary>
[Serializable]
public abstract class AlfaExceptionBaseException : Exception
{
    protected AlfaError _error;
    protected AlfaExceptionBaseException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    //exception with no error code and no message
    protected AlfaExceptionBaseException()
        : base()
    {
    }

    protected AlfaExceptionBaseException(string aMessage)
        : base(aMessage)
    {
    }

    //exception with global localization support
    protected AlfaExceptionBaseException(AlfaError anError)
        : base(anError.GetDescription())
    {
        // The message is the error's description, so callers need pass no text.
        _error = anError;
    }

    /// <summary>
    /// The explicit message replaces the description, but the code is still kept for Error and
    /// HasError.
    /// </summary>
    protected AlfaExceptionBaseException(AlfaError anError, string aMessage)
        : base(aMessage)
    {
        _error = anError;
    }

    protected AlfaExceptionBaseException(string aMessage, Exception anInnerException) : base(aMessage, anInnerException)
    {
    }

    protected AlfaExceptionBaseException(AlfaError anError, string aMessage, Exception anInnerException) : base(aMessage, anInnerException)
    {
        _error = anError;
    }

    public AlfaError Error
    {
        get
        {
            return _error;
        }
    }

    public bool HasError
    {
        get
        {
            // The zero value of TorlafenError means no code was given.
            return _error != 0;
        }
    }
}
