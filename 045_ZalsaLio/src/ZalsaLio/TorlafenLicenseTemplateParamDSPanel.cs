/*
 * Shows license template parameters in a grid and passes the chosen row back to the owning
 * parameters editor. The constructor stores the list and the editor, then RefreshDataSet rebuilds
 * the grid's data set through PrepareLicenseDataSet, which turns each parameter not flagged
 * bBackParam into one row. The Edit and Delete toolbar buttons read the first selected row back
 * into a new parameter object. Edit loads it into the editor's controls, while Delete hands it to
 * the editor's SetDelete and then loads empty values. The editor is also called while rows are
 * built, to get a caption for each row's options.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;
using AlfaWin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AlfaDesign;

namespace AlfaDesign
{
    public class AlfaLicenseTemplateParamDSPanel : AlfaDataSetPanel
    {
        private AlfaLicenseTemplateParametersEditor _anParentEditor;
        /// <summary>
        /// Replaced by the caller's list in the constructor and on every RefreshDataSet, so the
        /// panel keeps a reference to that list rather than its own copy.
        /// </summary>
        private List<AlfaLicenseTemplateParameter> _lstTemplateParams = new List<AlfaLicenseTemplateParameter>();
        private System.ComponentModel.IContainer components = null;

        public AlfaLicenseTemplateParamDSPanel(AlfaModelSource anModelSrc, List<AlfaLicenseTemplateParameter> lstLicTempParam, Form mainForm)
            : base(true)
        {
            ms = anModelSrc;
            _lstTemplateParams = lstLicTempParam;
            // mainForm must be a TorlafenLicenseTemplateParametersEditor, or this cast throws
            // InvalidCastException. It is assigned before RefreshDataSet because building rows
            // calls GetValueCaption on the editor.
            _anParentEditor = (AlfaLicenseTemplateParametersEditor)(object)mainForm;
            InitializeComponent();

            RefreshDataSet(_lstTemplateParams);
        }

        /// <summary>
        /// Call this after the parameter list changes. It keeps the new list and assigns a freshly
        /// built data set to the panel's DataSet property.
        /// </summary>
        public void RefreshDataSet(List<AlfaLicenseTemplateParameter> lstLicTempParam)
        {
            _lstTemplateParams = lstLicTempParam;
            DataSet = PrepareLicenseDataSet();
        }

        /// <summary>
        /// Adds an Edit button and a Delete button to the action bar and hooks each one to its
        /// click handler.
        /// </summary>
        protected override void AddActionBarButtons()
        {
            ToolStripButton EditSecurity = this.AddButton(ButtonOperation.Edit, string.Empty, String.Empty, false, false);
            EditSecurity.Click += new System.EventHandler(this.OnEditBtnClicked);

            ToolStripButton btnDelete = this.AddButton(ButtonOperation.Delete, string.Empty, string.Empty, false, false);
            btnDelete.Click += new System.EventHandler(this.OnDeleteBtnClicked);

        }

        private void OnEditBtnClicked(object sender, EventArgs e)
        {
            // Only the first selected index is used, so with several rows selected the others are
            // ignored.
            int selectedIndex = grid.DataSet.SelectedIndexes[0];  
            AlfaLicenseTemplateParameter anTempParam = new AlfaLicenseTemplateParameter();
            anTempParam.ReadFromDataSet(ds, selectedIndex);
            // Datum is the raw Options string stored by PrepareLicenseDataSet, not the caption
            // kept in TranslatedDatum for display.
            anTempParam.Options = ds.GetValue(selectedIndex, "Options")?.Datum?.ToString();
            _anParentEditor.SetControlValues(anTempParam);
        }

        private void OnDeleteBtnClicked(object sender, EventArgs e)
        {
            int selectedIndex = grid.DataSet.SelectedIndexes[0];
            AlfaLicenseTemplateParameter anTempParam = new AlfaLicenseTemplateParameter();
            anTempParam.ReadFromDataSet(ds, selectedIndex);
            // SetDelete must run before CreateEmpty so the editor receives the row's values. The
            // emptied object then clears the editor's controls.
            _anParentEditor.SetDelete(anTempParam);
            anTempParam.CreateEmpty();
            _anParentEditor.SetControlValues(anTempParam);
        }

        AlfaDataSet PrepareLicenseDataSet()
        {
            AlfaDataSet anLicDS = new AlfaDataSet();
            // Row values are filled by position further down, so the order of these columns and of
            // the Set calls must stay in step.
            anLicDS.AddColumn("Counter", AlfaValueType.Integer, true);
            anLicDS.AddColumn("Name", AlfaValueType.String, true);
            anLicDS.AddColumn("Value", AlfaValueType.String, true);
            anLicDS.AddColumn("AlfaValueType", AlfaValueType.String, true);
            anLicDS.AddColumn("Caption", AlfaValueType.String, true);
            anLicDS.AddColumn("SrcName", AlfaValueType.String, true);
            anLicDS.AddColumn("Options", AlfaValueType.String, true);
            anLicDS.AddColumn("EvaluationValue", AlfaValueType.String, true);
            anLicDS.AddColumn("Hide", AlfaValueType.Boolean, true);
            anLicDS.AddColumn("Mandatory", AlfaValueType.Boolean, true);
            anLicDS.AddColumn("LICENSE_TEMPLATE_REF", AlfaValueType.String, false);

            anLicDS.Info = new AlfaDataSetInfo();
            // Starting at -1 makes the first ++colIndex give 0, so the display info is indexed in
            // column order.
            int colIndex = -1;
            anLicDS.Info.CreateColInfo(Tr.Translate(" "), ++colIndex, 5, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Name"), ++colIndex, 128, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Default Value"), ++colIndex, 150, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Value Type"), ++colIndex, 150, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Caption"), ++colIndex, 150, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Source Name"), ++colIndex, 50, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Option"), ++colIndex, 80, true);
            anLicDS.Info.CreateColInfo(Tr.Translate("Evaluation Value"), ++colIndex, 128, true);
            anLicDS.Info.CreateColInfo("Mandatory", ++colIndex, 10, true);
            anLicDS.Info.CreateColInfo("Hide", ++colIndex, 10, true).Hide();
            anLicDS.Info.CreateColInfo("LICENSE_TEMPLATE_REF", ++colIndex, 50, true).Hide();

            // Marks the first two columns, the counter and Name, as fixed.
            anLicDS.Info.FixedColCount = 2;

            // Counts only rows actually added. For parameters A, B (bBackParam) and C, the rows
            // get counters 1 and 2, with no gap.
            int RowId = 1;

            // A null or empty list yields a data set with columns and display info but no rows.
            if (_lstTemplateParams != null && _lstTemplateParams.Count > 0)
            {
                for (int ix = 0; ix < _lstTemplateParams.Count; ix++)
                {
                    var templateParam = _lstTemplateParams[ix];
                    if (templateParam.bBackParam)
                        continue;
                    AlfaDataSetRow anRow = anLicDS.AddEmptyRow();
                    int dsIx = -1;
                    // The row carries the parameter's Reference, which the row values themselves
                    // do not hold.
                    anRow.Reference = templateParam.Reference;
                    anRow.Values[++dsIx].Set(RowId);
                    anRow.Values[++dsIx].Set(templateParam.Name);
                    anRow.Values[++dsIx].Set(templateParam.Value);
                    anRow.Values[++dsIx].Set(templateParam.anValueType);
                    anRow.Values[++dsIx].Set(templateParam.Caption);
                    anRow.Values[++dsIx].Set(templateParam.SrcName);
                    string valueList = _anParentEditor.GetValueCaption(templateParam.Options);
                    // Stores the raw options string as the value and the editor's caption for it
                    // as TranslatedDatum.
                    anRow.Values[++dsIx].Set(templateParam.Options).TranslatedDatum = valueList;
                    anRow.Values[++dsIx].Set(templateParam.EvaluationValue);
                    anRow.Values[++dsIx].Set(templateParam.IsMandate);
                    anRow.Values[++dsIx].Set(templateParam.Hide);
                    anRow.Values[++dsIx].Set(templateParam.ParentRef);
                    RowId++;
                }
            }

            return anLicDS;
        }

        /// <summary>
        /// Disposes the designer container, if one was created, before the base panel is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
