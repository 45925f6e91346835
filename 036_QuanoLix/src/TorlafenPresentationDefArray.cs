/*
 * A list of presentation definitions with initial capacity 4, looked up by name ignoring case or
 * by reference; both lookups return null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace QuanoLix {
	
	public class AlfaPresentationDefArray : List<AlfaPresentationDef> {

	public AlfaPresentationDefArray() : base(4) {}
	public AlfaPresentationDefArray(int aSize) : base(aSize) {}

	public AlfaPresentationDef FindByName(string aName) {
		return Find((AlfaPresentationDef pres) => pres.Name.Equals(aName, StringComparison.OrdinalIgnoreCase));
	}
	//--------------------------------------------------------


	public AlfaPresentationDef FindByReference(AlfaReference aRef) {
		return Find((AlfaPresentationDef pres) => pres.Reference.Equals(aRef));
	}
	//--------------------------------------------------------


	public bool Adjoin(AlfaPresentationDef aView) {
		for (int i =0; i< Count; i++) {
			if (this[i].Name == aView.Name) {
				return false;
				}
			}
		Add(aView);
		return true;
		}

}
}
