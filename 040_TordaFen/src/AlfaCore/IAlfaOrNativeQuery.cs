/*
 * Exposes a query's SQL text through its one member, GetSqlText.
 */
namespace AlfaCore
{
    using System.Diagnostics.CodeAnalysis;

    using QuanoLix;

    public interface IAlfaOrNativeQuery
    {
        string GetSqlText();
    }
}
