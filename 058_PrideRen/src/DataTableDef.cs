/*
 * Holds a pivot-table definition: the SQL source, three ordered lists of row, column and data
 * fields, and stored column widths keyed by column name. It can be built from an instruction
 * string or from XML. The XML form is a DTDef element with one DTField child per field, and
 * DTField's own FieldType decides which list each field joins, followed by col elements for the
 * widths. ReadXml(string) empties every list and the width table before parsing, so loading
 * replaces the definition rather than merging into it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{	
	public class DataTableDef
	{
    public const string XMLTAG = "DTDef";

		string sqlStatement = "";
		DTSqlType sqlType = DTSqlType.NativeSql;

		List<DTField> rowFields = new List<DTField>();
		List<DTField> colFields = new List<DTField>();
		List<DTField> dataFields = new List<DTField>();
		/// <summary>
		/// Keys are column names and values are boxed floats. WriteXml unboxes each value as float,
		/// so another value type stored here makes the unboxing cast throw when writing.
		/// </summary>
		Hashtable colWidths = new Hashtable();
		
		public DataTableDef()
		{
		}
		
    public string SqlStatement
    {
      get
      {
        return sqlStatement;
      }
      set
      {
        sqlStatement = value;
      }
    }
		
    public DTSqlType SqlType
     	{
			get
			{
				return sqlType;
			}
			set
			{
				sqlType = value;
			}
		}

		public List<DTField> RowFields
    {
      get
      {
        return rowFields;
      }
      set
      {
        rowFields = value;
      }
    }
		
    public List<DTField> ColFields
    {
      get
      {
        return colFields;
      }
      set
      {
        colFields = value;
      }
    }
    
    public List<DTField> DataFields
    {
      get
      {
        return dataFields;
      }
      set
      {
        dataFields = value;
      }
    }

    public Hashtable ColWidths
    {
      get
      {
        return colWidths;
      }
      set
      {
        colWidths = value;
      }
    }

    /// <summary>
    /// Expects the function name DATATABLEDEF followed by up to three comma-separated argument
    /// lists: row, column and data fields. Any other function is ignored. A name already placed is
    /// skipped in later lists, comparing without regard to case. For example, "A,B", "b,C", "C,D"
    /// give rows A and B, columns C and data D.
    /// </summary>
    public void InitFromInstruction(string anInstrStr)
		{
			AlfaDataSetInstruction instr = new AlfaDataSetInstruction(anInstrStr);
			if (!instr.Function.Equals("DATATABLEDEF"))
				return;
			
			if(instr.Args.Count > 0)
			{
				AlfaStrArray arr = new AlfaStrArray(instr.Args[0], ',');
				for( int i = 0; i < arr.Count; i++ )
				{
					DTField field = new DTField(arr[i], DTFieldType.Row);
					this.rowFields.Add(field);
				}
			}
			if(instr.Args.Count > 1)
			{
				AlfaStrArray arr = new AlfaStrArray(instr.Args[1], ',');
				for( int i = 0; i < arr.Count; i++ )
				{
					if( !this.ContainsRowField(arr[i]))
					{
						DTField field = new DTField(arr[i], DTFieldType.Column);
						this.colFields.Add(field);
					}
				}
			}
			if(instr.Args.Count > 2)
			{
				AlfaStrArray arr = new AlfaStrArray(instr.Args[2], ',');
				for( int i = 0; i < arr.Count; i++ )
				{
					if( !this.ContainsRowField(arr[i]) && !this.ContainsColField(arr[i]) )
					{
						DTField field = new DTField(arr[i], DTFieldType.Data);
						this.dataFields.Add(field);
					}
				}
			}
		}
		public bool ContainsRowField(string aStr)
		{
			return ContainsField(this.rowFields, aStr);
		}
		public bool ContainsColField(string aStr)
		{
			return ContainsField(this.colFields, aStr);
		}
		public bool ContainsDataField(string aStr)
		{
			return ContainsField(this.dataFields, aStr);
		}
		public bool ContainsField(List<DTField> aList, string aStr)
		{
			for( int i = 0; i < aList.Count; i++ )
			{
				// Comparison here ignores case, while FindField below uses exact string equality,
				// so the two can disagree on "Col" versus "col".
				if( aList[i].ColName.Equals(aStr, StringComparison.InvariantCultureIgnoreCase) )
					return true;
			}
			return false;
		}

    /// <summary>
    /// Searches rows, then columns, then data, and returns the first exact match or null.
    /// </summary>
    public DTField FindField(string aColName)
    {
      for (int i = 0; i < rowFields.Count; i++)
        if (rowFields[i].ColName == aColName)
          return rowFields[i];
      for (int i = 0; i < colFields.Count; i++)
        if (colFields[i].ColName == aColName)
          return colFields[i];
      for (int i = 0; i < dataFields.Count; i++)
        if (dataFields[i].ColName == aColName)
          return dataFields[i];
      return null;
    }
		
		public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
			// Dummy row and column fields are not written, while every data field is.
			for (int i = 0; i < rowFields.Count; i++)
			{
				if (!rowFields[i].IsDummy)
					rowFields[i].WriteXml(xmlWriter);
			}
			for (int i = 0; i < colFields.Count; i++)
			{
				if (!colFields[i].IsDummy)
					colFields[i].WriteXml(xmlWriter);
			}
			for (int i = 0; i < dataFields.Count; i++)
				dataFields[i].WriteXml(xmlWriter);
			
			IDictionaryEnumerator enumerator = colWidths.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string sColName = enumerator.Key as string;
				float fVal = (float)enumerator.Value;
			
        xmlWriter.WriteStartElement("col");
        xmlWriter.WriteAttributeString("name", sColName);
        xmlWriter.WriteAttributeString("width", XmlConvert.ToString(fVal));
        xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
    }
    
    /// <summary>
    /// Position is reset to 0 after flushing so that the reader returns everything that was
    /// written.
    /// </summary>
    public string GetXml()
    {
      using (MemoryStream ms = new MemoryStream(1024))
      {
        AlfaXmlWriter xmlWriter = new AlfaXmlWriter(ms, Encoding.UTF8);
        xmlWriter.WriteStartDocument();
        WriteXml(xmlWriter);
        xmlWriter.WriteEndDocument();
        xmlWriter.Flush();
        ms.Position = 0;
        StreamReader sr = new StreamReader(ms);
        return sr.ReadToEnd();
      }
    }

    public void ReadXml(string aStr)
    {
      // Cleared before parsing, so a parse error leaves the definition partly loaded or empty.
      colFields.Clear();
      rowFields.Clear();
      dataFields.Clear();
      colWidths.Clear();
      
      MemoryStream ms = null;
      StreamWriter sw = null;
      XmlTextReader xmlReader = null;
      try
      {
        ms = new MemoryStream();
        sw = new StreamWriter(ms);
        sw.Write(aStr);
        sw.Flush();
        ms.Position = 0;
      
        xmlReader = new XmlTextReader(ms);
        // A null resolver stops the reader from resolving external resources referenced by the
        // text.
        xmlReader.XmlResolver = null;
        while (xmlReader.Read())
        {
          switch (xmlReader.NodeType)
          {
            case XmlNodeType.Element:
              if (xmlReader.Name == XMLTAG)
              {
                ReadXml(xmlReader);
              }
              break;
            case XmlNodeType.EndElement:
              return;
            default:
              break;
          }
        }
      }
      finally
      {
        if (ms != null)
          ms.Close();
        if (sw != null)
          sw.Close();
        if (xmlReader != null)
          xmlReader.Close();
      }
    }
    
    public void ReadXml(XmlReader reader)
		{
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case DTField.XMLTAG:
								DTField dtField = new DTField();
								dtField.ReadXml(reader);
								switch (dtField.FieldType)
								{
									case DTFieldType.Row:
										rowFields.Add(dtField);
										break;
										
									case DTFieldType.Column:
										// A column field named exactly "Dummy" is dropped while
										// loading.
										if (dtField.ColName != "Dummy")
											colFields.Add(dtField);
										break;
										
									case DTFieldType.Data:
										dataFields.Add(dtField);
										break;
								}
								break;
              
							case "col":
								ReadColXml(reader);
								break;
						}
						break;
						
					case XmlNodeType.EndElement:
						// Returns at the first end tag the loop reaches. This is DTDef's closing
						// tag only if nested DTField and col elements consumed their own content.
						return;
				}
			}
    }
    
    public void ReadColXml(XmlReader reader)
		{
      string sName = "";
      // -1 marks the width as missing. An element without both a name and a width is ignored, and
      // a stored width of exactly -1 is treated the same way.
      double dWidth = -1;
			for (int i = 0; i < reader.AttributeCount; i++)
			{
        reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "name":
            sName = reader.Value;
            break;
					
          case "width" :
            dWidth = XmlConvert.ToDouble(reader.Value);
            break;
				}
      }
      reader.MoveToElement();
      if (sName != "" && dWidth != -1)
        colWidths[sName] = (float)dWidth;
    }
	}
}
