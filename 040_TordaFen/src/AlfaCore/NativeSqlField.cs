/*
 * Describes a named, optionally aliased SQL field that has an integer tag and a link to its table,
 * with an array type that finds fields by tag.
 */
using QuanoLix;

namespace AlfaCore
{
  public class NativeSqlField
  {
    public int Tag { get; set; } = -1;

    public NativeSqlField(int aTag, string aName, string anAlias)
    {
      Tag = aTag;
      Name = aName;
      Alias = anAlias;
    }

    public string Name { get; set; }
    public string Alias { get; set; }
    public NativeSqlTable Table { get; set; }

    /// <summary>
    /// Joins name and alias with a bar, e.g. Name "ID" and Alias "p" give "ID|p"; an empty alias
    /// gives just "ID".
    /// </summary>
    public string ToString()
    {
      string s = Name;
      if (Alias != "")
        s = s + "|" + Alias;
      return s;
    }
  }

  public class NativeSqlFieldArray : AlfaObjectArray
  {
    public NativeSqlFieldArray()
      : base(4)
    {
    }

    public NativeSqlFieldArray(int aSize)
      : base(aSize)
    {
    }

    new public NativeSqlField this[int index]
    {
      get { return (NativeSqlField)base[index]; }
      set { base[index] = value; }
    }

    public NativeSqlField FindByTag(int aTag)
    {
      for (int i = 0; i < Count; i++)
      {
        if (this[i].Tag == aTag)
          return this[i];
      }
      return null;
    }
  }
}
