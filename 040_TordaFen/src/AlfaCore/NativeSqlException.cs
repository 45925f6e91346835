using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Error raised by the native SQL parser when a statement (e.g. a stored procedure call) cannot be read.
/// </summary>
[Serializable]
public class NativeSqlException : AlfaException
{
    public NativeSqlException(string message) : base(message) { }

    protected NativeSqlException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}
