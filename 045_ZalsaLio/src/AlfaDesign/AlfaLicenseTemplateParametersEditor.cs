/*
 * A Windows Forms dialog that edits the parameter list of a license template. Assigning the
 * descriptor captures the template and copies its parameters into a working list. If the template
 * has none, two hidden built-in parameters are seeded instead. That list is handed to a grid panel
 * docked in pnlParameter. SetControlValues loads one parameter into the input fields, and
 * SetDelete removes one. The Add/Update button builds a parameter from the fields, validates it,
 * merges it into the working list by reference and writes the list back to the template as an
 * array, marking the template and the model source's expand manager as changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AlfaCore;
using AlfaCore.Licensing;
using QuanoLix;
using BellaTra;

namespace AlfaDesign
{
    /// <summary>
    /// Alfa's License Template Parameters Editor for editing property "Parameters" of type AlfaLicenseTemplateParameters
    /// </summary>
    public class AlfaLicenseTemplateParametersEditor : AlfaResizeableForm, AlfaIDEditor
    {
        #region Controls

        private TextBox txtTechName;
        private Label lblTechName;
        private Label lblCaption;
        private TextBox txtCaption;
        private ComboBox cmbAlfaValueType;
        private Label lblAlfaValueType;
        private Label lblOptionValue;
        private ComboBox cmbOptions;
        private Label lblEvaluateValue;
        private TextBox txtEvaluation;
        private Label lblDefaultValue;
        private TextBox txtDefaultValue;
        private AlfaButtonControl alfaBtnAddUpdate;
        private AlfaButtonControl alfaBtnOk;
        private Panel pnlParameter;
        private CheckBox chkHide;
        private Label lblSrcTechName;
        private TextBox txtSrcTechName;
        private Label lblReference;
        private AlfaButtonControl btnClear;
        private CheckBox chkbxMandatory;

        #endregion

        #region Private

        private IWindowsFormsEditorService edSvc = null;
        private AlfaModelSource ms = null;
        private PrideRen.AlfaObjDescriptor descriptor = null;
        private PrideRen.AlfaObjPropDescriptor property = null;
        private object editValue = null;
        /// <summary>
        /// Grid panel showing the working list; a new one is created on each Descriptor assignment
        /// and refreshed with RefreshDataSet after every add, update or delete.
        /// </summary>
        private AlfaLicenseTemplateParamDSPanel anLicTempParamDSPanel = null;
        /// <summary>
        /// Template being edited, set only when the descriptor's BaseObject is an
        /// AlfaLicenseTemplate; delete, add/update and SetUpdateFlag dereference it and so expect
        /// the descriptor to have been assigned first.
        /// </summary>
        private AlfaLicenseTemplate _anTemplateParent = null;
        /// <summary>
        /// Working list shared with the grid panel; Add/Update mutates it in place and then writes
        /// it back to the template as a new array.
        /// </summary>
        private List<AlfaLicenseTemplateParameter> _lstLicTempParam = null;
        /// <summary>
        /// Shared tooltip for the Options combo box, owned by this form and disposed in Dispose.
        /// </summary>
        private ToolTip ttpOptions = new ToolTip();
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor


        /// <summary>
        /// InitializeComponent must run before the two fill calls because they populate combo boxes
        /// it creates, and ms must be set first because the option captions are looked up through
        /// its EnumManager.
        /// </summary>
        public AlfaLicenseTemplateParametersEditor(AlfaModelSource aMS)
        {
            ms = aMS;
            InitializeComponent();
            UpdateAlfaValueType();
            UpdateOptionValueType();
        }
        
        #endregion

        #region Public

        public AlfaModelSource ModelSource
        {
            get
            {
                return ms;
            }
        }

        #endregion

        #region AlfaIDEditor Members

        bool AlfaIDEditor.ReadOnly
        {
            get { return false; }
            set { /* nothing happens here- the Editor is not read only */ }
        }

        IWindowsFormsEditorService AlfaIDEditor.Service
        {
            get { return edSvc; }
            set { edSvc = value; }
        }

        PrideRen.AlfaObjDescriptor AlfaIDEditor.Descriptor
        {
            get { return descriptor; }
            set
            {
                descriptor = value;
                // Removing the old panel first keeps repeated descriptor assignments from stacking
                // grids on top of each other.
                pnlParameter.Controls.Clear();
                // When BaseObject is not a template, _anTemplateParent keeps its previous value,
                // which is null on first use.
                if (descriptor.BaseObject is AlfaLicenseTemplate)
                {
                    _anTemplateParent = (AlfaLicenseTemplate)descriptor.BaseObject;
                }
                
                if (_anTemplateParent != null && _anTemplateParent.ParametersList?.ParameterList != null)
                {
                    // ToList copies the template's array into a new list, so additions stay local
                    // until Add/Update writes the list back.
                    _lstLicTempParam = _anTemplateParent.ParametersList?.ParameterList?.ToList();
                }
                else
                {
                    // With no stored parameters, two hidden mandatory back parameters are seeded.
                    // They exist only in the working list until an Add/Update writes it to the
                    // template. This branch reads the template's Reference for ParentRef.
                    _lstLicTempParam = new List<AlfaLicenseTemplateParameter>();
                    AlfaLicenseTemplateParameter anbackParam = new AlfaLicenseTemplateParameter()
                    {
                        bBackParam = true,
                        Caption = "§LicenseCategory",
                        Value = "§LicenseCategory",
                        Name = "§LicenseCategory",
                        anValueType = AlfaValueType.String,
                        Hide = true,
                        IsMandate = true,
                        ParentRef = _anTemplateParent.Reference,
                       };
                    _lstLicTempParam.Add(anbackParam);

                    anbackParam = new AlfaLicenseTemplateParameter()
                    {
                        bBackParam = true,
                        Caption = "§UNIQUESERIALNUMBER",
                        Value = "§UNIQUESERIALNUMBER",
                        Name = "§UNIQUESERIALNUMBER",
                        anValueType = AlfaValueType.String,
                        Hide = true,
                        IsMandate = true,
                        ParentRef = _anTemplateParent.Reference,
                    };
                    _lstLicTempParam.Add(anbackParam);
                }

                // The panel receives the same list instance, so later in-place edits are visible
                // to it before RefreshDataSet is called.
                anLicTempParamDSPanel = new AlfaLicenseTemplateParamDSPanel(ms, _lstLicTempParam, this);
                anLicTempParamDSPanel.Dock = DockStyle.Fill;
                pnlParameter.Controls.Add(anLicTempParamDSPanel);
            }
        }

        PrideRen.AlfaObjPropDescriptor AlfaIDEditor.Property
        {
            get { return property; }
            set { property = value; }
        }

        object AlfaIDEditor.EditValue
        {
            get { return editValue; }
            set { editValue = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the control values for each line selected from enumerator
        /// </summary>
        /// <param name="anLicTemplateParam">AlfaLicenseTemplateParameter</param>
        public void SetControlValues(AlfaLicenseTemplateParameter anLicTemplateParam)
        {
            // The reference is kept as text in the hidden label; Add/Update parses it back to
            // decide whether the fields update an existing entry or add a new one.
            lblReference.Text = anLicTemplateParam.Reference.ToString();
            txtTechName.Text = anLicTemplateParam.Name;
            txtCaption.Text = anLicTemplateParam.Caption;
            chkHide.Checked = anLicTemplateParam.Hide;
            chkbxMandatory.Checked = anLicTemplateParam.IsMandate;
            txtEvaluation.Text = anLicTemplateParam.EvaluationValue;
            // Items are enum names, so the match is by ToString; a name not in the list gives -1
            // and clears the selection.
            cmbAlfaValueType.SelectedIndex = cmbAlfaValueType.Items.IndexOf(anLicTemplateParam.anValueType.ToString());
            // An empty or unknown option yields -1, which leaves the Options box with no selection
            // rather than the blank entry.
            int iIndex = GetSelectedKey(anLicTemplateParam.Options);
            cmbOptions.SelectedIndex = iIndex;
            txtSrcTechName.Text = anLicTemplateParam.SrcName;
            txtDefaultValue.Text = anLicTemplateParam.Value;
        }

        /// <summary>
        /// Set the control value for each line cleared from enumerator
        /// </summary>
        /// <param name="anLicTemplateParam">aNLicTemplateParam,AlfaLicenseTemplateParameter</param>
        public void SetDelete(AlfaLicenseTemplateParameter anLicTemplateParam)
        {
            // The rebuilt list starts from the template's stored array, not from _lstLicTempParam,
            // so entries present only in the working list are not carried over into the
            // replacement.
            List<AlfaLicenseTemplateParameter> lstLicTempParam = _anTemplateParent.ParametersList.ParameterList.ToList();
            List<AlfaLicenseTemplateParameter> lstLicTempParamNew = new List<AlfaLicenseTemplateParameter>();
            foreach (AlfaLicenseTemplateParameter anLicTempParam in lstLicTempParam)
            {
                // Matching is by Reference, so every stored entry sharing that reference is
                // dropped.
                if (anLicTempParam.Reference.Equals(anLicTemplateParam.Reference))
                    continue;
                // Each kept entry is a new instance made by the copy constructor, so the panel is
                // refreshed with objects distinct from those previously stored.
                AlfaLicenseTemplateParameter aLicTempParam = new AlfaLicenseTemplateParameter(anLicTempParam);
                lstLicTempParamNew.Add(aLicTempParam);
            }
            SetUpdateFlag();
            _anTemplateParent.ParametersList.RemoveParameter(anLicTemplateParam);
            ms.anLicenseTemplateManager.RemoveLicenseNode(anLicTemplateParam.Reference);
            _anTemplateParent.ParametersList.ParameterList = lstLicTempParamNew.ToArray();
            _lstLicTempParam = lstLicTempParamNew;
            anLicTempParamDSPanel.RefreshDataSet(lstLicTempParamNew);
        }

        /// <summary>
        /// Event called when the btn Add/Update gets clicked , this initiate AddLine/UpdateLine based on the value on the screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AlfaBtnAddUpdate_Click(object sender, EventArgs e)
        {
            // A fresh parameter is built from the fields. The hidden label defaults to "0-0-0",
            // which parses to an instance id of 0 and marks the entry as new.
            AlfaLicenseTemplateParameter anLicTemplateParam = new AlfaLicenseTemplateParameter
            {
                Reference = new AlfaReference(lblReference.Text),
                ParentRef = _anTemplateParent.Reference,
                Name = txtTechName.Text,
                Caption = txtCaption.Text,
                Hide = chkHide.Checked,
                IsMandate = chkbxMandatory.Checked,
                Options = cmbOptions.SelectedItem != null ? ((KeyValuePair<string, string>)cmbOptions.SelectedItem).Key : string.Empty,
                EvaluationValue = txtEvaluation.Text,
                anValueType = AlfaValueType.String,
                SrcName = txtSrcTechName.Text,
                Value = txtDefaultValue.Text
            };
            // New entries take one more than the highest instance id in the working list; for ids
            // 1, 2 and 5 the new id is 6.
            if (anLicTemplateParam.Reference.InstanceId == 0)
            {
                anLicTemplateParam.Reference.InstanceId = GetMaxInstID();
            }
            // The type defaults to String and is replaced only if the combo text parses
            // case-insensitively as an AlfaValueType; an empty selection fails to parse and keeps
            // String.
            AlfaValueType aAlfaValType = AlfaValueType.String;
            if (Enum.TryParse(cmbAlfaValueType.Text, true, out aAlfaValType))
                anLicTemplateParam.anValueType = aAlfaValType;

            // Names are forced to start with "§", for example "Serial" becomes "§Serial", and the
            // text box is updated to match. This happens before validation so the duplicate check
            // compares prefixed names.
            if (!txtTechName.Text.StartsWith("§"))
            {
                anLicTemplateParam.Name = "§" + txtTechName.Text;
                txtTechName.Text = anLicTemplateParam.Name;
            }
            // A rejected entry changes nothing except the possibly prefixed name shown in the text
            // box.
            if (!CanAddOrUpdate(anLicTemplateParam))
            {
                MessageBox.Show(Tr.Translate("Cannot Add/Update the entry"),
                    Tr.Translate("License Template Parameter"), MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                return;
            }

            // Any non-blank source name forces Hide on, whatever the checkbox says.
            if (!string.IsNullOrWhiteSpace(anLicTemplateParam.SrcName))
                anLicTemplateParam.Hide = true;

            SetUpdateFlag();
            bool bAddLic = true;
            // Existing entries with the same reference take the new values through Copy. The loop
            // has no break, so every match is updated, and bAddLic stays true only when none
            // matched.
            foreach (AlfaLicenseTemplateParameter item in _lstLicTempParam)
            {
                if (!item.Reference.Equals(anLicTemplateParam.Reference))
                    continue;
                item.Copy(anLicTemplateParam);
                bAddLic = false;
            }
            if (bAddLic)
            {
                _lstLicTempParam.Add(anLicTemplateParam);
            }
            // A template seeded with back parameters has no ParametersList yet, so the container
            // is created before the array is assigned.
            if (_anTemplateParent.ParametersList == null)
                _anTemplateParent.ParametersList = new AlfaLicenseTemplateParameters();
            _anTemplateParent.ParametersList.ParameterList = _lstLicTempParam.ToArray();
            anLicTempParamDSPanel.RefreshDataSet(_lstLicTempParam);
        }

        /// <summary>
        /// Method to return the caption value for the option selected
        /// </summary>
        /// <param name="sSelVal">sSelVal,String is the search parameter</param>
        /// <returns>cVal,String caption for the corresponding choosen AlfaEnum Value</returns>
        public string GetValueCaption(string sSelVal)
        {
            // Returns the caption of the enum found by name, or an empty string for a blank name;
            // used to label the Options entries.
            if (string.IsNullOrWhiteSpace(sSelVal))
                return string.Empty;
            AlfaEnum obEnum = ms.EnumManager.FindEnum(sSelVal);
            string cVal = obEnum.Caption;
            return cVal;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Select Value to combo box
        /// </summary>
        private void UpdateAlfaValueType()
        {
            // Storing enum names as strings is what lets SetControlValues match by ToString and
            // Add/Update parse the combo text.
            cmbAlfaValueType.Items.AddRange(Enum.GetNames(typeof(AlfaValueType)));
        }
        /// <summary>
        ///  To set the data source , display member and value memeber for the corresponding combo box
        /// </summary>
        private void UpdateOptionValueType()
        {
            // Two options: a blank key meaning no option, and "AlfaLicenseType" shown by its enum
            // caption. Bound items are KeyValuePair<string, string>, which the casts in Add/Update
            // and the hover handler rely on.
            Dictionary<string, string> _options = new Dictionary<string, string>
            {
                { string.Empty, string.Empty },
                { "AlfaLicenseType", GetValueCaption("AlfaLicenseType") }
            };

            cmbOptions.DataSource = new BindingSource(_options, null);
            cmbOptions.DisplayMember = "Value";
            cmbOptions.ValueMember = "Key";
        }
        /// <summary>
        /// Check if the param can be added are not based on (not null , zero)
        /// </summary>
        /// <param name="anLicTemplateParam">aNLicTemplateParam</param>
        /// <returns>false/true</returns>
        private bool CanAddOrUpdate(AlfaLicenseTemplateParameter anLicTemplateParam)
        {
            // Name and Caption must be non-blank and the value type must not be Unknown.
            if (string.IsNullOrWhiteSpace(anLicTemplateParam.Name)
                || string.IsNullOrWhiteSpace(anLicTemplateParam.Caption)
                || anLicTemplateParam.anValueType == AlfaValueType.Unknown)
                return false;

            // Duplicates are checked against the template's stored array, and a template with no
            // stored list accepts any valid entry.
            List<AlfaLicenseTemplateParameter> anResultItems = _anTemplateParent?.ParametersList?.ParameterList?.ToList();
            if (anResultItems == null)
                return true;

            foreach (AlfaLicenseTemplateParameter item in anResultItems)
            {
                // Skipping the entry with the same reference lets an update keep its own name and
                // caption; otherwise "§Serial" and "§SERIAL" would collide because comparison
                // ignores case.
                if (item.Reference.Equals(anLicTemplateParam.Reference))
                    continue;

                if (string.Equals(item.Name, anLicTemplateParam.Name, StringComparison.OrdinalIgnoreCase))
                    return false;

                if (string.Equals(item.Caption, anLicTemplateParam.Caption, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
        /// <summary>
        ///  Method to inform the core objects regarding any update which had happened
        /// </summary>
        private void SetUpdateFlag()
        {
            // Both flags are raised so the template and the model source's expand manager register
            // that the parameters changed.
            _anTemplateParent.Changed = true;
            ms.ExpandManager.Changed = true;
        }
        /// <summary>
        /// Clear the value in the corresponding controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClear_Click(object sender, EventArgs e)
        {
            // Loads the values produced by CreateEmpty into every field, including the hidden
            // reference that Add/Update reads.
            AlfaLicenseTemplateParameter aLicParam = new AlfaLicenseTemplateParameter();
            aLicParam.CreateEmpty();
            SetControlValues(aLicParam);
        }

        /// <summary>
        /// To get the maximum value of instance id used ,to use in the next new license template parameter added
        /// </summary>
        /// <returns>iMaxID , int ,maximum instance id used + 1</returns>
        private int GetMaxInstID()
        {
            // Scans the working list for the largest instance id; an empty or null list gives 0,
            // so the result is 1.
            int iMaxID = 0;
             _lstLicTempParam?.ForEach(item =>
             {
                 if (iMaxID < item.Reference.InstanceId)
                     iMaxID = item.Reference.InstanceId;
             });

            iMaxID += 1;
            return iMaxID;
        }

        /// <summary>
        /// Draw the custom item for the combo box 
        /// Along with tooltip 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbOptions_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 is drawn for the empty edit area when nothing is selected, and there is no
            // item text to fetch.
            if (e.Index < 0) return;

            //Get the item text            
            string text = cmbOptions.GetItemText(cmbOptions.Items[e.Index]);

            //Draw the background of the item.
            e.DrawBackground();

            //Draw the current item text
            using (SolidBrush brush = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawString(text, e.Font, brush, e.Bounds);
            }

            //If the item is selected, show the tooltip.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && cmbOptions.DroppedDown)
            {
                // show the tool tip below the item when its text is wider than the combo box
                if (TextRenderer.MeasureText(text, cmbOptions.Font).Width > cmbOptions.Width)
                {                
                    // Shown only for the highlighted item of the open list when its text is wider
                    // than the combo box, anchored at that item's bottom-right corner.
                    ttpOptions.Show(text, cmbOptions, e.Bounds.Right, e.Bounds.Bottom);
                }
                else
                {
                    // Hiding here stops a tooltip from a previously highlighted long item staying
                    // on screen.
                    ttpOptions.Hide(cmbOptions);
                }
            }

            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Close the tooltip once the combo box gets closed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbOptions_DropDownClosed(object sender, EventArgs e)
        {
            ttpOptions.Hide(cmbOptions);
        }

        /// <summary>
        ///  Close the tooltip when mouse is moving over other Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbOptionsMouse_Leave(object sender, EventArgs e)
        {
            ttpOptions.Hide(cmbOptions);
        }

        /// <summary>
        /// Display the tooltip once the mouse is over Combobox 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbOptionsMouse_Hover(object sender, EventArgs e)
        {
            // While the list is open, the draw handler manages the tooltip. With nothing selected
            // there is no key to look up.
            if (cmbOptions.DroppedDown || cmbOptions.SelectedItem == null)
                return;

            // Hover shows the enum's hint for the selected key rather than its caption; the blank
            // entry gives an empty tooltip.
            string text = ((KeyValuePair<string, string>)cmbOptions.SelectedItem).Key;
            string toolTip = GetValueText(text);
            ttpOptions.Show(toolTip, cmbOptions);
        }

        private string GetValueText(string sSelVal)
        {
            if (string.IsNullOrWhiteSpace(sSelVal))
                return string.Empty;

            AlfaEnum obEnum = ms.EnumManager.FindEnum(sSelVal);
            string cVal = obEnum.Hint;
            return cVal;
        }

        /// <summary>
        /// Returns the position of the item whose key matches exactly, for example 1 for
        /// "AlfaLicenseType". Blank or unmatched input gives -1 rather than 0, the blank entry.
        /// </summary>
        private int GetSelectedKey(string sSelOption)
        {
            int iCount = -1;
            if (string.IsNullOrWhiteSpace(sSelOption))
                return iCount;
            foreach (KeyValuePair<string, string> item in cmbOptions.Items)
            {
                iCount++;
                if (sSelOption.Equals(item.Key))
                    return iCount;
            }
            return -1;
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// The tooltip was created outside the components container, so it is disposed separately
        /// from it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                ttpOptions.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires the Add/Update, Clear and Options event
        /// handlers. OK carries DialogResult.OK but has no click handler, because changes reach the
        /// template through Add/Update and SetDelete, not through OK.
        /// </summary>
        private void InitializeComponent()
        {
            txtTechName = new TextBox();
            lblTechName = new Label();
            lblCaption = new Label();
            txtCaption = new TextBox();
            cmbAlfaValueType = new ComboBox();
            lblAlfaValueType = new Label();
            lblOptionValue = new Label();
            cmbOptions = new ComboBox();
            lblEvaluateValue = new Label();
            txtEvaluation = new TextBox();
            lblDefaultValue = new Label();
            txtDefaultValue = new TextBox();
            alfaBtnAddUpdate = new AlfaButtonControl();
            alfaBtnOk = new AlfaButtonControl();
            pnlParameter = new Panel();
            chkHide = new CheckBox();
            lblSrcTechName = new Label();
            txtSrcTechName = new TextBox();
            lblReference = new Label();
            btnClear = new AlfaButtonControl();
            chkbxMandatory = new CheckBox();
            SuspendLayout();
            // 
            // txtTechName
            // 
            txtTechName.Location = new Point(62, 58);
            txtTechName.Margin = new Padding(2, 2, 2, 2);
            txtTechName.MaxLength = 150;
            txtTechName.Name = "txtTechName";
            txtTechName.Size = new Size(228, 20);
            txtTechName.TabIndex = 0;
            // 
            // lblTechName
            // 
            lblTechName.AutoSize = true;
            lblTechName.Location = new Point(60, 32);
            lblTechName.Margin = new Padding(2, 2, 2, 2);
            lblTechName.Name = "lblTechName";
            lblTechName.Size = new Size(35, 13);
            lblTechName.TabIndex = 1;
            lblTechName.Text = "Name";
            // 
            // lblCaption
            // 
            lblCaption.AutoSize = true;
            lblCaption.Location = new Point(368, 32);
            lblCaption.Margin = new Padding(2, 2, 2, 2);
            lblCaption.Name = "lblCaption";
            lblCaption.Size = new Size(43, 13);
            lblCaption.TabIndex = 3;
            lblCaption.Text = "Caption";
            // 
            // txtCaption
            // 
            txtCaption.Location = new Point(370, 58);
            txtCaption.Margin = new Padding(2, 2, 2, 2);
            txtCaption.MaxLength = 150;
            txtCaption.Name = "txtCaption";
            txtCaption.Size = new Size(230, 20);
            txtCaption.TabIndex = 2;
            // 
            // cmbAlfaValueType
            // 
            cmbAlfaValueType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbAlfaValueType.FormattingEnabled = true;
            cmbAlfaValueType.Location = new Point(62, 112);
            cmbAlfaValueType.Margin = new Padding(2, 2, 2, 2);
            cmbAlfaValueType.Name = "cmbAlfaValueType";
            cmbAlfaValueType.Size = new Size(115, 21);
            cmbAlfaValueType.TabIndex = 4;
            // 
            // lblAlfaValueType
            // 
            lblAlfaValueType.AutoSize = true;
            lblAlfaValueType.Location = new Point(60, 87);
            lblAlfaValueType.Margin = new Padding(2, 2, 2, 2);
            lblAlfaValueType.Name = "lblAlfaValueType";
            lblAlfaValueType.Size = new Size(61, 13);
            lblAlfaValueType.TabIndex = 5;
            lblAlfaValueType.Text = "Value Type";
            // 
            // lblOptionValue
            // 
            lblOptionValue.AutoSize = true;
            lblOptionValue.Location = new Point(368, 152);
            lblOptionValue.Margin = new Padding(2, 2, 2, 2);
            lblOptionValue.Name = "lblOptionValue";
            lblOptionValue.Size = new Size(38, 13);
            lblOptionValue.TabIndex = 7;
            lblOptionValue.Text = "Option";
            // 
            // cmbOptions
            // 
            cmbOptions.DrawMode = DrawMode.OwnerDrawFixed;
            cmbOptions.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbOptions.FormattingEnabled = true;
            cmbOptions.Location = new Point(370, 177);
            cmbOptions.Margin = new Padding(2, 2, 2, 2);
            cmbOptions.Name = "cmbOptions";
            cmbOptions.Size = new Size(228, 21);
            cmbOptions.TabIndex = 6;
            cmbOptions.DrawItem += new DrawItemEventHandler(cmbOptions_DrawItem);
            cmbOptions.DropDownClosed += new EventHandler(cmbOptions_DropDownClosed);
            cmbOptions.MouseLeave += new EventHandler(cmbOptionsMouse_Leave);
            cmbOptions.MouseHover += new EventHandler(cmbOptionsMouse_Hover);
            // 
            // lblEvaluateValue
            // 
            lblEvaluateValue.AutoSize = true;
            lblEvaluateValue.Location = new Point(545, 87);
            lblEvaluateValue.Margin = new Padding(2, 2, 2, 2);
            lblEvaluateValue.Name = "lblEvaluateValue";
            lblEvaluateValue.Size = new Size(155, 13);
            lblEvaluateValue.TabIndex = 11;
            lblEvaluateValue.Text = "Default value for the evaluation";
            // 
            // txtEvaluation
            // 
            txtEvaluation.Location = new Point(548, 112);
            txtEvaluation.Margin = new Padding(2, 2, 2, 2);
            txtEvaluation.MaxLength = 150;
            txtEvaluation.Name = "txtEvaluation";
            txtEvaluation.Size = new Size(174, 20);
            txtEvaluation.TabIndex = 10;
            // 
            // lblDefaultValue
            // 
            lblDefaultValue.AutoSize = true;
            lblDefaultValue.Location = new Point(368, 87);
            lblDefaultValue.Margin = new Padding(2, 2, 2, 2);
            lblDefaultValue.Name = "lblDefaultValue";
            lblDefaultValue.Size = new Size(71, 13);
            lblDefaultValue.TabIndex = 9;
            lblDefaultValue.Text = "Default Value";
            // 
            // txtDefaultValue
            // 
            txtDefaultValue.Location = new Point(370, 112);
            txtDefaultValue.Margin = new Padding(2, 2, 2, 2);
            txtDefaultValue.MaxLength = 150;
            txtDefaultValue.Name = "txtDefaultValue";
            txtDefaultValue.Size = new Size(174, 20);
            txtDefaultValue.TabIndex = 8;
            // 
            // alfaBtnAddUpdate
            // 
            alfaBtnAddUpdate.Active = false;
            alfaBtnAddUpdate.BackColor = Color.FromArgb(222, 222, 222);
            alfaBtnAddUpdate.Cursor = Cursors.Hand;
            alfaBtnAddUpdate.DrawPictureFrame = true;
            alfaBtnAddUpdate.DropDownList = null;
            alfaBtnAddUpdate.FlatAppearance.BorderSize = 0;
            alfaBtnAddUpdate.FlatStyle = FlatStyle.Flat;
            alfaBtnAddUpdate.Font = new Font("Arial", 8.25f);
            alfaBtnAddUpdate.Location = new Point(400, 600);
            alfaBtnAddUpdate.Name = "alfaBtnAddUpdate";
            alfaBtnAddUpdate.Picture = null;
            alfaBtnAddUpdate.PopupAlignment = DockStyle.Right;
            alfaBtnAddUpdate.PushButton = false;
            alfaBtnAddUpdate.Size = new Size(174, 37);
            alfaBtnAddUpdate.StringAlignment = StringAlignment.Center;
            alfaBtnAddUpdate.TabIndex = 12;
            alfaBtnAddUpdate.Text = "Add/Update";
            alfaBtnAddUpdate.Type = AlfaButtonControlType.Simple;
            alfaBtnAddUpdate.UserData = null;
            alfaBtnAddUpdate.UseVisualStyleBackColor = false;
            alfaBtnAddUpdate.Click += new EventHandler(AlfaBtnAddUpdate_Click);
            // 
            // alfaBtnOk
            // 
            alfaBtnOk.Active = false;
            alfaBtnOk.BackColor = Color.FromArgb(222, 222, 222);
            alfaBtnOk.Cursor = Cursors.Hand;
            alfaBtnOk.DialogResult = DialogResult.OK;
            alfaBtnOk.DrawPictureFrame = true;
            alfaBtnOk.DropDownList = null;
            alfaBtnOk.FlatAppearance.BorderSize = 0;
            alfaBtnOk.FlatStyle = FlatStyle.Flat;
            alfaBtnOk.Font = new Font("Arial", 8.25f);
            alfaBtnOk.Location = new Point(585, 600);
            alfaBtnOk.Name = "alfaBtnOk";
            alfaBtnOk.Picture = null;
            alfaBtnOk.PopupAlignment = DockStyle.Right;
            alfaBtnOk.PushButton = false;
            alfaBtnOk.Size = new Size(174, 37);
            alfaBtnOk.StringAlignment = StringAlignment.Center;
            alfaBtnOk.TabIndex = 13;
            alfaBtnOk.Text = "OK";
            alfaBtnOk.Type = AlfaButtonControlType.Simple;
            alfaBtnOk.UserData = null;
            alfaBtnOk.UseVisualStyleBackColor = false;
            // 
            // pnlParameter
            // 
            pnlParameter.BorderStyle = BorderStyle.FixedSingle;
            pnlParameter.Location = new Point(62, 230);
            pnlParameter.Margin = new Padding(2, 2, 2, 2);
            pnlParameter.Name = "pnlParameter";
            pnlParameter.Size = new Size(712, 351);
            pnlParameter.TabIndex = 14;
            // 
            // chkHide
            // 
            chkHide.AutoSize = true;
            chkHide.Location = new Point(631, 60);
            chkHide.Margin = new Padding(2, 2, 2, 2);
            chkHide.Name = "chkHide";
            chkHide.Size = new Size(92, 17);
            chkHide.TabIndex = 15;
            chkHide.Text = "Hide for setup";
            chkHide.UseVisualStyleBackColor = true;
            // 
            // lblSrcTechName
            // 
            lblSrcTechName.AutoSize = true;
            lblSrcTechName.Location = new Point(60, 152);
            lblSrcTechName.Margin = new Padding(2, 2, 2, 2);
            lblSrcTechName.Name = "lblSrcTechName";
            lblSrcTechName.Size = new Size(72, 13);
            lblSrcTechName.TabIndex = 17;
            lblSrcTechName.Text = "Source Name";
            // 
            // txtSrcTechName
            // 
            txtSrcTechName.Location = new Point(62, 177);
            txtSrcTechName.Margin = new Padding(2, 2, 2, 2);
            txtSrcTechName.MaxLength = 150;
            txtSrcTechName.Name = "txtSrcTechName";
            txtSrcTechName.Size = new Size(228, 20);
            txtSrcTechName.TabIndex = 16;
            // 
            // lblReference
            // 
            lblReference.AutoSize = true;
            lblReference.Location = new Point(600, 144);
            lblReference.Margin = new Padding(2, 2, 2, 2);
            lblReference.Name = "lblReference";
            lblReference.Size = new Size(31, 13);
            lblReference.TabIndex = 18;
            lblReference.Text = "0-0-0";
            lblReference.Visible = false;
            // 
            // btnClear
            // 
            btnClear.Active = false;
            btnClear.BackColor = Color.FromArgb(222, 222, 222);
            btnClear.Cursor = Cursors.Hand;
            btnClear.DrawPictureFrame = true;
            btnClear.DropDownList = null;
            btnClear.FlatAppearance.BorderSize = 0;
            btnClear.FlatStyle = FlatStyle.Flat;
            btnClear.Font = new Font("Arial", 8.25f);
            btnClear.Location = new Point(635, 160);
            btnClear.Name = "btnClear";
            btnClear.Picture = null;
            btnClear.PopupAlignment = DockStyle.Right;
            btnClear.PushButton = false;
            btnClear.Size = new Size(128, 35);
            btnClear.StringAlignment = StringAlignment.Center;
            btnClear.TabIndex = 19;
            btnClear.Text = "Clear";
            btnClear.Type = AlfaButtonControlType.Simple;
            btnClear.UserData = null;
            btnClear.UseVisualStyleBackColor = false;
            btnClear.Click += new EventHandler(BtnClear_Click);
            // 
            // chkbxMandatory
            // 
            chkbxMandatory.AutoSize = true;
            chkbxMandatory.Location = new Point(198, 116);
            chkbxMandatory.Margin = new Padding(2);
            chkbxMandatory.Name = "chkbxMandatory";
            chkbxMandatory.Size = new Size(87, 17);
            chkbxMandatory.TabIndex = 19;
            chkbxMandatory.Text = "Is Mandatory";
            chkbxMandatory.UseVisualStyleBackColor = true;
            // 
            // AlfaLicenseTemplateParametersEditor
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(808, 682);
            Controls.Add(btnClear);
            Controls.Add(chkbxMandatory);
            Controls.Add(lblReference);
            Controls.Add(lblSrcTechName);
            Controls.Add(txtSrcTechName);
            Controls.Add(chkHide);
            Controls.Add(pnlParameter);
            Controls.Add(alfaBtnOk);
            Controls.Add(alfaBtnAddUpdate);
            Controls.Add(lblEvaluateValue);
            Controls.Add(txtEvaluation);
            Controls.Add(lblDefaultValue);
            Controls.Add(txtDefaultValue);
            Controls.Add(lblOptionValue);
            Controls.Add(cmbOptions);
            Controls.Add(lblAlfaValueType);
            Controls.Add(cmbAlfaValueType);
            Controls.Add(lblCaption);
            Controls.Add(txtCaption);
            Controls.Add(lblTechName);
            Controls.Add(txtTechName);
            Margin = new Padding(2, 2, 2, 2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AlfaLicenseTemplateParametersEditor";
            Text = "License Template Parameter Editor";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
