using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		private PropertyAutoTrInfoArray propertyAutomatedTranslation = new PropertyAutoTrInfoArray();

		/// <summary>The class's automated translation rules: per property, whether its values are translated automatically.</summary>
		public PropertyAutoTrInfoArray PropertyAutomatedTranslation
		{
			get { return propertyAutomatedTranslation; }
			set { propertyAutomatedTranslation = value ?? new PropertyAutoTrInfoArray(); }
		}

		/// <summary>
		/// The properties an automated translation rule can be kept for: the translatable ones (own and
		/// inherited); the rules list (PropertyAutoTrInfoArray.UpdateArray) is brought in line with them.
		/// </summary>
		public AlfaPropertyArray InitAutoTrProperties()
		{
			return GetTranslatableProperties();
		}

		/// <summary>The properties of the class (own and inherited) whose values are translated.</summary>
		public AlfaPropertyArray GetTranslatableProperties()
		{
			AlfaPropertyArray ret = new AlfaPropertyArray();
			foreach (AlfaProperty prop in globalProperties)
			{
				if (prop.IsTranslatable)
					ret.Add(prop);
			}
			return ret;
		}

		/// <summary>The properties of the class (own and inherited) that are translated automatically.</summary>
		public AlfaPropertyArray GetAutoTranslatableProperties()
		{
			AlfaPropertyArray ret = new AlfaPropertyArray();
			foreach (AlfaProperty prop in globalProperties)
			{
				if (prop.IsAutoTranslatable)
					ret.Add(prop);
			}
			return ret;
		}
	}
}
