using System;
using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// The hooks the diagram designer calls while the user edits the diagram: each raises the
	/// event of the same name (the semantic engine and the designer windows subscribe), and those
	/// asking for consent return whether every handler agreed (the argument's OK). Also the
	/// members the designer uses on the diagram as a whole (its undo managers with those of the
	/// header and footer, system diagrams, the layout mode).
	/// </summary>
	public partial class AlfaDiagram
	{
		#region Events
		/// <summary>An object is about to be selected; a handler clears OK to refuse.</summary>
		public event AlfaDiagramObjectEventHandler Selecting;
		/// <summary>An action (move, resize ...) was carried out on one object.</summary>
		public event AlfaDiagramObjectActionEventHandler Executed;
		/// <summary>An action was carried out on the selected objects together.</summary>
		public event AlfaDiagramObjectArrayActionEventHandler ArrayExecuted;
		/// <summary>The active reference (Argument) of an object (Item) was double-clicked.</summary>
		public event AlfaDiagramCommonObjectEventHandler ActivatingObject;
		/// <summary>The designer shows the diagram; Argument is its Action menu, to add entries to.</summary>
		public event AlfaDiagramCommonEventHandler Activated;
		/// <summary>A context menu (Argument) for an object or the diagram (Item) is being filled.</summary>
		public event AlfaDiagramCommonObjectEventHandler FillingPopupMenu;
		/// <summary>An object is about to be created by an action; a handler clears OK to refuse.</summary>
		public event AlfaDiagramObjectActionEventHandler Creating;
		/// <summary>An object was created in the designer.</summary>
		public event AlfaDiagramObjectEventHandler Created;
		/// <summary>The selected objects are about to be deleted; a handler clears OK to refuse.</summary>
		public event AlfaDiagramObjectArrayEventHandler BeforeDelete;
		/// <summary>One object is about to be deleted; a handler clears OK to keep it.</summary>
		public event AlfaDiagramObjectEventHandler Deleting;
		/// <summary>The objects were deleted.</summary>
		public event AlfaDiagramCommonEventHandler Deleted;
		/// <summary>Objects are about to be copied to the clipboard; handlers may change the list.</summary>
		public event AlfaDiagramObjectArrayEventHandler BeforeCopy;
		/// <summary>Objects were pasted into the diagram.</summary>
		public event AlfaDiagramObjectArrayEventHandler Pasted;
		/// <summary>An object is about to be moved to Box; a handler clears OK to refuse.</summary>
		public event AlfaDiagramObjectBoxEventHandler ValidatingMove;
		/// <summary>An object ended its move.</summary>
		public event AlfaDiagramObjectEventHandler EndMove;
		/// <summary>An object of a group changed its size (raised by OnGroupItemChanged).</summary>
		public event AlfaDiagramObjectEventHandler GroupItemChanged;
		/// <summary>Mouse events at a point of the diagram (logical coordinates).</summary>
		public event AlfaDiagramPointEventHandler LeftMouseDown;
		public event AlfaDiagramPointEventHandler LeftMouseUp;
		public event AlfaDiagramPointEventHandler RightMouseDown;
		public event AlfaDiagramPointEventHandler MouseMove;
		#endregion

		#region Raising
		public bool OnSelecting (AlfaDiagramObject anObject)
		{
			AlfaDiagramObjectEventArgs e = new AlfaDiagramObjectEventArgs (anObject);
			if (Selecting != null)
				Selecting (this, e);
			return e.OK;
		}
		public void OnExecuted (AlfaDiagramObject anObject, AlfaDiagramObjectAction anAction)
		{
			if (Executed != null)
				Executed (this, new AlfaDiagramObjectActionEventArgs (anObject, anAction));
		}
		public void OnArrayExecuted (AlfaDiagramObjectArray anObjects, AlfaDiagramObjectAction anAction)
		{
			if (ArrayExecuted != null)
				ArrayExecuted (this, new AlfaDiagramObjectArrayActionEventArgs (anObjects, anAction));
		}
		public void OnActivatingObject (AlfaDiagramObject anObject, AlfaReference aReference)
		{
			if (ActivatingObject != null)
				ActivatingObject (this, new AlfaDiagramCommonObjectEventArgs (anObject, aReference));
		}
		public void OnActivated (object anActionMenu)
		{
			if (Activated != null)
				Activated (this, new AlfaDiagramCommonEventArgs (anActionMenu));
		}
		public void OnFillingPopupMenu (object anItem, object aMenu)
		{
			if (FillingPopupMenu != null)
				FillingPopupMenu (this, new AlfaDiagramCommonObjectEventArgs (anItem, aMenu));
		}
		public bool OnCreating (AlfaDiagramObject anObject, AlfaDiagramObjectAction anAction)
		{
			AlfaDiagramObjectActionEventArgs e = new AlfaDiagramObjectActionEventArgs (anObject, anAction);
			if (Creating != null)
				Creating (this, e);
			return e.OK;
		}
		public void OnCreated (AlfaDiagramObject anObject)
		{
			if (Created != null)
				Created (this, new AlfaDiagramObjectEventArgs (anObject));
		}
		public bool OnBeforeDelete (AlfaDiagramObjectArray anObjects)
		{
			AlfaDiagramObjectArrayEventArgs e = new AlfaDiagramObjectArrayEventArgs (anObjects);
			if (BeforeDelete != null)
				BeforeDelete (this, e);
			return e.OK;
		}
		public bool OnDeleting (AlfaDiagramObject anObject)
		{
			AlfaDiagramObjectEventArgs e = new AlfaDiagramObjectEventArgs (anObject);
			if (Deleting != null)
				Deleting (this, e);
			return e.OK;
		}
		public void OnDeleted ()
		{
			if (Deleted != null)
				Deleted (this, new AlfaDiagramCommonEventArgs (null));
		}
		public void OnBeforeCopy (AlfaDiagramObjectArray anObjects)
		{
			if (BeforeCopy != null)
				BeforeCopy (this, new AlfaDiagramObjectArrayEventArgs (anObjects));
		}
		public void OnPasted (AlfaDiagramObjectArray anObjects)
		{
			if (Pasted != null)
				Pasted (this, new AlfaDiagramObjectArrayEventArgs (anObjects));
		}
		public bool OnValidatingMove (AlfaDiagramObject anObject, AlfaDRect aBox)
		{
			AlfaDiagramObjectBoxEventArgs e = new AlfaDiagramObjectBoxEventArgs (anObject, aBox);
			if (ValidatingMove != null)
				ValidatingMove (this, e);
			return e.OK;
		}
		public void OnEndMove (AlfaDiagramObject anObject)
		{
			if (EndMove != null)
				EndMove (this, new AlfaDiagramObjectEventArgs (anObject));
		}
		public void OnLeftMouseDown (AlfaDPoint aPoint)
		{
			if (LeftMouseDown != null)
				LeftMouseDown (this, new AlfaDiagramPointEventArgs (aPoint));
		}
		public void OnLeftMouseUp (AlfaDPoint aPoint)
		{
			if (LeftMouseUp != null)
				LeftMouseUp (this, new AlfaDiagramPointEventArgs (aPoint));
		}
		public void OnRightMouseDown (AlfaDPoint aPoint)
		{
			if (RightMouseDown != null)
				RightMouseDown (this, new AlfaDiagramPointEventArgs (aPoint));
		}
		public void OnMouseMove (AlfaDPoint aPoint)
		{
			if (MouseMove != null)
				MouseMove (this, new AlfaDiagramPointEventArgs (aPoint));
		}
		#endregion

		//--------------------------------------------------------------------
		/// <summary>
		/// A system diagram belongs to a system object (its SystemTag: a workflow template ...),
		/// which stores it; the designer neither asks to save it nor disposes it.
		/// </summary>
		public bool IsSystem
		{
			get { return SystemTag != null; }
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The object of the diagram (groups included) whose SystemTag is aTag, or null.
		/// </summary>
		public AlfaDiagramObject FindObjectBySystemTag (object aTag)
		{
			if (aTag == null)
				return null;
			return FindObjectBySystemTag (objects, aTag);
		}
		private static AlfaDiagramObject FindObjectBySystemTag (AlfaDiagramObjectArray anObjects, object aTag)
		{
			foreach (AlfaDiagramObject obj in anObjects)
			{
				if (obj == null)
					continue;
				if (Equals (obj.SystemTag, aTag))
					return obj;
				AlfaDiagramObject found = FindObjectBySystemTag (obj.Group, aTag);
				if (found != null)
					return found;
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The objects of anObjects in the order they stand in the diagram (back to front);
		/// objects not in the diagram's list follow in their given order.
		/// </summary>
		public AlfaDiagramObjectArray GetOrderedList (AlfaDiagramObjectArray anObjects)
		{
			AlfaDiagramObjectArray result = new AlfaDiagramObjectArray (anObjects.Count);
			foreach (AlfaDiagramObject obj in objects)
			{
				if (anObjects.Contains (obj))
					result.Add (obj);
			}
			foreach (AlfaDiagramObject obj in anObjects)
			{
				if (!result.Contains (obj))
					result.Add (obj);
			}
			return result;
		}
		//--------------------------------------------------------------------
		/// <summary>The diagram and its header and footer, those that exist.</summary>
		private ArrayList GetDiagramAndTitles ()
		{
			ArrayList result = new ArrayList (3);
			result.Add (this);
			if (Header != null)
				result.Add (Header);
			if (Footer != null)
				result.Add (Footer);
			return result;
		}
		/// <summary>
		/// The undo managers of the diagram, its header and footer work out again whether their
		/// diagram is modified (after a save, undoing a step modifies it again).
		/// </summary>
		public void RecalculateUndoManagersModification ()
		{
			foreach (AlfaDiagram d in GetDiagramAndTitles ())
				d.UndoManager.RecalculateModification ();
		}
		/// <summary>Empties the undo managers of the diagram, its header and footer.</summary>
		public void ClearUndoManagers ()
		{
			foreach (AlfaDiagram d in GetDiagramAndTitles ())
				d.UndoManager.Clear ();
		}
		/// <summary>
		/// Marks the diagrams shown together with this one (the header and footer of a main
		/// diagram; the main diagram and the other title of a title) to be recalculated.
		/// </summary>
		public void SetDirtyOtherDiagrams ()
		{
			AlfaDiagram main = this is AlfaDiagramTitle ? ((AlfaDiagramTitle) this).MainDiagram : this;
			if (main == null)
				return;
			foreach (AlfaDiagram d in main.GetDiagramAndTitles ())
			{
				if (d != this)
					d.Dirty = true;
			}
		}
		/// <summary>
		/// Switches the layout mode (the diagram is arranged rather than edited semantically);
		/// the drawing is recalculated.
		/// </summary>
		public void SetLayoutMode (bool bLayoutMode)
		{
			LayoutMode = bLayoutMode;
			Dirty = true;
		}
		/// <summary>
		/// The header and footer take the item name of the diagram they belong to.
		/// </summary>
		public void UpdateTitleNames ()
		{
			foreach (AlfaDiagram d in GetDiagramAndTitles ())
			{
				if (d != this)
				{
					d.ItemName = ItemName;
					d.Name = Name;
				}
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Undoes SetOwner for an object that does not become part of the diagram (its creation
		/// was refused): it, its group items and attached boxes lose owner and draw state.
		/// </summary>
		public void RemoveOwner (AlfaDiagramObject anObject)
		{
			if (anObject == null || anObject.Owner != this)
				return;
			anObject.Owner = null;
			anObject.State = null;
			foreach (AlfaDiagramObject item in anObject.Group)
				RemoveOwner (item);
			foreach (AlfaDiagramObject box in anObject.AttachedBoxes)
				RemoveOwner (box);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A user item of the item anItemName of the toolbox group aGroupName (both empty: the
		/// standard item) with the id anId (-1: the next free one), not yet in the object list.
		/// </summary>
		public AlfaDiagramUserItem CreateUserItem (string aGroupName, string anItemName, int anId)
		{
			return CreateUserItem (new AlfaDiagramObjectImage (aGroupName, anItemName).ItemSource, anId);
		}
		/// <summary>
		/// A user link of the link anItemName of the toolbox group aGroupName with the id anId
		/// (-1: the next free one); neither connected nor in the object list.
		/// </summary>
		public AlfaDiagramUserLink CreateUserLink (string aGroupName, string anItemName, int anId)
		{
			return CreateUserLink (new AlfaDiagramObjectImage (aGroupName, anItemName).ItemSource, anId);
		}
		//--------------------------------------------------------------------
		/// <summary>The first name aPrefix1, aPrefix2, ... that no object of the diagram has.</summary>
		public string GetUniqueDesignName (string aPrefix)
		{
			return GetUniqueDesignName (aPrefix, CreateDesignNameHash ());
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A text box with the id anId attached to anObject at aBox (an empty box: the box's
		/// default size at anObject's bottom left), in the diagram's object list and the object's
		/// attached boxes. aName is the object name of the box type ("Text Box").
		/// </summary>
		public AlfaDiagramTextBox CreateAttachedTextBox (AlfaDiagramObject anObject, AlfaDRect aBox, int anId, string aName)
		{
			AlfaDiagramTextBox box = (string.IsNullOrEmpty (aName) ? null : NewObject (aName, false) as AlfaDiagramTextBox)
				?? new AlfaDiagramTextBox ();
			PrepareNewObject (box, -1);
			box.Id = anId;
			AlfaDRect rect = aBox;
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				AlfaDPoint at = anObject != null ? anObject.OccupiedRectangle ().BottomLeft : aBox.Location;
				rect = new AlfaDRect (at, box.GetDefaultSize ());
			}
			box.Box = rect;
			box.Initialized = true;
			if (anObject != null)
			{
				box.AttachedTo = anObject;
				anObject.AttachedBoxes.Add (box);
			}
			objects.Add (box);
			RegisterObject (box);
			Modified = true;
			return box;
		}
	}
}
