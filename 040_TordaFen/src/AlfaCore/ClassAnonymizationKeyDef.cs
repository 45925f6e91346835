/*
 * Reads one class's anonymization key from XML: ClassName names the class, and
 * AnonymizationKeyProperties is split on commas, so "Code,Name" gives two entries. The string
 * overload loads the text into a stream and hands a matching element to the reader overload, which
 * AlfaAnonymizationConfig also calls while walking a larger document.
 */
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class ClassAnonymizationKeyDef
	{
		private bool bInitialized;

		private string className = "";

		private AlfaStrArray keyProperties = new AlfaStrArray();

		public string ClassName => className;

		public AlfaStrArray KeyProperties => keyProperties;

		public bool Initialized => bInitialized;

		public void ReadXml(string aStr)
		{
			// Set before parsing, so Initialized is true even when no matching element is found.
			bInitialized = true;
			MemoryStream aMemStream = null;
			StreamWriter aStreamWriter = null;
			XmlTextReader reader = null;
			try
			{
				aMemStream = new MemoryStream();
				aStreamWriter = new StreamWriter(aMemStream);
				aStreamWriter.Write(aStr);
				aStreamWriter.Flush();
				aMemStream.Position = 0L;
				reader = new XmlTextReader(aMemStream);
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
					case XmlNodeType.Element:
						if (reader.Name == "ClassAnonymizationKeyDef")
						{
							ReadXml(reader);
						}
						break;
					case XmlNodeType.EndElement:
						return;
					}
				}
			}
			finally
			{
				if (aMemStream != null)
				{
					aMemStream.Close();
				}
				if (aStreamWriter != null)
				{
					aStreamWriter.Close();
				}
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		public void ReadXml(XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ClassName")
				{
					className = reader.Value;
				}
				else if (reader.Name == "AnonymizationKeyProperties")
				{
					keyProperties = new AlfaStrArray(reader.Value, ',');
				}
			}
			// Moves back from the last attribute so IsEmptyElement refers to the element itself.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}
			// Consumes nodes up to the next end tag so the caller resumes after this element.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}
	}
}
