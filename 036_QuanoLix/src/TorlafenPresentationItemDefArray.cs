using System;
using System.Collections.Generic;

namespace QuanoLix {

	/// <summary>
	/// List of item display settings, searched by class name.
	/// </summary>
	public class TorlafenPresentationItemDefArray : List<TorlafenPresentationItemDef>
	{
	public TorlafenPresentationItemDefArray() : base(4) {}
	public TorlafenPresentationItemDefArray(int aSize) : base(aSize) {}

	/// <summary>
	/// Case-sensitive match, unlike the name lookups in the other definition lists.
	/// </summary>
	public TorlafenPresentationItemDef FindByName(string aClassName) {
		return Find((TorlafenPresentationItemDef prItm) => prItm.ClassName.Equals(aClassName));
	}
}
}
