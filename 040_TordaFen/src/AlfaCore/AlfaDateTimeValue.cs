/*
 * Holds a boxed DateTime in the inherited datum field, and the value type selects the DateTime,
 * Date or Time subtype. Both null and DateTime.MinValue count as undefined. Set overloads take a
 * GetCopy snapshot first and call CheckValueChanged afterwards. String input goes through Parse,
 * and a parse failure clears the value instead of propagating. The subtype decides the ToString
 * format and the XML attribute names that are read back, while the binary forms store a presence
 * byte followed by the tick count.
 */
using QuanoLix;
using System;
using System.IO;
using System.Xml;

namespace AlfaCore
{
  public class AlfaDateTimeValue : AlfaValue
  {
    //trenutno se ne koristi u metodu Parse() i Set(),
    public const int MinYear = 1754;
		public const int MaxYear = 9999;

    public AlfaDateTimeValue() : base(AlfaValueType.DateTime)
    {
      datum = null;
    }


    public AlfaDateTimeValue(DateTime aDate) : base(AlfaValueType.DateTime)
    {
      datum = aDate;
    }


    public AlfaDateTimeValue(AlfaValueType aType) : base(aType)
    {
      datum = null;
    }


    public AlfaDateTimeValue(DateTime aDate, AlfaValueType aType) : base(aType)
    {
      datum = aDate;
    }


    public AlfaDateTimeValue(string aStr) : base(AlfaValueType.DateTime)
    {
      Set(aStr);
    }


    public AlfaDateTimeValue(string aStr, AlfaValueType aType) : base(aType)
    {
      Set(aStr);
    }


    public DateTime Datum
    {
      get
      {
        // The getter replaces a null datum with DateTime.MinValue and keeps it, so reading Datum
        // on an empty value changes the stored object. Defined still reports false in both cases.
        if (datum == null)
        {
          datum = DateTime.MinValue;
        }
        return ((DateTime)datum);
      }
      set { datum = value; }
    }


    public override bool Defined()
    {
      if (datum == null)
      {
        return false;
      }

      // MinValue is treated as empty, so Set(AlfaValue) and Set(Object) can store it to mark the
      // value undefined.
      if (((DateTime)datum) == DateTime.MinValue)
      {
        return false;
      }
      return true;
    }


    public override void Clear()
    {
      datum = null;
    }

    #region Public Static Methods

    public static DateTime GetTimeValue(DateTime aDate)
    {
      return GetTimeValue(aDate.Hour, aDate.Minute);
    }

    /// <summary>
    /// Expects "hours:minutes", so "14:30" gives 14:30 on the anchor date, and null or empty gives
    /// DateTime.MinValue. A missing colon or non-numeric parts throw from the indexing or from
    /// int.Parse.
    /// </summary>
    public static DateTime GetTimeValue(string clientString)
    {
      DateTime resultDateTime = DateTime.MinValue;
      if (!string.IsNullOrEmpty(clientString))
      {
        string[] timeValues = clientString.Split(':');
        resultDateTime = GetTimeValue(int.Parse(timeValues[0]), int.Parse(timeValues[1]));
      }
      return resultDateTime;
    }

    public static DateTime GetTimeValue(int hours, int minutes)
    {
      // All time values share one anchor date, so they differ only in clock time; seconds are
      // always zero.
      DateTime basePoint = GetDateForTimeValue();
      return new DateTime(basePoint.Year, basePoint.Month, basePoint.Day, hours, minutes, 0);
    }

    public static DateTime GetDateForTimeValue()
    {
      // The anchor is January 1 of MinYear, since the month and day of MinValue are both 1.
      return new DateTime(MinYear, DateTime.MinValue.Month, DateTime.MinValue.Day, 0, 0, 0);
    }

    #endregion Public Static Methods


    /// <summary>
    /// Any other type is ignored, and the current type is kept.
    /// </summary>
    public void SetDateSubType(AlfaValueType aSubType)
    {
      if (aSubType == AlfaValueType.DateTime ||
                 aSubType == AlfaValueType.Date ||
                 aSubType == AlfaValueType.Time)
      {
        type = aSubType;
      }
    }


    public override int GetMemorySize()
    {
      int size = 16;
      if (Defined())
      {
        // A defined value adds 16 bytes to the fixed 16, giving 32.
        size = size + 16;
      }
      return size;
    }

    public override AlfaValue Set(AlfaValue aVal)
    {

      AlfaValue thePrevValue = GetCopy();
      try
      {
        if (aVal.Defined() == false)
        {
          // An undefined source stores MinValue instead of null; Defined reports false either way.
          datum = DateTime.MinValue;
          return this;
        }

        switch (aVal.Type)
        {
          case AlfaValueType.String:
            try
            {
              string s = ((AlfaStrValue)aVal).Datum;
              // A parse failure here is caught, its message is printed to the console, and the
              // value is cleared.
              datum = AlfaDateTimeValue.Parse(s);

            }
            catch (Exception e)
            {
              Console.WriteLine(e.Message);
              Clear();
            }
            break;
          case AlfaValueType.DateTime:
            datum = ((AlfaDateTimeValue)aVal).Datum;
            break;
          // A Date or Time source is copied only when this value has the same subtype; otherwise
          // datum is left as it was. A DateTime source is copied whatever this value's subtype is.
          case AlfaValueType.Date:
            if (type == AlfaValueType.Date)
            {
              datum = ((AlfaDateTimeValue)aVal).Datum;
            }
            break;
          case AlfaValueType.Time:
            if (type == AlfaValueType.Time)
            {
              datum = ((AlfaDateTimeValue)aVal).Datum;
            }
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
          datum = DateTime.MinValue;
          return this;
        }
        
        try
        {
          AlfaValue v = aVal as AlfaValue;
          if (v != null)
          {
            return Set(v);
          }
          string s = aVal as string;
          if (s != null)
          {
            datum = AlfaDateTimeValue.Parse(s);
          }
          else if (aVal is DateTime d)
          {
            datum = d;
          }
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
          Clear();
        }
        return this;
      }
      finally
      {
        CheckValueChanged(thePrevValue);
      }
    }


    public override AlfaValue Set(DateTime aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      // The value is stored as given, so MinValue then reads as undefined.
      datum = aVal;
      CheckValueChanged(thePrevValue);
      return this;
    }


    public override AlfaValue Set(string aVal)
    {
      AlfaValue thePrevValue = GetCopy();
      try
      {
        datum = AlfaDateTimeValue.Parse(aVal);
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


    public override String ToString()
    {
      if (Defined() == false)
      {
        return "";
      }
      string s = "";
      switch (Type)
      {
        case AlfaValueType.Date:
          s = ((DateTime)datum).ToShortDateString();
          break;
        case AlfaValueType.DateTime:
          // The output depends on the current culture. The date part comes from the field and the
          // time part from the Datum property, which are the same DateTime for a defined value.
          s = ((DateTime)datum).ToShortDateString() + " " + Datum.ToLongTimeString();
          break;
        case AlfaValueType.Time:
          s = ((DateTime)datum).ToShortTimeString();
          break;
      }
      return s;
    }


    public override AlfaValue GetCopy()
    {
      if (Defined() == false)
      {
        // The copy keeps this value's subtype, even when the value is empty.
        return new AlfaDateTimeValue(Type);
      }
      return (new AlfaDateTimeValue((DateTime)datum, Type));
    }


    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      // The value is cleared first, so a zero presence byte leaves it undefined.
      Clear();
      if (aBuffer.GetByte() == 0)
      {
        return;
      }
      // The eight-byte tick count written by PutIntoBuffer rebuilds the DateTime. The DateTimeKind
      // is not stored, so the result comes back as Unspecified.
      long l = aBuffer.GetLong();
      datum = new DateTime(l);
    }


    public override void GetFromStream(BinaryReader aReader)
    {
      Clear();
      if (aReader.ReadByte() == 0)
      {
        return;
      }
      long l = aReader.ReadInt64();
      datum = new DateTime(l);
    }


    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // A presence byte of 1 is followed by the Ticks value, while 0 stands alone.
      byte b = Defined() == true ? (byte)1 : (byte)0;
      aBuffer.Put(b);
      if (b == 0)
      {
        return;
      }

      long l = ((DateTime)datum).Ticks;
      aBuffer.Put(l);
    }


    public override void PutIntoStream(BinaryWriter aWriter)
    {
      byte b = Defined() == true ? (byte)1 : (byte)0;
      aWriter.Write(b);
      if (b == 0)
      {
        return;
      }

      long l = ((DateTime)datum).Ticks;
      aWriter.Write(l);
    }


    public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
    {
      if (Defined() == false)
      {
        return;
      }
      string s = "";
      switch (Type)
      {
        case AlfaValueType.Date:
          // All three subtypes write the full date and time in the same Unspecified form; the
          // subtype only affects reading, where it picks the accepted attribute names.
          s = XmlConvert.ToString(Datum, XmlDateTimeSerializationMode.Unspecified);
          xmlWriter.WriteAttributeString("Datum", s);
          break;
        case AlfaValueType.DateTime:
          s = XmlConvert.ToString(Datum, XmlDateTimeSerializationMode.Unspecified);
          xmlWriter.WriteAttributeString("Datum", s);
          break;
        case AlfaValueType.Time:
          s = XmlConvert.ToString(Datum, XmlDateTimeSerializationMode.Unspecified);
          xmlWriter.WriteAttributeString("Datum", s);
          break;
      }
    }


    public override void ReadXmlDatum(XmlReader xmlReader)
    {
      for (int i = 0; i < xmlReader.AttributeCount; i++)
      {
        xmlReader.MoveToAttribute(i);
        // The subtype chooses the accepted names; a Date value, for example, takes DateValue,
        // Datum or Value. The last matching attribute wins.
        switch (Type)
        {
          case AlfaValueType.Date:
            if (xmlReader.Name == "DateValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
            {
              Datum = XmlConvert.ToDateTime(xmlReader.Value, XmlDateTimeSerializationMode.Unspecified);
            }
            break;
          case AlfaValueType.DateTime:
            if (xmlReader.Name == "DateTimeValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
            {
              Datum = XmlConvert.ToDateTime(xmlReader.Value, XmlDateTimeSerializationMode.Unspecified);
            }
            break;
          case AlfaValueType.Time:
            if (xmlReader.Name == "TimeValue" || xmlReader.Name == "Datum" || xmlReader.Name == "Value")
            {
              Datum = XmlConvert.ToDateTime(xmlReader.Value, XmlDateTimeSerializationMode.Unspecified);
            }
            break;
        }
      }
    }


    public static DateTime Parse(string aString)
    {
      // A null argument throws here, and Set(string) catches that and clears the value. Empty or
      // whitespace-only text returns MinValue, which is stored as undefined.
      aString = aString.Trim();
      if (string.IsNullOrEmpty(aString))
      {
        return DateTime.MinValue;
      }
      // Parsing first tries the exact pattern of the current culture, short date plus long time.
      // If that fails it falls back to the looser DateTime.Parse, which throws on text it cannot
      // read.
      var format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
      string s = format.ShortDatePattern + " " + format.LongTimePattern;
      DateTime result;
      if (!DateTime.TryParseExact(aString, s, format,
                                     System.Globalization.DateTimeStyles.None, out result))
      {
        result = DateTime.Parse(aString);
      }

      return result;
    }

    public static bool IsYearOk(DateTime aDate)
    {
      return aDate.Year < MinYear || aDate.Year > MaxYear;
    }

    public static void CheckYear(DateTime aDate)
    {
      if (IsYearOk(aDate))
      {
        throw new AlfaSolutionException(Tr.Translate("Invalid year in date field. Year must be in the range 1754-9999."));
      }
    }

  }
}
