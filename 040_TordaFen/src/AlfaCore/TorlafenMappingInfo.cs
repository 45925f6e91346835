#region Using Directives

using QuanoLix;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

#endregion

namespace AlfaCore
{
    /// <summary>
    /// Rule that ties a template placeholder or slide shape to a data source. Mappings form a tree
    /// through Parent and Nodes, and children inherit the parent's slide name.
    /// </summary>
    public class AlfaMappingInfo : IAlfaXmlSerializable, IComparable
    {
        #region Constants

        #endregion

        #region Types
        //Sync enums with TorlafenMapping
        public enum MappingSourceType : byte
        {
            Property,
            GraphicView,
            GraphicViewLegend,
            CustomReport,
            CustomReportLegend,
            Query,
            NativeQuery,
            SlideDefault,
            Caption,
            Description,
            FormattedProperty,
            Parameter = 24,
            Expression = 26,
            /// New members: mapping sources of their own kind that the mapping designer offers (multiple
            /// source query, SQL / native SQL; Confluence table; Excel with / without references).
            SourceQueryMultiple_sql = 27, SourceQueryMultiple_nsql = 28, ConfluenceTable = 29, ExcelWithoutReferences = 30, ExcelWithReferences = 31,
            /// New members: the SQL variants of Report and Column (a switch of the designer handles each next to
            /// Report / Column, so each needs a value of its own).
            Report_sql = 32, Column_sql = 33,
        }
        //Sync enums with TorlafenMapping
        public enum MappingStringFormatting : byte
        {
            DataSet,
            DelimitedString,
            FormattedString,
        }
        #endregion

        #region XML

        public const string XMLTAG = "Mapping";
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        #endregion

        #region Members(Public)
        private string name = string.Empty;
        private string parentGuid = string.Empty;
        private string applyToClass = string.Empty;
        //The mapping source governs the way the value of the tag (content control) is evaluated
        private MappingSourceType sourceType;
        //When the source type is Scalar or FormattedScalar, the value of this field indicates the way the derived scalar is calculated
        private MappingStringFormatting strFormattingType = MappingStringFormatting.DelimitedString;
        //The meaning of this field depends on the value of the source field. When the source is Scalar, the value of this field is used as a constant/fixed value
        private string sourceValue = string.Empty;
        //This field is used only when the derived scalar type (stringFormattingType) is Delimiter String
        private string strDelimiter = string.Empty;
        //This field is used only when the derived scalar type (stringFormattingType) is Formatted String
        private string strFormat = string.Empty;
        //Name of the defined query
        private string query = string.Empty;
        private AlfaMappingInfoArray nodes;
        private AlfaMappingInfo parent;
        private bool bNewLineForRowValues;
        private bool bFitToPlaceholder;

        /// <summary>
        /// Nome do slide que aparecerá dentro do PPT no slide selector como referência para o template
        /// </summary>
        private string slideName = "";

        /// <summary>
        /// O nome da shape que será o referencial que o componente atual deverá seguir
        /// Ex: Se a shape for Auditorias terá como objetivo por o caminho de um gráfico na shape de nome Auditorias
        /// </summary>
        private string slideShape = "";

        /// <summary>
        /// The font height of the mapping.
        /// </summary>
        private float fontHeight = 12f;

        /// <summary>
        /// Text margin for TextBox mappings, meaning, inserting Mapped Text in an existing TextBox Shape in the Canvas.
        /// Text margins are exclusive to mappings that insert PPTX strings on a text box and have no meaning for Images and Chart mappings.
        /// </summary>
        private float textMargin = 4f;
        #endregion

        #region Constructors
        public AlfaMappingInfo(string aName)
        {
            name = aName;
        }
        public AlfaMappingInfo(AlfaMappingInfo anInfo)
        {
            Set(anInfo);
        }
        #endregion
        #region Interfaces Implementations

        /// <summary>
        /// Gets or sets the font height of the mapping.
        /// </summary>
        public float FontHeight
        {
            get { return this.fontHeight; }
            set { this.fontHeight = value; }
        }

        /// <summary>
        /// Gets or sets the text margin.
        /// </summary>
        public float TextMargin
        {
            get { return this.textMargin; }
            set { this.textMargin = value; }
        }

        /// <summary>
        /// Gets or sets the source type design.
        /// </summary>
        public string SourceTypeDesign
        {
            get { return this.sourceType.ToString(); }
            set
            {
                MappingSourceType srcType;
                if (Enum.TryParse<MappingSourceType>(value, out srcType))
                    this.sourceType = srcType;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the mapping should always fit on its size
        /// It will bypass the proportional resizing and instead completely fit the object inside.
        /// </summary>
        public bool FitToPlaceholder
        {
            get { return this.bFitToPlaceholder; }
            set { this.bFitToPlaceholder = value; }
        }

        /// <summary>
        /// Gets or sets the mapping parent.
        /// </summary>
        public AlfaMappingInfo Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        /// <summary>
        /// Gets the mapping children.
        /// </summary>
        public AlfaMappingInfoArray Nodes
        {
            get
            {
                // Created lazily with this mapping's parentGuid. Every child added through it is
                // stamped with that value.
                if (this.nodes == null) this.nodes = new AlfaMappingInfoArray(this.parentGuid);
                return this.nodes;
            }
        }

        /// <summary>
        /// Gets or sets the PPTX name of the slide to be referenced.
        /// </summary>
        public string SlideName
        {
            get
            {
                // Any mapping with a parent reports the root's stored slide name, not its own.
                // Only a root's value is used, even though each node keeps its own field for XML.
                return !(this.parent is null) ? this.parent.SlideName : this.slideName;
            }
            set
            {
                this.slideName = value;
            }
        }

        /// <summary>
        /// Name of The shape within a slide
        /// </summary>
        public string SlideShape
        {
            get { return this.slideShape; }
            set { this.slideShape = value; }
        }
        /// <summary>
        /// Gets or sets the mapping descriptive name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the class name on which the mapped descendant attribute is declared in the presentation template.
        /// </summary>
        public string ApplyToClass
        {
            get { return this.applyToClass; }
            set { this.applyToClass = value; }
        }

        /// <summary>
        /// The mapping source value contains different data depending on the type of source. Check the code to learn more.
        /// </summary>
        public string SourceValue
        {
            get { return this.sourceValue; }
            set { this.sourceValue = value; }
        }

        /// <summary>
        /// Gets or sets the source type.
        /// </summary>
        public MappingSourceType SourceType
        {
            get { return this.sourceType; }
            set { this.sourceType = value; }
        }

        /// <summary>
        /// Gets or sets the string formatting type.
        /// </summary>
        public MappingStringFormatting StringFormattingType
        {
            get { return this.strFormattingType; }
            set { this.strFormattingType = value; }
        }

        /// <summary>
        /// Gets or sets the string delimiter.
        /// </summary>
        public string StringDelimiter
        {
            get { return this.strDelimiter; }
            set { this.strDelimiter = value; }
        }

        /// <summary>
        /// Gets or sets the string format.
        /// </summary>
        public string StringFormat
        {
            get { return this.strFormat; }
            set { this.strFormat = value; }
        }

        /// <summary>
        /// Gets or sets the query string.
        /// This is a saved query's expression (name)
        /// </summary>
        public string Query
        {
            get { return this.query; }
            set { this.query = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the mapping should add separator after each value.
        /// </summary>
        public bool UseNewLineForEachRow
        {
            get { return this.bNewLineForRowValues; }
            set { this.bNewLineForRowValues = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a child mapping to this one.
        /// </summary>
        /// <param name="anInfo">The information of the child mapping</param>
        public void AddMapInfo(AlfaMappingInfo anInfo)
        {
            // The parent is set before the child is added, so SlideName resolves through the
            // parent as soon as the child is in the tree.
            anInfo.Parent = this;
            this.Nodes.Add(anInfo);
        }
        /// <summary>
        /// Sets the mapping values from an existing structure.
        /// </summary>
        /// <param name="anInfo">The TorlafenMappingInfo structure containing the mapping properties.</param>
        public void Set(AlfaMappingInfo anInfo)
        {
            this.name = anInfo.name;
            this.parentGuid = anInfo.parentGuid;
            this.applyToClass = anInfo.applyToClass;
            this.sourceType = anInfo.sourceType;
            this.strFormattingType = anInfo.strFormattingType;
            this.sourceValue = anInfo.sourceValue;
            this.strDelimiter = anInfo.strDelimiter;
            this.strFormat = anInfo.strFormat;
            this.query = anInfo.query;
            this.bNewLineForRowValues = anInfo.bNewLineForRowValues;
            this.slideName = anInfo.slideName;
            this.slideShape = anInfo.slideShape;
            this.bFitToPlaceholder = anInfo.bFitToPlaceholder;
            this.fontHeight = anInfo.fontHeight;
            this.textMargin = anInfo.textMargin;
            // Children are appended to the existing Nodes, so calling Set on a mapping that
            // already has children keeps the old ones too.
            foreach(AlfaMappingInfo info in anInfo.Nodes)
            {
                AlfaMappingInfo newInfo = new AlfaMappingInfo(info);
                this.AddMapInfo(newInfo);
            }
        }

        public void ReadXml(XmlReader xmlReader)
        {
            string strValue = null;

            // Read attributes
            strValue = xmlReader.GetAttribute("Name");
            if (strValue != null)
            {
                this.name = strValue;
            }

            strValue = xmlReader.GetAttribute("SourceType");
            if (strValue != null)
            {
                // An unknown enum name is logged at debug level and the previous source type is
                // kept instead of failing the whole read.
                try
                {
                    this.sourceType = (MappingSourceType)Enum.Parse(typeof(MappingSourceType), strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }

            strValue = xmlReader.GetAttribute("StringFormattingType");
            if (strValue != null)
            {
                try
                {
                    this.strFormattingType = (MappingStringFormatting)Enum.Parse(typeof(MappingStringFormatting), strValue);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                }
            }

            strValue = xmlReader.GetAttribute("StringDelimiter");
            if (strValue != null)
            {
                strDelimiter = strValue;
            }

            strValue = xmlReader.GetAttribute("StringFormat");
            if (strValue != null)
            {
                this.strFormat = strValue;
            }

            strValue = xmlReader.GetAttribute("SourceValue");
            if (strValue != null)
            {
                this.sourceValue = strValue;
            }

            strValue = xmlReader.GetAttribute("Query");
            if (strValue != null)
            {
                this.query = strValue;
            }

            strValue = xmlReader.GetAttribute("UseNewLineForEachRow");
            // Any value other than a case-insensitive "True" leaves the flag unchanged. An
            // existing true is never cleared by "False".
            if ((strValue != null) && strValue.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
            {
                this.bNewLineForRowValues = true;
            }

            strValue = xmlReader.GetAttribute("ApplyToClass");
            if (strValue != null)
            {
                this.applyToClass = strValue;
            }

            // This information is already on the main node on the pp on this object and will be subscribed
            strValue = xmlReader.GetAttribute("SlideName");
            if(strValue != null)
            {
                slideName = strValue;
            }

            // Retrieve which shape the source shape are linked to
            strValue = xmlReader.GetAttribute("SlideShape");
            if(strValue != null)
            {
                slideShape = strValue;
            }

            strValue = xmlReader.GetAttribute("FitToPlaceholder");
            if(strValue != null)
            {
                try
                {
                    // XmlConvert accepts "true", "false", "1" and "0". Anything else is ignored
                    // and the current value is kept.
                    this.bFitToPlaceholder = XmlConvert.ToBoolean(strValue);
                }
                catch { }
            }

            strValue = xmlReader.GetAttribute("FontHeight");
            float fontHeightNewVal;
            // Parsed with the invariant culture, matching XmlConvert on write. Zero or negative
            // heights are rejected.
            if (strValue != null && float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fontHeightNewVal))
            {
                if (fontHeightNewVal > 0)
                    this.fontHeight = fontHeightNewVal;
            }

            strValue = xmlReader.GetAttribute("TextMargin");
            float textMarginNewVal;
            if (strValue != null)
            {
                if (float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out textMarginNewVal))
                {
                    // A margin of zero is allowed, but a negative margin is ignored.
                    if (textMarginNewVal >= 0)
                        this.textMargin = textMarginNewVal;
                }
            }

            // Cycle thru nodes
            if (false == xmlReader.IsEmptyElement)
            {
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                // Tag comparison ignores case. Each nested Mapping reads itself up
                                // to its own end tag, and this loop returns at this node's end
                                // tag.
                                if (xmlReader.Name.ToUpperInvariant() == XMLTAG.ToUpperInvariant())
                                {
                                    AlfaMappingInfo newMappingInfo = new AlfaMappingInfo(string.Empty);
                                    newMappingInfo.ReadXml(xmlReader);
                                    this.AddMapInfo(newMappingInfo);
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            {
                                if (xmlReader.Name.ToUpperInvariant() == XMLTAG.ToUpperInvariant())
                                    return;
                            }
                            break;
                    }
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", this.name);
            xmlWriter.WriteAttributeString("SourceType", this.sourceType.ToString());
            xmlWriter.WriteAttributeString("StringFormattingType", this.strFormattingType.ToString());
            xmlWriter.WriteAttributeString("StringDelimiter", this.strDelimiter);
            xmlWriter.WriteAttributeString("StringFormat", this.strFormat);
            xmlWriter.WriteAttributeString("SourceValue", this.sourceValue);
            xmlWriter.WriteAttributeString("Query", this.query);
            xmlWriter.WriteAttributeString("UseNewLineForEachRow", this.bNewLineForRowValues.ToString());
            xmlWriter.WriteAttributeString("ApplyToClass", this.applyToClass);
            // Even if node doesn't contains a string, render this as nothing for the named references 
            // to point to the main node that contains the prop
            if(!string.IsNullOrEmpty(slideName))
            {
                xmlWriter.WriteAttributeString("SlideName", slideName);
            }
            if(!string.IsNullOrEmpty(slideShape))
            {
                xmlWriter.WriteAttributeString("SlideShape", slideShape);
            }
            xmlWriter.WriteAttributeString("FitToPlaceholder", XmlConvert.ToString(this.FitToPlaceholder));
            // XmlConvert writes culture-invariant numbers, for example 12 and 4 for the defaults.
            xmlWriter.WriteAttributeString("FontHeight", XmlConvert.ToString(this.fontHeight));
            xmlWriter.WriteAttributeString("TextMargin", XmlConvert.ToString(this.textMargin));
            //regular mapping fields - end

            if (this.Nodes.Count > 0)
            {
                foreach (AlfaMappingInfo info in this.Nodes)
                {
                    info.WriteXml(xmlWriter);
                }
            }
            xmlWriter.WriteEndElement();
        }
        #endregion

        #region Public properties
        public string ParentGuid
        {
            get { return this.parentGuid; }
            set { this.parentGuid = value; }
        }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Orders by name with culture-sensitive comparison. It throws on a null or non-mapping
        /// argument.
        /// </summary>
        public int CompareTo(object obj)
        {
            AlfaMappingInfo objAsMapInfo = (AlfaMappingInfo)obj;
            string mapInfoName = objAsMapInfo.Name;

            return this.name.CompareTo(mapInfoName);
        }

        /// <summary>
        /// Creates a new mapping and adds it to the child nodes collection.
        /// </summary>
        /// <returns>Newly created mapping info.</returns>
        public AlfaMappingInfo CreateNewMapping()
        {
            // Same lazy creation as Nodes, so the uniqueness check runs over the real child
            // collection.
            if (this.nodes == null) this.nodes = new AlfaMappingInfoArray(this.parentGuid);
            AlfaMappingInfo newMapping = new AlfaMappingInfo(this.nodes.GetUniqueMappingName("MapObject"));
            this.AddMapInfo(newMapping);

            return newMapping;
        }
        #endregion
    }

    public class AlfaMappingInfoArray : AlfaObjectArray
    {

        #region Constants

        #endregion

        #region Members

        private string parentGuid = string.Empty;
        #endregion

        #region Constructors
        public AlfaMappingInfoArray(string aParentGuid)
            : base()
        {
            this.parentGuid = aParentGuid;
        }
        #endregion

        #region Interface Implementations

        #region Collection Adapted

        /// <summary>
        /// Every added mapping is re-stamped with this array's parentGuid, overwriting any value it
        /// had before.
        /// </summary>
        public override int Add(object aMappingInfo)
        {
            AlfaMappingInfo mapInfo = (AlfaMappingInfo)aMappingInfo;
            mapInfo.ParentGuid = this.parentGuid;
            return base.Add(mapInfo);
        }

        // Override the AddRange method to down-cast to a TorlafenMappingInfoArray...
        public override void AddRange(ICollection aMappingInfoArray)
        {
            AlfaMappingInfoArray mappInfoArray = (AlfaMappingInfoArray)aMappingInfoArray;

            for (int i = 0; i < mappInfoArray.Count; i++)
            {
                this.Add(mappInfoArray[i]);
            }
        }

        public AlfaMappingInfo this[int index]
        {
            get
            {
                return (AlfaMappingInfo)base[index];
            }
            set
            {
                //*** Using the indexer requires an assignment 
                //   to enforce integrity...
                value.ParentGuid = this.parentGuid;
                base[index] = value;
            }
        }

        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a certain mapping from its name.
        /// </summary>
        /// <param name="aName">Mapping name.</param>
        /// <returns>The required mapping.</returns>
        public AlfaMappingInfo GetByName(string aName)
        {
            AlfaMappingInfo mappingInfo = null;
            for (int i = 0; i < this.Count; i++)
            {
                // Exact, case-sensitive name match. Returns the first hit or null.
                if (this[i].Name == aName) { mappingInfo = this[i]; break; }
            }

            return mappingInfo;
        }

        /// <summary>
        /// Gets a mapping from this group with a unique name.
        /// </summary>
        /// <param name="aNewName">The suggested name.</param>
        /// <returns>The unique name that can be used for a mapping.</returns>
        public string GetUniqueMappingName(string aNewName)
        {
            Dictionary<string, string> existingNames = new Dictionary<string, string>();
            string oldName;
            foreach (AlfaMappingInfo mapInfo in this)
            {
                // The duplicate check stops Add from throwing when two children already share a
                // name.
                if (existingNames.TryGetValue(mapInfo.Name, out oldName) == false) existingNames.Add(mapInfo.Name, mapInfo.Name);
            }

            int i = 1;
            string resultName;
            while (true)
            {
                resultName = string.Format("{0}_{1}", aNewName, i.ToString(CultureInfo.InvariantCulture));
                if (existingNames.TryGetValue(resultName, out oldName) == false) { oldName = resultName; break; }
                i++;
            }

            return oldName;
        }
        #endregion
    }
}
