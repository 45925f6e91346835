using System;
using System.Drawing;
using System.Reflection;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Base of every element of a diagram (nodes, lines, links, text boxes). It holds the element's
	/// shape, its owner diagram, its state and persistent flags, its group membership and the
	/// steps of interactive creation, moving and resizing. Appearance members hand on to the shape.
	/// </summary>
	public partial class AlfaDiagramObject : AlfaDiagramElement, IDisposable, IAlfaDiagramObject, IAlfaDiagramGraphObject
	{
		private static int lastUniqueId = 0;

		protected AlfaDiagramObjectShape shape;
		protected AlfaDiagram owner;
		protected AlfaDiagramDrawState state;
		protected AlfaDiagramObjectState stateFlags = 0;
		protected AlfaDiagramObjectPersistentState persistentFlags = AlfaDiagramObjectPersistentState.None;
		protected AlfaDiagramObject groupOwner;
		protected AlfaDiagramObjectArray group = new AlfaDiagramObjectArray();
		protected AlfaDiagramTextBoxArray attachedBoxes = new AlfaDiagramTextBoxArray();
		protected AlfaDiagramObjectAction action;
		protected bool actionComplete = true;
		protected DiagramItemOperations itemOperations = DiagramItemOperations.All;
		protected int uniqueId;
		protected int clipNumber = -1;
		protected string designName = "";
		protected string source = "";
		protected string data = "";
		protected object systemTag;
		protected object tag2;
		protected object genInfo;
		protected bool bGroupTableLayout = false;
		protected bool bKeepTableLayout = false;
		protected int groupRows = -1;
		protected int groupColumns = -1;
		protected AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left;
		protected AlfaReference activeRef = AlfaReference.Empty;
		protected int maxTextLines = 0;
		protected string navigationUrl = "";
		protected bool bSubmit = false;
		protected int stereotype = -1;
		protected bool bEnabled = true;
		protected AlfaDiagramObjectCrossRefInfo crossRefInfo;

		public AlfaDiagramObject()
		{
			uniqueId = System.Threading.Interlocked.Increment(ref lastUniqueId);
			shape = CreateShape();
		}

		//--------------------------------------------------------------------
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				attachedBoxes.Clear();
				group.Clear();
			}
		}

		//--------------------------------------------------------------------
		// Identity and names
		public virtual string ObjectName { get { return StandardDiagramObjects.Object; } }
		public virtual string ObjectNameShort { get { return "OB"; } }
		public virtual string DisplayName { get { return ObjectName; } }
		public virtual string GetDesignNamePrefix() { return ObjectName; }
		public virtual string Source { get { return source; } set { source = value; } }
		public string DesignName { get { return designName; } set { designName = value; } }
		/// <summary>
		/// A free text the diagram's maker keeps with the object (a report marks with it, say, the
		/// label boxes it made itself); saved with the object's XML.
		/// </summary>
		public string Data { get { return data; } set { data = value ?? ""; } }
		/// <summary>Unique within the process; used as the key of the object in client views.</summary>
		public int UniqueId { get { return uniqueId; } set { uniqueId = value; } }
		public string UniqueIdStr { get { return uniqueId.ToString(System.Globalization.CultureInfo.InvariantCulture); } }
		/// <summary>Number given by ClipboardEnumerate; -1 when not numbered.</summary>
		public int ClipNumber { get { return clipNumber; } set { clipNumber = value; } }
		public object SystemTag { get { return systemTag; } set { systemTag = value; } }
		/// <summary>Data a handler keeps with the object while it builds the diagram (not saved).</summary>
		public object Tag { get; set; }
		public object Tag2 { get { return tag2; } set { tag2 = value; } }
		public object GenInfo { get { return genInfo; } set { genInfo = value; } }
		/// <summary>Id of the stereotype of the element's class that the diagram manager set on it; -1 when none is set.</summary>
		public int Stereotype { get { return stereotype; } set { stereotype = value; } }

		/// <summary>Gives this object the next number and advances the counter.</summary>
		public virtual void ClipboardEnumerate(ref int aNumber)
		{
			clipNumber = aNumber;
			aNumber++;
		}

		public virtual string GetObjectDescriptor() { return GetDescriptorTypeString("AlfaDiagramObjectDescriptor"); }
		public virtual string GetDesignObjectDescriptor() { return GetDesignDescriptorTypeString("AlfaDesignDiagramObjectDescriptor"); }
		/// <summary>Full type name of a descriptor class of this namespace.</summary>
		protected string GetDescriptorTypeString(string aTypeName) { return typeof(AlfaDiagramObject).Namespace + "." + aTypeName; }
		protected string GetDesignDescriptorTypeString(string aTypeName) { return typeof(AlfaDiagramObject).Namespace + "." + aTypeName; }
		public virtual string GetRescanMethodType() { return ""; }
		/// <summary>The handler method of the owner diagram's code that has aMethodType, or null.</summary>
		public MethodInfo FindMethod(string aMethodType)
		{
			return owner != null ? owner.FindMethod(aMethodType) : null;
		}
		/// <summary>True when the owner diagram's code has a bound handler method of aMethodType.</summary>
		public bool HasMethodType(string aMethodType)
		{
			return FindMethod(aMethodType) != null;
		}
		/// <summary>
		/// An active item hands out the reference of its value (ActiveRef) as a clickable area.
		/// </summary>
		protected bool bActiveItem;
		public bool ActiveItem { get { return bActiveItem; } set { bActiveItem = value; } }
		/// <summary>The reference of the semantic object (that of the shape).</summary>
		protected AlfaReference objRef { get { return ObjRef; } }
		/// <summary>The image (display text) of the semantic object, through the diagram manager; empty without one.</summary>
		protected string GetObjectImage()
		{
			if (owner == null || owner.DiagramManager == null || objRef == null || objRef.ClassId == 0)
			{
				return "";
			}
			return owner.DiagramManager.GetObjectImage(objRef, owner) ?? "";
		}
		protected virtual string GetItemSource() { return source; }
		protected virtual void SetItemSource(string anItemSource) { source = anItemSource; }

		//--------------------------------------------------------------------
		// Owner, shape and draw state
		public AlfaDiagram Owner { get { return owner; } set { owner = value; } }
		public AlfaDiagramObjectShape Shape { get { return shape; } set { shape = value; } }
		public AlfaDiagramDrawState State
		{
			get { return state; }
			set
			{
				state = value;
				if (shape != null)
				{
					shape.State = value;
				}
			}
		}
		protected virtual AlfaDiagramObjectShape CreateShape() { return new AlfaDiagramObjectShape(); }
		public virtual AlfaDiagramObjectShape GetConsistentShape() { return shape; }
		public virtual bool HasCalculateableShape() { return false; }
		/// <summary>Copies the calculated shape of a semantic object; false when there is none.</summary>
		public virtual bool CalculateShape(AlfaDiagramObject semObj, AlfaDiagramObjectShape shapeCopy)
		{
			return semObj != null && shapeCopy != null;
		}
		public virtual void UpdateShapeBox() { }
		public virtual void SetShapeProportionalPosition(AlfaDRect rc, bool bMaximize) { SetPosition(rc, false); }
		public virtual void ResetTextContent() { }
		protected virtual void BeforeRenderShape() { }
		public virtual void Draw()
		{
			PrepareShape();
		}
		/// <summary>
		/// Hands the draw state on to the shape of a visible object; false when there is nothing to
		/// render (no state, no shape or hidden).
		/// </summary>
		private bool PrepareShape()
		{
			if (state == null || shape == null || !Visible)
			{
				return false;
			}
			BeforeRenderShape();
			shape.State = state;
			return true;
		}
		/// <summary>
		/// Renders the object as SVG: hands the draw state on to the shape like Draw and lets the shape
		/// write its SVG (the shape draws only when the state provides SVG output).
		/// </summary>
		public virtual void RenderHtml5Svg()
		{
			if (PrepareShape())
			{
				shape.RenderHtml5Svg();
			}
		}
		/// <summary>
		/// Draws the object through the graphics its draw state holds now (TorlafenSvgDiagramGraphic
		/// swaps an SVG graphics into the state before calling it): hands the state on to the shape
		/// like Draw and lets the shape draw. Inferred from that caller and RenderHtml5Svg.
		/// </summary>
		public virtual void Render()
		{
			if (PrepareShape())
			{
				shape.Draw();
			}
		}
		public virtual void Rescan() { }
		public virtual AlfaDSize GetDefaultSize() { return new AlfaDSize(100, 50); }

		//--------------------------------------------------------------------
		// Members handed on to the shape
		public PenAttributes PenAttr { get { return shape.PenAttr; } }
		public TextAttributes TextAttr { get { return shape.TextAttr; } }
		public Color BackColor { get { return shape.BackColor; } set { shape.BackColor = value; } }
		/// <summary>Fills the object with aColor, over the colour its template gives.</summary>
		public void EnforceBackColor(Color aColor)
		{
			BackColor = aColor;
			Modified = true;
		}
		/// <summary>The shape's own opacity, 0 (transparent) to 1 (opaque).</summary>
		public double Opacity { get { return shape.Opacity; } set { shape.Opacity = value; } }
		public virtual AlfaReference ObjRef { get { return shape.ObjRef; } set { shape.ObjRef = value; } }
		public AlfaReference ActiveRef { get { return activeRef; } set { activeRef = value; } }
		/// <summary>
		/// The reference that stands for this object when references between objects are stored
		/// and resolved again (AlfaDiagramObjectRefCrossRefInfo, AlfaDiagram.FindReferenceObject):
		/// the reference of its semantic object, empty without a shape; once set (a diagram copy
		/// sets it empty), the value set.
		/// </summary>
		public AlfaReference Reference { get { return reference ?? (shape != null ? ObjRef : AlfaReference.Empty); } set { reference = value; } }
		private AlfaReference reference;
		public string ToolTip { get { return shape.ToolTip; } set { shape.ToolTip = value; } }
		public bool Visible
		{
			get { return !HiddenInternal && !HiddenByUser; }
			set { SetPersistentFlags(AlfaDiagramObjectPersistentState.Hidden, !value); }
		}
		public AnchorStyles Anchor { get { return anchor; } set { anchor = value; } }
		public string ItemSource { get { return GetItemSource(); } set { SetItemSource(value); } }
		public string Parameters { get { return ""; } }
		public DiagramItemOperations ItemOperations { get { return itemOperations; } set { itemOperations = value; } }
		public Color[] GetColorList(int count) { return AlfaDiagramObjectShape.GetColorList(count); }
		/// <summary>Kept in bEnabled as well as in the shape, so a shape built anew takes the state over.</summary>
		public bool Enabled { get { return bEnabled; } set { bEnabled = value; ((IAlfaDiagramObject)shape).Enabled = value; } }
		public string NavigationUrl { get { return navigationUrl; } set { navigationUrl = value; } }
		/// <summary>The category of the object the element stands for (set by the solution's reports).</summary>
		public string Category { get; set; } = "";
		public int MaxTextLines { get { return maxTextLines; } set { maxTextLines = value; } }
		public bool Submit { get { return bSubmit; } set { bSubmit = value; } }
		public virtual bool Contains(AlfaDPoint point) { return shape.Contains(point, true); }
		public virtual bool Touches(AlfaDRect rect) { return shape.Touches(rect, true); }
		public virtual AlfaDRect OccupiedRectangle() { return shape.OccupiedRectangle(); }

		//--------------------------------------------------------------------
		// State and persistent flags
		public AlfaDiagramObjectState StateFlags { get { return stateFlags; } set { stateFlags = value; } }
		public AlfaDiagramObjectPersistentState PersistentFlags { get { return persistentFlags; } set { persistentFlags = value; } }
		public bool CheckStateFlags(AlfaDiagramObjectState aFlags) { return (stateFlags & aFlags) == aFlags; }
		public void SetStateFlags(AlfaDiagramObjectState aFlags, bool aValue)
		{
			if (aValue) stateFlags |= aFlags; else stateFlags &= ~aFlags;
		}
		public bool CheckPersistentFlags(AlfaDiagramObjectPersistentState aFlags) { return (persistentFlags & aFlags) == aFlags; }
		public void SetPersistentFlags(AlfaDiagramObjectPersistentState aFlags, bool bSet)
		{
			if (bSet) persistentFlags |= aFlags; else persistentFlags &= ~aFlags;
		}
		public bool Initialized { get { return CheckStateFlags(AlfaDiagramObjectState.Initialized); } set { SetStateFlags(AlfaDiagramObjectState.Initialized, value); } }
		public bool IsLink { get { return CheckStateFlags(AlfaDiagramObjectState.Link); } }
		/// <summary>True for a decoration of another object (its Decoration state flag).</summary>
		public bool IsDecoration { get { return CheckStateFlags(AlfaDiagramObjectState.Decoration); } }
		public bool Modified { get { return CheckStateFlags(AlfaDiagramObjectState.Modified); } set { SetStateFlags(AlfaDiagramObjectState.Modified, value); } }
		public bool IsSemantic { get { return CheckStateFlags(AlfaDiagramObjectState.Semantic); } }
		public bool IsSemanticNode { get { return IsSemantic && !IsLink; } }
		public bool IsSemanticLink { get { return IsSemantic && IsLink; } }
		public bool IsAggregate { get { return CheckStateFlags(AlfaDiagramObjectState.Aggregate); } }
		public bool New { get { return CheckStateFlags(AlfaDiagramObjectState.New); } set { SetStateFlags(AlfaDiagramObjectState.New, value); } }
		public bool IsAttached { get { return CheckStateFlags(AlfaDiagramObjectState.Attached); } }
		public bool Marked { get { return CheckStateFlags(AlfaDiagramObjectState.Marked); } set { SetStateFlags(AlfaDiagramObjectState.Marked, value); } }
		public bool ToolboxItemObject { get { return CheckStateFlags(AlfaDiagramObjectState.ToolboxItemObject); } set { SetStateFlags(AlfaDiagramObjectState.ToolboxItemObject, value); } }
		/// <summary>Hidden by the program (itself or its group); setting it sets or clears the object's own Hidden flag.</summary>
		public bool HiddenInternal
		{
			get { return CheckPersistentFlags(AlfaDiagramObjectPersistentState.Hidden) || CheckPersistentFlags(AlfaDiagramObjectPersistentState.GroupHidden); }
			set { SetPersistentFlags(AlfaDiagramObjectPersistentState.Hidden, value); }
		}
		public bool HiddenByUser
		{
			get { return CheckPersistentFlags(AlfaDiagramObjectPersistentState.HiddenByUser); }
			set { SetPersistentFlags(AlfaDiagramObjectPersistentState.HiddenByUser, value); }
		}
		public bool Generated { get { return CheckPersistentFlags(AlfaDiagramObjectPersistentState.Generated); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.Generated, value); } }
		public bool Interactive { get { return CheckPersistentFlags(AlfaDiagramObjectPersistentState.Interactive); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.Interactive, value); } }

		// Permissions: a set "Not..." flag forbids the operation.
		public bool CanLeaveGroup { get { return !CheckPersistentFlags(AlfaDiagramObjectPersistentState.CannotLeaveGroup); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.CannotLeaveGroup, !value); } }
		public bool CanComeInGroup { get { return !CheckPersistentFlags(AlfaDiagramObjectPersistentState.CannotComeInGroup); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.CannotComeInGroup, !value); } }
		public bool CanSelect { get { return !CheckPersistentFlags(AlfaDiagramObjectPersistentState.NotSelectable); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.NotSelectable, !value); } }
		public bool CanMove { get { return !CheckPersistentFlags(AlfaDiagramObjectPersistentState.NotMovable); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.NotMovable, !value); } }
		public bool CanResize { get { return !CheckPersistentFlags(AlfaDiagramObjectPersistentState.NotResizable); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.NotResizable, !value); } }
		public bool CanDelete { get { return !CheckPersistentFlags(AlfaDiagramObjectPersistentState.NotDeletable); } set { SetPersistentFlags(AlfaDiagramObjectPersistentState.NotDeletable, !value); } }
		public bool CanShow { get { return HasOperation(DiagramItemOperations.Show); } set { SetOperation(DiagramItemOperations.Show, value); } }
		public bool CanNavigate { get { return HasOperation(DiagramItemOperations.Navigate); } set { SetOperation(DiagramItemOperations.Navigate, value); } }
		public bool CanDetach { get { return HasOperation(DiagramItemOperations.Detach); } set { SetOperation(DiagramItemOperations.Detach, value); } }
		public bool CanEdit { get { return HasOperation(DiagramItemOperations.Edit); } set { SetOperation(DiagramItemOperations.Edit, value); } }
		public bool CanConfirmDelete { get { return HasOperation(DiagramItemOperations.ConfirmDelete); } set { SetOperation(DiagramItemOperations.ConfirmDelete, value); } }
		public bool CanSetRights { get { return HasOperation(DiagramItemOperations.SetRights); } set { SetOperation(DiagramItemOperations.SetRights, value); } }
		private bool HasOperation(DiagramItemOperations anOp) { return (itemOperations & anOp) == anOp; }
		private void SetOperation(DiagramItemOperations anOp, bool bSet)
		{
			if (bSet) itemOperations |= anOp; else itemOperations &= ~anOp;
		}

		//--------------------------------------------------------------------
		// Groups
		public AlfaDiagramObject GroupOwner { get { return groupOwner; } set { groupOwner = value; } }
		/// <summary>True while the object belongs to the group of another object.</summary>
		public bool IsGroupItem { get { return groupOwner != null; } }
		IAlfaDiagramObject IAlfaDiagramObject.GroupOwner { get { return groupOwner; } }
		public AlfaDiagramObjectArray Group { get { return group; } }
		public AlfaDiagramTextBoxArray AttachedBoxes { get { return attachedBoxes; } }
		public bool GroupTableLayout { get { return bGroupTableLayout; } set { bGroupTableLayout = value; } }
		public bool KeepTableLayout { get { return bKeepTableLayout; } set { bKeepTableLayout = value; } }
		/// <summary>Rows and columns of a table layout; -1 when not set.</summary>
		public int GroupRows { get { return groupRows; } set { groupRows = value; } }
		public int GroupColumns { get { return groupColumns; } set { groupColumns = value; } }
		/// <summary>Puts the object into the group of anOwner (out of any other group); null takes it out.</summary>
		public void SetGroupOwner(AlfaDiagramObject anOwner)
		{
			if (anOwner != null)
				anOwner.AddGroupItem(this);
			else if (groupOwner != null)
				groupOwner.RemoveGroupItem(this);
		}
		public virtual void AddGroupItem(AlfaDiagramObject anObj)
		{
			if (anObj == null || anObj == this)
			{
				return;
			}
			if (anObj.groupOwner != null && anObj.groupOwner != this)
			{
				anObj.groupOwner.RemoveGroupItem(anObj);
			}
			group.Adjoin(anObj);
			anObj.groupOwner = this;
			SetPersistentFlags(AlfaDiagramObjectPersistentState.OwnsGroupItems, true);
		}
		public virtual void RemoveGroupItem(AlfaDiagramObject anObj)
		{
			int index = group.IndexOfObject(anObj);
			if (index >= 0)
			{
				group.RemoveAt(index);
			}
			if (anObj != null && anObj.groupOwner == this)
			{
				anObj.groupOwner = null;
			}
			if (group.Count == 0)
			{
				SetPersistentFlags(AlfaDiagramObjectPersistentState.OwnsGroupItems, false);
			}
		}
		/// <summary>Grows this group object so that it covers the rectangles of all its items.</summary>
		public virtual void AdjustPositionToGroup()
		{
			if (group.Count == 0)
			{
				return;
			}
			AlfaDRect rc = OccupiedRectangle();
			for (int i = 0; i < group.Count; i++)
			{
				rc = rc | group[i].OccupiedRectangle();
			}
			SetPosition(rc, false);
		}
		/// <summary>Collects the links of this object that lead out of groupObj.</summary>
		public virtual void GetGroupLinks(AlfaDiagramObject groupObj, AlfaDiagramLinkArray links)
		{
			for (int i = 0; i < group.Count; i++)
			{
				group[i].GetGroupLinks(groupObj, links);
			}
		}
		public virtual void CheckLinks() { }
		public virtual void AddItemData(string aName, object anObj) { }

		//--------------------------------------------------------------------
		// Visibility cascades
		public virtual void ShowInternalCascade()
		{
			SetPersistentFlags(AlfaDiagramObjectPersistentState.Hidden, false);
			for (int i = 0; i < group.Count; i++) group[i].ShowInternalCascade();
		}
		public virtual void HideInternalCascade()
		{
			SetPersistentFlags(AlfaDiagramObjectPersistentState.Hidden, true);
			for (int i = 0; i < group.Count; i++) group[i].HideInternalCascade();
		}
		public virtual void ShowByUserCascade()
		{
			SetPersistentFlags(AlfaDiagramObjectPersistentState.HiddenByUser, false);
			for (int i = 0; i < group.Count; i++) group[i].ShowByUserCascade();
		}
		public virtual void HideByUserCascade()
		{
			SetPersistentFlags(AlfaDiagramObjectPersistentState.HiddenByUser, true);
			for (int i = 0; i < group.Count; i++) group[i].HideByUserCascade();
		}
		/// <summary>Leaves the group and removes the group items from the owner diagram's care.</summary>
		public virtual void RemoveCascade()
		{
			while (group.Count > 0)
			{
				AlfaDiagramObject item = group[group.Count - 1];
				RemoveGroupItem(item);
				item.RemoveCascade();
			}
			if (groupOwner != null)
			{
				groupOwner.RemoveGroupItem(this);
			}
		}

		//--------------------------------------------------------------------
		// Creation, moving and resizing
		public AlfaDiagramObjectAction Action { get { return action; } }
		public bool ActionComplete { get { return actionComplete; } set { actionComplete = value; } }
		/// <summary>True when this object and every group owner above it completed their action.</summary>
		public bool HierarchyActionComplete
		{
			get { return actionComplete && (groupOwner == null || groupOwner.HierarchyActionComplete); }
		}
		public virtual bool Initialize(AlfaDPoint point)
		{
			Initialized = true;
			return true;
		}
		public virtual void StartCreateStep(AlfaDPoint point) { actionComplete = false; }
		public virtual void ContinueCreateStep(AlfaDPoint point, bool bShiftKey) { }
		public virtual void EndCreateStep() { }
		public virtual bool EndCreate()
		{
			actionComplete = true;
			New = true;
			return IsCorrectContent();
		}
		public virtual void PostCreate() { }
		public virtual void CancelCreation() { actionComplete = true; }
		public virtual void SetOpObject(object anObj) { }
		public virtual AlfaDRect CurrentActionRectangle() { return OccupiedRectangle(); }
		public virtual string GetActionMessage(AlfaDiagramObjectAction anAction)
		{
			return anAction == null ? "" : anAction.DisplayName;
		}
		public virtual void StartMove(AlfaDiagramObjectAction anAction)
		{
			action = anAction;
			actionComplete = false;
		}
		public virtual void Move(ref AlfaDSize offset) { Shift(ref offset); }
		public virtual bool ValidateMove(ref AlfaDSize offset) { return CanMove && (owner == null || owner.OnValidatingMove(this, OccupiedRectangle() + offset)); }
		public virtual void Shift(ref AlfaDSize offset)
		{
			shape.Shift(ref offset);
			Modified = true;
		}
		public virtual void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
		{
			action = anAction;
			actionComplete = false;
		}
		public virtual void Resize(AlfaDPoint point, bool bShiftKey) { }
		public virtual void EndResize()
		{
			action = null;
			actionComplete = true;
			Modified = true;
		}
		public virtual void SetPosition(AlfaDRect rect, bool bMoveAttachment) { Modified = true; }
		public virtual void CreateMarkers() { }
		public virtual void UpdateRectangles(AlfaDRectArray rects)
		{
			if (rects != null)
			{
				rects.Add(OccupiedRectangle());
			}
		}
		public virtual void MoveAttachedTextBox(AlfaDiagramTextBox tb, int tiePosRange, bool bAddCommand = true) { }
		/// <summary>Attaches tb to this object (as the text box relation command does, without undo).</summary>
		public void LinkAttachedTextBox(AlfaDiagramTextBox tb)
		{
			attachedBoxes.Add(tb);
			tb.AttachedTo = this;
		}
		public virtual void SetTextBoxTiePosition(AlfaDiagramTextBox tb, int tiePosRange, bool bAddCommand) { }
		/// <summary>Moves every attached text box to its tie position (all tie positions).</summary>
		public void MoveTextBoxes()
		{
			MoveTextBoxes(-1);
		}
		/// <summary>Moves every attached text box along with this object; tiePosRange -1 stands for all tie positions.</summary>
		protected void MoveTextBoxes(int tiePosRange)
		{
			for (int i = 0; i < attachedBoxes.Count; i++)
			{
				MoveAttachedTextBox(attachedBoxes[i], tiePosRange);
			}
		}
		/// <summary>
		/// Works the tie positions of the attached text boxes out again from where the boxes now
		/// are (as undoable commands). Boxes that are not tied are left alone, and so are those on
		/// a predefined anchor (negative position) unless aNegative is set.
		/// </summary>
		protected void SetTextBoxTiePositions(int tiePosRange, bool aNegative)
		{
			for (int i = 0; i < attachedBoxes.Count; i++)
			{
				AlfaDiagramTextBox tb = attachedBoxes[i];
				int position = tb.TieInfo.Position;
				if (position == AlfaDiagramTiePosition.NotTied || (position < 0 && !aNegative))
				{
					continue;
				}
				SetTextBoxTiePosition(tb, tiePosRange, true);
			}
		}
		/// <summary>
		/// Adds the rectangle anObject occupies to the background rectangles of the draw state, to
		/// be redrawn; nothing for toolbox item objects or without a draw state.
		/// </summary>
		protected internal void AddBackUpdateRectangles(AlfaDiagramObject anObject)
		{
			if (anObject != null && state != null && !ToolboxItemObject)
			{
				anObject.UpdateRectangles(state.BackRectangles);
			}
		}
		/// <summary>
		/// Adds the rectangle this object occupies to the background rectangles to be redrawn.
		/// </summary>
		public void AddBackUpdateRectangles()
		{
			AddBackUpdateRectangles(this);
		}
		/// <summary>
		/// Adds the active areas (device coordinates, within devClipRect) of the shape and then
		/// those the object adds itself (GetAdditionalAreas).
		/// </summary>
		public virtual void GetActiveAreas(ref Rectangle devClipRect, AlfaItemActiveAreaArray areas)
		{
			if (shape == null || areas == null)
			{
				return;
			}
			shape.GetActiveAreas(ref devClipRect, areas);
			GetAdditionalAreas(ref devClipRect, areas);
		}
		/// <summary>Areas an object adds beside those of its shape; the base object adds none.</summary>
		protected virtual void GetAdditionalAreas(ref Rectangle devClipRect, AlfaItemActiveAreaArray areas) { }
		/// <summary>
		/// The side of the occupied rectangle that aPoint lies on (within RectanglePortTolerance
		/// logical units, the nearest side when it is near two), or None when it lies on no side.
		/// </summary>
		public AlfaRectanglePort GetRectanglePort(AlfaDPoint aPoint)
		{
			AlfaDRect rc = OccupiedRectangle();
			if (aPoint.X < rc.Left - RectanglePortTolerance || aPoint.X > rc.Right + RectanglePortTolerance
				|| aPoint.Y < rc.Top - RectanglePortTolerance || aPoint.Y > rc.Bottom + RectanglePortTolerance)
			{
				return AlfaRectanglePort.None;
			}
			AlfaRectanglePort port = AlfaRectanglePort.None;
			double best = RectanglePortTolerance;
			double d = Math.Abs(aPoint.X - rc.Left);
			if (d <= best) { best = d; port = AlfaRectanglePort.Left; }
			d = Math.Abs(aPoint.X - rc.Right);
			if (d < best || (port == AlfaRectanglePort.None && d <= best)) { best = d; port = AlfaRectanglePort.Right; }
			d = Math.Abs(aPoint.Y - rc.Top);
			if (d < best || (port == AlfaRectanglePort.None && d <= best)) { best = d; port = AlfaRectanglePort.Top; }
			d = Math.Abs(aPoint.Y - rc.Bottom);
			if (d < best || (port == AlfaRectanglePort.None && d <= best)) { port = AlfaRectanglePort.Bottom; }
			return port;
		}
		/// <summary>How far (logical units) a point may lie from a side and still count as on it.</summary>
		protected const double RectanglePortTolerance = 1.0;
		/// <summary>Whether a resize may end with aBox: the object is resizable and the box not empty.</summary>
		protected virtual bool CanEndResize(AlfaDRect aBox)
		{
			return CanResize && aBox.Width > 0 && aBox.Height > 0;
		}
		/// <summary>Position of this object in the owner's object list (its z-order); -1 without owner.</summary>
		public int ObjectIndex
		{
			get { return owner == null ? -1 : owner.Objects.IndexOfObject(this); }
		}
		public virtual void MoveToIndex(int index, bool bCreateCommand)
		{
			// Moves this object to position index of the owner's object list (its z-order).
			if (owner == null)
			{
				return;
			}
			AlfaDiagramObjectArray objects = owner.Objects;
			int current = objects.IndexOfObject(this);
			if (current < 0 || current == index)
			{
				return;
			}
			objects.RemoveAt(current);
			objects.Insert(Math.Max(0, Math.Min(index, objects.Count)), this);
			Modified = true;
		}
		public virtual bool IsValid(AlfaDiagramObjectCheck check) { return true; }
		public virtual bool IsCorrectContent() { return shape != null; }

		//--------------------------------------------------------------------
		// Persistence
		protected virtual void Reset()
		{
			stateFlags = 0;
			persistentFlags = AlfaDiagramObjectPersistentState.None;
			designName = "";
			source = "";
			data = "";
		}
		public virtual void PutIntoBuffer(AlfaBuffer buffer)
		{
			buffer.Put((int)persistentFlags);
			buffer.Put(designName);
			buffer.Put(source);
		}
		public virtual void GetFromBuffer(AlfaBuffer buffer)
		{
			persistentFlags = (AlfaDiagramObjectPersistentState)buffer.GetInt();
			designName = buffer.GetString();
			source = buffer.GetString();
		}
		protected virtual void ReadXmlAttributes(XmlReader reader)
		{
			Reset();
			string s = reader.GetAttribute("PersistentFlags");
			if (s != null) persistentFlags = (AlfaDiagramObjectPersistentState)XmlConvert.ToInt32(s);
			s = reader.GetAttribute("DesignName");
			if (s != null) designName = s;
			s = reader.GetAttribute("Source");
			if (s != null) source = s;
			s = reader.GetAttribute("Data");
			if (s != null) data = s;
		}
		protected virtual void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			if (persistentFlags != AlfaDiagramObjectPersistentState.None)
				writer.WriteAttributeString("PersistentFlags", XmlConvert.ToString((int)persistentFlags));
			if (!string.IsNullOrEmpty(designName))
				writer.WriteAttributeString("DesignName", designName);
			if (!string.IsNullOrEmpty(source))
				writer.WriteAttributeString("Source", source);
			if (!string.IsNullOrEmpty(data))
				writer.WriteAttributeString("Data", data);
		}
		/// <summary>
		/// Reads the "CrossRefInfo" child (the clipboard numbers of the related objects, which
		/// ResolveCrossReferences turns into objects) and skips any other child.
		/// </summary>
		protected virtual void ReadXmlElement(XmlReader reader)
		{
			if (reader.Name == "CrossRefInfo")
			{
				if (crossRefInfo == null)
					crossRefInfo = new AlfaDiagramObjectCrossRefInfo();
				crossRefInfo.ReadXml(reader);
				// ReadXml stops on the empty element or on its end tag: step past it.
				reader.Read();
				return;
			}
			reader.Skip();
		}
		public virtual void ReadXml(XmlReader reader)
		{
			string tag = reader.Name;
			ReadXmlAttributes(reader);
			if (reader.IsEmptyElement)
			{
				return;
			}
			reader.Read();
			while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == tag))
			{
				if (reader.NodeType == XmlNodeType.Element) ReadXmlElement(reader); else reader.Read();
			}
		}
		/// <summary>
		/// Writes the object as an element named after its type (the tag ReadXml of the owner
		/// diagram creates the type from): its attributes, then the clipboard numbers of the
		/// related objects as "CrossRefInfo".
		/// </summary>
		public virtual void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(GetType().Name);
			WriteXmlAttributes(writer);
			if (crossRefInfo == null)
				crossRefInfo = new AlfaDiagramObjectCrossRefInfo();
			crossRefInfo.Fill(this);
			crossRefInfo.WriteXml(writer);
			writer.WriteEndElement();
		}
		public virtual void ResolveCrossReferences() { }
		public virtual void ResolveReferences(AlfaDiagramObjectRefCrossRefInfo refInfo) { }
	}
}
