using System;

namespace BellaTra;
/// <summary>
/// Carries the descriptor of the item chosen in the palette.
/// </summary>
public class TorlafenToolboxSelArgs : EventArgs  {
	private TorlafenToolboxItemDescr itDescr;

	internal TorlafenToolboxSelArgs(TorlafenToolboxItemDescr anItem)  {
		this.itDescr = anItem;
	}

	public TorlafenToolboxItemDescr Item  {
		get {return itDescr;}
	}
}
