/*
 * Finds the properties to exclude when anonymizing a class, using the view definition named
 * DataAnonymizationPropertyExclusions. Each call reparses that XML into
 * ClassAnonymizationProperties rules and collects a rule's properties when it names the class,
 * contains "*", or names one of the class's parents.
 */
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class DataAnonymizationPropertyExclusions
	{
		/// <summary>
		/// Cleared and refilled on every call and only touched under the lock, since the static
		/// list is shared by all callers.
		/// </summary>
		private static ArrayList exProps = null;

		public static readonly object LockObjectDataAnonymizationPropertyExclusions = new object();

		public static AlfaStrArray GetExcludedPropertiesByClass(IAlfaContext aCntx, string aClassName)
		{
			AlfaStrArray aRes = new AlfaStrArray();
			AlfaClass aClass = aCntx.ModelSource.FindClassByName(aClassName);
			// An unknown class gives an empty result without reading the definition.
			if (aClass == null)
			{
				return aRes;
			}
			lock (LockObjectDataAnonymizationPropertyExclusions)
			{
				exProps = new ArrayList();
				AlfaXmlObject pDef = aCntx.ModelSource.ViewManager.GetXmlObjectDef("DataAnonymizationPropertyExclusions");
				if (pDef == null)
				{
					return aRes;
				}
				ReadXml(pDef.XmlDef);
				for (int i = 0; i < exProps.Count; i++)
				{
					ClassAnonymizationProperties classProps = (ClassAnonymizationProperties)exProps[i];
					// Direct or wildcard matches add the rule's properties once and skip the
					// parent check.
					if (classProps.ClassNames.Contains(aClassName) || classProps.ClassNames.Contains("*"))
					{
						for (int k = 0; k < classProps.ExcludedProperties.Count; k++)
						{
							aRes.Add(classProps.ExcludedProperties[k]);
						}
					}
					else
					{
						AlfaClassArray aParents = new AlfaClassArray();
						aClass.GetAllParents(aParents);
						// Each matching parent adds the properties again, so a rule naming both a
						// parent and a grandparent of the class yields each property twice.
						for (int j = 0; j < aParents.Count; j++)
						{
							if (!classProps.ClassNames.Contains(aParents[j].Name))
							{
								continue;
							}
							for (int k = 0; k < classProps.ExcludedProperties.Count; k++)
							{
								aRes.Add(classProps.ExcludedProperties[k]);
							}
						}
					}
				}
				return aRes;
			}
		}

		private static void ReadXml(string aStr)
		{
			// Empty text leaves the rule list empty.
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
				// Any exception while reading is swallowed, and the rules read before it stay in
				// exProps.
				reader = new XmlTextReader(aMemStream);
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
					case XmlNodeType.Element:
						if (reader.Name == "DataAnonymizationPropertyExclusions")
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
					if (reader.Name == "ClassProperties")
					{
						ClassAnonymizationProperties classProps = new ClassAnonymizationProperties();
						classProps.ReadXml(reader);
						exProps.Add(classProps);
					}
					break;
				// Each rule consumes its own end tag, so the first end tag seen here closes the
				// root.
				case XmlNodeType.EndElement:
					return;
				}
			}
		}
	}
}
