/*
 * Models one cell-matching rule for a data set view: an operation and an argument decide, through
 * Evaluate, whether a cell value matches. The rule also carries what goes with a match: colours, a
 * picture reference, alignment, font style and legend text. The rule is saved three ways, as an
 * XML element (WriteXml/ReadXml), as a positional binary record (PutIntoBuffer/GetFromBuffer) and
 * as a one-line instruction string (GetInstructionText), and each way keeps a different set of
 * fields. The Arg setter and Evaluate share the tmpArg cache of the split argument, so Operation
 * should be assigned before Arg. Static helpers check arguments, give captions and help texts,
 * build colour and picture rules from parsed instructions, and read legend, alt text, alignment
 * and step/page values back out of instruction arguments.
 */
using System;
using System.Xml;
using QuanoLix;
using System.Drawing;
using System.Text;
using System.Globalization;
using LogHelper = QuanoLix.LogHelper;
using LogSubjects = QuanoLix.LogSubjects;

namespace AlfaCore
{
    /// <summary>
    /// Besides the rule state, the class nests a catalogue of instruction syntax, upper-case filter
    /// name constants and four small data holders. Its fields start at EqualTo, white on red and an
    /// empty argument, so a rule built from a name alone compares for equality once it is given an
    /// argument.
    /// </summary>
    public class AlfaDsFilter
    {
        //-------------------------------------------------------------------------
        // Instructions overview
        //-------------------------------------------------------------------------
        public class Instructions
        {
            /// <summary>
            /// Each constant is the syntax of one data set instruction: the call name followed by
            /// example arguments in quotes or by placeholder names. Square brackets mark optional
            /// arguments and '|' separates alternatives. Nothing in this class parses these
            /// strings, so editing one does not change how any instruction is read here.
            /// </summary>
            public const string GroupBy_Ex = "GroupBy_Ex(\"ApplicationGroup.REFSTR\",\"Application.REFSTR\",\"ApplicationGroup\",0);";
            public const string JoinColumns = "JoinColumns(\"Application.Name,Application.Version\",\"Name\", \" v. \");";
            public const string CreateRefImage = "CreateRefImage(\"Application.Name,Application.Version\",\"Application.REFSTR\", \" v. \");";
            public const string RemoveEmptyRows = "RemoveEmptyRows();";
            public const string SetClassCaption = "SetClassCaption(SourceColumn, TargetColumn);";
            public const string GetClassSettingInfo = "GetClassSettingInfo(ClassNameCol,StereotypeNameCol,TargetIconNameCol,TargetForeColorCol,TargetBackColorCol);";
            public const string SetClassCaptionByRow = "SetClassCaptionByRow(ColumnName);";
            public const string SetClassNameByRow = "SetClassNameByRow(ColumnName);";
            public const string SetClassName = "SetClassName(SourceColumn, TargetColumn);";
            public const string SetRowCategories = "SetRowCategories(\"Stereotype,Type\");";
            public const string SetRowReference = "SetRowReference(\"ICTObject.REFSTR\");";
            /// <summary>
            /// The line is split over two literals only for layout. The joined constant ends with
            /// an optional fourth argument that chooses Icon, TextIcon or IconText.
            /// </summary>
            public const string SetStereotypeCaption = "SetStereotypeCaption(ReferenceColumn, StereotypeColumn, TargetColumn" +
                                                      " [,Icon|TextIcon|IconText]);";
            public const string SetRowsStereotypeIndex = "SetRowsStereotypeIndex(StereotypeColumn);";
            public const string SortBy = "SortBy(\"Application.Name,Application.Version\");";
            public const string AddColumns = "AddColumns(\"ColumnName1,ColumnName2,...\");";
            public const string InsertColumn = "InsertColumn(Position, ColumnName);";
            public const string CreateDSInfo = "CreateDSInfo(\"ColumnName1,ColumnName2,...\", \"Caption1,Caption2,...\");";
            public const string SetColumnsAlignment =
                "SetColumnsAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";
            public const string SetCellAlignment = "SetCellAlignment(\"Left:ColumnName1,ColumnName2,...\", \"Center:ColumnName1,ColumnName2,...\", \"Right:ColumnName1,ColumnName2,...\");";
            public const string RenameColumn = "RenameColumn(\"Application.Name\",\"Name\");";
            public const string RemoveColumns = "RemoveColumns(\"ApplicationGroup.REFSTR,Application.REFSTR\");";
            public const string RemoveSortColumns = "RemoveSortColumns(\"Application.Version,Application.Status\");";
            public const string SetColumnShowName = "SetColumnShowName(\"Application.Name\",\"Application Name\");";
            public const string SetObjectIcon = "SetObjectIcon(\"ColumnName\",\"[Icon|iconText|TextIcon]\");";
            public const string TranslateEnums = "TranslateEnums(\"ColName1,ColName2,...\");";
            public const string TranslateColumnContent = "TranslateColumnContent(\"ColName\",\"Untranslated value1,Untranslated value2,...\");";
            public const string TranslateIndicators = "TranslateIndicators(\"ColName1,ColName2,...\");";
            public const string TranslateLifecycle = "TranslateLifecycle(\"ColName1,ColName2,...\");";
            public const string SetTranslatedValue = "SetTranslatedValue(\"Col1,...,ColN\");";
            public const string ReplaceServerVariable = "ReplaceServerVariable(ColumnName,ServerVariableName);";
            public const string JoinUrlLink = "JoinUrlLink(URL_Column, Column_with_replacing_text);";
            public const string ReplaceValues = 
                "ReplaceValues(\"ColumnName\",\"value1,...,valueN\",\"replacementvalue1,...,replacementvalueN\");";
            public const string RetrieveIDOCPath = "RetrieveIDOCPath(IDOCRefColName);";
            public const string Convert2Boolean = "Convert2Boolean(ColumnName, [aPattern]);";
            public const string ConvertBoolean2String = "ConvertBoolean2String(BooleanColumnName, aTrueString, aFalseString);";
            public const string LinkAssignment = "LinkAssignment(aLinkCol, ObjectView:APP_ObjectView:Cockpit, aRefCol, \"Col1,...,ColN\");";
            /// <summary>
            /// The optional Step and Page parts use the same "Step:" and "Page:" prefixes that
            /// GetStepPageArgsForEditLink and IsStepPageArg look for at the start of an argument.
            /// Page numbers in this syntax start from 1.
            /// </summary>
            public const string LinkAssignment_Edit = "LinkAssignment_Edit(aLinkCol, Editor:APP_Editor|Wizard:APP_Wizard, [\"Step:StepName\"], [\"Page:Page_Number_Starting_From_1\"], [\"Cell Tooltip Text\"]);";
            public const string MakeReferenceValue = "MakeReferenceValue(RefStringColName, ValueStringColName);";
            /// <summary>
            /// Here each target is named by a column rather than by a fixed name, so the view,
            /// step, page and tooltip can differ from row to row. Each bracketed part applies only
            /// to the view kinds named beside it.
            /// </summary>
            public const string DynamicLinkAssignment = "DynamicLinkAssignment(aLinkCol, Editor|Wizard|GraphicView|Report:Name Col, [Step Col(Editor/Wizard)]|[\"Col1,...,ColN\"(GraphicView/Report)], [Page Number Col(Editor/Wizard)], [Cell Tooltip Text Col]);";
            public const string NavigateToResolution = "NavigateToResolution(ColumnName, ObjectDataQualityFindingReferenceColumn, [Cell Tooltip Text Col], [Cell UseBaseObjectViewNavigation Col]);";
            public const string ShowEnumeration = "ShowEnumeration(ColumnName, EnumerationName, icon:bool, color:bool);";
            public const string EnumerationChartColor = "EnumerationChartColor(ColumnName, EnumerationName);";
            public const string SetColumnDateSubType = "SetColumnDateSubType(aCols, aDateFormat);";
            public const string SetColumnFormat = "SetColumnFormat(\"Application.StartDate\", \"dd-MM-yyyy\");";
            public const string CreateColumnSum = "CreateColumnSum(aCol, aResultCol, aResultCaption);";
            public const string CreateRowSum = "CreateRowSum(aCols, aSumCol);";
            public const string NTile_Weighted = "NTile_Weighted(aFromCol, aToCol, aTile);";
            public const string Convert2Posix = "Convert2Posix(ColumnName, [Conversion UTC|unDefined]);";
            public const string SetFreezeHeader = "SetFreezeHeader(NumberOfFrozenColumns);";
            public const string SetDynamicWebLink = "SetDynamicWebLink(ObjectColumn, WebViewColumn, WebLinkColumn, ButtonCaptionColumn, OperationCaptionColumn, " +
                                                    "RowCategoryColumn);";
            public const string DynamicColorAssignment = "DynamicColorAssignment(ColumnName, BackColorColumn, [ForeColorColumn], [LegendItemTextColumn]);";
            public const string DynamicPictureAssignment = "DynamicPictureAssignment(ColumnName, IconColumn, [LegendItemTextColumn], [RenderStyleColumn], " +
                                                           "[AlignmentColumn], [AltTextColumn]);";
        }

        //-------------------------------------------------------------------------
        // FilterNames
        //-------------------------------------------------------------------------
        public static class FilterNames
        {
            /// <summary>
            /// These names are upper case, which is the form SetName stores, so they compare
            /// directly with the Name of a filter built through a constructor or the Name setter.
            /// </summary>
            public const string DynamicColorAssignment = "DYNAMICCOLORASSIGNMENT";
            public const string DynamicPictureAssignment = "DYNAMICPICTUREASSIGNMENT";
            public const string NavigateToResolution = "NAVIGATETORESOLUTION";
        }

        //-------------------------------------------------------------------------
        // SetStereotypeCaptionData
        //-------------------------------------------------------------------------
        public class SetStereotypeCaptionData
        {
            /// <summary>
            /// Column indices stay at -1 until a caller assigns them. Nothing in this class checks
            /// that an index is in range or that colInfo is set before PutIntoBuffer.
            /// </summary>
            private AlfaDataSetColInfo colInfo;
            private int iRefCol     = -1;
            private int iStCol      = -1;
            private int iTargetCol  = -1;
            /// <summary>
            /// Keys have the form "caption;icon" and each value repeats the icon name.
            /// GetCaptionAndPicture recovers the caption from a key, and the value gives the icon
            /// directly.
            /// </summary>
            private AlfaNameValueCollection icons = new AlfaNameValueCollection();

            public SetStereotypeCaptionData()
            {
            }

            public int ReferenceCol
            {
                set 
                {
                    iRefCol = value;
                }
                get
                {
                    return iRefCol;
                }
            }

            public int StereotypeCol
            {
                get
                {
                    return iStCol;
                }
                set 
                {
                    iStCol = value;
                }
            }

            public int TargetCol
            {
                get
                {
                    return iTargetCol;
                }
                set
                {
                    iTargetCol = value;
                }
            }

            public AlfaNameValueCollection Icons
            {
                get 
                {
                    return icons;
                }
            }

            public AlfaDataSetColInfo ColInfo
            {
                get
                {
                    return colInfo;
                }
                set
                {
                    colInfo = value;
                }
            }

            public void AddIcon(string anIconName, string aCaption)
            {
                // The key joins caption and icon with ';', so the same icon may appear under
                // several captions. A caption containing ';' breaks GetCaptionAndPicture.
                icons[aCaption + ";" + anIconName] = anIconName;
            }

            /// <summary>
            /// Splits a key built by AddIcon back into its two parts, caption first. For example
            /// "Done;Ok" gives ["Done", "Ok"], and "a;b;c" gives ["a", "b"] with the rest dropped.
            /// </summary>
            public static System.Collections.Generic.List<string> GetCaptionAndPicture(string aStr)
            {
                System.Collections.Generic.List<string> strArray = new System.Collections.Generic.List<string>();
                // Expects "caption;icon" and throws IndexOutOfRange when there is no ';'.
                string[] walk = aStr.Split(';');
                strArray.Add(walk[0]);
                strArray.Add(walk[1]);
                return strArray;
            }

            /// <summary>
            /// The order must match PutIntoBuffer: the three column indices, the icons, then the
            /// column info as an index.
            /// </summary>
            public void GetFromBuffer(AlfaBuffer aBuffer)
            {
                iRefCol = aBuffer.GetInt();
                iStCol = aBuffer.GetInt();
                iTargetCol = aBuffer.GetInt();
                // A new collection replaces the old one instead of being filled in place. A
                // reference taken earlier through Icons keeps the old entries and no longer
                // belongs to this object.
                icons = new AlfaNameValueCollection();
                icons.GetFromBuffer(aBuffer);
                colInfo = AlfaSerializedDataSet.GetColInfoFromIndexInBuffer(aBuffer);
            }

            public void PutIntoBuffer(AlfaBuffer aBuffer)
            {
                aBuffer.Put(iRefCol);
                aBuffer.Put(iStCol);
                aBuffer.Put(iTargetCol);
                icons.PutIntoBuffer(aBuffer);
                // The column info goes last and as an index. GetFromBuffer must read it with
                // GetColInfoFromIndexInBuffer after the icons, or every later read from the buffer
                // shifts.
                AlfaSerializedDataSet.PutColInfoAsIndexToBuffer(colInfo, aBuffer);
            }
        }

        //-------------------------------------------------------------------------
        //     Class SetObjectIconData
        //-------------------------------------------------------------------------
        public class SetObjectIconData
        {
            /// <summary>
            /// Same layout as SetStereotypeCaptionData without the reference and stereotype
            /// columns: one target column, an icon map keyed "caption;icon", and column info. Its
            /// buffer record is shorter, so it cannot be read with the stereotype reader.
            /// </summary>
            private AlfaDataSetColInfo colInfo;
            private int iTargetCol = -1;
            private AlfaNameValueCollection icons = new AlfaNameValueCollection();

            public SetObjectIconData()
            {
            }

            public int TargetCol
            {
                get 
                {
                    return iTargetCol;
                }
                set 
                {
                    iTargetCol = value;
                }
            }

            public AlfaNameValueCollection Icons
            {
                get 
                {
                    return icons;
                }
            }

            public AlfaDataSetColInfo ColInfo
            {
                get 
                {
                    return colInfo;
                }
                set 
                {
                    colInfo = value;
                }
            }

            public void AddIcon(string anIconName, string aCaption)
            {
                // A second AddIcon with the same caption and icon overwrites the entry instead of
                // adding one. The same icon under a new caption adds a separate entry.
                icons[aCaption + ";" + anIconName] = anIconName;
            }

            /// <summary>
            /// Same parsing as the stereotype version: a key without ';' makes walk[1] throw, and
            /// any text after a second ';' is dropped.
            /// </summary>
            public static System.Collections.Generic.List<string> GetCaptionAndPicture(string aStr)
            {
                System.Collections.Generic.List<string> strArray = new System.Collections.Generic.List<string>();
                string[] walk = aStr.Split(';');
                strArray.Add(walk[0]);
                strArray.Add(walk[1]);
                return strArray;
            }

            /// <summary>
            /// The order must match PutIntoBuffer: the target column, the icons, then the column
            /// info.
            /// </summary>
            public void GetFromBuffer(AlfaBuffer aBuffer)
            {
                iTargetCol = aBuffer.GetInt();
                // Replacing the collection drops any icons added before this read.
                icons = new AlfaNameValueCollection();
                icons.GetFromBuffer(aBuffer);
                colInfo = AlfaSerializedDataSet.GetColInfoFromIndexInBuffer(aBuffer);
            }

            public void PutIntoBuffer(AlfaBuffer aBuffer)
            {
                aBuffer.Put(iTargetCol);
                icons.PutIntoBuffer(aBuffer);
                AlfaSerializedDataSet.PutColInfoAsIndexToBuffer(colInfo, aBuffer);
            }
        }

        //-------------------------------------------------------------------------
        //     DynamicCellColorData
        //-------------------------------------------------------------------------
        public class DynamicCellColorData
        {
            /// <summary>
            /// Holds column indices for a dynamic colour rule, each -1 until set. AlfaDsFilter does
            /// not copy this object in its copy constructor and does not write it in WriteXml or
            /// PutIntoBuffer, so the indices exist only on the instance where they were set.
            /// </summary>
            private int foreColorCol = -1;
            private int backColorCol = -1;
            private int legendCol = -1;

            public DynamicCellColorData()
            {
            }

            public int ForeColorCol
            {
                get 
                {
                    return foreColorCol;
                }
                set 
                {
                    foreColorCol = value;
                }
            }

            public int BackColorCol
            {
                get 
                {
                    return backColorCol;
                }
                set 
                {
                    backColorCol = value;
                }
            }

            public int LegendCol
            {
                get 
                {
                    return legendCol;
                }
                set 
                {
                    legendCol = value;
                }
            }

        }

        //-------------------------------------------------------------------------
        //     DynamicCellPictureData
        //-------------------------------------------------------------------------
        public class DynamicCellPictureData
        {
            /// <summary>
            /// Column indices for a dynamic picture rule, all starting at -1. The property names
            /// differ from the fields: PictureCol reads iconCol, and RenderStyle reads renderStyle.
            /// Like DynamicCellColorData, this object is not copied or saved by AlfaDsFilter.
            /// </summary>
            private int iconCol = -1;
            private int renderStyle = -1;
            private int legendCol = -1;
            private int alignemtCol = -1;
            private int altTextCol = -1;

            public DynamicCellPictureData()
            {
            }

            public int PictureCol
            {
                get 
                {
                    return iconCol;
                }
                set 
                {
                    iconCol = value;
                }
            }

            public int LegendCol
            {
                get 
                {
                    return legendCol;
                }
                set 
                {
                    legendCol = value;
                }
            }

            public int RenderStyle
            {
                get 
                {
                    return renderStyle;
                }
                set 
                {
                    renderStyle = value;
                }
            }

            public int AlignemtCol
            {
                get 
                {
                    return alignemtCol;
                }
                set 
                {
                    alignemtCol = value;
                }
            }

            public int AltTextCol
            {
                get 
                {
                    return altTextCol;
                }
                set 
                {
                    altTextCol = value;
                }
            }

        }

        //-------------------------------------------------------------------------
        //  class TorlafenDsFilter
        //-------------------------------------------------------------------------
        private string name = "";
        /// <summary>
        /// EqualTo is the default operation. A filter that never gets an operation compares for
        /// equality, and Evaluate throws on its first cell while arg is still empty.
        /// </summary>
        private AlfaDsFilterOperation operation = AlfaDsFilterOperation.EqualTo;
        private string legendText = "";
        private string arg = "";
        /// <summary>
        /// White on red are the starting colours. WriteXml writes them unless they are Color.Empty,
        /// and CreateColorFilter overwrites both from the instruction.
        /// </summary>
        private Color fgColor = Color.White;
        private Color bgColor = Color.Red;
        private string data = "";
        /// <summary>
        /// This is the same placeholder that GetInstructionText puts in for an empty column name.
        /// Neither column name is written by WriteXml or PutIntoBuffer, so after a read both hold
        /// these placeholders unless set again. Only the copy constructor carries them over.
        /// </summary>
        private string colName = "aColName";
        private string colName2 = "aColName2";
        /// <summary>
        /// Evaluate uses this culture for every real and date parse and for the int parse in
        /// Between. It is not part of the XML, so a filter read by ReadXml keeps en-GB. The buffer
        /// and the copy constructor carry it.
        /// </summary>
        private CultureInfo cultureInfo = new CultureInfo("en-GB");
        private AlfaDataSetColSubType subType;
        private HorizontalAlignment alignment;
        private DsInfoBase.FontStyleInfo fontStyle = new DsInfoBase.FontStyleInfo();
        private SetStereotypeCaptionData stereotypeCaptionData = new SetStereotypeCaptionData();
        private SetObjectIconData objectIconData = new SetObjectIconData();
        private DynamicCellColorData dynamicCellColor = new DynamicCellColorData();
        private DynamicCellPictureData dynamicCellPicture = new DynamicCellPictureData();
        /// <summary>
        /// Cached split of arg, where null means not built yet. The Arg setter fills it for
        /// Contains, DoesNotContain and Between. Evaluate fills it on first use for DoesNotContain,
        /// Between, In and NotIn, and ReadXml clears it. Once built it is reused until Arg, ReadXml
        /// or GetFromBuffer replaces it.
        /// </summary>
        private AlfaStrArray tmpArg;
        private bool bApplied;
        private AlfaViewType linkType = AlfaViewType.None;
        private string iconAltText = "";
        /// <summary>
        /// Element name that WriteXml writes. ReadXml does not check the name of the element it is
        /// on, so the caller decides which elements to pass to it.
        /// </summary>
        public static string XMLTAG = "Filter";

        //-------------------------------------------------------------------------
        //     Constructors
        //-------------------------------------------------------------------------
        internal AlfaDsFilter()
        {
        }

        /// <summary>
        /// Only the name is set. Every other field keeps its default, so the rule is EqualTo with
        /// an empty argument, white on red, until the caller changes it.
        /// </summary>
        public AlfaDsFilter(string aName)
        {
            this.SetName(aName);
        }

        /// <summary>
        /// A copy constructor. The stereotype, object-icon and dynamic-cell data are not copied, so
        /// the copy starts with fresh defaults for them. The font style is copied field-wise
        /// through Set, so the two filters do not share it.
        /// </summary>
        public AlfaDsFilter(AlfaDsFilter aFilter)
        {
            name = aFilter.name;
            operation = aFilter.operation;
            colName = aFilter.colName;
            colName2 = aFilter.colName2;
            // Assigned to the field rather than through Arg, so the setter does not split it
            // again. The cache comes over from tmpArg further down, in whatever form the source
            // had it.
            arg = aFilter.arg;
            legendText = aFilter.legendText;
            fgColor = aFilter.fgColor;
            bgColor = aFilter.bgColor;
            data = aFilter.data;
            // The culture is rebuilt from its LCID, so a custom culture without its own LCID may
            // not rebuild.
            cultureInfo = new CultureInfo(aFilter.cultureInfo.LCID);
            bApplied = aFilter.bApplied;
            subType = aFilter.subType;
            alignment = aFilter.alignment;
            linkType = aFilter.linkType;
            iconAltText = aFilter.iconAltText;
            fontStyle.Set(aFilter.fontStyle);

            // A new array is built from the source cache, so a later change to one filter's tmpArg
            // does not affect the other. A null cache stays null, and Evaluate builds it when
            // needed.
            if (aFilter.tmpArg != null)
                tmpArg = new AlfaStrArray(aFilter.tmpArg);
            else
                tmpArg = null;
        }

        /// <summary>
        /// The operation is set after the name and no argument is given, so tmpArg stays null until
        /// Arg is assigned.
        /// </summary>
        public AlfaDsFilter(string aName, AlfaDsFilterOperation anOper)
            : this(aName)
        {
            operation = anOper;
        }

        public AlfaDsFilter(string aName, AlfaDsFilterOperation anOper, Color aForeColor, Color aBackColor)
            : this(aName)
        {
            operation = anOper;
            fgColor = aForeColor;
            bgColor = aBackColor;
        }

        //-------------------------------------------------------------------------
        //     Properties
        //-------------------------------------------------------------------------
        public string Name
        {
            // Only the setter and the name constructors upper-case the name. ReadXml and
            // GetFromBuffer store it as read, so Name can hold mixed case. GetInstructionText
            // compares names ignoring case, so either form builds the same kind of instruction.
            get 
            {
                return name; 
            }
            set
            {
                SetName(value);
            }
        }

        /// <summary>
        /// Changing the operation does not touch arg or tmpArg. For example, Arg "1,5" set under
        /// Between caches ["1","5"]. After a switch to In, Evaluate tests membership in that same
        /// cached list. After a switch to Contains, it still tests the whole "1,5" as one
        /// substring.
        /// </summary>
        public AlfaDsFilterOperation Operation
        {
            get 
            {
                return operation;
            }
            set 
            {
                operation = value;
            }
        }

        public Color FgColor
        {
            get 
            {
                return fgColor;
            }
            set 
            {
                fgColor = value;
            }
        }

        public Color BgColor
        {
            get 
            {
                return bgColor;
            }
            set 
            {
                bgColor = value;
            }
        }

        /// <summary>
        /// For picture rules this holds the picture reference. CreatePictureFilter adds the "Icon:"
        /// prefix when no known prefix is present, and GetInstructionText writes the reference
        /// unquoted. ReadXml does not trim it.
        /// </summary>
        public string Data
        {
            get 
            {
                return data;
            }
            set 
            {
                data = value;
            }
        }

        public string Arg
        {
            get 
            {
                return arg;
            }
            // The split cache depends on the operation at the moment Arg is set. Set Operation
            // first, or the cache may be missing, and a cache from an earlier operation may stay.
            // Evaluate rebuilds only a missing cache.
            set 
            {
                arg = value;
                if ((operation == AlfaDsFilterOperation.Contains) ||
                    (operation == AlfaDsFilterOperation.DoesNotContain) ||
                    (operation == AlfaDsFilterOperation.Between))
                {
                    if (arg == null)
                    {
                        tmpArg = null;                        
                    }
                    else
                    {
                        // Splitting on ',' matches the Between and In formats. A null value clears
                        // the cache, but an empty string still builds an array.
                        tmpArg = new AlfaStrArray(value, ',');
                    }
                }
            }
        }

        /// <summary>
        /// Stored as plain text. ReadXml trims it, GetInstructionText encodes it with
        /// EncodeLegendItemText, and the Get…LegendText helpers decode it from instruction
        /// arguments.
        /// </summary>
        public string LegendText
        {
            get 
            {
                return legendText;
            }
            set 
            {
                legendText = value;
            }
        }

        public string ColumnName
        {
            get 
            {
                return colName;
            }
            set 
            {
                colName = value;
            }
        }

        /// <summary>
        /// Only stored and copied in this class; no method here builds output from it.
        /// </summary>
        public string ColumnName2
        {
            get 
            {
                return colName2;
            }
            set 
            {
                colName2 = value;
            }
        }

        /// <summary>
        /// Written to the buffer and copied, but not written to XML, so a filter read from XML
        /// starts as not applied.
        /// </summary>
        public bool IsApplied
        {
            get 
            {
                return bApplied;
            }
            set 
            {
                bApplied = value;
            }
        }

        /// <summary>
        /// Written to XML and to the buffer. GetInstructionText writes it as the fifth argument of
        /// a picture rule, between the picture reference and the legend.
        /// </summary>
        public AlfaDataSetColSubType SubType
        {
            get 
            {
                return subType;
            }
            set 
            {
                subType = value;
            }
        }

        /// <summary>
        /// The last argument of a picture instruction, at index 7, which
        /// GetAlignmentForDatasetPictureAssignmentFilter parses back. It is also written to XML and
        /// to the buffer.
        /// </summary>
        public HorizontalAlignment Alignment
        {
            get 
            {
                return alignment;
            }
            set 
            {
                alignment = value;
            }
        }

        /// <summary>
        /// Kept only in the buffer and in copies. WriteXml leaves it out, so it is None again after
        /// an XML round trip.
        /// </summary>
        public AlfaViewType LinkType
        {
            get 
            {
                return linkType;
            }
            set 
            {
                linkType = value;
            }
        }

        /// <summary>
        /// Encoded like the legend and written at index 6 of a picture instruction, where
        /// GetAltTextForDatasetPictureAssignmentFilter decodes it. It is stored in the buffer but
        /// not in XML.
        /// </summary>
        public string IconAltText
        {
            get 
            {
                return iconAltText;
            }
            set 
            {
                iconAltText = value;
            }
        }

        /// <summary>
        /// Read-only reference: callers change the style through the returned object. ReadXml,
        /// GetFromBuffer and the copy constructor update that same object rather than replacing it.
        /// </summary>
        public DsInfoBase.FontStyleInfo FontStyle
        {
            get 
            {
                return fontStyle;
            }
        }

        /// <summary>
        /// This data and the object-icon data go into the binary buffer but not into XML. The copy
        /// constructor gives the copy fresh empty instances of both.
        /// </summary>
        public SetStereotypeCaptionData StereotypeCaptionData
        {
            get
            {
                return stereotypeCaptionData;
            }
        }

        public SetObjectIconData ObjectIconData
        {
            get
            {
                return objectIconData;
            }
        }

        /// <summary>
        /// No method in this class saves this object or DynamicCellPicture, so their column indices
        /// are lost when the filter is written and read back by either path.
        /// </summary>
        public DynamicCellColorData DynamicCellColor
        {
            get
            {
                return dynamicCellColor;
            }
        }

        public DynamicCellPictureData DynamicCellPicture
        {
            get
            {
                return dynamicCellPicture;
            }
        }

        //-------------------------------------------------------------------------
        //     Methods
        //-------------------------------------------------------------------------
        private void SetName(string aName)
        {
            // Names are kept in upper case so the rule-kind checks in GetInstructionText match. A
            // null name throws here.
            name = aName.ToUpperInvariant();
        }

        /// <summary>
        /// Reads attributes in any order. Unknown attributes are ignored, and an enum or colour
        /// that cannot be parsed is logged and leaves the previous value. Name is taken as written,
        /// not upper-cased as SetName does. Arg and LegendText are trimmed, Data is not.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
			// Clearing the cache makes Evaluate re-split the new arg. Arg is assigned to the field
			// directly, not through the property.
			tmpArg = null;
			// Attributes are visited by index, so their order in the element does not matter. Each
			// case overwrites only its own field.
			for(int index = 0; index < reader.AttributeCount; ++index)
			{
				reader.MoveToAttribute(index);
                switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Operation":
					  try
					  {
						// Enum.Parse with ignoreCase accepts "equalto" as EqualTo. It also accepts
						// a numeric string such as "3", which gives that number even when no
						// member has it, and Evaluate's default branch then returns false.
						operation = (AlfaDsFilterOperation) System.Enum.Parse(typeof (AlfaDsFilterOperation), reader.Value, true);
						break;
					  }
					  catch (System.Exception ex)
					  {
						LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
						break;
					  }
					case "FgColor":
                      try
                      {
                           // ColorTranslator.FromHtml accepts "#RRGGBB", "#RGB" and colour names
                           // such as "Red". An empty value gives Color.Empty, which WriteXml then
                           // leaves out.
                           fgColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                           break;
                      }
                      catch (System.Exception ex)
                      {
                        LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                        break;
                      }
					case "BgColor":
                      try
                      {
                        bgColor = System.Drawing.ColorTranslator.FromHtml(reader.Value);
                        break;
                      }
                      catch (System.Exception ex)
                      {
                        LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                        break;
                      }
					case "Data":
						data = reader.Value;
						break;
					case "Arg":
						arg = reader.Value.Trim();
						break;
					case "LegendText":
						legendText = reader.Value.Trim();
						break;
					case "SubType":
					  try
					  {
                          subType = (AlfaDataSetColSubType) System.Enum.Parse(typeof(AlfaDataSetColSubType), reader.Value, true);
						break;
					  }
					  catch (System.Exception ex)
					  {
						LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
						break;
					  }
					case "Alignment":
					  try
					  {
						alignment = (HorizontalAlignment) System.Enum.Parse(typeof (HorizontalAlignment), reader.Value, true);
						break;
					  }
					  catch (System.Exception ex)
					  {
						LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
						break;
					  }
					case "FontStyle":
						// The value is trimmed before parsing. The existing fontStyle object is
						// updated in place, so a reference taken from FontStyle sees the new
						// style.
						string fontStyleStr = reader.Value.Trim();
						fontStyle.GetFromString(fontStyleStr);
						break;
				}
			}

			// For a non-empty element, reading skips all content up to the first end tag. Child
			// elements are not expected, and an inner end tag would stop the read early.
			reader.MoveToElement();
			if(reader.IsEmptyElement)
			{
                return;
            }

			while(reader.Read())
			{
				// The reader is left on the end tag, so the caller's next Read moves past this
				// element.
				if(reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}
        }

        /// <summary>
        /// The attribute order and the choice of omitted attributes must match ReadXml. Omitted
        /// attributes keep their constructor defaults on reading, so an omitted Arg stays "".
        /// Culture, the applied flag, link type, alt text and the nested data are not written.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaDsFilter.XMLTAG);
            // The name is written as stored. That is upper case unless the name came in through
            // ReadXml or GetFromBuffer.
            xmlWriter.WriteAttributeString("Name", name);
            // Enum values are written as names through ToString, and ReadXml parses them back
            // ignoring case. A value with no member name is written as its number, which
            // Enum.Parse also accepts, so it survives the round trip.
            xmlWriter.WriteAttributeString("Operation", operation.ToString());
            xmlWriter.WriteAttributeString("SubType", subType.ToString());
            xmlWriter.WriteAttributeString("Alignment", alignment.ToString());

            if (!string.IsNullOrEmpty(arg))
                xmlWriter.WriteAttributeString("Arg", arg);
           
            if (!string.IsNullOrEmpty(legendText))
                xmlWriter.WriteAttributeString("LegendText", legendText);

            // Only Color.Empty is skipped. The defaults of white and red are always written.
            if (bgColor != Color.Empty)
                xmlWriter.WriteAttributeString("BgColor", System.Drawing.ColorTranslator.ToHtml(bgColor));

            // ToHtml writes known colours by name, such as "White", and other colours as
            // "#RRGGBB". It drops the alpha channel, so a semi-transparent colour reads back
            // opaque.
            if (fgColor != Color.Empty)
                xmlWriter.WriteAttributeString("FgColor", System.Drawing.ColorTranslator.ToHtml(fgColor));

            if (!string.IsNullOrEmpty(data))
                xmlWriter.WriteAttributeString("Data", data);

            if (!fontStyle.IsEmpty)
                xmlWriter.WriteAttributeString("FontStyle", fontStyle.ToString());

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The field order here is the binary format and must match GetFromBuffer one for one.
        /// Adding a field means appending it to both methods in the same position.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(name);
            aBuffer.Put((int)operation);
            aBuffer.Put(arg);
            aBuffer.Put(legendText);
            // Colours are stored as 32-bit ARGB, which keeps alpha. GetFromBuffer rebuilds them
            // with Color.FromArgb, which gives an unnamed colour. So Color.Empty comes back as
            // transparent black with value 0 instead of Color.Empty, and WriteXml then writes it.
            aBuffer.Put(fgColor.ToArgb());
            aBuffer.Put(bgColor.ToArgb());
            aBuffer.Put(data);
            aBuffer.Put(bApplied);
            aBuffer.Put((int)subType);
            aBuffer.Put((int)alignment);
            // The font style and the two nested data records write their own fields here, in this
            // order. The dynamic cell colour and picture data are not written.
            fontStyle.PutIntoBuffer(aBuffer);
            stereotypeCaptionData.PutIntoBuffer(aBuffer);
            objectIconData.PutIntoBuffer(aBuffer);
            // The culture is stored by name and rebuilt with new CultureInfo on reading, so a name
            // the reader's platform does not know throws there.
            aBuffer.Put(cultureInfo.Name);
            // A presence flag comes before the optional cached split, so a null cache round-trips
            // as null.
            if (tmpArg != null)
            {
                aBuffer.Put(true);
                tmpArg.PutIntoBuffer(aBuffer);
            }
            else
            {
                aBuffer.Put(false);
            }
            // These two fields follow the optional tmpArg block, so the reader must consume that
            // block, as its flag says, before reading them.
            aBuffer.Put((int)linkType);
            aBuffer.Put(iconAltText);
        }

        /// <summary>
        /// Mirrors PutIntoBuffer. Enum values are cast from ints without checking, so an unknown
        /// number yields an undefined enum value, and Evaluate then returns false for it.
        /// </summary>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            name = aBuffer.GetString();
            operation = (AlfaDsFilterOperation)aBuffer.GetInt();
            arg = aBuffer.GetString();
            legendText = aBuffer.GetString();
            // The same local holds each colour in turn. Each int is one ARGB value written by
            // ToArgb.
            int a = aBuffer.GetInt();
            fgColor = Color.FromArgb(a);
            a = aBuffer.GetInt();
            bgColor = Color.FromArgb(a);
            data = aBuffer.GetString();
            bApplied = aBuffer.GetBoolean();
            subType = (AlfaDataSetColSubType)aBuffer.GetInt();
            alignment = (HorizontalAlignment)aBuffer.GetInt();
            // The font style and nested data are filled in the order PutIntoBuffer wrote them. The
            // stereotype and object-icon readers also replace their icon collections.
            fontStyle.GetFromBuffer(aBuffer);
            stereotypeCaptionData.GetFromBuffer(aBuffer);
            objectIconData.GetFromBuffer(aBuffer);
            cultureInfo = new CultureInfo(aBuffer.GetString());
            // The flag decides whether a cached split follows. Evaluate uses a restored cache as
            // it stands, even one split on '|' for DoesNotContain.
            if (aBuffer.GetBoolean())
            {
                tmpArg = new AlfaStrArray();
                tmpArg.GetFromBuffer(aBuffer);
            }
            else
            {
                tmpArg = null;
            }
            linkType = (AlfaViewType)aBuffer.GetInt();
            iconAltText = aBuffer.GetString();
        }

        /// <summary>
        /// Tests one cell value against this rule. It returns true when the rule applies. It may
        /// cache the split argument in tmpArg and, for IsNull and IsNotNull, overwrite arg.
        /// </summary>
        public bool Evaluate(AlfaValue aVal)
        {
            // Shared by the bool branches of EqualTo and NotEqualTo.
            bool bVal;
            // Each case checks in the same order: the argument, then any cache it needs, then an
            // empty cell, then the cell's runtime type. The result for an empty cell depends on
            // the operation: false for most, true for DoesNotContain, NotEqualTo, IsNull and
            // NotIn.
            switch (operation)
            {
                // None and any unknown enum value never match.
                case AlfaDsFilterOperation.None:
                    return false;
                // Contains is case-sensitive and culture-sensitive, and uses the whole arg as one
                // substring even when Arg cached a ',' split.
                case AlfaDsFilterOperation.Contains:
                    // Every operation except None, IsNull and IsNotNull throws on an empty arg
                    // before the cell is looked at. So a wrong rule fails on the first row even
                    // when the data is empty.
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    // For example arg "Net" is found at index 3 in "DotNet", which matches. It is
                    // not found in "dotnet", because the search is case-sensitive.
                    return (aVal.ToString().IndexOf(arg) != -1);
                // Only DoesNotContain builds tmpArg with '|' here when it is missing, and that
                // list is not used below. If tmpArg stays cached and the operation later becomes
                // In, NotIn or Between, those cases reuse the '|' split instead of a ',' split.
                case AlfaDsFilterOperation.DoesNotContain:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    // The test itself uses the whole arg as one substring, not the split parts.
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, '|');
                    // An empty cell counts as not containing the argument.
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return true;
                    return (aVal.ToString().IndexOf(arg) == -1);
                // EqualTo picks its comparison by the runtime type of the cell value, and the
                // order of the type tests matters. Types not listed fall through to exact string
                // equality with the untrimmed arg from the instruction path.
                case AlfaDsFilterOperation.EqualTo:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    // For bool cells the arg may be "true"/"false" in any case, or "1"/"0". Any
                    // other integer gives false. Text that is not a number throws inside the try
                    // and is logged, which also gives false.
                    if (aVal is AlfaBoolValue)
                    {
                        try
                        {
                            // Examples: "TRUE" against a true cell matches. "1" against a true
                            // cell reaches Int32.Parse and matches. "yes" throws a
                            // FormatException, which the catch logs, giving false.
                            bVal = ((AlfaBoolValue)aVal).Datum;
                            if (arg.Equals("true", StringComparison.InvariantCultureIgnoreCase) && bVal)
                                return true;
                            else if (arg.Equals("false", StringComparison.InvariantCultureIgnoreCase) && !bVal)
                                return true;
                            else
                            {
                                // Reached only when arg is neither "true" nor "false" matching the
                                // cell, so "false" against a true cell also lands here and
                                // Int32.Parse throws. The catch turns that into false.
                                int iVal = Int32.Parse(arg);
                                if ((iVal == 1) && bVal)
                                    return true;
                                else if ((iVal == 0) && !bVal)
                                    return true;
                                else
                                    return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            // Int32.Parse takes arg as it is. "10" matches a cell of 10, while
                            // "10.0" or "1,000" throw and give false.
                            int argVal = Int32.Parse(arg);
                            return (((AlfaIntValue)aVal).Datum == argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal;
                        // Real arguments accept only an optional sign and a decimal point under
                        // cultureInfo, which defaults to en-GB. So "1,000.5" and "1e3" fail to
                        // parse and the test is false. The comparison is exact double equality.
                        if (Double.TryParse(arg, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true)
                            return (((AlfaRealValue)aVal).Datum == argVal);
                        else
                            return false;

                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            // Dates parse with cultureInfo, so en-GB reads "01/02/2024" as 1
                            // February. Equality includes the time part, so a cell with a time of
                            // day never equals a date-only argument.
                            DateTime argVal = DateTime.Parse(arg, cultureInfo);
                            return (((AlfaDateTimeValue)aVal).Datum == argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return arg.Equals(aVal.ToString());
                // NotEqualTo treats an empty cell as unequal, so it returns true. Parse failures
                // below still return false, which is not the negation of EqualTo.
                case AlfaDsFilterOperation.NotEqualTo:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return true;
                    if (aVal is AlfaBoolValue)
                    {
                        try
                        {
                            // Example: "false" against a false cell fails both name tests, reaches
                            // Int32.Parse("false"), throws and returns false through the catch.
                            // "0" against a false cell also returns false, because neither integer
                            // test holds.
                            bVal = ((AlfaBoolValue)aVal).Datum;
                            if (arg.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !bVal)
                                return true;
                            else if (arg.Equals("false", StringComparison.InvariantCultureIgnoreCase) && bVal)
                                return true;
                            else
                            {
                                int iVal = Int32.Parse(arg);
                                if ((iVal == 1) && !bVal)
                                    return true;
                                else if ((iVal == 0) && bVal)
                                    return true;
                                else
                                    return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int argVal = Int32.Parse(arg);
                            // This int test is the plain negation of EqualTo's only when arg
                            // parses. For "abc" both operations give false.
                            return (((AlfaIntValue)aVal).Datum != argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal;
                        // Unlike EqualTo, an arg that cannot be parsed as a real number falls back
                        // to comparing strings, so it usually reports the value as unequal.
                        if (Double.TryParse(arg, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true)
                            return (((AlfaRealValue)aVal).Datum != argVal);
                        else
                            return !(arg.Equals(aVal.ToString()));
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime argVal = DateTime.Parse(arg, cultureInfo);
                            // Date inequality includes the time part, so a date-only argument is
                            // unequal to any cell that has a time of day.
                            return (((AlfaDateTimeValue)aVal).Datum != argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return !(arg.Equals(aVal.ToString()));
                case AlfaDsFilterOperation.StartsWith:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    // string.StartsWith(string) uses the current culture and is case-sensitive, so
                    // "App" matches "Application" but "app" does not. EndsWith below works the
                    // same way at the other end of the text.
                    return (aVal.ToString().StartsWith(arg));
                case AlfaDsFilterOperation.EndsWith:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return (aVal.ToString().EndsWith(arg));
                // Evaluating IsNull or IsNotNull clears arg as a side effect. tmpArg is left as it
                // was, and the cleared arg is then what WriteXml and PutIntoBuffer store.
                case AlfaDsFilterOperation.IsNull:
                    arg = "";
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return true;
                    return false;
                case AlfaDsFilterOperation.IsNotNull:
                    arg = "";
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    return true;
                case AlfaDsFilterOperation.Between:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    // The split is built here only when the cache is missing. A cache built
                    // earlier with '|' by DoesNotContain, or restored from a buffer, is used as it
                    // stands, and its count decides the check below.
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, ',');
                    // Any count other than two throws here on every call, not just the first,
                    // because tmpArg stays cached. "1,2,3" and "5" both fail.
                    if (tmpArg.Count != 2)
                        throw new AlfaCoreException(Tr.Translate("Invalid number of arguments for 'Between' statement."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    // String cells compare by culture-sensitive CompareTo against the untrimmed
                    // parts, so "a, b" compares against " b" with its leading space.
                    if (aVal is AlfaStrValue)
                    {
                        // For example "b" lies between "a" and "c". "b" also matches the range
                        // "a,b", because both ends are inclusive.
                        return aVal.ToString().CompareTo(tmpArg[0]) >= 0 &&
                               aVal.ToString().CompareTo(tmpArg[1]) <= 0;
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            // Int parsing here passes cultureInfo, unlike the single-argument
                            // comparisons, which use the current culture. Any failure to parse
                            // returns false rather than throwing.
                            int argVal1 = Int32.Parse(tmpArg[0], cultureInfo);
                            int argVal2 = Int32.Parse(tmpArg[1], cultureInfo);
                            int val = ((AlfaIntValue)aVal).Datum;
                            return ((val >= argVal1) && (val <= argVal2));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal1;
                        double argVal2;
                        // Both ends must parse, or the result is false. Under en-GB "-1.5,2"
                        // parses to -1.5 and 2, while "1,5,2" never gets here because it splits
                        // into three parts and throws above.
                        if ((Double.TryParse(tmpArg[0], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal1) == true) &&
                            (Double.TryParse(tmpArg[1], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal2) == true))
                        {
                            double val = ((AlfaRealValue)aVal).Datum;
                            return ((val >= argVal1) && (val <= argVal2));
                        }
                        else
                            return false;

                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            // Both ends parse as full date-times. A date-only upper bound means
                            // midnight at the start of that day, so a cell later on the same day
                            // falls outside the range.
                            DateTime argVal1 = DateTime.Parse(tmpArg[0], cultureInfo);
                            DateTime argVal2 = DateTime.Parse(tmpArg[1], cultureInfo);
                            DateTime val = ((AlfaDateTimeValue)aVal).Datum;
                            return ((val >= argVal1) && (val <= argVal2));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return false;
                // The ordering comparisons share one pattern. Strings use culture-sensitive
                // CompareTo, and int, real and date values are parsed from arg. Bool and other
                // types always give false, as does any argument that cannot be parsed.
                case AlfaDsFilterOperation.GreaterThan:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    if (aVal is AlfaStrValue)
                    {
                        // Strings compare as text, not as numbers. A string cell "10" sorts before
                        // "9" by CompareTo, so it does not match GreaterThan "9".
                        return aVal.ToString().CompareTo(arg) > 0;
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            // Int32.Parse here uses the current culture, not cultureInfo.
                            int argVal = Int32.Parse(arg);
                            return (((AlfaIntValue)aVal).Datum > argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal;
                        // Only a sign and a decimal point are allowed. Under en-GB "-2.5" parses,
                        // while "2,5" and "1e3" do not, and the result is then false.
                        if (Double.TryParse(arg, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true)
                            return (((AlfaRealValue)aVal).Datum > argVal);
                        else
                            return false;
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        // Operands come from arg split on ',' into tmpArg when the operation is
                        // already Between as Arg is set, or on the first evaluation. With exactly
                        // two parts the test is inclusive at both ends. For example "10,20"
                        // matches 10, 15 and 20 but not 21.
                        try
                        {
                            // The comparison is strict and includes the time part, so a cell equal
                            // to the argument's date and time does not match.
                            DateTime argVal = DateTime.Parse(arg, cultureInfo);
                            return (((AlfaDateTimeValue)aVal).Datum > argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return false;
                // Same branches as GreaterThan with >= in place of >, so a cell equal to the
                // parsed argument matches.
                case AlfaDsFilterOperation.GreaterThanOrEqualTo:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    if (aVal is AlfaStrValue)
                    {
                        return aVal.ToString().CompareTo(arg) >=0;
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int argVal = Int32.Parse(arg);
                            return (((AlfaIntValue)aVal).Datum >= argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal;
                        if (Double.TryParse(arg, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true)
                            return (((AlfaRealValue)aVal).Datum >= argVal);
                        else
                            return false;
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime argVal = DateTime.Parse(arg, cultureInfo);
                            return (((AlfaDateTimeValue)aVal).Datum >= argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return false;
                // Mirrors GreaterThan with <. A string cell "10" sorts before "9", so it matches
                // LessThan "9".
                case AlfaDsFilterOperation.LessThan:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    if (aVal is AlfaStrValue)
                    {
                        return aVal.ToString().CompareTo(arg) < 0;
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int argVal = Int32.Parse(arg);
                            return (((AlfaIntValue)aVal).Datum < argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal;
                        if (Double.TryParse(arg, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true)
                            return (((AlfaRealValue)aVal).Datum < argVal);
                        else
                            return false;
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime argVal = DateTime.Parse(arg, cultureInfo);
                            return (((AlfaDateTimeValue)aVal).Datum < argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return false;
                case AlfaDsFilterOperation.LessThanOrEqualTo:
                    
                    // Mirrors GreaterThanOrEqualTo with <=, with the same parsing rules and the
                    // same false result for bool cells and for arguments that cannot be parsed.
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    if (aVal is AlfaStrValue)
                    {
                        return aVal.ToString().CompareTo(arg) <= 0;
                    }
                    else if (aVal is AlfaIntValue)
                    {
                        try
                        {
                            int argVal = Int32.Parse(arg);
                            return (((AlfaIntValue)aVal).Datum <= argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else if (aVal is AlfaRealValue)
                    {
                        double argVal;
                        if (Double.TryParse(arg, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true)
                            return (((AlfaRealValue)aVal).Datum <= argVal);
                        else
                            return false;
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            DateTime argVal = DateTime.Parse(arg, cultureInfo);
                            return (((AlfaDateTimeValue)aVal).Datum <= argVal);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return false;

                // In and NotIn split arg on ',' once and reuse the cached tmpArg. If Arg was set
                // while the operation was Contains or DoesNotContain, tmpArg was also split on ','
                // there. If GetFromBuffer restored a non-null tmpArg, that list is used as it
                // stands.
                case AlfaDsFilterOperation.In:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, ',');
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return false;
                    // For real cells each listed part that parses under cultureInfo counts, and
                    // parts that fail to parse are skipped. For example "1.5,x,2" matches 1.5 and
                    // 2 under en-GB.
                    if (aVal is AlfaRealValue)
                    {
                        // The parts are tried in order and the first equal value returns true.
                        // Parts that do not parse are skipped, so a list holding only "x" never
                        // matches.
                        double val = ((AlfaRealValue)aVal).Datum;

                        for (int i = 0; i < tmpArg.Count; i++)
                        {
                            double argVal;
                            if ((Double.TryParse(tmpArg[i], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true) &&
                                (val == argVal))
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            // The parsed dates are never compared. Each part only has to parse, or
                            // the whole test returns false. The match itself is a string lookup of
                            // the cell's date formatted with cultureInfo, so a listed part must be
                            // written exactly in that culture's default date-time format.
                            AlfaDTArray argVals = new AlfaDTArray();
                            for (int i = 0; i < tmpArg.Count; i++)
                            {
                                argVals.Add(DateTime.Parse(tmpArg[i], cultureInfo));
                            }
                            // Any other cell type matches on exact, case-sensitive text of its
                            // ToString against the untrimmed parts.
                            return tmpArg.Contains(((AlfaDateTimeValue)aVal).Datum.ToString(cultureInfo));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return tmpArg.Contains(aVal.ToString()); 

                // An empty or null cell counts as not in the set, so it returns true. A date part
                // that fails to parse makes this return false, the same result as a match.
                case AlfaDsFilterOperation.NotIn:
                    if (String.IsNullOrEmpty(arg))
                        throw new AlfaCoreException(Tr.Translate("Undefined argument."));
                    if (tmpArg == null)
                        tmpArg = new AlfaStrArray(arg, ',');
                    if (AlfaValue.IsNullOrEmpty(aVal))
                        return true;
                    if (aVal is AlfaRealValue)
                    {
                        double val = ((AlfaRealValue)aVal).Datum;
                        // Returns false at the first equal part. Parts that fail to parse are
                        // skipped, so a list of only unparsable parts gives true for every real
                        // cell.
                        for (int i = 0; i < tmpArg.Count; i++)
                        {
                            double argVal;
                            if ((Double.TryParse(tmpArg[i], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out argVal) == true) &&
                                (val == argVal))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    else if (aVal is AlfaDateTimeValue)
                    {
                        try
                        {
                            AlfaDTArray argVals = new AlfaDTArray();
                            for (int i = 0; i < tmpArg.Count; i++)
                            {
                                argVals.Add(DateTime.Parse(tmpArg[i], cultureInfo));
                            }
                            // True when the cell's date, formatted with cultureInfo, is not
                            // written exactly as one of the parts.
                            return !(tmpArg.Contains(((AlfaDateTimeValue)aVal).Datum.ToString(cultureInfo)));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                            return false;
                        }
                    }
                    else
                        return !(tmpArg.Contains(aVal.ToString())); 
                // Undefined enum values reach this branch, for example one restored from a buffer
                // or parsed from a number.
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for every operation except IsNull and IsNotNull, None included. Evaluate needs no
        /// argument for None, and CheckArgument accepts any argument for it.
        /// </summary>
        public bool MustHaveArgument
        {
            get
            {
                if ((operation == AlfaDsFilterOperation.IsNotNull) ||
                    (operation == AlfaDsFilterOperation.IsNull))
                    return false;
                return true;
            }
        }
        
        /// <summary>
        /// Builds the instruction line for the four assignment kinds and returns "" for any other
        /// name. An empty column name is replaced by the literal placeholder and written back to
        /// the field. For example ColorAssignment on column Status with EqualTo "Open", black on
        /// red and legend "Open": COLORASSIGNMENT(Status, EqualTo, "Open", Black, Red, "Open");
        /// </summary>
        public string GetInstructionText()
        {
            if (string.IsNullOrEmpty(colName))
                colName = "aColName";

            // The legend is encoded so that quotes and semicolons cannot end the argument or the
            // instruction early. The Get…LegendText helpers decode it again.
            string LegendItemText = ", \"" + EncodeLegendItemText(legendText) + "\"";

            // The name is compared ignoring case, so a mixed-case name from ReadXml or
            // GetFromBuffer still matches. The output below writes the name as stored.
            if (Name.Equals("COLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase) ||
                Name.Equals("ROWCOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // Colour and row colour rules share one layout: column, operation, quoted
                // argument, fore colour, back colour, legend. That puts the legend at index 5,
                // where the matching legend helpers read it.
                return name + "(" + colName + ", " + Operation.ToString() + ", \"" + NormalizeString(arg) + "\", " +
                       System.Drawing.ColorTranslator.ToHtml(fgColor) + ", " + System.Drawing.ColorTranslator.ToHtml(bgColor) + LegendItemText + ");";
            }
            else if (Name.Equals("PICTUREASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // The alt text is encoded like the legend, so quotes and semicolons in it cannot
                // break the argument list.
                string AltText = ", \"" + EncodeLegendItemText(iconAltText) + "\"";
                // The argument order fixes the indices that the picture helpers read back: legend
                // at 5, alt text at 6 and alignment at 7. Data is written unquoted.
                return name + "(" + colName + ", " + Operation.ToString() + ", \"" + NormalizeString(arg) + "\", " +
                       data + ", " + subType.ToString() + LegendItemText + AltText + ", " + Alignment.ToString() + ");";
            }
            else if (Name.Equals("FONTSTYLEASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // Font style rules are laid out as column, operation, quoted argument, quoted
                // style, and legend at index 4.
                return name + "(" + colName + ", " + Operation.ToString() + ", \"" + NormalizeString(arg) + "\", \"" + fontStyle.ToString() +
                       "\"" + LegendItemText + ");";
            }
            else if (Name.Equals("FONTSTYLECOLORASSIGNMENT", StringComparison.InvariantCultureIgnoreCase))
            {
                // Both colours come after the style, which moves the legend to index 6.
                return name + "(" + colName + ", " + Operation.ToString() + ", \"" + NormalizeString(arg) + "\", \"" + fontStyle.ToString() +
                       "\", " + System.Drawing.ColorTranslator.ToHtml(fgColor) + ", " + System.Drawing.ColorTranslator.ToHtml(bgColor) + 
                       LegendItemText + ");";
            }
            // Any other name, for example one taken from FilterNames, gives an empty instruction.
            return "";
        }

        /// <summary>
        /// Arguments are written inside double quotes, so embedded quotes become single quotes and
        /// line breaks are removed to keep the instruction on one line. A null arg throws here.
        /// </summary>
        private string NormalizeString(string aStr)
        {
            aStr = aStr.Trim();
            aStr = aStr.Replace("\r", "");
            aStr = aStr.Replace("\n", "");
            // Example: an argument spanning two lines, say "hi" and then now, with spaces around
            // it, becomes say 'hi'now. The line break is removed, not replaced by a space.
            aStr = aStr.Replace("\"", "'");
            return aStr;
        }

        /// <summary>
        /// Returns a translated caption: IsNull is captioned "Is Not Defined" and IsNotNull "Is
        /// Defined". Values without a case, undefined numbers included, fall back to the enum's own
        /// text.
        /// </summary>
        public static string GetOperationCaption(AlfaDsFilterOperation anOper)
        {
            switch (anOper)
            {
                case AlfaDsFilterOperation.None:
                    return Tr.Translate("Operation is not defined");
                case AlfaDsFilterOperation.Contains:
                    return Tr.Translate("Contains");
                case AlfaDsFilterOperation.DoesNotContain:
                    return Tr.Translate("Does Not Contain");
                case AlfaDsFilterOperation.StartsWith:
                    return Tr.Translate("Starts With");
                case AlfaDsFilterOperation.EndsWith:
                    return Tr.Translate("Ends With");
                case AlfaDsFilterOperation.EqualTo:
                    return Tr.Translate("Equal To");
                case AlfaDsFilterOperation.NotEqualTo:
                    return Tr.Translate("Not Equal To");
                case AlfaDsFilterOperation.GreaterThan:
                    return Tr.Translate("Greater Than");
                case AlfaDsFilterOperation.GreaterThanOrEqualTo:
                    return Tr.Translate("Greater Than or Equal To");
                case AlfaDsFilterOperation.LessThan:
                    return Tr.Translate("Less Than");
                case AlfaDsFilterOperation.LessThanOrEqualTo:
                    return Tr.Translate("Less Than or Equal To");
                case AlfaDsFilterOperation.Between:
                    return Tr.Translate("Between");
                case AlfaDsFilterOperation.IsNull:
                    return Tr.Translate("Is Not Defined");
                case AlfaDsFilterOperation.IsNotNull:
                    return Tr.Translate("Is Defined");
                case AlfaDsFilterOperation.In:
                    return Tr.Translate("Is In Set");
                case AlfaDsFilterOperation.NotIn:
                    return Tr.Translate("Is Not In Set");
                default:
                    return anOper.ToString();
            }
        }

        /// <summary>
        /// Validates an argument before it is stored. Operations not listed, such as IsNull and
        /// None, accept anything.
        /// </summary>
        public static void CheckArgument(AlfaDsFilterOperation anOper, string anArg)
        {
            // Throws AlfaCoreException with a message for the operation. Single-argument
            // operations reject only null or empty text and do not parse the argument, so "abc"
            // passes for GreaterThan even though Evaluate cannot compare it with a number.
            switch (anOper)
            {
                case AlfaDsFilterOperation.Contains:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'Contains' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.DoesNotContain:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'DoesNotContains' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.StartsWith:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'StartsWith' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.EndsWith:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'EndsWith' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.EqualTo:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'EqualTo' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.NotEqualTo:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'NotEqual' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.GreaterThan:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'GreaterThan' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.GreaterThanOrEqualTo:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'GreaterThanOrEqualTo' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.LessThan:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'LessThan' requires 1 argument."));
                    break;
                case AlfaDsFilterOperation.LessThanOrEqualTo:
                    if (String.IsNullOrEmpty(anArg))
                        throw new AlfaCoreException(Tr.Translate("Operation 'LesThanOrEqualTo' requires 1 argument'."));
                    break;
                case AlfaDsFilterOperation.Between:
                    // The split parts are checked after trimming, but Evaluate parses the
                    // untrimmed parts.
                    AlfaStrArray walk = new AlfaStrArray(anArg, ',');
                    // Example: "1,5" passes, while "1" and "1,5,9" fail this count. A part made
                    // only of spaces fails the test below once it is trimmed.
                    if (walk.Count != 2)
                        throw new AlfaCoreException(Tr.Translate("Operation 'Between' requires 2 arguments delimited by ','."));
                    if (String.IsNullOrEmpty(walk[0].Trim())
                        || String.IsNullOrEmpty(walk[1].Trim()))
                        throw new AlfaCoreException(Tr.Translate("Operation 'Between' requires 2 arguments."));                    
                        
                    break;
                case AlfaDsFilterOperation.In:
                    // The messages mention '|', but the split uses ','.
                    AlfaStrArray inWalk = new AlfaStrArray(anArg, ',');
                    // Only an argument that splits into no parts is rejected. The parts are not
                    // checked for emptiness and are not parsed.
                    if (inWalk.Count == 0)
                        throw new AlfaCoreException(Tr.Translate("Operation 'In' requires 1 or more arguments (delimited by '|')."));
                    break;
                case AlfaDsFilterOperation.NotIn:
                    AlfaStrArray notInWalk = new AlfaStrArray(anArg, ',');
                    if (notInWalk.Count == 0)
                        throw new AlfaCoreException(Tr.Translate("Operation 'NotIn' requires 1 or more arguments (delimited by '|')."));
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns translated help text for each operation. Undefined values fall back to the enum
        /// text, as in GetOperationCaption.
        /// </summary>
        public static string GetOperationHelp(AlfaDsFilterOperation anOper)
        {
            switch (anOper)
            {
                case AlfaDsFilterOperation.Contains:
                    return Tr.Translate("Data set cell value has the argument as part of the string. Applicable for data type 'String' only.");
                case AlfaDsFilterOperation.DoesNotContain:
                    return Tr.Translate("Data set cell value has the argument as part of the string. Applicable for data type 'String' only.");
                case AlfaDsFilterOperation.StartsWith:
                    return Tr.Translate("Data set cell value starts with the argument. Applicable for data type 'String' only.");
                case AlfaDsFilterOperation.EndsWith:
                    return Tr.Translate("Data set cell value ends with the argument. Applicable for data type 'String' only.");
                case AlfaDsFilterOperation.EqualTo:
                    return Tr.Translate("Data set cell value is equal to the argument. Applicable for all data types.");
                case AlfaDsFilterOperation.NotEqualTo:
                    return Tr.Translate("Data set cell value is not equal to 'arg'. Applicable for all data types.");
                case AlfaDsFilterOperation.GreaterThan:
                    return Tr.Translate("Data set cell value is greater than the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");
                case AlfaDsFilterOperation.GreaterThanOrEqualTo:
                    return Tr.Translate("Data set cell value is greater than or equal to the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");
                case AlfaDsFilterOperation.LessThan:
                    return Tr.Translate("Data set cell value is less than the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");
                case AlfaDsFilterOperation.LessThanOrEqualTo:
                    return Tr.Translate("Data set cell value is less than or equal to the argument. Applicable for data types 'Real', 'Integer', or 'Date'.");
                case AlfaDsFilterOperation.Between:
                    return Tr.Translate("The argument must contain two comma-separated values. Data set cell value is greater than or equal to the first comma-separated value and less than or equal to the second comma-separated value. Applicable for data types 'Real', 'Integer', or 'Date'.");
                case AlfaDsFilterOperation.IsNull:
                    return Tr.Translate("Data set cell value starts with the argument. Applicable for data type 'String' only.");
                case AlfaDsFilterOperation.IsNotNull:
                    return Tr.Translate("Data set cell value is defined. Applicable for all data types.");
                case AlfaDsFilterOperation.In:
                    return Tr.Translate("Data set cell value is equal to one of the values specified as a comma-separated list in the argument. Applicable for all data types.");
                case AlfaDsFilterOperation.NotIn:
                    return Tr.Translate("Data set cell value is not equal to one of the values specified as comma-separated list in the argument. Applicable for all column types.");
                default:
                    return anOper.ToString();
            }
        }

        /// <summary>
        /// Returns a placeholder argument for each operation. Between's placeholder shows the two
        /// comma-separated values that Evaluate splits on, and In and NotIn show a comma list.
        /// </summary>
        public static string GetOperationDefaultArgument(AlfaDsFilterOperation anOper)
        {
            switch (anOper)
            {
                case AlfaDsFilterOperation.Contains:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.DoesNotContain:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.StartsWith:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.EndsWith:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.EqualTo:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.NotEqualTo:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.GreaterThan:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.GreaterThanOrEqualTo:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.LessThan:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.LessThanOrEqualTo:
                    return Tr.Translate("argument");
                case AlfaDsFilterOperation.Between:
                    return Tr.Translate("argument 1, argument 2");
                case AlfaDsFilterOperation.IsNull:
                    return Tr.Translate("empty");
                case AlfaDsFilterOperation.IsNotNull:
                    return Tr.Translate("empty");
                case AlfaDsFilterOperation.In:
                    return Tr.Translate("argument 1, argument 2, argument 3...");
                case AlfaDsFilterOperation.NotIn:
                    return Tr.Translate("argument 1, argument 2, argument 3...");
                default:
                    return anOper.ToString();
            }
        }

        /// <summary>
        /// Expects exactly four arguments: operation, argument, fore colour and back colour.
        /// Returns null for None so that the caller can skip the rule. Any other problem throws
        /// with the whole expression.
        /// </summary>
        public static AlfaDsFilter CreateColorFilter(AlfaDataSetInstruction anInstr)
        {
            // The count is checked before anything is parsed, and the error quotes the whole
            // expression so the failing instruction can be found.
            if (anInstr.Args.Count != 4)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
            // Built under the upper-case name COLORASSIGNMENT, so GetInstructionText writes it as
            // a colour rule. The legend is not read here and stays empty.
            AlfaDsFilter filter = new AlfaDsFilter("COLORASSIGNMENT");
            try
            {
                // Parsing ignores case, and a numeric string is also accepted, which can give an
                // operation value with no member name.
                filter.Operation = (AlfaDsFilterOperation)Enum.Parse(
                    typeof(AlfaDsFilterOperation), anInstr.Args[0], true);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid filter operation {0} in {1}."), anInstr.Args[0], anInstr.Expression));
            }
            // None is checked before the argument and colours are read, so a None rule with a bad
            // colour still returns null instead of throwing.
            if (filter.Operation == AlfaDsFilterOperation.None)
                return null;

            // Set after the operation so the Arg setter caches the split for the right operation.
            filter.Arg = anInstr.Args[1];
            try
            {
                // Colour text such as "#FF0000" or "Red" is accepted. An empty string gives
                // Color.Empty instead of an error.
                filter.FgColor = ColorTranslator.FromHtml(anInstr.Args[2]);
            }
            catch(System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid color {0} in {1}."), anInstr.Args[2], anInstr.Expression));
            }
    
            try
            {
                filter.BgColor = ColorTranslator.FromHtml(anInstr.Args[3]);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid color {0} in {1}."), anInstr.Args[3], anInstr.Expression));
            }
            return filter;
        }

        /// <summary>
        /// Expects three arguments: operation, argument and picture. The picture gets the "Icon:"
        /// prefix unless it already has "Icon:", "IconLarge:" or "IconFree:" in any case. For
        /// example "Warn" becomes "Icon:Warn".
        /// </summary>
        public static AlfaDsFilter CreatePictureFilter(AlfaDataSetInstruction anInstr)
        {
            if (anInstr.Args.Count != 3)
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid number of arguments in instruction {0}."), anInstr.Expression));
            AlfaDsFilter filter = new AlfaDsFilter("PICTUREASSIGNMENT");
            try
            {
                filter.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), anInstr.Args[0], true);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                throw new AlfaCoreException(string.Format(Tr.Translate("Invalid filter operation {0} in {1}."), anInstr.Args[0], anInstr.Expression));
            }
            if (filter.Operation == AlfaDsFilterOperation.None)
                return null;
            // No CheckArgument call is made here. An empty argument is accepted and makes Evaluate
            // throw on its first cell.
            filter.Arg = anInstr.Args[1];
            filter.Data = anInstr.Args[2];
            // An empty picture reference stays empty instead of becoming "Icon:". The prefix test
            // ignores case, so "icon:Warn" stays as written.
            if (!String.IsNullOrEmpty(filter.Data)  &&
                (!filter.Data.StartsWith("Icon:", StringComparison.InvariantCultureIgnoreCase)) &&
                (!filter.Data.StartsWith("IconLarge:", StringComparison.InvariantCultureIgnoreCase)) &&
                (!filter.Data.StartsWith("IconFree:", StringComparison.InvariantCultureIgnoreCase)))
            {
                filter.Data = "Icon:" + filter.Data;
            }
            return filter;
        }

      public static string EncodeLegendItemText(string aText)
      {
         // The markers are replaced in this order, and DecodeLegendItemText reverses them. Text
         // that already contains a marker decodes into a character it did not have.
         return aText.Replace("\"", "_dblqt_").Replace(";", "_smcln_");
      }

      /// <summary>
      /// Reverses the encoding: "a_dblqt_b_smcln_" becomes a, double quote, b, semicolon. A null
      /// text throws on Replace.
      /// </summary>
      public static string DecodeLegendItemText(string aText)
      {
         return aText.Replace("_dblqt_", "\"").Replace("_smcln_", ";");
      }

      /// <summary>
      /// Index 5 is where GetInstructionText puts the legend of a colour rule, after column,
      /// operation, argument and the two colours. With fewer than six arguments the legend is
      /// empty.
      /// </summary>
      public static string GetLegendTextForDatasetColorAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 5)
            aTextVal = (DecodeLegendItemText(anInstr.Args[5]));

         return aTextVal;
      }

      /// <summary>
      /// Row colour rules use the same layout as colour rules, so the legend is again at index 5.
      /// </summary>
      public static string GetLegendTextForDatasetRowColorAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 5)
            aTextVal = (DecodeLegendItemText(anInstr.Args[5]));

         return aTextVal;
      }

      /// <summary>
      /// Picture rules also carry the legend at index 5, after column, operation, argument, picture
      /// and subtype.
      /// </summary>
      public static string GetLegendTextForDatasetPictureAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 5)
            aTextVal = (DecodeLegendItemText(anInstr.Args[5]));

         return aTextVal;
      }

      /// <summary>
      /// The alt text follows the legend at index 6 and is decoded the same way, because
      /// GetInstructionText encodes both with EncodeLegendItemText.
      /// </summary>
      public static string GetAltTextForDatasetPictureAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 6)
            aTextVal = (DecodeLegendItemText(anInstr.Args[6]));

         return aTextVal;
      }

      /// <summary>
      /// Alignment is the eighth argument, at index 7, and is parsed ignoring case.
      /// </summary>
      public static HorizontalAlignment GetAlignmentForDatasetPictureAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
          HorizontalAlignment aVal = HorizontalAlignment.Left;

         // A missing or unparsable alignment leaves Left, because TryParse does not throw.
         if (anInstr.Args.Count > 7)
            Enum.TryParse(anInstr.Args[7], true, out aVal);

         return aVal;
      }

      /// <summary>
      /// Font style rules have no colours, so the legend moves up to index 4.
      /// </summary>
      public static string GetLegendTextForDatasetFontStyleAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 4)
            aTextVal = (DecodeLegendItemText(anInstr.Args[4]));

         return aTextVal;
      }

      /// <summary>
      /// GetInstructionText returns "" for link names, so this index is the only place in this
      /// class that states the link layout: legend at index 4.
      /// </summary>
      public static string GetLegendTextForDatasetLinkAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 4)
            aTextVal = (DecodeLegendItemText(anInstr.Args[4]));

         return aTextVal;
      }

      /// <summary>
      /// A font style with both colours puts the legend at index 6.
      /// </summary>
      public static string GetLegendTextForDatasetFontStyleColorAssignmentFilter(AlfaDataSetInstruction anInstr)
      {
         string aTextVal = "";

         if (anInstr.Args.Count > 6)
            aTextVal = (DecodeLegendItemText(anInstr.Args[6]));

         return aTextVal;
      }

      /// <summary>
      /// Reads "Step:" and "Page:" from up to two '|'-separated parts in either order, and the
      /// first match of each wins. For example "Page:2|Step:Info" gives ("Info", 2). A missing or
      /// non-numeric page gives -1.
      /// </summary>
      public static Tuple<string, int> GetStepPageArgsForEditLink(string aStr)
      {
          string stepName = "";
          int pageNum = -1;
          string pageStr = "";
          // Only the first two '|' parts are examined. For example "Step:A|Page:3|Page:5" gives
          // ("A", 3), and the third part is ignored.
          string[] strArray = aStr.Split('|');
         
         if (strArray.Length > 0)
         {
             string aVal = strArray[0];
             stepName = GetStepArg(aVal);
             pageStr = GetPageArg(aVal);
         }

         if (strArray.Length > 1)
         {
             string aVal = strArray[1];
             // Each prefix must start its trimmed part, so the second part only fills in a value
             // the first part did not give.
             if (string.IsNullOrEmpty(stepName))
                 stepName = GetStepArg(aVal);
             if (string.IsNullOrEmpty(pageStr))
                 pageStr = GetPageArg(aVal);
         }

         // int.TryParse sets pageNum to 0 when the text is not a number, so "Page:x" gives 0; only
         // a missing Page part keeps -1. Spaces after the prefix are accepted, so "Page: 2" gives
         // 2.
         if (!string.IsNullOrEmpty(pageStr))
             int.TryParse(pageStr, out pageNum);

         return new Tuple<string, int>(stepName, pageNum);
      }

      /// <summary>
      /// True when the trimmed text starts with "Step:" or "Page:" followed by at least one
      /// character. The bare prefix "Step:" or a lower-case "step:x" gives false.
      /// </summary>
      public static bool IsStepPageArg(string aStr)
      {
         return (!string.IsNullOrEmpty(GetStepArg(aStr))) || (!string.IsNullOrEmpty(GetPageArg(aStr)));
      }

      private static string GetStepArg(string aStr)
      {
         return GetStepPageArg(aStr, "Step:");
      }

      private static string GetPageArg(string aStr)
      {
         return GetStepPageArg(aStr, "Page:");
      }

      private static string GetStepPageArg(string aStr, string which)
      {
         string argVal = "";

         // A null text throws here.
         aStr = aStr.Trim();
         // The prefix must begin the trimmed text and is case-sensitive. The value is returned
         // untrimmed after the prefix.
         if(aStr.IndexOf(which) == 0)
            argVal = aStr.Substring(which.Length);

         return argVal;
      }
    }
}
