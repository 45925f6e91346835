/*
 * A user control holding one property grid that fills it. The grid comes from an overridable
 * factory. The control exposes the grid and a layout environment.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace BellaTra
{
	using QuanoLix;
	using AlfaCore;
	using AlfaWin;

	public class AlfaPropertiesView : UserControl
	{
		protected AlfaModelSource ms;

		private ObdaLixBaseEnv layoutEnv;

		private AlfaPropertyGrid propertyGrid;
		private System.ComponentModel.Container components = null;

		public AlfaPropertiesView(AlfaModelSource aMS)
		{
			ms = aMS;
			InitializeComponent();
			BackColor = SystemColors.HighlightText;
		}

		/// <summary>
		/// Runs from the base constructor, before a subclass constructor body, so an override can
		/// use ms but not fields that the subclass constructor sets.
		/// </summary>
		protected virtual AlfaPropertyGrid CreatePropertyGrid()
		{
			return new AlfaPropertyGrid(ms);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			propertyGrid = CreatePropertyGrid();
			propertyGrid.AddEventTab();
			SuspendLayout();
			// 
			// propertyGrid
			// 
			propertyGrid.BackColor = SystemColors.Control;
			propertyGrid.CommandsVisibleIfAvailable = true;
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.LargeButtons = false;
			propertyGrid.LineColor = SystemColors.ScrollBar;
			propertyGrid.Name = "propertyGrid";
			propertyGrid.PropertySort = System.Windows.Forms.PropertySort.CategorizedAlphabetical;
			propertyGrid.Size = new System.Drawing.Size(160, 200);
			propertyGrid.TabIndex = 1;
			propertyGrid.Text = "";
			propertyGrid.ViewBackColor = SystemColors.Window;
			propertyGrid.ViewForeColor = SystemColors.WindowText;
			// 
			// ProipertiesView
			// 
			Controls.AddRange(new System.Windows.Forms.Control[] { this.propertyGrid });
			this.Name = "ProipertiesView";
			this.Size = new System.Drawing.Size(160, 200);
			ResumeLayout(false);

		}

		#region Properties
		/// <summary>
		/// Only stored here. Nothing in this class reads it.
		/// </summary>
		public ObdaLixBaseEnv LayoutEnvironment
		{
			get { return layoutEnv; }
			set { layoutEnv = value; }
		}

		public AlfaPropertyGrid PropertyGrid
		{
			get { return propertyGrid; }
		}
		#endregion
	}
}
