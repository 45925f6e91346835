using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
public class TorlafenUniEntry
{
	private TorlafenMenuItemType itemType = TorlafenMenuItemType.MenuItem;
	private TorlafenMenuButtonType buttonType = TorlafenMenuButtonType.Image;
	private string name = "";
	private int partID;

	private string showName = "";
	private bool bShowInMenu = true;
	private bool bShowInToolbar;
	private bool bAutoTranslate;
	private bool bEnabled = true;
	private bool bChecked = false;
	private Keys shortcut;
	private Image image = null;
	private object tag = null;
	private Size size = new Size(0, 0);
	private Color backColor = Color.Empty;

	private TorlafenUniEntryArray subEntries = new TorlafenUniEntryArray();
	private ActionHandler handler = null;
	private ActionHandler mouseDownHandler = null;
	private ItemEnabler enabler = null;

	private System.Windows.Forms.ToolStripItem evSender = null;
	private System.Windows.Forms.ToolStrip evParent = null;

	private System.Windows.Forms.ToolStripItem menuItem = null;
	private System.Windows.Forms.ToolStripItem toobarItem = null;

	public TorlafenUniEntry()
	{
	}

	public TorlafenUniEntry(string aName) : this()
	{
		name = aName;
		// Naming an entry "-" makes it a separator only here and in AddEntry. AddEntryAt,
		// SubEntries.Add and a later Name change do not convert it.
		if (aName == "-")
		{
			itemType = TorlafenMenuItemType.Separator;
		}
	}

	public TorlafenUniEntry(string aName, bool showInMenu, bool showInToolbar, Image anImage) : this(aName)
	{
		bShowInMenu = showInMenu;
		bShowInToolbar = showInToolbar;
		image = anImage;
	}

	public TorlafenUniEntry(string aName, string aShowName, bool showInMenu, bool showInToolbar, Image anImage) : this(aName)
	{
		showName = aShowName;
		bShowInMenu = showInMenu;
		bShowInToolbar = showInToolbar;
		image = anImage;
	}

	/// <summary>
	/// ShowInMenu keeps its default of true here.
	/// </summary>
	public TorlafenUniEntry(string aName, string aShowName, Image anImage, bool showInToolbar) : this(aName)
	{
		showName = aShowName;
		image = anImage;
		bShowInToolbar = showInToolbar;
	}

	public TorlafenMenuItemType ItemType
	{
		get
		{
			return itemType;
		}

		set
		{
			itemType = value;
		}
	}

	public TorlafenMenuButtonType ButtonType
	{
		get
		{
			return buttonType;
		}

		set
		{
			buttonType = value;
		}
	}

	public string Name
	{
		get
		{
			return name;
		}

		set
		{
			name = value;
		}
	}

	public int PartID
	{
		get
		{
			return partID;
		}

		set
		{
			partID = value;
		}
	}

	public string ShowName
	{
		get
		{
			return showName;
		}

		set
		{
			showName = value;
		}
	}

	public bool ShowInMenu
	{
		get
		{
			return bShowInMenu;
		}

		set
		{
			bShowInMenu = value;
		}
	}

	public bool ShowInToolbar
	{
		get
		{
			return bShowInToolbar;
		}

		set
		{
			bShowInToolbar = value;
		}
	}

	/// <summary>
	/// Same field as ShowName. The factories below set Text in object initializers, which run after
	/// the constructor, so the translated caption replaces the show name passed in.
	/// </summary>
	public string Text
	{
		get
		{
			return showName;
		}

		set
		{
			showName = value;
		}
	}

	public Keys Shortcut
	{
		get
		{
			return shortcut;
		}

		set
		{
			shortcut = value;
		}
	}

	public bool AutoTranslate
	{
		get
		{
			return bAutoTranslate;
		}

		set
		{
			bAutoTranslate = value;
		}
	}

	public bool Enabled
	{
		get
		{
			return bEnabled;
		}

		set
		{
			bEnabled = value;
		}
	}

	public bool Checked
	{
		get
		{
			return bChecked;
		}

		set
		{
			bChecked = value;
		}
	}

	public Image Image
	{
		get
		{
			return image;
		}

		set
		{
			image = value;
		}
	}

	public object Tag
	{
		get
		{
			return tag;
		}

		set
		{
			tag = value;
		}
	}

	public ToolStripItem EvSender
	{
		get
		{
			return this.evSender;
		}

		set
		{
			this.evSender = value;
		}
	}

	public ToolStrip EvParent
	{
		get
		{
			return this.evParent;
		}

		set
		{
			this.evParent = value;
		}
	}

	public TorlafenUniEntryArray SubEntries
	{
		get
		{
			return subEntries;
		}

		// Replaces the whole child list. A null value makes every add, find and remove on this
		// entry throw.
		set
		{
			subEntries = value;
		}
	}

	public ActionHandler Handler
	{
		get
		{
			return handler;
		}

		set
		{
			handler = value;
		}
	}

	public ActionHandler MouseDownHandler
	{
		get
		{
			return mouseDownHandler;
		}

		set
		{
			mouseDownHandler = value;
		}
	}

	public Size Size
	{
		get
		{
			return size;
		}

		set
		{
			size = value;
		}
	}

	public Color BackColor
	{
		get
		{
			return backColor;
		}

		set
		{
			backColor = value;
		}
	}

	public ItemEnabler Enabler
	{
		get
		{
			return enabler;
		}

		set
		{
			enabler = value;
		}
	}

	public ToolStripItem MenuItem
	{
		get
		{
			return this.menuItem;
		}

		set
		{
			this.menuItem = value;
		}
	}

	public ToolStripItem ToolbarItem
	{
		get
		{
			return this.toobarItem;
		}

		set
		{
			this.toobarItem = value;
		}
	}

	public TorlafenUniEntry Add(string aShowName, ActionHandler aHandler, ItemEnabler anEnabler)
	{
		TorlafenUniEntry entry = new TorlafenUniEntry();
		// Callers of Add never choose the name, so keep the returned entry to find or remove it
		// later.
		entry.Name = QuanoLix.TorlafenGuid.New();
		entry.ShowName = aShowName;
		entry.ShowInToolbar = false;
		if (aHandler != null)
		{
			// On a null handler, += simply stores aHandler through the property setter.
			entry.Handler += aHandler;
		}
		if (anEnabler != null)
		{
			entry.Enabler += anEnabler;
		}
		// Goes through AddEntry so that the separator rule applies.
		AddEntry(entry);
		return entry;
	}

	public TorlafenUniEntry Add(string aShowName, Image image, ActionHandler aHandler, ItemEnabler anEnabler)
	{
		TorlafenUniEntry entry = new TorlafenUniEntry();
		entry.Name = QuanoLix.TorlafenGuid.New();
		entry.Image = image;
		entry.ShowName = aShowName;
		entry.ShowInToolbar = false;
		if (aHandler != null)
		{
			entry.Handler += aHandler;
		}
		if (anEnabler != null)
		{
			entry.Enabler += anEnabler;
		}
		AddEntry(entry);
		return entry;
	}

	public TorlafenUniEntry AddEntry(TorlafenUniEntry anEntry)
	{
		if (anEntry.Name == "-")
		{
			anEntry.ItemType = TorlafenMenuItemType.Separator;
		}
		subEntries.Add(anEntry);
		return anEntry;
	}

	/// <summary>
	/// No separator check, unlike AddEntry. aPos must lie in 0..Count, or ArrayList.Insert throws.
	/// </summary>
	public TorlafenUniEntry AddEntryAt(TorlafenUniEntry anEntry, int aPos)
	{
		subEntries.Insert(aPos, anEntry);
		return anEntry;
	}

	/// <summary>
	/// Checks direct children only and returns the first match. The comparison is ordinal and
	/// case-sensitive, and a null aName throws.
	/// </summary>
	public TorlafenUniEntry FindEntryByName(string aName)
	{
		for (int i = 0; i < subEntries.Count; i++)
		{
			TorlafenUniEntry entry;
			entry = subEntries[i];
			if (aName.Equals(entry.name))
			{
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first, pre-order, first match wins. This entry's own name is never compared.
	/// </summary>
	public TorlafenUniEntry FindEntryByNameRecursive(string aName)
	{
		for (int i = 0; i < subEntries.Count; i++)
		{
			TorlafenUniEntry entry;
			entry = subEntries[i];
			if (aName.Equals(entry.name))
			{
				return entry;
			}
			TorlafenUniEntry result = entry.FindEntryByNameRecursive(aName);
			if (result != null)
			{
				return result;
			}
		}
		return null;
	}

	public void RemoveEntry(TorlafenUniEntry entry)
	{
		subEntries.Remove(entry);
	}

	public void RemoveEntryFrom(int aPos)
	{
		subEntries.RemoveAt(aPos);
	}

	/// <summary>
	/// Matching uses ArrayList.IndexOf, which is reference equality here because Equals is not
	/// overridden. If the entry is a direct child, only its first occurrence is removed and nothing
	/// deeper is searched. Otherwise every child subtree is searched, so copies in several branches
	/// can all go.
	/// </summary>
	public void RemoveEntryRecursive(TorlafenUniEntry anEntry)
	{
		int index = subEntries.IndexOf(anEntry);
		if (index != -1)
		{
			subEntries.RemoveAt(index);
		}
		else
		{
			for (int i = 0; i < subEntries.Count; i++)
			{
				subEntries[i].RemoveEntryRecursive(anEntry);
			}
		}
	}

	public void RemoveEntryRecursive(string aName)
	{
		// Earlier siblings are searched in depth before later siblings are compared. The loop
		// stops at the first direct child with the name, so matches in earlier subtrees can go
		// too, while later siblings are not visited.
		for (int i = 0; i < subEntries.Count; i++)
		{
			if (subEntries[i].Name == aName)
			{
				subEntries.RemoveAt(i);
				return;
			}
			subEntries[i].RemoveEntryRecursive(aName);
		}
	}

	/// <summary>
	/// Pre-order and includes this entry itself. A root with children A (child A1) and B yields
	/// [root, A, A1, B].
	/// </summary>
	public void GetAllSubEntries(TorlafenUniEntryArray anArray)
	{
		anArray.Add(this);
		for (int i = 0; i < subEntries.Count; i++)
		{
			subEntries[i].GetAllSubEntries(anArray);
		}
	}

	/// <summary>
	/// True if either a click handler or a mouse-down handler is attached.
	/// </summary>
	public bool HasHandler
	{
		get
		{
			if (handler != null || mouseDownHandler != null)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns the point just below the bottom-left corner of EvSender, in screen coordinates, or
	/// (0,0) when EvParent is unset. Only EvParent is tested, so EvSender must be set whenever
	/// EvParent is.
	/// </summary>
	public Point GetScreenPosition()
	{
		if (this.evParent == null)
		{
			return new Point(0, 0);
		}
		Rectangle rect = evSender.Bounds;
		Point pos = new Point(rect.Left, rect.Bottom);
		return evParent.PointToScreen(pos);
	}

	/// <summary>
	/// Affects direct children only, not deeper levels.
	/// </summary>
	public void CheckAllChildren(bool aFlag)
	{
		for (int i = 0; i < subEntries.Count; i++)
		{
			subEntries[i].Checked = aFlag;
		}
	}

	/// <summary>
	/// Applies the id to this entry and its whole subtree.
	/// </summary>
	public void SetPartID(int aPartID)
	{
		partID = aPartID;
		for (int i = 0; i < subEntries.Count; i++)
		{
			subEntries[i].SetPartID(aPartID);
		}
	}

	public TorlafenUniEntryArray GetButtons()
	{
		TorlafenUniEntryArray all = new TorlafenUniEntryArray();
		this.GetAllSubEntries(all);
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		// The root is kept when it is itself a toolbar entry.
		for (int i = all.Count - 1; i >= 0; i--)
		{
			if (!all[i].ShowInToolbar)
			{
				all.RemoveAt(i);
			}
		}
		return all;
	}
}

/// <summary>
/// ArrayList with a typed indexer. The getter casts, so anything other than a TorlafenUniEntry
/// added through the base Add(object) throws InvalidCastException when read back.
/// </summary>
public class TorlafenUniEntryArray : ArrayList
{
	public TorlafenUniEntryArray()
	{
	}

	public TorlafenUniEntryArray(int aSize) : base(aSize)
	{
	}

	/// <summary>
	/// The indexer hides the base one only when accessed through this type. Through an ArrayList
	/// reference, no cast is applied.
	/// </summary>
	public new TorlafenUniEntry this[int index]
	{
		get
		{
			return((TorlafenUniEntry) (base[index]));
		}

		set
		{
			base[index] = value;
		}
	}

	public TorlafenUniEntry FindEntryByName(string aName)
	{
		for (int i = 0; i < Count; i++)
		{
			TorlafenUniEntry entry;
			entry = this[i];
			if (aName.Equals(entry.Name))
			{
				return entry;
			}
		}
		return null;
	}

	public TorlafenUniEntry Add(string aName, string aShowName, ActionHandler aHandler)
	{
		TorlafenUniEntry entry = new TorlafenUniEntry();
		entry.Name = aName;
		entry.ShowName = aShowName;
		entry.ShowInToolbar = false;
		if (aHandler != null)
		{
			entry.Handler += aHandler;
		}
		// Resolves to ArrayList.Add(object), so an entry named "-" is not turned into a separator
		// here.
		Add(entry);
		return entry;
	}
}

public class TorlafenMenuManager
{
	private static System.ComponentModel.ComponentResourceManager resources = null;

	/// <summary>
	/// Public mutable fields. The factories read them at call time, so a change affects only
	/// entries created afterwards and lookups by name.
	/// </summary>
	public static string StdOpenEntryName = "Open";
	public static string StdCloseEntryName = "Close";
	public static string StdOpenDBEntryName = "OpenDB";
	public static string StdCloseDBEntryName = "CloseDB";
	public static string StdNewEntryName = "New";
	public static string StdSaveEntryName = "Save";
	public static string StdEditEntryName = "Edit";
	public static string StdUndoEntryName = "Undo";
	public static string StdRedoEntryName = "Redo";
	public static string StdCopyEntryName = "Copy";
	public static string StdCutEntryName = "Cut";
	public static string StdPasteEntryName = "Paste";
	public static string StdDeleteEntryName = "Delete";
	public static string StdViewEntryName = "View";
	public static string StdWindowEntryName = "Window";
	public static string StdFindEntryName = "Find";
	public static string StdPrintEntryName = "Print";
	public static string StdPreviewEntryName = "Preview";
	public static string StdHelpEntryName = "Help";
	public static string StdUpEntryName = "Up";
	public static string StdRightEntryName = "Right";
	public static string StdDownEntryName = "Down";
	public static string StdLeftEntryName = "Left";
	public static string StdSystemEntryName = "System";
	public static string StdReloadEntryName = "ReloadSolution";
	public static string StdExportEntryName = "Export";

	private static readonly object LockObject = new object();

	/// <summary>
	/// The resource manager is created lazily under the lock, so concurrent first calls create only
	/// one. GetObject returns null for an unknown name, which leaves the entry without an image. A
	/// resource that is not an Image throws on the cast.
	/// </summary>
	public static Image GetImage(string aName)
	{
		lock (LockObject)
		{
			if (resources == null)
			{
				resources = new System.ComponentModel.ComponentResourceManager(typeof(TorlafenMenuToolbar));
			}
			return (Image)(resources.GetObject(aName));
		}
	}

	public static TorlafenUniEntry CreateEditMenu()
	{
		TorlafenUniEntry editEntry = CreateEditEntry();
		TorlafenUniEntry tmpEntry = CreateUndoEntry();
		editEntry.AddEntry(tmpEntry);
		tmpEntry = CreateRedoEntry();
		editEntry.AddEntry(tmpEntry);

		// The name "-" makes this a separator. It is shown in the menu only, not in the toolbar.
		tmpEntry = new TorlafenUniEntry("-", "-", true, false, null);
		editEntry.AddEntry(tmpEntry);

		tmpEntry = CreateCutEntry();
		editEntry.AddEntry(tmpEntry);
		tmpEntry = CreateCopyEntry();
		editEntry.AddEntry(tmpEntry);
		tmpEntry = CreatePasteEntry();
		editEntry.AddEntry(tmpEntry);
		tmpEntry = CreateDeleteEntry();
		editEntry.AddEntry(tmpEntry);
		return editEntry;
	}

	/// <summary>
	/// ShowInMenu keeps its default of true, and the toolbar flag is false.
	/// </summary>
	public static TorlafenUniEntry CreateSeparatorEntry()
	{
		return new TorlafenUniEntry("-", "-", null, false);
	}

	public static TorlafenUniEntry CreateOpenEntry()
	{
		// Name keeps the fixed identifier used by FindEntryByName, while Text carries the
		// translated caption.
		return new TorlafenUniEntry(StdOpenEntryName, StdOpenEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Open") + "...", Image = GetImage("Open.Image") };
	}

	public static TorlafenUniEntry CreateCloseEntry()
	{
		return new TorlafenUniEntry(StdCloseEntryName, StdCloseEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Close") };
	}

	public static TorlafenUniEntry CreateOpenDBEntry()
	{
		return new TorlafenUniEntry(StdOpenDBEntryName, StdOpenDBEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Open Database") + "...", Image = GetImage("OpenDB.Image") };
	}

	public static TorlafenUniEntry CreateDeveloperOpenDBEntry()
	{
		// Its literal name differs from StdOpenDBEntryName ("OpenDB"), so both entries can sit in
		// the same menu and be found separately.
		return new TorlafenUniEntry("Open DB", "Open DB", true, true, null) { Text = TorlafenCore.Tr.Translate("Open Database (Developer)"), Image = GetImage("DeveloperOpenDB.Image") };
	}

	public static TorlafenUniEntry CreateRunAppEntry()
	{
		return new TorlafenUniEntry("RunApp", "RunApp", true, true, null) { Text = TorlafenCore.Tr.Translate("Run Default Application"), Image = GetImage("RunApplication.Image") };
	}

	public static TorlafenUniEntry CreateCloseDBEntry()
	{
		return new TorlafenUniEntry(StdCloseDBEntryName, StdCloseDBEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Close Database"), Image = GetImage("CloseDB.Image") };
	}

	public static TorlafenUniEntry CreateEditEntry()
	{
		return new TorlafenUniEntry(StdEditEntryName, StdEditEntryName, true, false, null) { Text = TorlafenCore.Tr.Translate("Edit") };
	}

	public static TorlafenUniEntry CreateSystemEntry()
	{
		return new TorlafenUniEntry(StdSystemEntryName, StdSystemEntryName, true, false, null) { Text = TorlafenCore.Tr.Translate("System") };
	}

	public static TorlafenUniEntry CreateNewEntry()
	{
		return new TorlafenUniEntry(StdNewEntryName, StdNewEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("New"), Image = GetImage("New.Image") };
	}

	public static TorlafenUniEntry CreateSaveEntry()
	{
		return new TorlafenUniEntry(StdSaveEntryName, StdSaveEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Save"), Image = GetImage("Save.Image"), Shortcut = Keys.Control | Keys.S, };
	}

	public static TorlafenUniEntry CreateUndoEntry()
	{
		return new TorlafenUniEntry(StdUndoEntryName, StdUndoEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Undo"), Image = GetImage("Undo.Image"), Shortcut = Keys.Control | Keys.Z, };
	}

	public static TorlafenUniEntry CreateRedoEntry()
	{
		return new TorlafenUniEntry(StdRedoEntryName, StdRedoEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Redo"), Image = GetImage("Redo.Image"), Shortcut = Keys.Control | Keys.Y, };
	}

	public static TorlafenUniEntry CreateCopyEntry()
	{
		return new TorlafenUniEntry(StdCopyEntryName, StdCopyEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Copy"), Image = GetImage("Copy.Image"), Shortcut = Keys.Control | Keys.C, };
	}

	public static TorlafenUniEntry CreateCutEntry()
	{
		return new TorlafenUniEntry(StdCutEntryName, StdCutEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Cut"), Image = GetImage("Cut.Image"), Shortcut = Keys.Control | Keys.X, };
	}

	public static TorlafenUniEntry CreatePasteEntry()
	{
		return new TorlafenUniEntry(StdPasteEntryName, StdPasteEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Paste"), Image = GetImage("Paste.Image"), Shortcut = Keys.Control | Keys.V, };
	}

	public static TorlafenUniEntry CreateDeleteEntry()
	{
		return new TorlafenUniEntry(StdDeleteEntryName, StdDeleteEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Delete"), Image = GetImage("Delete.Image") };
	}

	public static TorlafenUniEntry CreateFindEntry()
	{
		return new TorlafenUniEntry(StdFindEntryName, StdFindEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Find..."), Image = GetImage("Find.Image") };
	}

	public static TorlafenUniEntry CreatePrintEntry()
	{
		return new TorlafenUniEntry(StdPrintEntryName, StdPrintEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Print") + "...", Image = GetImage("Print.Image"), Shortcut = Keys.Control | Keys.P, };
	}

	public static TorlafenUniEntry CreatePreviewEntry()
	{
		return new TorlafenUniEntry(StdPreviewEntryName, StdPreviewEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Preview") + "...", Image = GetImage("PrintPreview.Image") };
	}

	public static TorlafenUniEntry CreateHelpEntry()
	{
		return new TorlafenUniEntry(StdHelpEntryName, StdHelpEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Help"), Image = GetImage("Help.Image") };
	}

	public static TorlafenUniEntry CreateUpEntry()
	{
		return new TorlafenUniEntry(StdUpEntryName, StdUpEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Up"), Image = GetImage("ArrowUp.Image") };
	}

	public static TorlafenUniEntry CreateRightEntry()
	{
		return new TorlafenUniEntry(StdRightEntryName, StdRightEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Right"), Image = GetImage("ArrowRight.Image") };
	}

	public static TorlafenUniEntry CreateDownEntry()
	{
		return new TorlafenUniEntry(StdDownEntryName, StdDownEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Down"), Image = GetImage("ArrowDown.Image") };
	}

	public static TorlafenUniEntry CreateLeftEntry()
	{
		return new TorlafenUniEntry(StdLeftEntryName, StdLeftEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Left"), Image = GetImage("ArrowLeft.Image") };
	}

	public static TorlafenUniEntry CreateReloadSolutionEntry()
	{
		return new TorlafenUniEntry(StdReloadEntryName, StdReloadEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Reload Solution DLL"), Image = GetImage("ReloadSolution.Image") };
	}

	public static TorlafenUniEntry CreateExportEntry()
	{
		return new TorlafenUniEntry(StdExportEntryName, StdExportEntryName, true, true, null) { Text = TorlafenCore.Tr.Translate("Export") + "...", Image = GetImage("Export.Image") };
	}

	public static TorlafenUniEntry CreateWindowEntry()
	{
		return new TorlafenUniEntry(StdWindowEntryName, StdWindowEntryName, true, false, null) { Text = TorlafenCore.Tr.Translate("Window") };
	}

	public static TorlafenUniEntry CreateViewEntry()
	{
		return new TorlafenUniEntry(StdViewEntryName, StdViewEntryName, true, false, null) { Text = TorlafenCore.Tr.Translate("View") };
	}
}
}
