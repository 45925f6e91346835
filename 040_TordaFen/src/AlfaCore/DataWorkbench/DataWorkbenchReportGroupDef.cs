using System;
using QuanoLix;
using Newtonsoft.Json;
using System.Xml;

namespace AlfaCore.DataWorkbench;

/// <summary>
/// Страница Рабочей среды данных
/// </summary>
public class DataWorkbenchReportGroupDef : IAlfaXmlSerializable, IAlfaDesignLightInfo, IDefAttributes, IIxviDexInfo, IComparable<DataWorkbenchReportGroupDef>
{
	/// <summary>
	/// Also the element name used by Set to copy through XML.
	/// </summary>
	public const string XMLTAG = "DataWorkbenchReportGroup";


	#region Свойства, реализваующие xml-сериализацию
	/// <summary>
	/// Тэг, в который сохраняется объект
	/// </summary>
	[JsonIgnore]
	public string XmlElementTag => XMLTAG;
	#endregion

	#region Управление состоянием дефа
	/// <summary>
	/// Изменен ли объект
	/// </summary>
	[JsonIgnore]
	public bool Changed { get; set; } = false;

	/// <summary>
	/// Взят ли объект из кэша
	/// </summary>
	[JsonIgnore]
	public bool CachedDef { get; set; } = false;

	#endregion




	/// <summary>
	/// Заголовок
	/// </summary>
	public string Caption
	{
		get
		{
			// Empty or whitespace caption falls back to Name; the designer sees the raw value
			// through Caption_Design.
			if (string.IsNullOrWhiteSpace(_caption))
				return Name;
			return _caption;
		}
		set
		{
			_caption = value;
		}
	}


	/// <summary>
	/// Заголовок для дизайнера
	/// </summary>
	[JsonIgnore]
	public string Caption_Design
	{
		// Raw field without the Name fallback, so the designer can tell an unset caption apart.
		get => _caption;
		set { _caption = value; }
	}




	/// <summary>
	/// Доступность объекта из системы
	/// </summary>
	public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Always;

	/// <summary>
	/// Видимость объекта
	/// </summary>
	public Visibility Visibility { get; set; } = Visibility.Visible;


	#region Общие свойства дефа
	protected string name = "";



	/// <summary>
	/// Наименование для доступа к объекту из системы
	/// </summary>
	public string Name
	{
		get => name;
		set => name = value;
	}


	/// <summary>
	/// Ссылка на объект дефа в общем словаре языка
	/// </summary>
	[JsonIgnore]
	public AlfaReference Reference { get; set; } = AlfaReference.Empty;



	/// <summary>
	/// Иконка дефа
	/// </summary>
	public string Icon { get; set; } = "";

	/// <summary>
	/// Meta-тип класса, к которому относится отчет
	/// </summary>
	public string ApplyToClass { get; set; } = "";

	#endregion

	protected string _caption = "";

	#region Техническая информация об объекте
	/// <summary>
	/// Техническая информация об объекте
	/// </summary>
	public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true, true);
	#endregion

	#region Конструкторы
	/// <summary>
	/// Конструктор
	/// </summary>
	public DataWorkbenchReportGroupDef()
	{
	}

	/// <summary>
	/// Конструктор копирования
	/// </summary>
	/// <param name="def">Копируемый объект</param>
	public DataWorkbenchReportGroupDef(DataWorkbenchReportGroupDef def)
	{
		// The copy goes through XML, so only fields that WriteXml writes and ReadXml reads are
		// carried over.
		this.Set(def);
	}
	#endregion

	#region Методы реализующие xml-сериализацию
	public void ReadXml(XmlReader xmlReader)
	{
		this.name = XmlSerializableUtils.GetString(xmlReader, "Name");
		// Reads into the field, keeping an empty caption empty rather than copying Name.
		this._caption = XmlSerializableUtils.GetString(xmlReader, "Caption");
		this.Icon = XmlSerializableUtils.GetString(xmlReader, "Icon");
		this.ApplyToClass = XmlSerializableUtils.GetString(xmlReader, "ApplyToClass");

		this.Accessibility = XmlSerializableUtils.GetEnum<AlfaAccessibility>(xmlReader, "Accessibility", AlfaAccessibility.Always);
		this.Visibility = XmlSerializableUtils.GetEnum<Visibility>(xmlReader, "Visibility", Visibility.Visible);

		if (!xmlReader.IsEmptyElement)
		{
			while (xmlReader.Read())
			{
				switch (xmlReader.NodeType)
				{
					case XmlNodeType.Element:
						if (xmlReader.Name == "IxviDexInfo")
						{
							// A fresh object replaces the default before reading, so values from
							// earlier state do not leak in.
							this.TechInfo = new IxviDexInfo(true, true);
							this.TechInfo.ReadXml(xmlReader);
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
		xmlWriter.WriteStartElement(DataWorkbenchReportGroupDef.XMLTAG);

		XmlSerializableUtils.WriteString(xmlWriter, "Name", this.Name);
		// Writes the raw field so the Name fallback is not stored as a caption.
		XmlSerializableUtils.WriteString(xmlWriter, "Caption", this._caption);
		XmlSerializableUtils.WriteString(xmlWriter, "Icon", this.Icon);
		XmlSerializableUtils.WriteString(xmlWriter, "ApplyToClass", this.ApplyToClass);

		XmlSerializableUtils.WriteEnum(xmlWriter, "Accessibility", this.Accessibility);
		XmlSerializableUtils.WriteEnum(xmlWriter, "Visibility", this.Visibility);

		// A null TechInfo writes no child element; reading then keeps the default.
		this.TechInfo?.WriteXml(xmlWriter);

		xmlWriter.WriteEndElement();
	}

	#endregion

	#region Методы выполнения служебных процедур
	/// <summary>
	/// Копирует атрибуты указанного объекта в текущий
	/// </summary>
	/// <param name="def">Источник</param>
	public void Set(DataWorkbenchReportGroupDef def)
	{
		XmlSerializableUtils.Copy(def, DataWorkbenchReportGroupDef.XMLTAG, this);
	}

	/// <summary>
	/// Null sorts before any group. Names use culture-sensitive ordinal-free comparison via
	/// string.Compare.
	/// </summary>
	public int CompareTo(DataWorkbenchReportGroupDef obj)
	{
		if (obj == null)
			return 1;
		return string.Compare(this.Name, obj.Name);
	}

	#endregion


}
