/*
 * Typed wrapper whose indexer casts stored objects to ARIIndicatorEntry; the parameterless
 * constructor passes 4 to the base.
 */
namespace ITPlanSolution
{
	public class ARIIndicatorEntryArray : QuanoLix.AlfaObjectArray
	{
		public ARIIndicatorEntryArray() : base (4) { }

		public ARIIndicatorEntryArray(int aSize) : base(aSize) { }

		public new ARIIndicatorEntry this[int index]
		{ 
			get { return (ARIIndicatorEntry)base[index]; }
			set { base[index] = value; }
		}

	}
}
