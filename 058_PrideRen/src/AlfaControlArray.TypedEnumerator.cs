using System.Collections.Generic;

namespace PrideRen
{
	public partial class AlfaControlArray
	{
		/// <summary>
		/// Enumerates the controls typed, so foreach over the array yields AlfaControl items.
		/// Every element is cast to AlfaControl, so any other element throws while enumerating.
		/// </summary>
		public new IEnumerator<AlfaControl> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}
	}
}
