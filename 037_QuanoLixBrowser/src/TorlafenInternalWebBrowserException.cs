using System;
using System.Runtime.Serialization;

namespace QuanoLix.Browser;

/// <summary>
/// A distinct type lets the host catch browser failures apart from other exceptions.
/// </summary>
[Serializable]
internal class TorlafenInternalWebBrowserException : Exception
{
    public TorlafenInternalWebBrowserException(string message) : base(message)
    {
    }

    /// <summary>
    /// Both message and cause may be null; the base Exception accepts either.
    /// </summary>
    public TorlafenInternalWebBrowserException(string? message, Exception? innerException) : base(message, innerException)
    {
    }

    protected TorlafenInternalWebBrowserException(SerializationInfo serializationInfo, StreamingContext streamingContext)
    {
    }
}
