using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Header of an instance export file: which instances an export writes, the file it writes to,
	/// and how an import takes the instances in. It stands first in the file, so an import reads it
	/// before any instance.
	/// </summary>
	public class AlfaExportHeader
	{
		public const string XMLTAG="ExportHeader";
		private string outputFile="";
		private bool bFullDatabase=false;
		private AlfaInstImportType instImportType=AlfaInstImportType.eSubstitute;
		private AlfaRefArray instancesToExport=new AlfaRefArray();

		public AlfaExportHeader()
		{
		}

		public string OutputFile
		{
			get { return outputFile; }
			set { outputFile=value; }
		}

		public bool FullDatabase
		{
			get { return bFullDatabase; }
			set { bFullDatabase=value; }
		}

		public AlfaInstImportType InstImportType
		{
			get { return instImportType; }
			set { instImportType=value; }
		}

		public AlfaRefArray InstancesToExport
		{
			get { return instancesToExport; }
		}

		/// <summary>
		/// The instance list is not written: the file holds the instances themselves.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			writer.WriteAttributeString("FullDatabase",XmlConvert.ToString(bFullDatabase));
			writer.WriteAttributeString("InstImportType",instImportType.ToString());
			writer.WriteEndElement();
		}

		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name=="FullDatabase")
					bFullDatabase=XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name=="InstImportType")
					instImportType=(AlfaInstImportType)Enum.Parse(typeof(AlfaInstImportType),reader.Value);
			}
			reader.MoveToElement();
		}
	}
}
