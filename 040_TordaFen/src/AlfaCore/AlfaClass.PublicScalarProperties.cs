using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>
		/// The public properties that hold one value each (no array types), in the order of
		/// PublicProperties (the properties PublicScalarPropertyNames names).
		/// </summary>
		public AlfaPropertyArray PublicScalarProperties
		{
			get
			{
				AlfaPropertyArray res = new AlfaPropertyArray();
				foreach (AlfaProperty prop in PublicProperties)
					if ((int)prop.Type < 100)
						res.Add(prop);
				return res;
			}
		}
	}
}
