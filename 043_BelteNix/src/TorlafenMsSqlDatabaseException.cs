using System;

namespace BelteNix
{
    /// <summary>
    /// Marked serializable so the exception can be serialized; the protected constructor below
    /// rebuilds it from the stored data.
    /// </summary>
    [Serializable()]
    public class TorlafenMsSqlDatabaseException : Exception
    {
        public TorlafenMsSqlDatabaseException() : base() { }
        public TorlafenMsSqlDatabaseException(string message) : base(message) { }
        public TorlafenMsSqlDatabaseException(string message, System.Exception inner) : base(message, inner) { }

        // Constructor for serialization. 
        protected TorlafenMsSqlDatabaseException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        { }
    }
}
