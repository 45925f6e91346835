/*
 * Describes a named range: a name and SQL text that are serialized to XML, plus a data set and
 * start and end rows that are held only in memory. ReadXml takes the Name attribute, and it takes
 * the SQL from CDATA found directly in the element or inside a SqlText child. WriteXml writes the
 * name and, when the SQL is present, writes it inside SqlText, so a range written and read back
 * keeps its name and SQL but not its data set or rows.
 */
using System;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Class descs ADIF Range
	/// </summary>
	public class ADIF_Range: QuanoLix.IAlfaXmlSerializable, ADIF_IBase
	{
    public const string XMLTAG = "Range";

    protected string name = "";
    protected string sql = "";
    /// <summary>
    /// ds, startRow and endRow are never read or written by the XML methods.
    /// </summary>
    protected AlfaDataSet ds;
    protected int      startRow;
    protected int      endRow;


    public string XmlElementTag 
    {
      get
      {
        return XMLTAG;
      }
    }

    #region Construction
    public ADIF_Range() : base()
    {
    }

    public ADIF_Range(string aName) : this()
    {
      name = aName;
    }

    public ADIF_Range(string aName, AlfaDataSet aDataSet) : this(aName) 
    {
      ds = aDataSet;
    }
    #endregion

    #region Properties

    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }

    public string Sql
    {
      get
      {
        return sql;
      }
      set
      {
        sql = value;
      }
    }

    public AlfaDataSet DataSet
    {
      get
      {
        return ds;
      }
      set
      {
        ds = value;
      }
    }

    public int StartRow
    {
      get
      {
        return startRow;
      }
      set
      {
        startRow = value;
      }
    }
    
    public int EndRow
    {
      get
      {
        return endRow;
      }
      set
      {
        endRow = value;
      }
    }
    #endregion

    #region ITorlafenXmlSerializable Members

    /// <summary>
    /// Fields missing from the element keep their current values, and a later CDATA section
    /// overwrites an earlier one. A nested SqlText is read to its own end tag, so the first
    /// EndElement seen here closes this element.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {

      for ( int i=0; i<reader.AttributeCount; i++)
      {
        reader.MoveToAttribute( i);
        if ( reader.Name == "Name")
        {
          name = reader.Value;
        }
      }
      // Moves back to the element; an empty element has no SQL to read.
      reader.MoveToElement();
      if (reader.IsEmptyElement) return;

      while ( reader.Read())
      {
        switch ( reader.NodeType)
        {
          case XmlNodeType.CDATA :
            sql = reader.Value;
            break;
          case XmlNodeType.Element:
            if ( reader.Name.Equals( "SqlText"))
            {
              ReadSqlText( reader);
            }
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    /// <summary>
    /// Reads CDATA up to the SqlText end tag; an empty SqlText leaves sql unchanged.
    /// </summary>
    private void ReadSqlText( XmlReader reader)
    {
      if ( reader.IsEmptyElement) return;
      
      while ( reader.Read())
      {
        switch ( reader.NodeType)
        {
          case XmlNodeType.CDATA :
            sql = reader.Value;
            break;
          case XmlNodeType.EndElement:
            return;
        }
      }
    }

    private void WriteSqlText( AlfaXmlWriter writer)
    {
      if (!string.IsNullOrEmpty(sql))
      {
        writer.WriteStartElement("SqlText");
        writer.WriteCData( sql);
        writer.WriteEndElement();      
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      WriteXml( writer, XMLTAG);
    }

    /// <summary>
    /// Name is always written, even when empty; the SQL is written only when non-empty.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer, string anXmlTag)
    {
      writer.WriteStartElement( anXmlTag);
      writer.WriteAttributeString( "Name", name);
      if (!string.IsNullOrEmpty(sql))
      {
        WriteSqlText( writer);
      }
      writer.WriteEndElement();      
    }

    #endregion
  }
}
