using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// The license does not allow the action (license denied, number of licensed users exceeded).
/// </summary>
[Serializable]
public class AlfaLicenseException : AlfaException
{
    #region Constructors

    public AlfaLicenseException(AlfaError anError) : base(anError) { }
    public AlfaLicenseException(AlfaExceptions anError) : base(AlfaLoginException.GetMessage(anError)) { }

    protected AlfaLicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion
}
