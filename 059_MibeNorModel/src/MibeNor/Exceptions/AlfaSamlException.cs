/*
 * Exception for SAML failures whose constructors pass the message, the inner exception or
 * serialization data on to Exception.
 */
#region Using directives

using System;
using System.Runtime.Serialization;

#endregion Using directives

namespace MibeNor.Exceptions
{
    [Serializable]
    public class AlfaSamlException : Exception
    {
        public AlfaSamlException()
        {
        }

        public AlfaSamlException(string message) : base(message)
        {
        }

        public AlfaSamlException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which goes with the Serializable attribute.
        /// </summary>
        public AlfaSamlException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
