/*
 * Holds named SQL parameters that carry a table and field binding, a string value and a class and
 * property name, with an array type that finds, sets, copies and serializes them. Each parameter
 * writes its six strings to an AlfaBuffer in a fixed order, which GetFromBuffer reads back in the
 * same order, and the array puts its count in front of them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Collections;

using QuanoLix;

namespace AlfaCore
{
  public class NativeSqlParam
  {
    public string Name { get; set; } = "";
    public string Table { get; set; } = "";
    public string Field { get; set; } = "";
    public string Value { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string PropertyName { get; set; } = "";

    /// <summary>
    /// Fields default to empty strings, so a parameter built by AddParam keeps empty Table, Field,
    /// ClassName and PropertyName.
    /// </summary>
    internal NativeSqlParam()
    {
    }

    public NativeSqlParam(string aName, string aTable, string aField)
    {
      Name = aName;
      Table = aTable;
      Field = aField;
    }

    /// <summary>
    /// ClassName and PropertyName are copied along with the other fields.
    /// </summary>
    public NativeSqlParam(NativeSqlParam aParam)
    {
      Name = aParam.Name;
      Table = aParam.Table;
      Field = aParam.Field;
      Value = aParam.Value;
      ClassName = aParam.ClassName;
      PropertyName = aParam.PropertyName;
    }

    public bool IsSystemParameter
    {
      get
      {
        // Each name is accepted with an @ or : prefix and matched exactly and case-sensitively,
        // e.g. "@TODAY" and ":TODAY" qualify but "@today" does not; the BASES names also count
        // here.
        if ((Name.Equals("@BASE") || Name.Equals(":BASE")) || (Name.Equals("@CURRENT_USER") || Name.Equals(":CURRENT_USER")) ||
          (Name.Equals("@CURRENT_PROFILE") || Name.Equals(":CURRENT_PROFILE")) || (Name.Equals("@TODAY") || Name.Equals(":TODAY")) ||
          (Name.Equals("@CURRENT_MANDATE") || Name.Equals(":CURRENT_MANDATE")) || (Name.Equals("@MASTEROBJECT") || Name.Equals(":MASTEROBJECT")) ||
          (Name.Equals("@CURRENT_CULTURE") || Name.Equals(":CURRENT_CULTURE")) || (Name.Equals(":BASES") ||
           Name.Equals("@BASES")))
          return true;

        return false;
      }
    }

    public bool IsBasesParameter
    {
      get
      {
        if ((Name.Equals(":BASES") || Name.Equals("@BASES")))
          return true;

        return false;
      }
    }

    public bool IsMandateMask
    {
      get
      {
        // Matches by prefix, so ":MANDATEMASK_" followed by any suffix qualifies.
        if ((Name.StartsWith("@MANDATEMASK_") || Name.StartsWith(":MANDATEMASK_")))
          return true;

        return false;
      }
    }

    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      aBuffer.Put(Name);
      aBuffer.Put(Table);
      aBuffer.Put(Field);
      aBuffer.Put(Value);
      aBuffer.Put(ClassName);
      aBuffer.Put(PropertyName);
    }

    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      Name = aBuffer.GetString();
      Table = aBuffer.GetString();
      Field = aBuffer.GetString();
      Value = aBuffer.GetString();
      ClassName = aBuffer.GetString();
      PropertyName = aBuffer.GetString();
    }
  }

  public class NativeSqlParamArray : AlfaObjectArray, IEnumerable<NativeSqlParam>
  {
    public NativeSqlParamArray()
      : base(4)
    {
    }

    public NativeSqlParamArray(int aSize)
      : base(aSize)
    {
    }

    /// <summary>
    /// Replaces the contents with copies made by the copy constructor, so later edits to a
    /// parameter in one array do not show up in the other.
    /// </summary>
    public void Set(NativeSqlParamArray anArray)
    {
      Clear();
      for (int i = 0; i < anArray.Count; i++)
      {
        NativeSqlParam sqlParam = new NativeSqlParam(anArray[i]);
        Add(sqlParam);
      }
    }

    new public NativeSqlParam this[int index]
    {
      get { return (NativeSqlParam)base[index]; }
      set { base[index] = value; }
    }

    /// <summary>
    /// The first exact, case-sensitive match wins, so a duplicate name added later is never found;
    /// returns null when the name is absent.
    /// </summary>
    public NativeSqlParam FindByName(string aName)
    {
      for (int i = 0; i < Count; i++)
      {
        if (this[i].Name == aName)
          return this[i];
      }
      return null;
    }

    public void SetValue(string aName, string aValue)
    {
      NativeSqlParam aParam = FindByName(aName);

      if (aParam == null)
        throw new AlfaCoreException(string.Format(Tr.Translate("Parameter {0} has not been found in NativeSqlParamArray."), aName));

      aParam.Value = aValue;
    }

    /// <summary>
    /// Adds without checking for an existing name, so a duplicate stays hidden behind the earlier
    /// one for FindByName and SetValue.
    /// </summary>
    public void AddParam(string aName, string aValue)
    {
      NativeSqlParam aParam = new NativeSqlParam() { Name = aName, Value = aValue };
      Add(aParam);
    }

    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      aBuffer.Put(Count);
      for (int i = 0; i < Count; i++)
      {
        this[i].PutIntoBuffer(aBuffer);
      }
    }

    /// <summary>
    /// Clears first, then reads the count written by PutIntoBuffer and sets the capacity to it
    /// before reading that many parameters.
    /// </summary>
    public virtual void GetFromBuffer(AlfaBuffer aBuffer)
    {
      Clear();

      int cnt = aBuffer.GetInt();
      Capacity = cnt;

      for (int i = 0; i < cnt; i++)
      {
        NativeSqlParam sqlParam = new NativeSqlParam();
        sqlParam.GetFromBuffer(aBuffer);
        Add(sqlParam);
      }
    }

    IEnumerator<NativeSqlParam> IEnumerable<NativeSqlParam>.GetEnumerator()
    {
      foreach (NativeSqlParam param in this)
      {
        yield return (NativeSqlParam) param;
      }
    }
  }
}
