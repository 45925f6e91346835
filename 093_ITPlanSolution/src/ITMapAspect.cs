using System;
using System.Xml;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// One aspect of an aspect group of the IT map definition: its name and the values it can take.
	/// </summary>
	public class ITMapAspect
	{
		private string name = "";
		private AlfaStrArray values = new AlfaStrArray();

		public string Name { get { return name; } }
		public AlfaStrArray Values { get { return values; } }

		internal void ReadXml(XmlReader reader)
		{
			for (int ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);
				switch (reader.Name)
				{
					case "Name":
						name = reader.Value;
						break;
					case "Values":
						values = ITMapDef.SplitValues(reader.Value);
						break;
				}
			}
			reader.MoveToElement();
		}
	}
}
