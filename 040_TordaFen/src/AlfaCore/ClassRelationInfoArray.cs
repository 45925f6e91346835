/*
 * Holds ClassRelationInfo entries on an ArrayList-based base class. It adds duplicate-free
 * insertion, deep copying, order-sensitive comparison and a one-line-per-entry text form.
 */
using QuanoLix;

namespace AlfaCore
{
  /// <summary>
  /// A typed view over TorlafenObjectArray. The indexer casts each element to ClassRelationInfo
  /// when reading it.
  /// </summary>
  public class ClassRelationInfoArray : AlfaObjectArray
  {
    public ClassRelationInfoArray() : base(2)
    { }
    public ClassRelationInfoArray(int aSize) : base(aSize)
    { }

    public ClassRelationInfo this[int index]
    {
      // Throws InvalidCastException if anything other than a ClassRelationInfo was stored through
      // the base class.
      get { return (ClassRelationInfo)((System.Collections.ArrayList)this)[index]; }
      set { ((System.Collections.ArrayList)this)[index] = value; }
    }

    /// <summary>
    /// Skips the info when an entry with the same ClassName and PropName exists, compared
    /// ordinally. Table name, field name and flag are ignored.
    /// </summary>
    public void Adjoin(ClassRelationInfo anInfo)
    {
      for (int i = 0; i < Count; i++)
      {
        if (string.Equals(this[i].ClassName, anInfo.ClassName) && string.Equals(this[i].PropName, anInfo.PropName))
          return;
      }
      Add(anInfo);
    }

    public string ToString()
    {
      System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
      for (int i = 0; i < Count; i++)
      {
        strBuilder.AppendLine(this[i].ToString());
      }
      return strBuilder.ToString();
    }
    /// <summary>
    /// Copies each entry with the copy constructor, so changing the copy does not reach this
    /// array's entries.
    /// </summary>
    public ClassRelationInfoArray CreateDeepCopy()
    {
      ClassRelationInfoArray resArray = new ClassRelationInfoArray();
      for (int i = 0; i < Count; i++)
      {
        ClassRelationInfo info = new ClassRelationInfo(this[i]);
        resArray.Add(info);
      }
      return resArray;
    }
    /// <summary>
    /// Order matters: the same entries in a different order make the arrays differ.
    /// </summary>
    public bool Compare(ClassRelationInfoArray anArray)
    {
      if (anArray.Count != Count)
        return false;

      for (int i = 0; i < Count; i++)
      {
        if (!this[i].Equals(anArray[i]))
          return false;
      }
      return true;
    }
  }
}
