using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace QuanoLix
{
	/// <summary>
	/// Shared helpers for the XML held in definitions: edge rectangles (margins, paddings) as
	/// attribute text, and lookups of attributes in an XML definition through an XPath navigator.
	/// </summary>
	public static class AlfaXMLUtils
	{
		/// <summary>
		/// Separator between the edges of an edge rectangle in its text form.
		/// </summary>
		public const char EdgeSeparator = ',';

		/// <summary>
		/// Separator between the parts of a caption path.
		/// </summary>
		public const string CaptionPathSeparator = " / ";

		#region Edge rectangles

		/// <summary>
		/// Writes an edge rectangle (Left, Top, Right, Bottom) as "Left,Top,Right,Bottom", the form
		/// that ParseEdgeRectangle reads back.
		/// </summary>
		public static string ConvertToXmlString(this Rectangle anEdgeRect)
		{
			return XmlConvert.ToString(anEdgeRect.Left) + EdgeSeparator
				+ XmlConvert.ToString(anEdgeRect.Top) + EdgeSeparator
				+ XmlConvert.ToString(anEdgeRect.Right) + EdgeSeparator
				+ XmlConvert.ToString(anEdgeRect.Bottom);
		}

		/// <summary>
		/// Reads an edge rectangle written as "Left,Top,Right,Bottom", or as one value used for all
		/// four edges. Throws a FormatException on any other number of values or on a value that
		/// is not an integer.
		/// </summary>
		public static Rectangle ParseEdgeRectangle(string aRectStr)
		{
			if (aRectStr == null)
				throw new ArgumentNullException("aRectStr");

			string[] parts = aRectStr.Split(EdgeSeparator);
			int[] edges = new int[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				int val;
				if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
					throw new FormatException("Invalid edge value '" + parts[i].Trim() + "' in '" + aRectStr + "'");
				edges[i] = val;
			}

			if (edges.Length == 1)
				return Rectangle.FromLTRB(edges[0], edges[0], edges[0], edges[0]);
			if (edges.Length == 4)
				return Rectangle.FromLTRB(edges[0], edges[1], edges[2], edges[3]);

			throw new FormatException("An edge rectangle needs 1 or 4 values (Left,Top,Right,Bottom): '" + aRectStr + "'");
		}

		#endregion Edge rectangles

		#region Navigation

		/// <summary>
		/// Loads the XML text into a document and returns a navigator over it, so that the nodes
		/// it finds are the XmlNode objects of that document. Returns null on empty or malformed
		/// text.
		/// </summary>
		public static XPathNavigator GetNavigator(string anXml)
		{
			if (string.IsNullOrWhiteSpace(anXml))
				return null;

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(anXml);
			}
			catch (XmlException)
			{
				return null;
			}
			return doc.CreateNavigator();
		}

		/// <summary>
		/// Adds to aNodes every attribute named anAttrName anywhere below the navigator's position
		/// (its own element included), in document order. A null navigator adds nothing.
		/// </summary>
		public static void FindAttributeNodes(XPathNavigator aNavigator, string anAttrName, XmlNodeArray aNodes)
		{
			FindAttributes(aNavigator, anAttrName, aNodes, false);
		}

		/// <summary>
		/// Like FindAttributeNodes, but only adds the attributes that hold a query, i.e. whose
		/// value is not blank.
		/// </summary>
		public static void FindAttributeQueries(XPathNavigator aNavigator, string anAttrName, XmlNodeArray aNodes)
		{
			FindAttributes(aNavigator, anAttrName, aNodes, true);
		}

		private static void FindAttributes(XPathNavigator aNavigator, string anAttrName, XmlNodeArray aNodes, bool bOnlyWithValue)
		{
			if (aNavigator == null || aNodes == null || string.IsNullOrEmpty(anAttrName))
				return;

			XPathNodeIterator it = aNavigator.Select("descendant-or-self::*/@*");
			while (it.MoveNext())
			{
				XPathNavigator current = it.Current;
				if (current.LocalName != anAttrName)
					continue;
				if (bOnlyWithValue && string.IsNullOrWhiteSpace(current.Value))
					continue;
				IHasXmlNode hasNode = current as IHasXmlNode;
				if (hasNode != null)
					aNodes.Add(hasNode.GetNode());
			}
		}

		/// <summary>
		/// Describes where an attribute (or element) stands in its document: for every element
		/// from below the document element down to the one that holds the node, its Caption
		/// attribute, else its Name attribute, else its tag. The parts are added to aPath (when
		/// given) and returned joined by CaptionPathSeparator; a node on the document element
		/// itself has an empty path.
		/// </summary>
		public static string GetCaptionPath(XmlNode aNode, AlfaStrArray aPath)
		{
			if (aNode == null)
				return "";

			XmlNode elem = aNode is XmlAttribute ? ((XmlAttribute)aNode).OwnerElement : aNode.ParentNode;
			XmlElement docElement = aNode.OwnerDocument != null ? aNode.OwnerDocument.DocumentElement : null;

			AlfaStrArray parts = new AlfaStrArray();
			while (elem is XmlElement && elem != docElement)
			{
				parts.Insert(0, GetElementCaption((XmlElement)elem));
				elem = elem.ParentNode;
			}

			if (aPath != null)
				aPath.AddRange(parts);
			return string.Join(CaptionPathSeparator, parts.ToArray());
		}

		private static string GetElementCaption(XmlElement anElement)
		{
			string caption = anElement.GetAttribute("Caption");
			if (caption == "")
				caption = anElement.GetAttribute("Name");
			if (caption == "")
				caption = anElement.LocalName;
			return caption;
		}

		#endregion Navigation
	}
}
