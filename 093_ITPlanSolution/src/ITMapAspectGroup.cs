/*
 * Reads one AspectGroup element: its Name attribute first, then each Aspect child element in
 * document order, until the reader reaches the group's end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ITPlanSolution
{
	/// <summary>
	/// A named group of aspects of the IT map definition.
	/// </summary>
	public class ITMapAspectGroup
	{
		private string name = "";
		private List<ITMapAspect> aspects = new List<ITMapAspect>();

		public string Name { get { return name; } }
		public List<ITMapAspect> Aspects { get { return aspects; } }

		internal void ReadXml(XmlReader reader)
		{
			for (int ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);
				if (reader.Name == "Name")
					name = reader.Value;
			}
			reader.MoveToElement();
			// An empty element has no end tag, so without this return the loop would read on past
			// the group into the following content.
			if (reader.IsEmptyElement)
				return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Aspect")
						{
							var aspect = new ITMapAspect();
							aspect.ReadXml(reader);
							aspects.Add(aspect);
						}
						break;
					case XmlNodeType.EndElement:
						if (reader.Name == "AspectGroup")
							return;
						break;
				}
			}
		}
	}
}
