/*
 * Internal exception type with the usual empty, message, and message-plus-inner constructors,
 * marked Serializable.
 */
using System;

namespace AlfaPsmPresentationInterfaceImpl.Helpers
{
    [Serializable]
    internal class PsmException : Exception
    {
        public PsmException()
        {
        }

        public PsmException(string message) : base(message)
        {
        }

        public PsmException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
