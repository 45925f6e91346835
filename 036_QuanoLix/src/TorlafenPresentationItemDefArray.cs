/*
 * A list of presentation item definitions, initial capacity 4, searched by exact case-sensitive
 * ClassName; FindByName returns null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace QuanoLix {

	public class AlfaPresentationItemDefArray : List<AlfaPresentationItemDef>
	{
	public AlfaPresentationItemDefArray() : base(4) {}
	public AlfaPresentationItemDefArray(int aSize) : base(aSize) {}

	public AlfaPresentationItemDef FindByName(string aClassName) {
		return Find((AlfaPresentationItemDef prItm) => prItm.ClassName.Equals(aClassName));
	}
}
}
