using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace QuanoLix
{
	/// <summary>
	/// A diagram: its objects and ports, its page (format, unit, orientation), its editing state
	/// and undo manager, and the hash that finds an object by its unique id. The id counter hands
	/// out the ids; RecreateIdHash rebuilds the hash from the objects and ports.
	/// </summary>
	public partial class AlfaDiagram : AlfaCodeHandler, IAlfaDiagram
	{
		#region Data members
		private string name = "";
		private string displayName;
		private string className = "";
		private string diagramDefName = "";
		private AlfaReference baseReference = new AlfaReference ();
		private AlfaReference contextReference = new AlfaReference ();
		private AlfaReference reference = new AlfaReference ();
		private ErrorState errorState;
		private AlfaGlobalVars globals;
		private AlfaDiagramObjectArray objects = new AlfaDiagramObjectArray ();
		private ArrayList ports = new ArrayList ();
		private Hashtable idHash = new Hashtable ();
		private Dictionary<int, AlfaReference> navigationDiagrams = new Dictionary<int, AlfaReference> ();
		private AlfaDiagramUndoManager undoManager;
		private int uniqueIdCounter;
		private int width = AlfaDiagramFormat.DefaultFormatSize.Width;
		private int height = AlfaDiagramFormat.DefaultFormatSize.Height;
		private string format = AlfaDiagramFormat.DefaultFormatName;
		private AlfaDiagramFormatSizeUnit formatSizeUnit = AlfaDiagramFormatSizeUnit.Millimeter;
		private IxviDexInfo techInfo = new IxviDexInfo (true, true);
		#endregion

		//--------------------------------------------------------------------
		public AlfaDiagram ()
		{
			undoManager = new AlfaDiagramUndoManager (this);
		}
		//--------------------------------------------------------------------
		#region Names and references
		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}
		/// <summary>
		/// The name shown to users; the diagram's name while none is set.
		/// </summary>
		public string DisplayName
		{
			get { return string.IsNullOrEmpty (displayName) ? name : displayName; }
			set { displayName = value; }
		}
		public string ItemName { get; set; } = "";
		public string Caption { get; set; } = "";
		public string Hint { get; set; } = "";
		public string Description { get; set; } = "";
		public string ClassName
		{
			get { return className; }
			set { className = value ?? ""; }
		}
		public string DiagramDefName
		{
			get { return diagramDefName; }
			set { diagramDefName = value ?? ""; }
		}
		public AlfaReference BaseReference
		{
			get { return baseReference; }
			set { baseReference = value ?? new AlfaReference (); }
		}
		public AlfaReference ContextReference
		{
			get { return contextReference; }
			set { contextReference = value ?? new AlfaReference (); }
		}
		public AlfaReference Reference
		{
			get { return reference; }
			set { reference = value ?? new AlfaReference (); }
		}
		public string Parameters { get; set; } = "";
		public string ViewParameters { get; set; } = "";
		public string ControlParameters { get; set; } = "";
		public ErrorState ErrorState
		{
			get { return errorState; }
			set { errorState = value; }
		}
		public AlfaGlobalVars Globals
		{
			get { return globals; }
			set { globals = value; }
		}
		public IxviDexInfo TechInfo
		{
			get { return techInfo; }
			set { techInfo = value; }
		}
		public int Version { get; set; } = 400;
		/// <summary>
		/// The comment stored with the next save.
		/// </summary>
		public string ChangeComment { get; set; } = "";
		/// <summary>
		/// When the diagram was last stored (compared with the store's timestamp to detect
		/// changes by others).
		/// </summary>
		public DateTime LastTimestamp { get; set; } = DateTime.MinValue;
		//--------------------------------------------------------------------
		/// <summary>
		/// The item name qualified by the group it is stored in ("Group.Item"), or the name
		/// alone when the diagram has no item name.
		/// </summary>
		public string GetQualifiedName ()
		{
			if (string.IsNullOrEmpty (ItemName))
			{
				return name;
			}

			return string.IsNullOrEmpty (name) || name == ItemName ? ItemName : name + "." + ItemName;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Definition, engine and manager
		public AlfaDiagramDescription DiagramDef { get; set; }
		public AlfaEmptySemanticEngine Engine { get; set; }
		public IAlfaDiagramManager DiagramManager { get; set; }
		/// <summary>
		/// The model source the diagram is read from and saved to.
		/// </summary>
		public object ModelSource { get; set; }
		public AlfaDiagramDrawState State { get; set; }
		public AlfaDiagramAttributes Attributes { get; set; }
		public AlfaDiagramTitle Header { get; set; }
		public AlfaDiagramTitle Footer { get; set; }
		public AlfaDiagramUndoManager UndoManager
		{
			get { return undoManager; }
		}
		public NodeImage GetIconImage (string imagePath, bool bLarge)
		{
			return DiagramManager != null ? DiagramManager.GetIconImage (imagePath, bLarge, this) : null;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Flags
		/// <summary>
		/// The state flag Modified. Setting it reports the change to ModifiedEvent when it was not
		/// modified before, or on every change when AlwaysNotifyModified is set.
		/// </summary>
		public bool Modified
		{
			get { return CheckStateFlags (AlfaDiagramState.Modified); }
			set
			{
				bool bWasModified = CheckStateFlags (AlfaDiagramState.Modified);
				SetStateFlags (AlfaDiagramState.Modified, value);
				if (value && (!bWasModified || AlwaysNotifyModified) && ModifiedEvent != null)
				{
					ModifiedEvent (this, new AlfaDiagramOperationEventArgs ("Modified"));
				}
			}
		}
		/// <summary>Raised when the diagram becomes modified (see Modified).</summary>
		public event AlfaDiagramOperationEventHandler ModifiedEvent;
		/// <summary>
		/// The drawing has to be recalculated (set after a change that Rescan picks up).
		/// </summary>
		public bool Dirty { get; set; }
		public bool Changed { get; set; }
		public bool LayoutMode { get; set; }
		public bool ObjectRescanProperties { get; set; }
		public bool TrackUserItemProperties { get; set; }
		/// <summary>Whether items drawn from this diagram as a toolbox template may be resized.</summary>
		public bool ResizableItem { get; set; } = true;
		/// <summary>The state flag Toolbox: the diagram is an item template of the toolbox.</summary>
		public bool IsToolbox
		{
			get { return CheckStateFlags (AlfaDiagramState.Toolbox); }
			set { SetStateFlags (AlfaDiagramState.Toolbox, value); }
		}
		/// <summary>The state flag Template: the diagram was created from a template.</summary>
		public bool IsTemplate
		{
			get { return CheckStateFlags (AlfaDiagramState.Template); }
		}
		public bool UserNode { get; set; }
		public bool UserLink { get; set; }
		public bool VisibleBackgroundShape { get; set; } = true;
		public bool PixelUnits { get; set; }
		public AlfaDiagramLayoutType LayoutType { get; set; }
		public AlfaDiagramDesignRenderType DesignRenderType { get; set; }
		#endregion

		//--------------------------------------------------------------------
		#region Page
		public int Width
		{
			get { return width; }
			set { width = value; }
		}
		public int Height
		{
			get { return height; }
			set { height = value; }
		}
		public string Format
		{
			get { return format; }
			set { format = string.IsNullOrEmpty (value) ? AlfaDiagramFormat.DefaultFormatName : value; }
		}
		public bool Landscape { get; set; }
		public bool Portrait
		{
			get { return !Landscape; }
			set { Landscape = !value; }
		}
		public AlfaDiagramFormatSizeUnit FormatSizeUnit
		{
			get { return formatSizeUnit; }
			set { formatSizeUnit = value; }
		}
		/// <summary>
		/// The page size in FormatSizeUnit; setting it keeps the format name.
		/// </summary>
		public Size FormatSize
		{
			get { return new Size (width, height); }
			set
			{
				width = value.Width;
				height = value.Height;
			}
		}
		/// <summary>
		/// Setting a custom size switches the diagram to the custom format of that size.
		/// </summary>
		public Size CustomFormatSize
		{
			get { return FormatSize; }
			set
			{
				format = AlfaDiagramFormat.CustomFormatName;
				width = value.Width;
				height = value.Height;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// aValue given in anUnit, in millimetres (pixels at 96 dpi, points at 72 per inch).
		/// </summary>
		public static double ConvertToMillimeter (double aValue, AlfaDiagramFormatSizeUnit anUnit)
		{
			switch (anUnit)
			{
				case AlfaDiagramFormatSizeUnit.Inch:
					return aValue * 25.4;
				case AlfaDiagramFormatSizeUnit.Point:
					return aValue * 25.4 / 72.0;
				case AlfaDiagramFormatSizeUnit.Pixel:
					return aValue * 25.4 / 96.0;
				default:
					return aValue;
			}
		}
		//--------------------------------------------------------------------
		public static Size ConvertToMillimeter (Size aSize, AlfaDiagramFormatSizeUnit anUnit)
		{
			return new Size ((int)Math.Round (ConvertToMillimeter (aSize.Width, anUnit)), (int)Math.Round (ConvertToMillimeter (aSize.Height, anUnit)));
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The client size in pixels of a page aWidth x aHeight in anUnit, at aPixelsPerMillimeter.
		/// </summary>
		public static (int, int) GetClientSize (int aWidth, int aHeight, AlfaDiagramFormatSizeUnit anUnit, int aPixelsPerMillimeter)
		{
			return ((int)Math.Round (ConvertToMillimeter (aWidth, anUnit) * aPixelsPerMillimeter),
				(int)Math.Round (ConvertToMillimeter (aHeight, anUnit) * aPixelsPerMillimeter));
		}
		#endregion

		//--------------------------------------------------------------------
		#region Objects, ports and ids
		public AlfaDiagramObjectArray Objects
		{
			get { return objects; }
		}
		public ArrayList Ports
		{
			get { return ports; }
		}
		/// <summary>
		/// Unique id (as a string) to diagram object or port.
		/// </summary>
		public Hashtable IdHash
		{
			get { return idHash; }
		}
		/// <summary>
		/// Object unique id to the diagram it navigates to.
		/// </summary>
		public Dictionary<int, AlfaReference> NavigationDiagrams
		{
			get { return navigationDiagrams; }
		}
		/// <summary>
		/// The last id handed out; GetUniqueId hands out the next one.
		/// </summary>
		public int UniqueIdCounter
		{
			get { return uniqueIdCounter; }
			set { uniqueIdCounter = value; }
		}
		//--------------------------------------------------------------------
		public int GetUniqueId ()
		{
			return ++uniqueIdCounter;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Rebuilds IdHash from the objects and ports, and moves the id counter past the highest id.
		/// </summary>
		public void RecreateIdHash ()
		{
			idHash.Clear ();
			foreach (object item in objects)
			{
				AddToIdHash (item as IAlfaDiagramGraphObject);
			}
			foreach (object item in ports)
			{
				AddToIdHash (item as IAlfaDiagramGraphObject);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Enters the objects of client commands into IdHash (objects created by the commands get
		/// found by their id afterwards).
		/// </summary>
		public void UpdateIdHash (List<DCommand> aCommands)
		{
			if (aCommands == null)
			{
				return;
			}
			foreach (DCommand cmd in aCommands)
			{
				if (cmd != null)
				{
					AddToIdHash ((object)cmd.pObj as IAlfaDiagramGraphObject);
				}
			}
		}
		//--------------------------------------------------------------------
		private void AddToIdHash (IAlfaDiagramGraphObject anObject)
		{
			if (anObject == null)
			{
				return;
			}
			idHash [anObject.UniqueId.ToString ()] = anObject;
			if (anObject.UniqueId > uniqueIdCounter)
			{
				uniqueIdCounter = anObject.UniqueId;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first object of the diagram that stands for aRef, or null.
		/// </summary>
		public IAlfaDiagramObject FindNode (AlfaReference aRef)
		{
			if (aRef == null || aRef.IsEmpty)
			{
				return null;
			}
			foreach (object item in objects)
			{
				IAlfaDiagramNode node = item as IAlfaDiagramNode;
				if (node != null && node.ObjRef == aRef)
				{
					return node;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The link that a user-link toolbox diagram defines: its first link, or null.
		/// </summary>
		public AlfaDiagramLink FindUserLink ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramLink link = item as AlfaDiagramLink;
				if (link != null)
				{
					return link;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The object that carries the clipboard number aNumber (see ClipboardEnumerate), or null;
		/// -1 marks no object.
		/// </summary>
		public AlfaDiagramObject FindClipboardObject (int aNumber)
		{
			if (aNumber == -1)
			{
				return null;
			}
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null && obj.ClipNumber == aNumber)
				{
					return obj;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A new port of this diagram, registered in Ports and IdHash. anId is the port's unique
		/// id; -1 hands out the next free one.
		/// </summary>
		public AlfaDiagramPort CreatePort (int anId)
		{
			AlfaDiagramPort port = new AlfaDiagramPort (this);
			port.UniqueId = anId == -1 ? GetUniqueId () : anId;
			ports.Add (port);
			AddToIdHash (port);
			return port;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The innermost group that holds both ends of aLink (the nearest common group owner of
		/// its From and To), or null when the link has a free end or the ends share no group.
		/// </summary>
		public AlfaDiagramObject FindLinkGroupOwner (AlfaDiagramLink aLink)
		{
			if (aLink == null || aLink.From == null || aLink.To == null)
			{
				return null;
			}
			for (AlfaDiagramObject fromGroup = aLink.From.GroupOwner; fromGroup != null; fromGroup = fromGroup.GroupOwner)
			{
				for (AlfaDiagramObject toGroup = aLink.To.GroupOwner; toGroup != null; toGroup = toGroup.GroupOwner)
				{
					if (ReferenceEquals (fromGroup, toGroup))
					{
						return fromGroup;
					}
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The toolbox diagram of the item anItemName in the group aGroupName, looked up through the
		/// diagram manager; null without a manager or when no such item exists.
		/// </summary>
		public AlfaDiagram FindToolboxItem (string aGroupName, string anItemName)
		{
			return DiagramManager != null ? DiagramManager.GetToolboxItem (aGroupName, anItemName) : null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The icon anIcon of the object of aNode, through the diagram manager; null without one.
		/// </summary>
		public NodeImage GetObjectIconImage (AlfaDiagramUserItem aNode, string anIcon, bool bLarge)
		{
			return DiagramManager != null ? DiagramManager.GetObjectIconImage (aNode, anIcon, bLarge) : null;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Editing
		/// <summary>
		/// True while the diagram is edited as a design (toolbox item, template): objects show their
		/// raw content and design names instead of calculated values.
		/// </summary>
		public bool DesignMode { get; set; }
		/// <summary>
		/// The visibility of the background shape that items drawn from this diagram as a toolbox
		/// template take over.
		/// </summary>
		public bool DefaultBackShapeVisibility
		{
			get { return VisibleBackgroundShape; }
		}
		/// <summary>
		/// The view settings (the objects hidden in the view).
		/// </summary>
		public AlfaDiagramViewSettings ViewSettings
		{
			get
			{
				if (viewSettings == null)
				{
					viewSettings = new AlfaDiagramViewSettings ();
					viewSettings.DiagramDef = DiagramDef;
				}
				return viewSettings;
			}
		}
		private AlfaDiagramViewSettings viewSettings;
		//--------------------------------------------------------------------
		/// <summary>
		/// Whether anObject is drawn: nodes and links only while the view settings show them.
		/// </summary>
		public bool OnDrawing (AlfaDiagramObject anObject)
		{
			if (viewSettings == null)
			{
				return true;
			}
			AlfaDiagramNode node = anObject as AlfaDiagramNode;
			if (node != null)
			{
				return viewSettings.IsVisible (node);
			}
			AlfaDiagramLink link = anObject as AlfaDiagramLink;
			if (link != null)
			{
				return viewSettings.IsVisible (link);
			}

			return true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Puts anObject at position anIndex of the object list (kept within the list) and registers
		/// it in IdHash.
		/// </summary>
		public void InsertObject (AlfaDiagramObject anObject, int anIndex)
		{
			if (anObject == null)
			{
				return;
			}
			anObject.Owner = this;
			objects.Insert (Math.Max (0, Math.Min (anIndex, objects.Count)), anObject);
			AddToIdHash (anObject as IAlfaDiagramGraphObject);
			Modified = true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Takes anObject out of the object list and IdHash; the object keeps its owner so that it
		/// can be inserted again (undo).
		/// </summary>
		public void RemoveObject (AlfaDiagramObject anObject)
		{
			if (anObject == null)
			{
				return;
			}
			int index = objects.IndexOf (anObject);
			if (index >= 0)
			{
				objects.RemoveAt (index);
			}
			idHash.Remove (anObject.UniqueId.ToString ());
			Modified = true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A group item changed its position or size: its group owner grows to cover it again.
		/// </summary>
		public void OnGroupItemChanged (AlfaDiagramObject anItem)
		{
			if (anItem == null || anItem.GroupOwner == null)
			{
				return;
			}
			anItem.GroupOwner.AdjustPositionToGroup ();
			Modified = true;
			if (GroupItemChanged != null)
			{
				GroupItemChanged (this, new AlfaDiagramObjectEventArgs (anItem));
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Lays the group items of aNode out as a table within its rectangle when the node keeps a
		/// table layout: GroupColumns columns and GroupRows rows where set, otherwise as square a
		/// grid as the number of items allows. bMoveAttachment moves the items' attached boxes with
		/// them.
		/// </summary>
		public void ArrangeGroupItems (AlfaDiagramNode aNode, bool bMoveAttachment)
		{
			if (aNode == null || !aNode.GroupTableLayout || aNode.Group.Count == 0)
			{
				return;
			}
			int count = aNode.Group.Count;
			int columns = aNode.GroupColumns > 0 ? aNode.GroupColumns : (int)Math.Ceiling (Math.Sqrt (count));
			int rows = aNode.GroupRows > 0 ? aNode.GroupRows : (count + columns - 1) / columns;
			rows = Math.Max (rows, (count + columns - 1) / columns);
			AlfaDRect rc = aNode.OccupiedRectangle ();
			double cellWidth = rc.Width / columns;
			double cellHeight = rc.Height / rows;
			for (int i = 0; i < count; i++)
			{
				AlfaDRect cell = new AlfaDRect (rc.X + (i % columns) * cellWidth, rc.Y + (i / columns) * cellHeight, cellWidth, cellHeight);
				aNode.Group [i].SetPosition (cell, bMoveAttachment);
			}
			Modified = true;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Lets every object take its consistent shape (GetConsistentShape).
		/// </summary>
		public void SetConsistentShapes ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null)
				{
					obj.Shape = obj.GetConsistentShape ();
				}
			}
		}
		#endregion

		//--------------------------------------------------------------------
		#region Finding objects and ports
		/// <summary>
		/// The port that carries the clipboard number aNumber, or null; -1 marks no port.
		/// </summary>
		public AlfaDiagramPort FindClipboardPort (int aNumber)
		{
			if (aNumber == -1)
			{
				return null;
			}
			foreach (object item in ports)
			{
				AlfaDiagramPort port = item as AlfaDiagramPort;
				if (port != null && port.ClipNumber == aNumber)
				{
					return port;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The first object whose Reference is aRef, or null (also for an empty reference).
		/// </summary>
		public AlfaDiagramObject FindReferenceObject (AlfaReference aRef)
		{
			if (AlfaReference.IsNullOrEmpty (aRef))
			{
				return null;
			}
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null && obj.Reference == aRef)
				{
					return obj;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The toolbox diagram that the source aSource names, through the diagram manager; null
		/// without a manager or when there is none.
		/// </summary>
		public AlfaDiagram FindSourceItem (string aSource)
		{
			return DiagramManager != null && !string.IsNullOrEmpty (aSource) ? DiagramManager.GetToolboxItem (aSource) : null;
		}
		#endregion

		//--------------------------------------------------------------------
		#region Shapes calculated from this diagram as a template
		/// <summary>
		/// True when an object of this template diagram calculates its shape from a semantic object.
		/// </summary>
		public bool HasCalculateableShape ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null && obj.HasCalculateableShape ())
				{
					return true;
				}
			}

			return false;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Fills aShape with copies of the shapes of this template diagram's objects, in the order
		/// of the objects.
		/// </summary>
		public void CopyShape (AlfaDiagramUserItem anItem, AlfaDiagramContainerShape aShape)
		{
			if (aShape == null)
			{
				return;
			}
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null && obj.Shape != null)
				{
					aShape.Shapes.Add ((AlfaDiagramObjectShape)obj.Shape.Clone ());
				}
			}
			if (anItem != null)
			{
				aShape.ObjRef = anItem.ObjRef;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Calculates the child shapes of aShape from the semantic object semObj: an empty container
		/// first gets copies of the template's shapes, then every template object calculates its
		/// copy.
		/// </summary>
		public void CalculateShape (AlfaDiagramObject semObj, AlfaDiagramContainerShape aShape)
		{
			if (aShape == null)
			{
				return;
			}
			if (aShape.Shapes.Count == 0)
			{
				CopyShape (semObj as AlfaDiagramUserItem, aShape);
			}
			int index = 0;
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj == null || obj.Shape == null)
				{
					continue;
				}
				if (index >= aShape.Shapes.Count)
				{
					break;
				}
				obj.CalculateShape (semObj, aShape.Shapes [index]);
				index++;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The object of a single-shape source diagram: its first object that has a shape, or null.
		/// </summary>
		private AlfaDiagramObject GetSingleShapeObject ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null && obj.Shape != null)
				{
					return obj;
				}
			}

			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// True when the single shape of this source diagram has content: a calculated one or a
		/// text.
		/// </summary>
		public bool NonEmptySingleShapeContent ()
		{
			AlfaDiagramObject obj = GetSingleShapeObject ();
			if (obj == null)
			{
				return false;
			}
			IAlfaDiagramNodeBase node = obj as IAlfaDiagramNodeBase;

			return obj.HasCalculateableShape () || (node != null && !string.IsNullOrEmpty (node.Text));
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Lets the single shape object of this source diagram calculate aShape of anObject.
		/// </summary>
		public bool CalculateSingleShape (AlfaDiagramObject anObject, AlfaDiagramObjectShape aShape)
		{
			AlfaDiagramObject obj = GetSingleShapeObject ();

			return obj != null && obj.CalculateShape (anObject, aShape);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The handler methods of the diagram's code: those of its definition.
		/// </summary>
		public override AlfaMethodArray GetExecutableMethods ()
		{
			return DiagramDef != null ? DiagramDef.Methods : new AlfaMethodArray ();
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The bound handler method of aMethodType ("OnRescanNode", ...), or null when the diagram
		/// has no code or no such method.
		/// </summary>
		public MethodInfo FindMethod (string aMethodType)
		{
			if (codeExecutor == null || string.IsNullOrEmpty (aMethodType))
			{
				return null;
			}
			AlfaMethod method = GetExecutableMethods ().FindByType (aMethodType);

			return method != null ? method.MethodInfo : null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Runs aMethod of the diagram's code with aParameters in the diagram manager's context and
		/// returns its result; null when the diagram has no code.
		/// </summary>
		public object ExecuteObjectMethod (MethodInfo aMethod, object [] aParameters)
		{
			if (codeExecutor == null || aMethod == null)
			{
				return null;
			}
			object context = DiagramManager != null ? DiagramManager.GetContext (this) : null;

			return codeExecutor.Execute (context, aMethod, aParameters, null);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Runs the handler method of aMethodType for anObject; handler methods take the diagram and
		/// the object.
		/// </summary>
		public object ExecuteObjectMethod (AlfaDiagramObject anObject, string aMethodType)
		{
			return ExecuteObjectMethod (FindMethod (aMethodType), new object [] { this, anObject });
		}
		#endregion

		//--------------------------------------------------------------------
		#region Model values, texts and images (through the diagram manager)
		/// <summary>
		/// The text anOriginal translated into the current language of the meta-model; unchanged
		/// without a diagram manager.
		/// </summary>
		public string TranslateMM (string anOriginal)
		{
			return DiagramManager != null ? DiagramManager.TranslateMM (anOriginal) : anOriginal;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The plain text of a node as it is shown: its stored (design) text translated.
		/// </summary>
		public string ConvertNodeText (string aText)
		{
			return string.IsNullOrEmpty (aText) ? "" : TranslateMM (aText);
		}
		//--------------------------------------------------------------------
		public string GetValueString (AlfaReference aRef, string aPropertyName)
		{
			return DiagramManager != null ? DiagramManager.GetValueString (aRef, aPropertyName, this) : "";
		}
		//--------------------------------------------------------------------
		public AlfaReference GetValueReference (AlfaReference aRef, string aPropertyName)
		{
			return DiagramManager != null ? DiagramManager.GetValueReference (aRef, aPropertyName, this) : AlfaReference.Empty;
		}
		//--------------------------------------------------------------------
		public bool IsValueDefined (AlfaReference aRef, string aPropertyName)
		{
			return DiagramManager != null && DiagramManager.IsValueDefined (aRef, aPropertyName, this);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The image stored under aRef; null without a diagram manager.
		/// </summary>
		public NodeImage ReadImage (AlfaReference aRef)
		{
			return DiagramManager != null ? DiagramManager.ReadImage (aRef, this) : null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The image of the file anImagePath; null without a diagram manager.
		/// </summary>
		public NodeImage ReadImage (string anImagePath)
		{
			return DiagramManager != null ? DiagramManager.ReadImage (anImagePath, this) : null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Releases an image that ReadImage handed out.
		/// </summary>
		public void ReleaseImage (AlfaReference aRef)
		{
			if (DiagramManager != null)
			{
				DiagramManager.ReleaseImage (aRef, this);
			}
		}
		//--------------------------------------------------------------------
		public void ReleaseImage (string anImagePath)
		{
			if (DiagramManager != null)
			{
				DiagramManager.ReleaseImage (anImagePath, this);
			}
		}
		#endregion

		//--------------------------------------------------------------------
		/// <summary>
		/// Frees the objects, the undo history and the code executor.
		/// </summary>
		public void Dispose ()
		{
			Disposed = true;
			undoManager.Clear ();
			DisposeCodeExecutor ();
			foreach (object item in objects)
			{
				IAlfaDiagramGraphObject graphObject = item as IAlfaDiagramGraphObject;
				if (graphObject != null)
				{
					graphObject.Dispose ();
				}
			}
			objects.Clear ();
			ports.Clear ();
			idHash.Clear ();
			navigationDiagrams.Clear ();
		}
		//--------------------------------------------------------------------
	}
}
