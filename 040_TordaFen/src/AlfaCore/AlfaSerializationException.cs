using System;

namespace AlfaCore;

/// <summary>
/// Thrown when serialized data cannot be read back, for example a data set written in a format
/// version that the current application does not support.
/// </summary>
[Serializable]
public class AlfaSerializationException : AlfaCoreException
{
    public AlfaSerializationException(string message) : base(message) { }
}
