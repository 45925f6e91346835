/*
 * Drives the import of an AML XML document into the model source and defines the remaining reader
 * classes. ReadFromFile parses the AML element into an ArisAML tree. CreateClasses collects class
 * shapes and adds any missing classes and properties under ARIS_CLASS. CreateInstances creates
 * records for groups, definitions and connections inside an in-memory transaction, and
 * CreateDiagrams creates one diagram record per model. These steps share the aml tree and one
 * ArisImportContext, and each later step relies on state that the earlier ones left there.
 * ArisObjectBase supplies the common attribute and child-element reading that the definition,
 * connection and group classes build on. The pen, brush and shape readers parse graphic objects,
 * converting colours with Translate2Color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class ARIS_Integrator
	{
		private AlfaModelSource ms;
		/// <summary>
		/// Tree read by ReadFromFile. It stays null when the file has no AML element, and GetReport
		/// then returns a placeholder.
		/// </summary>
		private ArisAML aml = null;
		/// <summary>
		/// Lookup tables shared by every import step of this integrator: the classes found, ids
		/// mapped to record references, and model ids mapped to diagram references.
		/// </summary>
		private ArisImportContext impCntx = new ArisImportContext();
		
		public ARIS_Integrator(AlfaModelSource aMS)
		{
			this.ms = aMS;
		}
		
		/// <summary>
		/// Deletes every row of each direct child class of ARIS_CLASS, and of ARIS_Diagram, using
		/// native SQL. The class definitions themselves stay in place, and a missing class is
		/// skipped.
		/// </summary>
		public void ClearModel()
		{
			AlfaClass arisRoot = ms.FindClassByName("ARIS_CLASS");
			if (arisRoot != null)
			{
				for (int i = 0; i < arisRoot.Children.Count; i++)
				{
					AlfaClass ch = arisRoot.Children[i];
					string sqlCmd = String.Format("DELETE FROM {0}", ch.TechName);
					ms.ExecuteNativeSqlDirect(sqlCmd, true);
				}
			}
			
			arisRoot = ms.FindClassByName("ARIS_Diagram");
			if (arisRoot != null)
			{
				string sqlCmd = String.Format("DELETE FROM {0}", arisRoot.TechName);
				ms.ExecuteNativeSqlDirect(sqlCmd, true);
			}
		}
		
		/// <summary>
		/// Scans for the first AML element and hands the reader to ArisAML, which consumes it up to
		/// its own end tag. The stream is closed in finally, even when parsing throws.
		/// </summary>
		public void ReadFromFile(string aFileName)
		{
			FileInfo fi = new FileInfo(aFileName);
			FileStream fs = null;
			XmlTextReader rdr = null;
			try
			{
				fs = fi.OpenRead();
				rdr = new XmlTextReader(fs);
				// With no resolver, external references such as DTDs are not fetched while
				// reading.
				rdr.XmlResolver = null;
				
				while (rdr.Read())
				{
					switch (rdr.NodeType)
					{
						case XmlNodeType.Element:
							if (rdr.Name == "AML") 
							{
								this.aml = new ArisAML();
								this.aml.ReadXml(rdr);
							}
							break;
						// Stops at the first end tag reached outside the AML element.
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}
		
		/// <summary>
		/// Returns a text dump of every root group, indented by eight spaces per nesting level.
		/// </summary>
		public string GetReport()
		{
			if (aml == null)
				return "no AML";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < aml.Groups.Count; i++)
			{
				aml.Groups[i].GetReport(sb, 0);
				sb.AppendLine();
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Turns a six-digit hex string into a colour by swapping its first and last byte pairs.
		/// For example, 0000FF becomes #FF0000 and 123456 becomes #563412. Null, empty, or any
		/// length other than six gives Transparent, as does a string that ColorTranslator rejects.
		/// </summary>
		public static Color Translate2Color(string aStr)
		{
			if (String.IsNullOrEmpty(aStr) || aStr.Length != 6)
				return Color.Transparent;
			
			string s = "#";
			s += aStr[4];
			s += aStr[5];
			s += aStr[2];
			s += aStr[3];
			s += aStr[0];
			s += aStr[1];
			
			try
			{
				return ColorTranslator.FromHtml(s);
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex, false, "Translate2Color", "C:\\a\\1\\s\\Core\\TordaFen\\ARIS_Integrator.cs", 127);
				return Color.Transparent;
			}
		}

		/// <summary>
		/// Rebuilds ClassHash from scratch by walking every root group. ReadFromFile must have set
		/// aml first.
		/// </summary>
		public void GetClasses()
		{
			impCntx.ClassHash.Clear();
			for (int i = 0; i < aml.Groups.Count; i++)
			{
				aml.Groups[i].GetClasses(impCntx);
			}
		}
		
		/// <summary>
		/// Makes sure the model has a child class of ARIS_CLASS for every collected type. Each
		/// class gets ARIS_ID, ARIS_GUID, ARIS_GROUP and ARIS_MODELS, plus one property per
		/// attribute name. Existing classes and properties are left as they are, so a rerun only
		/// adds what is missing. The class model is saved once, at the end, and only if something
		/// was added.
		/// </summary>
		public void CreateClasses()
		{
			GetClasses();
			AlfaClass arisRoot = ms.FindClassByName("ARIS_CLASS");
			// Without the ARIS_CLASS root no class can be attached, so the import stops here.
			if (arisRoot == null)
				throw new AlfaCoreException(Tr.Translate("Class 'ARIS_CLASS' has not been found"));
			bool needSave = false;
			IDictionaryEnumerator en = impCntx.ClassHash.GetEnumerator();
			while (en.MoveNext())
			{
				ArisClass ac = en.Value as ArisClass;
				AlfaClass cac = ms.FindClassByName(ac.Name);
				if (cac == null)
				{
					// The new class gets the type name as both its name and its table name, and
					// ArisObjDef.CreateInstance finds it by that name.
					cac = ms.ExpandManager.ClassModelManager.CreateChildClass(arisRoot.Name, ac.Name);
					cac.TechName = ac.Name;
					cac.CaptionRealValue = ArisHelper.GetTypeName(ac.Name);
					cac.Accessibility = AlfaAccessibility.Edit;
					cac.Visibility = Visibility.Visible;
					needSave = true;
				}
				
				AlfaProperty ap = cac.GetProperty("ARIS_ID");
				if (ap == null)
				{
					ms.ExpandManager.ClassModelManager.CreateProperties(cac, "ARIS_ID");
					ap = cac.GetProperty("ARIS_ID");
					ap.TechName = "ARIS_ID";
					ap.Type = AlfaValueType.String;
					ap.Size = 64;
					needSave = true;
				}
				ap = cac.GetProperty("ARIS_GUID");
				if (ap == null)
				{
					ms.ExpandManager.ClassModelManager.CreateProperties(cac, "ARIS_GUID");
					ap = cac.GetProperty("ARIS_GUID");
					ap.TechName = "ARIS_GUID";
					ap.Type = AlfaValueType.String;
					ap.Size = 64;
					needSave = true;
				}
				ap = cac.GetProperty("ARIS_GROUP");
				if (ap == null)
				{
					ms.ExpandManager.ClassModelManager.CreateProperties(cac, "ARIS_GROUP");
					ap = cac.GetProperty("ARIS_GROUP");
					ap.TechName = "ARIS_GROUP";
					ap.Caption = "Group";
					// A reference property whose type info names ARIS_GROUP, so records can point
					// at their group record.
					ap.Type = AlfaValueType.Reference;
					ap.TypeInfo.Add("ARIS_GROUP");
					needSave = true;
				}
				ap = cac.GetProperty("ARIS_MODELS");
				if (ap == null)
				{
					ms.ExpandManager.ClassModelManager.CreateProperties(cac, "ARIS_MODELS");
					ap = cac.GetProperty("ARIS_MODELS");
					ap.TechName = "ARIS_MODELS";
					ap.Caption = "Models";
					// Text type, because the value is a space-separated list of model ids of any
					// length.
					ap.Type = AlfaValueType.Text;
					needSave = true;
				}
				
				IDictionaryEnumerator en2 = ac.Properties.GetEnumerator();
				while (en2.MoveNext())
				{
					ArisProperty aprop = en2.Value as ArisProperty;
					// Attribute names that start with a digit are not turned into properties, and
					// CreateInstance then drops their values.
					if (Char.IsDigit(aprop.Name[0]))
						continue;	// disable unnamed attr
					ap = cac.GetProperty(aprop.Name);
					if (ap == null)
					{
						ms.ExpandManager.ClassModelManager.CreateProperties(cac, aprop.Name);
						ap = cac.GetProperty(aprop.Name);
						ap.TechName = aprop.Name;
						ap.Caption = ArisHelper.GetTypeName(aprop.Name);;
						// The size comes from GetClasses as the longest value plus one, and one
						// more is added here. A longest value of 20 characters therefore gives a
						// String of size 22. Sizes of 1000 or more use the Text type instead.
						if (aprop.Size < 1000)
						{
							ap.Type = AlfaValueType.String;
							ap.Size = aprop.Size + 1;
						}
						else
							ap.Type = AlfaValueType.Text;
						needSave = true;
					}					
				}
			}
			
			// CheckBeforeSave runs before SaveIntoDatabase, and both run only when at least one
			// class or property was created.
			if (needSave)
			{
				ms.ExpandManager.ClassModelManager.CheckBeforeSave();
				ms.ExpandManager.ClassModelManager.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// Creates records for all groups, definitions and connections. ClassHash must already be
		/// filled by CreateClasses or GetClasses, because only the classes listed there are
		/// preloaded.
		/// </summary>
		public void CreateInstances()
		{
			AlfaClass modelClass = null;
			// Preloads InstHash with an ARIS_ID-to-reference entry for every existing record. Ids
			// already imported are then reused instead of created twice, so a second import of the
			// same file adds nothing for them.
			IDictionaryEnumerator en = impCntx.ClassHash.GetEnumerator();
			while (en.MoveNext())
			{
				ArisClass ac = en.Value as ArisClass;
				modelClass = ms.FindClassByName(ac.Name);
				if (modelClass != null)
				{
					string sqlCmd = String.Format("SELECT ARIS_ID,REFSTR FROM {0}", modelClass.TechName);
					AlfaDataSet ds = ms.GetDataSetSql(sqlCmd);
					for (int i = 0; i < ds.Count; i++)
						impCntx.InstHash[ds.GetString(i, "ARIS_ID")] = ds.GetReference(i, "REFSTR");
				}
			}
			
			modelClass = ms.FindClassByName("ARIS_CXN");
			if (modelClass != null)
			{
				string sqlCmd = String.Format("SELECT ARIS_ID,REFSTR FROM {0}", modelClass.TechName);
				AlfaDataSet ds = ms.GetDataSetSql(sqlCmd);
				for (int i = 0; i < ds.Count; i++)
					impCntx.InstHash[ds.GetString(i, "ARIS_ID")] = ds.GetReference(i, "REFSTR");
			}
			
			modelClass = ms.FindClassByName("ARIS_Diagram");
			if (modelClass != null)
			{
				string sqlCmd = String.Format("SELECT ARIS_ID,REFSTR FROM {0}", modelClass.TechName);
				AlfaDataSet ds = ms.GetDataSetSql(sqlCmd);
				for (int i = 0; i < ds.Count; i++)
					impCntx.InstHash[ds.GetString(i, "ARIS_ID")] = ds.GetReference(i, "REFSTR");
			}
			
			// Records are collected in memory and committed only if both passes finish. An
			// exception leaves needCommit false, so EndInMemoryTransaction discards them.
			ms.StartInMemoryTransaction(true);
			bool needCommit = false;
			try
			{
				// All instances across all root groups are created before any relation, because a
				// connection may target a definition in a later group.
				for (int i = 0; i < aml.Groups.Count; i++)
				{
					ArisGroup ag = aml.Groups[i];
					ag.CreateInstances(ms, AlfaReference.Empty, impCntx);
				}
				for (int i = 0; i < aml.Groups.Count; i++)
				{
					ArisGroup ag = aml.Groups[i];
					ag.CreateRelations(ms, impCntx);
				}
				needCommit = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(needCommit, false);
			}
		}
		
		/// <summary>
		/// Creates one ARIS_Diagram record per model, then fills in each diagram's content. Nothing
		/// happens when there are no models or no ARIS_Diagram class.
		/// </summary>
		public void CreateDiagrams()
		{
			List<ArisModel> models = new List<ArisModel>();
			for (int i = 0; i < aml.Groups.Count; i++)
			{
				ArisGroup ag = aml.Groups[i];
				ag.GetAllModels(models);
			}
			
			AlfaClass cac = ms.FindClassByName("ARIS_Diagram");
			if (models.Count > 0 && cac != null)
			{
				// Reserves a block of ids and hands them out consecutively. If the returned id is
				// 100 and there are three models, the models get 100, 101 and 102.
				int instId = ms.ReserveInstanceId(cac, models.Count + 1);
				for (int i = 0; i < models.Count; i++)
				{
					models[i].Reference = new AlfaReference(cac.Id, instId++, 0);
					// Every model's reference is in ModelHash before the group walk below builds
					// any diagram content.
					impCntx.ModelHash[models[i].ArisId] = models[i].Reference;
					models[i].CreateDiagramInstance(ms, impCntx);
				}
				
				for (int i = 0; i < aml.Groups.Count; i++)
				{
					ArisGroup ag = aml.Groups[i];
					ag.CreateDiagrams(ms, impCntx);
				}
			}
		}
	}
	
	/// <summary>
	/// Holds the Database and Group children of the AML element in document order.
	/// </summary>
	public class ArisAML
	{
		private List<ArisDatabase> databases = new List<ArisDatabase>();
		private List<ArisGroup> groups = new List<ArisGroup>();
		
		public ArisAML()
		{
		}
		
		public List<ArisGroup> Groups
		{
			get { return this.groups; }
		}
		
		/// <summary>
		/// Called with the reader on the AML start tag. Child elements other than Database and
		/// Group are not consumed, so the loop walks into them node by node. End tags met there are
		/// passed over until the AML end tag is reached.
		/// </summary>
		public void ReadXml(XmlReader rd)
		{
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						switch (rd.Name)
						{
							case "Database":
								ArisDatabase db = new ArisDatabase();
								db.ReadXml(rd);
								databases.Add(db);
								break;
							case "Group":
								ArisGroup ag = new ArisGroup();
								ag.ReadXml(rd);
								groups.Add(ag);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						if (rd.Name == "AML")
							return; 
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// One attribute of an AML object: its type name from AttrDef.Type and its text value.
	/// </summary>
	public class ArisAttribute
	{
		private string name = "";
		private string caption = "";
		private string value = "";
		private int language = 1031;
		
		public ArisAttribute()
		{
		}
		
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		
		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}
		
		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
		
		public int Language
		{
			get { return language; }
			set { language = value; }
		}

		/// <summary>
		/// The name comes from AttrDef.Type and the value from the AttrValue child. The value is
		/// read through a subtree reader, so ReadAttrValue cannot run past that element.
		/// </summary>
		public void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				if (rd.Name == "AttrDef.Type")
				{
					name = rd.Value.Trim();
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						if (rd.Name == "AttrValue")
						{
							rd.MoveToElement();
							using (XmlReader rdr = rd.ReadSubtree())
							{
								value = ReadAttrValue(rdr);
							}
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		
		/// <summary>
		/// Collects the TextValue attribute of each PlainText element and each text node, joined
		/// with single spaces. Two PlainText elements holding one and two give "one two".
		/// </summary>
		protected string ReadAttrValue(XmlReader rd)
		{
			AlfaStrArray sb = new AlfaStrArray();
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.Element)
				{
					if (rd.Name == "PlainText")
					{
						rd.MoveToElement();
						string s = rd.GetAttribute("TextValue");
						if (s != "")
							sb.Add(s);
					}
				}
				else if (rd.NodeType == XmlNodeType.Text)
				{
					sb.Add(rd.Value);
				}
				else if (rd.NodeType == XmlNodeType.EndElement && rd.Name == "AttrValue")
				{
					break;
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return sb.ToString(" ");
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.EndElement)
					return sb.ToString(" ");
			}
			return sb.ToString(" ");
		}
	}

	/// <summary>
	/// Common base for parsed AML objects: ids, type and symbol numbers, attributes keyed by name,
	/// and lists of nested definitions. ReadXml maps the id and type attributes of several element
	/// kinds onto the same fields.
	/// </summary>
	public class ArisObjectBase : IComparable
	{
		protected string arisId = "";
		protected string arisGuid = "";
		protected string typeNum = "";
		protected string symbolNum = "";
		protected string lastUpdate = "";
		/// <summary>
		/// Maps the AttrDef.Type name to its ArisAttribute. A later AttrDef with the same name
		/// replaces the earlier one.
		/// </summary>
		protected Hashtable attrs = new Hashtable();
		/// <summary>
		/// Null unless LinkedModels.IdRefs is present; in that case it holds the trimmed value
		/// split on spaces.
		/// </summary>
		protected AlfaStrArray linkedModels = null;
		
		protected List<ArisObjDef> objDefs = new List<ArisObjDef>();
		protected List<ArisCxnDef> cxnDefs = new List<ArisCxnDef>();
		protected List<ArisObjOcc> objOccs = new List<ArisObjOcc>();
		protected List<ArisCxnOcc> cxnOccs = new List<ArisCxnOcc>();

		public ArisObjectBase()
		{
		}

		public string ArisId
		{
			get { return arisId; }
			set { arisId = value; }
		}
		
		public string SymbolNum
		{
			get { return symbolNum; }
			set { symbolNum = value; }
		}
		
		public string LastUpdate
		{
			get { return lastUpdate; }
			set { lastUpdate = value; }
		}
		
		public string ArisGuid
		{
			get { return arisGuid; }
			set { arisGuid = value; }
		}
		
		public string TypeNum
		{
			get { return typeNum; }
			set { typeNum = value; }
		}

		public Hashtable Attrs
		{
			get { return attrs; }
			set { attrs = value; }
		}
		
		public List<ArisObjDef> ObjDefs 
		{
			get { return objDefs; }
		}
		
		public List<ArisCxnDef> CxnDefs 
		{
			get { return cxnDefs; }
		}
		
		public List<ArisObjOcc> ObjOccs
		{
			get { return objOccs; }
		}
		
		public List<ArisCxnOcc> CxnOccs
		{
			get { return cxnOccs; }
		}
		
		public AlfaStrArray LinkedModels
		{
			get { return linkedModels; }
		}

		/// <summary>
		/// Compares by the AT_NAME attribute value, accepting either an ArisAttribute or a plain
		/// string stored in attrs. An object without a name sorts before one with a name, and two
		/// unnamed objects compare equal. Comparing with anything that is not an ArisObjectBase
		/// gives 0.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			if (obj is ArisObjectBase)
			{
				object o1 = attrs["AT_NAME"];
				object o2 = ((ArisObjectBase)obj).attrs["AT_NAME"];
				string s1 = o1 is ArisAttribute ? ((ArisAttribute)o1).Value : o1 as string;
				string s2 = o2 is ArisAttribute ? ((ArisAttribute)o2).Value : o2 as string;
				if (String.IsNullOrEmpty(s1) && String.IsNullOrEmpty(s2))
					return 0;
				if (String.IsNullOrEmpty(s1))
					return -1;
				if (String.IsNullOrEmpty(s2))
					return 1;
				return s1.CompareTo(s2);
			}
			return 0;
		}
		
		/// <summary>
		/// Attributes set the ids and types. Every child element goes to ReadArisElement, which
		/// consumes it whole, so the first EndElement seen is this element's own.
		/// </summary>
		public virtual void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				switch (rd.Name)
				{
					case "ObjDef.ID": arisId = rd.Value.Trim(); break;
					case "CxnDef.ID": arisId = rd.Value.Trim(); break;
					
					case "Group.ID": arisId = rd.Value.Trim(); break;
					case "TypeNum": typeNum = rd.Value.Trim(); break;
					case "CxnDef.Type": typeNum = rd.Value.Trim(); break;
					case "SymbolNum": symbolNum = rd.Value.Trim(); break;

					case "LastUpdate": lastUpdate = rd.Value.Trim(); break;
					
					case "Model.Type": typeNum = rd.Value.Trim(); break;
					case "LinkedModels.IdRefs": linkedModels = new AlfaStrArray(rd.Value.Trim(), ' '); break;
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						this.ReadArisElement(rd);
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		
		/// <summary>
		/// Handles a child element with the reader on its start tag, and leaves the reader at that
		/// element's end so the caller's next Read continues after it.
		/// </summary>
		protected void ReadArisElement(XmlReader rd)
		{
			string s = rd.Name;
			switch (s)
			{
				// ReadString collects the text content of the GUID element.
				case "GUID": arisGuid = rd.ReadString().Trim(); break;
				case "ObjDef":
					ArisObjDef od = new ArisObjDef();
					od.ReadXml(rd);
					objDefs.Add(od);
					break;
				case "CxnDef":
					ArisCxnDef cd = new ArisCxnDef();
					cd.ReadXml(rd);
					cxnDefs.Add(cd);
					break;
				case "AttrDef":
					ArisAttribute aa = new ArisAttribute();
					aa.ReadXml(rd);
					// Attributes without a type name are dropped.
					if (!String.IsNullOrEmpty(aa.Name))
						attrs[aa.Name] = aa;
					break;
				default:
					// Disposing the subtree reader skips the whole unknown element, including its
					// children.
					using (rd.ReadSubtree())
					{}
					break;
			}
		}
		
		public virtual void GetReport(StringBuilder sb, int aLevel)
		{}
		
		public virtual void GetClasses(ArisImportContext impCntx)
		{}
	}
	
	/// <summary>
	/// Connection definition whose source is the ArisObjDef that contains it and whose target is
	/// named by ToObjDef.IdRef.
	/// </summary>
	public class ArisCxnDef : ArisObjectBase
	{
		private string toObjDefId = "";
		
		public ArisCxnDef() : base()
		{
		}
		
		public string ToObjDefId
		{
			get { return toObjDefId; }
			set { toObjDefId = value; }
		}
		
		public override void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				switch (rd.Name)
				{
					case "CxnDef.ID": arisId = rd.Value.Trim(); break;
					case "CxnDef.Type": typeNum = rd.Value.Trim(); break;
					case "ToObjDef.IdRef": toObjDefId = rd.Value.Trim(); break;
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						this.ReadArisElement(rd);
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		
		/// <summary>
		/// Attributes are written one per line, each preceded by a line break, in Hashtable order.
		/// </summary>
		public override void GetReport(StringBuilder sb, int aLevel)
		{
			string space = new string(' ', aLevel * 8);
			sb.AppendLine();
			sb.AppendLine(space + "CxnDef:" + arisId);
			if (!String.IsNullOrEmpty(arisGuid))
				sb.AppendLine(space + "GUID: " + arisGuid);
			if (!String.IsNullOrEmpty(typeNum))
				sb.AppendLine(space + "TypeNum: " + typeNum);
			if (!String.IsNullOrEmpty(symbolNum))
				sb.AppendLine(space + "SymbolNum: " + symbolNum);			
			if (attrs.Count > 0)
			{
				IDictionaryEnumerator en = attrs.GetEnumerator();
				while (en.MoveNext())
				{
					ArisAttribute ad = en.Value as ArisAttribute;
					sb.AppendLine();
					sb.AppendFormat("{0}{1}:{2}", space, ad.Name, ad.Value);
				}
			}
		}
	}
	
	/// <summary>
	/// One drawn connection in a model. Its source is set by the containing ArisObjOcc, its target
	/// comes from ToObjOcc.IdRef, and its path points are kept in document order.
	/// </summary>
	public class ArisCxnOcc : ArisObjectBase
	{
		private int zorder;
		private string cxnDef = "";
		private string fromNode = "";
		private string toNode = "";
		private bool visible = true;
		private string embedding = "";
		
		protected List<ArisPosition> points = new List<ArisPosition>();
		
		public ArisCxnOcc()
		{
		}

		public string FromNode
		{
			get { return fromNode; }
			set { fromNode = value; }
		}

		public string ToNode
		{
			get { return toNode; }
			set { toNode = value; }
		}

		public string CxnDef
		{
			get { return cxnDef; }
			set { cxnDef = value; }
		}
		
		public List<ArisPosition> Points
		{
			get { return points; }
		}
		
		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public int ZOrder
		{
			get { return this.zorder; }
			set { zorder = value; }
		}
		
		public override void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				switch (rd.Name)
				{
					case "CxnOcc.ID":
						arisId = rd.Value.Trim();
						break;
					case "CxnDef.IdRef":
						cxnDef = rd.Value;
						break;
					case "SymbolNum":
						symbolNum = rd.Value.Trim();
						break;
					case "ToObjOcc.IdRef":
						toNode = rd.Value;
						break;
					case "Visible":
						// Only the value NO, in any letter case, hides the connection; any other
						// value, or a missing attribute, leaves it visible.
						if (rd.Value.Equals("NO", StringComparison.InvariantCultureIgnoreCase))
							visible = false;
						break;
					case "Embedding":
						embedding = rd.Value.Trim();
						break;
					case "Zorder":
						try
						{
							zorder = Int32.Parse(rd.Value);						
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex, false, "ReadXml", "C:\\a\\1\\s\\Core\\TordaFen\\ARIS_Integrator.cs", 849);
						}
						break;
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						// Each Position child is one point on the connection's path.
						if (rd.Name == "Position")
						{
							ArisPosition ap = new ArisPosition();
							ap.ReadXml(rd);
							points.Add(ap);
						}
						else
							ReadArisElement(rd);
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
		
		public override void GetReport(StringBuilder sb, int aLevel)
		{
			string space = new string(' ', aLevel * 8);
			sb.AppendLine(space + "Link:" + arisId);
			sb.AppendLine(space + "CxnDef:" + cxnDef);
			sb.AppendLine(space + "ToNode:" + toNode);
			sb.Append(space + "Points:");
			for (int i = 0; i < points.Count; i++)
				sb.Append(points[i].X.ToString() + "," + points[i].Y.ToString() + " ");
			sb.AppendLine();
		}
	}
	
	/// <summary>
	/// Line style of a graphic object. Width defaults to 1 and Color to black when the attributes
	/// are missing.
	/// </summary>
	public class ArisPen
	{
		public int Width = 1;
		public int Style;
		public Color Color = Color.Black;

		public ArisPen()
		{
		}
		
		public void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				switch (rd.Name)
				{
					case "Style":
						try
						{
							Style = Int32.Parse(rd.Value);						
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex, false, "ReadXml", "C:\\a\\1\\s\\Core\\TordaFen\\ARIS_Integrator.cs", 943);
						}
						break;
					case "Width":
						try
						{
							Width = Int32.Parse(rd.Value);						
						}
						catch (Exception ex)
						{
							LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex, false, "ReadXml", "C:\\a\\1\\s\\Core\\TordaFen\\ARIS_Integrator.cs", 951);
						}
						break;
					// An invalid colour string yields Transparent rather than keeping the black
					// default.
					case "Color":
						Color = ARIS_Integrator.Translate2Color(rd.Value);
						break;
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			// Reads past any children until the Pen end tag.
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.EndElement && rd.Name == "Pen")
					return; 
			}
		}
	}
	
	/// <summary>
	/// Fill of a graphic object: a brush type and two colours, defaulting to SOLID, black and
	/// white.
	/// </summary>
	public class ArisBrush
	{
		public string BrushType = "SOLID";
		public Color Color = Color.Black;
		public Color Color2 = Color.White;
		
		public ArisBrush()
		{
		}
		
		public void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				switch (rd.Name)
				{
					case "Color":
						Color = ARIS_Integrator.Translate2Color(rd.Value);
						break;
					case "Color2":
						Color2 = ARIS_Integrator.Translate2Color(rd.Value);
						break;
					case "BrushType":
						BrushType = rd.Value;
						break;
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				if (rd.NodeType == XmlNodeType.EndElement && rd.Name == "Brush")
					return; 
			}
		}
	}
	
	/// <summary>
	/// Rounded-rectangle shape of a graphic object, with a shadow flag and a position.
	/// </summary>
	public class ArisRoundedRect
	{
		public bool Shadow;
		public ArisPosition Position = new ArisPosition();
		
		public ArisRoundedRect()
		{
		}
		
		public void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				// Only the exact value YES turns the shadow on; unlike Visible on connections,
				// this comparison is case-sensitive.
				if (rd.Name == "Shaded" && rd.Value == "YES")
					Shadow = true;
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						if (rd.Name == "Position")
						{
							Position.ReadXml(rd);
						}
						else
						{
							// Disposing a subtree reader leaves the reader on the end of the
							// unknown element, so the next Read lands after it.
							using (rd.ReadSubtree())
							{}
						}
						break;
					case XmlNodeType.EndElement:
						if (rd.Name == "RoundedRectangle")
							return;
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// Free graphic object in a model, read from a GfxObj element. It reuses the occurrence's
	/// position, size and z-order fields but takes only Zorder from the attributes. It adds pen,
	/// brush and rounded-rectangle children.
	/// </summary>
	public class ArisGfxObj : ArisObjOcc
	{
		public ArisPen Pen;
		public ArisBrush Brush;
		public ArisRoundedRect rr;

		public ArisGfxObj()
		{
		}
		
		public ArisRoundedRect RoundedRect
		{
			get { return this.rr; }
		}
		
		public override void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				if (rd.Name == "Zorder")
				{
					try
					{
						zorder = Int32.Parse(rd.Value);						
					}
					catch (Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Internal, ex.Message, ex, false, "ReadXml", "C:\\a\\1\\s\\Core\\TordaFen\\ARIS_Integrator.cs", 1101);
					}
				}
			}
			rd.MoveToElement();
			if (rd.IsEmptyElement)
				return;
			while (rd.Read())
			{
				switch (rd.NodeType)
				{
					case XmlNodeType.Element:
						switch (rd.Name)
						{
							case "Position":
								position = new ArisPosition();
								position.ReadXml(rd);
								break;
							case "Size":
								size = new ArisSize();
								size.ReadXml(rd);
								break;
							case "Pen":
								Pen = new ArisPen();
								Pen.ReadXml(rd);
								break;
							case "Brush":
								Brush = new ArisBrush();
								Brush.ReadXml(rd);
								break;
							case "RoundedRectangle":
								rr = new ArisRoundedRect();
								rr.ReadXml(rd);
								break;
							default:
								using (rd.ReadSubtree())
								{}
								break;
						}
						break;
					case XmlNodeType.EndElement:
						// Nested end tags are passed over until the GfxObj end tag itself is
						// reached.
						if (rd.Name == "GfxObj")
							return;
						break;
				}
			}
		}
	}
}
