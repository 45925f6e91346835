/*
 * A drop-down font picker for a property grid. The host sets the editor service and then
 * EditValue, which fills an owner-drawn list with the available font names and preselects the
 * current one. Picking an item stores that name as the new edit value and closes the drop-down
 * through the service, so Service must be set before the user can choose.
 */
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using System.Windows.Forms.Design;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using AlfaRest;
using System.Collections.Generic;

namespace BellaTra
{

	public class PropGridFontSelector : System.Windows.Forms.UserControl,AlfaIDEditor{
		private System.Windows.Forms.ListBox listBox;
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc;
		AlfaCore.AlfaModelSource ms;
		PrideRen.AlfaObjDescriptor descriptor;
		PrideRen.AlfaObjPropDescriptor property;
		object editValue;
		/// <summary>
		/// True while the EditValue setter fills the list, so the SelectedIndexChanged events it
		/// raises are not taken as a user choice.
		/// </summary>
		bool bInSetValue;
		private System.ComponentModel.Container components = null;

	//===========================================================================
		public PropGridFontSelector(AlfaCore.AlfaModelSource anMs)
		{
			this.ms = anMs;
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

	//===========================================================================
		public AlfaCore.AlfaModelSource ModelSource{
			get
			{
				return ms;
			}
		}
	
	//===========================================================================
		protected override void Dispose(bool disposing){
			if( disposing ){
				if( components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	//===========================================================================
		private void InitializeComponent(){
			this.listBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// listBox
			// 
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.listBox.ItemHeight = 18;
			this.listBox.Name = "listBox";
			this.listBox.Size = new System.Drawing.Size(216, 256);
			this.listBox.TabIndex = 0;
			this.listBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
			this.listBox.SelectedIndexChanged += new System.EventHandler(this.OnSelectItem);
			// 
			// SelectFontEditor
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.listBox});
			this.Name = "SelectFontEditor";
			this.Size = new System.Drawing.Size(216, 264);
			this.ResumeLayout(false);
		}

	//===========================================================================
		void OnDrawItem(System.Object sender, DrawItemEventArgs e){
			// The list can ask to draw with index -1, for example when it has no items.
			if( e.Index < 0 ){
				return;
			}
			string aFont = (string)listBox.Items[e.Index];
			bool bSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
			if( bSelected ){
				e.Graphics.FillRectangle( System.Drawing.SystemBrushes.Highlight, e.Bounds.Left,e.Bounds.Top,e.Bounds.Width,e.Bounds.Height );
			}else{
				System.Drawing.SolidBrush aSolidBrush = new System.Drawing.SolidBrush( listBox.BackColor );
				e.Graphics.FillRectangle( aSolidBrush,0,e.Bounds.Top,e.Bounds.Width,e.Bounds.Height );
				aSolidBrush.Dispose();
			}
			if( bSelected ){
				// Text is inset 2 pixels and drawn in the list's own font, not in the font it
				// names.
				e.Graphics.DrawString( aFont,e.Font,System.Drawing.SystemBrushes.HighlightText,new RectangleF(e.Bounds.Left+2,e.Bounds.Top+2,e.Bounds.Right,e.Bounds.Bottom) );
			}else{
				e.Graphics.DrawString( aFont,e.Font,System.Drawing.SystemBrushes.ControlText,new RectangleF(e.Bounds.Left+2,e.Bounds.Top+2,e.Bounds.Right,e.Bounds.Bottom) );
			}
		}

	//===========================================================================
		void OnSelectItem(System.Object sender, System.EventArgs e){
			// Ignores selection changes made by the EditValue setter.
			if( bInSetValue ){
				return;
			}
			editValue = (string)listBox.SelectedItem;
			edSvc.CloseDropDown();
		}

#region Event Implementations of AlfaIDEditor
		IWindowsFormsEditorService AlfaIDEditor.Service{
			set
			{
				edSvc = value;
			} 
			get
			{
				return edSvc;
			} 
		}
		AlfaObjDescriptor AlfaIDEditor.Descriptor{
			set
			{
				descriptor = value;
			} 
			get
			{
				return descriptor;
			} 
		}
		AlfaObjPropDescriptor AlfaIDEditor.Property{
			set
			{
				property = value;
			} 
			get
			{
				return property;
			} 
		}
		object AlfaIDEditor.EditValue{
			set
			{
				editValue = value;
				bInSetValue = true;
				AlfaStrArray afonts = AlfaObjDescriptor.GetAvailableFonts();
				int index = -1;
				for( int i=0;i < afonts.Count;i++ ){
					listBox.Items.Add(afonts[i]);
					// If the current value matches no font, index stays -1 and nothing is
					// preselected; if a name repeats, the last match wins.
					if( afonts[i] == (string)editValue ){
						index = i;
					}
				}
				listBox.SelectedIndex = index;
				// Height can only shrink, to 20 pixels per font: 5 fonts give min(264, 100) = 100.
				this.Height = System.Math.Min(this.Height,afonts.Count*20);
				listBox.Height = this.Height;
				bInSetValue = false;
			} 
			get
			{
				return editValue;
			} 
		}
		bool AlfaIDEditor.ReadOnly{
			set
			{
			} 
			get
			{
				// Always reports editable, and the setter ignores what it is given.
				return false;
			} 
		}
#endregion
	}
	
}
