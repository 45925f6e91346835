/*
 * Provides the interactive surface of a form designer: a transparent panel over the control panel
 * that turns mouse and keyboard input into selecting, moving, resizing, creating, pasting and
 * tab-ordering design-time controls. Each design control carries its AlfaControlDef in Tag, and
 * every edit is written back into that definition and into its parent's Controls list
 * (AdjustDefGeometry, AdjustDefParent) before CallEvents informs the view designer and marks the
 * document changed. The current gesture is held in the shared operation object: mouse down starts
 * it, mouse move advances it and mouse up finishes it, while selection and curCtrl hold the
 * selected controls and the primary one. Children of table layout panels are not moved in place;
 * their cell indexes are edited and the panel is rebuilt by RescanTableLayoutPanel. Copy and paste
 * pass definitions through the clipboard as view XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using QuanoLix;
using AlfaWin;
using ADIF_Debugger;
using PrideRen;
using ZendeLin;
using BellaTra;
using AlfaCore;
using PrideRen.UIThemes;
using ZendeLin.PropGridDescriptors.UIThemes;
using FlexCel.XlsAdapter;
using FlexCel.Core;

namespace AlfaDesign {
	#region TorlafenViewDesignPanel
	/// <summary>
	/// Summary description for TorlafenViewDesignPanel.
	/// </summary>
	internal class AlfaViewDesignPanel : TransparentPanel {
		/// <summary>
		/// Model source taken from the view designer; its ExpandManager decides the developer-only
		/// toolbar, menu and context entries.
		/// </summary>
		private AlfaCore.AlfaModelSource ms;

		/// <summary>
		/// Private window message codes handled in WndProc: during tab-order mode DMSG_INVALIDATE
		/// starts the repaint timer instead of reaching the base handler, and DMSG_SETIDLEEVENT is
		/// posted by IdleEventHandler to drop or re-add the idle subscription.
		/// </summary>
		public const int DMSG_INVALIDATE = 1124;
		public const int DMSG_SETIDLEEVENT = 1125;

		/// <summary>
		/// One-shot repaint timer: OnTimerEvent invalidates the overlay and stops the timer, so
		/// each Start produces one repaint 50 ms later.
		/// </summary>
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		private AlfaViewDesigner viewDesigner;
		private AlfaViewDesignControlPanel controlPanel;
		/// <summary>
		/// Last mouse position seen by OnMouseMove; a move event at the same point is ignored, so
		/// repeated events without motion do no work.
		/// </summary>
		private Point lastMousePos = new Point(0, 0);

		/// <summary>
		/// Selected controls in selection order; curCtrl is the primary one, the reference for the
		/// align, size and spacing commands and the control reported through CallEvents.
		/// </summary>
		private ArrayList selection = new ArrayList();
		private Control curCtrl;
		/// <summary>
		/// Last control clicked in tab-order mode; the next different control clicked gets this
		/// control's TabIndex plus one.
		/// </summary>
		private Control tabControl;
		/// <summary>
		/// Context menu rebuilt on every right click with entries that fit the clicked control.
		/// </summary>
		private AlfaContextMenu currentContextMenu;

		/// <summary>
		/// State of the gesture in progress (kind, control, start point, rubber band, move
		/// rectangles, tab stops), shared by the mouse handlers, OnPaint and ResetOperation.
		/// </summary>
		private ControlOperation operation = new ControlOperation();

		/// <summary>
		/// Copied into UseStyle of new Panel, FlowPanel and TableLayoutPanel definitions.
		/// </summary>
		internal bool UsePanelStyleByDefault { get; set; }

		/// <summary>
		/// The constructor does not set controlPanel; the ControlPanel property must be assigned
		/// before any input or painting reaches methods that use it.
		/// </summary>
		internal AlfaViewDesignPanel(AlfaViewDesigner aViewDesigner) {
			this.ms = aViewDesigner.ModelSource;
			this.viewDesigner = aViewDesigner;
			this.Dock = DockStyle.Fill;
			timer.Interval = 50;
			timer.Tick += OnTimerEvent;
		}

		/// <summary>
		/// Moves the single selected table-layout child to the cell under the drop point by writing
		/// new ColIndex/RowIndex into its definition and rebuilding the panel. Drops outside the
		/// panel, onto the control's own cell, or onto an occupied cell (which shows a message)
		/// change nothing; the finally block resets the operation and repaints on every path, early
		/// returns included.
		/// </summary>
		protected void MoveTableLayoutChild(Point aPoint) {
			try {
				if (selection.Count != 1) {
					return;
				}

				Control control = operation.Control;
				AlfaDesignTableLayoutPanel tableLayout = (AlfaDesignTableLayoutPanel)control.Parent;

				// The point is taken to screen coordinates to test it against the panel's screen
				// rectangle, then to the panel's client coordinates for the cell lookup, which
				// returns column in X and row in Y.
				aPoint = PointToScreen(aPoint);
				if (!tableLayout.RectangleToScreen(tableLayout.ClientRectangle).Contains(aPoint)) {
					return;
				}

				aPoint = tableLayout.PointToClient(aPoint);
				Point newPos = tableLayout.GetRowColumnFromPoint(aPoint);
				Control cellOccupant = tableLayout.GetControlFromPosition(newPos.X, newPos.Y);
				if (cellOccupant == control) {
					return;
				}

				if (cellOccupant != null) {
					AlfaGui.ShowInfo(Tr.Translate("Cell is already occupied."));
					return;
				}

				AlfaControlDef ctrlDef = (AlfaControlDef)control.Tag;
				ctrlDef.ColIndex = newPos.X;
				ctrlDef.RowIndex = newPos.Y;
				// The control is unselected before the rebuild because RescanTableLayoutPanel
				// disposes the old panel and all its children; afterwards the control is looked up
				// again by its definition in the new panel.
				UnselectControl(control);
				tableLayout = RescanTableLayoutPanel(tableLayout);
				control = FindControlFromDef(tableLayout, ctrlDef);
				if (control != null) {
					SelectControl(control);
				}
			}
			catch (Exception e) {
				// Failures here, for example a parent that is not a table layout panel, are only
				// logged.
				LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
			}
			finally {
				ResetOperation();
				Repaint();
			}
		}

		/// <summary>
		/// Moves given controls.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="toMove"></param>
		protected void MoveControls(ArrayList array, Size toMove) {
			ArrayList childControls = new ArrayList(array.Count);
			for (int i = 0; i < array.Count; i++) {
				childControls.Add(array[i]);
			}

			RemoveChildren(childControls);

			ArrayList toChange = new ArrayList(childControls.Count);
			for (int i = 0; i < childControls.Count; i++) {
				Control ctrl = (Control)childControls[i];
				// CanBeMoved also requires the control to be selected, so unselected entries are
				// skipped.
				if (!CanBeMoved(ctrl)) {
					continue;
				}

				// Positions are stored in screen coordinates because the parent, and so the client
				// coordinate space, changes between the detach and re-attach passes.
				Point ctrlLoc = ctrl.Parent.PointToScreen(ctrl.Location);

				Control label = GetLabel(ctrl);
				Point lblLoc = new Point(0, 0);
				if (label != null) {
					lblLoc = label.Parent.PointToScreen(label.Location);
				}

				DesignControlInfo info = new DesignControlInfo(this, ctrl);
				info.Location = ctrlLoc;
				info.Label = label;
				info.LabelLocation = lblLoc;
				info.OldParent = ctrl.Parent;
				// Snapshot of the old parent's children, used by AdjustZOrder at the end to put
				// the control back into a matching stacking position.
				for (int j = 0; j < ctrl.Parent.Controls.Count; j++) {
					info.OldSiblings.Add(ctrl.Parent.Controls[j]);
				}

				toChange.Add(info);
			}

			// move to new parents
			for (int i = 0; i < toChange.Count; i++) {
				DesignControlInfo dc = (DesignControlInfo)toChange[i];
				// Passing a null parent removes each control and its caption label from the old
				// parent and its definition from the old parent's definition list, so none of them
				// can be hit while drop parents are searched.
				ChangeParent(dc.Control, null, dc.Label);
			}

			for (int i = 0; i < toChange.Count; i++) {
				DesignControlInfo dc = (DesignControlInfo)toChange[i];
				Control ctrl = dc.Control;
				Point ctrlLoc = dc.Location;
				Control label = dc.Label;
				Point lblLoc = dc.LabelLocation;
				Size lblSpace = new Size(0, 9);
				if (label != null) {
					// The label keeps its offset from the control: with the control at screen
					// (120,40) and the label at (20,43) the offset is (100,-3), and the label is
					// later placed 100 pixels left of and 3 pixels below the control's new
					// position.
					lblSpace = new Size(ctrlLoc.X - lblLoc.X, ctrlLoc.Y - lblLoc.Y);
				}

				Point newPos = ctrlLoc;
				newPos.X += toMove.Width;
				newPos.Y += toMove.Height;
				// The drop parent is chosen at the moved control's centre; an 80x20 control moved
				// to screen (300,200) tests the point (340,210).
				Point mid = new Point(newPos.X + ctrl.Width / 2, newPos.Y + ctrl.Height / 2);
				mid = PointToClient(mid);
				Control parent = FindParentControlFromPoint(mid, childControls);
				// A free move never drops into a table layout panel; such a drop is redirected to
				// the top-level control panel.
				if (parent is AlfaDesignTableLayoutPanel) {
					parent = this.controlPanel;
				}

				ChangeParent(ctrl, parent, label);
				dc.NewParent = parent;

				newPos = parent.PointToClient(newPos);
				ctrlLoc = parent.PointToClient(ctrlLoc);
				// Only the control position is snapped; the label keeps its measured offset from
				// the snapped position.
				newPos = AdjustToGrid(newPos);
				ctrl.Location = newPos;
				if (label != null) {
					label.Location = new Point(newPos.X - lblSpace.Width, newPos.Y - lblSpace.Height);
				}

				// The definition receives the new geometry and CallEvents with changed set marks
				// the document modified.
				AdjustDefGeometry(ctrl);
				CallEvents(ctrl, true);
			}

			// at the end we adjust the z-order
			for (int i = 0; i < toChange.Count; i++) {
				((DesignControlInfo)toChange[i]).AdjustZOrder();
			}
		}

		/// <summary>
		/// For views owned by a cockpit, asks DesignControlDef whether the pending control type may
		/// be placed in the given parent's definition; a refusal resets the operation and rethrows,
		/// so the caller shows the message as a warning.
		/// </summary>
		private void CheckOperation(Control aParent) {
			AlfaControlDef ctrlDef = (AlfaControlDef)aParent.Tag;
			if (viewDesigner.ViewDef.OwnerTag is QuanoLix.AlfaObjectCockpitDef) {
				try {
					DesignControlDef.CheckPlaceControlOnCockpit(ctrlDef, operation.ControlType);
				}
				catch (Exception e) {
					ResetOperation();
					throw e;
				}
			}
		}

		/// <summary>
		/// Creates a control instance in the view by using the current design operation.
		/// </summary>
		/// <param name="aPoint"></param>
		protected void CreateControlFromToolbox(Point aPoint) {
			try {
				Control parent = FindParentControlFromPoint(aPoint);
				CheckOperation(parent);
				AlfaControlDef ctrlDef = new AlfaControlDef();
				ctrlDef.Type = operation.ControlType;
				// In expand mode new controls are created with private accessibility.
				if (viewDesigner.DesignManager.ModelSource.ExpandManager.IsExpand) {
					ctrlDef.Accessibility = AlfaAccessibility.Private;
				}

				string buffer = "";
				// A page needs a tab control; when none exists, all top-level controls are saved
				// as XML, deleted, and a new tab control is created, and after the first page
				// exists the saved controls are re-created from that XML.
				if (operation.ControlType == "Page") {
					parent = GetTabControl();
					if (parent == null) {
						ArrayList childs = new ArrayList(controlPanel.Controls.Count);
						for (int i = 0; i < controlPanel.Controls.Count; i++) {
							childs.Add(controlPanel.Controls[i]);
						}

						buffer = ControlsToXml(childs);
						DeleteAllControls();
						AlfaControlDef tabCtrlDef = new AlfaControlDef();
						tabCtrlDef.Type = "Tab";
						tabCtrlDef.Name = GetNewControlName(tabCtrlDef.Type);
						parent = controlPanel.CreateControl(controlPanel, tabCtrlDef);
						AdjustDefParent(parent, null, controlPanel);
					}
				}

				// Sliders start with a commented XmlDef template that can be edited later.
				if (ctrlDef.Type == "Slider") {
					ctrlDef.XmlDef = "<ControlDefinition>" + Environment.NewLine +
						"      <!-- available modes are None, SumLessEqual, SumEqual, Date -->" + Environment.NewLine +
						"   <Slider Mode=\"None\" CompareValue=\"100.0\" NameColumn=\"Name\" ValueColumn=\"Value\"" + Environment.NewLine +
						"      ColorColumn=\"Color\" FromValueColumn=\"FromColumn\" ToValueColumn=\"ToColumn\"" + Environment.NewLine +
						"      UnitColumn=\"Unit\" MinValueColumn=\"MinValue\" MaxValueColumn=\"MaxValue\" StepColumn=\"Step\"" + Environment.NewLine +
						"      EmptyMessage=\"This is the warning message to the user when the slider is empty\">" + Environment.NewLine +
						"      <ItemName NameWidthInPercents=\"30\" />" + Environment.NewLine +
						"   </Slider>" + Environment.NewLine +
						"</ControlDefinition>";
				}

				// The name is the type plus the first unused number, e.g. "Edit3" when Edit1 and
				// Edit2 exist; the caption starts equal to the name.
				ctrlDef.Name = GetNewControlName(operation.ControlType);
				ctrlDef.Caption = ctrlDef.Name;

				if (parent is AlfaDesignTableLayoutPanel) {
					AlfaDesignTableLayoutPanel tblLayout = (AlfaDesignTableLayoutPanel)parent;
					// The drop point is mapped to a cell; a column of -1 means no cell is under
					// the point and creation is abandoned silently, while an occupied cell throws
					// and the message appears through the catch below.
					Point pt = PointToScreen(aPoint);
					pt = tblLayout.PointToClient(pt);
					pt = tblLayout.GetRowColumnFromPoint(pt);
					if (pt.X == -1) {
						operation.Reset();
						return;
					}

					if (tblLayout.IsCellOccupied(pt.X, pt.Y)) {
						operation.Reset();
						throw new Exception(Tr.Translate("Cell is already occupied."));
					}

					// Cell children fill their cell, have no caption and span one row and one
					// column before the scheme styling is applied.
					ctrlDef.Dock = "Fill";
					ctrlDef.Caption = "";
					ctrlDef.ColIndex = pt.X;
					ctrlDef.RowIndex = pt.Y;
					ctrlDef.RowSpan = 1;
					ctrlDef.ColSpan = 1;
					InitTableLayoutCellControl(ctrlDef);
				}

				// other's default initialisation
				switch (operation.ControlType) {
				case "Page":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(25);
					break;

				case "Panel":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.Caption = "";
					ctrlDef.UseStyle = this.UsePanelStyleByDefault;
					break;

				case "FlowPanel":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.Caption = "";
					ctrlDef.UseStyle = this.UsePanelStyleByDefault;
					break;

				case "TableLayoutPanel":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.Caption = "";
					ctrlDef.TableLayout = "3x3";
					ctrlDef.UseStyle = this.UsePanelStyleByDefault;
					break;

				case "GroupBox":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					break;

				case "Edit":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					break;

				case "EditSearch":
				case "RoleEditSearch":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					break;

				case "TimePicker":
					ctrlDef.Width = AdjustToGrid(84);
					ctrlDef.Height = AdjustToGrid(22);
					break;

				case "FileSelector":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					break;
				case "UrlEditor":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					break;

				case "CharacterControl":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					ctrlDef.Caption = "";
					break;

				case "Memo":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(100);
					break;

				// Only the width is given here; the height of static text is left to the
				// definition's default.
				case "StaticText":
					ctrlDef.Width = AdjustToGrid(100);
					break;

				case "WidgetText":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					break;

				case "Icon":
					ctrlDef.SubType = "Icon";
					break;

				case "WidgetPicture":
					ctrlDef.Width = AdjustToGrid(80);
					ctrlDef.Height = AdjustToGrid(80);
					ctrlDef.BgColor = Color.Transparent;
					ctrlDef.Style.SetAllBorders(0, Color.Black);
					ctrlDef.Font.VerAlign = VerAlignment.Center;
					ctrlDef.Font.HorAlign = HorAlignment.Center;
					break;

				case "Picture":
					ctrlDef.Width = AdjustToGrid(80);
					ctrlDef.Height = AdjustToGrid(80);
					ctrlDef.BgColor = Color.WhiteSmoke;
					ctrlDef.Style.SetAllBorders(1, Color.Black);
					break;

				case "EditableComboBox":
				case "ComboBox":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(21);
					break;

				case "RadioButtonGroup":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					break;

				case "CheckedListBox":
				case "ReorderControl":
				case "ListBox":
				case "CheckedReorderControl":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(100);
					break;

				case "CheckedComboBox":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(20);
					break;

				case "CheckBox":
					ctrlDef.Width = AdjustToGrid(100);
					ctrlDef.Height = AdjustToGrid(25);
					break;

				case "Button":
					ctrlDef.Width = AdjustToGrid(50);
					ctrlDef.Height = AdjustToGrid(25);
					break;

				case "Browser":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.Caption = "";
					break;

				case "Tree":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.Caption = "";
					break;

				case "Presentation":
					ctrlDef.Caption = "";
					// A SubType already set is kept, so a Presentation placed in a table cell
					// keeps the "View" subtype that InitTableLayoutCellControl gave it.
					if (ctrlDef.SubType == "") {
						ctrlDef.SubType = "DataSet";
					}

					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.SetDefaultFrame();
					ctrlDef.Caption = "";
					break;

				case "AffinityMatrix":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.Caption = "";
					break;

				case "DataGrid":
				case "GanttDiagram":
				case "DataSet":
				case "Slider":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.SetDefaultFrame();
					ctrlDef.Caption = "";
					break;

				case "LifecycleEditor":
					ctrlDef.Width = AdjustToGrid(812);
					ctrlDef.Height = AdjustToGrid(360);
					ctrlDef.Caption = "";
					break;

				case "SimpleTab":
					ctrlDef.Width = AdjustToGrid(812);
					ctrlDef.Height = AdjustToGrid(360);
					ctrlDef.Caption = "";
					break;

				case "UserItem":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.Caption = "";
					break;

				case "Diagram":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.Caption = "";
					break;

				case "Html":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.SetDefaultFrame();
					ctrlDef.Caption = "";
					break;

				case "ColorLegend":
					ctrlDef.Width = AdjustToGrid(200);
					ctrlDef.Height = AdjustToGrid(200);
					ctrlDef.BgColor = Color.White;
					ctrlDef.FgColor = Color.Black;
					ctrlDef.Caption = "";
					break;

				case "ValueControl":
					// Value controls get their styling from InitValueControl and keep the
					// definition's default size.
					InitValueControl(ctrlDef, parent is AlfaDesignTableLayoutPanel);
					break;

				default:
					// Unknown types clear the definition, which skips the whole creation block
					// below.
					ctrlDef = null;
					break;
				}

				if (ctrlDef != null) {
					Point relative = PointToScreen(aPoint);
					if (parent is AlfaDesignTableLayoutPanel) {
						// For table layouts the definition is appended to the panel's definition
						// and the panel is rebuilt; the new live control is found by definition,
						// and its TabIndex is copied back. The rubber-band size is ignored in this
						// path.
						SelectControl(null);
						((AlfaControlDef)parent.Tag).Controls.Add(ctrlDef);
						parent = RescanTableLayoutPanel(parent);
						Control ctrl = FindControlFromDef(parent, ctrlDef);
						ctrlDef.TabIndex = ctrl.TabIndex;
						SelectControl(ctrl);
						CallEvents(ctrl, true);
						return;
					}

					if (operation.RubberBandDrawn) {
						// When the user dragged a rubber band, its size replaces the default size.
						ctrlDef.Width = operation.RubberBand.Width;
						ctrlDef.Height = operation.RubberBand.Height;
					}

					// The definition's Left/Top are in the chosen parent's client coordinates.
					relative = parent.PointToClient(relative);
					ctrlDef.Left = relative.X;
					ctrlDef.Top = relative.Y;
					Control ctrl2 = controlPanel.CreateControl(parent, ctrlDef);
					if (ctrl2 != null) {
						if (ctrlDef.Type != "Page") {
							// Non-page controls go to the front of their parent's z-order (index
							// 0) and are docked as their definition says.
							SetChildIndex(ctrl2, ctrl2.Parent, 0);
							controlPanel.DockControl(ctrl2, ctrlDef.Dock);
						}
						else {
							// A new page is added last, so selecting the last page shows it.
							AlfaTabControl30 tabCtrl = GetTabControl();
							if (tabCtrl != null) {
								tabCtrl.SelectPage(tabCtrl.PageCount - 1);
							}
						}

						ctrl2.Tag = ctrlDef;
						SelectControl(null);
						// A null old parent only adds the definition to the new parent's list (or
						// the view's list for the control panel), and only when it is not already
						// there.
						AdjustDefParent(ctrl2, null, parent);
						AdjustDefGeometry(ctrl2);
						SelectControl(ctrl2);
						CallEvents(ctrl2, true);
						// Re-creates the controls saved before the tab control was built.
						if (ctrlDef.Type == "Page" && buffer != "") {
							ControlsFromXml(buffer, null);
						}
					}
				}
			}
			catch (Exception e) {
				AlfaGui.ShowWarning(e.Message);
			}
		}

		/// <summary>
		/// Applies the color scheme's caption styling to text, picture and presentation controls
		/// placed in a table cell, then removes the top border for rows after the first and the
		/// left border for columns after the first, so neighbouring cells share one 1-pixel line
		/// instead of two.
		/// </summary>
		public void InitTableLayoutCellControl(AlfaControlDef aCtrlDef) {
			if (aCtrlDef.Type.Equals("StaticText") || aCtrlDef.Type.Equals("WidgetText")) {
				aCtrlDef.Height = 18;
				aCtrlDef.AutoSize = true;
				aCtrlDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionBackColor;
				aCtrlDef.Style.Font.Set(AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont);
				aCtrlDef.Style.Font.HorAlign = HorAlignment.Left;
				aCtrlDef.Style.Font.VerAlign = VerAlignment.Center;
				aCtrlDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
				aCtrlDef.Style.Padding = new AlfaPadding(10, 2, 4, 2);
			}

			if (aCtrlDef.Type.Equals("Icon") || aCtrlDef.Type.Equals("Picture") || aCtrlDef.Type.Equals("WidgetPicture")) {
				aCtrlDef.Height = 26;
				aCtrlDef.AutoSize = false;
				aCtrlDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionBackColor;
				aCtrlDef.Style.Font.Set(AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont);
				aCtrlDef.Style.Font.HorAlign = HorAlignment.Left;
				aCtrlDef.Style.Font.VerAlign = VerAlignment.Center;
				aCtrlDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
				aCtrlDef.Style.Padding = new AlfaPadding(2, 2, 2, 2);
			}

			if (aCtrlDef.Type.Equals("ValueControl")) {
				InitValueControl(aCtrlDef, true);
			}

			if (aCtrlDef.Type.Equals("Presentation")) {
				aCtrlDef.SubType = "View";
				aCtrlDef.Height = 400;
				aCtrlDef.AutoSize = false;
				aCtrlDef.InlineNavigation = true;
				aCtrlDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileCaptionBackColor;
				aCtrlDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
				aCtrlDef.Style.BorderTop.Border = 1;
				aCtrlDef.Style.Padding = new AlfaPadding(1, 0, 1, 1);
				aCtrlDef.ZoomFactor = 1;
			}

			if (aCtrlDef.RowIndex > 0) {
				aCtrlDef.Style.BorderTop.Border = 0;
			}

			if (aCtrlDef.ColIndex > 0) {
				aCtrlDef.Style.BorderLeft.Border = 0;
			}

		}
		/// <summary>
		/// Styles a value control as an 18-pixel, auto-sized property row with scheme colors and a
		/// 1-pixel border; inside a table layout the top border is removed so it joins the cell
		/// above.
		/// </summary>
		private void InitValueControl(AlfaControlDef aCtrlDef, bool aTableLayout) {
			aCtrlDef.SubType = "Property";
			aCtrlDef.Height = 18;
			aCtrlDef.InlineNavigation = true;
			aCtrlDef.AutoSize = true;
			aCtrlDef.ColSpan = 1;
			aCtrlDef.Style.BgColor = AlfaGuiScheme.CurrentScheme.ProfileDSBackColor;
			aCtrlDef.Style.Font.Set(AlfaGuiScheme.CurrentScheme.ProfileDSFont);
			aCtrlDef.Style.Font.HorAlign = HorAlignment.Left;
			aCtrlDef.Style.Font.VerAlign = VerAlignment.Center;
			aCtrlDef.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
			if (aTableLayout) {
				aCtrlDef.Style.BorderTop.Border = 0;
			}

			aCtrlDef.Style.Padding = new AlfaPadding(10, 2, 2, 2);
		}
		/// <summary>
		/// SelectControl(null) clears the selection and curCtrl and reports no current control.
		/// </summary>
		public void ClearSelection() {
			SelectControl(null);
		}

		protected void DeleteSelectedControls() {
			// The selection is copied because DeleteControls removes entries from selection while
			// it works.
			ArrayList toDelete = new ArrayList(selection.Count);
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				toDelete.Add(ctrl);
			}

			DeleteControls(toDelete, true);
		}

		/// <summary>
		/// Deletes the given controls, their nested children and caption labels, and with
		/// bChangeDef removes their definitions from their parents. References to the deleted names
		/// are first dropped from every definition's MasterNames. The caller's list is consumed.
		/// With bChangeDef false, as used by RescanControlType, definitions stay in place.
		/// </summary>
		protected void DeleteControls(ArrayList controls, bool bChangeDef) {
			AlfaControlDefArray ctrlDefs = viewDesigner.ViewDef.GetAllControls();
			for (int i = 0; i < ctrlDefs.Count; i++) {
				for (int j = 0; j < controls.Count; j++) {
					Control ctrl = (Control)controls[j];
					ctrlDefs[i].MasterNames.Remove(((AlfaControlDef)ctrl.Tag).Name);
				}
			}

			// remove containers
			AlfaObjectArray tableContainers = new AlfaObjectArray();
			AlfaPage30 page = null;
			// Scanned from the end: when any page is found, only that page is deleted (through
			// DeleteTabPage) and the other controls in the list are left alone.
			for (int i = controls.Count - 1; i >= 0; i--) {
				Control child = (Control)controls[i];
				if (child is AlfaPage30) {
					page = (AlfaPage30)child;
					break;
				}

				// Table layout parents are remembered so they can be rebuilt after their children
				// are gone.
				if (child.Parent is AlfaDesignTableLayoutPanel && tableContainers.IndexOfObject(child.Parent) == -1) {
					tableContainers.Add(child.Parent);
				}
			}

			if (page != null) {
				DeleteTabPage(page);
			}
			else {
				RemoveChildren(controls);

				Control oldCurCtrl = curCtrl;
				// curCtrl is cleared before deletion so the designer is told there is no current
				// control while controls disappear.
				curCtrl = null;
				if (bChangeDef) {
					CallEvents(curCtrl, false);
				}

				ArrayList deleted = new ArrayList(controls.Count);
				// Works as a queue: each removed control's non-label children are appended, so the
				// whole subtree is detached from the selection and, with bChangeDef, from the
				// definitions.
				while (controls.Count > 0) {
					Control ctrl = (Control)controls[0];
					controls.RemoveAt(0);
					selection.Remove(ctrl);
					deleted.Add(ctrl);
					for (int i = 0; i < ctrl.Controls.Count; i++) {
						Control child = ctrl.Controls[i];
						if (!IsAttachedLabel( child )) {
							controls.Add(child);
						}
					}

					Control label = GetLabel(ctrl);
					if (label != null) {
						label.Parent.Controls.Remove(label);
						deleted.Add(label);
					}

					if (bChangeDef) {
						// Detaches the definition from its parent definition, or from the view
						// when the parent is the control panel.
						AdjustDefParent(ctrl, ctrl.Parent, null);
					}

					if (ctrl.Parent != null) {
						ctrl.Parent.Controls.Remove(ctrl);
					}
				}

				if (oldCurCtrl != null) {
					// The previous primary control stays primary if it survived; otherwise the
					// first remaining selected control, or none, takes its place.
					if (deleted.Contains(oldCurCtrl)) {
						curCtrl = selection.Count > 0 ? (Control)selection[0] : null;
					}
					else {
						curCtrl = oldCurCtrl;
					}
				}

				// Disposal happens only after every removal so no step above touches a disposed
				// control.
				for (int i = 0; i < deleted.Count; i++) {
					((Control)deleted[i]).Dispose();
				}
			}

			for (int i = 0; i < tableContainers.Count; i++) {
				RescanTableLayoutPanel((Control)tableContainers[i]);
			}

			if (bChangeDef) {
				CallEvents(curCtrl, true);
			}

			Repaint();
		}

		protected void DeleteAllControls() {
			// Runs backwards because removing a child shifts the indexes of those after it; every
			// top-level definition is removed from the view.
			SelectControl(null);
			for (int j = controlPanel.Controls.Count - 1; j >= 0; j--) {
				Control ctrl = controlPanel.Controls[j];
				AdjustDefParent(ctrl, controlPanel, null);
				controlPanel.Controls.Remove(ctrl);
				ctrl.Dispose();
			}

			CallEvents(null, true);
		}

		/// <summary>
		/// Removes a page and selects its neighbour; the last remaining page deletes the whole tab
		/// control instead. With three pages, deleting index 2 selects Math.Min(2, 1) = 1.
		/// </summary>
		protected void DeleteTabPage(AlfaPage30 aPage) {
			SelectControl(null);
			CallEvents(null, true);
			AlfaTabControl30 control = aPage.TabControl;
			if (control.PageCount > 1) {
				int index = control.Pages.IndexOf(aPage);
				if (index >= 0) {
					AdjustDefParent(aPage, control, null);
					control.RemovePage(index);
					int next = Math.Min(index, control.PageCount - 1);
					control.SelectPage(next);
				}
			}
			else {
				DeleteTabControl();
			}
		}

		/// <summary>
		/// Removes the first-child tab control from the control panel and its definition from the
		/// view.
		/// </summary>
		protected void DeleteTabControl() {
			AlfaTabControl30 tabControl = GetTabControl();
			if (tabControl != null) {
				AdjustDefParent(tabControl, controlPanel, null);
				controlPanel.Controls.Remove(tabControl);
				tabControl.Dispose();
			}
		}

		/// <summary>
		/// Moves a control and its caption label to a new parent and puts the control in front
		/// (index 0) with the label just behind it; a null parent only detaches both. Controls
		/// whose definition subtype is FloatingPanel are never re-parented. The document is marked
		/// changed at entry even when the parent is unchanged.
		/// </summary>
		protected void ChangeParent(Control aControl, Control aNewParent, Control label) {
			CallEvents(null, true);
			if (aControl.Tag is AlfaControlDef && ((AlfaControlDef)aControl.Tag).SubType == "FloatingPanel") {
				return;
			}

			if (aControl.Parent != aNewParent) {
				// The definition is moved before the live control so the definition tree follows
				// the control tree.
				AdjustDefParent(aControl, aControl.Parent, aNewParent);
				if (aControl.Parent != null) {
					aControl.Parent.Controls.Remove(aControl);
				}

				if (label != null && label.Parent != null) {
					label.Parent.Controls.Remove(label);
				}

				if (aNewParent != null) {
					if (label != null) {
						aNewParent.Controls.Add(label);
					}

					aNewParent.Controls.Add(aControl);
					SetChildIndex(aControl, aNewParent, 0);
				}
			}
		}

		#region Event Handlers
		/// <summary>
		/// Focus is pulled back to the overlay when a design control is entered, so keys reach this
		/// panel rather than the control.
		/// </summary>
		internal void ControlsEnterEventHandler(object aSender, EventArgs e) {
			this.Focus();
		}

		/// <summary>
		/// When a design control beneath repaints, the overlay invalidates the same area so
		/// selection frames and tab labels are drawn again on top.
		/// </summary>
		internal void ControlsPaintEventHandler(object sender, PaintEventArgs e) {
			Control ctrl = (Control)sender;
			Rectangle r = ctrl.RectangleToScreen(ctrl.ClientRectangle);
			r = RectangleToClient(r);
			Invalidate(r);
		}

		internal void ControlInvalidateEventHandler(object sender, InvalidateEventArgs e) {
		}

		/// <summary>
		/// Fires once per timer start: one full invalidate, then the timer stops.
		/// </summary>
		private void OnTimerEvent(object sender, EventArgs myEventArgs) {
			this.Invalidate();
			timer.Stop();
		}

		/// <summary>
		/// Idle handling is tied to the window handle's lifetime: subscribed on create,
		/// unsubscribed on destroy.
		/// </summary>
		internal void HandleCreatedEventHandler(object sender, EventArgs e) {
			Application.Idle += IdleEventHandler;
		}

		internal void HandleDestroyedEventHandler(object sender, EventArgs e) {
			Application.Idle -= IdleEventHandler;
		}

		/// <summary>
		/// During tab-order mode each idle pass repaints the overlay. The posted DMSG_SETIDLEEVENT
		/// with wParam 0 makes WndProc drop this subscription, so the handler runs once per
		/// subscription.
		/// </summary>
		internal void IdleEventHandler(object sender, EventArgs e) {
			if (operation.Operation == ViewDesignOperation.TabOrder) {
				Invalidate();
			}

			AlfaWin32.PostMessageA(this.Handle, DMSG_SETIDLEEVENT, 0, 0);
		}

		internal void PaintTimerCallBack(object state) {
		}
		#endregion

		#region Properties

		internal AlfaViewDesignControlPanel ControlPanel {
			get { return controlPanel; }
			set { controlPanel = value; }
		}

		/// <summary>
		/// Definition of the primary selected control, or null when there is none or its Tag is not
		/// a definition (the cast failure is logged).
		/// </summary>
		internal AlfaControlDef CurrentControlDef {
			get {
				if (curCtrl == null) {
					return null;
				}

				try {
					return (AlfaControlDef)curCtrl.Tag;
				}
				catch (Exception e) {
					LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
				}

				return null;
			}
		}
		#endregion

		protected override void WndProc(ref Message m) {
			int msg = (Int32)m.Msg;
			// Messages with a case below do not reach the base WndProc; only the default branch
			// forwards.
			switch (msg) {
				// WM_GETDLGCODE: ask for arrow and tab keys
				case 135:
					// 3 combines the arrow-key and tab-key request flags of WM_GETDLGCODE, so
					// arrows and Tab arrive as key events here.
					m.Result = (IntPtr)3;
					return;

				case (int)DMSG_INVALIDATE:
					if (operation.Operation == ViewDesignOperation.TabOrder) {
						// to be sure we repaint all after some time, even if Idle() was not called
						timer.Start();
						return;
					}
					// Outside tab-order mode the message is simply swallowed.
					break;

				// posted from the idle event handler
				case (int)DMSG_SETIDLEEVENT:
					// wParam 1 re-subscribes the idle handler, but only in tab-order mode; wParam
					// 0 unsubscribes it.
					if (m.WParam.ToInt32() == 1 && operation.Operation == ViewDesignOperation.TabOrder) {
						Application.Idle += IdleEventHandler;
					}

					if (m.WParam.ToInt32() == 0) {
						Application.Idle -= IdleEventHandler;
						return;
					}

					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// In tab-order mode paints the hovered control's frame without grab handles and a
		/// tab-index label on every tab stop; otherwise paints a frame for each selected control,
		/// with grab handles except on time pickers.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (operation.Operation == ViewDesignOperation.TabOrder) {
				if (operation.Control != null) {
					DrawSelectedItem(e.Graphics, operation.Control, false);
				}

				for (int i = 0; i < operation.TabStopControls.Count; i++) {
					TabStopControl c = (TabStopControl)operation.TabStopControls[i];
					string str = GetTabOrderLabelString(c.Control);
					DrawTabIndexLabel(e.Graphics, c, str);
				}
			}
			else {
				for (int i = 0; i < selection.Count; i++) {
					Control c = selection[i] as Control;
					bool bGrabHandles = !( c is AlfaDesignTimePicker);
					DrawSelectedItem(e.Graphics, c, bGrabHandles);
				}
			}
		}

		/// <summary>
		/// Escape cancels the current gesture; Tab moves the selection to the next control in tab
		/// order; F6 enters tab-order mode when the operation is the enum's zero value and leaves
		/// it when already in tab-order mode. Other keys go to the base key handling.
		/// </summary>
		internal void ProcessKeyDown(KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Escape:
					ResetOperation();
					Repaint();
					break;

				case Keys.Tab:
					TabKeyPressed();
					break;

				case Keys.F6:
					if (operation.Operation == 0) {
						StartTabOrderOperation();
					}
					else if (operation.Operation == ViewDesignOperation.TabOrder) {
						operation.Reset();
						Repaint();
					}

					break;

				default:
					base.OnKeyDown(e);
					break;
			}
		}

		/// <summary>
		/// Starts a gesture from a mouse press. With no operation pending, GetOperationFromPoint
		/// decides between move, resize and selection; in tab-order, create and paste modes the
		/// click serves that mode. The right button builds a context menu. Every started gesture
		/// clips the cursor to a suitable rectangle so the drag cannot leave it.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {

			viewDesigner.Focus();
			Point aPoint = new Point(e.X, e.Y);
			if (e.Button == MouseButtons.Left) {
				if (this.operation.Operation == ViewDesignOperation.None) {
					Control ctrl = null;
					ViewDesignOperation op = GetOperationFromPoint(aPoint, ref ctrl);
					if (op == ViewDesignOperation.Move || IsSizeOperation(op)) {
						if (ctrl != null) {
							// A move selects the control and clips the cursor to the visible tab
							// page, or to the overlay when there are no pages.
							if (op == ViewDesignOperation.Move) {
								SelectControl(ctrl);
								operation.Operation = op;
								operation.Control = ctrl;
								operation.StartPosition = aPoint;
								AlfaPage30 page = GetCurrenTabPage();
								if (page != null) {
									Cursor.Clip = page.RectangleToScreen(page.ClientRectangle);
								}
								else {
									Cursor.Clip = RectangleToScreen(this.ClientRectangle);
								}

								return;
							}
							else if (IsSizeOperation(op)) {
								// A resize clips the cursor to the control's parent so the edge
								// cannot be dragged outside it.
								operation.Operation = op;
								operation.Control = ctrl;
								if (ctrl != null) {
									Cursor.Clip = ctrl.Parent.RectangleToScreen(ctrl.Parent.ClientRectangle);
								}
								else {
									Cursor.Clip = RectangleToScreen(this.ClientRectangle);
								}

								Repaint();
								return;
							}
						}
					}
					else if (op == ViewDesignOperation.Select) {
						SetSelection(e);
						// Clicks on a tab header only select; a rubber band starts only inside
						// page space, clipped to the clicked control when there is one.
						if (!PointInTabSpace(aPoint)) {
							operation.Operation = ViewDesignOperation.Select;
							operation.Control = ctrl;
							operation.StartPosition = aPoint;
							if (ctrl != null && !(ctrl is AlfaTabControl30)) {
								Cursor.Clip = ctrl.RectangleToScreen(ctrl.ClientRectangle);
							}
							else {
								AlfaPage30 page = GetCurrenTabPage();
								if (page != null) {
									Cursor.Clip = page.RectangleToScreen(page.ClientRectangle);
								}
								else {
									Cursor.Clip = RectangleToScreen(this.ClientRectangle);
								}
							}
						}

						return;
					}
				}

				if (this.operation.Operation == ViewDesignOperation.TabOrder) {
					// In tab-order mode a click assigns a tab index to the control under the
					// point; pages and tab controls are ignored.
					Point pt = PointToScreen(aPoint);
					Control ctrl = FindControlAtPoint(controlPanel, pt);
					if (ctrl != null && IsAlfaControl(ctrl) && !(ctrl is AlfaPage30) && !(ctrl is AlfaTabControl30)) {
						if (ctrl.Parent is AlfaDesignTableLayoutPanel) {
							Point pti = new Point(ctrl.Parent.Left, ctrl.Parent.Top);
							pti = PointToScreen(pti);
							// A click in the 30 by 30 area at the table layout's top-left targets
							// the table layout panel itself rather than the cell child under the
							// point.
							if (pt.X >= pti.X && pt.X <= pti.X + 30 && pt.Y >= pti.Y && pt.Y <= pti.Y + 30) {
								ctrl = ctrl.Parent;
							}
						}

						SetControlOperationTabIndex(ctrl);
					}

					return;
				}
				else if (this.operation.Operation == ViewDesignOperation.Create) {
					// Create becomes Creating; the rubber band is drawn in OnMouseMove and the
					// control is created on mouse up from the snapped start position.
					this.operation.Operation = ViewDesignOperation.Creating;
					SelectControl(null);
					Point pt = PointToScreen(aPoint);
					Control ctrl = FindControlAtPoint(controlPanel, pt);
					operation.StartPosition = AdjustToGrid(aPoint);
					if (CanHaveChildren(ctrl)) {
						operation.Control = ctrl;
						Cursor.Clip = ctrl.RectangleToScreen(ctrl.ClientRectangle);
					}
					else {
						Cursor.Clip = RectangleToScreen(this.ClientRectangle);
					}
				}
				else if (operation.Operation == ViewDesignOperation.Paste) {
					// Paste places the clipboard content at the snapped point, only when a
					// container is under it.
					SelectControl(null);
					aPoint = AdjustToGrid(aPoint);
					Point pt = PointToScreen(aPoint);
					Control ctrl = FindControlAtPoint(controlPanel, pt);
					if (!CanHaveChildren(ctrl)) {
						return;
					}

					DesignControlInfo info = new DesignControlInfo(this, ctrl);
					info.Location = pt;
					Paste(info);
				}

				// Reached after create and paste clicks and after clicks that started no gesture;
				// the control under the point becomes selected.
				SetSelection(e);
			}

			if (e.Button == MouseButtons.Right) {
				Point aLocation = PointToScreen(aPoint);
				Control aControl = FindControlAtPoint(controlPanel, aLocation);
				if (aControl == null) {
					return;
				}

				currentContextMenu = new AlfaContextMenu();
				// Tab move entries appear only with more than one page and a click that resolves
				// to a page index; a click on another tab's header first selects that tab.
				if (aControl is AlfaPage30) {
					AlfaTabControl30 tabCtrl = GetTabControl();
					if (tabCtrl != null && tabCtrl.PageCount > 1) {
						Point pt = tabCtrl.PointToClient(aLocation);
						int index = tabCtrl.PageIndexByPoint(pt);
						if (index >= 0) {
							ResetOperation();
							if (!tabCtrl.PointInPageSpace(pt) && tabCtrl.selectedPage != index) {
								SelectControl(null);
								tabCtrl.SelectPage(index);
							}

							// move tab left
							if (tabCtrl.selectedPage > 0) {
								// The entry's Tag is the page at the clicked index; "move left" is
								// offered unless the selected page is first, "move right" unless
								// it is last.
								AlfaUniEntry entry = new AlfaUniEntry("moveTabLeft", Tr.Translate("Move Tab Left"), null, false);
								entry.Tag = tabCtrl.FindPageByIndex(index);
								entry.Handler += this.CmMoveTabLeft;
								currentContextMenu.AddEntry(entry);
							}

							// move tab right
							if (tabCtrl.selectedPage < tabCtrl.PageCount - 1) {
								AlfaUniEntry entry = new AlfaUniEntry("moveTabRight", Tr.Translate("Move Tab Right"), null, false);
								entry.Tag = tabCtrl.FindPageByIndex(index);
								entry.Handler += this.CmMoveTabRight;
								currentContextMenu.AddEntry(entry);
							}

						}
					}
				}

				if (aControl.Tag is AlfaControlDef) {
					AlfaControlDef ctrlDef = (AlfaControlDef)aControl.Tag;
					// Clipboard entries carry the clicked control and the screen point, so a paste
					// from the menu lands in that control at that point.
					DesignControlInfo info = new DesignControlInfo(this, aControl);
					info.Location = aLocation;
					AlfaUniEntry entry;
					entry = AlfaMenuManager.CreatePasteEntry();
					entry.Tag = info;
					entry.Handler += this.CmPaste;
					entry.Enabler += this.CePaste;
					currentContextMenu.AddEntry(entry);
					entry = AlfaMenuManager.CreateCopyEntry();
					entry.Tag = info;
					entry.Handler += this.CmCopy;
					entry.Enabler += this.CeCopy;
					currentContextMenu.AddEntry(entry);
					entry = AlfaMenuManager.CreateCutEntry();
					entry.Tag = info;
					entry.Handler += this.CmCut;
					entry.Enabler += this.CeCut;
					currentContextMenu.AddEntry(entry);
					entry = AlfaMenuManager.CreateDeleteEntry();
					entry.Tag = info;
					entry.Handler += this.CmDelete;
					entry.Enabler += this.CeDelete;
					currentContextMenu.AddEntry(entry);
					currentContextMenu.AddSeparator();
					// The border command is offered only when the clicked control is selected, and
					// applies to the whole selection.
					if (selection != null && selection.Contains(aControl)) {
						entry = new AlfaUniEntry("CmSetAllBorders", Tr.Translate("Set Borders for All Child Controls"), null, false);
                        entry.Handler += this.CmSetAllBorders;
						currentContextMenu.AddEntry(entry);
					}

					AlfaControlDef parentCtrlDef = null;
					if (aControl.Parent != null && aControl.Parent.Tag is AlfaControlDef) {
						parentCtrlDef = (AlfaControlDef)aControl.Parent.Tag;
					}

					// Row and column commands appear for a table layout panel and for any child of
					// one; CmTableLayoutOperation resolves the cell from the stored location.
					if (ctrlDef.IsTableLayoutPanel || (parentCtrlDef != null && parentCtrlDef.IsTableLayoutPanel)) {
						currentContextMenu.AddSeparator();
						entry = new AlfaUniEntry("CmAddColumnRight", Tr.Translate("Add Column Right"), null, false);
						entry.Tag = info;
						entry.Handler += this.CmTableLayoutOperation;
						currentContextMenu.AddEntry(entry);
						entry = new AlfaUniEntry("CmAddColumnLeft", Tr.Translate("Add Column Left"), null, false);
						entry.Tag = info;
						entry.Handler += this.CmTableLayoutOperation;
						currentContextMenu.AddEntry(entry);
						entry = new AlfaUniEntry("CmAddRowUp", Tr.Translate("Add Row Up"), null, false);
						entry.Tag = info;
						entry.Handler += this.CmTableLayoutOperation;
						currentContextMenu.AddEntry(entry);
						entry = new AlfaUniEntry("CmAddRowDown", Tr.Translate("Add Row Down"), null, false);
						entry.Tag = info;
						entry.Handler += this.CmTableLayoutOperation;
						currentContextMenu.AddEntry(entry);
						entry = new AlfaUniEntry("CmRemoveColumn", Tr.Translate("Remove Column"), null, false);
						entry.Tag = info;
						entry.Handler += this.CmTableLayoutOperation;
						currentContextMenu.AddEntry(entry);
						entry = new AlfaUniEntry("CmRemoveRow", Tr.Translate("Remove Row"), null, false);
						entry.Tag = info;
						entry.Handler += this.CmTableLayoutOperation;
						currentContextMenu.AddEntry(entry);
					}
				}

				if (this.CurrentControlDef != null && this.CurrentControlDef.Source != "") {
					Point aux1 = new Point(curCtrl.Left, curCtrl.Top);
					Point aux2 = new Point(curCtrl.Right, curCtrl.Bottom);
					aux1 = curCtrl.PointToScreen(aux1);
					aux2 = curCtrl.PointToScreen(aux2);
					aux1 = PointToClient(aux1);
					aux2 = PointToClient(aux2);
					// The jump to a presentation source is developer-only and requires the click
					// to fall inside the computed bounds of the primary control, whose definition
					// has a non-empty Source.
					if (e.X >= aux1.X && e.X <= aux2.X && e.Y >= aux1.Y && e.Y <= aux2.Y && ms.ExpandManager.IsDeveloper) {
						string strAux = Tr.Translate(string.Format("Go to the presentation object {0}", this.CurrentControlDef.Source));
						AlfaUniEntry AlfaUniEntrygotoSourceDefinition = new AlfaUniEntry("goToSourceDefinition", strAux, null, false);
						AlfaUniEntrygotoSourceDefinition.Tag = this.CurrentControlDef;
                        AlfaUniEntrygotoSourceDefinition.Handler += this.CmGoToSourceDef;
						currentContextMenu.AddEntry(AlfaUniEntrygotoSourceDefinition);
					}
				}

				// A menu with no entries is not shown.
				if (currentContextMenu != null && currentContextMenu.Entries.Count > 0) {
					currentContextMenu.Show(this, new Point(e.X, e.Y));
				}
			}
		}

		/// <summary>
		/// Finishes the gesture started in OnMouseDown. Resizes report the change; tab-order clicks
		/// need nothing here; moves, rubber-band selections and creations are completed, then the
		/// operation is reset and everything repainted.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				if (IsSizeOperation(this.operation.Operation)) {
					CallEvents(this.operation.Control, true);
					ResetOperation();
					Repaint();
				}
				else if (this.operation.Operation == ViewDesignOperation.TabOrder) { }
				else {
					Point aPoint = new Point(e.X, e.Y);
					if (this.operation.Operation == ViewDesignOperation.Move) {
						if (this.operation.MovePatternDrawn) {
							HideMovePatterns();
						}

						// The raw mouse delta since the press; MoveControls snaps the resulting
						// positions, not the delta.
						Size toMove = new Size(aPoint.X - this.operation.StartPosition.X, aPoint.Y - this.operation.StartPosition.Y);
						if (selection.Count == 1 && ((Control)selection[0]).Parent is AlfaDesignTableLayoutPanel) {
							// A lone table-layout child is moved between cells;
							// MoveTableLayoutChild resets the operation itself, so this path
							// returns at once.
							MoveTableLayoutChild(aPoint);
							return;
						}

						// Tiny drags do nothing: with a grid of 8 a delta of (5,3) snaps to (0,0)
						// and no control moves, while (10,0) snaps to (8,0) and the move goes
						// ahead.
						if (this.AdjustToGrid(toMove.Width) != 0 || AdjustToGrid(toMove.Height) != 0) {
							ArrayList toMoveCtrlsList = new ArrayList(selection.Count);
							for (int i = 0; i < selection.Count; i++) {
								Control aControl = (Control)selection[i];
								if (CanBeMoved(aControl)) {
									toMoveCtrlsList.Add(selection[i]);
								}
							}

							MoveControls(toMoveCtrlsList, toMove);
						}
					}

					if (this.operation.Operation == ViewDesignOperation.Select) {
						if (this.operation.RubberBandDrawn) {
							// The band was drawn in XOR mode, so drawing it again erases it.
							DrawReversibleFrame(this.operation.RubberBand, this.BackColor, FrameStyle.Dashed);
						}

						// Controls whose screen bounds intersect the band are collected from the
						// container where the drag began, or from the top level when it began on
						// empty space.
						ArrayList resulting = new ArrayList();
						if (this.operation.Control != null) {
							for (int i = 0; i < this.operation.Control.Controls.Count; i++) {
								Control aControl = this.operation.Control.Controls[i];
								Rectangle aux = aControl.Parent.RectangleToScreen(aControl.Bounds);
								if (this.operation.RubberBand.IntersectsWith(aux)) {
									resulting.Add(aControl);
								}
							}
						}
						else {
							for (int i = 0; i < this.controlPanel.Controls.Count; i++) {
								Control aControl = this.controlPanel.Controls[i];
								Rectangle aux = aControl.Parent.RectangleToScreen(aControl.Bounds);
								if (this.operation.RubberBand.IntersectsWith(aux)) {
									resulting.Add(aControl);
								}
							}
						}

						if (this.operation.Control != null && resulting.Count > 0) {
							// When the band hit children, the container in which it began is
							// dropped from the selection so only the children remain selected.
							UnselectControl(operation.Control);
						}

						this.SelectControls(resulting);
					}

					if (this.operation.Operation == ViewDesignOperation.Creating) {
						if (this.operation.RubberBandDrawn) {
							DrawReversibleFrame(this.operation.RubberBand, this.BackColor, FrameStyle.Thick);
						}

						// The rubber band, if any, supplies the size and the snapped start point
						// the position of the new control.
						this.CreateControlFromToolbox(AdjustToGrid(this.operation.StartPosition));
					}

					this.ResetOperation();
					this.Repaint();
				}
			}
		}

		/// <summary>
		/// Drives the gesture in progress: tracks the hovered control in tab-order mode, updates
		/// the cursor when idle, and forwards to the move, size, select and create helpers. Move,
		/// size and select are cancelled when the left button is no longer held, for example after
		/// a release outside the window.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			Point aPoint = new Point(e.X, e.Y);
			if (lastMousePos.Equals(aPoint)) {
				return;
			}

			lastMousePos = aPoint;
			if (operation.Operation == ViewDesignOperation.TabOrder) {
				Control ctrl = FindControlAtPoint(controlPanel, PointToScreen(aPoint));
				// Hovering the control panel, a page or a caption label clears the hover frame;
				// any other control becomes the hovered one.
				if (ctrl != controlPanel && !(ctrl is AlfaPage30) && !IsAttachedLabel(ctrl)) {
					if (operation.Control != ctrl) {
						Region frameRegion1 = new Region(new Rectangle(0, 0, 0, 0));
						if (operation.Control != null) {
							frameRegion1 = GetSelFrameRegion(operation.Control);
						}

						Region frameRegion2 = GetSelFrameRegion(ctrl);
						operation.Control = ctrl;
						// Only the old and new frame rings are invalidated, in both the control
						// panel and the overlay, and updated at once so the frame follows the
						// mouse without a full repaint.
						controlPanel.Invalidate(frameRegion1, true);
						controlPanel.Invalidate(frameRegion2, true);
						controlPanel.Update();
						this.Invalidate(frameRegion1, true);
						this.Invalidate(frameRegion2, true);
						frameRegion1.Dispose();
						frameRegion2.Dispose();
						Update();
					}
				}
				else {
					if (operation.Control != null) {
						Region frameRegion1 = GetSelFrameRegion(operation.Control);
						operation.Control = null;
						controlPanel.Invalidate(frameRegion1, true);
						controlPanel.Update();
						this.Invalidate(frameRegion1, true);
						frameRegion1.Dispose();
						Update();
					}
				}

				return;
			}

			if (operation.Operation == ViewDesignOperation.None) {
				Control ctrl = null;
				ViewDesignOperation newOp = GetOperationFromPoint(aPoint, ref ctrl);
				Cursor = GetOperationCursor(newOp);
				return;
			}

			if (operation.Operation == ViewDesignOperation.Move) {
				if (e.Button != MouseButtons.Left) {
					ResetOperation();
					return;
				}

				MoveOperation(aPoint);
				return;
			}

			if (IsSizeOperation(operation.Operation)) {
				if (e.Button != MouseButtons.Left) {
					ResetOperation();
					return;
				}

				SizeOperation(aPoint);
				return;
			}

			if (operation.Operation == ViewDesignOperation.Select) {
				if (e.Button != MouseButtons.Left) {
					ResetOperation();
					return;
				}

				SelectOperation(aPoint);
				return;
			}

			if (operation.Operation == ViewDesignOperation.Creating) {
				CreateOperation(AdjustToGrid(aPoint));
				return;
			}

			Cursor = GetOperationCursor(operation.Operation);
		}

		protected override void OnMouseHover(EventArgs e) {
		}

		/// <summary>
		/// Owners for which the designer is available without developer rights: reports, selectors,
		/// cockpits and public views.
		/// </summary>
		private bool AllowInDesignLight() {
			return(this.viewDesigner.ViewDef.OwnerTag is AlfaReport
				|| this.viewDesigner.ViewDef.OwnerTag is AlfaSelectorDef ||
			this.viewDesigner.ViewDef.OwnerTag is AlfaObjectCockpitDef || this.viewDesigner.ViewDef.IsPublic);
		}
		/// <summary>
		/// Adds the toolbar with the debug, common and copy buttons minus breakpoints and release;
		/// non-developers get it only for the owners allowed by AllowInDesignLight.
		/// </summary>
		internal void SetToolBar() {
			if (!ms.ExpandManager.IsDeveloper && !AllowInDesignLight()) {
				return;
			}

			AlfaDesignMenuTemplate menuTemplate = new AlfaDesignMenuTemplate();
			// only copy, cut and paste tool bar buttons
			menuTemplate.ButtonTypes = DesignButtonType.Debug | DesignButtonType.Common | DesignButtonType.Copy;
			// Clears the bits added by the combined flags above.
			menuTemplate.ButtonTypes = menuTemplate.ButtonTypes & ~DesignButtonType.BreakPoints;
			menuTemplate.ButtonTypes = menuTemplate.ButtonTypes & ~DesignButtonType.Release;

			ToolStrip toolBar = menuTemplate.GetToolStrip();
			for (int i = 0; i < toolBar.Items.Count; i++) {
				AlfaDesignToolButton aButton = (AlfaDesignToolButton)toolBar.Items[i];
				aButton.DesignWindow = this.viewDesigner;
				aButton.Enabler += MenuItemEnabler;
				aButton.Click += MenuItemExecutor;
			}

			this.viewDesigner.DesignManager.AddToolBar1(toolBar);
		}

		internal void RemoveToolBar() {
			this.viewDesigner.DesignManager.RemoveToolBar1(this.viewDesigner);
		}

		/// <summary>
		/// Builds the designer menu: the template's menus with clipboard handlers, plus a Format
		/// menu for alignment, spacing, sizing, grid, tab order and default spacing. In expand mode
		/// without an allowed owner it returns before any menu is added.
		/// </summary>
		internal void SetMenu() {
			AlfaDesignMenuTemplate menuTemplate = new AlfaDesignMenuTemplate();
			if (viewDesigner.DesignManager.ModelSource.ExpandManager.IsExpand && !this.AllowInDesignLight()) {
				menuTemplate.ButtonTypes = DesignButtonType.None;
				return;
			}

			menuTemplate.ButtonTypes = DesignButtonType.Debug | DesignButtonType.Common | DesignButtonType.Copy;
			menuTemplate.ButtonTypes = menuTemplate.ButtonTypes & ~DesignButtonType.BreakPoints;
			menuTemplate.ButtonTypes = menuTemplate.ButtonTypes & ~DesignButtonType.Release;

			MenuStrip menu = menuTemplate.GetMenuStrip();
			AlfaDesignMenuItem item = null;
			for (int i = 0; i < menu.Items.Count; i++) {
				item = (AlfaDesignMenuItem)menu.Items[i];
				item.DesignWindow = viewDesigner;
				for (int j = 0; j < item.DropDownItems.Count; j++) {
					AlfaDesignMenuItem it = (AlfaDesignMenuItem)item.DropDownItems[j];
					it.DesignWindow = viewDesigner;
					it.Enabler += MenuItemEnabler;
					it.Click += MenuItemExecutor;
				}
			}

			item = new AlfaDesignMenuItem("FormatViewDesigner", Tr.Translate("Format"), viewDesigner);
			menu.Items.Add(item);

			AlfaDesignMenuItem subItem;
			subItem = item.CreateSubItem("AlignLeft", Tr.Translate("Align Left"));
			subItem.Enabler += ActionAlignEnable;
			subItem.Click += ActionAlignLeft;
			subItem = item.CreateSubItem("AlignRight", Tr.Translate("Align Right"));
			subItem.Enabler += ActionAlignEnable;
			subItem.Click += ActionAlignRight;
			subItem = item.CreateSubItem("AlignTop", Tr.Translate("Align Top"));
			subItem.Enabler += ActionAlignEnable;
			subItem.Click += ActionAlignTop;
			subItem = item.CreateSubItem("AlignBottom", Tr.Translate("Align Bottom"));
			subItem.Enabler += ActionAlignEnable;
			subItem.Click += ActionAlignBottom;
			subItem = item.CreateSubItem("AlignCenterHor", Tr.Translate("Align Center"));
			subItem.Enabler += ActionAlignEnable;
			subItem.Click += ActionAlignCenterHor;
			subItem = item.CreateSubItem("AlignCenterVer", Tr.Translate("Align Middle"));
			subItem.Enabler += ActionAlignEnable;
			subItem.Click += ActionAlignCenterVert;
			item.CreateSeparator();

			subItem = item.CreateSubItem("SpaceEqualVer", Tr.Translate("Make Vertical Spacing Equal"));
			subItem.Enabler += ActionSpaceEnable;
			subItem.Click += ActionSpaceVert;
			subItem = item.CreateSubItem("SpaceEqualHor", Tr.Translate("Make Horizontal Spacing Equal"));
			subItem.Enabler += ActionSpaceEnable;
			subItem.Click += ActionSpaceHor;
			item.CreateSeparator();

			subItem = item.CreateSubItem("WidthEqual", Tr.Translate("Make Widths Equal"));
			subItem.Enabler += ActionSizeEnable;
			subItem.Click += ActionSizeHor;
			subItem = item.CreateSubItem("HeightEqual", Tr.Translate("Make Heights Equal"));
			subItem.Enabler += ActionSizeEnable;
			subItem.Click += ActionSizeVert;
			item.CreateSeparator();

			subItem = item.CreateSubItem("SnapToGrid", Tr.Translate("Snap to Grid"));
			subItem.Enabler += ActionSnapToGridEnable;
			subItem.Click += ActionSnapToGrid;
			subItem = item.CreateSubItem("GridSize", Tr.Translate("Grid Size...") );
			subItem.Enabler += ActionGridSizeEnable;
			subItem.Click += ActionGridSize;
			item.CreateSeparator();

			subItem = item.CreateSubItem("TabOrder", Tr.Translate("Define Tab Order"));
			subItem.Enabler += ActionSetTabOrderEnable;
			subItem.Click += ActionSetTabOrder;
			item.CreateSeparator();

			subItem = item.CreateSubItem("RepairLayout1", Tr.Translate("Set Default Spacing"));
			subItem.Enabler += ActionRepareLayoutEnable;
			subItem.Click += ActionRepairLayout1;

			viewDesigner.DesignManager.AddMenu(menu);
		}

		internal void RemoveMenu() {
			viewDesigner.DesignManager.RemoveMenu(viewDesigner);
		}

		/// <summary>
		/// Toolbar buttons and menu items use different names for the same command, so both names
		/// map to one enabler.
		/// </summary>
		private void MenuItemEnabler(ToolStripItem anItem) {
			switch (anItem.Name) {
				case "Delete":
				case "deleteMenuItem":
					ActionDeleteEnable(anItem);
					break;

				case "Cut":
				case "cutMenuItem":
					ActionCutEnable(anItem);
					break;

				case "Copy":
				case "copyMenuItem":
					ActionCopyEnable(anItem);
					break;

				case "Paste":
				case "pasteMenuItem":
					ActionPasteEnable(anItem);
					break;
			}
		}

		private void MenuItemExecutor(object sender, EventArgs arg) {
			ToolStripItem anItem = (ToolStripItem)sender;
			switch (anItem.Name) {
				case "Delete":
				case "deleteMenuItem":
					ActionDelete(anItem);
					break;

				case "Cut":
				case "cutMenuItem":
					ActionCut(anItem);
					break;

				case "Copy":
				case "copyMenuItem":
					ActionCopy(anItem);
					break;

				case "Paste":
				case "pasteMenuItem":
					// Paste only arms the Paste operation; the content is inserted on the next
					// left click, at the clicked point.
					StartActionPaste(anItem);
					break;
			}
		}

		/// <summary>
		/// Toolbox handler: the item's name is the control type to create, and the "Pointer" item
		/// cancels creation.
		/// </summary>
		public void DesignItemSelected(object sender, EventArgs args) {
			ToolStripItem anItem = (ToolStripItem)sender;

			this.operation.Operation = ViewDesignOperation.Create;
			if (anItem.Name == "Pointer") {
				this.operation.Operation = ViewDesignOperation.None;
			}
			else {
				this.operation.ControlType = anItem.Name;
			}

			this.Cursor = GetOperationCursor(this.operation.Operation);
		}

		// ///////////////////////////////////////
		// MENU COMMANDS
		// ///////////////////////////////////////

		protected void ActionDelete(ToolStripItem anItem) {
			DeleteSelectedControls();
		}

		/// <summary>
		/// Delete is enabled when at least one selected control is not a tab control.
		/// </summary>
		protected void ActionDeleteEnable(ToolStripItem anItem) {
			bool bEnable = false;
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (CanBeDeleted(ctrl)) {
					bEnable = true;
					break;
				}
			}

			anItem.Enabled = bEnable;
		}

		protected void ActionCut(ToolStripItem anItem) {
			CopySelectedControls();
			DeleteSelectedControls();
		}

		protected void ActionCutEnable(ToolStripItem anItem) {
			bool bEnable = false;
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (CanBeDeleted(ctrl)) {
					bEnable = true;
					break;
				}
			}

			anItem.Enabled = bEnable;
		}

		protected void ActionCopy(ToolStripItem anItem) {
			CopySelectedControls();
		}

		protected void ActionCopyEnable(ToolStripItem anItem) {
			anItem.Enabled = selection.Count > 0;
		}

		protected void StartActionPaste(ToolStripItem anItem) {
			operation.Operation = ViewDesignOperation.Paste;
			Cursor = GetOperationCursor(operation.Operation);
			this.Focus();
		}

		/// <summary>
		/// Enabled when the clipboard holds Unicode text; if the clipboard cannot be read the item
		/// keeps its previous state.
		/// </summary>
		protected void ActionPasteEnable(ToolStripItem anItem) {
			try {
				IDataObject data = Clipboard.GetDataObject();
				anItem.Enabled = data.GetDataPresent(DataFormats.UnicodeText);
			}
			catch (Exception e) {
				LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
			}
		}

		/// <summary>
		/// Alignment needs at least two selected controls other than pages and tab controls, and
		/// the primary control must not be a page or tab control.
		/// </summary>
		protected void ActionAlignEnable(ToolStripItem anItem) {
			int nValid = 0;
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (ctrl is AlfaPage30 || ctrl is AlfaTabControl30) {
					continue;
				}

				nValid++;
			}

			anItem.Enabled = nValid > 1 && !(this.curCtrl is AlfaPage30 || this.curCtrl is AlfaTabControl30);
		}

		/// <summary>
		/// Aligns every other selected control's Left with the primary control's Left, in each
		/// control's own parent coordinates, moves caption labels by the same delta and stores the
		/// geometry in the definitions.
		/// </summary>
		protected void ActionAlignLeft(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int leftPos = curCtrl.Left;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						Point pos = new Point(aControl.Left, aControl.Top);
						aControl.Left = leftPos;
						AdjustDefGeometry(aControl);
						Size toMove = new Size(aControl.Left - pos.X, aControl.Top - pos.Y);
						AdjustCaptionPosition(aControl, toMove);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		protected void ActionAlignCenterHor(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int xCenter = curCtrl.Left + curCtrl.Width / 2;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						Point pos = new Point(aControl.Left, aControl.Top);
						// Example: primary Left 40 and Width 100 give centre 90; a control at Left
						// 10 with Width 60 has centre 40, so it moves 50 to Left 60.
						int aux = xCenter - (aControl.Left + aControl.Width / 2);
						aControl.Left += aux;
						AdjustDefGeometry(aControl);
						Size toMove = new Size(aControl.Left - pos.X, aControl.Top - pos.Y);
						AdjustCaptionPosition(aControl, toMove);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		protected void ActionAlignRight(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int rightPos = curCtrl.Left + curCtrl.Width;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						Point pos = new Point(aControl.Left, aControl.Top);
						// Example: primary right edge 140; a control at Left 10 with Width 60 ends
						// at 70, so it moves 70 to Left 80.
						int aux = rightPos - (aControl.Left + aControl.Width);
						aControl.Left += aux;
						AdjustDefGeometry(aControl);
						Size toMove = new Size(aControl.Left - pos.X, aControl.Top - pos.Y);
						AdjustCaptionPosition(aControl, toMove);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		protected void ActionAlignTop(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int topPos = curCtrl.Top;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						Point pos = new Point(aControl.Left, aControl.Top);
						aControl.Top = topPos;
						AdjustDefGeometry(aControl);
						Size toMove = new Size(aControl.Left - pos.X, aControl.Top - pos.Y);
						AdjustCaptionPosition(aControl, toMove);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		protected void ActionAlignCenterVert(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int yCenter = curCtrl.Top + curCtrl.Height / 2;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						Point pos = new Point(aControl.Left, aControl.Top);
						int aux = yCenter - (aControl.Top + aControl.Height / 2);
						aControl.Top += aux;
						AdjustDefGeometry(aControl);
						Size toMove = new Size(aControl.Left - pos.X, aControl.Top - pos.Y);
						AdjustCaptionPosition(aControl, toMove);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		protected void ActionAlignBottom(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int bottomPos = curCtrl.Top + curCtrl.Height;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						Point pos = new Point(aControl.Left, aControl.Top);
						int aux = bottomPos - (aControl.Top + aControl.Height);
						aControl.Top += aux;
						AdjustDefGeometry(aControl);
						Size toMove = new Size(aControl.Left - pos.X, aControl.Top - pos.Y);
						AdjustCaptionPosition(aControl, toMove);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		/// <summary>
		/// Equal spacing needs at least three valid controls.
		/// </summary>
		protected void ActionSpaceEnable(ToolStripItem anItem) {
			int nValid = 0;
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (ctrl is AlfaPage30 || ctrl is AlfaTabControl30) {
					continue;
				}

				nValid++;
			}

			anItem.Enabled = nValid > 2 && !(this.curCtrl is AlfaPage30 || this.curCtrl is AlfaTabControl30);
		}

		/// <summary>
		/// Spreads the selection horizontally: controls are sorted by Left, the first stays put,
		/// and each next one is placed one equal gap after the previous right edge. Example: Lefts
		/// 0, 80 and 200, all 50 wide, give gaps 30 and 70, sum 100, unit 50, so the middle control
		/// moves to 100 and the last stays at 200.
		/// </summary>
		protected void ActionSpaceHor(object sender, EventArgs ev) {
			if (selection.Count < 3) {
				return;
			}

			// Insertion sort by Left; a control with the same Left as one already placed goes
			// after it.
			ArrayList controls = new ArrayList(selection.Count);
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				bool bInserted = false;
				for (int j = 0; j < controls.Count; j++) {
					if (((Control)controls[j]).Left > ctrl.Left) {
						controls.Insert(j, ctrl);
						bInserted = true;
						break;
					}
				}

				if (!bInserted) {
					controls.Add(ctrl);
				}
			}

			// Finds the overlap closest to zero among negative gaps; overlapping pairs then count
			// with that value instead of their own in the sum.
			int minSpace = int.MinValue;
			Control first = (Control)controls[0];
			int pos = first.Left + first.Width;
			for (int i = 1; i < controls.Count; i++) {
				Control ctrl = (Control)controls[i];
				int diff = ctrl.Left - pos;
				if (diff < 0 && diff > minSpace) {
					minSpace = diff;
				}

				pos = ctrl.Left + ctrl.Width;
			}

			pos = first.Left + first.Width;
			int sum = 0;
			for (int i = 1; i < controls.Count; i++) {
				Control ctrl = (Control)controls[i];
				int diff = ctrl.Left - pos;
				if (minSpace > int.MinValue && diff < 0) {
					sum += minSpace;
				}
				else {
					sum += diff;
				}

				pos = ctrl.Left + ctrl.Width;
			}

			pos = first.Left + first.Width;
			// Integer division: a sum of 101 over two gaps gives 50, and the extra pixel is
			// dropped.
			int spaceUnit = sum / (controls.Count - 1);
			for (int i = 1; i < controls.Count; i++) {
				Control ctrl = (Control)controls[i];
				Point p = new Point(ctrl.Left, ctrl.Top);
				ctrl.Left = pos + spaceUnit;
				AdjustDefGeometry(ctrl);
				pos = ctrl.Left + ctrl.Width;
				Size toMove = new Size(ctrl.Left - p.X, ctrl.Top - p.Y);
				AdjustCaptionPosition(ctrl, toMove);
			}

			Repaint();
			CallEvents(curCtrl, true);
		}

		/// <summary>
		/// Vertical counterpart of ActionSpaceHor: sorts by Top and spaces by bottom edges the same
		/// way.
		/// </summary>
		protected void ActionSpaceVert(object sender, EventArgs ev) {
			if (selection.Count < 3) {
				return;
			}

			ArrayList controls = new ArrayList(selection.Count);
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				bool bInserted = false;
				for (int j = 0; j < controls.Count; j++) {
					if (((Control)controls[j]).Top > ctrl.Top) {
						controls.Insert(j, ctrl);
						bInserted = true;
						break;
					}
				}

				if (!bInserted) {
					controls.Add(ctrl);
				}
			}

			int minSpace = int.MinValue;
			Control first = (Control)controls[0];
			int pos = first.Top + first.Height;
			for (int i = 1; i < controls.Count; i++) {
				Control ctrl = (Control)controls[i];
				int diff = ctrl.Top - pos;
				if (diff < 0 && diff > minSpace) {
					minSpace = diff;
				}

				pos = ctrl.Top + ctrl.Height;
			}

			pos = first.Top + first.Height;
			int sum = 0;
			for (int i = 1; i < controls.Count; i++) {
				Control ctrl = (Control)controls[i];
				int diff = ctrl.Top - pos;
				if (minSpace > int.MinValue && diff < 0) {
					sum += minSpace;
				}
				else {
					sum += diff;
				}

				pos = ctrl.Top + ctrl.Height;
			}

			pos = first.Top + first.Height;
			int spaceUnit = sum / (controls.Count - 1);
			for (int i = 1; i < controls.Count; i++) {
				Control ctrl = (Control)controls[i];
				Point p = new Point(ctrl.Left, ctrl.Top);
				ctrl.Top = pos + spaceUnit;
				AdjustDefGeometry(ctrl);
				pos = ctrl.Top + ctrl.Height;
				Size toMove = new Size(ctrl.Left - p.X, ctrl.Top - p.Y);
				AdjustCaptionPosition(ctrl, toMove);
			}

			Repaint();
			CallEvents(curCtrl, true);
		}

		protected void ActionSizeEnable(ToolStripItem anItem) {
			int nValid = 0;
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (ctrl is AlfaPage30 || ctrl is AlfaTabControl30) {
					continue;
				}

				nValid++;
			}

			anItem.Enabled = nValid > 1 && !(this.curCtrl is AlfaPage30 || this.curCtrl is AlfaTabControl30);
		}

		/// <summary>
		/// Copies the primary control's width to every other selected control; ActionSizeVert does
		/// the same for height. Positions and captions are unchanged.
		/// </summary>
		protected void ActionSizeHor(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int width = curCtrl.Width;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						aControl.Width = width;
						AdjustDefGeometry(aControl);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		protected void ActionSizeVert(object sender, EventArgs ev) {
			if (curCtrl != null) {
				int height = curCtrl.Height;
				for (int i = 0; i < selection.Count; i++) {
					Control aControl = (Control)selection[i];
					if (aControl != curCtrl) {
						aControl.Height = height;
						AdjustDefGeometry(aControl);
					}
				}

				Repaint();
			}

			CallEvents(null, true);
		}

		/// <summary>
		/// Snap is offered when a selected control is not a page and is not docked.
		/// </summary>
		protected void ActionSnapToGridEnable(ToolStripItem anItem) {
			bool bEnable = false;
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (!(ctrl is AlfaPage30) && ctrl.Dock == DockStyle.None) {
					bEnable = true;
					break;
				}
			}

			anItem.Enabled = bEnable;
		}

		/// <summary>
		/// Snaps each undocked, non-page selected control's position to the grid and moves its
		/// label by the same delta.
		/// </summary>
		protected void ActionSnapToGrid(object sender, EventArgs ev) {
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (!(ctrl is AlfaPage30) && ctrl.Dock == DockStyle.None) {
					Point pos = new Point(ctrl.Left, ctrl.Top);
					ctrl.Location = AdjustToGrid(ctrl.Location);
					AdjustDefGeometry(ctrl);
					Size toMove = new Size(ctrl.Left - pos.X, ctrl.Top - pos.Y);
					AdjustCaptionPosition(ctrl, toMove);
				}
			}

			Repaint();
			CallEvents(null, true);
		}


		protected void ActionGridSizeEnable(ToolStripItem anItem) {
			anItem.Enabled = ( operation.Operation == ViewDesignOperation.None );
		}

		/// <summary>
		/// Reads a new grid size; unparsable input shows the parse error and changes nothing, and
		/// values below 1 become 1.
		/// </summary>
		protected void ActionGridSize(object sender, EventArgs ev) {
			AlfaInputDlg aDlg = new AlfaInputDlg();
			aDlg.InputText = viewDesigner.GridSize.ToString();
			aDlg.Text = Tr.Translate("Grid Size");
			aDlg.Label = Tr.Translate("Enter a size for the grid") + ":";
			if (aDlg.ShowDialog(this) == DialogResult.OK) {
				// int.MinValue marks failed parsing, so an entered value of exactly int.MinValue
				// is also ignored.
				int result = int.MinValue;
				try {
					result = int.Parse(aDlg.InputText);
				}
				catch (Exception e) {
					AlfaGui.ShowError(e.Message);
				}

				if (result > int.MinValue) {
					viewDesigner.GridSize = Math.Max(result, 1);
					Repaint();
				}
			}
		}

		/// <summary>
		/// Tab order makes sense only with more than one control in the current page or the control
		/// panel, and only when no other gesture is running.
		/// </summary>
		protected void ActionSetTabOrderEnable(ToolStripItem anItem) {
			Control parent = GetCurrenTabPage();
			if (parent == null) {
				parent = controlPanel;
			}

			
			ArrayList array = GetAllChildren(parent );
			anItem.Enabled = array.Count > 1 && (this.operation.Operation == 0 || this.operation.Operation == ViewDesignOperation.TabOrder);
		}

		/// <summary>
		/// Toggles tab-order mode, like F6.
		/// </summary>
		protected void ActionSetTabOrder(object sender, EventArgs ev) {
			if (operation.Operation == ViewDesignOperation.TabOrder) {
				operation.Reset();
				Repaint();
				return;
			}

			StartTabOrderOperation();
		}

		protected void ActionRepareLayoutEnable(ToolStripItem anItem) {
			Control parent = GetCurrenTabPage();
			if (parent == null) {
				parent = controlPanel;
			}

			
			ArrayList array = GetAllChildren(parent);
			anItem.Enabled = array.Count > 0;
		}

		/// <summary>
		/// Applies default spacing to the descendants of the first selected control, or to all
		/// controls when nothing is selected. Boolean and enum value controls narrower than 88
		/// pixels are widened to 88 and the controls to their right on the same row are pushed by
		/// the difference (a width of 60 pushes by 28); then ActionRepareLayout2 evens out the
		/// vertical gaps.
		/// </summary>
		protected void ActionRepairLayout1(object sender, EventArgs ev) {
			ArrayList allchildren = null;

			if (selection.Count > 0) {
				allchildren = GetAllChildren((Control) selection[0]);
			} else {
				allchildren = GetAllChildren(controlPanel);
			}

			for (int i = 0; i < allchildren.Count; i++) {
				Control aChild = (Control) allchildren[i];
				AlfaControlDef aDef = aChild.Tag as AlfaControlDef;
				if (aDef != null) {
					if (aDef.ValueType == AlfaValueType.Boolean || aDef.ValueType == AlfaValueType.Enum) {
						if (aDef.Width < 88) {
							int dd = 88 - aDef.Width;
							aDef.Width = 88;
							aChild.Width = 88;
							viewDesigner.CallEvents(aDef, true);
							MoveRightControls(aChild, allchildren, dd);
						}
					}
				}
			}

			ActionRepareLayout2(allchildren);

			Repaint();
		}

		protected void ActionRepareLayout2(ArrayList tmp) {
			Control aBaseCtrl = null;
			int Ymin = 10000;
			for (int i = 0; i < tmp.Count; i++) {
				Control aChild = (Control) tmp[i];
				if (aChild.Tag != null && aChild.Top < Ymin) {
					aBaseCtrl = aChild;
					Ymin = aChild.Top;
				}
			}

			if (aBaseCtrl != null) {
				Control aNextLineCtrl = GetNextLineControl(aBaseCtrl, tmp);
				if (aNextLineCtrl != null) {
					int dd = 30 - (aNextLineCtrl.Top - aBaseCtrl.Bottom); 
					MoveLine(aNextLineCtrl, dd, tmp);
				}
			}
			Repaint();
		}

		/// <summary>
		/// Shifts every tagged control at or below the line's top by dd, in control and definition,
		/// with its label; then recurses with the next line measured from this line's moved
		/// control, so recursion depth equals the number of lines.
		/// </summary>
		private void MoveLine(Control aBaseCtrl, int dd, ArrayList	tmp) {
			int YBase = aBaseCtrl.Top;
			for (int i = 0; i < tmp.Count; i++) {
				Control aChild = (Control) tmp[i];
				AlfaControlDef aDef = aChild.Tag as AlfaControlDef;
				if (aDef != null) {
					if (aChild.Top >= YBase) {
						aChild.Top += dd;
						aDef.Top += dd;
						viewDesigner.CallEvents(aDef, true);
						Control aLabel = GetLabel(aChild);
						if (aLabel != null) {
							aLabel.Top += dd;
						}
					}
				}
			}
			Control aNextCtrl = GetNextLineControl(aBaseCtrl, tmp);
			if (aNextCtrl != null) {
				dd = 30 - (aNextCtrl.Top - aBaseCtrl.Bottom); 
				MoveLine(aNextCtrl, dd, tmp);
			}
		}

		/// <summary>
		/// Returns the control with the smallest Top strictly below the base control's bottom, or
		/// null when there is none, which ends the recursion in MoveLine.
		/// </summary>
		private Control GetNextLineControl(Control aBaseCtrl, ArrayList	tmp) {
			int YMax = aBaseCtrl.Bottom;
			int YMin = 10000;
			Control aNextLineCtrl = null;

			for (int i = 0; i < tmp.Count; i++) {
				Control aChild = (Control) tmp[i];
				if (aChild.Tag != null && aChild.Top > YMax && aChild.Top < YMin) {
					aNextLineCtrl = aChild;
					YMin = aChild.Top;
				}
			}

			return aNextLineCtrl;
		}

		/// <summary>
		/// Pushes right by dd every sibling to the right of the widened control whose top or bottom
		/// edge falls within its vertical band. The rightmost pushed control then serves as a
		/// guide: siblings above or below the band whose right edge lies inside its horizontal
		/// extent are widened so their right edge matches its right edge.
		/// </summary>
		private void MoveRightControls(Control aBaseCtrl, ArrayList allchildren, int dd) {
			int xmin = aBaseCtrl.Left;
			int ymin = aBaseCtrl.Top;
			int ymax = ymin + aBaseCtrl.Height;
			Control aInside = null;
			int xmax = aBaseCtrl.Left;

			for (int i = 0; i < allchildren.Count; i++) {
				Control aChild = (Control) allchildren[i];
				if (aChild.Parent == aBaseCtrl.Parent) {
					AlfaControlDef aDef = aChild.Tag as AlfaControlDef;
					if (aDef != null && aChild.Left > xmin) {
						if ((aChild.Top >= ymin && aChild.Top <= ymax) || (aChild.Bottom >= ymin && aChild.Bottom <= ymax)) {
							aChild.Left += dd;
							aDef.Left += dd;
							viewDesigner.CallEvents(aDef, true);
							Control aLabel = GetLabel(aChild);
							if (aLabel != null) {
								aLabel.Left += dd;
							}
							if (aChild.Left + aChild.Width > xmax) {
								xmax = aChild.Left + aChild.Width;
								aInside = aChild;
							}
						}
					}
				}
			}

			if (aInside != null) {
				for (int i = 0; i < allchildren.Count; i++) {
					Control aChild = (Control) allchildren[i];
					if (aChild.Parent == aBaseCtrl.Parent) {
						AlfaControlDef aDef = aChild.Tag as AlfaControlDef;
						if (aDef != null) {
							if (aChild.Bottom < ymin && aChild.Right > aInside.Left && aChild.Right < aInside.Right) {
								aChild.Width = aChild.Width + (aInside.Right - aChild.Right);
								aDef.Width = aChild.Width;
								viewDesigner.CallEvents(aDef, true);
							}
							if (aChild.Top > ymax && aChild.Right > aInside.Left && aChild.Right < aInside.Right) {
								aChild.Width = aChild.Width + (aInside.Right - aChild.Right);
								aDef.Width = aChild.Width;
								viewDesigner.CallEvents(aDef, true);
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Tab-key navigation when idle: with no primary control the lowest TabIndex child of the
		/// current page or panel is selected; otherwise the selection is reduced to the primary
		/// control and moves to the next one in tab order.
		/// </summary>
		protected void TabKeyPressed() {
			if (operation.Operation != ViewDesignOperation.None) {
				return;
			}

			Control parent = GetCurrenTabPage();
			if (parent == null) {
				parent = controlPanel;
			}


			if (parent.Controls.Count == 0) {
				return;
			}

			if (curCtrl == null) {
				selection.Clear();
				Repaint();
				Control ctrl = GetNextChildToSelect(parent, -1);
				SelectControl(ctrl);
				return;
			}

			if (selection.Count > 1) {
				for (int i = selection.Count - 1; i >= 0; i--) {
					Control ctrl = (Control)selection[i];
					if (ctrl != curCtrl) {
						UnselectControl(ctrl);
					}
				}
			}

			Control next = GetNextToSelect(curCtrl, true);
			if (curCtrl != next) {
				UnselectControl(curCtrl);
				SelectControl(next);
			}
		}


		/// <summary>
		/// Selects the control under a mouse event. Clicks on a tab control's header strip are
		/// passed on: the drop-down picture box opens its list, and any other header part receives
		/// a posted WM_LBUTTONDOWN (0x201) at the click point so the tab strip reacts as if
		/// clicked, after which focus returns to the overlay.
		/// </summary>
		internal void SetSelection(MouseEventArgs e) {
			Point aPoint = new Point(e.X, e.Y);
			Point pt = PointToScreen(aPoint);
			Control aControl = FindControlAtPoint(controlPanel, pt);
			if (aControl is AlfaTabControl30) {
				Point ptCtrl = aControl.PointToClient(pt);
				AlfaTabControl30 tabCtrl = (AlfaTabControl30)aControl;
				if (!tabCtrl.PointInPageSpace(ptCtrl)) {
					ResetOperation();
					Control button = FindControlAtPoint(aControl, pt);
					if (button is PictureBox) {
						tabCtrl.OnShowDropDownForm(button, null);
						return;
					}
					else {
						ptCtrl = button.PointToClient(pt);
						// lparam = 00000000 00000000 yyyyyyyy xxxxxxxx
						uint lParam = (uint)ptCtrl.Y;
						lParam <<= 16;
						lParam += (uint)ptCtrl.X;
						AlfaWin32.PostMessageA(button.Handle, 0x201, 0, lParam);
						this.Focus();
					}
				}
			}

			SelectControl(aControl);
		}

		/// <summary>
		/// Central selection rule. Caption labels and transparent panels are ignored without any
		/// event. A null or non-design control clears the selection. A new control replaces the
		/// selection unless Shift is held; pages and tab controls are always selected alone, and
		/// selecting another control drops the current page from the selection. An already selected
		/// control just becomes primary. The designer is told, with changed false.
		/// </summary>
		internal void SelectControl(Control aControl) {
			if (!CanBeSelected(aControl)) {
				return;
			}

			if (aControl == null || !IsAlfaControl(aControl)) {
				selection.Clear();
				curCtrl = null;
			}
			else {
				if (selection.IndexOf(aControl) < 0) {
					if ((Control.ModifierKeys & Keys.Shift) == 0) {
						selection.Clear();
					}

					if (aControl is AlfaPage30 || aControl is AlfaTabControl30) {
						selection.Clear();
					}
					else {
						Control curPage = GetCurrenTabPage();
						if (curPage != null && selection.Contains(curPage)) {
							UnselectControl(curPage);
						}
					}

					selection.Add(aControl);
					Repaint();
				}

				curCtrl = aControl;
			}

			CallEvents(curCtrl, false);
		}

		/// <summary>
		/// Adds several controls without clearing the selection; the first selected control becomes
		/// primary when there was none, and events fire only if something was added.
		/// </summary>
		internal void SelectControls(ArrayList toSelect) {
			bool modified = false;
			for (int i = 0; i < toSelect.Count; i++) {
				Control ctrl = (Control)toSelect[i];
				if (IsAlfaControl(ctrl) && selection.IndexOf(ctrl) == -1 && CanBeSelected(ctrl)) {
					selection.Add(ctrl);
					modified = true;
				}
			}

			if (modified) {
				if (curCtrl == null) {
					curCtrl = (Control)selection[0];
				}

				Repaint();
				CallEvents(curCtrl, false);
			}
		}

		/// <summary>
		/// Removes one control from the selection; when the primary one goes, the first remaining
		/// control becomes primary, and an empty selection reports no current control.
		/// </summary>
		internal void UnselectControl(Control aControl) {
			if (selection.IndexOf(aControl) < 0) {
				return;
			}

			selection.Remove(aControl);
			if (selection.Count == 0) {
				curCtrl = null;
				CallEvents(curCtrl, false);
			}
			else if (curCtrl == aControl) {
				curCtrl = (Control)selection[0];
			}

			if (curCtrl != null) {
				CallEvents(curCtrl, false);
			}

			Repaint();
		}

		/// <summary>
		/// Depth-first tab traversal: the first child when children are allowed, else the next
		/// sibling with a larger TabIndex, else a climb: the visible page itself, a wrap to the
		/// first top-level control, or the parent's next control without descending again.
		/// </summary>
		internal Control GetNextToSelect(Control aControl, bool bCheckChildren) {
			Control cSel = null;
			if (aControl.Controls.Count > 0 & bCheckChildren) {
				cSel = GetNextChildToSelect(aControl, -1);
			}

			if (cSel == null) {
				Control aParent = aControl.Parent;
				cSel = GetNextChildToSelect(aParent, aControl.TabIndex);
			}

			if (cSel == null) {
				Control page = GetCurrenTabPage();
				Control parent = aControl.Parent;
				if (parent == page) {
					cSel = parent;
				}
				else if (parent == controlPanel) {
					cSel = GetNextChildToSelect(parent, -1);
				}
				else {
					cSel = GetNextToSelect(parent, false);
				}
			}

			return cSel;
		}

		/// <summary>
		/// Returns the child with the smallest TabIndex greater than tabIndex, skipping labels; -1
		/// gives the lowest. With TabIndexes 0, 3 and 5 and tabIndex 3 the result is the child with
		/// 5; with none greater the result is null.
		/// </summary>
		internal Control GetNextChildToSelect(Control aParent, int tabIndex) {
			Control cSel = null;
			for (int i = 0; i < aParent.Controls.Count; i++) {
				Control child = aParent.Controls[i];
				if (child is AlfaDesignAttachedLabel) {
					continue;
				}

				// Consider only controls with TabIndex greater than the presente control
				if (child.TabIndex <= tabIndex) {
					continue;
				}

				if (cSel == null) {
					cSel = child;
				}
				else {
					if (child.TabIndex < cSel.TabIndex) {
						cSel = child;
					}
				}
			}

			return cSel;
		}

		/// <summary>
		/// Nearest container among the control and its ancestors, or null when none qualifies.
		/// </summary>
		protected Control GetFirstParentContainer(Control aControl) {
			while (aControl != null) {
				if (this.CanHaveChildren(aControl)) {
					break;
				}

				aControl = aControl.Parent;
			}

			return aControl;
		}

		/// <summary>
		/// Finds the deepest control under a screen point by descending with GetChildAtPoint; with
		/// no child under the point aParent itself is returned. Hits inside composite controls
		/// return the composite, a hit on a tab control's header returns the tab control, and
		/// transparent panels resolve to their parent.
		/// </summary>
		protected Control FindControlAtPoint(Control aParent, Point screenPoint) {
			Control child = aParent.GetChildAtPoint(aParent.PointToClient(screenPoint));
			if (child == null) {
				return aParent;
			}

			if (child != null && child.Parent != null) {
				if (child.Parent is AlfaEditSearchControl || child.Parent is AlfaRoleEditSearchControl) {
					return child.Parent;
				}
			}

			if (child != null && child.Parent != null) {
				if (child.Parent is AlfaFileSelectorControl) {
					return child.Parent;
				}
			}

			if (child != null && child.Parent != null) {
				if (child.Parent is AlfaUriControl) {
					return child.Parent;
				}
			}

			if (child != null && child.Parent != null) {
				if (child.Parent is AlfaCheckedComboBox) {
					return child.Parent;
				}
			}

			if (child is AlfaTabControl30) {
				Point ptCtrl = child.PointToClient(screenPoint);
				if (!((AlfaTabControl30)child).PointInPageSpace(ptCtrl)) {
					return child;
				}
			}

			// Recursion returns the child itself when no grandchild is under the point, so this
			// loop always returns on its first pass when the child has children.
			for (int i = 0; i < child.Controls.Count; i++) {
				Control tempChild = FindControlAtPoint(child, screenPoint);
				if (tempChild != null) {
					if (tempChild is TransparentPanel) {
						tempChild = tempChild.Parent;
					}

					return tempChild;
				}
			}

			if (child is TransparentPanel) {
				child = child.Parent;
			}

			return child;
		}

		/// <summary>
		/// Finds a parent that can have children control from a given point
		/// </summary>
		/// <param name="aPoint"></param>
		/// <returns></returns>
		protected Control FindParentControlFromPoint(Point aPoint) {
			// Climbs from the control under the point to the nearest container, ending at the
			// control panel; aPoint is in overlay client coordinates.
			Point pt = PointToScreen(aPoint);
			Control parent = FindControlAtPoint(controlPanel, pt);
			while (parent != controlPanel) {
				if (CanHaveChildren(parent)) {
					break;
				}

				parent = parent.Parent;
			}

			return parent;
		}

		/// <summary>
		/// Finds a control that the pointed control can have as a parent control ignoring all controls
		/// on the toExclude list. This method will ignore all controls that are on the toExclude list
		/// and all controls that are on the toExclude list plus its childs.
		/// </summary>
		/// <param name="aPoint"></param>
		/// <param name="toExclude"></param>
		/// <returns></returns>
		protected Control FindParentControlFromPoint(Point aPoint, ArrayList toExclude) {
			// Expands the excluded controls to all their non-label descendants, so a container
			// being moved can never be chosen as its own drop parent or that of its children.
			ArrayList childControls = new ArrayList(toExclude.Count);
			for (int i = 0; i < toExclude.Count; i++) {
				childControls.Add(toExclude[i]);
			}

			ArrayList toIgnoreList = new ArrayList(toExclude.Count);
			while (childControls.Count > 0) {
				Control ctrl = (Control)childControls[0];
				childControls.RemoveAt(0);
				toIgnoreList.Add(ctrl);
				for (int i = 0; i < ctrl.Controls.Count; i++) {
					Control child = ctrl.Controls[i];
					if (!IsAttachedLabel(child)) {
						childControls.Add(child);
					}
				}
			}

			Point pt = PointToScreen(aPoint);
			Control parent = FindControlAtPoint(controlPanel, pt);
			while (parent != controlPanel) {
				if (!toIgnoreList.Contains(parent)) {
					if (CanHaveChildren(parent)) {
						break;
					}
				}

				parent = parent.Parent;
			}

			return parent;
		}

		/// <summary>
		/// The caption label of a control is the sibling that shares the same Tag definition
		/// object; the first such sibling is returned, and labels themselves have none.
		/// </summary>
		internal Control GetLabel(Control aControl) {
			Control label = null;
			if (aControl.Parent != null && !IsAttachedLabel(aControl)) {
				for (int i = 0; i < aControl.Parent.Controls.Count; i++) {
					Control child = aControl.Parent.Controls[i];
					if (child != aControl && child.Tag != null && child.Tag == aControl.Tag) {
						label = child;
						break;
					}
				}
			}

			return label;
		}

		/// <summary>
		/// A current page exists only when a tab control is the control panel's only child; it is
		/// the tab control's selected page.
		/// </summary>
		protected AlfaPage30 GetCurrenTabPage() {
			AlfaPage30 page = null;
			if (controlPanel.Controls.Count == 1) {
				Control ctrl = controlPanel.Controls[0];
				if (ctrl is AlfaTabControl30) {
					AlfaTabControl30 tabControl = (AlfaTabControl30)ctrl;
					Control tabPage = (AlfaPage30)tabControl.Pages[tabControl.selectedPage];
					if (tabPage != null && tabPage is AlfaPage30) {
						page = (AlfaPage30)tabPage;
					}
				}
			}

			return page;
		}

		/// <summary>
		/// Only the control panel's first child is checked for a tab control.
		/// </summary>
		protected AlfaTabControl30 GetTabControl() {
			AlfaTabControl30 tabControl = null;
			if (controlPanel.Controls.Count > 0 && controlPanel.Controls[0] is AlfaTabControl30) {
				tabControl = (AlfaTabControl30)controlPanel.Controls[0];
			}

			return tabControl;
		}

		/// <summary>
		/// Depth-first search by reference identity of the definition; labels are skipped because
		/// they share their control's Tag.
		/// </summary>
		internal Control FindControlFromDef(Control aCtrl, AlfaControlDef aControlDef) {
			if (aCtrl.Tag != null && aCtrl.Tag == aControlDef && !IsAttachedLabel(aCtrl)) {
				return aCtrl;
			}

			for (int i = 0; i < aCtrl.Controls.Count; i++) {
				Control ctrl = FindControlFromDef(aCtrl.Controls[i], aControlDef);
				if (ctrl != null) {
					return ctrl;
				}
			}

			return null;
		}

		/// <summary>
		/// Refresh paints synchronously, the control panel first and the overlay on top.
		/// </summary>
		internal void Repaint() {
			controlPanel.Refresh();
			this.Refresh();
		}

		// Pinta a região da panel que se extende pela viewDesigner (onde não há controlPanel)
		internal void InvalidateControlPanelRect(Rectangle rect) {
			// For every control in the current page or panel whose screen area intersects rect,
			// the parent invalidates the rect in that control's client coordinates united with the
			// rect itself.
			Control curPage = GetCurrenTabPage();
			if (curPage == null) {
				curPage = controlPanel;
			}

			ArrayList controls = GetAllChildren(curPage);
			controls.Add(curPage);
			Rectangle absRect = RectangleToScreen(rect);
			for (int i = 0; i < controls.Count; i++) {
				Control aC = (Control)controls[i];
				Rectangle cR = aC.RectangleToScreen(aC.ClientRectangle);
				if (absRect.IntersectsWith(cR)) {
					cR = aC.RectangleToClient(cR);
					Region aR = new Region(aC.RectangleToClient(absRect));
					aR.Union(rect);
					Parent.Invalidate(aR, true);
					aR.Dispose();
				}
			}
		}

		#region Harness functions
		/// <summary>
		/// Draws selection frame and grab handles around the specified control.
		/// </summary>
		/// <param name="gr"></param>
		/// <param name="aCtrl"></param>
		/// <param name="bGrabHandles"></param>
		protected void DrawSelectedItem(Graphics gr, Control aCtrl, bool bGrabHandles) {
			// During moves and resizes frames are not painted; the XOR move patterns and live
			// resizing stand in for them.
			if (this.operation.Operation == ViewDesignOperation.Move || IsSizeOperation(this.operation.Operation)) {
				return;
			}

			// calculates selection frame
			Rectangle outerRect = this.GetSelFrameOuterRect(aCtrl);
			Rectangle innerRect = this.GetSelFrameInnerRect(aCtrl);

			// draws selection frame
			ControlPaint.DrawSelectionFrame(gr, true, outerRect, innerRect, Color.BlueViolet);

			// draws grab handles
			if (bGrabHandles) {
				AlfaViewGrabHandles handles = this.GetGrabHandles(aCtrl);
				for (int i = 0; i < handles.Count; i++) {
					Rectangle gH = handles[i];
					// The flag is true for every control except the primary one, so the primary
					// control's handles are drawn differently from the rest.
					bool isPrimary = !( aCtrl == this.curCtrl);
					bool enabled = true;
					// Handles are numbered 1 to 8 clockwise from the top-left corner. Without
					// vertical sizing only the middle side handles 4 and 8 stay enabled; without
					// horizontal sizing only the middle top and bottom handles 2 and 6 stay
					// enabled.
					if( ! this.CanSizeVert( aCtrl ) && i+1 != 4 && i+1 != 8 ) {
						enabled = false;
					}

					if (!this.CanSizeHor( aCtrl ) && i + 1 != 2 && i + 1 != 6) {
						enabled = false;
					}

					ControlPaint.DrawGrabHandle(gr, gH, isPrimary, enabled);
				}
			}
		}

		/// <summary>
		/// Move pattern is the gray rectangle that is drawn around the control when moving a control on the
		/// view designer. This method shows them.
		/// </summary>
		/// <param name="aPoint"></param>
		protected void DrawMovePatterns(Point aPoint) {
			// Each pattern is the control's rectangle offset by the mouse delta from the start
			// point, in screen coordinates; the rectangles are kept so HideMovePatterns can draw
			// them again and so erase them.
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				if (CanBeMoved(ctrl)) {
					Point pt = new Point(ctrl.Location.X + aPoint.X - operation.StartPosition.X, ctrl.Location.Y + aPoint.Y - operation.StartPosition.Y);
					Rectangle rect = new Rectangle(pt, new Size(ctrl.Width, ctrl.Height));
					rect = ctrl.Parent.RectangleToScreen(rect);
					operation.Rectangles.Add(rect);
					DrawReversibleFrame(rect, this.BackColor, FrameStyle.Thick);
				}
			}
		}

		protected void HideMovePatterns() {
			for (int i = 0; i < operation.Rectangles.Count; i++) {
				Rectangle rect = operation.Rectangles[i];
				DrawReversibleFrame(rect, this.BackColor, FrameStyle.Thick);
			}
		}

		/// <summary>
		/// Draws the tab-index badge; the fill and text colors swap once the control's index has
		/// been changed in this tab-order session.
		/// </summary>
		protected void DrawTabIndexLabel(Graphics gr, TabStopControl c, string str) {
			SolidBrush sb1 = new SolidBrush(Color.FromKnownColor( c.Changed ? KnownColor.Highlight : KnownColor.HighlightText ));
			SolidBrush sb2 = new SolidBrush(Color.FromKnownColor( c.Changed ? KnownColor.HighlightText : KnownColor.Highlight) );
			Pen p1 = new Pen(sb1, 2);
			StringFormat format = this.GetTabIndexLabelFormat();
			Font font = GetTabIndexLabelFont();

			RectangleF rect = GetTabIndexLabelRect(gr, c.Control, str);
			gr.DrawRectangle(p1, rect.X, rect.Y, rect.Width, rect.Height);
			RectangleF r = new RectangleF(rect.Left + 1, rect.Top + 1, rect.Width - 2, rect.Height - 2);
			gr.FillRectangle(sb2, r);
			rect.X -= 1;
			rect.Y -= 1;
			gr.DrawString(str, font, sb1, rect, format);
			font.Dispose();
			sb1.Dispose();
			sb2.Dispose();
			p1.Dispose();
			format.Dispose();
		}

		protected Font GetTabIndexLabelFont() {
			return new Font(this.Font, FontStyle.Bold);
		}

		protected StringFormat GetTabIndexLabelFormat() {
			return new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		}

		/// <summary>
		/// Selection-frame corner one pixel outside the control, in control panel coordinates;
		/// pages are inset by 6 pixels because their client area starts inside a border.
		/// </summary>
		protected Point GetSelFrameUpperLeftPoint(Control aCtrl) {
			Point rPoint = new Point(aCtrl.Left - 1, aCtrl.Top - 1);
			Point upLeft = aCtrl.Parent.PointToScreen(rPoint);
			upLeft = controlPanel.PointToClient(upLeft);
			if (aCtrl is AlfaPage30) {
				upLeft.Offset(6, 6);
			}

			return upLeft;
		}

		/// <summary>
		/// Adds the control's size to the same shifted corner; pages are pulled in by 8 pixels.
		/// </summary>
		protected Point GetSelFrameLowerRightPoint(Control aCtrl) {
			Point rPoint = new Point(aCtrl.Left - 1, aCtrl.Top - 1);
			Point lowerRight = aCtrl.Parent.PointToScreen(rPoint);
			lowerRight = controlPanel.PointToClient(lowerRight);
			lowerRight = new Point(lowerRight.X + aCtrl.Width, lowerRight.Y + aCtrl.Height);
			if (aCtrl is AlfaPage30) {
				lowerRight.Offset(-8, -8);
			}

			return lowerRight;
		}

		/// <summary>
		/// Example: corners (10,10) and (110,40) give an outer rectangle of (6,5) sized 111x42 and,
		/// below, an inner one of (10,9) sized 103x33; the ring between them is the frame.
		/// </summary>
		protected Rectangle GetSelFrameOuterRect(Control aCtrl) {
			Point pt1 = this.GetSelFrameUpperLeftPoint(aCtrl);
			Point pt2 = this.GetSelFrameLowerRightPoint(aCtrl);
			int xWidth = pt2.X - pt1.X;
			int yWidth = pt2.Y - pt1.Y;
			return new Rectangle(pt1.X - 4, pt1.Y - 5, xWidth + 11, yWidth + 12);
		}

		protected Rectangle GetSelFrameInnerRect(Control aCtrl) {
			Point pt1 = this.GetSelFrameUpperLeftPoint(aCtrl);
			Point pt2 = this.GetSelFrameLowerRightPoint(aCtrl);
			int xWidth = pt2.X - pt1.X;
			int yWidth = pt2.Y - pt1.Y;
			return new Rectangle(pt1.X, pt1.Y - 1, xWidth + 3, yWidth + 3);
		}

		/// <summary>
		/// The ring between outer and inner rectangles, used to invalidate only the frame when the
		/// hover changes.
		/// </summary>
		protected Region GetSelFrameRegion(Control aCtrl) {
			Region r = new Region(this.GetSelFrameOuterRect(aCtrl));
			Rectangle r2 = this.GetSelFrameInnerRect(aCtrl);
			r.Exclude(r2);
			return r;
		}

		/// <summary>
		/// Eight 7x7 handles clockwise from the top-left corner: corners, edge midpoints at xCenter
		/// or yCenter, placed just outside the frame. Their order matches the handle numbers used
		/// in DrawSelectedItem.
		/// </summary>
		protected AlfaViewGrabHandles GetGrabHandles(Control aCtrl) {
			Point pt1 = this.GetSelFrameUpperLeftPoint(aCtrl);
			Point pt2 = this.GetSelFrameLowerRightPoint(aCtrl);
			int xWidth = pt2.X - pt1.X;
			int yWidth = pt2.Y - pt1.Y;
			int xCenter = pt1.X + xWidth / 2;
			int yCenter = pt1.Y + yWidth / 2;
			AlfaViewGrabHandles gH = new AlfaViewGrabHandles {
				new Rectangle(pt1.X - 5, pt1.Y - 6, 7, 7),
				new Rectangle(xCenter, pt1.Y - 6, 7, 7),
				new Rectangle(pt2.X + 1, pt1.Y - 6, 7, 7),
				new Rectangle(pt2.X + 1, yCenter - 2, 7, 7),
				new Rectangle(pt2.X + 1, pt2.Y + 1, 7, 7),
				new Rectangle(xCenter, pt2.Y + 1, 7, 7),
				new Rectangle(pt1.X - 5, pt2.Y + 1, 7, 7),
				new Rectangle(pt1.X - 5, yCenter - 2, 7, 7)
			};
			return gH;
		}
		#endregion

		/// <summary>
		/// Multiplies the integer quotient by the grid size: 37 with a grid of 8 gives 4 * 8 = 32,
		/// and 40 gives 40.
		/// </summary>
		protected int AdjustToGrid(int i) {
			int rest = i % viewDesigner.GridSize;
			return (i / viewDesigner.GridSize + (rest > viewDesigner.GridSize ? 1 : 0)) * viewDesigner.GridSize;
		}

		protected Point AdjustToGrid(Point aPoint) {
			aPoint.X = AdjustToGrid(aPoint.X);
			aPoint.Y = AdjustToGrid(aPoint.Y);
			return aPoint;
		}

		/// <summary>
		/// Normalizes start and current points into a rectangle whatever the drag direction, then
		/// converts it to screen coordinates: start (50,60) and current (20,100) give (20,60) sized
		/// 30x40 before conversion.
		/// </summary>
		protected Rectangle GetRubberBandRect(Point aPoint) {
			Point locPoint = new Point(Math.Min(this.operation.StartPosition.X, aPoint.X), Math.Min(this.operation.StartPosition.Y, aPoint.Y));
			Size aSize = new Size(Math.Abs(this.operation.StartPosition.X - aPoint.X), Math.Abs(this.operation.StartPosition.Y - aPoint.Y));
			Rectangle rect = new Rectangle(locPoint, aSize);
			rect = this.RectangleToScreen(rect);
			return rect;
		}

		/// <summary>
		/// Moves the caption label by the same delta as its control, converting through screen
		/// coordinates so it works in the label's own parent.
		/// </summary>
		protected void AdjustCaptionPosition(Control aControl, Size toMove) {
			Control label = GetLabel(aControl);
			Point pt;
			if (label != null) {
				pt = label.Parent.PointToScreen(label.Location);
				pt.X += toMove.Width;
				pt.Y += toMove.Height;
				pt = label.Parent.PointToClient(pt);
				label.Location = pt;
			}
		}

		protected Rectangle GetBoundingRect(RectArray anArray) {
			int x1 = 0;
			int x2 = 0;
			int y1 = 0;
			int y2 = 0;
			for (int i = 0; i < anArray.Count; i++) {
				Rectangle rect = anArray[i];
				x1 = Math.Min(x1, rect.Left);
				x2 = Math.Max(x2, x1 + rect.Width);
				y1 = Math.Min(y1, rect.Top);
				y2 = Math.Max(y2, y1 + rect.Height);
			}

			return new Rectangle(x1, y1, x2 - x1, y2 - y1);
		}

		/// <summary>
		/// The badge is the measured text plus 8 pixels each way, placed at the control's top-left
		/// in overlay coordinates; in table layouts it is aligned to the control's right edge
		/// instead.
		/// </summary>
		protected RectangleF GetTabIndexLabelRect(Graphics gr, Control aControl, string str) {
			StringFormat format = this.GetTabIndexLabelFormat();
			Font font = GetTabIndexLabelFont();
			SizeF size = gr.MeasureString(str, font, new SizeF(1000, 1000), format);
			size.Width += 8;
			size.Height += 8;
			Point p = this.PointToClient(aControl.Parent.PointToScreen(aControl.Location));
			RectangleF r = new RectangleF(p, size);
			if (aControl.Parent is AlfaDesignTableLayoutPanel) {
				r.X = p.X + aControl.Width - r.Width;
			}

			format.Dispose();
			font.Dispose();
			return r;
		}

		/// <summary>
		/// A design control is one whose Tag is an AlfaControlDef and that is not a caption label.
		/// </summary>
		internal bool IsAlfaControl(Control aCtrl) {
			if (aCtrl == null || aCtrl.Tag == null || !(aCtrl.Tag is AlfaControlDef) || IsAttachedLabel(aCtrl)) {
				return false;
			}

			return true;
		}

		internal bool IsAttachedLabel(Control aControl) {
			return aControl is AlfaDesignAttachedLabel;
		}

		protected bool IsSelected(Control ctrl) {
			return selection.IndexOf(ctrl) >= 0;
		}

		/// <summary>
		/// Control types whose height the user may change; other types keep a fixed height unless
		/// they are custom design controls or legends.
		/// </summary>
		private static readonly string[] _vertResizableControlTypeNames = new string[] {
			"Memo", "ListBox",
			"CheckedListBox", "ReorderControl", "CheckedReorderControl",
			"Button", "Icon", "Panel", "FlowPanel", "TableLayoutPanel",
			"CheckBox", "StaticText",
			"RadioButtonGroup", "GroupBox", "WidgetText", "WidgetPicture"
		};

		protected bool CanSizeVert(Control aControl) {
			AlfaControlDef ctrlDef = (AlfaControlDef)aControl.Tag;
			if (ctrlDef == null) {
				return false;
			}

			return _vertResizableControlTypeNames.Contains(ctrlDef.Type) || aControl is AlfaDesignCustomControlBase || aControl is AlfaViewLegendControl;
		}

		/// <summary>
		/// Only time pickers refuse horizontal sizing; a Tag that is not a definition fails the
		/// cast.
		/// </summary>
		protected bool CanSizeHor(Control aControl) {
			AlfaControlDef ctrlDef = (AlfaControlDef)aControl.Tag;
			if (ctrlDef == null) {
				return false;
			}

			return ctrlDef.Type != "TimePicker";
		}

		protected bool CanBeDeleted(Control aControl) {
			return !(aControl is AlfaTabControl30);
		}

		/// <summary>
		/// Refuses moves whose destination centre falls inside a table layout; table-layout
		/// children themselves may move, and other controls must be undocked design controls that
		/// are neither tab controls nor pages.
		/// </summary>
		protected bool CanBeMoved(Control aControl, Size toMove) {
			Point pt = aControl.Parent.PointToScreen(aControl.Location);
			pt.X += toMove.Width + aControl.Width / 2;
			pt.Y += toMove.Height + aControl.Height / 2;
			Control c = FindControlAtPoint(controlPanel, pt);
			if (c != null && GetFirstParentContainer(c) is AlfaDesignTableLayoutPanel) {
				return false;
			}

			if (aControl.Parent is AlfaDesignTableLayoutPanel && IsAlfaControl(aControl)) {
				return true;
			}

			return IsAlfaControl(aControl) && !(aControl is AlfaTabControl30) && !(aControl is AlfaPage30) && aControl.Dock == DockStyle.None;
		}

		/// <summary>
		/// A control can be dragged only when selected and a design control; table-layout children
		/// only when they are the sole selection, others only when undocked and neither a tab
		/// control nor a page.
		/// </summary>
		protected bool CanBeMoved(Control aControl) {
			if (!IsSelected(aControl)) {
				return false;
			}

			if (!IsAlfaControl(aControl)) {
				return false;
			}

			if (aControl.Parent is AlfaDesignTableLayoutPanel) {
				if (selection.Count == 1) {
					return true;
				}

				return false;
			}

			return !(aControl is AlfaTabControl30) && !(aControl is AlfaPage30) && aControl.Dock == DockStyle.None;
		}

		protected bool CanBeSelected(Control aControl) {
			return !IsAttachedLabel(aControl) && !(aControl is TransparentPanel);
		}

		/// <summary>
		/// Only the control panel and Panel, FlowPanel, TableLayoutPanel, Page and GroupBox
		/// definitions accept children.
		/// </summary>
		protected bool CanHaveChildren(Control aControl) {
			if (aControl == controlPanel) {
				return true;
			}

			if (aControl == null || aControl.Tag == null || !(aControl.Tag is AlfaControlDef)) {
				return false;
			}

			AlfaControlDef ctrlDef = (AlfaControlDef)aControl.Tag;
			return (ctrlDef.Type == "Panel" || ctrlDef.Type == "FlowPanel" || ctrlDef.Type == "TableLayoutPanel" ||
					ctrlDef.Type == "Page" || ctrlDef.Type == "GroupBox");
		}

		/// <summary>
		/// Controls that show their own caption (panels, group boxes, check boxes, buttons, pages,
		/// static text) get no separate caption label.
		/// </summary>
		protected bool CanHaveCaptionControl(Control aControl) {
			return !(aControl is AlfaDesignPanelControl) && !(aControl is AlfaDesignTableLayoutPanel) && !(aControl is AlfaDesignGroupBox) &&
					!(aControl is CheckBox) && !(aControl is GroupBox) && !(aControl is Button) && !(aControl is AlfaPage30) && !(aControl is AlfaDesignStaticText);
		}

		/// <summary>
		/// True when the point lies on a tab control's header strip rather than inside its pages.
		/// </summary>
		internal bool PointInTabSpace(Point aPoint) {
			Point pt = PointToScreen(aPoint);
			Control cur = FindControlAtPoint(controlPanel, pt);
			if (cur is AlfaTabControl30) {
				Point ptCtrl = cur.PointToClient(pt);
				return !((AlfaTabControl30)cur).PointInPageSpace(ptCtrl);
			}

			return false;
		}

		/// <summary>
		/// Siblings counted for tab order: everything in the same parent except the control itself,
		/// caption labels and mandatory marks.
		/// </summary>
		protected ArrayList GetSiblings(Control aControl) {
			ArrayList siblings = new ArrayList(aControl.Parent.Controls.Count);
			for (int i = 0; i < aControl.Parent.Controls.Count; i++) {
				Control ctrl = aControl.Parent.Controls[i];
				if (ctrl is MandatoryLabel || IsAttachedLabel(ctrl) || ctrl == aControl) {
					continue;
				}

				siblings.Add(ctrl);
			}

			return siblings;
		}

		/// <summary>
		/// Breadth-first list of all descendants, excluding caption labels and the internal parts
		/// of composite controls; the composites themselves are included.
		/// </summary>
		protected ArrayList GetAllChildren(Control aControl) {
			ArrayList list = new ArrayList(128);
			ArrayList toExplode = new ArrayList(128);
			for (int i = 0; i < aControl.Controls.Count; i++) {
				toExplode.Add(aControl.Controls[i]);
			}

			while (toExplode.Count > 0) {
				Control tempCtrl = (Control)toExplode[0];
				toExplode.RemoveAt(0);
				if (IsAttachedLabel(tempCtrl) || tempCtrl.Parent is AlfaEditSearchControl || tempCtrl.Parent is AlfaRoleEditSearchControl || tempCtrl.Parent is AlfaFileSelectorControl || tempCtrl.Parent is AlfaUriControl || tempCtrl.Parent is AlfaCheckedComboBox) {
					continue;
				}

				list.Add(tempCtrl);
				for (int i = 0; i < tempCtrl.Controls.Count; i++) {
					toExplode.Add(tempCtrl.Controls[i]);
				}
			}

			return list;
		}

		/// <summary>
		/// Ancestors from the parent up to, but not including, the control panel or a page.
		/// </summary>
		protected ArrayList GetAllParents(Control aControl) {
			ArrayList list = new ArrayList();
			for (Control p = aControl.Parent; (p != controlPanel && !(p is AlfaPage30)); p = p.Parent) {
				list.Add(p);
			}

			return list;
		}

		/// <summary>
		/// Relies on enum order: the sizing operations lie between the zero value and Move.
		/// </summary>
		protected bool IsSizeOperation(ViewDesignOperation op) {
			return op > 0 && op < ViewDesignOperation.Move;
		}

		/// <summary>
		/// Docked controls may only be sized on the edge away from their dock side, for example a
		/// left-docked control only with SizeE; fill-docked ones never; undocked ones always except
		/// time pickers. Then vertical or horizontal restrictions remove the remaining directions,
		/// so a corner handle needs both.
		/// </summary>
		protected bool IsValidSizeOperation(ViewDesignOperation op, Control aControl) {
			if (aControl.Dock == DockStyle.Fill) {
				return false;
			}

			bool r = false;
			if (aControl.Dock == DockStyle.None) {
				r = !(aControl is AlfaDesignTimePicker);
			}
			else if (aControl.Dock == DockStyle.Left && op == ViewDesignOperation.SizeE || aControl.Dock == DockStyle.Right && op == ViewDesignOperation.SizeW || aControl.Dock == DockStyle.Bottom && op == ViewDesignOperation.SizeN || aControl.Dock == DockStyle.Top && op == ViewDesignOperation.SizeS) {
				r = true;
			}

			if (r && !CanSizeVert(aControl) && !(op == ViewDesignOperation.SizeE || op == ViewDesignOperation.SizeW)) {
				r = false;
			}

			if (r && !CanSizeHor(aControl) && !(op == ViewDesignOperation.SizeN || op == ViewDesignOperation.SizeS)) {
				r = false;
			}

			return r;
		}

		/// <summary>
		/// Decides what a press at the point would start, in this order: a valid grab handle on a
		/// selected control means that resize; a hit on a design control means Move for a movable
		/// non-container and Select otherwise; a hit on the frame ring of a movable selected
		/// control overrides Select with Move; anything else is Select.
		/// </summary>
		protected ViewDesignOperation GetOperationFromPoint(Point aPoint, ref Control aControl) {
			ViewDesignOperation r = ViewDesignOperation.None;

			// check if point is in one of the grab handle's area
			for (int i = 0; i < selection.Count; i++) {
				Control ctrl = (Control)selection[i];
				r = GetGrabHandles(ctrl).GetOperationFromPoint(aPoint);
				if (r != ViewDesignOperation.None) {
					if (!IsValidSizeOperation(r, ctrl)) {
						r = ViewDesignOperation.None;
					}
					else {
						aControl = ctrl;
						break;
					}
				}
			}

			// check if the point is inside a control
			if (r == ViewDesignOperation.None) {
				Point pt = PointToScreen(aPoint);
				Control ctrl = FindControlAtPoint(controlPanel, pt);

				// Hits on the inner parts of composite controls are folded up to the composite.
				if (ctrl != null && ctrl.Parent != null) {
					if (ctrl.Parent is AlfaEditSearchControl || ctrl.Parent is AlfaRoleEditSearchControl) {
						ctrl = ctrl.Parent;
					}
				}

				if (ctrl != null && ctrl.Parent != null) {
					if (ctrl.Parent is AlfaFileSelectorControl) {
						ctrl = ctrl.Parent;
					}
				}

				if (ctrl != null && ctrl.Parent != null) {
					if (ctrl.Parent is AlfaUriControl) {
						ctrl = ctrl.Parent;
					}
				}

				if (ctrl != null && ctrl.Parent != null) {
					if (ctrl.Parent is AlfaCheckedComboBox) {
						ctrl = ctrl.Parent;
					}
				}

				if (ctrl != null && ctrl.Parent != null) {
					if (ctrl.Parent is AlfaCharacterControl) {
						ctrl = ctrl.Parent;
					}
				}

				if (ctrl != null && IsAlfaControl(ctrl) && !IsAttachedLabel(ctrl)) {
					if (!CanHaveChildren(ctrl) && CanBeMoved(ctrl)) {
						r = ViewDesignOperation.Move;
						aControl = ctrl;
					}
					else {
						r = ViewDesignOperation.Select;
						aControl = ctrl;
					}
				}
			}

			// check if the point is in one selected control area
			if (r == ViewDesignOperation.None || r == ViewDesignOperation.Select) {
				for (int i = 0; i < selection.Count; i++) {
					Control ctrl = (Control)selection[i];
					Rectangle rect1 = GetSelFrameOuterRect(ctrl);
					Rectangle rect2 = GetSelFrameInnerRect(ctrl);
					if (rect1.Contains(aPoint) && !rect2.Contains(aPoint) && CanBeMoved(ctrl)) {
						r = ViewDesignOperation.Move;
						aControl = ctrl;
						break;
					}
				}
			}

			if (r == ViewDesignOperation.None) {
				r = ViewDesignOperation.Select;
			}

			return r;
		}

		protected Cursor GetOperationCursor(ViewDesignOperation op) {
			Cursor c = Cursors.Default;
			switch (op) {
				case ViewDesignOperation.Move:
					c = Cursors.SizeAll;
					break;

				case ViewDesignOperation.SizeE:
				case ViewDesignOperation.SizeW:
					c = Cursors.SizeWE;
					break;

				case ViewDesignOperation.SizeN:
				case ViewDesignOperation.SizeS:
					c = Cursors.SizeNS;
					break;

				case ViewDesignOperation.SizeNE:
				case ViewDesignOperation.SizeSW:
					c = Cursors.SizeNESW;
					break;

				case ViewDesignOperation.SizeNW:
				case ViewDesignOperation.SizeSE:
					c = Cursors.SizeNWSE;
					break;

				case ViewDesignOperation.Create:
				case ViewDesignOperation.Creating:
				case ViewDesignOperation.Paste:
					c = Cursors.Cross;
					break;

				case ViewDesignOperation.TabOrder:
					c = Cursors.Cross;
					break;
			}

			return c;
		}

		/// <summary>
		/// Rubber bands are erased before the reset because XOR drawing needs a second draw of the
		/// same rectangle to disappear.
		/// </summary>
		protected void ResetOperation() {
			if (operation.Operation == ViewDesignOperation.Select) {
				if (operation.RubberBandDrawn) {
					this.DrawReversibleFrame(operation.RubberBand, this.BackColor, FrameStyle.Dashed);
				}
			}

			if (operation.Operation == ViewDesignOperation.Creating) {
				if (operation.RubberBandDrawn) {
					this.DrawReversibleFrame(operation.RubberBand, this.BackColor, FrameStyle.Thick);
				}
			}

			operation.Reset();
			Cursor = GetOperationCursor(operation.Operation);
		}

		/// <summary>
		/// Applies a resize step for the current handle. Corner handles run both edges and use the
		/// non-short-circuit | so both edges are applied even when the first changes something.
		/// When anything changed, the label follows the control's location delta and the definition
		/// receives the new geometry.
		/// </summary>
		protected void SizeOperation(Point aPoint) {
			Control aControl = operation.Control;
			Point oldLocation = aControl.Location;
			bool ret = false;
			if (operation.Operation == ViewDesignOperation.SizeE) {
				ret = SizeE(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeW) {
				ret = SizeW(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeS) {
				ret = SizeS(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeN) {
				ret = SizeN(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeNE) {
				ret = SizeN(aPoint) | SizeE(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeNW) {
				ret = SizeN(aPoint) | SizeW(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeSE) {
				ret = SizeS(aPoint) | SizeE(aPoint);
			}

			if (operation.Operation == ViewDesignOperation.SizeSW) {
				ret = SizeS(aPoint) | SizeW(aPoint);
			}

			if (!ret) {
				return;
			}


			operation.Control.Refresh();
			Point newLocation = operation.Control.Location;
			Size toMove = new Size(newLocation.X - oldLocation.X, newLocation.Y - oldLocation.Y);
			AdjustCaptionPosition(aControl, toMove);
			Repaint();
			AdjustDefGeometry(aControl);
		}

		/// <summary>
		/// Composite controls keep at least 30 pixels of width; table layouts are sized through
		/// their definition and ResizeTableLayoutPanel, then read back; other controls keep at
		/// least 4, and static text takes the height measured for its new width.
		/// </summary>
		protected void ResizeControl(Control aCtrl, int aNewWidth, int aNewHeight) {
			AlfaControlDef ctrlDef = (AlfaControlDef)aCtrl.Tag;
			if (aCtrl is AlfaEditSearchControl || aCtrl is AlfaRoleEditSearchControl || aCtrl is AlfaCheckedComboBox || aCtrl is AlfaFileSelectorControl || aCtrl is AlfaUriControl) {
				aCtrl.Width = Math.Max(30, aNewWidth);
				aCtrl.Height = aNewHeight;
				return;
			}

			if (aCtrl is AlfaDesignTableLayoutPanel) {
				ctrlDef.Width = aNewWidth;
				ctrlDef.Height = aNewHeight;
				ResizeTableLayoutPanel(aCtrl);
				ctrlDef.Top = aCtrl.Top;
				ctrlDef.Width = aCtrl.Width;
				ctrlDef.Height = aCtrl.Height;
			}
			else {
				aCtrl.Width = Math.Max(4, aNewWidth);
				if (aCtrl is AlfaDesignStaticText) {
					ctrlDef.Height = aCtrl.Height = AlfaTableLayoutDesign.MeasureItem(ctrlDef, aCtrl.Width).Height;
				}
			}
		}

		/// <summary>
		/// The right edge follows the snapped pointer: with the control's left at 40 in overlay
		/// coordinates and the pointer snapped to 136, the new width is 96.
		/// </summary>
		protected bool SizeE(Point aPoint) {
			Point newPos = AdjustToGrid(aPoint);
			// With a grid larger than 1 the step is skipped when the pointer's X already equals
			// its snapped value.
			if (viewDesigner.GridSize > 1 && newPos.X == aPoint.X) {
				return false;
			}

			aPoint = newPos;
			if (!CanSizeHor(operation.Control)) {
				return false;
			}

			Point oLoc = operation.Control.Location;
			oLoc = operation.Control.Parent.PointToScreen(oLoc);
			oLoc = this.PointToClient(oLoc);
			SuspendLayout(operation.Control);
			this.ResizeControl(operation.Control, aPoint.X - oLoc.X, operation.Control.Height);
			ResumeLayout(operation.Control);
			return true;
		}

		/// <summary>
		/// The left edge follows the snapped pointer while the right edge stays fixed; the new Left
		/// is capped at Right minus 4 (30 for composites), so the width never goes below that
		/// minimum.
		/// </summary>
		protected bool SizeW(Point aPoint) {
			Point newPos = AdjustToGrid(aPoint);
			if (viewDesigner.GridSize > 1 && newPos.X == aPoint.X) {
				return false;
			}

			aPoint = newPos;
			if (!CanSizeHor(operation.Control)) {
				return false;
			}

			Point oLoc = operation.Control.Location;
			oLoc = operation.Control.Parent.PointToScreen(oLoc);
			oLoc = this.PointToClient(oLoc);
			int xMove = operation.Control.Left;
			if (operation.Control is AlfaEditSearchControl || operation.Control is AlfaRoleEditSearchControl || operation.Control is AlfaCheckedComboBox || operation.Control is AlfaFileSelectorControl || operation.Control is AlfaUriControl) {
				xMove = Math.Min(operation.Control.Right - 30, xMove + aPoint.X - oLoc.X);
			}
			else {
				xMove = Math.Min(operation.Control.Right - 4, xMove + aPoint.X - oLoc.X);
			}

			int xSize = operation.Control.Right - xMove;
			SuspendLayout(operation.Control);
			ResizeControl(operation.Control, xSize, operation.Control.Height);
			operation.Control.Left = xMove;
			ResumeLayout(operation.Control);
			return true;
		}

		/// <summary>
		/// Sets the height from the snapped pointer to the control's top, with a minimum of 4.
		/// </summary>
		protected bool SizeS(Point aPoint) {
			Point newPos = AdjustToGrid(aPoint);
			if (viewDesigner.GridSize > 1 && newPos.Y == aPoint.Y) {
				return false;
			}

			aPoint = newPos;
			if (!CanSizeVert(operation.Control)) {
				return false;
			}

			Point oLoc = operation.Control.Location;
			oLoc = operation.Control.Parent.PointToScreen(oLoc);
			oLoc = this.PointToClient(oLoc);
			SuspendLayout(operation.Control);
			operation.Control.Height = Math.Max(4, aPoint.Y - oLoc.Y);
			ResumeLayout(operation.Control);
			return true;
		}

		/// <summary>
		/// The top edge follows the snapped pointer with the bottom fixed; the new Top is capped at
		/// Bottom minus 4 so the height stays at least 4.
		/// </summary>
		protected bool SizeN(Point aPoint) {
			Point newPos = AdjustToGrid(aPoint);
			if (viewDesigner.GridSize > 1 && newPos.Y == aPoint.Y) {
				return false;
			}

			aPoint = newPos;
			if (!CanSizeVert(operation.Control)) {
				return false;
			}

			Point oLoc = operation.Control.Location;
			oLoc = operation.Control.Parent.PointToScreen(oLoc);
			oLoc = this.PointToClient(oLoc);
			int yMove = operation.Control.Top;
			yMove = Math.Min(operation.Control.Bottom - 4, yMove + aPoint.Y - oLoc.Y);
			int ySize = operation.Control.Bottom - yMove;
			SuspendLayout(operation.Control);
			Rectangle aRect = operation.Control.Bounds;
			aRect.Y = yMove;
			aRect.Height = ySize;
			operation.Control.Bounds = aRect;
			ResumeLayout(operation.Control);
			return true;
		}

		/// <summary>
		/// Move patterns appear only after the drag exceeds the grid size in either direction, then
		/// are erased and redrawn on each move.
		/// </summary>
		protected void MoveOperation(Point aPoint) {
			if (!this.operation.MovePatternDrawn) {
				if (Math.Abs(operation.StartPosition.X - aPoint.X) > viewDesigner.GridSize || Math.Abs(operation.StartPosition.Y - aPoint.Y) > viewDesigner.GridSize) {
					this.DrawMovePatterns(aPoint);
				}
			}
			else {
				if (this.operation.MovePatternDrawn) {
					HideMovePatterns();
					operation.Rectangles.Clear();
					DrawMovePatterns(aPoint);
				}
			}
		}

		/// <summary>
		/// The rubber band appears once the drag reaches the grid size; after that each move erases
		/// the old band and draws the new one.
		/// </summary>
		protected void SelectOperation(Point aPoint) {
			Rectangle rect = this.GetRubberBandRect(aPoint);
			if (operation.RubberBandDrawn) {
				this.DrawReversibleFrame(operation.RubberBand, this.BackColor, FrameStyle.Dashed);
				this.DrawReversibleFrame(rect, this.BackColor, FrameStyle.Dashed);
				operation.RubberBand = rect;
			}
			else {
				if (Math.Abs(operation.StartPosition.X - aPoint.X) >= viewDesigner.GridSize || Math.Abs(operation.StartPosition.Y - aPoint.Y) >= viewDesigner.GridSize) {
					this.DrawReversibleFrame(rect, this.BackColor, FrameStyle.Dashed);
					operation.RubberBand = rect;
				}
			}
		}

		/// <summary>
		/// Page creation has no rubber band; other types show one after a drag of more than 2
		/// pixels.
		/// </summary>
		protected void CreateOperation(Point aPoint) {
			if (operation.ControlType != "Page") {
				Rectangle rect = this.GetRubberBandRect(aPoint);
				if (operation.RubberBandDrawn) {
					this.DrawReversibleFrame(operation.RubberBand, this.BackColor, FrameStyle.Thick);
					this.DrawReversibleFrame(rect, this.BackColor, FrameStyle.Thick);
					operation.RubberBand = rect;
				}
				else {
					if (Math.Abs(operation.StartPosition.X - aPoint.X) > 2 || Math.Abs(operation.StartPosition.Y - aPoint.Y) > 2) {
						this.DrawReversibleFrame(rect, this.BackColor, FrameStyle.Thick);
						operation.RubberBand = rect;
					}
				}
			}
		}

		/// <summary>
		/// Enters tab-order mode: clears the selection and collects every descendant of the current
		/// page or panel as a tab stop for OnPaint and the change tracking.
		/// </summary>
		protected void StartTabOrderOperation() {
			operation.Operation = ViewDesignOperation.TabOrder;
			SelectControl(null);
			this.Cursor = GetOperationCursor(ViewDesignOperation.TabOrder);
			Control parent = GetCurrenTabPage();
			if (parent == null) {
				parent = controlPanel;
			}
			ArrayList controls = GetAllChildren(parent);
			operation.SetTabStopControls(controls);
			Repaint();
			CallEvents(null, true);
		}

		/// <summary>
		/// Builds the nested index label from the outermost ancestor inwards, two digits each:
		/// TabIndex 3 inside a panel with TabIndex 1 gives "01,03".
		/// </summary>
		protected string GetTabOrderLabelString(Control aControl) {
			string str = "";
			ArrayList parents = GetAllParents(aControl);
			parents.Insert(0, aControl);
			for (int i = parents.Count - 1; i >= 0; i--) {
				Control ctrl = (Control)parents[i];
				str += ctrl.TabIndex.ToString("D2");
				if (i > 0) {
					str += ",";
				}
			}

			return str;
		}

		/// <summary>
		/// Assigns a tab index on a tab-order click. A different control than the last clicked gets
		/// the last one's index plus one (the first click of a session keeps its index). Clicking
		/// the same control again cycles its index, wrapping to 0 past the sibling count, once
		/// changed; before that it takes the first gap in the sorted sibling indexes: 0,1,3 gives
		/// 2, and 0,1,2 gives 3.
		/// </summary>
		protected void SetControlOperationTabIndex(Control aControl) {
			bool refresh = false;
			Graphics gr = this.CreateGraphics();
			string str = GetTabOrderLabelString(aControl);
			RectangleF rectf = this.GetTabIndexLabelRect(gr, aControl, str);
			Rectangle r = new Rectangle((int)rectf.Left, (int)rectf.Top, (int)Math.Ceiling((double)rectf.Width), (int)Math.Ceiling((double)rectf.Width));
			r.Inflate(4, 4);
			if (tabControl != aControl) {
				if (tabControl != null) {
					SetTabIndex(aControl, tabControl.TabIndex + 1);
				}

				tabControl = aControl;
				operation.SetTabIndexChanged(aControl);
				refresh = true;
			}
			else {
				ArrayList siblings = this.GetSiblings(aControl);
				if (siblings.Count > 0) {
					if (operation.GetTabIndexChanged(aControl)) {
						int n = aControl.TabIndex;
						n++;
						if (n >= siblings.Count + 1) {
							n = 0;
						}

						SetTabIndex(aControl, n);
					}
					else {
						AlfaIntArray list = new AlfaIntArray(siblings.Count);
						for (int i = 0; i < siblings.Count; i++) {
							Control ctrl = (Control)siblings[i];
							list.Add(ctrl.TabIndex);
						}

						list.Sort();
						int nMin = 0;
						bool equal = false;
						for (int i = 0; i < list.Count; i++) {
							nMin = i;
							if (list[i] > nMin) {
								equal = true;
								break;
							}
						}

						SetTabIndex(aControl, nMin + (equal ? 0 : 1));
					}

					operation.SetTabIndexChanged(aControl);
					refresh = true;
				}
				else {
					SetTabIndex(aControl, 0);
					operation.SetTabIndexChanged(aControl);
					refresh = true;
				}
			}

			// When every tab stop has been changed the change marks are cleared and the whole
			// overlay refreshed.
			if (operation.AllTabIndexesChanged()) {
				operation.ResetTabIndexesChanged();
				this.Refresh();
				refresh = false;
			}

			gr.Dispose();
			if (refresh) {
				Invalidate();
			}
		}

		/// <summary>
		/// The selection's definitions go to the clipboard as XML text that stays available after
		/// the application exits.
		/// </summary>
		protected void CopySelectedControls() {
			string buffer = ControlsToXml(selection);
			Clipboard.SetDataObject(buffer, true);
		}

		/// <summary>
		/// Pastes clipboard XML into the container and screen point stored in anInfo; errors are
		/// shown as warnings.
		/// </summary>
		protected void Paste(DesignControlInfo anInfo) {
			string strBuffer = "";
			try {
				IDataObject data = Clipboard.GetDataObject();
				if (data.GetDataPresent(DataFormats.UnicodeText)) {
					strBuffer = (string)data.GetData(DataFormats.UnicodeText);
					ControlsFromXml(strBuffer, anInfo);
				}
			}
			catch (Exception e) {
				AlfaGui.ShowWarning(e.Message);
			}
		}

		/// <summary>
		/// When the live control's class no longer fits its definition's type, it is deleted
		/// without touching definitions and re-created from the definition in the same parent, then
		/// selected.
		/// </summary>
		internal void RescanControlType(Control aCtrl, AlfaControlDef aControlDef) {
			if (!CheckControlType(aCtrl, aControlDef)) {
				Control aParent = aCtrl.Parent;
				ArrayList a = new ArrayList();
				a.Add(aCtrl);
				DeleteControls(a, false);
				aCtrl = controlPanel.CreateControl(aParent, aControlDef);
				SelectControl(aCtrl);
			}
		}

		/// <summary>
		/// Only the listed types have a class check; every other type counts as matching.
		/// </summary>
		private bool CheckControlType(Control aCtrl, AlfaControlDef aControlDef) {
			switch (aControlDef.Type) {
				case "ComboBox":
					if (!(aCtrl is ComboBox)) {
						return false;
					}

					break;

				case "RadioButtonGroup":
					if (!(aCtrl is GroupBox)) {
						return false;
					}

					break;

				case "EditSearch":
					if (!(aCtrl is AlfaEditSearchControl)) {
						return false;
					}

					break;

				case "RoleEditSearch":
					if (!(aCtrl is AlfaRoleEditSearchControl)) {
						return false;
					}

					break;

				case "TimePicker":
					if (!(aCtrl is AlfaDesignTimePicker)) {
						return false;
					}

					break;

				case "CheckedComboBox":
					if (!(aCtrl is AlfaCheckedComboBox)) {
						return false;
					}

					break;
			}

			return true;
		}

		/// <summary>
		/// Brings the live control in line with its edited definition: mandatory mark, texts, tab
		/// index, margin, dock, caption label, font and colors, then geometry. Table layouts are
		/// rebuilt, cell children get their spans, and free controls take the definition's position
		/// and size.
		/// </summary>
		internal void RescanControl(AlfaControlDef aControlDef) {
			Control aCtrl = FindControlFromDef(controlPanel, aControlDef);
			if (aCtrl == null) {
				return;
			}

			RescanControlMandatoryFlag(aCtrl, aControlDef);
			Control label = viewDesigner.DesignPanel.GetLabel(aCtrl);
			if (aCtrl is AlfaPage30) {
				((AlfaPage30)aCtrl).Caption = aControlDef.Caption;
			}

			if (aCtrl is ComboBox) {
				aCtrl.Text = aControlDef.Name;
			}

			if (aCtrl is GroupBox) {
				aCtrl.Text = aControlDef.Name;
			}

			if (aCtrl is ListBox) {
				(aCtrl as ListBox).Items.Clear();
				(aCtrl as ListBox).Items.Add(aControlDef.Name);
			}

			if (aCtrl is AlfaDesignStaticText || aCtrl is AlfaDesignGroupBox || aCtrl is CheckBox || aCtrl is Button || aCtrl is GroupBox) {
				aCtrl.Text = aControlDef.Caption;
			}

			if (aCtrl is AlfaDesignPresentationControl) {
				if (aControlDef.Source != "") {
					((AlfaDesignPresentationControl)aCtrl).Title = "Presentation\r\n\"" + aControlDef.Source + "\"";
				}
				else {
					((AlfaDesignPresentationControl)aCtrl).Title = "Presentation";
				}
			}

			// Negative tab indexes in the definition become 0.
			aCtrl.TabIndex = Math.Max(0, aControlDef.TabIndex);
			// Parent layout is suspended while margin, dock, caption and font change, then resumed
			// once.
			aCtrl.Parent.SuspendLayout();
			aCtrl.Margin = AlfaGui.ToWinPadding(aControlDef.Style.Margin);
			if (aControlDef.Type != "Tab" && aControlDef.Type != "Page") {
				this.controlPanel.DockControl(aCtrl, aControlDef.Dock);
			}

			if (label != null) {
				label.Text = aControlDef.Caption;
			}
			else {
				// A control without a label gets one created when its kind can have a caption
				// control.
				if (CanHaveCaptionControl(aCtrl)) {
					label = controlPanel.CreateCaptionControl(aCtrl.Parent, aCtrl, aControlDef, true);
					if (label != null) {
						label.Text = aControlDef.Caption;
					}
				}
			}

			if (aCtrl is AlfaDesignStaticText) {
				aCtrl.Height = AlfaTableLayoutDesign.MeasureItem(aControlDef, aControlDef.Width).Height;
				aControlDef.Height = aCtrl.Height;
			}

			if (aCtrl is AlfaViewLegendControl || aCtrl is AlfaDesignStaticText) {
				aCtrl.Invalidate();
			}

			if (aControlDef.CanHaveColor) {
				try {
					aCtrl.BackColor = aControlDef.BgColor;
					aCtrl.ForeColor = aControlDef.FgColor;
				}
				catch (Exception e) {
					LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
				}
			}

			controlPanel.SetControlFont(aCtrl, aControlDef);
			aCtrl.Parent.ResumeLayout(true);
			aCtrl.Parent.Invalidate(true);
			if (aControlDef.IsTableLayoutPanel) {
				RescanTableLayoutPanel(aCtrl);
			}
			else if (aCtrl.Parent is AlfaDesignTableLayoutPanel) {
				this.RescanControlInTablePanel(aCtrl, aControlDef);
				aCtrl.Width = aControlDef.Width;
				aCtrl.Height = aControlDef.Height;
				aCtrl.Invalidate(true);
			}
			else {
				if (aControlDef.Type != "Tab" && aControlDef.Type != "Page") {
					Point oldLocation = new Point(aCtrl.Left, aCtrl.Top);
					// Sizes below 4 are raised to 4, written to the control and read back, so the
					// definition holds what the control actually accepted.
					aControlDef.Width = Math.Max(4, aControlDef.Width);
					aControlDef.Height = Math.Max(4, aControlDef.Height);
					aCtrl.Left = aControlDef.Left;
					aCtrl.Top = aControlDef.Top;
					aCtrl.Width = aControlDef.Width;
					aCtrl.Height = aControlDef.Height;
					aControlDef.Left = aCtrl.Left;
					aControlDef.Top = aCtrl.Top;
					aControlDef.Height = aCtrl.Height;
					aControlDef.Width = aCtrl.Width;
					Size aux = new Size(aCtrl.Left - oldLocation.X, aCtrl.Top - oldLocation.Y);
					AdjustCaptionPosition(aCtrl, aux);
				}
			}
		}

		/// <summary>
		/// Keeps the mandatory mark in step with Presence: a mark exists only when Presence is
		/// Always. Table-layout children are skipped.
		/// </summary>
		private void RescanControlMandatoryFlag(Control aCtrl, AlfaControlDef aControlDef) {
			if (aCtrl.Parent is AlfaDesignTableLayoutPanel) {
				return;
			}

			Control ml = null;
			for (int i = 0; i < aCtrl.Parent.Controls.Count; i++) {

				if (aCtrl.Parent.Controls[i] is MandatoryLabel) {
					MandatoryLabel l = (MandatoryLabel)aCtrl.Parent.Controls[i];
					if (l.Owner == aCtrl) {
						ml = l;
						break;
					}
				}
			}

			if (aControlDef.Presence != PropPresence.Always && ml != null) {
				aCtrl.Parent.Controls.Remove(ml);
			}

			if (aControlDef.Presence == PropPresence.Always && ml == null) {
				controlPanel.CreateMandatoryMark(aCtrl.Parent, aCtrl, aControlDef, aCtrl.Right);
			}
		}

		/// <summary>
		/// Reapplies the table definition's row and column layout to the live panel, then the
		/// child's spans.
		/// </summary>
		private void RescanControlInTablePanel(Control aCtrl, AlfaControlDef aControlDef) {
			try {
				AlfaDesignTableLayoutPanel tableCtrl = (AlfaDesignTableLayoutPanel)aCtrl.Parent;
				AlfaControlDef tableCtrlDef = (AlfaControlDef)(tableCtrl).Tag;
				//new display scroll framework support
				Point location = tableCtrl.Parent.AutoScrollOffset;
				AlfaTableLayoutDesign tableLayoutDesign = new AlfaTableLayoutDesign(tableCtrlDef);
				tableLayoutDesign.Init();
				tableCtrl.SetProperties(tableLayoutDesign);
				tableCtrl.SetColumnSpan(aCtrl, aControlDef.ColSpan);
				tableCtrl.SetRowSpan(aCtrl, aControlDef.RowSpan);
				//new display scroll framework support
				tableCtrl.Parent.AutoScrollOffset = location;
			}
			catch (Exception e) {
				LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
			}
		}

		/// <summary>
		/// Replaces a table layout panel with a fresh one built from its definition, at the same
		/// z-order index. The selection is cleared and the operation reset because the old panel
		/// and its children are disposed. Returns null when anything fails, after logging it.
		/// </summary>
		private AlfaDesignTableLayoutPanel RescanTableLayoutPanel(Control aCtrl) {
			try {
				AlfaControlDef aControlDef = (AlfaControlDef)aCtrl.Tag;
				this.operation.Reset();
				Control aParent = aCtrl.Parent;
				AlfaDesignTableLayoutPanel tableCtrl = (AlfaDesignTableLayoutPanel)aCtrl;
				this.selection.Clear();
				aParent.SuspendLayout();
				int index = aParent.Controls.GetChildIndex(tableCtrl);
				tableCtrl.Visible = false;
				aParent.Controls.Remove(tableCtrl);
				tableCtrl.Dispose();
				tableCtrl = (AlfaDesignTableLayoutPanel)controlPanel.CreateControl(aParent, aControlDef);
				aParent.Controls.SetChildIndex(tableCtrl, index);
				aParent.ResumeLayout();
				return tableCtrl;
			}
			catch (Exception e) {
				LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
			}

			return null;
		}

		/// <summary>
		/// Sets the panel size from its definition, reapplies its layout, and recurses into nested
		/// table layout panels at any depth.
		/// </summary>
		private void ResizeTableLayoutPanel(Control aCtrl) {
			AlfaControlDef aControlDef = (AlfaControlDef)aCtrl.Tag;
			AlfaTableLayoutDesign tableLayoutDesign = new AlfaTableLayoutDesign(aControlDef);
			tableLayoutDesign.Init();
			aCtrl.Width = aControlDef.Width;
			aCtrl.Height = aControlDef.Height;
			((AlfaDesignTableLayoutPanel)aCtrl).SetProperties(tableLayoutDesign);
			for (int i = 0; i < aCtrl.Controls.Count; i++) {
				ResizeTableLayoutPanelRecursive(aCtrl.Controls[i]);
			}
		}

		private void ResizeTableLayoutPanelRecursive(Control aCtrl) {
			if (aCtrl is AlfaDesignTableLayoutPanel) {
				this.ResizeTableLayoutPanel(aCtrl);
				return;
			}

			for (int i = 0; i < aCtrl.Controls.Count; i++) {
				this.ResizeTableLayoutPanelRecursive(aCtrl.Controls[i]);
			}
		}

		// ####################################################

		protected void CmMoveTabLeft(AlfaUniEntry anEntry) {
			AlfaPage30 page = (AlfaPage30)anEntry.Tag;
			if (page != null) {
				AlfaTabControl30 tabCtrl = GetTabControl();
				if (tabCtrl != null) {
					int index = tabCtrl.Pages.IndexOf(page);
					tabCtrl.MovePageToPos(page, index - 1);
					tabCtrl.SelectPage(index - 1);
					SelectControl(null);
					AlfaControlDef otherCd = (AlfaControlDef)tabCtrl.Tag;
					AlfaControlDef child = otherCd.Controls[index];
					otherCd.Controls.RemoveAt(index);
					otherCd.Controls.Insert(index - 1, child);
					CallEvents(null, true);
				}
			}
		}

		/// <summary>
		/// Moves a page one place right; when that is past the end of the definition list the
		/// definition is appended.
		/// </summary>
		protected void CmMoveTabRight(AlfaUniEntry anEntry) {
			AlfaPage30 page = (AlfaPage30)anEntry.Tag;
			if (page != null) {
				AlfaTabControl30 tabCtrl = GetTabControl();
				if (tabCtrl != null) {
					int index = tabCtrl.Pages.IndexOf(page);
					tabCtrl.MovePageToPos(page, index + 1);
					tabCtrl.SelectPage(index + 1);
					SelectControl(null);
					AlfaControlDef otherCd = (AlfaControlDef)tabCtrl.Tag;
					AlfaControlDef child = otherCd.Controls[index];
					otherCd.Controls.RemoveAt(index);
					if (index + 1 >= otherCd.Controls.Count) {
						otherCd.Controls.Add(child);
					}
					else {
						otherCd.Controls.Insert(index + 1, child);
					}

					CallEvents(null, true);
				}
			}
		}

		protected void CmPaste(AlfaUniEntry anEntry) {
			DesignControlInfo info = (DesignControlInfo)anEntry.Tag;
			if (info == null) {
				return;
			}

			Paste(info);
		}

		/// <summary>
		/// Paste is enabled only on containers whose definition says so and when the clipboard
		/// holds text.
		/// </summary>
		protected void CePaste(AlfaUniEntry anEntry) {
			anEntry.Enabled = false;

			DesignControlInfo info = (DesignControlInfo)anEntry.Tag;
			if (info == null) {
				return;
			}

			AlfaControlDef ctrlDef = (AlfaControlDef)info.Control.Tag;
			if (ctrlDef == null) {
				return;
			}

			if (!ctrlDef.IsContainerControl) {
				return;
			}

			try {
				IDataObject data = Clipboard.GetDataObject();
				if (data.GetDataPresent(DataFormats.Text)) {
					anEntry.Enabled = true;
				}
			}
			catch (Exception e) {
				LogHelper.WriteDebug(AlfaGlobalSubjects.AlfaDesign, e.Message, e);
			}
		}

		protected void CmCut(AlfaUniEntry anEntry) {
			CopySelectedControls();
			DeleteSelectedControls();
		}

		/// <summary>
		/// Cut and copy from the context menu need exactly one selected control.
		/// </summary>
		protected void CeCut(AlfaUniEntry anEntry) {
			anEntry.Enabled = false;
			if (selection.Count != 1) {
				return;
			}

			DesignControlInfo info = (DesignControlInfo)anEntry.Tag;
			if (info == null) {
				return;
			}

			if (info.Control != null) {
				anEntry.Enabled = true;
			}
		}

		protected void CmCopy(AlfaUniEntry anEntry) {
			string buffer = ControlsToXml(this.selection);
			Clipboard.SetDataObject(buffer, true);
		}

		protected void CeCopy(AlfaUniEntry anEntry) {
			anEntry.Enabled = false;
			if (selection.Count != 1) {
				return;
			}

			DesignControlInfo info = (DesignControlInfo)anEntry.Tag;
			if (info == null) {
				return;
			}

			if (info.Control != null) {
				anEntry.Enabled = true;
			}
		}

		protected void CmDelete(AlfaUniEntry anEntry) {
			DeleteSelectedControls();
		}

		protected void CeDelete(AlfaUniEntry anEntry) {
			anEntry.Enabled = false;
			if (selection.Count > 0) {
				anEntry.Enabled = true;
			}
		}

		/// <summary>
		/// Applies the border style picked in the dialog to all four borders of every selected
		/// control's definition, then repaints and reports each control.
		/// </summary>
		protected void CmSetAllBorders(AlfaUniEntry anEntry) {
			AlfaControlBorderDlg dlg = new AlfaControlBorderDlg();
			DialogResult res = dlg.ShowDialog(this);
			dlg.Dispose();
			if (res != DialogResult.OK) {
				return;
			}

			for (int i = 0; i < selection.Count; i++) {
				Control aControl = (Control) selection[i];
				AlfaControlDef aControlDef = (AlfaControlDef) aControl.Tag;
				if (aControl != null) {
					aControlDef.Style.BorderLeft = new AlfaBorderStyle( dlg.BorderStyle );
					aControlDef.Style.BorderRight = new AlfaBorderStyle( dlg.BorderStyle );
					aControlDef.Style.BorderTop= new AlfaBorderStyle( dlg.BorderStyle );
					aControlDef.Style.BorderBottom= new AlfaBorderStyle( dlg.BorderStyle );
					aControl.Invalidate( true );
					CallEvents( aControl, true );
				}
			}
		}		

		/// <summary>
		/// Row and column editing: the target panel is the clicked panel or the parent of the
		/// clicked cell child, and the cell comes from the stored click location. The definition is
		/// edited through AlfaTableLayoutDesign, the panel rebuilt and selected; errors appear in
		/// an error box.
		/// </summary>
		protected void CmTableLayoutOperation(AlfaUniEntry anEntry) {
			DesignControlInfo info = (DesignControlInfo)anEntry.Tag;
			if (info == null) {
				return;
			}

			Control view = info.Control;
			if (view.Parent is AlfaDesignTableLayoutPanel) {
				view = view.Parent;
			}

			if (!(view is AlfaDesignTableLayoutPanel)) {
				return;
			}

			Point p = view.PointToClient(info.Location);
			AlfaDesignTableLayoutPanel tableView = (AlfaDesignTableLayoutPanel)view;
			p = tableView.GetRowColumnFromPoint(p);
			AlfaGui.ShowInfo(string.Format("Row: {0}, Column: {1}", p.Y, p.X));
			AlfaControlDef viewDef = (AlfaControlDef)view.Tag;
			try {
				AlfaTableLayoutDesign layoutDesign = new AlfaTableLayoutDesign(viewDef);
				layoutDesign.Init();
				bool bRescan = false;
				switch (anEntry.Name) {
					case "CmAddColumnRight":
						layoutDesign.AddColumnRight(p.X);
						bRescan = true;
						break;
					case "CmAddColumnLeft":
						layoutDesign.AddColumnLeft(p.X);
						bRescan = true;
						break;
					case "CmRemoveColumn":
						layoutDesign.RemoveColumn(p.X);
						bRescan = true;
						break;
					case "CmAddRowUp":
						layoutDesign.AddRowUp(p.Y);
						bRescan = true;
						break;
					case "CmAddRowDown":
						layoutDesign.AddRowDown(p.Y);
						bRescan = true;
						break;
					case "CmRemoveRow":
						layoutDesign.RemoveRow(p.Y);
						bRescan = true;
						break;
				}

				if (bRescan) {
					tableView = RescanTableLayoutPanel(tableView);
					Repaint();
					CallEvents(null, true);
					this.Refresh();
				}

				SelectControl(tableView);
			}
			catch (Exception e) {
				AlfaGui.ShowError(this, e);
			}
		}

		/// <summary>
		/// Raises the designer's go-to-definition event when it has subscribers, passing the view
		/// and the control definition.
		/// </summary>
		protected void CmGoToSourceDef(AlfaUniEntry anEntry) {
			AlfaControlDef aControlDef = (AlfaControlDef)anEntry.Tag;
			// this should cause the design window to be changed wih that info!
			if (this.viewDesigner.DesignGoToDefEvent != null) {
				AlfaDesignViewEventArgs args = new AlfaDesignViewEventArgs(this.viewDesigner.ViewDef, aControlDef);
				this.viewDesigner.DesignGoToDefEvent(this, args);
			}
		}

		/// <summary>
		/// The last child index is the back of the WinForms z-order; the label is given the same
		/// last index.
		/// </summary>
		protected void CmSendToBack(AlfaUniEntry anEntry) {
			Control aControl = (Control)anEntry.Tag;
			if (aControl != null) {
				Control label = GetLabel(aControl);
				aControl.Parent.Controls.SetChildIndex(aControl, aControl.Parent.Controls.Count - 1);
				if (label != null) {
					label.Parent.Controls.SetChildIndex(label, aControl.Parent.Controls.Count - 1);
				}

				CallEvents(curCtrl, true);
				Repaint();
			}
		}

		/// <summary>
		/// Index 0 is the front; the label goes to index 1, just behind its control.
		/// </summary>
		protected void CmMoveToFront(AlfaUniEntry anEntry) {
			Control aControl = (Control)anEntry.Tag;
			if (aControl != null) {
				Control label = GetLabel(aControl);
				aControl.Parent.Controls.SetChildIndex(aControl, 0);
				if (label != null) {
					label.Parent.Controls.SetChildIndex(label, 1);
				}

				CallEvents(curCtrl, true);
				Repaint();
			}
		}

		internal AlfaControlDef GetDefinition(Control aControl) {
			AlfaControlDef ctrlDef = null;
			if (aControl != null && aControl.Tag != null && aControl.Tag is AlfaControlDef) {
				ctrlDef = (AlfaControlDef)aControl.Tag;
			}

			return ctrlDef;
		}

		/// <summary>
		/// Collects every control name in the designer and returns the type plus the first unused
		/// number.
		/// </summary>
		protected string GetNewControlName(string aType) {
			AlfaStrArray allNames = new AlfaStrArray();
			GetAllControlNames(ref allNames);
			return GetNewControlName(aType, allNames);
		}

		/// <summary>
		/// Counts up from 1: with Button1 and Button2 taken, "Button" gives "Button3".
		/// </summary>
		protected string GetNewControlName(string aType, AlfaStrArray allNames) {
			int index = 1;
			string aName = "";
			while (true) {
				aName = aType + index.ToString();
				if (allNames.IndexOf(aName) < 0) {
					break;
				}

				index++;
			}

			return aName;
		}

		/// <summary>
		/// Breadth-first walk of the whole designer; definition names are used where present,
		/// control names otherwise. Tab controls are walked through their Pages collection.
		/// </summary>
		protected void GetAllControlNames(ref AlfaStrArray names) {
			ArrayList queue = new ArrayList();
			queue.Add(controlPanel);

			while (queue.Count > 0) {
				Control ctrl = (Control)queue[0];
				queue.RemoveAt(0);
				if (ctrl != controlPanel && !IsAttachedLabel(ctrl)) {
					AlfaControlDef ctrlDef = GetDefinition(ctrl);
					if (ctrlDef != null) {
						names.Add(ctrlDef.Name);
					}
					else {
						names.Add(ctrl.Name);
					}
				}

				if (ctrl is AlfaTabControl30) {
					AlfaTabControl30 tabCtrl = (AlfaTabControl30)ctrl;
					for (int i = 0; i < tabCtrl.Pages.Count; i++) {
						queue.Add(tabCtrl.Pages[i]);
					}
				}
				else {
					for (int i = 0; i < ctrl.Controls.Count; i++) {
						queue.Add(ctrl.Controls[i]);
					}
				}
			}
		}

		protected void SuspendLayout(Control aControl) {
			aControl.SuspendLayout();
		}

		/// <summary>
		/// Composite and table layout controls resume their own layout; other controls resume their
		/// parent's, which suspended the same way in SuspendLayout only for the control itself.
		/// </summary>
		protected void ResumeLayout(Control aControl) {
			if (aControl is AlfaEditSearchControl || aControl is AlfaRoleEditSearchControl || aControl is AlfaCheckedComboBox || aControl is AlfaFileSelectorControl || aControl is AlfaUriControl || aControl is AlfaDesignTableLayoutPanel) {
				aControl.ResumeLayout(true);
			}
			else {
				aControl.Parent.ResumeLayout(true);
			}
		}

		/// <summary>
		/// Removes entries that have an ancestor in the same list: with a panel and its button both
		/// present only the panel remains, and the button travels with it. Iterates backwards so
		/// removals do not skip entries.
		/// </summary>
		protected void RemoveChildren(ArrayList controls) {
			for (int i = controls.Count - 1; i >= 0; i--) {
				Control p = ((Control)controls[i]).Parent;
				bool found = false;
				while (p != null && p != controlPanel) {
					if (controls.IndexOf(p) >= 0) {
						found = true;
						break;
					}

					p = p.Parent;
				}

				if (found) {
					controls.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Notifies the view designer: a null control reports no current control and returns
		/// without marking the document changed; the primary control reports its definition; any
		/// other control reports nothing but still marks the document changed when bChanged is set.
		/// </summary>
		protected void CallEvents(Control aControl, bool bChanged) {
			if (aControl == null) {
				viewDesigner.CallEvents(null, bChanged);
				return;
			}
			else if (aControl == curCtrl) {
				AlfaControlDef aControlDef = (AlfaControlDef)aControl.Tag;
				viewDesigner.CallEvents(aControlDef, bChanged);
			}

			if (bChanged) {
				viewDesigner.DesignManager.DocumentChanged(viewDesigner);
			}
		}

		/// <summary>
		/// Moves a definition between parent definition lists; the control panel stands for the
		/// view's top-level list. Adding checks Contains so repeated calls do not duplicate;
		/// passing the same old and new parent removes and re-adds, leaving the definition at the
		/// end of the list.
		/// </summary>
		protected void AdjustDefParent(Control aControl, Control oldParent, Control newParent) {
			AlfaControlDef aControlDef = GetDefinition(aControl);
			if (aControlDef != null) {
				if (oldParent != null) {
					if (oldParent == controlPanel) {
						viewDesigner.ViewDef.Controls.Remove(aControlDef);
					}
					else {
						AlfaControlDef parentDef = GetDefinition(oldParent);
						if (parentDef != null) {
							parentDef.Controls.Remove(aControlDef);
						}
					}
				}

				if (newParent != null) {
					if (newParent == controlPanel) {
						AlfaViewDef viewDef = viewDesigner.ViewDef;
						if (!viewDef.Controls.Contains(aControlDef)) {
							viewDef.Controls.Add(aControlDef);
						}
					}
					else {
						AlfaControlDef parentDef = GetDefinition(newParent);
						if (parentDef != null) {
							if (!parentDef.Controls.Contains(aControlDef)) {
								parentDef.Controls.Add(aControlDef);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies position, size and tab index from the live control into its definition.
		/// </summary>
		protected void AdjustDefGeometry(Control aControl) {
			AlfaControlDef aControlDef = (AlfaControlDef)aControl.Tag;
			if (aControlDef != null) {
				aControlDef.Left = aControl.Left;
				aControlDef.Top = aControl.Top;
				aControlDef.Width = aControl.Width;
				aControlDef.Height = aControl.Height;
				aControlDef.TabIndex = aControl.TabIndex;
			}
		}

		protected void AdjustDefTabIndex(Control aControl) {
			Control aParent = aControl.Parent;
			for (int i = 0; i < aParent.Controls.Count; i++) {
				Control child = aParent.Controls[i];
				if (IsAttachedLabel(child)) {
					continue;
				}

				AlfaControlDef ctrlDef = (AlfaControlDef)child.Tag;
				if (ctrlDef != null) {
					ctrlDef.TabIndex = child.TabIndex;
				}
			}
		}

		// Control.Parent.Controls.SetChildIndex permite mover sem mexer no label
		// Esta rotina tem que mover o label para não estragar a visualizacão
		internal void SetChildIndex(Control aControl, Control aParent, int index) {
			// Index changes are ignored for empty parents, out-of-range indexes and table layouts;
			// otherwise the label is kept directly behind its control.
			if (aParent.Controls.Count == 0 || index < 0 || index >= aParent.Controls.Count || aParent is AlfaDesignTableLayoutPanel) {
				return;
			}

			Control label = GetLabel(aControl);
			if (index == 0) {
				aParent.Controls.SetChildIndex(aControl, index);
				if (label != null && aParent.Controls.IndexOf(label) >= 0) {
					aParent.Controls.SetChildIndex(label, index + 1);
				}
			}
			else {
				aParent.Controls.SetChildIndex(aControl, index);
				int indexLabel = aParent.Controls.IndexOf(label);
				if (indexLabel >= 0) {
					if (indexLabel > index) {
						aParent.Controls.SetChildIndex(label, index + 1);
					}
					else {
						aParent.Controls.SetChildIndex(label, index);
					}
				}
			}
		}

		/// <summary>
		/// Serializes the top-most controls of the list, their nested definitions included, as a
		/// temporary view named "__dummy__" in UTF-8. The temporary view's list is cleared
		/// afterwards so it holds no definitions.
		/// </summary>
		protected string ControlsToXml(ArrayList array) {
			AlfaViewDef xVV = new AlfaViewDef();
			xVV.Name = "__dummy__";
			ArrayList list = new ArrayList(array.Count);
			for (int i = 0; i < array.Count; i++) {
				list.Add(array[i]);
			}

			RemoveChildren(list);
			for (int i = 0; i < list.Count; i++) {
				AlfaControlDef ctrlDef = GetDefinition((Control)list[i]);
				if (ctrlDef != null) {
					xVV.Controls.Add(ctrlDef);
				}
			}

			MemoryStream strBuffer = new MemoryStream();
			AlfaXmlWriter writer = new AlfaXmlWriter(strBuffer, Encoding.UTF8);
			xVV.WriteXml(writer);
			writer.Flush();
			strBuffer.Position = 0;
			StreamReader sr = new StreamReader(strBuffer, Encoding.UTF8);
			string buffer = sr.ReadToEnd();
			xVV.Controls.Clear();
			strBuffer.Close();
			writer.Close();
			sr.Close();
			return buffer;
		}

		/// <summary>
		/// Re-creates controls from clipboard or saved XML. A tab control in the XML replaces the
		/// whole design; pages join the existing or a new tab control; other controls are renamed
		/// on clashes, moved so their top-left is at the paste point and created in the target
		/// container. Errors appear in a message box.
		/// </summary>
		protected void ControlsFromXml(string text, DesignControlInfo aControlInfo) {
			if (text == "") {
				return;
			}

			this.SelectControl(null);

			try {
				MemoryStream strBuffer = new MemoryStream(1024);
				BinaryWriter bw = new BinaryWriter(strBuffer, Encoding.UTF8);
				// The characters are written UTF-8 encoded into the memory stream and read back
				// through a reader positioned at the start.
				bw.Write(text.ToCharArray());
				StreamReader sr = new StreamReader(strBuffer, Encoding.UTF8);
				strBuffer.Seek(0, SeekOrigin.Begin);
				XmlTextReader xmlTextReader = new XmlTextReader(sr);
				// No resolver, so no external entities or DTDs are fetched while reading.
				xmlTextReader.XmlResolver = null;
				AlfaViewDef view = new AlfaViewDef();
				while (xmlTextReader.Read()) {
					if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "AlfaView") {
						view.ReadXml(xmlTextReader);
						break;
					}
				}

				if (view.Controls.Count == 0) {
					return;
				}

				AlfaControlDef tabDef = null;
				AlfaControlDefArray pages = new AlfaControlDefArray();
				AlfaControlDefArray ctrlDefs = new AlfaControlDefArray(view.Controls.Count);
				// Walked backwards with insertion at 0, so ctrlDefs keeps document order while the
				// definitions leave the temporary view.
				for (int i = view.Controls.Count - 1; i >= 0; i--) {
					AlfaControlDef aControlDef = view.Controls[i];
					ctrlDefs.Insert(0, aControlDef);
					view.Controls.Remove(aControlDef);
					if (aControlDef.Type == "Tab") {
						tabDef = aControlDef;
					}

					if (aControlDef.Type == "Page") {
						pages.Add(aControlDef);
					}
				}

				if (tabDef != null) {
					DeleteAllControls();
					Control tabCtrl = controlPanel.CreateControl(controlPanel, tabDef);
					AdjustDefParent(tabCtrl, null, controlPanel);
				}
				else {
					AlfaStrArray allNames = new AlfaStrArray();
					GetAllControlNames(ref allNames);
					CheckControlNames(ctrlDefs, allNames);
					// there are tabs in the buffer: we must put them in a tab control or equivalent.
					if (pages.Count > 0) {
						AlfaTabControl30 tabControl = this.GetTabControl();
						if (tabControl == null) {
							// create the tab control
							tabDef = new AlfaControlDef();
							tabDef.Type = "Tab";
							tabDef.Name = "Tab1";
							tabControl = (AlfaTabControl30)controlPanel.CreateControl(controlPanel, tabDef);
							AdjustDefParent(tabControl, null, controlPanel);
						}

						for (int i = 0; i < pages.Count; i++) {
							AlfaControlDef page = pages[i];
							Control ctrl = controlPanel.CreateControl(tabControl, page);
							tabControl.SelectPage(tabControl.PageCount - 1);
							AdjustDefParent(ctrl, tabControl, tabControl);
						}

						CallEvents(null, true);
					}
					else {
						// Example: definitions at (40,60) and (120,60) are shifted to (0,0) and
						// (80,0), then by the paste point in the parent, say (200,100), to
						// (200,100) and (280,100).
						Point mp = ctrlDefs.GetMinPosition();
						ctrlDefs.Offset(-mp.X, -mp.Y);
						Point localPoint = new Point(100, 100);
						// Without paste information the container found at overlay point (100,100)
						// is used.
						Control parent = FindParentControlFromPoint(localPoint);
						if (aControlInfo != null) {
							parent = aControlInfo.Control;
							Point p = parent.PointToClient(aControlInfo.Location);
							ctrlDefs.Offset(p.X, p.Y);
							if (parent is AlfaDesignTableLayoutPanel) {
								// Only the first definition is pasted into a table layout, in the
								// clicked cell; definitions containing a table layout are
								// rejected.
								ctrlDefs.RemoveAllButFirst();
								AlfaDesignTableLayoutPanel parentTableLayoutPanel = (AlfaDesignTableLayoutPanel)parent;
								AlfaControlDef parentControlDef = (AlfaControlDef)parentTableLayoutPanel.Tag;
								Point cell = parentTableLayoutPanel.GetRowColumnFromPoint(p);
								if (ctrlDefs.Count > 0) {
									if (ctrlDefs[0].FindControlByType("TableLayoutPanel") != null) {
										this.ResetOperation();
										throw new Exception(Tr.Translate("Included table layout panels are not supported."));
									}

									ctrlDefs[0].RowIndex = cell.Y;
									ctrlDefs[0].ColIndex = cell.X;
									parentControlDef.Controls.Adjoin(ctrlDefs[0]);
								}
							}
						}

						ArrayList selected = new ArrayList(ctrlDefs.Count);
						for (int i = 0; i < ctrlDefs.Count; i++) {
							AlfaControlDef ctrlDef = ctrlDefs[i];
							if (parent is AlfaDesignTableLayoutPanel) {
								parent = RescanTableLayoutPanel(parent);
								Control ctrl = FindControlFromDef(parent, ctrlDef);
								if (ctrl != null) {
									selected.Add(ctrl);
								}
							}
							else {
								// Pasted free controls are undocked so they keep their computed
								// positions.
								ctrlDef.Dock = "None";
								Control ctrl = controlPanel.CreateControl(parent, ctrlDef);
								if (ctrl != null) {
									// Same old and new parent: registers the definition in the
									// parent's definition list, placing it last.
									AdjustDefParent(ctrl, ctrl.Parent, ctrl.Parent);
									SetChildIndex(ctrl, ctrl.Parent, 0);
									AdjustDefGeometry(ctrl);
									selected.Add(ctrl);
								}
							}
						}

						CallEvents(null, true);
						SelectControls(selected);
					}
				}
			}
			catch (Exception e) {
				MessageBox.Show(e.Message, Tr.Translate("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Renames clashing definitions, nested ones included, to the first free name of their
		/// type; every accepted name is added so later definitions in the same paste cannot reuse
		/// it.
		/// </summary>
		protected void CheckControlNames(AlfaControlDefArray controlDefs, AlfaStrArray allNames) {
			for (int i = 0; i < controlDefs.Count; i++) {
				AlfaControlDef ctrlDef = controlDefs[i];
				if (allNames.IndexOf(ctrlDef.Name) != -1) {
					ctrlDef.Name = GetNewControlName(ctrlDef.Type, allNames);
				}

				allNames.Add(ctrlDef.Name);
				if (ctrlDef.Controls.Count > 0) {
					CheckControlNames(ctrlDef.Controls, allNames);
				}
			}
		}

		/// <summary>
		/// Sets the index on the control, stores it in the definition and reports the change.
		/// </summary>
		protected void SetTabIndex(Control aControl, int aTabIndex) {
			aControl.TabIndex = aTabIndex;
			AlfaControlDef aControlDef = GetDefinition(aControl);
			if (aControlDef != null) {
				aControl.TabIndex = aTabIndex;
				aControlDef.TabIndex = aControl.TabIndex;
				CallEvents(curCtrl, true);
			}
		}

		// #####################################################################
		// Private methods
		private void DrawReversibleFrame(Rectangle aScreenRect, Color aColor, FrameStyle aStyle) {
			Rectangle aRect = this.RectangleToClient(aScreenRect);
			Graphics gr = this.CreateGraphics();
			IntPtr ptr = gr.GetHdc();
			AlfaDC ctx = new AlfaDC();
			ctx.Init(ptr);
			try {
				switch (aStyle) {
					case FrameStyle.Dashed:
						ctx.SetROP(AlfaDC.R2_XORPEN);
						ctx.SelectStockBrush(AlfaDC.NULL_BRUSH);
						int pen = ctx.CreatePen(AlfaDC.PS_DOT, 1, Color.Black);

						ctx.SelectPen(pen);
						ctx.Rectangle(aRect);
						ctx.SetROP(AlfaDC.R2_COPYPEN);
						ctx.RestoreOldObjects();
						ctx.DeleteObject(pen);
						break;

					case FrameStyle.Thick:
						ctx.SetROP(AlfaDC.R2_NOT);
						ctx.SelectStockBrush(AlfaDC.NULL_BRUSH);
						int pen2 = ctx.CreatePen(AlfaDC.PS_SOLID, 2, Color.Black);
						ctx.SelectPen(pen2);
						ctx.Rectangle( aRect );
						ctx.SetROP(AlfaDC.R2_COPYPEN);
						ctx.RestoreOldObjects();
						ctx.DeleteObject(pen2);
						break;
				}
			}
			finally {
				ctx.Flush();
				gr.ReleaseHdc();
				gr.Dispose();
			}
		}
	}
	#endregion
}
