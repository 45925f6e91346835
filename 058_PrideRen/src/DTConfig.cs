/*
 * Holds the display settings for a data table, with built-in defaults that an XML definition named
 * "DataTableConfig" can overwrite. ReadDefinition fetches that definition's XML text from the
 * model source's view manager. It hands the text to the string overload of ReadXml, which finds
 * the DataTableConfig element and passes the positioned reader to the reader overload. That
 * overload copies recognised attributes into the fields, and numeric values that fail to parse or
 * fall out of range keep their defaults.
 */
using System.IO;
using System.Xml;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen
{
	public class DTConfig
	{
		private string previousPage = "bottom";
		private string lastPage = "top";
		private int pageSize = 100;
		private float colHeaderCellWidth = 120;
		private string colResizeMode = "Complex";

		public DTConfig()
		{
		}

		public string PreviousPage
		{
			get 
			{
				return previousPage;
			}
			set
			{
				previousPage = value;
			}
		}

		public string LastPage
		{
			get 
			{
				return lastPage;
			}
			set
			{
				lastPage = value;
			}
		}

		public int PageSize
		{
			get 
			{
				return pageSize;
			}
			set
			{
				pageSize = value;
			}
		}

		public float ColHeaderCellWidth
		{
			get 
			{
				return colHeaderCellWidth;
			}
			set
			{
				colHeaderCellWidth = value;
			}
		}

		public string ColResizeMode
		{
			get 
			{
				return colResizeMode;
			}
			set
			{
				colResizeMode = value;
			}
		}

		/// <summary>
		/// When the view manager has no "DataTableConfig" object, nothing is read and every field
		/// keeps the value from its initializer.
		/// </summary>
		public void ReadDefinition(AlfaModelSource ms)
		{
			AlfaXmlObject xo = ms.ViewManager.GetXmlObjectDef("DataTableConfig");
			if (xo is null)
				return; // geen definitie: use defaults

			string xmlDef = xo.XmlDef;
			this.ReadXml(xmlDef);
		}

		/// <summary>
		/// Writes the string into a memory stream and rewinds it to position 0 so the reader starts
		/// at the beginning. At the first DataTableConfig element it hands over to the reader
		/// overload, and it returns at the first end tag met after that. The finally block closes
		/// the stream, writer and reader even when parsing throws.
		/// </summary>
		protected void ReadXml(string aStr)
		{
			MemoryStream memStream = null;
			StreamWriter swriter = null;
			XmlTextReader reader = null;
			try
			{
				memStream = new MemoryStream();
				swriter = new StreamWriter(memStream);
				swriter.Write(aStr);
				swriter.Flush();
				memStream.Position = 0;
				reader = new XmlTextReader(memStream);
				// With no resolver, the reader does not fetch external DTDs or entities named in
				// the definition.
				reader.XmlResolver = null;
				while(reader.Read())
				{
					switch (reader.NodeType) 
					{
						case XmlNodeType.Element:
							if (reader.Name == "DataTableConfig")
							{
								this.ReadXml(reader);
							}
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (memStream != null)
					memStream.Close();
				if (swriter != null)
					swriter.Close();
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Only the five known attribute names are used and any others are ignored, so an attribute
		/// that is absent leaves its field unchanged. For a non-empty element it then reads on,
		/// skipping child elements, and returns at the first end tag read.
		/// </summary>
		public void ReadXml(XmlTextReader reader) 
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "PreviousPage":
						this.previousPage = reader.Value;
						break;
					case "LastPage":
						this.lastPage = reader.Value;
						break;
					case "PageSize":
						try
						{
							int v = XmlConvert.ToInt32(reader.Value);
							// Values that are not integers or lie outside 100..500 are dropped
							// silently. For example, "50" keeps the current 100, while "250" sets
							// 250.
							if ((v >= 100) && (v <= 500))
								this.pageSize = v;
						}
						catch
						{
						}
						break;
					case "ColResizeMode":
						this.colResizeMode = reader.Value;
						break;
					case "CollHeaderCellWidth":
						try
						{
							// The invariant culture makes "150.5" parse the same under any locale.
							// Only values from 40 to 200 are taken into ColHeaderCellWidth.
							float v = float.Parse(reader.Value, CultureInfo.InvariantCulture);
							if ((v >= 40) && (v <= 200))
								this.colHeaderCellWidth = v;
						}
						catch
						{
						}
						break;
				}
			}

			// We moeten nu naar het element node omdat de pointer nu op een attribute node staat.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
				return;

			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}
}
