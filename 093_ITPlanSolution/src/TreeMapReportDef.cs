using System;
using System.Drawing;
using System.IO;
using System.Xml;
using QuanoLix;
using System.Xml.Serialization;

using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
/// <summary>
/// Represents the definition of a TreeMap report.
/// </summary>
public class TreeMapReportDef : IAlfaXmlSerializable
{
/// <summary>
/// The default column name for the value column.
/// </summary>
public static string DefValueColumn = "A_VALUE";

/// <summary>
/// The default column name for the image column.
/// </summary>
public static string DefImageColumn = "A_IMAGE";

/// <summary>
/// The default column name for the background color column.
/// </summary>
public static string DefBackColorColumn = "A_BACKCOLOR";

/// <summary>
/// The default column name for the foreground color column.
/// </summary>
public static string DefForeColorColumn = "A_FORECOLOR";

/// <summary>
/// The default column name for the border color column.
/// </summary>
public static string DefBorderColorColumn = "A_BORDERCOLOR";

/// <summary>
/// The default column name for the view column.
/// </summary>
public static string DefViewColumn = "A_VIEW";

/// <summary>
/// The default column name for the color legend column.
/// </summary>
public static string DefColorLegendColumn = "A_COLORLEGEND";

/// <summary>
/// The default column name for the tooltip column.
/// </summary>
public static string DefTooltipColumn = "A_TOOLTIP";

/// <summary>
/// The name of the column containing picture/images.
/// </summary>
public string PictureColumn { get; set; } = string.Empty;

/// <summary>
/// The text shown in the size legend.
/// </summary>
public string SizeLegendText { get; set; } = string.Empty;

/// <summary>
/// The XML tag used for serialization.
/// </summary>
public const string XMLTAG = "TreeMapReportDef";

public string XmlElementTag { //IAlfaXmlSerializable implementation
    get { return XMLTAG; }
}

/// <summary>
/// Gets or sets a value indicating whether lexicographic sorting should be applied to layers.
/// </summary>
public bool SortLayerLexicoraphically { get; set; }

/// <summary>
/// Gets or sets a value indicating whether the report width should depend on the screen size.
/// </summary>
public bool ScreenSizeDependentWidth { get; set; }
        #region members ------------------------------

private bool bInitialized;
protected bool bShowMultipleIndicators;
protected IndicatorFillPolicy fillPolicy;
private string name = "";
private bool bUseMandates = true;
private Color areaBackColor = Color.WhiteSmoke;
private int margin = 5;
private int space = 1;
private int itemWidth = 80;
private int smallHeight = 8;
private int mediumHeight = 12;
private int largeHeight = 16;
private TreeMapLayout layout = TreeMapLayout.TreeMap;
private bool bShowLegend = true;
protected float itemBorderWidth = 1.0F;
protected int clusterPadding = 1;

protected string version = "2";
/// <summary>
/// The collection fields are created once and never reassigned, and the properties expose them
/// directly, so callers edit these same instances.
/// </summary>
private NameableObjectArray rootQueries = new NameableObjectArray();
private AlfaObjectArray classEntries = new AlfaObjectArray();
private NameableObjectArray colorRules = new NameableObjectArray();
private NameableObjectArray sizeRules = new NameableObjectArray();
private NameableObjectArray indicatorRules = new NameableObjectArray();
private string valueColumn = "";
private string imageColumn = "";
private string backColorColumn = "";
private string foreColorColumn = "";
private string borderColorColumn = "";
private string viewColumn = "";
private string colorLegendColumn = "";
private string tooltipColumn = "";
private int reportWidth = 600;
private int reportHeight = 500;
private bool bAggregatedValue = true;
protected bool bShowClassIcon = true;
protected bool bShowIndicator = true;
        #endregion

    /// <summary>
    /// Gets or sets the cluster padding used in treemap/rectangular treemap rendering.
    /// </summary>
    public int ClusterPadding {
      get {
        return clusterPadding;
      }
      set {
        clusterPadding = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this report is rendered using a rectangular treemap layout.
    /// </summary>
    public bool IsRectangularTreeMap {
      get {
        // Only the two rectangular layout values count; every other layout, including LayerDiagram
        // and TreeMap, returns false.
        return (layout == TreeMapLayout.RectangularTreeMap) || (layout == TreeMapLayout.ClusteredRectangularTreeMap);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether multiple indicators should be shown per node.
    /// </summary>
    public bool ShowMultipleIndicators {
      get {
        return bShowMultipleIndicators;
      }
      set {
        bShowMultipleIndicators = value;
      }
    }

    /// <summary>
    /// Gets or sets the indicator fill policy used when rendering treemap areas.
    /// </summary>
    public IndicatorFillPolicy FillPolicy {
      get {
        return fillPolicy;
      }
      set {
        fillPolicy = value;
      }
    }
  
    /// <summary>
    /// Gets or sets a value indicating whether the class icon should be shown.
    /// </summary>
    public bool ShowClassIcon {
      get {
        return bShowClassIcon;
      }
      set {
        bShowClassIcon = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the indicator should be shown.
    /// </summary>
    public bool ShowIndicator {
      get {
        return bShowIndicator;
      }
      set {
        bShowIndicator = value;
      }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether aggregated values are used.
    /// </summary>
    public bool AggregatedValue {
        get {
            return bAggregatedValue;
        }
        set {
            bAggregatedValue = value;
        }
    }

    /// <summary>
    /// Gets or sets the report width in pixels.
    /// </summary>
    public int ReportWidth {
    get {
      return reportWidth;
    }
    set {
      reportWidth = value;
    }
    }

    /// <summary>
    /// Gets or sets the report height in pixels.
    /// </summary>
    public int ReportHeight {
    get {
      return reportHeight;
    }
    set {
      reportHeight = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the value.
    /// </summary>
    public string ValueColumn {
    get {
      return valueColumn;
    }
    set {
      valueColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the image.
    /// </summary>
    public string ImageColumn {
    get {
      return imageColumn;
    }
    set {
      imageColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the background color.
    /// </summary>
    public string BackColorColumn {
    get {
      return backColorColumn;
    }
    set {
      backColorColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the foreground color.
    /// </summary>
    public string ForeColorColumn {
    get {
      return foreColorColumn;
    }
    set {
      foreColorColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the border color.
    /// </summary>
    public string BorderColorColumn {
    get {
      return borderColorColumn;
    }
    set {
      borderColorColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the color legend.
    /// </summary>
    public string ColorLegendColumn {
    get {
      return colorLegendColumn;
    }
    set {
      colorLegendColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the view.
    /// </summary>
    public string ViewColumn {
    get {
      return viewColumn;
    }
    set {
      viewColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the column name used for the tooltip.
    /// </summary>
    public string TooltipColumn {
    get {
      return tooltipColumn;
    }
    set {
      tooltipColumn = value;
    }
    }

    /// <summary>
    /// Gets or sets the name of the report.
    /// </summary>
    public string Name {
        get {
            return name;
        }
        set {
            name = value;
        }
    }

    /// <summary>
    /// Gets or sets the layout of the TreeMap report.
    /// </summary>
    public TreeMapLayout Layout {
        get {
            return layout;
        }
        set {
            layout = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this report definition has been initialized.
    /// </summary>
    public bool Initialized {
      get {
        return bInitialized;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether mandates should be used.
    /// </summary>
    public bool UseMandates {
        get {
            return bUseMandates;
        }
        set {
            bUseMandates = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the legend should be shown.
    /// </summary>
    public bool ShowLegend {
        get {
            return bShowLegend;
        }
        set {
            bShowLegend = value;
        }
    }

    /// <summary>
    /// Gets or sets the background color of the report area.
    /// </summary>
    public Color AreaBackColor {
        get {
            return areaBackColor;
        }
        set {
            areaBackColor = value;
        }
    }

    /// <summary>
    /// Gets or sets the margin size in pixels.
    /// </summary>
    public int Margin {
        get {
            return margin;
        }
        set {
            margin = value;
        }
    }

    /// <summary>
    /// Gets or sets the space between items in pixels.
    /// </summary>
    public int Space {
        get {
            return space;
        }
        set {
            space = value;
        }
    }

    /// <summary>
    /// Gets or sets the width of an item in pixels.
    /// </summary>
    public int ItemWidth {
        get {
            return itemWidth;
        }
        set {
            itemWidth = value;
        }
    }

    /// <summary>
    /// Gets or sets the height of a small item in pixels.
    /// </summary>
    public int SmallHeight {
        get {
            return smallHeight;
        }
        set {
            smallHeight = value;
        }
    }

    /// <summary>
    /// Gets or sets the height of a medium item in pixels.
    /// </summary>
    public int MediumHeight {
        get {
            return mediumHeight;
        }
        set {
            mediumHeight = value;
        }
    }

    /// <summary>
    /// Gets or sets the height of a large item in pixels.
    /// </summary>
    public int LargeHeight {
        get {
            return largeHeight;
        }
        set {
            largeHeight = value;
        }
    }

    /// <summary>
    /// Gets or sets the border width of items.
    /// </summary>
    public float ItemBorderWidth {
        get {
            return itemBorderWidth;
        }
        set {
            itemBorderWidth = value;
        }
    }

    /// <summary>
    /// Gets the class entries associated with this report.
    /// </summary>
    public AlfaObjectArray ClassEntries {
        get {
            return classEntries;
        }
    }

    /// <summary>
    /// Gets the root queries associated with this report.
    /// </summary>
    public NameableObjectArray RootQueries {
        get {
            return rootQueries;
        }
    }

    /// <summary>
    /// Gets the color rules defined for this report.
    /// </summary>
    public NameableObjectArray ColorRules {
        get {
            return colorRules;
        }
    }

    /// <summary>
    /// Gets the size rules defined for this report.
    /// </summary>
    public NameableObjectArray SizeRules {
        get {
            return sizeRules;
        }
    }

    /// <summary>
    /// Gets the indicator rules defined for this report.
    /// </summary>
    public NameableObjectArray IndicatorRules {
        get {
            return indicatorRules;
        }
    }

    /// <summary>
    /// Gets the column name for a given column type.
    /// </summary>
    /// <param name="aColumnType">The type of the column (e.g., "A_VALUE", "A_IMAGE").</param>
    /// <returns>The name of the column associated with the specified column type, or an empty string if not found.</returns>
    public string GetColumnName(string aColumnType) {
      // A configured column name wins over the default; an empty one falls back to the matching
      // Def constant. For example, "A_VALUE" with ValueColumn "COST" returns "COST", and with
      // ValueColumn "" returns "A_VALUE".
      if (aColumnType == DefValueColumn) {
        if (valueColumn != "") 
          return valueColumn;
        return DefValueColumn;
      }
      if (aColumnType == DefImageColumn) {
        if (imageColumn != "") 
          return imageColumn;
        return DefImageColumn;
      }
      if (aColumnType == DefBackColorColumn) {
        if (backColorColumn != "") 
          return backColorColumn;
        return DefBackColorColumn;
      }
      if (aColumnType == DefForeColorColumn) {
        if (foreColorColumn != "") 
          return foreColorColumn;
        return DefForeColorColumn;
      }
      if (aColumnType == DefBorderColorColumn) {
        if (borderColorColumn != "") 
          return borderColorColumn;
        return DefBorderColorColumn;
      }
      if (aColumnType == DefViewColumn) {
        if (viewColumn != "") 
          return viewColumn;
        return DefViewColumn;
      }
      if (aColumnType == DefColorLegendColumn) {
        if (colorLegendColumn != "")
          return colorLegendColumn; 
        return DefColorLegendColumn;
      }
      if (aColumnType == DefTooltipColumn) {
        if (tooltipColumn != "")
          return tooltipColumn;
        return DefTooltipColumn;
      }
      // Any column type other than the eight Def names returns "". The comparison is an exact,
      // case-sensitive string match against the current static values.
      return "";
    }

    /// <summary>
    /// Reads the XML data from a string.
    /// </summary>
    /// <param name="aStr">The XML string.</param>
    public void ReadXml(string aStr) {
      // The instance is marked initialized even when the string is empty and nothing is read.
      bInitialized = true;
      // A blank or whitespace-only string leaves every setting at its default. A null string
      // throws here.
      if (aStr.Trim() == "") {
        return;
      }
      MemoryStream stream = null;
      StreamWriter writer = null;
      XmlTextReader reader = null;
      try {
        stream = new MemoryStream();
        // The text is written into a memory stream so that XmlTextReader can parse it. Position
        // must be reset to 0 after Flush, or the reader starts at the end and sees no content.
        writer = new StreamWriter(stream);
        writer.Write(aStr);
        writer.Flush();
        stream.Position=0;
        reader = new XmlTextReader(stream);    
        // With a null resolver, external DTDs and entities are never fetched while parsing.
        reader.XmlResolver = null;
        while (reader.Read()) {
          switch (reader.NodeType) {
            case XmlNodeType.Element:
            // Only an element named XMLTAG is handed to the element reader; other elements met
            // before it are stepped over.
            if (reader.Name == XMLTAG) {
              ReadXml(reader);
            }
            break;
            
            // The first EndElement ends the whole parse. Because the element reader consumes its
            // own close tag, that is either the end of a wrapping element or the end of the
            // document.
            case XmlNodeType.EndElement: 
              return;

          }
        }
      } finally {
        // The stream is closed before the writer and reader that wrap it. Closing an
        // already-closed stream again has no further effect.
        if (stream != null)
          stream.Close();
        if (writer != null)
          writer.Close();
        if (reader != null)
          reader.Close();
      }
    }

    /// <summary>
    /// Reads the XML data from an XmlReader.
    /// </summary>
    /// <param name="reader">The XmlReader.</param>
    public void ReadXml(XmlReader reader) {
      // Every value is parsed inside its own try with an empty catch, so a malformed value leaves
      // that field at its current value, either the constructor default or whatever an earlier
      // read set. Unknown attribute names are ignored.
      version = "1";
      for (int i = 0; i < reader.AttributeCount; i++) {
        reader.MoveToAttribute(i);
        if (reader.Name == "Name") {
          name = reader.Value;
          continue;
        }
        if (reader.Name == "AreaBackColor") {
          try {
            areaBackColor = ColorTranslator.FromHtml(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "Layout") {
          try {
            // Layout is matched ignoring case, while FillPolicy below is matched case-sensitively,
            // so "treemap" loads but a miscased fill policy falls back silently.
            layout = (TreeMapLayout)Enum.Parse(typeof(TreeMapLayout), reader.Value, true);
          }
          catch {}
          continue;
        }
        if (reader.Name == "UseMandates") {
          try {
              bUseMandates = XmlConvert.ToBoolean(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "ShowLegend") {
          try {
              bShowLegend = XmlConvert.ToBoolean(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "Margin") {
          try {
            margin = XmlConvert.ToInt32(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "Space") {
          try {
            space = XmlConvert.ToInt32(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "ItemWidth") {
          try {
            itemWidth = XmlConvert.ToInt32(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "SmallHeight") {
          try {
            smallHeight = XmlConvert.ToInt32(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "MediumHeight") {
          try {
            mediumHeight = XmlConvert.ToInt32(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "LargeHeight") {
          try {
            largeHeight = XmlConvert.ToInt32(reader.Value);
          }
          catch { }
          continue;
        }
        if (reader.Name == "ItemBorderWidth") {
          try {
            itemBorderWidth = XmlConvert.ToSingle(reader.Value);
          }
          catch {}
          continue;
        }
        if (reader.Name == "ClusterPadding") {
          try {
            clusterPadding = XmlConvert.ToInt32(reader.Value);
          }
          catch {};
        }

        if (reader.Name == "VALUECOL") {
          valueColumn = reader.Value;
          continue;
        }
        if (reader.Name == "IMAGECOL") {
          imageColumn = reader.Value;
          continue;
        }
        if (reader.Name == "BACKCOLORCOL") {
          backColorColumn = reader.Value;
          continue;
        }
        if (reader.Name == "FORECOLORCOL") {
          foreColorColumn = reader.Value;
          continue;
        }
        if (reader.Name == "BORDERCOLORCOL") {
          borderColorColumn = reader.Value;
          continue;
        }
        if (reader.Name == "VIEWCOL") {
          viewColumn = reader.Value;
          continue;
        }
        if (reader.Name == "COLORLEGENDCOL") {
          colorLegendColumn = reader.Value;
          continue;
        }
        if (reader.Name == "TOOLTIPCOL") {
          tooltipColumn = reader.Value;
          continue;
        }
        if (reader.Name == nameof(PictureColumn)) {
            PictureColumn = reader.Value;
            continue;
        }

        if (reader.Name == "REPWIDTH") {
          try {
            reportWidth = XmlConvert.ToInt32(reader.Value);
          }
          catch {}
          continue;
        }

        if (reader.Name == "REPHEIGHT") {
          try {
            reportHeight = XmlConvert.ToInt32(reader.Value);
          }
          catch { }
          continue;
        }
        if (reader.Name == "AGGRVAL") {
            try {
              bAggregatedValue = XmlConvert.ToBoolean(reader.Value);
            }
            catch { }
            continue;
        }
        if (reader.Name == "ShowClassIcon") {
          try {
            bShowClassIcon = XmlConvert.ToBoolean(reader.Value);
          }
          catch { }
          continue;
        }
        if (reader.Name == "ShowIndicator") {
          try {
            bShowIndicator = XmlConvert.ToBoolean(reader.Value);
          }
          catch { }
          continue;
        }
        if (reader.Name == nameof(ShowMultipleIndicators)) {
            try {
              ShowMultipleIndicators = XmlConvert.ToBoolean(reader.Value);
            }
            catch { }
            continue;
        }
        if (reader.Name == nameof(FillPolicy)) {
            try {
              FillPolicy = (IndicatorFillPolicy)Enum.Parse(typeof(IndicatorFillPolicy), reader.Value);
            }
            catch { }
            continue;
        }
        if (reader.Name == nameof(SizeLegendText)) {
            SizeLegendText = reader.Value;
            continue;
        }
        if (reader.Name == "Version") {
            version = reader.Value;
            continue;
        }
        if (reader.Name == nameof(SortLayerLexicoraphically)) {
            try {
                SortLayerLexicoraphically = XmlConvert.ToBoolean(reader.Value);
            }
            catch { }
            continue;
        }
        if (reader.Name == nameof(ScreenSizeDependentWidth)) {
            try {
                ScreenSizeDependentWidth = XmlConvert.ToBoolean(reader.Value);
            }
            catch { }
            continue;
        }
      }

      // Layouts saved before version 2 had no ShowClassIcon default that matches current
      // rendering, so TreeMap forces the icon off and LayerDiagram forces it on. Other layouts
      // keep whatever was read. The version is bumped so the next WriteXml stores "2" and this
      // block never runs again for that layout.
      if (version == "1") { // changed behavior for layer diagram show class icon
        switch (layout) {
          case TreeMapLayout.TreeMap: bShowClassIcon = false; break;
          case TreeMapLayout.LayerDiagram: bShowClassIcon = true; break;
        }
        version = "2";
      }

      // The attribute loop leaves the reader on the last attribute; it has to return to the
      // element before IsEmptyElement is meaningful and before Read walks the child nodes.
      reader.MoveToElement();
      // A self-closing element has no children and no EndElement node, so reading on would consume
      // the siblings that follow it.
      if (reader.IsEmptyElement)
        return;
      while (reader.Read()) {
        switch (reader.NodeType) {
          case XmlNodeType.Element:
            // Children are appended to the existing arrays and never cleared first, so reading
            // into an instance that already holds entries adds duplicates. Unknown child element
            // names are skipped.
            if (reader.Name == "ClassEntry") {
              ReportClassEntry entry = new ReportClassEntry();
              entry.ReadXml(reader);
              classEntries.Add(entry);
            }
            if (reader.Name == "Query") {
              ReportQueryDef query = new ReportQueryDef();
              query.ReadXml(reader);
              rootQueries.Add(query);
            }
            if (reader.Name == "ColorRule") {
              ReportColorRule colorRule = new ReportColorRule();
              colorRule.ReadXml(reader);
              colorRules.Add(colorRule);
            }
            if (reader.Name == "SizeRule") {
              ReportSizeRule sizeRule = new ReportSizeRule();
              sizeRule.ReadXml(reader);
              sizeRules.Add(sizeRule);
            }
            if (reader.Name == "IndicatorRule") {
              ReportIndicatorRule indicatorRule = new ReportIndicatorRule();
              indicatorRule.ReadXml(reader);
              indicatorRules.Add(indicatorRule);
            }
            break;

          // The first EndElement seen at this level is this element's own close tag, as each child
          // ReadXml call is expected to consume its own subtree. Stopping here leaves the parent
          // reader on that tag.
          case XmlNodeType.EndElement: 
            return;
        }
      }
    }

    /// <summary>
    /// Writes the XML data to an AlfaXmlWriter.
    /// </summary>
    /// <param name="writer">The AlfaXmlWriter.</param>
    public void WriteXml(AlfaXmlWriter writer) {
      // The attribute names written here must match the names ReadXml checks. Renaming either side
      // silently drops that setting on the next load.
      writer.WriteStartElement(XMLTAG);
      // The version that is written is "2" once a version 1 layout has been upgraded by ReadXml;
      // new instances that were never read also write "2".
      writer.WriteAttributeString("Version", version);
      if (!string.IsNullOrEmpty(name))
        writer.WriteAttributeString("Name", name);
      writer.WriteAttributeString("AreaBackColor", ColorTranslator.ToHtml(areaBackColor));
      writer.WriteAttributeString("Layout", layout.ToString());
      writer.WriteAttributeString("UseMandates", XmlConvert.ToString(bUseMandates));
      writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(bShowLegend));
      writer.WriteAttributeString("Margin", XmlConvert.ToString(margin));
      writer.WriteAttributeString("Space", XmlConvert.ToString(space));
      writer.WriteAttributeString("ItemWidth", XmlConvert.ToString(itemWidth));
      writer.WriteAttributeString("SmallHeight", XmlConvert.ToString(smallHeight));
      writer.WriteAttributeString("MediumHeight", XmlConvert.ToString(mediumHeight));
      writer.WriteAttributeString("LargeHeight", XmlConvert.ToString(largeHeight));
      // A border width of 1.0 is left out because that is the field default, so a missing
      // attribute reads back as 1.0.
      if (itemBorderWidth != 1.0F)
        writer.WriteAttributeString("ItemBorderWidth", XmlConvert.ToString(itemBorderWidth));
      writer.WriteAttributeString("ClusterPadding", XmlConvert.ToString(clusterPadding));

      // Empty column names are not written; on load they stay "" and GetColumnName then falls back
      // to the default column names.
      if (valueColumn != "") 
        writer.WriteAttributeString("VALUECOL", valueColumn);
      if (imageColumn != "") 
        writer.WriteAttributeString("IMAGECOL", imageColumn);
      if (backColorColumn != "") 
        writer.WriteAttributeString("BACKCOLORCOL", backColorColumn);
      if (foreColorColumn != "") 
        writer.WriteAttributeString("FORECOLORCOL", foreColorColumn);
      if (borderColorColumn != "") 
        writer.WriteAttributeString("BORDERCOLORCOL", borderColorColumn);
      if (colorLegendColumn != "") 
        writer.WriteAttributeString("COLORLEGENDCOL", colorLegendColumn);
      if (viewColumn != "") 
        writer.WriteAttributeString("VIEWCOL", viewColumn);
      if (tooltipColumn != "") 
        writer.WriteAttributeString("TOOLTIPCOL", tooltipColumn);
      if (QuanoLix.Utilities.StringExtensions.HasContent(PictureColumn)) { 
          writer.WriteAttributeString(nameof(PictureColumn), PictureColumn);
      }

      writer.WriteAttributeString("REPWIDTH", XmlConvert.ToString(reportWidth));
      writer.WriteAttributeString("REPHEIGHT", XmlConvert.ToString(reportHeight));
      writer.WriteAttributeString("AGGRVAL", XmlConvert.ToString(bAggregatedValue));
      writer.WriteAttributeString("ShowClassIcon", XmlConvert.ToString(bShowClassIcon));
      writer.WriteAttributeString("ShowIndicator", XmlConvert.ToString(bShowIndicator));
      writer.WriteAttributeString(nameof(ShowMultipleIndicators), XmlConvert.ToString(bShowMultipleIndicators));
      writer.WriteAttributeString(nameof(FillPolicy), fillPolicy.ToString());
      if (!SizeLegendText.IsEmptyOrNull()) {
          writer.WriteAttributeString(nameof(SizeLegendText), SizeLegendText);
      }
      writer.WriteAttributeString(nameof(SortLayerLexicoraphically), XmlConvert.ToString(SortLayerLexicoraphically));
      writer.WriteAttributeString(nameof(ScreenSizeDependentWidth), XmlConvert.ToString(ScreenSizeDependentWidth));

      // Children are written grouped by kind, with indicator rules before size rules. ReadXml
      // accepts any order because it dispatches on the element name.
      for (int i = 0; i < classEntries.Count; i++)
        ((ReportClassEntry)classEntries[i]).WriteXml(writer);

      for (int i = 0; i < rootQueries.Count; i++)
        ((ReportQueryDef)rootQueries[i]).WriteXml(writer);

      for (int i = 0; i < colorRules.Count; i++)
        ((ReportColorRule)colorRules[i]).WriteXml(writer);

      for (int i = 0; i < indicatorRules.Count; i++)
        ((ReportIndicatorRule)indicatorRules[i]).WriteXml(writer);

      for (int i = 0; i < sizeRules.Count; i++)
        ((ReportSizeRule)sizeRules[i]).WriteXml(writer);

      writer.WriteEndElement();
    }

    /// <summary>
    /// Gets the class entry with the specified class name.
    /// </summary>
    /// <param name="aClassName">The name of the class.</param>
    /// <returns>The class entry with the specified class name, or null if not found.</returns>
    public AlfaClassEntry GetClassEntry(string aClassName) {
      // Exact matches take priority, and the first entry in array order wins when several share a
      // class name.
      for (int i = 0; i < classEntries.Count; i++) {
        AlfaClassEntry entry = (AlfaClassEntry)classEntries[i];
        if (entry.ClassName == aClassName)
          return entry;
      }
      // As a fallback, a name of the form "X:Y" is split on ':' and looked up by the part before
      // the colon. For example, "App:Server" finds the entry for "App" when no entry is named
      // "App:Server". A name with zero or more than one colon gets no second lookup.
      AlfaStrArray array = new AlfaStrArray(aClassName, ':');
      if (array.Count == 2) {
        aClassName = array[0];
        for (int i = 0; i < classEntries.Count; i++) {
          AlfaClassEntry entry = (AlfaClassEntry)classEntries[i];
          if (entry.ClassName == aClassName)
            return entry;
        }
      }
      return null;
    }
}

}
