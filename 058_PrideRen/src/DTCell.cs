/*
 * Holds one cell's position in the pivot grid, as a field area (row, column or data) plus row and
 * column indices, together with its name, style, selection and expanded state. It also round-trips
 * a subset of that state through XML. WriteXml emits a single empty DTCell element with position,
 * row, col and expanded attributes, and ReadXml reads those same four attributes back from the
 * reader's current element. Name, style and selection are held in memory only and are not part of
 * that XML.
 */
using System;
using QuanoLix;
using System.Xml;

namespace PrideRen
{
  public class DTCell
  {
    public const string XMLTAG = "DTCell";

    private bool bSelected = false;
    private DTFieldType position = DTFieldType.Data;
    private int iRow = -1;
    private int iCol = -1;
    private string name = "";
    private bool bExpanded = true;
    private string style = "";

    public DTCell()
    {
    }

    public DTCell(DTFieldType aPos, int aRow, int aCol)
    {
      position = aPos;
      iRow = aRow;
      iCol = aCol;
    }

    public int Row
		{
			get
			{
				return iRow;
			}
			set
			{
				iRow = value;
			}
		}
		
    public int Column
		{
			get
			{
				return iCol;
			}
			set
			{
				iCol = value;
			}
		}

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

    public bool Expanded
    {
      get
      {
        return bExpanded;
      }
      set
      {
        bExpanded = value;
      }
    }

    public bool Selected
    {
      get
      {
        return bSelected;
      }
      set
      {
        bSelected = value;
      }
    }

    public DTFieldType Position
    {
      get
      {
        return position;
      }
      set
      {
        position = value;
      }
    }

    /// <summary>
    /// Joins area, row and column with colons, e.g. a data cell at row 2, column 5 gives
    /// "Data:2:5". A cell built with the default constructor yields "Data:-1:-1", so every unplaced
    /// cell shares one key.
    /// </summary>
    public string HashKey
    {
      get
      {
        return position.ToString() + ":" + iRow.ToString() + ":" + iCol.ToString();
      }
    }
    
    public string Style
    {
      get
      {
        return style;
      }
      set
      {
        style = value;
      }
    }
    
    /// <summary>
    /// Writes a self-closed element. XmlConvert gives culture-independent text, e.g. "true" rather
    /// than "True", which XmlConvert.ToBoolean in ReadXml accepts.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
      xmlWriter.WriteAttributeString("position", position.ToString());
      xmlWriter.WriteAttributeString("row", XmlConvert.ToString(iRow));
      xmlWriter.WriteAttributeString("col", XmlConvert.ToString(iCol));
      xmlWriter.WriteAttributeString("expanded", XmlConvert.ToString(bExpanded));
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Expects the reader to be positioned on the DTCell element. Attributes it doesn't recognise
    /// are ignored, and any attribute that is missing keeps its current value.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        switch (reader.Name)
        {
          case "position":
            try
            {
              // The parse ignores case. A value that fails to parse or convert is swallowed, so
              // the field keeps its previous value instead of aborting the load.
              position = (DTFieldType)Enum.Parse(typeof(DTFieldType), reader.Value, true);
            }
            catch 
            {}
            break;

          case "row":
            try
            {
              iRow = XmlConvert.ToInt32(reader.Value);
            }
            catch
            {}
            break;
            
          case "col":
            try
            {
              iCol = XmlConvert.ToInt32(reader.Value);
            }
            catch
            {}
            break;

          case "expanded":
            try
            {
              bExpanded = XmlConvert.ToBoolean(reader.Value);
            }
            catch
            {}
            break;
        }
      }
      // Moves back from the last attribute to the element itself, so the caller's reader loop
      // continues from the element node.
      reader.MoveToElement();
    }
  }
}
