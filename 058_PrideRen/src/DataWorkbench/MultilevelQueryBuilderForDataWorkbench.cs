/*
 * Turns a data workbench definition with nested sub-entries into native SQL queries, one per
 * sub-entry, grouped into arrays by nesting level. FlattenMultilevelDataWorkbenchDefinition
 * resolves the root class, and BuildMultilevelQueries walks the sub-entry tree depth-first with an
 * explicit stack, lazily yielding one query per entry.
 * BuildDataworkbenchDefinitionsFromLevelQueries keeps only the visible queries and wraps each one
 * in a DataWorkbenchDef copied from the root. Each level query joins the table holding the link
 * (alias P) with the other class table (alias C), either through a reference column or through the
 * RELATIONS table. A query under a visible parent is filtered by a placeholder list of parent
 * refs, while a query under a hidden parent embeds the parent's query as a derived table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.Extensions;

namespace PrideRen.DataWorkbench;

internal class MultilevelQueryBuilderForDataWorkbench
{
    /// <summary>
    /// Resolves a class name to its class; a null result makes callers skip the entry or return no
    /// definitions.
    /// </summary>
    private readonly Func<string, AlfaClass?> _findClass;

    internal MultilevelQueryBuilderForDataWorkbench(Func<string, AlfaClass?> findClass)
    {
        _findClass = findClass;
    }

    /// <summary>
    /// Written into the IN (...) filter of every query whose parent level is visible; this class
    /// only writes the token and never replaces it, so the refs of the shown parent rows must be
    /// put into the text before it runs.
    /// </summary>
    internal const string TOP_LEVEL_REFS_PLACEHOLDER = "@BASES";
    /// <summary>
    /// Alias of the parent query when it is embedded in the FROM list of a child of a hidden level;
    /// the child joins to its REFSTR and reads its PARENT_REF.
    /// </summary>
    private const string HIDDEN_QUERY_ALIAS = "FROM_HIDDEN";


    /// <summary>
    /// Selects where a level query's PARENT_REF column comes from: the joined class table when the
    /// parent level is visible, or the embedded hidden parent query otherwise.
    /// </summary>
    private enum ParentRefColumnSource
    {
        ClassTable,
        PreviousLevelQuery,
    }

    /// <summary>
    /// Level is 1 for the root's direct sub-entries, IsVisible is the entry's own Visualize flag,
    /// and QualifiedClassName keeps the class name together with its stereotype, exactly as written
    /// in the entry.
    /// </summary>
    internal record QueryBuildingResult(string Query, bool IsVisible, int Level, string QualifiedClassName);

    internal IEnumerable<QueryBuildingResult> BuildMultilevelQueries(
        DataWorkbenchSubEntryDefArray subEntries,
        AlfaClass parentClass, string parentStereotypeName)
    {
        // Each frame holds a live enumerator over one entry's sub-entries together with that
        // parent's query, visibility, class and stereotype, so the tree is walked in pre-order
        // without recursion.
        var seedingEntries = new Stack<SeedingEntry>();
        // The root frame has no query and counts as visible, so first-level queries always get the
        // placeholder filter and never a subquery.
        seedingEntries.Push(new SeedingEntry(
            null, true, parentClass, parentStereotypeName, subEntries.GetEnumerator(), 1));

        while (seedingEntries.Count > 0)
        {
            SeedingEntry currentEntry = seedingEntries.Peek();
            var items = currentEntry.items;

            // An exhausted enumerator means every child of that frame is done; popping the frame
            // resumes the siblings in the frame below.
            if (!items.MoveNext())
            {
                seedingEntries.Pop();
                continue;
            }

            var entry = items.Current;
            
            // The source follows the parent's visibility, not the visibility of this entry.
            var parentRefColumnSource = currentEntry.IsVisible ? ParentRefColumnSource.ClassTable : ParentRefColumnSource.PreviousLevelQuery;
            
            var (query, parentRefQueryEnd, childrenRefColTechName, childClass)
                = StartBuildingLevelQuery(entry, currentEntry.ParentClass, currentEntry.ParentStereotypeName, parentRefColumnSource);

            // A missing class, a missing link property or an unsupported link type skips this
            // entry and its own sub-entries. The remaining siblings of this entry are still processed.
            if (query == null)
            {
                continue;
            }

            // With a visible parent, the query is limited to the placeholder list, e.g. "AND
            // P.REFSTR IN (@BASES)" for a top-down reference link. Otherwise the parent's full
            // query text is spliced in at the end of the FROM section as derived table
            // FROM_HIDDEN, and the text resumes one character past the cut. The link column is
            // then joined to FROM_HIDDEN.REFSTR, so a chain of hidden levels nests one subquery
            // per level.
            if (currentEntry.IsVisible)
            {
                query
                    = new StringBuilder(query)
                        .Append("AND ").Append(childrenRefColTechName).Append(" IN (")
                        .Append(TOP_LEVEL_REFS_PLACEHOLDER).AppendLine(")")
                        .ToString();
            }
            else
            {
                // it is not possible to use subqueries unless we select at least one column here.
                query = new StringBuilder(query.Substring(0, parentRefQueryEnd))
                        .AppendLine(", (")
                        .AppendLine(currentEntry.Query!)
                        .Append(") ").AppendLine(HIDDEN_QUERY_ALIAS)
                        .Append(query.Substring(parentRefQueryEnd + 1))
                        .Append("AND ").Append(childrenRefColTechName).Append(" = ").Append(HIDDEN_QUERY_ALIAS)
                        .AppendLine(".REFSTR")
                        .ToString();
            }

            var thisLevelEntries = entry.SubEntries;
            var thisLevel = currentEntry.Level;

            // Only entries that have sub-entries get a frame; the finished query becomes their
            // parent query, and this entry's Visualize flag decides how they attach to it.
            if (thisLevelEntries.Count > 0)
            {
                var thisItems = thisLevelEntries.GetEnumerator();
                // Only the stereotype part is kept, because the child class is already resolved.
                var (_, thisStereotypeName) = AlfaClass.ParseClassName(entry.ClassStereotypeName);
                var thisEntry = new SeedingEntry(query, entry.Visualize, childClass, thisStereotypeName, thisItems, thisLevel + 1);
                seedingEntries.Push(thisEntry);
            }

            // Hidden entries are yielded too, with IsVisible false; since the method is an
            // iterator, none of this runs until the caller enumerates.
            var thisResult = new QueryBuildingResult(query, entry.Visualize, thisLevel, entry.ClassStereotypeName);
            yield return thisResult;
        }
    }

    internal DataWorkbenchDef[][] BuildDataworkbenchDefinitionsFromLevelQueries(
        IEnumerable<QueryBuildingResult> queries, DataWorkbenchDef rootDef)
    {
        // Hidden results are dropped, and levels without any visible query disappear, so the outer
        // index is dense: visible queries at levels 1 and 3 land at indices 0 and 1. Within a
        // level, results keep the traversal's pre-order.
        var visibleQueriesByLevel
            = queries
                .Where(qry => qry.IsVisible)
                .GroupBy(qry => qry.Level)
                .OrderBy(gr => gr.Key)
                .Select(gr => gr.ToArray())
                .ToArray();

        var rootDefParts = new DataWorkbenchDef[visibleQueriesByLevel.Length][];

        for (int levelIndex = 0; levelIndex < visibleQueriesByLevel.Length; ++levelIndex)
        {
            var level = visibleQueriesByLevel[levelIndex];
            var levelDefs = new DataWorkbenchDef[level.Length];
            rootDefParts[levelIndex] = levelDefs;

            for (int partIndex = 0; partIndex < level.Length; ++partIndex)
            {
                var qry = level[partIndex];
                // Example: a root named Orders with two visible queries at its first populated
                // level gives Orders_0_0 and Orders_0_1; every other display setting is copied
                // from the root.
                var levelDef = new DataWorkbenchDef
                {
                    Name = $"{rootDef.Name}_{levelIndex.ToString(CultureInfo.InvariantCulture)}_{partIndex.ToString(CultureInfo.InvariantCulture)}",
                    QueryType = DataWorkbenchDef.QueryTypes.NativeSql,
                    Query = qry.Query,
                    ClassName = qry.QualifiedClassName,
                    Caption = rootDef.Caption,
                    ConfigName = rootDef.ConfigName,
                    Reference = rootDef.Reference,
                    Visibility = rootDef.Visibility,
                    Accessibility = rootDef.Accessibility,
                    IsHierarchical = true,
                };
                levelDefs[partIndex] = levelDef;
            }
        }

        return rootDefParts;
    }

    internal DataWorkbenchDef[][] FlattenMultilevelDataWorkbenchDefinition(DataWorkbenchDef rootDef)
    {
        // An empty array is returned when there are no sub-entries, the class name has no class
        // part, or the class cannot be found.
        if (rootDef.SubEntries.Count == 0)
            return Array.Empty<DataWorkbenchDef[]>();

        var (parent, parentStereotype) = AlfaClass.ParseClassName(rootDef.ClassName);
        if (string.IsNullOrEmpty(parent))
            return Array.Empty<DataWorkbenchDef[]>();

        var rootClass = _findClass(parent);
        if (rootClass is null)
            return Array.Empty<DataWorkbenchDef[]>();

        DataWorkbenchSubEntryDefArray subEntries = rootDef.SubEntries;
        // The sequence is lazy and is enumerated once, by the grouping in the next call.
        var seedingEntries = BuildMultilevelQueries(subEntries, rootClass, parentStereotype);
        var rootDefParts = BuildDataworkbenchDefinitionsFromLevelQueries(seedingEntries, rootDef);
        return rootDefParts;
    }

    /// <summary>
    /// A failed lookup or an unsupported link yields a null query with index -1; insertionIndex is
    /// the end of the FROM section, where a hidden parent query gets spliced.
    /// </summary>
    private (string? query, int insertionIndex, string recordColumnTechName, AlfaClass childClass) StartBuildingLevelQuery(
        DataWorkbenchSubEntryDef entry,
        AlfaClass parentClass, string? parentStereotype,
        ParentRefColumnSource parentRefColumnSource)
    {
        var parentFullClassName = AlfaClass.ToFullClassName(parentClass.Name, parentStereotype);
        var (childClassName, childStereotypeName) = AlfaClass.ParseClassName(entry.ClassStereotypeName);
        var childClass = _findClass(childClassName);
        if (childClass is null)
        {
            // The returned class is null here; the caller checks the query first and never touches
            // it.
            return (null, -1, string.Empty, null!);
        }

        // Top-down links are looked up on the parent class; for any other connection type the two
        // classes are passed in swapped order, so the link property is looked up on the child
        // class instead.
        if (entry.RelationalConnectionType == DataWorkbenchSubEntryDef.RelationalConnectionTypes.FromUpToDown)
        {
            var (queryToInstrument, parentRefQueryEnd, childrenRefColTechName)
                = BuildUpToDownLevelQueryBase(parentClass, parentStereotype, childClass, childStereotypeName,
                    entry.Property, parentRefColumnSource);
            return (queryToInstrument, parentRefQueryEnd, childrenRefColTechName, childClass);
        }
        else
        {
            var (levelQuery, parentRefQueryEnd, childrenRefColTechName)
                = BuildDownToUpLevelQueryBase(childClass, childStereotypeName, parentClass, parentStereotype,
                    entry.Property, parentRefColumnSource);
            return (levelQuery, parentRefQueryEnd, childrenRefColTechName, childClass);
        }
    }

    /// <summary>
    /// P is the parent table. For a reference link, the query selects P.&lt;link column&gt; as the
    /// child REFSTR and P.REFSTR as PARENT_REF, and returns P.REFSTR as the column to filter by
    /// parent refs. For a relation link, R.FROMREF is the parent side and R.TOREF the child side.
    /// </summary>
    private (string? query, int insertionIndex, string newEntriesRefColTechName) BuildUpToDownLevelQueryBase(
        AlfaClass parentClass, string? parentStereotypeName,
        AlfaClass childClass, string? childStereotypeName,
        string linkPropertyName, ParentRefColumnSource parentColumnSource)
    {
        var linkProperty = parentClass.GetProperty(linkPropertyName);
        if (linkProperty is null)
        {
            return (null, -1, string.Empty);
        }

        var parentRefColTechName = linkProperty.TechName;

        var (query, parentRefQueryEnd, childrenRefColTechName)
            = BuildLevelQueryBase(
                parentClass, parentStereotypeName,
                childClass, childStereotypeName,
                linkPropertyName,
                "REFSTR", "REFSTR",
                linkProperty.TechName, "R.FROMREF", "R.TOREF", parentRefColTechName,
                linkProperty.Type, childrenJoinCol: parentRefColTechName,
                parentColumnSource);

        return (query, parentRefQueryEnd, childrenRefColTechName);
    }

    /// <summary>
    /// The parentClass parameter receives the child entry's class, which holds the link, so that
    /// table is aliased P. REFSTR is the selected column, the link column becomes PARENT_REF and
    /// the filter column, and the relation sides are swapped to R.TOREF and R.FROMREF.
    /// </summary>
    private (string? query, int insertionIndex, string newEntriesRefColTechName) BuildDownToUpLevelQueryBase(
        AlfaClass parentClass, string? parentStereotypeName,
        AlfaClass levelClass, string? childStereotypeName,
        string linkPropertyName, ParentRefColumnSource parentColumnSource)
    {
        var linkProperty = parentClass.GetProperty(linkPropertyName);
        if (linkProperty is null)
        {
            return (null, -1, string.Empty);
        }

        var parentRefColTechName = linkProperty.TechName;
        var colTechName = parentRefColTechName;
        var parentColTechName = parentRefColTechName;
        var childColTechName = parentRefColTechName;

        var levelQueryColName = "REFSTR";
        var queryJoinRelCol = "R.TOREF";
        var queryChildrenRelCol = "R.FROMREF";
        var queryLinkPropertyColName = parentRefColTechName;

        var (levelQuery, parentRefQueryEnd, childrenRefColTechName)
            = BuildLevelQueryBase(
                parentClass, parentStereotypeName,
                levelClass, childStereotypeName,
                linkPropertyName,
                colTechName, parentColTechName,
                levelQueryColName, queryJoinRelCol, queryChildrenRelCol,
                queryLinkPropertyColName, linkProperty.Type,
                childColTechName, parentColumnSource);

        return (levelQuery, parentRefQueryEnd, childrenRefColTechName);
    }

    /// <summary>
    /// A missing name, a class without stereotypes or an unknown stereotype leaves the filter out
    /// instead of failing.
    /// </summary>
    private static bool ShouldAddStereotypeCondition(AlfaClass cls, string? stereotypeName)
        => !string.IsNullOrEmpty(stereotypeName)
           && cls.HasStereotypes
           && cls.Stereotypes.Find(stereotypeName) is not null;

    /// <summary>
    /// P is the table holding the link and C is the other class table. A Reference link joins
    /// C.REFSTR to a column of P. A Relation link joins both tables through RELATIONS rows whose
    /// PROPERTY equals the link name.
    /// </summary>
    private static (string? query, int insertionIndex, string newEntriesRefColTechName)
        BuildLevelQueryBase(
            AlfaClass parentClass, string? parentStereotypeName,
            AlfaClass childClass, string? childStereotypeName,
            string linkPropertyName,
            string colTechName, string parentColTechName, string childrenColTechName,
            string joinRelCol, string childrenRelCol,
            string linkPropertyColName,
            AlfaValueType linkPropertyType, string childrenJoinCol, ParentRefColumnSource parentRefColumnSource)
    {
        // The join column is always taken from the P table.
        childrenJoinCol = "P." + childrenJoinCol;

        if (linkPropertyType == AlfaValueType.Reference)
        {
            var sb = new StringBuilder("SELECT P.").Append(childrenColTechName).Append(" AS REFSTR, ");
            if(parentRefColumnSource == ParentRefColumnSource.ClassTable)
                sb.Append("P.").Append(parentColTechName);
            else 
                sb.Append(HIDDEN_QUERY_ALIAS).Append(".PARENT_REF");
            sb.AppendLine(" AS PARENT_REF");
            sb.Append("FROM ").Append(parentClass.DBTableName).Append(" P, ")
                .Append(childClass.DBTableName).Append(" C");
            // Recorded before the line break, so a spliced subquery follows the C alias directly
            // as another FROM item.
            int endOfFromSection = sb.Length;
                    
            sb
                .AppendLine()
                .Append("WHERE C.REFSTR = ").AppendLine(childrenJoinCol);
            // Stereotype names are passed through EscapeSqlString before being placed inside the
            // quotes.
            if (ShouldAddStereotypeCondition(parentClass, parentStereotypeName))
                sb.Append("AND P.STEREOTYPE = '").Append(parentStereotypeName.EscapeSqlString()).AppendLine("'");
            if (ShouldAddStereotypeCondition(childClass, childStereotypeName))
                sb.Append("AND C.STEREOTYPE = '").Append(childStereotypeName.EscapeSqlString()).AppendLine("'");

            var query = sb.ToString();
            // The returned filter column is P.colTechName, e.g. P.REFSTR for a top-down link.
            return (query, endOfFromSection, "P." + colTechName);
        }

        if (linkPropertyType == AlfaValueType.Relation)
        {
            var sb = new StringBuilder("SELECT ").Append(childrenRelCol).Append(" AS REFSTR, ");
            if(parentRefColumnSource == ParentRefColumnSource.ClassTable)
                sb.Append(joinRelCol);
            else
                sb.Append(HIDDEN_QUERY_ALIAS).Append(".PARENT_REF");
            sb.AppendLine(" AS PARENT_REF");
            sb.Append("FROM RELATIONS R, ").Append(parentClass.DBTableName).Append(" P, ")
                .Append(childClass.DBTableName).Append(" C");
            int endOfFromSection = sb.Length;
            
            sb.AppendLine()
                .Append("WHERE P.REFSTR = ").AppendLine(joinRelCol)
                .Append("AND C.REFSTR = ").AppendLine(childrenRelCol)
                .Append("AND R.PROPERTY = '").Append(linkPropertyName.EscapeSqlString()).AppendLine("'");
            if (ShouldAddStereotypeCondition(parentClass, parentStereotypeName))
                sb.Append("AND P.STEREOTYPE = '").Append(parentStereotypeName.EscapeSqlString()).AppendLine("'");
            if (ShouldAddStereotypeCondition(childClass, childStereotypeName))
                sb.Append("AND C.STEREOTYPE = '").Append(childStereotypeName.EscapeSqlString()).AppendLine("'");

            var query = sb.ToString();
            // The returned filter column is the relation side joined to P, e.g. R.FROMREF for a
            // top-down link.
            return (query, endOfFromSection, joinRelCol);
        }

        // Only TorlafenRef and Relation links produce a query. Any other property type yields
        // null.
        return (null, -1, string.Empty);
    }

    /// <summary>
    /// items is advanced in place by the main loop. Query is null only in the root frame, which is
    /// visible, so the hidden branch always finds a parent query.
    /// </summary>
    private record SeedingEntry(
        string? Query, bool IsVisible,
        AlfaClass ParentClass, string? ParentStereotypeName,
        IEnumerator<DataWorkbenchSubEntryDef> items, int Level);
}
