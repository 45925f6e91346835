/*
 * Typed AlfaObjectArray of ITMapAspectName, starting with a capacity of 4 unless a size is given.
 */
using QuanoLix;
namespace ITPlanSolution
{	public class ITMapAspectNameArray : AlfaObjectArray
	{	public ITMapAspectNameArray() : base(4) {}
		public ITMapAspectNameArray(int aSize) : base(aSize) {}
		/// <summary>
		/// Hides the base indexer; the getter's cast throws if a different type was stored through
		/// the base.
		/// </summary>
		public new ITMapAspectName 	this[int index]
		{	get { return (ITMapAspectName) base[index];}
			set { base[index] = value;}
		}
}	}
