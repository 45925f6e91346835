using System.Windows.Forms;
using TorlafenCore;
using TorlafenCore.Design;

namespace BellaTra;

/// <summary>
/// Process-wide holders for the main menu toolbar and status bar; null until assigned.
/// </summary>
public class TorlafenMainAppEnv
{
	private static TorlafenMenuToolbar menuToolbar;
	private static TorlafenStatusBar statusBar;

	public static TorlafenMenuToolbar MainMenuToolbar
	{
		get
		{
			return TorlafenMainAppEnv.menuToolbar;
		}
		set
		{
			TorlafenMainAppEnv.menuToolbar = value;
		}
	}

	public static TorlafenStatusBar MainStatusBar
	{
		get
		{
			return TorlafenMainAppEnv.statusBar;
		}
		set
		{
			TorlafenMainAppEnv.statusBar = value;
		}
	}
}
