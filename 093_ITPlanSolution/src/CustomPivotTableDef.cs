/*
 * Holds the settings for a pivot table's data source and converts them to and from a single XML
 * element whose attributes carry each setting. ReadXml(string) scans a text for that element and
 * hands the reader to ReadXml(XmlReader), which copies known attributes into the fields.
 * WriteXml() renders the element to a string through WriteXml(AlfaXmlWriter), which writes only
 * values that differ from their defaults. CreateMDXConnectionString joins the connection fields
 * into a semicolon-separated key=value string.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Text;

using AlfaCore;
using QuanoLix;

using static ITPlanSolution.PivotTableManager;

namespace ITPlanSolution
{
	public class CustomPivotTableDef : IAlfaXmlSerializable
	{
		public const string XMLTAG = "CustomPivotTableDef";

		public string XmlElementTag { get { return XMLTAG; } }

		/// <summary>
		/// MDX is the default source type, and WriteXml always writes SourceType, so a round trip
		/// keeps whatever value is set.
		/// </summary>
		PivotDataSourceType sourceType = PivotDataSourceType.MDX;
		string queryString = "", connectionString = "";
		string cube = "";
		string dataSource = "";
		string userName = "";
		string password = "";
		string initialCatalog = "";
		string roles = "";
		string extendedParams = "";
		string customSchema = "";
		/// <summary>
		/// Starts at the enum's zero value; WriteXml omits the attribute for zero and ReadXml then
		/// leaves the field untouched, so zero also survives a round trip.
		/// </summary>
		PivotConnectionType connectionType;
		string briritorRefFields = "";

		/// <summary>
		/// Neither written nor read by the XML methods, so its value does not carry across
		/// serialization.
		/// </summary>
		AlfaDataSet dataSet;
        
		public CustomPivotTableDef()
		{
		}

		public PivotDataSourceType SourceType
		{
			get { return sourceType; }
			set { sourceType = value; }
		}

		public PivotConnectionType ConnectionType
		{
			get { return connectionType; }
			set { connectionType = value; }
		}

		public string DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}
		
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}
		
		public string Password
		{
			get { return password; }
			set { password = value; }
		}
		
		public string InitialCatalog
		{
			get { return initialCatalog; }
			set { initialCatalog = value; }
		}

		public string BriritorRefFields
		{
			get { return briritorRefFields; }
			set { briritorRefFields = value; }
		}
		
		public string Roles
		{
			get { return roles; }
			set { roles = value; }
		}
		
		public string ExtendedParams
		{
			get { return extendedParams; }
			set { extendedParams = value; }
		}

		public string Cube
		{
			get { return cube; }
			set { cube = value; }
		}

		public string QueryString
		{
			get { return queryString; }
			set { queryString = value; }
		}

		public string CustomSchema
		{
			get { return customSchema; }
			set { customSchema = value; }
		}

		public string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value; }
		}

		public AlfaDataSet DataSet
		{
			get { return dataSet; }
			set { dataSet = value; }
		}

		public void ReadXml(string aDef)
		{
			XmlTextReader reader = null;
            
			// An empty definition leaves every field at its current value.
			if( aDef == "") 
				return;
            
			StringReader str = null;
			try
			{
				str = new StringReader(aDef);
				reader = new XmlTextReader(str);
				// Clearing the resolver stops the reader from fetching external DTDs or entities
				// named in the input.
				reader.XmlResolver = null;

				while(reader.Read()) 
				{
					switch(reader.NodeType) 
					{
						case XmlNodeType.Element: // The node is an element.
							// Elements with other names are passed over, and reading stops at the
							// first end tag, so only a matching element met before any closing tag
							// is loaded.
							if(reader.Name == XMLTAG)
								ReadXml(reader);
							break;
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if(str != null)
					str.Close();

				if(reader != null)
					reader.Close();
			}
		}

		public void ReadXml(XmlReader reader)
		{
			// Attributes are matched by exact, case-sensitive name; unknown ones, such as the
			// Component attribute that WriteXml emits, are ignored, and attributes missing from
			// the input leave their fields unchanged.
			for(int i = 0; i < reader.AttributeCount; i++) 
			{
				reader.MoveToAttribute(i);
				switch(reader.Name) 
				{
					case "SourceType":
						// A value that names no enum member makes Enum.Parse throw; the empty
						// catch keeps the previous value instead of failing the whole read.
						try
						{
							sourceType = (PivotDataSourceType) Enum.Parse(typeof(PivotDataSourceType), reader.Value);
						}
						catch
						{}
						break;
					case "ConnectionType":
						try
						{
							connectionType = (PivotConnectionType) Enum.Parse(typeof(PivotConnectionType), reader.Value);
						}
						catch
						{}
						break;
					case "QueryString":
						queryString = reader.Value;
						break;
					case "ConnectionString":
						connectionString = reader.Value;
						break;
					case "Cube":
						cube = reader.Value;
						break;
					case "DataSource":
						dataSource = reader.Value;
						break;
					case "UserName":
						userName = reader.Value;
						break;
					case "Password":
						password = reader.Value;
						break;
					case "InitialCatalog":
						initialCatalog = reader.Value;
						break;
					case "Roles":
						roles = reader.Value;
						break;
					case "ExtendedParams":
						extendedParams = reader.Value;
						break;
					case "CustomSchema":
						customSchema = reader.Value;
						break;
					case "BriritorRefFields":
						briritorRefFields = reader.Value;
						break;
				}
            }

			// Moves the reader back from the last attribute to the element itself, which
			// IsEmptyElement and the loop below need.
			reader.MoveToElement();
			if(reader.IsEmptyElement)
				return;
			// For an element with content, reads forward to the first end tag and leaves the
			// reader on it; child content is skipped, not parsed.
			while(true) 
			{
				if(reader.NodeType == XmlNodeType.EndElement)
					break;
				if(!reader.Read())
					break;
			}
		}

		public string WriteXml()
		{
			MemoryStream stream;
			AlfaXmlWriter writer;
			StreamReader str;
			string result;
            
			stream = new MemoryStream();
			writer = new AlfaXmlWriter(stream, Encoding.UTF8);
			this.WriteXml(writer);
			writer.Flush();
            
			// The writer leaves the position at the end, so without rewinding ReadToEnd would
			// return an empty string.
			stream.Position = 0;
			str = new StreamReader(stream, Encoding.UTF8);
			result = str.ReadToEnd(); str.Close();
			writer.Close();
			return result;
		}

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Component", "PivotGrid");
			xmlWriter.WriteAttributeString("SourceType", sourceType.ToString());
			if(connectionType != 0)
				xmlWriter.WriteAttributeString("ConnectionType", connectionType.ToString());
			// Null or empty strings are omitted, so reading the output back leaves those fields at
			// their defaults.
			if(!string.IsNullOrEmpty(queryString))
				xmlWriter.WriteAttributeString("QueryString", queryString);
			if(!string.IsNullOrEmpty(connectionString))
				xmlWriter.WriteAttributeString("ConnectionString", connectionString);
			if(!string.IsNullOrEmpty(cube))
				xmlWriter.WriteAttributeString("Cube", cube);
			if(!string.IsNullOrEmpty(dataSource))
				xmlWriter.WriteAttributeString("DataSource", dataSource);
			if(!string.IsNullOrEmpty(userName))
				xmlWriter.WriteAttributeString("UserName", userName);
			if(!string.IsNullOrEmpty(password))
				xmlWriter.WriteAttributeString("Password", password);
			if(!string.IsNullOrEmpty(initialCatalog))
				xmlWriter.WriteAttributeString("InitialCatalog", initialCatalog);
			if(!string.IsNullOrEmpty(roles))
				xmlWriter.WriteAttributeString("Roles", roles);
			if(!string.IsNullOrEmpty(extendedParams))
				xmlWriter.WriteAttributeString("ExtendedParams", extendedParams);
			if(!string.IsNullOrEmpty(customSchema))
				xmlWriter.WriteAttributeString("CustomSchema", customSchema);
			if(!string.IsNullOrEmpty(BriritorRefFields))
				xmlWriter.WriteAttributeString("BriritorRefFields", BriritorRefFields);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Wraps a value in double quotes, doubling any embedded double quote, when it holds a
		/// character that would otherwise end or split the key=value pair.
		/// </summary>
		private static string QuoteValue(string value)
		{
			// Example: a;b becomes "a;b" and x"y becomes "x""y"; a value with none of the four
			// characters, or null, is returned as is.
			if(value == null || value.IndexOfAny(new char[] { ';', '=', '"', '\'' }) < 0)
				return value;
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		public string CreateMDXConnectionString()
		{
			// Each non-empty field is appended in fixed order as key=value, with a semicolon
			// before every pair but the first; Cube, CustomSchema and the query settings are not
			// included. Example: DataSource srv and InitialCatalog db with the rest empty give
			// Data Source=srv;Initial Catalog=db.
			string result = "";
			
			if(dataSource != "")
			{
				if(result != "" )
					result += ";";
				result += "Data Source=" + QuoteValue(dataSource);
			}
			if(userName != "")
			{
				if(result != "" )
					result += ";";
				result += "User Name=" + QuoteValue(userName);
			}
			if(password != "")
			{
				if(result != "" )
					result += ";";
				result += "Password=" + QuoteValue(password);
			}
			if(initialCatalog != "")
			{
				if(result != "" )
					result += ";";
				result += "Initial Catalog=" + QuoteValue(initialCatalog);
			}
			if(roles != "")
			{
				if(result != "" )
					result += ";";
				result += "Roles=" + QuoteValue(roles);
			}
			if(extendedParams != "")
			{
				if(result != "" )
					result += ";";
				// ExtendedParams is appended verbatim without quoting, so it can carry several
				// ready-made key=value pairs of its own.
				result += extendedParams;
			}
			return result;
		}		
	}
}
