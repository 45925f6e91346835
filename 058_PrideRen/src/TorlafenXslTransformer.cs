/*
 * Applies an XSLT stylesheet to an XML file and produces HTML, either as a file on disk or as a
 * string in ResultHtml. The stylesheet comes from XslStream when it is set, otherwise from
 * XslFileName; constructors or properties supply these names before a generate call. GenerateHtml
 * fills ResultHtml: when an HTML file name is set it writes that file and reads it back, otherwise
 * it renders into memory. GenerateHtmlFile checks that all three inputs are defined and only
 * writes the file. Each call compiles the stylesheet again.
 */
using System.Xml.Xsl;
using System.Xml;
using System.IO;
using QuanoLix;
using AlfaCore;
using System.Text;

namespace PrideRen
{
	/// <summary>
	/// Summary description for TorlafenXslTransformer.
	/// </summary>
	public class AlfaXslTransformer
	{
		/// <summary>
		/// An empty string means unset: GenerateHtml chooses its output mode and GenerateHtmlFile
		/// validates by comparing with "", so a null name is not treated as unset.
		/// </summary>
		string xmlFileName = "";
		string xslFileName = "";
		string htmlFileName = "";
		/// <summary>
		/// When set, this stream takes precedence over xslFileName in both generate methods.
		/// </summary>
		Stream xslStream = null;
		/// <summary>
		/// Only GenerateHtml assigns this; GenerateHtmlFile leaves it as it was.
		/// </summary>
		string resultHtml = "";

		public AlfaXslTransformer()
		{

		}
		public AlfaXslTransformer(string anXmlFile, string anXslFile)
		{
			xmlFileName = anXmlFile;
			xslFileName = anXslFile;
		}
		public AlfaXslTransformer(string anXmlFile, Stream anXslStream)
		{
			xmlFileName = anXmlFile;
			xslStream = anXslStream;
		}
		public AlfaXslTransformer(string anXmlFile, string anXslFile, string anHtmlFile)
		{
			xmlFileName = anXmlFile;
			xslFileName = anXslFile;
			htmlFileName = anHtmlFile;
		}
		public AlfaXslTransformer(string anXmlFile, Stream anXslStream, string anHtmlFile)
		{
			xmlFileName = anXmlFile;
			xslStream = anXslStream;
			htmlFileName = anHtmlFile;
		}
		public string XmlFileName
		{
			set { xmlFileName = value; }
			get { return xmlFileName; }
		}
		public string XslFileName
		{
			set { xslFileName = value; }
			get { return xslFileName; }
		}
		public Stream XslStream
		{
			set { xslStream = value; }
			get { return xslStream; }
		}
		public string HtmlFileName
		{
			set { htmlFileName = value; }
			get { return htmlFileName; }
		}
		public string ResultHtml
		{
			get { return resultHtml; }
		}
		public void GenerateHtml()
		{
			// Cleared first, so a failing transform leaves ResultHtml empty instead of holding the
			// previous result.
			resultHtml = "";
			StreamReader reader = null;
			try
			{
				XslCompiledTransform xslComp = new XslCompiledTransform();

				if (xslStream != null)
				{
					using (XmlReader xslReader = new XmlTextReader(xslStream) { XmlResolver = null })
					{
						xslComp.Load(xslReader);
					}
				}
				else
				{
					xslComp.Load(xslFileName);
				}

				// File mode: the transform writes HtmlFileName, and the result string is then read
				// back from that file.
				if (htmlFileName != "")
				{
					xslComp.Transform(xmlFileName, htmlFileName);
					FileInfo fileInfo = new FileInfo(htmlFileName);
					reader = fileInfo.OpenText();
				}
				else
				{
                    // Memory mode: the output is written as UTF-8 into a memory stream, which is
                    // rewound to position 0 so the reader starts at the first byte.
                    MemoryStream htmlResultStream = new MemoryStream();
                    AlfaXmlWriter htmlWriter = new AlfaXmlWriter(htmlResultStream, Encoding.UTF8);
					xslComp.Transform(xmlFileName, htmlWriter);
					htmlResultStream.Seek(0, SeekOrigin.Begin);
					reader = new StreamReader(htmlResultStream);
				}
				resultHtml = reader.ReadToEnd();
			}
			finally { 
				// reader is still null if loading or transforming failed; closing it releases the
				// HTML file or the memory stream.
				if (reader != null)
				{
					reader.Close(); 
				}
			}
		}

		public void GenerateHtml(XmlTextReader xmlReader, XmlTextReader xslReader, XmlTextWriter htmlWriter)
		{
			resultHtml = "";
		}
		public void GenerateHtmlFile()
		{
			// Checks run in the order HTML, XSL, XML, so only the first missing input is reported;
			// the XSL check passes with either a name or a stream.
			if (htmlFileName == "")
			{
				throw new PrideRenException(Tr.Translate("The HTML file name has not been defined."));
			}
			if (xslFileName == "" && xslStream == null)
			{
				throw new PrideRenException(Tr.Translate("The XSL file name has not been defined."));
			}
			if (xmlFileName == "")
			{
				throw new PrideRenException(Tr.Translate("The XML file name has not been defined."));
			}
			XslCompiledTransform xslComp = new XslCompiledTransform();
			if (xslStream != null)
			{
				using (XmlReader xslReader = new XmlTextReader(xslStream) { XmlResolver = null })
				{
					xslComp.Load(xslReader);
				}
			}
			else
			{
				xslComp.Load(xslFileName);
			}
			// Writes the HTML file only; ResultHtml is not updated.
			xslComp.Transform(xmlFileName, htmlFileName);
		}
	}
}
