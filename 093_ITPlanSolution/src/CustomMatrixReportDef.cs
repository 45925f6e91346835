/*
 * Holds a matrix report definition: a list of SQL statements, a cell-reference mode and the
 * zero-based column and row key indexes. WriteXml emits one CustomMatrixReportDef element with the
 * settings as attributes and each statement as a child, and GetDefAsString captures that as a
 * string. The string form of ReadXml finds the element and hands the reader to the XmlReader form,
 * which parses it back. Check requires at least one row, column and cell query.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;

using MibeNor;

namespace ITPlanSolution
{
  /// <summary>
  /// This class is used to custom calculate a matrix of columns (AlfaSqlStatements), rows(AlfaSqlStatements) and cell cross-points(AlfaSqlStatements)
  /// </summary>
  public class CustomMatrixReportDef
  {
  	/// <summary>
  	/// This element name is both written and matched on read, so changing it stops stored
  	/// definitions from being read.
  	/// </summary>
  	public const string XMLTAG = "CustomMatrixReportDef";
    private AlfaSqlStatementArray commands = new AlfaSqlStatementArray();
    public enum CellReferenceType : byte { Explicit=(byte)1, Implicit=(byte)2 }
    /// <summary>
    /// Serialized by name, so the stored text is Implicit or Explicit rather than 1 or 2.
    /// </summary>
    private CellReferenceType cellReference = CellReferenceType.Implicit;
    //Once columns and rows have been ordered by sort-filter conditions defined in right panel
    //you need to define a zero based column index and row index which will serve as key
    //and are related in cell query. It must be present in both columns and rows results.
    //There are defaults values.
    private int columnRefIndex = 1;
    private int rowRefIndex = 2;

    public CustomMatrixReportDef()
    {
    }

    public AlfaSqlStatementArray Commands
    {
      get { return commands; }
      set { commands = value; }
    }
    public int ColumnRefIndex
    {
      get { return columnRefIndex; }
      set { columnRefIndex = value; }
    }
    public int RowRefIndex
    {
      get { return rowRefIndex; }
      set { rowRefIndex = value; }
    }

    public CellReferenceType CellReference
    {
      get   { return cellReference;  }
      set   { cellReference = value; }
    }

    /// <summary>
    /// Construye un String con el contenido XML de la definicionn
    /// </summary>
    /// <returns></returns>
    public string GetDefAsString()
    {
      // Writes into memory, then rewinds to read the result back as UTF-8 text. The stream is
      // closed in finally even if writing throws.
      MemoryStream memStream = null;
      try
      {
        memStream = new MemoryStream();
        AlfaXmlWriter xmlWriter = new AlfaXmlWriter(memStream,System.Text.Encoding.UTF8);
        WriteXml(xmlWriter);
        xmlWriter.Flush();
        memStream.Position = 0;
        StreamReader streamReader = new StreamReader(memStream,System.Text.Encoding.UTF8);
        string result = streamReader.ReadToEnd();
        return result;
      }
      finally
      {
        if (null!=memStream)
        {
          memStream.Close();
        }
      }
    }

    public void ReadXml(string anXml)
    {
      // An empty string leaves the current definition, including its commands, untouched.
      if (anXml=="")
      {
        return;
      }
      MemoryStream memStream = null;
      XmlTextReader xmlReader = null;
      try
      {
        memStream = new MemoryStream();
        StreamWriter strWriter= new StreamWriter(memStream);
        strWriter.Write(anXml);
        strWriter.Flush();
        memStream.Position = 0;
        xmlReader = new XmlTextReader(memStream);
        // Clearing the resolver keeps the reader from fetching external DTDs or entities.
        xmlReader.XmlResolver = null;
        while(xmlReader.Read())
        {
          switch(xmlReader.NodeType)
          {
            case XmlNodeType.Element:
              // Only the matching element is parsed; the first end element met at this level then
              // ends the loop.
              if (xmlReader.Name==XMLTAG)
              {
                ReadXml(xmlReader);
              }
              break;
            case XmlNodeType.EndElement:
              return;
          }
        }
      }
      finally
      {
        if (null!=memStream)
        {
          memStream.Close();
        }
      }
    }

    /// <summary>
    /// Expects the reader on the CustomMatrixReportDef start element. Commands are cleared first,
    /// so reading replaces them rather than appending. An attribute that fails to parse keeps its
    /// previous value; for example, RowRefIndex="x" leaves rowRefIndex at 2.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      commands.Clear();

      for (int i=0; i<reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        switch(reader.Name)
        {
          case "CellReference" : 
            try
            {
              cellReference =  (CellReferenceType) Enum.Parse ( typeof( CellReferenceType ),  reader.Value );
            }
            catch
            { 
            }
            break;
          case "ColumnRefIndex" : 
            try
            {
              columnRefIndex =  XmlConvert.ToInt32(reader.Value);
            }
            catch
            { 
            }
            break;
          case "RowRefIndex" : 
            try
            {
              rowRefIndex =  XmlConvert.ToInt32(reader.Value);
            }
            catch
            {
            }
            break;
        }
      }
      // The attribute loop leaves the reader on the last attribute, so it must return to the
      // element before IsEmptyElement is checked. A self-closing element has no end tag for the
      // loop below to stop at.
      reader.MoveToElement();
      if (reader.IsEmptyElement)
      {
        return;
      }
      while(reader.Read())
      {
        switch(reader.NodeType)
        {
          case XmlNodeType.Element:
            // Each SqlCommand child is parsed by AlfaSqlStatement.ReadXml and kept in document
            // order; other element names are ignored.
            if (reader.Name.Equals("SqlCommand"))
            {
              AlfaSqlStatement statement = new AlfaSqlStatement();
              statement.ReadXml(reader);
              commands.Add(statement);
            }
            break;
          case XmlNodeType.EndElement:
            // Nested end tags are passed over; only this element's own closing tag stops reading.
            if (reader.Name==XMLTAG)
            {
              return;
            }
            break;
        }
      }
    }
    /// <summary>
    /// Produces the layout that ReadXml consumes; with the defaults the attributes are
    /// CellReference="Implicit" ColumnRefIndex="1" RowRefIndex="2".
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
      xmlWriter.WriteAttributeString("CellReference", cellReference.ToString());
      xmlWriter.WriteAttributeString("ColumnRefIndex", XmlConvert.ToString(columnRefIndex));
      xmlWriter.WriteAttributeString("RowRefIndex", XmlConvert.ToString(rowRefIndex));
      for (int i=0; i<commands.Count; i++)
      {
        commands[i].WriteXml(xmlWriter);
      }
      xmlWriter.WriteEndElement();
    }

    public void Check()
    {
      // Checked in row, column, cell order, so only the first missing query type is reported.
      if (commands.GetByType("RowQuery").Count==0)
      {
        throw new AlfaSolutionException(SolTr.Translate("Queries are not defined for the rows."));
      }
      if (commands.GetByType("ColumnQuery").Count==0)
      {
        throw new AlfaSolutionException(SolTr.Translate("Column queries are not defined."));
      }
      if (commands.GetByType("CellQuery").Count==0)
      {
        throw new AlfaSolutionException(SolTr.Translate("Cell queries are not defined."));
      }
    }

    /// <summary>
    /// Pairs a name and a display caption with a set of queries passed in at construction.
    /// </summary>
    public class SqlGroup
    {
      public NameableObjectArray Queries;
      public string Name = "";
      public string Caption = "";
      public SqlGroup(string aName, string aCaption, NameableObjectArray aQueries)
      {
        Name = aName;
        Caption = aCaption;
        Queries = aQueries;
      }
    }
  }
}
