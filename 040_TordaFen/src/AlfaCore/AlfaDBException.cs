/*
 * Exception for database-layer failures; each constructor hands its arguments unchanged to the
 * matching AlfaException constructor, and the protected one restores an instance during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using QuanoLix;

namespace AlfaCore;

[Serializable]
public class AlfaDBException : AlfaException
{
    #region Constructors	

    public AlfaDBException() : base() { }
    public AlfaDBException(AlfaError anError) : base(anError) { }
    /// <summary>
    /// A single string after the error binds to the (AlfaError, string) constructor instead of this
    /// one.
    /// </summary>
    public AlfaDBException(AlfaError anError, params object[] args) : base(anError, args) { }
    public AlfaDBException(uint anErrorCode) : base(anErrorCode) { }
    public AlfaDBException(string message) : base(message) { }
    public AlfaDBException(AlfaError anError, string aMessage) : base(anError, aMessage) { }
    public AlfaDBException(uint anErrorCode, string aMessage) : base(anErrorCode, aMessage) { }
    public AlfaDBException(Exception e, string aMessage) : base(e, aMessage) { }
    public AlfaDBException(AlfaError anError, Exception ex) : base(anError, ex) { }

    protected AlfaDBException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion                
}
