/*
 * Holds a text value: a main string that alone decides Defined(), a subtype, an optional
 * translation object and an optional per-culture rich-text array. Every Set overload and
 * PutRichTextTrValue detects changes: the Set overloads compare against a GetCopy() snapshot
 * through CheckValueChanged, and PutRichTextTrValue calls SetChanged only when something actually
 * changes. Rich text is looked up by culture, with culture IDs that are zero, negative or
 * invariant mapped to a caller-given default culture. The binary readers pick which sections to
 * read from AlfaRunTimeEnv.AdbVersion, while the writers always emit every section. XML keeps the
 * main text as an attribute and writes translations and rich text as child elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml; // for xml read-write
using System.IO; // for file operations
using QuanoLix;
using QuanoLix.Utilities;

namespace AlfaCore 
{
  /// <summary>
  /// Text value with an optional translation part (a plain string or a per-culture
  /// TorlafenTrValueArray) and an optional per-culture rich-text array. Only the main text decides
  /// Defined().
  /// </summary>
  public class AlfaTextValue: AlfaValue
  {
    // private constants and fields area
    //--------------------------------------------------------------------------
    private static readonly IEqualityComparer<AlfaTrValue> TrValueEqualityComparer = new FullTrValueComparer();
    /// <summary>
    /// Written and read as a single byte at the start of both binary formats.
    /// </summary>
    private TextType subtype;
    /// <summary>
    /// Holds either a string or a TorlafenTrValueArray; serialization, copying and size estimation
    /// branch on which one it is.
    /// </summary>
    private object transDatum;
    /// <summary>
    /// Null means no rich text; GetRichText then builds rich text from the plain text instead.
    /// </summary>
    private AlfaTrValueArray richTextDatum;

    //==========================================================================
    public AlfaTextValue() : base(AlfaValueType.Text)
    {
      datum = null;
    }
    //==========================================================================
    public AlfaTextValue(TextType aSubType) : base(AlfaValueType.Text)
    {
      SubType = aSubType;
      datum = null;
    }
    //==========================================================================
    public AlfaTextValue(string aStr) : base(AlfaValueType.Text)
    {
      // Null or empty input leaves datum null, so Defined() treats both alike.
      if (!String.IsNullOrEmpty(aStr))
        datum = aStr;
    }
    //==========================================================================
    public AlfaTextValue(string aStr, string aTrStr) : base(AlfaValueType.Text)
    {
      if (!String.IsNullOrEmpty(aStr))
      {
        datum = aStr;
      }
      if (!String.IsNullOrEmpty(aTrStr))
      {
        transDatum = aTrStr;
      }
    }
    //==========================================================================
    public AlfaTextValue(TextType aSubType, string aStr) : base(AlfaValueType.Text)
    {
      SubType = aSubType;
      if (!String.IsNullOrEmpty(aStr))
      {
        datum = aStr;
      }
    }
    //==========================================================================
    public AlfaTextValue(TextType aSubType, string aStr, object aTrDatum, AlfaTrValueArray aRichTextDatum) : base(AlfaValueType.Text)
      {
        SubType = aSubType;
        if (!String.IsNullOrEmpty(aStr))
        {
          datum = aStr;
        }
        // The translation object is stored as given, while the rich-text array is rebuilt through
        // its constructor.
        transDatum = aTrDatum;
        richTextDatum = aRichTextDatum == null ? null : new AlfaTrValueArray(aRichTextDatum);
      }
    //==========================================================================
    public override void Clear()
    {
      // Unlike the Set overloads that only replace datum, Clear also drops translations and rich
      // text.
      base.Clear();
      transDatum = null;
      richTextDatum = null;
    }
    //==========================================================================
    public string Datum
    {
      get
      {
        return ((string)datum);
      }
      set
      {
        // The setter stores the value without a change check; an empty string is kept as "" and
        // still counts as undefined.
        datum = value;
      }
    }


    //--------------------------------------------------------------------------
    //==========================================================================
    public override object TranslatedDatum
    {
      get
      {
        return transDatum;
      }
      set
      {
        transDatum = value;
      }
    }

    public AlfaTrValueArray RichTextDatum
    {
      get
      {
        return richTextDatum;
      }
      set
      {
        richTextDatum = value;
      }
    }

    //==========================================================================
    public override bool Defined()
    {
      if (datum != null && ((string)datum) != "")
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// If the culture ID is empty (<see cref="System.Globalization.CultureInfo.InvariantCulture"/>),
    /// return the given default culture. Otherwise return the given culture.
    /// </summary>
    private int GetEffectiveRichtextCultureID(int anLcId, int defaultMMCulture)
    {
      // Zero, negative or invariant-culture IDs map to the default. For example, (0, d) gives d,
      // while any positive ID other than the invariant culture's is returned unchanged.
      if (anLcId <= 0 || anLcId == System.Globalization.CultureInfo.InvariantCulture.LCID)
      {
        return defaultMMCulture;
      }

      return anLcId;
    }

    //==========================================================================
    public string GetRichText(int lcId, int defaultMMCulture)
    {
      if (richTextDatum == null)
      {
        /// if the attribute has no richText data trying to build
        /// the rich text content from the plain text
        return GetPlainTextValue().ConvertPlainTextToRichText(false);
      }

      string GetPlainTextValue()
      {
        // Requests for the default culture use the main text; other cultures use their defined
        // translation and fall back to the main text.
        int effectiveLcId = GetEffectiveRichtextCultureID(lcId, defaultMMCulture);
        if (effectiveLcId == defaultMMCulture)
        {
          return Datum;
        }

        AlfaTrValue translationCultureValue = GetTranslation(effectiveLcId);
        if (translationCultureValue != null && translationCultureValue.Defined())
        {
          return translationCultureValue.Datum;
        }

        return Datum;
      }

      // The lookup order is the effective culture, then the default culture, and finally an empty
      // string.
      AlfaTrValue richTextTr = richTextDatum.FindByCulture(GetEffectiveRichtextCultureID(lcId, defaultMMCulture));
      if (richTextTr != null && richTextTr.Defined()) { return richTextTr.Datum; }

      richTextTr = richTextDatum.FindByCulture(defaultMMCulture);
      if (richTextTr != null && richTextTr.Defined()) { return richTextTr.Datum; }

      return string.Empty;
    }

    //==========================================================================
    public AlfaTrValue GetRichTrValue(int lcId, int defaultCulture)
    {
      if (richTextDatum == null)
      {
        return null;
      }
      // Only the effective culture is searched here, with no fallback to the default.
      lcId = GetEffectiveRichtextCultureID(lcId, defaultCulture);
      return richTextDatum.FindByCulture(lcId);
    }

    //==========================================================================
    public void PutRichTextTrValue(string aStrVal, int lcId, int defaultCulture)
    {
      lcId = GetEffectiveRichtextCultureID(lcId, defaultCulture);
      if (richTextDatum == null)
      {
        // The first call creates the array with this entry, whatever aStrVal holds, and marks the
        // value changed.
        richTextDatum = new AlfaTrValueArray() { new AlfaTrValue(aStrVal, lcId) };
        SetChanged();
      }
      else
      {
        AlfaTrValue trVal = GetRichTrValue(lcId, defaultCulture);
        if (trVal == null)
        {
          // Clearing a culture that has no entry is a no-op and does not mark a change.
          if (aStrVal.IsEmptyOrNull())
          {
            return;
          }

          SetChanged();
          richTextDatum.Add(aStrVal, lcId);
        }
        else
        {
          if (aStrVal.IsEmptyOrNull())
          {
            SetChanged();
            richTextDatum.Remove(trVal);
            if (richTextDatum.Count == 0)
            {
              // Removing the last entry sets the array back to null, so GetRichText falls back to
              // converting plain text.
              richTextDatum=null;
            }
          }
          else
          {
            // Writing the same string again does not mark a change.
            if (!string.Equals(trVal.Datum, aStrVal))
            {
              SetChanged();
              trVal.Datum = aStrVal;
            }
          }
        }
      }
    }
    //==========================================================================
    public TextType SubType
      {
        get
        {
          return subtype;
        }
        set
        {
          subtype = value;
        }
      }


    //--------------------------------------------------------------------------

    //==========================================================================
    public override AlfaValue Set(object aVal)
    {
      AlfaValue copy = GetCopy();
      try
      {
        if (aVal == null)
        {
          // A null argument clears the main text, translations and rich text together.
          Clear();
          return this;
        }
        if (aVal is AlfaValue)
        {
          // The delegated Set does its own change check; the outer finally compares again against
          // this earlier snapshot.
          return Set((AlfaValue)aVal);
        }
        // Any other object is stored through its ToString(), with an empty result stored as null.
        string str = aVal.ToString();
        if (!string.IsNullOrEmpty(str))
        {
          datum = str;
        }
        else
        {
          datum = null;
        }
        return this;
      }
      finally
      {
        CheckValueChanged(copy);
      }
    }

    //==========================================================================
    public override AlfaValue Set(AlfaValue aVal)
    {
      AlfaValue copy = GetCopy();
      try
      {
        if (!aVal.Defined())
        {
          // An undefined source clears translations and rich text too, before they may be copied
          // from the source below.
          Clear();
        }
        else
        {
          // A defined source of any value type contributes its datum as a string.
          datum = aVal.Datum.ToString();
        }
        // Translations are taken only from text or string values; sources of other types leave
        // them as they were unless Clear ran above.
        if (aVal is AlfaTextValue || aVal is AlfaStrValue)
        {
          if (aVal.TranslatedDatum is AlfaTrValueArray)
          {
            // A translation array is rebuilt through its constructor, while a plain string
            // translation is shared directly.
            transDatum = new AlfaTrValueArray((AlfaTrValueArray)aVal.TranslatedDatum);
          }
          else
          {
            transDatum = aVal.TranslatedDatum;
          }

          if (aVal is AlfaTextValue srcVal)
          {
            if (srcVal.richTextDatum == null)
            {
              richTextDatum = null;
            }
            else
            {
              AlfaTrValueArray srcTrValueArray = srcVal.richTextDatum;
              richTextDatum = new AlfaTrValueArray(srcTrValueArray.Count);

              foreach (AlfaTrValue element in srcTrValueArray)
              {
                // Only defined rich-text entries are copied, so empty cultures from the source are
                // dropped.
                if (element.Defined())
                {
                  richTextDatum.Add(new AlfaTrValue(element.Datum, element.CultureID));
                }
              }
            }
          }
          else
          {
            // A string-value source carries no rich text, so any existing rich text is removed.
            richTextDatum = null;
          }
        }
        return this;
      }
      finally
      {
        CheckValueChanged(copy);
      }
    }


    //--------------------------------------------------------------------------
    //==========================================================================
    public override AlfaValue Set(string aVal)
    {
      AlfaValue copy = GetCopy();
      if (!string.IsNullOrEmpty(aVal))
      {
        datum = aVal;
      }
      else
      {
        datum = null;
      }
      CheckValueChanged(copy);
      return this; 
    }

    //==========================================================================
    public override AlfaValue Set(AlfaStrArray aVal)
    {
      AlfaValue copy = GetCopy();
      string str = aVal.ToText();
      if (!string.IsNullOrEmpty(str))
      {
        datum = str;
      }
      else
      {
        datum = null;
      }
      CheckValueChanged(copy);
      return this;
    }


    //--------------------------------------------------------------------------
    //==========================================================================
    private AlfaTextValue CopyTo(AlfaTextValue aValue)
    {
      try
      {
        aValue.SubType = this.SubType;
        // Strings are immutable, so sharing the main string between the two values is harmless.
        aValue.datum = this.datum;

        // A translation array is rebuilt entry by entry from each entry's Datum and CultureID.
        AlfaTrValueArray trValueArray = transDatum as AlfaTrValueArray;
        if (trValueArray != null)
        {
          AlfaTrValueArray newTrValueArray = new AlfaTrValueArray();
          for (int i = 0; i < trValueArray.Count; i++)
          {
            newTrValueArray.Add(trValueArray[i].Datum, trValueArray[i].CultureID);
          }
          aValue.TranslatedDatum = newTrValueArray;
        }

        if (richTextDatum != null)
        {
          AlfaTrValueArray newRichTextArray = new AlfaTrValueArray();
          for (int i = 0; i < richTextDatum.Count; i++)
          {
            newRichTextArray.Add(richTextDatum[i].Datum, richTextDatum[i].CultureID);
          }
          aValue.RichTextDatum = newRichTextArray;
        }

      }
      catch (Exception)
      {
        // If copying throws, a new value is built with the four-argument constructor and aValue is
        // discarded.
        return new AlfaTextValue(SubType, (string)datum, transDatum
          , richTextDatum);
      }
      return aValue;
    }


    //--------------------------------------------------------------------------
    //==========================================================================
    public override AlfaValue GetCopy()
    {
      if (Defined() == false)
      {
        // An undefined value with rich text copies only the subtype and rich text; its
        // translations are not copied.
        if (RichTextDatum != null && RichTextDatum.Count > 0)
        {
          return new AlfaTextValue(this.SubType, null, null, richTextDatum);
        }

        return new AlfaTextValue();
      }
      AlfaTextValue vl = new AlfaTextValue();
      return CopyTo(vl);
    }

    //==========================================================================
    public override AlfaValue GetCopy(bool bCheckValueTranslationsForCopy)
    {
      if (!bCheckValueTranslationsForCopy)
      {
        return GetCopy();
      }
      if (Defined() == false)
      {
        AlfaTrValueArray arrVal = transDatum as AlfaTrValueArray;
        // Any non-null translation that is not an array counts, as does a non-empty array. An
        // empty string gives true here, and an empty array gives false.
        bool hasTranslations = transDatum != null && (arrVal == null || arrVal.Count != 0);
        if (!hasTranslations)
        {
          if (RichTextDatum != null && RichTextDatum.Count > 0)
          {
            return new AlfaTextValue(this.SubType, null, null, richTextDatum);
          }

          return new AlfaTextValue();
        }
      }
      AlfaTextValue vl = new AlfaTextValue();
      return CopyTo(vl);
    }

    //==========================================================================
    public override void GetFromBuffer(AlfaBuffer aBuffer)
    {
      // Clear resets translations and rich text, so sections the version does not include do not
      // keep values from before the read.
      Clear();
      SubType = (TextType)aBuffer.GetByte();
      byte itIsDefined = aBuffer.GetByte();
      if (itIsDefined != 0)
      {
        datum = aBuffer.GetString();
      }
      else
      {
        datum = null;
      }
      if (AlfaRunTimeEnv.AdbVersion >= 500)
      {
        // Versions 500 to 504 store the translation as a bare string with no tag byte.
        if (AlfaRunTimeEnv.AdbVersion < 505)
        {
          transDatum = aBuffer.GetString();
        }
      }
      if (AlfaRunTimeEnv.AdbVersion >= 505)
      {
        // From version 505 a tag selects the form: 0 means none, 1 means a string and 2 means an
        // array. Any other tag leaves the field as it was.
        itIsDefined = aBuffer.GetByte();
        if (itIsDefined == 0)
        {
          transDatum = null;
        }
        else if (itIsDefined == 1)
        {
          transDatum = aBuffer.GetString();
        }
        else if (itIsDefined == 2)
        {
          transDatum = new AlfaTrValueArray();
          ((AlfaTrValueArray)transDatum).GetFromBuffer(aBuffer);
        }
      }

      // The rich-text section is read only when the version is at least this value. Tag 0 clears
      // the rich text, tag 2 reads an array, and other tags leave it unchanged.
      if (AlfaRunTimeEnv.AdbVersion >= 10_11_00_00)
      {
        itIsDefined = aBuffer.GetByte();
        if (itIsDefined == 0)
        {
          richTextDatum = null;
        }
        else
        {
          if (itIsDefined == 2)
          {
            richTextDatum = new AlfaTrValueArray();
            richTextDatum.GetFromBuffer(aBuffer);
          }
        }
      }
    }

    //==========================================================================
    public override void GetFromStream(BinaryReader aReader)
    {
      SubType = (TextType)aReader.ReadByte();
      byte itIsDefined = aReader.ReadByte();
      if (itIsDefined != 0)
      {
        datum = aReader.ReadString();
      }
      else
      {
        datum = null;
      }
      if (AlfaRunTimeEnv.AdbVersion >= 500)
      {
        if (AlfaRunTimeEnv.AdbVersion < 505)
        {
          transDatum = aReader.ReadString();
        }
      }
      if (AlfaRunTimeEnv.AdbVersion >= 505)
      {
        itIsDefined = aReader.ReadByte();
        if (itIsDefined == 0)
        {
          transDatum = null;
        }
        else if (itIsDefined == 1)
        {
          transDatum = aReader.ReadString();
        }
        else if (itIsDefined == 2)
        {
          transDatum = new AlfaTrValueArray();
          ((AlfaTrValueArray)transDatum).GetFromStream(aReader);
        }
      }

      // This reader requires a version strictly above the threshold before it reads the rich-text
      // section.
      if (AlfaRunTimeEnv.AdbVersion > 10_11_00_00/* Internal version where TorlafenTextValue is serialized to save richText values */ )
      {
        itIsDefined = aReader.ReadByte();
        if (itIsDefined == 0)
        {
          richTextDatum = null;
        }
        else
        {
          if (itIsDefined == 2)
          {
            richTextDatum = new AlfaTrValueArray();
            richTextDatum.GetFromStream(aReader);
          }
        }
      }

    }

    //==========================================================================
    public override void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // The writer always emits the translation and rich-text sections, which matches the newest
      // reader layout.
      aBuffer.Put((byte)SubType);
      if (Defined())
      {
        aBuffer.Put((byte)1);
        aBuffer.Put((string)datum);
      }
      else
      {
        aBuffer.Put((byte)0);
      }
      // An empty string translation is written as tag 0, so it reads back as null.
      string str = transDatum as string;
      if (str != null && str != "")
      {
        aBuffer.Put((byte)1);
        aBuffer.Put(str);
      }
      else
      {
        AlfaTrValueArray arrVal = transDatum as AlfaTrValueArray;
        if (arrVal != null)
        {
          aBuffer.Put((byte)2);
          arrVal.PutIntoBuffer(aBuffer);
        }
        else
        {
          aBuffer.Put((byte)0);
        }
      }

      // A rich-text array is written with tag 2 even when it is empty.
      if (richTextDatum != null)
      {
        aBuffer.Put((byte)2);
        richTextDatum.PutIntoBuffer(aBuffer);
      }
      else
      {
        aBuffer.Put((byte)0);
      }
    }

    //==========================================================================
    public override void PutIntoStream(BinaryWriter aWriter)
    {
      aWriter.Write((byte)SubType);
      if (Defined())
      {
        aWriter.Write((byte)1);
        aWriter.Write((string)datum);
      }
      else
      {
        aWriter.Write((byte)0);
      }
      string str = transDatum as string;
      if (str != null && str != "")
      {
        aWriter.Write((byte)1);
        aWriter.Write(str);
      }
      else
      {
        AlfaTrValueArray arrVal = transDatum as AlfaTrValueArray;
        if (arrVal != null)
        {
          aWriter.Write((byte)2);
          arrVal.PutIntoStream(aWriter);
        }
        else
        {
          aWriter.Write((byte)0);
        }
      }

      if (richTextDatum != null)
      {
        aWriter.Write((byte)2);
        richTextDatum.PutIntoStream(aWriter);
      }
      else
      {
        aWriter.Write((byte)0);
      }

    }

    //==========================================================================
    public override void WriteXmlDatum(AlfaXmlWriter xmlWriter)
    {
      if (Defined())
      {
        // Only a defined main text is written as the Datum attribute.
        xmlWriter.WriteAttributeString("Datum", Datum);
      }
      // Only array translations reach XML, one child element per defined entry; a plain string
      // translation is not written.
      if (TranslatedDatum is AlfaTrValueArray)
      {
        AlfaTrValueArray arr = (AlfaTrValueArray)TranslatedDatum;
        for (int i = 0; i < arr.Count; i++)
        {
          if (arr[i].Defined())
          {
            arr[i].WriteXml(xmlWriter);
          }
        }
      }
      if (richTextDatum != null)
      {
        // Rich text goes inside its own wrapper element so ReadXmlDatum can tell it apart from
        // translations.
        xmlWriter.WriteStartElement("richTextDatum");

        foreach (AlfaTrValue trVal in richTextDatum)
        {
          if (trVal.Defined())
          {
            trVal.WriteXml(xmlWriter);
          }
        }

        xmlWriter.WriteEndElement();
      }
    }

    //==========================================================================
    public override void ReadXmlDatum(XmlReader xmlReader)
    {
      for (int i = 0; i < xmlReader.AttributeCount; i++)
      {
        xmlReader.MoveToAttribute(i);
        // Any of the three attribute names sets the main text; the last one present wins.
        if ((xmlReader.Name == "TextValue") || (xmlReader.Name == "Datum") || (xmlReader.Name == "Value"))
        {
          Datum = xmlReader.Value;
        }
      }
      xmlReader.MoveToElement();
      // A self-closing element has no child nodes, so translations and rich text stay as they
      // were.
      if (xmlReader.IsEmptyElement)
      {
        // Nothing else to read. This is for supporting backwards compatibility.
        return;
      }

      TranslatedDatum = new AlfaTrValueArray(); // We should create an array even
      // when no translations are
      // present because the Attribute
      // should be undefined if no
      // Language has been defined.
      AlfaTrValueArray arr = (AlfaTrValueArray)TranslatedDatum;
      // The loop reads children until the first end element, which closes this value's element
      // once nested readers have consumed their own ends.
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            switch (xmlReader.Name)
            {
              case "AlfaTrVal":
              case "AlfaTrValue":
                AlfaTrValue trVal = new AlfaTrValue();
                trVal.ReadXml(xmlReader);
                arr.Add(trVal);
                break;
              case "richTextDatum":
                // The helper reads up to and including the wrapper's end element, so this loop
                // does not stop at it.
                ReadXmlRichTextValuesArray(xmlReader);
                break;
            }
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    private void ReadXmlRichTextValuesArray(XmlReader xmlReader)
    {
      // The rich-text array is replaced, not merged, each time a wrapper element is met.
      richTextDatum = new AlfaTrValueArray();
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case XmlNodeType.Element:
            // Only the full element name is accepted here, unlike the translation reader, which
            // also takes the short name.
            if (xmlReader.Name == "AlfaTrValue")
            {
              var trVal = new AlfaTrValue();
              trVal.ReadXml(xmlReader);

              richTextDatum.Add(trVal);
            }
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }


    //--------------------------------------------------------------------------
    //==========================================================================
    public override int GetMemorySize()
    {
      // Each entry counts 4, plus 2 per character of a non-empty Datum.
      int getAlfaTrValueArraySize(AlfaTrValueArray anArray) =>
        anArray.Count * 4 +
        anArray.Cast<AlfaTrValue>().Where(el => !String.IsNullOrEmpty(el.Datum)).Sum(el => el.Datum.Length * 2);

      // For example, main text "abc" gives 16 + 3*2 = 22. A translation array holding "hi" and an
      // empty entry then adds 2*4 + 2*2 = 12, for 34 in total.
      int dataSize = 16;
      if (Defined())
      {
        dataSize += ((string)datum).Length * 2;
      }
      if (transDatum != null)
      {
        string str = transDatum as string;
        if (str != null && str != "")
        {
          dataSize += str.Length * 2;
        }
        else
        {
          AlfaTrValueArray arrVal = transDatum as AlfaTrValueArray;
          if (arrVal != null)
          {
            dataSize += getAlfaTrValueArraySize(arrVal);
          }
        }
      }
      if (richTextDatum != null)
      {
        dataSize += getAlfaTrValueArraySize(richTextDatum);
      }
      return dataSize;
    }
    //==========================================================================
    public override AlfaStrArray ToStringArray()
    {
      // With no main string, the base class decides the string form; otherwise the text is split
      // by SetFromText.
      if (Datum == null)
        return base.ToStringArray();
      AlfaStrArray strArray = new AlfaStrArray();
      strArray.SetFromText(Datum);
      return strArray;
    }
    //==========================================================================
    public override bool Equals(object obj)
    {
      // The base comparison runs first, so only values that pass it are compared field by field.
      if (!base.Equals(obj))
      {
        return false;
      }
      
      AlfaTextValue n_obj = obj as AlfaTextValue;
      if (n_obj == null)
      {
        return false;
      }

      // object.Equals compares the strings by value and treats two nulls as equal.
      if(!object.Equals(n_obj.datum, this.datum))
      {
        return false;
      }

      if(n_obj.TranslationDefined() != this.TranslationDefined())
      {
        return false;
      }

      // Entries are compared only when both sides hold translation arrays; for other combinations
      // the TranslationDefined check above is the only translation test.
      if (n_obj.TranslatedDatum is AlfaTrValueArray trObj)
      {
        if(this.TranslatedDatum is AlfaTrValueArray trobj){

          if(trObj.Count != trobj.Count)
          {
            return false;
          }

          for (int i = 0; i < trobj.Count; i++)
          {
            // Matching goes by culture, not by position, so two arrays with the same entries in a
            // different order are equal.
            var trValueElement = trObj.FindByCulture(trobj[i].CultureID);
            if(trValueElement == null) { return false; }
            
            if(trValueElement.Datum != trobj[i].Datum)
            {
              return false;
            }
          }
        }
      }

      AlfaTrValueArray otherRichTextValues = n_obj.richTextDatum;
      if (this.richTextDatum == null && otherRichTextValues == null)
      {
        return true;
      }
      else if (this.richTextDatum != null && otherRichTextValues != null)
      {
        // Both rich-text arrays are sorted by culture before the comparison, so entry order does
        // not matter, but culture and text must both match.
        var thisValue = this.richTextDatum.Cast<AlfaTrValue>().OrderBy(el => el.CultureID);
        var otherValue = otherRichTextValues.Cast<AlfaTrValue>().OrderBy(el => el.CultureID);
        return thisValue.SequenceEqual(otherValue, TrValueEqualityComparer);
      }

      // Exactly one side having rich text makes the values unequal.
      return false;
    }


    private class FullTrValueComparer : IEqualityComparer<AlfaTrValue>
    {
      public bool Equals(AlfaTrValue x, AlfaTrValue y)
      {
        // Two entries are equal only when both culture and text match exactly, using ordinal
        // string comparison.
        return x.CultureID == y.CultureID && string.Equals(x.Datum, y.Datum);
      }

      public int GetHashCode([DisallowNull] AlfaTrValue obj)
      {
        // A null Datum hashes like an empty string, so null and empty entries share a hash but
        // still compare unequal in Equals.
        return obj.CultureID.GetHashCode() ^ (obj.Datum ?? string.Empty).GetHashCode();
      }
    }
  }
}
