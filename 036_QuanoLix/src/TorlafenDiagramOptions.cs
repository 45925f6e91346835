/*
 * Holds one diagram's editing, page-layout, connection and auto-save settings in private fields
 * with defaults, and exposes each through a plain get/set property. Set copies another instance
 * field by field. WriteXml stores every setting except CustomFormatSize as an attribute of a
 * single DiagramOptions element. ReadXml(XmlReader) first calls Reset and then applies whichever
 * attributes are present. GetXmlString and ReadXml(string) wrap that pair for in-memory strings.
 * GetDecimalXmlString and ReadDecimalXml add a further step that passes the XML's ASCII bytes
 * through AlfaValueConverter.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Xml;

namespace QuanoLix
{
	public class AlfaDiagramOptions
	{
		private bool bDrawGrid = false;
		private bool bRulers = false;
		private int gridX = 5;
		private int gridY = 5;
		private bool bPhysicalMode = true;
		private bool bViewPrintLayout = false;
		private double leftMargin = 20;
		private double topMargin = 20;
		private double rightMargin = 20;
		private double bottomMargin = 20;
		private double headerMargin = 10;
		private double footerMargin = 10;
		/// <summary>
		/// The repeat settings are saved as enum names. On reading, the misspelt name "FirtsPage"
		/// and the empty string are also accepted.
		/// </summary>
		private AlfaDiagramRepeatTitle repeatHeader = AlfaDiagramRepeatTitle.EveryPage;
		private AlfaDiagramRepeatTitle repeatFooter = AlfaDiagramRepeatTitle.EveryPage;
		/// <summary>
		/// Saved under the attribute name ElbowedConnection. It is read from both StraitConnection
		/// and ElbowedConnection.
		/// </summary>
		private bool bStraitConnection = true;
		private bool bCenterConnection = false;
		private bool bGridMode = false;
		private int printScale = 100;
		private bool bLandscape = true;
		private int shadowSize = 2;
		/// <summary>
		/// Written to XML as the raw string, and read back without any check against known format
		/// names.
		/// </summary>
		private string format = AlfaDiagramFormat.DefaultFormatName;
		/// <summary>
		/// Copied by Set but neither written nor read as XML. After ReadXml it holds Reset's 300 by
		/// 300 whatever it was before.
		/// </summary>
		private Size customFormatSize = new Size(300, 300);
		private bool bLockToolboxItem = false;
		private bool bLayoutMode = false;
		private bool bRescanOnLoad = true;
		private bool bWarnOnSemanticLayoutChanges = false;
		private int autoSavePeriod = 10;
		private bool bSaveWorkInProgress = false;

		public AlfaDiagramOptions()
		{}

		public bool SaveWorkInProgress
		{
			get
			{
				return bSaveWorkInProgress;
			}
			set
			{
				bSaveWorkInProgress = value;
			}
		}
		public int AutoSavePeriod
		{
			get
			{
				return autoSavePeriod;
			}
			set
			{
				autoSavePeriod = value;
			}
		}
		public bool RescanOnLoad
		{
			get
			{
				return bRescanOnLoad;
			}
			set
			{
				bRescanOnLoad = value;
			}
		}
		public bool WarnOnSemanticLayoutChanges
		{
			get
			{
				return bWarnOnSemanticLayoutChanges;
			}
			set
			{
				bWarnOnSemanticLayoutChanges = value;
			}
		}
		public bool LayoutMode
		{
			get
			{
				return bLayoutMode;
			}
			set
			{
				bLayoutMode = value;
			}
		}
		public bool LockToolboxItem
		{
			get
			{
				return bLockToolboxItem;
			}
			set
			{
				bLockToolboxItem = value;
			}
		}
		public int ShadowSize
		{
			get
			{
				return shadowSize;
			}
			set
			{
				shadowSize = value;
			}
		}
		public bool GridMode
		{
			get
			{
				return bGridMode;
			}
			set
			{
				bGridMode = value;
			}
		}
		public bool DrawGrid 
		{
			get
			{
				return bDrawGrid;
			}
			set
			{
				bDrawGrid = value;
			}
		}
		public bool Rulers 
		{
			get
			{
				return bRulers;
			}
			set
			{
				bRulers = value;
			}
		}
		public int GridX 
		{
			get
			{
				return gridX;
			}
			set
			{
				gridX = value;
			}
		}
		public int GridY 
		{
			get
			{
				return gridY;
			}
			set
			{
				gridY = value;
			}
		}
		public bool PhysicalMode 
		{
			get
			{
				return bPhysicalMode;
			}
			set
			{
				bPhysicalMode = value;
			}
		}
		public bool ViewPrintLayout 
		{
			get
			{
				return bViewPrintLayout;
			}
			set
			{
				bViewPrintLayout = value;
			}
		}
		public double LeftMargin 
		{
			get
			{
				return leftMargin;
			}
			set
			{
				leftMargin = value;
			}
		}
		public double TopMargin 
		{
			get
			{
				return topMargin;
			}
			set
			{
				topMargin = value;
			}
		}
		public double RightMargin 
		{
			get
			{
				return rightMargin;
			}
			set
			{
				rightMargin = value;
			}
		}
		public double BottomMargin 
		{
			get
			{
				return bottomMargin;
			}
			set
			{
				bottomMargin = value;
			}
		}
		public double HeaderMargin 
		{
			get
			{
				return headerMargin;
			}
			set
			{
				headerMargin = value;
			}
		}
		public double FooterMargin 
		{
			get
			{
				return footerMargin;
			}
			set
			{
				footerMargin = value;
			}
		}
		public AlfaDiagramRepeatTitle RepeatHeader 
		{
			get
			{
				return repeatHeader;
			}
			set
			{
				repeatHeader = value;
			}
		}
		public AlfaDiagramRepeatTitle RepeatFooter 
		{
			get
			{
				return repeatFooter;
			}
			set
			{
				repeatFooter = value;
			}
		}
		public string Format 
		{
			get
			{
				return format;
			}
			set
			{
				format = value;
			}
		}
		public Size CustomFormatSize 
		{
			get
			{
				return customFormatSize;
			}
			set
			{
				customFormatSize = value;
			}
		}
		public bool StraitConnection 
		{
			get
			{
				return bStraitConnection;
			}
			set
			{
				bStraitConnection = value;
			}
		}
		public bool CenterConnection 
		{
			get
			{
				return bCenterConnection;
			}
			set
			{
				bCenterConnection = value;
			}
		}
		public bool Landscape 
		{
			get
			{
				return bLandscape;
			}
			set
			{
				bLandscape = value;
			}
		}
		public int PrintScale 
		{
			get
			{
				return printScale;
			}
			set
			{
				printScale = value;
			}
		}

		/// <summary>
		/// Returns this same instance, typed as Object, so a caller sees the live settings rather
		/// than a copy.
		/// </summary>
		public Object Attributes 
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Returns an empty string instead of the default type name.
		/// </summary>
		public override string ToString()
		{
			return "";
		}

		/// <summary>
		/// Assigns every field a fixed value. ReadXml(XmlReader) calls it first, so any attribute
		/// missing from the element takes the value set here, not the value the object held before.
		/// For example, a missing PhysicalMode attribute leaves PhysicalMode false.
		/// </summary>
		protected void Reset()
		{
			bDrawGrid = false;
			bRulers = false;

			gridX = 5;
			gridY = 5;

			bPhysicalMode = false;

			bViewPrintLayout = false;
		
			leftMargin   = 20;
			topMargin    = 20;
			rightMargin  = 20;
			bottomMargin = 20;

			headerMargin = 10;
			footerMargin = 10;

			repeatHeader = AlfaDiagramRepeatTitle.EveryPage;
			repeatFooter = AlfaDiagramRepeatTitle.EveryPage;

			bStraitConnection = true;
			bCenterConnection = false;
			bGridMode = false;
			printScale = 100;
			bLandscape = true;

			shadowSize = 2;

			format = AlfaDiagramFormat.DefaultFormatName;
			customFormatSize = new Size(300, 300);

			bLockToolboxItem = false;
			bLayoutMode = false;

			bRescanOnLoad = true;
			bWarnOnSemanticLayoutChanges = false;

			autoSavePeriod = 10;
			bSaveWorkInProgress = false;
		}

		/// <summary>
		/// Copies all fields from anOptions. The later lines read its private fields directly,
		/// which C# allows within the same class. Size is a struct and strings are immutable, so
		/// the two instances share no mutable state afterwards. A null argument throws
		/// NullReferenceException on the first assignment.
		/// </summary>
		public void Set(AlfaDiagramOptions anOptions)
		{
			bDrawGrid = anOptions.DrawGrid;
			bRulers = anOptions.Rulers;
			gridX = anOptions.GridX;
			gridY = anOptions.GridY;
			bPhysicalMode = anOptions.PhysicalMode;
			bViewPrintLayout = anOptions.ViewPrintLayout;
			leftMargin =   anOptions.LeftMargin;
			topMargin = anOptions.TopMargin;
			rightMargin = anOptions.RightMargin;
			bottomMargin = anOptions.BottomMargin;
			headerMargin = anOptions.HeaderMargin;
			footerMargin = anOptions.FooterMargin;
			repeatHeader = anOptions.RepeatHeader;
			repeatFooter = anOptions.RepeatFooter;

			bStraitConnection = anOptions.StraitConnection;
			bCenterConnection = anOptions.CenterConnection;

			bGridMode = anOptions.GridMode;
			printScale = anOptions.PrintScale;
			bLandscape = anOptions.Landscape;
			shadowSize = anOptions.shadowSize;

			format = anOptions.format;
			customFormatSize = anOptions.customFormatSize;

			bLockToolboxItem = anOptions.bLockToolboxItem;
			bLayoutMode = anOptions.bLayoutMode;

			bRescanOnLoad = anOptions.bRescanOnLoad;
			bWarnOnSemanticLayoutChanges = anOptions.bWarnOnSemanticLayoutChanges;

			autoSavePeriod = anOptions.autoSavePeriod;
			bSaveWorkInProgress = anOptions.bSaveWorkInProgress;
		}

		/// <summary>
		/// An empty string leaves the settings untouched. A null string passes the check and makes
		/// StringReader throw ArgumentNullException. Exceptions from parsing or from value
		/// conversion propagate after the finally block closes both readers.
		/// </summary>
		public void ReadXml(string aStr)
		{
			if (aStr == "")
			{
				return;
			}

			XmlTextReader reader = null;
			StringReader sreader = null;
			try
			{
				sreader = new StringReader(aStr);

				reader = new XmlTextReader(sreader);
				// With no resolver, external resources such as DTDs or entities referenced by the
				// text are not fetched.
				reader.XmlResolver = null;

				// Elements with any other name are passed over. The first end element met stops
				// reading, so anything after an enclosing element closes is ignored. A sibling
				// DiagramOptions met before that point is parsed again, and it starts from Reset
				// each time.
				while(reader.Read())
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name=="DiagramOptions")
							{
								ReadXml(reader);
							}

							break;
						
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (sreader != null)
					sreader.Close();
				
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// The reader must be positioned on the DiagramOptions start element, because GetAttribute
		/// reads the current element's attributes. A malformed value throws after Reset and the
		/// earlier attributes have already been applied, which leaves the object partly read.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			Reset();

			string aStr;

			aStr = reader.GetAttribute("DrawGrid");
			if (aStr != null)
			{
				bDrawGrid = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("Rulers");
			if (aStr != null)
			{
				bRulers = XmlConvert.ToBoolean(aStr);
			}

			// The grid spacings are stored as HorGridSize and VerGridSize, not under their
			// property names.
			aStr = reader.GetAttribute("HorGridSize");
			if (aStr != null)
			{
				gridX = XmlConvert.ToInt32(aStr);
			}

			aStr = reader.GetAttribute("VerGridSize");
			if (aStr != null)
			{
				gridY = XmlConvert.ToInt32(aStr);
			}

			aStr = reader.GetAttribute("PhysicalMode");
			if (aStr != null)
			{
				bPhysicalMode = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("ViewPrintLayout");
			if (aStr != null)
			{
				bViewPrintLayout = XmlConvert.ToBoolean(aStr);
			}
		
			aStr = reader.GetAttribute("LeftMargin");
			if (aStr != null)
			{
				leftMargin = XmlConvert.ToDouble(aStr);
			}
			
			aStr = reader.GetAttribute("RightMargin");
			if (aStr != null)
			{
				rightMargin = XmlConvert.ToDouble(aStr);
			}

			aStr = reader.GetAttribute("TopMargin");
			if (aStr != null)
			{
				topMargin = XmlConvert.ToDouble(aStr);
			}

			aStr = reader.GetAttribute("BottomMargin");
			if (aStr != null)
			{
				bottomMargin = XmlConvert.ToDouble(aStr);
			}

			aStr = reader.GetAttribute("HeaderMargin");
			if (aStr != null)
			{
				headerMargin = XmlConvert.ToDouble(aStr);
			}

			aStr = reader.GetAttribute("FooterMargin");
			if (aStr != null)
			{
				footerMargin = XmlConvert.ToDouble(aStr);
			}

			aStr = reader.GetAttribute("RepeatHeader");
			if (aStr != null)
			{
				// The literal "FirtsPage" is matched exactly and mapped to FirstPage. An empty
				// value means None.
				if (aStr == "FirtsPage")
				{
					repeatHeader = AlfaDiagramRepeatTitle.FirstPage;
				}
				else if (aStr == "")
				{
					repeatHeader  = AlfaDiagramRepeatTitle.None;
				}
				else
				{
					// Enum.Parse is case-sensitive here and throws ArgumentException for a name
					// the enum does not define.
					repeatHeader  = (AlfaDiagramRepeatTitle)Enum.Parse(typeof(AlfaDiagramRepeatTitle), aStr);
				}
			}

			aStr = reader.GetAttribute("RepeatFooter");
			if (aStr != null)
			{
				if (aStr == "FirtsPage")
				{
					repeatFooter = AlfaDiagramRepeatTitle.FirstPage;
				}
				else if (aStr == "")
				{
					repeatFooter  = AlfaDiagramRepeatTitle.None;
				}
				else
				{
					repeatFooter = (AlfaDiagramRepeatTitle)Enum.Parse(typeof(AlfaDiagramRepeatTitle), aStr);
				}
			}

			aStr = reader.GetAttribute("StraitConnection");
			if(aStr != null)
			{
				bStraitConnection = XmlConvert.ToBoolean(aStr);
			}

			// Read after StraitConnection, so when both attributes are present this one decides
			// the value. WriteXml only emits ElbowedConnection.
			aStr = reader.GetAttribute("ElbowedConnection");
			if(aStr != null)
			{
				bStraitConnection = XmlConvert.ToBoolean(aStr);
			}
 
			aStr = reader.GetAttribute("CenterConnection");
			if(aStr != null)
			{
				bCenterConnection = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("PrintScale");
			if (aStr != null)
			{
				printScale = XmlConvert.ToInt32(aStr);
			}

			aStr  = reader.GetAttribute("Landscape");
			if (aStr != null)
			{
				bLandscape = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("GridMode");
			if (aStr != null)
			{
				bGridMode = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("LockToolboxItem");
			if (aStr != null)
			{
				bLockToolboxItem = XmlConvert.ToBoolean(aStr);
			}

			// Any string is taken, including an empty one.
			aStr = reader.GetAttribute("Format");
			if(aStr != null)
			{
				format = aStr;
			}

			aStr = reader.GetAttribute("LayoutMode");
			if (aStr != null)
			{
				bLayoutMode = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("RescanOnLoad");
			if (aStr != null)
			{
				bRescanOnLoad = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("WarnOnSemanticLayoutChanges");
			if (aStr != null)
			{
				bWarnOnSemanticLayoutChanges = XmlConvert.ToBoolean(aStr);
			}

			aStr = reader.GetAttribute("AutoSavePeriod");
			if (aStr != null)
			{
				autoSavePeriod = XmlConvert.ToInt32(aStr);
			}

			aStr = reader.GetAttribute("SaveWorkInProgress");
			if (aStr != null)
			{
				bSaveWorkInProgress = XmlConvert.ToBoolean(aStr);
			}

			// A self-closing element has no end tag to consume, so the method returns with the
			// reader still on the element.
			if (reader.IsEmptyElement)
			{
				return;
			}

			// Skips all child content until the DiagramOptions end tag, leaving the reader on that
			// tag for the caller's next Read.
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && 
					reader.Name == "DiagramOptions")
				{
					break;
				}
			}
		}

		/// <summary>
		/// Emits one DiagramOptions element whose attribute names match those ReadXml looks for.
		/// XmlConvert writes booleans as "true" or "false" and numbers in invariant form, so
		/// ReadXml parses them back unchanged.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement("DiagramOptions");

			writer.WriteAttributeString("DrawGrid",
				XmlConvert.ToString(bDrawGrid));
			writer.WriteAttributeString("Rulers",
				XmlConvert.ToString(bRulers));
			writer.WriteAttributeString("HorGridSize",
				XmlConvert.ToString(gridX));
			writer.WriteAttributeString("VerGridSize",
				XmlConvert.ToString(gridY));
			writer.WriteAttributeString("PhysicalMode",
				XmlConvert.ToString(bPhysicalMode));
			writer.WriteAttributeString("ViewPrintLayout",
				XmlConvert.ToString(bViewPrintLayout));
			writer.WriteAttributeString("LeftMargin",
				XmlConvert.ToString(leftMargin));
			writer.WriteAttributeString("RightMargin",
				XmlConvert.ToString(rightMargin));
			writer.WriteAttributeString("TopMargin",
				XmlConvert.ToString(topMargin));
			writer.WriteAttributeString("BottomMargin",
				XmlConvert.ToString(bottomMargin));
			writer.WriteAttributeString("HeaderMargin",
				XmlConvert.ToString(headerMargin));
			writer.WriteAttributeString("FooterMargin",
				XmlConvert.ToString(footerMargin));
			// The enum converter produces the member name, for example "EveryPage", which
			// ReadXml's Enum.Parse accepts.
			writer.WriteAttributeString("RepeatHeader",
				TypeDescriptor.GetConverter(repeatHeader).ConvertTo(repeatHeader, typeof(string)).ToString());
			writer.WriteAttributeString("RepeatFooter",
				TypeDescriptor.GetConverter(repeatFooter).ConvertTo(repeatFooter, typeof(string)).ToString());
			// This attribute carries bStraitConnection. It is the only attribute from which that
			// setting is restored on the round trip.
			writer.WriteAttributeString("ElbowedConnection",
				XmlConvert.ToString(bStraitConnection));
			writer.WriteAttributeString("CenterConnection",
				XmlConvert.ToString(bCenterConnection));
			writer.WriteAttributeString("PrintScale",
				XmlConvert.ToString(printScale));
			writer.WriteAttributeString("Landscape",
				XmlConvert.ToString(bLandscape));
			writer.WriteAttributeString("GridMode",
				XmlConvert.ToString(bGridMode));
			writer.WriteAttributeString("LockToolboxItem",
				XmlConvert.ToString(bLockToolboxItem));
			writer.WriteAttributeString("Format", format);
			writer.WriteAttributeString("LayoutMode",
				XmlConvert.ToString(bLayoutMode));

			writer.WriteAttributeString("RescanOnLoad",
				XmlConvert.ToString(bRescanOnLoad));
			writer.WriteAttributeString("WarnOnSemanticLayoutChanges",
				XmlConvert.ToString(bWarnOnSemanticLayoutChanges));
			writer.WriteAttributeString("AutoSavePeriod",
				XmlConvert.ToString(autoSavePeriod));
			writer.WriteAttributeString("SaveWorkInProgress",
				XmlConvert.ToString(bSaveWorkInProgress));

			writer.WriteEndElement();
		}

		/// <summary>
		/// Serializes into a MemoryStream with an initial capacity of 1024 bytes, which grows as
		/// needed, and then decodes the bytes back as UTF-8. If writing fails, the exception is
		/// printed to the console, the writer is closed and an empty string is returned.
		/// </summary>
		public string GetXmlString()
		{
			MemoryStream stream = new MemoryStream(1024);

			AlfaXmlWriter writer = null;
			
			try
			{
				writer = new AlfaXmlWriter(stream, Encoding.UTF8);

				WriteXml(writer);

				writer.Flush();
			}
			catch(Exception e)
			{
				Console.WriteLine (e);
			  if (writer != null)
				{
					writer.Close();
				}
				
				return "";
			}

			// Writing leaves the position at the end of the stream. Without rewinding, ReadToEnd
			// would return an empty string.
			stream.Position = 0;

			StreamReader reader = new StreamReader(stream, Encoding.UTF8);

			string result = reader.ReadToEnd();
				
			reader.Close();

			return result;
		}

		/// <summary>
		/// ASCIIEncoding replaces every character above 127 with '?'. A Format name with such
		/// characters therefore does not survive the round trip through this form. Any conversion
		/// failure is logged and yields an empty string.
		/// </summary>
		public string GetDecimalXmlString()
		{
			string strValue = GetXmlString();

			byte[] arr = (new ASCIIEncoding()).GetBytes(strValue);
			try
			{
				return AlfaValueConverter.ByteArrayToStr(arr);
			}
			catch(Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				return "";
			}				
		}

		/// <summary>
		/// Reverses GetDecimalXmlString. An empty input, or one that AlfaValueConverter cannot
		/// convert, is logged where needed and leaves all settings unchanged. Otherwise the bytes
		/// are decoded as ASCII and passed to ReadXml(string).
		/// </summary>
		public void ReadDecimalXml(string aStr)
		{
			if (aStr == "")
			{
				return;
			}

		  byte[] arr = null;
			try
			{
				arr = AlfaValueConverter.StrToByteArray(aStr);
			}
			catch(Exception exc)
			{
				LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
				return;
			}				

			string strValue = (new ASCIIEncoding()).GetString(arr);

			ReadXml(strValue);
		}
	}
}
