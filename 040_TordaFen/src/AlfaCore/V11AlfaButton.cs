namespace AlfaCore
{
	/// <summary>
	/// The button of the version 11 presentation; its actions are written into a view's action
	/// settings (DoubleClickAction, ClickNavigationAction) by name.
	/// </summary>
	public static class V11AlfaButton
	{
		/// <summary>
		/// The actions a button can run; the name of a member is the text stored for it.
		/// </summary>
		public enum ActionName
		{
			/// <summary>Navigates to the object of the clicked row.</summary>
			Navigate
		}
	}
}
