/*
 * Holds the main menu toolbar and status bar in static fields that any code can reach through
 * static properties; both stay null until something assigns them.
 */
using System.Windows.Forms;
using AlfaCore;
using AlfaCore.Design;

namespace BellaTra;

public class AlfaMainAppEnv
{
	private static AlfaMenuToolbar menuToolbar;
	private static AlfaStatusBar statusBar;

	public static AlfaMenuToolbar MainMenuToolbar
	{
		get
		{
			return AlfaMainAppEnv.menuToolbar;
		}
		set
		{
			AlfaMainAppEnv.menuToolbar = value;
		}
	}

	public static AlfaStatusBar MainStatusBar
	{
		get
		{
			return AlfaMainAppEnv.statusBar;
		}
		set
		{
			AlfaMainAppEnv.statusBar = value;
		}
	}
}
