using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaDataSet
	{
		/// <summary>
		/// Selects the row of the object aRef (other rows keep their state); nothing when no row
		/// holds it.
		/// </summary>
		public void Select(AlfaReference aRef)
		{
			Select(aRef, true);
		}

		/// <summary>
		/// Selects the rows of all objects in aRefs (other rows keep their state).
		/// </summary>
		public void Select(AlfaRefArray aRefs)
		{
			Select(aRefs, true);
		}
	}
}
