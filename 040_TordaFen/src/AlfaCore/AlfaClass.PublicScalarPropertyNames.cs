using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaClass
	{
		/// <summary>
		/// The names of the public properties that hold one value each (no array types), in the
		/// order of PublicProperties.
		/// </summary>
		public AlfaStrArray PublicScalarPropertyNames
		{
			get
			{
				AlfaStrArray res = new AlfaStrArray();
				foreach (AlfaProperty prop in PublicScalarProperties)
					res.Add(prop.Name);
				return res;
			}
		}
	}
}
