using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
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
