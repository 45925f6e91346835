/*
 * Holds the settings of one table report: the row and column query texts with their instructions,
 * where three objects are placed, a colour, three level flags and a column length. WriteXml stores
 * the settings as attributes of one element, GetDefAsString turns that into a string, and
 * ReadXml(string) parses such a string back. ReadXml restores only the attributes it finds. The
 * colour is neither written nor read. Check validates the placements and is the only code that
 * fills X, Y, Z and their levels, so call it before reading them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;

using QuanoLix;


namespace ITPlanSolution
{
	/// <summary>
	/// Contains the definition of a table
	/// </summary>
	public class ITMAP_TableReportDef
	{
		/// <summary>
		/// Element name written by WriteXml; ReadXml(string) parses only elements with exactly this
		/// name.
		/// </summary>
		public const string XMLTAG = "ITMAP_TableReportDef";
 
		/// <summary>
		/// Row query text; Check rejects it when empty or whitespace only.
		/// </summary>
		string vertQuery = "";
		string vertQueryInstructions = "";
		/// <summary>
		/// Column query text; Check rejects it when empty or whitespace only.
		/// </summary>
		string horzQuery = "";
		string horzQueryInstructions = "";
		// variables
		string xObject = "";
		/// <summary>
		/// Check understands each object placement only in the forms "BASE", "COL:n" or "ROW:n",
		/// where n counts from 1.
		/// </summary>
		string yObject = "";
		string zObject = "";
		// Colour
		System.Drawing.Color	color = Color.Red;
		bool bStrategic = true;
		bool bTactical = true;
		bool bOperational = true;
		int maxColLength = -1;
		// Calculated (after a call to check())
		string x = "";
		/// <summary>
		/// Stays -1 for a BASE placement; otherwise Check sets it to n - 1.
		/// </summary>
		int xLevel = -1;
		string y = "";
		int yLevel = -1;
		string z = "";
		int zLevel = -1;


		/// <summary>
		/// Constructor
		/// </summary>
		public ITMAP_TableReportDef()
		{
		}

		public string VertQuery
		{
			get { return vertQuery; }
			set { vertQuery = value; }
		}
		public string VertQueryInstructions
		{
			get { return vertQueryInstructions; }
			set { vertQueryInstructions = value; }
		}
		public string HorzQuery
		{
			get { return horzQuery; }
			set { horzQuery = value; }
		}
		public string HorzQueryInstructions
		{
			get { return horzQueryInstructions; }
			set { horzQueryInstructions = value; }
		}
		public string XObject
		{
			get { return xObject; }
			set { xObject = value; }
		}
		public string YObject
		{
			get { return yObject; }
			set { yObject = value; }
		}
		public string ZObject
		{
			get { return zObject; }
			set { zObject = value; }
		}
		public System.Drawing.Color Color
		{
			get { return color; }
			set { color = value; }
		}
		public bool Strategic
		{
			get { return bStrategic; }
			set { bStrategic = value; }
		}
		public bool Tactical
		{
			get { return bTactical; }
			set { bTactical = value; }
		}
		public bool Operational
		{
			get { return bOperational; }
			set { bOperational = value; }
		}
		/// <summary>
		/// Column length, if default standard or fit to page, or length of an A3 horz if fit to excel is requested
		/// Default is -1 (use standards)
		/// </summary>
		public int MaxColLength
		{
			get { return maxColLength; }
			set { maxColLength = value; }
		}
		public string X
		{
			get { return x; }
		}
		public int XLevel
		{
			get { return xLevel; }
		}
		public string Y
		{
			get { return y; }
		}
		public int YLevel
		{
			get { return yLevel; }
		}
		public string Z
		{
			get { return z; }
		}
		public int ZLevel
		{
			get { return zLevel; }
		}

		/// <summary>
		/// Returns the element definition as string.
		/// </summary>
		public string GetDefAsString()
		{
			MemoryStream 	elementDefStream = null;

			try
			{
				elementDefStream = new MemoryStream();

				// The settings are serialised into an in-memory stream and then read back as text.
				AlfaXmlWriter writer = new AlfaXmlWriter(elementDefStream, System.Text.UTF8Encoding.UTF8 );

				WriteXml(writer);
				writer.Flush();
				// Rewinds the stream; without this ReadToEnd starts at the end and returns an
				// empty string.
				elementDefStream.Position = 0;

				// If the writer emitted a UTF-8 byte order mark, StreamReader consumes it, so it
				// is not part of the returned text.
				StreamReader reader = new StreamReader(elementDefStream, System.Text.UTF8Encoding.UTF8);
				string t = reader.ReadToEnd();

				return t;
			}
			finally
			{
				if(elementDefStream != null)
					elementDefStream.Close();
			}
		}
		public void ReadXml(string anXml)
		{
			// An empty string leaves every field as it was.
			if(anXml == "")
				return;

			MemoryStream 	mem = null;
			XmlTextReader	reader = null;

			try
			{
				mem = new MemoryStream();
				StreamWriter writer = new StreamWriter(mem);

				writer.Write(anXml);
				writer.Flush();
				mem.Position = 0;
				reader = new XmlTextReader(mem);
				// Turns off resolution of external resources while parsing.
				reader.XmlResolver = null;

				while (reader.Read())             
				{
					switch(reader.NodeType)
					{
						// Other elements are not skipped, so the reader also walks into their
						// children looking for this tag.
						case XmlNodeType.Element : 
							if(reader.Name == XMLTAG)
								ReadXml(reader);
							break;
						// The first end tag reached here stops the parse. A matching element's own
						// end tag is already consumed by the private ReadXml, so this one belongs
						// to an enclosing element.
						case XmlNodeType.EndElement : 
							return;
					}
				}
			}
			finally
			{
				if(mem != null)
					mem.Close();
			}
		}
		private void ReadXml(XmlTextReader reader)
		{
			// Attributes may come in any order. Unknown names are ignored, and missing ones keep
			// their current values.
			for (int i = 0; i <reader.AttributeCount; i++) 
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "VertQuery":
						vertQuery = reader.Value;
						break;
					case "VertQueryInstructions":
						vertQueryInstructions = reader.Value;
						break;
					case "HorzQuery":
						horzQuery = reader.Value;
						break;
					case "HorzQueryInstructions":
						horzQueryInstructions = reader.Value;
						break;
					case "XObject":
						xObject = reader.Value;
						break;
					case "YObject":
						yObject = reader.Value;
						break;
					case "ZObject":
						zObject = reader.Value;
						break;
					case "Strategic":
						// XmlConvert accepts "true", "false", "1" or "0"; any other value throws
						// FormatException, which leaves ReadXml.
						bStrategic = XmlConvert.ToBoolean(reader.Value);
						break;
					case "Tactical":
						bTactical = XmlConvert.ToBoolean(reader.Value);
						break;
					case "Operational":
						bOperational = XmlConvert.ToBoolean(reader.Value);
						break;
					case "MaxColLength":
						// An unparsable value is swallowed and the previous column length is kept.
						try
						{
							maxColLength = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;

				}
			}
			
			// Returns from the last attribute to the element, so IsEmptyElement describes the
			// element itself.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			// Skips any children up to the first end tag with this name, leaving the reader just
			// past the element.
			while (reader.Read())             
			{
				if(reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
					return;
			}
		}
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			xmlWriter.WriteAttributeString("VertQuery", vertQuery);
			xmlWriter.WriteAttributeString("VertQueryInstructions", vertQueryInstructions);
			xmlWriter.WriteAttributeString("HorzQuery", horzQuery);
			xmlWriter.WriteAttributeString("HorzQueryInstructions", horzQueryInstructions);
			xmlWriter.WriteAttributeString("XObject", xObject);
			xmlWriter.WriteAttributeString("YObject", yObject);
			xmlWriter.WriteAttributeString("ZObject", zObject);
			xmlWriter.WriteAttributeString("Strategic", XmlConvert.ToString (bStrategic));
			xmlWriter.WriteAttributeString("Tactical", XmlConvert.ToString (bTactical));
			xmlWriter.WriteAttributeString("Operational", XmlConvert.ToString (bOperational));
			// The default -1 is written as "-1".
			xmlWriter.WriteAttributeString("MaxColLength", XmlConvert.ToString (maxColLength));

			xmlWriter.WriteEndElement();
		}
		public void Check()
		{
			// Check if something is missing
			if(vertQuery.Trim() == "")
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("A query is not defined for the row."));
			// The object checks below do not trim, so an object made only of spaces passes them.
			if(horzQuery.Trim() == "")
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Columns query is undefined."));
			if(xObject == "")
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Undefined location for X-object."));
			if(yObject == "")
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Undefined location for Y-object."));
			if(zObject == "")
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Undefined location for Z-object."));

			// Y is compared with X, and Z with both, so any two equal placements are rejected; for
			// example, two "BASE" placements cannot both pass.
			AlfaStrArray stra = new AlfaStrArray();
			if(stra.Contains(xObject))
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The X-Object is invalid or another object has the same value."));
			stra.Add(xObject);
			if(stra.Contains(yObject))
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The Y-object is invalid or another object has the same value."));
			stra.Add(yObject);
			if(stra.Contains(zObject))
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The Z-object is invalid or another object has the same value."));

			// Calculate and check row/col location

			// x
			if(xObject.Equals("BASE"))
			{
				x = "BASE";
				xLevel = -1;
			}
			// "COL:3" gives x = "COL" and xLevel = 2. int.Parse throws for "COL:" or text that is
			// not a number. x and xLevel are not reset first, so a value in none of the three
			// forms keeps what an earlier call left.
			if(xObject.StartsWith("COL:"))
			{
				x = "COL";
				string s = xObject.Replace("COL:", "");
				xLevel = int.Parse(s) - 1;
			}
			if(xObject.StartsWith("ROW:"))
			{
				x = "ROW";
				string s = xObject.Replace("ROW:", "");
				xLevel = int.Parse(s) - 1;
			}

			// y
			if(yObject.Equals("BASE"))
			{
				y = "BASE";
				yLevel = -1;
			}
			// Same parsing as for X, applied to the Y object.
			if(yObject.StartsWith("COL:"))
			{
				y = "COL";
				string s = yObject.Replace("COL:", "");
				yLevel = int.Parse(s) - 1;
			}
			if(yObject.StartsWith("ROW:"))
			{
				y = "ROW";
				string s = yObject.Replace("ROW:", "");
				yLevel = int.Parse(s) - 1;
			}

			// z
			if(zObject.Equals("BASE"))
			{
				z = "BASE";
				zLevel = -1;
			}
			// Same parsing as for Z's siblings: "ROW:1" would give z = "ROW" and zLevel = 0.
			if(zObject.StartsWith("COL:"))
			{
				z = "COL";
				string s = zObject.Replace("COL:", "");
				zLevel = int.Parse(s) - 1;
			}
			if(zObject.StartsWith("ROW:"))
			{
				z = "ROW";
				string s = zObject.Replace("ROW:", "");
				zLevel = int.Parse(s) - 1;
			}

			// Counts how the three placements split between rows, columns and the base.
			int nRows = 0;
			int nCols = 0;
			int nBase = 0;

			if(x.Equals("ROW"))
				nRows ++;
			if(y.Equals("ROW"))
				nRows ++;
			if(z.Equals("ROW"))
				nRows ++;

			if(x.Equals("COL"))
				nCols ++;
			if(y.Equals("COL"))
				nCols ++;
			if(z.Equals("COL"))
				nCols ++;

			if(x.Equals("BASE"))
				nBase ++;
			if(y.Equals("BASE"))
				nBase ++;
			if(z.Equals("BASE"))
				nBase ++;

			// A valid setup needs at least one row, at least one column, and all three objects
			// recognised. For example, ROW:1, COL:2, BASE gives 1+1+1 and passes. ROW:1, ROW:2,
			// BASE has no column and fails.
			if(nRows == 0 || nCols == 0 || (nRows + nCols + nBase) != 3)
				throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Invalid XYZ definition."));
		}
	}
}
