using System;
using System.IO;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// What the definitions share beyond their names: the short name and category written with
	/// them, the id that tells their runtime copies apart, and the queries held in their XML
	/// definition.
	/// </summary>
	public abstract partial class AlfaObjectDef
	{
		protected string shortName = "";
		protected int category;
		protected string runTimeId = "";

		public string ShortName
		{
			get { return shortName; }
			set { shortName = value ?? ""; }
		}

		/// <summary>The category number of the definition; 0 for none.</summary>
		public int Category
		{
			get { return category; }
			set { category = value; }
		}

		/// <summary>The id of the runtime copy of the definition; "" for a stored definition.</summary>
		public string RunTimeId
		{
			get { return runTimeId; }
			set { runTimeId = value ?? ""; }
		}

		/// <summary>The id that names the definition's rendered controls.</summary>
		public virtual string RunTimeIdStr
		{
			get { return runTimeId; }
		}

		/// <summary>Sets the runtime id from a number handed out by the view manager.</summary>
		public void SetRunTimeId(ulong anId)
		{
			runTimeId = anId.ToString();
		}

		/// <summary>
		/// Adds a query info to aParent for each query the XML definition holds: the value of every
		/// attribute named Query, Sql or Aql (any letter case) and the text of every element of
		/// those names. A definition that is empty or no valid XML holds none.
		/// </summary>
		protected void GetQueryInfoForXmlDef(QueryInfoObject aParent)
		{
			if (aParent == null || string.IsNullOrWhiteSpace(xmlDef))
				return;

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(xmlDef);
			}
			catch (XmlException)
			{
				return;
			}

			foreach (XmlNode node in doc.SelectNodes("//*"))
			{
				XmlElement elem = node as XmlElement;
				if (elem == null)
					continue;
				if (IsQueryName(elem.LocalName) && elem.ChildNodes.Count == 1 && elem.FirstChild is XmlText)
					AddXmlDefQuery(aParent, elem.LocalName, elem.InnerText);
				foreach (XmlAttribute attr in elem.Attributes)
				{
					if (IsQueryName(attr.LocalName))
						AddXmlDefQuery(aParent, elem.LocalName, attr.Value);
				}
			}
		}

		// Serializer switches for the reference of the definition: the base writes and reads it not;
		// definitions that carry a reference override the switch.
		public virtual bool ShouldSerializeReference() { return false; }
		public virtual bool ShouldDeserializeReference() { return false; }

		/// <summary>
		/// Writes the HTML documentation section of the definition: a caption with its name and a
		/// table of its common attributes. Definitions with more to show override it.
		/// </summary>
		public virtual void WriteHtmlDoc(StreamWriter wr)
		{
			wr.WriteLine("<table border='0' cellspacing='1' cellpadding='0' class='caption'>");
			wr.WriteLine("<tr><td height='20' class='header'>" + Name + "</td></tr>");
			wr.WriteLine("</table>");

			wr.WriteLine("<table width='600' cellspacing='1' cellpadding='0' border='0' class='table'>");
			WriteHtmlDocRow(wr, "Accessibility", accessibility.ToString(), "");
			WriteHtmlDocRow(wr, "Visibility", visibility.ToString(), "");
			if (!string.IsNullOrEmpty(techComment))
				WriteHtmlDocRow(wr, "Comment", techComment, "");
			wr.WriteLine("</table><br>");
		}

		private static bool IsQueryName(string aName)
		{
			return string.Equals(aName, "Query", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(aName, "Sql", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(aName, "Aql", StringComparison.OrdinalIgnoreCase);
		}

		private void AddXmlDefQuery(QueryInfoObject aParent, string anElementName, string aQuery)
		{
			if (string.IsNullOrWhiteSpace(aQuery))
				return;
			QueryInfo info = new QueryInfo();
			info.Name = name;
			info.OwnerType = QueryInfo.OwnerTypes.Unknown;
			info.Query = aQuery;
			info.Path.Add(name);
			info.Path.Add("XmlDef");
			info.Path.Add(anElementName);
			aParent.AddChildInfo(info);
		}

		/// <summary>
		/// Splits a view link "ViewType:Name" without changing the caller's string: the view type
		/// and the name that follows it. A string without a known view-type prefix gives
		/// AlfaViewType.None and the string as it is.
		/// </summary>
		public static (AlfaViewType, string) ParseViewLink(string aLink)
		{
			string viewName = aLink;
			AlfaViewType viewType = ParseViewLink(ref viewName);
			return (viewType, viewName);
		}
	}
}
