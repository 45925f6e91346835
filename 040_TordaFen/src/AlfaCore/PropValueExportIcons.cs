/*
 * Writes the global property values of one class's instances to a UTF-8 XML file and reads such a
 * file back into a model source. On export, each data set row becomes an Instance element holding
 * one Property element per column. On import, the whole read runs inside an in-memory transaction:
 * ReadXmlAll walks the Instance elements, ReadInstanceAllValues collects name, value and picture
 * triples through ReadProperty, and then it loads or creates the instance and applies each value.
 * The transaction is always ended in a finally block with the success flag, so any exception ends
 * it with false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	public class PropValueExportIcons : PropValueExport
	{
		/// <summary>
		/// Rows are filtered only when the data set has a NAME column and iconsToExport is
		/// non-null; otherwise every row is written. For example, with the list {"A"} and rows
		/// named "A" and "B", only "A" is exported.
		/// </summary>
		public void ExportAllPropertyValues(String aFileName, AlfaModelSource aMS, AlfaClass aClass, AlfaStrArray iconsToExport)
		{
			// The same comma-joined list selects the query columns and, split again in the loop
			// below, drives the per-row properties, so both follow one order.
			String aProps = aClass.GetGlobalPropertiesNames().ToCommaString();

			AlfaSql aSQL = new AlfaSql(aClass.Name, aProps);
			AlfaDataSet aSet = aMS.GetDataSet(aSQL);
			AlfaXmlWriter aWriter = null;

			try
			{
				aWriter = new AlfaXmlWriter(aFileName, Encoding.UTF8);

				aWriter.WriteStartDocument();
				aWriter.WriteStartElement("PropValueExport");

				aWriter.WriteAttributeString("Class", aClass.Name);

				bool haveNameProperty1 = aSet.Columns.Contains("NAME");
				for (int i = 0; i < aSet.Count; i++)
				{
					if (haveNameProperty1 && iconsToExport != null)
					{
						string iconName = aSet.GetString(i, "NAME", false);
						if (!iconsToExport.Contains(iconName)) continue;
					}

					aWriter.WriteStartElement("Instance");
					// The import rebuilds an AlfaReference from this string and resolves the
					// instance's class from its ClassId.
					aWriter.WriteAttributeString("ID", aSet[i].Reference.ToString());

					foreach (String aProp in new AlfaStrArray(aProps, ","))
					{
						aWriter.WriteStartElement("Property");
						aWriter.WriteAttributeString("Name", aProp);
						AlfaValue aValue = aSet.GetValue(i, aProp);
						// A reference array goes into Val as a comma list. A picture becomes
						// nested XML with no Val attribute, so on import its Val stays empty and
						// the picture comes from the child element.
						if (aValue.Defined() && aValue.Type == AlfaValueType.ReferenceArray)
						{
							aWriter.WriteAttributeString("Val", ((AlfaRefCValue)aValue).Datum.ToCommaString());
						}
						else if (aValue.Defined() && aValue.Type == AlfaValueType.Picture && aValue is AlfaPicValue aPicValue)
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
				// If the writer constructor throws, aWriter is still null and there is nothing to
				// close.
				if (aWriter != null) aWriter.Close();
			}
		}

		public void ImportAllPropertyValues(String aFileName, AlfaModelSource aMS)
		{
			XmlTextReader aReader = null;

			// Because the transaction starts before the file is opened, a failure to open the file
			// also ends the transaction with isSuccess false.
			aMS.StartInMemoryTransaction(true);
			Boolean isSuccess = false;
			try
			{
				aReader = new XmlTextReader(new StreamReader(aFileName, Encoding.UTF8));
				// With a null resolver, external resources such as DTDs are not fetched.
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


		/// <summary>
		/// Expects the reader on the PropValueExport start tag. The Class attribute is only checked
		/// for existence; each instance's actual class comes from its ID.
		/// </summary>
		public void ReadXmlAll(XmlReader reader, AlfaModelSource aMS)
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
			if (reader.IsEmptyElement) return;

			var classByName = aMS.FindClassByName(aClassName);
			if (classByName == null)
				throw new AlfaCoreException(Tr.Translate("The class has not been found."));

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

		/// <summary>
		/// Returns "" and null for anything missing, including when the element is empty.
		/// </summary>
		private (string aPropName, string aPropVal, AlfaPicValue aPicVal) ReadProperty(XmlReader reader, AlfaModelSource aMS)
		{
			String aPropName = "";
			String aPropVal = "";
			AlfaPicValue aPicVal = null;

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
						if (reader.Name == "AlfaValue")
						{
							aPicVal = new AlfaPicValue();
							aPicVal.ReadXmlDatum(reader);
						}
						break;
					case XmlNodeType.EndElement:
						return (aPropName, aPropVal, aPicVal);
				}
			}
			return (aPropName, aPropVal, aPicVal);

		}

		private void ReadInstanceAllValues(XmlReader reader, AlfaModelSource aMS)
		{
			QuanoLix.AlfaReference aRef = QuanoLix.AlfaReference.Empty;
			for (int i = 0; i < reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ID")
				{
					aRef = new QuanoLix.AlfaReference(reader.Value);
				}
			}

			reader.MoveToElement();
			if (reader.IsEmptyElement) return;

			List<String> aNames = new List<String>();
			List<String> aValues = new List<String>();
			List<AlfaPicValue> aPicValues = new List<AlfaPicValue>();
			Boolean keepReading = true;
			// keepReading is tested before Read, so the loop stops on this instance's end tag
			// and the outer loop in ReadXmlAll continues with the node after it.
			while (keepReading && reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "Property")
						{
							(string propName, string propVal, AlfaPicValue aPicVale) = ReadProperty(reader, aMS);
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
			AlfaClass aClass = aMS.FindClassById(aRef.ClassId);
			AlfaInstRef aInstRef = new AlfaInstRef(aRef);

			// A load failure is only logged. If Instance is still null afterwards, a new instance
			// is created with the same instance id and registered both in memory and in the
			// transaction.
			try
			{
				aMS.GetInstanceForUpdate(aInstRef);
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
			}

			if (aInstRef.Instance == null)
			{
				aInstRef.Instance = aClass.CreateInstance(aRef.InstanceId);
				aMS.AddInstanceIntoMemory(aInstRef.Instance, false);
				aMS.GetActiveTransaction().CreateInstance(aInstRef.Instance);
			}

			for (int i = 0; i < aNames.Count; ++i)
			{
				// An unknown property name throws, and ImportAllPropertyValues then ends the
				// transaction with false.
				int index = aClass.GetPropertyIndex(aNames[i]);
				if (index == -1)
				{
					throw new AlfaCoreException(Tr.Translate("Property has not been found."));
				}

				String aVal = aValues[i];
				
				AlfaPicValue aPicValue = aPicValues[i];
				AlfaValue aValue = aInstRef.Instance.GetValue(index);

				// An empty Val with no picture clears the value, so a value exported as an empty
				// string is cleared on import.
				if (aVal == "" && aPicValue == null)
				{
					aValue.Clear();
					continue;
				}

				switch (aValue.Type)
				{
					// References are added as relations rather than set directly. An array value
					// such as "r1,r2" results in two AddRelation calls.
					case AlfaValueType.Reference:
						AlfaReference aRef2 = new AlfaReference(aVal);
						aMS.AddRelation(aRef, aClass.GlobalProperties[index].Name, aRef2);
						break;
					case AlfaValueType.ReferenceArray:
						AlfaRefArray aArray = new AlfaRefArray(aVal, ',');
						for (int j = 0; j < aArray.Count; ++j)
						{
							aMS.AddRelation(aRef, aClass.GlobalProperties[index].Name, aArray[j]);
						}
						break;
					case AlfaValueType.Picture:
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
