/*
 * Names a class and a list of its properties, optionally with a master class, and moves them
 * through a buffer, a binary stream and XML. The buffer and stream pairs write and read the same
 * fields in the same order: master class name, class name, property names, then the foreign key
 * flag. XML carries only the names, not the flag.
 */
using QuanoLix;
using System.IO;
using System.Xml;

namespace AlfaCore
{
  public class IntegrityInfo
  {
    private bool asForignKey = false;
    private string masterClassName = "";
    private string className = "";
    /// <summary>
    /// The list is refilled but never replaced, so PropNames always returns the same list.
    /// </summary>
    private AlfaStrArray propNames = new AlfaStrArray();

    public IntegrityInfo()
    { }

    public IntegrityInfo(string aClassName, string aPropName)
    {
      className = aClassName;
      propNames.Add(aPropName);
    }

    public IntegrityInfo(string aClassName, AlfaStrArray aPropNames)
    {
      className = aClassName;
      propNames.Set(aPropNames);
    }

    public string MasterClassName
    {
      get { return masterClassName; }
      set { masterClassName = value; }
    }
    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }
    public AlfaStrArray PropNames
    {
      get { return propNames; }
    }
    /// <summary>
    /// Left out of JSON and XML, but kept in the buffer and stream forms.
    /// </summary>
    [Newtonsoft.Json.JsonIgnoreAttribute]
    public bool AsForignKey
    {
      get { return asForignKey; }
      set { asForignKey = value; }
    }

    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      aBuffer.Put(masterClassName);
      aBuffer.Put(className);
      propNames.PutIntoBuffer(aBuffer);
      aBuffer.Put(asForignKey);
    }
    public void PutIntoStream(BinaryWriter aWriter)
    {
      aWriter.Write(masterClassName);
      aWriter.Write(className);
      propNames.PutIntoStream(aWriter);
      aWriter.Write(asForignKey);
    }
    /// <summary>
    /// The master class name is read only when AdbVersion is at least 603. Below that, reading
    /// starts with the class name and masterClassName keeps its current value; the same rule holds
    /// in GetFromStream.
    /// </summary>
    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      if (AlfaRunTimeEnv.AdbVersion >= 603)
        masterClassName = aBuffer.GetString();
      className = aBuffer.GetString();
      propNames.GetFromBuffer(aBuffer);
      asForignKey = aBuffer.GetBoolean();
    }
    public void GetFromStream(BinaryReader aReader)
    {
      if (AlfaRunTimeEnv.AdbVersion >= 603)
        masterClassName = aReader.ReadString();
      className = aReader.ReadString();
      propNames.GetFromStream(aReader);
      asForignKey = aReader.ReadBoolean();
    }

    virtual public void ReadXml(XmlReader reader)
    {
      // Attributes may come in any order, and unknown ones are ignored. PropertyNames is split on
      // commas.
      for (int nAttr = 0; nAttr < reader.AttributeCount; nAttr++)
      {
        reader.MoveToAttribute(nAttr);
        if (reader.Name.CompareTo("MasterClassName") == 0)
        {
          masterClassName = reader.Value;
        }
        else if (reader.Name.CompareTo("ClassName") == 0)
        {
          className = reader.Value;
        }
        else if (reader.Name.CompareTo("PropertyNames") == 0)
        {
          propNames.Set(reader.Value, ',');
        }
      }
      // Returns the reader to the element so that IsEmptyElement refers to it rather than to the
      // last attribute.
      reader.MoveToElement();

      if (reader.IsEmptyElement)
        return;

      // Skips any content up to the first end element.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement)
          break;
      }
    }

    virtual public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("IntegrityInfo");
      // An empty master class name writes no attribute, so reading it back leaves masterClassName
      // unchanged.
      if (!string.IsNullOrEmpty(masterClassName))
        xmlWriter.WriteAttributeString("MasterClassName", masterClassName);
      xmlWriter.WriteAttributeString("ClassName", className);
      xmlWriter.WriteAttributeString("PropertyNames", propNames.ToCommaString());
      xmlWriter.WriteEndElement();
    }

    public override string ToString()
    {
      string strToReturn = masterClassName;
      // The master name and its trailing space appear only when it is non-empty.
      if (strToReturn != "")
        strToReturn += " ";
      strToReturn += className + " " + propNames.ToCommaString();
      return strToReturn;
    }
  }
}
