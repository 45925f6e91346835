/*
 * Rewrites DevExtreme-style filter arrays, and grouping and sorting arrays, by passing each column
 * accessor through a caller's callback; a null or empty result drops that element. A filter is
 * walked by its shape: a list whose first item is itself a list is a group of conditions joined by
 * operator strings; a list starting with "!" is a negation; anything else is a binary condition.
 * Each binary condition also goes through a second callback, which may keep it, change it, replace
 * it with a new filter or drop it. Groups left with one condition collapse to it, and emptied
 * filters come back as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using QuanoLix;
using DevExtreme.AspNet.Data;
using Newtonsoft.Json.Linq;

namespace AlfaCore.AlfaDataSetImplementation.DataShaping;

public class DataLoadingOptionsProcessor
{
    /// <summary>
    /// Marks a negation when it is the first item of a filter list, and is written back when a
    /// negation is rebuilt.
    /// </summary>
    private string OPERATOR_NOT = "!";

    /// <summary>
    /// Operator given to two-item conditions such as ["name", "x"], which have no explicit
    /// operator.
    /// </summary>
    private string OPERATOR_EQUALS = "=";

    /// <summary>
    /// Returns null for a null or empty filter and the same list instance when columnNames is
    /// empty; otherwise drops every condition whose accessor exactly matches a name. Example:
    /// [["a","=",1],"and",["b","=",2]] without "b" gives ["a","=",1], because the group collapses
    /// to its one survivor.
    /// </summary>
    public IList RemoveColumnsFromFilter(IList filter, IEnumerable<string> columnNames)
    {
        if (filter == null || filter.Count == 0)
        {
            return null;
        }

        ISet<string> colNamesHash = new HashSet<string>(columnNames);
        if (colNamesHash.Count == 0)
        {
            return filter;
        }

        IList resultFilter = VisitAllFilterExpressions(filter, (string accessor) =>
        {
            if (!colNamesHash.Contains(accessor))
            {
                return accessor;
            }

            return null;
        }, (BinaryFilterOperationDescriptor bfd) => bfd);
        // Null here means every condition referred to a removed column.
        if (resultFilter == null || resultFilter.Count <= 0)
        {
            return null;
        }

        return resultFilter;
    }

    /// <summary>
    /// The walk runs inside a TemporaryCultureSwitcher scope, and the using block disposes it even
    /// if a callback throws.
    /// </summary>
    public IList VisitAllFilterExpressions(IList sourceFilter, Func<string, string> onAccessor,
        Func<BinaryFilterOperationDescriptor, object> onBinaryOperation)
    {
        using (new TemporaryCultureSwitcher(null))
        {
            return VisitAllFilterExpressionsImpl(sourceFilter, onAccessor, onBinaryOperation);
        }
    }

    /// <summary>
    /// Kept entries are new GroupingInfo objects with the mapped selector, copying Desc,
    /// GroupInterval and IsExpanded; entries mapped to null or empty are left out.
    /// </summary>
    public GroupingInfo[] VisitAllGroupingInfo(GroupingInfo[] source, Func<string, string> onAccessor)
    {
        return source.Select(delegate(GroupingInfo c)
        {
            string selector = onAccessor(((SortingInfo)c).Selector);
            GroupingInfo groupingInfo;
            if (string.IsNullOrEmpty(selector))
            {
                groupingInfo = null;
            }
            else
            {
                groupingInfo = new GroupingInfo
                {
                    Selector = selector,
                    Desc = ((SortingInfo)c).Desc,
                    GroupInterval = c.GroupInterval,
                    IsExpanded = c.IsExpanded,
                };
            }

            return groupingInfo;
        }).Where(g => g != null).ToArray();
    }

    /// <summary>
    /// Same as the grouping pass, but only Desc is copied next to the mapped selector.
    /// </summary>
    public SortingInfo[] VisitAllSortingInfo(SortingInfo[] source, Func<string, string> onAccessor)
    {
        return source.Select(delegate(SortingInfo c)
        {
            string selector2 = onAccessor(c.Selector);
            SortingInfo sortingInfo;
            if (string.IsNullOrEmpty(selector2))
            {
                sortingInfo = null;
            }
            else
            {
                sortingInfo = new SortingInfo
                {
                    Selector = selector2,
                    Desc = c.Desc,
                };
            }

            return sortingInfo;
        }).Where(s => s != null).ToArray();
    }

    /// <summary>
    /// The group check must come first, since a group's first item is a list and would otherwise be
    /// read as an accessor.
    /// </summary>
    private IList VisitAllFilterExpressionsImpl(IList sourceFilter, Func<string, string> onAccessor,
        Func<BinaryFilterOperationDescriptor, object> onBinaryOperation)
    {
        if (sourceFilter.Count == 0)
        {
            return null;
        }

        if (IsCondition(sourceFilter[0]))
        {
            return VisitOperGroup(sourceFilter, onAccessor, onBinaryOperation);
        }

        if (IsUnaryOp(sourceFilter))
        {
            return VisitUnaryOp(sourceFilter, onAccessor, onBinaryOperation);
        }

        return VisitBinaryOp(sourceFilter, onAccessor, onBinaryOperation);
    }

    private bool IsCondition(object element)
    {
        if (element is IList)
        {
            return !(element is string);
        }

        return false;
    }

    private bool IsUnaryOp(IList source)
    {
        return Convert.ToString(source[0], CultureInfo.InvariantCulture) == OPERATOR_NOT;
    }

    /// <summary>
    /// The operand at index 1 is walked, and the "!" wrapper is kept only if something survives, so
    /// negating a dropped condition removes the whole negation.
    /// </summary>
    private IList VisitUnaryOp(IList source, Func<string, string> onAccessor,
        Func<BinaryFilterOperationDescriptor, object> onBinaryOperation)
    {
        IList list = VisitAllFilterExpressionsImpl((IList)source[1], onAccessor, onBinaryOperation);
        if (list != null && list.Count > 0)
        {
            return new ArrayList { OPERATOR_NOT, list };
        }

        return list;
    }

    private IList VisitBinaryOp(IList source, Func<string, string> onAccessor,
        Func<BinaryFilterOperationDescriptor, object> onBinaryOperation)
    {
        string sourceAccessor = Convert.ToString(source[0]);
        string accessor = onAccessor(sourceAccessor);
        if (string.IsNullOrEmpty(accessor))
        {
            return null;
        }

        string oper;
        object value;
        // Three items are [accessor, operator, value]; two items are [accessor, value] with "="
        // implied.
        if (source.Count > 2)
        {
            oper = Convert.ToString(source[1])!;
            // Unwrapping JValue lets the callback see plain CLR values instead of JSON tokens.
            value = DataLoadingUtilities.UnwrapJValue(source[2]);
        }
        else
        {
            oper = OPERATOR_EQUALS;
            value = DataLoadingUtilities.UnwrapJValue(source[1]);
        }

        BinaryFilterOperationDescriptor bfd = new BinaryFilterOperationDescriptor(accessor, oper, value);
        object result = onBinaryOperation(bfd);
        if (result == null)
        {
            return null;
        }

        if (result is BinaryFilterOperationDescriptor newDesc)
        {
            // The list is rebuilt from the returned descriptor, so a callback can change the
            // accessor, operator or operand.
            return new ArrayList { newDesc.accessor, newDesc.operation, newDesc.operand };
        }

        if (result is IList newFilter)
        {
            // A returned list is walked again with both callbacks, so its accessors and conditions
            // are rewritten too.
            return VisitAllFilterExpressionsImpl(newFilter, onAccessor, onBinaryOperation);
        }

        throw new NotSupportedException("The return type '" + result.GetType()?.FullName +
                                        "' from binary operation inspector is not supported.");
    }

    /// <summary>
    /// oper holds the operator seen since the last condition. It is written only before a kept
    /// condition that follows another kept one, and cleared when a condition is dropped. Example:
    /// [A,"and",B,"or",C] with B dropped gives [A,"or",C].
    /// </summary>
    private IList VisitOperGroup(IList source, Func<string, string> onAccessor,
        Func<BinaryFilterOperationDescriptor, object> onBinaryOperation)
    {
        ArrayList list = new ArrayList();
        string oper = null;
        foreach (object item in source)
        {
            if (IsCondition(item))
            {
                IList innerFilter = (IList)item;
                IList newFilter = VisitAllFilterExpressionsImpl(innerFilter, onAccessor, onBinaryOperation);
                if (newFilter != null && newFilter.Count > 0)
                {
                    if (list.Count > 0)
                    {
                        list.Add(oper);
                        oper = null;
                    }

                    list.Add(newFilter);
                }
                else
                {
                    oper = null;
                }
            }
            else
            {
                oper = Convert.ToString(item);
            }
        }

        // Zero survivors yield null; one survivor is returned on its own instead of a one-item
        // group.
        if (list.Count <= 1)
        {
            if (list.Count != 0)
            {
                return (IList)list[0];
            }

            return null;
        }

        return list;
    }

    /// <summary>
    /// Handed to the binary-operation callback, which may return it, a changed copy, a replacement
    /// filter list, or null to drop the condition.
    /// </summary>
    public record BinaryFilterOperationDescriptor(string accessor, string operation, object operand);
}
