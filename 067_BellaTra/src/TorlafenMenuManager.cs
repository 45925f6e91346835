/*
 * Models a tree of menu and toolbar commands and builds its standard entries. Each AlfaUniEntry
 * holds display settings, handlers and an AlfaUniEntryArray of child entries. Callers build the
 * tree through AddEntry or the Add overloads; searches, removals and flattening walk it
 * depth-first. GetButtons flattens a subtree and keeps only the entries flagged for the toolbar.
 * AlfaMenuManager's factory methods return ready-made entries with translated text, shortcuts and
 * images, and the images come from one resource manager that is created lazily under a lock.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
public partial class AlfaUniEntry
{
	/// <summary>
	/// Defaults to an ordinary item; the name-taking constructor and AddEntry switch it to
	/// Separator when the name is exactly "-".
	/// </summary>
	private AlfaMenuItemType itemType = AlfaMenuItemType.MenuItem;
	private AlfaMenuButtonType buttonType = AlfaMenuButtonType.Image;
	/// <summary>
	/// Key compared by FindEntryByName, FindEntryByNameRecursive and RemoveEntryRecursive(string);
	/// the Add overloads fill it with a value from QuanoLix.AlfaGuid.New() instead of a
	/// caller-chosen name.
	/// </summary>
	private string name = "";
	private int partID;

	/// <summary>
	/// Backing field for both ShowName and Text, so writing either one changes the other.
	/// </summary>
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

	/// <summary>
	/// Starts empty, so a fresh entry is a leaf until children are added to this list.
	/// </summary>
	private AlfaUniEntryArray subEntries = new AlfaUniEntryArray();
	private ActionHandler handler = null;
	private ActionHandler mouseDownHandler = null;
	private ItemEnabler enabler = null;

	/// <summary>
	/// Read by GetScreenPosition; nothing in this class assigns them except the EvSender and
	/// EvParent setters.
	/// </summary>
	private System.Windows.Forms.ToolStripItem evSender = null;
	private System.Windows.Forms.ToolStrip evParent = null;

	private System.Windows.Forms.ToolStripItem menuItem = null;
	private System.Windows.Forms.ToolStripItem toobarItem = null;

	public AlfaUniEntry()
	{
	}

	/// <summary>
	/// Separator detection uses ordinal string equality, so " -" or "--" stay ordinary items.
	/// </summary>
	public AlfaUniEntry(string aName) : this()
	{
		name = aName;
		if (aName == "-")
		{
			itemType = AlfaMenuItemType.Separator;
		}
	}

	/// <summary>
	/// The chained this(aName) runs first, so separator detection applies before these fields are
	/// set.
	/// </summary>
	public AlfaUniEntry(string aName, bool showInMenu, bool showInToolbar, Image anImage) : this(aName)
	{
		bShowInMenu = showInMenu;
		bShowInToolbar = showInToolbar;
		image = anImage;
	}

	public AlfaUniEntry(string aName, string aShowName, bool showInMenu, bool showInToolbar, Image anImage) : this(aName)
	{
		showName = aShowName;
		bShowInMenu = showInMenu;
		bShowInToolbar = showInToolbar;
		image = anImage;
	}

	/// <summary>
	/// Unlike the other overloads, this one leaves ShowInMenu at its default of true.
	/// </summary>
	public AlfaUniEntry(string aName, string aShowName, Image anImage, bool showInToolbar) : this(aName)
	{
		showName = aShowName;
		image = anImage;
		bShowInToolbar = showInToolbar;
	}

	public AlfaMenuItemType ItemType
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

	public AlfaMenuButtonType ButtonType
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
	/// Because object initializers run after the constructor, the factories' Text assignments
	/// replace the show name passed in. For example, CreateOpenEntry first sets showName to "Open",
	/// then Text overwrites it with the translated "Open" plus "...".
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

	public AlfaUniEntryArray SubEntries
	{
		get
		{
			return subEntries;
		}

		set
		{
			subEntries = value;
		}
	}

	/// <summary>
	/// The Add methods use += on this property; combining a null delegate with aHandler simply
	/// yields aHandler.
	/// </summary>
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

	/// <summary>
	/// Creates a child with a generated name that is hidden from the toolbar and appends it through
	/// AddEntry. It returns the child so the caller can set further properties.
	/// </summary>
	public AlfaUniEntry Add(string aShowName, ActionHandler aHandler, ItemEnabler anEnabler)
	{
		AlfaUniEntry entry = new AlfaUniEntry();
		entry.Name = QuanoLix.AlfaGuid.New();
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

	public AlfaUniEntry Add(string aShowName, Image image, ActionHandler aHandler, ItemEnabler anEnabler)
	{
		AlfaUniEntry entry = new AlfaUniEntry();
		entry.Name = QuanoLix.AlfaGuid.New();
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

	/// <summary>
	/// Marks "-" entries as separators even when they were built with the default constructor and
	/// had Name set afterwards. It appends at the end and does not reject an entry that is already
	/// present.
	/// </summary>
	public AlfaUniEntry AddEntry(AlfaUniEntry anEntry)
	{
		if (anEntry.Name == "-")
		{
			anEntry.ItemType = AlfaMenuItemType.Separator;
		}
		subEntries.Add(anEntry);
		return anEntry;
	}

	/// <summary>
	/// Skips the separator check that AddEntry does; ArrayList.Insert throws
	/// ArgumentOutOfRangeException when aPos is negative or greater than Count.
	/// </summary>
	public AlfaUniEntry AddEntryAt(AlfaUniEntry anEntry, int aPos)
	{
		subEntries.Insert(aPos, anEntry);
		return anEntry;
	}

	/// <summary>
	/// Looks only at direct children with case-sensitive equality and returns the first match. A
	/// null aName throws NullReferenceException.
	/// </summary>
	public AlfaUniEntry FindEntryByName(string aName)
	{
		for (int i = 0; i < subEntries.Count; i++)
		{
			AlfaUniEntry entry;
			entry = subEntries[i];
			if (aName.Equals(entry.name))
			{
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Pre-order depth-first search: each child is compared and then its whole subtree is searched
	/// before the next sibling. With children A (holding X) and B, searching for "X" finds X under
	/// A without looking at B.
	/// </summary>
	public AlfaUniEntry FindEntryByNameRecursive(string aName)
	{
		for (int i = 0; i < subEntries.Count; i++)
		{
			AlfaUniEntry entry;
			entry = subEntries[i];
			if (aName.Equals(entry.name))
			{
				return entry;
			}
			AlfaUniEntry result = entry.FindEntryByNameRecursive(aName);
			if (result != null)
			{
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// ArrayList.Remove drops only the first occurrence and does nothing when the entry is absent.
	/// </summary>
	public void RemoveEntry(AlfaUniEntry entry)
	{
		subEntries.Remove(entry);
	}

	/// <summary>
	/// Removes by position among direct children only.
	/// </summary>
	public void RemoveEntryFrom(int aPos)
	{
		subEntries.RemoveAt(aPos);
	}

	/// <summary>
	/// When the entry is a direct child, it is removed here and no deeper level is searched.
	/// Otherwise the call recurses into every child.
	/// </summary>
	public void RemoveEntryRecursive(AlfaUniEntry anEntry)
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

	/// <summary>
	/// Before moving on to the next sibling, each non-matching child's subtree is searched. The
	/// loop returns only after a direct-child match.
	/// </summary>
	public void RemoveEntryRecursive(string aName)
	{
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
	/// Appends this entry and then all descendants in pre-order. A root with children A (holding C)
	/// and B fills anArray with root, A, C, B.
	/// </summary>
	public void GetAllSubEntries(AlfaUniEntryArray anArray)
	{
		anArray.Add(this);
		for (int i = 0; i < subEntries.Count; i++)
		{
			subEntries[i].GetAllSubEntries(anArray);
		}
	}

	/// <summary>
	/// An entry counts as actionable when either the click handler or the mouse-down handler is
	/// set.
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
	/// Returns the screen point at the bottom-left corner of the sender's bounds, and (0,0) when no
	/// parent strip was recorded. Bounds are in the ToolStrip's client coordinates, so Left 10 and
	/// Bottom 25 become (10,25) relative to the strip before PointToScreen converts them.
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
	/// Affects direct children only; grandchildren keep their checked state.
	/// </summary>
	public void CheckAllChildren(bool aFlag)
	{
		for (int i = 0; i < subEntries.Count; i++)
		{
			subEntries[i].Checked = aFlag;
		}
	}

	/// <summary>
	/// Unlike CheckAllChildren, this recurses, so the whole subtree ends up with the same part ID.
	/// </summary>
	public void SetPartID(int aPartID)
	{
		partID = aPartID;
		for (int i = 0; i < subEntries.Count; i++)
		{
			subEntries[i].SetPartID(aPartID);
		}
	}

	/// <summary>
	/// The root itself is included when it is flagged for the toolbar. Removal runs from the end so
	/// that deleting an item does not shift the indices still to be visited.
	/// </summary>
	public AlfaUniEntryArray GetButtons()
	{
		AlfaUniEntryArray all = new AlfaUniEntryArray();
		this.GetAllSubEntries(all);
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
public class AlfaUniEntryArray : ArrayList
{
	public AlfaUniEntryArray()
	{
	}

	public AlfaUniEntryArray(int aSize) : base(aSize)
	{
	}

	/// <summary>
	/// Hides ArrayList's object indexer; the setter stores whatever is assigned, and the getter's
	/// cast enforces the type on read.
	/// </summary>
	public new AlfaUniEntry this[int index]
	{
		get
		{
			return((AlfaUniEntry) (base[index]));
		}

		set
		{
			base[index] = value;
		}
	}

	/// <summary>
	/// Same first-match, case-sensitive linear search as AlfaUniEntry.FindEntryByName, but run over
	/// this list.
	/// </summary>
	public AlfaUniEntry FindEntryByName(string aName)
	{
		for (int i = 0; i < Count; i++)
		{
			AlfaUniEntry entry;
			entry = this[i];
			if (aName.Equals(entry.Name))
			{
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike AlfaUniEntry.Add, the caller supplies the name and no separator check is made; the
	/// entry is appended through ArrayList.Add.
	/// </summary>
	public AlfaUniEntry Add(string aName, string aShowName, ActionHandler aHandler)
	{
		AlfaUniEntry entry = new AlfaUniEntry();
		entry.Name = aName;
		entry.ShowName = aShowName;
		entry.ShowInToolbar = false;
		if (aHandler != null)
		{
			entry.Handler += aHandler;
		}
		Add(entry);
		return entry;
	}
}

public class AlfaMenuManager
{
	/// <summary>
	/// Created on the first GetImage call and shared by every later call.
	/// </summary>
	private static System.ComponentModel.ComponentResourceManager resources = null;

	/// <summary>
	/// These names serve both as Name and as the initial show name of the factory entries, so
	/// FindEntryByName with them locates standard entries. They are writable statics, and a change
	/// affects only entries created afterwards.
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

	/// <summary>
	/// Guards the lazy creation of the resource manager and the lookups that follow.
	/// </summary>
	private static readonly object LockObject = new object();

	/// <summary>
	/// Under the lock it creates the manager for AlfaMenuToolbar's resources once, then casts the
	/// looked-up object to Image. A missing key gives null, and a resource of another type throws
	/// InvalidCastException.
	/// </summary>
	public static Image GetImage(string aName)
	{
		lock (LockObject)
		{
			if (resources == null)
			{
				resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaMenuToolbar));
			}
			return (Image)(resources.GetObject(aName));
		}
	}

	/// <summary>
	/// Builds Edit with children Undo, Redo, a separator, Cut, Copy, Paste and Delete, in that
	/// order. Each call creates new entries, so separate menus never share child instances.
	/// </summary>
	public static AlfaUniEntry CreateEditMenu()
	{
		AlfaUniEntry editEntry = CreateEditEntry();
		AlfaUniEntry tmpEntry = CreateUndoEntry();
		editEntry.AddEntry(tmpEntry);
		tmpEntry = CreateRedoEntry();
		editEntry.AddEntry(tmpEntry);

		// Shown in the menu but not the toolbar; the "-" name makes it a separator.
		tmpEntry = new AlfaUniEntry("-", "-", true, false, null);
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
	/// The "-" name makes it a separator; ShowInMenu stays true and the toolbar flag is false.
	/// </summary>
	public static AlfaUniEntry CreateSeparatorEntry()
	{
		return new AlfaUniEntry("-", "-", null, false);
	}

	public static AlfaUniEntry CreateOpenEntry()
	{
		return new AlfaUniEntry(StdOpenEntryName, StdOpenEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Open") + "...", Image = GetImage("Open.Image") };
	}

	public static AlfaUniEntry CreateCloseEntry()
	{
		// Close has translated text but no image or shortcut.
		return new AlfaUniEntry(StdCloseEntryName, StdCloseEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Close") };
	}

	public static AlfaUniEntry CreateOpenDBEntry()
	{
		return new AlfaUniEntry(StdOpenDBEntryName, StdOpenDBEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Open Database") + "...", Image = GetImage("OpenDB.Image") };
	}

	public static AlfaUniEntry CreateDeveloperOpenDBEntry()
	{
		// "Open DB" contains a space, so it differs from StdOpenDBEntryName ("OpenDB") and the two
		// entries can be told apart by name.
		return new AlfaUniEntry("Open DB", "Open DB", true, true, null) { Text = AlfaCore.Tr.Translate("Open Database (Developer)"), Image = GetImage("DeveloperOpenDB.Image") };
	}

	public static AlfaUniEntry CreateRunAppEntry()
	{
		return new AlfaUniEntry("RunApp", "RunApp", true, true, null) { Text = AlfaCore.Tr.Translate("Run Default Application"), Image = GetImage("RunApplication.Image") };
	}

	public static AlfaUniEntry CreateCloseDBEntry()
	{
		return new AlfaUniEntry(StdCloseDBEntryName, StdCloseDBEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Close Database"), Image = GetImage("CloseDB.Image") };
	}

	public static AlfaUniEntry CreateEditEntry()
	{
		// Top-level containers such as Edit, System, Window and View are menu-only and have no
		// image.
		return new AlfaUniEntry(StdEditEntryName, StdEditEntryName, true, false, null) { Text = AlfaCore.Tr.Translate("Edit") };
	}

	public static AlfaUniEntry CreateSystemEntry()
	{
		return new AlfaUniEntry(StdSystemEntryName, StdSystemEntryName, true, false, null) { Text = AlfaCore.Tr.Translate("System") };
	}

	public static AlfaUniEntry CreateNewEntry()
	{
		return new AlfaUniEntry(StdNewEntryName, StdNewEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("New"), Image = GetImage("New.Image") };
	}

	public static AlfaUniEntry CreateSaveEntry()
	{
		// Shortcuts are attached only here and to Undo, Redo, Copy, Cut, Paste and Print.
		return new AlfaUniEntry(StdSaveEntryName, StdSaveEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Save"), Image = GetImage("Save.Image"), Shortcut = Keys.Control | Keys.S, };
	}

	public static AlfaUniEntry CreateUndoEntry()
	{
		return new AlfaUniEntry(StdUndoEntryName, StdUndoEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Undo"), Image = GetImage("Undo.Image"), Shortcut = Keys.Control | Keys.Z, };
	}

	public static AlfaUniEntry CreateRedoEntry()
	{
		return new AlfaUniEntry(StdRedoEntryName, StdRedoEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Redo"), Image = GetImage("Redo.Image"), Shortcut = Keys.Control | Keys.Y, };
	}

	public static AlfaUniEntry CreateCopyEntry()
	{
		return new AlfaUniEntry(StdCopyEntryName, StdCopyEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Copy"), Image = GetImage("Copy.Image"), Shortcut = Keys.Control | Keys.C, };
	}

	public static AlfaUniEntry CreateCutEntry()
	{
		return new AlfaUniEntry(StdCutEntryName, StdCutEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Cut"), Image = GetImage("Cut.Image"), Shortcut = Keys.Control | Keys.X, };
	}

	public static AlfaUniEntry CreatePasteEntry()
	{
		return new AlfaUniEntry(StdPasteEntryName, StdPasteEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Paste"), Image = GetImage("Paste.Image"), Shortcut = Keys.Control | Keys.V, };
	}

	public static AlfaUniEntry CreateDeleteEntry()
	{
		return new AlfaUniEntry(StdDeleteEntryName, StdDeleteEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Delete"), Image = GetImage("Delete.Image") };
	}

	public static AlfaUniEntry CreateFindEntry()
	{
		// The ellipsis is part of the translated string here, whereas Open, Print, Preview and
		// Export append "..." after translation.
		return new AlfaUniEntry(StdFindEntryName, StdFindEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Find..."), Image = GetImage("Find.Image") };
	}

	public static AlfaUniEntry CreatePrintEntry()
	{
		return new AlfaUniEntry(StdPrintEntryName, StdPrintEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Print") + "...", Image = GetImage("Print.Image"), Shortcut = Keys.Control | Keys.P, };
	}

	public static AlfaUniEntry CreatePreviewEntry()
	{
		return new AlfaUniEntry(StdPreviewEntryName, StdPreviewEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Preview") + "...", Image = GetImage("PrintPreview.Image") };
	}

	public static AlfaUniEntry CreateHelpEntry()
	{
		return new AlfaUniEntry(StdHelpEntryName, StdHelpEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Help"), Image = GetImage("Help.Image") };
	}

	public static AlfaUniEntry CreateUpEntry()
	{
		return new AlfaUniEntry(StdUpEntryName, StdUpEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Up"), Image = GetImage("ArrowUp.Image") };
	}

	public static AlfaUniEntry CreateRightEntry()
	{
		return new AlfaUniEntry(StdRightEntryName, StdRightEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Right"), Image = GetImage("ArrowRight.Image") };
	}

	public static AlfaUniEntry CreateDownEntry()
	{
		return new AlfaUniEntry(StdDownEntryName, StdDownEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Down"), Image = GetImage("ArrowDown.Image") };
	}

	public static AlfaUniEntry CreateLeftEntry()
	{
		return new AlfaUniEntry(StdLeftEntryName, StdLeftEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Left"), Image = GetImage("ArrowLeft.Image") };
	}

	public static AlfaUniEntry CreateReloadSolutionEntry()
	{
		// Its text is translated, and its image is loaded under the key "ReloadSolution.Image".
		return new AlfaUniEntry(StdReloadEntryName, StdReloadEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Reload Solution DLL"), Image = GetImage("ReloadSolution.Image") };
	}

	public static AlfaUniEntry CreateExportEntry()
	{
		return new AlfaUniEntry(StdExportEntryName, StdExportEntryName, true, true, null) { Text = AlfaCore.Tr.Translate("Export") + "...", Image = GetImage("Export.Image") };
	}

	public static AlfaUniEntry CreateWindowEntry()
	{
		return new AlfaUniEntry(StdWindowEntryName, StdWindowEntryName, true, false, null) { Text = AlfaCore.Tr.Translate("Window") };
	}

	public static AlfaUniEntry CreateViewEntry()
	{
		return new AlfaUniEntry(StdViewEntryName, StdViewEntryName, true, false, null) { Text = AlfaCore.Tr.Translate("View") };
	}
}
}
