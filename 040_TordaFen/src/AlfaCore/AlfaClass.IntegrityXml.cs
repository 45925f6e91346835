using System.IO;
using System.Text;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>
		/// The class's own integrity information as XML text (each entry as IntegrityInfo writes
		/// it, in order); "" when there is none. The meta-model comparison shows it per class.
		/// </summary>
		public string IntegrityInfoXml
		{
			get
			{
				if (integrityInfo.Count == 0)
					return "";
				using (MemoryStream stream = new MemoryStream())
				{
					AlfaXmlWriter writer = new AlfaXmlWriter(stream, new UTF8Encoding(false));
					writer.WriteStartElement("IntegrityInfos");
					for (int i = 0; i < integrityInfo.Count; i++)
						integrityInfo[i].WriteXml(writer);
					writer.WriteEndElement();
					writer.Flush();
					return Encoding.UTF8.GetString(stream.ToArray());
				}
			}
		}
	}
}
