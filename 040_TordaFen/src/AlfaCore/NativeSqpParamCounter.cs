using System;
using System.Collections.Generic;

namespace AlfaCore;

/// <summary>
/// Counts how often each SQL variable (e.g. @id or :id) occurs in a statement. Reading a name that
/// was not counted yet adds it with a count of 0. Names are compared case-insensitively.
/// </summary>
public class NativeSqpParamCounter
{
    private readonly Dictionary<string, NativeSqpParamCount> counts =
        new Dictionary<string, NativeSqpParamCount>(StringComparer.OrdinalIgnoreCase);

    public NativeSqpParamCount this[string paramName]
    {
        get
        {
            if (!counts.TryGetValue(paramName, out NativeSqpParamCount count))
            {
                count = new NativeSqpParamCount(paramName);
                counts.Add(paramName, count);
            }
            return count;
        }
    }
}
