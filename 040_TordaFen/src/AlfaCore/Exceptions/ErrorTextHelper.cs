/*
 * Turns an exception into text for the user, replacing two known database failures with translated
 * messages and otherwise returning the exception message unchanged.
 */
using System;
using System.Data.Common;
using System.Linq;
using QuanoLix;

namespace AlfaCore.Exceptions;

public static class ErrorTextHelper
{
    static readonly string[] _databaseInaccessibleMessageTokens =
    [
        "server principal",
        "is not able to access the database",
        "under the current security context",
    ];

    public static string GetErrorText(Exception ex)
    {
        // A closed database connection gets three translated sentences joined by single spaces,
        // whatever the exception message says.
        if (ex is AlfaDBException { Error: AlfaError.DB_CONNECTION_CLOSED })
        {
            return string.Join(" ",
                Tr.Translate("Connection to the database has been forcibly closed."),
                Tr.Translate("Please refresh the page later."),
                Tr.Translate("Please contact your system administrator if the error occurs again."));
        }
        var txt = ex.Message;
        // Every token must appear in the message, and string.Contains is ordinal and
        // case-sensitive. A DbException that lacks any one of the tokens keeps its own text.
        return ex is DbException && _databaseInaccessibleMessageTokens.All(el => txt.Contains(el))
            ? Tr.Translate(
                "The database is inaccessible due to running maintenance activities like meta-model change or database restore.")
            : txt;
    }
}
