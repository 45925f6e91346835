using System;
using System.Drawing;

namespace QuanoLix
{
	/// <summary>
	/// The presentation settings of one class (optionally one stereotype of it): the views and
	/// editors that show its objects, the properties used to search, sort, preview and picture
	/// them, and its colours.
	/// </summary>
	public partial class AlfaClassSettings : AlfaObjectDef, IIxviDexInfo
	{
		public const string XMLTAG = "AlfaClassSettings";

		private IxviDexInfo techInfo = new IxviDexInfo(true, true);
		private string excludedProperties = "";

		public AlfaClassSettings()
		{
		}

		/// <summary>A copy of the given settings.</summary>
		public AlfaClassSettings(AlfaClassSettings aSource)
		{
			Set(aSource);
		}

		public AlfaClassSettings(string aClassName)
		{
			ClassName = aClassName;
		}

		public override string XmlElementTag
		{
			get { return XMLTAG; }
		}

		public string Guid { get; set; } = "";
		public string ClassName { get; set; } = "";
		public string Stereotype { get; set; } = "";
		public bool IsDefault { get; set; }

		/// <summary>The class name with the stereotype as "Class:Stereotype"; the class name alone without one.</summary>
		public string ClassNameAndStereotype
		{
			get { return string.IsNullOrEmpty(Stereotype) ? ClassName : ClassName + ":" + Stereotype; }
		}

		public string ObjectView { get; set; } = "";
		/// <summary>The workspace entries of the object view that the class does not show (comma-separated).</summary>
		public string ExcludedViews { get; set; } = "";
		public string EditView { get; set; } = "";
		public string GraphicView { get; set; } = "";
		public string GuidedDataView { get; set; } = "";
		public string CustomEditor { get; set; } = "";
		public string Selector { get; set; } = "";
		public string Wizard { get; set; } = "";
		public string Workflow { get; set; } = "";
		public string VisualizationItem { get; set; } = "";
		public string FormatString { get; set; } = "";
		public string Picture { get; set; } = "";

		/// <summary>Comma-separated property names.</summary>
		public string ImageProperties { get; set; } = "";
		public string PreviewProperties { get; set; } = "";
		public string SearchProperties { get; set; } = "";
		public string SortProperties { get; set; } = "";
		public string SearchProperty { get; set; } = "";
		public string MappingProperty { get; set; } = "";

		/// <summary>Comma-separated names of the properties the settings hide.</summary>
		public string ExcludedProperties
		{
			get { return excludedProperties; }
			set { excludedProperties = value ?? ""; }
		}

		public Color BackColor { get; set; } = Color.Empty;
		public Color ForeColor { get; set; } = Color.Transparent;
		public bool ConsiderInRecentObjects { get; set; } = true;
		public bool Searchable { get; set; } = true;
		public bool HideEditButtonInGDVConfig { get; set; }
		public bool AllowWriteByRestApi { get; set; }
		public bool AllowReadByRestApi { get; set; }

		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}

		/// <summary>The excluded property names, one per entry.</summary>
		public AlfaStrArray GetExcludedProperties()
		{
			AlfaStrArray res = new AlfaStrArray();
			foreach (string s in excludedProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				res.Add(s.Trim());
			return res;
		}

		/// <summary>The class is excluded: its settings are not used (the designer then disables all of them but this flag).</summary>
		public bool IsExlcuded { get; set; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(name) ? ClassNameAndStereotype : name;
		}
	}
}
