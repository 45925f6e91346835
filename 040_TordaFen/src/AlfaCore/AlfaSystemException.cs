using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Error of the system itself (configuration, extensions, connections, versions) rather than of
/// the user's data; it carries the same code and translated-message forms as AlfaException.
/// </summary>
[Serializable]
public class AlfaSystemException : AlfaException
{
    #region Constructors

    public AlfaSystemException() : base() { }
    public AlfaSystemException(string message) : base(message) { }
    public AlfaSystemException(AlfaError anError) : base(anError) { }
    public AlfaSystemException(AlfaExceptions anError) : base(AlfaLoginException.GetMessage(anError)) { }
    public AlfaSystemException(AlfaError anError, string aMessage) : base(anError, aMessage) { }
    public AlfaSystemException(Exception e, string aMessage) : base(e, aMessage) { }

    protected AlfaSystemException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion
}
