/*
 * Holds a three-state boolean as a boxed byte in the inherited datum field: TRUE (1), FALSE (0) or
 * UNDEFINED (2). Each Set overload takes a snapshot of the old value with GetCopy and maps its
 * input onto one of the three states. It then calls CheckValueChanged in a finally block, so the
 * check still runs after early returns. Integers, reals, decimals and bytes map zero to FALSE and
 * any other number to TRUE, while strings accept only true or false in any case. Buffer and stream
 * forms write a presence byte and then the state byte, and XML writes a Datum attribute only when
 * the value is defined.
 */
using System;
using System.IO;
using System.Xml;
using QuanoLix;


namespace AlfaCore
{
  /// <summary>
  /// Indikator se moze postaviti na
  /// 1) true  - kada je vrednost AlfaValue-a true
  /// 2) false - kada je vrednost AlfaValue-a false
  /// 3) none  - kada je AlfaValue neodredjen
  /// </summary>
  public class AlfaBoolValue : AlfaValue
  {
    /// <summary>
    /// The three states are stored as these bytes, and PutIntoBuffer writes the raw byte. Changing
    /// a value therefore changes the serialized form as well as what Defined and DatumInternal
    /// report.
    /// </summary>
    public static byte UNDEFINED = 2;
    public static byte TRUE = 1;
    public static byte FALSE = 0;


    /// <summary>
    /// A new value starts undefined, so Defined is false and ToString returns an empty string.
    /// </summary>
    public AlfaBoolValue()
                  : base(AlfaValueType.Boolean)
    {
      datum = UNDEFINED;
    }


    public AlfaBoolValue(bool aVal)
                  : base(AlfaValueType.Boolean)
    {
      if (aVal)
      {
        datum = TRUE;
      }
      else
      {
        datum = FALSE;
      }
    }


    /// <summary>
    /// Any nonzero integer means true, so both -5 and 1 give TRUE.
    /// </summary>
    public AlfaBoolValue(int aVal)
                  : base(AlfaValueType.Boolean)
    {
      if (aVal == 0)
      {
        datum = FALSE;
      }
      else
      {
        datum = TRUE;
      }
    }


    public bool Datum
    {
      get
      {
        // UNDEFINED reads as false here; use Defined or DatumInternal to tell undefined apart from
        // false.
        if ((byte)datum == TRUE)
        {
          return true;
        }
        return false;
      }
      set
      {
        if (value == true)
        {
          datum = TRUE;
        }
        else
        {
          datum = FALSE;
        }
      }
    }


    public override bool Defined()
    {
      // Null is checked before the cast because unboxing null to byte would throw.
      if ((datum == null) || ((byte)datum == UNDEFINED))
      {
        return false;
      }
      if (((byte)datum == TRUE) ||
                  ((byte)datum == FALSE))
      {
        return true;
      }
      return false;
    }


    public override void Clear()
    {
      datum = UNDEFINED;
    }

    /// <summary>
    /// Vraca vrednost datum promenljive (0, 1, 2), za razliku
    /// od Datum propertija koji vraca 0, 1
    /// </summary>
    /// <returns></returns>
    public byte DatumInternal()
    {
      return (byte)datum;
    }

    public override AlfaValue Set(Object aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        // Null clears the value to UNDEFINED rather than setting FALSE.
        if (aVal == null)
        {
          Clear();
          return this;
        }

        if (aVal is AlfaValue)
        {
          return Set((AlfaValue)aVal);
        }

        if (aVal is string)
        {
          return Set((string)aVal);
        }

        if (aVal is bool)
        {
          if ((bool)aVal == true)
          {
            datum = TRUE;
          }
          else
          {
            datum = FALSE;
          }
          return this;
        }

        // The numeric branches do not return; execution runs on through the remaining type checks
        // to the final return. An object of a type not listed here leaves the state unchanged.
        if (aVal is int)
        {
          if ((int)aVal != 0)
          {
            datum = TRUE;
          }
          else
          {
            datum = FALSE;
          }
        }

        if (aVal is double)
        {
          if ((double)aVal != 0)
          {
            datum = TRUE;
          }
          else
          {
            datum = FALSE;
          }
        }

        if (aVal is decimal)
        {
          if ((decimal)aVal != 0M)
          {
            datum = TRUE;
          }
          else
          {
            datum = FALSE;
          }
        }

        if (aVal is byte)
        {
          if ((byte)aVal != 0)
          {
            datum = TRUE;
          }
          else
          {
            datum = FALSE;
          }
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(AlfaValue aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        // An undefined source of any type clears this value.
        if (aVal.Defined() == false)
        {
          Clear();
          return this;
        }
        switch (aVal.Type)
        {
          case AlfaValueType.String:
            {
              string s = ((AlfaStrValue)aVal).Datum;
              // This delegates to Set(string), so "TRUE" becomes true, while text such as "1" or
              // "yes" clears the value.
              return Set(s);
            }
          case AlfaValueType.Integer:
            {
              if (((AlfaIntValue)aVal).Datum != 0)
              {
                datum = TRUE;
              }
              else
              {
                datum = FALSE;
              }
              break;
            }
          case AlfaValueType.Real:
            {
              if (((AlfaRealValue)aVal).Datum != 0)
              {
                datum = TRUE;
              }
              else
              {
                datum = FALSE;
              }
              break;
            }
          case AlfaValueType.Boolean:
            {
              Datum = ((AlfaBoolValue)aVal).Datum;
              break;
            }
          // A reference or any unlisted type leaves the current state as it was.
          case AlfaValueType.Reference:
          default:
            break;
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(bool aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal == true)
        {
          datum = TRUE;
        }
        else
        {
          datum = FALSE;
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(int aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal != 0)
        {
          datum = TRUE;
        }
        else
        {
          datum = FALSE;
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
        if (aVal == "")
        {
          Clear();
          return this;
        }
        // The comparison ignores case, so both the "True"/"False" from ToString and the lowercase
        // XML form parse back.
        if (aVal.Equals("true", StringComparison.InvariantCultureIgnoreCase))
        {
          datum = TRUE;
        }
        else if (aVal.Equals("false", StringComparison.InvariantCultureIgnoreCase))
        {
          datum = FALSE;
        }
        else
        {
          // Any other text, including "true" padded with spaces, makes the value undefined instead
          // of throwing.
          Clear();
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override string ToString()
    {
      if (Defined() == false)
      {
        return "";
      }
      if (Datum == true)
      {
        return "True";
      }
      else
      {
        return "False";
      }
    }


    public override AlfaValue GetCopy()
    {
      if (Defined() == false)
      {
        return new AlfaBoolValue();
      }
      return (new AlfaBoolValue(Datum));
    }


    /// <summary>
    /// Reads the presence byte written by PutIntoBuffer; when it is nonzero, the next byte is taken
    /// as the stored state as it is.
    /// </summary>
    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      if (aBuffer.GetByte() != 0)
      {
        datum = aBuffer.GetByte();
      }
      else
      {
        Clear();
      }
    }


    public override void GetFromStream(BinaryReader aReader)
    {
      if (aReader.ReadByte() != 0)
      {
        datum = aReader.ReadByte();
      }
      else
      {
        Clear();
      }
    }


    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      if (Defined() == true)
      {
        byte b = 1;
        aBuffer.Put(b);
        aBuffer.Put((byte)datum);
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
        aWriter.Write((byte)datum);
      }
      else
      {
        byte b = 0;
        aWriter.Write(b);
      }
    }


    public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
    {
      if (!Defined())
      {
        return;
      }
      // XmlConvert writes lowercase "true" or "false"; an undefined value writes no attribute at
      // all.
      xmlWriter.WriteAttributeString("Datum", XmlConvert.ToString(Datum));
    }


    public override void ReadXmlDatum(XmlReader xmlReader)
    {
      for (int i = 0; i < xmlReader.AttributeCount; i++)
      {
        xmlReader.MoveToAttribute(i);
        // Three attribute names are accepted, and when several are present the last one in
        // attribute order wins. XmlConvert.ToBoolean throws on text it does not accept.
        if (xmlReader.Name == "BoolValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
        {
          Datum = XmlConvert.ToBoolean(xmlReader.Value);
        }
      }
    }


    public override int GetMemorySize()
    {
      // 16 is a fixed base, and a defined value adds one byte for the state, giving 17.
      int size = 16;
      if (Defined())
      {
        size++;//byte
      }
      return size;
    }
  }      
}
