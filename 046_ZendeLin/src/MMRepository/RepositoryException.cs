/*
 * Defines the exception type for repository failures, with the usual message, inner-exception and
 * serialization constructors.
 */
namespace ZendeLin.MMRepository
{
    [Serializable]
    public class RepositoryException : Exception
    {
        public RepositoryException() { }
        public RepositoryException(string message) : base(message) { }
        public RepositoryException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Lets binary serialization rebuild the exception from stored data through the base
        /// constructor.
        /// </summary>
        protected RepositoryException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
