using System;
using System.Xml;
using QuanoLix;

namespace ITPlanSolution
{
	/// <summary>
	/// The business appraisal setting of the IT map definition (element "BusinessAppraisal"):
	/// whether appraisals are shown, and the indicators they are made of.
	/// </summary>
	public class ITMapBusinessAppraisalDef
	{
		private bool isActive = false;
		private AlfaStrArray indicators = new AlfaStrArray();

		public bool IsActive { get { return isActive; } }
		public AlfaStrArray Indicators { get { return indicators; } }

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
					case "Indicators":
						indicators = ITMapDef.SplitValues(reader.Value);
						break;
				}
			}
			reader.MoveToElement();
		}
	}
}
