/*
 * Holds a report's widget definition, built from a source widget: one field entry for each
 * "WidgetText" control, one picture query for each "WidgetPicture" control, plus result column
 * names, size and style. It serializes all of this to and from XML. At design time, InitDesignTime
 * finds the widget by the name kept in the report URL and rebuilds both lists through
 * WidgetDefUpdater, which reuses entries matched by control name so user edits carry over.
 * CompleteDesignTime then stores the name back and clears data the chosen content type does not
 * use. WidgetFieldDef also formats query values for display.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Xml;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.Widget;
using ZendeLin;
using PrideRen;
using PrideRen.Utilities;
using MibeNor;
using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace ITPlanSolution
{
  /// <summary>
  /// Widget report definition stored in widget report instance's custom resources.
  /// Associates a widget to the report, describes widget's fields, names widget controls 
  /// that values and images will be associated to and keeps other details
  /// </summary>
  public class WidgetReportDef : IAlfaXmlSerializable
  {
    #region Internal data

    /// <summary>
    /// Default size for Width and Height, kept when the XML has no parsable value.
    /// </summary>
    internal const int DefaultWidth = 50;
    internal const int DefaultHeight = 50;

    /// <summary>
    /// Column kinds accepted by GetColumnName; each constant is also the fallback column name when
    /// its matching property is empty.
    /// </summary>
    public const string DefaultValueColumnName = "A_VALUE";
    public const string DefaultPictureNameColumnName = "A_PICTURE";
    public const string DefaultFontSizeColumnName = "A_FONTSIZE";
    public const string DefaultFontColorColumnName = "A_FONTCOLOR";
    public const string DefaultObjRefColumnName = "A_OBJREF";
    public const string DefaultViewColumnName = "A_VIEW";
    public const string DefaultToolTipColumnName = "A_TOOLTIP";

    // Increment when widget report def reading logic changes to be able to apply version-specific read logic in the future.
    // Current version: 1
    private const string CurrentWidgetDefVersion = "1";

    #endregion Internal data

    #region IAlfaXmlSerializable data
    /// <summary>
    /// Returns the XMLTAG field, while ReadXml and WriteXml use the literal "WidgetReportDef"
    /// themselves.
    /// </summary>
    public string XmlElementTag => XMLTAG;

    public string XMLTAG = "WidgetReportDef";
    #endregion IAlfaXmlSerializable data

    /// <summary>
    /// InitDesignTime and ReplaceWidgetReportDefinition replace these lists with new ones; ReadXml
    /// clears FieldDefs but only appends to PictureQueries.
    /// </summary>
    public IList<WidgetFieldDef> FieldDefs { get; set; } = new List<WidgetFieldDef>();
    public IList<ReportQueryDef> PictureQueries { get; set; } = new List<ReportQueryDef>();

    public string SourceWidgetName { get; set; } = string.Empty;
    public AlfaReference SourceWidgetRef { get; set; } = AlfaReference.Empty;
    public string ValueColumnName { get; set; } = string.Empty;
    public string PictureNameColumnName { get; set; } = string.Empty;
    public string FontSizeColumnName { get; set; } = string.Empty;
    public string FontColorColumnName { get; set; } = string.Empty;
    public string ObjRefColumnName { get; set; } = string.Empty;
    public string ViewColumnName { get; set; } = string.Empty;
    public string ToolTipColumnName { get; set; } = string.Empty;
    public string WidgetDefVersion { get; private set; } = string.Empty; // read from XML, never set within

    public int Width { get; set; } = DefaultWidth;
    public int Height { get; set; } = DefaultHeight;
    
    /// <summary>
    /// Widget report control style
    /// </summary>
    public AlfaControlStyle Style { get; set; } = new AlfaControlStyle();

    /// <summary>
    /// Indicates if the widget source has been updated
    /// </summary>
    public bool IsSourceChanged { get; set; } = false;

      
    /// <summary>
    /// A non-empty report URL overrides the stored widget name. If the widget manager does not know
    /// that name, both lists and the name are cleared and the method returns. Otherwise the lists
    /// are rebuilt from the widget's view definition, keeping entries whose control names still
    /// exist, and are sorted by field control name and query name.
    /// </summary>
    public void InitDesignTime(AlfaModelSource ms, AlfaReport aReport)
    {
      // widget report definition in the report being designed is retrieved from report's url
      if( !aReport.Url.IsEmptyOrNull() )
      {
        SourceWidgetName = aReport.Url;
      }

      // find source widget definition in widget manager
      AlfaWidget wd = ms.ViewManager.GetWidgetDef(SourceWidgetName);
      if( wd == null )
      {
        // clear widget (def) name, widget def, whether it's case of missing configuration widget, or case of configuration remove
        FieldDefs.Clear();
        PictureQueries.Clear();
        SourceWidgetName = "";
        return;
      }
      SourceWidgetName = wd.Name;
      // The updater takes a snapshot of the current lists, keyed by control name, before they are
      // replaced, so matching entries keep their query, text and customized style.
      WidgetDefUpdater upd = new WidgetDefUpdater(this);
      upd.Update(wd.ViewDef);

      // Sorting gives a name order here, whereas ReplaceWidgetReportDefinition keeps the order in
      // which the controls were visited.
      FieldDefs = new List<WidgetFieldDef>(upd.fieldsList.OrderBy(f => f.FieldControlName));
      PictureQueries = new List<ReportQueryDef>(upd.picturesList.OrderBy(p => p.Name));
    }

    /// <summary>
    /// Clears the child controls of the root control of the destination view definition and
    /// rebuilds the field and picture definitions from the given widget definition.
    /// </summary>
    /// <param name="widgetDef"></param>
    /// <param name="destViewDef"></param>
    public void ReplaceWidgetReportDefinition(AlfaViewDef widgetDef, AlfaViewDef destViewDef)
    {
      // delete existing 
      AlfaControlDef widgetCd = AlfaWidgetManager.GetRootControlDef(destViewDef);
      // Without a root control in the destination view, nothing changes, and that includes the
      // field and picture lists.
      if (widgetCd == null)
      {
        return;
      }

    // Child controls are cleared even when widgetDef is null; in that case the lists keep their
    // previous contents.
    widgetCd.Controls.Clear();
      if (widgetDef != null)
      {
        WidgetDefUpdater upd = new WidgetDefUpdater(this);
        upd.Update(widgetDef);
        FieldDefs = new List<WidgetFieldDef>(upd.fieldsList);
        PictureQueries = new List<ReportQueryDef>(upd.picturesList);
      }
    }

    /// <summary>
    /// Stores the source widget name in the report and clears the field data not used by each field's content type.
    /// </summary>
    /// <param name="aReport"></param>
    public void CompleteDesignTime(AlfaReport aReport)
    {
      // The name goes into the report URL, which InitDesignTime reads back at the next design
      // session.
      aReport.Url = SourceWidgetName;
      foreach (WidgetFieldDef def in FieldDefs)
      {
        // Only the data for the chosen content type survives. Query results drop the caption, and
        // static text drops query, format and decimals, so switching content type later starts
        // from defaults.
        if (def.ContentType == WidgetFieldDef.WidgetFieldContentType.QueryResult)
        {
          def.StaticTextContent = string.Empty;
        }
        else
        {
          def.Query = string.Empty;
          def.FormatType = WidgetFieldDef.WidgetFieldNumberFormatType.None;
          def.Decimals = 0;
        }

        // Copies the designer-edited style into FieldStyle when it differs and marks it
        // customized, so later widget updates stop overwriting it.
        def.SetFieldStyleIfChanged();
      }
    }

    /// <summary>
    /// Create aql dataset with column holding source widget names
    /// </summary>
    /// <param name="ms"></param>
    /// <returns></returns>
    public static AlfaDataSet CreateWidgetSourcesDataSet(AlfaModelSource ms)
    {
      // Two string columns with translated captions; row 0 is left empty and the widget rows
      // follow from row 1.
      AlfaDataSet widgetSourceDataSet = ms.Context.CreateDataSet();
      widgetSourceDataSet.AddColumn("Name", AlfaValueType.String, false);
      widgetSourceDataSet.AddColumn("Description", AlfaValueType.String, false);

      widgetSourceDataSet.Info = new AlfaDataSetInfo();
      widgetSourceDataSet.Info.CreateColInfo(Tr.Translate("Name"), widgetSourceDataSet.GetColIndex("Name"));
      widgetSourceDataSet.Info.CreateColInfo(Tr.Translate("Description"), widgetSourceDataSet.GetColIndex("Description"));
      widgetSourceDataSet.AddEmptyRow();

      // add row for every widget
      foreach (AlfaViewDef wd in ms.ViewManager.Widgets.Cast<AlfaViewDef>())
      {
        AlfaDataSetRow newRow = widgetSourceDataSet.AddEmptyRow();
        // Each cell keeps the raw name or caption and also its translated form, and the row
        // reference points at the widget.
        newRow[0].Set(wd.Name);
        newRow[0].TranslatedDatum = Tr.TranslateMM(wd.Name);
        newRow[1].Set(wd.Caption);
        newRow[1].TranslatedDatum = Tr.TranslateMM(wd.Caption);
        newRow.Reference = wd.Reference;
      }
      return widgetSourceDataSet;
    }

    /// <summary>
    /// Maps a column kind, given as one of the constants above, to the configured column name. An
    /// empty property falls back to the constant: with ViewColumnName empty, "A_VIEW" returns
    /// "A_VIEW", and with it set to "V" it returns "V". Any other kind returns an empty string.
    /// </summary>
    public string GetColumnName(string aColumnKind)
    {
      switch (aColumnKind)
      {
        case DefaultValueColumnName:
          return ValueColumnName.IsEmptyOrNull() ? DefaultValueColumnName : ValueColumnName;
        case DefaultPictureNameColumnName:
          return PictureNameColumnName.IsEmptyOrNull() ? DefaultPictureNameColumnName : PictureNameColumnName;
        case DefaultFontSizeColumnName:
          return FontSizeColumnName.IsEmptyOrNull() ? DefaultFontSizeColumnName : FontSizeColumnName;
        case DefaultFontColorColumnName:
          return FontColorColumnName.IsEmptyOrNull() ? DefaultFontColorColumnName : FontColorColumnName;
        case DefaultObjRefColumnName:
          return ObjRefColumnName.IsEmptyOrNull() ? DefaultObjRefColumnName : ObjRefColumnName;
        case DefaultViewColumnName:
          return ViewColumnName.IsEmptyOrNull() ? DefaultViewColumnName : ViewColumnName;
        case DefaultToolTipColumnName:
          return ToolTipColumnName.IsEmptyOrNull() ? DefaultToolTipColumnName : ToolTipColumnName;
        default:
          return string.Empty;
      }
    }

    #region IAlfaXmlSerializable methods
    /// <summary>
    /// Load widget def from config file
    /// </summary>
    public void ReadXml(string aDef)
    {
      // Null or empty input leaves the object unchanged.
      if (aDef.IsEmptyOrNull())
      {
        return;
      }

      using (StringReader stringReader = new StringReader(aDef))
      {
        using (XmlTextReader reader = new XmlTextReader(stringReader))
        {
          // Scans for a "WidgetReportDef" element and hands the reader to the element-level
          // ReadXml; the first end element seen stops the scan.
          while (reader.Read())
          {
            switch (reader.NodeType)
            {
              case XmlNodeType.Element:
                if (reader.Name.Equals("WidgetReportDef"))
                {
                  ReadXml(reader);
                }
                break;
              case XmlNodeType.EndElement:
                return;
            }
          }
        }
      }
    }

    public void ReadXml(XmlReader reader)
    {
      // Picture queries are not cleared, so reading into an instance that already has queries
      // appends to them.
      FieldDefs.Clear();

      // Unknown attributes are ignored. Width and Height keep their current values when the text
      // does not parse as an invariant-culture integer.
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        switch (reader.Name)
        {
          case "ValueColumnName":
            ValueColumnName = reader.Value;
            break;
          case "PictureNameColumnName":
            PictureNameColumnName = reader.Value;
            break;
          case "FontColorColumnName":
            FontColorColumnName = reader.Value;
            break;
          case "FontSizeColumnName":
            FontSizeColumnName = reader.Value;
            break;
          case "SourceWidgetName":
            SourceWidgetName = reader.Value;
            break;
          case "SourceWidgetRef":
            SourceWidgetRef = new AlfaReference(reader.Value);
            break;
          case "Width":
            if (int.TryParse(reader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out int w))
              Width = w;
            break;
          case "Height":
            if (int.TryParse(reader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out int h))
              Height = h;
            break;
          case "ObjRefColumnName":
            ObjRefColumnName = reader.Value;
            break;
          case "ViewColumnName":
            ViewColumnName = reader.Value;
            break;
          case "ToolTipColumnName":
            ToolTipColumnName = reader.Value;
            break;
          // The version is only stored; no read path here branches on it.
          case "WidgetDefVersion":
            WidgetDefVersion = reader.Value;
            break;
        }
      }

      // Reading attributes leaves the reader on the last attribute, so it must return to the
      // element before IsEmptyElement means anything. An empty element has no children and no end
      // tag to consume.
      reader.MoveToElement(); //Moves the reader back to the element node.
      if (reader.IsEmptyElement)
      {
        return;
      }

      // Reads child elements until the first end element. That end element is this element's own
      // closing tag only if each nested reader consumes its element through its closing tag.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            ReadXmlElement(reader);
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    /// <summary>
    /// A later "ControlStyle" replaces an earlier one, each "Query" is appended as a picture query,
    /// and other names are left to the caller's loop.
    /// </summary>
    private void ReadXmlElement(XmlReader reader)
    {
      switch (reader.Name)
      {
        case "WidgetFieldDef":
          WidgetFieldDef fd = new WidgetFieldDef();
          fd.ReadXml(reader);
          FieldDefs.Add(fd);
          break;
        case "ControlStyle":
          AlfaControlStyle s = new AlfaControlStyle();
          s.ReadXml(reader);
          Style = s;
          break;
        case "Query":
          ReportQueryDef pq = new ReportQueryDef();
          pq.ReadXml(reader);
          PictureQueries.Add(pq);
          break;
      }
    }

    /// <summary>
    /// Column-name attributes are written only when set, so they read back empty and GetColumnName
    /// falls back to the defaults. Width, Height and the current version are always written.
    /// Children are written as fields, then style, then picture queries; ReadXml accepts them in
    /// any order.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement("WidgetReportDef");
      if (!ValueColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("ValueColumnName", ValueColumnName); }
      if (!PictureNameColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("PictureNameColumnName", PictureNameColumnName); }
      if (!FontColorColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("FontColorColumnName", FontColorColumnName); }
      if (!FontSizeColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("FontSizeColumnName", FontSizeColumnName); }
      if (!ObjRefColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("ObjRefColumnName", ObjRefColumnName); }
      if (!ViewColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("ViewColumnName", ViewColumnName); }
      if (!ToolTipColumnName.IsEmptyOrNull()) { writer.WriteAttributeString("ToolTipColumnName", ToolTipColumnName); }

      writer.WriteAttributeString("Width", Width.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("Height", Height.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("WidgetDefVersion", CurrentWidgetDefVersion);

      foreach (WidgetFieldDef fdef in FieldDefs)
      {
        fdef.WriteXml(writer);
      }

      Style.WriteXml(writer);

      foreach (ReportQueryDef pq in PictureQueries)
      {
        pq.WriteXml(writer);
      }

      writer.WriteEndElement();
    }

    ///<summary>Reset styles of every def field to be default, taken from widget def</summary>
    public void ResetFieldStyles(AlfaViewDef aWidget)
    {
      // Indexes fields by control name; duplicate names make ToDictionary throw.
      Dictionary<string, WidgetFieldDef> fieldsHash = FieldDefs.ToDictionary(f => f.FieldControlName, f => f);
      foreach (var cDef in aWidget.Controls.Cast<AlfaControlDef>())
      {
        WidgetFieldDef foundDef = null;
        // Walks each top-level control and its descendants. For a "WidgetText" control that has a
        // field, the action resets the field's style to one built from the control's style and
        // clears the customized flag. The action relies on foundDef having been filled by the
        // predicate's lookup for the same control.
        AlfaControlDef.ApplyRecursive(cDef,
                                      cd => cd.Type == "WidgetText" && fieldsHash.TryGetValue(cd.Name, out foundDef),
                                      cd =>
                                      {
                                        foundDef.FieldStyle = new AlfaControlStyle(cd.Style);
                                        foundDef.StyleCustomized = false;
                                      });
      }
    }
    #endregion IAlfaXmlSerializable methods

    #region NestedTypes

    /// <summary>
    /// Definition of single widget field, corresponds to a single widget layout text control.
    /// Describes widget layout control name, AQL source, static text, decimals and formatting options and style.
    /// </summary>
    public class WidgetFieldDef : IAlfaXmlSerializable, IReportQuery
    {
      public string XmlElementTag => XMLTAG;
      public string XMLTAG = "WidgetFieldDef";

      #region nested types

      /// <summary>
      /// WriteXml stores the names; ReadXml's Enum.TryParse accepts names or their numbers, so "1"
      /// also reads as QueryResult.
      /// </summary>
      public enum WidgetFieldContentType { StaticText = 0, QueryResult = 1 }
      public enum WidgetFieldNumberFormatType { None, Currency, Percentage, Generic }

      #endregion nested types

      #region private data
      /// <summary>
      /// Maps format types to standard .NET numeric format specifiers. None has no entry, so
      /// GetFormattedValue must test for it before the lookup.
      /// </summary>
      private static readonly IDictionary<WidgetFieldNumberFormatType, string> formatTypeToSystemFormatStringMap = new Dictionary<WidgetFieldNumberFormatType, string>
      {
        { WidgetFieldNumberFormatType.Currency, "C" },
        { WidgetFieldNumberFormatType.Percentage, "P" },
        { WidgetFieldNumberFormatType.Generic, "N" }
      };

      #endregion private data

      public string Query { get; set; } = string.Empty;
      public string StaticTextContent { get; set; } = string.Empty;
      public string FieldControlName { get; set; } = string.Empty;

      /// <summary>
      /// The style the field uses, taken from its widget control and replaced by a designer edit or
      /// a widget update.
      /// </summary>
      internal AlfaControlStyle FieldStyle { get; set; } = new AlfaControlStyle();
      public WidgetFieldDef() { }

      /// <summary>
      /// Names the field after the control and builds a new style object from the control's style.
      /// Content type and format start at their zero values, StaticText and None.
      /// </summary>
      public WidgetFieldDef(AlfaControlDef aControlDef)
      {
        FieldControlName = aControlDef.Name;
        FieldStyle = new AlfaControlStyle(aControlDef.Style);
      }

      public bool IsStatic
      {
        get { return ContentType == WidgetFieldContentType.StaticText; }
      }

      /// <summary>
      /// StaticText/QueryResult is the user-defined value/source of the field
      /// </summary>
      public WidgetFieldContentType ContentType { get; set; }

      /// <summary>
      /// Mirrors FieldControlName; the setter discards assignments, so the name changes only
      /// through FieldControlName.
      /// </summary>
      public string Name
      {
        get { return FieldControlName; }
        set { }
      }

      /// <summary>
      /// Field value formatting type
      /// </summary>
      public WidgetFieldNumberFormatType FormatType { get; set; }

      public int Decimals { get; set; }

      /// <summary>
      /// Set when a designer edit differs from the widget's style. While it is set, widget updates
      /// leave FieldStyle alone; ResetFieldStyles clears it.
      /// </summary>
      internal bool StyleCustomized { get; set; }

      private AlfaControlStyle _designTimeFieldStyle = null;

      /// <summary>
      /// Built lazily from FieldStyle on first access and kept separately, so designer edits do not
      /// touch FieldStyle until SetFieldStyleIfChanged compares the two.
      /// </summary>
      public AlfaControlStyle DesignTimeFieldStyle
      {
        get
        {
          return _designTimeFieldStyle ?? (_designTimeFieldStyle = new AlfaControlStyle(FieldStyle));
        }
        set
        {
          _designTimeFieldStyle = value;
        }
      }
      /// <summary>
      /// Does nothing if the designer never accessed the style. Otherwise it compares the listed
      /// properties and, on any difference, adopts a style built from the edited one and marks it
      /// customized. Properties outside this comparison do not count as a change.
      /// </summary>
      internal void SetFieldStyleIfChanged()
      {
        if(_designTimeFieldStyle == null)
        {
          return;
        }

        if( FieldStyle.BgColor != _designTimeFieldStyle.BgColor ||
            FieldStyle.BorderRadius != _designTimeFieldStyle.BorderRadius ||
            FieldStyle.LineHeight != _designTimeFieldStyle.LineHeight ||
            !FieldStyle.BorderLeft.Equals(_designTimeFieldStyle.BorderLeft) ||
            !FieldStyle.BorderRight.Equals(_designTimeFieldStyle.BorderRight) ||
            !FieldStyle.BorderBottom.Equals(_designTimeFieldStyle.BorderBottom) ||
            !FieldStyle.BorderTop.Equals(_designTimeFieldStyle.BorderTop) ||
            !FieldStyle.Padding.Equals(_designTimeFieldStyle.Padding) ||
            !FieldStyle.Margin.Equals(_designTimeFieldStyle.Margin) ||
            !FieldStyle.Font.Equals(_designTimeFieldStyle.Font))
        {
          FieldStyle = new AlfaControlStyle(_designTimeFieldStyle);
          StyleCustomized = true;
        }
      }

      /// <summary>
      /// Values that are not numeric, or have format None, are shown as text. Numeric values get a
      /// composite format from specifier plus decimals: Currency with Decimals 2 gives "{0:C2}",
      /// and Percentage with 1 gives "{0:P1}", which shows 0.256 as 25.6 percent laid out by the
      /// current culture.
      /// </summary>
      public string GetFormattedValue(AlfaValue val)
      {
        if (FormatType == WidgetFieldNumberFormatType.None || !val.IsNumeric())
        {
          return GetTranslatedValueIfAny(val);
        }

        string formatString = "{0:" + formatTypeToSystemFormatStringMap[FormatType] + Decimals + "}";
        // Any formatting exception is logged at debug level, and the plain or translated text is
        // returned instead.
        try
        {
          return String.Format(formatString, (val.Datum));
        }
        catch (Exception exc)
        {
          LogHelper.WriteDebug(LogSubjects.Error, exc.Message, exc);
          return GetTranslatedValueIfAny(val);
        }
      }

      /// <summary>
      /// Undefined values give an empty string; defined values use their translated text when a
      /// translation exists, otherwise ToString.
      /// </summary>
      private string GetTranslatedValueIfAny(AlfaValue val)
      {
        if (!val.Defined())
        {
          return String.Empty;
        }

        if (!val.TranslationDefined())
        {
          return val.ToString();
        }

        return val.ToTranslatedString();
      }

      #region IReportQuery
      /// <summary>
      /// Holds the ASQ for a report component
      /// </summary>
      public string NativeSqlEditor
      {
        // Both editor properties read and write the same Query and trim whitespace on assignment.
        get { return Query; }
        set { Query = value.Trim(); }
      }

      /// <summary>
      /// Holds the ASQ for a report component
      /// </summary>
      public string AQLEditor
      {
        get { return Query; }
        set { Query = value.Trim(); }
      }
      #endregion IReportQuery

      #region IAlfaXmlSerializable methods

      /// <summary>
      /// Unparsable content type, format or decimals keep their current values; a StyleCustomized
      /// value that fails XmlConvert is swallowed and leaves the flag unchanged.
      /// </summary>
      public void ReadXml(XmlReader reader)
      {
        for (int i = 0; i < reader.AttributeCount; i++)
        {
          reader.MoveToAttribute(i);
          switch (reader.Name)
          {
            case "ContentType":
              if (Enum.TryParse(reader.Value, out WidgetFieldContentType ct))
                ContentType = ct;
              break;
            case "StaticTextContent":
              StaticTextContent = reader.Value;
              break;
            case "FieldControlName":
              FieldControlName = reader.Value;
              break;
            case "Query":
              Query = reader.Value;
              break;
            case "FormatType":
              if (Enum.TryParse(reader.Value, out WidgetFieldNumberFormatType nft))
                FormatType = nft;
              break;
            case "Decimals":
              if (int.TryParse(reader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out int d))
                Decimals = d;
              break;
            case "StyleCustomized":
              try
              {
                bool bStyle = XmlConvert.ToBoolean(reader.Value);
                StyleCustomized = bStyle;
              }
              catch (Exception)  { }
              break;
          }
        }

        // As in the report-level reader, the reader must be back on the element before checking
        // for children.
        reader.MoveToElement(); // moves the reader back to the element node.
        if (reader.IsEmptyElement)
        {
          return;
        }

        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              ReadXmlElement(reader);
              break;
            case XmlNodeType.EndElement:
              return;
          }
        }
      }

      /// <summary>
      /// Only a nested "ControlStyle" is understood, and it replaces FieldStyle.
      /// </summary>
      private void ReadXmlElement(XmlReader reader)
      {
        switch (reader.Name)
        {
          case "ControlStyle":
            AlfaControlStyle style = new AlfaControlStyle();
            style.ReadXml(reader);
            FieldStyle = style;
            break;
        }
      }

      /// <summary>
      /// Content type, format and decimals are always written. Text, control name and query are
      /// written only when non-empty, and the flag only when true, so missing attributes read back
      /// as defaults. The style follows as a nested element.
      /// </summary>
      public void WriteXml(AlfaXmlWriter writer)
      {
        writer.WriteStartElement("WidgetFieldDef");
        writer.WriteAttributeString("ContentType", ContentType.ToString());
        writer.WriteAttributeString("FormatType", FormatType.ToString());
        writer.WriteAttributeString("Decimals", Decimals.ToString(CultureInfo.InvariantCulture));

        if (!StaticTextContent.IsEmptyOrNull()) { writer.WriteAttributeString("StaticTextContent", StaticTextContent); }
        if (!FieldControlName.IsEmptyOrNull()) { writer.WriteAttributeString("FieldControlName", FieldControlName); }
        if (!Query.IsEmptyOrNull()) { writer.WriteAttributeString("Query", Query); }
        if (StyleCustomized) { writer.WriteAttributeString("StyleCustomized", XmlConvert.ToString(StyleCustomized)); }

        FieldStyle.WriteXml(writer);
        writer.WriteEndElement();
      }
      #endregion IAlfaXmlSerializable methods
    }

    /// <summary>
    /// Rebuilds field and picture lists from a widget's control tree, reusing existing entries
    /// matched by control name.
    /// </summary>
    private class WidgetDefUpdater
    {
      /// <summary>
      /// Snapshots of entries taken before the update; entries whose controls no longer exist are
      /// simply not carried into the new lists.
      /// </summary>
      Dictionary<string, WidgetFieldDef> existingFields { get; set; }

      Dictionary<string, ReportQueryDef> existingPictQueries { get; set; }

      internal ICollection<WidgetFieldDef> fieldsList { get; set; } = new List<WidgetFieldDef>();

      internal ICollection<ReportQueryDef> picturesList { get; set; } = new List<ReportQueryDef>();

      internal WidgetDefUpdater(WidgetReportDef aDef)
      {
        // ToDictionary throws if two existing fields or two picture queries share a name.
        existingFields = aDef.FieldDefs.ToDictionary(fd => fd.FieldControlName, fd => fd);
        existingPictQueries = aDef.PictureQueries.ToDictionary(pq => pq.Name, pq => pq);
      }

      internal void Update(AlfaViewDef aWidget)
      {
        // A null widget or control collection leaves both lists empty, and callers install them as
        // the new lists.
        if (aWidget == default || aWidget.Controls == default) { return; }

        foreach (var item in aWidget.Controls)
        {
          // Items that are not control definitions are skipped; every control in each subtree is
          // visited.
          if (item is not AlfaControlDef controlDef) { continue; }

          AlfaControlDef.ApplyRecursive(controlDef, _ => true, UpdateDef);
        }
      }

      /// <summary>
      /// Text controls reuse their existing field, refreshing its style from the control unless
      /// customized, and new controls get a fresh field. Picture controls reuse their query or get
      /// an empty one named after the control. Other types are ignored, and a name seen twice in
      /// the tree is added twice.
      /// </summary>
      private void UpdateDef(AlfaControlDef controlDef)
      {
        switch (controlDef.Type)
        {
          case "WidgetText": 
            if ( existingFields.TryGetValue(controlDef.Name, out var fd) )
            {
              if (!fd.StyleCustomized) { fd.FieldStyle = new AlfaControlStyle(controlDef.Style); }
            }
            else
            {
              fd = new WidgetFieldDef(controlDef);
            }
            fieldsList.Add(fd);
            break;
          case "WidgetPicture":
            if ( existingPictQueries.TryGetValue(controlDef.Name, out var pq) )
            {
              picturesList.Add(pq);
            }
            else
            {
              picturesList.Add(new ReportQueryDef { Name = controlDef.Name });
            }         
            break;
        }
      }
    }

    #endregion NestedTypes
  }
}
