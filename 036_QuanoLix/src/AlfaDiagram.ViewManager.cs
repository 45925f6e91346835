using System.Collections;
using System.Drawing;

namespace QuanoLix
{
	public partial class AlfaDiagram
	{
		//--------------------------------------------------------------------
		/// <summary>
		/// A new diagram of the diagram class aClassName of the diagram manager aManager, read from
		/// and saved to aModelSource.
		/// </summary>
		public AlfaDiagram (string aClassName, IAlfaDiagramManager aManager, object aModelSource) : this (aManager, aModelSource)
		{
			ClassName = aClassName;
		}
		//--------------------------------------------------------------------
		/// <summary>The diagram's state flags (toolbox, template, loading, design mode ...).</summary>
		public AlfaDiagramState StateFlags { get; set; }
		//--------------------------------------------------------------------
		/// <summary>Sets (aValue true) or clears the flags aFlags.</summary>
		public void SetStateFlags (AlfaDiagramState aFlags, bool bSet)
		{
			if (bSet)
			{
				StateFlags |= aFlags;
			}
			else
			{
				StateFlags &= ~aFlags;
			}
		}
		//--------------------------------------------------------------------
		/// <summary>True when all the flags aFlags are set.</summary>
		public bool CheckStateFlags (AlfaDiagramState aFlags)
		{
			return (StateFlags & aFlags) == aFlags;
		}
		//--------------------------------------------------------------------
		/// <summary>Every change of the diagram is reported as a modification (set by the designers that edit it).</summary>
		public bool AlwaysNotifyModified { get; set; }
		//--------------------------------------------------------------------
		/// <summary>Turns the page from portrait to landscape or back: the orientation flips and width and height swap.</summary>
		public void TogglePortraitLandscape ()
		{
			Landscape = !Landscape;
			int w = width;
			width = height;
			height = w;
		}
		//--------------------------------------------------------------------
		/// <summary>True once the diagram has been disposed (a diagram kept for reuse is checked first).</summary>
		public bool Disposed { get; private set; }
		//--------------------------------------------------------------------
		/// <summary>The page width of the custom format, in FormatSizeUnit; setting it switches to the custom format.</summary>
		public int CustomWidth
		{
			get { return width; }
			set { CustomFormatSize = new Size (value, height); }
		}
		//--------------------------------------------------------------------
		/// <summary>The page height of the custom format, in FormatSizeUnit; setting it switches to the custom format.</summary>
		public int CustomHeight
		{
			get { return height; }
			set { CustomFormatSize = new Size (width, value); }
		}
		//--------------------------------------------------------------------
		/// <summary>The node with the design name aName, or null (see FindNodeBase).</summary>
		public IAlfaDiagramNodeBase FindNode (string aName)
		{
			return FindNodeBase (aName);
		}
		private string diagramGroupName = "";
		//--------------------------------------------------------------------
		/// <summary>The diagram's identifier as its XML carries it (an export matches diagrams to their owners by it; "" for none).</summary>
		public string Guid { get; set; } = "";
		//--------------------------------------------------------------------
		/// <summary>The design folder of a custom item in the designer's toolbox tree ("" for none; saved with the diagram).</summary>
		public string DesignGroup { get; set; } = "";
		//--------------------------------------------------------------------
		/// <summary>The diagram's size follows its content (set by handlers that build the diagram).</summary>
		public bool AdjustableSize { get; set; }
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives a new diagram the user's default diagram options (grid, margins, format,
		/// orientation, rescan on load ...).
		/// </summary>
		public void SetDefaultValues (AlfaDiagramOptions anOptions)
		{
			if (anOptions == null)
			{
				return;
			}
			if (Attributes == null)
			{
				Attributes = new AlfaDiagramAttributes ();
			}
			((AlfaDiagramOptions) Attributes).Set (anOptions);
			Landscape = anOptions.Landscape;
			if (!string.IsNullOrEmpty (anOptions.Format))
			{
				SetFormat (anOptions.Format);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Gives a diagram that no view shows (one built or changed by a handler) a draw state of
		/// its own: at the origin, in the diagram's units, render type and smoothing.
		/// </summary>
		public void CreateDefaultDrawState (AlfaGuiScheme aGuiScheme)
		{
			AlfaDiagramDrawState state = new AlfaDiagramDrawState (null, null, aGuiScheme);
			state.DefWinOrigin = new Point (0, 0);
			state.DesignRenderType = DesignRenderType;
			state.SetInitialState (PixelUnits);
			if (Attributes != null)
			{
				state.SmoothingLength = Attributes.SmoothingLength;
			}
			State = state;
		}
		//--------------------------------------------------------------------
		/// <summary>Sets the default page format, in the diagram's orientation.</summary>
		public void SetDefaultFormat ()
		{
			SetFormat (AlfaDiagramFormat.DefaultFormatName);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The name of the diagram manager's group that holds this diagram (a toolbox item, a
		/// template): as set when the diagram was put into a group, else the group of the manager
		/// that holds it; "" for a diagram of no group.
		/// </summary>
		public string DiagramGroupName
		{
			set { diagramGroupName = value ?? ""; }
			get
			{
				if (!string.IsNullOrEmpty (diagramGroupName))
				{
					return diagramGroupName;
				}
				if (DiagramManager == null || DiagramManager.Groups == null)
				{
					return "";
				}
				foreach (AlfaDiagramGroup group in DiagramManager.Groups)
				{
					if (group.Diagrams != null && group.Diagrams.Contains (this))
					{
						return group.Name;
					}
				}
				return "";
			}
		}
		//--------------------------------------------------------------------
		/// <summary>Adds nodes for the objects aRefs from startPoint on, through the diagram's engine.</summary>
		public void AddNodes (ArrayList aRefs, AlfaDPoint startPoint, bool bSkipDuplicated)
		{
			if (Engine != null)
			{
				Engine.AddNodes (aRefs, startPoint, bSkipDuplicated);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Puts an object created for this diagram (CreateUserItem, CreateObjectByName) at the end
		/// of its object list and registers it in IdHash.
		/// </summary>
		public void AddNewObject (AlfaDiagramObject anObject)
		{
			InsertObject (anObject, objects.Count);
		}
		//--------------------------------------------------------------------
		/// <summary>A user item of the source anImage (null: the standard item), not yet in the object list.</summary>
		public AlfaDiagramUserItem CreateUserItem (AlfaDiagramObjectImage anImage)
		{
			return CreateUserItem (anImage != null ? anImage.ItemSource : "", -1);
		}
		//--------------------------------------------------------------------
		/// <summary>A user item of the item anItemName of the toolbox group aGroupName (both empty: the standard item), not yet in the object list.</summary>
		public AlfaDiagramUserItem CreateUserItem (string aGroupName, string anItemName)
		{
			return CreateUserItem (new AlfaDiagramObjectImage (aGroupName, anItemName));
		}
		//--------------------------------------------------------------------
		/// <summary>The node (node, icon, text node) with the design name aName, or null.</summary>
		public IAlfaDiagramNodeBase FindNodeBase (string aName)
		{
			foreach (object item in objects)
			{
				AlfaDiagramNodeBase node = item as AlfaDiagramNodeBase;
				if (node != null && node.DesignName == aName)
				{
					return node;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The nodes of this template whose content is calculated for each item: bound to a value
		/// through their content control info, or of a content type other than plain text.
		/// </summary>
		public AlfaDiagramObjectArray GetCalculatedNodes ()
		{
			AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray ();
			foreach (object item in objects)
			{
				AlfaDiagramNodeBase node = item as AlfaDiagramNodeBase;
				if (node != null && (node.ContentControlInfo != "" || node.ContentType != AlfaDiagramObjectContentType.PlainText))
				{
					nodes.Add (node);
				}
			}
			return nodes;
		}
		//--------------------------------------------------------------------
		/// <summary>The nodes of this template that show a value of a query (filled by the report that shows the items).</summary>
		public AlfaDiagramObjectArray GetQueryValueNodes ()
		{
			return GetNodesOfContentType (AlfaDiagramObjectContentType.QueryValue);
		}
		//--------------------------------------------------------------------
		/// <summary>The nodes of this template whose value the diagram's handler sets.</summary>
		public AlfaDiagramObjectArray GetHandlerValueNodes ()
		{
			return GetNodesOfContentType (AlfaDiagramObjectContentType.HandlerValue);
		}
		//--------------------------------------------------------------------
		private AlfaDiagramObjectArray GetNodesOfContentType (AlfaDiagramObjectContentType aType)
		{
			AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray ();
			foreach (object item in objects)
			{
				AlfaDiagramNodeBase node = item as AlfaDiagramNodeBase;
				if (node != null && node.ContentType == aType)
				{
					nodes.Add (node);
				}
			}
			return nodes;
		}
		//--------------------------------------------------------------------
		/// <summary>The icon of this template that shows the icon of the item's object, or null.</summary>
		public AlfaDiagramIcon GetObjectIconItem ()
		{
			foreach (object item in objects)
			{
				AlfaDiagramIcon icon = item as AlfaDiagramIcon;
				if (icon != null && icon.IconType == DiagramIconType.Object)
				{
					return icon;
				}
			}
			return null;
		}
		//--------------------------------------------------------------------
		/// <summary>The nodes (not links) that stand for an object of the model.</summary>
		public AlfaDiagramObjectArray GetSemanticNodes ()
		{
			AlfaDiagramObjectArray ret = new AlfaDiagramObjectArray ();
			foreach (object item in objects)
			{
				AlfaDiagramObject obj = item as AlfaDiagramObject;
				if (obj != null && obj.IsSemanticNode)
				{
					ret.Add (obj);
				}
			}
			return ret;
		}
		//--------------------------------------------------------------------
		/// <summary>The links that stand for an object of the model.</summary>
		public AlfaDiagramLinkArray GetSemanticLinks ()
		{
			AlfaDiagramLinkArray ret = new AlfaDiagramLinkArray ();
			foreach (object item in objects)
			{
				AlfaDiagramLink link = item as AlfaDiagramLink;
				if (link != null && link.IsSemantic)
				{
					ret.Add (link);
				}
			}
			return ret;
		}
	}
}
