/*
 * A dialog that binds instances of one model class to instances of another through a reference
 * property, by matching pairs of plain property values. The combo handlers cascade: the From Class
 * fills the reference and from-property lists, the reference property fills the To Class list from
 * its type info, and the To Class fills the to-property list, with each step clearing the pair
 * list. Apply snapshots the controls into BindClassesSettings. For every source instance it
 * queries the target class for rows whose paired properties equal the instance's values, then adds
 * relations and logs a count per class. The same settings object is saved to or read from XML
 * files and the clipboard, and SetFromBindSettings replays the selections in cascade order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using QuanoLix;
using AlfaCore;


namespace BellaTra
{
	/// <summary>
	/// Summary description for TorlafenBindClassesDialog.
	/// </summary>
	public class AlfaBindClassesDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null!;
		private Panel panel1 = null!;
		private ListView listPropPairs = null!;

		public AlfaBindClassesDialog()
		{
			//
			// Required for Win Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Every handler looks up classes through ms, so the model source has to be assigned before
		/// any control event can run.
		/// </summary>
		public AlfaBindClassesDialog(AlfaModelSource aModelSource)
		{
			//
			// Required for Win Form Designer support
			//
			InitializeComponent();

			ms = aModelSource;

			// The second column takes the remainder so both widths add up to the client width
			// exactly; a client width of 465 gives 232 and 233.
			columnHeader1.Width = listPropPairs.ClientRectangle.Width / 2;
			columnHeader2.Width = listPropPairs.ClientRectangle.Width - columnHeader1.Width;
			
			// initialize UI
			cmbFromClass.Items.Add("");
			// Class names are added after an empty first entry, which stays first because the
			// combo is Sorted and lets the user pick no class.
			for (int i = 0; i < ms.Classes.Count; i++) 
			{
				var cl = ms.Classes[i];
				cmbFromClass.Items.Add(cl.Name);
			}
			// Starts unchecked; selecting a From Class also resets it.
			chkSubclasses.Checked = false;
				
			// create menus and toolbar
			AlfaMenuToolbar toolbar1 = new AlfaMenuToolbar(this, false, true);
			SetMainMenu(toolbar1);
			// No classes are selected yet, so this leaves Add, Remove and Apply disabled.
			EnableControls();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaBindClassesDialog));
			panel1 = new System.Windows.Forms.Panel();
			listPropPairs = new System.Windows.Forms.ListView();
			columnHeader1 = new System.Windows.Forms.ColumnHeader();
			columnHeader2 = new System.Windows.Forms.ColumnHeader();
			btnHelp = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			btnApply = new System.Windows.Forms.Button();
			edtProtocol = new System.Windows.Forms.TextBox();
			label6 = new System.Windows.Forms.Label();
			btnRemove = new System.Windows.Forms.Button();
			btnAdd = new System.Windows.Forms.Button();
			cmbFromProperty = new System.Windows.Forms.ComboBox();
			label5 = new System.Windows.Forms.Label();
			cmbToProperty = new System.Windows.Forms.ComboBox();
			label4 = new System.Windows.Forms.Label();
			chkSubclasses = new System.Windows.Forms.CheckBox();
			cmbRefProperty = new System.Windows.Forms.ComboBox();
			label3 = new System.Windows.Forms.Label();
			cmbToClass = new System.Windows.Forms.ComboBox();
			label2 = new System.Windows.Forms.Label();
			cmbFromClass = new System.Windows.Forms.ComboBox();
			label1 = new System.Windows.Forms.Label();
			panel1.SuspendLayout();
			SuspendLayout();
			// 
			// panel1
			// 
			panel1.Controls.Add(listPropPairs);
			panel1.Controls.Add(btnHelp);
			panel1.Controls.Add(btnCancel);
			panel1.Controls.Add(btnApply);
			panel1.Controls.Add(edtProtocol);
			panel1.Controls.Add(label6);
			panel1.Controls.Add(btnRemove);
			panel1.Controls.Add(btnAdd);
			panel1.Controls.Add(cmbFromProperty);
			panel1.Controls.Add(label5);
			panel1.Controls.Add(cmbToProperty);
			panel1.Controls.Add(label4);
			panel1.Controls.Add(chkSubclasses);
			panel1.Controls.Add(cmbRefProperty);
			panel1.Controls.Add(label3);
			panel1.Controls.Add(cmbToClass);
			panel1.Controls.Add(label2);
			panel1.Controls.Add(cmbFromClass);
			panel1.Controls.Add(label1);
			panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			panel1.Location = new System.Drawing.Point(0, 0);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(601, 709);
			panel1.TabIndex = 0;
			// 
			// listPropPairs
			// 
			listPropPairs.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2 });
			listPropPairs.FullRowSelect = true;
			listPropPairs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			listPropPairs.HideSelection = false;
			listPropPairs.Location = new System.Drawing.Point(16, 217);
			listPropPairs.Name = "listPropPairs";
			listPropPairs.Size = new System.Drawing.Size(469, 137);
			listPropPairs.TabIndex = 39;
			listPropPairs.UseCompatibleStateImageBehavior = false;
			listPropPairs.View = System.Windows.Forms.View.Details;
			listPropPairs.SelectedIndexChanged += new System.EventHandler(ListPropertyPairsSelectionChanged);
			// 
			// columnHeader1
			// 
			columnHeader1.Text = "From Property";
			// 
			// columnHeader2
			// 
			columnHeader2.Text = "To Property";
			// 
			// btnHelp
			// 
			btnHelp.Location = new System.Drawing.Point(408, 543);
			btnHelp.Name = "btnHelp";
			btnHelp.Size = new System.Drawing.Size(77, 25);
			btnHelp.TabIndex = 38;
			btnHelp.Text = "Help";
			// 
			// btnCancel
			// 
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(315, 543);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(77, 25);
			btnCancel.TabIndex = 37;
			btnCancel.Text = "Close";
			// 
			// btnApply
			// 
			btnApply.Location = new System.Drawing.Point(221, 543);
			btnApply.Name = "btnApply";
			btnApply.Size = new System.Drawing.Size(76, 25);
			btnApply.TabIndex = 36;
			btnApply.Text = "Apply";
			btnApply.Click += new System.EventHandler(BtnApplyClicked);
			// 
			// edtProtocol
			// 
			edtProtocol.Location = new System.Drawing.Point(16, 431);
			edtProtocol.Multiline = true;
			edtProtocol.Name = "edtProtocol";
			edtProtocol.Size = new System.Drawing.Size(469, 94);
			edtProtocol.TabIndex = 35;
			// 
			// label6
			// 
			label6.Location = new System.Drawing.Point(16, 406);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(76, 16);
			label6.TabIndex = 34;
			label6.Text = "Protocol:";
			// 
			// btnRemove
			// 
			btnRemove.Location = new System.Drawing.Point(281, 380);
			btnRemove.Name = "btnRemove";
			btnRemove.Size = new System.Drawing.Size(76, 26);
			btnRemove.TabIndex = 33;
			btnRemove.Text = "Remove";
			btnRemove.Click += new System.EventHandler(BtnRemoveClicked);
			// 
			// btnAdd
			// 
			btnAdd.Location = new System.Drawing.Point(144, 380);
			btnAdd.Name = "btnAdd";
			btnAdd.Size = new System.Drawing.Size(77, 26);
			btnAdd.TabIndex = 32;
			btnAdd.Text = "Add";
			btnAdd.Click += new System.EventHandler(BtnAddClicked);
			// 
			// cmbFromProperty
			// 
			cmbFromProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbFromProperty.Location = new System.Drawing.Point(16, 174);
			cmbFromProperty.Name = "cmbFromProperty";
			cmbFromProperty.Size = new System.Drawing.Size(205, 21);
			cmbFromProperty.Sorted = true;
			cmbFromProperty.TabIndex = 29;
			cmbFromProperty.SelectedIndexChanged += new System.EventHandler(CmbFromPropertySelectionChanged);
			// 
			// label5
			// 
			label5.Location = new System.Drawing.Point(16, 149);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(111, 17);
			label5.TabIndex = 28;
			label5.Text = "From Property:";
			// 
			// cmbToProperty
			// 
			cmbToProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbToProperty.Location = new System.Drawing.Point(281, 174);
			cmbToProperty.Name = "cmbToProperty";
			cmbToProperty.Size = new System.Drawing.Size(204, 21);
			cmbToProperty.Sorted = true;
			cmbToProperty.TabIndex = 31;
			cmbToProperty.SelectedIndexChanged += new System.EventHandler(CmbToPropertySelectionChanged);
			// 
			// label4
			// 
			label4.Location = new System.Drawing.Point(281, 149);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(111, 17);
			label4.TabIndex = 30;
			label4.Text = "To Property:";
			// 
			// chkSubclasses
			// 
			chkSubclasses.Location = new System.Drawing.Point(281, 106);
			chkSubclasses.Name = "chkSubclasses";
			chkSubclasses.Size = new System.Drawing.Size(187, 17);
			chkSubclasses.TabIndex = 27;
			chkSubclasses.Text = "Include Child Classes";
			// 
			// cmbRefProperty
			// 
			cmbRefProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbRefProperty.Location = new System.Drawing.Point(16, 106);
			cmbRefProperty.Name = "cmbRefProperty";
			cmbRefProperty.Size = new System.Drawing.Size(205, 21);
			cmbRefProperty.Sorted = true;
			cmbRefProperty.TabIndex = 26;
			cmbRefProperty.SelectedIndexChanged += new System.EventHandler(CmbRefPropertySelectionChanged);
			// 
			// label3
			// 
			label3.Location = new System.Drawing.Point(16, 81);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(145, 16);
			label3.TabIndex = 25;
			label3.Text = "Reference Property:";
			// 
			// cmbToClass
			// 
			cmbToClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbToClass.Location = new System.Drawing.Point(281, 37);
			cmbToClass.Name = "cmbToClass";
			cmbToClass.Size = new System.Drawing.Size(204, 21);
			cmbToClass.Sorted = true;
			cmbToClass.TabIndex = 24;
			cmbToClass.SelectedIndexChanged += new System.EventHandler(CmbToClassSelectionChanged);
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(281, 12);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(111, 17);
			label2.TabIndex = 23;
			label2.Text = "To Class:";
			// 
			// cmbFromClass
			// 
			cmbFromClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbFromClass.Location = new System.Drawing.Point(16, 37);
			cmbFromClass.Name = "cmbFromClass";
			cmbFromClass.Size = new System.Drawing.Size(205, 21);
			cmbFromClass.Sorted = true;
			cmbFromClass.TabIndex = 22;
			cmbFromClass.SelectedIndexChanged += new System.EventHandler(CmbFromClassSelectionChanged);
			// 
			// label1
			// 
			label1.Location = new System.Drawing.Point(16, 12);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(111, 17);
			label1.TabIndex = 21;
			label1.Text = "From Class:";
			// 
			// TorlafenBindClassesDialog
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(601, 709);
			Controls.Add(panel1);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AlfaBindClassesDialog";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Bind Classes";
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			ResumeLayout(false);
		}
		#endregion
		
	 	// ***********************************************************************************************************************
	 	// Event handlers

		private void CmbFromClassSelectionChanged(object? sender, EventArgs e)
		{
			// A new source class invalidates everything downstream: the To Class list depends on
			// the reference property, and the pairs depend on both classes.
			cmbToClass.Items.Clear();
			cmbRefProperty.Items.Clear();
			chkSubclasses.Checked = false;
			cmbToProperty.Items.Clear();
			cmbFromProperty.Items.Clear();
			listPropPairs.Items.Clear();
			AlfaClass? cl = ms.FindClassByName(cmbFromClass.Text);
			
			if ( cl != null )
			{
				for ( int i = 0; i < cl.GlobalProperties.Count; i++ )
				{
                    AlfaProperty  prop = cl.GlobalProperties[i];
					// Only references with at least one type-info entry are offered, because the
					// To Class list is built from TypeInfo.
					if ( prop.IsReference() && prop.TypeInfo.Count > 0 )
					{
						cmbRefProperty.Items.Add(prop.Name);
					}
					
					// Only plain properties, neither references nor containers, can supply a value
					// to match.
					if ( !prop.IsReference() && !prop.IsContainer() )
						cmbFromProperty.Items.Add(prop.Name);			
				}
			}
				
			EnableControls();
		}

		private void CmbToClassSelectionChanged(object? sender, EventArgs e)
		{
			// The from-property list still belongs to the unchanged From Class, so only the target
			// side and the pairs are cleared.
			cmbToProperty.Items.Clear();
			listPropPairs.Items.Clear();
			AlfaClass? cl = ms.FindClassByName(cmbToClass.Text);
			
			if ( cl != null )
			{
				for ( int i = 0; i < cl.GlobalProperties.Count; i++ )
				{
                    AlfaProperty  prop = cl.GlobalProperties[i];
					if ( !prop.IsReference() && !prop.IsContainer() )
						cmbToProperty.Items.Add(prop.Name);
				}
			}
			EnableControls();
		}

		private void CmbRefPropertySelectionChanged(object? sender, EventArgs e)
		{
			// A different reference property can point at different classes, so the target class,
			// its properties and the pairs are rebuilt.
			cmbToClass.Items.Clear();
			cmbToProperty.Items.Clear();
			listPropPairs.Items.Clear();
			AlfaClass? cl1 = ms.FindClassByName(cmbFromClass.Text);
			
			if ( cl1 != null )
			{
                AlfaProperty? prop = cl1.GetProperty(cmbRefProperty.Text);
                if (prop != null)
				{
					for ( int i = 0; i < prop.TypeInfo.Count; i++ )
					{
						string clName = prop.TypeInfo[i];
                        // Each TypeInfo entry is a class name looked up in the model. Classes
                        // without global properties are left out because they would offer no To
                        // Property.
                        AlfaClass cl2 = ms.FindClassByName(clName)!;
                        if ( cl2.GlobalProperties.Count > 0 )
                            cmbToClass.Items.Add(cl2.Name);
					}
				}
			}
			
			EnableControls();
		}

		private void CmbFromPropertySelectionChanged(object? sender, EventArgs e)
		{
			EnableControls();
		}

		private void CmbToPropertySelectionChanged(object? sender, EventArgs e)
		{
			EnableControls();
		}

		private void BtnAddClicked(object? sender, EventArgs e)
		{
			// AddPropertyPair rechecks validity, so a pair with mismatched types or one already in
			// the list is not added.
			AddPropertyPair(cmbFromProperty.Text, cmbToProperty.Text);
			EnableControls();
		}

		private void BtnRemoveClicked(object? sender, EventArgs e)
		{
			listPropPairs.BeginUpdate();
			// Removal shrinks SelectedItems, so it is walked from the end; BeginUpdate and
			// EndUpdate batch the repaint.
			for ( int i = listPropPairs.SelectedItems.Count-1; i >= 0; i-- )
			{
				listPropPairs.SelectedItems[i].Remove();
			}
			listPropPairs.EndUpdate();
			
			EnableControls();
		}

		private void BtnApplyClicked(object? sender, EventArgs e)
		{
			// The protocol is emptied so it only shows the output of this run.
			edtProtocol.Clear();
			
			BindClassesSettings settings = GetBindSettings();
			
			BindClasses(settings);
		}
		
		private void BtnHelpClicked(object? sender, EventArgs e)
		{
			
		}

		private void ListPropertyPairsSelectionChanged(object? sender, EventArgs e)
		{
			EnableControls();
		}
		// ***********************************************************************************************************************
		// Menu and toolbar clients
		
		// File
		protected void CmReadSettings(AlfaUniEntry anEntry)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "xml files (*.xml)|*.xml";
			dlg.Title = Tr.Translate("Select Bind Settings File");
			dlg.CheckFileExists = true;
			dlg.RestoreDirectory = true;
			
			// A cancelled file dialog leaves the current settings untouched.
			if ( dlg.ShowDialog() != DialogResult.OK ) 
				return;
	
			FileStream? file = null;
			
			try
			{
				file = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read);
			}
			catch ( Exception ex ) 
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			
			SetFromXml(file);
		}
		
		protected void CmSaveSettings(AlfaUniEntry anEntry)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "xml files (*.xml)|*.xml";
			dlg.Title = Tr.Translate("File to Save Bind Settings to");
			dlg.CheckFileExists = false;
			dlg.RestoreDirectory = true;
			dlg.DefaultExt = "xml";
			dlg.OverwritePrompt = true;

			if ( dlg.ShowDialog() != DialogResult.OK ) 
				return;
	
			FileStream? file = null;

			try
			{
				// FileMode.Create truncates an existing file; the dialog has already asked before
				// overwriting.
				file = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write);
			}
			catch ( Exception ex )
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			
			BindClassesSettings settings = GetBindSettings();

			try
			{
				settings.WriteXmlToStream(file);
			}
			catch ( Exception ex )
			{
				AlfaGui.ShowError(ex.Message);
				file.Close();
				return;
			}
		}

		// Edit
		protected void CmCopySettings(AlfaUniEntry anEntry)
		{
			BindClassesSettings settings = GetBindSettings();
			string xml = "";
			
			try
			{
				xml = settings.GetXmlText();
			}
			catch ( Exception ex ) 
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			// The second argument keeps the text on the clipboard after the application exits.
			Clipboard.SetDataObject(xml, true);
		}

		protected void CmPasteSettings(AlfaUniEntry anEntry)
		{
			string xml = "";
			
			try
			{
				IDataObject data = Clipboard.GetDataObject();
				// Only Unicode text is taken; otherwise xml stays empty and is still handed to
				// SetFromXml.
				if (data.GetDataPresent(DataFormats.UnicodeText) )
				{
					xml = (string) data.GetData(DataFormats.UnicodeText);
				}
			}
			catch (Exception ex) 
			{
				AlfaGui.ShowError(ex.Message);
				return;
			}
			MemoryStream stream = new MemoryStream(1024);
			BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode);
			// BinaryWriter.Write(char[]) writes the characters in UTF-16 without a length prefix,
			// so the stream holds just the XML text.
			writer.Write(xml.ToCharArray());
			
			SetFromXml(stream);			
		}
		
		private void PasteChanger(AlfaUniEntry entry)
		{
			IDataObject data = Clipboard.GetDataObject();
			// Keeps the Paste entry enabled only while the clipboard holds Unicode text.
			entry.Enabled = data.GetDataPresent(DataFormats.UnicodeText);
		}
		
		// ***********************************************************************************************************************
		
		private void ClearInput()
		{
			// If a class was selected, deselecting it raises the From Class handler, which clears
			// every dependent combo and the pair list.
			cmbFromClass.SelectedIndex = -1;
			EnableControls();
		}
		
		private BindClassesSettings GetBindSettings()
		{
			BindClassesSettings settings = new BindClassesSettings();
			settings.FromClassName = cmbFromClass.Text;
			settings.ToClassName = cmbToClass.Text;
			settings.Subclasses = chkSubclasses.Checked;
			settings.RefPropName = cmbRefProperty.Text;
			settings.PropPairs = GetPropertyPairs();
			
			return settings;
		}
		
		private void SetFromBindSettings(BindClassesSettings settings)
		{
			// The order matters. Each SelectedIndex assignment raises its handler, which fills the
			// next combo, so the reference property can only be found after the From Class is set,
			// and the To Class only after the reference property.
			ClearInput();
			
			int indexOfFoundItem = cmbFromClass.Items.IndexOf(settings.FromClassName);
			if ( indexOfFoundItem < 0 )
			{
				// Loading stops at the first name that is not offered, leaving the controls
				// selected up to that point.
				AlfaGui.ShowError(Tr.Translate("From class has not been found."));
				return;
			}
			cmbFromClass.SelectedIndex = indexOfFoundItem;
			
			indexOfFoundItem = cmbRefProperty.Items.IndexOf(settings.RefPropName);
			if ( indexOfFoundItem < 0 )
			{
				AlfaGui.ShowError(Tr.Translate("The reference property has not been found."));
				return;
			}
			cmbRefProperty.SelectedIndex = indexOfFoundItem;
			
			indexOfFoundItem = cmbToClass.Items.IndexOf(settings.ToClassName);
			if ( indexOfFoundItem < 0 )
			{
				AlfaGui.ShowError(Tr.Translate("To class has not been found."));
				return;
			}
			cmbToClass.SelectedIndex = indexOfFoundItem;
			
			// This is set after the From Class, because selecting that class resets the checkbox
			// to false.
			chkSubclasses.Checked = settings.Subclasses;
			string errorString = Tr.Translate("The following from/to property pairs are invalid:\r\n\r\n");
			bool error = false;

			listPropPairs.BeginUpdate();
			// Pairs come last because PropertyPairValid reads both class combos. Each failing pair
			// is listed in the warning, such as "Name - Title".
			for ( int i = 0; i < settings.PropPairs.Count; i++ )
			{
				BindClassesPropertyPair pair = (BindClassesPropertyPair) settings.PropPairs[i];
				if ( !AddPropertyPair(pair.FromPropName, pair.ToPropName) )
				{
					error = true;
					errorString += pair.FromPropName + " - " + pair.ToPropName + "\r\n";
				}
			}
			listPropPairs.EndUpdate();
			if ( error ) 
			{
				AlfaGui.ShowWarning(errorString);
			}
			
			EnableControls();
		}

		private ArrayList GetPropertyPairs()
		{
			// Rebuilt from the list rows on each call: the item text is the from property and
			// sub-item 1 is the to property.
			ArrayList propPairs = new ArrayList();
			
			for ( int i = 0; i < listPropPairs.Items.Count; i++ )
			{
				ListViewItem item = listPropPairs.Items[i];

				string fromPropName = item.Text;
				string toPropName = item.SubItems[1].Text;
				BindClassesPropertyPair pair = new BindClassesPropertyPair(fromPropName, toPropName);
				propPairs.Add(pair);
			}
			
			return propPairs;
		}


		/// <summary>
		/// Returns the index of the first listed pair that Equals the given names, or -1. The list
		/// is rebuilt and scanned linearly each time.
		/// </summary>
		private int FindPropertyPair(string fromPropName, string toPropName)
		{
			int index = -1;
			BindClassesPropertyPair pair = new BindClassesPropertyPair(fromPropName, toPropName);
			ArrayList propPairs = GetPropertyPairs();
			for ( int i = 0; i < propPairs.Count; i++ )
			{
				if ( ((BindClassesPropertyPair) propPairs[i]).Equals(pair) ) 
			    { 
			        index = i; 
			        break; 
			    }
			}
			
			return index;
		}



		/// <summary>
		/// A pair is valid only when both selected classes resolve, both names exist on their
		/// classes, both have the same Type, and the pair is not already listed.
		/// </summary>
		private bool PropertyPairValid(string fromPropName, string toPropName)
		{
			AlfaClass? cl1 = ms.FindClassByName(cmbFromClass.Text);
			AlfaClass? cl2 = ms.FindClassByName(cmbToClass.Text);
			
			if ( cl1 == null ||  cl2 == null )
				return false;
			
			AlfaProperty? prop1 = cl1.GetProperty(fromPropName);
			AlfaProperty? prop2 = cl2.GetProperty(toPropName);
	
			return prop1 != null && prop2 != null && prop1.Type == prop2.Type && FindPropertyPair(prop1.Name, prop2.Name) < 0;
		}

		private bool AddPropertyPair(string fromPropName, string toPropName)
		{
			bool res = false;
			
			if ( PropertyPairValid(fromPropName, toPropName) )
			{
				listPropPairs.Items.Add(fromPropName);
				// The row just added is the last one; its sub-item holds the to property and
				// EnsureVisible scrolls it into view.
				ListViewItem item = listPropPairs.Items[listPropPairs.Items.Count-1];
				item.SubItems.Add(toPropName);
				item.EnsureVisible();
				res = true;
			}
			
			return res;
		}

		#region MenuToolbar
		private void SetMainMenu(AlfaMenuToolbar toolbar)
		{
			// Create File menu and return toolbar entries 
	 		AlfaUniEntry fileEntry = new AlfaUniEntry("File", Tr.Translate("File"), null, false);
	 		toolbar.AddToFirstPart(fileEntry);
			AlfaUniEntry entry = AlfaMenuManager.CreateOpenEntry();
			entry.Text = Tr.Translate("Read Bind Settings from File...");
			// The menu entries call the Cm handlers with their AlfaUniEntry.
			entry.Handler += CmReadSettings;
			fileEntry.AddEntry(entry);
			entry = AlfaMenuManager.CreateSaveEntry();
			entry.Text = Tr.Translate("Save Bind Settings...");
			entry.Handler += CmSaveSettings;
			fileEntry.AddEntry(entry);

			// Create Edit menu and return toolbar entries 	 			
	 		AlfaUniEntry editEntry = new AlfaUniEntry("Edit", Tr.Translate("Edit"), null, false);
	 		toolbar.AddToSecondPart(editEntry);
			entry = AlfaMenuManager.CreateCopyEntry();
			entry.Text = Tr.Translate("Copy Import Settings to Clipboard...");
			entry.Handler += CmCopySettings;
			editEntry.AddEntry(entry);
			entry = AlfaMenuManager.CreatePasteEntry();
			entry.Text = Tr.Translate("Paste Bind Settings from Clipboard...");
			entry.Handler += CmPasteSettings;
			// The Enabler decides whether Paste is available, through PasteChanger.
			entry.Enabler += PasteChanger;
			editEntry.AddEntry(entry);
		}
		#endregion 
		
		#region Controls state

		private void EnableControls()
		{
			// Everything starts disabled and is re-enabled only when both classes resolve; the
			// protocol box is disabled on every call.
			btnAdd.Enabled = false;
			btnRemove.Enabled = false;
			edtProtocol.Enabled = false;
			btnApply.Enabled = false;
			
			AlfaClass? cl1 = ms.FindClassByName(cmbFromClass.Text);
			AlfaClass? cl2 = ms.FindClassByName(cmbToClass.Text);
			
			if ( cl1 == null || cl2 == null )
				return;
			
			// Add follows the same validity rule that AddPropertyPair applies.
			btnAdd.Enabled = PropertyPairValid(cmbFromProperty.Text, cmbToProperty.Text);
			btnRemove.Enabled = (listPropPairs.SelectedIndices.Count > 0);
			// Apply needs at least one pair, because with none no WHERE clause could be built.
			btnApply.Enabled = ( listPropPairs.Items.Count > 0 );
		}

		#endregion
		
		 	protected void SetFromXml(Stream aStream)
			{
				BindClassesSettings settings = new BindClassesSettings();
				
				try
				{
					// The XML is parsed before any control changes, so a stream that fails to
					// parse leaves the current selections intact.
					settings.SetFromXmlStream(aStream);
				}
				catch ( Exception ex )
				{
					AlfaGui.ShowError(ex.Message);
					return;
				}
							
				Cursor keppCursor = Cursor;
				Cursor = Cursors.WaitCursor;
				
				try
				{
					ClearInput();
					SetFromBindSettings(settings);
				}
				catch ( Exception ex ) 
				{
					AlfaGui.ShowError(ex.Message);
					return;
				}

				Cursor = keppCursor;
			}
			
		 	/// <summary>
		 	/// Runs the binding for the given settings. Relations are added from each source
		 	/// instance's reference property to every target row that matches all its defined pair
		 	/// values.
		 	/// </summary>
		 	private void BindClasses(BindClassesSettings settings)
		 	{
		 		// The log file sits in the current working directory and is recreated on each run.
		 		string logFilePath = Directory.GetCurrentDirectory() + "\\BindClasses.log";
		 		AlfaClass? fromClass = ms.FindClassByName(settings.FromClassName);
		 		AlfaClass? toClass = ms.FindClassByName(settings.ToClassName);
		 		if ( fromClass == null || toClass == null )
		 			return;
				AlfaProperty? refProp = fromClass.GetProperty(settings.RefPropName);
				if ( refProp == null )
					return;
				
				FileStream? file = null;
				try
				{
					// If the log cannot be created, the error is shown and binding continues,
					// writing only to the protocol box.
					file = new FileStream(logFilePath, FileMode.Create);
				}
				catch ( Exception ex )
				{
		            AlfaGui.ShowError(ex.Message);
				}
				StreamWriter? writer = null;
				
				if ( file != null )
				{
					try
					{
						writer = new StreamWriter(file, Encoding.Unicode);
					}
					catch ( Exception ex ) 
					{
						LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
					}
				}
					
		 		Cursor keepCursor = Cursor;
		 		Cursor = Cursors.WaitCursor;
		 		
		 		AlfaClassArray clList = new AlfaClassArray();
		 		// With Subclasses set, the class list is filled by GetAllChildren; otherwise it
		 		// holds just the From Class.
		 		if ( settings.Subclasses )
		 			fromClass.GetAllChildren(clList);
				else			
					clList.Add(fromClass);
				
				for ( int cci = 0; cci < clList.Count; cci++ )
				{
					AlfaClass cls = clList[cci];
                    AlfaInstArray instList = new AlfaInstArray();
                    ms.ReloadAllClassInstances(cls, instList);
					int relationsCount = 0;
					bool refPropIsUnique = true;
					
					for ( int iii = 0; iii < instList.Count; iii++ )
					{
                        AlfaInstance instance = instList[iii];
						// The first pass caches this instance's source values on the shared pair
						// objects. The second pass uses them and resets them to null, so no value
						// carries over to the next instance.
						for ( int ppi = 0; ppi < settings.PropPairs.Count; ppi++ )
						{
							BindClassesPropertyPair pair = (BindClassesPropertyPair) settings.PropPairs[ppi];
							pair.Value = instance.GetValue(pair.FromPropName);
						}
						
                        AlfaSql sql = new AlfaSql(toClass.Name);
						// The condition uses a prefix AND form. Take Name→Title with "O'Neil" and
						// Code→Id with a value printing as 7: this builds "(AND \r\nTitle =
						// 'O''Neil'\r\n\r\nId = 7\r\n)".
						string whereCondition = "(AND ";
						bool sqlOk = false;
						for ( int ppi = 0; ppi < settings.PropPairs.Count; ppi++ )
						{
							BindClassesPropertyPair pair = (BindClassesPropertyPair) settings.PropPairs[ppi];
							// Null or undefined values add no term; if no term is added, sqlOk
							// stays false and the instance is skipped.
							if ( pair.Value != null && pair.Value.Defined() )
							{
								whereCondition += "\r\n" + pair.ToPropName;
								sqlOk = true;
								if ( pair.Value.Type == AlfaValueType.Text || pair.Value.Type == AlfaValueType.Url || pair.Value.Type == AlfaValueType.Email )
								{
									// For text, URL and e-mail values, empty text is matched as IS
									// NULL and single quotes are doubled; other types are written
									// unquoted through ToString.
									if ( pair.Value.ToString() == "" )
									{
										whereCondition += " IS NULL\r\n";
									}
									else
									{
										whereCondition += " = '" + pair.Value.ToString().Replace("'", "''") + "'\r\n";
									}
								}
								else
								{
									whereCondition += " = " + pair.Value.ToString() + "\r\n";
								}
							}
							pair.Value = null;
						}			
						if ( sqlOk )
						{
							whereCondition += ")";
							sql.Where = whereCondition;
							
							AlfaDataSet? ds = null;
							try
							{
								ds = ms.GetDataSet(sql);
							}
							catch ( Exception ex ) 
							{
								string logstring = "\r\nError creating dataset: " + ex.Message;
								edtProtocol.AppendText(logstring);
								if ( writer != null )
									writer.Write(logstring);
							}
							// A failed query is logged to the protocol and file, and that instance
							// is skipped.
							if ( ds == null )
								continue;
							
							AlfaRefArray refs = ds.GetRowsReferences();
							// All relations for one instance are added in one in-memory
							// transaction. Any exception ends it with commit set to false, and a
							// failure while ending it is only logged.
							ms.StartInMemoryTransaction(true);
							bool commit = true;
							try
							{
								for ( int rri = 0; rri < refs.Count; rri++ )
								{
									ms.AddRelation(instance.Reference, settings.RefPropName, refs[rri]);
									relationsCount++;
								}
							}
							catch ( Exception ex )
							{
								LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
								commit = false;
							}
							finally
							{
								try
								{
									ms.EndInMemoryTransaction(commit, false);
								}
								catch ( Exception ex1 )
								{
									LogHelper.WriteDebug(LogSubjects.Error, ex1.Message, ex1);
								}
							}
					
							// A non-container reference that matches more than one target row
							// marks this class as not unique in its log line.
							if ( refs.Count > 1 && !refProp.IsContainer() )
								refPropIsUnique = false;
						} // if ( defined )			
					} // next instance
					
					// One line per class, for example "Order  Customer  12", naming the class, the
					// target class and the count of relations added.
					string logString = cls.Name + "  " + toClass.Name + "  " + relationsCount.ToString();
					if ( !refPropIsUnique ) 
						logString += " " + Tr.Translate("is not unique.");
					logString += "\r\n";
                    edtProtocol.AppendText(logString);
					if ( writer != null )
						writer.Write(logString);
					             
				} // next class
				// Closing the writer flushes the log text and closes the underlying file.
				if ( writer != null )
					writer.Close();
				
				Cursor = keepCursor;
			}

        private System.Windows.Forms.ColumnHeader columnHeader1 = null!;
        private System.Windows.Forms.ColumnHeader columnHeader2 = null!;
        private Button btnHelp = null!;
        private Button btnCancel = null!;
        private Button btnApply = null!;
        private TextBox edtProtocol = null!;
        private Label label6 = null!;
        private Button btnRemove = null!;
        private Button btnAdd = null!;
        private ComboBox cmbFromProperty = null!;
        private Label label5 = null!;
        private ComboBox cmbToProperty = null!;
        private Label label4 = null!;
		private CheckBox chkSubclasses = null!;
		private ComboBox cmbRefProperty = null!;
		private Label label3 = null!;
		private ComboBox cmbToClass = null!;
		private Label label2 = null!;
		private ComboBox cmbFromClass = null!;
		private Label label1 = null!;
		// current model database
		AlfaModelSource ms = null!;
	}
}
