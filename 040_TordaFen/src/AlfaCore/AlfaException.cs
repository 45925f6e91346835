/*
 * Application exception that carries an AlfaError together with a numeric code, where the code is
 * just the enum value cast to uint, so GetErrorByCode and GetCodeByError convert either way.
 * Constructors taking an AlfaError build their message through AlfaExceptionHelper from the
 * error's translated description. Constructors taking only a string, or an exception and a string,
 * keep the message as given and leave the code at zero.
 */
using QuanoLix;
using System;
using System.Runtime.Serialization;

namespace AlfaCore;

[Serializable]
public class AlfaException : AlfaExceptionBaseException
{
    protected uint _errCode;

    #region Constructors	
    public AlfaException() : base(AlfaError.Customer, AlfaExceptionHelper.GetMessage(AlfaError.Customer))
    {
        _errCode = GetCodeByError(AlfaError.Customer);
        _error = AlfaError.Customer;
    }

    public AlfaException(AlfaError anError) : base(anError, AlfaExceptionHelper.GetMessage(anError))
    {
        _error = anError;
        _errCode = GetCodeByError(anError);
    }

    public AlfaException(uint anErrorCode) : base(GetMessage(anErrorCode))
    {
        _error = GetErrorByCode(anErrorCode);
        _errCode = anErrorCode;
    }

    public AlfaException(string message) : base(message) { }

    /// <summary>
    /// A single string after an AlfaError binds here rather than to the params overload. If the
    /// error has a description, aMessage becomes the one format argument of its translated text; if
    /// not, aMessage is the message.
    /// </summary>
    public AlfaException(AlfaError anError, string aMessage) : base(anError, AlfaExceptionHelper.GetMessage(anError, aMessage))
    {
        _errCode = GetCodeByError(anError);
    }

    public AlfaException(uint anErrorCode, string aMessage) : base(aMessage)
    {
        _error = GetErrorByCode(anErrorCode);
        _errCode = anErrorCode;
    }

    public AlfaException(Exception e, string aMessage) : base(aMessage, e) { }

    public AlfaException(AlfaError anError, Exception ex) : base(anError, AlfaExceptionHelper.GetMessage(anError), ex)
    {
        _errCode = GetCodeByError(anError);
    }

    public AlfaException(AlfaError anError, params object[] args) : base(anError, AlfaExceptionHelper.GetMessage(anError, args))
    {
        _errCode = GetCodeByError(anError);
    }

    /// <summary>
    /// Chains to the uint constructor, so the message comes from errCode, and then overwrites the
    /// error and the code. For example, new AlfaException(5, e, 7) has the message of code 5 but
    /// ErrorCode 7.
    /// </summary>
    public AlfaException(uint errCode, AlfaError error, uint errorCode) : this(errCode)
    {
        _error = error;
        ErrorCode = errorCode;
    }

    protected AlfaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    #endregion 

    #region Properties

    public uint ErrorCode
    {
        get { return _errCode; }
        set { _errCode = value; }
    }

    /// <summary>
    /// The stored error's description without translation, unlike the message built by the
    /// AlfaError constructors.
    /// </summary>
    public string Message_NotTraslated => _error.GetDescription();

    /// <summary>
    /// The rights failure the exception reports; zero when none.
    /// </summary>
    public ExceptionError ExceptionError { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Prefixes the code, e.g. "7: " followed by the base text.
    /// </summary>
    public override string ToString()
    {
        return _errCode + ": " + base.ToString();
    }

    #region Statics

    /// <summary>
    /// A plain cast, so any uint converts, including values with no named AlfaError member.
    /// </summary>
    public static AlfaError GetErrorByCode(uint errCode)
    {
        return (AlfaError)errCode;
    }

    public static uint GetCodeByError(AlfaError err)
    {
        return (uint)err;
    }

    public static string GetMessage(uint anErrorCode)
    {
        return AlfaExceptionHelper.GetMessage(GetErrorByCode(anErrorCode));
    }

    public static string GetMessage(AlfaError anError)
    {
        return AlfaExceptionHelper.GetMessage(anError);
    }
    #endregion

    #endregion Methods
}
