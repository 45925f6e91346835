using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public partial class ProfileMenuItem
	{
		/// <summary>A copy of aSource, its sub items included.</summary>
		public ProfileMenuItem(ProfileMenuItem aSource) : this()
		{
			CopyFrom(aSource);
		}

		/// <summary>Takes over what aSource stores (as its xml holds it), sub items and visibility conditions included.</summary>
		public void CopyFrom(ProfileMenuItem aSource)
		{
			StringWriter sw = new StringWriter();
			using (AlfaXmlWriter w = new AlfaXmlWriter(sw))
				aSource.WriteXml(w);
			items.Clear();
			VisibilityConditions.Clear();
			using (XmlReader r = XmlReader.Create(new StringReader(sw.ToString())))
			{
				r.MoveToContent();
				ReadXml(r);
			}
		}
	}
}
