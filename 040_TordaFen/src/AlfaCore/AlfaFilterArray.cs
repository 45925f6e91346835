/*
 * Typed AlfaObjectArray of AlfaDsFilter items. The indexer reads and writes through the base
 * ArrayList and casts each item on read; the default constructor passes 4 to the base.
 */
using System.Collections;

using QuanoLix;

namespace AlfaCore {
	/// <summary>
	/// A typed array of AlfaDsFilter references.
	/// </summary>
	public class AlfaFilterArray : AlfaObjectArray {
		public AlfaFilterArray() : base (4) {}
		public AlfaFilterArray(int aSize) : base(aSize) {}
		public AlfaDsFilter this[int index]
		{
			get
			{ return((AlfaDsFilter)((ArrayList)this)[index]);}
			set               
			{((ArrayList)this)[index] = value;}
		}
	}
}
