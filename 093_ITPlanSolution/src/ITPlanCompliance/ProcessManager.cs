/*
 * Loads the compliance processes from an XML definition stored in the model and offers HTML
 * helpers that derived report builders override. ReadXml(string) fetches the named XML object,
 * wraps its text in a reader, and hands the Processes element to ReadXml(reader). That overload
 * reads the artifact name and template file, loads the template, then creates and reads each
 * Process. Templates are looked up per data culture under docPath, so DocPath must be set before
 * reading.
 */
using System;
using System.IO;

using AlfaCore;
using QuanoLix;
using System.Net;

namespace ITPlanCompliance
{
	/// <summary>
	/// Описывает процесс проверки полноты документации.
	/// </summary>
	public class ProcessManager
	{
		protected IAlfaContext cntx;
		protected ProcessArray processes = new ProcessArray();

		protected string htmlFile = "";
		protected string htmlText = "";

		protected string artifactName = "";

	  protected string docPath = "";

		public ProcessManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public string ArtifactName
		{
			get { return artifactName; }
			set { artifactName = value; }
		}

		public ProcessArray Processes
		{
			get { return processes; }
		}

    public string DocPath
    {
      get { return docPath; }
      set { docPath = value; }
    }

		public static int GetCultureId(IAlfaContext aCntx)
		{
			// The invariant culture is mapped to 1033 so templates are looked up under a concrete
			// culture folder; any other id is used as is.
			int idCulture = aCntx.ModelSource.DataCulture;
			if (idCulture == System.Globalization.CultureInfo.InvariantCulture.LCID)
				idCulture = 1033;
			return idCulture;
		}

		public virtual void ReadXml(string aXmlObject)
		{
			AlfaObjectDef obj = cntx.ModelSource.ViewManager.GetXmlObjectDef(aXmlObject);
			if (obj == null)
				return;

			// A missing or blank definition leaves the process list empty.
			string sXml = obj.XmlDef.Trim();
			if (sXml == "")
				return;

			MemoryStream ms = null;

			try
			{
				ms = new MemoryStream();

				// The text is written with StreamWriter's default UTF-8 encoding and the stream is
				// rewound, so XmlTextReader decodes it from the start.
				StreamWriter streamWriter = new StreamWriter(ms);
				streamWriter.Write(sXml);
				streamWriter.Flush();
				ms.Position = 0;

				System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(ms);
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							if (reader.Name == "Processes")
								ReadXml(reader);
							break;

						case System.Xml.XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (ms != null)
					ms.Close();
			}
		}

		public virtual void ReadXml(System.Xml.XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "ArtifactName":
						artifactName = reader.Value;
						break;

					case "HtmlFile":
						htmlFile = reader.Value;
						break;
				}
			}

			// The template is loaded after the attributes so htmlFile is known; every process
			// created below gets the same docPath.
			ReadHtmlFile();

			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case System.Xml.XmlNodeType.Element:
						if (reader.Name == "Process")
						{
							Process obj = new Process(cntx);
							obj.DocPath = docPath;
							obj.ReadXml(reader);
							processes.Add(obj);
						}
						break;

					case System.Xml.XmlNodeType.EndElement:
						return;
				}
			}
		}

		public void ReadHtmlFile()
		{
			int idCulture = GetCultureId(cntx);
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

		public virtual string GetShortArtifactHeader(AlfaInstance anArtifactInst)
		{
			// The artifact name is HTML-encoded before it replaces :ARTIFACT in the ArtifactHeader
			// fragment. A missing fragment yields an empty string.
			string name = System.Net.WebUtility.HtmlEncode(cntx.GetStrValue(anArtifactInst, "Name"));
			string a = GetElementHtml("ArtifactHeader").Replace(":ARTIFACT", name);
			return a;
		}

		public virtual string GetFullArtifactHeader(AlfaInstance anArtifactInst)
		{
			return "xxxxxxxxx";
		}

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

    protected string GetHtmlString(string aStr)
    {
      // Null or empty text becomes the non-breaking-space entity; any other text is HTML-encoded,
      // so "a<b" becomes "a&lt;b".
      if (string.IsNullOrEmpty(aStr))
        return "&#160;";
      return WebUtility.HtmlEncode(aStr);
    }

		public virtual string CreateArtifactReport(Process aProcess, AlfaInstance anArtifactInst)
		{
			return "xxxxxx";
		}

		public virtual string CreateGateFullReport(Gate aGate, AlfaInstance anArtifactInst, AlfaInstance aGateInst)
		{
			return "xxxxxxxxxxxxx";
		}

		public virtual string CreateGateReport(Gate aGate, AlfaInstance aGateInst)
		{
			return "xxxxxxxxxxxxxx";
		}

		public string GetPersonData(AlfaInstance aGateInst, string aPropName)
		{
			// Returns the person's Name, FirstName and EMail as formatted by GetRefImage with a
			// space separator. The result is empty when the property holds no reference or the
			// person is not found.
			AlfaReference personRef = cntx.GetRefValue(aGateInst, aPropName);
			if (personRef.IsEmpty)
				return "";

			AlfaDataSet personDs = cntx.GetDataSet(personRef, "Name,FirstName,EMail", "");
			if (personDs.Count == 0)
				return "";
			return personDs.GetRefImage(0, " ").Image;
		}

		public string GetDate(AlfaInstance aGateInst, string aPropName)
		{
			// DateTime.MinValue counts as no date and gives an empty string; otherwise the short
			// date of the current culture is returned.
			DateTime d = cntx.GetDateTimeValue(aGateInst, aPropName);
			if (d == DateTime.MinValue)
				return "";
			return d.ToShortDateString();
		}

		protected virtual string CreateDocumentLink(string anElement, AlfaReference aDocRef, string aName)
		{
			String submitScript = @"http://alfaprog.html/?Navigate_OpenObjectView=" + aDocRef;

			// In standalone mode the template is ignored. A clickable span instead stores the
			// navigation URL in the host frame's eventargument and clicks the frame; otherwise the
			// :DOCUMENT_NAME and :HREF placeholders in the template are filled.
			if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Standalone)
			{
				anElement = @"<span style=""text-decoration:underline;color:Blue;cursor:hand;"" onclick=""var ff=window.frameElement; ff.eventargument='" +
						submitScript + @"'; ff.click();"" " + @">" + WebUtility.HtmlEncode(aName) + "</span>";
				return anElement;
			}

			anElement = anElement.Replace(":DOCUMENT_NAME", GetHtmlString(aName));
			anElement = anElement.Replace(":HREF", submitScript);
			return anElement;
		}
	}
}
