using System;
using System.Runtime.Serialization;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Error raised by the SQL/FIND statement parser: the code names the parser failure
/// (E_PARSER...), the optional text tells the user what was expected.
/// </summary>
[Serializable]
public class AlfaSqlParserException : AlfaException
{
    #region Constructors

    public AlfaSqlParserException(string message) : base(message) { }
    public AlfaSqlParserException(AlfaError anError) : base(anError) { }
    /// <summary>
    /// The message tells what was wrong; it replaces the code's description, the code stays
    /// available as Error.
    /// </summary>
    public AlfaSqlParserException(AlfaError anError, string aMessage) : base(GetCodeByError(anError), aMessage) { }

    protected AlfaSqlParserException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion
}
