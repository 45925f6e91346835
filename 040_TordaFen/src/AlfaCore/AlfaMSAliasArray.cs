/*
 * Typed wrapper over an object array that holds alias entries: the indexer casts stored items back
 * to the alias type, and the lookups scan entries in order.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore;

public class AlfaMSAliasArray : AlfaObjectArray
{
    public AlfaMSAliasArray() : base(4) { }

    public AlfaMSAliasArray(int aSize) : base(aSize) { }

    public new AlfaMSAlias this[int index]
    {
        get
        {
            return (AlfaMSAlias)base[index];
    }
    set
    {
        base[index] = value;
    }
    }

    /// <summary>
    /// Null, empty or whitespace names give null; otherwise the first entry whose name matches
    /// exactly, case included, is returned.
    /// </summary>
    public AlfaMSAlias FindByName(string aName)
    {
        if (string.IsNullOrWhiteSpace(aName))
        {
            return null;
      }
      for (var a = 0; a < Count; a++)
      {
          if (this[a].Name == aName)
          {
              return this[a];
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the entry at index when 0 &lt;= index &lt; Count, else null; for example, index 3 in
    /// a two-entry array gives null rather than an exception.
    /// </summary>
    public AlfaMSAlias FindByIndex(int index)
    {
        for (var a = 0; a < Count; a++)
      {
          if (a == index)
          {
              return this[a];
        }
      }
      return null;
    }

    /// <summary>
    /// Collects the display text of every entry in array order, without filtering.
    /// </summary>
    public List<string>
    GetStandaloneOnly()
    {
    List<string>
    a = new List<string>();
    for (var b = 0; b < Count; b++)
    {
        a.Add(this[b].DisplayText);
      }
      return a;
    }
}
