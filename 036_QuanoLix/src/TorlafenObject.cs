/*
 * Holds the definition of a state monitor and its monitor items, and moves both to and from XML.
 * AlfaStateMonitorDef reads its own attributes first, then its child elements, handing AlfaMethod,
 * MonitorItem, IxviDexInfo and class-settings elements to those types' own ReadXml; WriteXml emits
 * the same pieces in a fixed order. AlfaStateMonitorItemDef follows the same pattern, with methods
 * as its only children. The two list classes look entries up by name ignoring case, but Adjoin
 * adds an entry only when no entry has exactly the same name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// State monitor definition: class and assembly binding, items, methods, class settings and
	/// history info, stored as a TorlafenStateMonitor element.
	/// </summary>
	public class AlfaStateMonitorDef : AlfaObjectDef, IComparable, IIxviDexInfo, IAlfaHelpProvider
	{
		public const string XMLTAG="AlfaStateMonitor";

        [JsonIgnore]
        public override string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

		private string group="";
		private string caption="";
		private string guid="";
		private string className="";
		private string properties="";
		/// <summary>
		/// The definition owns its items and methods: the copy constructor builds new ones, while
		/// the Items, Methods and ClassSettings properties hand out the live instances for callers
		/// to edit.
		/// </summary>
		private AlfaStateMonitorItemDefArray items=new AlfaStateMonitorItemDefArray();
		private bool bEnabled=true;

		private string assemblyName="";
		private string assemblyClass="";

		private AlfaMethodArray methods=new AlfaMethodArray();

		private AlfaClassSettings classSettings=new AlfaClassSettings();

		private IxviDexInfo techInfo=new IxviDexInfo(true,true);

		private string helpFile="";

		public AlfaStateMonitorDef()
		{
		}

		/// <summary>
		/// Builds new AlfaClassSettings, AlfaMethod and AlfaStateMonitorItemDef objects from the
		/// source's, so adding to or removing from the copy's lists leaves the source unchanged.
		/// Group, guid, helpFile and techInfo are not copied and keep their field defaults.
		/// </summary>
		public AlfaStateMonitorDef(AlfaStateMonitorDef aDef)
		{
			name=aDef.name;
			className=aDef.className;
			caption=aDef.caption;
			properties=aDef.properties;
			classSettings=new AlfaClassSettings(aDef.classSettings);
			assemblyName=aDef.assemblyName;
			assemblyClass=aDef.assemblyClass;
			accessibility=aDef.accessibility;
			visibility=aDef.visibility;
			bEnabled=aDef.bEnabled;
			for (int i=0;i<aDef.methods.Count;++i)
				methods.Add(new AlfaMethod(aDef.methods[i]));
			for (int i=0;i<aDef.items.Count;++i)
				items.Add(new AlfaStateMonitorItemDef(aDef.items[i]));
		}

		public bool Enabled {get{return bEnabled;}set{bEnabled=value;}}
		/// <summary>
		/// An empty caption falls back to the name. WriteXml writes the raw field, so an empty
		/// caption stays empty in the XML.
		/// </summary>
		public string Caption {get{return (caption!="")?caption:name;}set{caption=value;}}
		public string ClassName {get{return className;}set{className=value;}}
		public string Guid {get{return guid;}set{guid=value;}}
		public string Group {get{return group;}set{group=value;}}
		public string Properties {get{return properties;}set{properties=value;}}
		
		/// <summary>
		/// The value lives only inside classSettings, so it is written as part of the
		/// class-settings element rather than as an attribute of this one.
		/// </summary>
		[JsonIgnore]
		public string ImageProperties 
		{ 
			get
			{
				return classSettings.ImageProperties;
			}
			set
			{
				classSettings.ImageProperties=value;
			}
		}

		public IxviDexInfo TechInfo
		{
			get
			{
				return techInfo;
			}
			set
			{
				techInfo=value;
			}
		}

		/// <summary>
		/// Возвращает или устанавливает значение дополнительных свойств класса для процесса ,которые 
		/// хоть и являются не совместимыми с исходным кодом, но изменению все-таки поддаются.
		/// </summary>
		public AlfaClassSettings ClassSettings
		{
			get{return classSettings;}
		}

		public string AssemblyName
		{
			get{return assemblyName;}
			set{assemblyName=value;}
		}

		public string AssemblyClass
		{
			get{return assemblyClass;}
			set{assemblyClass=value;}
		}

		public AlfaMethodArray Methods
		{
			get{return methods;}
		}

		public AlfaStateMonitorItemDefArray Items
		{
			get{return items;}
		}

		[JsonIgnore]
		public string HelpFile
		{
			get{return helpFile;}
			// The setter stores the given value.
			set{helpFile=value;}
		}

		/// <summary>
		/// Изменение информации об истории объекта
		/// </summary>
		public void ChangeTechInfo()
		{
			techInfo.ChangeTechInfo();
		}

		/// <summary>
		/// Orders by class name using the culture-sensitive string comparison. An argument of any
		/// other type makes the cast throw InvalidCastException.
		/// </summary>
		public int CompareTo(object anObj)
		{
			AlfaStateMonitorDef obj=(AlfaStateMonitorDef)anObj;
			return className.CompareTo(obj.className);
		}

		/// <summary>
		/// Expects the reader on the element's start tag. Attributes are matched by exact name,
		/// unknown ones are ignored, and fields with no attribute keep their current values. Both
		/// Accessibility and CustomType set accessibility.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			// This value is applied only after a class-settings child has been read, so it
			// overrides the value that child carries. If there is no such child, the value is not
			// kept.
			string sImageProperties="";
			for (int i=0;i<reader.AttributeCount;++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name=="Name")
					name=reader.Value;
				else if (reader.Name=="ClassName")
				{
					// ClassName fills the name only while the name is still empty. With just
					// ClassName="X", the name becomes "X"; a Name attribute placed after ClassName
					// overwrites it, while one placed before keeps its own value.
					className=reader.Value;
					if (name=="")
						name=className;
				}
				else if (reader.Name=="AssemblyName")
					assemblyName=reader.Value;
				else if (reader.Name=="AssemblyClass")
					assemblyClass=reader.Value;
				else if (reader.Name=="Group")
					group=reader.Value;
				else if (reader.Name=="Caption")
					caption=reader.Value;
				else if (reader.Name=="Guid")
					guid=reader.Value;
				else if (reader.Name=="Properties")
					properties=reader.Value;
				else if (reader.Name=="ImageProperties")//junk
					sImageProperties=reader.Value;
				else if (reader.Name=="Accessibility" || reader.Name=="CustomType")
					accessibility=AccessibilityUtils.Parse(reader.Value);
				else if (reader.Name=="Visibility")
					visibility=VisibilityUtils.Parse(reader.Value);
				else if (reader.Name=="Enabled")
					bEnabled=XmlConvert.ToBoolean(reader.Value);
			} // for
			// Moves back from the last attribute to the element node, which IsEmptyElement and
			// Read need. A self-closing element has no children and no end tag, so reading stops
			// here.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}

			// The loop relies on each child reader stopping on its own end tag, as
			// AlfaStateMonitorItemDef.ReadXml does. The first end tag this loop meets, including
			// one inside an unmatched non-empty child, ends the read.
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name=="AlfaMethod")
						{
							if (methods==null)
								methods=new AlfaMethodArray();
							AlfaMethod method=new AlfaMethod();
							method.ReadXml(reader);
							methods.Add(method);
						}
						else if (reader.Name=="MonitorItem")
						{
							AlfaStateMonitorItemDef def=new AlfaStateMonitorItemDef();
							def.ReadXml(reader);
							// Items are appended without a name check, so duplicate names in the
							// XML are all kept, unlike with Adjoin.
							items.Add(def);
						}
						else if (reader.Name=="IxviDexInfo")
						{
							techInfo.ReadXml(reader);
						}
						else if (reader.Name=="ClassSettings" || reader.Name=="AlfaClassSettings")
						{
							classSettings.ReadXml(reader);
							if (sImageProperties!="")
								classSettings.ImageProperties=sImageProperties;
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			} // while
		}

		/// <summary>
		/// Writes every attribute, even when empty, then class settings, methods, items and
		/// techInfo in that order. Only Accessibility is written, never CustomType, and
		/// ImageProperties is not written as an attribute.
		/// </summary>
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Name",name);
			xmlWriter.WriteAttributeString("ClassName",className);
			xmlWriter.WriteAttributeString("AssemblyName",assemblyName);
			xmlWriter.WriteAttributeString("AssemblyClass",assemblyClass);
			xmlWriter.WriteAttributeString("Group",group);
			xmlWriter.WriteAttributeString("Caption",caption);
			xmlWriter.WriteAttributeString("Guid",guid);
			xmlWriter.WriteAttributeString("Properties",properties);
			xmlWriter.WriteAttributeString("Enabled",XmlConvert.ToString(bEnabled));
			xmlWriter.WriteAttributeString("Accessibility",accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility",visibility.ToString());
			
			classSettings.WriteXml(xmlWriter);

			for (int i=0;i<methods.Count;++i)
				methods[i].WriteXml(xmlWriter);
			for (int i=0;i<items.Count;++i)
				items[i].WriteXml(xmlWriter);

			techInfo.WriteXml(xmlWriter);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// The tag is the name joined with the group; for example, name "Mon" and group "A" give
		/// "MonA". CompareTag compares only this joined string.
		/// </summary>
		public override void SetTag()
		{
			tag=name+group;
		}
		public override bool CompareTag()
		{
			return tag==(name+group);
		}

		public override bool ShouldSerializeName()
		{
			return true;
		}

		public override bool ShouldSerializeAccessibility()
		{
			return true;
		}

		public override bool ShouldSerializeVisibility()
		{
			return true;
		}
    }

	public class AlfaStateMonitorItemDef : IComparable, IAlfaXmlSerializable, IAlfaDesignLightInfo, IAlfaHelpProvider
	{
        [JsonIgnore]
        public string XmlElementTag
        {
            get
            {
                return "MonitorItem";
            }
        }

		private string name="";
		private string caption="";
		private string contextMonitor="";
		private AlfaAccessibility accessibility;
		private Visibility visibility;
        private bool bEnabled=true;
		private AlfaMethodArray methods=new AlfaMethodArray();

		private string helpFile="";

		public AlfaStateMonitorItemDef()
		{
		}

		/// <summary>
		/// helpFile is not copied; the copy keeps its default.
		/// </summary>
		public AlfaStateMonitorItemDef(AlfaStateMonitorItemDef anItem)
		{
			name=anItem.name;
			caption=anItem.caption;
			contextMonitor=anItem.contextMonitor;
			accessibility=anItem.accessibility;
			visibility=anItem.visibility;
			bEnabled=anItem.bEnabled;
			for (int i=0;i<anItem.methods.Count;++i)
				methods.Add(new AlfaMethod(anItem.methods[i]));
		}

		public AlfaStateMonitorItemDef(string aName)
		{
			name=aName;
		}

		public bool Enabled {get{return bEnabled;}set{bEnabled=value;}}

		public string Name {get{return name;}set{name=value;}}
		public string Caption {get{return (caption!="")?caption:name;}set{caption=value;}}
		public string ContextMonitor {get{return contextMonitor;}set{contextMonitor=value;}}
		public AlfaMethodArray Methods {get{return methods;}}
		public AlfaAccessibility Accessibility {get{return accessibility;}set{accessibility=value;}}
		public Visibility Visibility {get{return visibility;}set{visibility=value;}}

		[JsonIgnore]
		public string HelpFile
		{
			get{return helpFile;}
			set{helpFile=value;}
		}

		public int CompareTo(object anObj)
		{
			AlfaStateMonitorItemDef obj=(AlfaStateMonitorItemDef)anObj;
			return name.CompareTo(obj.name);
		}

		/// <summary>
		/// Attributes are matched by exact name, and only Accessibility, not CustomType, sets
		/// accessibility. Among child elements only AlfaMethod is read, and the first end tag met
		/// ends the read.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			for (int i=0;i<reader.AttributeCount;++i)
			{
				reader.MoveToAttribute(i);
				if (reader.Name=="Name")
					name=reader.Value;
				else if (reader.Name=="Caption")
					caption=reader.Value;
				else if (reader.Name=="ContextMonitor")
					contextMonitor=reader.Value;
				else if (reader.Name=="Enabled")
					bEnabled=XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name=="Accessibility")
					accessibility=AccessibilityUtils.Parse(reader.Value);
				else if (reader.Name=="Visibility")
					visibility=VisibilityUtils.Parse(reader.Value);
			} // for
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return;
			}

			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name=="AlfaMethod")
						{
							if (methods==null)
								methods=new AlfaMethodArray();
							AlfaMethod method=new AlfaMethod();
							method.ReadXml(reader);
							methods.Add(method);
						}
						break;
					case XmlNodeType.EndElement:
						return;
				}
			} // while
		}

		/// <summary>
		/// Записывает в указанный XML-поток свойства элемента
		/// </summary>
		/// <param name="xmlWriter">XML-поток, в который записывается описание свойств</param>
		public  void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// The raw caption field is written, not the Caption fallback to the name.
			xmlWriter.WriteStartElement("MonitorItem");
			xmlWriter.WriteAttributeString("Name",name);
			xmlWriter.WriteAttributeString("Caption",caption);
			xmlWriter.WriteAttributeString("ContextMonitor",contextMonitor);
			xmlWriter.WriteAttributeString("Enabled",XmlConvert.ToString(bEnabled));
			xmlWriter.WriteAttributeString("Accessibility",accessibility.ToString());
			xmlWriter.WriteAttributeString("Visibility",visibility.ToString());
			
			for (int i=0;i<methods.Count;++i)
				methods[i].WriteXml(xmlWriter);

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// A string argument matches the name ignoring case under the invariant culture, while an
		/// item argument must match it exactly. Any other type makes the cast throw.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
				return name.Equals((string)obj,StringComparison.InvariantCultureIgnoreCase);
			return ((AlfaStateMonitorItemDef)obj).name.Equals(name);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		[JsonIgnore]
		public System.Collections.ArrayList[] DiffMembers
		{
			get
			{
				return new System.Collections.ArrayList[0];
			}
		}
	}

	public class AlfaStateMonitorDefArray : System.Collections.Generic.List<AlfaStateMonitorDef>
	{
		public AlfaStateMonitorDefArray() : base(4)
		{}

		public AlfaStateMonitorDefArray(int aSize) : base(aSize)
		{}

		public AlfaStateMonitorDef FindByName(string aName)
		{
			return Find(stM=>stM.Name.Equals(aName,StringComparison.InvariantCultureIgnoreCase));
		}

		public AlfaStateMonitorDef FindByReference(AlfaReference aRef)
		{
			return Find(stM=>stM.Reference.Equals(aRef));
		}

		/// <summary>
		/// Adds the monitor and returns true unless an entry with an identical name exists. The ==
		/// check is case-sensitive, so with "Temp" listed, "temp" is still added, although
		/// FindByName treats the two as the same.
		/// </summary>
		public bool Adjoin(AlfaStateMonitorDef aMonitor)
		{
			for (int i=0;i<this.Count;++i)
				if (this[i].Name==aMonitor.Name)
					return false;
			Add(aMonitor);
			return true;
		}
	}

	public class AlfaStateMonitorItemDefArray : List<AlfaStateMonitorItemDef>
	{
		public AlfaStateMonitorItemDefArray() : base(4)
		{}

		public AlfaStateMonitorItemDefArray(int aSize) : base(aSize)
		{}
		
		public AlfaStateMonitorItemDef FindByName(string aName)
		{
			return Find(stMI=>stMI.Name.Equals(aName,StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Uses the same case-sensitive check as the monitor list. On a match it returns false and
		/// adds nothing.
		/// </summary>
		public bool Adjoin(AlfaStateMonitorItemDef anItem)
		{
			for (int i=0;i<this.Count;++i)
				if (this[i].Name==anItem.Name)
					return false;
			Add(anItem);
			return true;
		}
	}
}
