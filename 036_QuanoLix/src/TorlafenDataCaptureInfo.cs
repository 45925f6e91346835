/*
 * Holds the data-capture settings and moves them to and from XML through IAlfaXmlSerializable.
 * ReadXml fills the five stored properties from named values, and WriteXml writes them in the same
 * order inside a DataCaptureInfo element. AQLEditor and NativeSqlEditor both read and write
 * TemplateQuery, trimming on set, so whichever is set last wins.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace QuanoLix
{
	public class AlfaDataCaptureInfo : IAlfaXmlSerializable
	{
		public const string XMLTAG = "DataCaptureInfo";
		public string XmlElementTag { get { return XMLTAG; } }

		public bool EnableDataCaptureTemplateCreate { get; set; }

		/// <summary>
		/// This default holds until ReadXml replaces it with the value that was read.
		/// </summary>
		public string ApplyTo { get; set; } = "SingleSelection";

		public string TemplateQuery { get; set; } = "";

		public bool EnableDataCaptureUpload { get; set; }

		public string DataCaptureTemplateStatusReport { get; set; } = "";

		public string AQLEditor
		{
			get => TemplateQuery;
			set => TemplateQuery = value.Trim();
		}

		public string NativeSqlEditor
		{
			get => TemplateQuery;
			set => TemplateQuery = value.Trim();
		}

		public void ReadXml( XmlReader xmlReader )
		{
			EnableDataCaptureTemplateCreate = XmlSerializableUtils.GetBoolean( xmlReader, "EnableDataCaptureTemplateCreate", false );
			ApplyTo = XmlSerializableUtils.GetString( xmlReader, "ApplyTo" );
			TemplateQuery = XmlSerializableUtils.GetString( xmlReader, "TemplateQuery" );
			EnableDataCaptureUpload = XmlSerializableUtils.GetBoolean( xmlReader, "EnableDataCaptureUpload", false );
			DataCaptureTemplateStatusReport = XmlSerializableUtils.GetString( xmlReader, "DataCaptureTemplateStatusReport" );
		}

		public void WriteXml( AlfaXmlWriter xmlWriter )
		{
			// The start tag is written before the values and closed after them. The value names
			// match the ones ReadXml looks up.
			xmlWriter.WriteStartElement( XMLTAG );

			XmlSerializableUtils.WriteBoolean( xmlWriter, "EnableDataCaptureTemplateCreate", EnableDataCaptureTemplateCreate );
			XmlSerializableUtils.WriteString( xmlWriter, "ApplyTo", ApplyTo, false);
			XmlSerializableUtils.WriteString( xmlWriter, "TemplateQuery", TemplateQuery, false );
			XmlSerializableUtils.WriteBoolean( xmlWriter, "EnableDataCaptureUpload", EnableDataCaptureUpload );
			XmlSerializableUtils.WriteString( xmlWriter, "DataCaptureTemplateStatusReport", DataCaptureTemplateStatusReport, false );

			xmlWriter.WriteEndElement();
		}
	}
}
