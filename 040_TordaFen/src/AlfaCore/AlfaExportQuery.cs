using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A query of an instance export definition: the instances it finds are exported with the
	/// persistent properties of their class.
	/// </summary>
	public class AlfaExportQuery
	{
		public const string XMLTAG="ExportQuery";
		private string className="";
		private string sql="";

		public AlfaExportQuery()
		{
		}

		public string ClassName
		{
			get { return className; }
			set { className=value; }
		}

		public string Sql
		{
			get { return sql; }
			set { sql=value; }
		}

		/// <summary>
		/// The same query, edited as plain text.
		/// </summary>
		public string SqlAsText
		{
			get { return sql; }
			set { sql=value; }
		}

		public void ReadXml(XmlReader reader)
		{
			for (int i=0; i<reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name=="ClassName") className=reader.Value;
				else if (reader.Name=="Sql") sql=reader.Value;
			}
			reader.MoveToElement();
		}
	}
}
