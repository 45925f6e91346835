/*
 * Carries the parameters for opening a diagram: its reference, a show flag and an OpenMode. It
 * converts to and from a comma-separated string through ToString and Set, and to and from a
 * DiagramOpenInfo XML element through WriteXml and ReadXml.
 */
using System;
using System.Xml;

namespace QuanoLix
{
  // Information for diagram open operaion
  public class AlfaDiagramOpenInfo
  {
    /// <summary>
    /// DiagramDesign through WFDesign take the values 0 to 3, so Mode is DiagramDesign when it was
    /// never set.
    /// </summary>
    public enum OpenMode { DiagramDesign, LayoutEditor, ShapeDesign, WFDesign, Report = 4, Plain = 5,
    };

    public OpenMode Mode { get; set; }

    private AlfaReference diagramRef = AlfaReference.Empty;           // Diagram
    private bool bShowMode;                                           // Show mode

    // Construction, destruction
    // -------------------------
    public AlfaDiagramOpenInfo() { }
    public AlfaDiagramOpenInfo(string infoSource) { Set(infoSource); }
    public AlfaDiagramOpenInfo(AlfaReference aDiagramRef, bool aShowMode)
    {
      diagramRef = aDiagramRef;
      bShowMode = aShowMode;
    }

    // Access methods
    // --------------
    public AlfaReference DiagramRef
    {
      get { return diagramRef; }
      set { diagramRef = value; }
    }

    public bool ShowMode
    {
      get { return bShowMode; }
      set { bShowMode = value; }
    }

    public override string ToString()
    {
      // Produces reference, flag and mode, the three items Set reads back; the flag text is True
      // or False.
      return diagramRef.ToString() + "," + System.Convert.ToString(bShowMode) + ", " + Mode.ToString();
    }
    public void Set(string infoSource)
    {
      AlfaStrArray lst = new AlfaStrArray(infoSource, ',');
      // Fewer than two items leaves the reference and flag unchanged. A missing or unparsable
      // third item leaves Mode unchanged.
      if (lst.Count >= 2)
      {
        diagramRef = new AlfaReference(lst[0]);
        bShowMode = System.Convert.ToBoolean(lst[1]);
      }

      AlfaDiagramOpenInfo.OpenMode openMode;
      // Enum.TryParse also accepts numeric text, so "4" sets Report.
      if (lst.Count > 2 && Enum.TryParse(lst[2], out openMode))
        Mode = openMode;
    }

    // Read xml. Reader must be just on first element  <DiagramOpenInfo ...>
    public void ReadXml(XmlReader reader)
    {
      string s = reader.GetAttribute("DiagramRef");
      if (s != null) diagramRef = new AlfaReference(s);

      s = reader.GetAttribute("ShowMode");
      if (s != null) bShowMode = XmlConvert.ToBoolean(s);

      // Mode is optional here too. An unrecognised name keeps the current Mode instead of
      // throwing, unlike a bad ShowMode value, which makes XmlConvert.ToBoolean throw.
      s = reader.GetAttribute("Mode");
      AlfaDiagramOpenInfo.OpenMode openMode;
      if (s != null && Enum.TryParse(s, out openMode))
        Mode = openMode;
    }

    // Write xml.
    // Method write elements <DiagramOpenInfo ...>...<\DiagramOpenInfo>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement("DiagramOpenInfo");

      writer.WriteAttributeString("DiagramRef", diagramRef.ToString());
      writer.WriteAttributeString("ShowMode", XmlConvert.ToString(bShowMode));
      writer.WriteAttributeString("Mode", Mode.ToString());

      writer.WriteEndElement();                         // DiagramOpenInfo
    }

  }// class TorlafenDiagramOpenInfo
} // namespace QuanoLix
