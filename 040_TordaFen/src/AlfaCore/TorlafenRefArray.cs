/*
 * Keeps an ordered, typed list of AlfaReference items on top of AlfaObjectArray, with ways to fill
 * it, combine it as a set, filter it by class id, render it as text and serialize it. Every Set
 * overload clears the list first. Add turns image and instance-ref inputs into new plain
 * AlfaReference objects before storing them. The set operations test membership with IndexOf, so
 * what counts as a duplicate rests on AlfaReference equality. PutIntoBuffer/GetFromBuffer and
 * PutIntoStream/GetFromStream write and read the same layout: an int count, then each element in
 * order.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlfaCore;

[Serializable]
public partial class AlfaRefArray: AlfaObjectArray, IEnumerable<AlfaReference>
{
    #region Constructors

    public AlfaRefArray() : base() { }
    public AlfaRefArray(int aSize) : base(aSize) { }
    public AlfaRefArray(AlfaReference aRef)
    {
        this.Add(aRef);
    }
    /// <summary>
    /// Splits on the given separator and builds one reference per piece; an empty string leaves the
    /// list empty.
    /// </summary>
    public AlfaRefArray(string aStr, char aSeparator)
    {
        Clear();
        if (aStr == "") return;
        string[] ss = aStr.Split(aSeparator);
        Capacity = Math.Min(1, ss.Length);
        for (int i = 0; i < ss.Length; i++)
        {
            base.Add(new AlfaReference(ss[i]));
        }
    }
    public AlfaRefArray(AlfaStrArray anArray) : base(anArray.Count)
    {
        for (int i = 0; i < anArray.Count; i++)
        {
            base.Add(new AlfaReference(anArray[i]));
        }
    }
    /// <summary>
    /// Adds the very same element objects, so both arrays share them; AlfaReference is a class, and
    /// no copy is made.
    /// </summary>
    public AlfaRefArray(AlfaRefArray anArray) : base(anArray.Count)
    {
        for (int i = 0; i < anArray.Count; i++)
        {
            base.Add(anArray[i]);
        }
    }
    /// <summary>
    /// Unlike the AlfaRefArray overload, this builds a new AlfaReference from each item.
    /// </summary>
    public AlfaRefArray(AlfaInstRefArray anArray) : base(anArray.Count)
    {
        for (int i = 0; i < anArray.Count; i++)
        {
            base.Add(new AlfaReference((AlfaReference)anArray[i]));
        }
    }
    /// <summary>
    /// Goes through Set(string), so the text is split on spaces, the same form ToString produces.
    /// </summary>
    public AlfaRefArray(string aStr)
    {
        Set(aStr);
    }
    public AlfaRefArray(AlfaReference[] anArray)
    {
        Set(anArray);
    }
    public AlfaRefArray(IEnumerable<AlfaReference> refs)
    {
        Set(refs);
    }
    #endregion Constructors

    #region Static methods

    public static bool IsNullOrEmpty(AlfaRefArray anArray)
    {
        if (anArray == null || anArray.Count == 0) return true;
        return false;
    }

    #endregion Static methods

    #region Indexers

    public AlfaReference this[int index]
    {
        get
        {
            // The cast throws if an element stored through the base class is not an AlfaReference.
            return (AlfaReference)base[index];
        }
        set
        {
            base[index] = value;
        }
    }

    #endregion Indexers

    #region Setters

    /// <summary>
    /// Clears first, so an object of any other type, or null, leaves the list empty.
    /// </summary>
    public void Set(Object anObj)
    {
        this.Clear();
        if (anObj is string)
        {
            Set((string)anObj);
            return;
        }
        if (anObj is AlfaRefArray)
        {
            Set((AlfaRefArray)anObj);
            return;
        }
        if (anObj is AlfaInstRefArray)
        {
            Set((AlfaInstRefArray)anObj);
            return;
        }
        if (anObj is AlfaInstArray)
        {
            Set((AlfaInstArray)anObj);
            return;
        }
    }
    
    public void Set(AlfaRefArray anArray)
    {
        Clear();
        Capacity = anArray.Count;
        for (int i = 0; i < anArray.Count; i++)
        {
            base.Add(anArray[i]);
        }
    }
    
    public void Set(AlfaInstRefArray anArray)
    {
        Clear();
        Capacity = anArray.Count;
        for (int i = 0; i < anArray.Count; i++)
        {
            base.Add(new AlfaReference((AlfaReference)anArray[i]));
        }
    }

    public void Set(IEnumerable<AlfaReference> refs)
    {
        Clear();
        foreach (AlfaReference _ref in refs)
        {
            base.Add(_ref);
        }
    }
    
    /// <summary>
    /// Stores each instance's Reference property, not the instance itself.
    /// </summary>
    public void Set(AlfaInstArray anArray)
    {
        Clear();
        Capacity = anArray.Count;
        for (int i = 0; i < anArray.Count; i++)
        {
            base.Add(anArray[i].Reference);
        }
    }

    /// <summary>
    /// Space-separated input, for example "a b", gives two references built from "a" and "b"; an
    /// empty string gives an empty list.
    /// </summary>
    public void Set(string aStr)
    {
        Clear();
        if (aStr == "") return;
        char[] dels = { ' ' };
        string[] refs = aStr.Split(dels);
        Capacity = Math.Min(1, refs.Length);
        for (int i = 0; i < refs.Length; i++)
        {
            base.Add(new AlfaReference(refs[i]));
        }
    }

    public void Set(string aStr, char s)
    {
        Clear();
        if (aStr == "") return;
        char[] dels = { s };
        string[] refs = aStr.Split(dels);
        Capacity = Math.Min(1, refs.Length);
        for (int i = 0; i < refs.Length; i++)
        {
            base.Add(new AlfaReference(refs[i]));
        }
    }

    public void Set(AlfaReference[] anArray)
    {
        Clear();
        Capacity = Math.Min(0, anArray.Length);
        for (int i = 0; i < anArray.Length; i++)
        {
            Add(anArray[i]);
        }
    }

    #endregion Setters

    #region Additional operations

    /// <summary>
    /// The AlfaRefImage test must come before the AlfaReference test: an image is also an
    /// AlfaReference, and without this order it would be stored as is, image text included. Returns
    /// the new index, or -1 for null or any other type.
    /// </summary>
    public new int Add(object aRef)
    {
        if (aRef is AlfaInstRef)
        {
            return base.Add(new AlfaReference((AlfaReference)((AlfaInstRef)aRef)));
        }
        if (aRef is AlfaRefImage)
        {
            return base.Add(new AlfaReference((AlfaReference)((AlfaRefImage)aRef)));
        }
        if (aRef is AlfaReference)
        {
            return base.Add(aRef);
        }
        return -1;
    }

    /// <summary>
    /// A static AlfaReference argument binds to Add(object), so each element passes the type checks
    /// above. Returns the index of the last element added, or 0 when anArray is empty.
    /// </summary>
    public int Add(AlfaRefArray anArray)
    {
        int result = 0;
        for (int i = 0; i < anArray.Count; i++)
        {
            result = Add(anArray[i]);
        }
        return result;
    }

    /// <summary>
    /// Adds only when IndexOf finds no equal element, and tells whether it added.
    /// </summary>
    public bool Adjoin(AlfaReference aRef)
    {
        if (IndexOf(aRef) == -1)
        {
            Add(aRef);
            return true;
        }
        return false;
    }

    public void Adjoin(AlfaRefArray anArray)
    {
        for (int i = 0; i < anArray.Count; i++)
        {
            Adjoin(anArray[i]);
        }
    }

    public void RemoveEmpty()
    {
        // Walks backwards so that RemoveAt does not shift elements that are still to be checked.
        for (int i = Count - 1; i >= 0; i--)
        {
            if (this[i].IsEmpty)
            {
                RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// With bIfEqual true, removes references of the given class; with false, keeps only them.
    /// </summary>
    public void RemoveIfClass(int aClassId, bool bIfEqual)
    {
        for (int i = Count - 1; i >= 0; i--)
        {
            if (bIfEqual)
            {
                if (this[i].ClassId == aClassId)
                {
                    RemoveAt(i);
                }
            }
            else
            {
                if (this[i].ClassId != aClassId)
                {
                    RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Same filter as RemoveIfClass, but returns a new array and leaves this one unchanged.
    /// </summary>
    public AlfaRefArray GetArrayIfClass(int aClassId, bool bIfEqual)
    {
        AlfaRefArray result = new();
        for (int i = 0; i < Count; i++)
        {
            if (bIfEqual)
            {
                if (this[i].ClassId == aClassId)
                {
                    result.Add(this[i]);
                }
            }
            else
            {
                if (this[i].ClassId != aClassId)
                {
                    result.Add(this[i]);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Deduplicates both inputs, keeping first occurrences in order. Example: [A,B,A] with [B,C]
    /// gives [A,B,C].
    /// </summary>
    public AlfaRefArray Union(AlfaRefArray array)
    {
        AlfaRefArray result = new();
        for (int i = 0; i < Count; i++)
        {
            if (result.IndexOf(this[i]) == -1) result.Add(this[i]);
        }
        for (int i = 0; i < array.Count; i++)
        {
            if (result.IndexOf(array[i]) == -1) result.Add(array[i]);
        }
        return result;
    }
    

    public bool HasIntersection(AlfaRefArray array)
    {
        for (int i = 0; i < Count; i++)
        {
            if (array.IndexOf(this[i]) != -1) return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps this array's order and drops repeats. Example: [A,B,A] with [A,C] gives [A].
    /// </summary>
    public AlfaRefArray Intersection(AlfaRefArray array)
    {
        AlfaRefArray result = new();
        for (int i = 0; i < Count; i++)
        {
            if (array.IndexOf(this[i]) != -1 && result.IndexOf(this[i]) == -1) result.Add(this[i]);
        }
        return result;
    }

    /// <summary>
    /// Items of this array not found in the argument, without repeats. Example: [A,B,B] minus [A]
    /// gives [B].
    /// </summary>
    public AlfaRefArray Difference(AlfaRefArray array)
    {
        AlfaRefArray result = new();
        for (int i = 0; i < Count; i++)
        {
            if (array.IndexOf(this[i]) == -1 && result.IndexOf(this[i]) == -1) result.Add(this[i]);
        }
        return result;
    }

    /// <summary>
    /// Checks containment both ways: strings against this list, then each reference's ToString
    /// against the strings. Counts and repeats are not compared, so [A,A] matches [A].
    /// </summary>
    public bool HasSameItems(AlfaStrArray tmp)
    {
        for (int i = 0; i < tmp.Count; i++)
        {
            if (!Contains(tmp[i])) return false;
        }
        for (int i = 0; i < Count; i++)
        {
            if (!tmp.Contains(this[i].ToString())) return false;
        }
        return true;
    }

    /// <summary>
    /// Keeps the first occurrence of each element, then replaces the contents with Set. Returns
    /// true if anything was dropped.
    /// </summary>
    public bool RemoveDuplications()
    {
        bool result = false;
        AlfaRefArray tmp = new(Count);
        for (int i = 0; i < Count; i++)
        {
            if (tmp.IndexOf(this[i]) == -1)
            {
                tmp.Add(this[i]);
            }
            else
            {
                result = true;
            }
        }
        Set(tmp);
        return result;
    }

    /// <summary>
    /// Takes the class id of the first element and moves every element with that id into pool,
    /// cleared first, removing them from references. Calling it repeatedly drains references one
    /// class at a time. With an empty list it returns 0 and leaves pool untouched. Example: class
    /// ids [5,7,5] returns 5, pool receives the items at index 2 and then 0, and references keeps
    /// the class-7 item.
    /// </summary>
    public static int SortReferencesByClass(AlfaRefArray references, AlfaRefArray pool)
    {
        int cntr = references.Count;
        int result = 0;
        if (cntr == 0) return result;
        result = references[0].ClassId;
        pool.Clear();
        for (int i = cntr - 1; i >= 0; i--)
        {
            if (result == references[i].ClassId)
            {
                pool.Add(references[i]);
                references.RemoveAt(i);
            }
        }
        return result;
    }

    /// <summary>
    /// Space-separated, which Set(string) and the string constructor split back; an empty list
    /// gives "".
    /// </summary>
    public override string ToString()
    {
        string result = "";
        for (int i = 0; i < Count; i++)
        {
            if (i > 0)
            {
                result += " " + this[i];
            }
            else
            {
                result += this[i];
            }
        }
        return result;
    }

    public string ToCommaString()
    {
        return string.Join(",", this.Select(el => el.ToString()));
    }
    
    /// <summary>
    /// Quotes the whole comma list as one literal. Example: A,B becomes 'A,B', not 'A','B'.
    /// </summary>
    public string ToSqlString()
    {
        return "'" + ToCommaString() + "'";
    }
    
    /// <summary>
    /// Unlike ToSqlString, quotes each element separately, through the element's own ToSqlString.
    /// </summary>
    public string ToSqlInClauseString()
    {
        return string.Join(",", this.Select(el => el.ToSqlString()));
    }

    public string ToText()
    {
        return String.Join("\r\n", this.Select(el => el.ToString()));
    }

    public AlfaReference[] ToBaseArray()
    {
        AlfaReference[] result = new AlfaReference[Count];
        for (int i = 0; i < Count; i++)
        {
            result[i] = this[i];
        }
        return result;
    }

    /// <summary>
    /// Example: A and B give ('A', 'B'). An empty list gives (NULL), a non-empty but never-matching
    /// value list.
    /// </summary>
    public string ToString_AQL()
    {
        if (Count > 0)
        {
            return "('" + String.Join("', '", this) + "')";
        }
        return "(NULL)";
    }

    /// <summary>
    /// Example: A and B give ('A','B'). An empty list gives "()".
    /// </summary>
    public string ToString_NativeSql()
    {
        string result = "(";
        for (int i = 0; i < Count; i++)
        {
            if (i > 0) result += ",";
            result += "'" + this[i] + "'";
        }
        result += ")";
        return result;
    }

    #endregion

    #region ITorlafenBase methods

    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
        // The count goes first; GetFromBuffer reads it back to know how many elements follow.
        aBuffer.Put(Count);
        for (int i = 0; i < Count; i++)
        {
            this[i].PutIntoBuffer(aBuffer);
        }
    }
    
    

    /// <summary>
    /// Each element is read back as a plain AlfaReference, whatever type was written.
    /// </summary>
    public virtual void GetFromBuffer(AlfaBuffer aBuffer)
    {
        Clear();
        int cntr = aBuffer.GetInt();
        // The stored count is used as the capacity before reading, to avoid regrowing the list.
        Capacity = cntr;
        for (int i = 0; i < cntr; i++)
        {
            AlfaReference elem = new();
            elem.GetFromBuffer(aBuffer);
            Add(elem);
        }
    }

    public void PutIntoStream(BinaryWriter aWriter)
    {
        aWriter.Write(Count);
        for (int i = 0; i < Count; i++)
            this[i].PutIntoStream(aWriter);
    }

    public virtual void GetFromStream(BinaryReader aReader)
    {
        Clear();
        int cntr = aReader.ReadInt32();
        Capacity = cntr;
        for (int i = 0; i < cntr; i++)
        {
            AlfaReference elem = new();
            elem.GetFromStream(aReader);
            Add(elem);
        }
    }

    #endregion ITorlafenBase methods

    #region Additional methods

    /// <summary>
    /// Collects each element's class id through AlfaIntArray.Adjoin, in element order.
    /// </summary>
    public AlfaIntArray GetClassIds()
    {
        AlfaIntArray result = new();
        for (int i = 0; i < Count; i++)
        {
            result.Adjoin(this[i].ClassId);
        }
        return result;
    }

    /// <summary>
    /// Moves the first aCount elements into the result and removes them from this array. Example:
    /// five items and aCount 3 returns the first three and leaves two. If aCount exceeds Count, all
    /// items are moved.
    /// </summary>
    public AlfaRefArray TrancateFromBegin(int aCount)
    {
        AlfaRefArray result = new(aCount);
        int num = Math.Min(aCount, Count);
        for (int i = 0; i < num; i++)
        {
            result.Add(this[i]);
        }
        // Removes from the back so the indices below num stay valid.
        for (int i = num - 1; i >= 0; i--)
        {
            RemoveAt(i);
        }
        return result;
    }

    /// <summary>
    /// Produces the same text as ToString_NativeSql.
    /// </summary>
    public string ToSqlArray()
    {
        string result = "(";
        for (int i = 0; i < Count; i++)
        {
            if (i > 0) result += ",";
            result += "'" + this[i] + "'";
        }
        result += ")";
        return result;
    }

    // Create hashtable where key is ClassId and value is reference array
    public Hashtable CreateHashByClassId()
    {
        Hashtable ht = new();
        for (int i = 0; i < Count; i++)
        {
            int iClassId = this[i].ClassId;
            // References with class id 0 are skipped and appear under no key.
            if (iClassId != 0)
            {
                AlfaRefArray refArray = (AlfaRefArray)ht[iClassId];
                if (refArray == null)
                {
                    refArray = new AlfaRefArray();
                    ht[iClassId] = refArray;
                }
                // Adjoin keeps each per-class array free of repeats.
                refArray.Adjoin(this[i]);
            }
        }
        return ht;
    }

    public void SortByIds()
    {
        // Order comes from AlfaReference.CompareTo, through AlfaReferenceComparer.
        this.Sort(new AlfaReferenceComparer());
    }

    #endregion Additional methods
    
    /// <summary>
    /// Wraps the non-generic enumerator, casting each element. This is what lets the LINQ Select
    /// calls above run; an element that is not an AlfaReference throws.
    /// </summary>
    IEnumerator<AlfaReference> IEnumerable<AlfaReference>.GetEnumerator()
    {
        foreach (AlfaReference el in (IEnumerable)this)
        {
            yield return el;
        }
    }

    /// <summary>
    /// The default delimiter is a comma, unlike Set(string), which splits on spaces. Returns false
    /// for null or empty input, when no pieces result, or when any piece fails to parse. In that
    /// last case aRefArray can hold the references parsed before the failure, so only the return
    /// value tells success.
    /// </summary>
    public static bool TryParse(string aStrIn, out AlfaRefArray aRefArray, string del = ",")
    {
        aRefArray = null;
        if (string.IsNullOrEmpty(aStrIn))
        {
            return false;
        }

        var refIdsStr = new AlfaStrArray(aStrIn, del);
        if (refIdsStr.Count == 0)
        {
            return false;
        }
        
        for (int i = 0; i < refIdsStr.Count; i++)
        {
            if(!AlfaReference.TryParse(refIdsStr[i], out var aRef))
            {
                return false;
            }

            aRefArray ??= new AlfaRefArray();
            aRefArray.Add(aRef);
        }

        return true;
    }
}
