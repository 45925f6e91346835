/*
 * Records a link between a class property and a table field, plus whether the property is a
 * reference array, with value equality over all five values.
 */
using System;

namespace AlfaCore
{
  public class ClassRelationInfo
  {
    private bool bRefArray = false;

    private string className = "";
    private string tableName = "";
    private string propName = "";
    private string fieldName = "";

    public ClassRelationInfo() { }
    /// <summary>
    /// Copies all five values, including the reference array flag.
    /// </summary>
    public ClassRelationInfo(ClassRelationInfo anInfo)
    {
      className = anInfo.ClassName;
      tableName = anInfo.TableName;
      propName = anInfo.PropName;
      fieldName = anInfo.FieldName;
      bRefArray = anInfo.IsRefArray;
    }

    /// <summary>
    /// Leaves IsRefArray false.
    /// </summary>
    public ClassRelationInfo(string aClassName, string aTableName, string aPropName, string aFieldName)
    {
      className = aClassName;
      tableName = aTableName;
      propName = aPropName;
      fieldName = aFieldName;
    }

    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }
    public string TableName
    {
      get { return tableName; }
      set { tableName = value; }
    }
    public string PropName
    {
      get { return propName; }
      set { propName = value; }
    }
    public string FieldName
    {
      get { return fieldName; }
      set { fieldName = value; }
    }
    public bool IsRefArray
    {
      get { return bRefArray; }
      set { bRefArray = value; }
    }


    /// <summary>
    /// Formats as "Class.Prop Table.Field", for example "Order.Customer ORD.CUST_ID IsRefArray"
    /// when the flag is set.
    /// </summary>
    public string ToString()
    {
      string strRes = className + "." + propName + " " + tableName + "." + fieldName;
      if (bRefArray)
        strRes += " IsRefArray";
      return strRes;
    }
    /// <summary>
    /// Two infos are equal when all four names match under culture-sensitive CompareTo and the
    /// flags agree. The names of obj must be non-null, since CompareTo is called on them. Any other
    /// type falls through to base.Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == this)
        return true;

      if (obj is ClassRelationInfo)
      {
        ClassRelationInfo info = (ClassRelationInfo)obj;
        if (
             info.className.CompareTo(className) == 0 &&
             info.propName.CompareTo(propName) == 0 &&
             info.tableName.CompareTo(tableName) == 0 &&
             info.fieldName.CompareTo(fieldName) == 0 &&
             info.bRefArray == bRefArray
           )
          return true;
        else
          return false;
      }
      return base.Equals(obj);
    }
    public override int GetHashCode()
    {
      // unchecked lets the multiply-and-add wrap around instead of throwing. With all four names
      // null and the flag set, each step gives 0 and the final step gives 0*31+1 = 1.
      unchecked
      {
        int hash = NameHash(className);
        hash = hash * 31 + NameHash(propName);
        hash = hash * 31 + NameHash(tableName);
        hash = hash * 31 + NameHash(fieldName);
        return hash * 31 + (bRefArray ? 1 : 0);
      }
    }
    private static int NameHash(string aName)
    {
      // Hashes with the current culture comparer, in step with the culture-sensitive CompareTo in
      // Equals, and maps a null name to 0.
      return aName == null ? 0 : StringComparer.CurrentCulture.GetHashCode(aName);
    }
  }
}
