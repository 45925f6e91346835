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
				foreach (AlfaProperty prop in PublicProperties)
					if ((int)prop.Type < 100)
						res.Add(prop.Name);
				return res;
			}
		}
	}
}
