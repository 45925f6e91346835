/*
 * Exception for configuration failures that carries an AlfaError and a numeric code alongside its
 * message. A caller supplies one of the two, and the constructor looks up the other through the
 * base class's GetCodeByError or GetErrorByCode. When no message is given, it is built with
 * GetMessage. Constructors that take only a message or an inner exception set neither field here.
 */
using QuanoLix;
using System;
using System.Runtime.Serialization;

namespace AlfaCore.Exceptions
{

    [Serializable]
    public class AlfaConfigurationException : AlfaException
    {

        public AlfaConfigurationException()
            : base(AlfaError.Default, GetMessage(AlfaError.Default))
        {
            _errCode = GetCodeByError(AlfaError.Default);
            _error = AlfaError.Default;
        }

        public AlfaConfigurationException(AlfaError anError)
            : base(anError, GetMessage(anError))
        {
            _error = anError;
            _errCode = GetCodeByError(anError);
        }

        /// <summary>
        /// The message is built from the numeric code, and the error is then looked up from that
        /// same code.
        /// </summary>
        public AlfaConfigurationException(uint anErrorCode)
            : base(GetMessage(anErrorCode))
        {
            _error = GetErrorByCode(anErrorCode);
            _errCode = anErrorCode;
        }

        public AlfaConfigurationException(string message)
            : base(message)
        {
        }

        public AlfaConfigurationException(AlfaError anError, string aMessage)
            : base(anError, aMessage)
        {
            _errCode = GetCodeByError(anError);
        }

        public AlfaConfigurationException(uint anErrorCode, string aMessage)
            : base(aMessage)
        {
            _error = GetErrorByCode(anErrorCode);
            _errCode = anErrorCode;
        }

        public AlfaConfigurationException(Exception e, string aMessage)
            : base(e, aMessage)
        {
        }

        public AlfaConfigurationException(AlfaError anError, Exception ex)
            : base(anError, GetMessage(anError), ex)
        {
        }

        /// <summary>
        /// The args are formatted into the message for anError by AlfaExceptionHelper; neither
        /// field is set here.
        /// </summary>
        public AlfaConfigurationException(AlfaError anError, params object[] args)
            : base(anError, AlfaExceptionHelper.GetMessage(anError, args))
        {
        }

        /// <summary>
        /// Runs the uint constructor first, then replaces the error looked up from errCode with
        /// error and assigns errorCode to ErrorCode.
        /// </summary>
        public AlfaConfigurationException(uint errCode, AlfaError error, uint errorCode)
            : this(errCode)
        {
            _error = error;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Rebuilds the exception during deserialization, which the Serializable attribute needs.
        /// </summary>
        protected AlfaConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
