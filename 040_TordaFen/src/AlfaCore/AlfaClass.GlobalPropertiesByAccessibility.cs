using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>
		/// The properties of the class and its parents (GlobalProperties) of the given
		/// accessibility, in their order.
		/// </summary>
		public AlfaPropertyArray GetGlobalProperties(AlfaAccessibility anAccessibility)
		{
			AlfaPropertyArray res = new AlfaPropertyArray();
			foreach (AlfaProperty prop in GlobalProperties)
				if (prop.Accessibility == anAccessibility)
					res.Add(prop);
			return res;
		}
	}
}
