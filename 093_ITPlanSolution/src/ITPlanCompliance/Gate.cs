/*
 * Describes one gate of a process: its name, HTML file, entry and exit statuses, and its nested
 * questions, comments and remarks, all read from XML. Process creates each gate with the shared
 * context, sets DocPath, and then calls ReadXml followed by ReadHtmlFile. That order matters
 * because the template path is built from docPath and htmlFile. RescanAnswers prunes answers
 * against the gate's question tree, and GetRelevantComment picks the first comment whose
 * conditions hold.
 */
using System;
using System.IO;
using System.Text;

using AlfaCore;
using QuanoLix;
using System.Net;

namespace ITPlanCompliance
{
	public class Gate
	{
		private IAlfaContext cntx;

		private Process process;
		private string name = "";
		private QuestionArray questions = new QuestionArray();
		private CommentArray comments = new CommentArray();
		private RemarkArray remarks = new RemarkArray();

		private string htmlFile = "";
		private string htmlText = "";
		private string enterStatus = "";
		private string exitStatus = "";

    /// <summary>
    /// Prefix of the document-store path; ReadHtmlFile appends the culture id and htmlFile to it.
    /// </summary>
    protected string docPath = "";

		public Gate(IAlfaContext aCntx, Process aPrc)
		{
			cntx = aCntx;
			process = aPrc;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public QuestionArray Questions
		{
			get { return questions; }
		}

		public CommentArray Comments
		{
			get { return comments; }
		}

		public RemarkArray Remarks
		{
			get { return remarks; }
		}

		public string HtmlFile
		{
			get { return htmlFile; }
			set { htmlFile = value; }
		}

		public string HtmlText
		{
			get { return htmlText; }
		}

		public string EnterStatus
		{
			get { return enterStatus; }
		}

		public string ExitStatus
		{
			get { return exitStatus; }
		}

    public string DocPath
    {
      get { return docPath; }
      set { docPath = value; }
    }

		public void ReadXml(System.Xml.XmlTextReader reader)
		{
			try
			{
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					reader.MoveToAttribute(i);
					switch (reader.Name)
					{
						case "Name":
							name = reader.Value;
							break;

						case "HtmlFile":
							htmlFile = reader.Value;
							break;

						case "EnterStatus":
							enterStatus = reader.Value;
							break;

						case "ExitStatus":
							exitStatus = reader.Value;
							break;
					}
				}

				reader.MoveToElement();
				if (reader.IsEmptyElement)
					return;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case System.Xml.XmlNodeType.Element:
							if (reader.Name == "Question")
							{
								Question obj = new Question();
								obj.ReadXml(reader);
								questions.Add(obj);
							}
							if (reader.Name == "Comment")
							{
								Comment obj = new Comment();
								obj.ReadXml(reader);
								comments.Add(obj);
							}
							if (reader.Name == "Remark")
							{
								Remark obj = new Remark();
								obj.ReadXml(reader);
								remarks.Add(obj);
							}
							break;

						case System.Xml.XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				// This runs in finally so that every top-level question and its descendants get
				// this gate's name even if reading throws. The name is only known after the
				// attributes have been read.
				for (int i = 0; i < questions.Count; i++)
					questions[i].SetGate(name);
			}
		}

		public Comment GetRelevantComment(AnswerArray answers)
		{
			// Comments are tried in XML order and the first whose conditions hold wins; the result
			// is null when none match.
			for (int i = 0; i < comments.Count; i++)
			{
				Comment cmt = comments[i];
				if(cmt.CheckConditions(answers))
					return cmt;
			}
			return null;
		}

		public void RescanAnswers(AnswerArray answers)
		{
			QuestionArray qsts = GetAllQuestions();

			// The loop walks backwards so RemoveAt does not shift entries still to be visited. An
			// answer whose question name is absent from the whole question tree is dropped before
			// the per-question condition pruning runs.
			for (int i = answers.Count - 1; i >= 0; i--)
			{
				if (qsts.FindByName(answers[i].Question) == null)
					answers.RemoveAt(i);
			}

			for (int i = 0; i < questions.Count; i++)
				questions[i].RescanAnswersByConditions(answers);

			return;
		}

		public QuestionArray GetAllQuestions()
		{
			QuestionArray res = new QuestionArray();

			for (int i = 0; i < questions.Count; i++)
			{
				// GetAllChildren includes the question itself, so the result lists every question
				// of the gate in depth-first order.
				QuestionArray chldQsts = questions[i].GetAllChildren();
				for (int j = 0; j < chldQsts.Count; j++)
					res.Add(chldQsts[j]);
			}
			return res;
		}

    private string GetHtmlString(string aStr)
    {
      if (string.IsNullOrEmpty(aStr))
        return "&#160;";
      return WebUtility.HtmlEncode(aStr);
    }

		public void ReadHtmlFile()
		{
			int idCulture = ProcessManager.GetCultureId(cntx);
			// Example: docPath "Templates\" with culture 1033 and htmlFile "gate.htm" gives
			// "Templates\1033\gate.htm". If no document is found, htmlText stays unchanged.
			string path = docPath + idCulture.ToString() + "\\" + htmlFile;

			DocNodeInfo doc = cntx.ModelSource.DocManager.FindDocumentByPath(path);
			if (doc == null)
				return;

			MemoryStream stream = null;
			try
			{
				stream = new MemoryStream(1024);
				cntx.ModelSource.DocManager.DownloadDocument(doc, stream);
				// The stream is rewound after the download has written to it; otherwise the reader
				// would start at the end and read nothing.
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

		public string GetElementHtml(string aName)
		{
			// Fragments are delimited by HTML comments: for "Row", the text between <!--Row--> and
			// <!--Row_End--> is returned. The result is empty when either marker is missing, and
			// the first occurrence of each marker is used.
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
  }
}
