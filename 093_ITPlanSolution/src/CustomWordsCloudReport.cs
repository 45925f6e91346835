/*
 * Defines a word-cloud report: a definition that round-trips through XML attributes plus an
 * optional nested Query element, a property-grid template and descriptor that expose its settings,
 * and a factory that turns dataset rows into WordsCloudItem objects. The factory resolves the
 * definition's column names to column indexes once, in its constructor, and CreateItem then reads
 * each row by those indexes, using sentinel defaults for columns that are unset. When the
 * presentation object has a legend, the factory also builds legend groups and entries as rows
 * arrive and removes duplicates across calls. For that reason one factory instance should serve
 * all rows of one report.
 */
using System.Xml;
using QuanoLix.Utilities;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using static PrideRen.WordsCloudGraphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace ITPlanSolution
{
    /// <summary>
    /// Custom natural language cloud diagram report definition object.
    /// </summary>
    public class CustomWordsCloudReportDef : IAlfaXmlSerializable, IReportQuery
    {
        /// <summary>
        /// Static tag property for class
        /// </summary>
        public const string XMLTAG = "CustomWordsCloudReportDef";

        /// <summary>
        /// Default report definition width
        /// </summary>
        private const int DefaultReportWidth = 800;

        /// <summary>
        /// Default report definition height
        /// </summary>
        private const int DefaultReportHeight = 600;

        /// <summary>
        /// Custom report width in pixels
        /// </summary>
        public int Width { get; set; } = DefaultReportWidth;

        /// <summary>
        /// Custom report height in pixels
        /// </summary>
        public int Height { get; set; } = DefaultReportHeight;

        /// <summary>
        /// Custom report background color
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Empty;

        /// <summary>
        /// Definition of query which is used to fill report's source with direct sql query
        /// <br/>Implements <see cref="IReportQuery"/>
        /// </summary>
        public ReportQueryDef WordsQueryDef { get; set; } = new ReportQueryDef();

        /// <summary>
        /// WordTextColName - name of column with words - texts to be displayed
        /// </summary>
        public string WordTextColName { get; set; } = string.Empty;

        /// <summary>
        /// WordFontSizePxColName - name of column containing size of font in pixels
        /// </summary>
        public string WordFontSizePxColName { get; set; } = string.Empty;

        /// <summary>
        /// WordRotationDegrColName - name of column containing angle of rotation for text display in degrees
        /// </summary>
        public string WordRotationDegrColName { get; set; } = string.Empty;

        /// <summary>
        /// WordToolTipColName - name of column containing tooltip
        /// </summary>
        public string WordToolTipColName { get; set; } = string.Empty;

        /// <summary>
        /// WordTextColorColName - name of column containing color of text
        /// </summary>
        public string WordTextColorColName { get; set; } = string.Empty;

        /// <summary>
        /// WordLegendGroupColName - name of column containing legend group
        /// </summary>
        public string WordLegendGroupColName { get; set; } = string.Empty;

        /// <summary>
        /// WordLegendCaptionColName - name of column containing legend caption
        /// </summary>
        public string WordLegendCaptionColName { get; set; } = string.Empty;

        /// <summary>
        /// WordReferenceColName - name of column containing reference for connecting action link
        /// </summary>
        public string WordReferenceColName { get; set; } = string.Empty;

        /// <summary>
        /// WordViewColName - name of column containing view - action view - for connecting action link
        /// </summary>
        public string WordViewColName { get; set; } = string.Empty;

        /// <summary>
        /// Custom report border color
        /// </summary>
        public Color BorderColor { get; set; } = Color.Empty;

        /// <summary>
        /// Custom report border thickness
        /// </summary>
        public double BorderThickness { get; set; } = 1;

        /// <summary>
        /// Custom report padding
        /// </summary>
        public double Padding { get; set; } = 2;

        /// <summary>
        /// Indicates if legend should be shown - when used, correct col names have to be set as well, otherwise legend is not shown even if set to true
        /// </summary>
        public bool ShowLegend { get; set; } = false;

        /// <summary>
        /// Implements <see cref="IAlfaXmlSerializable"/>
        /// </summary>
        public string XmlElementTag => XMLTAG;

        /// <summary>
        /// Custom words cloud - report name
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Implements <see cref="IReportQuery"/>
        /// Native SQL editor
        /// </summary>
        public string NativeSqlEditor
        {
            // All three query properties read and write the same WordsQueryDef.Query, so setting
            // any one changes what the others return. The setter trims the value, so it must not
            // be null.
            get { return WordsQueryDef.Query; }
            set { WordsQueryDef.Query = value.Trim(); }
        }

        /// <summary>
        /// Implements <see cref="IReportQuery"/>
        /// AQL editor
        /// </summary>
        public string AQLEditor
        {
            // Same backing value as NativeSqlEditor and Query, trimmed on set.
            get { return WordsQueryDef.Query; }
            set { WordsQueryDef.Query = value.Trim(); }
        }

        /// <summary>
        /// Implements <see cref="IReportQuery"/>
        /// Query
        /// </summary>
        public string Query
        {
            // Same backing value as NativeSqlEditor and AQLEditor, trimmed on set.
            get { return WordsQueryDef.Query; }
            set { WordsQueryDef.Query = value.Trim(); }
        }

        /// <summary>
        /// Reader of Xml string
        /// </summary>
        /// <param name="aDef"></param>
        public void ReadXml(string aDef)
        {
            // Only the exact empty string returns early and keeps every default; a null string
            // passes this check and reaches the StringReader constructor.
            if (aDef == "")
            {
                return;
            }

            XmlTextReader str = null;
            StringReader reader = null;
            try
            {
                reader = new StringReader(aDef);
                str = new XmlTextReader(reader);
                // With no resolver, the reader does not fetch external resources such as DTDs
                // referenced by the document.
                str.XmlResolver = null;

                // The first element tagged XMLTAG is handed to ReadXml(XmlReader), which consumes
                // its attributes and children. Any end tag met directly by this loop stops
                // parsing.
                while (str.Read())
                {
                    switch (str.NodeType)
                    {
                        //kontrola začátku tagu
                        case XmlNodeType.Element:
                            //kontrola na správný tag
                            if (str.Name == XMLTAG)
                            {
                                ReadXml(str);
                            }
                            break;
                        //kontrola konce tagu
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Both readers are closed even when parsing throws, because this runs in finally.
                reader?.Close();
                str?.Close();
            }
        }

        /// <summary>
        /// Implements <see cref="IAlfaXmlSerializable"/> interface - parse def into string
        /// </summary>
        /// <param name="reader">string reader</param>
        public void ReadXml(XmlReader reader)
        {
            // Attributes are matched by exact name and unknown names are ignored, so attribute
            // order does not matter. Each numeric, boolean or color value is parsed inside a try
            // with an empty catch. A malformed value therefore leaves the property at its current
            // value instead of failing the whole read; for example Width="abc" keeps Width at 800
            // on a fresh object.
            for (int i = 0; i < reader.AttributeCount; ++i)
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
                    case "BackgroundColor":
                        try { BackgroundColor = AlfaColorTranslator.FromHtml(reader.Value); }
                        catch { }
                        break;
                    // Column names are copied verbatim and are not checked against any dataset
                    // here; the factory resolves them later.
                    case "WordTextColName":
                        WordTextColName = reader.Value;
                        break;
                    case "WordFontSizePxColName":
                        WordFontSizePxColName = reader.Value;
                        break;
                    case "WordRotationDegrColName":
                        WordRotationDegrColName = reader.Value;
                        break;
                    case "WordToolTipColName":
                        WordToolTipColName = reader.Value;
                        break;
                    case "WordTextColorColName":
                        WordTextColorColName = reader.Value;
                        break;
                    case "WordLegendGroupColName":
                        WordLegendGroupColName = reader.Value;
                        break;
                    case "WordLegendCaptionColName":
                        WordLegendCaptionColName = reader.Value;
                        break;
                    case "WordReferenceColName":
                        WordReferenceColName = reader.Value;
                        break;
                    case "WordViewColName":
                        WordViewColName = reader.Value;
                        break;
                    case "BorderColor":
                        try { BorderColor = AlfaColorTranslator.FromHtml(reader.Value); }
                        catch { }
                        break;
                    case "BorderThickness":
                        try { BorderThickness = XmlConvert.ToDouble(reader.Value); }
                        catch { }
                        break;
                    case "Padding":
                        try { Padding = XmlConvert.ToDouble(reader.Value); }
                        catch { }
                        break;
                    // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other text
                    // leaves ShowLegend unchanged.
                    case "ShowLegend":
                        try { ShowLegend = XmlConvert.ToBoolean(reader.Value); }
                        catch { }
                        break;
                }
            }

            // After the attribute loop the reader sits on the last attribute. IsEmptyElement and
            // the following Read must be evaluated from the element node itself.
            reader.MoveToElement();// zrecykluje pridelene atributy (nastaveni Attribute Count na 0)
            // A self-closing element has no children and no separate end tag. Continuing to read
            // would consume nodes that belong to the parent.
            if (reader.IsEmptyElement)//je element prazdny
            {
                return;
            }

            // The loop returns at the first EndElement node it sees. Each Query child replaces
            // WordsQueryDef with a freshly read definition, so if several appear the last one
            // wins.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Query")
                        {
                            // A new ReportQueryDef is filled first and only then assigned, so
                            // WordsQueryDef is replaced only after the child read returns.
                            ReportQueryDef queryDef = new ReportQueryDef();
                            queryDef.ReadXml(reader);
                            // store read query
                            WordsQueryDef = queryDef;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        //konec tagu tohoto spravce
                        return;
                }
            }
        }

        /// <summary>
        /// Implements <see cref="IAlfaXmlSerializable"/> interface - write def into string
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(AlfaXmlWriter writer)
        {
            // Width, Height, both colors, BorderThickness, Padding and ShowLegend are always
            // written. Column names are written only when they have content, so an unset name
            // comes back as the empty-string default. Colors go through
            // AlfaColorTranslator.ToHtml, which matches the FromHtml parsing in ReadXml.
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("Width", XmlConvert.ToString(Width));
            writer.WriteAttributeString("Height", XmlConvert.ToString(Height));
            writer.WriteAttributeString("BackgroundColor", AlfaColorTranslator.ToHtml(BackgroundColor));
            if (WordTextColName.HasContent())
            {
                writer.WriteAttributeString("WordTextColName", WordTextColName);
            }
            if (WordFontSizePxColName.HasContent())
            {
                writer.WriteAttributeString("WordFontSizePxColName", WordFontSizePxColName);
            }
            if (WordRotationDegrColName.HasContent())
            {
                writer.WriteAttributeString("WordRotationDegrColName", WordRotationDegrColName);
            }
            if (WordToolTipColName.HasContent())
            {
                writer.WriteAttributeString("WordToolTipColName", WordToolTipColName);
            }
            if (WordTextColorColName.HasContent())
            {
                writer.WriteAttributeString("WordTextColorColName", WordTextColorColName);
            }
            if (WordLegendGroupColName.HasContent())
            {
                writer.WriteAttributeString("WordLegendGroupColName", WordLegendGroupColName);
            }
            if (WordLegendCaptionColName.HasContent())
            {
                writer.WriteAttributeString("WordLegendCaptionColName", WordLegendCaptionColName);
            }
            if (WordReferenceColName.HasContent())
            {
                writer.WriteAttributeString("WordReferenceColName", WordReferenceColName);
            }
            if (WordViewColName.HasContent())
            {
                writer.WriteAttributeString("WordViewColName", WordViewColName);
            }
            writer.WriteAttributeString("BorderColor", AlfaColorTranslator.ToHtml(BorderColor));
            writer.WriteAttributeString("BorderThickness", XmlConvert.ToString(BorderThickness));
            writer.WriteAttributeString("Padding", XmlConvert.ToString(Padding));
            writer.WriteAttributeString("ShowLegend", XmlConvert.ToString(ShowLegend));
            // The Query child is omitted when the query text is empty, so reading such XML leaves
            // WordsQueryDef as the fresh default object.
            if (WordsQueryDef.Query.HasContent())
            {
                WordsQueryDef.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Each field carries an AlfaDMember attribute pairing a display caption with a
    /// CustomWordsCloudReportDef property name. The name is taken through nameof, so renaming a
    /// property breaks the build instead of silently unlinking it. Group splits the members into
    /// Common layout settings and Data column mappings.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class CustomWordsCloudReportTemplate : ReportQueryBaseTemplate
    {
        [AlfaDMember("Width", nameof(CustomWordsCloudReportDef.Width), Group = "Common")]
        public int Width;

        [AlfaDMember("Height", nameof(CustomWordsCloudReportDef.Height), Group = "Common")]
        public int Height;

        [AlfaDMember("Background Color", nameof(CustomWordsCloudReportDef.BackgroundColor), Group = "Common")]
        public int BackgroundColor;

        [AlfaDMember("Border Color", nameof(CustomWordsCloudReportDef.BorderColor), Group = "Common")]
        public int BorderColor;

        [AlfaDMember("Border Thickness", nameof(CustomWordsCloudReportDef.BorderThickness), Group = "Common")]
        public int BorderThickness;

        [AlfaDMember("Padding", nameof(CustomWordsCloudReportDef.Padding), Group = "Common")]
        public int Padding;

        [AlfaDMember("Show Legend", nameof(CustomWordsCloudReportDef.ShowLegend), Group = "Common")]
        public int ShowLegend;

        /// <summary>
        /// Data-group members name the columns of the query result.
        /// CustomWordsCloudReportItemFactory looks these names up in the dataset's column list.
        /// </summary>
        [AlfaDMember("Text Column Name", nameof(CustomWordsCloudReportDef.WordTextColName), Group = "Data")]
        public int WordTextColName;

        [AlfaDMember("Font Size Column Name", nameof(CustomWordsCloudReportDef.WordFontSizePxColName), Group = "Data")]
        public int WordFontSizePxColName;

        [AlfaDMember("Rotation Column Name", nameof(CustomWordsCloudReportDef.WordRotationDegrColName), Group = "Data")]
        public int WordRotationDegrColName;

        [AlfaDMember("Tooltip Column Name", nameof(CustomWordsCloudReportDef.WordToolTipColName), Group = "Data")]
        public int WordToolTipColName;

        [AlfaDMember("Text Color Column Name", nameof(CustomWordsCloudReportDef.WordTextColorColName), Group = "Data")]
        public int WordTextColorColName;

        [AlfaDMember("Legend Group Column Name", nameof(CustomWordsCloudReportDef.WordLegendGroupColName), Group = "Data")]
        public int WordLegendGroupColName;

        [AlfaDMember("Legend Caption Column Name", nameof(CustomWordsCloudReportDef.WordLegendCaptionColName), Group = "Data")]
        public int WordLegendCaptionColName;

        [AlfaDMember("Reference Column Name", nameof(CustomWordsCloudReportDef.WordReferenceColName), Group = "Data")]
        public int WordReferenceColName;

        [AlfaDMember("View Column Name", nameof(CustomWordsCloudReportDef.WordViewColName), Group = "Data")]
        public int WordViewColName;
    }

    /// <summary>
    /// Binds a CustomWordsCloudReportDef to a property grid using the template above.
    /// </summary>
    public class CustomWordsCloudReportDescriptor : ReportQueryBaseDescriptor
    {
        /// <summary>
        /// The template is identified by the string "FullName,AssemblyName", built from typeof so
        /// that it follows the type if it moves or is renamed. "Report Description" is passed as
        /// the base caption.
        /// </summary>
        public CustomWordsCloudReportDescriptor(IAlfaPropertyGrid aGrid, CustomWordsCloudReportDef anObject)
            : base(aGrid, anObject, "Report Description", typeof(CustomWordsCloudReportTemplate).FullName + "," + typeof(CustomWordsCloudReportTemplate).Assembly.GetName().Name)
        {
            // NameVisible is switched off for this descriptor after base construction.
            NameVisible = false;
        }
    }

    /// <summary>
    /// Using this class to avoid dependency on color type in CustomWordsCloudReportDef, reading and parsing color from string using .NET class diverges from correct Alfa library reading, i.e. colors are different than expected
    /// </summary>
    public class CustomWordsCloudReportItemFactory
    {
        /// <summary>
        /// Word Text Column Index in DataSet
        /// </summary>
        private int WordTextColIndex = -1;

        /// <summary>
        /// Word Font Size Column Index in DataSet
        /// </summary>
        private int WordFontSizePxColIndex = -1;

        /// <summary>
        /// Word Rotation Column Index in DataSet
        /// </summary>
        private int WordRotationDegrColIndex = -1;

        /// <summary>
        /// Word Tooltip Column Index in DataSet
        /// </summary>
        private int WordToolTipColIndex = -1;

        /// <summary>
        /// Word Color Column Index in DataSet
        /// </summary>
        private int WordTextColorColIndex = -1;

        /// <summary>
        /// Word Legend Group Column Index in DataSet
        /// </summary>
        private int WordLegendGroupColIndex = -1;

        /// <summary>
        /// Word Legend Caption Column Index in DataSet
        /// </summary>
        private int WordLegendCaptionColIndex = -1;

        /// <summary>
        /// Word Reference Column Index in DataSet
        /// </summary>
        private int WordReferenceColIndex = -1;

        /// <summary>
        /// Word View Column Index in DataSet
        /// </summary>
        private int WordViewColIndex = -1;

        /// <summary>
        /// Depends only on whether anObject.Legend is non-null; the definition's ShowLegend flag is
        /// not read by this factory.
        /// </summary>
        private bool _showLegend;

        /// <summary>
        /// Legend of the presentation object; groups and rectangles are created on it directly as
        /// rows are processed.
        /// </summary>
        private AlfaPOLegend _legend;

        /// <summary>
        /// Caches groups by their text so each group is created on the legend once per factory,
        /// however many rows name it.
        /// </summary>
        private IDictionary<string, AlfaPOLegendGroup> _legendGroups;

        /// <summary>
        /// Holds (group, caption) pairs already added. Tuple equality compares the string values,
        /// so a repeated pair is detected even when the strings are different instances.
        /// </summary>
        private ISet<Tuple<string, string>> _legendItems;

        /// <summary>
        /// Runs once per dataset and resolves every configured column name to an index, so
        /// CreateItem does no name lookups per row. The legend dictionary and set exist only when a
        /// legend is present; CreateItem touches them only under the same condition.
        /// </summary>
        internal CustomWordsCloudReportItemFactory(AlfaDataSet aDs, CustomWordsCloudReportDef aReportDef, AlfaPresentationObject anObject)
        {
            _legend = anObject.Legend;
            _showLegend = _legend is not null;
            if (_showLegend)
            {
                _legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
                _legendItems = new HashSet<Tuple<string, string>>();
            }

            // For example, if WordFontSizePxColName is "Size" and the columns are [Word, Size],
            // WordFontSizePxColIndex becomes 1. Names left empty keep -1. If IndexOf returns a
            // negative value for an absent name, that column is skipped just like an unset one.
            AlfaStrArray columns = aDs.Columns;
            if (aReportDef.WordTextColName.HasContent())
            {
                WordTextColIndex = columns.IndexOf(aReportDef.WordTextColName);
            }
            if (aReportDef.WordFontSizePxColName.HasContent())
            {
                WordFontSizePxColIndex = columns.IndexOf(aReportDef.WordFontSizePxColName);
            }
            if (aReportDef.WordRotationDegrColName.HasContent())
            {
                WordRotationDegrColIndex = columns.IndexOf(aReportDef.WordRotationDegrColName);
            }
            if (aReportDef.WordToolTipColName.HasContent())
            {
                WordToolTipColIndex = columns.IndexOf(aReportDef.WordToolTipColName);
            }
            if (aReportDef.WordTextColorColName.HasContent())
            {
                WordTextColorColIndex = columns.IndexOf(aReportDef.WordTextColorColName);
            }
            if (aReportDef.WordReferenceColName.HasContent())
            {
                WordReferenceColIndex = columns.IndexOf(aReportDef.WordReferenceColName);
            }
            if (aReportDef.WordViewColName.HasContent())
            {
                WordViewColIndex = columns.IndexOf(aReportDef.WordViewColName);
            }
            // Legend columns are resolved only when a legend exists; otherwise their indexes stay
            // -1 and CreateItem never reads legend values.
            if (_showLegend)
            {
                if (aReportDef.WordLegendGroupColName.HasContent())
                {
                    WordLegendGroupColIndex = columns.IndexOf(aReportDef.WordLegendGroupColName);
                }
                if (aReportDef.WordLegendCaptionColName.HasContent())
                {
                    WordLegendCaptionColIndex = columns.IndexOf(aReportDef.WordLegendCaptionColName);
                }
            }
        }

        internal WordsCloudItem CreateItem(AlfaDataSetRow aRow)
        {
            // These defaults go into the item for every column that is not mapped: empty text,
            // font size -1, rotation double.MinValue, Color.Empty and AlfaReference.Empty.
            string wordText = string.Empty;
            int wordFontSizePx = -1;
            double wordRotationDegr = double.MinValue;
            string wordToolTip = string.Empty;
            Color wordTextColor = Color.Empty;
            string wordLegendGroup = string.Empty;
            string wordLegendCaption = string.Empty;
            AlfaReference wordReference = AlfaReference.Empty;
            string wordView = string.Empty;

            if (WordTextColIndex >= 0)
            {
                // Text, tooltip, legend and view values all use GetString with the same true
                // argument, so they are read in the same way.
                wordText = aRow.GetString(WordTextColIndex, true);
            }
            if (WordFontSizePxColIndex >= 0)
            {
                wordFontSizePx = aRow.GetInt(WordFontSizePxColIndex);
            }
            if (WordRotationDegrColIndex >= 0)
            {
                // Rotation and color use the Safe row accessors, while font size uses GetInt
                // directly.
                wordRotationDegr = aRow.GetValueAsDoubleSafe(WordRotationDegrColIndex);
            }
            if (WordToolTipColIndex >= 0)
            {
                wordToolTip = aRow.GetString(WordToolTipColIndex, true);
            }
            if (WordTextColorColIndex >= 0)
            {
                wordTextColor = aRow.GetColorValueSafe(WordTextColorColIndex);
            }
            if (WordLegendGroupColIndex >= 0)
            {
                wordLegendGroup = aRow.GetString(WordLegendGroupColIndex, true);
            }
            if (WordLegendCaptionColIndex >= 0)
            {
                wordLegendCaption = aRow.GetString(WordLegendCaptionColIndex, true);
            }
            if (WordReferenceColIndex >= 0)
            {
                wordReference = aRow.GetReference(WordReferenceColIndex);
            }
            if (WordViewColIndex >= 0)
            {
                wordView = aRow.GetString(WordViewColIndex, true);
            }

            // The reference comes from the reference column when that column yields a non-empty
            // value. Otherwise the item falls back to the row's own reference, so a click target
            // exists even without a mapped column.
            WordsCloudItem wordsCloudItem = new WordsCloudItem
            {
                Text = wordText,
                WordFontSizePx = wordFontSizePx,
                WordRotationDegr = wordRotationDegr,
                ToolTip = wordToolTip,
                Color = wordTextColor,
                WordLegendGroup = wordLegendGroup,
                WordLegendCaption = wordLegendCaption,
                Reference = !AlfaReference.IsNullOrEmpty(wordReference) ? wordReference : aRow.Reference,
                View = wordView
            };

            // A legend entry needs a legend plus a non-empty group and caption. Rows lacking
            // either still produce an item but add nothing to the legend.
            if (_showLegend && wordLegendGroup.HasContent() && wordLegendCaption.HasContent())
            {
                AlfaPOLegendGroup legendGroup;
                // Example: rows with (A, x), (A, x), (A, y) create group A once. The set then
                // accepts x and y, so the legend gets two rectangles and the second (A, x) row
                // adds nothing.
                if (!_legendGroups.TryGetValue(wordLegendGroup, out legendGroup))
                {
                    legendGroup = _legend.CreateGroup(wordLegendGroup);
                    _legendGroups.Add(wordLegendGroup, legendGroup);
                }
                Tuple<string, string> item = Tuple.Create(wordLegendGroup, wordLegendCaption);
                // HashSet.Add returns false for a pair already seen. The rectangle's color is
                // therefore taken from the first row with that group and caption, and later rows
                // with other colors do not change it.
                if (_legendItems.Add(item))
                {
                    // A row without a usable color gets a white swatch, because Color.Empty is
                    // replaced with Color.White.
                    legendGroup.CreateRectangle(wordLegendCaption, wordsCloudItem.Color != Color.Empty ? wordsCloudItem.Color : Color.White);
                }
            }

            // The item is returned whether or not it added anything to the legend.
            return wordsCloudItem;
        }
    }
}
