/*
 * An internal, serializable exception type for browser errors, built from a message alone or from
 * a message with its cause.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoLix.Browser;

[Serializable]
internal class AlfaInternalWebBrowserException : Exception
{
    public AlfaInternalWebBrowserException(string message) : base(message)
    {
    }

    /// <summary>
    /// The wrapped exception becomes InnerException.
    /// </summary>
    public AlfaInternalWebBrowserException(string? message, Exception? innerException) : base(message, innerException)
    {
    }

    protected AlfaInternalWebBrowserException(SerializationInfo serializationInfo, StreamingContext streamingContext)
    {
    }
}
