/*
 * Shows a modal grid of one class's anonymizable properties and lets the user choose an
 * anonymization type for each one. The constructor builds a seven-column data set with one row per
 * property returned by the anonymization manager. The last column of each row gets a range of
 * allowed types, computed from that property's traits. When the form closes with OK, OnClose reads
 * the grid back into a new PropertyAnonymizationInfoArray. That array becomes the edit value
 * exposed through the AlfaIDEditor members.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PrideRen;
using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign
{
	public class AlfaPropAnonymInfoEditor : System.Windows.Forms.Form, AlfaIDEditor
	{
		private System.ComponentModel.Container components;

		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc;
		private string className = "";
		private AlfaModelSource ms;
		private AlfaObjDescriptor descriptor;
		private AlfaObjPropDescriptor property;
		private object editValue;
		private PropertyAnonymizationInfoArray properties = new PropertyAnonymizationInfoArray();
		private AlfaGrid grid;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSave;
		private AlfaDataSet ds;
		private System.Windows.Forms.Panel gridPanel;

		public string ClassName 
		{
			get
			{
				return className;
			}
			set
			{
				className = value;
			}
		}
		/// <summary>
		/// The class is resolved by name before the controls exist, and its GlobalProperties supply
		/// the metadata shown in every row.
		/// </summary>
		public AlfaPropAnonymInfoEditor(AlfaModelSource aMS, string aClassName)
		{
			ms = aMS;
			className = aClassName;
			AlfaClass cl = ms.FindClassByName(aClassName);
			InitializeComponent();
			
			grid = new AlfaGrid();
			grid.Dock = DockStyle.Fill;
			gridPanel.Controls.Add(grid);

			ms = aMS;
			this.ds = new AlfaDataSet("","");
			// These column names are lookup keys; OnClose reads "Property Name" and "Anonymization
			// Type" back by name, so renaming them here breaks the readback.
			ds.AddColumn("Property Name", AlfaValueType.String, false);
			ds.AddColumn("Type", AlfaValueType.String, false);
			ds.AddColumn("Is Mandatory", AlfaValueType.String, false);
			ds.AddColumn("Is Anonymization Key", AlfaValueType.String, false);
			ds.AddColumn("In Unique Index", AlfaValueType.String, false);
			ds.AddColumn("Has Validator", AlfaValueType.String, false);
			ds.AddColumn("Anonymization Type", AlfaValueType.String, false);
			ds.Info = new AlfaDataSetInfo();
			// Captions are translated for display only, and each caption is bound to its column by
			// position, 0 through 6.
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "Property Name" ), 0 );
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "Property Type" ), 1 );
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "Is Mandatory" ), 2 );
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "Is Anonymization Key" ), 3 );
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "In Unique Index" ), 4 );
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "Has Validator" ), 5 );
			ds.Info.CreateColInfo( AlfaCore.Tr.Translate( "Anonymization Type" ), 6 );

			// Names configured as anonymization keys for this class fill column 3 and also narrow
			// the allowed types computed below.
			AlfaStrArray anonymFields = AlfaAnonymizationConfig.GetPropertiesByClass(this.ModelSource.Context, className);
			PropertyAnonymizationInfoArray anonymInfo = new AlfaAnonymizationManager(this.ModelSource).GetClassAnonymizationProperties(cl);
			for( int i = 0; i < anonymInfo.Count; i++ )
			{
				// Each row's metadata comes from the class property with the same name as the
				// manager's entry.
				AlfaProperty p = cl.GlobalProperties.Find(anonymInfo[i].PropName);
				AlfaDataSetRow dr = ds.AddEmptyRow();
				dr.Values[0].Set(p.Name);
				dr.Values[1].Set(p.Type.ToString());
				dr.Values[2].Set(p.Mandatory.ToString());
				dr.Values[3].Set(anonymFields.Contains(p.Name).ToString());
				bool inUniqueIndex = AlfaAnonymizationManager.IsPropInUniqueIndex(cl, p.Name);
				dr.Values[4].Set(inUniqueIndex.ToString());
				bool hasValidator = !(string.IsNullOrEmpty(p.Validator));
				dr.Values[5].Set(hasValidator.ToString());

				// The allowed list depends on type, mandatory flag, key membership, unique-index
				// membership, validator presence, class name and the server's user tracking name.
				AlfaStrArray propAnonTypes = AnonymizationTypeDef.GetAnonRange(p.Type, p.Mandatory, p.Name, inUniqueIndex, hasValidator, anonymFields, cl.Name, ModelSource.Alias.ServerOptions.UserTrackingName);
				AlfaDataSet rngDS = ms.Context.CreateStringDataSet( propAnonTypes, false, false, false );
				// The stored type is resolved against the allowed list, so the initial cell value
				// comes from that list's context.
				AnonymizationType currentAnonType = AnonymizationTypeDef.GetAnonType(propAnonTypes, anonymInfo[i].AnonymType.ToString());

				// User name property must be (at least) marked as anonymized
				if(aClassName == "Person" && p.Name == "TECH_NAME"
					&& ModelSource.Alias.ServerOptions.UserTrackingName == p.Name
					&& currentAnonType != AnonymizationType.ToBeReplacedByKey
					&& currentAnonType != AnonymizationType.ToBeRandomized)
				{
					// For example, a stored ToBeLeftUnchanged on this property is shown as
					// ToBeRandomized.
					currentAnonType = AnonymizationType.ToBeRandomized;
				}

				dr.Values[6].Set(currentAnonType.ToString());
				// Cell info is created only when absent, then given the range so the grid offers
				// only the allowed types for this row.
				AlfaDataSetCellInfo cinfo = dr.GetCellInfo(6);
				if(cinfo == null) cinfo = dr.CreateCellInfo(6,false);
				cinfo.Range = rngDS;
			}

			// The grid is bound only after all rows and ranges are filled.
			grid.SetDataSet( ds );
			FormsTr.TranslateControl(this);
			BellaTra.AlfaResizeableForm.ForceResize(this);//resize is needed for controls localization
		}

		public AlfaModelSource ModelSource { get { return ms; } }

		/// <summary>
		/// Clean up any resources being used.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDesign.AlfaPropAnonymInfoEditor));
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.gridPanel = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnSave);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 446);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(764, 47);
			this.panel1.TabIndex = 3;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(685, 12);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnSave
			// 
			this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnSave.Location = new System.Drawing.Point(604, 12);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 1;
			this.btnSave.Text = "OK";
			this.btnSave.UseVisualStyleBackColor = true;
			// 
			// gridPanel
			// 
			this.gridPanel.AutoScroll = true;
			this.gridPanel.Location = new System.Drawing.Point(0, 0);
			this.gridPanel.Name = "gridPanel";
			this.gridPanel.Size = new System.Drawing.Size(760, 440);
			this.gridPanel.TabIndex = 5;
			// 
			// TorlafenPropAnonymInfoEditor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(764, 493);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.gridPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(780, 531);
			this.MinimumSize = new System.Drawing.Size(780, 531);
			this.Name = "AlfaPropAnonymInfoEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Anonymization Rules for Class Properties";
			this.Closed += new System.EventHandler(this.OnClose);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnClose(object sender, System.EventArgs e)
		{
			// Only an OK close rebuilds the result; Cancel leaves editValue as it was.
			if (DialogResult == DialogResult.OK) 
			{
				PropertyAnonymizationInfoArray props = new PropertyAnonymizationInfoArray();
				if(grid.DataSet != null)
				{
					for(int i=0;i<grid.DataSet.Count;i++)
					{
						PropertyAnonymizationInfo info = new PropertyAnonymizationInfo();
						info.AnonymType = AnonymizationType.ToBeLeftUnchanged;
						info.PropName = grid.DataSet.GetString(i,"Property Name");
						// The default on the previous line is replaced by the type parsed from the
						// cell text, without the per-row allowed list.
						info.AnonymType = AnonymizationTypeDef.GetAnonType(null, (string)grid.DataSet.GetValue(i,"Anonymization Type").Datum);
						props.Add(info);
					}
				}
				// With no data set, the result is an empty array rather than the previous value.
				editValue = props;
			}			
		}

		#region TorlafenIDEditor Members

		/// <summary>
		/// The editor always reports itself editable, and assignments are ignored.
		/// </summary>
		bool AlfaIDEditor.ReadOnly
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		System.Windows.Forms.Design.IWindowsFormsEditorService AlfaIDEditor.Service
		{
			get
			{
				return edSvc;
			}
			set
			{
				edSvc = value;
			}
		}
		AlfaObjDescriptor AlfaIDEditor.Descriptor
		{
			get
			{
				return descriptor;
			}
			set
			{
				descriptor = value;
			}
		}

		AlfaObjPropDescriptor AlfaIDEditor.Property
		{
			get
			{
				return property;
			}
			set
			{
				property = value;
			}
		}

		/// <summary>
		/// The caller reads this after the dialog closes. A value assigned here does not fill the
		/// grid, which is loaded from the anonymization manager.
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
			}
		}

		#endregion

	}
}
