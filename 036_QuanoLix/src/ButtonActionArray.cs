using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The actions of a button (AlfaButton.ActionDefs), read from the Action elements of its
	/// ActionsXml, in their order.
	/// </summary>
	public class ButtonActionArray : List<ButtonAction>
	{
		public ButtonActionArray()
		{
		}
	}
}
