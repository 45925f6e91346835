using QuanoLix;
using System;

namespace AlfaCore;

/// <summary>
/// The universal array methods, so a reference list can be handled as any other IAlfaArray.
/// </summary>
public partial class AlfaRefArray : IAlfaArray
{
    #region IAlfaArray

    public object ItemAt(int index)
    {
        return this[index];
    }

    public int GetCount()
    {
        return this.Count;
    }

    /// <summary>
    /// A reference is added as it is, any other item as the reference its text denotes.
    /// </summary>
    public void AddItem(object obj)
    {
        Add(ToReference(obj));
    }

    public void AdjoinItem(object obj)
    {
        Adjoin(ToReference(obj));
    }

    /// <summary>
    /// Removes every reference equal to the given one.
    /// </summary>
    public void RemoveItem(object obj)
    {
        AlfaReference aRef = ToReference(obj);
        for (int i = Count - 1; i >= 0; i--)
        {
            if (aRef.Equals(this[i]))
            {
                RemoveAt(i);
            }
        }
    }

    public IAlfaArray Copy()
    {
        return new AlfaRefArray(this);
    }

    public void Set(IAlfaArray anArray)
    {
        Clear();
        if (anArray == null) return;
        for (int i = 0; i < anArray.GetCount(); i++)
        {
            AddItem(anArray.ItemAt(i));
        }
    }

    public void Set(string aStr, char[] dels)
    {
        Clear();
        if (string.IsNullOrEmpty(aStr)) return;
        string[] refs = aStr.Split(dels);
        for (int i = 0; i < refs.Length; i++)
        {
            base.Add(new AlfaReference(refs[i]));
        }
    }

    /// <summary>
    /// Reads the form ToText writes: one reference a line; blank lines are skipped.
    /// </summary>
    public void SetFromText(string text)
    {
        Clear();
        if (string.IsNullOrEmpty(text)) return;
        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length > 0)
            {
                base.Add(new AlfaReference(line));
            }
        }
    }

    #endregion

    /// <summary>
    /// The references in their order, as a typed array (ArrayList.ToArray gives object[]).
    /// </summary>
    public new AlfaReference[] ToArray()
    {
        return (AlfaReference[])ToArray(typeof(AlfaReference));
    }

    /// <summary>
    /// Removes the references of class aClassId (RemoveIfClass(aClassId, true)).
    /// </summary>
    public void RemoveIfClass(int aClassId)
    {
        RemoveIfClass(aClassId, true);
    }

    private static AlfaReference ToReference(object obj)
    {
        if (obj is AlfaReference aRef)
        {
            return aRef;
        }
        return new AlfaReference(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture));
    }
}
