/*
 * Holds a map chart report definition: three report queries (main, marker and connection),
 * optional overrides for the result-column names the chart reads, and chart settings kept in
 * fields of the base chart definition. GetColumnName turns a column role into the column name to
 * use, and ReadXml and WriteXml store all of this as one XML element with attributes and child
 * elements. The template classes describe how the property grid shows each setting. The
 * descriptors work on the same definition object passed to them, supplying drop-down values and
 * adding or removing colour and marker-shape items directly in its lists. Marker-shape descriptors
 * show only the icon picker that matches the shape's icon type.
 */
using System;
using System.IO;
using System.Xml;

using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using MibeNor;


namespace ITPlanSolution
{
  // ****************************************
	// =========== MapChartReportDef ===========
  public class MapChartReportDef : MapChartDef, IAlfaXmlSerializable
  {
    /// <summary>
    /// Element name that WriteXml emits and that ReadXml(string) searches for; renaming it makes
    /// stored definitions unreadable.
    /// </summary>
    public const string XMLTAG = "MapChartReportDef";
    /// <summary>
    /// Child element name for each serialized ReportQueryDef; ReadXml routes every child with this
    /// name by the query's own Name.
    /// </summary>
    public const string Query_XMLTAG = "Query";
  
    public string XmlElementTag
    {
      get { return XMLTAG; }
    }

    /// <summary>
    /// The three queries are told apart in XML only by their Name, so the main query must not be
    /// named "MQ" or "CQ". Otherwise ReadXml stores it in the marker or connection slot.
    /// </summary>
    private string name = "";
    private ReportQueryDef query = new ReportQueryDef();
    private ReportQueryDef markerQuery = new ReportQueryDef();
    private ReportQueryDef conQuery = new ReportQueryDef();

    /// <summary>
    /// Column-name overrides. An empty string means "no override", and GetColumnName then falls
    /// back to the matching Def*Column value.
    /// </summary>
    private string mapColumn = "";
    private string idColumn = "";
    private string valueColumn = "";
    private string labelColumn = "";
    private string viewColumn = "";
    private string tooltipColumn = "";
    private string xposColumn = "";
    private string yposColumn = "";
    private string shapeColumn = "";
    private string colorColumn = "";
    private string thicknessColumn = "";
    private string colorLegendColumn = "";
    private string fromColumn = "";
    private string toColumn = "";

    /// <summary>
    /// Each Def*Column value is both the role key passed to GetColumnName and the column name
    /// returned when no override is set. Changing one of these static values changes both meanings
    /// for every instance.
    /// </summary>
    public static string DefMapColumn = "A_MAP";
    public static string DefIdColumn = "A_ID";
    public static string DefValueColumn = "A_VALUE";
    public static string DefLabelColumn = "A_LABEL";
    public static string DefTooltipColumn = "A_TOOLTIP";
    public static string DefColorColumn = "A_COLOR";
    public static string DefXPosColumn = "A_XPOS";
    public static string DefYPosColumn = "A_YPOS";
    public static string DefShapeColumn = "A_SHAPE";
    public static string DefViewColumn = "A_VIEW";
    public static string DefThicknessColumn = "A_THICKNESS";
    public static string DefColorLegendColumn = "A_COLORLEGEND";
    public static string DefFromColumn = "A_FROM";
    public static string DefToColumn = "A_TO";

    /// <summary>
    /// Naming the secondary queries here lets WriteXml emit them with names that ReadXml can route
    /// back to the right fields.
    /// </summary>
    public MapChartReportDef() : base()
    {
      markerQuery.Name = "MQ";
      conQuery.Name = "CQ";
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string MapColumn
    {
      get { return mapColumn; }
      set { mapColumn = value; }
    }

    public string IdColumn
    {
      get { return idColumn; }
      set { idColumn = value; }
    }

    public string ValueColumn
    {
      get { return valueColumn; }
      set { valueColumn = value; } 
    }

    public string LabelColumn
    {
      get { return labelColumn; }
      set { labelColumn = value; }
    }

    public string ViewColumn
    {
      get { return viewColumn; }
      set { viewColumn = value; }
    }

    public string TooltipColumn
    {
      get { return tooltipColumn; }
      set { tooltipColumn = value; }
    }

    public string XPosColumn
    {
      get { return xposColumn; }
      set { xposColumn = value; }
    }

    public string YPosColumn
    {
      get { return yposColumn; }
      set { yposColumn = value; }
    }

    public string ShapeColumn
    {
      get { return shapeColumn; }
      set { shapeColumn = value; }
    }

    public string ColorColumn
    {
      get { return colorColumn; }
      set { colorColumn = value; }
    }

    public string ThicknessColumn
    {
      get { return thicknessColumn; }
      set { thicknessColumn = value; }
    }

    public string ColorLegendColumn
    {
      get { return colorLegendColumn; }
      set { colorLegendColumn = value; }
    }

    public string FromColumn
    {
      get { return fromColumn; }
      set { fromColumn = value; }
    }

    public string ToColumn
    {
      get { return toColumn; }
      set { toColumn = value; }
    }

    public ReportQueryDef Query
    {
      get { return query; }
      set { query = value; }
    }

    public ReportQueryDef MarkerQuery
    {
      get { return markerQuery; }
      set { markerQuery = value; }
    }

    public ReportQueryDef ConQuery
    {
      get { return conQuery; }
      set { conQuery = value; }
    }

    /// <summary>
    /// Maps a role key to a real column name by exact, case-sensitive string comparison against the
    /// Def*Column values. Example: with valueColumn set to "AMOUNT", GetColumnName("A_VALUE")
    /// returns "AMOUNT". With valueColumn still "", it returns "A_VALUE". An unknown key such as
    /// "a_value" or "X" returns "". An override set to null is not equal to "", so null is returned
    /// as is.
    /// </summary>
    public string GetColumnName(string aColumnType)
    {
      if (aColumnType == DefMapColumn)
      {
        if (mapColumn != "")
          return mapColumn;
        else
          return DefMapColumn;
      }
      if (aColumnType == DefIdColumn)
      {
        if (idColumn != "")
          return idColumn;
        else
          return DefIdColumn;
      }
      if (aColumnType == DefValueColumn)
      {
        if (valueColumn != "")
          return valueColumn;
        else
          return DefValueColumn;
      }
      if (aColumnType == DefLabelColumn)
      {
        if (labelColumn != "")
          return labelColumn;
        else
          return DefLabelColumn;
      }
      if (aColumnType == DefTooltipColumn)
      {
        if (tooltipColumn != "")
          return tooltipColumn;
        else
          return DefTooltipColumn;
      }
      if (aColumnType == DefColorColumn)
      {
        if (colorColumn != "")
          return colorColumn;
        else
          return DefColorColumn;
      }
      if (aColumnType == DefXPosColumn)
      {
        if (xposColumn != "")
          return xposColumn;
        else
          return DefXPosColumn;
      }
      if (aColumnType == DefYPosColumn)
      {
        if (yposColumn != "")
          return yposColumn;
        else
          return DefYPosColumn;
      }
      if (aColumnType == DefShapeColumn)
      {
        if (shapeColumn != "")
          return shapeColumn;
        else
          return DefShapeColumn;
      }
      if (aColumnType == DefViewColumn)
      {
        if (viewColumn != "")
          return viewColumn;
        else
          return DefViewColumn;
      }
      if (aColumnType == DefThicknessColumn)
      {
        if (thicknessColumn != "")
          return thicknessColumn;
        else
          return DefThicknessColumn;
      }
      if (aColumnType == DefColorLegendColumn)
      {
        if (colorLegendColumn != "")
          return colorLegendColumn;
        else
          return DefColorLegendColumn;
      }
      if (aColumnType == DefFromColumn)
      {
        if (fromColumn != "")
          return fromColumn;
        else
          return DefFromColumn;
      }
      if (aColumnType == DefToColumn)
      {
        if (toColumn != "")
          return toColumn;
        else
          return DefToColumn;
      }
      // Reached only when the key matches none of the fourteen Def*Column values.
      return "";
    }

    #region -------- serialization ----------------------

    /// <summary>
    /// Parses a whole XML string and hands the first element named XMLTAG to ReadXml(XmlReader). An
    /// empty string leaves the object unchanged.
    /// </summary>
    public void ReadXml(string aDef)
    {
      if (aDef == "")
        return;

      XmlTextReader reader = null;
      StringReader stringReader = null;
      try                                                   //Simply grab the reader and the corresponding string
      {
        stringReader = new StringReader(aDef);
        reader = new XmlTextReader(stringReader);
        // With no resolver, the reader does not fetch external DTDs or entities that the text
        // refers to.
        reader.XmlResolver = null;
        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            // Elements with other names are passed over without being read, so the definition
            // element may sit inside a wrapper.
            case XmlNodeType.Element:
              if (reader.Name == XMLTAG)
                ReadXml(reader);
              break;
            // Parsing stops at the first end tag the outer loop sees. A wrapper element that
            // closes before the definition appears therefore ends the read with nothing loaded.
            case XmlNodeType.EndElement:
              return;
          }
        }
      }
      finally
      {
        // Both readers are closed even when parsing throws. The null checks cover a failure before
        // either reader was created.
        if (stringReader != null)
          stringReader.Close();
        if (reader != null)
          reader.Close();
      }
    }


    /// <summary>
    /// Expects the reader on the start tag of the definition element. Reads its attributes first,
    /// then its child elements, and returns with the reader on the matching end tag. Attributes
    /// that are absent or unknown leave the current values untouched.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);

        if (reader.Name == "MapName")
          mapName = reader.Value;
        else if (reader.Name == "Title")
          title = reader.Value;
        else if (reader.Name == "NumberSuffix")
          numberSuffix = reader.Value;
        else if (reader.Name == "ShowLabels")
        {
          // A value that XmlConvert cannot parse, such as "yes", is ignored and the previous
          // setting stays. The same applies to the other boolean and integer attributes.
          try { bShowLabels = XmlConvert.ToBoolean(reader.Value); }
          catch { ; }
        }
        else if (reader.Name == "ShowTooltips")
        {
          try { bShowTooltips = XmlConvert.ToBoolean(reader.Value); }
          catch { ; }
        }
        else if (reader.Name == "IncludeValueInLabels")
        {
          try { bIncludeValueInLabels = XmlConvert.ToBoolean(reader.Value); }
          catch { ; }
        }
        else if (reader.Name == "Width")
        {
          try { width = XmlConvert.ToInt32(reader.Value); }
          catch { ; }
        }
        else if (reader.Name == "Height")
        {
          try { height = XmlConvert.ToInt32(reader.Value); }
          catch { ; }
        }
        else if (reader.Name == "MAPCOL")
        {
          mapColumn = reader.Value;
        }
        else if (reader.Name == "IDCOL")
        {
          idColumn = reader.Value;
        }
        else if (reader.Name == "VALUECOL")
        {
          valueColumn = reader.Value;
        }
        else if (reader.Name == "LABELCOL")
        {
          labelColumn = reader.Value;
        }
        else if (reader.Name == "TOOLTIPCOL")
        {
          tooltipColumn = reader.Value;
        }
        else if (reader.Name == "XPOSCOL")
        {
          xposColumn = reader.Value;
        }
        else if (reader.Name == "YPOSCOL")
        {
          yposColumn = reader.Value;
        }
        else if (reader.Name == "COLORCOL")
        {
          colorColumn = reader.Value;
        }
        else if (reader.Name == "SHAPECOL")
        {
          shapeColumn = reader.Value;
        }
        else if (reader.Name == "THICKNESSCOL")
        {
          thicknessColumn = reader.Value;
        }
        else if (reader.Name == "VIEWCOL")
        {
          viewColumn = reader.Value;
        }
        else if (reader.Name == "COLORLEGENDCOL")
        {
          colorLegendColumn = reader.Value;
        }
        else if (reader.Name == "FROMCOL")
        {
          fromColumn = reader.Value;
        }
        else if (reader.Name == "TOCOL")
        {
          toColumn = reader.Value;
        }
        else if (reader.Name == "ElementHoverColor")
        {
          // A bad colour string is logged rather than thrown, so the rest of the attributes are
          // still read.
          try { this.ElementHoverColor = AlfaColorTranslator.FromHtml(reader.Value); }
          catch (Exception e) { LogHelper.WriteError(LogSubjects.General, e.Message, e); }
        }
      }
      // Moves back from the last attribute to the element itself. Without this, IsEmptyElement and
      // Depth would describe the attribute, and the depth would be one too deep.
      reader.MoveToElement();

      // A self-closing element has no children and no separate end tag, so the loop below would
      // run past it.
      if (reader.IsEmptyElement)
        return;

      // Depth of the definition element. Nested end tags are deeper, so only this element's own
      // end tag stops the loop.
      int startDepth = reader.Depth;
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            if (reader.Name == Query_XMLTAG)
            {
              // Each query is read in full before routing. Any name other than "MQ" or "CQ"
              // replaces the main query, so with several such children the last one wins.
              ReportQueryDef aQuery = new ReportQueryDef();
              aQuery.ReadXml(reader);
              if (aQuery.Name == "MQ")
                this.markerQuery = aQuery;
              else if (aQuery.Name == "CQ")
                this.conQuery = aQuery;
              else
                this.query = aQuery;
            }
            else if (reader.Name == "ColorRange")
            {
              // Reads into the existing colour-range object rather than replacing it.
              this.colorRange.ReadXml(reader);
            }
            else if (reader.Name == "MarkerShape")
            {
              // Shapes are appended to markerShapes without clearing it first. Reading into an
              // object that already has shapes adds to them.
              MapChartMarkerShape aShape = new MapChartMarkerShape();
              aShape.ReadXml(reader);
              markerShapes.Add(aShape);
            }
            break;
          case XmlNodeType.EndElement:
            if (reader.Depth == startDepth)
              return;
            break;
        }
      }
    }

    /// <summary>
    /// Writes the definition as one element. Attribute names must stay identical to those matched
    /// in ReadXml(XmlReader) for a round trip.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);
      // Empty strings and zero width or height are omitted. On reading, a missing attribute keeps
      // the default, so these values come back unchanged.
      if (mapName != "")
        writer.WriteAttributeString("MapName", mapName);
      if (title != "")
        writer.WriteAttributeString("Title", title);
      if (numberSuffix != "")
        writer.WriteAttributeString("NumberSuffix", numberSuffix);
      if (width != 0)
        writer.WriteAttributeString("Width", XmlConvert.ToString(width));
      if (height != 0)
        writer.WriteAttributeString("Height", XmlConvert.ToString(height));
      // The booleans and the hover colour are always written, so a reload restores them even when
      // they match a default.
      writer.WriteAttributeString("ShowLabels", XmlConvert.ToString(bShowLabels));
      writer.WriteAttributeString("ShowTooltips", XmlConvert.ToString(bShowTooltips));
      writer.WriteAttributeString("IncludeValueInLabels", XmlConvert.ToString(bIncludeValueInLabels));
      writer.WriteAttributeString("ElementHoverColor", AlfaColorTranslator.ToHtml(this.ElementHoverColor));
      // Only overridden columns are written. A reload then leaves the rest empty, and
      // GetColumnName keeps falling back to the defaults.
      if (mapColumn != "")
        writer.WriteAttributeString("MAPCOL", mapColumn);
      if (idColumn != "")
        writer.WriteAttributeString("IDCOL", idColumn);
      if (valueColumn != "")
        writer.WriteAttributeString("VALUECOL", valueColumn);
      if (labelColumn != "")
        writer.WriteAttributeString("LABELCOL", labelColumn);
      if (tooltipColumn != "")
        writer.WriteAttributeString("TOOLTIPCOL", tooltipColumn);
      if (xposColumn != "")
        writer.WriteAttributeString("XPOSCOL", xposColumn);
      if (yposColumn != "")
        writer.WriteAttributeString("YPOSCOL", yposColumn);
      if (shapeColumn != "")
        writer.WriteAttributeString("SHAPECOL", shapeColumn);
      if (colorColumn != "")
        writer.WriteAttributeString("COLORCOL", colorColumn);
      if (thicknessColumn != "")
        writer.WriteAttributeString("THICKNESSCOL", thicknessColumn);
      if (colorLegendColumn != "")
        writer.WriteAttributeString("COLORLEGENDCOL", colorLegendColumn);
      if (viewColumn != "")
        writer.WriteAttributeString("VIEWCOL", viewColumn);
      if (fromColumn != "")
        writer.WriteAttributeString("FROMCOL", fromColumn);
      if (toColumn != "")
        writer.WriteAttributeString("TOCOL", toColumn);

      // The main query is always written. The marker and connection queries are written only when
      // they hold query text. When they are skipped, a reload keeps the constructor's empty
      // queries, which are still named "MQ" and "CQ".
      this.query.WriteXml(writer);
      if (!string.IsNullOrEmpty(this.markerQuery.Query))
        this.markerQuery.WriteXml(writer);
      if (!string.IsNullOrEmpty(this.conQuery.Query))
        this.conQuery.WriteXml(writer);
      // The colour range and marker shapes follow the queries as child elements, matching the
      // element names that ReadXml(XmlReader) recognises.
      this.colorRange.WriteXml(writer);
      for (int i = 0; i < markerShapes.Count; i++)
        markerShapes[i].WriteXml(writer);

      writer.WriteEndElement();
    }

    #endregion -------- serialization ----------------------
  }

  /// <summary>
  /// Property-grid layout for MapChartReportDef. Each attribute pairs a caption with the name of
  /// the definition property it edits and a group heading. The "MapName" entry is marked editable
  /// with a converter, and MapChartReportDescriptor fills it with a drop-down list.
  /// </summary>
  [AlfaClass("AlfaDesignTemplate")]
  public class MapChartReportTemplate
  {
    [AlfaDMember("Title", "Title", Group = "Common")]
    public int Title;
    [AlfaDMember("Map Name", "MapName", Group = "Common", IsEditable = true, HasConverter = true)]
    public int MapName;
    [AlfaDMember("Number Suffix", "NumberSuffix", Group = "Common")]
    public int NumberSuffix;
    [AlfaDMember("Show Labels", "ShowLabels", Group = "Common")]
    public int ShowLabels;
    [AlfaDMember("Show Tooltips", "ShowTooltips", Group = "Common")]
    public int ShowTooltips;
    [AlfaDMember("Include Value in Labels", "IncludeValueInLabels", Group = "Common")]
    public int IncludeValueInLabels;
    [AlfaDMember("Width", "Width", Group = "Common")]
    public int Width;
    [AlfaDMember("Height", "Height", Group = "Common")]
    public int Height;

    [AlfaDMember("Hover Color", "ElementHoverColor", Group = "Colors and Markers")]
    public string ElementHoverColor;
    /// <summary>
    /// The colour range is edited as a nested object, laid out by ChartColorRangeTemplate, which is
    /// named here by type and assembly.
    /// </summary>
    [AlfaDMember("Color Range", "ColorRange", DesignTemplate = "ITPlanSolution.ChartColorRangeTemplate,ITPlan", Group = "Colors and Markers")]
    public string ColorRange;
    /// <summary>
    /// Edited only through the collection editor; the descriptor supplies and receives the list.
    /// </summary>
    [AlfaDMember("Marker Shapes", "MarkerShapes", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor, Group = "Colors and Markers")]
    public string MarkerShapes;

    [AlfaDMember("Map Name Column", "MapColumn", Group = "Data")]
    public int MapColumn;
    [AlfaDMember("ID Column", "IdColumn", Group = "Data")]
    public int IdColumn;
    [AlfaDMember("Label Column", "LabelColumn", Group = "Data")]
    public int LabelColumn;
    [AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
    public int TooltipColumn;
    [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
    public int ViewColumn;
    [AlfaDMember("Color Column", "ColorColumn", Group = "Data")]
    public int ColorColumn;
    [AlfaDMember("Value Column", "ValueColumn", Group = "Data")]
    public int ValueColumn;

    [AlfaDMember("X-Position Column", "XPosColumn", Group = "Special Marker Data")]
    public int XPosColumn;
    [AlfaDMember("Y-Position Column", "YPosColumn", Group = "Special Marker Data")]
    public int YPosColumn;
    [AlfaDMember("Shape Column", "ShapeColumn", Group = "Special Marker Data")]
    public int ShapeColumn;

    [AlfaDMember("From Column", "FromColumn", Group = "Special Marker Connection Data")]
    public int FromColumn;
    [AlfaDMember("To Column", "ToColumn", Group = "Special Marker Connection Data")]
    public int ToColumn;
    [AlfaDMember("Thickness Column", "ThicknessColumn", Group = "Special Marker Connection Data")]
    public int ThicknessColumn;
  }

  /// <summary>
  /// Grid layout for the colour range. The "Colors" entry is edited as a collection, through
  /// MapChartReportDescriptor's collection-editor overrides.
  /// </summary>
  [AlfaClass("AlfaDesignTemplate")]
  public class ChartColorRangeTemplate
  {
    [AlfaDMember("Type", "Type", Group = "Common")]
    public int aType;
    [AlfaDMember("Min. Value", "MinValueDesign", Group = "Common")]
    public int MinValue;
    [AlfaDMember("Start Label", "StartLabel", Group = "Common")]
    public int StartLabel;
    [AlfaDMember("End Label", "EndLabel", Group = "Common")]
    public int EndLabel;
    [AlfaDMember("Start Color", "StartColor", Group = "Common")]
    public string StartColor;
    
    [AlfaDMember("Colors", "Colors", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
    public string Colors;
  }

  /// <summary>
  /// Property-grid descriptor for a MapChartReportDef. It supplies the map-name choices and lets
  /// the grid's collection editor read, replace and create colour items and marker shapes.
  /// </summary>
  public class MapChartReportDescriptor : AlfaObjDescriptor, IAlfaCollectionObjDescriptor
  {
    /// <summary>
    /// Map names offered for MapName. May be null, in which case the base class decides the list.
    /// </summary>
    private AlfaStrArray maps;

    public MapChartReportDescriptor(IAlfaPropertyGrid aGrid, MapChartReportDef anObject, AlfaStrArray mapList)
      : base(aGrid, anObject, "Report Description", "ITPlanSolution.MapChartReportTemplate,ITPlan")
    {
      maps = mapList;
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      return base.ChangeMember(md, aVal);
    }

    /// <summary>
    /// HasMemberCollection and IsMemberCollectionExclusive together make MapName a drop-down
    /// limited to the listed maps.
    /// </summary>
    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "MapName")
        return true;
      else
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "MapName")
        return true;
      else
        return base.IsMemberCollectionExclusive(md);
    }

    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "MapName")
      {
        // With no map list, the call falls through to the base class instead of offering an empty
        // list.
        if (maps != null)
          return new StandardValuesCollection(maps);
      }
      return base.GetMemberCollection(md);
    }

    /// <summary>
    /// Returns the definition's live lists rather than copies, so the editor starts from the
    /// current items. Unknown properties get a new empty array.
    /// </summary>
    public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
    {
      if (pd.Name == "Colors")
      {
        return ((MapChartReportDef)BaseObject).ColorRange.Colors;
      }

      if (pd.Name == "MarkerShapes")
      {
        return ((MapChartReportDef)BaseObject).MarkerShapes;
      }

      return new AlfaStrArray();
    }

    /// <summary>
    /// Clears and refills the existing list instead of assigning a new one, so references held
    /// elsewhere still see the result. Returns null for properties it does not handle.
    /// </summary>
    public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
    {
      MapChartReportDef aReportDef = (MapChartReportDef)BaseObject;

      if (pd.Name == "Colors")
      {
        aReportDef.ColorRange.Colors.Clear();
        for (int i = 0; i < resArray.Count; i++)
          aReportDef.ColorRange.Colors.Add(resArray[i]);
        return aReportDef.ColorRange.Colors;
      }

      if (pd.Name == "MarkerShapes")
      {
        aReportDef.MarkerShapes.Clear();
        for (int i = 0; i < resArray.Count; i++)
          aReportDef.MarkerShapes.Add(resArray[i]);
        return aReportDef.MarkerShapes;
      }

      return null;
    }

    /// <summary>
    /// Marks both collections as owned by this descriptor, matching the overrides that supply and
    /// store their lists.
    /// </summary>
    public override bool OwnsValue(AlfaMemberDescriptor md)
    {
      if (md.Name == "Colors")
        return true;

      if (md.Name == "MarkerShapes")
        return true;

      return base.OwnsValue(md);
    }

    /// <summary>
    /// Creates the blank item that the collection editor adds for each collection. Returns null for
    /// any other property.
    /// </summary>
    object IAlfaCollectionObjDescriptor.CreatePropertyInstance(AlfaObjPropDescriptor property, IList aCollection)
    {
      if (property.Name == "Colors")
        return new ChartColorRangeItem();

      if (property.Name == "MarkerShapes")
        return new MapChartMarkerShape();

      return null;
    }

    /// <summary>
    /// Picks a descriptor by the runtime type of the item being edited, so colour items and shapes
    /// each get their own grid layout. Returns null for other types.
    /// </summary>
    object IAlfaCollectionObjDescriptor.CreatePropertyObjectDescriptor(IAlfaPropertyGrid aPropGrid, object obj)
    {
      if (obj is ChartColorRangeItem)
        return new ChartColorRangeItemDescriptor(aPropGrid, (ChartColorRangeItem)obj);
      if (obj is MapChartMarkerShape)
        return new MapChartMarkerShapeDescriptor(aPropGrid, (MapChartMarkerShape)obj);
      return null;
    }
  }

  /// <summary>
  /// Grid layout for one MapChartMarkerShape. The three icon entries are alternatives;
  /// MapChartMarkerShapeDescriptor shows only the one that matches the icon type.
  /// </summary>
  [AlfaClass("AlfaDesignTemplate")]
  public class MapChartMarkerShapeTemplate
  {
    [AlfaDMember("Type", "Type", Group = "Common", IsEditable = true, HasConverter = true)]
    public int aType;
    [AlfaDMember("Name", "Id", Group = "Common")]
    public int Id;
    [AlfaDMember("Radius", "Radius", Group = "Common")]
    public int Radius;
    [AlfaDMember("Sides Count", "SidesCount", Group = "Common")]
    public int sidesCount;

    [AlfaDMember("Background Color", "BackColor", Group = "Common")]
    public string BackColor;
    [AlfaDMember("Border Color", "BorderColor", Group = "Common")]
    public string BorderColor;

    [AlfaDMember("Legend Text", "LegendText", Group = "Common")]
    public string LegendText;

    /// <summary>
    /// Not directly editable; the value comes from the Small, Large and Free list supplied by the
    /// descriptor.
    /// </summary>
    [AlfaDMember("Icon Type", "IconTypeDesign", Group = "Common", IsEditable = false, HasConverter = true)]
    public int IconType;

    [AlfaDMember("Icon", "SmallIconDesign", Group = "Common", IsEditable = true,
      HasPicture = true, EditStyle = "DropDown",
      DesignEditorType = AlfaPropGridEditorTypes.Custom,
      Description = "Defines the name of the icon (22x22).")]
    public int SmallIconDesign;

    [AlfaDMember("Icon", "LargeIconDesign", Group = "Common", IsEditable = true,
      HasPicture = true, EditStyle = "DropDown",
      DesignEditorType = AlfaPropGridEditorTypes.Custom,
      Description = "Defines the name of the icon (32x32).")]
    public int LargeIconDesign;

    [AlfaDMember("Icon", "FreeIconDesign", Group = "Common", IsEditable = true,
      HasPicture = true, EditStyle = "DropDown",
      DesignEditorType = AlfaPropGridEditorTypes.Custom,
      Description = "Defines the name of the icon.")]
    public int FreeIconDesign;
  }

  /// <summary>
  /// Descriptor for one marker shape. It supplies the shape-type and icon-type lists and switches
  /// which icon picker is visible.
  /// </summary>
  public class MapChartMarkerShapeDescriptor : AlfaObjDescriptor
  {
    public MapChartMarkerShapeDescriptor(IAlfaPropertyGrid aGrid, MapChartMarkerShape anObject)
      : base(aGrid, anObject, "Map Chart Marker Shape Description", "ITPlanSolution.MapChartMarkerShapeTemplate,ITPlan")
    {
      // Sets icon-picker visibility right away, so the grid is correct before any edit.
      CheckVisibility();
    }

    /// <summary>
    /// The base call stores the value first, so CheckVisibility reads the new icon type.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      bool res = base.ChangeMember(md, aVal);
      if (md.Name == "IconTypeDesign")
        CheckVisibility();
      return res;
    }

    /// <summary>
    /// Both "Type" and "IconTypeDesign" are offered as fixed, exclusive lists, so only the listed
    /// words can be chosen.
    /// </summary>
    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Type")
        return true;
      if (md.Name == "IconTypeDesign")
        return true;
      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "Type")
        return true;
      if (md.Name == "IconTypeDesign")
        return true;
      return base.IsMemberCollectionExclusive(md);
    }

    public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Type")
      {
        AlfaStrArray aVals = new AlfaStrArray("Circle,Polygon,Image", ',');
        if (aVals.Count > 0)
          return new StandardValuesCollection(aVals);
      }

      if (md.Name == "IconTypeDesign")
      {
        AlfaStrArray aVals = new AlfaStrArray("Small,Large,Free", ',');
        if (aVals.Count > 0)
          return new StandardValuesCollection(aVals);
      }

      return base.GetMemberCollection(md);
    }

    /// <summary>
    /// Shows exactly one of the Small, Large and Free icon pickers, matching the shape's IconType.
    /// An IconType outside these three cases leaves visibility as it was. FindMember results are
    /// checked, so a missing template entry is skipped.
    /// </summary>
    private void CheckVisibility()
    {
      // Reads the edited shape through the base descriptor's object field; it must be a
      // MapChartMarkerShape for the cast to succeed.
      MapChartMarkerShape aShape = (MapChartMarkerShape)baseObject;

      AlfaMemberDescriptor ssd = this.FindMember("SmallIconDesign");
      AlfaMemberDescriptor lsd = this.FindMember("LargeIconDesign");
      AlfaMemberDescriptor fsd = this.FindMember("FreeIconDesign");

      switch (aShape.IconType)
      {
        case AlfaIconType.Small:
          if (ssd != null)
            ssd.Visible = true;
          if (lsd != null)
            lsd.Visible = false;
          if (fsd != null)
            fsd.Visible = false;
          break;
        case AlfaIconType.Large:
          if (ssd != null)
            ssd.Visible = false;
          if (lsd != null)
            lsd.Visible = true;
          if (fsd != null)
            fsd.Visible = false;
          break;
        case AlfaIconType.Free:
          if (ssd != null)
            ssd.Visible = false;
          if (lsd != null)
            lsd.Visible = false;
          if (fsd != null)
            fsd.Visible = true;
          break;
      }
    }
  }
}
