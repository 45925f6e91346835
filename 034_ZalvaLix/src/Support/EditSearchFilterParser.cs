/*
 * Turns a filter list into an EditSearchOperationModel. An empty or missing filter becomes a bare
 * "find". A single nested list becomes "find" with its last value. A flat string condition, or
 * nested conditions at every other index, becomes "get" with their last values. Input it cannot
 * read yields the shared "none" result.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MibeNor.Model.Request;
using Newtonsoft.Json.Linq;

namespace ZalvaLix.Support;

public class EditSearchFilterParser
{
    /// <summary>
    /// A single shared instance is returned for every unusable filter, so callers that change its
    /// fields change it for all later calls.
    /// </summary>
    private static readonly EditSearchOperationModel Empty = new EditSearchOperationModel
    {
        Operation = "none",
    };
    
    public EditSearchFilterParser() { }

    public EditSearchOperationModel Parse(IList filter)
    {
        if (filter == null || filter.Count == 0)
        {
            return new EditSearchOperationModel() { Operation = "find" };
        }

        object first = filter[0];
        if (first == null) { return Empty; }

        int count = filter.Count;
        // A one-element filter such as [["a","b","x"]] yields find "x"; the element is first tried
        // as a JArray, then as a List<object>, and a blank result at both steps gives Empty.
        if (count == 1)
        {
            string result = string.Empty;
            if (first is JArray jarr)
            {
                result = (string)jarr[^1];
            }
            if (string.IsNullOrWhiteSpace(result))
            {
                if (first is List<object> llist)
                {
                    result = (string)llist[^1];
                }
            }
            if (string.IsNullOrWhiteSpace(result))
            {
                return Empty;
            }
            return new EditSearchOperationModel() { Operation = "find", FindOperand = result };
        }
        // A flat condition such as ["id","=","42"] yields get ["42"]; more than three items gives
        // Empty.
        if (first is string)
        {
            if (count > 3)
            {
                return Empty;
            }
            var rfr = GetRefString(filter);
            if (string.IsNullOrEmpty(rfr))
            {
                return Empty; ;
            }
            return new EditSearchOperationModel() { Operation = "get", GetOperand = new string[] { rfr } };
        }
        else
        {
            List<string> result = new();
            // Nested conditions sit at even indexes with connectors between them, so
            // [[..,"1"],"or",[..,"2"]] yields get ["1","2"], and conditions that yield no value
            // are skipped.
            for (int i = 0; i < count; i += 2)
            {
                string? def = GetRefString((IList?)filter[i]);
                if (!string.IsNullOrEmpty(def))
                {
                    result.Add(def);
                }
            }
            if (!result.Any())
            {
                return Empty;
            }
            return new EditSearchOperationModel() { Operation = "get", GetOperand = result };
        }
    }

    private string? GetRefString(IList? filterElement)
    {
        if (filterElement == null)
        {
            return null;
        }
        if (filterElement.Count < 2 || filterElement.Count > 3)
        {
            return null;
        }
        // Only conditions of two or three items count, and their last item is the value; a JValue
        // is unwrapped first so the string cast works on JSON input.
        return (string?)GetFilterValueSafe(filterElement[^1]);
    }
    private object? GetFilterValueSafe(object? src)
    {
        JValue? jv = src as JValue;
        if (jv != null) { return jv.Value; }
        return src;
    }
}
