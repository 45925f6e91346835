/*
 * General exception for core failures, carrying a message and an optional inner exception, with
 * the standard serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace AlfaCore;

[Serializable]
public class AlfaCoreException : Exception
{
    public AlfaCoreException()              { }
    public AlfaCoreException(string message) : base(message) { }
    public AlfaCoreException(string message, Exception inner) : base(message, inner) { }
    protected AlfaCoreException(
        SerializationInfo serializationInfo,
        StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
}
