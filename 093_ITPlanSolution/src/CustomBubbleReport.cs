/*
 * Builds and runs a bubble-chart report. CreateView produces a view definition with a parameters
 * panel holding an Update button and a diagram presentation control; that control's XmlDef carries
 * a serialized CustomBubbleReportDef. At runtime, OnEnterView reads that definition back.
 * OnGetPresentationData then runs its query and turns each result row into a BubbleReportItem
 * through BubbleReportItemFactory. MakeLayout packs the items with BubblePackLayouter and scales
 * them into a square of ReportDiameterPixels, and they are drawn with an optional legend.
 * ScanForQueries exposes the stored query to the query-owner mechanism, and CustomBubbleReportDef
 * maps result column names to bubble attributes and round-trips them through XML.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using ITPlanSolution.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
  using DataTable = AlfaCore.AlfaDataSet;

  public class CustomBubbleReportHandler : CustomReport_ViewHandler, IQueryOwner
  {
    CustomBubbleReportDef _reportDef = new CustomBubbleReportDef();

    /// <summary>
    /// Gets the QuanoLix.AlfaControlDef that defines the root control of the standard report.
    /// This is the control with Type = "Presentation", SubType = "Diagram".
    /// </summary>
    /// <param name="aViewDef">The view definition to search in.</param>
    /// <returns>The AlfaControlDef that defines the root control of the report or null if not found.</returns>
    public static AlfaControlDef GetReportRootControlDef(AlfaViewDef aViewDef)
    {
      // Takes the first match in TraverseControlDefs order; the view built by CreateView contains
      // exactly one such control.
      return aViewDef.TraverseControlDefs().FirstOrDefault(ctrlDef => ctrlDef.Type == "Presentation" &&
        ctrlDef.SubType == "Diagram");
    }

    /// <summary>
    /// Never returns null. A null view, a view with no diagram control, or an empty XmlDef all give
    /// a default definition with an empty query, legend on and an 800-pixel diameter.
    /// </summary>
    public static CustomBubbleReportDef ReadReportDef(AlfaViewDef aViewDef)
    {
      var result = new CustomBubbleReportDef();

      if (aViewDef is null)
        return result;

      string reportDefXml = GetReportRootControlDef(aViewDef)?.XmlDef;
      // The null-conditional above makes reportDefXml null when no control is found, so this one
      // check covers both the missing-control and the empty-definition cases.
      if (reportDefXml.IsEmptyOrNull())
        return result;

      // read in the report def 
      XmlSerializableUtils.ReadXml(result, CustomBubbleReportDef.XMLTAG, reportDefXml);
      return result;
    }
    /// <summary>
    /// The presentation control must keep Type "Presentation" and SubType "Diagram", because
    /// GetReportRootControlDef and ScanForQueries find the report definition by exactly those two
    /// values.
    /// </summary>
    public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
    {
      // Create POs
      AlfaPresentationDef poDef = new() { Name = "PO1", HasActionButton = false, HasDeleteButton = false, HasEditButton = false, HasShowButton = false, HasExportButton = true, HasNavigateButton = true, HasToolBar = true, HasCaptionBar = false, HasZoomButton = false };
      // The presentation object is linked to the diagram control through its Name, which the
      // control's Source property refers to below.
      AlfaPresentationItemDef elem1 = new("SEMANTICCLASS");
      poDef.Items.Add(elem1);

      // Create the view . Base view parameters
      var viewDef = new AlfaViewDef()
      {
        HasCancelButton = false,
        HasOKButton = false,
        HasObjectCaption = true,
        HasActionButton = false,
        HasCaptionBar = false,
        HasDeleteButton = false,
        HasToolBar = false,
        HasDetachButton = false,
        HasEditButton = false,
        HasExportButton = false,
        HasNavigateButton = false,
        HasShowButton = false,
        HasZoomButton = false,
        CanCreateBookmark = false,
        CanCreateExpressView = false,
        IsConfigurable = false,
        Caption = Tr.TranslateMM(aReport.Caption),
        Width = 800,
        Height = 600,
        Type = AlfaViewDef.Types.GraphicView,
        DesignType = AlfaViewDef.DesignTypes.ReportView,
        Name = "CustomBubbleReport_View",
        ObjectViewMode = ObjectViewMode.Edit,
        AssemblyClass = typeof(CustomBubbleReportHandler).FullName,
        AssemblyName = typeof(CustomBubbleReportHandler).Assembly.GetName().Name,
        Accessibility = AlfaAccessibility.Public,
        SaveContext = true,
        OwnerTag = aReport
      };

      // create the eventhandler method for OnEnterView
      viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

      // Create the top panel to hold the report parameter controls
      AlfaControlDef topPanelDef = new()
      {
        Name = "ParametersPanel",
        Collapsable = true,
        Type = "Panel",
        Dock = "Top",
        Height = 87,
        TabIndex = 0
      };
      viewDef.Controls.Add(topPanelDef);

      // Create the update button 
      var submitButtonDef = new AlfaControlDef()
      {
        Name = "SubmitButton",
        Type = "Button",
        DefaultButton = true, //Enter pressed while focus is different button, DefaultButton will be pressed
        Height = 20,
        Width = 100,
        Top = 20,
        Left = 300,
        TabIndex = 0,
        Caption = Tr.TranslateMM("Update"),
        Submit = true
      };
      submitButtonDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
      topPanelDef.Controls.Add(submitButtonDef);

      // Create the report presentation control.
      AlfaControlDef presentationControlDef = new()
      {
        Name = "CustomBubbleReportPresentationControl",
        Type = "Presentation",
        SubType = "Diagram",
        Dock = "Fill",
        RefreshOnSubmit = true,
        Source = poDef.Name,
        TabIndex = 1
      };

      // Binds the control's data request to OnGetPresentationData, the handler method marked with
      // the matching AlfaMethodAttribute further down.
      presentationControlDef.Methods.Add(new AlfaMethod("OnGetPresentationData", "OnGetPresentationData"));

      viewDef.Controls.Add(presentationControlDef);
      viewDef.PresentationObjects.Add(poDef);

      // Seeds the control with a default definition, so a new report starts with an empty query;
      // ReadReportDef later reads the definition from this XmlDef.
      presentationControlDef.XmlDef = XmlSerializableUtils.WriteXml(new CustomBubbleReportDef());

      aReport.ViewDef = viewDef;
      // ViewDef and its serialized form View are both set here, so the two stay consistent as
      // created.
      aReport.View = XmlSerializableUtils.WriteXml(viewDef);
    }

    [AlfaMethodAttribute("ViewHandler", "OnEnterView")]
    public override void OnEnterView(IAlfaView aView)
    {
      base.OnEnterView(aView);

      // If the base handler already recorded an error, the definition is not read and _reportDef
      // keeps its previous value.
      if (aView.ErrorState.IsError)
        return;
      try
      {

        _reportDef = CustomBubbleReportHandler.ReadReportDef(aView.ViewDef);

      }
      catch (Exception e)
      {
        // A failure while reading is recorded on the view instead of being thrown, and _reportDef
        // is left as it was before.
        aView.ErrorState.Set(e);
      }
    }

    [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
    public void OnGetPresentationData(AlfaPresentationDiagram anObject)
    {
      // A null diagram is assigned when the query returns no rows.
      anObject.Diagram = CreateDiagram(anObject);
    }

    /// <summary>
    /// Holds one row's bubble. X and Y are its centre and Radius half its size. Radius first holds
    /// the data value from the row; MakeLayout then replaces all three with pixel values.
    /// </summary>
    private class BubbleReportItem
    {
      internal double X { get; set; }
      internal double Y { get; set; }
      internal double Radius { get; set; } = 1;

      internal Color BubbleColor { get; set; } = Color.Transparent;

      internal Color BorderColor { get; set; } = Color.Empty;

      internal string Text { get; set; } = string.Empty;

      internal Color TextColor { get; set; } = Color.Black;

      internal string Tooltip { get; set; } = string.Empty;

      internal AlfaReference BubbleRef { get; set; } = AlfaReference.Empty;

      internal string View { get; set; } = string.Empty;

      internal string LegendText { get; set; } = string.Empty;

      internal string LegendGroup { get; set; } = string.Empty;

      internal AlfaDiagramObject ToDiagramObject(AlfaDiagram aDiagram)
      {
        // Bounding square around the centre; for example X=100, Y=50 and Radius=10 give Left 90,
        // Right 110, Top 40 and Bottom 60.
        AlfaDRect rect = new()
        {
          Top = Y - Radius,
          Bottom = Y + Radius,
          Left = X - Radius,
          Right = X + Radius,
        };

        // Create diagram object with "Circle" as shape name. This will be a circle if there is a circle shapedef with that name in the diagram's stencil, and a rectangle shape otherwise.
        var dop = aDiagram.CreateObject("Circle", rect);

        // Text, colours, reference and navigation are applied only when the created shape is a
        // node shape; otherwise the object keeps the shape's defaults.
        if (dop.Shape is AlfaDiagramNodeShape nodeShape)
        {
          nodeShape.Text = Text;
          // An Empty colour from the row is drawn transparent instead of being left to the shape
          // default, and an Empty text colour falls back to black.
          nodeShape.BackColor = (BubbleColor == Color.Empty) ? Color.Transparent : BubbleColor;
          nodeShape.ToolTip = Tooltip;
          var textAttr = nodeShape.TextAttr;
          textAttr.VerAlign = VerAlignment.Center;
          textAttr.Color = (TextColor == Color.Empty) ? Color.Black : TextColor;
          nodeShape.ActiveRef = BubbleRef;
          nodeShape.NavigationUrl = View;

          // specifically set border color if provided - which can also be Color.Empty, meaning there is no border at all
          if (BorderColor != Color.Empty)
            nodeShape.PenAttr.Color = BorderColor;
        }

        return dop;
      }
    }

    private AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject)
    {
      // use baseref as reference to the artifact of all items 
      artifactRef = wj.ApplyToClass.IsEmptyOrNull() ? anObject.View.BaseReference : anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);

      // Get report data
      AlfaDataSet dataSet = SqlReportHelper.GetReportDataSet(wj, anObject, _reportDef.Query, true, artifactRef, anObject.ContextReference, Cntx, true);

      // If the data set has 1 row at least, create and return a diagram.
      if (AlfaDataSet.IsNullOrEmpty(dataSet))
        return null;

      // create diagram, but no stencil to use only default shapes available in the diagram - to avoid an expensive stencil refresh() in case e.g. one of the hosting resources are not available
      var diagram = anObject.CreateDiagram(true);
      // The canvas is a square whose side is ReportDiameterPixels, the same value MakeLayout uses
      // to scale positions.
      diagram.Width = diagram.Height = _reportDef.ReportDiameterPixels;

      // parse the result into report items
      var factory = new BubbleReportItemFactory(dataSet, _reportDef);
      // Produces one item per row, in row order. The list is materialized so that the radius and
      // position changes made by MakeLayout apply to the same objects that are drawn.
      ICollection<BubbleReportItem> items = dataSet.Rows.Enumerate().Select(factory.Build).ToList();

      // calculate (x,y) positions of the bubbles
      MakeLayout(items, _reportDef.ReportDiameterPixels);

      // add all the items to the diagram
      foreach (var item in items)
        item.ToDiagramObject(diagram);

      // build Legend
      if (_reportDef.ShowLegend)
      {
        var legend = anObject.CreateLegend();

        // Only items with both a legend text and a legend group get legend entries, with one
        // legend group per distinct group value.
        foreach (var itemsByLegendGroup in items
          .Where(item => item.LegendText.HasContent() && item.LegendGroup.HasContent())
          .GroupBy(item => item.LegendGroup))
        {
          var group = legend.CreateGroup(itemsByLegendGroup.First().LegendGroup);
          group.Layout = AlfaPOLegendLayoutType.Vertical;
          // Entries are deduplicated by their text and colour pair. For example, three rows
          // "High"/Red and one row "Low"/Green give two circles, and the column count equals the
          // number of entries.
          var uniqueItems = itemsByLegendGroup.GroupBy(gg => new { gg.LegendText, gg.BubbleColor }).Select(gg => gg.First()).ToArray();
          group.ColumnCount = uniqueItems.Count();
          foreach (var item in uniqueItems)
            group.CreateRectangle(item.LegendText, item.BubbleColor).Shape = AlfaMilestoneShape.Circle;
        }
      }

      return diagram;
    }

    class BubbleReportItemFactory
    {
      /// <summary>
      /// Each index stays -1 when its column name is empty; otherwise it holds the IndexOf result.
      /// Build treats any negative index as "not mapped".
      /// </summary>
      readonly int RadiusColumnIndex = -1;
      readonly int BubbleColorColumnIndex = -1;
      readonly int TextColumnIndex = -1;
      readonly int TextColorColumnIndex = -1;
      readonly int TooltipColumnIndex = -1;
      readonly int ViewColumnIndex = -1;
      readonly int LegendTextColumnIndex = -1;
      readonly int LegendGroupColumnIndex = -1;
      readonly int ObjRefColumnIndex = -1;
      readonly int BorderColorColumnIndex = -1;
      bool ShowLegend = false;

      internal BubbleReportItemFactory(DataTable aDataSet, CustomBubbleReportDef aReportDef)
      {
        ShowLegend = aReportDef.ShowLegend;
        var columns = aDataSet.Columns;

        if (aReportDef.ObjRefColumnName.HasContent())
          ObjRefColumnIndex = columns.IndexOf(aReportDef.ObjRefColumnName);

        if (aReportDef.RadiusColumnName.HasContent())
          RadiusColumnIndex = columns.IndexOf(aReportDef.RadiusColumnName);

        if (aReportDef.BubbleColorColumnName.HasContent())
          BubbleColorColumnIndex = columns.IndexOf(aReportDef.BubbleColorColumnName);

        if (aReportDef.BorderColorColumnName.HasContent())
          BorderColorColumnIndex = columns.IndexOf(aReportDef.BorderColorColumnName);

        if (aReportDef.TextColumnName.HasContent())
          TextColumnIndex = columns.IndexOf(aReportDef.TextColumnName);

        if (aReportDef.TextColorColumnName.HasContent())
          TextColorColumnIndex = columns.IndexOf(aReportDef.TextColorColumnName);

        if (aReportDef.TooltipColumnName.HasContent())
          TooltipColumnIndex = columns.IndexOf(aReportDef.TooltipColumnName);

        if (aReportDef.ViewColumnName.HasContent())
          ViewColumnIndex = columns.IndexOf(aReportDef.ViewColumnName);

        // Legend columns are resolved only when the legend is shown, so Build leaves legend text
        // and group empty otherwise.
        if (ShowLegend)
        {
          if (aReportDef.LegendTextColumnName.HasContent())
            LegendTextColumnIndex = columns.IndexOf(aReportDef.LegendTextColumnName);
          if (aReportDef.LegendGroupColumnName.HasContent())
            LegendGroupColumnIndex = columns.IndexOf(aReportDef.LegendGroupColumnName);
        }
      }

      /// <summary>
      /// Every unmapped attribute falls back to the same default that BubbleReportItem uses, except
      /// the reference, which falls back to the row's own reference.
      /// </summary>
      internal BubbleReportItem Build(AlfaDataSetRow aRow)
      {
        return new BubbleReportItem()
        {
          BubbleRef = (ObjRefColumnIndex >= 0) ? aRow.GetReference(ObjRefColumnIndex) : aRow.Reference,
          Radius = (RadiusColumnIndex >= 0) ? aRow.GetReal(RadiusColumnIndex) : 1.0,
          BubbleColor = (BubbleColorColumnIndex >= 0) ? aRow.GetColorValueSafe(BubbleColorColumnIndex) : Color.Transparent,
          BorderColor = (BorderColorColumnIndex >= 0) ? aRow.GetColorValueSafe(BorderColorColumnIndex) : Color.Empty,
          Text = (TextColumnIndex >= 0) ? aRow.GetString(TextColumnIndex) : string.Empty,
          TextColor = (TextColorColumnIndex >= 0) ? aRow.GetColorValueSafe(TextColorColumnIndex) : Color.Black,
          Tooltip = (TooltipColumnIndex >= 0) ? aRow.GetString(TooltipColumnIndex) : string.Empty,
          View = (ViewColumnIndex >= 0) ? aRow.GetString(ViewColumnIndex, false) : string.Empty,
          LegendText = (ShowLegend && LegendTextColumnIndex >= 0) ? aRow.GetString(LegendTextColumnIndex) : string.Empty,
          LegendGroup = (ShowLegend && LegendGroupColumnIndex >= 0) ? aRow.GetString(LegendGroupColumnIndex) : string.Empty,
        };
      }
    }

    /// <summary>
    /// Each item is wrapped in a Bubble with its data radius and keyed by the bubble's Id, so that
    /// positions computed by LayoutBubbles can be mapped back to the items. The returned data
    /// diameter sets the pixel scale.
    /// </summary>
    private void MakeLayout(ICollection<BubbleReportItem> anItems, double viewDiameterPixels)
    {
      // Below 10 pixels no layout is done, and items keep their data radius and X=Y=0.
      if (viewDiameterPixels < 10)
        return;

      var bubbleFromId = new Dictionary<long, BubbleReportItem>();
      var layoutBubbles = new List<Bubble>();

      foreach (var item in anItems)
      {
        var bubble = new Bubble() { Radius = item.Radius };
        layoutBubbles.Add(bubble);
        bubbleFromId.Add(bubble.Id, item);
      }

      double viewDataDiameter = BubblePackLayouter.LayoutBubbles(layoutBubbles);

      // A non-positive diameter cannot give a scale ratio, so the items are left unscaled.
      if (viewDataDiameter <= 0)
        return;

      double viewRadiusPixels = viewDiameterPixels / 2;
      // Worked example: a diameter of 800 gives viewRadiusPixels 400; with a data diameter of 20
      // the ratio is 20, so a bubble at (5,-3) with radius 2 ends up at X 500, Y 340 with radius
      // 40.
      double dataToPixelRatio = viewRadiusPixels / viewDataDiameter;

      foreach (var bubble in layoutBubbles)
      {
        var item = bubbleFromId[bubble.Id];
        item.Radius = dataToPixelRatio * bubble.Radius;
        // Adding viewRadiusPixels moves the layout origin to the centre of the square canvas.
        item.X = viewRadiusPixels + dataToPixelRatio * bubble.X;
        item.Y = viewRadiusPixels + dataToPixelRatio * bubble.Y;
      }
    }

    /// <summary>
    /// This callup provides the report an object to add queries to. A query is required to have a name and a query statement.
    /// The name is the key by which overriden queries can be set to the report. 
    /// </summary>
    /// <param name="aQueryInfoObj">Query info object to return all queries the object recognize.</param>
    public void ScanForQueries(QueryInfoObject aQueryInfoObj)
    {
      // Find the report process instance. Get the view def from the report. View def has the queries to add.
      var owner = aQueryInfoObj.Owner as AlfaReport;
      // Owners that are not reports, and reports without a view definition, contribute no query.
      var viewDef = owner?.ViewDef;
      if (viewDef is null) return;

      string reportDefXml = GetReportRootControlDef(viewDef)?.XmlDef;
      if (reportDefXml.IsEmptyOrNull()) return;

      CustomBubbleReportDef repDef = new();
      try
      {
        XmlSerializableUtils.ReadXml(repDef, CustomBubbleReportDef.XMLTAG, reportDefXml);
        if (repDef.Query.HasContent())
          aQueryInfoObj.AddQuery(repDef.Query, repDef.Name);
      }
      catch (Exception ex)
      {
        // A definition that cannot be parsed is logged at debug level and not thrown, so it simply
        // contributes no query.
        LogHelper.WriteDebug(LogSubjects.DesignTime, ex.Message, ex);
      }
    }
  }


  /// <summary>
  /// Each ColumnName property names a result column that feeds one bubble attribute; an empty name
  /// leaves that attribute at its default.
  /// </summary>
  public class CustomBubbleReportDef : IAlfaXmlSerializable, IReportQuery
  {
    #region Xml attribute constants
    public const string XMLTAG = "CustomBubbleReportDef";
    #endregion //Xml attribute constants

    #region Private data members. More accessible as properties

    public string RadiusColumnName { get; set; } = string.Empty;
    public string ObjRefColumnName { get; set; } = string.Empty;

    public string BubbleColorColumnName { get; set; } = string.Empty;

    public string BorderColorColumnName { get; set; } = string.Empty;

    public string TextColumnName { get; set; } = string.Empty; 
    public string TextColorColumnName { get; set; } = string.Empty;

    public string TooltipColumnName { get; set; } = string.Empty;

    public string ViewColumnName { get; set; } = string.Empty;

    public bool ShowLegend { get; set; } = true;

    public string LegendTextColumnName { get; set; } = string.Empty;
    public string LegendGroupColumnName { get; set; } = string.Empty;

    #endregion //Private data members

    #region Public properties

    /// <summary>
    /// Always reads as empty, and the setter discards whatever it is given.
    /// </summary>
    public string Name { get => string.Empty; set { } }

    public string Query { get; set; } = string.Empty;

    public int ReportDiameterPixels { get; set; } = 800;

    // this is used by the IReportQuery interface as the native sql editor.
    public string NativeSqlEditor { get => Query; set => Query = value.Trim(); }

    // this is used by the IReportQuery interface as the AQL editor.
    public string AQLEditor { get => Query; set => Query = value.Trim(); }

    public string XmlElementTag => XMLTAG;
    #endregion

    /// <summary>
    /// Unknown attributes are ignored. A ShowLegend or ReportDiameterPixels value that cannot be
    /// parsed keeps the current value.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader xmlReader)
    {
      // read the attributes
      for (var n = 0; n < xmlReader.AttributeCount; n++)
      {
        xmlReader.MoveToAttribute(n);
        switch (xmlReader.Name)
        {
          case "RadiusColumnName":
            this.RadiusColumnName = xmlReader.Value;
            break;
          case "ObjRefColumnName":
            this.ObjRefColumnName = xmlReader.Value;
            break;
          case "BubbleColorColumnName":
            this.BubbleColorColumnName = xmlReader.Value;
            break;
          case "BorderColorColumnName":
            this.BorderColorColumnName = xmlReader.Value;
            break;
          case "TextColumnName":
            this.TextColumnName = xmlReader.Value;
            break;
          case "TextColorColumnName":
            this.TextColorColumnName = xmlReader.Value;
            break;
          case "TooltipColumnName":
            this.TooltipColumnName = xmlReader.Value;
            break;
          case "ViewColumnName":
            this.ViewColumnName = xmlReader.Value;
            break;
          case "LegendTextColumnName":
            this.LegendTextColumnName = xmlReader.Value;
            break;
          case "LegendGroupColumnName":
            this.LegendGroupColumnName = xmlReader.Value;
            break;
          case "ShowLegend":
            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other value throws,
            // and that exception is swallowed here.
            try { this.ShowLegend = System.Xml.XmlConvert.ToBoolean(xmlReader.Value); } catch { }
            break;
          case "ReportDiameterPixels":
            if (int.TryParse(xmlReader.Value, out var value))
              this.ReportDiameterPixels = value;
            break;
        }
      }

      // read the elements
      xmlReader.MoveToElement();
      if (xmlReader.IsEmptyElement)
        return;
      while (xmlReader.Read())
      {
        switch (xmlReader.NodeType)
        {
          case System.Xml.XmlNodeType.Element:
            if (xmlReader.Name == "Query")
            {
              // Reads the nodes inside the Query element up to its end tag. Only CDATA content is
              // taken, and if there are several sections the last one wins.
              while (xmlReader.Read() && xmlReader.NodeType != System.Xml.XmlNodeType.EndElement)
                if (xmlReader.NodeType == System.Xml.XmlNodeType.CDATA)
                  Query = xmlReader.Value;
            }
            break;

          // end of object
          case System.Xml.XmlNodeType.EndElement:
            // The Query element's end tag is consumed by the inner loop, so the first end tag met
            // here is the definition's own closing tag.
            return;
        }
      }
    }

    /// <summary>
    /// Write the object tree to an alfa xml stream
    /// </summary>
    /// <param name="xmlWriter">Xml stream to write to</param>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      // Column names that are empty are omitted, and reading the XML back leaves them empty.
      // ShowLegend and ReportDiameterPixels are always written.
      xmlWriter.WriteStartElement(XmlElementTag);

      if (RadiusColumnName.HasContent())
        xmlWriter.WriteAttributeString("RadiusColumnName", RadiusColumnName);

      if (ObjRefColumnName.HasContent())
        xmlWriter.WriteAttributeString("ObjRefColumnName", ObjRefColumnName);

      if (BubbleColorColumnName.HasContent())
        xmlWriter.WriteAttributeString("BubbleColorColumnName", BubbleColorColumnName);

      if (BorderColorColumnName.HasContent())
        xmlWriter.WriteAttributeString("BorderColorColumnName", BorderColorColumnName);

      if (TextColumnName.HasContent())
        xmlWriter.WriteAttributeString("TextColumnName", TextColumnName);

      if (TextColorColumnName.HasContent())
        xmlWriter.WriteAttributeString("TextColorColumnName", TextColorColumnName);

      if (TooltipColumnName.HasContent())
        xmlWriter.WriteAttributeString("TooltipColumnName", TooltipColumnName);

      if (ViewColumnName.HasContent())
        xmlWriter.WriteAttributeString("ViewColumnName", ViewColumnName);

      xmlWriter.WriteAttributeString("ShowLegend", System.Xml.XmlConvert.ToString(ShowLegend));

      if (LegendTextColumnName.HasContent())
        xmlWriter.WriteAttributeString("LegendTextColumnName", LegendTextColumnName);

      if (LegendGroupColumnName.HasContent())
        xmlWriter.WriteAttributeString("LegendGroupColumnName", LegendGroupColumnName);
      
      xmlWriter.WriteAttributeString("ReportDiameterPixels", System.Xml.XmlConvert.ToString(ReportDiameterPixels));

      // The query is stored as a CDATA child element, matching what ReadXml reads; an empty query
      // writes no Query element at all.
      if (Query.HasContent())
      {
        xmlWriter.WriteStartElement("Query");
        xmlWriter.WriteCData(Query);
        xmlWriter.WriteEndElement();
      }

      xmlWriter.WriteEndElement();
    }
  }
}
