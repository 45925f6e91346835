using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using PrideRen;
using ZendeLin;
using AlfaWin;
using QuanoLix;

namespace AlfaDesign
{
	/// <summary>
	/// An IDE control to create and modify Business function definitions.
	/// </summary>
	public class AlfaBFunctionDesigner : System.Windows.Forms.UserControl, IDesignWindow
	{
		private AlfaDesignManager designManager;
		private AlfaGrid grid;
		protected DesignObjectInfo baseObject;
		private System.ComponentModel.IContainer components;
		private string caption = Tr.Translate("Business Functions");

		/// <summary>
		/// Create IDE control with empty initialization.
		/// </summary>
		public AlfaBFunctionDesigner()
		{
			// Allow the control to receive focus.
			SetStyle(ControlStyles.Selectable, true);

			InitializeComponent();
		}

		/// <summary>
		/// Create a control with a design container connection.
		/// </summary>
		/// <param name="aMngr">Connection to design container.</param>
		public AlfaBFunctionDesigner(AlfaDesignManager aMngr)
		{
			// Allow the control to receive focus.
			SetStyle(ControlStyles.Selectable, true);

			// The parameterless constructor leaves the design manager, grid and data set unset;
			// only this overload builds them.
			designManager = aMngr;

			InitializeComponent();

			// The grid must exist before CreateDataSet, which assigns the data set to it.
			CreateGrid();

			CreateDataSet();
		}

		/// <summary>
		/// Save last selected object's information.
		/// </summary>
		public DesignObjectInfo BaseObject 
		{
			get { return baseObject; }
			set { baseObject = value; }
		}

		private void CreateGrid()
		{
			SuspendLayout();

			// Grid control.
			grid = new AlfaGrid();
			grid.Dock = System.Windows.Forms.DockStyle.Fill;

			grid.SetAllowDrop(false);
			grid.MutiSelect = false;
			grid.AllowDrag = false;

			Controls.Add(grid);

			ResumeLayout(true);

			// Set selection event actions.
			grid.OnSelectRow += new DataSetSelectEventHandler(OnSelectRow);
		}

		private void CreateDataSet()
		{
			// Create actual data set.
			AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

			AlfaDataSet dataSet = new AlfaDataSet();

			dataSet.AddColumn("Name", AlfaValueType.String, true);
			dataSet.AddColumn("Caption", AlfaValueType.String, true);
			dataSet.AddColumn("UsageType", AlfaValueType.String, true);

			// Rows are read from AlfaRunTimeEnv.ModelSource, while edits are reported through
			// designManager.ModelSource.
			for ( int i=0; i<ms.ViewManager.BusinessFunctions.Count; ++i )
			{
				AlfaBFunction bFunction = ms.ViewManager.BusinessFunctions[i];

				dataSet.AddEmptyRow();

				// Count-1 addresses the row just appended by AddEmptyRow.
				dataSet.PutValue(dataSet.Count-1, "Name", bFunction.Name);
				dataSet.PutValue(dataSet.Count-1, "Caption", bFunction.Caption);
				dataSet.PutValue(dataSet.Count-1, "UsageType", bFunction.UsageType.ToString());
				// Save reference to the object in case we need to rename or delete that business function.
				dataSet[dataSet.Count-1].Tag = bFunction;
			}

			// After sorting, row order no longer matches BusinessFunctions, so later code finds
			// the function through the row Tag, never by index.
			dataSet.Sort();

			// Create data set info.
			dataSet.Info = new AlfaDataSetInfo();

			dataSet.Info.ShowRowNumbers = true;

			dataSet.Info.CreateColInfo(Tr.Translate("Function"), dataSet.GetColIndex("Name"), 25 );
			dataSet.Info.CreateColInfo(Tr.Translate("Caption"), dataSet.GetColIndex("Caption"), 25 );
			dataSet.Info.CreateColInfo(Tr.Translate("Usage Type"), dataSet.GetColIndex("UsageType"), 25 );

			// Set data set.
			grid.Init = true;

			grid.DataSet = dataSet;

			grid.CreateGridLayout();

			grid.Init = false;
		}

		/// <summary>
		/// In addition to the base method, the IDE Tool menu is activated.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);

			// Toolbars are added on enter and removed both on leave and on Deactivate.
			SetToolBar();
		} 

		/// <summary>
		/// In addition to the base method, the IDE Tool menu is deactivated.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);

			RemoveMenu();
		} 

		/// <summary>
		/// Method for correct closing.
		/// </summary>
		public void Close()
		{
		}

		/// <summary>
		/// IDE calls the method when activating the design window.
		/// </summary>
		public void Activate()
		{
			// The property grid belongs to the design manager, so activation binds it again to
			// this window's selected row.
			SetPropertyGridObject();
			Focus();
		}

		/// <summary>
		/// IDE calls the method when deactivating the design window.
		/// </summary>
		public void Deactivate()
		{
			RemoveMenu();
		}

		/// <summary>
		/// IDE calls the method to determine the window title.
		/// </summary>
		/// <returns>Design window title.</returns>
		public string GetDocumentCaption()
		{
			return caption;
		}

		/// <summary>
		/// IDE calls the method when the Refresh command is executed.
		/// </summary>
		/// <param name="anObj">Object info object.</param>
		public void Rescan(object anObj)
		{
			// No need to check if the deletion was successful.
			// If the object was not deleted, the update becomes not needed.
			// Therefore, there is no harm in updating.
			CreateDataSet();
		}

		internal void SetToolBar()
		{
			designManager.AddToolBar1(null);
			designManager.AddToolBar2(null);
		}

		private void RemoveMenu()
		{
			designManager.RemoveToolBar1(null);
			designManager.RemoveToolBar2(null);
		}

		private void OnSelectRow(int iRow, int iCol)
		{
			SetPropertyGridObject();
		}

		private void SetPropertyGridObject()
		{
			// Clearing first means a missing data set or no selected row leaves the property grid
			// empty rather than showing the previous function.
			designManager.PropertyGrid.SelectedObject = null;
			designManager.SetGridCaption("");

			// Create actual data set.
			AlfaDataSet dataSet = grid.DataSet;

			if ( (dataSet == null) ) 
				return;

			AlfaBFunction bFunction = null;

			// Look for a new selection and associate with property grid.
			for ( int i=0; i<dataSet.Count; ++i )
			{
				// Multi-select is off, so the first selected row is the only one.
				if ( dataSet[i].IsSelected )
				{
					bFunction = (AlfaBFunction)dataSet[i].Tag;
					break;
				}
			}

			if ( bFunction == null )
				return;

			designManager.SetGridCaption(Tr.Translate("Business Function") + ": " + bFunction.Name );

			AlfaBFunctionDescriptor desc = new AlfaBFunctionDescriptor(designManager.PropertyGrid, bFunction);

			designManager.PropertyGrid.SelectedObject = desc;

			// Each selection builds a new descriptor with its own handler subscription.
			desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
		}

		/// <summary>
		/// The method is called when the Business Function is changed
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event parameters.</param>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			// Create actual data set.
			AlfaDataSet dataSet = grid.DataSet;

			if ( (dataSet == null) ) 
				return;

			AlfaBFunction bFunction = null;

			// Look for a new selection and associate with property grid.
			for ( int i=0; i<dataSet.Count; ++i )
				if ( dataSet[i].IsSelected )
				{
					bFunction = (AlfaBFunction)dataSet[i].Tag;

					// The property grid edits the function object itself, so its current values
					// are copied back into the row.
					dataSet.PutValue(i, "Name", bFunction.Name);
					dataSet.PutValue(i, "Caption", bFunction.Caption);
					dataSet.PutValue(i, "UsageType", bFunction.UsageType.ToString());

					grid.RepaintRow(i);

					// Marks the model as changed and reports the edited function to the view
					// manager.
					designManager.ModelSource.ExpandManager.Changed = true;
					designManager.ModelSource.ViewManager.ChangeObject(bFunction);

					break;
				}
		}

		/// <summary>
		/// Release resources.
		/// </summary>
		/// <param name="disposing">Whether to release managed resources.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Initialization of IDE control.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// AlfaBFunctionDesigner
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Padding = new System.Windows.Forms.Padding(1);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "AlfaBFunctionDesigner1";
			this.Size = new System.Drawing.Size(683, 502);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
