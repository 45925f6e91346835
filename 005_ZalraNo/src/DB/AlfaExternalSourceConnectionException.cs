using System;

namespace ZalraNo.DB
{
    /// <summary>
    /// Thrown by the database helpers when they have no usable connection to the source; Error
    /// tells why.
    /// </summary>
    class AlfaExternalSourceConnectionException : Exception
    {
        public AlfaExternalSourceConnectionException(SourceConnectionErrors anError)
            : base("External source connection error: " + anError)
        {
            Error = anError;
        }

        public SourceConnectionErrors Error { get; }
    }
}
