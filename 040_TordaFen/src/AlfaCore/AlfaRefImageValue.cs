/*
 * Wraps an AlfaRefImage, which pairs a reference with image text, in the inherited datum field,
 * where null means empty. Set overloads take a GetCopy snapshot of the old value and report the
 * change through CheckValueChanged. String, reference, reference-image and reference-image-array
 * sources are converted by building a new AlfaRefImage. Buffer and stream forms write a presence
 * byte and then let AlfaRefImage serialize itself. GetReferences and GetIReferences expose the
 * contained reference.
 */
using QuanoLix;
using System;
using System.IO;
using System.Xml;

namespace AlfaCore
{
  public class AlfaRefImageValue : AlfaValue
  {
    //reference-image
    public AlfaRefImageValue()
      : base(AlfaValueType.RefImage)
    {
      datum = null;
    }
    
    public AlfaRefImageValue(AlfaReference aVal)
      : base(AlfaValueType.RefImage)
    {
      datum = new AlfaRefImage(aVal);
    }
    
    public AlfaRefImageValue(AlfaRefImage aVal)
      : base(AlfaValueType.RefImage)
    {
      datum = new AlfaRefImage(aVal);
    }
    
    public AlfaRefImageValue(string aVal)
      : base(AlfaValueType.RefImage)
    {
      datum = new AlfaRefImage(aVal);
    }

    /// <summary>
    /// The setter stores the given object itself, unlike the constructors and Set overloads, which
    /// wrap their input in a new AlfaRefImage.
    /// </summary>
    public AlfaRefImage Datum
    {
      get { return (AlfaRefImage)datum; }
      set { datum = value; }
    }


    public override string ToString()
    {
      if (Defined() == true)
      {
        // Only the image text is shown here, while WriteXmlDatum writes Datum.ToString().
        return ((AlfaRefImage)datum).Image;
      }
      return "";
    }
    
    public override AlfaValue Set(AlfaValue aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (!aVal.Defined())
        {
          datum = null;
          return this;
        }
        switch (aVal.Type)
        {
          case AlfaValueType.String:
            // Text that produces an empty reference-image is stored as null, so the value reads as
            // undefined.
            datum = new AlfaRefImage(((AlfaStrValue)aVal).Datum);
            if (Datum.IsEmpty)
            {
              datum = null;
            }
            break;
          case AlfaValueType.RefImage:
            datum = new AlfaRefImage(((AlfaRefImageValue)aVal).Datum);
            break;
          case AlfaValueType.RefImageArray:
            // Only the first element of a reference-image array is taken.
            datum = new AlfaRefImage(((AlfaRefImageArrayValue)aVal).Datum[0]);
            break;
          case AlfaValueType.Reference:
            datum = new AlfaRefImage(((AlfaRefValue)aVal).Datum);
            break;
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

        // These wrapper types are routed through Set(AlfaValue), so an empty result there becomes
        // null.
        if (aVal is AlfaStrValue)
        {
          return Set((AlfaValue)aVal);
        }

        if (aVal is AlfaRefImageValue)
        {
          return Set((AlfaValue)aVal);
        }

        if (aVal is AlfaRefValue)
        {
          return Set((AlfaValue)aVal);
        }

        // A raw string is wrapped directly, without the empty check that the AlfaStrValue path
        // applies.
        if (aVal is string)
        {
          datum = new AlfaRefImage((string)aVal);
          return this;
        }

        if (aVal is AlfaRefImage)
        {
          datum = new AlfaRefImage((AlfaRefImage)aVal);
          return this;
        }

        if (aVal is AlfaReference)
        {
          datum = new AlfaRefImage((AlfaReference)aVal);
        }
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
        // Any exception from the AlfaRefImage constructor clears the value instead of propagating.
        datum = new AlfaRefImage(aVal);
      }
      catch (Exception)
      {
        Clear();
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
      return this;
    }


    public override AlfaValue Set(AlfaReference aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        // Empty input clears the value rather than storing an empty reference-image.
        if (aVal.IsEmpty)
        {
          Clear();
          return this;
        }
        datum = new AlfaRefImage(aVal);
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(AlfaRefImage aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal.IsEmpty)
        {
          Clear();
          return this;
        }
        datum = new AlfaRefImage(aVal);
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }

    public override AlfaValue GetCopy()
    {
      if (Defined() == false)
      {
        return new AlfaRefImageValue();
      }
      return new AlfaRefImageValue(((AlfaRefImage)datum));
    }


    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      if (aBuffer.GetByte() != 0)
      {
        // An existing AlfaRefImage is filled in place, and only an empty value gets a new one
        // first. GetCopy builds its own AlfaRefImage, so earlier snapshots keep their contents.
        if (Defined() == false)
        {
          datum = new AlfaRefImage();
        }
        ((AlfaRefImage)datum).GetFromBuffer(aBuffer);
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
          datum = new AlfaRefImage();
        }
        ((AlfaRefImage)datum).GetFromStream(aReader);
      }
      else
      {
        datum = null;
      }
    }


    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // A presence byte of 1 comes before the AlfaRefImage's own serialized form. A 0 stands
      // alone, and GetFromBuffer then sets datum to null.
      if (Defined() == true)
      {
        byte b = 1;
        aBuffer.Put(b);
        ((AlfaRefImage)datum).PutIntoBuffer(aBuffer);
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
        ((AlfaRefImage)datum).PutIntoStream(aWriter);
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
        // Each accepted attribute builds a new AlfaRefImage from its text, and the last match
        // wins.
        if (xmlReader.Name == "RefImageValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
        {
          Datum = new AlfaRefImage(xmlReader.Value);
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
      // A defined value contributes exactly its one reference, and an empty value gives an empty
      // array.
      ra.Add(Datum.Reference);
      return ra;
    }

    public override AlfaInstRefArray GetIReferences()
    {
      AlfaInstRefArray ra = new AlfaInstRefArray();
      if (Defined() == false)
      {
        return ra;
      }
      ra.Add(Datum.Reference);
      return ra;
    }


    public void SetImage(string aStr)
    {
      // Changes the image text of the held object in place. Nothing happens when the value is
      // empty, and CheckValueChanged is not called.
      if (datum != null)
      {
        ((AlfaRefImage)datum).Image = aStr;
      }
    }

    public override int GetMemorySize()
    {
      int size = 16;
      if (Defined())
      {
        // The size is 16 plus two bytes per image character, so a 10-character image gives 36. The
        // reference itself is not counted.
        size = size + (Datum.Image.Length*sizeof(char)); 
      }
      return size;
    }
  }
}
