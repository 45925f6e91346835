using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using QuanoLix.Utilities;

namespace PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
/// <summary>
/// Contains helper methods for parsing of JavaScript expressions.
/// </summary>
public static class JavascriptExpressionHelper
{
    /// <summary>
    /// Parses the argument list within the function call and returns each list entry as a separate argument.
    /// Nested function calls or array definitions are not supported.
    /// Result is wrapped into <see cref="JavascriptFunctionArgumentsParsingResult"/> object.
    /// </summary>
    /// <param name="source">The source script.</param>
    /// <param name="funcName">The function name in case it is required that the source starts with the function call.</param>
    internal static JavascriptFunctionArgumentsParsingResult ParseFunctionArguments(string source, string funcName)
    {
        // Both arguments are required; pass an empty function name to skip the name check.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(funcName);

        int pos = 0;

        if (funcName.Length > 0)
        {
            // match the function name
            var len = source.Length;
            var funclen = funcName.Length;

            // skip leading whitespace
            while (pos < len && char.IsWhiteSpace(source[pos]))
            {
                ++pos;
            }

            // check that we have not reached the end of the string and if not, that we have enough symbols for both the
            // function name and at least empty parentheses
            if (pos == len || len - pos <= funclen)
            {
                return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression or is not a function call."));
            }

            if (source.Substring(pos, funclen) != funcName)
            {
                return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Function name did not match."));
            }

            pos += funclen;

            // only whitespace may separate the function name from the opening parenthesis
            while (pos < len && char.IsWhiteSpace(source[pos]))
            {
                ++pos;
            }

            if (pos == len || source[pos] != '(')
            {
                return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Function name did not match."));
            }
        }

        // by now we should have already run into the first parenthesis
        var start = source.IndexOf('(', pos);

        if (start < 0)
        {
            return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression."));
        }

        // reverse search is needed to determine the body within parentheses
        var end = source.LastIndexOf(')');

        if (end < 0 || end <= start)
        {
            return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression."));
        }

        var args = new List<string>();
        var arg = new StringBuilder();
        // Parsing starts expecting the first argument, so a leading comma is rejected and leading
        // whitespace is skipped.
        var state = ParserState.WaitForParamStart;
        char quote = default;

        // The loop covers only the characters strictly between the chosen parentheses.
        for (int i = start + 1, _ = end; i < _; ++i) // exclude both parentheses
        {
            var c = source[i];

            // we deliberately do not check for leading and trailing whitespace (no "trimming trim" is done here) to keep
            // parsing simple as we throw away whitespace while we are at it.
            // we also deliberately consider apostrophes and double quotes the same quotes to strings, they should end the same
            // way they begin, and checking that the other char does not occur within the string' quotes would only complicate
            // the function even more.
            switch (state)
            {
                case ParserState.WaitForParamStart:
                    if (!char.IsWhiteSpace(c))
                    {
                        if (c == ',')
                        {
                            // the first argument must not be empty
                            return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression."));
                        }
                        // Either quote character opens a string, and only the same character
                        // closes it.
                        if (c == '"' || c == '\'')
                        {
                            // an opening quote marks the value as a string
                            state = ParserState.NextValCharInDelim;
                            quote = c;

                            // mark the start of a quoted value
                            arg.Append(JavascriptFunctionArgumentsParsingResult.QuoteIndicator);
                        }
                        else
                        {
                            // the value is a number or an expression and is taken as written
                            state = ParserState.NextValCharNoDelim;
                            quote = default;
                            arg.Append(c);
                        }
                    }

                    break;

                // The character after a backslash is kept as written, without its backslash, so \"
                // yields " and \n yields n.
                case ParserState.Escape:
                    // escaped characters consumed in the wait for delim state do not check for any special characters (such as
                    // escape code)
                    state = ParserState.NextValCharInDelim;
                    arg.Append(c);
                    break;

                case ParserState.NextValCharInDelim:
                    // if the char is a string delimiter clear the check bits and add the value
                    if (c == quote)
                    {
                        arg.Append(JavascriptFunctionArgumentsParsingResult.QuoteIndicator);

                        // value ended, add it and wait for the next or end of the list
                        args.Add(arg.ToString());
                        arg.Length = 0;

                        quote = default;
                        state = ParserState.WaitForComma;
                    }
                    else if (c == '\\') // escape special characters, such as quotes, new lines or hex and unicode codes
                    {
                        // i won't care about hex, unicode and special codes
                        if (state != ParserState.NextValCharInDelim)
                        {
                            return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression."));
                        }

                        state = ParserState.Escape; // set the escape flag in case the next char should be interpreted differently.
                    }
                    else
                    {
                        arg.Append(c);
                    }

                    break;

                case ParserState.NextValCharNoDelim:
                    // whitespace and comma "end" the value
                    if (c == ',' || char.IsWhiteSpace(c))
                    {
                        // cannot return an empty value (cannot have a comma before a value if the parameter is numeric)
                        if (arg.Length > 0)
                        {
                            args.Add(arg.ToString());
                            arg.Length = 0;

                            state = c == ',' ? ParserState.WaitForParamStart : ParserState.WaitForComma;
                        }
                        else
                        {
                            return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression."));
                        }
                    }
                    else
                    {
                        arg.Append(c);
                    }

                    break;

                case ParserState.WaitForComma:
                    // whitespace is consumed, LF as well
                    if (!char.IsWhiteSpace(c))
                    {
                        // The comma only changes the state; the next argument's first character is
                        // read on a later iteration.
                        if (c == ',')
                        {
                            // new parameter follows... let the next iteration fork it off
                            state = ParserState.WaitForParamStart;
                        }
                        else
                        {
                            // non-whitespace char without preceding param value or comma is not allowed
                            return new JavascriptFunctionArgumentsParsingResult(AlfaCore.Tr.Translate("Incorrect syntax in the expression."));
                        }
                    }
                    break;
            }
        }

        // An unterminated value is still added: for f('ab the result is the marker followed by ab,
        // without the closing marker.
        if (arg.Length > 0)
        {
            // add the last argument even if it was not completed
            args.Add(arg.ToString());
        }

        // An empty body, such as f(), succeeds with no arguments.
        return new JavascriptFunctionArgumentsParsingResult(args);
    }

    private enum ParserState
    {
        NextValCharInDelim,
        NextValCharNoDelim,
        Escape,
        WaitForComma,
        WaitForParamStart,
    }
}
