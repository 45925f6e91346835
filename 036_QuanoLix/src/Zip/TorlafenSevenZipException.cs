/*
 * Declares a serializable exception that carries only a message.
 */
using System;
using QuanoLix;
namespace QuanoLix.Zip
{
    [Serializable]
    public class AlfaSevenZipException : Exception
    {

        public AlfaSevenZipException(string message):base(message)    
        {}
        /// <summary>
        /// Restores the exception during deserialization, as the Serializable attribute expects.
        /// </summary>
        protected AlfaSevenZipException(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context):base(info, context) {}
    }
}
