/*
 * Builds the FusionCharts "chord" JSON from Nodes and Links. Numeric and color settings start at
 * sentinel values (-1, double.MinValue, Color.Empty) and are written only once set to something
 * real. CreateNodes keeps nodes that have both text and a reference, and records each reference's
 * label in a map. CreateLinks uses that map to turn the FromNode and ToNode references into
 * labels. The whole build runs inside a TemporaryCultureSwitcher scope, which covers every
 * ToString call made for the JSON.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen;

public class AlfaChordDiagramBusinessGraphics : AlfaFusionChartsBusinessGraphicBase
{
    public int NodeSpacing { get; set; } = -1;
    public int NodeThickness{ get; set; } = -1;
    public double ChordRadiusPerCent { get; set; } = double.MinValue;
    public double StartingAngle { get; set; } = double.MinValue;
    public double TotalAngle { get; set; } = double.MinValue;
    public int SpaceNodeToLinkPixels { get; set; } = -1;
    public Color ForegroundColor { get; set; } = Color.Empty;
    public Color BackgroundColor { get; set; } = Color.Empty;
    public IList<ChordDiagramNode> Nodes { get; set; } = new List<ChordDiagramNode>();
    public IList<ChordDiagramLink> Links { get; set; } = new List<ChordDiagramLink>();
    public NodeLabelPositionType NodeLabelPosition { get; set; }

    public AlfaChordDiagramBusinessGraphics()
    {
        bSupportSvgExport = false;
    }

    /// <summary>
    /// The chart counts as empty when there are no nodes, even if links exist.
    /// </summary>
    public override bool IsEmpty => !Nodes.Any();

    public class ChordDiagramNode : AlfaSvgBusinessGraphicItem
    {
    }

    public class ChordDiagramLink : AlfaSvgBusinessGraphicItem
    {
        public AlfaReference FromNode { get; set; } = AlfaReference.Empty;
        public AlfaReference ToNode { get; set; } = AlfaReference.Empty;
        public double Value { get; set; } = double.MinValue;
    }

    public enum NodeLabelPositionType
    {
        Tangential,
        Radial,
        Inside,
        Hidden
    }

    protected override string GetFusionChartName()
    {
        return "chord";
    }

    protected override FusionChartsInteractiviyHandlingType InteractiviyHandlingType => FusionChartsInteractiviyHandlingType.OnDataPlotClick;

    protected override Newtonsoft.Json.Linq.JObject CreateFusionChartJSON(
        int aWidth,
        int aHeight,
        bool bCockpit)
    {
        // Set before the JSON is built: true only when navigation is enabled and a button named
        // "Navigate" exists.
        _createNavigationLinks = EnableNavigation && presObject.FindButtonByName("Navigate") != null;
        using (new TemporaryCultureSwitcher())
        {
            Newtonsoft.Json.Linq.JObject json = CreateFusionChartJSON_Impl(aWidth, aHeight, bCockpit);
            return json;
        }
    }

    private Newtonsoft.Json.Linq.JObject CreateFusionChartJSON_Impl(int aWidth, int aHeight, bool bCockpit)
    {
        // Falls back to white when no background color is set.
        string stringToFusionCharts = string.IsNullOrWhiteSpace(bgColor) ? "FFFFFF" : AlfaSvgChartBusinessGraphics.ColorStringToFusionCharts(bgColor);
        // The same margin value is used for all four sides.
        string str = fusionMargin.ToString();
        Newtonsoft.Json.Linq.JObject chartObj = new Newtonsoft.Json.Linq.JObject
        {
            {
                "width",
                aWidth.ToString()
            },
            {
                "height",
                aHeight.ToString()
            },
            {
                "bgcolor",
                stringToFusionCharts
            },
            {
                "bgAlpha",
                "100"
            },
            {
                "chartLeftMargin",
                str
            },
      {
        "chartRightMargin",
        str
      },
      {
        "chartTopMargin",
        str
      },
      {
        "chartBottomMargin",
        str
      },
      {
        "showBorder",
        "0"
      },
      {
        "borderColor",
        "#888888"
      },
      {
        "borderThickness",
        "1"
      },
      {
        "borderAlpha",
        "100"
      },
      {
        "showToolTip",
        BoolToIntStr(bShowTooltip)
      },
      {
        "enableToggle",
        "0"
      }
    };
        if (Decimals >= 0)
            chartObj["decimals"] = Decimals.ToString();
        if (NumberPrefix.HasContent())
            chartObj["numberPrefix"] = AlfaFusionChartsBusinessGraphicBase.SanitizeStringForJson(NumberPrefix);
        if (NumberSuffix.HasContent())
            chartObj["numberSuffix"] = AlfaFusionChartsBusinessGraphicBase.SanitizeStringForJson(NumberSuffix);
        // Zero is a valid spacing, but thickness and chord radius must be positive to be written.
        if (NodeSpacing >= 0)
            chartObj["nodeSpacing"] = NodeSpacing.ToString();
        if (NodeThickness > 0)
            chartObj["nodeThickness"] = NodeThickness.ToString();
        if (ChordRadiusPerCent > 0.0)
            chartObj["chordRadius"] = ChordRadiusPerCent.ToString();
        if (NodeLabelPosition == NodeLabelPositionType.Hidden)
        {
            chartObj["showNodeLabels"] = "0";
        }
        else
        {
            // Inside maps to "inside", Radial to "tangential", and Tangential to "outside".
            string newNodeLabelPos = NodeLabelPosition != NodeLabelPositionType.Inside ? (NodeLabelPosition != NodeLabelPositionType.Radial ? "outside" : "tangential") : "inside";
            chartObj["nodeLabelPosition"] = newNodeLabelPos;
        }
        if (StartingAngle >= 0.0)
            chartObj["startingAngle"] = StartingAngle.ToString();
        if (TotalAngle > 0.0)
            chartObj["totalAngle"] = TotalAngle.ToString();
        if (SpaceNodeToLinkPixels >= 0)
            chartObj["nodeLinkPadding"] = SpaceNodeToLinkPixels.ToString();
        SetRenderSpecificProperties(chartObj);
        // Set after SetRenderSpecificProperties, so the legend always ends up off.
        chartObj["showLegend"] = "0";
        // The caption is left out in cockpit mode.
        if (!bCockpit)
            chartObj["caption"] = AlfaFusionChartsBusinessGraphicBase.SanitizeStringForJson(header);
        // Nodes are built first because links need their reference-to-label map.
        var (nodes, nodesHash) = CreateNodes();
        Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject
        {
            {
                "chart",
                chartObj
            },
            {
                "nodes",
                nodes
            },
            {
                "links",
                CreateLinks(nodesHash)
            }
        };
        return json;
    }

    private (Newtonsoft.Json.Linq.JArray, IDictionary<AlfaReference, string>) CreateNodes()
    {
        Dictionary<AlfaReference, string> nodesHash = new Dictionary<AlfaReference, string>();
        Newtonsoft.Json.Linq.JArray nodes = new Newtonsoft.Json.Linq.JArray();
        foreach (ChordDiagramNode node in Nodes.Where(nd=>nd.Text.HasContent() && !AlfaReference.IsNullOrEmpty(nd.Reference)))
        {
            // The sanitized text replaces node.Text on the node itself, so both the label and the
            // map hold the sanitized form.
            node.Text = AlfaFusionChartsBusinessGraphicBase.SanitizeStringForJson(node.Text);
            Newtonsoft.Json.Linq.JObject chordDiagramNode = new Newtonsoft.Json.Linq.JObject
      {
        {
          "label",
          node.Text
        }
      };
            if (node.Color != Color.Empty)
                chordDiagramNode["color"] = AlfaSvgChartBusinessGraphics.ColorToFusionCharts(node.Color);
            // For duplicate references the first node's label stays in the map, but every node is
            // still emitted.
            if (!nodesHash.ContainsKey(node.Reference))
                nodesHash.Add(node.Reference, node.Text);
            AddFusionChartLinkJsonProperty(chordDiagramNode, node);
            nodes.Add(chordDiagramNode);
        }

        return (nodes, nodesHash);
    }

    private Newtonsoft.Json.Linq.JArray CreateLinks(IDictionary<AlfaReference, string> aNodesHash)
    {
        // A link whose reference is not in the map gets an empty string for that end.
        return new Newtonsoft.Json.Linq.JArray(Links.Select(lnk =>
        {
            Newtonsoft.Json.Linq.JObject linkObj = new Newtonsoft.Json.Linq.JObject
            {
                {
                    "value",
                    lnk.Value
                        .ToString()
                },
                {
                    "from",
                    aNodesHash.ContainsKey(lnk.FromNode) ? aNodesHash[lnk.FromNode] : string.Empty
                },
                {
                    "to",
                    aNodesHash.ContainsKey(lnk.ToNode) ? aNodesHash[lnk.ToNode] : string.Empty
                }
            };
            AddFusionChartLinkJsonProperty(linkObj, lnk);
            return linkObj;
        }));
    }
}
