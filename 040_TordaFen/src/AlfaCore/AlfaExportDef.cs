using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Instance export definition, stored as one instance of the ALFA_INSTANCE_EXPORT_DEF class
	/// (NAME, COMMENTS, and the definition itself as XML in XMLDEF). It names the classes and
	/// queries whose instances are exported; a publication definition also names the handler
	/// (assembly, class, OnExport method) that writes the publication and the base class whose
	/// objects a user picks for it.
	/// </summary>
	public class AlfaExportDef
	{
		public static string AlfaClassName="ALFA_INSTANCE_EXPORT_DEF";
		public const string XMLTAG="AlfaExportDef";
		public const string BATCHJOB_XMLTAG="AlfaExportBatchJob";

		private AlfaReference reference=AlfaReference.Empty;
		private string name="";
		private string comment="";
		private string assemblyName="";
		private string assemblyClass="";
		private AlfaMethodArray methods=new AlfaMethodArray();
		private bool bPublication=false;
		private AlfaRenderFormat renderFormat=AlfaRenderFormat.Xml;
		private string xslFile="";
		private string configFile="";
		private string cssFile="";
		private bool bBGAsSvg=false;
		private bool bDiagramAsSvg=false;
		private string imageFormat="Png";
		private Size businessGraphicSize=Size.Empty;
		private string baseClass="";
		private string baseShowProps="";
		private string baseSelector="";
		private string baseProfile="";
		private string baseObjectView="";
		private List<AlfaExportClassDef> classDefs=new List<AlfaExportClassDef>();
		private List<AlfaExportQuery> queries=new List<AlfaExportQuery>();
		private AlfaExportHeader header=new AlfaExportHeader();

		public AlfaExportDef()
		{
		}

		public AlfaReference Reference
		{
			get { return reference; }
			set { reference=value; }
		}

		public string Name
		{
			get { return name; }
			set { name=value; }
		}

		public string Comment
		{
			get { return comment; }
			set { comment=value; }
		}

		public string AssemblyName
		{
			get { return assemblyName; }
			set { assemblyName=value; }
		}

		public string AssemblyClass
		{
			get { return assemblyClass; }
			set { assemblyClass=value; }
		}

		public AlfaMethodArray Methods
		{
			get { return methods; }
		}

		public bool IsPublication
		{
			get { return bPublication; }
			set { bPublication=value; }
		}

		public AlfaRenderFormat RenderFormat
		{
			get { return renderFormat; }
			set { renderFormat=value; }
		}

		public string XslFile
		{
			get { return xslFile; }
			set { xslFile=value; }
		}

		public string ConfigFile
		{
			get { return configFile; }
			set { configFile=value; }
		}

		public string CssFile
		{
			get { return cssFile; }
			set { cssFile=value; }
		}

		public bool RenderBusinessGraphicAsSvg
		{
			get { return bBGAsSvg; }
			set { bBGAsSvg=value; }
		}

		public bool RenderDiagramAsSvg
		{
			get { return bDiagramAsSvg; }
			set { bDiagramAsSvg=value; }
		}

		/// <summary>
		/// The name of the image format of the graphics not rendered as SVG (Png, Jpeg, Gif, Bmp).
		/// </summary>
		public string ImageFormat
		{
			get { return imageFormat; }
			set { imageFormat=value; }
		}

		/// <summary>
		/// Width and height of a business graphic, in millimetres.
		/// </summary>
		public Size BusinessGraphicSize
		{
			get { return businessGraphicSize; }
			set { businessGraphicSize=value; }
		}

		public string BaseClass
		{
			get { return baseClass; }
			set { baseClass=value; }
		}

		public string BaseShowProps
		{
			get { return baseShowProps; }
			set { baseShowProps=value; }
		}

		public string BaseSelector
		{
			get { return baseSelector; }
			set { baseSelector=value; }
		}

		public string BaseProfile
		{
			get { return baseProfile; }
			set { baseProfile=value; }
		}

		public string BaseObjectView
		{
			get { return baseObjectView; }
			set { baseObjectView=value; }
		}

		public List<AlfaExportClassDef> ClassDefs
		{
			get { return classDefs; }
		}

		public List<AlfaExportQuery> Queries
		{
			get { return queries; }
		}

		public AlfaExportHeader Header
		{
			get { return header; }
		}

		public AlfaExportClassDef FindClassDef(string aClassName)
		{
			for (int i=0; i<classDefs.Count; i++)
				if (classDefs[i].ClassName==aClassName) return classDefs[i];
			return null;
		}

		/// <summary>
		/// Reads the definition from its ALFA_INSTANCE_EXPORT_DEF instance. False when the
		/// instance holds no definition.
		/// </summary>
		public bool GetFromInstance(AlfaInstance anInst)
		{
			if (anInst==null) return false;
			string xml="";
			AlfaTextValue aTextValue=anInst.GetTextValue("XMLDEF");
			if (aTextValue!=null && aTextValue.Defined()) xml=aTextValue.ToString();
			if (xml=="") return false;
			ReadXml(xml);
			reference=anInst.Reference;
			AlfaStrValue aStrValue=anInst.GetStrValue("NAME");
			if (aStrValue!=null && aStrValue.Defined()) name=aStrValue.Datum;
			aTextValue=anInst.GetTextValue("COMMENTS");
			if (aTextValue!=null && aTextValue.Defined()) comment=aTextValue.ToString();
			return true;
		}

		/// <summary>
		/// Brings the definition up to the current model: class entries whose class is gone are
		/// dropped, and so are the properties their class no longer holds.
		/// </summary>
		public void Rescan(AlfaModelSource aMS)
		{
			for (int i=classDefs.Count-1; i>=0; i--)
				if (!classDefs[i].Rescan(aMS)) classDefs.RemoveAt(i);
		}

		/// <summary>
		/// Collects the instances to export into the header: those of the class entries (with
		/// the targets of their integrity references) and of the queries. A header that already
		/// names its instances (a publication's chosen objects) keeps them.
		/// </summary>
		public void Init(AlfaModelSource aMS)
		{
			Rescan(aMS);
			if (header.InstancesToExport.Count>0) return;
			for (int i=0; i<classDefs.Count; i++)
				classDefs[i].CollectInstances(aMS,header.InstancesToExport);
			for (int i=0; i<queries.Count; i++)
			{
				if (queries[i].Sql=="") continue;
				header.InstancesToExport.Adjoin(aMS.GetDataSet(queries[i].Sql).GetRowsReferences());
			}
		}

		/// <summary>
		/// The arguments of the batch job that writes a publication: the definition and the
		/// objects chosen for it. CreateFromXml reads them back.
		/// </summary>
		public static string CreateBatchJobXml(AlfaReference anExportDefRef, AlfaRefArray anInstances)
		{
			StringWriter sw=new StringWriter();
			XmlTextWriter writer=new XmlTextWriter(sw);
			writer.WriteStartElement(BATCHJOB_XMLTAG);
			writer.WriteAttributeString("ExportDef",anExportDefRef.ToString());
			writer.WriteAttributeString("Instances",anInstances.ToCommaString());
			writer.WriteEndElement();
			writer.Flush();
			return sw.ToString();
		}

		/// <summary>
		/// The definition a batch job's arguments name, with the chosen objects as the instances
		/// to export; null when the arguments name no definition.
		/// </summary>
		public static AlfaExportDef CreateFromXml(AlfaModelSource aMS, string anXml)
		{
			if (string.IsNullOrEmpty(anXml)) return null;
			AlfaReference defRef=AlfaReference.Empty;
			AlfaRefArray instances=new AlfaRefArray();
			XmlTextReader reader=new XmlTextReader(new StringReader(anXml));
			reader.DtdProcessing=DtdProcessing.Prohibit;
			reader.XmlResolver=null;
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType!=XmlNodeType.Element || reader.Name!=BATCHJOB_XMLTAG) continue;
					string s=reader.GetAttribute("ExportDef");
					if (!string.IsNullOrEmpty(s)) defRef=new AlfaReference(s);
					s=reader.GetAttribute("Instances");
					if (!string.IsNullOrEmpty(s)) instances.Set(s,',');
					break;
				}
			}
			finally
			{
				reader.Close();
			}
			if (defRef.IsEmpty) return null;
			AlfaInstance anInst=aMS.GetInstance(defRef);
			if (anInst==null) throw new AlfaCoreException(Tr.Translate("The export definition has not been found."));
			AlfaExportDef def=new AlfaExportDef();
			if (!def.GetFromInstance(anInst)) throw new AlfaCoreException(Tr.Translate("The export definition cannot be read."));
			def.Header.InstancesToExport.Set(instances);
			return def;
		}

		public void ReadXml(string anXml)
		{
			classDefs.Clear();
			queries.Clear();
			methods.Clear();
			XmlTextReader reader=new XmlTextReader(new StringReader(anXml));
			reader.DtdProcessing=DtdProcessing.Prohibit;
			reader.XmlResolver=null;
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType!=XmlNodeType.Element) continue;
					switch (reader.Name)
					{
						case XMLTAG:
							ReadAttributes(reader);
							break;
						case AlfaExportClassDef.XMLTAG:
							AlfaExportClassDef classDef=new AlfaExportClassDef();
							classDef.ReadXml(reader);
							classDefs.Add(classDef);
							break;
						case AlfaExportQuery.XMLTAG:
							AlfaExportQuery query=new AlfaExportQuery();
							query.ReadXml(reader);
							queries.Add(query);
							break;
						case AlfaMethod.XMLTAG:
							AlfaMethod mtd=new AlfaMethod();
							mtd.ReadXml(reader);
							methods.Add(mtd);
							break;
					}
				}
			}
			finally
			{
				reader.Close();
			}
		}

		private void ReadAttributes(XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string v=reader.Value;
				switch (reader.Name)
				{
					case "Name": name=v; break;
					case "AssemblyName": assemblyName=v; break;
					case "AssemblyClass": assemblyClass=v; break;
					case "IsPublication": bPublication=XmlConvert.ToBoolean(v); break;
					case "RenderFormat": renderFormat=(AlfaRenderFormat)Enum.Parse(typeof(AlfaRenderFormat),v); break;
					case "XslFile": xslFile=v; break;
					case "ConfigFile": configFile=v; break;
					case "CssFile": cssFile=v; break;
					case "RenderBusinessGraphicAsSvg": bBGAsSvg=XmlConvert.ToBoolean(v); break;
					case "RenderDiagramAsSvg": bDiagramAsSvg=XmlConvert.ToBoolean(v); break;
					case "ImageFormat": imageFormat=v; break;
					case "BusinessGraphicWidth": businessGraphicSize.Width=XmlConvert.ToInt32(v); break;
					case "BusinessGraphicHeight": businessGraphicSize.Height=XmlConvert.ToInt32(v); break;
					case "BaseClass": baseClass=v; break;
					case "BaseShowProps": baseShowProps=v; break;
					case "BaseSelector": baseSelector=v; break;
					case "BaseProfile": baseProfile=v; break;
					case "BaseObjectView": baseObjectView=v; break;
				}
			}
			reader.MoveToElement();
		}

	}
}
