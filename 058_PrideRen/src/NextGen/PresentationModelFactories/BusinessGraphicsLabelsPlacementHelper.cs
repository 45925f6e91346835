/*
 * Positions text labels beside portfolio item shapes in an SVG chart and writes the SVG for them.
 * Callers first register each item with PrepareForItemLabeling, which records the item's center,
 * bounding size, SVG element ID and path under a fresh layout-object key. PlaceLabels then loads
 * the named font sizes from the model source once and measures every label's text with GDI+. It
 * hands those sizes to the placement engine and passes the returned rectangles to
 * GenerateLabelsSvg. For each placed label, the SVG gets a mask that hides the connector inside
 * the shape, a connector line from the nearest label corner to the shape center, and a group
 * holding a box and centered text.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Globalization;
using System.Drawing;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Html;
using PrideRen.PortfolioElements;
using QuanoLix;
using ObdaLix;
using ObdaLix.LabelLayout;

namespace PrideRen.NextGen.PresentationModelFactories;

public class BusinessGraphicsLabelsPlacementHelper
{
    /// <summary>
    /// Ties the engine's layout object back to the item it stands for, the SVG element ID used to
    /// build mask and label IDs, and the element's "d" path, which may be null or empty when the
    /// shape is not a path.
    /// </summary>
    private record LabelLayoutDescriptor (ObdaLixObject LayoutObj, AlfaPortfolioItem PortfolioItem, string ItemSvgElementID, string ItemSvgPath);
    /// <summary>
    /// One entry of the font size definition; for example a FontSizeDef element with SizeName="S"
    /// and Size="10" maps the name S to 10 pixels.
    /// </summary>
    public class FontSizeItem
    {
        [XmlAttribute("SizeName")]
        public string FsName { get; set; }
        [XmlAttribute("Size")]
        public int Fsize { get; set; }
    }

    /// <summary>
    /// Root of the XML read by LoadFontSizes: a FontSizeDefs element holding FontSizeDef children.
    /// </summary>
    [XmlRoot("FontSizeDefs")]
    public class FontSizesCollection
    {
        [XmlElement("FontSizeDef")]
        public List<FontSizeItem> Items { get; set; }
    }

    /// <summary>
    /// Size name used when an item names no size or an unknown one; the loaded definition must
    /// contain it, or GetFontSize throws.
    /// </summary>
    private const string DEFAULT_LABEL_SIZE = "S";
    /// <summary>
    /// Padding passed to the placement engine together with every label size.
    /// </summary>
    private const int DEFAULT_LABEL_BOX_PADDING = 2;

    private const string DEFAULT_LINE_COLOR = "#333333";
    private const string DEFAULT_BORDER_COLOR = "#333333";
    private const string DEFAULT_BACKGROUND_COLOR = "none";
    private const int DEFAULT_LINE_WIDTH = 1;
    public const int DEFAULT_BORDER_WIDTH = 1;

    private readonly LabelsPlacementEngine _engine;
    private readonly IUserSessionModelSourceAccessor _msAccessor;
    /// <summary>
    /// Name-to-pixel-size map, loaded by the first PlaceLabels call and reused afterwards;
    /// GetFontSize needs it to be set.
    /// </summary>
    private Dictionary<string, int> _fontSizesMap = null;

    private const string FONT_DEF_OBJ_NAME = "PortfolioLabelsFontSizeDef";

    /// <summary>
    /// Reads the XML definition named FONT_DEF_OBJ_NAME and turns each FontSizeDef into a map
    /// entry; throws InvalidOperationException when the definition is missing or empty, or when it
    /// has no FontSizeDef list.
    /// </summary>
    private static Dictionary<string, int> LoadFontSizes(AlfaCore.AlfaModelSource ms)
    {
        string fontDefXml = ((AlfaObjectDef)ms.ViewManager.GetXmlObjectDef(FONT_DEF_OBJ_NAME))?.XmlDef;
        if (string.IsNullOrEmpty(fontDefXml))
        {
            throw new InvalidOperationException("Portfolio label font sizes definition has not been found.");
        }
        XmlSerializer ser = new XmlSerializer(typeof(FontSizesCollection));
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        ns.Add(String.Empty, String.Empty);
        using (TextReader reader = new StringReader(fontDefXml))
        {
            FontSizesCollection sizesCollection = (FontSizesCollection)ser.Deserialize(reader);
            var list = sizesCollection?.Items;
            if (list == null)
            {
                throw new InvalidOperationException("Portfolio label font sizes definition is incorrect.");
            }
            Dictionary<string, int> resultMap = new Dictionary<string, int>();
            // A repeated size name does not throw: the later entry overwrites the earlier one.
            foreach (FontSizeItem item in list)
            {
                resultMap[item.FsName] = item.Fsize;
            }
            return resultMap;
        }
    }

    /// <summary>
    /// Keyed by the layout object's ObjGuid, so placements returned by the engine, which carry the
    /// layout object, can be traced back to their item.
    /// </summary>
    private readonly Dictionary<string, LabelLayoutDescriptor> _layoutObjToItemMap = new();
    public BusinessGraphicsLabelsPlacementHelper(LabelsPlacementEngine engine,
                                                 IUserSessionModelSourceAccessor msAccessor)
    {
        _engine = engine;
        _msAccessor = msAccessor;
    }

    /// <summary>
    /// The mask ID is written onto the item by PrepareForItemLabeling and reused as the mask
    /// element's id, so both must agree; for example, element "p5" gives "holep5".
    /// </summary>
    public string MakeMaskID(string elID)
    {
        return "hole" + elID;
    }
    /// <summary>
    /// For example, element "p5" gives "label_p5"; the connector's data-startid points at the group
    /// with this id.
    /// </summary>
    public string MakeLabelID(string elID)
    {
        return "label_" + elID;
    }
    /// <summary>
    /// Must be called for each item before PlaceLabels. The layout object is centered on the item
    /// with the shape's bounding size. An item whose SVG element has no id is rejected, and Add
    /// throws if the same ObjGuid is registered twice.
    /// </summary>
    public void PrepareForItemLabeling(AlfaPortfolioItem it,
                                       AlfaDPoint center,
                                       PortfolioItemShape shape,
                                       HtmlGenericControl svgItem)
    {
        AlfaDSize itemSize = shape.BoundingRectangleSize;
        ObdaLixObject lo = new ObdaLixObject(center.X,
                                                            center.Y,
                                                            itemSize.Width,
                                                            itemSize.Height);
        string elID = svgItem.Attributes["id"];
        if (string.IsNullOrEmpty(elID))
        {
            throw new InvalidOperationException("SVG item has no ID");
        }
        svgItem.Attributes["data-alfa-mask-id"] = MakeMaskID(elID);
        _layoutObjToItemMap.Add(lo.ObjGuid, new LabelLayoutDescriptor(lo, it, elID, svgItem.Attributes["d"]));
    }
    /// <summary>
    /// Resolves a size name to pixels; an empty or unknown name falls back to the S entry, so a
    /// missing "XL" yields the S size.
    /// </summary>
    private int GetFontSize(string sizeID)
    {
        if (!string.IsNullOrEmpty(sizeID) && _fontSizesMap.TryGetValue(sizeID, out int value))
        {
            return value;
        }
        return _fontSizesMap[DEFAULT_LABEL_SIZE];
    }
    /// <summary>
    /// Font sizes load on the first call only. Every registered item is sent to the engine, and
    /// items without text go with a null size. If no item has text, the method returns before
    /// calling the engine and adds no SVG.
    /// </summary>
    public void PlaceLabels(HtmlGenericControl containerControl,
                            double canvasWidth,
                            double canvasHeight)
    {
        if (_fontSizesMap == null)
        {
            _fontSizesMap = LoadFontSizes(_msAccessor.UserModelSource);
        }
        // One Font per distinct pixel size, shared by all labels of that size and disposed in the
        // finally block even if measuring or placement throws.
        var fontDict = new Dictionary<int, Font>();

        // The 1x1 bitmap only supplies a Graphics object for MeasureString; nothing is drawn on
        // it.
        using (Bitmap bmp = new Bitmap(1, 1))
        using (var graph = Graphics.FromImage(bmp))
        {
            var labelForLayout = new List<(ObdaLixObject lo, AlfaDSize? labelSize)>(_layoutObjToItemMap.Count);
            bool hasLabels = false;

            try
            {
                foreach (LabelLayoutDescriptor lss in _layoutObjToItemMap.Values)
                {
                    AlfaPortfolioItem item = lss.PortfolioItem;
                    string labelText = item.LabelText;
                    if (string.IsNullOrEmpty(labelText))
                    {
                        labelForLayout.Add((lss.LayoutObj, null));
                        continue;
                    }

                    int fontSize = GetFontSize(item.LabelHeight);

                    if (!fontDict.TryGetValue(fontSize, out var font))
                    {
                        // Pixel units keep the measured size in the same units as the SVG
                        // font-size, which is later written from the same map.
                        font = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
                        fontDict.Add(fontSize, font);
                    }

                    // The measured width and height become the label box size the engine has to
                    // fit.
                    SizeF actualSize = graph.MeasureString(labelText, font);
                    var sz = new AlfaDSize(actualSize.Width, actualSize.Height);
                    labelForLayout.Add((lss.LayoutObj, sz));
                    hasLabels = true;
                }

                if (!hasLabels)
                {
                    return;
                }

                // The engine returns a placement per layout object; a null rectangle means that
                // label gets no SVG.
                ICollection<(ObdaLixObject lo, AlfaDRect? labRect)> newLabelPlacement = _engine.PlaceLabels(labelForLayout, DEFAULT_LABEL_BOX_PADDING);
                GenerateLabelsSvg(containerControl, newLabelPlacement, canvasWidth, canvasHeight);
            }
            finally
            {
                foreach (var font in fontDict.Values)
                {
                    font.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Appends the elements for each placed label to the container in this order: mask, connector
    /// line, then a group with box and text. Labels whose rectangle is null are skipped.
    /// </summary>
    private void GenerateLabelsSvg(HtmlGenericControl containerControl,
                                   IEnumerable<(ObdaLixObject lo, AlfaDRect? labRect)> labelsLayout,
                                   double canvasWidth,
                                   double canvasHeight)
    {

        HtmlGenericControl labelGroupContainer;
        string borderWidthStr = DEFAULT_BORDER_WIDTH.ToString(CultureInfo.InvariantCulture);
        string lineWidthStr = DEFAULT_LINE_WIDTH.ToString(CultureInfo.InvariantCulture);
        string widthStr = canvasWidth.ToString(CultureInfo.InvariantCulture);
        string heightStr = canvasHeight.ToString(CultureInfo.InvariantCulture);
        // Every lo here must have been registered by PrepareForItemLabeling; an unknown ObjGuid
        // throws KeyNotFoundException at the lookup below.
        foreach ((ObdaLixObject lo, AlfaDRect? labRect) in labelsLayout.Where(v => v.labRect != null))
        {
            LabelLayoutDescriptor shape = _layoutObjToItemMap[lo.ObjGuid];
            AlfaDRect lbRect = labRect.Value;
            double shapeX = lo.CenterX;
            double shapeY = lo.CenterY;
            string shapeElID = shape.ItemSvgElementID;
            string maskElID = MakeMaskID(shapeElID);
            string labelElID = MakeLabelID(shapeElID);

            // The mask is white over the whole canvas, so the connector shows everywhere except
            // where the black shape added next hides it.
            HtmlGenericControl mask = CreateMaskControl(containerControl, maskElID, widthStr, heightStr);
            _ = mask.Attributes;
            string shapeExtraPath = shape.ItemSvgPath;
            // Without a path, the shape is masked as a circle whose radius is half the layout
            // width; a 20-wide item gives r 10, and the height is ignored.
            if (string.IsNullOrEmpty(shapeExtraPath))
            {
                var antiMaskCircle = mask.CreateControl("ellipse");
                AlfaHtmlAttributesCollection antiMaskCircleAtts = antiMaskCircle.Attributes;
                antiMaskCircleAtts["cx"] = shapeX.ToString(CultureInfo.InvariantCulture);
                antiMaskCircleAtts["cy"] = shapeY.ToString(CultureInfo.InvariantCulture);
                var rad = lo.Width / 2d;
                string radStr = rad.ToString(CultureInfo.InvariantCulture);
                antiMaskCircleAtts["rx"] = radStr;
                antiMaskCircleAtts["ry"] = radStr;
                antiMaskCircleAtts["fill"] = "black";
            }
            else
            {
                // No fill is set, so SVG's default black fill hides the connector inside the path.
                var antiMaskPath = mask.CreateControl("path");
                antiMaskPath.Attributes["d"] = shapeExtraPath;
            }
            // Picks the label corner closest to the shape center as the connector start. Corners
            // are checked bottom-left, bottom-right, top-left, top-right. Because the test is "not
            // greater", an equal distance moves the choice to the later corner: a center straight
            // below the label's middle picks bottom-right over bottom-left.
            AlfaDPoint linkPointFrom = lbRect.BottomLeft;
            double minDist = PointDistance(linkPointFrom, shapeX, shapeY);
            foreach (AlfaDPoint point in new[] { lbRect.BottomRight, lbRect.TopLeft, lbRect.TopRight })
            {
                double d = PointDistance(point, shapeX, shapeY);
                if (!(d > minDist))
                {
                    minDist = d;
                    linkPointFrom = point;
                }
            }

            AlfaPortfolioItem it = shape.PortfolioItem;
            var svgLink = containerControl.CreateControl("line");
            AlfaHtmlAttributesCollection svgLinkAtts = svgLink.Attributes;
            svgLinkAtts["x1"] = linkPointFrom.X.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["y1"] = linkPointFrom.Y.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["x2"] = shapeX.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["y2"] = shapeY.ToString(CultureInfo.InvariantCulture);
            // The ox/oy attributes repeat the start and end coordinates written to x1..y2.
            svgLinkAtts["ox1"] = linkPointFrom.X.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["oy1"] = linkPointFrom.Y.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["ox2"] = shapeX.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["oy2"] = shapeY.ToString(CultureInfo.InvariantCulture);
            svgLinkAtts["mask"] = "url(#" + maskElID + ")";
            svgLinkAtts["data-startid"] = labelElID;
            svgLinkAtts["data-endid"] = shapeElID;
            // An explicit connection color is written inline with the default line width;
            // otherwise styling is left to the pf-label-connector class.
            Color? connColor = it.LabelConnectionColor;
            if (connColor != null)
            {
                string svgConnColor = AlfaCore.AlfaColorTranslator.ToHtml(connColor.Value);
                svgLinkAtts["stroke"] = svgConnColor;
                svgLinkAtts["stroke-width"] = lineWidthStr;
            }
            else
            {
                svgLink.AddClass("pf-label-connector");
            }
            svgLink.AddClass("alfa-label-connector");

            // The group id is the label ID that the connector's data-startid refers to, and
            // centerx/centery record the rectangle's center.
            labelGroupContainer = containerControl.CreateControl("g");
            labelGroupContainer.AddClass("alfa-label");
            AlfaHtmlAttributesCollection labelGroupAtts = labelGroupContainer.Attributes;
            labelGroupAtts["id"] = labelElID;
            labelGroupAtts["centerx"] = lbRect.CenterX.ToString(CultureInfo.InvariantCulture);
            labelGroupAtts["centery"] = lbRect.CenterY.ToString(CultureInfo.InvariantCulture);

            svgLink = labelGroupContainer.CreateControl("rect");
            AlfaHtmlAttributesCollection svgLAtts = svgLink.Attributes;
            AlfaDPoint labRectTL = lbRect.TopLeft;
            svgLAtts["x"] = labRectTL.X.ToString(CultureInfo.InvariantCulture);
            svgLAtts["y"] = labRectTL.Y.ToString(CultureInfo.InvariantCulture);
            svgLAtts["width"] = lbRect.Width.ToString(CultureInfo.InvariantCulture);
            svgLAtts["height"] = lbRect.Height.ToString(CultureInfo.InvariantCulture);
            // Setting either a border or a background color styles the box inline, taking the
            // other from the defaults (border #333333, fill none); otherwise the pf-label-box
            // class styles it.
            if (it.LabelBorderColor != null || it.LabelBackgroundColor != null)
            {
                string svgColor = it.LabelBorderColor != null ? AlfaCore.AlfaColorTranslator.ToHtml(it.LabelBorderColor.Value) : DEFAULT_BORDER_COLOR;
                svgLAtts["stroke"] = svgColor;
                svgLAtts["stroke-width"] = borderWidthStr;
                string svgBgColor = it.LabelBackgroundColor != null ? AlfaCore.AlfaColorTranslator.ToHtml(it.LabelBackgroundColor.Value) : DEFAULT_BACKGROUND_COLOR;
                // Falls back to none when the translated background color is an empty string.
                if (string.IsNullOrEmpty(svgBgColor))
                {
                    svgBgColor = DEFAULT_BACKGROUND_COLOR;
                }
                svgLAtts["fill"] = svgBgColor;
            }
            else
            {
                svgLink.AddClass("pf-label-box");
            }

            HtmlGenericControl svgLabelText = labelGroupContainer.CreateControl("text");
            svgLabelText.InnerText = it.LabelText;
            AlfaHtmlAttributesCollection svgLabelTextAtts = svgLabelText.Attributes;
            // Uses the same size lookup as the measurement in PlaceLabels, so the text matches the
            // box the engine placed.
            double fontSize = GetFontSize(it.LabelHeight);

            double centerY = lbRect.Y + lbRect.Height / 2d;
            double centerX = lbRect.X + lbRect.Width / 2d;

            // With a fore color, the text fill is inline and its stroke is set to none; otherwise
            // the pf-label-text class styles it.
            if (it.LabelForeColor != null)
            {
                svgLabelTextAtts["fill"] = AlfaCore.AlfaColorTranslator.ToHtml(it.LabelForeColor.Value);
                svgLabelTextAtts["stroke"] = DEFAULT_BACKGROUND_COLOR;
            }
            else
            {
                svgLabelText.AddClass("pf-label-text");
            }
            svgLabelTextAtts["x"] = centerX.ToString(CultureInfo.InvariantCulture);
            svgLabelTextAtts["y"] = centerY.ToString(CultureInfo.InvariantCulture);
            // Middle anchoring on both axes centers the text on the rectangle's center point.
            svgLabelTextAtts["text-anchor"] = "middle";
            svgLabelTextAtts["dominant-baseline"] = "middle";
            svgLabelTextAtts["font-size"] = fontSize.ToString(CultureInfo.InvariantCulture);
            svgLabelText.AddClass("text_label");
        }
    }

    /// <summary>
    /// Creates mask for labelling lines. 
    /// </summary>
    /// <param name="containerControl"> control the mask is added to</param>
    /// <param name="maskId"> mask element ID string</param>
    /// <param name="widthStr"> canvas width</param>
    /// <param name="heightStr"> canvas height</param>
    /// <returns></returns>
    private static HtmlGenericControl CreateMaskControl(HtmlGenericControl containerControl, string maskId, string widthStr, string heightStr)
    {
        // The mask sits at the origin with the canvas size; its full-size white rect keeps
        // everything visible until the caller adds a black shape.
        HtmlGenericControl mask = CreateCommonMaskStructure(containerControl, maskId, widthStr, heightStr);

        var maskRect = mask.CreateControl("rect");
        var maskRectAtts = maskRect.Attributes;
        maskRectAtts["x"] = "0";
        maskRectAtts["y"] = "0";
        maskRectAtts["width"] = widthStr;
        maskRectAtts["height"] = heightStr;
        maskRectAtts["fill"] = "white";
        
        return mask;
    }

    private static HtmlGenericControl CreateCommonMaskStructure(HtmlGenericControl containerControl, string maskId, string widthStr, string heightStr)
    { 
        HtmlGenericControl mask = containerControl.CreateControl("mask");
        var maskAtts = mask.Attributes;
        maskAtts["id"] = maskId;
        maskAtts["x"] = "0";
        maskAtts["y"] = "0";
        maskAtts["width"] = widthStr;
        maskAtts["height"] = heightStr;
        return mask;
    }

    /// <summary>
    /// Euclidean distance from p to the shape center; for example, p at (3,4) with the center at
    /// (0,0) gives 5.
    /// </summary>
    private static double PointDistance(AlfaDPoint p, double shapeX, double shapeY)
    {
        double x = p.X - shapeX;
        double y = p.Y - shapeY;

        return Math.Sqrt(x * x + y * y);
    }
}
