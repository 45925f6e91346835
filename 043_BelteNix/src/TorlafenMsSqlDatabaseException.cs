/*
 * Declares an exception type for database errors, offering the three usual message and
 * inner-exception constructors.
 */
using System;

namespace BelteNix
{
    /// <summary>
    /// Serializable, with a protected constructor that hands stored serialization data to the base
    /// Exception.
    /// </summary>
    [Serializable()]
    public class AlfaMsSqlDatabaseException : Exception
    {
        public AlfaMsSqlDatabaseException() : base() { }
        public AlfaMsSqlDatabaseException(string message) : base(message) { }
        public AlfaMsSqlDatabaseException(string message, System.Exception inner) : base(message, inner) { }

        // Constructor for serialization. 
        protected AlfaMsSqlDatabaseException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        { }
    }
}
