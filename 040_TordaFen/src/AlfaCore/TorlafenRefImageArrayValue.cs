/*
 * Wraps an array of elements, each with a Reference part and an Image part, as a value whose
 * Defined() needs a non-null array with at least one element. The Set overloads turn their input
 * into a one-element or copied array, and store null for empty input. Each Set overload takes a
 * GetCopy() snapshot before changing datum, then passes it to CheckValueChanged so the base can
 * compare old and new. The binary readers and writers share a layout of one defined-flag byte
 * followed by the array. XML keeps the array as one delimited attribute string, and GetReferences
 * exposes only the Reference parts.
 */
using System;
using System.IO;
using System.Xml;

using QuanoLix;


namespace AlfaCore
{ 
  public class AlfaRefImageArrayValue: AlfaValue
  {
    //==========================================================================
    public AlfaRefImageArrayValue() : base(AlfaValueType.RefImageArray)
    {
    }
    //==========================================================================
    public AlfaRefImageArrayValue(AlfaRefImageArray aVal) : base(AlfaValueType.RefImageArray)
    {
      // A new array is built from aVal rather than storing aVal itself.
      datum = new AlfaRefImageArray(aVal);
    }
    //==========================================================================
    public AlfaRefImageArray Datum
    {
      get
      {
        // Returns the stored array itself, not a copy, so it is null while nothing has been set.
        return ((AlfaRefImageArray)datum);
      }
    }
    //==========================================================================
    public override bool Defined()
    {
      // A null datum and an empty array both count as undefined; Size, GetCopy and the writers all
      // rely on this check.
      if ((datum != null)&&(((AlfaRefImageArray)datum).Count > 0))
      {
        return true;
      }
      return false;
    }
    //==========================================================================
    public override AlfaValue Set(AlfaValue aVal)
    {
      // The snapshot is taken before datum changes, so the finally block can compare the old state
      // with the new one on every return path.
      AlfaValue copy = GetCopy();
      try
      {
        if (aVal.Defined() == false)
        {
          datum = null;
          return this;
        }
        // A single image reference is wrapped into a new one-element array; its reference part is
        // copied into a fresh TorlafenRefImage.
        if (aVal.Type == AlfaValueType.RefImage)
        {
          // A RefImage source has only its Reference part copied into a fresh element; its Image
          // part is not carried over.
          AlfaRefImage srcRef = ((AlfaRefImageValue)aVal).Datum;
          AlfaRefImage newRef = new AlfaRefImage();
          newRef.Set((AlfaReference)srcRef);
          AlfaRefImageArray newArray = new AlfaRefImageArray();
          newArray.Add(newRef);
          datum = newArray;
        }
        else
          if (aVal.Type == AlfaValueType.RefImageArray)
          {

            AlfaRefImageArray srcArray = ((AlfaRefImageArrayValue)aVal).Datum;
            // An empty source array is stored as null, keeping the rule that a defined value
            // always has at least one element.
            if (srcArray.Count == 0)
            {
              datum = null;
              return this;
            }
            datum = new AlfaRefImageArray(srcArray);
          }
        // A source of any other type reaches here without touching datum, so the value stays as it
        // was.
        return this;
      }
      finally
      {
        CheckValueChanged(copy);
      }
    }

    //==========================================================================
    public override AlfaValue Set(object aVal)
    {
      AlfaValue copy = GetCopy();
      try
      {
        if (aVal == null)
        {
          datum = null;
          return this;
        }
        if (aVal is AlfaValue)
        {
          // The delegated call takes its own snapshot and change check; the outer finally then
          // compares against the snapshot taken above.
          return Set((AlfaValue)aVal);
        }
        // Objects of any other type fall through and leave datum unchanged.
        if (aVal is AlfaRefImageArray)
        {
          if (((AlfaRefImageArray)aVal).Count == 0)
          {
            datum = null;
            return this;
          }
          datum = new AlfaRefImageArray((AlfaRefImageArray)aVal);
        }
        return this;
      }
      finally
      {
        CheckValueChanged(copy);
      }
    }
    //==========================================================================
    public override AlfaValue Set(AlfaRefImage aVal)
    {
      AlfaValue copy = GetCopy();
      // aVal itself becomes the single element; unlike Set(AlfaValue), no new element is built
      // around it.
      datum = new AlfaRefImageArray();
      ((AlfaRefImageArray)datum).Add(aVal);
      CheckValueChanged(copy);
      return this;
    }

    //==========================================================================
    public override AlfaValue Set(AlfaRefImageArray aVal)
    {
      AlfaValue copy = GetCopy();
      // An empty array clears the value.
      if (aVal.Count == 0)
      {
        datum = null;
        return this;
      }
      datum = new AlfaRefImageArray(aVal);
      CheckValueChanged(copy);
      return this;
    }
    //==========================================================================
    public override AlfaValue Set(string aVal)
    {
      AlfaValue copy = GetCopy();
      try
      {
        AlfaRefImageArray newArray = new AlfaRefImageArray();
        // The string is parsed into a reference and added as the only element.
        AlfaReference newRef = new AlfaReference(aVal);
        newArray.Add(newRef);
        datum = newArray;
        return this;
      }
      catch (Exception)
      {
      }
      finally
      {
        CheckValueChanged(copy);
      }
      // Reached only when parsing throws: the exception is swallowed, datum keeps its previous
      // array, and the finally block has already run the change check.
      return this;
    }
    //==========================================================================
    public override int Size()
    {
      if (Defined() == false)
      {
        return 0;
      }
      return ((AlfaRefImageArray)datum).Count;
    }
    //==========================================================================
    public override AlfaValue GetCopy()
    {
      if (Defined() == false)
      {
        // An undefined value copies to an empty instance, so an empty array is never duplicated.
        return new AlfaRefImageArrayValue();
      }
      return new AlfaRefImageArrayValue(((AlfaRefImageArray)datum));
    }
    //==========================================================================
    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      // The flag byte matches PutIntoBuffer: any non-zero value means an array follows, zero means
      // undefined.
      byte itIsDefined = aBuffer.GetByte();
      if (itIsDefined != 0)
      {
        // An existing non-empty array is reused as the read target; a new one is created only when
        // the value is undefined.
        if (Defined() == false)
        {
          datum = new AlfaRefImageArray();
        }
        ((AlfaRefImageArray)datum).GetFromBuffer(aBuffer);
      }
      else
      {
        datum = null;
      }
    }

    //==========================================================================
    public override void GetFromStream(BinaryReader aReader)
    {
      byte itIsDefined = aReader.ReadByte();
      if (itIsDefined != 0)
      {
        if (Defined() == false)
        {
          datum = new AlfaRefImageArray();
        }
        ((AlfaRefImageArray)datum).GetFromStream(aReader);
      }
      else
      {
        datum = null;
      }
    }
    //==========================================================================

    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {

      if (Defined())
      {
        // Only a non-empty array is written with flag 1, so an empty array round-trips as
        // undefined.
        aBuffer.Put((byte)1);
        ((AlfaRefImageArray)datum).PutIntoBuffer(aBuffer);
      }
      else
      {
        aBuffer.Put((byte)0);
      }
    }
    //==========================================================================
    public override void PutIntoStream(BinaryWriter aWriter)
    {

      if (Defined())
      {
        // Same layout as PutIntoBuffer, so GetFromStream can read it back.
        aWriter.Write((byte)1);
        ((AlfaRefImageArray)datum).PutIntoStream(aWriter);
      }
      else
      {
        aWriter.Write((byte)0);
      }
    }
    //==========================================================================
    public override AlfaRefArray GetReferences()
    {
      AlfaRefArray refs = new AlfaRefArray();
      if (!Defined())
      {
        return refs;
      }

      AlfaRefImageArray array = ((AlfaRefImageArray)datum);
      // References come out in element order, one per element.
      for (int i = 0; i < array.Count; i++)
      {
        refs.Add(array[i].Reference);
      }
      return refs;
    }

    //==========================================================================
    public override AlfaInstRefArray GetIReferences()
    {
      AlfaInstRefArray refs = new AlfaInstRefArray();
      if (!Defined())
      {
        return refs;
      }
      // The instance-reference list is filled from GetReferences, so both lists hold the same
      // references.
      refs.Set(GetReferences());
      return refs;
    }
    //==========================================================================
    public void Add(AlfaRefImage aRef)
    {
      if (datum == null)
      {
        // The array is created on first use, so Add works on a value that was never set.
        datum = new AlfaRefImageArray();
      }
      Datum.Add(aRef);
    }
    //==========================================================================
    public void Adjoin(AlfaRefImage aRef)
    {
      if (datum == null)
      {
        // Lazy creation as in Add; the array's Adjoin decides how the element is inserted.
        datum = new AlfaRefImageArray();
      }
      Datum.Adjoin(aRef);
    }
    //==========================================================================
    public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
    {
      if (Defined())
      {
        AlfaRefImageArray refs = Datum;
        string stringValue = "";
        for (int i = 0; i < refs.Count; i++)
        {
          if (!string.IsNullOrEmpty(stringValue))
          {
            stringValue += "<sep2>";
          }
          // Elements are joined as reference<sep1>image with <sep2> between them. Two elements A/x
          // and B/y give "A<sep1>x<sep2>B<sep1>y".
          stringValue += refs[i].Reference.ToString() + "<sep1>" + refs[i].Image;
        }
        // An undefined value writes no Datum attribute at all.
        xmlWriter.WriteAttributeString("Datum", stringValue);
      }
    }
    //==========================================================================
    public override void ReadXmlDatum(XmlReader xmlReader)
    {
      for (int i = 0; i < xmlReader.AttributeCount; i++)
      {
        xmlReader.MoveToAttribute(i);
        // Both attribute names are accepted; if both are present, the later one replaces the array
        // built from the earlier one.
        if ((xmlReader.Name == "Datum")||(xmlReader.Name == "Value"))
        {
          AlfaStrArray refs = new AlfaStrArray(xmlReader.Value, "<sep2>");
          AlfaRefImageArray refArray = new AlfaRefImageArray();
          for (int j = 0; j < refs.Count; j++)
          {
            AlfaStrArray refStrs = new AlfaStrArray(refs[j], "<sep1>");
            AlfaRefImage refImage = new AlfaRefImage();
            try
            {
              // A reference string that fails to parse is ignored, and the element keeps its
              // default reference.
              refImage.Reference.Set(new AlfaReference(refStrs[0]));
            }
            catch (Exception)
            {

            }
            // The image part is optional; an entry with no <sep1> gets only a reference.
            if (refStrs.Count > 1){
              refImage.Image = refStrs[1];
            }             
            // Every entry, even one that failed to parse, is added, so the element count equals
            // the number of <sep2>-separated parts.
            refArray.Add(refImage);
          }
          datum = refArray;
        }
      }
    }
    //==========================================================================
    public override int GetMemorySize()
    {
      int dataSize = 16;
      if (Defined())
      {
        AlfaRefImageArray array = (AlfaRefImageArray)datum;
        dataSize += array.Count * 4;
        // The estimate is 16 plus 16 per element. For 3 elements: 16 + 3*4 + 3*(8+4) = 64.
        dataSize += array.Count * (8+4);
      }
      return dataSize;
    }
    //==========================================================================
    public override AlfaStrArray ToStringArray()
    {
      if (Datum == null)
        return base.ToStringArray();
      AlfaStrArray strArray = new AlfaStrArray();
      foreach(AlfaRefImage el in Datum)
      {
        strArray.Add(el.ToString());
      }
      return strArray;
    }
  }
}
