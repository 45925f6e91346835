/*
 * Holds a line cap's style and size and moves them between an AlfaBuffer stream and XML
 * attributes. GetFromBuffer must read exactly what PutIntoBuffer writes, in the same order: a
 * version integer, then the style and the size as integers.
 */
using System;
using System.Xml;

namespace QuanoLix
{
  public class DiagramLineCapInfo
  {
    DiagramLineCap style;
    /// <summary>
    /// Starts at Middle, the same value Reset restores, so a new instance and a reset one agree.
    /// </summary>
    DiagramLineCapSize size = DiagramLineCapSize.Middle;

    public DiagramLineCap Style
    {
      get { return this.style; }
      set { this.style = value; }
    }

    public DiagramLineCapSize Size
    {
      get { return this.size; }
      set { this.size = value; }
    }

    public void Reset()
    {
      this.style = DiagramLineCap.None;
      this.size = DiagramLineCapSize.Middle;
    }

    public void PutIntoBuffer(AlfaBuffer buffer)
    {
      // The version is written first but GetFromBuffer reads it and discards it, so changing it
      // has no effect on reading.
      int Version = 500;

      buffer.Put(Version);

      buffer.Put((int)style);
      buffer.Put((int)size);
    }

    public void ReadXmlAttributes(XmlReader reader)
    {
      // Resetting first means a missing attribute, or one Enum.Parse cannot read, leaves None or
      // Middle in place rather than a value from an earlier read.
      Reset();

      string attrib = reader.GetAttribute("Style");
      if (attrib != null)
      {
        try
        {
          this.style = (DiagramLineCap)Enum.Parse(typeof(DiagramLineCap), attrib);
        }
        catch { }
      }

      attrib = reader.GetAttribute("Size");
      if (attrib != null)
      {
        try
        {
          this.size = (DiagramLineCapSize)Enum.Parse(typeof(DiagramLineCapSize), attrib);
        }
        catch { }
      }
    }


    public void WriteXmlAttributes(AlfaXmlWriter writer)
    {
      writer.WriteAttributeString("Style", this.style.ToString());
      writer.WriteAttributeString("Size", this.size.ToString());
    }

    public void GetFromBuffer(AlfaBuffer buffer)
    {
      buffer.GetInt();

      this.style = (DiagramLineCap)buffer.GetInt();
      this.size = (DiagramLineCapSize)buffer.GetInt();
    }

    public void Set(DiagramLineCapInfo anArrow)
    {
      this.style = anArrow.style;
      this.size = anArrow.size;
    }

    public override string ToString()
    {
      return style + ", " + size;
    }

  }
}
