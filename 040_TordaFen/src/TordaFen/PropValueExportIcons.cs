using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;

namespace TordaFen
{
	/// <summary>
	/// Export and import of property values per class, with pictures written as nested XML instead
	/// of a Val attribute.
	/// </summary>
	public class PropValueExportIcons : PropValueExport
	{
		public void ExportAllPropertyValues(String aFileName, TorlafenModelSource aMS, TorlafenClass aClass, TorlafenStrArray iconsToExport)
		{
			String aProps = aClass.GetGlobalPropertiesNames().ToCommaString();

			TorlafenSql aSQL = new TorlafenSql(aClass.Name, aProps);
			TorlafenDataSet aSet = aMS.GetDataSet(aSQL);
			TorlafenXmlWriter aWriter = null;

			try
			{
				aWriter = new TorlafenXmlWriter(aFileName, Encoding.UTF8);

				aWriter.WriteStartDocument();
				aWriter.WriteStartElement("PropValueExport");

				aWriter.WriteAttributeString("Class", aClass.Name);

				bool haveNameProperty1 = aSet.Columns.Contains("NAME");
				for (int i = 0; i < aSet.Count; i++)
				{
					// The icon filter applies only when the class has a NAME column; without it
					// every instance is exported even if a list is given.
					if (haveNameProperty1 && iconsToExport != null)
					{
						string iconName = aSet.GetString(i, "NAME", false);
						if (!iconsToExport.Contains(iconName)) continue;
					}

					aWriter.WriteStartElement("Instance");
					aWriter.WriteAttributeString("ID", aSet[i].Reference.ToString());

					foreach (String aProp in new TorlafenStrArray(aProps, ","))
					{
						aWriter.WriteStartElement("Property");
						aWriter.WriteAttributeString("Name", aProp);
						TorlafenValue aValue = aSet.GetValue(i, aProp);
						if (aValue.Defined() && aValue.Type == TorlafenValueType.ArrayOfReference)
						{
							// Reference lists are written as one comma-separated string, which the
							// import splits again on commas.
							aWriter.WriteAttributeString("Val", ((TorlafenRefCValue)aValue).Datum.ToCommaString());
						}
						else if (aValue.Defined() && aValue.Type == TorlafenValueType.Pic && aValue is TorlafenPicValue aPicValue)
						{
							//serialize the object as XML
							aPicValue.WriteXml(aWriter);
						}
						else
						{
							aWriter.WriteAttributeString("Val", aValue.ToString());
						}

						aWriter.WriteEndElement();
					}

					aWriter.WriteEndElement();
				}

				aWriter.WriteEndElement();
				aWriter.WriteEndDocument();
			}
			finally
			{
				if (aWriter != null) aWriter.Close();
			}
		}

		public void ImportAllPropertyValues(String aFileName, TorlafenModelSource aMS)
		{
			XmlTextReader aReader = null;

			// All changes go into one in-memory transaction; it is committed only when the whole
			// file was read without an exception, otherwise it is ended unsuccessfully.
			aMS.StartInMemoryTransaction(true);
			Boolean isSuccess = false;
			try
			{
				aReader = new XmlTextReader(new StreamReader(aFileName, Encoding.UTF8));
				// Disables resolving of external entities and DTDs referenced by the file.
				aReader.XmlResolver = null;

				while (aReader.Read())
				{
					switch (aReader.NodeType)
					{
						case XmlNodeType.Element:
							if (aReader.Name == "PropValueExport")
							{
								ReadXmlAll(aReader, aMS);
							}
							break;
						case XmlNodeType.EndElement:
							break;
					}
				}
				isSuccess = true;
			}
			finally
			{
				if (aReader != null) aReader.Close();
				aMS.EndInMemoryTransaction(isSuccess, false);
			}
		}


		public void ReadXmlAll(XmlReader reader, TorlafenModelSource aMS)
		{
			String aClassName = "";

			for (int i = 0; i < reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Class")
				{
					aClassName = reader.Value;
				}
			}

			reader.MoveToElement();
			// An empty PropValueExport element has no instances, so no class lookup is done and
			// nothing is imported.
			if (reader.IsEmptyElement) return;

			var classByName = aMS.FindClassByName(aClassName);
			if (classByName == null)
				throw new TordaFenException(Tr.Translate("The class has not been found."));

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Instance")
						{
							ReadInstanceAllValues(reader, aMS);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		private (string aPropName, string aPropVal, TorlafenPicValue aPicVal) ReadProperty(XmlReader reader, TorlafenModelSource aMS)
		{
			String aPropName = "";
			String aPropVal = "";
			TorlafenPicValue aPicVal = null;

			for (int i = 0; i < reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Name")
				{
					aPropName = reader.Value;
				}
				else if (reader.Name == "Val")
				{
					aPropVal = reader.Value;
				}
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement) return (aPropName, aPropVal, aPicVal);

			
			// Returns on the first end tag, which is the Property end when a picture is present
			// only if ReadXmlDatum leaves the reader past its own TorlafenValue end.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "TorlafenValue")
						{
							aPicVal = new TorlafenPicValue();
							aPicVal.ReadXmlDatum(reader);
						}
						break;
					case XmlNodeType.EndElement:
						return (aPropName, aPropVal, aPicVal);
				}
			}
			return (aPropName, aPropVal, aPicVal);

		}

		private void ReadInstanceAllValues(XmlReader reader, TorlafenModelSource aMS)
		{
			QuanoLix.TorlafenReference aRef = QuanoLix.TorlafenReference.Empty;
			for (int i = 0; i < reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ID")
				{
					aRef = new QuanoLix.TorlafenReference(reader.Value);
				}
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement) return;

			List<String> aNames = new List<String>();
			List<String> aValues = new List<String>();
			List<TorlafenPicValue> aPicValues = new List<TorlafenPicValue>();
			Boolean keepReading = true;
			// The & operator calls Read before testing keepReading, so the loop exits only after
			// reading one node past this instance's end tag; the outer loop in ReadXmlAll
			// therefore never sees that end tag.
			while (reader.Read() & keepReading)
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Property")
						{
							(string propName, string propVal, TorlafenPicValue aPicVale) = ReadProperty(reader, aMS);
							aNames.Add(propName);
							aValues.Add(propVal);
							aPicValues.Add(aPicVale);
						}
						break;
					case XmlNodeType.EndElement:
						keepReading = false;
						break;
				}
			}
			TorlafenClass aClass = aMS.FindClassById(aRef.ClassId);
			TorlafenInstRef aInstRef = new TorlafenInstRef(aRef);

			try
			{
				// A failed lookup is only logged; a null Instance afterwards is handled by
				// creating it below.
				aMS.GetInstanceForUpdate(aInstRef);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.ExceptionHandling, e.Message, e);
			}

			if (aInstRef.Instance == null)
			{
				// A missing instance is created with the exported instance id, so references
				// written by other instances in the same file still resolve.
				aInstRef.Instance = aClass.CreateInstance(aRef.InstanceId);
				aMS.AddInstanceIntoMemory(aInstRef.Instance, false);
				aMS.GetActiveTransaction().CreateInstance(aInstRef.Instance);
			}

			for (int i = 0; i < aNames.Count; ++i)
			{
				// An unknown property name aborts the import, which rolls back the whole
				// transaction.
				int index = aClass.GetPropertyIndex(aNames[i]);
				if (index == -1)
				{
					throw new TordaFenException(Tr.Translate("Property has not been found."));
				}

				String aVal = aValues[i];
				
				TorlafenPicValue aPicValue = aPicValues[i];
				TorlafenValue aValue = aInstRef.Instance.GetValue(index);

				// An empty Val with no picture clears the value; an empty string exported from a
				// defined value cannot be told apart from an undefined one.
				if (aVal == "" && aPicValue == null)
				{
					aValue.Clear();
					continue;
				}

				// References and reference lists are added as relations instead of set on the
				// value, so existing relations are kept alongside the imported ones.
				switch (aValue.Type)
				{
					case TorlafenValueType.Reference:
						TorlafenReference aRef2 = new TorlafenReference(aVal);
						aMS.AddRelation(aRef, aClass.GlobalProperties[index].Name, aRef2);
						break;
					case TorlafenValueType.ArrayOfReference:
						TorlafenRefArray aArray = new TorlafenRefArray(aVal, ',');
						for (int j = 0; j < aArray.Count; ++j)
						{
							aMS.AddRelation(aRef, aClass.GlobalProperties[index].Name, aArray[j]);
						}
						break;
					case TorlafenValueType.Pic:
						aValue.Set(aPicValue);
						break;
					default:
						aValue.Set(aVal);
						break;
				}
			}


		}
	}
}
