/*
 * Builds a docked workspace: a document area with a toolbox on its left fills the space beside a
 * tool panel that holds a tools view above a properties view, with splitters between them. The
 * constructors that take a toolbar create the controls first. They then share those controls, the
 * toolbar and the status bar through one layout environment handed to the views. The show/hide
 * methods re-dock whichever view stays visible, or hide the whole tool panel and its splitter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
public class ObdaLixBase : Panel
{
	protected AlfaModelSource	ms;
	/// <summary>
	/// Set after the first resize has sized the panes, so later resizes leave the pane sizes alone.
	/// </summary>
	protected bool				bPositioned;
	protected AlfaToolbox		toolBox;
	protected AlfaToolsView		toolsView;
	protected AlfaPropertiesView propertiesView;
	protected Panel				docViewEnvelope;
	protected AlfaDocumentsView	docView;
	protected Splitter			vertSplitter;
	protected Splitter			horSplitter;
	protected Panel				toolPanel;
	protected ObdaLixBaseEnv	layoutEnv;

	/// <summary>
	/// Only stores the model source; CreateControls is not run, so the view, splitter and layout
	/// fields stay null.
	/// </summary>
	public	ObdaLixBase(AlfaModelSource aMS)
	{
		this.ms = aMS;
	}

	public ObdaLixBase(AlfaModelSource aMS, AlfaMenuToolbar aMenuToolbar, AlfaStatusBar aStatusBar)
    {
		this.ms = aMS;
		this.bPositioned = false;
		this.Dock = DockStyle.Fill;
		// Controls must exist before the environment is built, because it captures the current
		// view references.
		CreateControls(false);
		this.layoutEnv = new ObdaLixBaseEnv(aMenuToolbar, aStatusBar, toolBox, toolsView, propertiesView, docView);
		toolsView.LayoutEnvironment = this.layoutEnv;
		propertiesView.LayoutEnvironment = this.layoutEnv;
		toolsView.LayoutEnvironment = this.layoutEnv;
    }

	/// <summary>
	/// Same as the previous constructor, except that bToolsLeft true docks the tool panel and
	/// vertical splitter on the left.
	/// </summary>
	public ObdaLixBase(AlfaModelSource aMS, AlfaMenuToolbar aMenuToolbar, AlfaStatusBar aStatusBar, bool bToolsLeft)
    {
		this.ms = aMS;
		this.bPositioned = false;
		this.Dock = DockStyle.Fill;
		CreateControls(bToolsLeft);
		this.layoutEnv = new ObdaLixBaseEnv(aMenuToolbar, aStatusBar, toolBox, toolsView, propertiesView, docView);
		toolsView.LayoutEnvironment = this.layoutEnv;
		propertiesView.LayoutEnvironment = this.layoutEnv;
		toolsView.LayoutEnvironment = this.layoutEnv;
    }

	/// <summary>
	/// Cleanup any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		base.Dispose( disposing );
	}

	protected void CreateControls(bool bToolsLeft)
	{
		DockStyle	ds = DockStyle.Right;

		if (bToolsLeft)
			ds = DockStyle.Left;

		docViewEnvelope = new System.Windows.Forms.Panel();
		this.docViewEnvelope.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.docViewEnvelope.Dock = System.Windows.Forms.DockStyle.Fill;

		docView = new AlfaDocumentsView();
		this.docView.Dock = System.Windows.Forms.DockStyle.Fill;
		docViewEnvelope.Controls.Add(this.docView);

		this.vertSplitter = new System.Windows.Forms.Splitter();
		this.vertSplitter.Dock = ds;

		this.toolsView = new AlfaToolsView();
		this.toolsView.Dock = System.Windows.Forms.DockStyle.Fill;

		this.horSplitter = new System.Windows.Forms.Splitter();
		this.horSplitter.Size = new System.Drawing.Size(4, 448);
		this.horSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;

		// This virtual call runs during construction, so an override runs before a derived
		// constructor body and must not rely on fields that body sets.
		this.propertiesView = CreatePropertiesView();
		this.propertiesView.Dock = System.Windows.Forms.DockStyle.Bottom;

		this.toolPanel = new System.Windows.Forms.Panel();
		this.toolPanel.Dock = ds;
		// Controls at the end of the collection dock first, so propertiesView takes the bottom,
		// horSplitter sits above it and toolsView fills the rest.
		this.toolPanel.Controls.Add(this.toolsView);
		this.toolPanel.Controls.Add(this.horSplitter);
		this.toolPanel.Controls.Add(this.propertiesView);

		Panel envelope = new Panel();
		envelope.BorderStyle = BorderStyle.None;
		envelope.Controls.Add(this.docViewEnvelope);
		this.toolBox = new AlfaToolbox();
		this.toolBox.PaletteLocation = AlfaPaletteLocation.Right;
		this.toolBox.Dock = System.Windows.Forms.DockStyle.Left;
		envelope.Controls.Add(this.toolBox);
		envelope.Dock = System.Windows.Forms.DockStyle.Fill;
		// By the same docking rule, toolPanel takes its edge, vertSplitter lies next to it and
		// envelope fills what is left, so changing the order of these adds changes the layout.
		this.Controls.Add(envelope);
		this.Controls.Add(this.vertSplitter);
		this.Controls.Add(this.toolPanel );
	}

	protected virtual AlfaPropertiesView CreatePropertiesView()
	{
	  return new AlfaPropertiesView(ms);
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize (e);

		// For example, a first resize to 800 by 600 makes the tool panel 400 wide and sets both
		// view heights to 300.
		if (!bPositioned)			// only do this initially first time Resize is called
		{
			this.toolPanel.Width = (int) (this.Width * 0.50);
			this.toolsView.Height = (int) (this.Height * 0.50);
			this.propertiesView.Height = (int) (this.Height * 0.50);
			bPositioned = true;
		}
	}

	public void SetToolsViewState(bool bShow)
	{
		if (this.toolsView.Visible == bShow)		// state is ok
			return;

		this.SuspendLayout();
		// When hiding, a shown properties view takes the whole panel; if it is hidden too, the
		// tool panel and vertical splitter go, so the document area gets the width.
		if (this.toolsView.Visible)
		{
			if (this.propertiesView.Visible)
			{
				this.propertiesView.Dock = DockStyle.Fill;
				this.horSplitter.Visible = false;
			}
			else
			{
				this.toolPanel.Visible = false;
				this.vertSplitter.Visible = false;
			}

			this.toolsView.Visible = false;
		}
		else
		{
			// When showing, tools goes back above properties with the splitter between, or the
			// tool panel returns with tools filling it alone.
			if (this.propertiesView.Visible)
			{
				this.propertiesView.Dock = DockStyle.Bottom;
				this.horSplitter.Visible = true;
				this.toolsView.Dock = DockStyle.Fill;
			}
			else
			{
				this.toolPanel.Visible = true;
				this.vertSplitter.Visible = true;
				this.toolsView.Dock = DockStyle.Fill;
			}

			this.toolsView.Visible = true;
		}
		// Passing false keeps ResumeLayout from forcing an immediate layout pass.
		this.ResumeLayout(false);	// The "false" is very important !
	}

	/// <summary>
	/// Mirrors SetToolsViewState with the two views swapped; when only properties is shown, it
	/// fills the panel.
	/// </summary>
	public void SetPropertiesViewState(bool bShow)
	{
		if (this.propertiesView.Visible == bShow)		// state is ok
			return;

		this.SuspendLayout();
		if (this.propertiesView.Visible)
		{
			if (this.toolsView.Visible)
			{
				this.toolsView.Dock = DockStyle.Fill;
				this.horSplitter.Visible = false;
			}
			else
			{
				this.toolPanel.Visible = false;
				this.vertSplitter.Visible = false;
			}

			this.propertiesView.Visible = false;
		}
		else
		{
			if (this.toolsView.Visible)
			{
				this.toolsView.Dock = DockStyle.Fill;
				this.propertiesView.Dock = DockStyle.Bottom;
				this.horSplitter.Visible = true;
			}
			else
			{
				this.toolPanel.Visible = true;
				this.vertSplitter.Visible = true;
				this.propertiesView.Dock = DockStyle.Fill;
			}

			this.propertiesView.Visible = true;
		}
		this.ResumeLayout(false);	// The "false" is very important !
	}

}
}
