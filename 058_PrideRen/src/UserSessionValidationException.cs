/*
 * Exception type derived from PrideRenException, so a handler catching PrideRenException also
 * catches this; constructors forward arguments unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace PrideRen
{
    [Serializable]
    public class UserSessionValidationException : PrideRenException
    {
        public UserSessionValidationException() { }
        public UserSessionValidationException(string message) : base(message) { }
        public UserSessionValidationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization calls this constructor to rebuild the instance, because Exception
        /// implements ISerializable.
        /// </summary>
        protected UserSessionValidationException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }
}
