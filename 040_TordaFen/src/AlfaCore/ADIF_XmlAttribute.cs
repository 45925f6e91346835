/*
 * Holds one name/value pair that is read from and written to an XmlAttribute element;
 * ADIF_Attribute keeps a list of these pairs.
 */
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Class descs ADIF Import XmlAttribute
	/// </summary>
	public class ADIF_XmlAttribute: QuanoLix.IAlfaXmlSerializable
	{

    public const string XMLTAG = "XmlAttribute";
    public string XmlElementTag 
    {
      get
      {
        return XMLTAG;
      }
    }

    #region Construction

    public ADIF_XmlAttribute() : base()
    {
    }
    
    /// <summary>
    /// Formats the pair as name="value" without escaping; Name "lang" and Value "de" give
    /// lang="de".
    /// </summary>
    public override string ToString()
    {
      return name + "=\"" + value + "\"";
    }
    
    #endregion

    #region Public Properties

    private string name = "";
    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }

    private string value = "";
    public string Value
    {
      get
      {
        return this.value;
      }
      set
      {
        this.value = value;
      }
    }
    #endregion

    #region ITorlafenXmlSerializable Members

    /// <summary>
    /// Takes Name and Value from the element's attributes, then skips any content up to the first
    /// end tag. Attributes not present keep their current values.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        switch (reader.Name)
        {
          case "Name":
            name = reader.Value;
            break;
          case "Value":
            this.value = reader.Value;
            break;
        }
      }

      reader.MoveToElement();
      if (reader.IsEmptyElement) return;

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement)
        {
          return;
        }
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      WriteXml(writer, XMLTAG);
    }

    /// <summary>
    /// Both attributes are always written, even when empty.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer, string anXmlTag)
    {
      writer.WriteStartElement(anXmlTag);
      writer.WriteAttributeString("Name", name);
      writer.WriteAttributeString("Value", value);
      writer.WriteEndElement();
    }
    #endregion

  } // ADIF_XmlAttribute
}
