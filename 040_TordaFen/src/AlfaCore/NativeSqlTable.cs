/*
 * Describes a named, optionally aliased SQL table that owns its fields, plus an array type that
 * finds tables by tag.
 */
using QuanoLix;

namespace AlfaCore
{
  public class NativeSqlTable
  {
    public int Tag { get; set; } = -1;
    public NativeSqlFieldArray Fields { get; } = new NativeSqlFieldArray();

    public NativeSqlTable(int aTag, string aName, string anAlias)
    {
      Tag = aTag;
      Name = aName;
      Alias = anAlias;
    }

    public string Name { get; set; }
    public string Alias { get; set; }

    /// <summary>
    /// Sets the field's back-reference before adding it, so every field added here points at this
    /// table.
    /// </summary>
    public void AddField(NativeSqlField aField)
    {
      aField.Table = this;
      Fields.Add(aField);
    }

    public string ToString()
    {
      string s = Name;
      if (Alias != "")
        s = s + "|" + Alias;
      return s;
    }
  }

  public class NativeSqlTableArray : AlfaObjectArray
  {
    public NativeSqlTableArray()
      : base(4)
    {
    }

    public NativeSqlTableArray(int aSize)
      : base(aSize)
    {
    }

    new public NativeSqlTable this[int index]
    {
      get { return (NativeSqlTable)base[index]; }
      set { base[index] = value; }
    }

    /// <summary>
    /// Linear search returning the first table with the tag, or null when none matches; a later
    /// entry with the same tag is never found.
    /// </summary>
    public NativeSqlTable FindByTag(int aTag)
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
