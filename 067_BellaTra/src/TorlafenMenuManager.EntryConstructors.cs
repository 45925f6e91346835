using System;

namespace BellaTra
{
public partial class AlfaUniEntry
{
	/// <summary>
	/// Entry with a name and the text shown for it; the name "-" makes it a separator.
	/// </summary>
	public AlfaUniEntry(string aName, string aShowName) : this(aName)
	{
		showName = aShowName;
	}

	/// <summary>
	/// Entry without an image, shown in the menu and/or the toolbar.
	/// </summary>
	public AlfaUniEntry(string aName, bool showInMenu, bool showInToolbar) : this(aName, showInMenu, showInToolbar, null)
	{
	}
}
}
