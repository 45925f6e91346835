/*
 * Collects the tables an AQL query reads by walking its tree of search items. VisitAllTableUsages
 * parses the text and finds the root class name. For non-standard queries it looks that name up in
 * the alias list. It then prepares the search root with the resolved class and hands the query to
 * VisitTableUsagesInQuery. That method recurses through every item and reports each Class and
 * RightClass tech name as a Read usage, so nothing is ever reported as Write.
 */
using System;
using QuanoLix.Utilities;
using AlfaCore.DatabaseTableUsageModel;

namespace AlfaCore.ADIF.ADIF_SchemeAnalysis;

public class ADIF_Scheme_Aql_TableUsageAnalyzer
{
    private readonly AlfaModelSource _ms;
    public ADIF_Scheme_Aql_TableUsageAnalyzer(AlfaModelSource aMs)
    {
        _ms = aMs;
    }
    public void VisitTableUsagesInQuery(AlfaSqlQuery aqlQuery, Action<DatabaseTableUsageEntry> aOnTableUsage)
    {
        // Recurses depth-first over the item and all its children; one item can report up to two
        // reads, one for Class and one for RightClass.
        void searchTables(AlfaSqlItem anItem)
        {
            var tableName = anItem.Class?.TechName;
            if (tableName.HasContent())
                aOnTableUsage(new() { TableName = tableName, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Read });
            tableName = anItem.RightClass?.TechName;
            if (tableName.HasContent())
                aOnTableUsage(new() { TableName = tableName, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Read });
            foreach (AlfaSqlItem child in anItem.Children)
                searchTables(child);
        };
        var searchRoot = aqlQuery.SearchRoot;
        searchTables(searchRoot);
    }

    public void VisitAllTableUsages(string aSqlText, Action<DatabaseTableUsageEntry> aOnTableUsage)
    {
        var aqlQuery = AlfaSqlParser.GetParser(aSqlText, _ms).CreateQuery(aSqlText);
        var rootSearchItem = aqlQuery.SearchRoot;
        // A query without a search root reports nothing.
        if (rootSearchItem is null)
            return;
        var className = rootSearchItem.Name;
        // In a non-standard query the root name is an alias, so it is mapped to the real class
        // name before the class is looked up.
        if (!aqlQuery.IsStandardQuery)
            className = (string)aqlQuery.ClassAliasList[className];
        aqlQuery.PrepareSearchRoot(_ms.FindClassByName(className));

        VisitTableUsagesInQuery(aqlQuery, aOnTableUsage);
    }
}
