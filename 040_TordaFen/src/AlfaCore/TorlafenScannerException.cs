/*
 * Scanner error whose message ends with the line number where it occurred.
 */
using System;

namespace AlfaCore
{
    public class AlfaScannerException : Exception
    {
        public AlfaScannerException(String aMessage, Int32 lineNumber) : base(aMessage + ". Line number: " + lineNumber)
        {
        }
    }
}
