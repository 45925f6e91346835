using System;

namespace TordaFen
{
    /// <summary>
    /// Error raised while scanning query text; the line number is appended to the message.
    /// </summary>
    public class TorlafenScannerException : Exception
    {
        public TorlafenScannerException(String aMessage, Int32 lineNumber) : base(aMessage + ". Line number: " + lineNumber)
        {
        }
    }
}
