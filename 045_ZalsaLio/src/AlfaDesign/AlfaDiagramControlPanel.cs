/*
 * Hosts a diagram editing control in a panel, with optional horizontal and vertical rulers along
 * the top and left edges, sized from the system scroll bar dimensions. The constructor builds the
 * control through an overridable factory, places the rulers and the control, and hides the rulers
 * when the diagram's attributes turn them off; UpdateDiagramLayout repeats that arrangement later.
 * Closing first goes through CanClose, which raises a cancellable closing event, offers to save a
 * modified non-system diagram and raises the closed event. Close then deactivates the control and
 * clears the diagram's design mode.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BellaTra;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
/// <summary>
/// Summary description for AlfaDiagramControlPanel.
/// </summary>
public class AlfaDiagramControlPanel : System.Windows.Forms.Panel, IDesignWindow
{
	protected AlfaDiagramControl diagramControl;
	protected AlfaPropertyGrid propertyGrid; 
	protected AlfaDiagramRulerPanel horRuler;
	protected AlfaDiagramRulerPanel verRuler;

	protected AlfaDiagram diagram;
	protected EventHandler attrChanged;
	protected AlfaDiagramRTE diagramRTE;

	public event System.ComponentModel.CancelEventHandler DiagramClosing;
	public event EventHandler DiagramClosed;

	protected DesignObjectInfo baseObject = null;

	#region Component Designer generated code

	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
            this.Dock = DockStyle.Fill;
	}

	#endregion

	public AlfaDiagramControlPanel(AlfaDiagram aDiagram, AlfaDiagramRTE aDiagramRTE)
	{
		// This must be assigned before CreateDiagramControl runs, because the factory passes it to
		// the new control.
		diagramRTE = aDiagramRTE;

		InitializeComponent();
		SuspendLayout();

		Size = new System.Drawing.Size (0, 0);

		diagramControl = CreateDiagramControl(aDiagram);

		diagram = aDiagram;

		horRuler = new AlfaDiagramRulerPanel(diagramControl, AlfaDiagramRuler.Horizontal);
		verRuler = new AlfaDiagramRulerPanel(diagramControl, AlfaDiagramRuler.Vertical);

		// align the controls
		int hHeight = SystemInformation.HorizontalScrollBarHeight;
		int vWidth = SystemInformation.VerticalScrollBarWidth;

		// The control is offset past the rulers by the scroll bar width and height, so with
		// 17-pixel scroll bars it starts at (17, 17).
		diagramControl.Location = new System.Drawing.Point (vWidth, hHeight);
		diagramControl.Size = new Size (Width - vWidth, Height - hHeight);
		diagramControl.Anchor = (AnchorStyles) (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);

		horRuler.Size = new Size (Width, hHeight);
		verRuler.Size = new Size (vWidth, Height);
		
		Controls.AddRange (new System.Windows.Forms.Control[] {horRuler,verRuler,diagramControl});

		// Without rulers, Fill docking overrides the location and size set above, so the control
		// covers the whole panel.
		if (diagram.Attributes.Rulers == false)
		{
			horRuler.Visible = false;
			verRuler.Visible = false;
			diagramControl.Dock = DockStyle.Fill;
		}

		ResumeLayout (false);
	}

	public DesignObjectInfo BaseObject
	{
		get { return baseObject; }
		set { this.baseObject = value; }
	}
	public AlfaDiagram Diagram
	{
		get { return diagram; }
	}

	public bool ShowMode
	{
		get {return diagramControl.ShowMode;}
		set {diagramControl.ShowMode = value;}
	}

	protected virtual AlfaDiagramControl CreateDiagramControl(AlfaDiagram aDiagram)
	{
		return new AlfaDiagramControl(aDiagram, diagramRTE);
	}

	protected override void Dispose( bool disposing )
	{
		base.Dispose( disposing );
	}


	/// <summary>
	/// Returns true when no handler is attached; otherwise it returns false if any handler set
	/// Cancel.
	/// </summary>
	protected bool OnDiagramClosing()
	{
		bool bClose = true;
		if (DiagramClosing != null)
		{
			System.ComponentModel.CancelEventArgs ca = new System.ComponentModel.CancelEventArgs();
			DiagramClosing (this, ca);
			bClose = !ca.Cancel;
		}
		return bClose;

	}

	protected void OnDiagramClosed()
	{
		if (DiagramClosed != null)
		{
			System.EventArgs ca = new System.EventArgs();
			DiagramClosed (this, ca);
		}
	}

	public bool CanClose()
	{
		if (OnDiagramClosing() == false)
			return false;

		// Only a modified, non-system diagram prompts. Other diagrams return true without raising
		// DiagramClosed.
		if (diagram.Modified && diagram.IsSystem == false)
		{
			DialogResult dr = MessageBox.Show(String.Format(Tr.Translate("The diagram {0} has not been saved.") +
				   "\n\t" + Tr.Translate("Would you like to save it ? "), diagram.Name),
				   "Briritor",
				   MessageBoxButtons.YesNoCancel,
				   MessageBoxIcon.Question
				   );

			if (dr == DialogResult.Cancel)
			{
				return false;
			}
			else if (dr == DialogResult.Yes)
			{
				diagramControl.SaveDiagram();

				// If saving failed, the user may still close. The name reset and cleared Modified
				// flag then drop the unsaved changes.
				if (diagram.ErrorState.IsError)
				{
					if (AlfaGui.ShowErrorYesNo(Tr.Translate("The diagram cannot be saved.") +
						"\r\n" + Tr.Translate("The reason: ") + diagram.ErrorState.Message + "\r\n" +
						Tr.Translate("Close diagram anyway?")) == false)
					return false;

					diagramControl.ResetDiagramName();
					diagram.Modified = false;
				}
			}
			else
			{
				// Choosing No discards the changes in the same way as a failed save that the user
				// closes anyway.
				diagramControl.ResetDiagramName();
				diagram.Modified = false;
			}
			
		
			OnDiagramClosed();
		}
		return true;
	}

	public void AfterClosed()
	{
		 diagram.DesignMode = false;	
	}

	public void FocusDiagram()
	{
		if (diagramControl != null)
			diagramControl.Focus();
	}

	public void Activate()
	{
		diagramControl.Activate ();
		diagramControl.Focus ();
	}

	public void Deactivate()
	{
		diagramControl.Deactivate ();
	}

	/// <summary>
	/// The menu environment is removed and the control deactivated only when the control has focus.
	/// AfterClosed runs in every case.
	/// </summary>
	public void Close()
	{
		if (diagramControl.Focused)
		{
			diagramControl.RemoveDiagramMenuEnvironment();
			diagramControl.Deactivate ();
		}
	
		AfterClosed();
	}

	public string GetDocumentCaption ()
	{
		string caption = diagram.Name;
		// A modified diagram named Plan shows as "Plan*".
		if (diagramControl.Modified)
			caption += "*";

		return caption;
	}

	public void Rescan (object anObj)
	{
	}

	public bool Modified
	{
		get {return diagramControl.Modified;}
		set {diagramControl.Modified = value;}
	}

	public void UpdateRulers (AlfaDiagramRuler direction)
	{
		// Both invalidates both rulers. A ruler is skipped if it is null.
		if (direction == AlfaDiagramRuler.Both || direction == AlfaDiagramRuler.Horizontal)
			if (horRuler != null) 
				horRuler.Invalidate ();

		if (direction == AlfaDiagramRuler.Both || direction == AlfaDiagramRuler.Vertical)
			if (verRuler != null)
				verRuler.Invalidate ();
	}

	public void UpdateDiagramLayout()
	{
		if (diagram != null)
		{
			SuspendLayout ();
			
			if (diagram.Attributes.Rulers != false)
			{
				horRuler.Visible = true;
				verRuler.Visible = true;

				// align the controls
				int hHeight = SystemInformation.HorizontalScrollBarHeight;
				int vWidth = SystemInformation.VerticalScrollBarWidth;

				// Dock must return to None, or a Fill dock left from hiding the rulers would
				// override the Location and Size set below.
				diagramControl.Dock = DockStyle.None;
				diagramControl.Location = new System.Drawing.Point (vWidth,hHeight);
				diagramControl.Size = new Size (Width - vWidth, Height - hHeight);

				diagramControl.Anchor = (AnchorStyles) (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			}
			else
			{
				horRuler.Visible = false;
				verRuler.Visible = false;
				diagramControl.Dock = DockStyle.Fill;
			}
			// Passing true lays the panel out at once so the new ruler visibility takes effect.
			ResumeLayout (true);
		}
	}

}
}
