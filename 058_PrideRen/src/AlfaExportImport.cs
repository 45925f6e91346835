using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Instance export and import: an export writes the instances an export definition collects,
	/// with the properties its class entries name, to an XML file that starts with the export
	/// header; an import reads such a file back into the model source, as the header's import type
	/// says. The publication handlers derive from it and write their own XML.
	/// </summary>
	public class AlfaExportImport
	{
		public const string XMLTAG="AlfaXMLExport";
		public const string FILETYPE="AlfaInstanceExport";

		protected AlfaModelSource ms;
		protected PORenderSettings renderSettings=new PORenderSettings();
		protected string publicationFile="";

		public AlfaExportImport(AlfaModelSource aMS)
		{
			ms=aMS;
		}

		/// <summary>
		/// Writes the instances of the definition's header to its output file.
		/// </summary>
		public virtual void ExportToFile(AlfaExportDef anExportDef)
		{
			AlfaExportHeader header=anExportDef.Header;
			if (string.IsNullOrEmpty(header.OutputFile))
				throw new AlfaCoreException(Tr.Translate("The output file is not defined."));
			FileStream fs=null;
			try
			{
				fs=new FileInfo(header.OutputFile).Create();
				AlfaXmlWriter wr=new AlfaXmlWriter(fs,Encoding.UTF8);
				wr.Formatting=Formatting.Indented;
				wr.WriteStartElement(XMLTAG);
				ExportFileType(wr);
				header.WriteXml(wr);
				AlfaRefArray refs=header.InstancesToExport;
				for (int i=0; i<refs.Count; i++)
				{
					// References that no longer resolve to an instance are skipped.
					AlfaInstance inst=ms.GetInstance(refs[i]);
					if (inst==null) continue;
					AlfaExportClassDef classDef=anExportDef.FindClassDef(inst.Class.Name);
					if (classDef==null || classDef.Class==null)
					{
						classDef=new AlfaExportClassDef();
						classDef.ClassName=inst.Class.Name;
						classDef.Rescan(ms);
					}
					inst.WriteXml(wr,classDef.GetPropertiesToWrite(),true);
				}
				wr.WriteEndElement();
				wr.Flush();
			}
			finally
			{
				if (fs!=null) fs.Close();
			}
		}

		/// <summary>
		/// Marks the root element with the kind of file it is.
		/// </summary>
		protected void ExportFileType(AlfaXmlWriter wr)
		{
			wr.WriteAttributeString("FileType",FILETYPE);
		}

		/// <summary>
		/// Reads the header of an export file; a file that is no instance export is refused.
		/// </summary>
		public static AlfaExportHeader ReadHeaderFromFile(string aFileName)
		{
			XmlTextReader reader=CreateReader(aFileName);
			try
			{
				bool bRoot=false;
				while (reader.Read())
				{
					if (reader.NodeType!=XmlNodeType.Element) continue;
					if (!bRoot)
					{
						if (reader.Name!=XMLTAG || reader.GetAttribute("FileType")!=FILETYPE) break;
						bRoot=true;
						continue;
					}
					if (reader.Name!=AlfaExportHeader.XMLTAG) break;
					AlfaExportHeader header=new AlfaExportHeader();
					header.ReadXml(reader);
					return header;
				}
			}
			finally
			{
				reader.Close();
			}
			throw new AlfaCoreException(string.Format(Tr.Translate("The file {0} is not an instance export file."),aFileName));
		}

		/// <summary>
		/// Takes the instances of an export file into the model source in one transaction. An
		/// instance is known by its GUID: eSubstitute writes the file's values over those of the
		/// instance with the same GUID, eMerge fills only its empty values, eNew always creates a
		/// new instance. An instance the repository does not hold yet is created with the file's
		/// GUID.
		/// </summary>
		public void ImportInstancesFromFile(AlfaExportHeader aHeader, string aFileName)
		{
			AlfaInstanceGuidManager guidManager=new AlfaInstanceGuidManager(ms);
			XmlTextReader reader=CreateReader(aFileName);
			ms.StartInMemoryTransaction(true);
			bool bDone=false;
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType==XmlNodeType.Element && reader.Name=="AlfaInstance")
						ImportInstance(reader,aHeader.InstImportType,guidManager);
				}
				bDone=true;
			}
			finally
			{
				reader.Close();
				ms.EndInMemoryTransaction(bDone,false);
			}
		}

		private void ImportInstance(XmlReader reader, AlfaInstImportType anImportType, AlfaInstanceGuidManager aGuidManager)
		{
			string className=reader.GetAttribute("ClassName");
			string guid=reader.GetAttribute("Guid") ?? "";
			AlfaClass aClass=ms.FindClassByName(className);
			if (aClass==null) throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class {0}"),className));

			AlfaInstance inst=null;
			bool bExisting=false;
			if (anImportType!=AlfaInstImportType.eNew && guid!="")
			{
				AlfaReference existingRef=aGuidManager.GetReferenceByGuid(aClass,guid);
				if (!existingRef.IsEmpty)
				{
					AlfaInstRef iRef=new AlfaInstRef(existingRef);
					ms.GetInstanceForUpdate(iRef);
					inst=iRef.Instance;
					bExisting=inst!=null;
				}
			}
			if (inst==null)
			{
				inst=ms.CreateInstance(aClass);
				if (anImportType!=AlfaInstImportType.eNew && guid!="")
					inst.Guid=guid;
			}
			bool bFillEmptyOnly=bExisting && anImportType==AlfaInstImportType.eMerge;

			if (reader.IsEmptyElement) return;
			while (reader.Read())
			{
				if (reader.NodeType==XmlNodeType.EndElement && reader.Name=="AlfaInstance") return;
				if (reader.NodeType!=XmlNodeType.Element || reader.Name!="AlfaPropertyValue") continue;
				string propName=reader.GetAttribute("Name");
				string typeName=reader.GetAttribute("Type");
				if (string.IsNullOrEmpty(typeName))
					throw new AlfaCoreException(Tr.Translate("Unknown AlfaValue type."));
				AlfaValue val=AlfaValue.MakeValue((AlfaValueType)Enum.Parse(typeof(AlfaValueType),typeName));
				val.ReadXmlDatum(reader);
				reader.MoveToElement();
				// Values of properties the class does not hold are read and dropped.
				AlfaValue oVal=inst.GetValue(propName);
				if (oVal==null) continue;
				if (bFillEmptyOnly && oVal.Defined()) continue;
				oVal.Set(val);
				oVal.SetChanged();
			}
		}

		/// <summary>
		/// Writes the given properties of an instance (paths such as Owner.Name too), one
		/// Property element each with the property's caption and its value as text.
		/// </summary>
		protected void PublishInstance(AlfaXmlWriter wr, AlfaInstance anInst, AlfaStrArray aProps)
		{
			AlfaRefArray refs=new AlfaRefArray();
			refs.Add(anInst.Reference);
			AlfaDataSet ds=ms.GetDataSet(refs,aProps.ToCommaString());
			if (ds.Count==0) return;
			for (int i=0; i<aProps.Count; i++)
			{
				wr.WriteStartElement("Property");
				wr.WriteAttributeString("Name",aProps[i]);
				wr.WriteString(ds.GetString(0,aProps[i]));
				wr.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes a data set under a caption, as the data set writes itself.
		/// </summary>
		protected void PublishDataSet(AlfaXmlWriter wr, AlfaDataSet aDataSet, string aCaption)
		{
			wr.WriteStartElement("Table");
			wr.WriteAttributeString("Caption",aCaption);
			aDataSet.WriteXml(wr);
			wr.WriteEndElement();
		}

		/// <summary>
		/// Replaces the euro sign, some umlauts and ß with ASCII spellings ("Größe" becomes
		/// "Groesse"), as PublicationManager does before the text goes into the XML.
		/// </summary>
		protected string Encode(string aStr)
		{
			aStr=aStr.Replace("€","Euro");
			aStr=aStr.Replace("Ä","Ae");
			aStr=aStr.Replace("ä","ae");
			aStr=aStr.Replace("Ö","Oe");
			aStr=aStr.Replace("ö","oe");
			aStr=aStr.Replace("Ü","Ue");
			aStr=aStr.Replace("ü","ue");
			aStr=aStr.Replace("ß","ss");
			return aStr;
		}

		/// <summary>
		/// Writes a rendered presentation object under a caption: a data set as its export text in
		/// CDATA, any other object as one AlfaViewExport per image file of the export, each holding
		/// a WordprocessingML picture (embedded binData, 700pt wide, height in the image's aspect
		/// ratio), as the publication handlers write them.
		/// </summary>
		protected void RenderPresentationObject(AlfaXmlWriter wr, IPresentationObject aPresObj, POXmlExportInfo anInfo, string aCaption)
		{
			if (aPresObj is AlfaPresentationDataSet)
			{
				WriteViewExport(wr, aPresObj, aCaption, anInfo.Text);
				return;
			}
			foreach (string fileName in anInfo.ExternalFiles)
			{
				FileInfo file=new FileInfo(fileName);
				string shapeId=Path.GetFileNameWithoutExtension(file.Name);
				string imgSrc="wordml://"+file.Name;
				int height;
				using (System.Drawing.Image img=System.Drawing.Image.FromFile(fileName))
					height=(int)(img.Height*(700f/img.Width));
				StringWriter pict=new StringWriter();
				// Without namespace checking: the WordprocessingML prefixes are declared by the
				// document the XSL writes, not by this fragment.
				using (XmlTextWriter xtw=new XmlTextWriter(pict) { Namespaces=false })
				{
					xtw.WriteStartElement("w:p");
					xtw.WriteStartElement("w:r");
					xtw.WriteStartElement("w:pict");
					xtw.WriteStartElement("v:shapetype");
					xtw.WriteAttributeString("id",shapeId+"_Type");
					xtw.WriteStartElement("o:lock");
					xtw.WriteAttributeString("v:ext","edit");
					xtw.WriteAttributeString("aspectratio","t");
					xtw.WriteEndElement();
					xtw.WriteEndElement();
					xtw.WriteStartElement("w:binData");
					xtw.WriteAttributeString("w:name",imgSrc);
					xtw.WriteString(Convert.ToBase64String(File.ReadAllBytes(fileName)));
					xtw.WriteEndElement();
					xtw.WriteStartElement("v:shape");
					xtw.WriteAttributeString("id",shapeId+"_shape");
					xtw.WriteAttributeString("type","#"+shapeId+"_Type");
					xtw.WriteAttributeString("style","width:700pt;height:"+height.ToString()+"pt");
					xtw.WriteStartElement("v:imagedata");
					xtw.WriteAttributeString("src",imgSrc);
					xtw.WriteEndElement();
					xtw.WriteEndElement();
					xtw.WriteEndElement();
					xtw.WriteEndElement();
					xtw.WriteEndElement();
				}
				WriteViewExport(wr, aPresObj, aCaption, pict.ToString());
			}
		}

		private static void WriteViewExport(AlfaXmlWriter wr, IPresentationObject aPresObj, string aCaption, string aContent)
		{
			wr.WriteStartElement("AlfaViewExport");
			wr.WriteAttributeString("Name",aCaption);
			wr.WriteAttributeString("Type",aPresObj.GetType().ToString());
			wr.WriteCData(aContent);
			wr.WriteEndElement();
		}

		/// <summary>
		/// A temporary instance of a context class, for the views a publication renders.
		/// </summary>
		protected AlfaInstance CreateContextInstance(string aClassName)
		{
			AlfaClass aClass=ms.FindClassByName(aClassName);
			if (aClass==null) throw new AlfaCoreException(string.Format(Tr.Translate("Cannot find the class {0}"),aClassName));
			return ms.CreateTmpInstance(aClass);
		}

		/// <summary>
		/// Turns the written publication file into a Word XML document with the definition's XSL
		/// file from the document explorer (SYSTEM\XSL); the document stands beside the
		/// publication file. Without an XSL file nothing is converted.
		/// </summary>
		protected void ConvertXml2WordXml(AlfaExportDef anExportDef)
		{
			if (anExportDef.XslFile=="") return;
			string dir=Path.GetDirectoryName(publicationFile);
			string xslFile=Path.Combine(dir,anExportDef.XslFile);
			ms.DocManager.DownloadDocument(AlfaDocMan.RootFolder+@"\SYSTEM\XSL\"+anExportDef.XslFile,xslFile);
			XslCompiledTransform xslt=new XslCompiledTransform();
			xslt.Load(xslFile);
			xslt.Transform(publicationFile,Path.Combine(dir,Path.GetFileNameWithoutExtension(publicationFile)+".doc.xml"));
			File.Delete(xslFile);
		}

		/// <summary>
		/// Packs the files of the publication's folder into a zip of that name in the same folder;
		/// returns the zip's full name.
		/// </summary>
		public string CreatePublicationZip(AlfaExportDef anExportDef, string aZipFileName)
		{
			string dir=Path.GetDirectoryName(anExportDef.Header.OutputFile);
			string zipFile=Path.Combine(dir,aZipFileName);
			using (ZipArchive zip=ZipFile.Open(zipFile,ZipArchiveMode.Create))
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					if (file==zipFile) continue;
					zip.CreateEntryFromFile(file,Path.GetFileName(file));
				}
			}
			return zipFile;
		}

		/// <summary>
		/// The document folder that holds the user's publications.
		/// </summary>
		public AlfaReference GetUserPublicationFolder()
		{
			using (AlfaPublicationGenerator generator=new AlfaPublicationGenerator(ms))
				return generator.GetUserPublicationFolder();
		}

		private static XmlTextReader CreateReader(string aFileName)
		{
			XmlTextReader reader=new XmlTextReader(aFileName);
			reader.DtdProcessing=DtdProcessing.Prohibit;
			reader.XmlResolver=null;
			return reader;
		}

		/// <summary>
		/// A new folder of its own under the temporary folder, for the files of one export.
		/// </summary>
		public static string CreateTmpExportDir()
		{
			string dir=Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath,AlfaGuid.New());
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static void DeleteTmpExportDir(string aDir)
		{
			if (!string.IsNullOrEmpty(aDir) && Directory.Exists(aDir))
				Directory.Delete(aDir,true);
		}
	}
}
