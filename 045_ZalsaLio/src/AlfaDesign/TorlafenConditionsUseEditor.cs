/*
 * A modal WinForms dialog that edits an ExecutionObjectUseArray, which records the named
 * conditions in use and the parameter values each one gets. Setting EditValue loads the sorted
 * condition names into the upper grid, one row per condition, and tags each row with its own
 * AlfaExecObjectUsage, filled from any matching stored usage. Selecting a row or toggling its Use
 * cell first writes the parameter grid back into the previously selected usage, then rebuilds that
 * grid from the new condition's report query parameters or parsed expression tokens. On OK,
 * closing collects the usages of the checked rows into a new array, which EditValue then returns.
 * Descriptor and Property must be set before EditValue, because its setter reads both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
    public class AlfaConditionsUseEditor : Form, AlfaIDEditor
    {
        IWindowsFormsEditorService edSvc;
        AlfaObjDescriptor descriptor;
        AlfaObjPropDescriptor property;
        /// <summary>
        /// Condition names, sorted, with one row per name in condGrid.
        /// </summary>
        AlfaStrArray conds;
        /// <summary>
        /// Upper grid; each row's Tag holds the usage edited for that condition.
        /// </summary>
        readonly AlfaGrid condGrid;
        readonly AlfaGrid paramGrid;
        /// <summary>
        /// Stays null unless the selector returned at least one name; when set, the reference
        /// column gets a header and its cells are built from this data set.
        /// </summary>
        AlfaDataSet refNamesDS;
        /// <summary>
        /// Holds the incoming value until OK, when it is replaced by the checked usages.
        /// </summary>
        ExecutionObjectUseArray usageArray;
        /// <summary>
        /// The usage whose parameters paramGrid is showing; PutParameters writes the grid back into
        /// it.
        /// </summary>
        AlfaExecObjectUsage selected;

        /// <summary>
        /// Column keys used by both grids and by PutParameters.
        /// </summary>
        const string NAME = "Name";
        const string CHECKED = "Checked";
        const string PARAM_NAME = "ParamName";
        const string PARAM_VALUE = "ParamValue";
        const string PARAM_REF = "ParamRef";

        private IContainer components;
        private Panel attrPanel;
        private Panel panel1;
        private Button btnCancel;
        private Button btnOk;
        private Panel condPanel;

        /// <summary>
        /// This constructor leaves condGrid, paramGrid and ModelSource unset, so EditValue and the
        /// grid handlers rely on the other constructor.
        /// </summary>
        public AlfaConditionsUseEditor()
        {
            InitializeComponent();
        }

        public AlfaConditionsUseEditor(AlfaModelSource aMS)
        {
            // ModelSource has only a getter, so it can be assigned only in a constructor.
            ModelSource = aMS;

            InitializeComponent();

            condGrid = new AlfaGrid();
            condGrid.Dock = DockStyle.Fill;
            condPanel.Controls.Add(condGrid);
            // Both a Use toggle and a row selection lead to GetParameters, so the parameter grid
            // follows the current row.
            condGrid.OnCellChanged += OnUseChanged;
            condGrid.OnSelectRow += OnSelectRow;

            paramGrid = new AlfaGrid();
            paramGrid.Dock = DockStyle.Fill;
            attrPanel.Controls.Add(paramGrid);

            Text = Tr.Translate("Conditions Usage Editor");
            BellaTra.FormsTr.TranslateControl(this);
            AlfaResizeableForm.ForceResize(this);
        }

        public AlfaModelSource ModelSource { get; }

        #region AMIDEditor 

        /// <summary>
        /// The editor always reports itself as editable, and assignments to ReadOnly are ignored.
        /// </summary>
        bool AlfaIDEditor.ReadOnly { get { return false; } set { } }
        IWindowsFormsEditorService AlfaIDEditor.Service { get { return edSvc; } set { edSvc = value; } }
        AlfaObjDescriptor AlfaIDEditor.Descriptor { get { return descriptor; } set { descriptor = value; } }
        AlfaObjPropDescriptor AlfaIDEditor.Property { get { return property; } set { property = value; } }

        object AlfaIDEditor.EditValue
        {
            // Before OK closes the form, this returns the incoming array (or the empty one created
            // for it).
            get { return usageArray; }
            set
            {
                // A null or non-matching value becomes an empty array, so the Find in
                // GetConditions always has a list to search.
                usageArray = value as ExecutionObjectUseArray;
                if (usageArray == null)
                {
                    usageArray = new ExecutionObjectUseArray();
                }

                // Reference names are only offered when the selector returns a non-empty list.
                AlfaStrArray listRefs = descriptor.GetObjectsForSelector(property);
                if (listRefs != null && listRefs.Count > 0)
                {
                    refNamesDS = ModelSource.Context.CreateStringDataSet(listRefs, true, true, false);

                }

                conds = this.ModelSource.ViewManager.Conditions.GetAllNames( this.ModelSource.ExpandManager.IsExpand );
                conds.Sort();
                // GetConditions needs conds, usageArray and property, so it must run after they
                // are set.
                GetConditions();

                Text = property.DisplayName;
            }
        }

        /// <summary>
        /// Builds the Use/Name data set for condGrid; conditions with no stored usage start
        /// unchecked, and stored usages whose names are not in conds get no row, so OK drops them.
        /// </summary>
        private void GetConditions()
        {
            AlfaDataSet conDS = new AlfaDataSet();
            conDS.AddColumn(CHECKED, AlfaValueType.Boolean, true);
            conDS.AddColumn(NAME, AlfaValueType.String, true);

            conDS.Info = new AlfaDataSetInfo();
            conDS.Info.CreateColInfo(Tr.Translate("Use"), conDS.GetColIndex(CHECKED), 10).ReadOnly = false;
            conDS.Info.CreateColInfo(Tr.Translate(NAME), conDS.GetColIndex(NAME));

            for (int i = 0; i < conds.Count; i++)
            {
                // This local hides the field of the same name; each row gets a fresh usage whose
                // Type is the edited property's name.
                AlfaExecObjectUsage selected = new AlfaExecObjectUsage();
                selected.Name = conds[i];
                selected.Type = property.Name;

                AlfaDataSetRow r = conDS.AddEmptyRow();
                r.Tag = selected;
                r.Values[conDS.GetColIndex(NAME)].Set(conds[i]);

                // Matches by name and takes the first hit; a match fills the row's usage from the
                // stored one and checks the row.
                AlfaExecObjectUsage src = usageArray.Find(u => u.Name == conds[i]);
                if (src != null)
                {
                    XmlSerializableUtils.CopyTo(src, selected);
                    r.Values[conDS.GetColIndex(CHECKED)].Set(true);
                }
            }

            condGrid.SetDataSet(conDS);

            AlfaResizeableForm.ForceResize(this);
        }

        /// <summary>
        /// Column 0 is CHECKED because it was the first column added in GetConditions.
        /// </summary>
        private void OnSelectRow(int iRow, int iCol)
        {
            AlfaDataSetRow r = condGrid.DataSet[iRow];
            bool bChecked = r.GetBool(0);
            GetParameters(r, bChecked);
        }

        private void OnUseChanged(int iCol, int iRow, CellChangedEventArgs e)
        {
            AlfaDataSetRow r = condGrid.DataSet[iRow];  
            // Only the text "true", in any letter case, counts as checked; any other new value is
            // treated as unchecked.
            bool bChecked = e.NewValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            GetParameters(r,bChecked);
        }

        /// <summary>
        /// Rebuilds paramGrid for the row's condition, with columns for name, value and reference;
        /// bChecked is the row's Use state.
        /// </summary>
        private void GetParameters(AlfaDataSetRow selectedRow, bool bChecked)
        {
            try
            {
                // This must come before selected is reassigned, or edits made to the previous
                // condition's parameters would be lost.
                PutParameters();
                  
                selected = selectedRow.Tag as AlfaExecObjectUsage;

                AlfaDataSet par = new AlfaDataSet();
                par.AddColumn(PARAM_NAME, AlfaValueType.String, false);
                par.AddColumn(PARAM_VALUE, AlfaValueType.String, false);
                par.AddColumn(PARAM_REF, AlfaValueType.String, false);

                par.Info = new AlfaDataSetInfo();
                par.Info.CreateColInfo(Tr.Translate("Parameter Name"), par.GetColIndex(PARAM_NAME));
                par.Info.CreateColInfo(Tr.Translate("Parameter Value"), par.GetColIndex(PARAM_VALUE));
                // Without reference names the reference column gets no header info.
                if (refNamesDS != null)
                {
                    par.Info.CreateColInfo(Tr.Translate("Parameter Value Reference"), par.GetColIndex(PARAM_REF));
                }

                if (selected != null)
                {
                    AlfaConditionDef cd = this.ModelSource.ViewManager.Conditions.FindByName(this.selected.Name);
                    if (cd != null)
                    {
                        switch (cd.Type)
                        {
                            case AlfaConditionDef.Types.Report:
                                AlfaReport report = this.ModelSource.ReportManager.GetReport(cd.Report);
                                if (report != null)
                                {
                                    // Standard SQL parameters are skipped, so only report-specific
                                    // query parameters get rows.
                                    AlfaStrArray std = AlfaSql.GetStandardParameters();
                                    AlfaStrArray pars = report.GetQueryParamerterNames( this.ModelSource );

                                    for (int i = 0; i < pars.Count; i++)
                                    {
                                        string qpName = pars[i];
                                        if (std.Contains(qpName) == false)
                                        {
                                            // A leading ':' or '@' is stripped for display;
                                            // Replace removes every occurrence, so ":a:b" becomes
                                            // "ab".
                                            string condRef = qpName;
                                            if (condRef.StartsWith(":"))
                                            {
                                                condRef = condRef.Replace(":", "");
                                            }
                                            else
                                            if (condRef.StartsWith("@"))
                                            {
                                                condRef = condRef.Replace("@", "");
                                            }
                                     
                                            AlfaDataSetRow pr = par.AddEmptyRow();
                                            // The cell keeps the raw name, prefix included, while
                                            // TranslatedDatum carries the stripped one.
                                            pr.Values[par.GetColIndex(PARAM_NAME)].Set(pars[i]).TranslatedDatum = condRef;

                                            // Stored attributes are looked up by the raw name,
                                            // prefix included, matching how PutParameters saves
                                            // them.
                                            ExecutionObjecUseAttr at = selected.Attributes[pars[i]];
                                            if (at != null)
                                            {
                                                pr.Values[par.GetColIndex(PARAM_VALUE)].Set(at.Value);                                   
                                                pr.Values[par.GetColIndex(PARAM_REF)].Set(at.ParameterRef);
                                            }

                                            // The second argument is the inverse of the row's Use
                                            // state.
                                            pr.CreateCellInfo(par.GetColIndex(PARAM_VALUE), !bChecked);

                                            if (refNamesDS != null)
                                            {
                                                // With reference names available, the reference cell
                                                // is built from refNamesDS instead of the Use-state
                                                // flag.
                                                pr.CreateCellInfo(par.GetColIndex(PARAM_REF), refNamesDS);
                                            }
                                            else
                                            {
                                                pr.CreateCellInfo(par.GetColIndex(PARAM_REF), !bChecked);
                                            }

                                        }
                                    }
                                }
                                break;
                            case AlfaConditionDef.Types.Expression:
                                // The expression is parsed with an empty second argument, and only
                                // PARAMETER tokens become rows.
                                AlfaConditionExpression condExpr = new AlfaConditionExpression(cd, "");
                                List<AEMF_ExprToken> tokens = condExpr.Parse();

                                AlfaStrArray usedParams = new AlfaStrArray();
                                for (int i = 0; i < tokens.Count; i++)
                                {
                                    AEMF_ExprToken token = tokens[i];
                                    if (token.Type == AEMF_ExprToken.TokenType.PARAMETER)
                                    {
                                        string condRef = token.Value;
                                        if(condRef.StartsWith(":"))
                                        {
                                            condRef = condRef.Replace(":", "");
                                        }
                                        else 
                                        if(condRef.StartsWith("@"))
                                        {
                                            condRef = condRef.Replace("@", "");
                                        }
                                        
                                        // Deduplication uses the stripped name, so ":x" and "@x"
                                        // share one row, and the first spelling seen becomes its
                                        // PARAM_NAME.
                                        if (usedParams.Contains(condRef) == false)
                                        {
                                            usedParams.Add(condRef);

                                            AlfaDataSetRow pr = par.AddEmptyRow();
                                            pr.Values[par.GetColIndex(PARAM_NAME)].Set(token.Value).TranslatedDatum = condRef;

                                            ExecutionObjecUseAttr at = selected.Attributes[token.Value];
                                            if (at != null)
                                            {
                                                pr.Values[par.GetColIndex(PARAM_VALUE)].Set(at.Value);
                                                pr.Values[par.GetColIndex(PARAM_REF)].Set(at.ParameterRef);
                                            }

                                            pr.CreateCellInfo(par.GetColIndex(PARAM_VALUE), !bChecked);

                                            if (refNamesDS != null)
                                            {
                                                pr.CreateCellInfo(par.GetColIndex(PARAM_REF), refNamesDS);
                                            }
                                            else
                                            {
                                                pr.CreateCellInfo(par.GetColIndex(PARAM_REF), !bChecked);
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                // Reached even when no usage is tagged or the condition or report is not found,
                // leaving a grid with columns but no rows.
                paramGrid.SetDataSet(par);
                AlfaResizeableForm.ForceResize(this);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than thrown; paramGrid then keeps its
                // previous contents.
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Replaces the selected usage's attributes with one attribute per paramGrid row, including
        /// rows whose value is empty; it does nothing before the first selection or while the grid
        /// has no data set.
        /// </summary>
        private void PutParameters()
        {
            if (selected == null)
                return;

            AlfaDataSet ds = paramGrid.DataSet;
            if (ds == null)
                return;

            selected.Attributes.Clear();
            for (int i = 0; i < ds.Count; i++)
            {
                ExecutionObjecUseAttr eAttr = new ExecutionObjecUseAttr();
                // The name is read with the extra false argument, unlike the value and reference
                // reads below.
                eAttr.Name = ds.GetString(i, PARAM_NAME, false);
                eAttr.Value = ds.GetString(i, PARAM_VALUE);
                eAttr.ParameterRef = ds.GetString(i, PARAM_REF);
                selected.Attributes.Add(eAttr);
            }
        }

        /// <summary>
        /// Only OK rebuilds usageArray; Cancel leaves EditValue returning the incoming array.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // Flushes the last edited parameters into their usage before the checked usages
                // are collected.
                PutParameters();

                usageArray = new ExecutionObjectUseArray();
                AlfaDataSet eConds = condGrid.DataSet;
                // Checked usages are added in grid order, which is the sorted name order.
                for(int i=0; i<eConds.Count; i++)
                {
                    if(eConds.GetBool(i,CHECKED))
                    {
                        AlfaExecObjectUsage usage = eConds[i].Tag as AlfaExecObjectUsage ;
                        usageArray.Add(usage);
                    }
                }                
            }
        }

        #endregion

        /// <summary>
        /// Disposes designer components when disposing; the grids sit inside the panels, which are
        /// among the form's controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out condPanel at the top, attrPanel filling the middle for the parameter grid, and
        /// a bottom bar whose buttons carry DialogResult values, so a click closes the modal form
        /// with OK or Cancel and triggers OnClosing, hooked here.
        /// </summary>
        private void InitializeComponent()
        {
            attrPanel = new Panel();
            panel1 = new Panel();
            btnCancel = new Button();
            btnOk = new Button();
            condPanel = new Panel();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // attrPanel
            // 
            attrPanel.Dock = DockStyle.Fill;
            attrPanel.Location = new Point(0, 650);
            attrPanel.Name = "attrPanel";
            attrPanel.Size = new Size(800, 143);
            attrPanel.TabIndex = 14;
            // 
            // panel1
            // 
            panel1.Controls.Add(btnCancel);
            panel1.Controls.Add(btnOk);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 793);
            panel1.Name = "panel1";
            panel1.Size = new Size(800, 39);
            panel1.TabIndex = 11;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(697, 11);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(91, 24);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(598, 11);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(91, 24);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            // 
            // condPanel
            // 
            condPanel.Dock = DockStyle.Top;
            condPanel.Location = new Point(0, 0);
            condPanel.Name = "condPanel";
            condPanel.Size = new Size(800, 650);
            condPanel.TabIndex = 13;
            // 
            // TorlafenConditionsUseEditor
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 832);
            Controls.Add(attrPanel);
            Controls.Add(panel1);
            Controls.Add(condPanel);
            Name = "AlfaConditionsUseEditor";
            StartPosition = FormStartPosition.CenterParent;
            Text = "AlfaConditionsUseEditor";
            FormClosing += OnClosing;
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
