#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using MibeNor;
using ITPlanSolution;

#endregion

namespace ITPlanSolution;

/// <summary>
///     Definition del report diagramma a fasi.
/// </summary>
public class TechnologyAdoptionPhaseDiagramReportDef : IAlfaXmlSerializable
{
    /// <summary>
    /// Only these arrow endings are offered for axes, in this order.
    /// </summary>
    private static AlfaLinkArrowStyle[] _allowedAxeEndingStyles =
        { AlfaLinkArrowStyle.Triangle, AlfaLinkArrowStyle.None, AlfaLinkArrowStyle.Angle, AlfaLinkArrowStyle.Triangle };

    /// <summary>
    /// The same tag is used to write the root element and to find it in ReadXml(string). Changing
    /// it makes saved definitions unreadable.
    /// </summary>
    public const string XMLTAG = "TechnologyAdoptionPhaseDiagramReportDef";

    /// <summary>
    ///     Gets or sets larghezza del report.
    /// </summary>
    public int Width { get; set; } = 500;

    /// <summary>
    ///     Gets or sets altezza del report.
    /// </summary>
    public int Height { get; set; } = 400;

    /// <summary>
    ///     Gets or sets colore di primo piano del report.
    /// </summary>
    public Color ForegroundColor { get; set; } = Color.Black;

    /// <summary>
    ///     Gets or sets colore di sfondo del report.
    /// </summary>
    public Color BackgroundColor { get; set; } = Color.White;

    /// <summary>
    ///     Gets or sets query relativa ai valori della curva.
    /// </summary>
    public PointsQueryDef PointsQuery { get; set; } = new();

    /// <summary>
    ///     Gets or sets query relativa alla variabbile sull'asse verticale, i cerchi bianchi sono indicati.
    /// </summary>
    public ShellQueryDef VShellQueryDef { get; set; } = new() { Name = "VShellQueryDef" };

    /// <summary>
    ///     Gets or sets query relativa alla variabbile sull'asse orizzonatle, la parte ombreggiata è inficiata da queste
    ///     variabili.
    /// </summary>
    public ShellQueryDef HShellQueryDef { get; set; } = new() { Name = "HShellQueryDef" };

    /// <summary>
    ///     Gets or sets valore codificato dell'asse orizzontale.
    /// </summary>
    public AxeDef HAxeDef { get; set; } = new() { Name = "HAxeDef" };

    /// <summary>
    ///     Gets or sets valore codificato dell'asse verticale.
    /// </summary>
    public AxeDef VAxeDef { get; set; } = new() { Name = "VAxeDef" };

    /// <summary>
    ///     Gets or sets valore della variabile dipendente.
    /// </summary>
    public List<CurveDef> CurveDefs { get; set; } = new();

    /// <summary>
    ///     Gets or sets placeholder per le labels verticali all'interno dei cerchi bianchi.
    /// </summary>
    public TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement VerticalShellsLabelsPlacement { get; set; } =
        TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement.InsidePlotArea;

    /// <summary>
    ///     Gets or sets alignment orizzontale delle labels verticali.
    /// </summary>
    public HorizontalAlignment VerticalShellsLabelsAlignment { get; set; }

    /// <summary>
    ///     Gets or sets il vertical alignment delle labels orizzontali.
    /// </summary>
    public VerticalAlignment HorizontalShellsLabelsAlignment { get; set; } = VerticalAlignment.Center;

    /// <summary>Gets or sets a value indicating whether show legend.</summary>
    public bool ShowLegend { get; set; }

    /// <summary>
    ///     Elenco dei pen style per le curve
    /// </summary>
    public static IEnumerable<DashStyle> AllowedDashStyles => Enum.GetValues(typeof(DashStyle)).Cast<DashStyle>()
        .Where(v => v != DashStyle.Custom).OrderBy(v => Enum.GetName(typeof(DashStyle), v));

    public static IEnumerable<AlfaLinkArrowStyle> AllowedAxeEndingStyles => _allowedAxeEndingStyles.AsEnumerable();

    /// <summary>
    ///     Fornisce il tag relativo all'oggetto xml corrente.
    /// </summary>
    public string XmlElementTag => XMLTAG;

    /// <summary>
    ///     Forinisce un ID nelle serie di identificativi delle curve
    /// </summary>
    /// <returns>un identificativo di curva</returns>
    public string GetCurveUniqueID()
    {
        // Returns the smallest "Curve_n" with n ≥ 1 not used by any curve. For example, with
        // Curve_1 and Curve_3 present it returns Curve_2. The ID is not added to CurveDefs; the
        // caller must assign it.
        var prefix = "Curve_";
        var index = 0;
        var uniqueId = string.Empty;

        var existingIDs = CurveDefs.Select(c => c.CurveID).ToArray();

        do
        {
            // Pre-increment makes the first candidate Curve_1, never Curve_0.
            uniqueId = prefix + ++index;
        } while (existingIDs.Contains(uniqueId));

        return uniqueId;
    }

    /// <summary>
    ///     Inizializza l'oggetto dai dati riportati in un testo xml.
    /// </summary>
    /// <param name="aDef">testo con il tracciato xml.</param>
    public void ReadXml(string aDef)
    {
        // An empty definition returns at once, so every property keeps its current or default
        // value.
        if (aDef == "") { return; }

        XmlTextReader xmlTextReader = null;
        StringReader stringReader = null;

        try
        {
            stringReader = new StringReader(aDef);
            xmlTextReader = new XmlTextReader(stringReader);
            // With no resolver, external DTDs and entities named in the text are never fetched
            // while parsing.
            xmlTextReader.XmlResolver = null;

            while (xmlTextReader.Read())
                switch (xmlTextReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only an element named exactly XMLTAG is loaded. Any other element is
                        // skipped unread, and the first end tag met ends the scan.
                        if (xmlTextReader.Name == XMLTAG) { ReadXml(xmlTextReader); }

                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
        }
        finally
        {
            // Both readers are closed even when parsing throws, and the exception still reaches
            // the caller. Only the reader close is guarded; the settings already read stay set.
            if (stringReader != null) { stringReader.Close(); }

            if (xmlTextReader != null) { xmlTextReader.Close(); }
        }
    }

    /// <summary>
    ///     Inizializza l'oggetto dai dati riportati in un filtro XML.
    /// </summary>
    /// <param name="reader">XML reader da cui leggere i dati.</param>
    public void ReadXml(XmlReader reader)
    {
        // Attributes are read before any child. Unknown names are ignored, and a value that fails
        // to parse leaves the property as it was.
        for (var i = 0; i < reader.AttributeCount; i++)
        {
            reader.MoveToAttribute(i);

            switch (reader.Name)
            {
                case "Width":
                    try { Width = XmlConvert.ToInt32(reader.Value); }
                    catch { }

                    break;
                case "Height":
                    try { Height = XmlConvert.ToInt32(reader.Value); }
                    catch { }

                    break;
                case "ForegroundColor":
                    try { ForegroundColor = AlfaColorTranslator.FromHtml(reader.Value); }
                    catch { }

                    break;
                case "BackgroundColor":
                    try { BackgroundColor = AlfaColorTranslator.FromHtml(reader.Value); }
                    catch { }

                    break;
                case "VerticalShellsLabelsPlacement":
                    // Here continue and break both just move on to the next attribute. A name that
                    // does not parse keeps the current placement.
                    if (!Enum.TryParse(reader.Value, out TechnologyAdoptionPhaseDiagramGraphics.LabelsPlacement labelPlacment)) { continue; }

                    VerticalShellsLabelsPlacement = labelPlacment;
                    break;
                case "ShowLegend":
                    try
                    {
                        var show = XmlConvert.ToBoolean(reader.Value);
                        ShowLegend = show;
                    }
                    catch { }

                    break;
                case "VerticalShellsLabelsAlignment":
                    if (!Enum.TryParse(reader.Value, out HorizontalAlignment valueAli)) { continue; }

                    VerticalShellsLabelsAlignment = valueAli;
                    break;
                case "HorizontalShellsLabelsAlignment":
                    if (Enum.TryParse(reader.Value, out VerticalAlignment vertAlignment)) { HorizontalShellsLabelsAlignment = vertAlignment; }

                    break;
            }
        }

        // Move back from the last attribute to the element itself. IsEmptyElement and the
        // following Read calls must work from the element node.
        reader.MoveToElement();

        // A self-closing element has no children and no end tag. Reading on would consume the
        // nodes of the enclosing or sibling elements.
        if (reader.IsEmptyElement) { return; }

        // Each child ReadXml reads through its own end tag. So the next EndElement seen here
        // closes this element.
        while (reader.Read())
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    var elementName = reader.Name;

                    switch (elementName)
                    {
                        case "PointsQueryDef":
                            var pointsQueryDef = new PointsQueryDef();
                            pointsQueryDef.ReadXml(reader);
                            PointsQuery = pointsQueryDef;

                            break;
                        case "ShellQueryDef":
                            var shellQueryDef = new ShellQueryDef();
                            shellQueryDef.ReadXml(reader);

                            // The two shell queries share one tag and are told apart only by their
                            // Name attribute. An element with any other name is read and then
                            // dropped. The defaults set in the property initializers carry these
                            // names so that they survive a write and read.
                            switch (shellQueryDef.Name)
                            {
                                case "VShellQueryDef":
                                    VShellQueryDef = shellQueryDef;

                                    break;
                                case "HShellQueryDef":
                                    HShellQueryDef = shellQueryDef;

                                    break;
                            }

                            break;
                        case "AxeDef":
                            var axeDef = new AxeDef();
                            axeDef.ReadXml(reader);

                            // Axes are routed by Name like the shell queries. An unmatched name
                            // leaves both axes unchanged.
                            switch (axeDef.Name)
                            {
                                case "VAxeDef":
                                    VAxeDef = axeDef;

                                    break;
                                case "HAxeDef":
                                    HAxeDef = axeDef;

                                    break;
                            }

                            break;
                        case "CurveDefs":
                            // The whole list is replaced by what the file holds. It is not merged
                            // with curves already present.
                            CurveDefs = ReadCurveDefs(reader);

                            break;
                    }

                    break;
                case XmlNodeType.EndElement:
                    return;
            }
    }

    /// <summary>
    /// Collects every CurveDef child of a CurveDefs element. It returns at the first end tag not
    /// consumed by a CurveDef, which is the CurveDefs closing tag.
    /// </summary>
    private List<CurveDef> ReadCurveDefs(XmlReader reader)
    {
        var curveDefs = new List<CurveDef>();

        while (reader.Read())
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    if (reader.Name == "CurveDef")
                    {
                        var c = new CurveDef();
                        c.ReadXml(reader);
                        curveDefs.Add(c);
                    }

                    break;
                case XmlNodeType.EndElement:
                    return curveDefs;
            }

        // If the input ends before a closing tag, the curves read so far are still returned.
        return curveDefs;
    }

    /// <summary>
    ///     Scrive la definizione del report in una xml writer.
    /// </summary>
    /// <param name="writer">destinazione dell'output.</param>
    public void WriteXml(AlfaXmlWriter writer)
    {
        // All attributes must be written before any child element. This is why the XML writer gets
        // the scalar settings first.
        writer.WriteStartElement(XMLTAG);

        writer.WriteAttributeString("Width", XmlConvert.ToString(Width));
        writer.WriteAttributeString("Height", XmlConvert.ToString(Height));
        writer.WriteAttributeString("ForegroundColor", AlfaColorTranslator.ToHtml(ForegroundColor));
        writer.WriteAttributeString("BackgroundColor", AlfaColorTranslator.ToHtml(BackgroundColor));
        writer.WriteAttributeString("VerticalShellsLabelsPlacement", VerticalShellsLabelsPlacement.ToString());
        writer.WriteAttributeString("HorizontalShellsLabelsAlignment", HorizontalShellsLabelsAlignment.ToString());
        writer.WriteAttributeString("VerticalShellsLabelsAlignment", VerticalShellsLabelsAlignment.ToString());
        writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(ShowLegend));

        // A query with empty text is not written. On reading, the missing element leaves the
        // default instance and its Name in place.
        if (PointsQuery.HasContent()) { PointsQuery.WriteXml(writer); }

        // Axes are always written, even with default values, so their Name attributes always
        // round-trip.
        HAxeDef.WriteXml(writer);
        VAxeDef.WriteXml(writer);
        if (HShellQueryDef.HasContent()) { HShellQueryDef.WriteXml(writer); }

        if (VShellQueryDef.HasContent()) { VShellQueryDef.WriteXml(writer); }

        // With no curves the CurveDefs element is left out. Reading such a file keeps the list the
        // object already had.
        if (CurveDefs.Count() > 0)
        {
            writer.WriteStartElement("CurveDefs");
            foreach (var c in CurveDefs) { c.WriteXml(writer); }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    ///     Defintizione dei dati di un report di tipo diagrammo di adozione.
    /// </summary>
    public class PointsQueryDef : IAlfaXmlSerializable, IReportQuery
    {
        public const string XMLTAG = "PointsQueryDef";

        /// <summary>
        ///     Nome del curve identification name column (curveid_name) of the database displayed query.
        /// </summary>
        public string CurveIDColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna identificativa della shell.
        /// </summary>
        public string ShellIDColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna del valore (X, Y), sulle coordinate indicate dagli assi previsti.
        /// </summary>
        public string ValueColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna del testo.
        /// </summary>
        public string TextColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna del colore del background.
        /// </summary>
        public string BackgroundColorColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna del bordo.
        /// </summary>
        public string BorderColorColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna testo del testo.
        /// </summary>
        public string TextColorColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna del bordo del test (
        ///     <see cref="PrideRen.ReportPointDef.TextBorderColor" />
        ///     ).
        /// </summary>
        public string TextBorderColorColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna dove si trova il codice dell'immagine.
        /// </summary>
        public string ShapeColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna dove si trova il codice dell'icona.
        /// </summary>
        public string IconNameColName { get; set; } = string.Empty;

        /// <summary>
        ///     Name of the column containing the point shape's max dimension in pixels.
        /// </summary>
        public string ShapeMaxDimensionPixelsColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna usata per raggruppare il legend
        /// </summary>
        public string LegendGroupColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna nella query che indica il valore testuale come compare in legenda
        /// </summary>
        public string LegendCaptionColName { get; set; } = string.Empty;

        /// <summary>
        ///     Nome della colonna di riferimento.
        /// </summary>
        public string ReferenceColName { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets nome della colonna della vista.
        /// </summary>
        public string ViewColName { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets nome della colonna del tooltip.
        /// </summary>
        public string TooltipColName { get; set; } = string.Empty;

        /// <summary>
        ///     definizione della query
        /// </summary>
        public PrideRen.ReportQueryDef QueryDef { get; set; } = new();

        /// <summary>
        ///     Fornisce il tag relativo all'oggetto xml corrente.
        /// </summary>
        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// The name is fixed to the tag, and assigned values are discarded. There is only one
        /// points query, so no routing by name is needed.
        /// </summary>
        public string Name
        {
            get => XMLTAG;
            set { }
        }

        /// <summary>
        /// Emptiness is decided only by the query text. The column names play no part.
        /// </summary>
        public bool IsEmpty()
        {
            return ((AlfaSearchEntry)QueryDef).Query.IsEmptyOrNull();
        }

        public bool HasContent()
        {
            return ((AlfaSearchEntry)QueryDef).Query.HasContent();
        }

        public string Query
        {
            get { return ((AlfaSearchEntry)QueryDef).Query; }
            set { ((AlfaSearchEntry)QueryDef).Query = value; }
        }

        /// <summary>
        /// NativeSqlEditor, AQLEditor and Query are three views of one string. Setting any one of
        /// them changes the other two.
        /// </summary>
        public string NativeSqlEditor
        {
            get { return ((AlfaSearchEntry)QueryDef).Query; }
            set { ((AlfaSearchEntry)QueryDef).Query = value; }
        }

        public string AQLEditor
        {
            get { return ((AlfaSearchEntry)QueryDef).Query; }
            set { ((AlfaSearchEntry)QueryDef).Query = value; }
        }

        /// <summary>
        ///     Inizializza l'oggetto dai dati riportati in un filtro XML.
        /// </summary>
        /// <param name="reader">XML reader da cui leggere i dati.</param>
        public void ReadXml(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "CurveIDColName": CurveIDColName = reader.Value; break;
                    case "ShellIDColName": ShellIDColName = reader.Value; break;
                    case "ValueColName": ValueColName = reader.Value; break;
                    case "TextColName": TextColName = reader.Value; break;
                    case "BackgroundColorColName": BackgroundColorColName = reader.Value; break;
                    case "BorderColorColName": BorderColorColName = reader.Value; break;
                    case "TextColorColName": TextColorColName = reader.Value; break;
                    case "TextBorderColorColName": TextBorderColorColName = reader.Value; break;
                    case "IconNameColName": IconNameColName = reader.Value; break;
                    case "ShapeColName": ShapeColName = reader.Value; break;
                    case "ShapeMaxDimensionPixelsColName": ShapeMaxDimensionPixelsColName = reader.Value; break;
                    case "LegendGroupColName": LegendGroupColName = reader.Value; break;
                    case "LegendCaptionColName": LegendCaptionColName = reader.Value; break;
                    case "ReferenceColName": ReferenceColName = reader.Value; break;
                    case "ViewColName": ViewColName = reader.Value; break;
                    case "TooltipColName": TooltipColName = reader.Value; break;
                }
            }

            reader.MoveToElement();

            if (reader.IsEmptyElement) { return; }

            while (reader.Read())
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        var elementName = reader.Name;

                        switch (elementName)
                        {
                            // Only a Query child is recognised, and it replaces the whole
                            // QueryDef. Other children are skipped.
                            case "Query":
                                var queryDef = new PrideRen.ReportQueryDef();
                                queryDef.ReadXml(reader);
                                QueryDef = queryDef;

                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
        }

        /// <summary>
        ///     Scrive la definizione del filtro in una xml writer.
        /// </summary>
        /// <param name="writer">destinazione dell'output.</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            if (CurveIDColName.HasContent()) { writer.WriteAttributeString("CurveIDColName", CurveIDColName); }

            if (ShellIDColName.HasContent()) { writer.WriteAttributeString("ShellIDColName", ShellIDColName); }

            if (ValueColName.HasContent()) { writer.WriteAttributeString("ValueColName", ValueColName); }

            if (TextColName.HasContent()) { writer.WriteAttributeString("TextColName", TextColName); }

            if (BackgroundColorColName.HasContent()) { writer.WriteAttributeString("BackgroundColorColName", BackgroundColorColName); }

            if (BorderColorColName.HasContent()) { writer.WriteAttributeString("BorderColorColName", BorderColorColName); }

            if (TextColorColName.HasContent()) { writer.WriteAttributeString("TextColorColName", TextColorColName); }

            if (TextBorderColorColName.HasContent()) { writer.WriteAttributeString("TextBorderColorColName", TextBorderColorColName); }

            if (ShapeColName.HasContent()) { writer.WriteAttributeString("ShapeColName", ShapeColName); }

            if (IconNameColName.HasContent()) { writer.WriteAttributeString("IconNameColName", IconNameColName); }

            if (ShapeMaxDimensionPixelsColName.HasContent()) { writer.WriteAttributeString("ShapeMaxDimensionPixelsColName", ShapeMaxDimensionPixelsColName); }

            if (LegendGroupColName.HasContent()) { writer.WriteAttributeString("LegendGroupColName", LegendGroupColName); }

            if (LegendCaptionColName.HasContent()) { writer.WriteAttributeString("LegendCaptionColName", LegendCaptionColName); }

            if (ReferenceColName.HasContent()) { writer.WriteAttributeString("ReferenceColName", ReferenceColName); }

            if (ViewColName.HasContent()) { writer.WriteAttributeString("ViewColName", ViewColName); }

            if (TooltipColName.HasContent()) { writer.WriteAttributeString("TooltipColName", TooltipColName); }

            // Column attributes are written only when non-empty. Reading a missing attribute then
            // keeps string.Empty, so empty and absent are the same thing.
            if (((AlfaSearchEntry)QueryDef).Query.HasContent()) { QueryDef.WriteXml(writer); }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Query and column names for one band of the diagram. Two instances are kept, told apart by
    /// Name, and Name must be non-empty to be written and routed back on reading.
    /// </summary>
    public class ShellQueryDef : IAlfaXmlSerializable, IReportQuery
    {
        public const string XMLTAG = "ShellQueryDef";

        /// <summary>
        ///     Gets or sets nome gerico che identifica la query .
        /// </summary>
        public string Name { set; get; } = string.Empty;

        /// <summary>
        ///     definizione della query
        /// </summary>
        public PrideRen.ReportQueryDef QueryDef { get; set; } = new();

        /// <summary>
        ///     Gets or sets nome della colonna del valore.
        /// </summary>
        public string ValueColName { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets nome della colonna del testo.
        /// </summary>
        public string TextColName { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets nome della colonna del colore del testo.
        /// </summary>
        public string TextColorColName { get; set; } = string.Empty;

        /// <summary>
        /// Like the other column names, an empty value is not written and reads back as empty.
        /// </summary>
        public string LineStyleColName { get; set; } = string.Empty;

        public string LineWidthColName { get; set; } = string.Empty;

        public string LineColorColName { get; set; } = string.Empty;

        public string BackgroundColorColName { get; set; } = string.Empty;

        public string LegendGroupColName { get; set; } = string.Empty;

        public string LegendCaptionColName { get; set; } = string.Empty;

        public string IDColName { get; set; } = string.Empty;

        /// <summary>
        ///     Fornisce il tag relativo all'oggetto xml corrente.
        /// </summary>
        public string XmlElementTag => XMLTAG;

        public bool IsEmpty()
        {
            return ((AlfaSearchEntry)QueryDef).Query.IsEmptyOrNull();
        }

        public bool HasContent()
        {
            return ((AlfaSearchEntry)QueryDef).Query.HasContent();
        }

        public string Query
        {
            get { return ((AlfaSearchEntry)QueryDef).Query; }
            set { ((AlfaSearchEntry)QueryDef).Query = value; }
        }

        public string NativeSqlEditor
        {
            get { return ((AlfaSearchEntry)QueryDef).Query; }
            set { ((AlfaSearchEntry)QueryDef).Query = value; }
        }

        public string AQLEditor
        {
            get { return ((AlfaSearchEntry)QueryDef).Query; }
            set { ((AlfaSearchEntry)QueryDef).Query = value; }
        }

        /// <summary>
        ///     Inizializza l'oggetto dai dati riportati in un filtro XML.
        /// </summary>
        /// <param name="reader">XML reader da cui leggere i dati.</param>
        public void ReadXml(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "Name": Name = reader.Value; break;
                    case "ValueColName": ValueColName = reader.Value; break;
                    case "TextColName": TextColName = reader.Value; break;
                    case "TextColorColName": TextColorColName = reader.Value; break;
                    case "LineStyleColName": LineStyleColName = reader.Value; break;
                    case "LineWidthColName": LineWidthColName = reader.Value; break;
                    case "LineColorColName": LineColorColName = reader.Value; break;
                    case "BackgroundColorColName": BackgroundColorColName = reader.Value; break;
                    case "LegendGroupColName": LegendGroupColName = reader.Value; break;
                    case "LegendCaptionColName": LegendCaptionColName = reader.Value; break;
                    case "IDColName": IDColName = reader.Value; break;
                }
            }

            reader.MoveToElement();

            if (reader.IsEmptyElement) { return; }

            while (reader.Read())
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        var elementName = reader.Name;

                        switch (elementName)
                        {
                            case "Query":
                                var queryDef = new PrideRen.ReportQueryDef();
                                queryDef.ReadXml(reader);
                                QueryDef = queryDef;

                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
        }

        /// <summary>
        ///     Scrive la definizione del filtro in una xml writer.
        /// </summary>
        /// <param name="writer">destinazione dell'output.</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            if (Name.HasContent()) { writer.WriteAttributeString("Name", Name); }

            if (ValueColName.HasContent()) { writer.WriteAttributeString("ValueColName", ValueColName); }

            if (TextColName.HasContent()) { writer.WriteAttributeString("TextColName", TextColName); }

            if (TextColorColName.HasContent()) { writer.WriteAttributeString("TextColorColName", TextColorColName); }

            if (LineStyleColName.HasContent()) { writer.WriteAttributeString("LineStyleColName", LineStyleColName); }

            if (LineWidthColName.HasContent()) { writer.WriteAttributeString("LineWidthColName", LineWidthColName); }

            if (LineColorColName.HasContent()) { writer.WriteAttributeString("LineColorColName", LineColorColName); }

            if (BackgroundColorColName.HasContent()) { writer.WriteAttributeString("BackgroundColorColName", BackgroundColorColName); }

            if (LegendGroupColName.HasContent()) { writer.WriteAttributeString("LegendGroupColName", LegendGroupColName); }

            if (LegendCaptionColName.HasContent()) { writer.WriteAttributeString("LegendCaptionColName", LegendCaptionColName); }

            if (IDColName.HasContent()) { writer.WriteAttributeString("IDColName", IDColName); }

            if (((AlfaSearchEntry)QueryDef).Query.HasContent()) { QueryDef.WriteXml(writer); }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Drawing settings for one axis. LineWidth -1 and Color.Empty are the unset defaults. Name
    /// decides which axis the element fills on reading.
    /// </summary>
    public class AxeDef : IAlfaXmlSerializable
    {
        public const string XMLTAG = "AxeDef";

        /// <summary>
        ///     Gets or sets nome .
        /// </summary>
        public string Name { set; get; } = string.Empty;

        /// <summary>
        ///     Gets or sets testo .
        /// </summary>
        public string Text { set; get; } = string.Empty;

        /// <summary>
        ///     Gets or sets colore del testo testo .
        /// </summary>
        public Color TextColor { set; get; } = Color.Empty;

        /// <summary>
        ///     Gets or sets width of the line.
        /// </summary>
        public int LineWidth { set; get; } = -1;

        /// <summary>
        ///     Gets or sets colore della linea.
        /// </summary>
        public Color LineColor { set; get; } = Color.Empty;

        /// <summary>
        ///     Gets or sets the ending style.
        /// </summary>
        public AlfaLinkArrowStyle EndingStyle { get; set; }

        /// <summary>
        ///     Fornisce il tag relativo all'oggetto xml corrente.
        /// </summary>
        public string XmlElementTag => XMLTAG;

        /// <summary>
        ///     Inizializza l'oggetto dai dati riportati in un filtro XML.
        /// </summary>
        /// <param name="reader">XML reader da cui leggere i dati.</param>
        public void ReadXml(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "Name": Name = reader.Value; break;
                    case "Text": Text = reader.Value; break;
                    case "TextColor":
                        try { TextColor = AlfaColorTranslator.FromHtml(reader.Value); }
                        catch { }

                        break;
                    case "LineWidth":
                        try { LineWidth = XmlConvert.ToInt32(reader.Value); }
                        catch { }

                        break;
                    case "LineColor":
                        try { LineColor = AlfaColorTranslator.FromHtml(reader.Value); }
                        catch { }

                        break;
                    case "EndingStyle":
                        if (Enum.TryParse(reader.Value, out AlfaLinkArrowStyle parsedEnum))
                        {
                            EndingStyle = parsedEnum;
                        }

                        break;
                }
            }

            reader.MoveToElement();

            if (reader.IsEmptyElement) { return; }

            // An axis has no expected children. Any nested nodes are skipped up to this element's
            // end tag.
            while (reader.Read())
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        return;
                }
        }

        /// <summary>
        ///     Scrive la definizione del filtro in una xml writer.
        /// </summary>
        /// <param name="writer">destinazione dell'output.</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            if (Name.HasContent()) { writer.WriteAttributeString("Name", Name); }

            if (Text.HasContent()) { writer.WriteAttributeString("Text", Text); }

            // Colours, width and ending are always written, even when unset. So -1 and Color.Empty
            // go through the same conversions as real values.
            writer.WriteAttributeString("TextColor", AlfaColorTranslator.ToHtml(TextColor));

            writer.WriteAttributeString("LineWidth", XmlConvert.ToString(LineWidth));

            writer.WriteAttributeString("LineColor", AlfaColorTranslator.ToHtml(LineColor));

            // Stored by enum name. Reading accepts the name through Enum.TryParse and keeps the
            // current style if parsing fails.
            writer.WriteAttributeString("EndingStyle", EndingStyle.ToString());

            writer.WriteEndElement();
        }
    }

    /// <summary>
    ///     Defintizione dei dati di un report di tipo diagrammo di adozione.
    /// </summary>
    public class CurveDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// One curve drawn on the diagram. CurveID keeps its style stable when the data changes,
        /// and the control points are stored as the element's text.
        /// </summary>
        public const string XMLTAG = "CurveDef";

        /// <summary>
        ///     Gets or sets identificativo univoco della curva (serve per assegnare uno stile univo alle curve al variare dei
        ///     dati).
        /// </summary>
        public string CurveID { get; set; } = string.Empty;

        /// <summary>
        ///     Gets or sets lista delle curve di bezier che descrivono la curva.
        /// </summary>
        public IList<AlfaDPoint> CurveDefinitionPoints { get; set; } = new List<AlfaDPoint>();

        /// <summary>
        ///     Gets or sets colore della curva.
        /// </summary>
        public Color LineColor { get; set; } = TechnologyAdoptionPhaseDiagramGraphics.DefaultLineColor;

        /// <summary>
        ///     Gets or sets dimensioni della curva. (0 - 12)
        /// </summary>
        public int LineWidth { get; set; } = 2;

        public string LegendGroup { get; set; } = string.Empty;

        public string LegendText { get; set; } = string.Empty;

        /// <summary>
        ///     Fornisce il tag relativo all'oggetto xml corrente.
        /// </summary>
        public string XmlElementTag => XMLTAG;

        /// <summary>
        ///     Inizializza l'oggetto dai dati riportati in un filtro XML.
        /// </summary>
        /// <param name="reader">XML reader da cui leggere i dati.</param>
        public void ReadXml(XmlReader reader)
        {
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "CurveID":
                        CurveID = reader.Value;

                        break;
                    case "LineColor":
                        try
                        {
                            var c = AlfaColorTranslator.FromHtml(reader.Value);
                            LineColor = c;
                        }
                        catch { }

                        break;
                    case "LineWidth":
                        try
                        {
                            var w = XmlConvert.ToInt32(reader.Value);
                            LineWidth = w;
                        }
                        catch { }

                        break;
                    case "LegendGroup":
                        LegendGroup = reader.Value;

                        break;
                    case "LegendText":
                        LegendText = reader.Value;

                        break;
                }
            }

            reader.MoveToElement();

            if (reader.IsEmptyElement) { return; }

            while (reader.Read())
                switch (reader.NodeType)
                {
                    case XmlNodeType.Text:
                        // The element text holds the packed points and replaces the whole list.
                        // Without text the default empty list remains.
                        CurveDefinitionPoints = UnpackControlPoints(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
        }

        private IList<AlfaDPoint> UnpackControlPoints(string aPackedPoints)
        {
            var retval = new List<AlfaDPoint>();

            if (aPackedPoints.IsEmptyOrNull()) { return retval; }

            // Input is a flat list "x1,y1,x2,y2,…" in invariant culture, so '.' is the decimal
            // mark whatever the locale. For example, "0,0,1.5,2" gives (0,0) and (1.5,2). A token
            // that is not a number makes double.Parse throw, and nothing here catches it.
            var tmp = aPackedPoints.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

            // Values are taken in pairs, the even index as X and the next as Y.
            for (int i = 0, n = tmp.Count(); i < n; i += 2) { retval.Add(new AlfaDPoint(tmp[i], tmp[i + 1])); }

            return retval;
        }

        private string PackControlPoints()
        {
            // Inverse of UnpackControlPoints. Invariant culture keeps ',' free as the separator.
            // In .NET 8, double.ToString gives the shortest text that parses back to the same
            // value, so points round-trip exactly.
            return string.Join(",", CurveDefinitionPoints.SelectMany(p => new[] { p.X.ToString(CultureInfo.InvariantCulture), p.Y.ToString(CultureInfo.InvariantCulture) }));
        }

        /// <summary>
        ///     Scrive la definizione del filtro in una xml writer.
        /// </summary>
        /// <param name="writer">destinazione dell'output.</param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            if (CurveID.HasContent()) { writer.WriteAttributeString("CurveID", CurveID); }

            // An empty colour or a negative width is not written. Reading then keeps the defaults,
            // which are the diagram default colour and width 2.
            if (LineColor != Color.Empty) { writer.WriteAttributeString("LineColor", AlfaColorTranslator.ToHtml(LineColor)); }

            if (LineWidth >= 0) { writer.WriteAttributeString("LineWidth", XmlConvert.ToString(LineWidth)); }

            if (LegendGroup.HasContent()) { writer.WriteAttributeString("LegendGroup", LegendGroup); }

            if (LegendText.HasContent()) { writer.WriteAttributeString("LegendText", LegendText); }

            // Text is written after the attributes, as the writer requires. With no points an
            // empty string is written, and on reading that yields an empty list.
            writer.WriteString(PackControlPoints());

            writer.WriteEndElement();
        }
    }
}
