namespace AlfaCore
{
  using System;
  using System.Xml;
  using System.IO;
  using System.Text;
  using System.Collections;
  using QuanoLix;

  /// <summary>
  /// Class implements single profile instance access rights .
  /// </summary>
  public class AlfaIPRights : IAlfaXmlSerializable
  {
    #region IAlfaXmlSerializable Members

    /// <summary>
    /// XML element name for one profile's rights; ClassRights.ReadXml matches child elements
    /// against this constant, so both must change together.
    /// </summary>
    public const string XMLTAG = "AlfaProfileRights";

    /// <summary>
    /// XML element tag.
    /// </summary>
    public string XmlElementTag
    {
      get { return XMLTAG; }
    }

    #endregion

    /// <summary>
    /// Instance access rights.
    /// </summary>
    private AccessRights rights = AccessRights.None;

    /// <summary>
    /// User profile.
    /// </summary>
    private int iProfile;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public AlfaIPRights()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aRights">Access rignts.</param>
    /// <param name="aProfile">Profile.</param>
    public AlfaIPRights(AccessRights aRights, int aProfile)
    {
      rights = aRights;
      iProfile = aProfile;
    }

    /// <summary>
    /// Copy constructor. 
    /// </summary>
    /// <param name="ipr">Right copy instance.</param>
    public AlfaIPRights(AlfaIPRights ipr)
    {
      rights = ipr.Rights;
      iProfile = ipr.Profile;
    }

    /// <summary>
    /// Get/set access profile.
    /// </summary>
    public int Profile
    {
      get { return iProfile; }
      set { iProfile = value; }
    }

    /// <summary>
    /// Get/set access rights.
    /// </summary>
    public AccessRights Rights
    {
      get { return rights; }
      set { rights = value; }
    }

    /// <summary>
    /// Write instance into the buffer.
    /// </summary>
    /// <param name="aBuffer"></param>
    public void PutIntoBuffer (AlfaBuffer aBuffer)
    {
      // Binary layout is the profile as an int followed by the rights as a single byte;
      // GetFromBuffer and GetFromStream read in the same order, so the order here must not change.
      aBuffer.Put(iProfile);
      // Only the low eight bits of the rights survive this cast, so every flag that is stored must
      // fit in a byte.
      aBuffer.Put((byte)rights);
    }

    /// <summary>
    /// Write instance from the buffer.
    /// </summary>
    /// <param name="aBuffer"></param>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      iProfile = aBuffer.GetInt();
      rights = (AccessRights) aBuffer.GetByte();
    }

    /// <summary>
    /// Write instance into the stream.
    /// </summary>
    /// <param name="aWriter"></param>
    public void PutIntoStream(BinaryWriter aWriter)
    {
      // Same layout as PutIntoBuffer: the profile int first, then one rights byte.
      aWriter.Write(iProfile);
      aWriter.Write((byte)rights);
    }

    /// <summary>
    /// Read instance from the strem.
    /// </summary>
    /// <param name="aReader"></param>
    public void GetFromStream(BinaryReader aReader)
    {
      // Must mirror PutIntoStream exactly; reading the byte before the int would shift every
      // following record.
      iProfile = aReader.ReadInt32();
      rights = (AccessRights)aReader.ReadByte();
    }

    /// <summary>
    /// Read instance from XML.
    /// </summary>
    /// <param name="reader">Source reader.</param>
    public void ReadXml(XmlReader reader)
    {
      // Attributes are visited by index, so the order in which Profile and Rights appear in the
      // XML does not matter.
      for(int ii = 0; ii < reader.AttributeCount; ii++)
      {
        reader.MoveToAttribute(ii);
        string sKey = reader.Name;
        string sVal = reader.Value;

        // Attribute names are compared case-sensitively; an unknown attribute is ignored.
        if (sKey == AlfaTags.Profile)
        {
          // If the profile text is not a valid integer, the failure is only logged and the profile
          // keeps its previous value.
          try
          {
            iProfile = XmlConvert.ToInt32(sVal);
          }
          catch(Exception exp)
          {
            LogHelper.WriteDebug(LogSubjects.Core, exp.Message, exp);
          }
        }
        else if (sKey == AlfaTags.Rights)
        {
          try
          {
            // The attribute may hold a comma-separated list of rights names.
            AlfaStrArray rArray = new AlfaStrArray(sVal, ',');
            for (int i = 0; i < rArray.Count; i++)
            {
              AccessRights curr = (AccessRights) Enum.Parse(typeof(AccessRights), reader.Value, true);
              // Parsed flags are OR-ed into the current rights rather than replacing them, so
              // rights already set on this instance stay set.
              rights = rights | curr;
            }
          }
          catch(Exception expR)
          {
            LogHelper.WriteDebug (LogSubjects.Core, expR.Message, expR);
          }
        }
      }

      // Returns the reader to the element node so that the caller's loop continues from the
      // element and not from an attribute.
      reader.MoveToElement();
    }

    /// <summary>
    /// Write instance to XML writer.
    /// </summary>
    /// <param name="writer">Destiantion writer.</param>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);
      writer.WriteAttributeString(AlfaTags.Profile, XmlConvert.ToString(iProfile));
      string sRights = "";
      // NoAccess is tested before Master, so a value carrying NoAccess is written as NOACCESS even
      // when other flags are set.
      if ((rights & AccessRights.NoAccess) != 0)
      {
        sRights = "NOACCESS";
        writer.WriteAttributeString(AlfaTags.Rights, sRights);
        writer.WriteEndElement();
        return;
      }
      else if (rights == AccessRights.Master)
      {
        sRights = "MASTER";
        writer.WriteAttributeString(AlfaTags.Rights, sRights);
        writer.WriteEndElement();
        return;
      }
      if ((rights & AccessRights.Create) != 0)
      {
        sRights += "CREATE";
      }
      if ((rights & AccessRights.Delete) != 0)
      {
        if (sRights != "")
        {
          sRights += ",";
        }
        sRights += "DELETE";
      }
      if ((rights & AccessRights.Read) != 0)
      {
        if (sRights != "")
        {
          sRights += ",";
        }
        sRights += "READ";
      }
      if ((rights & AccessRights.SetRights) != 0)
      {
        if (sRights != "")
        {
          sRights += ",";
        }
        sRights += "SETRIGHTS";
      }

      // For all other combinations the attribute holds the numeric flag value, for example Read
      // alone becomes its integer value in text form.
      writer.WriteAttributeString(AlfaTags.Rights, XmlConvert.ToString((int)rights));
      writer.WriteEndElement();
    }
  }
  /// <summary>
  /// Array of single profile's instances access rights.
  /// </summary>
  public class AlfaInstRights : ArrayList
  {
    /// <summary>
    /// Instance reference.
    /// </summary>
    private AlfaReference reference = AlfaReference.Empty;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public AlfaInstRights()
    {
    }
    
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aRef">Instance reference.</param>
    public AlfaInstRights(AlfaReference aRef)
    {
      reference = aRef;
    }

    /// <summary>
    /// Copy constructor. 
    /// </summary>
    /// <param name="iRights">Rights copy instance.</param>
    public AlfaInstRights(AlfaInstRights iRights)
    {
      reference = iRights.reference;
      for(int ii = 0; ii < iRights.Count; ii++)
      {
        // Each entry is copied into a new AlfaIPRights, so changing a copied entry does not change
        // the source list.
        AlfaIPRights newIR = new AlfaIPRights(iRights[ii]);
        Add(newIR);
      }
    }

    /// <summary>
    /// Constructor from byte array.
    /// </summary>
    /// <param name="bt"></param>
    public AlfaInstRights(byte[] bt)
    {
      using (AlfaBuffer aBuf = new AlfaBuffer(bt))
      {
        // Reading starts at the beginning of the buffer; Rescan then drops any entries whose
        // rights are None.
        aBuf.Reset();
        GetFromBuffer(aBuf);
        Rescan();
      }
    }

    /// <summary>
    /// Reference of instance.
    /// </summary>
    public AlfaReference Reference
    {
      get { return reference; }
      set { reference = value; }
    }

    /// <summary>
    /// Add profile rights to array.
    /// </summary>
    /// <param name="aIPRights">Profile rights instance.</param>
    public void Add (AlfaIPRights aIPRights)
    {
      base.Add(aIPRights);
    }
    public AlfaIPRights this[int index]
    {
      get { return (AlfaIPRights)base[index]; }
      set { base[index] = value; }
    }

    /// <summary>
    /// Remove empty rights.
    /// </summary>
    public void Rescan()
    {
      // Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
      for(int ii = Count - 1; ii >= 0; ii--)
      {
        AlfaIPRights currIR = this[ii];
        if (currIR.Rights == AccessRights.None)
        {
          RemoveAt(ii);
        }
      }
    }

    /// <summary>
    /// Set/rewrite profile access rights.
    /// </summary>
    /// <param name="aProfile">Profile.</param>
    /// <param name="rights">Access rights.</param>
    public bool SetProfileRights(int aProfile, AccessRights rights)
    {
      for (int ii = 0; ii < Count; ii++)
      {
        AlfaIPRights currIR = this[ii];
        if (currIR.Profile == aProfile)
        {
          if (rights == AccessRights.None)
          {
            RemoveAt(ii);
          }
          else
          {
            currIR.Rights = rights;
          }
          return true;
        }
      }

      if (rights != AccessRights.None)
      {
        AlfaIPRights newIR = new AlfaIPRights(rights, aProfile);
        Add(newIR);
      }
      return true;
    }

    /// <summary>
    /// Remove profile (all instances) rights.
    /// </summary>
    /// <param name="aProfile">Profile.</param>
    public bool RemoveProfileRights(int aProfile)
    {
      bool bRemoved = false;
      // Walks backwards and removes every entry for the profile, including duplicates; returns
      // true if at least one was removed.
      for (int ii = Count - 1; ii >= 0; ii--)
      {
        if (this[ii].Profile == aProfile)
        {
          AlfaIPRights currIR = this[ii];
          RemoveAt(ii);
          bRemoved = true;
        }
      }
      return bRemoved;
    }

    /// <summary>
    /// Get profile instance rights.
    /// </summary>
    /// <param name="aProfile">Profile.</param>
    public AccessRights GetProfileRights(int aProfile)
    {
      // Profile 0 always gets Master, whatever the list holds.
      if (aProfile == 0)
      {
        return AccessRights.Master;
      }
      // An exact profile match takes priority over the default entry.
      for (int ii = 0; ii < Count; ii++)
      {
        AlfaIPRights currIR = this[ii];
        if (currIR.Profile == aProfile)
        {
          return currIR.Rights;
        }
      }
      // An entry with profile -1 acts as the default for profiles that have no entry of their own.
      for (int ii = 0; ii < Count; ii++)
      {
        if (this[ii].Profile == -1)
        {
          return this[ii].Rights;
        }
      }
      return AccessRights.None;
    }

    /// <summary>
    /// Copy array.
    /// </summary>
    /// <param name="iRights">Source array.</param>
    public AlfaInstRights Set(AlfaInstRights iRights)
    {
      // Replaces the contents: existing entries are cleared and the source entries are copied one
      // by one.
      Clear();
      reference = iRights.reference;
      for (int ii = 0; ii < iRights.Count; ii++)
      {
        AlfaIPRights newIR = new AlfaIPRights(iRights[ii]);
        Add(newIR);
      }
      return this;
    }

    /// <summary>
    /// Write array into the buffer.
    /// </summary>
    /// <param name="aBuffer"></param>
    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // Layout is the reference, then the entry count, then each entry; GetFromBuffer reads in the
      // same order.
      reference.PutIntoBuffer (aBuffer);

      int iCount = Count;
      aBuffer.Put(iCount);
      for(int i = 0; i < iCount; i++)
      {
        this[i].PutIntoBuffer(aBuffer);
      }
    }

    /// <summary>
    /// Read array from  the buffer.
    /// </summary>
    /// <param name="aBuffer"></param>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      // Existing entries are discarded before reading, so the list holds exactly what the buffer
      // contains.
      Clear();
      reference.GetFromBuffer(aBuffer);
      int iCount = aBuffer.GetInt();
      for(int i = 0; i < iCount; i++)
      {
        // Each entry starts as None for profile 0 and is then overwritten by the data read from
        // the buffer.
        AlfaIPRights newIR = new AlfaIPRights(AccessRights.None, 0);
        newIR.GetFromBuffer(aBuffer);
        Add(newIR);
      }
    }

    /// <summary>
    /// Write array into  the stream.
    /// </summary>
    /// <param name="aWriter"></param>
    public void PutIntoStream(BinaryWriter aWriter)
    {
      reference.PutIntoStream(aWriter);

      int iCount = Count;
      aWriter.Write(iCount);
      for(int i = 0; i < iCount; i++)
      {
        this[i].PutIntoStream(aWriter);
      }
    }

    /// <summary>
    /// Read array from the stream.
    /// </summary>
    /// <param name="aReader"></param>
    public void GetFromStream(BinaryReader aReader)
    {
      // Mirrors PutIntoStream: the reference, then the count, then the entries.
      Clear();
      reference.GetFromStream(aReader);
      int iCount = aReader.ReadInt32();
      for(int i = 0; i < iCount; i++)
      {
        AlfaIPRights newIR = new AlfaIPRights(AccessRights.None, 0);
        newIR.GetFromStream(aReader);
        Add(newIR);
      }
    }



    /// <summary>
    /// Get array as bytes.
    /// </summary>
    /// <returns></returns>
    public byte[] GetBytes()
    {
      // An empty list produces null instead of a byte array, so the reference is not serialized in
      // that case; callers must handle null.
      if (Count == 0) return null;

      using (AlfaBuffer aBuf = new AlfaBuffer())
      {
        PutIntoBuffer(aBuf);

        // The size is taken before Reset, because Reset moves the position back to the start and
        // GetBytes then reads that many bytes.
        int iSize = aBuf.Size;
        aBuf.Reset();

        return aBuf.GetBytes(iSize);
      }

    }
  }
  /// <summary>
  /// Class implements rights for single class of instances.
  /// </summary>
  public class ClassRights :
    IAlfaXmlSerializable,
    IComparable
  {
    #region IAlfaXmlSerializable Members

    public const string XMLTAG = "AlfaClassRights";

    /// <summary>
    /// XML element tag.
    /// </summary>
    public string XmlElementTag
    {
      get { return XMLTAG; }
    }

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public ClassRights()
    {
    }
    
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aClassName">Name of instance class.</param>
    public ClassRights(string aClassName)
    {
      className = aClassName;
    }
    
    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="aClassRights">Object for copying.</param>
    public ClassRights(ClassRights aClassRights)
    {
      Set(aClassRights);
    }

    /// <summary>
    /// Copy data from another object.
    /// </summary>
    /// <param name="aClassRights">Object for copying.</param>
    public void Set(ClassRights aClassRights)
    {
      className = aClassRights.className;
      // The entries are copied into the existing rights list, so this object keeps its own list.
      rights.Set(aClassRights.rights);
    }

    /// <summary>
    /// Name of instance class.
    /// </summary>
    private string className = "";

    /// <summary>
    /// Rights for single profile.
    /// </summary>
    private AlfaInstRights rights = new AlfaInstRights();

    /// <summary>
    /// Get/set rights for all instanes.
    /// </summary>
    public AlfaInstRights Rights
    {
      get { return rights; }
      set { rights = value; }
    }

    /// <summary>
    /// Get/set name of instance class.
    /// </summary>
    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }

    /// <summary>
    /// Compare data with another object.
    /// </summary>
    public override bool Equals(object obj)
    {
      // A plain string is compared with the class name using case-sensitive ordinal comparison;
      // any other object is equal only if it is this same instance.
      if (obj is string)
      {
        return className.Equals((string)obj);
      }
      return (obj == this);
    }

    /// <summary>
    /// Get unique number of object.
    /// </summary>
    public override int GetHashCode()
    {
      // The hash depends on the class name, so changing ClassName while the object is stored in a
      // hashed collection makes it impossible to find there.
      return className.GetHashCode();
    }

    /// <summary>
    /// Compare data with another object.
    /// </summary>
    public int CompareTo(object obj)
    {
      // Class names are compared with string.CompareTo, which is culture-sensitive, unlike Equals.
      if (obj is string)
      {
        return className.CompareTo((string)obj);
      }
      else if (obj is ClassRights)
      {
        ClassRights cr = (ClassRights)obj;
        return className.CompareTo(cr.ClassName);
      }
      // Objects that are neither a string nor a ClassRights always sort before this one.
      return -1;
    }

    /// <summary>
    /// Write data into the buffer.
    /// </summary>
    /// <param name="aBuffer">Destination buffer.</param>
    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      // The class name comes before the rights list; GetFromBuffer relies on this order.
      aBuffer.Put(className);
      rights.PutIntoBuffer(aBuffer);
    }

    /// <summary>
    /// Read data from the buffer.
    /// </summary>
    /// <param name="aBuffer">Source buffer.</param>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      className = aBuffer.GetString();
      rights.GetFromBuffer(aBuffer);
    }

    /// <summary>
    /// Write data into the strem.
    /// </summary>
    /// <param name="aWriter"></param>
    public void PutIntoStream(BinaryWriter aWriter)
    {
      aWriter.Write(className);
      rights.PutIntoStream(aWriter);
    }

    /// <summary>
    /// Read data from the stream.
    /// </summary>
    /// <param name="aReader"></param>
    public void GetFromStream(BinaryReader aReader)
    {
      className = aReader.ReadString();
      rights.GetFromStream(aReader);
    }

    #region IAlfaXmlSerializable Members

    /// <summary>
    /// Read data from XML.
    /// </summary>
    /// <param name="reader">Source XML reader.</param>
    public void ReadXml(XmlReader reader)
    {
      for(int ii = 0; ii < reader.AttributeCount; ii++)
      {
        reader.MoveToAttribute(ii);
        string sKey = reader.Name;
        string sVal = reader.Value;
        if (sKey == AlfaTags.ClassName)
        {
          className = sVal;
        }
      }
      reader.MoveToElement();
      // An empty element has no children, so it returns early and the existing rights are left
      // untouched.
      if (reader.IsEmptyElement)
      {
        return;
      }

      // Rights are cleared only when child elements follow, and reading stops at the first end
      // element, which is this element's closing tag.
      rights.Clear();
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            if (reader.Name == AlfaIPRights.XMLTAG)
            {
              // Child elements with any other name are skipped.
              AlfaIPRights newIR = new AlfaIPRights();
              newIR.ReadXml(reader);
              rights.Add(newIR);
            }
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    /// <summary>
    /// Write data into XML.
    /// </summary>
    /// <param name="writer">Destination XML writer.</param>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);
      writer.WriteAttributeString(AlfaTags.ClassName, className);
      for(int ii = 0; ii < rights.Count; ii++)
      {
        rights[ii].WriteXml(writer);
      }
      writer.WriteEndElement();
    }

    #endregion
  }
  /// <summary>
  /// Class implements array of rights for each instance class.
  /// </summary>
  public class ClassRightsArray : AlfaObjectArray, IAlfaXmlSerializable
  {
    #region IAlfaXmlSerializable Members

    public new const string XMLTAG = "AlfaClassRightsArray";

    /// <summary>
    /// XML element tag.
    /// </summary>
    public string XmlElementTag
    {
      get { return XMLTAG; }
    }

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public ClassRightsArray() : base() { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aSize">Array starting size.</param>
    public ClassRightsArray(int aSize) : base(aSize) { }

    /// <summary>
    /// Get array element by index.
    /// </summary>
    public new ClassRights this[int index]
    {
      get { return (ClassRights)base[index]; }
      set { base[index] = value; }
    }

    /// <summary>
    /// Find class rights for instance with specific class.
    /// </summary>
    public ClassRights Find(string aClassName)
    {
      // Lookup by name relies on ClassRights.Equals accepting a string.
      int index = IndexOf(aClassName);
      if (index < 0)
      {
        return null;
      }
      return this[index];
    }

    /// <summary>
    /// Add to array if it is unique.
    /// </summary>
    /// <param name="aClassRights">New element instance.</param>
    public bool Adjoin(ClassRights aClassRights)
    {
      // Uniqueness is decided by ClassRights.Equals, which compares a ClassRights only with
      // itself, so a different object with the same class name is still added.
      if (IndexOf(aClassRights) == - 1)
      {
        base.Add(aClassRights);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Copy from other array.
    /// </summary>
    /// <param name="anArray">Source array.</param>
    public void Set(ClassRightsArray anArray)
    {
      // Makes a copy of each element, so later changes to the source array do not affect this one.
      Clear();
      for (int ii = 0; ii < anArray.Count; ii++)
      {
        ClassRights newCR = new ClassRights(anArray[ii]);
        Add(newCR);
      }
    }

    /// <summary>
    /// Write data into the buffer.
    /// </summary>
    /// <param name="aBuffer">Destination buffer.</param>
    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      int iCount = Count;
      aBuffer.Put(iCount);
      for(int i = 0; i < iCount; i++)
      {
        this[i].PutIntoBuffer(aBuffer);
      }
    }

    /// <summary>
    /// Read data from the buffer.
    /// </summary>
    /// <param name="aBuffer">Source buffer.</param>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      // Existing elements are discarded; the count read first says how many ClassRights records
      // follow.
      Clear();
      int iCount = aBuffer.GetInt();
      for(int i = 0; i < iCount; i++)
      {
        ClassRights introArray = new ClassRights();
        introArray.GetFromBuffer(aBuffer);
        Add(introArray);
      }
    }

    /// <summary>
    /// Write data into the strem.
    /// </summary>
    /// <param name="aWriter"></param>
    public void PutIntoStream(BinaryWriter aWriter)
    {
      int iCount = Count;
      aWriter.Write(iCount);
      for(int i = 0; i < iCount; i++)
      {
        this[i].PutIntoStream(aWriter);
      }
    }

    /// <summary>
    /// Read data from the stream.
    /// </summary>
    /// <param name="aReader"></param>
    public void GetFromStream(BinaryReader aReader)
    {
      Clear();
      int iCount = aReader.ReadInt32();
      for(int i = 0; i < iCount; i++)
      {
        ClassRights newIR = new ClassRights();
        newIR.GetFromStream(aReader);
        Add(newIR);
      }
    }

    /// <summary>
    /// Remove emty array elements.
    /// </summary>
    public void Rescan()
    {
      // Drops entries with None rights inside each class, then drops any class left with no
      // entries; both loops walk backwards so RemoveAt does not skip elements.
      for(int ii = Count - 1; ii >= 0; ii--)
      {
        ClassRights rCondition = this[ii];
        for(int j = rCondition.Rights.Count - 1; j >= 0; j--)
        {
          if (rCondition.Rights[j].Rights == AccessRights.None)
            rCondition.Rights.RemoveAt(j);
        }

        if (rCondition.Rights.Count == 0)
          RemoveAt(ii);
      }
    }

    /// <summary>
    /// Load list from instance properties.
    /// </summary>
    /// <param name="anInst">Source instance.</param>
    public void ReadFromInstance(AlfaInstance anInst)
    {
      AlfaTextValue tv = anInst.GetTextValue("CONTENT");
      // When CONTENT is missing or undefined, the current contents are kept instead of being
      // cleared.
      if (tv == null || tv.Defined() == false)
        return;

      Clear();
      XmlTextReader reader = null;
      try
      {
        // The text is encoded as UTF-8 to match the encoding used by SaveIntoInstance.
        MemoryStream strmReader = new MemoryStream(1024);
        byte[] mes = Encoding.UTF8.GetBytes (tv.Datum);
        strmReader.Write(mes, 0, mes.Length);
        strmReader.Seek(0, SeekOrigin.Begin);

        reader = new XmlTextReader (strmReader);
        // Turning off the resolver stops DTDs and external entities from being fetched while the
        // XML is parsed.
        reader.XmlResolver = null;
        // ReadXml returns at the first end element, which is the closing tag of the array element.
        ReadXml (reader);
      }
      finally
      {
        if (reader != null)
          reader.Close();
      }
    }

    /// <summary>
    /// Save into the instance.
    /// </summary>
    /// <param name="anInst">Destination instance.</param>
    public void SaveIntoInstance(AlfaInstance anInst)
    {
      MemoryStream strmWriter = new MemoryStream(1024);
      AlfaXmlWriter tw = new AlfaXmlWriter(strmWriter, Encoding.UTF8);
      WriteXml(tw);
      // Flush before reading so that all written XML is in the stream; the position is then reset
      // to 0 so the reader starts at the beginning.
      tw.Flush();
      strmWriter.Position = 0;
      string sData = new StreamReader (strmWriter, Encoding.UTF8).ReadToEnd();
      anInst.PutValue ("CONTENT", sData);
      tw.Close();
    }

    #region IAlfaXmlSerializable Members

    /// <summary>
    /// Read data from XML.
    /// </summary>
    /// <param name="reader">Source XML reader.</param>
    public void ReadXml(XmlReader reader)
    {
      // Reads until the first end element; ClassRights elements are added, and other elements are
      // skipped.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            if (reader.Name == ClassRights.XMLTAG)
            {
              ClassRights newCR = new ClassRights();
              newCR.ReadXml(reader);
              Add(newCR);
            }
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    /// <summary>
    /// Write data into XML.
    /// </summary>
    /// <param name="writer">Destination XML writer.</param>
    public void WriteXml(AlfaXmlWriter writer)
    {
      // The wrapper element is required, because ReadXml uses its closing tag to know where to
      // stop.
      writer.WriteStartElement(XMLTAG);
      for (int ii = 0; ii < Count; ii++)
      {
        this[ii].WriteXml(writer);
      }
      writer.WriteEndElement();
    }

    #endregion
  }
}
