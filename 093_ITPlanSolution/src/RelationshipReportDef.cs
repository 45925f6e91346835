/*
 * Holds the definition of a relationship report between a row dataset and a column dataset, stores
 * it as one XML element, and validates it against the class model. There are two shapes: simple,
 * which names a from class, a to class and a Class.Property relation, and complex, which names a
 * relation class with its column and row reference properties; relType picks the shape. ReadXml
 * and WriteXml share the same attribute names, and GetDefAsString wraps WriteXml to produce text
 * that the string overload of ReadXml accepts. RelClass, Property and the two exclusivity flags
 * are set only by Check, so they reflect the model only after a successful Check.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class RelationshipReportDef
	{
		public RelationshipReportDef()
		{
		}

		public const string XMLTAG = "RelationshipReportDef";

		/// <summary>
		/// Display names for the ITPolicyArch relation class in its two roles; ExtractClass reduces
		/// either one to the bare class name, e.g. "ITPolicyArch (Type=Implements)" gives
		/// "ITPolicyArch".
		/// </summary>
		public const string ITPolicyArchImplements = "ITPolicyArch (Type=Implements)";
		public const string ITPolicyArchAffected = "ITPolicyArch (Type=IsAffected)";
		public const string TypeAffectedValue = "Is Affected";
		public const string TypeImplementsValue = "Implements";

		/// <summary>
		/// These flags, like Color, RelClass and Property, are held only in memory; WriteXml does
		/// not store them.
		/// </summary>
		private bool bAllowCopyRows;
		private bool bAllowCopyCols;
		private AlfaClass relClass;
		private AlfaProperty property;
		/// <summary>
		/// Check sets these from the relation's reference types and clears both first, so a failed
		/// check or a complex definition leaves them false.
		/// </summary>
		private bool bColExclusive;
		private bool bRowExclusive;

		/// <summary>
		/// Any value other than "Simple" (compared ignoring case) makes WriteXml and Check treat
		/// the definition as complex.
		/// </summary>
		private string relType = "Simple";
		private string vertQuery = "";
		private string vertQueryInstructions = "";
		private string horzQuery = "";
		private string horzQueryInstructions = "";
		private string fromClass = "";
		private string toClass = "";
		private string relation = "";
		/// <summary>
		/// Check compares this to "ROW" with case counted; any other value puts the from side on
		/// the columns.
		/// </summary>
		private string fromLocation = "ROW";
		private string relClassName = "";
		private string colProp = "";
		private string rowProp = "";
		private Color color = Color.Red;
		/// <summary>
		/// Defaults to -1, and ReadXml keeps the current value when the attribute is not a valid
		/// integer.
		/// </summary>
		private int maxColLength = -1;

		/// <summary>
		/// Builds a new sorted list on each call, made of the classes in the comma-separated
		/// literal plus the two ITPolicyArch display variants.
		/// </summary>
		public static AlfaStrArray GetComplexRelationClasses()
		{
			AlfaStrArray strArr = new AlfaStrArray("BusinessDataUsage,ProjectArch,DemandArch,ValueNodeArch,PlatformElementDependency,VMMeasureTypeArch,BusinessAppraisal,BusinessQuestionOptOut", ',');

			strArr.Add(ITPolicyArchImplements);
			strArr.Add(ITPolicyArchAffected);

			strArr.Sort();
			return strArr;
		}

		public string RelType
		{
			get { return relType; }
			set { relType = value; }
		}

		public string VertQuery
		{
			get { return vertQuery; }
			set { vertQuery = value; }
		}

		public string VertQueryInstructions
		{
			get { return vertQueryInstructions; }
			set { vertQueryInstructions = value; }
		}

		public string HorzQuery
		{
			get { return horzQuery; }
			set { horzQuery = value; }
		}

		public string HorzQueryInstructions
		{
			get { return horzQueryInstructions; }
			set { horzQueryInstructions = value; }
		}

		public string FromClass
		{
			get { return fromClass; }
			set { fromClass = value; }
		}

		public string ToClass
		{
			get { return toClass; }
			set { toClass = value; }
		}

		public string Relation
		{
			get { return relation; }
			set { relation = value; }
		}

		public string FromLocation
		{
			get { return fromLocation; }
			set { fromLocation = value; }
		}

		public Color Color
		{
			get { return color; }
			set { color = value; }
		}

		public AlfaClass RelClass
		{
			get { return relClass; }
			set { relClass = value; }
		}

		public AlfaProperty Property
		{
			get { return property; }
			set { property = value; }
		}

		public bool AllowCopyRows
		{
			get { return bAllowCopyRows; }
			set { bAllowCopyRows = value; }
		}

		public bool AllowCopyCols
		{
			get { return bAllowCopyCols; }
			set { bAllowCopyCols = value; }
		}

		public bool ColExclusive
		{
			get { return bColExclusive; }
			set { bColExclusive = value; }
		}

		public bool RowExclusive
		{
			get { return bRowExclusive; }
			set { bRowExclusive = value; }
		}

		// The Rel Class for Complex Definition
		public string RelClassName
		{
			get
			{
				return relClassName;
			}
			set
			{
				relClassName = value;
			}
		}

		public string ColProperty
		{
			get
			{
				return colProp;
			}
			set
			{
				colProp = value;
			}
		}

		public string RowProperty
		{
			get
			{
				return rowProp;
			}
			set
			{
				rowProp = value;
			}
		}

		public int MaxColLength
		{
			get
			{
				return maxColLength;
			}
			set
			{
				maxColLength = value;
			}
		}

		/// <summary>
		/// Returns the first space-separated token, so "ITPolicyArch (Type=IsAffected)" becomes
		/// "ITPolicyArch" and a name without spaces comes back unchanged; if splitting yields no
		/// token, the input is returned as is.
		/// </summary>
		public static string ExtractClass(string aClassName)
		{
			AlfaStrArray strArr = new AlfaStrArray(aClassName, ' ');
			if (strArr.Count > 0)
			{
				return strArr[0];
			}

			return aClassName;
		}

		/// <summary>
		/// Writes the definition into a memory stream as UTF-8 XML, flushes the writer so every
		/// byte reaches the stream, rewinds, and reads the whole stream back as text; the finally
		/// block closes the stream even if writing throws.
		/// </summary>
		public string GetDefAsString()
		{
			MemoryStream stream = null;

			try
			{
				stream = new MemoryStream();
				AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8);
				WriteXml(xmlWriter);
				xmlWriter.Flush();
				stream.Position = 0;
				return new System.IO.StreamReader(stream, Encoding.UTF8).ReadToEnd();
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Loads attributes from text such as GetDefAsString produces; an empty string leaves every
		/// field unchanged, and any attribute missing from the XML also keeps its current value.
		/// </summary>
		public void ReadXml(string anXml)
		{
			if (anXml == "")
			{
				return;
			}

			MemoryStream stream = null;
			XmlTextReader xmlReader = null;

			try
			{
				stream = new MemoryStream();
				// The text is encoded into a memory stream so XmlTextReader can parse it; without
				// the flush and the rewind the reader would find no bytes.
				StreamWriter sw = new StreamWriter(stream);
				sw.Write(anXml);
				sw.Flush();
				stream.Position = 0;

				xmlReader = new XmlTextReader(stream);
				// DTDs are refused and no resolver is set, so the reader does not load external
				// resources.
				xmlReader.DtdProcessing = DtdProcessing.Prohibit;
				xmlReader.XmlResolver = null;

				while (xmlReader.Read())
				{
					switch (xmlReader.NodeType)
					{
						case XmlNodeType.Element:
						{
							if (xmlReader.Name == XMLTAG)
							{
								ReadXml(xmlReader);
							}
							break;
						}
						// The private reader consumes the definition element up to its own end
						// tag, so the first end tag seen here belongs to an enclosing element and
						// parsing stops there.
						case XmlNodeType.EndElement:
						{
							return;
						}
					} //switch
				} //while
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Copies the attributes of the current element into the fields by name and ignores unknown
		/// names.
		/// </summary>
		private void ReadXml(XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				switch (reader.Name)
				{
					case "RelationType":
					{
						relType = reader.Value;
						break;
					}
					case "VertQuery":
					{
						vertQuery = reader.Value;
						break;
					}
					case "VertQueryInstructions":
					{
						vertQueryInstructions = reader.Value;
						break;
					}
					case "HorzQuery":
					{
						horzQuery = reader.Value;
						break;
					}
					case "HorzQueryInstructions":
					{
						horzQueryInstructions = reader.Value;
						break;
					}
					case "FromClass":
					{
						fromClass = reader.Value;
						break;
					}
					case "ToClass":
					{
						toClass = reader.Value;
						break;
					}
					case "Relation":
					{
						relation = reader.Value;
						break;
					}
					case "FromLocation":
					{
						fromLocation = reader.Value;
						break;
					}
					case "MaxColLength":
					{
						try
						{
							// An unparsable value is swallowed, and maxColLength keeps what it
							// had.
							maxColLength = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					}
					case "RelationClass":
					{
						relClassName = reader.Value;

						// A bare "ITPolicyArch" is read as the Implements variant so that it
						// matches an entry of GetComplexRelationClasses.
						if (relClassName == "ITPolicyArch")
						{
							relClassName = ITPolicyArchImplements;
						}
						break;
					}
					case "ColProperty":
					{
						colProp = reader.Value;
						break;
					}
					case "RowProperty":
					{
						rowProp = reader.Value;
						break;
					}
				}
			}

			// Moves back from the attribute nodes to the element so that IsEmptyElement describes
			// the element itself.
			reader.MoveToElement();

			if (reader.IsEmptyElement)
			{
				return;
			}

			// For a non-empty element, child content is skipped up to the matching end tag so the
			// caller resumes after this element.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement
					&& reader.Name == XMLTAG)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Writes one element in which the queries, the type and MaxColLength are always present;
		/// only the attributes of the active shape follow, so the values of the inactive shape are
		/// not stored.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("VertQuery", vertQuery);
			xmlWriter.WriteAttributeString("VertQueryInstructions", vertQueryInstructions);
			xmlWriter.WriteAttributeString("HorzQuery", horzQuery);
			xmlWriter.WriteAttributeString("HorzQueryInstructions", horzQueryInstructions);
			xmlWriter.WriteAttributeString("RelationType", relType);
			xmlWriter.WriteAttributeString("MaxColLength", XmlConvert.ToString(maxColLength));

			// Complex Relations
			if (relType.Equals("Simple", StringComparison.InvariantCultureIgnoreCase))
			{
				xmlWriter.WriteAttributeString("FromClass", fromClass);
				xmlWriter.WriteAttributeString("ToClass", toClass);
				xmlWriter.WriteAttributeString("Relation", relation);
				xmlWriter.WriteAttributeString("FromLocation", fromLocation);
			}
			else
			{
				xmlWriter.WriteAttributeString("RelationClass", relClassName);
				xmlWriter.WriteAttributeString("ColProperty", colProp);
				xmlWriter.WriteAttributeString("RowProperty", rowProp);
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Checks run in a fixed order, and the first rule that fails throws AlfaSolutionException
		/// with a translated message; the two flags are reset before any check.
		/// </summary>
		public void Check(IAlfaContext aCntx)
		{
			bRowExclusive = false;
			bColExclusive = false;
			if (vertQuery.Trim() == "")
			{
				throw new AlfaSolutionException(SolTr.Translate("Datasets have not been defined for the rows."));
			}

			if (horzQuery.Trim() == "")
			{
				throw new AlfaSolutionException(SolTr.Translate("Columns data set definition is undefined."));
			}

			if (relType.Equals("Simple", StringComparison.InvariantCultureIgnoreCase))
			{
				if (fromClass == "")
				{
					throw new AlfaSolutionException(SolTr.Translate("The From Class is not defined."));
				}
				if (toClass == "")
				{
					throw new AlfaSolutionException(SolTr.Translate("The To Class is not defined."));
				}
				if (relation == "")
				{
					throw new AlfaSolutionException(SolTr.Translate("The relation is not defined."));
				}

				AlfaClass cls = aCntx.FindClassByName(fromClass);
				if (cls == null)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("Cannot find class {0}."), fromClass));
				}
				cls = aCntx.FindClassByName(toClass);
				if (cls == null)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("Cannot find class {0}."), toClass));
				}

				// The relation must split on dots into exactly two parts, class and property, e.g.
				// "X.Y" gives class X and property Y, while "X" or "X.Y.Z" is rejected.
				AlfaStrArray strArr = new AlfaStrArray(relation, '.');
				if (strArr.Count != 2)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("Invalid relation {0}."), relation));
				}

				relClass = aCntx.FindClassByName(strArr[0]);
				if (relClass == null)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("Cannot find class {0}."), strArr[0]));
				}
				// The class part must equal fromClass exactly, with case counted.
				if (!relClass.Name.Equals(fromClass))
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("The relation class must be equal to the From class."), relation));
				}

				AlfaProperty prop = relClass.GetProperty(strArr[1]);
				if (prop == null || prop.IsStatic || !prop.IsPersistent || !prop.IsReference())
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("The relation {0} has not been found or has an invalid type."), relation));
				}

				property = prop;
				// The side named by fromLocation is marked exclusive only when the property type
				// is exactly Reference, which may be narrower than what IsReference accepted
				// above.
				if (prop.Type == AlfaValueType.Reference)
				{
					if (fromLocation.Equals("ROW"))
					{
						bRowExclusive = true;
					}
					else
					{
						bColExclusive = true;
					}
				}

				// If the property names a back reference and its first type-info entry resolves to
				// a class whose back property is a Reference, the opposite side is marked
				// exclusive too; e.g. fromLocation "ROW" with Reference types both ways sets both
				// flags.
				if (prop.BackReference != "" && prop.TypeInfo.Count != 0)
				{
					cls = aCntx.FindClassByName(prop.TypeInfo[0]);
					if (cls != null)
					{
						AlfaProperty backProp = cls.GetProperty(prop.BackReference);
						if (backProp != null && backProp.Type == AlfaValueType.Reference)
						{
							if (fromLocation.Equals("ROW"))
							{
								bColExclusive = true;
							}
							else
							{
								bRowExclusive = true;
							}
						}
					}
				}
			}
			// Complex Relation
			else
			{
				// In the complex branch the stored name may carry a "(Type=...)" suffix, so only
				// its first token is looked up.
				if (String.IsNullOrEmpty(relClassName))
				{
					throw new AlfaSolutionException(SolTr.Translate("The Relation Class must be defined."));
				}

				string cn = RelationshipReportDef.ExtractClass(relClassName);
				relClass = aCntx.FindClassByName(cn);
				if (relClass == null)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("The Relation class {0} has not been found."), cn));
				}

				// Both properties must exist on the relation class with Reference type and must
				// not be the same property; this branch sets neither Property nor the flags.
				AlfaProperty colProperty = relClass.GetProperty(colProp);
				if (colProperty == null ||
					colProperty.Type != AlfaValueType.Reference)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("The Relation class {0} does not have property {1} or has an invalid type."), cn, colProp));
				}

				AlfaProperty rowProperty = relClass.GetProperty(rowProp);
				if (rowProperty == null ||
					rowProperty.Type != AlfaValueType.Reference)
				{
					throw new AlfaSolutionException(String.Format(SolTr.Translate("The Relation class {0} does not have property {1} or has an invalid type."), cn, rowProp));
				}

				if (colProperty == rowProperty)
				{
					throw new AlfaSolutionException(SolTr.Translate("Column property cannot be equal to row property."));
				}
			}
		}
	}
}
