/*
 * Base exception type for this namespace; each constructor passes its arguments straight to the
 * matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace PrideRen
{
    [Serializable]
    public class PrideRenException : Exception
    {
        public PrideRenException() { }
        public PrideRenException(string message) : base(message) { }
        public PrideRenException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization calls this to rebuild a serialized instance.
        /// </summary>
        protected PrideRenException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }
}
