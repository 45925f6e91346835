/*
 * Error type for an invalid buffer, carrying only a message through AlfaSolutionException.
 */
using System;
using System.Runtime.Serialization;

namespace QuanoLix.Exceptions
{
    /// <summary>
    /// Paired with the protected SerializationInfo constructor that serializers call.
    /// </summary>
    [Serializable]
    public class InvalidAlfaBufferException : AlfaSolutionException
    {
        /// <inheritdoc />
        public InvalidAlfaBufferException(string aMessage) : base(aMessage)
        {
        }

        /// <summary>
        /// Serileştirmek için gereklidir.
        /// </summary>
        protected InvalidAlfaBufferException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
