using System;
using System.Xml;

namespace QuanoLix
{
	public class QueryInfoObject : QueryInfo
	{
		#region Private variables
		private QueryInfoArray queryInfos = new QueryInfoArray();
		#endregion

		#region Public members
		private bool bIncludeInPath = true;
		#endregion

		#region Class methods
		public			QueryInfoObject() {}

		public		bool			IncludeInPath
		{
			get { return bIncludeInPath; }
			set { bIncludeInPath = value; }
		}

		/// <summary>
		/// Obavezno da unutrašnji objekti iz tabova uđu u ovu varijablu. SVakako, elementi površinskog niza
		/// dodaju se u ovu promenljivu.
		/// </summary>
		public QueryInfoArray QueryInfos 
		{ 
			get { return queryInfos; } 
		}

		/// <summary>
		/// Type.SubItemsFound
		/// </summary>
		public		void		AddChildInfo(QueryInfo anInfo)
		{
			// The parent link is set before the child is stored, so every child in the list points
			// back to this object.
			anInfo.Parent = this;
			this.queryInfos.Add(anInfo);
		}

		public void SortRecursively()
		{
			queryInfos.SortRecursively();
		}

		public override void ReadXml(XmlReader xmlReader)
		{
			// Clearing first means a repeated read replaces the children instead of appending to
			// them.
			queryInfos.Clear();

			// Attributes are visited but none are stored.
			for (int i = 0; i < xmlReader.AttributeCount; i++)
			{
				xmlReader.MoveToAttribute(i);
			}

			xmlReader.MoveToElement();				//! Moves to element that owns the attributes.
			int ownDepth = xmlReader.Depth;

			if (xmlReader.IsEmptyElement)	//! <Tag/>
				return;
			do
			{
				switch (xmlReader.NodeType)
				{
					case XmlNodeType.Element:		//! the Element.
						// Only a nested QueryInfoArray element fills the children; any other
						// element is skipped.
						if (xmlReader.Name == "QueryInfoArray")
						{
							queryInfos.ReadXml(xmlReader);
						}
						break;
					case XmlNodeType.EndElement:		//! End of Element.		//! for empty, primitive elements - no such case
						if (xmlReader.Depth == ownDepth)
							return;
						break;
					default:				//! don't care - White space, Processing Instruction, Comment
						break;
				}
			} while (xmlReader.Read());
		}

		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("QueryInfoObject");
			queryInfos.WriteXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// An object counts as empty when it has no children and its Query is exactly "".
		/// </summary>
		new public static bool IsNullOrEmpty(QueryInfoObject anObject)
		{
			if (anObject == null)
				return true;

			// Only "" counts as an empty query here; a null Query is not treated as empty.
			if (anObject.QueryInfos.Count == 0 && anObject.Query == "")
				return true;

			return false;
		}
		#endregion
	}
}
