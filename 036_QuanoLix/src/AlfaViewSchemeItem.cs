using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using Newtonsoft.Json;


namespace QuanoLix
{
	/// <summary>
	/// базовый класс для элементов кастомизации схемы видов
	/// </summary>
	public abstract class AlfaViewSchemeItem : IAlfaXmlSerializable, IDefAttributes, IComparable
	{

		public AlfaViewSchemeItem()
		{
		}

		protected abstract void WriteAttributesXml(AlfaXmlWriter writer);

		protected abstract void WriteSubElementsXml(AlfaXmlWriter writer);

		protected abstract void ReadAttributesXml(XmlReader reader);

		protected abstract void ReadSubElementsXml(XmlReader reader);

		/// <summary>
		/// идентификатор элемента кастомизации
		/// </summary>
		protected string name = "";

		public AlfaViewSchemeItem(string name)
		{
			this.name = name;
		}

		public AlfaViewSchemeItem(string name, bool bExcluded)
		{
			this.name = name;
		}

		[JsonIgnore]
		public string XmlElementTag
		{
			get
			{
				// Order matters: AlfaViewEntryCstm derives from AlfaViewCstm, so the entry test
				// must come before the view test or entries would get the view tag. An unlisted
				// type yields an empty tag.
				if (this is AlfaObjectViewCstm) return AlfaObjectViewCstm.XMLTAG;
				if (this is AlfaPresObjectCstm) return AlfaPresObjectCstm.XMLTAG;
				if (this is AlfaViewEntryCstm) return AlfaViewEntryCstm.XMLTAG;
				if (this is AlfaObjectCockpitCstm) return AlfaObjectCockpitCstm.XMLTAG;
				if (this is AlfaViewCstm) return AlfaViewCstm.XMLTAG;
				if (this is AlfaReportCstm) return AlfaReportCstm.XMLTAG;
				if (this is AlfaWorkspaceCstm) return AlfaWorkspaceCstm.XMLTAG;
				if (this is AlfaClassCstm) return AlfaClassCstm.XMLTAG;
				if (this is AlfaSelectorUsageCstm) return AlfaSelectorUsageCstm.XMLTAG;
				return "";
			}
		}

		/// <summary>
		/// получить копию этого элемента кастомизации
		/// </summary>
		/// <returns></returns>
		public AlfaViewSchemeItem CreateCopy()
		{
			AlfaViewSchemeItem item = null;
			// The chain picks a fresh instance of the runtime type, then fills it by a round trip
			// through XML under this item's tag. Any state not written by WriteXml is not carried
			// into the copy. An unlisted type leaves item null.
			if (this is AlfaObjectViewCstm) item = new AlfaObjectViewCstm();
			else if (this is AlfaPresObjectCstm) item = new AlfaPresObjectCstm();
			else if (this is AlfaViewEntryCstm) item = new AlfaViewEntryCstm();
			else if (this is AlfaObjectCockpitCstm) item = new AlfaObjectCockpitCstm();
			else if (this is AlfaViewCstm) item = new AlfaViewCstm();
			else if (this is AlfaReportCstm) item = new AlfaReportCstm();
			else if (this is AlfaWorkspaceCstm) item = new AlfaWorkspaceCstm();
			else if (this is AlfaClassCstm) item = new AlfaClassCstm();
			else if (this is AlfaSelectorUsageCstm) item = new AlfaSelectorUsageCstm();
			XmlSerializableUtils.Copy(this, XmlElementTag, item);
			return item;
		}

		[JsonIgnore]
		public string XmlDef
		{
			get
			{
				return XmlSerializableUtils.WriteXml(this);
			}
			set
			{
				// Clear runs before reading so values absent from the incoming XML do not survive
				// from the previous content.
				Clear();
				XmlSerializableUtils.ReadXml(this, XmlElementTag, value);
			}
		}

		/// <summary>
		/// очищает содержимое элемента кастомизации
		/// примечание: базовая реализация - пустая
		/// </summary>
		public virtual void Clear()
		{
		}

		public virtual bool IsEmpty()
		{
			return true;
		}

		public void Set(AlfaViewSchemeItem srcItem)
		{
			// The source is read under this item's tag, not the source's, so both are expected to
			// be of the same kind.
			Clear();
			XmlSerializableUtils.Copy(srcItem, XmlElementTag, this);
		}

		public override string ToString()
		{
			return name.ToString();
		}

		/// <summary>
		/// получить новый "пустой" объект этого же типа
		/// </summary>
		[JsonIgnore]
		public AlfaViewSchemeItem Empty
		{
			get
			{
				// Entry is tested before view here too, since an entry is also a view. The new
				// object keeps only the identity: the name, plus the entry type or view type where
				// those are part of the key. Class and selector items yield null.
				if (this is AlfaObjectViewCstm) return new AlfaObjectViewCstm(name);
				if (this is AlfaObjectCockpitCstm) return new AlfaObjectCockpitCstm(Name);
				if (this is AlfaPresObjectCstm) return new AlfaPresObjectCstm(name);
				if (this is AlfaViewEntryCstm) return new AlfaViewEntryCstm(((AlfaViewEntryCstm)this).EntryType, ((AlfaViewEntryCstm)this).Name);
				if (this is AlfaViewCstm) return new AlfaViewCstm(name, ((AlfaViewCstm)this).Type, false);
				if (this is AlfaReportCstm) return new AlfaReportCstm(name);
				if (this is AlfaWorkspaceCstm) return new AlfaWorkspaceCstm(name);
				return null;
			}
		}

		/// <summary>
		/// Выдать имя
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public static string GetClassAndStereotypeName(string aName, ref string aClassName, ref string aStereotype)
		{
			// ClassName:BLToolbarLink - выдаём оба имени
			// ClassName:BLToolbarLink.LinkType - выдаём все три имени
			// Comp:ClassName:BLToolbarLink - выдаём три имени
			// Comp:ClassName:BLToolbarLink.LinkType - выдаём все четыре имени
			AlfaStrArray names = new AlfaStrArray(aName, ':');
			// Two parts: "A:B" returns "A" and sets aClassName to "B". Three parts: "A:B:C" also
			// sets aStereotype to "C". Four parts: "A:B:C:D" returns "A:B" with class "C" and
			// stereotype "D". Any other count returns aName unchanged and leaves both ref
			// arguments untouched.
			if (names.Count == 2) { aClassName = names[1]; return names[0]; }
			else if (names.Count == 3) { aClassName = names[1]; aStereotype = names[2]; return names[0]; }
			else if (names.Count == 4) { aName = names[0] + ":" + names[1]; aClassName = names[2]; aStereotype = names[3]; }
			return aName;
		}

		public override bool Equals(object obj)
		{
			// Equality, hashing and ordering go by name only, so items of different kinds with the
			// same name compare equal. A string compares equal to an item that has that name.
			if (obj is string) return name.Equals(obj);
			else if (obj is AlfaViewSchemeItem) return name.Equals(((AlfaViewSchemeItem)obj).name);
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public int CompareTo(object obj)
		{
			if (obj is string) return name.CompareTo((String)obj);
			else if (obj is AlfaViewSchemeItem) return name.CompareTo(((AlfaViewSchemeItem)obj).name);
			// Anything that is neither a string nor an item sorts as equal.
			return 0;
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			// Name is written first by the base, then the subclass attributes, then the children,
			// all inside a single element. ReadXml reads them back in the same order.
			writer.WriteStartElement(XmlElementTag);
			writer.WriteAttributeString("Name", name);
			WriteAttributesXml(writer);
			WriteSubElementsXml(writer);
			writer.WriteEndElement();
		}

		public void ReadXml(XmlReader reader)
		{
			// GetAttribute returns null when Name is absent, so name may become null here, and
			// ToString, GetHashCode and Equals then throw.
			name = reader.GetAttribute("Name");
			ReadAttributesXml(reader);
			// For an empty element the reader is already positioned at its end, and the subclass
			// loops must not advance past it into the sibling nodes.
			if (!reader.IsEmptyElement) ReadSubElementsXml(reader);
		}

		/// <summary>
		/// These members satisfy IDefAttributes with fixed values. Setters are ignored, so a
		/// customization item never reports changes, caching or a reference.
		/// </summary>
		[JsonIgnore]
		public bool Changed
		{
			get { return false; }
			set { }
		}

		[JsonIgnore]
		public AlfaReference Reference
		{
			get { return AlfaReference.Empty; }
			set { }
		}

		[JsonIgnore]
		public bool CachedDef
		{
			get { return false; }
			set { }
		}


	}

	/// <summary>
	/// Array of AlfaViewSchemeItem
	/// </summary>
	[Serializable]
	public class AlfaViewSchemeItemArray : AlfaObjectArray
	{
		public AlfaViewSchemeItem this[int index]
		{
			get { return (AlfaViewSchemeItem)base[index]; }
			set { base[index] = value; }
		}

		public AlfaViewSchemeItem this[string name]
		{
			get
			{
				// IndexOf relies on the base Equals, which matches an item to a string by name.
				int i = IndexOf(name);
				if (i >= 0) return this[i];
				return null;
			}
		}

		public AlfaViewSchemeItemArray()
		{
		}

		public AlfaViewSchemeItemArray(System.Collections.ICollection iCollection)
			: base(iCollection)
		{
		}
	}


	[Serializable]
	public class AlfaViewSchemeItemCollection : AlfaViewSchemeItemCollectionBase
	{
		public AlfaViewSchemeItemArray GetAsArray()
		{
			// The snapshot is sorted by CompareTo, which is by name only, so items of different
			// kinds with the same name have no defined relative order.
			AlfaViewSchemeItemArray array = new AlfaViewSchemeItemArray(hash.Values);
			array.Sort();
			return array;
		}

		/// <summary>
		/// Keys carry the XML tag as a prefix so items of different kinds with equal names do not
		/// collide. For example an object view "Pump" gets the key
		/// "AlfaObjectViewCustomization_Pump".
		/// </summary>
		private string BuildOVKey(string name)
		{
			return AlfaObjectViewCstm.XMLTAG + "_" + name;
		}

		private string BuildViewKey(string name, AlfaViewDef.Types aType)
		{
			// Views also carry their type, so a view "Main" with type GraphicView gets the key
			// "AlfaViewCustomization_Main_GraphicView", and the same name with another type is
			// kept as a separate item.
			return AlfaViewCstm.XMLTAG + "_" + name + "_" + aType.ToString();
		}

		private string BuildPOKey(string name)
		{
			return AlfaPresObjectCstm.XMLTAG + "_" + name;
		}

		private string BuildReportKey(string name)
		{
			return AlfaReportCstm.XMLTAG + "_" + name;
		}

		private string BuildWorkspaceKey(string name)
		{
			return AlfaWorkspaceCstm.XMLTAG + "_" + name;
		}

		private string BuildKey(AlfaViewSchemeItem anItem)
		{
			// AlfaViewEntryCstm derives from AlfaViewCstm and lands on the view key here. Cockpit,
			// class and selector items throw.
			if (anItem is AlfaObjectViewCstm) return BuildOVKey(anItem.Name);
			if (anItem is AlfaViewCstm) return BuildViewKey(anItem.Name, ((AlfaViewCstm)anItem).Type);
			if (anItem is AlfaPresObjectCstm) return BuildPOKey(anItem.Name);
			if (anItem is AlfaReportCstm) return BuildReportKey(anItem.Name);
			if (anItem is AlfaWorkspaceCstm) return BuildWorkspaceKey(anItem.Name);
			throw new Exception("Invalid type of ViewSchemeItem of type '" + anItem.GetType().Name + "' for using with ViewSchemeItemCollection");
		}

		public void Add(AlfaViewSchemeItem anItem)
		{
			String key = BuildKey(anItem);
			// Assigning through the indexer replaces any item with the same key instead of adding
			// a duplicate.
			hash[key] = anItem;
		}

		public void Remove(AlfaViewSchemeItem anItem)
		{
			String key = BuildKey(anItem);
			hash.Remove(key);
		}

		public AlfaViewSchemeItem Find(AlfaViewSchemeItem anItem)
		{
			String key = BuildKey(anItem);
			// A missing key yields null from the hashtable, not an exception.
			return (AlfaViewSchemeItem)hash[key];
		}

		public AlfaObjectViewCstmArray GetAllObjectViews()
		{
			ArrayList arr = new ArrayList(hash.Values);
			AlfaObjectViewCstmArray objectViews = new AlfaObjectViewCstmArray();
			for (int i = 0; i < arr.Count; i++) if (arr[i] is AlfaObjectViewCstm) objectViews.Add(arr[i]);
			return objectViews;
		}

		public AlfaViewCstmArray GetAllViews()
		{
			ArrayList arr = new ArrayList(hash.Values);
			AlfaViewCstmArray Views = new AlfaViewCstmArray();
			for (int i = 0; i < arr.Count; i++) if (arr[i] is AlfaViewCstm) Views.Add(arr[i]);
			return Views;
		}

		public AlfaPresObjectCstmArray GetAllPresentationObjects()
		{
			ArrayList arr = new ArrayList(hash.Values);
			AlfaPresObjectCstmArray presentationObjects = new AlfaPresObjectCstmArray();
			for (int i = 0; i < arr.Count; i++) if (arr[i] is AlfaPresObjectCstm) presentationObjects.Add(arr[i]);
			return presentationObjects;
		}

		public AlfaReportCstmArray GetAllReports()
		{
			ArrayList arr = new ArrayList(hash.Values);
			AlfaReportCstmArray reports = new AlfaReportCstmArray();
			for (int i = 0; i < arr.Count; i++) if (arr[i] is AlfaReportCstm) reports.Add(arr[i]);
			return reports;
		}

		internal AlfaObjectViewCstm GetObjectViewCstm(string name)
		{
			String key = BuildOVKey(name);
			// The cast assumes each key prefix holds only its own type, and Add enforces that
			// through BuildKey.
			return (AlfaObjectViewCstm)hash[key];
		}

		internal AlfaViewCstm GetViewCstm(string name, AlfaViewDef.Types aType)
		{
			String key = BuildViewKey(name, aType);
			return (AlfaViewCstm)hash[key];
		}

		internal AlfaPresObjectCstm GetPresentationObjectCstm(string name)
		{
			String key = BuildPOKey(name);
			return (AlfaPresObjectCstm)hash[key];
		}

		internal AlfaReportCstm GetReportCstm(string name)
		{
			String key = BuildReportKey(name);
			return (AlfaReportCstm)hash[key];
		}

		internal AlfaWorkspaceCstm GetWorkspaceCustomization(string aName)
		{
			String key = BuildWorkspaceKey(aName);
			return (AlfaWorkspaceCstm)hash[key];
		}
	}

	/// <summary>
	/// представляет кастомизацию объектного вида
	/// </summary>
	public class AlfaObjectViewCstm : AlfaViewSchemeItem
	{
		public const string XMLTAG = "AlfaObjectViewCustomization";

		/// <summary>
		/// список кастомизаций отображения объекта в различных профилях, рабочих областях и видах
		/// </summary>
		protected AlfaViewEntryCstmArray entries = new AlfaViewEntryCstmArray();

		/// <summary>
		/// список платформ, куда должен быть прочитан вид
		/// </summary>
		protected AlfaStrArray exclCockpits = new AlfaStrArray();

		/// <summary>
		/// дефолтный кокпит
		/// </summary>
		protected string defaultCockpit = "";

		public AlfaObjectViewCstm()
		{
		}

		public AlfaObjectViewCstm(string name)
		{
			this.name = name;
		}

		public override void Clear()
		{
			base.Clear();
			// Only the entries are cleared. The excluded cockpits and the default cockpit keep
			// their values, but when XmlDef is set, ReadAttributesXml overwrites each of them if
			// the incoming attribute is present.
			entries.Clear();
		}

		public override bool IsEmpty()
		{
			return base.IsEmpty() &&
				entries.Count == 0 &&
				exclCockpits.Count == 0 &&
				string.IsNullOrEmpty(defaultCockpit);
		}

		public AlfaViewEntryCstm GetProfileCstm()
		{
			for (int i = 0; i < entries.Count; i++)
			{
				// The first Profile entry wins when there are several.
				if (entries[i].EntryType == AlfaViewEntry.Types.Profile) return entries[i];
			}
			return null;
		}

		/// <summary>
		/// Возвращает массив кастомизаций отображения объекта в различных профилях, рабочих областях и видах.
		/// </summary>
		public AlfaViewEntryCstmArray Entries
		{
			get { return entries; }
		}

		/// <summary>
		/// Возвращает или устанавливает массив исключаемых платформ.
		/// </summary>
		public AlfaStrArray ExcludedCockpits
		{
			get { return exclCockpits; }
			set { exclCockpits = value; }
		}

		/// <summary>
		/// Возвращает или устанавливает дефолтную платформу.
		/// </summary>
		public string DefaultCockpit
		{
			get { return defaultCockpit; }
			set { defaultCockpit = value; }
		}

		protected override void WriteAttributesXml(AlfaXmlWriter writer)
		{
			// запись атрибутов машин, для которых следует грузить вид
			writer.WriteAttributeString("ExcludedCockpits", exclCockpits.ToCommaString());
			writer.WriteAttributeString("DefaultCockpit", defaultCockpit);
		}

		protected override void WriteSubElementsXml(AlfaXmlWriter writer)
		{
			// запись кастомизаций отображения объекта в различных профилях и рабочих областях
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].WriteXml(writer);
			}
		}

		protected override void ReadAttributesXml(XmlReader reader)
		{
			// чтение атрибутов машин, для которых следует грузить вид
			string s = reader.GetAttribute("ExcludedCockpits");

			if (s == null)
			{
				// An element without ExcludedCockpits falls back to the Cockpit attribute. When
				// both are absent the current list stays as it is.
				s = reader.GetAttribute("Cockpit");
			}

			if (s != null) exclCockpits = new AlfaStrArray(s, ',');

			s = reader.GetAttribute("DefaultCockpit");
			if (s != null) defaultCockpit = s;
		}

		protected override void ReadSubElementsXml(XmlReader reader)
		{
			this.entries.Clear();

			while (reader.Read())
			{
				// The loop stops at the closing tag of this element. Any other end element is
				// skipped, so nested closings do not end it early.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == AlfaObjectViewCstm.XMLTAG) break;
				if (reader.Name == AlfaViewCstm.XMLTAG)
				{
					AlfaViewEntryCstm entry = new AlfaViewEntryCstm();
					entry.ReadXml(reader);
					// A nested view element is taken as a profile entry and a workspace element as
					// a workspace entry. This type is set after ReadXml, so it overrides any
					// EntryType the element carries.
					entry.EntryType = AlfaViewEntry.Types.Profile;
					this.entries.Add(entry);
				}
				else if (reader.Name == AlfaWorkspaceCstm.XMLTAG)
				{
					AlfaViewEntryCstm entry = new AlfaViewEntryCstm();
					entry.ReadXml(reader);
					entry.EntryType = AlfaViewEntry.Types.Workspace;
					this.entries.Add(entry);
				}
				else if (reader.Name == AlfaViewEntryCstm.XMLTAG)
				{
					AlfaViewEntryCstm entry = new AlfaViewEntryCstm();
					entry.ReadXml(reader);
					this.entries.Add(entry);
				}
			}
		}

		/// <summary>
		/// проверяет исключен ли данный рабочий стол
		/// </summary>
		/// <param name="aWorkspace">рабочий стол</param>
		/// <returns>true - рабочий стол исключен, false - рабочий стол не исключен</returns>
		public bool IsWorkspaceExcluded(string aWorkspace)
		{
			// A workspace with no entry is reported as not excluded.
			AlfaViewEntryCstm en = entries.Find(aWorkspace, AlfaViewEntry.Types.Workspace);
			return (en != null && en.IsExcluded);
		}

		/// <summary>
		/// проверяет исключена ли данная запись
		/// </summary>
		/// <param name="aName">имя записи</param>
		/// <param name="aType">тип записи</param>
		/// <returns>true - запись исключена, false - запись не исключена</returns>
		public bool IsEntryExcluded(string aName, AlfaViewEntry.Types aType)
		{
			return entries.IsExcluded(aName, aType);
		}

		/// <summary>
		/// Возвращает true, если вид текущего объекта в данном рабочем столе исключен
		/// </summary>
		/// <param name="aWorkspace">имя рабочего стола</param>
		/// <param name="aViewDef">описатель вида</param>
		public bool IsViewExcluded(string aWorkspace, AlfaViewDef aViewDef)
		{
			// Only graphic and report design types are checked. Every other design type is never
			// excluded.
			if (aViewDef.DesignType == AlfaViewDef.DesignTypes.GraphicView)
				return IsViewExcluded(aWorkspace, aViewDef.Name, AlfaViewEntry.Types.GraphicView);
			if (aViewDef.DesignType == AlfaViewDef.DesignTypes.ReportView)
				return IsViewExcluded(aWorkspace, aViewDef.Name, AlfaViewEntry.Types.Report);
			return false;
		}

		/// <summary>
		/// Возвращает true, если вид данного типа в текущем объекте в данном рабочем столе исключен
		/// </summary>
		/// <param name="aWorkspace">имя рабочего стола</param>
		/// <param name="aView">имя вида</param>
		/// <param name="aType">тип вида</param>
		public bool IsViewExcluded(string aWorkspace, string aView, AlfaViewEntry.Types aType)
		{
			// The view is looked up only among the children of the workspace entry. Without a
			// workspace entry the answer is false.
			AlfaViewEntryCstm entry = entries.Find(aWorkspace, AlfaViewEntry.Types.Workspace);
			return (entry != null && entry.Entries.IsExcluded(aView, aType));
		}
	}

	/// <summary>
	/// Array of AlfaObjectViewCstm
	/// </summary>
	public class AlfaObjectViewCstmArray : AlfaViewSchemeItemArray
	{
		public AlfaObjectViewCstm this[int index]
		{
			get { return (AlfaObjectViewCstm)base[index]; }
			set { base[index] = value; }
		}

		public AlfaObjectViewCstm this[string aName]
		{
			get
			{
				int i = this.IndexOf(aName);
				if (i != -1) return this[i];
				return null;
			}
		}
	}

	[Serializable]
	public class AlfaViewCstm : AlfaViewSchemeItemExcludable, IAlfaXmlSerializable
	{
		public const string XMLTAG = "AlfaViewCustomization";

		/// <summary>
		/// вид вида
		/// </summary>
		AlfaViewDef.Types type;

		/// <summary>
		/// Флаг, регулирующий развёрнутость агрегированного объекта, входящего в данный профиль
		/// </summary>
		protected bool bExpandInProfile = false;

		/// <summary>
		/// Заголовок вида
		/// </summary>
		string caption = "";

		/// <summary>
		/// Комментарий к виду
		/// </summary>
		string description = "";

		/// <summary>
		/// Массив исключаемых видов элементов
		/// </summary>
		AlfaStrArray excludedControls = new AlfaStrArray();

		/// <summary>
		/// список кастомизованных селекторов
		/// </summary>
		private AlfaSelectorUsageCstmArray selectors = new AlfaSelectorUsageCstmArray();


		public AlfaViewCstm()
		{
		}

		public AlfaViewCstm(string aName, AlfaViewDef.Types aType, bool isExcluded)
		{
			name = aName;
			type = aType;
			// bExcluded is declared in AlfaViewSchemeItemExcludable.
			bExcluded = isExcluded;
		}

		public AlfaViewCstm(string aName, AlfaViewDef.Types aType, bool isExcluded, bool isExpandInProfile)
			: this(aName, aType, isExcluded)
		{
			bExpandInProfile = isExpandInProfile;
		}

		/// <summary>
		/// Заголовок вида
		/// </summary>
		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		/// <summary>
		/// Комментарий к виду
		/// </summary>
		public string Comment
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Тип вида (графический, техи, атрибутный)
		/// </summary>
		public AlfaViewDef.Types Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// Свойство, регулирующее развёрнутость агрегированного объекта, входящего в данный профиль
		/// </summary>
		public bool ExpandInProfile
		{
			get { return bExpandInProfile; }
			set { bExpandInProfile = value; }
		}

		/// <summary>
		/// Исключаемые видов элементов вида
		/// </summary>
		public AlfaStrArray ExcludedControls
		{
			get { return excludedControls; }
		}

		/// <summary>
		/// получить список кастомизованных селекторов
		/// </summary>
		public AlfaSelectorUsageCstmArray Selectors
		{
			get { return selectors; }
		}

		/// <summary>
		/// очищает содержимое элемента кастомизации
		/// </summary>
		public override void Clear()
		{
			// Caption, description and type are not reset here. When XmlDef is set,
			// ReadAttributesXml overwrites them.
			base.Clear();
			excludedControls.Clear();
			bExpandInProfile = false;
			selectors.Clear();
		}

		public override bool IsEmpty()
		{
			// Selectors are not counted, so an item that has only selectors still reports itself
			// as empty.
			return base.IsEmpty() && !bExpandInProfile && 
				excludedControls.Count == 0 &&
				string.IsNullOrWhiteSpace(caption) &&
				string.IsNullOrWhiteSpace(description);
		}

		protected override void WriteAttributesXml(AlfaXmlWriter writer)
		{
			base.WriteAttributesXml(writer);

			// Optional attributes are written only when they hold a value, and reading restores
			// the defaults when they are missing. Type is always written.
			if (!string.IsNullOrWhiteSpace(caption)) writer.WriteAttributeString("Caption", caption);
			if (!string.IsNullOrWhiteSpace(description)) writer.WriteAttributeString("Description", description);

			writer.WriteAttributeString("Type", type.ToString());
			if (excludedControls.Count > 0) writer.WriteAttributeString("ExcludedControls", excludedControls.ToCommaString());
			if (bExpandInProfile) writer.WriteAttributeString("ExpandInProfile", XmlConvert.ToString(bExpandInProfile));
		}

		protected override void WriteSubElementsXml(AlfaXmlWriter writer)
		{
			// запись определений селекторов
			for (int i = 0; i < selectors.Count; i++)
			{
				selectors[i].WriteXml(writer);
			}
		}

		protected override void ReadAttributesXml(XmlReader reader)
		{
			base.ReadAttributesXml(reader);

			// тип вида
			if (!Enum.TryParse(reader.GetAttribute("Type"), true, out type)) type = AlfaViewDef.Types.GraphicView;

			// системный элемент вида
			XmlSerializableUtils.GetStrArrayValue(reader, "ExcludedControls", excludedControls, ',');

			// заголовок и коментарий
			XmlSerializableUtils.GetStringValue(reader, "Caption", out caption);
			XmlSerializableUtils.GetStringValue(reader, "Description", out description);

			// Флаг, регулирующий развёрнутость агрегированного объекта, входящего в данный профиль
			bExpandInProfile = XmlSerializableUtils.GetBoolean(reader, "ExpandInProfile", false);
		}

		protected override void ReadSubElementsXml(XmlReader reader)
		{
			this.selectors.Clear();

			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				// The check matches this base tag only. When the reader is inside an entry
				// element, the AlfaViewEntryCstm override takes over instead.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG) break;

				if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaSelectorUsageCstm.XMLTAG)
				{
					// определение селектора
					AlfaSelectorUsageCstm selector = new AlfaSelectorUsageCstm();
					selector.ReadXml(reader);
					selectors.Add(selector);
				}
			}
		}
	}


	/// <summary>
	/// Описатели кастомизаций записей (элементов) вида объекта Alfa
	/// </summary>
	[Serializable]
	public class AlfaViewEntryCstm : AlfaViewCstm
	{
		/// <summary>
		/// Тэг кастомизации записи вида
		/// </summary>
		public const string XMLTAG = "AlfaViewEntryCustomization";

		/// <summary>
		/// Вид сущности вида
		/// </summary>
		protected AlfaViewEntry.Types entryType;

		/// <summary>
		/// подчинённые записи (элементы кастомизации)
		/// </summary>
		protected AlfaViewEntryCstmArray entries = new AlfaViewEntryCstmArray();

		public AlfaViewEntryCstm()
		{
		}

		public AlfaViewEntryCstm(AlfaViewEntry.Types anEntryType, string aName)
		{
			entryType = anEntryType;
			name = aName;
		}

		public override bool Equals(object obj)
		{
			if (obj is AlfaViewEntryCstm)
			{
				AlfaViewEntryCstm dVK = (AlfaViewEntryCstm)obj;
				// Entries compare by name and entry type together, so a workspace and a view with
				// the same name are different entries. The hash covers the same pair.
				return dVK.Name == name && dVK.EntryType == entryType;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// For example name "Main" with entry type Workspace hashes the string
			// "Main:Workspace".
			return (name + ":" + entryType.ToString()).GetHashCode();
		}

		/// <summary>
		/// Вид сущности вида (вид/р.стол/профиль)
		/// </summary>
		public AlfaViewEntry.Types EntryType
		{
			get { return entryType; }
			set { entryType = value; }
		}

		/// <summary>
		/// Возвращает массив кастомизаций вложенных сущностей данного вида.
		/// </summary>
		public AlfaViewEntryCstmArray Entries
		{
			get { return entries; }
		}

		/// <summary>
		/// проверяет исключена ли данная запись
		/// </summary>
		/// <param name="aName">имя записи</param>
		/// <param name="aType">тип записи</param>
		/// <returns>true - запись исключена, false - запись не исключена</returns>
		public bool IsEntryExcluded(string aName, AlfaViewEntry.Types aType)
		{
			return entries.IsExcluded(aName, aType);
		}

		protected override void WriteAttributesXml(AlfaXmlWriter writer)
		{
			base.WriteAttributesXml(writer);
			writer.WriteAttributeString("EntryType", entryType.ToString());
		}

		protected override void ReadAttributesXml(XmlReader reader)
		{
			base.ReadAttributesXml(reader);

			string s = reader.GetAttribute("EntryType");
			// Enum.Parse matches case exactly and throws on an unknown value. A missing attribute
			// leaves the current entry type.
			if (s != null) entryType = (AlfaViewEntry.Types)Enum.Parse(typeof(AlfaViewEntry.Types), s);
		}

		protected override void WriteSubElementsXml(AlfaXmlWriter writer)
		{
			// запись кастомизаций рабочих областей, видов и профилей
			for (int i = 0; i < this.entries.Count; i++)
			{
				this.entries[i].WriteXml(writer);
			}
		}

		protected override void ReadSubElementsXml(XmlReader reader)
		{
			this.entries.Clear();

			if (reader.IsEmptyElement) return;

			// чтение кастомизаций рабочих областей, видов и профилей
			while (reader.Read())
			{
				// Only one nesting level is handled. A child entry reads its own children and
				// stops at its own end, and the first end element seen here ends this element.
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == AlfaViewCstm.XMLTAG)
					{
						AlfaViewEntryCstm cstmItem = new AlfaViewEntryCstm();
						cstmItem.ReadXml(reader);
						// The type is set after ReadXml, so a legacy view element always becomes a
						// GraphicView entry whatever it carries.
						cstmItem.entryType = AlfaViewEntry.Types.GraphicView;
						this.entries.Add(cstmItem);
						continue;
					}

					if (reader.Name == AlfaViewEntryCstm.XMLTAG)
					{
						AlfaViewEntryCstm cstmItem = new AlfaViewEntryCstm();
						cstmItem.ReadXml(reader);
						this.entries.Add(cstmItem);
						// continue skips the end check below: after the child is read the reader
						// sits on the child's end element, which must not end the parent.
						continue;
					}
				}

				if (reader.NodeType == XmlNodeType.EndElement) break;
			}
		}
	}

	[Serializable]
	public class AlfaViewCstmArray : AlfaViewSchemeItemArray
	{
		public AlfaViewCstm this[int index]
		{
			get { return (AlfaViewCstm)base[index]; }
			set { base[index] = value; }
		}

		public AlfaViewCstm this[string aName]
		{
			get
			{
				int i = this.IndexOf(aName);
				if (i != -1) return (AlfaViewCstm)this[i];
				return null;
			}
		}
	}

	[Serializable]
	public class AlfaViewEntryCstmArray : AlfaViewSchemeItemArray
	{
		public AlfaViewEntryCstm this[int index]
		{
			get { return (AlfaViewEntryCstm)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// находит запись в списке по имени с учётом типа записи
		/// </summary>
		/// <param name="anEntry">запись</param>
		public AlfaViewEntryCstm Find(AlfaViewEntry anEntry)
		{
			return Find(anEntry.Name, anEntry.Type);
		}

		/// <summary>
		/// находит запись в списке по заданному имени заданного типа
		/// </summary>
		/// <param name="aName">имя вида</param>
		/// <param name="anEntryType">тип записи вида</param>
		public AlfaViewEntryCstm Find(string aName, AlfaViewEntry.Types anEntryType)
		{
			for (int i = 0; i < this.Count; i++)
			{
				AlfaViewEntryCstm en = this[i];
				// A linear search that returns the first match by type and name. Names compare by
				// ordinal string equality.
				if (en.EntryType == anEntryType && en.Name == aName) return en;
			}

			return null;
		}

		/// <summary>
		/// является ли вид исключённым
		/// </summary>
		public bool IsExcluded(string aView, AlfaViewEntry.Types aType)
		{
			AlfaViewEntryCstm en = Find(aView, aType);
			return (en != null && en.IsExcluded);
		}

		/// <summary>
		/// подлежит ли развертывани
		/// </summary>
		public bool Expand(string aView, AlfaViewEntry.Types aType)
		{
			AlfaViewEntryCstm en = Find(aView, aType);
			return (en != null && en.ExpandInProfile);
		}
	}

	[Serializable]
	public class AlfaPresObjectCstm : AlfaViewSchemeItemExcludable
	{
		/// <summary>
		/// Тэг кастомизации презентационного объекта
		/// </summary>
		public const string XMLTAG = "AlfaPresentationObjectCustomization";

		/// <summary>
		/// Массив исключаемых видов элементов
		/// </summary>
		AlfaStrArray excludedControls = new AlfaStrArray();

		/// <summary>
		/// список кастомизованных селекторов
		/// </summary>
		private AlfaSelectorUsageCstmArray selectors = new AlfaSelectorUsageCstmArray();



		public AlfaPresObjectCstm()
		{
		}

		public AlfaPresObjectCstm(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// очищает содержимое элемента кастомизации
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			excludedControls.Clear();
			selectors.Clear();
		}

		public override bool IsEmpty()
		{
			// Selectors are not counted toward emptiness.
			return base.IsEmpty() && excludedControls.Count == 0;
		}

		/// <summary>
		/// Исключаемые видов элементов вида
		/// </summary>
		public AlfaStrArray ExcludedControls
		{
			get { return excludedControls; }
		}

		/// <summary>
		/// получить список кастомизованных селекторов
		/// </summary>
		public AlfaSelectorUsageCstmArray Selectors
		{
			get { return selectors; }
		}

		protected override void WriteAttributesXml(AlfaXmlWriter writer)
		{
			base.WriteAttributesXml(writer);
			// The attribute is written even when the list is empty, unlike in AlfaViewCstm.
			writer.WriteAttributeString("ExcludedControls", excludedControls.ToCommaString());
		}

		protected override void WriteSubElementsXml(AlfaXmlWriter writer)
		{
			// запись определений селекторов
			for (int i = 0; i < selectors.Count; i++)
			{
				selectors[i].WriteXml(writer);
			}
		}

		protected override void ReadAttributesXml(XmlReader reader)
		{
			base.ReadAttributesXml(reader);

			// системный элемент вида
			excludedControls.Clear();
			String str = reader.GetAttribute("ExcludedControls");
			// This replaces the list object, so a reference taken earlier from ExcludedControls no
			// longer reflects the read.
			if (str != null) excludedControls = new AlfaStrArray(str, ',');
		}

		protected override void ReadSubElementsXml(XmlReader reader)
		{
			this.selectors.Clear();

			if (reader.IsEmptyElement) return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG) break;

				if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaSelectorUsageCstm.XMLTAG)
				{
					// определение селектора
					AlfaSelectorUsageCstm selector = new AlfaSelectorUsageCstm();
					selector.ReadXml(reader);
					selectors.Add(selector);
				}
			}
		}
	}

	public class AlfaPresObjectCstmArray : AlfaViewSchemeItemArray
	{
		public AlfaPresObjectCstm this[int index]
		{
			get { return (AlfaPresObjectCstm)base[index]; }
			set { base[index] = value; }
		}

		public AlfaPresObjectCstm this[string aName]
		{
			get
			{
				int i = this.IndexOf(aName);
				if (i != -1) return (AlfaPresObjectCstm)this[i];
				return null;
			}
		}
	}

	/// <summary>
	/// кастомизация использования селектора в виде
	/// </summary>
	[Serializable]
	public class AlfaSelectorUsageCstm : AlfaViewSchemeItem, IAlfaXmlSerializable
	{
		/// <summary>
		/// имя тэга
		/// </summary>
		public const string XMLTAG = "SelectorUsageCstm";

		/// <summary>
		/// кастомный запрос
		/// </summary>
		private string customSelector = "";

		/// <summary>
		/// кастомный запрос для inplace
		/// </summary>
		private string customInplaceSelector = "";

		/// <summary>
		/// конструктор по умолчанию
		/// </summary>
		public AlfaSelectorUsageCstm()
		{
		}

		/// <summary>
		/// получить кастомный запрос
		/// </summary>
		public string CustomSelector
		{
			get { return customSelector; }
			set { customSelector = value; }
		}

		/// <summary>
		/// получить кастомный запрос для inplace
		/// </summary>
		public string CustomInplaceSelector
		{
			get { return customInplaceSelector; }
			set { customInplaceSelector = value; }
		}

		/// <summary>
		/// сравнивает схему по имени
		/// </summary>
		public override bool Equals(object anObj)
		{
			if (anObj is String) return name.Equals(anObj);
			else if (anObj is AlfaSelectorUsageCstm) return name.Equals(((AlfaSelectorUsageCstm)anObj).name);
			return base.Equals(anObj);
		}

		/// <summary>
		/// хеш-код
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		/// <summary>
		/// выдать имя
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			return name.ToString();
		}

		/// <summary>
		/// чтение данных из Xml
		/// </summary>
		/// <param name="reader">Станок для чтения информации из Xml-строки</param>
		protected override void ReadAttributesXml(XmlReader reader)
		{
			// запрос селектора по умолчанию
			customSelector = reader.GetAttribute("CustomSelector");
			// Missing attributes become empty strings, so both queries are never null after a
			// read.
			if (customSelector == null) customSelector = "";

			// запрос селектора inplace
			customInplaceSelector = reader.GetAttribute("CustomInplaceSelector");
			if (customInplaceSelector == null) customInplaceSelector = "";
		}

		/// <summary>
		/// чтение данных Selector из Xml
		/// </summary>
		/// <param name="reader">Станок для чтения информации из Xml-строки</param>
		protected override void ReadSubElementsXml(XmlReader reader)
		{
		}

		/// <summary>
		/// запись данных Selector в Xml
		/// </summary>
		/// <param name="writer">Станок для записи информации в Xml-строку</param>
		protected override void WriteAttributesXml(AlfaXmlWriter writer)
		{
			writer.WriteAttributeString("CustomSelector", customSelector);
			writer.WriteAttributeString("CustomInplaceSelector", customInplaceSelector);
		}

		/// <summary>
		/// запись данных Selector в Xml
		/// </summary>
		/// <param name="writer">Станок для записи информации в Xml-строку</param>
		protected override void WriteSubElementsXml(AlfaXmlWriter writer)
		{
		}
	}

	/// <summary>
	/// массив кастомизованных селекторов
	/// </summary>
	[Serializable]
	public class AlfaSelectorUsageCstmArray : AlfaViewSchemeItemArray
	{
		/// <summary>
		/// индексер
		/// </summary>
		public new AlfaSelectorUsageCstm this[int index]
		{
			get { return (AlfaSelectorUsageCstm)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// найти по имени
		/// </summary>
		/// <param name="aName">имя</param>
		public AlfaSelectorUsageCstm FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name.Equals(aName)) return this[i];
			}
			return null;
		}

		/// <summary>
		/// удалить селекторы по списку имён
		/// </summary>
		/// <param name="names">список имён</param>
		public void RemoveByName(AlfaStrArray names)
		{
			// The loop runs backwards so that RemoveAt does not shift the items that are still to
			// be checked.
			for (int i = Count - 1; i >= 0; i--)
			{
				if (names.Contains(this[i].Name)) RemoveAt(i);
			}
		}
	}
}
