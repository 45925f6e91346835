namespace QuanoLix
{
	/// <summary>
	/// The stored configurations of an XML object (IDefMultipleConfigurable).
	/// </summary>
	public partial class AlfaXmlObject
	{
		private DefConfigSet configSet;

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
