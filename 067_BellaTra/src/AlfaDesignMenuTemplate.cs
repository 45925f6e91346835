using System.Collections.Generic;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
	/// <summary>
	/// The standard menu and toolbar of a design window, made of the buttons that ButtonTypes
	/// names. A toolbar button is named after its button type ("Delete"), a menu item after the
	/// type with a lower-case first letter and "MenuItem" ("deleteMenuItem"): these are the names
	/// the design windows' enablers and executors switch on. The window sets DesignWindow, Enabler
	/// and Click of every item itself. The part's toolbar pictures are not in the repository, so
	/// the toolbar buttons show their caption.
	/// </summary>
	public class AlfaDesignMenuTemplate
	{
		/// <summary>
		/// One entry per button: its type, the caption and the top menu it goes under.
		/// </summary>
		private static readonly object[][] buttons = new object[][]
		{
			new object[] { DesignButtonType.New, "New", "File" },
			new object[] { DesignButtonType.Open, "Open", "File" },
			new object[] { DesignButtonType.Save, "Save", "File" },
			new object[] { DesignButtonType.SaveAs, "Save As", "File" },
			new object[] { DesignButtonType.Import, "Import", "File" },
			new object[] { DesignButtonType.Export, "Export", "File" },
			new object[] { DesignButtonType.Print, "Print", "File" },
			new object[] { DesignButtonType.Preview, "Preview", "File" },
			new object[] { DesignButtonType.Undo, "Undo", "Edit" },
			new object[] { DesignButtonType.Redo, "Redo", "Edit" },
			new object[] { DesignButtonType.Cut, "Cut", "Edit" },
			new object[] { DesignButtonType.Copy, "Copy", "Edit" },
			new object[] { DesignButtonType.Paste, "Paste", "Edit" },
			new object[] { DesignButtonType.Delete, "Delete", "Edit" },
			new object[] { DesignButtonType.Search, "Search", "Edit" },
			new object[] { DesignButtonType.ZoomIn, "Zoom In", "View" },
			new object[] { DesignButtonType.ZoomOut, "Zoom Out", "View" },
			new object[] { DesignButtonType.List, "List", "View" },
			new object[] { DesignButtonType.Cross, "Cross", "View" },
			new object[] { DesignButtonType.Help, "Help", "Help" }
		};

		private DesignButtonType buttonTypes = DesignButtonType.None;

		/// <summary>
		/// The buttons the menu and toolbar hold.
		/// </summary>
		public DesignButtonType ButtonTypes
		{
			get { return buttonTypes; }
			set { buttonTypes = value; }
		}

		/// <summary>
		/// A toolbar with one AlfaDesignToolButton per button type set, in the order of the menus.
		/// </summary>
		public ToolStrip GetToolStrip()
		{
			ToolStrip toolStrip = new ToolStrip();
			foreach (object[] entry in buttons)
			{
				DesignButtonType type = (DesignButtonType)entry[0];
				if ((buttonTypes & type) != type)
					continue;
				string caption = Tr.Translate((string)entry[1]);
				AlfaDesignToolButton button = new AlfaDesignToolButton(type.ToString(), caption, null, null);
				button.Text = caption;
				button.DisplayStyle = ToolStripItemDisplayStyle.Text;
				toolStrip.Items.Add(button);
			}
			return toolStrip;
		}

		/// <summary>
		/// A menu bar with the top menus (File, Edit, View, Help) that hold at least one of the
		/// button types set; each holds AlfaDesignMenuItems only (no separators).
		/// </summary>
		public MenuStrip GetMenuStrip()
		{
			MenuStrip menuStrip = new MenuStrip();
			Dictionary<string, AlfaDesignMenuItem> topItems = new Dictionary<string, AlfaDesignMenuItem>();
			foreach (object[] entry in buttons)
			{
				DesignButtonType type = (DesignButtonType)entry[0];
				if ((buttonTypes & type) != type)
					continue;
				string menuName = (string)entry[2];
				AlfaDesignMenuItem topItem;
				if (!topItems.TryGetValue(menuName, out topItem))
				{
					topItem = new AlfaDesignMenuItem(GetMenuItemName(menuName), Tr.Translate(menuName), null);
					topItems.Add(menuName, topItem);
					menuStrip.Items.Add(topItem);
				}
				topItem.CreateSubItem(GetMenuItemName(type.ToString()), Tr.Translate((string)entry[1]));
			}
			return menuStrip;
		}

		/// <summary>
		/// "Delete" gives "deleteMenuItem".
		/// </summary>
		private static string GetMenuItemName(string aName)
		{
			return char.ToLowerInvariant(aName[0]) + aName.Substring(1) + "MenuItem";
		}
	}
}
