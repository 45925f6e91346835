/*
 * Wraps one model control definition as a node in the designer's tree, tying it to its owning view
 * and to its parent and child nodes. Construction takes an id from the view, registers the node in
 * the view's id hash, and then builds child nodes through the view, so a whole subtree exists once
 * the root is made. Most layout properties read and write the model definition directly. A cached
 * rectangle is also kept, and SetRectangle updates both. The control's type name drives the rules
 * for nesting, drag and resize handles, captions, height and cockpit placement.
 */
using System;
using System.Linq;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
	public class DesignControlDef : IComparable, IAlfaControlItem, IAlfaStyle, ITypedControl
	{
		/// <summary>
		/// Set by the parent's CreateControlStructure or by the view's Add, Insert and Remove
		/// methods; null for a top-level control.
		/// </summary>
		private DesignControlDef parent;
		private QuanoLix.AlfaControlDef designObject;
		private DesignViewDef view;
		private bool bSelected = false;
		private WebTableLayoutDesign tableDesign;
		/// <summary>
		/// Design-side children mirroring the wrapped definition's Controls; SetChildrenControlDefs
		/// copies this order back to the model.
		/// </summary>
		private DesignControlDefArray controls = new DesignControlDefArray();
		/// <summary>
		/// Stays "0" only with the parameterless constructor; otherwise it is replaced by a view id
		/// such as "dc_3".
		/// </summary>
		private string id = "0";

		//Design data
		private Rectangle rect = Rectangle.Empty;
		/// <summary>
		/// Stays -1 until the view's EnumerateControls assigns a layout order number.
		/// </summary>
		private int position = -1;

		public DesignControlDef()
		{
		}

		public DesignControlDef(DesignViewDef aView, QuanoLix.AlfaControlDef aControl)
		{
			view = aView;
			designObject = aControl;
			// The id must exist before AddControlToHash, which keys the hash by Id, and before the
			// children are built, so a parent always gets a lower counter value than its
			// descendants.
			id = aView.GetControlUniqueId();
			view.AddControlToHash(this);
			// Relies on view already being assigned; each child's constructor repeats this,
			// recursing through the whole definition subtree.
			CreateControlStructure(aControl);

			//init Rectangle
			Rectangle tmp1 = Rectangle.Empty;
			tmp1.X = aControl.Left;
			tmp1.Y = aControl.Top;
			tmp1.Width = aControl.Width;
			tmp1.Height = aControl.Height;
			rect = tmp1;
		}

		public WebTableLayoutDesign TableDesign { get { return tableDesign; } set { tableDesign = value; } }

		public QuanoLix.AlfaValueType ValueType { get { return ControlDef.ValueType; } set { ControlDef.ValueType = value; } }

		public int Left { get { return ControlDef.Left; } set { ControlDef.Left = value; } }
		public int Top { get { return ControlDef.Top; } set { ControlDef.Top = value; } }
		public int Width { get { return ControlDef.Width; } set { ControlDef.Width = value; } }
		public int Height { get { return ControlDef.Height; } set { ControlDef.Height = value; } }
		public int Bottom { get { return ControlDef.Top + ControlDef.Height; } }
		public int Right  { get { return ControlDef.Left + ControlDef.Width; } }

		public int RowIndex { get { return ControlDef.RowIndex; } set { ControlDef.RowIndex = value; } }
		public int ColIndex { get { return ControlDef.ColIndex; } set { ControlDef.ColIndex = value; } }
		public int ColSpan { get { return ControlDef.ColSpan; } set { ControlDef.ColSpan = value; } }
		public int RowSpan { get { return ControlDef.RowSpan; } set { ControlDef.RowSpan = value; } }

		public string Dock { get { return ControlDef.Dock; } set { ControlDef.Dock = value; } }
		public AlfaControlStyle Style { get { return ControlDef.Style; } set { ControlDef.Style = value; } }
		public bool AutoSize { get { return ControlDef.AutoSize; } set { ControlDef.AutoSize = value; } }
		/// <summary>
		/// Falls back to Name when the caption is empty, so a control with no caption shows its
		/// name.
		/// </summary>
		public string Caption { get { return (ControlDef.Caption != "") ? ControlDef.Caption : ControlDef.Name; } set { ControlDef.Caption = value; } }

		public QuanoLix.AlfaControlDef ControlDef { get { return designObject; } }

		public bool IsSelected { get { return bSelected; } set { bSelected = value; } }
		public int Position { get { return position; } set { position = value; } }

		public Rectangle Rectangle { get { return rect; } set { rect = value; } }
		public string Id { get { return id; } set { id = value; } }

		public DesignControlDef Parent { get { return parent; } set { parent = value; } }
		public DesignViewDef View { get { return view; } }

		public DesignControlDefArray Controls { get { return controls; } }

		public string Name
		{
			get
			{
				// Yields "" when no definition is wrapped.
				if(designObject != null && designObject is AlfaObjectDef)
					return designObject.Name;
				else
					return "";
			}

			set
			{
				if(designObject != null && designObject is AlfaObjectDef)
					designObject.Name = value;
			}
		}

		public string TableLayout
		{
			get
			{
				if(designObject != null && designObject is AlfaObjectDef)
					return designObject.TableLayout;
				else
					return "";
			}

			set
			{
				if(designObject != null && designObject is AlfaObjectDef)
					designObject.TableLayout = value;
			}
		}


		public string Type
		{
			get
			{
				if(ControlDef != null)
					return ControlDef.Type;
				else
					return "";
			}
		}

		public bool UseStyle
		{
			get
			{
				// Because && binds tighter than ||, StaticText and GVText always use style, while
				// ValueControl and the panel types do so only when the definition's UseStyle flag
				// is set.
				if(designObject.Type == "StaticText" ||
						designObject.Type == "GVText" ||
						designObject.Type == "ValueControl" &&
						designObject.UseStyle ||
						_panelControlTypeNames.Contains (designObject.Type) &&
						designObject.UseStyle)
					return true;
				else
					return false;
			}
		}

		public bool OverrideStyle
		{
			get
			{
				// WidgetText always overrides; any other type follows the definition's flag.
				return (designObject.Type == "WidgetText" || designObject.OverrideStyle);
			}
		}

		/// <summary>
		/// Walks up the parent chain and returns true if aCtrl is any ancestor, not only the direct
		/// parent. Asking whether a node is its own ancestor ends with false once the direct parent
		/// has been checked. A null argument yields true, because the walk ends at a root whose
		/// parent equals null.
		/// </summary>
		public bool HasParent(DesignControlDef aCtrl)
		{
			if(parent == aCtrl)
				return true;
			if(parent == null)
				return false;
			if(aCtrl == this)
			{
				return false;
			}
			return parent.HasParent(aCtrl);
		}

		public bool IsTableLayoutPanel
		{
			get
			{
				return (Type == "TableLayoutPanel");
			}
		}

		/// <summary>
		/// A Tab accepts only Page children. Page and the panel and group-box types accept anything
		/// except Tab or Page. Every other type can own nothing.
		/// </summary>
		public bool CanBeOwnerOf(DesignControlDef aCtrl)
		{
			switch(Type)
			{
				case "Tab"://tabs can contain pages
				{
					if(aCtrl.Type == "Page")//pages can be containted in tabs
						return true;
					break;
				}
				case "Page"://pages can contain any control that is not a container
				case "Panel":
				case "TableLayoutPanel":
				case "FlowPanel":
				case "GroupBox":
				{
					if(aCtrl.Type != "Tab" && aCtrl.Type != "Page")//except tabs or pages
						return true;
					break;
				}
			}
		
			return false;
		}

		/// <summary>
		/// Bit flags combined with |; for example, Move|HorResize is 0x03 and all four flags
		/// together give 0x0F.
		/// </summary>
		[Flags]
		public enum Action 
		{
			None =			0x00,
			Move =			0x01,
			HorResize =		0x02,
			VerResize =		0x04,
			Resize =		0x08,
		}

		/// <summary>
		/// Starts from None, and a null definition stays None. Every type except Tab and Page gets
		/// Move, types listed in the switch add resize flags, and unlisted types keep Move only.
		/// Examples: "Edit" gives Move|HorResize, "TimePicker" gives Move, and "Tab" gives None.
		/// </summary>
		public Action GetAvailableActions()
		{
			Action result = Action.None;
			if(ControlDef == null)
				return result;
			QuanoLix.AlfaControlDef ctrl = ControlDef;
			if( ctrl.Type != "Tab" &&
				ctrl.Type != "Page")
				result |= Action.Move;
			
			switch(ctrl.Type)
			{
				case "Edit":
				case "FileSelector":
				case "EditSearch":
				case "RoleEditSearch":
				case "ComboBox":
				case "CheckBox":
				case "CheckedComboBox":
					result |= Action.Move | Action.HorResize;
					break;
				case "TimePicker":
					result |= Action.Move;
					break;
				case "FlowPanel":
				
				case "GVPicture":
				case "Icon":
				case "Memo":
				case "Html":
				case "ValueControl":
				case "GanttDiagram":
				case "Presentation":

				case "StaticText":
				case "WidgetText":
				case "CheckedListBox":
				case "ReorderControl":
				case "AffinityMatrix":
				case "GroupBox":
				case "InfoText":
				case "UserItem":
				case "DataGrid":
				case "LifecycleEditor":
				case "Button":
				case "Slider":
				case "GVText":
				case "Panel":
				case "TableLayoutPanel":
				case "RadioButtonGroup":
				case "ListBox":
				case "Picture":
				case "Diagram":
				case "DataSet":
				case "CheckedReorderControl":
				case "WidgetPicture":
					result |= Action.Move | Action.HorResize | Action.VerResize | Action.Resize;
					break;

				case "CharacterControl":
				case "Browser":
				case "TreeDiagram":
					result |= Action.Move | Action.HorResize | Action.VerResize | Action.Resize;
					break;
			}
			return result;
		}

		/// <summary>
		/// Panel-like types for which UseStyle defers to the definition's own flag.
		/// </summary>
		private static readonly string[] _panelControlTypeNames = new string[]{"Panel",
			"FlowPanel",
			"TableLayoutPanel"};

		/// <summary>
		/// Parent is set only after each child is fully constructed, so during a child's own
		/// constructor its Parent is still null.
		/// </summary>
		private void CreateControlStructure(QuanoLix.AlfaControlDef aControl)
		{
			for(int i = 0; i < aControl.Controls.Count; i++) 
			{
				DesignControlDef childCtrl = view.CreateControl(aControl.Controls[i]);
				controls.Add(childCtrl);
				childCtrl.parent = this;
			}
		}

		/// <summary>
		/// Pre-order depth-first walk that adds this node before its descendants and appends to
		/// aList without clearing it.
		/// </summary>
		public void GetAllControls(DesignControlDefArray aList)
		{
			aList.Add(this);
			for(int i = 0; i < controls.Count; i++) 
			{
				controls[i].GetAllControls(aList);
			}
		}

		/// <summary>
		/// Writes the bounds to the cache and, when a definition exists, to its Left, Top, Width
		/// and Height, keeping both in step.
		/// </summary>
		public void SetRectangle(Rectangle aRect)
		{
			rect = aRect;
			if(designObject != null && designObject is AlfaObjectDef)
			{
				AlfaControlDef ctrl = designObject;
				ctrl.Left = aRect.X;
				ctrl.Top = aRect.Y;
				ctrl.Width = aRect.Width;
				ctrl.Height = aRect.Height;
			}
		}

		/// <summary>
		/// Definition values win over the cache; the cached rectangle is returned only when no
		/// definition is present.
		/// </summary>
		public Rectangle GetControlRectangle()
		{
			Rectangle result = rect;
			if(designObject != null && designObject is AlfaObjectDef)
			{
				AlfaControlDef ctrl = designObject;

				result.X = ctrl.Left;
				result.Y = ctrl.Top;
				result.Width = ctrl.Width;
				result.Height = ctrl.Height;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the model's direct child list from the design children, so the model order
		/// matches this node's Controls after a reorder.
		/// </summary>
		public void SetChildrenControlDefs()
		{
			ControlDef.Controls.Clear();
			for(int i = 0; i < controls.Count; i++) 
			{
				DesignControlDef dCtrl = controls[i];
				ControlDef.Controls.Add(dCtrl.ControlDef);
			}
		}

		/// <summary>
		/// Both "" and "None" mean undocked.
		/// </summary>
		public bool HasDocking
		{
			get
			{
				string dock = ControlDef.Dock;

				return dock != "" && !dock.Equals("None");
			}
		}
		/// <summary>
		/// True only when a caption is set, the control is not docked, and its type does not draw
		/// its own text (for example CheckBox, Button or GroupBox).
		/// </summary>
		public bool HasCaptionControl
		{
			get
			{
				string type = ControlDef.Type;
				string dock = ControlDef.Dock;

				if(!string.IsNullOrEmpty(ControlDef.Caption) && 
					(string.IsNullOrEmpty(dock) || dock.Equals("None")))//do not draw a caption if group-box is docking
				{
					return
						!type.Equals("CheckBox") &&
						!type.Equals("Button") && 
						!type.Equals("RadioButton") && 
						!type.Equals("StaticText") && 
						!type.Equals("GroupBox") && 
						!type.Equals("Icon") && 
						!type.Equals("ValueControl") && 
						!type.Equals("GVText") && 
						!type.Equals("GVPicture") &&
						!type.Equals("WidgetText");
				}
				else
					return false;
					
			}
		}

		#region IComparable Members

		/// <summary>
		/// Orders by the definition's TabIndex; the cast throws InvalidCastException for any other
		/// object type.
		/// </summary>
		public int CompareTo(object anObj)
		{
			DesignControlDef tmp1 = (DesignControlDef)anObj;
			return ControlDef.TabIndex.CompareTo(tmp1.ControlDef.TabIndex);
		}

		/// <summary>
		/// A GroupBox always has a custom height, and the listed single-line editor types never do;
		/// any other type does unless AutoSize is set.
		/// </summary>
		public bool HasCustomHeight
		{
			get
			{
				QuanoLix.AlfaControlDef ctrl = ControlDef;
				if(ctrl == null)
					return false;
				if(ctrl.Type.Equals("GroupBox"))
				{
					return true;
				}
				else
				return 
					!ctrl.Type.Equals("Edit") && 
					!ctrl.Type.Equals("EditSearch") && 
					!ctrl.Type.Equals("RoleEditSearch") && 
					!ctrl.Type.Equals("FileSelector") && 
					!ctrl.Type.Equals("ComboBox") && 
					!ctrl.Type.Equals("CheckedComboBox") && 
					!ctrl.Type.Equals("CheckBox") && 
					!ctrl.Type.Equals("TimePicker") && 
					!ctrl.AutoSize;
			}
		}

		/// <summary>
		/// Takes X and Y from the cached rectangle but width and height from the definition, then
		/// offsets the result and writes it back through SetRectangle. Example: a cache at (10,20),
		/// a 100x30 definition and an offset of (5,-3) give (15,17,100,30) in both.
		/// </summary>
		public void MoveRectangle(Size anOffset)
		{
			rect.Width = Width;
			rect.Height = Height;
			Rectangle tmp1 = Rectangle;
			Rectangle tmp2 = new Rectangle(tmp1.X, tmp1.Y, tmp1.Width, tmp1.Height);
			tmp2.Offset(anOffset.Width, anOffset.Height);
			SetRectangle(tmp2);
		}

		/// <summary>
		/// Throws for the listed input types unless the parent is a GroupBox of SubType "Floating".
		/// A null parent counts as not floating, and every other type passes.
		/// </summary>
		public static void CheckPlaceControlOnCockpit(QuanoLix.AlfaControlDef aParentDef, string aControlType)
		{
			if(aParentDef == null || aParentDef.Type != "GroupBox" || aParentDef.SubType != "Floating")
			{
				switch (aControlType)
				{
					case "Button":
					case "Slider":
					case "Edit":
					case "CheckBox":
					case "ComboBox":
					case "CheckedComboBox":
					case "CheckedListBox":
					case "EditSearch":
					case "RadioButtonGroup":
						throw new AlfaSolutionException(Tr.Translate("This control type is allowed in cockpits only within a group-box of sub-type Floating."));
				}	
			}
		}
		#endregion
	}
}
