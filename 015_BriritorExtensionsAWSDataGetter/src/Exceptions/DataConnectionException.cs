using System;

namespace Briritor.Extensions.AWSDataGetter.Exceptions
{
    /// <summary>
    /// Raised when the data of a data connection cannot be fetched at all (the connection itself
    /// fails). The data getter logs it and goes on with the next connection, whereas other errors
    /// of a single request are dropped. Pass the caught exception as the cause so that its details
    /// stay available through InnerException.
    /// </summary>
    public class DataConnectionException : Exception
    {
        public DataConnectionException(string message) : base(message)
        {
        }

        public DataConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
