using System;
using System.Xml;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// The relevance setting of the IT map definition (element "Relevance"): whether business
	/// supports carry a relevance, and the values it can take.
	/// </summary>
	public class ITMapRelevanceDef
	{
		private bool isActive = false;
		private AlfaStrArray values = new AlfaStrArray();

		public bool IsActive { get { return isActive; } }
		public AlfaStrArray Values { get { return values; } }

		internal void ReadXml(XmlReader reader)
		{
			for (int ix = 0; ix < reader.AttributeCount; ix++)
			{
				reader.MoveToAttribute(ix);
				switch (reader.Name)
				{
					case "Active":
						isActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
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
