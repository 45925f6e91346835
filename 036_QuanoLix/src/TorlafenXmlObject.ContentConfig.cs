namespace QuanoLix
{
	/// <summary>
	/// The stored configurations of an XML object (IDefMultipleConfigurable).
	/// </summary>
	public partial class AlfaXmlObject
	{
		private DefConfigSet configSet;
		private string xmlTempl = "";
		private string xmlXsd = "";

		/// <summary>The XML template new content of the object starts from.</summary>
		public string XmlTemplate
		{
			get { return xmlTempl; }
			set { xmlTempl = value ?? ""; }
		}

		/// <summary>The XML schema the object's content is checked against.</summary>
		public string XmlXsd
		{
			get { return xmlXsd; }
			set { xmlXsd = value ?? ""; }
		}

		/// <summary>The content stored in the database for an object that has none yet.</summary>
		public string EmptyDBContent { get; set; } = "";

		/// <summary>The configurations of the definition; created empty, owned by this object, on first use.</summary>
		public DefConfigSet ConfigSet
		{
			get
			{
				if (configSet == null)
					configSet = new DefConfigSet(this);
				return configSet;
			}
			set { configSet = value; }
		}
	}
}
