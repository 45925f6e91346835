using System;
using System.Runtime.Serialization;

namespace QuanoLix.Exceptions
{
    /// <summary>
    /// Serializable works with the protected serialization constructor so this exception can be
    /// rebuilt after crossing a serialization boundary; the class adds no fields, so passing info
    /// and context to the base restores its whole state.
    /// </summary>
    [Serializable]
    public class AlfaDataShapingException : AlfaSolutionException
    {
        /// <summary>
        /// Standard exception constructor.
        /// </summary>
        /// <param name="aMessage">
        /// The exception's message string.
        /// </param>
        public AlfaDataShapingException(string aMessage) : base(aMessage) { }

        /// <summary>
        /// Standard exception constructor.
        /// </summary>
        /// <param name="ex">
        /// The inner exception object.
        /// </param>
        public AlfaDataShapingException(Exception ex) : base(ex) { }

        /// <summary>
        /// Standard exception constructor.
        /// </summary>
        /// <param name="info">
        /// see System.Exception.
        /// </param>
        /// <param name="context">
        /// see System.Exception.
        /// </param>
        protected AlfaDataShapingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
