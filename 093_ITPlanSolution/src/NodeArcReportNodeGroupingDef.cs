/*
 * Holds the settings for grouping child nodes inside container nodes, each with a preset default,
 * along with per-setting column names and a map of keys to container area names, and reads and
 * writes them as XML. ReadXml takes the attributes first, then reads child elements until an end
 * tag, handling only the map element. WriteXml uses the same names through nameof. It omits zero
 * sizes, empty column names and an empty map, so on reading those members stay at their defaults.
 * The map is stored as CDATA lines, each holding a key and a value separated by a tab.
 */
using QuanoLix;
using QuanoLix.Utilities;
using System.Xml;

namespace ITPlanSolution;

public class NodeArcReportNodeGroupingDef
{
    /// <summary>
    /// These presets are the values of a new object and remain in place for any attribute missing
    /// from the XML.
    /// </summary>
    private const int PresetMinimalChildNodeSize = 5;
    private const int PresetMaximalNumberOfChildNodes = 4;
    private const int PresetMinimalChildNodesDistance = 1;
    private const int PresetChildNodePadding = 1;
    private const string PresetDefaultItemsAreaName = "ItemsContainer";

    public AlfaDiagramNodeInNodeResizeModel NodeResizing { get; set; }

    public int MinimalChildNodeSize { get; set; } = PresetMinimalChildNodeSize;

    public int MaximalNumberOfChildNodes { get; set; } = PresetMaximalNumberOfChildNodes;

    public int ChildNodePadding { get; set; } = PresetChildNodePadding;

    public string ChildNodeInitialSizeName { get; set; } = System.String.Empty;
    public string NodeResizingModelColumnName { get; set; } = System.String.Empty;

    public string MinimalChildNodeSizeColumnName { get; set; } = System.String.Empty;

    public string MaximalNumberOfChildNodesColumnName { get; set; } = System.String.Empty;

    public string ChildNodePaddingColumnName { get; set; } = System.String.Empty;

    public string ContainerAreaNameColumnName { get; set; } = System.String.Empty;

    public string DefaultItemsAreaName { get; set; } = PresetDefaultItemsAreaName;

    public int MaximalContainerNodeWidth { get; set; } = 0;

    public int MaximalContainerNodeHeight { get; set; } = 0;

    public string MaximalContainerNodeWidthColumnName { get; set; } = System.String.Empty;

    public string MaximalContainerNodeHeightColumnName { get; set; } = System.String.Empty;

    /// <summary>
    /// Replaced as a whole, not merged, by ReadDiagramItemsToAreasMap and by the design-time
    /// setter.
    /// </summary>
    public Dictionary<string, string> DiagramItemToContainerAreaMap = new();

    /// <summary>
    /// Element name written by WriteXml. ReadXml does not check it, so the caller must position the
    /// reader on this element.
    /// </summary>
    internal const string XMLTAG = "NodeArcReportNodeGroupingDef";

    public void ReadXml(XmlReader reader)
    {
        // Attribute names not handled in the switch are ignored.
        while (reader.MoveToNextAttribute())
        {
            switch (reader.Name)
            {
                case "NodeResizing":
                    // TryParse leaves NodeResizing unchanged when the text names no enum member.
                    if (Enum.TryParse(reader.Value, out AlfaDiagramNodeInNodeResizeModel nodeResizingValue))
                        NodeResizing = nodeResizingValue;
                    break;
                case "MinimalChildNodeSize":
                    // A value that fails to parse, such as "5px", or one outside the Int32 range
                    // is logged at debug level, and the previous value, initially the preset, is
                    // kept. The other integer attributes follow the same rule.
                    try
                    {
                        var v = XmlConvert.ToInt32(reader.Value);
                        MinimalChildNodeSize = v;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                    }

                    break;
                case "MaximalNumberOfChildNodes":
                    try
                    {
                        var v = XmlConvert.ToInt32(reader.Value);
                        MaximalNumberOfChildNodes = v;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                    }

                    break;
                case "ChildNodePadding":
                    try
                    {
                        var v = XmlConvert.ToInt32(reader.Value);
                        ChildNodePadding = v;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                    }

                    break;
                case "NodeResizingModelColumnName":
                    NodeResizingModelColumnName = reader.Value;
                    break;
                case "MinimalChildNodeSizeColumnName":
                    MinimalChildNodeSizeColumnName = reader.Value;
                    break;
                case "MaximalNumberOfChildNodesColumnName":
                    MaximalNumberOfChildNodesColumnName = reader.Value;
                    break;
                case "ChildNodePaddingColumnName":
                    ChildNodePaddingColumnName = reader.Value;
                    break;
                case "ContainerAreaNameColumnName":
                    ContainerAreaNameColumnName = reader.Value;
                    break;
                case "DefaultItemsAreaName":
                    DefaultItemsAreaName = reader.Value;
                    break;
                case "MaximalContainerNodeWidth":
                    try
                    {
                        var v = XmlConvert.ToInt32(reader.Value);
                        MaximalContainerNodeWidth = v;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                    }

                    break;
                case "MaximalContainerNodeHeight":
                    try
                    {
                        var v = XmlConvert.ToInt32(reader.Value);
                        MaximalContainerNodeHeight = v;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
                    }

                    break;
                case "MaximalContainerNodeWidthColumnName":
                    MaximalContainerNodeWidthColumnName = reader.Value;
                    break;
                case "MaximalContainerNodeHeightColumnName":
                    MaximalContainerNodeHeightColumnName = reader.Value;
                    break;
                case "ChildNodeInitialSizeName":
                    ChildNodeInitialSizeName= reader.Value;
                    break;
                
            }
        }

        // MoveToElement returns from the last attribute to the element so that IsEmptyElement
        // reports on the element. A self-closing element has no children or end tag to read.
        reader.MoveToElement();
        if (reader.IsEmptyElement) return;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (reader.Name == "DiagramItemToContainerAreaMap")
                    {
                        ReadDiagramItemsToAreasMap(reader);
                    }

                    break;
                // The map reader consumes its own end tag, so the end tag met here is normally the
                // grouping element's own, and the reader is left on it.
                case XmlNodeType.EndElement:
                    return;
            }
        }
    }

    private void ReadDiagramItemsToAreasMap(XmlReader reader)
    {
        // A self-closing map element leaves the current map untouched.
        if (reader.IsEmptyElement) return;

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.CDATA:
                    var rawValues = reader.Value;
                    // Each line split on "\r\n" must hold a key, a tab and a value, and both parts
                    // are trimmed. A line without a tab throws IndexOutOfRangeException, and a
                    // repeated key makes ToDictionary throw ArgumentException. For example,
                    // "A\tX\r\nB\tY" gives {A: X, B: Y}.
                    DiagramItemToContainerAreaMap = rawValues.Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .Select(el => el.Split('\t'))
                        .ToDictionary(el => el[0].Trim(), el => el[1].Trim());
                    break;
                case XmlNodeType.EndElement:
                    return;
            }
        }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement(XMLTAG);
        // NodeResizing, the three integer settings and DefaultItemsAreaName are always written.
        // XmlConvert keeps the numbers culture-independent, matching the XmlConvert.ToInt32 calls
        // in ReadXml.
        writer.WriteAttributeString(nameof(NodeResizing), NodeResizing.ToString());
        writer.WriteAttributeString(nameof(MinimalChildNodeSize), XmlConvert.ToString(MinimalChildNodeSize));
        writer.WriteAttributeString(nameof(MaximalNumberOfChildNodes), XmlConvert.ToString(MaximalNumberOfChildNodes));
        writer.WriteAttributeString(nameof(ChildNodePadding), XmlConvert.ToString(ChildNodePadding));
        writer.WriteAttributeString(nameof(DefaultItemsAreaName), DefaultItemsAreaName);
        if (ChildNodeInitialSizeName.HasContent())
            writer.WriteAttributeString(nameof(ChildNodeInitialSizeName), (ChildNodeInitialSizeName));

        // A zero maximal width or height is not written, so on reading the attribute is absent and
        // the property keeps its zero default.
        if (MaximalContainerNodeWidth != 0)
            writer.WriteAttributeString(nameof(MaximalContainerNodeWidth),
                XmlConvert.ToString(MaximalContainerNodeWidth));
        if (MaximalContainerNodeHeight != 0)
            writer.WriteAttributeString(nameof(MaximalContainerNodeHeight),
                XmlConvert.ToString(MaximalContainerNodeHeight));

        // Column names are written only when HasContent is true; an empty one is absent on reading
        // and stays an empty string.
        if (NodeResizingModelColumnName.HasContent())
            writer.WriteAttributeString(nameof(NodeResizingModelColumnName), NodeResizingModelColumnName);
        if (MinimalChildNodeSizeColumnName.HasContent())
            writer.WriteAttributeString(nameof(MinimalChildNodeSizeColumnName), MinimalChildNodeSizeColumnName);
        if (MaximalNumberOfChildNodesColumnName.HasContent())
            writer.WriteAttributeString(nameof(MaximalNumberOfChildNodesColumnName), MaximalNumberOfChildNodesColumnName);
        if (ChildNodePaddingColumnName.HasContent())
            writer.WriteAttributeString(nameof(ChildNodePaddingColumnName), ChildNodePaddingColumnName);
        if (ContainerAreaNameColumnName.HasContent())
            writer.WriteAttributeString(nameof(ContainerAreaNameColumnName), ContainerAreaNameColumnName);
        if (MaximalContainerNodeWidthColumnName.HasContent())
            writer.WriteAttributeString(nameof(MaximalContainerNodeWidthColumnName),
                MaximalContainerNodeWidthColumnName);
        if (MaximalContainerNodeHeightColumnName.HasContent())
            writer.WriteAttributeString(nameof(MaximalContainerNodeHeightColumnName),
                MaximalContainerNodeHeightColumnName);
        // With no entries, no map element is written. With entries such as {A: X, B: Y}, the CDATA
        // holds "A\tX\r\nB\tY" in dictionary enumeration order, which is the format
        // ReadDiagramItemsToAreasMap splits.
        if (DiagramItemToContainerAreaMap.Any())
        {
            writer.WriteStartElement(nameof(DiagramItemToContainerAreaMap));

            var lines = string.Join("\r\n", DiagramItemToContainerAreaMap.Select(kvp => kvp.Key + "\t" + kvp.Value));
            writer.WriteCData(lines);

            writer.WriteEndElement();
        }
        // Closes the XMLTAG element opened at the start, after any map child element.
        writer.WriteEndElement();
    }

    /// <summary>
    /// Exposes the map as object for design-time editing. The setter casts the value, so anything
    /// other than a Dictionary&lt;string, string&gt; throws InvalidCastException, and the given
    /// dictionary becomes the map itself.
    /// </summary>
    public object DiagramItemToContainerAreaMap_DesingTime
    {
        get => DiagramItemToContainerAreaMap;
        set => DiagramItemToContainerAreaMap = (Dictionary<string, string>)value;
    }

    public override string ToString()
    {
        // For example, a map with 3 entries gives the NodeResizing name followed by ", 3 Mapped
        // Areas", using the translated format string.
        return NodeResizing.ToString() + ", " +
               String.Format(SolTr.Translate("{0} Mapped Areas"), DiagramItemToContainerAreaMap.Count);
    }
}
