/*
 * Dialog for editing the keys of one AlfaClass: each key has a name, case-insensitive, descending
 * and unique flags, and an ordered list of property names. The constructor loads AlfaClassKey
 * objects built from the class's keys into keys, whose order matches the lbxKeys items index for
 * index. Every handler looks up the selected key by lbxKeys.SelectedIndex and edits it in place.
 * Selecting a key fills the name box, the flags and the two property lists, and EnableControls
 * runs after most events to match the controls to the current selections. On OK, CanClose checks
 * all keys, replaces the class's keys, updates the class through the manager and saves to the
 * database.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using BellaTra;

#endregion

namespace AlfaDesign;

/// <summary>
///     Summary description for AlfaClassKeyDialog.
/// </summary>
public class AlfaClassKeyDialog : Form
{
	private Button btnAddProperty;
	private Button btnCancel;
	private Button btnCreateKey;
	private Button btnDeleteKey;
	private Button btnDown;

	private Button btnHelp;
	private Button btnOk;
	private Button btnRemoveProperty;
	private Button btnUp;

	/// <summary>
	///     Required designer variable.
	/// </summary>
	private Container? components;

	private CheckBox chkCase;
	private CheckBox chkDesc;
	private CheckBox chkUnique;

	/// <summary>
	/// Working keys edited by the dialog; entry i always belongs to lbxKeys item i, so adds and
	/// removes must touch both lists at the same index.
	/// </summary>
	private AlfaClassKeyArray keys = new();
	private Label label1;
	private Label label2;
	private Label label3;

	private Label label4;

	/// <summary>
	/// Set only by the second constructor; handlers dereference it with ! and so assume that
	/// constructor was used.
	/// </summary>
	private AlfaClass? pClass;
	private AlfaClassModelDesignManager? mmManager;
	private AlfaModelSource? ms;
	private ListBox lbxClassProps;
	private ListBox lbxKeyProps;
	private ListBox lbxKeys;


	private TextBox edtKeyName;

	/// <summary>
	/// Leaves pClass and mmManager null and loads no keys.
	/// </summary>
	public AlfaClassKeyDialog()
	{
		this.InitializeComponent();
		FormsTr.TranslateControl(this);
	}

	public AlfaClassKeyDialog(AlfaClassModelDesignManager aMetaModelManager, AlfaClass aClass)
	{
		this.InitializeComponent();
		this.mmManager = aMetaModelManager;
		this.ms = aMetaModelManager.ModelSource;
		this.pClass = aClass;

		for (int i = 0; i < this.pClass.Keys.Count; i++)
		{
			var key = this.pClass.Keys[i];
			this.lbxKeys.Items.Add(key.Name);

			// The dialog edits these objects, not the class's own keys, which are replaced only
			// when CanClose accepts OK.
			var keyCopy = new AlfaClassKey(key);
			this.keys.Add(keyCopy);
		}

		if (this.lbxKeys.Items.Count > 0)
		{
			// Changing SelectedIndex from -1 raises SelectedIndexChanged, so
			// LbxKeysSelectionChanged fills the controls for the first key.
			this.lbxKeys.SelectedIndex = 0;
		}

		// Also covers a class with no keys, where no selection event fires.
		this.EnableControls();
		FormsTr.TranslateControl(this);
	}

	/// <summary>
	///     Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	///     Required method for Designer support - do not modify
	///     the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(AlfaClassKeyDialog));
		this.label1 = new Label();
		this.lbxKeys = new ListBox();
		this.btnCreateKey = new Button();
		this.btnDeleteKey = new Button();
		this.label2 = new Label();
		this.edtKeyName = new TextBox();
		this.chkCase = new CheckBox();
		this.chkDesc = new CheckBox();
		this.chkUnique = new CheckBox();
		this.label3 = new Label();
		this.lbxKeyProps = new ListBox();
		this.btnAddProperty = new Button();
		this.btnRemoveProperty = new Button();
		this.btnUp = new Button();
		this.btnDown = new Button();
		this.lbxClassProps = new ListBox();
		this.label4 = new Label();
		this.btnOk = new Button();
		this.btnCancel = new Button();
		this.btnHelp = new Button();
		this.SuspendLayout();
		//
		// label1
		//
		this.label1.Location = new Point( 17, 17 );
		this.label1.Name = "label1";
		this.label1.Size = new Size( 106, 17 );
		this.label1.TabIndex = 0;
		this.label1.Text = "Defined Class Keys:";
		//
		// lbxKeys
		//
		this.lbxKeys.BorderStyle = BorderStyle.FixedSingle;
		this.lbxKeys.IntegralHeight = false;
		this.lbxKeys.Location = new Point( 17, 42 );
		this.lbxKeys.Name = "lbxKeys";
		this.lbxKeys.Size = new Size( 299, 104 );
		this.lbxKeys.TabIndex = 1;
		this.lbxKeys.SelectedIndexChanged += this.LbxKeysSelectionChanged;
		//
		// btnCreateKey
		//
		this.btnCreateKey.FlatStyle = FlatStyle.Flat;
		this.btnCreateKey.Location = new Point( 332, 42 );
		this.btnCreateKey.Name = "btnCreateKey";
		this.btnCreateKey.Size = new Size( 145, 26 );
		this.btnCreateKey.TabIndex = 2;
		this.btnCreateKey.Text = "Create Class Key";
		this.btnCreateKey.Click += this.BtbCreateKeyClicked;
		//
		// btnDeleteKey
		//
		this.btnDeleteKey.FlatStyle = FlatStyle.Flat;
		this.btnDeleteKey.Location = new Point( 332, 120 );
		this.btnDeleteKey.Name = "btnDeleteKey";
		this.btnDeleteKey.Size = new Size( 145, 26 );
		this.btnDeleteKey.TabIndex = 3;
		this.btnDeleteKey.Text = "Delete Class Key";
		this.btnDeleteKey.Click += this.BtnDeleteKeyClicked;
		//
		// label2
		//
		this.label2.Location = new Point( 17, 163 );
		this.label2.Name = "label2";
		this.label2.Size = new Size( 106, 16 );
		this.label2.TabIndex = 4;
		this.label2.Text = "Class Key Name:";
		//
		// edtKeyName
		//
		this.edtKeyName.BorderStyle = BorderStyle.FixedSingle;
		this.edtKeyName.Location = new Point( 17, 188 );
		this.edtKeyName.Name = "edtKeyName";
		this.edtKeyName.Size = new Size( 299, 20 );
		this.edtKeyName.TabIndex = 5;
		this.edtKeyName.Validating += this.EdtKeyNameValidating;
		//
		// chkCase
		//
		this.chkCase.FlatStyle = FlatStyle.Flat;
		this.chkCase.Location = new Point( 17, 231 );
		this.chkCase.Name = "chkCase";
		this.chkCase.Size = new Size( 145, 17 );
		this.chkCase.TabIndex = 6;
		this.chkCase.Text = "Case-Insensitive";
		this.chkCase.CheckedChanged += this.ChkCaseCheckedChanged;
		//
		// chkDesc
		//
		this.chkDesc.FlatStyle = FlatStyle.Flat;
		this.chkDesc.Location = new Point( 17, 265 );
		this.chkDesc.Name = "chkDesc";
		this.chkDesc.Size = new Size( 145, 18 );
		this.chkDesc.TabIndex = 7;
		this.chkDesc.Text = "Descending";
		this.chkDesc.CheckedChanged += this.ChkDescCheckedChanged;
		//
		// chkUnique
		//
		this.chkUnique.FlatStyle = FlatStyle.Flat;
		this.chkUnique.Location = new Point( 17, 299 );
		this.chkUnique.Name = "chkUnique";
		this.chkUnique.Size = new Size( 145, 17 );
		this.chkUnique.TabIndex = 8;
		this.chkUnique.Text = "Unique";
		this.chkUnique.CheckedChanged += this.ChkUniqueCheckedChanged;
		//
		// label3
		//
		this.label3.Location = new Point( 17, 342 );
		this.label3.Name = "label3";
		this.label3.Size = new Size( 106, 18 );
		this.label3.TabIndex = 9;
		this.label3.Text = "Properties in Class Key:";
		//
		// lbxKeyProps
		//
		this.lbxKeyProps.BorderStyle = BorderStyle.FixedSingle;
		this.lbxKeyProps.IntegralHeight = false;
		this.lbxKeyProps.Location = new Point( 17, 367 );
		this.lbxKeyProps.Name = "lbxKeyProps";
		this.lbxKeyProps.Size = new Size( 188, 181 );
		this.lbxKeyProps.TabIndex = 10;
		this.lbxKeyProps.SelectedIndexChanged += this.LbxKeyPropsSelectionChanged;
		//
		// btnAddProperty
		//
		this.btnAddProperty.FlatStyle = FlatStyle.Flat;
		this.btnAddProperty.Location = new Point( 222, 367 );
		this.btnAddProperty.Name = "btnAddProperty";
		this.btnAddProperty.Size = new Size( 51, 26 );
		this.btnAddProperty.TabIndex = 11;
		this.btnAddProperty.Text = "<";
		this.btnAddProperty.Click += this.BtnAddPropertyClicked;
		//
		// btnRemoveProperty
		//
		this.btnRemoveProperty.FlatStyle = FlatStyle.Flat;
		this.btnRemoveProperty.Location = new Point( 222, 411 );
		this.btnRemoveProperty.Name = "btnRemoveProperty";
		this.btnRemoveProperty.Size = new Size( 51, 25 );
		this.btnRemoveProperty.TabIndex = 12;
		this.btnRemoveProperty.Text = ">";
		this.btnRemoveProperty.Click += this.BtnRemovePropertyClicked;
		//
		// btnUp
		//
		this.btnUp.FlatStyle = FlatStyle.Flat;
		this.btnUp.Location = new Point( 222, 488 );
		this.btnUp.Name = "btnUp";
		this.btnUp.Size = new Size( 51, 25 );
		this.btnUp.TabIndex = 13;
		this.btnUp.Text = "Up";
		this.btnUp.Click += this.BtnUpClicked;
		//
		// btnDown
		//
		this.btnDown.FlatStyle = FlatStyle.Flat;
		this.btnDown.Location = new Point( 222, 522 );
		this.btnDown.Name = "btnDown";
		this.btnDown.Size = new Size( 51, 26 );
		this.btnDown.TabIndex = 14;
		this.btnDown.Text = "Down";
		this.btnDown.Click += this.BtnDownClicked;
		//
		// lbxClassProps
		//
		this.lbxClassProps.BorderStyle = BorderStyle.FixedSingle;
		this.lbxClassProps.IntegralHeight = false;
		this.lbxClassProps.Location = new Point( 290, 367 );
		this.lbxClassProps.Name = "lbxClassProps";
		this.lbxClassProps.Size = new Size( 187, 181 );
		this.lbxClassProps.Sorted = true;
		this.lbxClassProps.TabIndex = 16;
		this.lbxClassProps.SelectedIndexChanged += this.LbxClassPropsSelectionChanged;
		//
		// label4
		//
		this.label4.Location = new Point( 290, 342 );
		this.label4.Name = "label4";
		this.label4.Size = new Size( 102, 18 );
		this.label4.TabIndex = 15;
		this.label4.Text = "Class Properties:";
		//
		// btnOk
		//
		this.btnOk.DialogResult = DialogResult.OK;
		this.btnOk.FlatStyle = FlatStyle.Flat;
		this.btnOk.Location = new Point( 187, 582 );
		this.btnOk.Name = "btnOk";
		this.btnOk.Size = new Size( 86, 26 );
		this.btnOk.TabIndex = 17;
		this.btnOk.Text = "OK";
		//
		// btnCancel
		//
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.FlatStyle = FlatStyle.Flat;
		this.btnCancel.Location = new Point( 290, 582 );
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size( 86, 26 );
		this.btnCancel.TabIndex = 18;
		this.btnCancel.Text = "Cancel";
		//
		// btnHelp
		//
		this.btnHelp.FlatStyle = FlatStyle.Flat;
		this.btnHelp.Location = new Point( 392, 582 );
		this.btnHelp.Name = "btnHelp";
		this.btnHelp.Size = new Size( 85, 26 );
		this.btnHelp.TabIndex = 19;
		this.btnHelp.Text = "Help";
		this.btnHelp.Click += this.BtnHelpClicked;
		//
		// AlfaClassKeyDialog
		//
		this.AcceptButton = this.btnOk;
		this.AutoScaleBaseSize = new Size( 5, 13 );
		this.CancelButton = this.btnCancel;
		this.ClientSize = new Size( 593, 719 );
		this.Controls.Add( this.btnHelp );
		this.Controls.Add( this.btnCancel );
		this.Controls.Add( this.btnOk );
		this.Controls.Add( this.lbxClassProps );
		this.Controls.Add( this.label4 );
		this.Controls.Add( this.btnDown );
		this.Controls.Add( this.btnUp );
		this.Controls.Add( this.btnRemoveProperty );
		this.Controls.Add( this.btnAddProperty );
		this.Controls.Add( this.lbxKeyProps );
		this.Controls.Add( this.label3 );
		this.Controls.Add( this.chkUnique );
		this.Controls.Add( this.chkDesc );
		this.Controls.Add( this.chkCase );
		this.Controls.Add( this.edtKeyName );
		this.Controls.Add( this.label2 );
		this.Controls.Add( this.btnDeleteKey );
		this.Controls.Add( this.btnCreateKey );
		this.Controls.Add( this.lbxKeys );
		this.Controls.Add( this.label1 );
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.Icon = (Icon)resources.GetObject( "$this.Icon" );
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AlfaClassKeyDialog";
		this.ShowInTaskbar = false;
		this.Text = "Class Keys";
		this.Closing += this.CanClose;
		this.ResumeLayout( false );
		this.PerformLayout();
	}

	#endregion

	private void LbxKeysSelectionChanged( object sender, EventArgs e )
	{
		if (this.lbxKeys.SelectedIndex >= 0)
		{
			AlfaClassKey key = this.keys[this.lbxKeys.SelectedIndex];
			// The flags are read before ClearKeyControls because clearing the check boxes raises
			// their CheckedChanged handlers, which would write false into this same key while it
			// is already selected.
			bool isCaseIns = key.IsCaseIns;
			bool descending = key.Descending;
			bool unique = key.Unique;
			this.ClearKeyControls();

			this.edtKeyName.Text = key.Name;
			this.chkCase.Checked = isCaseIns;
			this.chkDesc.Checked = descending;
			this.chkUnique.Checked = unique;

			for (int i = 0; i < key.Content.Count; i++)
			{
				string prop = key.Content[i];
				AlfaProperty? classProperty = this.pClass!.GetProperty( prop );
				// A missing or invalid property is reported and left out of lbxKeyProps but stays
				// in key.Content, so the list box can hold fewer items than the key.
				if (classProperty == null)
				{
					AlfaGui.ShowError( Tr.Translate( "Class key property" ) + " \"" + prop + "\" " +
									   Tr.Translate( "does not exist" ) + "." );
				}
				else if (!AlfaClassKey.IsKeyPropertyValid( classProperty ))
				{
					AlfaGui.ShowError( Tr.Translate( "Class key property" ) + " \"" + prop + "\" " +
									   Tr.Translate( "is not a valid key property" ) + "." );
				}
				else
				{
					this.lbxKeyProps.Items.Add( prop );
				}
			}

			// The right-hand list offers each valid global property not already in the key;
			// lbxClassProps is sorted, so it shows them alphabetically.
			for (int i = 0; i < this.pClass!.GlobalProperties.Count; i++)
			{
				AlfaProperty checkedProp = this.pClass.GlobalProperties[i];
				if (AlfaClassKey.IsKeyPropertyValid( checkedProp ) &&
					!key.Content.Contains( checkedProp.Name ))
				{
					this.lbxClassProps.Items.Add( checkedProp.Name );
				}
			}
		}
		else
		{
			this.ClearKeyControls();
		}

		this.EnableControls();
	}

	private void LbxKeyPropsSelectionChanged( object sender, EventArgs e )
	{
		this.EnableControls();
	}

	private void LbxClassPropsSelectionChanged( object sender, EventArgs e )
	{
		this.EnableControls();
	}

	private void BtbCreateKeyClicked( object sender, EventArgs e )
	{
		var key = new AlfaClassKey( "noname" );

		this.keys.Add( key );
		this.lbxKeys.Items.Add( key.Name );
		this.lbxKeys.SelectedIndex = this.keys.Count - 1;

		this.EnableControls();
	}

	private void BtnDeleteKeyClicked( object sender, EventArgs e )
	{
		if (this.lbxKeys.SelectedIndex >= 0)
		{
			int keyIndex = this.lbxKeys.SelectedIndex;

			AlfaClassKey key = this.keys[keyIndex];

			this.lbxKeys.Items.RemoveAt( keyIndex );

			this.keys.RemoveObject( key );

			// Selects the previous key, or the new first key when the first was deleted; deleting
			// index 2 of four keys selects index 1.
			keyIndex = keyIndex == 0 ? keyIndex : keyIndex - 1;
			if (this.lbxKeys.Items.Count > 0)
			{
				this.lbxKeys.SelectedIndex = keyIndex;
			}
		}

		this.EnableControls();
	}

	private void BtnAddPropertyClicked( object sender, EventArgs e )
	{
		if (this.lbxClassProps.SelectedIndex >= 0)
		{
			string prop = (string)this.lbxClassProps.Items[this.lbxClassProps.SelectedIndex] !;

			this.lbxKeyProps.Items.Add( prop );
			this.lbxClassProps.Items.Remove( prop );
			// lbxClassProps is only enabled while a key is selected, so SelectedIndex here is a
			// valid index into keys.
			AlfaClassKey key = this.keys[this.lbxKeys.SelectedIndex];
			var content = key.Content;
			content.Add( prop );
			// Writes the edited list back into Properties with ToCommaString.
			key.Properties = content.ToCommaString();
		}

		this.EnableControls();
	}

	private void BtnRemovePropertyClicked( object sender, EventArgs e )
	{
		if (this.lbxKeyProps.SelectedIndex >= 0)
		{
			string prop = (string)this.lbxKeyProps.Items[this.lbxKeyProps.SelectedIndex] !;

			this.lbxKeyProps.Items.Remove( prop );
			// The name returns to lbxClassProps in its sorted place, while lbxKeyProps keeps
			// insertion order, which is the key's property order.
			this.lbxClassProps.Items.Add( prop );
			AlfaClassKey key = this.keys[this.lbxKeys.SelectedIndex];
			var content = key.Content;
			content.Remove( prop );
			key.Properties = content.ToCommaString();
		}

		this.EnableControls();
	}

	private void BtnUpClicked( object sender, EventArgs e )
	{
		if (this.lbxKeyProps.SelectedIndex > 0)
		{
			int ix = this.lbxKeyProps.SelectedIndex;
			string strpos = (string)this.lbxKeyProps.Items[ix] !;

			// key.Content is moved by its own indexes, so it keeps the same property order as the
			// list box even when it holds properties the list box leaves out.
			this.lbxKeyProps.Items.RemoveAt( ix );
			this.lbxKeyProps.Items.Insert( ix - 1, strpos );
			// After the insert, Items[ix] holds the property that was above the moved one, and
			// that is the neighbour passed below.
			this.lbxKeyProps.SelectedIndex = ix - 1;

			this.MoveKeyPropertyInContent( strpos, (string)this.lbxKeyProps.Items[ix] ! );
		}

		this.EnableControls();
	}

	private void BtnDownClicked( object sender, EventArgs e )
	{
		if (this.lbxKeyProps.SelectedIndex >= 0 && this.lbxKeyProps.SelectedIndex < this.lbxKeyProps.Items.Count - 1)
		{
			int ix = this.lbxKeyProps.SelectedIndex;
			string strpos = (string)this.lbxKeyProps.Items[ix] !;

			this.lbxKeyProps.Items.RemoveAt( ix );
			this.lbxKeyProps.Items.Insert( ix + 1, strpos );
			this.lbxKeyProps.SelectedIndex = ix + 1;

			// After the move down, Items[ix] holds the property that was below.
			this.MoveKeyPropertyInContent( strpos, (string)this.lbxKeyProps.Items[ix] ! );
		}

		this.EnableControls();
	}

	/// <summary>
	/// Moves prop in the selected key's Content to the index of neighbour, the property it has
	/// just swapped places with in the list box.
	/// </summary>
	private void MoveKeyPropertyInContent( string prop, string neighbour )
	{
		AlfaClassKey key = this.keys[this.lbxKeys.SelectedIndex];
		var content = key.Content;
		// Both indexes are taken before the removal. Up with [A,B,C] moving C: from 2, to 1,
		// giving [A,C,B]. Down moving A: from 0, to 1; after removing A, index 1 lies after B,
		// giving [B,A,C].
		int from = content.IndexOf( prop );
		int to = content.IndexOf( neighbour );
		content.RemoveAt( from );
		content.Insert( to, prop );
		key.Properties = content.ToCommaString();
	}

	private void BtnHelpClicked( object sender, EventArgs e )
	{
	}

	private void EdtKeyNameValidating( object sender, CancelEventArgs e )
	{
		int keyIndex = this.lbxKeys.SelectedIndex;

		if (keyIndex >= 0)
		{
			// The name is trimmed; an empty result or the name of another key cancels validation,
			// which keeps focus in the box until it is corrected.
			string keyName = this.edtKeyName.Text.Trim();

			if (keyName == "")
			{
				e.Cancel = true;
				AlfaGui.ShowError( Tr.Translate( "Enter a name for the class key" ) + "." );
			}
			else
			{
				AlfaClassKey? existingKey = this.keys.Find( keyName );
				AlfaClassKey key = this.keys[keyIndex];
				// Finding the selected key itself is allowed, so an unchanged name passes.
				if (existingKey != null && existingKey != key)
				{
					e.Cancel = true;
					AlfaGui.ShowError( Tr.Translate( "The class key name is not unique for this class" ) + "." );
				}
				else
				{
					key.Name = keyName;

					//update the list box with the new name
					this.lbxKeys.Items[keyIndex] = keyName;
				}
			}
		}
		else
		{
			// With no key selected, any typed text is discarded.
			this.edtKeyName.Text = "";
		}

		this.EnableControls();
	}

	private void ChkCaseCheckedChanged( object sender, EventArgs e )
	{
		int keyIndex = this.lbxKeys.SelectedIndex;

		if (keyIndex >= 0)
		{
			this.keys[keyIndex].IsCaseIns = this.chkCase.Checked;
		}
	}

	private void ChkDescCheckedChanged( object sender, EventArgs e )
	{
		int keyIndex = this.lbxKeys.SelectedIndex;

		if (keyIndex >= 0)
		{
			this.keys[keyIndex].Descending = this.chkDesc.Checked;
		}
	}

	private void ChkUniqueCheckedChanged( object sender, EventArgs e )
	{
		int keyIndex = this.lbxKeys.SelectedIndex;

		if (keyIndex >= 0)
		{
			this.keys[keyIndex].Unique = this.chkUnique.Checked;
		}
	}

	/// <summary>
	/// Runs on every close, but checks only when OK was pressed; Cancel or the window's close
	/// button leave the class unchanged.
	/// </summary>
	private void CanClose( object sender, CancelEventArgs e )
	{
		if (this.DialogResult != DialogResult.OK)
		{
			return;
		}

		for (int k = 0; k < this.keys.Count; k++)
		{
			AlfaClassKey key = this.keys[k];
			if (key.Content.Count == 0)
			{
				AlfaGui.ShowError( Tr.Translate( "Class key" ) + " \"" + key.Name + "\" " +
								   Tr.Translate( "has no properties defined" ) + "." );
				e.Cancel = true;
				return;
			}

			// Every ordered pair is compared, so the first failing pair in list order is the one
			// reported and the close is cancelled.
			for (int i = 0; i < this.keys.Count; i++)
			{
				AlfaClassKey keyi = this.keys[i];
				if (key != keyi)
				{
					if (key.Unique && keyi.Unique)
					{
						e.Cancel = true;
						AlfaGui.ShowError( Tr.Translate( "Class keys" ) + " \"" + key.Name + "\" and \"" +
										   keyi.Name + "\" " +
										   Tr.Translate( "are both unique" ) + "." );
						return;
					}

					if (AlfaClassKey.KeysPropertiesAreEqual( key, keyi ))
					{
						e.Cancel = true;
						AlfaGui.ShowError( Tr.Translate( "Class keys" ) + " \"" + key.Name + "\" and \"" +
										   keyi.Name + "\" " +
										   Tr.Translate( "contain equal properties in the same order." ) + "." );
						return;
					}
				}
			}
		}

		// Reached only after every key passed, so the class never gets a partly checked set of
		// keys.
		this.pClass!.Keys.Clear();

		for (int i = 0; i < this.keys.Count; i++)
		{
			// Builds a new AlfaClassKey from each working key rather than handing the dialog's
			// objects to the class.
			this.pClass.Keys.Add( new AlfaClassKey( this.keys[i] ) );
		}

		this.mmManager!.UpdateClass( this.pClass );

		try
		{
			this.mmManager.SaveIntoDatabase();
		}
		catch (Exception x)
		{
			// A save failure is only shown: e.Cancel stays false, so the dialog still closes with
			// OK after the class keys were replaced.
			AlfaGui.ShowError( x.Message );
		}
	}

	private void EnableControls()
	{
		this.btnDeleteKey.Enabled = this.lbxKeys.SelectedIndex >= 0;
		this.edtKeyName.Enabled = this.lbxKeys.SelectedIndex >= 0;
		this.chkCase.Enabled = this.lbxKeys.SelectedIndex >= 0;
		this.chkDesc.Enabled = this.lbxKeys.SelectedIndex >= 0;
		this.lbxClassProps.Enabled = this.lbxKeys.SelectedIndex >= 0;
		this.lbxKeyProps.Enabled = this.lbxKeys.SelectedIndex >= 0;

		bool enableUnique = true; //if there is already an unique key in the list, disable this CheckBox
		// chkUnique is disabled when the selected key is not unique and another key is, so at most
		// one key can be marked unique; the unique key itself keeps the box enabled so it can be
		// cleared.
		if (this.lbxKeys.SelectedIndex >= 0 && !this.keys[this.lbxKeys.SelectedIndex].Unique)
		{
			for (int i = 0; i < this.keys.Count; i++)
			{
				if (this.keys[i].Unique)
				{
					enableUnique = false;
					break;
				}
			}
		}

		this.chkUnique.Enabled = enableUnique && this.lbxKeys.SelectedIndex >= 0;
		this.lbxKeyProps.Enabled = this.lbxKeys.SelectedIndex >= 0;
		this.btnAddProperty.Enabled = this.lbxKeys.SelectedIndex >= 0 && this.lbxClassProps.SelectedIndex >= 0;
		this.btnRemoveProperty.Enabled = this.lbxKeys.SelectedIndex >= 0 && this.lbxKeyProps.SelectedIndex >= 0;
		// Up and Down depend only on lbxKeyProps; ClearKeyControls empties it when no key is
		// selected, so both are disabled then.
		this.btnUp.Enabled = this.lbxKeyProps.SelectedIndex > 0;
		this.btnDown.Enabled = this.lbxKeyProps.SelectedIndex >= 0 &&
							   this.lbxKeyProps.SelectedIndex < this.lbxKeyProps.Items.Count - 1;
	}

	private void ClearInput()
	{
		this.lbxKeys.Items.Clear();
		this.ClearKeyControls();
	}

	private void ClearKeyControls()
	{
		// Setting Checked to false raises the CheckedChanged handlers, which write into whichever
		// key is currently selected.
		this.edtKeyName.Text = "";
		this.chkCase.Checked = false;
		this.chkDesc.Checked = false;
		this.chkUnique.Checked = false;
		this.lbxKeyProps.Items.Clear();
		this.lbxClassProps.Items.Clear();
	}
}
