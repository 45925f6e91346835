/*
 * Finds the property names that identify a class for anonymization. Each call rereads the
 * AnonymizationKeyManager view definition into ClassAnonymizationKeyDef entries. It returns the
 * key list of the first entry whose ClassName matches exactly, otherwise it falls back to a global
 * "Name" or "NAME" property that has a TechName.
 */
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class AlfaAnonymizationConfig
	{
		/// <summary>
		/// Cleared and refilled under LockObject on every call.
		/// </summary>
		public static ArrayList classes = null;

		private static readonly object LockObject = new object();

		public static AlfaStrArray GetPropertiesByClass(IAlfaContext aCntx, string aClassName)
		{
			AlfaStrArray aRes = new AlfaStrArray();
			AlfaClass aClass = aCntx.ModelSource.FindClassByName(aClassName);
			if (aClass == null)
			{
				// An unknown class gives an empty result without reading the definition.
				return aRes;
			}
			lock (LockObject)
			{
				classes = new ArrayList();
				AlfaXmlObject pDef = aCntx.ModelSource.ViewManager.GetXmlObjectDef("AnonymizationKeyManager");
				if (pDef == null)
				{
					return aRes;
				}
				ReadXml(pDef.XmlDef);
				for (int i = 0; i < classes.Count; i++)
				{
					ClassAnonymizationKeyDef keyDef = (ClassAnonymizationKeyDef)classes[i];
					// Case-sensitive comparison; the first matching entry wins.
					if (keyDef.ClassName == aClassName)
					{
						aRes = keyDef.KeyProperties;
						break;
					}
				}
				// "NAME" is tried only when no "Name" property exists; a class with "Name" lacking
				// a TechName gets an empty result, while one with only "NAME" and a TechName gets
				// ["NAME"].
				if (aRes.Count == 0 && aClass.GlobalProperties.Contains("Name"))
				{
					if (!string.IsNullOrEmpty(aClass.GlobalProperties.Find("Name").TechName))
					{
						aRes.Add("Name");
					}
				}
				else if (aRes.Count == 0 && aClass.GlobalProperties.Contains("NAME"))
				{
					if (!string.IsNullOrEmpty(aClass.GlobalProperties.Find("NAME").TechName))
					{
						aRes.Add("NAME");
					}
				}
				return aRes;
			}
		}

		private static void ReadXml(string aStr)
		{
			aStr = aStr.Trim();
			if (aStr == "")
			{
				return;
			}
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
				// Any exception while reading is swallowed, and the entries read before it are
				// kept.
				reader = new XmlTextReader(aMemStream);
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
					case XmlNodeType.Element:
						if (reader.Name == "AnonymizationKeyManager")
						{
							ReadXml(reader);
						}
						break;
					case XmlNodeType.EndElement:
						return;
					}
				}
			}
			catch
			{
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

		private static void ReadXml(XmlTextReader reader)
		{
			// Root attributes are stepped over and not used.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
				case XmlNodeType.Element:
					if (reader.Name == "ClassAnonymizationKeyDef")
					{
						ClassAnonymizationKeyDef keyDef = new ClassAnonymizationKeyDef();
						keyDef.ReadXml(reader);
						classes.Add(keyDef);
					}
					break;
				// Each entry consumes its own end tag, so the first end tag seen here closes the
				// root.
				case XmlNodeType.EndElement:
					return;
				}
			}
		}
	}
}
