/*
 * Event arguments carrying the descriptor of the item just selected in the palette.
 */
using System;

namespace BellaTra;
public class AlfaToolboxSelArgs : EventArgs  {
	private AlfaToolboxItemDescr itDescr;

	internal AlfaToolboxSelArgs(AlfaToolboxItemDescr anItem)  {
		this.itDescr = anItem;
	}

	public AlfaToolboxItemDescr Item  {
		get {return itDescr;}
	}
}
