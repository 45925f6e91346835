using System;

namespace Briritor.Extensions.AzureIntegration.Exceptions
{
    /// <summary>
    /// A call of the import that failed; the import managers log its message and go on with the
    /// next resource kind.
    /// </summary>
    public class ImportException : Exception
    {
        public ImportException(string message)
            : base(message)
        {
        }

        public ImportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
