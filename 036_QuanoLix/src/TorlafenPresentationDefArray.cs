using System;
using System.Collections.Generic;

namespace QuanoLix {
	
	/// <summary>
	/// List of presentation definitions; names are meant to be unique, which Adjoin keeps but plain
	/// Add does not.
	/// </summary>
	public class TorlafenPresentationDefArray : List<TorlafenPresentationDef> {

	public TorlafenPresentationDefArray() : base(4) {}
	public TorlafenPresentationDefArray(int aSize) : base(aSize) {}

	/// <summary>
	/// Matches names ignoring case, unlike Adjoin, which compares them exactly.
	/// </summary>
	public TorlafenPresentationDef FindByName(string aName) {
		return Find((TorlafenPresentationDef pres) => pres.Name.Equals(aName, StringComparison.OrdinalIgnoreCase));
	}
	//--------------------------------------------------------


	public TorlafenPresentationDef FindByReference(TorlafenReference aRef) {
		return Find((TorlafenPresentationDef pres) => pres.Reference.Equals(aRef));
	}
	//--------------------------------------------------------


	public bool Adjoin(TorlafenPresentationDef aView) {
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
