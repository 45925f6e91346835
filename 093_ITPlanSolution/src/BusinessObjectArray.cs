/*
 * A typed list of BusinessObject items over AlfaObjectArray, with linear lookups by name or
 * reference that return the first match or null.
 */
using System;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class BusinessObjectArray : AlfaObjectArray
	{

		public BusinessObjectArray() : base(4) {
		}

		new public BusinessObject this[int index]  
		{
			get {return (BusinessObject) base[index];}
			set {base[index] = value;}
		}

		public BusinessObject Find(string aName) {
			for (int i = 0; i < Count; i++) {
				if (this[i].Name == aName) {
					return this[i];
				}
			}
			return null;
		}

		public BusinessObject Find(AlfaReference aRef) {
			for (int i = 0; i < Count; i++) {
				if (this[i].Reference.Equals(aRef)) {
					return this[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Collects each item's Reference in list order; an empty list gives an empty array.
		/// </summary>
		public AlfaRefArray GetReferences() {
			AlfaRefArray tmp = new AlfaRefArray();
			for (int i = 0; i < Count; i++) {
				tmp.Add(this[i].Reference);
			}
			return tmp;
		}

	}
}
