/*
 * Wraps an AlfaReference in the inherited datum field, where null means empty. Set overloads take
 * a GetCopy snapshot and then call CheckValueChanged. String, reference, reference-array and
 * reference-image sources become a new AlfaReference, and string or image sources that yield an
 * empty reference are stored as null. Buffer and stream forms write a presence byte and then
 * delegate to AlfaReference, and the reference queries return the one held reference when the
 * value is defined.
 */
using QuanoLix;
using System;
using System.IO;
using System.Xml;

namespace AlfaCore
{
  public class AlfaRefValue : AlfaValue
  {
    public AlfaRefValue()
      : base(AlfaValueType.Reference)
    {
      datum = null;
    }
    
    public AlfaRefValue(AlfaReference aVal)
      : base(AlfaValueType.Reference)
    {
      datum = new AlfaReference(aVal);
    }
    

    #region Public Properties

    /// <summary>
    /// The setter keeps the given object, while the constructors and Set overloads build a new
    /// AlfaReference from their input.
    /// </summary>
    public AlfaReference Datum
    {
      get { return (AlfaReference)datum; }
      set { datum = value; }
    }

    #endregion Public Properties

    public override AlfaValue Set(AlfaValue aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal.Defined() == false)
        {
          datum = null;
          return this;
        }
        switch (aVal.Type)
        {
          case AlfaValueType.String:
            {
              datum = new AlfaReference(((AlfaStrValue)aVal).Datum);
              if (Datum.IsEmpty == true)
              {
                datum = null;
              }
              break;
            }
          case AlfaValueType.Reference:
            {
              datum = new AlfaReference(((AlfaRefValue)aVal).Datum);
              break;
            }
          case AlfaValueType.ReferenceArray:
            {
              // Only the first element of a reference array is taken.
              datum = new AlfaReference(((AlfaRefCValue)aVal).Datum[0]);
              break;
            }
          case AlfaValueType.RefImage:
            {
              // Only the reference part of a reference-image is kept, and its image text is
              // dropped.
              datum = new AlfaReference(((AlfaRefImageValue)aVal).Datum.Reference);
              if (Datum.IsEmpty == true)
              {
                datum = null;
              }
              break;
            }
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(Object aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal == null)
        {
          datum = null;
          return this;
        }

        if (aVal is AlfaStrValue)
        {
          return Set((AlfaValue)aVal);
        }

        if (aVal is string)
        {
          // A raw string is wrapped without the empty check that is applied to AlfaStrValue input.
          datum = new AlfaReference((string)aVal);
          return this;
        }

        if (aVal is AlfaRefValue)
        {
          return Set((AlfaValue)aVal);
        }

        if (aVal is AlfaReference)
        {
          // This branch does not return; it falls through the remaining type checks to the final
          // return.
          datum = new AlfaReference((AlfaReference)aVal);
        }

        if (aVal is AlfaRefImageValue)
        {
          return Set((AlfaValue)aVal);
        }

        if (aVal is AlfaRefImage)
        {
          // Only the reference of a raw AlfaRefImage is taken.
          datum = new AlfaReference(((AlfaRefImage)aVal).Reference);
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(AlfaReference aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal.IsEmpty == true)
        {
          Clear();
          return this;
        }
        datum = new AlfaReference(aVal);
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(string aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        // There is no finally block here, so CheckValueChanged runs after the catch and still runs
        // when the constructor throws and the value is cleared.
        datum = new AlfaReference(aVal);
      }
      catch (Exception)
      {
        Clear();
      }
      CheckValueChanged(thePrevValue);
      return this;
    }


    public override AlfaValue GetCopy()
    {
      if (Defined() == false)
      {
        return new AlfaRefValue();
      }
      return (new AlfaRefValue((AlfaReference)datum));
    }


    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      if (aBuffer.GetByte() != 0)
      {
        // An existing AlfaReference is refilled in place, and an empty value gets a new one first.
        // GetCopy builds its own AlfaReference, so earlier snapshots keep their contents.
        if (Defined() == false)
        {
          datum = new AlfaReference();
        }
        ((AlfaReference)datum).GetFromBuffer(aBuffer);
      }
      else
      {
        datum = null;
      }
    }


    public override void GetFromStream(BinaryReader aReader)
    {
      if (aReader.ReadByte() != 0)
      {
        if (Defined() == false)
        {
          datum = new AlfaReference();
        }
        ((AlfaReference)datum).GetFromStream(aReader);
      }
      else
      {
        datum = null;
      }
    }


    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // A presence byte of 1 comes before the reference's own serialized form, while 0 stands
      // alone.
      if (Defined() == true)
      {
        byte b = 1;
        aBuffer.Put(b);
        ((AlfaReference)datum).PutIntoBuffer(aBuffer);
      }
      else
      {
        byte b = 0;
        aBuffer.Put(b);
      }
    }


    public override void PutIntoStream(BinaryWriter aWriter)
    {
      if (Defined() == true)
      {
        byte b = 1;
        aWriter.Write(b);
        ((AlfaReference)datum).PutIntoStream(aWriter);
      }
      else
      {
        byte b = 0;
        aWriter.Write(b);
      }
    }


    public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
    {
      if (Defined() == true)
      {
        xmlWriter.WriteAttributeString("Datum", Datum.ToString());
      }
    }


    public override void ReadXmlDatum(XmlReader xmlReader)
    {
      for (int i = 0; i < xmlReader.AttributeCount; i++)
      {
        xmlReader.MoveToAttribute(i);
        // Three attribute names are accepted, and the last matching one wins.
        if (xmlReader.Name == "ReferenceValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
        {
          Datum = new AlfaReference(xmlReader.Value);
        }
      }
    }

    public override AlfaRefArray GetReferences()
    {
      AlfaRefArray ra = new AlfaRefArray();
      if (Defined() == false)
      {
        return ra;
      }
      // The array holds the single reference, or nothing when the value is empty.
      ra.Add(Datum);
      return ra;
    }

    public override AlfaInstRefArray GetIReferences()
    {
      AlfaInstRefArray ra = new AlfaInstRefArray();
      if (Defined() == false)
      {
        return ra;
      }
      ra.Add(Datum);
      return ra;
    }


    public override int GetMemorySize()
    {
      int size = 16;
      if (Defined())
      {
        // A defined reference counts as a fixed 12 bytes on top of 16, giving 28.
        size = size + 12;
      }
      return size;
    }
  }
}
