/*
 * Provides XML helpers: an XmlNode list with set operations, a base class for objects that read
 * and write one element, and an indented writer. XmlNodeArray keeps nodes in insertion order; its
 * union, intersection and difference keep first-seen order and drop repeats.
 * AlfaXmlSerializableBase reads or writes one element in a fixed order: attributes, then child
 * elements, with subclasses supplying each part. XmlSerializableUtils turns such objects into text
 * through AlfaXmlWriter and back through a reader, then copies or compares objects by that text.
 * It also offers attribute read/write extensions, schema inference and XmlSerializer wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;
using QuanoLix;
///////////////////////////////////////////////////////////////
namespace QuanoLix
{
	/// <summary>
	/// ArrayList typed to XmlNode through hiding members; items are compared by IndexOf, Contains
	/// and the != operator rather than by node content.
	/// </summary>
	[Serializable()]
	public class XmlNodeArray : ArrayList
	{
		public XmlNodeArray() : base() { }
		public XmlNodeArray(int aSize) : base(aSize) { }
		public XmlNodeArray(XmlNodeArray NodeArray)
		{
			Set(NodeArray);
		}
		/// <summary>
		/// Null entries of the collection are skipped; any other non-XmlNode entry makes the cast
		/// throw InvalidCastException.
		/// </summary>
		public XmlNodeArray(ICollection aCollection)
		{
			IEnumerator en = aCollection.GetEnumerator();
			while(en.MoveNext())
			{
				object o = en.Current;
				if (o != null) Add((XmlNode)o);
			}
		}
		public XmlNodeArray(XmlNode Node)
		{
			Add(Node);
		}
        /// <summary>
        /// A constant hash keeps any two arrays that Equals treats as equal hashing alike, since
        /// Equals looks at element order and identity.
        /// </summary>
        public override int GetHashCode()
        {
			return 0;
        }
        /// <summary>
        /// Equal only when both arrays have the same count and the same node at each position; the
        /// same nodes in another order compare unequal.
        /// </summary>
        public override bool Equals(object anObj)
		{
			if(anObj is XmlNodeArray)
			{
				XmlNodeArray n1 = (XmlNodeArray)anObj;
				if(this.Count != n1.Count) return false;
				for(int i = 0; i < Count; i++)
				{
					if(this[i] != n1[i]) return false;
				}
				return true;
			}
			return false;
		}
		public object ItemAt(int index)
		{
			return this[index];
		}
		public int GetCount()
		{
			return Count;
		}
		public void AddItem(object obj)
		{
			Add((XmlNode)obj);
		}
		public void AdjoinItem(object obj)
		{
			Adjoin((XmlNode)obj);
		}
		public void RemoveItem(object obj)
		{
			Remove((XmlNode)obj);
		}
		public void RemoveAll(XmlNode Node)
		{
			// Walks backwards so RemoveAt does not shift the items still to be checked; every
			// occurrence of the node goes.
			for(int i = Count-1; i >= 0; i--) if(this[i] == Node) RemoveAt(i);
		}
		/// <summary>
		/// A start at or past Count gives an empty array rather than an error.
		/// </summary>
		public XmlNodeArray SubArray(int start)
		{
			XmlNodeArray NodeArray = new XmlNodeArray();
			for(int i = start; i < Count; i++) NodeArray.Add(this[i]);
			return NodeArray;
		}
		/// <summary>
		/// Unlike the one-argument form, a start at or past Count throws even when aCount is 0.
		/// With Count 3, start 1 and aCount 2 copy items 1 and 2, while start 2 and aCount 2 throws
		/// because 4 exceeds 3.
		/// </summary>
		public XmlNodeArray SubArray(int start, int aCount)
		{
			if(start >= Count) throw new IndexOutOfRangeException("SubArray: Start Index out of range");
			if(start+aCount > Count) throw new IndexOutOfRangeException("SubArray: Count out of range");
			XmlNodeArray NodeArray = new XmlNodeArray();
			for(int i = start; i < start + aCount; i++) NodeArray.Add(this[i]);
			return NodeArray;
		}
		/// <summary>
		/// Hides the ArrayList indexer so reads come back as XmlNode; the cast to ArrayList reaches
		/// the base storage, which still accepts any object through base-typed references.
		/// </summary>
		new public XmlNode this[int index]
		{
			get
			{
				return (XmlNode)((ArrayList)this)[index];
			}
			set
			{
				((ArrayList)this)[index] = value;
			}
		}
		new public int Add(XmlNode Node)
		{
			return base.Add(Node);
		}
		/// <summary>
		/// Returns the index of the last item after appending, so appending an empty array to an
		/// empty one returns -1.
		/// </summary>
		public int Add(XmlNodeArray NodeArray)
		{
			for(int i = 0; i < NodeArray.Count; i++) Add(NodeArray[i]);
			return Count - 1;
		}
		public void DetachAt(int index)
		{
			RemoveAt(index);
		}
		public void Detach(XmlNode Node)
		{
			base.Remove(Node);
		}
		/// <summary>
		/// Clears first, then copies references one by one; the nodes themselves are shared, not
		/// cloned.
		/// </summary>
		public void Set(XmlNodeArray NodeArray)
		{
			Clear();
			for(int i = 0; i < NodeArray.Count; i++) Add(NodeArray[i]);
		}
		/// <summary>
		/// Presizes the new array to this Count, then fills it through Set, so both arrays hold the
		/// same node references.
		/// </summary>
		public XmlNodeArray Copy()
		{
			XmlNodeArray NodeArray = new XmlNodeArray(Count);
			NodeArray.Set(this);
			return NodeArray;
		}
		/// <summary>
		/// A null node leaves the array empty instead of storing a null entry.
		/// </summary>
		public void Set(XmlNode Node)
		{
			Clear();
			if(Node == null) return;
			Add(Node);
		}
		public void AddAt(XmlNode Node, int loc)
		{
			Insert(loc, Node);
		}
		/// <summary>
		/// Returns false and adds nothing when the node is already present, which keeps the array
		/// free of repeats as long as only Adjoin is used.
		/// </summary>
		public bool Adjoin(XmlNode Node)
		{
			if(Contains(Node)) return false;
			Add(Node);
			return true;
		}
		public void Adjoin(XmlNodeArray NodeArray)
		{
			for(int i = 0; i < NodeArray.Count; i++) Adjoin(NodeArray[i]);
		}
		/// <summary>
		/// Null entries contribute nothing but still get their separating newline.
		/// </summary>
		public override string ToString()
		{
			string str = "";
			for(int i = 0; i < Count; i++)
			{
				if(i > 0) str += "\n";
				str += this[i]?.ToString();
			}
			return str;
		}
		/// <summary>
		/// Items of this array come first, then new items of the argument, each only once. For
		/// example, {a,b,a} with {b,c} gives {a,b,c}.
		/// </summary>
		public XmlNodeArray Union(XmlNodeArray NodeArray)
		{
			XmlNodeArray NodeArray1 = new XmlNodeArray();
			for(int i = 0; i < Count; i++)
			{
				if(NodeArray1.IndexOf(this[i]) == -1) NodeArray1.Add(this[i]);
			}
			for(int i = 0; i < NodeArray.Count; i++)
			{
				if(NodeArray1.IndexOf(NodeArray[i]) == -1) NodeArray1.Add(NodeArray[i]);
			}
			return NodeArray1;
		}
		public bool HasIntersection(XmlNodeArray NodeArray)
		{
			for(int i = 0; i < Count; i++)
			{
				if(NodeArray.IndexOf(this[i]) != -1) return true;
			}
			return false;
		}
		/// <summary>
		/// Keeps this array's order and drops repeats: {a,b,a} with {a,c} gives {a}.
		/// </summary>
		public XmlNodeArray Intersection(XmlNodeArray NodeArray)
		{
			XmlNodeArray NodeArray1 = new XmlNodeArray();
			for(int i = 0; i < Count; i++)
			{
				if(NodeArray.IndexOf(this[i]) != -1 && NodeArray1.IndexOf(this[i]) == -1) NodeArray1.Add(this[i]);
			}
			return NodeArray1;
		}
		/// <summary>
		/// Items of this array absent from the argument, once each: {a,b,b} minus {a} gives {b}.
		/// </summary>
		public XmlNodeArray Difference(XmlNodeArray NodeArray)
		{
			XmlNodeArray NodeArray1 = new XmlNodeArray();
			for(int i = 0; i < Count; i++)
			{
				if(NodeArray.IndexOf(this[i]) == -1 && NodeArray1.IndexOf(this[i]) == -1) NodeArray1.Add(this[i]);
			}
			return NodeArray1;
		}
		public bool RemoveDuplications() // returns true if there were doublications and they were removed, otherwise
							  // return false and do nothing
		{
			bool Res = false;
			// The first occurrence of each node is kept, so {a,b,a,c} becomes {a,b,c}; the list is
			// rebuilt through Set in either case.
			XmlNodeArray ClearedArray = new XmlNodeArray(Count); // it will be array
							// without doublication
			for(int i = 0; i < Count; i++)
			{
				if(ClearedArray.IndexOf(this[i]) == -1)
				{
					ClearedArray.Add(this[i]);
				}
				else
				{
					Res = true;
				}
			}
			Set(ClearedArray);
			return Res;
		} // RemoveDuplications()
	}
	///////////////////////////////////////////////////////////////
	public abstract class AlfaXmlSerializableBase : IAlfaXmlSerializable
	{
		#region ITorlafenXmlSerializable Members
		/// <summary>
		/// Subclasses name the element tag and supply attribute and child handling; ReadXml and
		/// WriteXml fix the order in which those parts run.
		/// </summary>
		public abstract string XmlElementTag { get; }
		protected abstract void ClearXmlElements();
		protected abstract void ReadXmlAttrs(XmlReader xmlReader);
		protected abstract void WriteXmlAttrs(AlfaXmlWriter xmlWriter);
		protected abstract void ReadXmlElements(XmlReader xmlReader);
		protected abstract void WriteXmlElements(AlfaXmlWriter xmlWriter);
		/// <summary>
		/// The reader must sit on the object's start element so attributes can be read before
		/// moving. ClearXmlElements runs even for an empty element, so stale children are dropped.
		/// The loop returns on the first end tag it meets, so ReadXmlElements must leave the reader
		/// on the last node of the child it read; otherwise the child's own end tag ends the parent
		/// early. Text and other node types are skipped.
		/// </summary>
		public void ReadXml(XmlReader xmlReader)
		{
			ReadXmlAttrs(xmlReader);
			ClearXmlElements();
			if (!xmlReader.IsEmptyElement)
			{
				for (; xmlReader.Read(); )
				{
					switch (xmlReader.NodeType)
					{
						case XmlNodeType.Element: ReadXmlElements(xmlReader); break;
						case XmlNodeType.EndElement: return;
					}
				}
			}
		}
		/// <summary>
		/// Attributes have to be written before any child content, because an XmlWriter cannot add
		/// attributes once element content has started.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XmlElementTag);
			WriteXmlAttrs(xmlWriter);
			WriteXmlElements(xmlWriter);
			xmlWriter.WriteEndElement();
		}
		#endregion ITorlafenXmlSerializable Members
	}
	///////////////////////////////////////////////////////////////
	public static class XmlSerializableUtils
	{
		/// <summary>
		/// Writes a full document with an XML declaration to the file, which is created or
		/// overwritten, in UTF-8.
		/// </summary>
		public static void WriteXml(this IAlfaXmlSerializable anObj, string trgFileName)
		{
			using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(trgFileName, Encoding.UTF8))
			{
				xmlWriter.WriteStartDocument();
				anObj.WriteXml(xmlWriter);
				xmlWriter.WriteEndDocument();
			}
		}
		public static string WriteXmlContent(this IAlfaXmlSerializable anObj)
		{
			return WriteXml(anObj);
		}
		public static string WriteXml(this IAlfaXmlSerializable anObj)
		{
			return WriteXml(anObj, Encoding.UTF8, false);
		}
		public static string WriteXml(IAlfaXmlSerializable anObj, bool bExtractTechInfo)
		{
			return WriteXml(anObj, Encoding.UTF8, bExtractTechInfo);
		}

		public static string WriteXml(IAlfaXmlSerializable anObj, Encoding enc)
		{
			return WriteXml(anObj, enc, false);
		}
		/// <summary>
		/// Writes only the element, without a declaration, into memory, flushes the writer and
		/// rewinds so the reader sees every byte. With bExtractTechInfo, self-closing IxviDexInfo
		/// blocks are cut out of the text.
		/// </summary>
		public static string WriteXml(IAlfaXmlSerializable anObj, Encoding enc, bool bExtractTechInfo)
		{
			string techInfoHeader = "<IxviDexInfo";
			using (MemoryStream anOutStream = new MemoryStream())
			using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(anOutStream, enc))
			using (StreamReader reader = new StreamReader(anOutStream, enc))
			{
				anObj.WriteXml(xmlWriter);
				xmlWriter.Flush();
				anOutStream.Position = 0;
				string Res = reader.ReadToEnd();
				if (bExtractTechInfo)
				{
					while (true)
					{
						// Each block is removed from "<IxviDexInfo" through the next "/>", so
						// only self-closing tech-info elements are stripped. For example,
						// "<A><IxviDexInfo x=\"1\"/></A>" becomes "<A></A>". The indentation
						// around the removed block stays in the text.
						int iIndex = Res.IndexOf(techInfoHeader);
						if (iIndex == -1)
							break;

						// If a header has no following "/>", the loop stops and that block and any
						// later ones stay in the text.
						int iIndexEnd = Res.IndexOf("/>", iIndex);
						if (iIndexEnd == -1)
							break;
						iIndexEnd += 2;

						Res = Res.Remove(iIndex, iIndexEnd - iIndex);
					}
				}
				return Res;
			}
		}
		/// <summary>
		/// Blank input gives "". The first element met is the root, read while the depth counter is
		/// still zero, so its Name attribute is returned, or "" when that is missing or blank.
		/// Malformed XML makes Read throw XmlException.
		/// </summary>
		public static string ReadNameFromObjectXml(string xmlContent)
		{
			if (string.IsNullOrWhiteSpace(xmlContent))
				return "";

			int iAlfaCounter = 0;
			using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xmlContent)))
			using (XmlTextReader xmlTxt = new XmlTextReader(memStream))
			{
				// A null resolver stops the reader from fetching external DTDs or entities.
				xmlTxt.XmlResolver = null;
				while (xmlTxt.Read())
				{
					if (xmlTxt.NodeType == XmlNodeType.Element)
					{
						if (iAlfaCounter == 0)
							return xmlTxt.GetString("Name");
						if (xmlTxt.IsEmptyElement == false)
							iAlfaCounter++;
					}
					else if (xmlTxt.NodeType == XmlNodeType.EndElement)
					{
						iAlfaCounter--;
					}
				}
			}
			return "";
		}
		public static bool ReadXml(this IAlfaXmlSerializable anObj, string xmlContent)
		{
			return ReadXml(anObj, anObj.XmlElementTag, xmlContent, Encoding.UTF8);
		}
		public static bool ReadXml(this IAlfaXmlSerializable anObj, string anObjTag, string xmlContent)
		{
			return ReadXml(anObj, anObjTag, xmlContent, Encoding.UTF8);
		}
		/// <summary>
		/// Searches the whole document for the first element whose name, prefix included, matches
		/// anObjTag ignoring case, at any depth, and hands the reader to the object there. Returns
		/// false for blank text or when no element matches, leaving the object untouched.
		/// </summary>
		public static bool ReadXml(IAlfaXmlSerializable anObj, string anObjTag, string xmlContent, Encoding enc)
		{
			if (string.IsNullOrWhiteSpace(xmlContent)) return false;
			bool bRes = false;
			using (MemoryStream memStream = new MemoryStream(enc.GetBytes(xmlContent)))
			using (XmlTextReader xmlTxt = new XmlTextReader(memStream))
			{
				xmlTxt.XmlResolver = null;
				while (xmlTxt.Read())
				{
					if (xmlTxt.NodeType == XmlNodeType.Element)
					{
						if (string.Compare(xmlTxt.Name, anObjTag, StringComparison.OrdinalIgnoreCase) == 0)
						{
							anObj.ReadXml(xmlTxt);
							bRes = true;
							break;
						}
					}
				}
			}
			return bRes;
		}
		
		/// <summary>
		/// Advances the caller's reader; nodes before the match are consumed, and on false the
		/// reader has run to the end.
		/// </summary>
		public static bool ReadXml(IAlfaXmlSerializable anObj, string anObjTag, XmlReader xmlReader)
		{
			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (string.Compare(xmlReader.Name, anObjTag, StringComparison.OrdinalIgnoreCase) == 0)
					{
						anObj.ReadXml(xmlReader);
						return true;
					}
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// Copies by serializing the source and reading that text into the target. When no element
		/// named anObjTag is found, the target is left unchanged and nothing reports it.
		/// </summary>
		public static void Copy(IAlfaXmlSerializable srcObj, string anObjTag, IAlfaXmlSerializable trgObj)
		{
			string s = WriteXml(srcObj);
			ReadXml(trgObj, anObjTag, s);
		}
		/// <summary>
		/// The target's own tag is searched for, so when it differs from the source's tag nothing
		/// is copied unless a matching element appears inside the source's output.
		/// </summary>
		public static void CopyTo(this IAlfaXmlSerializable srcObj, IAlfaXmlSerializable trgObj)
		{
			string s = WriteXml(srcObj);
			ReadXml(trgObj, trgObj.XmlElementTag, s);
		}
		/// <summary>
		/// XmlConvert uses invariant formatting, so Width 1.5 and Height 2 give "1.5|2" whatever
		/// the current culture.
		/// </summary>
		public static string DSizeToXmlString(AlfaDSize anObj)
		{
			string Res = XmlConvert.ToString(anObj.Width) + @"|" + XmlConvert.ToString(anObj.Height);
			return Res;
		}
		/// <summary>
		/// "1.5|2" gives 1.5 by 2. Any count of parts other than two, such as "1|2|3", throws
		/// InvalidOperationException, and a non-numeric part throws FormatException from
		/// XmlConvert.
		/// </summary>
		public static AlfaDSize DSizeFromXmlString(string aStr)
		{
			string[] aLst = aStr.Split('|');
			if (aLst.Length != 2)
				throw new InvalidOperationException("Incorrect format of serialized string.");

			AlfaDSize Res = new AlfaDSize(XmlConvert.ToDouble(aLst[0]), XmlConvert.ToDouble(aLst[1]));
			return Res;
		}
		////////////////////////////////////////
		public static bool Equals(IAlfaXmlSerializable obj1, IAlfaXmlSerializable obj2)
		{
			return Equals(obj1, obj2, false);
		}
		/// <summary>
		/// Equality is ordinal text equality of the indented output, so two objects are equal
		/// exactly when they write the same characters, including attribute order.
		/// </summary>
		public static bool Equals(IAlfaXmlSerializable obj1, IAlfaXmlSerializable obj2, bool bExtractTechInfo)
		{
			string s1 = WriteXml(obj1, bExtractTechInfo);
			string s2 = WriteXml(obj2, bExtractTechInfo);
			return s1.Equals(s2);
		}
		/// <summary>
		/// The reader must be on an element. Each attribute is visited by index, then MoveToElement
		/// puts the reader back so the caller can go on from the element.
		/// </summary>
		public static AlfaNameValueCollection ReadElementAttributes(XmlReader reader)
		{
			AlfaNameValueCollection attrMap = new AlfaNameValueCollection(reader.AttributeCount);
			for (int i = 0; i < reader.AttributeCount; ++i)
			{
				reader.MoveToAttribute(i);
				string name = reader.Name;
				string value = reader.Value;
				if (name != null && value != null)
				{
					attrMap.Add(name, value);
				}
			}
			reader.MoveToElement(); //Moves the reader back to the element node.

			return attrMap;
		}
		//==============================
		public static string GenerateXSDFromXml(string srcXML)
		{
			// UTF-8 encoding keeps every character of the source text for inference.
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(srcXML)))
			using (XmlReader reader = XmlReader.Create(stream))
			{
				// Infers element and attribute types from the sample document alone.
				XmlSchemaInference infer = new global::System.Xml.Schema.XmlSchemaInference();
				XmlSchemaSet schemaSet = infer.InferSchema(reader);

				using (MemoryStream outStream = new MemoryStream(schemaSet.Count * 1024))
				using (StreamReader strReader = new StreamReader(outStream))
				{
					// Each schema is written after the previous one, so when inference yields
					// several schemas the string holds several schema documents back to back.
					foreach (XmlSchema schema in schemaSet.Schemas())
					{
						schema.Write(outStream);
					}
					outStream.Position = 0;
					return strReader.ReadToEnd();
				}
			}
		}
		/// <summary>
		/// Reports schema read problems on the console; with a callback given, XmlSchema.Read
		/// reports through it instead of throwing.
		/// </summary>
		static void ValidationCallBack(object sender, ValidationEventArgs e)
		{
			if (e.Severity == XmlSeverityType.Warning)
			{
				Console.Write("WARNING: ");
				Console.WriteLine(e.Message);
			}
			else if (e.Severity == XmlSeverityType.Error)
			{
				Console.Write("ERROR: ");
				Console.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// The old schema is compiled first and then widened by inference so that it also accepts
		/// srcXML; an old schema that fails to compile throws from Compile.
		/// </summary>
		public static string GenerateXSDFromXml(string srcXML, string oldXsd)
		{
			Encoding enc = Encoding.UTF8;
			using (MemoryStream orgXsdStream = new MemoryStream(enc.GetBytes(oldXsd)))
			using (MemoryStream stream = new MemoryStream(enc.GetBytes(srcXML)))
			using (XmlReader reader = XmlReader.Create(stream))
			{
				XmlSchema orgSchema = XmlSchema.Read(orgXsdStream, ValidationCallBack);
				XmlSchemaSet orgSchemaSet = new XmlSchemaSet();
				orgSchemaSet.Add(orgSchema);
				orgSchemaSet.Compile();
				XmlSchemaInference infer = new global::System.Xml.Schema.XmlSchemaInference();
				XmlSchemaSet schemaSet = infer.InferSchema(reader, orgSchemaSet);
				using (MemoryStream outStream = new MemoryStream(schemaSet.Count * 1024))
				using (StreamReader strReader = new StreamReader(outStream))
				{
					foreach (XmlSchema schema in schemaSet.Schemas())
					{
						schema.Write(outStream);
					}
					outStream.Position = 0;
					return strReader.ReadToEnd();
				}
			}
		}
		//==============================
		#region Processing string
		public static bool GetStringValue(XmlReader reader, string aName, out string val)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
			{
				val = attrValue;
				return true;
			}
			val = "";
			return false;
		}
		public static string GetStringValue(XmlReader reader, string aName)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
				return attrValue;
			return "";
		}
		public static string GetString(this XmlReader reader, string aName)
		{
			string attrValue = reader.GetAttribute(aName);
			return !string.IsNullOrWhiteSpace(attrValue) ? attrValue : "";
		}
		/// <summary>
		/// Same test as GetString, but absence is shown as null rather than "".
		/// </summary>
		public static string GetNullableString(this XmlReader reader, string aName)
		{
			string attrValue = reader.GetAttribute(aName);
			return !string.IsNullOrWhiteSpace(attrValue) ? attrValue : null;
		}
		#endregion

		#region Processing TorlafenStrArray
		/// <summary>
		/// Hands the raw attribute, which may be null, straight to the AlfaStrArray constructor,
		/// unlike GetStrArray, which checks for blank text first.
		/// </summary>
		public static AlfaStrArray GetStringArray(this XmlReader reader, string aName, char del = ',')
		{
			var attrValue = reader.GetAttribute(aName);
			return new AlfaStrArray(attrValue, del);
		}
		#endregion

		#region Processing integer
		/// <summary>
		/// A missing, non-numeric or overflowing value gives 0: "12" gives 12, while "abc" and
		/// "99999999999" both give 0.
		/// </summary>
		public static int GetInt(this XmlReader reader, string aName)
		{
			return int.TryParse(reader.GetAttribute(aName), out int val) ? val : 0;
		}
        #endregion

        #region Processing TorlafenStrArray
        public static AlfaStrArray GetStrArray(this XmlReader reader, string aName)
		{
			AlfaStrArray val = new AlfaStrArray();
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
				val.Set(attrValue, ',');
			return val;
		}

		public static void WriteStrArray(this XmlWriter writer, string aName, AlfaStrArray val)
		{
			writer.WriteAttributeString(aName, val.ToCommaString());
		}
		#endregion

		#region Processing boolean
		/// <summary>
		/// XmlConvert writes lower-case "true" or "false".
		/// </summary>
		public static void WriteBoolean(this XmlWriter writer, string aName, bool val)
		{
			writer.WriteAttributeString(aName, XmlConvert.ToString(val));
		}
		#endregion

		#region Processing string
		/// <summary>
		/// With bIgnoreEmptyValue set, a null or whitespace value writes no attribute at all.
		/// </summary>
		public static void WriteString(this XmlWriter writer, string aName, string val, bool bIgnoreEmptyValue = false)
		{
			if (bIgnoreEmptyValue == true && string.IsNullOrWhiteSpace(val))
				return;
			writer.WriteAttributeString(aName, val);
		}
		#endregion

		#region Processing integer
		public static void WriteInt(this XmlWriter writer, string anAttributeName, int iVal)
		{
			writer.WriteAttributeString(anAttributeName, XmlConvert.ToString(iVal));
		}
		/// <summary>
		/// A null value writes no attribute, and GetNullableInteger then reads it back as null.
		/// </summary>
		public static void WriteNullableInt(this XmlWriter writer, string anAttributeName, int? iVal)
		{
			if (iVal != null && iVal.HasValue)
				writer.WriteAttributeString(anAttributeName, XmlConvert.ToString(iVal.Value));
		}
		#endregion

		#region Processing enum
		/// <summary>
		/// Writes the enum name, such as "A, B" for combined flags, which the case-insensitive
		/// Enum.TryParse readers below accept.
		/// </summary>
		public static void WriteEnum(this XmlWriter writer, string anAttributeName, Enum enVal)
		{
			writer.WriteAttributeString(anAttributeName, enVal.ToString());
		}
		#endregion

		#region Processing datetime
		/// <summary>
		/// RoundtripKind keeps the DateTime kind, so a UTC value ends in "Z". Skipping default
		/// values fits GetDateTime, which gives default back when the attribute is missing.
		/// </summary>
		public static void WriteDateTime(this XmlWriter writer, string anAttributeName, DateTime dtVal, bool bIgnoreEmptyValue = false)
		{
			if (bIgnoreEmptyValue == true)
			{
				if (dtVal == default(DateTime))
					return;
			}
			writer.WriteAttributeString(anAttributeName, XmlConvert.ToString(dtVal, XmlDateTimeSerializationMode.RoundtripKind));
		}
		#endregion

		#region Processing boolean
		/// <summary>
		/// XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", case-sensitive, so "True"
		/// throws FormatException here.
		/// </summary>
		public static bool GetBoolValue(XmlReader reader, string aName, out bool val)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
			{
				val = XmlConvert.ToBoolean(attrValue);
				return true;
			}
			val = false;
			return false;
		}
		/// <summary>
		/// Lower-casing first lets "True" parse as true; text other than the accepted forms still
		/// throws FormatException.
		/// </summary>
		public static bool GetBoolValue(XmlReader reader, string aName)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
				return XmlConvert.ToBoolean(attrValue.ToLowerInvariant());
			return false;
		}
		#endregion

		#region Processing integer
		/// <summary>
		/// Non-numeric text throws FormatException; int.MinValue marks a missing attribute.
		/// </summary>
		public static bool GetIntValue(XmlReader reader, string aName, out int val)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
			{
				val = XmlConvert.ToInt32(attrValue);
				return true;
			}
			val = int.MinValue;
			return false;
		}

		/// <summary>
		/// Blank or missing gives bDefaultValue; "1" and "0" also parse because XmlConvert accepts
		/// them.
		/// </summary>
		public static bool GetBoolean(this XmlReader reader, string attrName, bool bDefaultValue = false)
        {
			string attrValue = reader.GetAttribute(attrName);
			if (!string.IsNullOrWhiteSpace(attrValue))
				return XmlConvert.ToBoolean(attrValue.ToLowerInvariant());
			else
				return bDefaultValue;
		}
		#endregion

		#region Processing nullable bool
		public static bool? GetNullableBoolean(this XmlReader reader, string aName)
		{
			return GetNullableBool(reader.GetAttribute(aName));
		}
		public static bool? GetNullableBoolValue(XmlReader reader, string aName)
		{
			return GetNullableBool(reader.GetAttribute(aName));
		}
		/// <summary>
		/// bool.TryParse ignores case but rejects "1" and "0", so "1" gives null here while
		/// GetBoolean reads it as true; null input also gives null.
		/// </summary>
		public static bool? GetNullableBool(string aStr)
		{
			return bool.TryParse(aStr, out bool val) ? (bool?)val : null;
		}
		public static int? GetNullableInteger(this XmlReader reader, string aName)
		{
			return GetNullableInt(reader.GetAttribute(aName));
		}
		public static int? GetNullableIntValue(XmlReader reader, string aName)
		{
			return GetNullableInt(reader.GetAttribute(aName));
		}
		/// <summary>
		/// Missing, non-numeric or overflowing text gives null rather than 0.
		/// </summary>
		public static int? GetNullableInt(string aStr)
		{
			return int.TryParse(aStr, out int val) ? (int?)val : null;
		}
		#endregion

		#region Processing datetime
		/// <summary>
		/// A missing attribute gives DateTime.MinValue, the same value as default(DateTime) in
		/// GetDateTime; text that is not a valid date throws FormatException.
		/// </summary>
		public static DateTime GetDateTimeValue(XmlReader reader, string aName)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
				return XmlConvert.ToDateTime(attrValue, XmlDateTimeSerializationMode.RoundtripKind);
			return DateTime.MinValue;
		}
		public static DateTime GetDateTime(this XmlReader reader, string aName)
        {
			string attrValue = reader.GetAttribute(aName);
			return !String.IsNullOrWhiteSpace(attrValue) ? XmlConvert.ToDateTime(attrValue, XmlDateTimeSerializationMode.RoundtripKind) : default(DateTime);
		}

		#endregion

		#region Processing strArray
		/// <summary>
		/// A blank attribute clears val, so it never keeps values from an earlier read.
		/// </summary>
		public static bool GetStrArrayValue(XmlReader reader, string aName, AlfaStrArray val, char del)
		{
			string attrValue = reader.GetAttribute(aName);
			if (!string.IsNullOrWhiteSpace(attrValue))
			{
				val.Set(attrValue, del);
				return true;
			}
			else
				val.Clear();
			return false;
		}

		/// <summary>
		/// The list is cleared even when false is returned. Items are not trimmed, so "a, b" gives
		/// "a" and " b".
		/// </summary>
		public static bool GetStringList(this List<string> list, XmlReader reader, string attrName)
        {
			list.Clear();
			string attrValue = reader.GetAttribute(attrName);
			if (String.IsNullOrWhiteSpace(attrValue))
				return false;
			list.AddRange(attrValue.Split(',').ToList<string>());
			return true;
		}
		#endregion

		#region Processing enum
		/// <summary>
		/// Matching ignores case, and numeric text parses too, so "5" gives (TEnum)5 even when no
		/// member has that value.
		/// </summary>
		public static bool GetEnumValue<TEnum>(XmlReader reader, string aName, out TEnum val) where TEnum : struct 
		{
			string attrValue = reader.GetAttribute(aName);
			if (Enum.TryParse<TEnum>(attrValue, true, out TEnum enumVal))
			{
				val = enumVal;
				return true;
			}
			val = default(TEnum);
			return false;
		}
		public static TEnum GetEnum<TEnum>(this XmlReader reader, string aName, TEnum defaultVal) where TEnum : struct
		{
			string attrValue = reader.GetAttribute(aName);
			return Enum.TryParse<TEnum>(attrValue, true, out TEnum enumVal) ? enumVal : defaultVal;
		}
		public static TEnum? GetNullableEnum<TEnum>(this XmlReader reader, string aName) where TEnum : struct
		{
			string attrValue = reader.GetAttribute(aName);

			return Enum.TryParse<TEnum>(attrValue, true, out TEnum enumVal) ? enumVal : (TEnum?)null;
		}
		/// <summary>
		/// On failure val falls back to Private, not to the enum's zero value.
		/// </summary>
		public static bool GetAccessibilityValue(XmlReader reader, out AlfaAccessibility val)
		{
			string attrValue = reader.GetAttribute("Accessibility");
			if (Enum.TryParse(attrValue, true, out AlfaAccessibility enumVal))
			{
				val = enumVal;
				return true;
			}
			val = AlfaAccessibility.Private;
			return false;
		}
		/// <summary>
		/// On failure Enum.TryParse leaves val at its default value.
		/// </summary>
		public static bool GetVisibilityValue(XmlReader reader, out Visibility val)
		{
			string attrValue = reader.GetAttribute("Visibility");
			if (Enum.TryParse(attrValue, true, out val))
			{
				return true;
			}
			return false;
        }
        #endregion
        //==============================
		public static string SerializeToXml(object anObject, Encoding enc)
		{
			using (Stream anOutStream = new MemoryStream())
			using (TextWriter tw = new StreamWriter(anOutStream, enc))
			using (StreamReader reader = new StreamReader(anOutStream, enc))
			{
				XmlSerializer serializer = new XmlSerializer(anObject.GetType());
				serializer.Serialize(tw, anObject);
				tw.Flush();
				anOutStream.Position = 0;

				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// The content is written through a StreamWriter with its default encoding and a trailing
		/// line break, then the stream is rewound for the serializer.
		/// </summary>
		public static T DeserializeFromXml<T>(string aContent)
		{
			using (MemoryStream ms = new MemoryStream())
			using (StreamWriter sw = new StreamWriter(ms))
			{
				XmlSerializer s = new XmlSerializer(typeof(T));
				sw.WriteLine(aContent);
				sw.Flush();
				ms.Position = 0;
				return (T)s.Deserialize(ms);
			}
		}
		/// <summary>
		/// Returns the attribute of the first element whose qualified name equals aTagName, or ""
		/// when the element or the attribute is missing.
		/// </summary>
		public static string FindAttributeValue(string aContent, string aTagName, string anAttributeName)
		{
			using (StringReader sr = new StringReader(aContent))
			using (XmlReader xr = XmlReader.Create(sr))
			{
				if (xr.ReadToFollowing(aTagName))
					return xr.GetAttribute(anAttributeName) ?? string.Empty;
			}
			return string.Empty;
		}
	}
	///////////////////////////////////////////////////////////////
	public class AlfaXmlWriter : XmlTextWriter
	{
		/// <summary>
		/// Every constructor switches on indented output, so strings from WriteXml contain line
		/// breaks and indentation, which Equals compares too.
		/// </summary>
		public AlfaXmlWriter(Stream aStream, Encoding enc) : base(aStream, enc)
		{
			Formatting = System.Xml.Formatting.Indented;
		}
		public AlfaXmlWriter(string aFileName, Encoding enc) : base(aFileName, enc)
		{
			Formatting = System.Xml.Formatting.Indented;
		}
		public AlfaXmlWriter(StringWriter aStringWriter) : base(aStringWriter)
		{
			Formatting = System.Xml.Formatting.Indented;
		}
		public void WriteBriritorComment()
		{
		}
	}
}
