/*
 * Pairs a Technopedia-side attribute name (tp_attr) with a model attribute name (alfa_attr), built
 * either in code or from an AttributeMapping element. TechnopediaClassMapping collects these pairs
 * and searches them by either name.
 */
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
	/// Summary description for TechnopediaAttributeMapping.
	/// </summary>
	public class TechnopediaAttributeMapping
	{
		string tpAttr = "";
		string alfaAttr = "";

		public TechnopediaAttributeMapping()
		{
		}
		public TechnopediaAttributeMapping(string aTPAttr, string anAlfaAttr)
        {
			tpAttr = aTPAttr;
			alfaAttr = anAlfaAttr;
		}

		public string TpAttr
		{
			get { return tpAttr;}
			set { tpAttr=value;}
		}
		public string AlfaAttr
		{
			get { return alfaAttr;}
			set { alfaAttr=value;}
		}

		/// <summary>
		/// Attribute names other than tp_attr and alfa_attr are ignored. A self-closing element
		/// returns at once; otherwise the reader is advanced to the first end element.
		/// </summary>
		internal void ReadXml(XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				string strName = reader.Name;
				switch (strName)
				{
					case "tp_attr":
						tpAttr = reader.Value;
						break;
					case "alfa_attr":
						alfaAttr = reader.Value;
						break;
				}

			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
			// browse along all elements in this tag
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}
}
