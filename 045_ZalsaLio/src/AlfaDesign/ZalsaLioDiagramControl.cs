namespace AlfaDesign
{
	using QuanoLix;
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using BellaTra;
	using AlfaCore;
	using PrideRen;
	using ZendeLin;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// Summary description for ZalsaLioDiagramControl.
	/// </summary>
	public class AlfaDesignDiagramControl : AlfaDiagramControl
	{
		/// <summary>
		/// The diagram group
		/// </summary>
		protected AlfaDiagramGroup diagramGroup = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="ZalsaLioDiagramControl"/> class.
		/// </summary>
		/// <param name="aDiagram">A diagram.</param>
		/// <param name="aDiagramRTE">A diagram RTE.</param>
		public AlfaDesignDiagramControl(AlfaDiagram aDiagram, AlfaDiagramRTE aDiagramRTE) : base(aDiagram, aDiagramRTE)
		{
			// Activating the undo manager as soon as the control exists means edits made through
			// this control can be undone.
			aDiagram.UndoManager.Activate();
		}

		/// <summary>
		/// Diagram Groop
		/// </summary>
		public AlfaDiagramGroup DiagramGroup
		{
			get { return diagramGroup; }
			set { diagramGroup = value; }
		}

		/// <summary>
		/// Draws the background shape.
		/// </summary>
		protected override void DrawBackgroundShape()
		{
			if(mainDiagram.IsToolbox && mainDiagram.VisibleBackgroundShape)
			{
				// Drawn only for toolbox diagrams with a visible background shape; the shape is
				// stretched from the origin to the full format size and takes the control's
				// current state before drawing.
				AlfaDiagramNodeShape bShape = (AlfaDiagramNodeShape)mainDiagram.BackgroundShape; //3.20
				bShape.State = state;
				bShape.Box = new AlfaDRect(new Point(0, 0), mainDiagram.FormatSize);
				bShape.Draw();            
			}
		}

		/// <summary>
		/// Fills the diagram popup menu.
		/// </summary>
		/// <param name="cMenu">The c menu.</param>
		protected override void FillDiagramPopupMenu(ContextMenuStrip cMenu)
		{
			base.FillDiagramPopupMenu(cMenu);

			AlfaDesignMenuItem amItem = null;
			object parent = this.Parent;

			cMenu.Items.Add(new AlfaDesignMenuSeparator());
			// Both items are disabled when the diagram has no objects, so the dialogs never open
			// on an empty list.
			amItem = new AlfaDesignMenuItem("cmSelectObjs", Tr.Translate("Select Objects") + "...", parent);
			amItem.Click += new EventHandler(CmSelectObjects);
			amItem.Enabled = diagram.Objects.Count > 0;
			cMenu.Items.Add(amItem);

			amItem = new AlfaDesignMenuItem("cmReorderObjs", Tr.Translate("Reorder Objects") + "...", parent);
			amItem.Click += new EventHandler(CmReorderObjects);
			amItem.Enabled = diagram.Objects.Count > 0;
			cMenu.Items.Add(amItem);
		}

		/// <summary>
		/// Gets the object descriptor.
		/// </summary>
		/// <param name="anObject">An object.</param>
		/// <returns></returns>
		protected override AlfaObjDescriptor GetObjectDescriptor(object anObject)
		{
			if (anObject is AlfaDiagramObject)
			{
				// Exact type checks, not "is", so subclasses of line or pool fall through to the
				// descriptor named by the object itself.
				if(anObject.GetType() == typeof(AlfaDiagramLine))
				{
					return new AlfaDesignDiagramLineDescriptor(propertyGrid, anObject as AlfaDiagramObject);
				}
				else if (anObject.GetType() == typeof(AlfaDiagramPool))
				{
					return new AlfaDesignDiagramPoolWindowsDescriptor(propertyGrid, anObject as AlfaDiagramObject);
				}
				else
				{
					AlfaDiagramObject obj = (AlfaDiagramObject)anObject;
					// The object supplies its descriptor type by name; if the name does not
					// resolve, no descriptor is shown.
					Type dType = Type.GetType(obj.GetDesignObjectDescriptor());
					if (dType == null)
						return null;

					try
					{
						// The descriptor type must have a constructor taking the property grid and
						// the object; if construction throws, the message is written to the
						// console and null is returned.
						object o = dType.InvokeMember("", BindingFlags.CreateInstance, null, null, new object[]{propertyGrid, obj});

						if (o != null)
							return (AlfaObjDescriptor)o;
					}
					catch(Exception e)
					{
						System.Console.WriteLine(e.Message);
					}
				}
			}
			else if (anObject is AlfaDiagram)
			{
				// The diagram itself gets a descriptor that also receives the diagram group, so
				// the group must be set before the grid is filled.
				return new AlfaDesignDiagramInEditorDescriptor(propertyGrid, (AlfaDiagram)anObject, diagramGroup);
			}
			return null;
		}

		// ObjDescriptor event handlers

		/// <summary>
		/// Diagram (object descriptor) method change event handler.
		/// </summary>
		/// <param name="sender">An object.</param>
		/// <param name="e">An event argument.</param>
		protected void OnMethodChanged(object sender, AlfaDEventArgs e)
		{
			((Control)propertyGrid).Refresh();
			Modified = true;
		}

		// Utilities

		/// <summary>
		/// Sets the name of the object design.
		/// </summary>
		/// <param name="anObject">An object.</param>
		protected override void SetObjectDesignName(AlfaDiagramObject anObject)
		{
			// The design name is made unique across the main diagram, using the object's own
			// prefix.
			anObject.DesignName = mainDiagram.GetUniqueDesignName(anObject.GetDesignNamePrefix());
		}

		/// <summary>
		/// Updates the property grid.
		/// </summary>
		protected override void UpdatePropertyGrid()
		{
			if (propertyGrid == null)
				return;

			// Clearing first means the grid stays empty when no descriptor is found or more than
			// one item is selected.
			propertyGrid.SelectedObject = null; //4.79

			// With nothing selected the grid shows the diagram itself; with several selected it
			// stays empty.
			if(state.Selected.Count == 0)
			{
				diagramRTE.DesignManager.SetGridCaption(mainDiagram.Name);
				AlfaObjDescriptor diagramDesr = GetObjectDescriptor(mainDiagram);
				if(diagramDesr != null)
				{
					propertyGrid.SelectedObject = diagramDesr;
					// A fresh descriptor is made on every update, so handlers are attached to each
					// new instance.
					diagramDesr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnMemberChanged);
					diagramDesr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnMethodChanged);
				}
			}
			else if(state.Selected.Count == 1)
			{
				diagramRTE.DesignManager.SetGridCaption(Tr.Translate(state.Selected[0].DisplayName));
				AlfaObjDescriptor objDesr = GetObjectDescriptor(state.Selected[0]);
				if(objDesr != null)
				{
					propertyGrid.SelectedObject = objDesr;
					objDesr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnMemberChanged);
					objDesr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnMethodChanged);
				}
			}
		}

		// Main Menu Event handlers

		/// <summary>
		/// The C# event handler which handles "Select Objects" clicks.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="ev">Event attributes</param>
		private void CmSelectObjects(object sender, EventArgs ev)
		{
			AlfaSelectObjectsDlg dlg = new AlfaSelectObjectsDlg(diagram.Objects, state.Selected);
			dlg.ShowDialog();
			// DialogResult is still readable after Dispose, so the result is checked after the
			// dialog is released.
			dlg.Dispose();

			if (dlg.DialogResult != DialogResult.OK)
				return;

			ArrayList sel = dlg.Selection;
			// Graphics are acquired around deselect and select so both redraws share one graphics
			// context.
			GetControlGraphics();
			DeselectItems();
			SelectItems(sel);
			ReleaseControlGraphics();
		}

		/// <summary>
		/// The C# event handler which handles "Reorder Objects" clicks.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="ev">Event attributes</param>
		private void CmReorderObjects(object sender, EventArgs ev)
		{
			AlfaReorderObjectsDlg dlg = new AlfaReorderObjectsDlg(diagram.Objects);
			dlg.ShowDialog();
			dlg.Dispose();

			if (dlg.DialogResult != DialogResult.OK)
				return;

			ArrayList res = dlg.Reordered;
			// A result whose count differs from the current object list is ignored rather than
			// partly applied.
			if (res.Count != diagram.Objects.Count)
				return;

			// The list is rebuilt in the returned order; this order is the drawing order used when
			// the window updates.
			diagram.Objects.Clear();
			for (int i = 0; i < res.Count; i++)
			{
				diagram.Objects.Add(res[i]);
			}

			UpdateDiagramWindow();
		}
	}
}
