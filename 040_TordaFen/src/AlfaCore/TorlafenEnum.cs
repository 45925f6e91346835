/*
 * Models an enumeration definition as a named, described list of items, where each item carries a
 * native value plus display data (comment, hint, icon, colors, caption, style). AlfaEnum writes
 * itself to XML, to JSON and to an instance's NAME/CONTENT values, and reads itself back only from
 * XML, because both ReadJson methods throw. Copying an AlfaEnum is done by writing it to an
 * in-memory XML document and reading that back into the target. AlfaEnumItemArray stores the items
 * untyped, adds lookups and a binary stream format gated by AlfaRunTimeEnv.AdbVersion, and
 * AlfaEnumArray is a name-searchable list of enums.
 */
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace AlfaCore
	{
	/// <summary>
	/// Identity is the name alone: Equals, GetHashCode and CompareTo all look only at name, so two
	/// enums with the same name and different items count as equal.
	/// </summary>
	public class AlfaEnum : IComparable, IAlfaXmlSerializable, IIxviDexInfo, IAlfaDesignLightInfo, IAlfaHelpProvider, IDefAttributes, IAlfaJsonSerializable
		{
		public const string XMLTAG="AlfaEnum";
		[JsonIgnore]
		public string XmlElementTag {get{return XMLTAG;}}
		
		protected string name = "";
		protected AlfaAccessibility accessibility;
		protected Visibility visibility;
		EnumerationValuePropertyType Enumerationvaluepropertytype;
		protected string caption = "";
		protected string guid = "";
		protected string comment = "";
		protected string hint = "";
		string helpFile = "";
		/// <summary>
		/// Item order is significant: GetNativeValue indexes into it, and ItemText, Content and
		/// every serializer emit items in list order.
		/// </summary>
		protected AlfaEnumItemArray items = new AlfaEnumItemArray();
		protected IxviDexInfo techInfo = new IxviDexInfo(true,true);
		protected bool bChanged = false;
		protected bool bEnabledForGenericAttribute = false;
		/// <summary>
		/// Neither this flag nor bChanged is written to XML, so an enum copied through Set keeps
		/// the target's own values for both.
		/// </summary>
		protected bool bCachedDef = true;
		protected bool bExtractForTranslation = true;


		public AlfaEnum ()
			{
			}
		
		public AlfaEnum (string aName)
			{
			name = aName;
			}
		
		public AlfaEnum (AlfaEnum aSrcEnum)
			{
			// Copies by XML round trip, so a new enum gets the defaults for Changed (false) and
			// CachedDef (true) whatever the source holds.
			Set(aSrcEnum);
			}
		
		public bool EnabledForGenericAttribute
			{
			get {return bEnabledForGenericAttribute;}
			set {bEnabledForGenericAttribute = value;}
			}

		public bool ExtractForTranslation
			{
			get { return bExtractForTranslation; }
			set { bExtractForTranslation = value; }
			}

		[JsonIgnore]
		public bool Changed
			{
			get {return bChanged;}
			set {bChanged = value;}
			}
		
		[JsonIgnore]
		public AlfaReference Reference
			{
			// Always returns AlfaReference.Empty, and the setter discards its value.
			get { return AlfaReference.Empty; }
			set {}
			}
		
		[JsonIgnore]
		public bool CachedDef
			{
			get {return bCachedDef;}
			set {bCachedDef = value;}
			}

		public override int GetHashCode()
			{
			// The hash follows the name, so renaming an enum while it sits in a hashed collection
			// leaves it under the old bucket.
			return name.GetHashCode();
			}

		public override bool Equals (object obj)
			{
			// Matches a bare string against the name, so an enum named "Color" equals "Color";
			// this only works one way, since string.Equals with an AlfaEnum argument returns
			// false.
			if (obj is string) return name.Equals((string)obj);
			AlfaEnum enu = obj as AlfaEnum;
			if (enu != null && name.Equals(enu.name))
				return true;
			return false;
			}

		public int CompareTo (object obj)
			{
			// string.CompareTo is culture-sensitive, so the sort order of names can vary with the
			// current culture.
			if (obj is string) return name.CompareTo((string)obj);
			// Throws InvalidCastException for objects that are neither a string nor a
			// TorlafenEnum.
			AlfaEnum enu = (AlfaEnum)obj;
			return this.name.CompareTo(enu.Name);
			}
		
		public QuanoLix.AlfaAccessibility Accessibility
			{
			get {return accessibility;}
			set {accessibility = value;}
			}
		
		[JsonIgnore]
		public bool IsPublic 
			{
			get {return accessibility == QuanoLix.AlfaAccessibility.Public;}
			}
		
		[JsonIgnore]
		public bool IsProtected 
			{
			get {return accessibility == QuanoLix.AlfaAccessibility.Protected;}
			}
		
		[JsonIgnore]
		public bool IsPrivate 
			{
			get {return accessibility == QuanoLix.AlfaAccessibility.Private;}
			}
		
		public Visibility Visibility
			{
			get {return visibility;}
			set {visibility = value;}
			}
		
		public EnumerationValuePropertyType EnumerationValuePropertyType
			{
			get {return Enumerationvaluepropertytype;}
			set {Enumerationvaluepropertytype = value;}
			}
		
		public IxviDexInfo TechInfo
			{
			get {return techInfo;}
			set {techInfo = value;}
			}

		public string Name
			{
			get {return name;}
			set {name = value;}
			}

		public string Caption
			{
			get { return caption; }
			set { caption = value; }
			}

		public string Guid
			{
			get { return guid; }
			set { guid = value; }
			}

		public string Comment
			{
			get {return comment;}
			set 
				{
				comment = value;
				// A null value is stored as null; any other value loses its leading and trailing
				// whitespace, the same trim that ReadXml applies.
				if (comment != null)
					comment = comment.Trim();
				}
			}

		public string Hint
			{
			get { return hint; }
			set 
				{ 
				hint = value;
				if (hint != null)
					hint = hint.Trim();
				}
			}

		
		public AlfaEnumItemArray Items
			{
			get {return items;}
			set {items = value;}
			}
		
		public string HelpFile
			{
			get {return helpFile;}
			set {helpFile = value;}
			}
		
		[JsonIgnore]
		public AlfaStrArray Content
			{
			get
				{
				// Because TranslatedValue returns the native value, the result is the native
				// values in item order.
				AlfaStrArray arr = new AlfaStrArray();
				for (int i=0; i<items.Count; i++)
					{
					AlfaEnumItem enuItem = items[i];
					arr.Add(enuItem.TranslatedValue);
					}
				return arr;
				}
			}
		
		public string GetNativeValue (int index)
			{
			// An index outside 0..Count-1 throws from the ArrayList indexer.
			return items[index].NativeValue;
			}

		public string GetTranslatedValue (string aNativeValue)
			{
			// IndexOf finds an item through AlfaEnumItem.Equals, which accepts a string and
			// compares it with NativeValue.
			int index = items.IndexOf(aNativeValue);
			// A value with no matching item comes back unchanged, e.g. "X" with no item "X"
			// returns "X".
			if (index == -1)
				return aNativeValue;
			return items[index].TranslatedValue;
			}

		public int GetTranslatedValueIndex(string aNativeValue)
            {
			// Returns -1 when no item has that native value.
			return items.IndexOf(aNativeValue);
			}

		public override string ToString()
			{
			return name;
			}

		[JsonIgnore]
		public string ItemText
			{
			get 
				{
				AlfaStrArray strItems = new AlfaStrArray();
				for (int i=0; i<items.Count; i++)
					strItems.Add(items[i].NativeValue);
				return strItems.ToText();
				}
			set
				{
				// Replaces all items with bare new ones, so comments, hints, icons, colors,
				// captions and styles of existing items are lost; each line becomes one item with
				// its trailing whitespace removed.
				AlfaStrArray strItems = new AlfaStrArray();
				strItems.SetFromText(value);
				items.Clear();

				for (int i=0; i<strItems.Count; i++)
					{
					AlfaEnumItem enuItem = new AlfaEnumItem();
					enuItem.NativeValue = strItems[i].TrimEnd();
					items.Add(enuItem);
					}
				}
			}

		public void Set (AlfaEnum srcEnum)
			{
			// Set serializes the source with the same WriteXml used for persistence, so any field
			// WriteXml leaves out is not copied.
			MemoryStream aMemoryStream = new MemoryStream();
			AlfaXmlWriter xmlWriter = new AlfaXmlWriter(aMemoryStream,Encoding.UTF8);
			xmlWriter.WriteStartDocument();
			srcEnum.WriteXml(xmlWriter);
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
				
			aMemoryStream.Position = 0;
			XmlTextReader aXmlReader = new XmlTextReader(aMemoryStream);
			while ( aXmlReader.Read () ) 
				{
				if (aXmlReader.NodeType == XmlNodeType.Element)
					{
					if (aXmlReader.Name == XMLTAG)
						{
						// ReadXml consumes everything up to the enum's end element, so the scan
						// stops after the first AlfaEnum element.
						ReadXml(aXmlReader);
						break;
						}
					}	
				}

			xmlWriter.Close();
			aXmlReader.Close();
			}
		
		public void AddItem (
			string aNativeValue
			)
			{
			AlfaEnumItem item = new AlfaEnumItem();
			item.NativeValue = aNativeValue;
			items.Add(item);
			}

		public void ReadXml(XmlReader reader)
			{
			// Items are cleared before reading, but scalar fields are not reset, so any attribute
			// absent from the XML (HelpFile when empty, EnabledForGenericAttribute when false)
			// leaves the current value in place.
			items.Clear();
	
			for (int i = 0; i < reader.AttributeCount; i++)
				{
				reader.MoveToAttribute (i);
				if (reader.Name == "Name")
					name = reader.Value;
				else
				if (reader.Name == "Caption")
					caption = reader.Value;
				else
				if (reader.Name == "Guid")
					guid = reader.Value;
				else
				if (reader.Name == "Comment")
					comment = reader.Value.Trim();
				else
				if (reader.Name == "Hint")
					hint = reader.Value.Trim();
				else
				if (reader.Name == "Accessibility")
					accessibility = AccessibilityUtils.Parse(reader.Value);
				else
				if (reader.Name == "Visibility")
					visibility = VisibilityUtils.Parse(reader.Value);
				else
				if (reader.Name == "HelpFile")
					helpFile = reader.Value;
				else
				if (reader.Name == "EnabledForGenericAttribute")
					try {bEnabledForGenericAttribute = XmlConvert.ToBoolean(reader.Value);} catch {}
				else
				if (reader.Name == "ExtractForTranslation")
					try { bExtractForTranslation = XmlConvert.ToBoolean(reader.Value); } catch { }
				else
				if (reader.Name == "EnumerationValuePropertyType")
					Enumerationvaluepropertytype = EnumerationValuePropertyTypeUtils.Parse(reader.Value);
				}
	
			// Attribute iteration leaves the reader on the last attribute; moving back to the
			// element is needed before IsEmptyElement can be checked and children read.
			reader.MoveToElement ();
			if (reader.IsEmptyElement)
				return;
            
			// The first end element that no child reader consumes ends the loop.
			// AlfaEnumItem.ReadXml consumes its own end tag, so normally this is the enum's
			// closing tag, but an unrecognized child element that has content would end the read
			// early.
			while (reader.Read())
				{
				switch (reader.NodeType) 
					{
					case XmlNodeType.Element:
						if (reader.Name == "AlfaEnumItem")
							{
							AlfaEnumItem item = new AlfaEnumItem();
							item.ReadXml(reader);
							items.Add(item);
							}

						else if (reader.Name == "IxviDexInfo")
							techInfo.ReadXml(reader);
						break;
					case XmlNodeType.EndElement:
						return;
					}
				}
			}
		
		public void WriteXml(AlfaXmlWriter xmlWriter)
			{
			xmlWriter.WriteStartElement(XMLTAG);

			// atribute(s)
			xmlWriter.WriteAttributeString("Name",name);
			xmlWriter.WriteAttributeString("Caption",caption);
			xmlWriter.WriteAttributeString("Guid",guid);
			xmlWriter.WriteAttributeString("Comment",comment);
			xmlWriter.WriteAttributeString("Hint",hint);
			xmlWriter.WriteAttributeString("Accessibility",accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility",visibility.ToString());
			xmlWriter.WriteAttributeString("EnumerationValuePropertyType", Enumerationvaluepropertytype.ToString());
			// HelpFile is written only when non-empty and EnabledForGenericAttribute only when
			// true, while ExtractForTranslation is always written; ReadXml treats a missing
			// attribute as "keep current value".
			if (helpFile != "")
				xmlWriter.WriteAttributeString("HelpFile",helpFile);
			if (bEnabledForGenericAttribute)
				xmlWriter.WriteAttributeString("EnabledForGenericAttribute", XmlConvert.ToString(bEnabledForGenericAttribute));
			xmlWriter.WriteAttributeString("ExtractForTranslation", XmlConvert.ToString(bExtractForTranslation));


			for (int i=0; i<items.Count; i++)
				{
				items[i].WriteXml(xmlWriter);
				}

			if (techInfo != null)
				techInfo.WriteXml(xmlWriter);

			xmlWriter.WriteEndElement();
			}

		/// <summary>
		/// Writes a reduced AlfaEnumInfo element with name, caption, comment, hint and items only;
		/// Guid, accessibility, visibility, flags and techInfo are left out.
		/// </summary>
		public void WriteInfoXml(AlfaXmlWriter xmlWriter)
			{
			xmlWriter.WriteStartElement("AlfaEnumInfo");

			// atribute(s)
			xmlWriter.WriteAttributeString("Name",name);
			xmlWriter.WriteAttributeString("Caption",caption);
			xmlWriter.WriteAttributeString("Comment",comment);
			xmlWriter.WriteAttributeString("Hint",hint);

			for (int i=0; i<items.Count; i++)
				{
				items[i].WriteXml(xmlWriter);
				}
			xmlWriter.WriteEndElement();
			}

		/// <summary>
		/// Stores the name under "NAME" and the full XML under "CONTENT", wrapped in a
		/// "TorlafenEnums" root element.
		/// </summary>
		public void PutIntoInstance(AlfaInstance anInst)
			{
			// CONTENT receives the XML text decoded from the UTF-8 buffer; the finally block
			// closes the writer and reader even when writing fails.
			anInst.PutValue("NAME", name);

			AlfaXmlWriter xmlWriter = null;
			StreamReader reader = null;
			try
				{
				MemoryStream aMemoryStream = new MemoryStream();
				xmlWriter = new AlfaXmlWriter(aMemoryStream,Encoding.UTF8);
				xmlWriter.WriteStartElement("AlfaEnums");
				WriteXml(xmlWriter);
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
				aMemoryStream.Position = 0;
				reader = new StreamReader(aMemoryStream,Encoding.UTF8);
				string val = reader.ReadToEnd();
				anInst.PutValue("CONTENT", val);
				}
			finally
				{
				if (xmlWriter != null)
					xmlWriter.Close();
				if (reader != null)
					reader.Close();
				}
			}

		public void WriteJson (AlfaJsonWriter aWriter)
			{
            aWriter.WriteStartObject();
            aWriter.WriteProperty(nameof(Name), name);
            aWriter.WriteProperty(nameof(Caption), caption);
            aWriter.WriteProperty(nameof(Guid), guid);
            aWriter.WriteProperty(nameof(Comment), comment);
            aWriter.WriteProperty(nameof(Hint), hint);
            aWriter.WriteProperty(nameof(HelpFile), helpFile);
			// Accessibility, visibility, flags and the property type are written only for All
			// content; other content holds only the descriptive fields and items.
			if (aWriter.Content == MMContent.All)
				{
				aWriter.WriteProperty(nameof(Accessibility), accessibility);
                aWriter.WriteProperty(nameof(Visibility), visibility);
                aWriter.WriteProperty(nameof(EnabledForGenericAttribute), bEnabledForGenericAttribute);
                aWriter.WriteProperty(nameof(ExtractForTranslation), bExtractForTranslation);
                // nameof of the field yields the key "Enumerationvaluepropertytype", in the
                // field's casing rather than the property's.
                aWriter.WriteProperty(nameof(Enumerationvaluepropertytype), Enumerationvaluepropertytype);
				}
            aWriter.WriteArray(nameof(Items), items);
            aWriter.WriteEndObject();
			}

		public void ReadJson (AlfaJsonReader aReader)
			{
            // JSON is output-only for this type.
            throw new NotSupportedException();
			}
        }

	/// <summary>
	/// One enum value: NativeValue is its key for equality, ordering and lookup, and the remaining
	/// fields are display data.
	/// </summary>
	public class AlfaEnumItem : IAlfaXmlSerializable, IAlfaJsonSerializable, IComparable
		{
		public const string XMLTAG="AlfaEnumItem";
		[JsonIgnore]
		public string XmlElementTag {get{return XMLTAG;}}
		
		private string nativeValue = "";
		private string translatedValue = "";
		private string comment = "";
		private string hint = "";
        private string icon = "";
        private Color backgroundColor = Color.Empty;
        private Color chartColor = Color.Empty;
        private Color borderColor = Color.Empty;
		private string caption = "";
        private string stylegroup = string.Empty;
        private string style = string.Empty;

        public AlfaEnumItem ()
			{
			}

        public Color BackgroundColor
			{
			get {return backgroundColor;}
			set {backgroundColor = value;}
			}
		public Color ChartColor
			{
			get { return chartColor; }
			set { chartColor = value; }
			}
		public string Caption
            {
			get { return caption; }
			set { caption = value; }
			}

        public string Icon
			{
			get {return icon;}
			set {icon = value;}
			}

		public string NativeValue
			{
			get {return nativeValue;}
			set 
				{
				nativeValue = value;
				// Setting the native value clears the stored translation; the getter below then
				// refills it from the native value.
				translatedValue = "";
				}
			}

		[JsonIgnore]
		public string TranslatedValue
			{
			get
				{
				// There is no separate translation source here: the getter copies the native value
				// into translatedValue and returns it, so TranslatedValue always equals
				// NativeValue.
				translatedValue = nativeValue;
				return nativeValue;
				}
			}

		public string Comment
			{
			get {return comment;}
			set 
				{
				comment = value;
				if (comment != null)
					comment = comment.Trim();
				}
			}

		public string Hint
			{
			get { return hint; }
			set 
				{ 
				hint = value;
				if (hint != null)
					hint = hint.Trim();
				}
			}

        public string StyleGroup
            {
            get { return stylegroup; }
            set { stylegroup = value; }
            }

        public string Style
            {
            get { return style; }
            set { style = value; }
            }

		public override bool Equals(object obj)
			{
			// String and item comparisons use nativeValue, which is what lets ArrayList IndexOf,
			// Contains and Remove work with plain strings; anything else falls back to reference
			// equality.
			if (obj is string)
				return nativeValue.Equals(obj);
			if (obj is AlfaEnumItem)
				return nativeValue.Equals(((AlfaEnumItem)obj).nativeValue);
			return base.Equals(obj);
			}

		public override int GetHashCode()
			{
			// The hash stays per instance, while Equals compares values; the shown lookups use
			// Equals, not hashing.
			return base.GetHashCode();
			}
		
		public override string ToString()
			{
			return nativeValue;
			}

		public void ReadXml(XmlReader reader)
			{
			for (int i = 0; i < reader.AttributeCount; i++)
				{
				reader.MoveToAttribute (i);
				if (reader.Name == "Value")
					nativeValue = reader.Value;
				else
				if (reader.Name == "Comment")
					comment = reader.Value.Trim();
				else
				if (reader.Name == "Hint")
					hint = reader.Value.Trim();
				else
				if (reader.Name == "Icon")
					icon = reader.Value;
				else
				if (reader.Name == "BackgroundColor")
					{
					try
						{
						// An unparsable color is logged and the previous color is kept, so one bad
						// attribute does not abort the read.
						backgroundColor = ColorTranslator.FromHtml(reader.Value);
						}
					catch(Exception e)
						{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
						}
					}
				else
				if (reader.Name == "ChartColor")
					{
					try
						{
						ChartColor = ColorTranslator.FromHtml(reader.Value);
						}
					catch (Exception e)
						{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
						}
					}
				else
				if (reader.Name == "Caption")
					caption = reader.Value;
                else
                if (reader.Name == "StyleGroup")
                    stylegroup = reader.Value;
                else
                if (reader.Name == "Style")
                    style = reader.Value;
                }
	
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;
            
			// Child content is skipped up to the item's end tag, so the parent enum's reader
			// resumes after this element.
			while (reader.Read())
				{
				if (reader.NodeType == XmlNodeType.EndElement)
					return;
				}
			}
		
		public void WriteXml(AlfaXmlWriter xmlWriter)
			{
			xmlWriter.WriteStartElement(XMLTAG);

			// atribute(s)
			xmlWriter.WriteAttributeString("Value",nativeValue);
			xmlWriter.WriteAttributeString("Comment",comment);
			xmlWriter.WriteAttributeString("Hint",hint);
			xmlWriter.WriteAttributeString("Icon",icon);
            // Color.Empty is written as an empty string, which ColorTranslator.FromHtml reads back
            // as Color.Empty.
            xmlWriter.WriteAttributeString("BackgroundColor",ColorTranslator.ToHtml(backgroundColor));
            xmlWriter.WriteAttributeString("ChartColor",ColorTranslator.ToHtml(chartColor));
            xmlWriter.WriteAttributeString("Caption",caption);
            xmlWriter.WriteAttributeString("StyleGroup",stylegroup);
            xmlWriter.WriteAttributeString("Style",style);
            xmlWriter.WriteEndElement();
			}

		/// <summary>
		/// The binary layout grows with AdbVersion: for example, 11010002 writes native value,
		/// comment, hint, icon and background color, but not chart color or caption. GetFromStream
		/// must test the same thresholds in the same order, and style group and style are never
		/// written.
		/// </summary>
		public void PutIntoStream (BinaryWriter aWriter)
			{
			aWriter.Write (nativeValue);
			aWriter.Write (comment);
			aWriter.Write (hint);
			if (AlfaRunTimeEnv.AdbVersion >= 11010001)
				{
				aWriter.Write (icon);
				aWriter.Write(ColorTranslator.ToHtml(backgroundColor));
				}
			if (AlfaRunTimeEnv.AdbVersion >= 11010003)
				aWriter.Write(ColorTranslator.ToHtml(chartColor));
            if (AlfaRunTimeEnv.AdbVersion >= 11040001)
                aWriter.Write(caption);
            }

		public void GetFromStream (BinaryReader aReader)
			{
			nativeValue = aReader.ReadString();
			comment = aReader.ReadString ();
			hint = aReader.ReadString ();
			if (AlfaRunTimeEnv.AdbVersion >= 11010001)
				{
				icon = aReader.ReadString();
				try
					{
					// ReadString runs inside the try, so a bad color string is still consumed and
					// the stream stays aligned for the fields that follow.
					backgroundColor = ColorTranslator.FromHtml(aReader.ReadString());
					}
				catch(Exception e)
					{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}

			if (AlfaRunTimeEnv.AdbVersion >= 11010003)
				{
				try
					{
					chartColor = ColorTranslator.FromHtml(aReader.ReadString());
					}
				catch (Exception e)
					{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
					}
				}
            if (AlfaRunTimeEnv.AdbVersion >= 11040001)
                caption = aReader.ReadString();
            }

		public void WriteJson (AlfaJsonWriter aWriter)
			{
			aWriter.WriteStartObject();

			// The native value is keyed "Value", matching the XML attribute, not the property name
			// NativeValue.
			aWriter.WriteProperty("Value", nativeValue);
			aWriter.WriteProperty(nameof(Comment), comment);
			aWriter.WriteProperty(nameof(Hint), hint);
			aWriter.WriteProperty(nameof(Icon), icon);
            aWriter.WriteProperty(nameof(BackgroundColor), ColorTranslator.ToHtml(backgroundColor));
            aWriter.WriteProperty(nameof(ChartColor), ColorTranslator.ToHtml(chartColor));
            aWriter.WriteProperty(nameof(Caption), caption);
            aWriter.WriteProperty(nameof(StyleGroup), stylegroup);
            aWriter.WriteProperty(nameof(Style), style);
            aWriter.WriteEndObject();
			}

		public void ReadJson (AlfaJsonReader aReader)
			{
			throw new NotSupportedException();
			}

		public int CompareTo(object obj)
			{
			// Any argument that is not an AlfaEnumItem throws InvalidCastException; ordering uses
			// the culture-sensitive string comparison.
			return this.nativeValue.CompareTo(((AlfaEnumItem)obj).nativeValue);
			}
		}

	public class AlfaEnumArray : System.Collections.Generic.List<AlfaEnum>
		{
		/// <summary>
		/// Starts with a capacity of 2.
		/// </summary>
		public AlfaEnumArray() : base(2)
			{
			}

		public AlfaEnumArray(int aSize) : base(aSize)
			{
			}

		/// <summary>
		/// Shares the source's AlfaEnum references; SetAsCopy below makes an independent XML
		/// round-trip copy of each enum instead.
		/// </summary>
		public void Set(AlfaEnumArray anArray)
			{
			this.Clear();
			for (int i=0; i<anArray.Count; i++)
				Add(anArray[i]);
			}

		public void SetAsCopy(AlfaEnumArray anArray)
			{
			this.Clear();
			for (int i=0; i<anArray.Count; i++)
				Add(new AlfaEnum(anArray[i]));
			}

		public AlfaEnum Find(string aName)
			{
			// Exact, case-sensitive name match; returns null when no enum matches.
			return base.Find(enu => enu.Name.Equals(aName));
			}

		public bool Contains(string aName)
			{
			return Find(aName) != null;
			}
		}

	/// <summary>
	/// Holds AlfaEnumItem objects in an untyped ArrayList; the typed indexer below casts, so adding
	/// anything else makes that indexer throw.
	/// </summary>
	public class AlfaEnumItemArray : ArrayList, IAlfaArray
		{
		public AlfaEnumItemArray()
			: base()
			{
			}

		public AlfaEnumItemArray(AlfaEnumItemArray anArray)
			: base()
			{
			this.Set(anArray);
			}

		/// <summary>
		/// Shallow copy: the new array holds the same item objects.
		/// </summary>
		public IAlfaArray Copy()
			{
			AlfaEnumItemArray newArray = new AlfaEnumItemArray();
			newArray.Set(this);
			return newArray;
			}

		public int GetCount()
			{
			return Count;
			}
		
		public object ItemAt (int index)
			{
			return this[index];
			}

		public void AddItem(object obj)
			{
			this.Add(obj);
			}

		public void AdjoinItem(object obj)
			{
			// Contains uses AlfaEnumItem.Equals, so an item whose native value is already present
			// is not added again.
			if (!Contains(obj))
				this.Add(obj);
			}

		public void RemoveItem(object obj)
			{
			// Removes only the first item that Equals the argument, so a string removes the first
			// item with that native value.
			Remove(obj);
			}

		/// <summary>
		/// Appends without clearing, so calling Set on a non-empty array keeps its current items in
		/// front of the new ones.
		/// </summary>
		public void Set(IAlfaArray anArray)
			{
			// Throws InvalidCastException for any other ITorlafenArray implementation.
			AlfaEnumItemArray anEnuItemArr = (AlfaEnumItemArray)anArray;
			for (int i=0; i<anEnuItemArr.Count; i++)
				this.Add(anEnuItemArr[i]);
			}

		public void Set(string srcString)
			{
			}

		public void Set(string srcString, char del)
			{
			}
		
		public void Set(string srcString, char[] dels)
			{
			}

		public void SetFromText(string text)
			{
			}

		public string ToCommaString()
			{
			string res = "";
			for(int i=0; i<this.Count; i++)
				{
				// The separator is inserted only once the result is non-empty, so items "" and "b"
				// give "b", not ",b"; ToText below behaves the same way with line breaks.
				if (res.Length > 0)
					res += ',';
				res += this[i].NativeValue;
				}
			return res;
			}

		public string ToText()
			{
			string res = "";
			for(int i=0; i<this.Count; i++)
				{
				if (res.Length > 0)
					res += "\r\n";
				res += this[i].NativeValue;
				}
			return res;
			}

		public new AlfaEnumItem this[int index]
			{
			get {return(AlfaEnumItem)base[index];}
			set {base[index] = value;}
			}

		public void GetFromStream (BinaryReader aReader)
			{
			// Reads an Int32 count followed by that many items and appends them to any existing
			// content. Below version 700 each item is stored as a bare native string.
			int cnt = aReader.ReadInt32();
			for (int i=0; i<cnt; i++)
				{
				AlfaEnumItem enumItem = new AlfaEnumItem();
				Add(enumItem);
				if (AlfaRunTimeEnv.AdbVersion >= 700)
					{
					enumItem.GetFromStream(aReader);
					}
				else
					enumItem.NativeValue = aReader.ReadString();
				}
			}

		public void PutIntoStream (BinaryWriter aWriter)
			{
			// Writes the count first, then each item in the same version-dependent form that
			// GetFromStream expects.
			aWriter.Write(this.Count);
			for (int i=0; i<this.Count; i++)
				{
				if (AlfaRunTimeEnv.AdbVersion >= 700)
					this[i].PutIntoStream(aWriter);
				else
					aWriter.Write(this[i].NativeValue);
				}
			}

		public AlfaEnumItem FindByNative(string native)
			{
			for (int i=0; i<Count; i++)
				{
				AlfaEnumItem item = this[i];
				// Ordinal string equality; returns null when nothing matches.
				if (item.NativeValue == native)
					return item;
				}
			return null;
			}
		
		public AlfaEnumItem FindByTranslation(string translation)
			{
			for (int i=0; i<Count; i++)
				{
				AlfaEnumItem item = this[i];
				// Since TranslatedValue equals NativeValue, this finds the same item as
				// FindByNative.
				if (item.TranslatedValue == translation)
					return item;
				}
			return null;
			}

		public bool AllCaptionsDefined()
			{
			// Returns false at the first item whose Caption is IsEmptyOrNull; an empty array
			// yields true.
			for (int i=0; i<Count; i++)
				{
				AlfaEnumItem item = this[i];
				if (item.Caption.IsEmptyOrNull())
					return false;
				}
			return true;
			}
		}
	}
