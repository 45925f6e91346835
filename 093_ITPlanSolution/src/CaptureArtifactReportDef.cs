/*
 * Holds the name of the editable class-view report linked to a capture report, stores it as one
 * XML attribute, and builds the list of names offered for it.
 */
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace ITPlanSolution
{
  public class CaptureArtifactReportDef : IAlfaXmlSerializable
  {
    public const string XMLTAG = @"CaptureArtifactReportDef";

    public string XmlElementTag { get { return XMLTAG; } }

    public string EditableClassViewReportName { get; set; } = string.Empty;

    private string[] _editableClassViewReportCandidatesDesignTime;

    /// <summary>
    /// Candidates are an empty entry followed by the names of editable class-view reports in sorted
    /// order. ??= caches the array on the first call, so later calls return it without consulting
    /// aMs again.
    /// </summary>
    public string[] GetEditableClassViewReportCandidates(AlfaModelSource aMs) =>
      _editableClassViewReportCandidatesDesignTime ??= string.Empty
        .ToEnumerable()
        .Concat(aMs.ReportManager.Reports.Cast<AlfaReport>()
                   .Where(r => r.IsEditableClassViewReport)
                   .Select(r => r.Name)
                   .OrderBy(n => n))
        .ToArray();

    public void ReadXml(XmlReader reader) {
      for (int i = 0; i < reader.AttributeCount; i++) {
        reader.MoveToAttribute(i);
        if (reader.Name == "EditableClassViewReportName") EditableClassViewReportName = reader.Value;
        reader.MoveToElement();
        if (reader.IsEmptyElement) return;
        // Skips child content up to the next end element, then returns.
        while (reader.Read()) {
          if (reader.NodeType == XmlNodeType.EndElement) return;
        }
      }
    }

    public void WriteXml(AlfaXmlWriter writer) {
      writer.WriteStartElement(XMLTAG);
      // An empty name writes no attribute, so ReadXml then leaves the property at its default.
      if (EditableClassViewReportName.HasContent()) writer.WriteAttributeString("EditableClassViewReportName", EditableClassViewReportName);
      writer.WriteEndElement();
    }
  }
}
