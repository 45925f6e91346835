/*
 * Exception subclass that only forwards a message, optionally paired with an AlfaError, to its
 * base constructors.
 */
using QuanoLix;

namespace AlfaCore;

public class InvalidBookmarkException : AlfaExceptionBaseException
    {
        public InvalidBookmarkException(string aMsg)
            : base( aMsg )
        {
        }

        public InvalidBookmarkException(AlfaError anError, string aMsg)
            : base( anError, aMsg )
        {
        }
    }
