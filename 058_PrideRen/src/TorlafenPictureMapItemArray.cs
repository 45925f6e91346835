/*
 * Wraps the base object array so elements come back typed as map items, and adds a lookup by name.
 */
using System;
using QuanoLix;

namespace PrideRen
{
	public class AlfaPictureMapItemArray : AlfaObjectArray
	{
		public AlfaPictureMapItemArray() : base(4) { }
		public AlfaPictureMapItemArray(int aSize) : base(aSize) { }

		public AlfaPictureMapItem this[int index] {
			// Throws an InvalidCastException if a non-item was stored through the base array.
			get { return (AlfaPictureMapItem)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns the first item whose name matches exactly, case included, or null when none
		/// does; an item with a null name throws.
		/// </summary>
		public AlfaPictureMapItem FindItemByName(String aName)
		{
			for (int i = 0; i < Count; i++) {
				if (this[i].Name.Equals(aName)) {
					return this[i];
				}
			}
			return null;
		}
	}
}
