using System;
using QuanoLix;

namespace PrideRen
{
	public class TorlafenPictureMapItemArray : TorlafenObjectArray
	{
		public TorlafenPictureMapItemArray() : base(4) { }
		public TorlafenPictureMapItemArray(int aSize) : base(aSize) { }

		public TorlafenPictureMapItem this[int index] {
			get { return (TorlafenPictureMapItem)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns the first item whose name matches exactly (ordinal, case-sensitive), or null
		/// when none does.
		/// </summary>
		public TorlafenPictureMapItem FindItemByName(String aName)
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
