/*
 * Builds SQL fragments for queries: IN expressions over reference lists, also split into
 * size-aware chunks, Unicode conversions of a field, collate clauses for a locale id, and
 * temporary-table queries returned together with the table's name.
 */
using System.Collections.Generic;
using QuanoLix;
using System.Text;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAlfaDatabaseQueryService
    {
        IEnumerable<string> GetSizeAwareInExpressions(IEnumerable<AlfaReference> alfaRefs);
        /// <summary>
        /// Returns the chunks themselves rather than finished text, so each chunk can feed its own
        /// IN expression.
        /// </summary>
        IEnumerable<IEnumerable<AlfaReference>> GetSizeAwareSequenceChunksForInExpression(IEnumerable<AlfaReference> alfaRefs);
        string GetInExpressionForAlfaReferenceList(IEnumerable<AlfaReference> alfaRefs);
        string GetConvertToUnicodeStringQueryExpression(string fieldExpression, AlfaValueType valueType);
        string GetCollateClause(int lcid);
        (string tempTableName, StringBuilder sb) GetTemporaryTableQuery(IEnumerable<AlfaReference> values, bool bGeneratePrimaryKey = false);
        (string tempTableName, StringBuilder sb) GetTemporaryTableQuery(IEnumerable<AlfaReference> values, string tempTableEnding, bool bGeneratePrimaryKey = false);
    }
}
