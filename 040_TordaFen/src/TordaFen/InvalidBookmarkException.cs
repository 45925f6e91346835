using QuanoLix;

namespace TordaFen;

/// <summary>
/// Exception raised for an invalid bookmark; both constructors pass their arguments straight on to
/// the base exception.
/// </summary>
public class InvalidBookmarkException : TorlafenExceptionBaseException
    {
        public InvalidBookmarkException(string aMsg)
            : base( aMsg )
        {
        }

        public InvalidBookmarkException(TorlafenError anError, string aMsg)
            : base( anError, aMsg )
        {
        }
    }
