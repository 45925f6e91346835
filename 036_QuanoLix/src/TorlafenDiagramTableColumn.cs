/*
 * A table column of header text, a width read as a relative share when the shape scales columns,
 * and a background color, stored in a binary buffer or as a TableColumn XML element.
 */
using System;
using System.Drawing;
using System.Xml;

namespace QuanoLix
{
	public class AlfaDiagramTableColumn : ICloneable
	{
		protected string text = "";
		protected int    width = 20;
		protected Color  color = Color.White;
		
		public	AlfaDiagramTableColumn() 
		{
		}
		
		public	AlfaDiagramTableColumn(string aText)
		{
			text = aText;
		}
		
		public	AlfaDiagramTableColumn(AlfaDiagramTableColumn aColumn)
		{
			text  = aColumn.text;
			width = aColumn.width;
			color = aColumn.color;
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public object Clone()
		{
			return new AlfaDiagramTableColumn(this);
		}
		
		public override string ToString()
		{
			return text;
		}
		
		public void PutIntoBuffer(AlfaBuffer buffer)
		{
			// Written in order marker 500, text, width, HTML color; GetFromBuffer reads the same
			// order.
			int infoVersion = 500;
			buffer.Put(infoVersion);
			buffer.Put(text);
			buffer.Put(width);
			string htmlColor = ColorTranslator.ToHtml(color);
			buffer.Put(htmlColor);
		}

		public void GetFromBuffer(AlfaBuffer buffer)
		{
			int infoVersion = buffer.GetInt();
			text = buffer.GetString();
			width = buffer.GetInt();
			string htmlColor = buffer.GetString();
			try
			{
				// An unparsable color is logged and the previous color is kept.
				color = ColorTranslator.FromHtml(htmlColor);
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
			}
		}

		protected void Reset()
		{
			text = "";
			width = 20;
			color = Color.White;
		}
		
		public void ReadXml(XmlReader reader)
		{
			// Reset runs first so attributes missing from the element fall back to the defaults.
			Reset();
			
			string val = reader.GetAttribute("Text");
			if(val != null)
			{
				text = val;
			}
			val = reader.GetAttribute("Width");
			if(val != null)
			{
				width = XmlConvert.ToInt32(val);
			}
			val = reader.GetAttribute("Color");
			if(val != null)
			{
				try 
				{
					color = ColorTranslator.FromHtml(val);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
				}
			}

			// Если тэг имеет завершение />, то читать контент не надо
			if(reader.IsEmptyElement)
				return;

			// Consumes everything up to the closing tag, leaving the reader on </TableColumn> for
			// the caller's loop.
			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "TableColumn")
					break;
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			// Writes only attributes, so the element has no content.
			writer.WriteStartElement("TableColumn");
			writer.WriteAttributeString("Text",  text);
			writer.WriteAttributeString("Width", XmlConvert.ToString(width));
			writer.WriteAttributeString("Color", ColorTranslator.ToHtml(color));
			writer.WriteEndElement();
		}
	}
}
