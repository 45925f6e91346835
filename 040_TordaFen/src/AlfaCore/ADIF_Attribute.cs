/*
 * Holds one column-mapping entry: a source column name, an upper-cased database column name, a
 * bound property name, a data type with size and text-trimming flags, a SQL text kept in range,
 * and a list of ADIF_XmlAttribute name/value children. ReadXml fills the entry from an element's
 * attributes and then from its child nodes. WriteXml writes the entry back, and emits the full
 * attribute set only under the "Attribute" tag. FillFromDataSetColumn and SetFromProperty derive
 * the names, type and size from a DataColumn or an AlfaProperty instead. Column index, field index
 * and type, property reference, range object and last value are set only through properties and
 * methods and are not serialized.
 */
using System;
using System.Xml;
using System.Data;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Class descs ADIF Attribute
	/// </summary>
	public class ADIF_Attribute : QuanoLix.IAlfaXmlSerializable
	{
    /// <summary>
    /// Element name used by the one-argument WriteXml; WriteXml(writer, tag) also compares its tag
    /// with this to decide whether to write the full attribute set.
    /// </summary>
    public const string XMLTAG = "Attribute";
    
    /// <summary>
    /// These three flags start false, while bTrimEnd below starts true; ReadXml changes a flag only
    /// when its XML attribute is present.
    /// </summary>
    private bool bKey;
    private bool bTruncateToSize;
    private bool bTrimStart;

    #region Protected Members

    private string dbColumn = "";
    private string caption = "";
    private string column = "";
    protected bool   bGenerateDoc;
    protected string comments = "";
    /// <summary>
    /// Starts as String, so a new object reading an element without a DataType attribute stays
    /// String, and WriteXml then also writes Size.
    /// </summary>
    private ADIF_DataType dataType = ADIF_DataType.String;
    protected ADIF_AttrSubType subType = ADIF_AttrSubType.Attribute;
    protected ADIF_XmlType xmlType;
    protected string xmlTag = "";
    /// <summary>
    /// Default size; FillFromDataSetColumn overwrites it, and so does SetFromProperty for String
    /// and Email properties.
    /// </summary>
    private int size = 32;
    /// <summary>
    /// Created once and never replaced; ReadXml clears and refills this same instance, so a
    /// reference taken from XmlAttributes stays current.
    /// </summary>
    protected ADIF_XmlAttributeArray xmlAttributes = new ADIF_XmlAttributeArray();
    private string propertyName = "";
    /// <summary>
    /// Not set by SetFromProperty or ReadXml, only through the Property setter.
    /// </summary>
    AlfaProperty property;
    private string language = "";
    private string propTechName = "";
    private bool   bRescanBackRelations = true;
    private string toClass = "";
    private string backRelation = "";
    private bool bTrimEnd = true;

    /// <summary>
    /// Both indexes are -1 until assigned: ColumnIndex through its setter, DBFieldIndex through its
    /// setter or SetDBFieldInfo.
    /// </summary>
    private int    columnIndex = -1;
    private int    dbFieldIndex = -1;
    private Type   dbFieldType;
    /// <summary>
    /// Holds the SQL text read from CDATA, found either directly in the element or inside a SqlText
    /// child; WriteXml always writes it back inside SqlText.
    /// </summary>
    private string range = "";
    /// <summary>
    /// Kept apart from the range string; ClearRange nulls only this object.
    /// </summary>
    private ADIF_Range rangeObject;
    private bool bMandatory;
    private string lastValue = "";

    #endregion Protected Members

    private string indType = "";
    private string evalType = "";
   
    public string XmlElementTag
    {
      get
      {
        return XMLTAG;
      }
    }

    #region Construction
    public ADIF_Attribute() : base()
    {
    }

    /// <summary>
    /// Stores the database column name as given, without the upper-casing that ReadXml and
    /// FillFromDataSetColumn apply; Column stays empty.
    /// </summary>
    public ADIF_Attribute(string dbColumn, ADIF_DataType dataType) : this()
    {
      this.dbColumn = dbColumn;
      this.dataType = dataType;
    }

    /// <summary>
    /// Same as above, with an explicit size instead of the default 32.
    /// </summary>
    public ADIF_Attribute(string dbColumn, ADIF_DataType dataType, int size) : this()
    {
      this.dbColumn = dbColumn;
      this.dataType = dataType;
      this.size = size;
    }

    #endregion

    #region Attribute Properties

    public string DBColumn
    {
      get
      {
        return this.dbColumn;
      }
      set
      {
        this.dbColumn = value;
      }
    }

    public string Column
    {
      get
      {
        return this.column;
      }
      set
      {
        column = value;
      }
    }

    public string Caption
    {
      get
      {
        return this.caption;
      }
      set
      {
        caption = value;
      }
    }

    public string Comments
    {
      get
      {
        return this.comments;
      }
      set
      {
        comments = value;
      }
    }

    public bool GenerateDoc
    {
      get
      {
        return this.bGenerateDoc;
      }
      set
      {
        bGenerateDoc = value;
      }
    }

    public ADIF_AttrSubType SubType
    {
      get
      {
        return this.subType;
      }
      set
      {
        subType = value;
      }
    }

    public ADIF_DataType DataType
    {
      get
      {
        return this.dataType;
      }
      set
      {
        dataType = value;
      }
    }

    public ADIF_XmlType XmlType
    {
      get
      {
        return this.xmlType;
      }
      set
      {
        xmlType = value;
      }
    }

    public string XmlTag
    {
      get
      {
        return this.xmlTag;
      }
      set
      {
        xmlTag = value;
      }
    }

    /// <summary>
    /// No setter: the collection object is fixed and its content is changed through the returned
    /// instance.
    /// </summary>
    public ADIF_XmlAttributeArray XmlAttributes
    {
      get
      {
        return this.xmlAttributes;
      }
    }

    public int Size
    {
      get
      {
        return this.size;
      }
      set
      {
        size = value;
      }
    }

    public bool IsKey
    {
      get
      {
        return this.bKey;
      }
      set
      {
        bKey = value;
      }
    }

    public bool TruncateToSize
    {
      get
      {
        return this.bTruncateToSize;
      }
      set
      {
        bTruncateToSize = value;
      }
    }

    public bool TrimEnd
    {
      get
      {
        return this.bTrimEnd;
      }
      set
      {
        bTrimEnd = value;
      }
    }

    public bool TrimStart
    {
      get
      {
        return this.bTrimStart;
      }
      set
      {
        bTrimStart = value;
      }
    }

    public int ColumnIndex
    {
      get
      {
        return this.columnIndex;
      }
      set
      {
        this.columnIndex = value;
      }
    }
    
    public string PropertyName
    {
      get
      {
        return this.propertyName;
      }
      set
      {
        propertyName = value;
      }
    }

    public string Language
    {
      get
      {
        return this.language;
      }
      set
      {
        language = value;
      }
    }

    public AlfaProperty Property
    {
      get
      {
        return this.property;
      }
      set
      {
        property = value;
      }
    }

    public string PropTechName
    {
      get
      {
        return this.propTechName;
      }
      set
      {
        propTechName = value;
      }
    }

    public bool RescanBackRelations
    {
      get
      {
        return this.bRescanBackRelations;
      }
      set
      {
        bRescanBackRelations = value;
      }
    }

    public string ToClass
    {
      get
      {
        return this.toClass;
      }
      set
      {
        toClass = value;
      }
    }
    
    public string BackRelation
    {
      get
      {
        return this.backRelation;
      }
      set
      {
        backRelation = value;
      }
    }

    /// <summary>
    /// Internal; SetDBFieldInfo sets it together with DBFieldIndex.
    /// </summary>
    internal Type DBFieldType
    {
      get
      {
        return this.dbFieldType;
      }
      set
      {
        dbFieldType = value;
      }
    }

    internal int DBFieldIndex
    {
      get
      {
        return this.dbFieldIndex;
      }
      set
      {
        this.dbFieldIndex = value;
      }
    }

    public string Range
    {
      get
      {
        return this.range;
      }
      set
      {
        range = value;
      }
    }

    public ADIF_Range RangeObject
    {
      get
      {
        return this.rangeObject;
      }
      set
      {
        rangeObject = value;
      }
    }

    public bool Mandatory
    {
      get
      {
        return this.bMandatory;
      }
      set
      {
        bMandatory = value;
      }
    }

    public string LastValue
    {
      get
      {
        return this.lastValue;
      }
      set
      {
        lastValue = value;
      }
    }

    public string EvaluationType
    {
      get
      {
        return this.evalType;
      }
      set
      {
        evalType = value;
      }
    }
    
    public string IndicatorType
    {
      get
      {
        return this.indType;
      }
      set
      {
        indType = value;
      }
    }

    private TextFormat outputTextFormat;
    public TextFormat OutputTextFormat
    {
      get
      {
        return this.outputTextFormat;
      }
      set
      {
        this.outputTextFormat = value;
      }
    }

    private TextFormat inputTextFormat;
    public TextFormat InputTextFormat
    {
      get
      {
        return inputTextFormat;
      }

      set
      {
        inputTextFormat = value;
      }
    }

    #endregion Attribute Properties

    #region Public Methods

    /// <summary>
    /// Joins Column, DBColumn and PropertyName with " -&gt; ", shows "None" for an empty column or
    /// property name, and drops the middle part when DBColumn is empty. For example, Column
    /// "Amount", DBColumn "AMOUNT" and no property give "Amount -&gt; AMOUNT -&gt; None"; without
    /// DBColumn the result is "Amount -&gt; None".
    /// </summary>
    public override string ToString()
    {
      string str = "";

      str += (Column != "" ? Column : "None");
      
      if (DBColumn != "")
      {
        str += " -> ";
        str += (DBColumn != "" ? DBColumn : "None");
      }
      
      str += " -> ";
      str += (PropertyName != "" ? PropertyName : "None");

      return str;
    }

    /// <summary>
    /// Drops only the range object; the SQL text in Range is kept.
    /// </summary>
    public void ClearRange()
    {
      rangeObject = null;
    }
    #endregion Public Methods

    #region ITorlafenXmlSerializable Members

    /// <summary>
    /// Reads the current element in two passes: first its attributes, then its children until the
    /// element's own end tag. A field whose attribute is absent keeps its current value; only the
    /// XmlAttribute list is reset. Attribute names match case-sensitively, except inputTextFormat
    /// and outputTextFormat.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
      // Cleared first, so reading into an existing object does not append to its previous
      // children.
      xmlAttributes.Clear();

      for ( int i=0; i<reader.AttributeCount; i++)
      {
        reader.MoveToAttribute( i);
        // Column or ImportColumn also sets dbColumn to its upper-cased form, so attribute order
        // matters: Column="Amount" before DBColumn="AMT" gives AMT, while the reverse order gives
        // AMOUNT.
        if ( reader.Name == "ImportColumn" ||
             reader.Name == "Column")
        {
          column = reader.Value;
          dbColumn = column.ToUpperInvariant();
        }
        else if ( reader.Name == "DBColumn")
        {
          dbColumn = reader.Value.ToUpperInvariant();
        }
        else if ( reader.Name == "Property")
        {
          propertyName = reader.Value;
        }
        else if ( reader.Name == "Language")
        {
          language = reader.Value;
        }
        else if ( reader.Name == "DataType")
        {
          // DataType, XmlType, Size and RescanBackRelations are parsed without a catch, so an
          // invalid value throws out of ReadXml; the enum parses ignore case.
          dataType = (ADIF_DataType)Enum.Parse(typeof(ADIF_DataType), reader.Value, true);
        }
        else if ( reader.Name == "SubType")
        {
          // For SubType and for the boolean and text-format attributes below, a bad value is
          // logged at debug level and the field keeps its previous value.
          try 
          {
            subType = (ADIF_AttrSubType)Enum.Parse(typeof(ADIF_AttrSubType), reader.Value, true);
          } 
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( reader.Name == "XmlType")
        {
          xmlType = (ADIF_XmlType)Enum.Parse(typeof(ADIF_XmlType), reader.Value, true);
        }
        else if ( reader.Name == "XmlTag")
        {
          xmlTag = reader.Value;
        }
        else if ( reader.Name == "Size")
        {
          size = XmlConvert.ToInt32( reader.Value);
        }
        else if ( reader.Name == "RescanBackRelations")
        {
          bRescanBackRelations = XmlConvert.ToBoolean( reader.Value);
        }
        else if ( reader.Name == "ToClass")
        {
          toClass = reader.Value;
        }
        else if ( reader.Name == "BackRelation")
        {
          backRelation = reader.Value;
        }
        else if ( reader.Name == "IsKey")
        {
          try
          {
            bKey = XmlConvert.ToBoolean( reader.Value);
          } 
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( reader.Name == "TruncateToSize")
        {
          try
          {
            bTruncateToSize = XmlConvert.ToBoolean( reader.Value);
          }
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( reader.Name == "TrimStart")
        {
          try
          {
            bTrimStart = XmlConvert.ToBoolean( reader.Value);
          }
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( String.Equals( "inputTextFormat", reader.Name, StringComparison.OrdinalIgnoreCase))
        {
          try
          {
            inputTextFormat = (TextFormat)Enum.Parse( typeof( TextFormat), reader.Value, true);
          }
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( String.Equals( "outputTextFormat", reader.Name, StringComparison.OrdinalIgnoreCase))
        {
          try
          {
            outputTextFormat = (TextFormat)Enum.Parse( typeof( TextFormat), reader.Value, true);
          }
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( reader.Name == "TrimEnd")
        {
          try
          {
            bTrimEnd = XmlConvert.ToBoolean( reader.Value);
          }
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( reader.Name == "Comments")
        {
          comments = reader.Value;
        }
        else if ( reader.Name == "Caption")
        {
          // Trimmed on read; WriteXml trims it on write as well.
          caption = reader.Value.Trim();
        }
        else if ( reader.Name == "GenerateDoc")
        {
          try
          {
            bGenerateDoc = XmlConvert.ToBoolean( reader.Value);
          }
          catch ( Exception e) 
          {
            LogHelper.WriteDebug( LogSubjects.Import, e.Message, e);
          }
        }
        else if ( reader.Name == "EvaluationType")
        {
          evalType = reader.Value;
        }
        else if ( reader.Name == "IndicatorType")
        {
          indType = reader.Value;
        }
      }
      // Moves back to the element so IsEmptyElement can be checked; an empty element has no
      // children, and the reader is left on it.
      reader.MoveToElement();
      if (reader.IsEmptyElement) return;

      // Nested SqlText and XmlAttribute readers consume their own end tags, so the first
      // EndElement seen here closes this element. A later CDATA section overwrites an earlier one.
      while ( reader.Read())
      {
        switch ( reader.NodeType)
        {
          case XmlNodeType.CDATA :
            range = reader.Value;
            break;
          case XmlNodeType.Element:
            if ( reader.Name.Equals( "SqlText"))
            {
              ReadSqlText( reader);
            }
            else if ( reader.Name.Equals( "XmlAttribute"))
            {
              // Each XmlAttribute child becomes a new entry, appended in document order.
              ADIF_XmlAttribute xmlAttr = new ADIF_XmlAttribute();
              xmlAttr.ReadXml( reader);
              xmlAttributes.Add( xmlAttr);
            }
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    /// <summary>
    /// Reads the CDATA inside a SqlText element up to its end tag, where the last CDATA section
    /// wins; an empty SqlText leaves range unchanged.
    /// </summary>
    private void ReadSqlText( XmlReader reader)
    {
      if ( reader.IsEmptyElement) return;
      
      while ( reader.Read())
      {
        switch ( reader.NodeType)
        {
          case XmlNodeType.CDATA :
            range = reader.Value;
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    /// <summary>
    /// Writes nothing when range is null or empty.
    /// </summary>
    private void WriteSqlText( AlfaXmlWriter writer)
    {
      if (!string.IsNullOrEmpty(range))
      {
        writer.WriteStartElement("SqlText");
        writer.WriteCData( range);
        writer.WriteEndElement();      
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      WriteXml( writer, XMLTAG);
    }

    /// <summary>
    /// Under the "Attribute" tag the full set is written; under any other tag only Column, Property
    /// and Language are written, plus the common attributes that follow. Many attributes are left
    /// out when they are empty, false or default, so reading them back depends on ReadXml leaving
    /// those fields at their prior values.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer, string anXmlTag)
    {
      writer.WriteStartElement( anXmlTag);
      if (!string.IsNullOrEmpty(column))
      {
        writer.WriteAttributeString( "Column", column);
      }
      if (anXmlTag.Equals(XMLTAG))
      {
        if (!string.IsNullOrEmpty(dbColumn))
        {
          writer.WriteAttributeString( "DBColumn", dbColumn);
        }
        if (!string.IsNullOrEmpty(propertyName))
        {
          writer.WriteAttributeString( "Property", propertyName);
        }
        if (!string.IsNullOrEmpty(language))
        {
          writer.WriteAttributeString( "Language", language);
        }
        // IsKey is written only when true; on a new object an absent IsKey stays false.
        if (bKey)
        {
          writer.WriteAttributeString( "IsKey", XmlConvert.ToString(bKey));
        }
        writer.WriteAttributeString( "SubType", Enum.GetName(typeof(ADIF_AttrSubType), subType));
        // Size is written only for String data, so a Text attribute of size 5000, once written and
        // read into a new object, has size 32.
        if (dataType == ADIF_DataType.String)
        {
          writer.WriteAttributeString( "Size", XmlConvert.ToString(size));
        }
        // The truncate and trim flags and both text formats are always written under this tag.
        writer.WriteAttributeString( "TruncateToSize", XmlConvert.ToString(bTruncateToSize));
        writer.WriteAttributeString( "TrimStart", XmlConvert.ToString(bTrimStart));
        writer.WriteAttributeString( "TrimEnd", XmlConvert.ToString(bTrimEnd));
        writer.WriteAttributeString( "inputTextFormat", Enum.GetName(typeof(TextFormat), InputTextFormat));
        writer.WriteAttributeString( "outputTextFormat", Enum.GetName(typeof(TextFormat), OutputTextFormat));
        // Reference attributes also carry the back-relation settings, which are written even when
        // empty.
        if ( dataType == ADIF_DataType.Reference)
        {
          writer.WriteAttributeString( "RescanBackRelations", XmlConvert.ToString(bRescanBackRelations));
          writer.WriteAttributeString( "ToClass", toClass);
          writer.WriteAttributeString("BackRelation", backRelation);
        }
      }
      else
      {
        if (!string.IsNullOrEmpty(propertyName))
        {
          writer.WriteAttributeString( "Property", propertyName);
        }
        if (!string.IsNullOrEmpty(language))
        {
          writer.WriteAttributeString( "Language", language);
        }
      }
      // Left out when dataType or xmlType equals the zero value of its enum.
      if (dataType != default(ADIF_DataType))
      {
        writer.WriteAttributeString( "DataType", Enum.GetName(typeof(ADIF_DataType), dataType));
      }
      if (xmlType != default(ADIF_XmlType))
      {
        writer.WriteAttributeString( "XmlType", Enum.GetName(typeof(ADIF_XmlType), xmlType));
      }
      if (!string.IsNullOrEmpty(xmlTag))
      {
        writer.WriteAttributeString( "XmlTag", xmlTag);
      }
      if (bGenerateDoc)
      {
        writer.WriteAttributeString( "GenerateDoc", XmlConvert.ToString(bGenerateDoc));
      }

      if (!string.IsNullOrEmpty(comments))
      {
        writer.WriteAttributeString( "Comments", comments);
      }
      // Caption is trimmed before the emptiness test, so a caption made only of spaces writes
      // nothing.
      if (!string.IsNullOrEmpty(caption.Trim()))
      {
        writer.WriteAttributeString( "Caption", caption.Trim());
      }

      // These two are written on every element, even when empty.
      writer.WriteAttributeString("EvaluationType", evalType);
      writer.WriteAttributeString("IndicatorType", indType);
      
      if (!string.IsNullOrEmpty(range))
      {
        WriteSqlText( writer);
      }
      
      // Children are written after SqlText, in list order.
      for ( int i=0; i<xmlAttributes.Count; i++)
      {
        xmlAttributes[i].WriteXml( writer);
      }


      writer.WriteEndElement();      
    }

    /// <summary>
    /// Copies names and a data type from a DataSet column. DBColumn is the upper-cased column name
    /// with each of - &amp; % , . ; + * / replaced by an underscore; "Net-Price %" becomes
    /// "NET-PRICE %" and then "NET_PRICE _", and the space is kept. Types not handled below leave
    /// DataType as it was.
    /// </summary>
    internal void FillFromDataSetColumn( DataColumn aCol)
    {
      Column = aCol.ColumnName;
      DBColumn = aCol.ColumnName.ToUpperInvariant();
      DBColumn = DBColumn.Replace('-', '_');
      DBColumn = DBColumn.Replace('&', '_');
      DBColumn = DBColumn.Replace('%', '_');
      DBColumn = DBColumn.Replace(',', '_');
      DBColumn = DBColumn.Replace('.', '_');
      DBColumn = DBColumn.Replace(';', '_');
      DBColumn = DBColumn.Replace('+', '_');
      DBColumn = DBColumn.Replace('*', '_');
      DBColumn = DBColumn.Replace('/', '_');

      Type t = aCol.DataType;

      switch ( Type.GetTypeCode(t))
      {
        
        case TypeCode.String:   // String

          // A positive MaxLength fixes the size and turns on truncation; otherwise the size is
          // 2000. Sizes up to 2000 map to String and larger sizes to Text, so MaxLength 4000 gives
          // Text with size 4000 and truncation on.
          if (aCol.MaxLength > 0)
          {
            Size = aCol.MaxLength;
            bTruncateToSize = true;
          }
          else
          {
            Size = 2000;
          }
          DataType = (Size <= 2000) ? ADIF_DataType.String : ADIF_DataType.Text;
          break;
        
        case TypeCode.DateTime: // DateTime
          DataType = ADIF_DataType.Date;
          break;

        case TypeCode.Int32:    // Int32
          DataType = ADIF_DataType.Integer;
          break;

        case TypeCode.Boolean:    // Boolean
          DataType = ADIF_DataType.Boolean;
          break;

        case TypeCode.Double:     // Double
        case TypeCode.Decimal:    // Decimal
          DataType = ADIF_DataType.Real;
          break;

        // Single and Int64 have TypeCode values not listed above, so they reach this branch and
        // are matched by type.
        default:
          if (t == Type.GetType("System.Single")) // Type==Single
          {
            DataType = ADIF_DataType.Real;
          }
          else if (t == Type.GetType("System.Int64")) // Type==Int64
          {
            DataType = ADIF_DataType.Integer;
          }
          break;
      }
    }

    /// <summary>
    /// Stores the property's name and maps its value type to the matching data type. Size is copied
    /// only for String and Email; other types keep the current size, and an unlisted value type
    /// leaves DataType unchanged. The Property reference itself is not set.
    /// </summary>
    public void SetFromProperty( AlfaProperty aProp)
    {
      propertyName = aProp.Name;
      switch ( aProp.Type)
      {
        case AlfaValueType.String:
          DataType = ADIF_DataType.String;
          Size = aProp.Size;
          break;

        case AlfaValueType.Email:
          DataType = ADIF_DataType.Email;
          Size = aProp.Size;
          break;

        case AlfaValueType.StringArray:
          DataType = ADIF_DataType.StringArray;
          break;

        case AlfaValueType.Date:
          DataType = ADIF_DataType.Date;
          break;
        
        case AlfaValueType.DateTime:
          DataType = ADIF_DataType.DateTime;
          break;
        
        case AlfaValueType.Boolean:
          DataType = ADIF_DataType.Boolean;
          break;
        
        case AlfaValueType.Integer:
          DataType = ADIF_DataType.Integer;
          break;
        
        case AlfaValueType.Real:
          DataType = ADIF_DataType.Real;
          break;
        
        case AlfaValueType.Reference:
          DataType = ADIF_DataType.Reference;
          break;
        
        case AlfaValueType.Text:
          DataType = ADIF_DataType.Text;
          break;
      }
    }

    /// <summary>
    /// Sets the database field index and field type in one call.
    /// </summary>
    public void SetDBFieldInfo( int aDBFieldIndex, Type aDBFieldType)
    {
      dbFieldIndex = aDBFieldIndex;
      dbFieldType = aDBFieldType;
    }

    #endregion
  }
}
