using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Error of a model source: the model (classes, mappings) or its state does not allow the
/// action. The text argument names the object concerned, e.g. the class name.
/// </summary>
[Serializable]
public class AlfaModelSourceException : AlfaException
{
    #region Constructors

    public AlfaModelSourceException(AlfaError anError) : base(anError) { }
    /// <summary>
    /// The message tells what was wrong; it replaces the code's description, the code stays
    /// available as Error.
    /// </summary>
    public AlfaModelSourceException(AlfaError anError, string aMessage) : base(GetCodeByError(anError), aMessage) { }
    public AlfaModelSourceException(AlfaExceptions anError, string aName)
        : base(string.IsNullOrEmpty(aName) ? AlfaLoginException.GetMessage(anError) : AlfaLoginException.GetMessage(anError) + " " + aName) { }

    protected AlfaModelSourceException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion
}
