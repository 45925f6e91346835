/*
 * Serializable request that round-trips through XML. Each scalar setting becomes an attribute of
 * one ImpExpRequest element, with optional XmlData and Log children. GetXmlString writes the
 * request as UTF-8 text through WriteXml. CreateFromString parses such text back by handing the
 * matching element to ReadXml, which fills the fields and leaves any that are absent at their
 * current values.
 */
using System;
using System.Text;
using System.Xml;
using QuanoLix;
using System.IO;

namespace AlfaCore
{
	[Serializable]
	public class AlfaServerImpExpRequest
	{
		public const string XMLTAG = "ImpExpRequest";

		private bool bVerbose = false;
		private bool bWithoutCommit = false;
		private bool bSecurity = false;

		private string appServerName = "";
		private string userName = "";
		private string password = "";
		private string adifScheme = "";
		private string asmName = "";
		private string asmClass = "";
		private string asmMethod = "";
		private string args = "";
		private string xmlData = "";
		private string error = "";
		private string logStr = "";

		public AlfaServerImpExpRequest()
		{ 
		}
	
		public string ApplicationServerName
		{
			get => appServerName;
            set => appServerName = value;
        }

		public string UserName
		{
			get => userName;
            set => userName = value;
        }

		public string Password
		{
			get => password;
            set => password = value;
        }

		public string ADIFScheme
		{
			get => adifScheme;
            set => adifScheme = value;
        }

		public string Assembly
		{
			get => asmName;
            set => asmName = value;
        }

		public string AsmClass
		{
			get => asmClass;
            set => asmClass = value;
        }

		public string AsmMethod
		{
			get => asmMethod;
            set => asmMethod = value;
        }

		public string Args
		{
			get => args;
            set => args = value;
        }

		public bool Verbose
		{
			get => bVerbose;
            set => bVerbose = value;
        }

		public bool WithoutCommit
		{
			get => bWithoutCommit;
            set => bWithoutCommit = value;
        }

		public bool EnsureSecurity
		{
			get => bSecurity;
            set => bSecurity = value;
        }

		public string XmlData
		{
			get => xmlData;
            set => xmlData = value;
        }

		public string Error
		{
			get => error;
            set => error = value;
        }

		public string LogString
		{
			get => logStr;
            set => logStr = value;
        }

		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement(XMLTAG);
			{
				xmlWriter.WriteAttributeString("AppServerName", appServerName);
				xmlWriter.WriteAttributeString("UserName", userName);
				xmlWriter.WriteAttributeString("Password", password);
				xmlWriter.WriteAttributeString("ADIFScheme", adifScheme);
				xmlWriter.WriteAttributeString("AsmName", asmName);
				xmlWriter.WriteAttributeString("AsmClass", asmClass);
				xmlWriter.WriteAttributeString("AsmMethod", asmMethod);
				xmlWriter.WriteAttributeString("Args", args);
				// Booleans are written in XmlConvert form, true or false, which ReadXml parses
				// back with XmlConvert.ToBoolean.
				xmlWriter.WriteAttributeString("Verbose", XmlConvert.ToString(bVerbose));
				xmlWriter.WriteAttributeString("WithoutCommit", XmlConvert.ToString(bWithoutCommit));
				xmlWriter.WriteAttributeString("Security", XmlConvert.ToString(bSecurity));
				xmlWriter.WriteAttributeString("Error", error);
				if (!string.IsNullOrEmpty(xmlData))
				{
					xmlWriter.WriteStartElement("XmlData");
				{
						// Written raw, not escaped, so xmlData must itself be well-formed XML for
						// the output to parse.
						xmlWriter.WriteRaw(xmlData);
				}
					xmlWriter.WriteEndElement();
				}
				// Empty XmlData and Log are omitted; when reading, the matching fields then keep
				// their prior values.
				if (!string.IsNullOrEmpty(logStr))
				{
					xmlWriter.WriteStartElement("Log");
						// The log goes in a CDATA section; ReadXml picks it up only when the first
						// node inside Log is CDATA.
						xmlWriter.WriteCData(logStr);
					xmlWriter.WriteEndElement();
				}
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
		}

		public string GetXmlString()
		{
			using (MemoryStream xmlStream = new MemoryStream())
			{
				AlfaXmlWriter xmlWriter = new AlfaXmlWriter(xmlStream, Encoding.UTF8);
				WriteXml(xmlWriter);
				// Flushes so the writer's buffered output reaches the stream before it is rewound
				// and read.
				xmlWriter.Flush();
				xmlStream.Position = 0;
				// The result includes the XML declaration written by WriteStartDocument.
				string str = new StreamReader(xmlStream, Encoding.UTF8).ReadToEnd();
				return str;
			}
		}

		public void CreateFromString(string aStr)
		{
			using (StringReader strReader = new StringReader(aStr))
			{
				using (XmlTextReader reader = new XmlTextReader(strReader))
				{
					// DTDs are refused, so a document that carries one throws instead of being
					// processed.
					reader.DtdProcessing = DtdProcessing.Prohibit;
					while (reader.Read())
					{
						//decoding
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								// Other elements are read past without effect.
								if (reader.Name == XMLTAG)
								{
									ReadXml(reader);
								}
								break;
							
							// Stops at the first end tag this loop sees. For a request with a Log
							// child, ReadXml returns on the Log end tag, and this loop then meets
							// the ImpExpRequest end tag.
							case XmlNodeType.EndElement:
								return;
						}
					}
				}
			}
		}

		public void ReadXml(XmlReader reader)
		{
    		string localName;
			// decoding attributes
			for (int iAttr = 0; iAttr < reader.AttributeCount; iAttr++)
			{
				reader.MoveToAttribute(iAttr);
				localName = reader.Name;
				
				switch(localName)
				{
					case "AppServerName":
						appServerName = reader.Value;
						break;
					
					case "UserName":
						userName = reader.Value;
						break;
					
					case "Password":
						password = reader.Value;
						break;
					
					case "ADIFScheme":
						adifScheme = reader.Value;
						break;
						
					case "AsmName":
						asmName = reader.Value;
						break;
					
					case "AsmClass":
						asmClass = reader.Value;
						break;
					
					// Both spellings set asmMethod; WriteXml emits only AsmMethod.
					case "AsmMetod":
					case "AsmMethod":
						asmMethod = reader.Value;
						break;
					
					case "Args":
						args = reader.Value;
						break;

					case "Error":
						error = reader.Value;
						break;
					
					case "Verbose":
						try
						{ 
							bVerbose = XmlConvert.ToBoolean(reader.Value);
						} 
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
						}
						break;
						
					case "WithoutCommit":
						try
						{  
							bWithoutCommit = XmlConvert.ToBoolean(reader.Value);
						}				
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
						}
						break;
					
					case "Security":
						try
						{ 
							bSecurity = XmlConvert.ToBoolean(reader.Value);
						}				
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
						}
						break;
				}
			}

			// Moves back from the last attribute to the element, so IsEmptyElement refers to the
			// element itself.
			reader.MoveToElement();
			// A self-closing request has no children to read.
			if (reader.IsEmptyElement) 
				return;

			//decoding
			bool skipRead = false;
			// After ReadInnerXml the reader already sits on the next node, so Read is skipped for
			// one pass; the EOF check ends the loop if ReadInnerXml reached the end.
			while ((skipRead && !reader.EOF) || reader.Read())
			{
				skipRead = false;
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						localName = reader.Name;
						switch (localName)
						{
							case "XmlData":
								// ReadInnerXml moves past the element, so the node after it is
								// handled without another Read.
								xmlData = reader.ReadInnerXml();
								skipRead = true;
								break;
							
							case "Log":
								// Only a CDATA node directly inside Log is taken; plain text
								// content leaves logStr unchanged.
								if (reader.Read() && reader.NodeType == XmlNodeType.CDATA)
								{
									logStr = reader.Value;
								}
								break;
						}
						break;
					
					// Returns at the first end tag met, which may be a child's end tag such as Log
					// rather than the request's own.
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

	};
}
