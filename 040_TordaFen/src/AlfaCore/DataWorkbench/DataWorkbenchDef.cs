using System;
using QuanoLix;
using System.Xml;

namespace AlfaCore.DataWorkbench;
/// <summary>
/// Интерфейс стандартных представлений всех bench-объектов
/// </summary>
public class DataWorkbenchDef : IDefAttributes, IAlfaXmlSerializable, IAlfaDesignLightInfo, IComparable, IIxviDexInfo, IAlfaQueryScan
{
	public const string DataWorkbench_Name = "DataWorkbench_Name";
	public const string DataWorkbench_Object = "DataWorkbench_Object";
	public const string Initial_DataWorkbench_Embedded = "Initial_DataWorkbench_Embedded";
	public const string ShowDWBMenu = "ShowDWBMenu";
	public const string InternalCntxParamPrefix = "InternalCntxParam_";

	public const string DWB_AddToRepository_Current_PO = "DWB_AddToRepository_Current_PO";

	public const string XMLTAG = "AlfaDataWorkbench";

	/// <summary>
	/// Параметр со ссылками на рабочие среды данных
	/// </summary>
	public static string PARAM_IN_DWB_REFS = "@ALF_DWB_REFS";

	/// <summary>
	/// Основная таблица ссылок рабочих сред данных
	/// </summary>
	public static string MAIN_TABLE_REFS = "DATA_WORKBENCH_REFS";

	/// <summary>
	/// Тип запроса
	/// </summary>
	public enum QueryTypes
	{
		/// <summary>
		/// AQL
		/// </summary>
		AQL,
		/// <summary>
		/// Native SQL
		/// </summary>
		NativeSql,
		AQLStateIsType = 4,
	}


	/// <summary>
	/// Доступность объекта из системы
	/// </summary>
	public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Always;

	/// <summary>
	/// Видимость объекта для UI-разработчиков
	/// </summary>
	public Visibility Visibility { get; set; } = Visibility.Visible;



	/// <summary>
	/// Были ли созданы субсущности
	/// </summary>
	public bool SubEntriesCreated { get; set; } = false;


	/// <summary>
	/// Признак того, что РСД является иерархическим классификатором
	/// </summary>
	public bool IsHierarchical { get; set; } = false;

	#region Категории
	protected string name = "";
	protected string group = "";
	protected string className = "";
	protected string query = "";


	/// <summary>
	/// Тип запроса 
	/// </summary>
	protected QueryTypes queryType = QueryTypes.AQL;

	/// <summary>
	/// Максимальное количество записей в выборке
	/// </summary>
	protected int maxCount;

	/// <summary>
	/// ID конфигурации объекта из списка конфигураций, которые можно запускать на исполнение
	/// </summary>
	public string ConfigName { get; set; } = "";

	/// <summary>
	/// Нужна ли возможность расчета индикаторов, трансформации объектов и т.п. методы
	/// </summary>
	public bool EnableClassOperations { get; set; } = true;

	/// <summary>
	/// Группы отчетов, которые отображать на закладке "Отчеты" свойств объекта,
	/// и которых не должно быть в списке "Связанные отчеты", т.к. этот список предназначен
	/// для отчетов, которые непосредственно не привязаны к классу
	/// </summary>
	public AlfaStrArray ExtReportGroups { get; set; } = new AlfaStrArray();

	/// <summary>
	/// Наименование объекта
	/// </summary>
	public string Name
	{
		get => name;
		set => name = value;
	}


	/// <summary>
	/// Ссылка на объект дефа в общем словаре языка
	/// </summary>
	public AlfaReference Reference { get; set; } = AlfaReference.Empty;



	/// <summary>
	/// Группа дефов
	/// </summary>
	public string Group
	{
		get => group;
		set => group = value;
	}



	/// <summary>
	/// Имя класса выборки
	/// </summary>
	public string ClassName
	{
		get => className;
		set => className = value;
	}
	#endregion

	#region Свойства, управляющие извлечением данных
	/// <summary>
	/// Тип запроса
	/// </summary>
	public QueryTypes QueryType
	{
		get { return queryType; }
		set { queryType = value; }
	}

	/// <summary>
	/// Запрос, содержащий выборку данных
	/// </summary>
	public string Query
	{
		get { return query; }
		set { query = value; }
	}

	
	/// <summary>
	/// SQL-запрос (псевдоним, для дизайнера)
	/// </summary>
	public string SQLQuery_Design
	{
		// SQLQuery_Design, AQLQuery_Design and Query share one field; setting any of them changes
		// all three.
		get => query;
		set { query = value; }
	}

	/// <summary>
	/// AQL-запрос (псевдоним, для дизайнера)
	/// </summary>
	public string AQLQuery_Design
	{
		get => query;
		set { query = value; }
	}

	/// <summary>
	/// Максимальное количество записей в выборке
	/// </summary>
	public int MaxCount
	{
		get { return maxCount; }
		set
		{
			// Negative values are stored as zero; zero is treated as no limit when writing.
			maxCount = (value >= 0) ? value : 0;
		}
	}



	/// <summary>
	/// Максимальное количество записей в выборке (псевдоним для Бэнча)
	/// </summary>
	public string MaxCount_Design
	{
		get { return maxCount.ToString(); }
		set
		{
			// Blank text becomes zero. Non-numeric text throws FormatException from int.Parse, and
			// this setter skips the negative clamp of MaxCount.
			if (string.IsNullOrWhiteSpace(value))
				maxCount = 0;
			else
				maxCount = int.Parse(value);
		}
	}
	#endregion

	/// <summary>
	/// Метод преобразования в строку
	/// </summary>
	public override string ToString()
	{
		return name;
	}

	#region Служебные методы
	/// <summary>
	/// Является ли объект корректным
	/// </summary>
	public bool IsValid()
	{
		// Both a class name and a query are required; every other field is optional.
		if (string.IsNullOrEmpty(className))
			return false;
		if (string.IsNullOrEmpty(query))
			return false;

		return true;
	}


	/// <summary>
	/// Конструктор
	/// </summary>
	public DataWorkbenchDef()
	{

	}

	/// <summary>
	/// Сравнение двух элементов
	/// </summary>
	public int CompareTo(object anObj)
	{
		// Throws InvalidCastException for another type and NullReferenceException for null or a
		// null name.
		DataWorkbenchDef elem = (DataWorkbenchDef)anObj;
		return name.CompareTo(elem.name);
	}

	/// <summary>
	/// Вспомогательные данные о дефе
	/// </summary>
	protected IxviDexInfo techInfo = new IxviDexInfo(true, true);




	/// <summary>
	/// Вспомогательные данные о дефе
	/// </summary>
	public IxviDexInfo TechInfo
	{
		get { return techInfo; }
		set { techInfo = value; }
	}



	/// <summary>
	/// Заголовок
	/// </summary>
	public string Caption { get; set; } = "";

	public string Description { get; set; } = "";

	public string HelpIndex { get; set; } = "";

	public string CustomHelpIndex { get; set; } = "";

	/// <summary>
	/// Управляет видимостью "Стандартной справки" - т.е. всякой, помогающей выбрать корректные выходные параметры
	/// </summary>
	public bool StandardHelpVisible { get; set; } = true;

	/// <summary>
	/// Автоматическая справка - если есть атрибут ручной, то он нужен, если нет - то нужен этот автоматический
	/// </summary>
	public string AutomatedHelpIndex { get; set; } = "";

	/// <summary>
	/// Тип класса
	/// </summary>
	public string StereotypeName
	{
		get
		{
			// Takes the part after the first colon, for example "Order:Document" gives "Document";
			// no colon gives an empty string.
			AlfaStrArray arr = new AlfaStrArray(className, ":");
			if (arr.Count > 1)
				return arr[1];

			return "";
		}
	}
	#endregion

	#region Управление состоянием дефа
	/// <summary>
	/// Изменен ли объект
	/// </summary>
	public bool Changed { get; set; } = false;

	/// <summary>
	/// Взят ли объект из кэша
	/// </summary>
	public bool CachedDef { get; set; } = false;

	#endregion

	#region Свойства управляющие xml-сериализацией
	/// <inheritdoc/>
	public string XmlElementTag => XMLTAG;
	#endregion

	#region Методы управляющие состоянием техинфо
	/// <summary>
	/// Меняет значение техинформации при сохранении
	/// </summary>
	public void ChangeTechInfo()
	{
		techInfo.ChangeTechInfo();
	}
	#endregion

	#region Методы реализующие xml-сериализацию
	/// <inheritdoc/>
	public void ReadXml(XmlReader reader)
	{
		name = XmlSerializableUtils.GetString(reader, "Name");
		group = XmlSerializableUtils.GetString(reader, "Group");
		ExtReportGroups = XmlSerializableUtils.GetStringArray(reader, "ExtReportGroups", ',');
		className = XmlSerializableUtils.GetString(reader, "ClassName");
		query = XmlSerializableUtils.GetString(reader, "Query");
		this.Accessibility = XmlSerializableUtils.GetEnum<AlfaAccessibility>(reader, "Accessibility", AlfaAccessibility.Always);
		this.Visibility = XmlSerializableUtils.GetEnum<Visibility>(reader, "Visibility", Visibility.Visible);

		// Read straight into the field, bypassing the negative clamp of MaxCount.
		maxCount = XmlSerializableUtils.GetInt(reader, "MaxCount");
		QueryType = XmlSerializableUtils.GetEnum(reader, "QueryType", QueryTypes.AQL);
		Caption = XmlSerializableUtils.GetString(reader, "Caption");
		Description = XmlSerializableUtils.GetString(reader, "Description");
		HelpIndex = XmlSerializableUtils.GetString(reader, "HelpIndex");
		CustomHelpIndex = XmlSerializableUtils.GetString(reader, "CustomHelpIndex");
		// The read default matches the property default, so an element without the
		// attribute keeps standard help on.
		StandardHelpVisible = XmlSerializableUtils.GetBoolean(reader, "StandardHelpVisible", true);
		AutomatedHelpIndex = XmlSerializableUtils.GetString(reader, "AutomatedHelpIndex");
		EnableClassOperations = XmlSerializableUtils.GetBoolean(reader, "EnableClassOperations", true);

		if (!reader.IsEmptyElement)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Tech info is read into the existing object rather than a new one.
						if (reader.Name == "IxviDexInfo")
							techInfo.ReadXml(reader);
						else
						if (reader.Name == "DataWorkbenchSubEntry")
						{
							DataWorkbenchSubEntryDef subEntry = new DataWorkbenchSubEntryDef();
							subEntry.ReadXml(reader);
							// Entries are appended, so reading into an object that already has
							// sub-entries keeps the old ones.
							SubEntries.Add(subEntry);
						}

						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}
	}

	/// <inheritdoc/>
	public void WriteXml(AlfaXmlWriter xmlWriter)
	{
		xmlWriter.WriteStartElement(XMLTAG);

		XmlSerializableUtils.WriteString(xmlWriter, "Name", name);
		XmlSerializableUtils.WriteString(xmlWriter, "Group", group);
		XmlSerializableUtils.WriteStrArray(xmlWriter, "ExtReportGroups", ExtReportGroups);
		XmlSerializableUtils.WriteString(xmlWriter, "ClassName", className);
		XmlSerializableUtils.WriteString(xmlWriter, "Query", query);
		XmlSerializableUtils.WriteEnum(xmlWriter, "Accessibility", this.Accessibility);
		XmlSerializableUtils.WriteEnum(xmlWriter, "Visibility", this.Visibility);
		XmlSerializableUtils.WriteEnum(xmlWriter, "QueryType", queryType);
		// Zero is omitted from the XML, and reading a missing value gives zero again.
		if (MaxCount != 0)
			XmlSerializableUtils.WriteInt(xmlWriter, "MaxCount", MaxCount);
		XmlSerializableUtils.WriteString(xmlWriter, "Caption", Caption);
		XmlSerializableUtils.WriteString(xmlWriter, "Description", Description);
		XmlSerializableUtils.WriteString(xmlWriter, "HelpIndex", HelpIndex);
		XmlSerializableUtils.WriteString(xmlWriter, "CustomHelpIndex", CustomHelpIndex);
		XmlSerializableUtils.WriteBoolean(xmlWriter, "StandardHelpVisible", StandardHelpVisible);
		XmlSerializableUtils.WriteString(xmlWriter, "AutomatedHelpIndex", AutomatedHelpIndex);
		XmlSerializableUtils.WriteBoolean(xmlWriter, "EnableClassOperations", EnableClassOperations);

		techInfo.WriteXml(xmlWriter);

		// Sub-entries follow tech info and are written in list order.
		for (int i = 0; i < SubEntries.Count; i++)
			SubEntries[i].WriteXml(xmlWriter);

		xmlWriter.WriteEndElement();
	}
	#endregion


	/// <summary>
	/// Подэлементы представления
	/// </summary>
	public DataWorkbenchSubEntryDefArray SubEntries { get; set; } = new DataWorkbenchSubEntryDefArray();


	public DataWorkbenchDef(DataWorkbenchDef other)
	{
		// IsHierarchical is set after the XML copy because WriteXml does not carry it.
		QuanoLix.XmlSerializableUtils.CopyTo(other, this);
		this.IsHierarchical = other.IsHierarchical;
	}

	/// <inheritdoc/>
	public QueryInfoObject ScanForQueries()
	{
		return new QueryInfoObject()
		{
			Name = Name,
			Owner = this,
			Query = this.Query
		};
	}
}
