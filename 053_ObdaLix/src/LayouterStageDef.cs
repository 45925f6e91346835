/*
 * Base of the layouter definitions, set up as a template. The public ReadXml, WriteXml and buffer
 * methods drive the work, and subclasses fill in the virtual hooks for copying, resetting and
 * handling attributes and child elements.
 */
using System.Xml;

using QuanoLix;

namespace ObdaLix
{
  public class LayouterStageDef
  {
    public LayouterStageDef() { }

    #region LayouterStageDef XMLTAG contants
    public const string XMLTAG = "LayouterStageDef";
    #endregion LayouterStageDef XMLTAG contants

    #region LayouterStageDef XmlSerialization
    public virtual void Set(LayouterStageDef aDef) { }

    public virtual void Reset() { }

    /// <summary>
    /// Resetting here gives derived overrides, which call base first, a clean start before they
    /// read their values.
    /// </summary>
    public virtual void GetFromBuffer(AlfaBuffer aBuffer)
    {
      Reset();
    }

    public virtual void PutIntoBuffer(AlfaBuffer aBuffer)
    {
    }

    /// <summary>
    /// Resets first so that absent attributes keep their defaults. Then passes every attribute to
    /// ReadAttribute and each child element to ReadElement, stopping at the first end tag it meets.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
      Reset();

      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);

        ReadAttribute(reader);
      }
      reader.MoveToElement();

      if (reader.IsEmptyElement)
        return;

      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            ReadElement(reader);
            break;

          case XmlNodeType.EndElement: return;
        }
      }
    }

    public virtual void WriteXml(AlfaXmlWriter writer)
    {
      // The element name is the XMLTAG constant declared on the runtime type, so each subclass
      // writes its own tag.
      writer.WriteStartElement(ObdaLixDescr.GetXMLTAG(this));

      WriteAttributes(writer);
      WriteElements(writer);

      writer.WriteEndElement();
    }

    protected virtual void ReadAttribute(XmlReader reader)
    {
    }

    protected virtual void ReadElement(XmlReader reader)
    {
    }

    protected virtual void WriteAttributes(AlfaXmlWriter writer)
    {
    }

    protected virtual void WriteElements(AlfaXmlWriter writer)
    {
    }

    #endregion LayouterStageDef XmlSerialization

    public override string ToString()
    {
      string str = "";

      return str;
    }
  }
}
