/*
 * Describes one compliance-check process made of gates and user groups, read from a Process XML
 * element together with its own HTML template. ReadXml loads the template once the attributes are
 * known. It then builds each Gate with the shared context and this process, passes on docPath,
 * reads the gate and loads the gate's template. CreateNextGateInstance moves an artifact from one
 * gate record to the next: it finds or creates the target record, links documents, copies URIs
 * into new records, and carries over answers pruned to the new gate's questions.
 */
using System;
using System.IO;
using System.Text;

using AlfaCore;
using QuanoLix;
using System.Net;

namespace ITPlanCompliance
{
	/// <summary>
	/// Описывает процесс проверки полноты документации.
	/// </summary>
	public class Process
	{
		private IAlfaContext cntx;

		private string name = "";
		private string createCaption = "";
		private GateArray gates = new GateArray();
		private UserGroupArray userGroups = new UserGroupArray();
		/// <summary>
		/// Attribute text for an HTML body tag: no scrolling, no border, a 4px margin and a light
		/// grey background.
		/// </summary>
		private static string bodyStyle = " scroll=no style=\"border:none;margin:4px;background-color:#F9F9F9;\"";

		private string htmlFile = "";
		private string htmlText = "";

    protected string docPath = "";

		public Process()
		{
		}

		public Process(AlfaCore.IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string CreateCaption
		{
			get { return createCaption; }
			set { createCaption = value; }
		}

		public GateArray Gates
		{
			get { return gates; }
		}

		public UserGroupArray UserGroups
		{
			get { return userGroups; }
		}

    public static string BodyStyle
    {
      get { return bodyStyle; }
    }

    public string DocPath
    {
      get { return docPath; }
      set { docPath = value; }
    }

		/// <summary>
		/// The script's CollectValues joins the ids of checked checkboxes with ';', for example
		/// "a;c" when a and c are ticked. It stores the result in document.scriptResult and returns
		/// it, skipping unchecked boxes and boxes without an id.
		/// </summary>
		public static string GetRemarkScript()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine(@"<script type=""text/javascript"" language=""javascript"">");
			sb.AppendLine("function CollectValues()");
			sb.AppendLine("{");
			sb.AppendLine("   var ids = \"\";");
			sb.AppendLine("   var inputs = document.getElementsByTagName(\"INPUT\");");
			sb.AppendLine("   for ( var i = 0; i < inputs.length; i++ ) {");
			sb.AppendLine("      var c = inputs[i];");
			sb.AppendLine("      if ( c.type && c.type.toLowerCase() == \"checkbox\" && c.checked && c.id ) {");
			sb.AppendLine("        if ( ids != '' )");
			sb.AppendLine("          ids += ';';");
			sb.AppendLine("        ids += c.id;");
			sb.AppendLine("      }");
			sb.AppendLine("   }");
			sb.AppendLine("   document.scriptResult = ids;");
			sb.AppendLine("   return ids;");
			sb.AppendLine("}");
			sb.AppendLine("</script>");

			return sb.ToString();
		}

		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;

					case "CreateCaption":
						createCaption = reader.Value;
						break;

					case "HtmlFile":
						htmlFile = reader.Value;
						break;
				}
			}

			// This runs after htmlFile is read from the attributes and before the child elements.
			// docPath must already be set by the caller, as ProcessManager does before calling
			// ReadXml.
			ReadHtmlFile();

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						if (reader.Name == "Gate")
						{
							// Every gate shares this process's context and receives its docPath
							// before ReadXml and ReadHtmlFile, which build the template path from
							// it.
							Gate obj = new Gate(cntx, this);
							obj.DocPath = docPath;
							obj.ReadXml(reader);
							obj.ReadHtmlFile();
							gates.Add(obj);
						}
						break;

					case System.Xml.XmlNodeType.EndElement:
						return;
				}
			}
		}

		public void ReadHtmlFile()
		{
			int idCulture = ProcessManager.GetCultureId(cntx);
			string path = docPath + idCulture.ToString() + "\\" + htmlFile;

			DocNodeInfo doc = cntx.ModelSource.DocManager.FindDocumentByPath(path);
			if (doc == null)
				return;

			MemoryStream stream = null;
			try
			{
				stream = new MemoryStream(1024);
				cntx.ModelSource.DocManager.DownloadDocument(doc, stream);
				stream.Position = 0;
				StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
				htmlText = sr.ReadToEnd();
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
		}

		public AlfaInstance CreateNextGateInstance(AlfaInstance aGateInst, Gate aNewGate)
		{
			AlfaReference artRef = cntx.GetRefValue(aGateInst, "Artifact");
			// With no artifact reference there is nothing to move, so null is returned and no
			// record is created.
			if (artRef.IsEmpty)
				return null;

			AlfaInstance newInst = null;

			AlfaSql sql = new AlfaSql(aGateInst.Class.Name, "");
			// Looks for an existing record of the same class that already has the target gate and
			// this artifact.
			sql.Where = "(AND Gate = '" + aNewGate.Name + "' Artifact CONTAINS '" + artRef + "')";

			AlfaDataSet ds = cntx.GetDataSet(sql);
			// If such a record exists it is opened for update and reused, and the property-copy
			// loop is skipped. Only Gate, Artifact and Answers are then written to it.
			bool reused = !AlfaDataSet.IsNullOrEmpty(ds);
			if (AlfaDataSet.IsNullOrEmpty(ds))
				newInst = cntx.CreateInstance(aGateInst.Class.Name);
			else
				newInst = cntx.GetInstanceForUpdate(ds[0].Reference);

			if (newInst == null)
				return newInst;

			int docClassId = cntx.GetClassId("ALFA_IDOCUMENT");
			int uriClassId = cntx.GetClassId("ALFA_URI");

			// Only defined composition properties are carried over, and only to a newly created instance.
			for (int i = 0; !reused && i < aGateInst.Class.GlobalProperties.Count; i++)
			{
				// Properties and GlobalProperties are read at the same position i, so the i-th
				// value belongs to the i-th property definition.
				if (!aGateInst.Properties[i].Defined())
					continue;

				AlfaProperty prp = aGateInst.Class.GlobalProperties[i];
				if (prp.Type == AlfaValueType.Reference)
				{
					AlfaRefArray refs = aGateInst.Properties[i].GetReferences();
					for (int r = 0; r < refs.Count; r++)
					{
						// Document references are shared, so the new record points to the same
						// document object.
						if (refs[r].ClassId == docClassId)
							cntx.AddRelation(newInst.Reference, prp.Name, refs[r]);
            
						if (refs[r].ClassId == uriClassId)
						{
							AlfaInstance uriInst = cntx.GetInstance(refs[r]);
							if (uriInst != null)
							{
								// URI objects are not shared: each one is copied into a fresh
								// ALFA_URI instance, which is then linked to the new record.
								AlfaInstance newUri = cntx.CreateInstance("ALFA_URI");
								cntx.ModelSource.CopyInstance(uriInst, newUri, "");
								cntx.AddRelation(newInst, prp.Name, newUri);
							}
						}
					} 
				}
			}

			newInst.PutValue("Gate", aNewGate.Name);
			newInst.PutValue("Artifact", artRef);

			string ansXml = cntx.GetStrValue(aGateInst, "Answers");
			AnswerArray answers = new AnswerArray();
			try
			{
				// The source answers are parsed, then stripped of answers that are outside the new
				// gate or whose question conditions fail. They are written only if any remain, and
				// any failure is swallowed, leaving Answers as it was.
				answers.ReadXml(ansXml);

				aNewGate.RescanAnswers(answers);

				if (answers.Count > 0)
				{
					ansXml = answers.GetXmlString();
					newInst.PutValue("Answers", ansXml);
				}
			}
			catch
			{
			}

			return newInst;
		}

		/// <summary>
		/// Same marker-based extraction as in Gate, applied to the process template.
		/// </summary>
		public string GetElementHtml(string aName)
		{
			string startTag = "<!--" + aName + "-->";
			string endTag = "<!--" + aName + "_End-->";

			int idx1 = htmlText.IndexOf(startTag);
			if (idx1 == -1)
				return "";
			int idx2 = htmlText.IndexOf(endTag);
			if (idx2 == -1)
				return "";

			idx1 += startTag.Length;

			return htmlText.Substring(idx1, idx2 - idx1);
		}

    private string GetHtmlString(string aStr)
    {
      if (string.IsNullOrEmpty(aStr))
        return "&#160;";
      return WebUtility.HtmlEncode(aStr);
    }
  }
}
