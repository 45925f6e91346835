using System.Runtime.Serialization;
using QuanoLix;

namespace ZalveDor.SAML
{
    /// <summary>
    /// SAML SSO configuration exception.
    /// </summary>
    [Serializable]
    public class SsoConfigurationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SsoConfigurationException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public SsoConfigurationException(string message) : base(message)
        {
            // Logging happens on construction, so an instance is logged even if it is never
            // thrown.
            LogHelper.WriteError(LogSubjects.REST, message, this, true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SsoConfigurationException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not null, the current exception is raised in a catch block that handles the inner exception.</param>
        public SsoConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
            LogHelper.WriteError(LogSubjects.REST, message, this, true);
            // innerException must not be null here. Its message is logged as a second entry.
            LogHelper.WriteError(LogSubjects.REST, innerException.Message, innerException, true);
        }

        /// <summary>
        /// Deserialization does not log again.
        /// </summary>
        protected SsoConfigurationException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
