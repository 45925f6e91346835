using QuanoLix;
using System;
using System.Runtime.Serialization;

namespace TordaFen.Exceptions
{

    /// <summary>
    /// Serializable, paired with the protected info/context constructor, so instances can be
    /// serialized and restored through the base type.
    /// </summary>
    [Serializable]
    public class TorlafenConfigurationException : TorlafenException
    {

        public TorlafenConfigurationException()
            : base(TorlafenError.Default, GetMessage(TorlafenError.Default))
        {
            _errCode = GetCodeByError(TorlafenError.Default);
            _error = TorlafenError.Default;
        }

        public TorlafenConfigurationException(TorlafenError anError)
            : base(anError, GetMessage(anError))
        {
            _error = anError;
            _errCode = GetCodeByError(anError);
        }

        /// <summary>
        /// Both the message and the error are looked up from the numeric code.
        /// </summary>
        public TorlafenConfigurationException(uint anErrorCode)
            : base(GetMessage(anErrorCode))
        {
            _error = GetErrorByCode(anErrorCode);
            _errCode = anErrorCode;
        }

        public TorlafenConfigurationException(string message)
            : base(message)
        {
        }

        public TorlafenConfigurationException(TorlafenError anError, string aMessage)
            : base(anError, aMessage)
        {
            _errCode = GetCodeByError(anError);
        }

        public TorlafenConfigurationException(uint anErrorCode, string aMessage)
            : base(aMessage)
        {
            _error = GetErrorByCode(anErrorCode);
            _errCode = anErrorCode;
        }

        public TorlafenConfigurationException(Exception e, string aMessage)
            : base(e, aMessage)
        {
        }

        public TorlafenConfigurationException(TorlafenError anError, Exception ex)
            : base(anError, GetMessage(anError), ex)
        {
        }

        /// <summary>
        /// Only the message uses args. No code field is assigned here.
        /// </summary>
        public TorlafenConfigurationException(TorlafenError anError, params object[] args)
            : base(anError, TorlafenExceptionHelper.GetMessage(anError, args))
        {
        }

        /// <summary>
        /// The chained constructor runs first and derives both fields from errCode. The assignments
        /// below then replace that error and set ErrorCode from the separate errorCode.
        /// </summary>
        public TorlafenConfigurationException(uint errCode, TorlafenError error, uint errorCode)
            : this(errCode)
        {
            _error = error;
            ErrorCode = errorCode;
        }

        protected TorlafenConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
