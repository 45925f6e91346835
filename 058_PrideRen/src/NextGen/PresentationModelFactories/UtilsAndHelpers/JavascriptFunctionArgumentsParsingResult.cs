using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;

/// <summary>
/// Holds either the parsed argument list or an error message; Args is set only on success and
/// ErrorMessage only on failure.
/// </summary>
internal class JavascriptFunctionArgumentsParsingResult
{
    /// <summary>
    /// The null character marks both ends of an argument that was quoted.
    /// </summary>
    internal const char QuoteIndicator = '\0';

    public JavascriptFunctionArgumentsParsingResult(string errorMessage)
    {
        Success = false;
        ErrorMessage = errorMessage;
    }

    public JavascriptFunctionArgumentsParsingResult(IEnumerable<string> args)
    {
        Success = true;
        Args = args.ToArray();
    }

    /// <summary>
    /// Indicates whether the parsing was successful.
    /// </summary>
    public bool Success
    {
        get;
    }

    internal static bool IsParsedArgumentQuoted([NotNullWhen(true)] string? arg)
    {
        // if one of the parsed arguments had quotes, the string length is at least 2 (empty string as parameter). In that case
        // it is wrapped with QuoteIndicator char at the start and at the end
        return arg is not null && arg.Length >= 2 && arg[0] == QuoteIndicator && arg[^1] == QuoteIndicator;
    }

    internal static string UnquoteParsedArg(string arg)
    {
        // Strips exactly one marker from each end; unquoted arguments are returned unchanged.
        return IsParsedArgumentQuoted(arg) ? arg[1..(arg.Length - 1)] : arg;
    }

    /// <summary>
    /// The list of script function arguments in the order as they were declared
    /// </summary>
    /// <remarks>
    /// Arguments that were quoted strings in the code begin and end with <see cref="QuoteIndicator"/>, whereas any other
    /// argument is a number or an expression, kept as it was written.
    /// </remarks>
    public IList<string> Args { get; }

    /// <summary>
    /// Returns the error message describing what went wrong during parsing
    /// </summary>
    public string? ErrorMessage
    {
        get;
    }
}
