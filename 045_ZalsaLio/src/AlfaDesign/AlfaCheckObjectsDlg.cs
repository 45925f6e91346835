/*
 * A checklist dialog that works as a property-grid editor through AlfaIDEditor, letting the user
 * pick entries of a collection and put them in order. The host sets Descriptor and Property before
 * EditValue, because the EditValue setter reads both to fill the list and pre-check the current
 * selection. The user checks items and may move one item at a time with the up-down arrows while
 * the list is unsorted. When the dialog closes with OK, the checked items in their on-screen order
 * become the new EditValue, passed through the descriptor when there is one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using BellaTra;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace AlfaDesign
{
	/// <summary>
	/// Dialog to fill Selection process.
	/// </summary>
	public class AlfaCheckObjectsDlg : System.Windows.Forms.Form, AlfaIDEditor
	{
		private IWindowsFormsEditorService edSvc;
		private AlfaModelSource ms;
		private AlfaObjDescriptor descriptor;
		private AlfaObjPropDescriptor property;
		private object editValue;

		/// <summary>
		/// Selection list.
		/// </summary>
		public AlfaStrArray SelectedItms { get; set; } = new AlfaStrArray();

		private System.Windows.Forms.CheckedListBox lbxObjects;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.CheckBox cbxSorted;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor used when initializing form's components.
		/// </summary>
		/// <param name="aMS">Model source.</param>
		public AlfaCheckObjectsDlg(AlfaModelSource aMS)
		{
			ms = aMS;

			InitializeComponent();

			FormsTr.TranslateControl(this);
		}

		/// <summary>
		/// Properties.
		/// </summary>
		public AlfaModelSource ModelSource { get { return ms; } }

		/// <summary>
		/// Hide sorting and reordering controls.
		/// </summary>
		/// <param name="sCaption">Window caption.</param>
		public void InitializeWithoutSort(string sCaption)
		{
			// A null, empty or whitespace caption keeps the default title.
			this.Text = (!string.IsNullOrWhiteSpace(sCaption)) ? sCaption : this.Text;

			// Hide sorting and reordering
			numericUpDown1.Visible = cbxSorted.Visible = false;
		}

		/// <summary>
		/// Clear used resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaCheckObjectsDlg));
			this.lbxObjects = new System.Windows.Forms.CheckedListBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.cbxSorted = new System.Windows.Forms.CheckBox();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// lbxObjects
			// 
			this.lbxObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lbxObjects.CheckOnClick = true;
			this.lbxObjects.Location = new System.Drawing.Point(10, 13);
			this.lbxObjects.Name = "lbxObjects";
			this.lbxObjects.Size = new System.Drawing.Size(519, 364);
			this.lbxObjects.TabIndex = 0;
			this.lbxObjects.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lbxObjects_ItemCheck);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Location = new System.Drawing.Point(363, 429);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(80, 25);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(449, 428);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 25);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// cbxSorted
			// 
			this.cbxSorted.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbxSorted.Location = new System.Drawing.Point(10, 427);
			this.cbxSorted.Name = "cbxSorted";
			this.cbxSorted.Size = new System.Drawing.Size(257, 26);
			this.cbxSorted.TabIndex = 3;
			this.cbxSorted.Text = "Sort Lexicographically";
			this.cbxSorted.CheckedChanged += new System.EventHandler(this.OnSort);
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.numericUpDown1.Location = new System.Drawing.Point(535, 11);
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(17, 20);
			this.numericUpDown1.TabIndex = 4;
			this.numericUpDown1.Click += new System.EventHandler(this.OnClickUpDown);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button1.Location = new System.Drawing.Point(10, 398);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(163, 23);
			this.button1.TabIndex = 5;
			this.button1.Text = "Select All";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.OnCheckAll);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button2.Location = new System.Drawing.Point(179, 398);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(163, 23);
			this.button2.TabIndex = 6;
			this.button2.Text = "Unselect All";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.OnUncheckAll);
			// 
			// AlfaCheckObjectsDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(564, 462);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.cbxSorted);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.lbxObjects);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(580, 500);
			this.Name = "AlfaCheckObjectsDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select and Reorder Entries";
			this.Closed += new System.EventHandler(this.OnClose);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void OnClose(object sender, System.EventArgs e)
		{
			// Any result other than OK leaves editValue as it was set, so the host gets back the
			// value it passed in.
			if ( DialogResult != DialogResult.OK )
				return;

			ArrayList res = new ArrayList();

			// CheckedItems follows display order, so any reordering the user did shows up in the
			// result.
			for ( int i=0; i<lbxObjects.CheckedItems.Count; ++i )
				res.Add(lbxObjects.CheckedItems[i]);

			// Get isolated as PropGridAdapter.FillProperty() is called for any change.
			editValue = (descriptor != null) ? (object)descriptor.SetObjectsFromCollectionEditor(property, res) : res;
		}

		private void OnSort(object sender, System.EventArgs e)
		{
			lbxObjects.Sorted = cbxSorted.Checked;
			// Ignore up-down control if the list is sorted
			numericUpDown1.Enabled = !lbxObjects.Sorted;
		}

		/// <summary>
		/// The up-down control rests at 0 within -1..1, so each arrow click turns into a +1 or -1
		/// that is handled here and then set back to 0.
		/// </summary>
		private void OnClickUpDown(object sender, System.EventArgs e)
		{
			if ( lbxObjects.Sorted )
				return;

			int idx = lbxObjects.SelectedIndex;

			if ( idx < 0 )
				return;

			// Reassign item position in the list
			CheckState st = lbxObjects.GetItemCheckState(idx);

			// Reorder up
			if ( numericUpDown1.Value > 0 )
			{
				object itm = lbxObjects.Items[idx];

				// Removing the item drops its check state, so the state captured above is restored
				// once the item is reinserted.
				lbxObjects.Items.RemoveAt(idx);

				// An item already at the top wraps to the end: with A,B,C and A selected, moving
				// up gives B,C,A.
				if ( idx > 0 )
				{
					lbxObjects.Items.Insert(idx-1, itm);
					lbxObjects.SelectedIndex = idx-1;
				}
				else
				{
					lbxObjects.Items.Add(itm);
					lbxObjects.SelectedIndex = lbxObjects.Items.Count-1;
				}

				// Returning the value to 0 lets the next arrow click change it again.
				--numericUpDown1.Value;
				lbxObjects.SetItemCheckState(lbxObjects.SelectedIndex, st);
			}
			else if ( numericUpDown1.Value < 0 ) // Reorder down
			{
				object itm = lbxObjects.Items[idx];

				lbxObjects.Items.RemoveAt(idx);

				// Count is already one less after the removal, so idx < Count means an item sits
				// below. With A,B,C and C at idx 2, the test 2 < 2 fails and C wraps to the top.
				if ( idx < lbxObjects.Items.Count )
				{
					lbxObjects.Items.Insert(idx+1, itm);
					lbxObjects.SelectedIndex = idx+1;
				}
				else
				{
					lbxObjects.Items.Insert(0, itm);
					lbxObjects.SelectedIndex = 0;
				}

				++numericUpDown1.Value;
				lbxObjects.SetItemCheckState(lbxObjects.SelectedIndex, st);
			}
		}

		#region Method Realization
		/// <summary>
		/// Forman's service.
		/// </summary>
		bool AlfaIDEditor.ReadOnly 
		{ 
			// The editor always reports itself editable, and assignments are ignored.
			get { return false; }
			set {}
		}

		/// <summary>
		/// Forman's service.
		/// </summary>
		IWindowsFormsEditorService AlfaIDEditor.Service 
		{ 
			get { return edSvc; }
			set { edSvc = value; }
		}

		/// <summary>
		/// Object descriptor.
		/// </summary>
		AlfaObjDescriptor AlfaIDEditor.Descriptor
		{ 
			get { return descriptor; }
			set { descriptor = value; }
		}

		/// <summary>
		/// Object property.
		/// </summary>
		AlfaObjPropDescriptor AlfaIDEditor.Property
		{ 
			get { return property; }
			set { property = value; }
		}

		/// <summary>
		/// Editing value.
		/// </summary>
		object AlfaIDEditor.EditValue
		{
			get
			{
				return editValue;
			}
			set
			{
				editValue = value;

				// Retrieve collection element to allow selection in the list.
				IList selection = new ArrayList();
				// Through a descriptor, the selection list is filled with the current choices.
				// Otherwise the value must be an AlfaStrArray, and the selection stays empty.
				IList array = (descriptor != null) ? descriptor.GetObjectsForCollectionEditor(property, selection)
					: (AlfaStrArray)value;

				if ( array is AlfaStrArray )
				{
					for ( int i=0; i<array.Count; ++i )
					{
						// An item is also checked when its text contains any SelectedItms entry as
						// a substring. For example, an entry "Id" checks both "Id" and
						// "CustomerId".
						lbxObjects.Items.Add(array[i]);

						// Check if the value belongs to the SelectedItems is checked.
						bool bSelectedFlag = SelectedItms.Any() && (((AlfaStrArray)SelectedItms).Find(itm => array[i].ToString().Contains(itm)) != null);

						// Reassignment for correct drag & drop and client's reordering. Where applicable
						// for collections - not only selections; e.g. Non-List table keys.
						if ( selection.IndexOf(array[i]) != -1 || bSelectedFlag )
							lbxObjects.SetItemChecked(i, true);
					}
				}
				else
				{
					for ( int i=0; i<array.Count; ++i )
					{
						lbxObjects.Items.Add(array[i]);

						for ( int j=0; j<selection.Count; ++j )
						{
							// == on object compares references, so an equal but distinct instance
							// is not checked.
							if ( selection[j] == array[i] )
							{
								lbxObjects.SetItemChecked(i, true);
								break;
							}
						}
					}
				}

				// Reordering
				numericUpDown1.Maximum = 1;
				numericUpDown1.Minimum = -1;
				numericUpDown1.Value = 0;
			}
		}
		#endregion

		private void OnCheckAll(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < lbxObjects.Items.Count; ++i ) lbxObjects.SetItemChecked(i, true);
		}

		private void OnUncheckAll(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < lbxObjects.Items.Count; ++i ) lbxObjects.SetItemChecked(i, false);
		}

		// Restrict user from deselecting obligatory/mandatory pins
		private void lbxObjects_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			try
			{
				if ( sender is CheckedListBox clb )
				{
					// Forcing the new value back to Checked also stops OnUncheckAll from clearing
					// mandatory properties.
					if ( clb.Items[e.Index] is AlfaProperty ap && ap.Mandatory && e.NewValue == CheckState.Unchecked )
						e.NewValue = CheckState.Checked;
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and swallowed, so the check change goes ahead as
				// requested.
				LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
			}
		}
	}
}
