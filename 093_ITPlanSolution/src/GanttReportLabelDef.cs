/*
 * Holds a Gantt label's settings as five strings and persists them as attributes of a single
 * GanttReportLabelDef XML element. Attribute names come from nameof, so renaming a property also
 * renames its XML attribute and breaks reading older files. ReadXml only assigns properties whose
 * attributes are present, so on a new instance any value not written stays an empty string.
 */
#nullable enable
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System.Xml;
using ITPlanSolution;
using Lucene.Net.Documents;
using Lucene.Net.Util;

namespace ITPlanSolution;

public class GanttReportLabelDef
{
  public const string XMLTAG = "GanttReportLabelDef";
  
  public string LabelTextColumn { get; set; } = string.Empty;
  public string LabelForeColorColumn { get; set; } = string.Empty;
  public string LabelBackgroundColorColumn { get; set; } = string.Empty;
  public string LabelBorderColorColumn { get; set; } = string.Empty;
  public string LabelHeight { get; set; } = string.Empty;


  public void ReadXml(XmlReader reader)
  {
    // Walks attributes by index and ignores names other than the five known ones. The reader is
    // left on the last attribute rather than moved back to its element.
    for (var i = 0; i < reader.AttributeCount; i++)
    {
      reader.MoveToAttribute(i);
      switch (reader.Name)
      {
        case nameof(LabelTextColumn):
          LabelTextColumn = reader.Value;
          break;
        
        case nameof(LabelForeColorColumn):
          LabelForeColorColumn = reader.Value;
          break;
        
        case nameof(LabelBackgroundColorColumn):
          LabelBackgroundColorColumn = reader.Value;
          break;

        case nameof(LabelBorderColorColumn):
          LabelBorderColorColumn = reader.Value;
          break;

        case nameof(LabelHeight):
          LabelHeight = reader.Value;
          break;
      }
    }
  }
  
  public void WriteXml(AlfaXmlWriter xmlWriter)
  {
    // Writes one complete element, closed below; the caller owns the surrounding document.
    xmlWriter.WriteStartElement(XMLTAG);

    // Empty values are skipped, so an empty setting and a missing attribute read back the same
    // way.
    if (!LabelTextColumn.IsEmptyOrNull())
      xmlWriter.WriteAttributeString(nameof(LabelTextColumn), LabelTextColumn);
    
    if (!LabelForeColorColumn.IsEmptyOrNull())
      xmlWriter.WriteAttributeString(nameof(LabelForeColorColumn), LabelForeColorColumn);
    
    if (!LabelBackgroundColorColumn.IsEmptyOrNull())
      xmlWriter.WriteAttributeString(nameof(LabelBackgroundColorColumn), LabelBackgroundColorColumn);
    
    if (!LabelBorderColorColumn.IsEmptyOrNull())
      xmlWriter.WriteAttributeString(nameof(LabelBorderColorColumn), LabelBorderColorColumn);
    
    if (!LabelHeight.IsEmptyOrNull())
      xmlWriter.WriteAttributeString(nameof(LabelHeight), LabelHeight);

    xmlWriter.WriteEndElement();
  }
}
