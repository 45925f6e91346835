/*
 * Shows the model's reports in a multi-select grid and returns the rows the user picks. The list
 * is narrowed by class applicability, by allowed report types, by a name search and by a list of
 * hidden entries. The caller fills ReportTypes before the dialog loads. The load handler creates
 * the grid and builds the first listing, and the Search button, which is also the accept button
 * for Enter, rebuilds it from the current text. When the form closes with any result other than
 * Cancel, the selected rows become reference images in Selection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.UIThemes;
using BellaTra;

namespace AlfaDesign
{
     public class SelectReportDlg : AlfaResizeableForm
     {
          private AlfaModelSource          ms;
          private string                   baseClassName = "";
          private AlfaGrid                 grid = null;
          /// <summary>
          /// The search text is static, so all instances share it; each constructor resets it to
          /// empty so a new dialog starts unfiltered.
          /// </summary>
          private static string            lastSearch = "";
          private AlfaRefImageArray        selection = new AlfaRefImageArray();
          /// <summary>
          /// Only reports whose type's string form is in this list are shown; if the list stays
          /// empty, the grid is empty.
          /// </summary>
          private AlfaStrArray             reportTypes = new AlfaStrArray();
          /// <summary>
          /// Entries of type Report hide the report with the same name; entries of other types are
          /// ignored by the filter.
          /// </summary>
          private AlfaViewEntryArray       hiddenEntries = new AlfaViewEntryArray();
          private IContainer               components;
          private Panel                    btnPanel;
          private Button                   btnCancel;
          private Button                   btnOk;
          private Panel                    filterPanel;
          private Button                   btnSearch;
          private TextBox                  edtReportName;
          private Label                    label1;
          private Panel                    dsPanel;

          public SelectReportDlg()
          {
               lastSearch = string.Empty;
               InitializeComponent();
          }

          public SelectReportDlg(AlfaModelSource aMS, string aBaseClassName)
          {
               lastSearch = string.Empty;
               InitializeComponent();
               TranslateControls();

               ms = aMS;
               baseClassName = aBaseClassName;

               BackColor = AlfaGuiScheme.CurrentScheme.EditorBackColor;
          }

          public SelectReportDlg(AlfaModelSource aMS, string aBaseClassName,
               AlfaViewEntryArray hiddenEntries)
          {
               // The caller's array replaces the default empty list and is used as given.
               this.hiddenEntries = hiddenEntries;

               lastSearch = string.Empty;
               InitializeComponent();
               TranslateControls();

               ms = aMS;
               baseClassName = aBaseClassName;

               BackColor = AlfaGuiScheme.CurrentScheme.EditorBackColor;
          }

          private void TranslateControls()
          {
               Text = Tr.Translate("Select Report");
               label1.Text = Tr.Translate("Report Name");
               btnOk.Text = Tr.Translate("OK");
               btnCancel.Text = Tr.Translate("Cancel");
          }

          /// <summary>
          /// Strings of report types to be displayed on report selection
          /// </summary>
          public AlfaStrArray ReportTypes
          {
               get { return reportTypes; }
          }

          /// <summary>
          /// Returns selected reporrts when closing the dialog
          /// </summary>
          public AlfaRefImageArray Selection
          {
               get { return selection; }
          }

          /// <summary>
          /// The grid must exist and be docked into its panel before CreateDataSet runs, because
          /// the finished listing is handed to it.
          /// </summary>
          private void OnLoad(object sender, EventArgs e)
          {
               grid = new AlfaGrid();
               grid.Dock = DockStyle.Fill;
               grid.MutiSelect = true;
               dsPanel.Controls.Add(grid);

               CreateDataSet();
          }

          private void OnSearch(object sender, EventArgs e)
          {
               try
               {
                    // The text is stored before the rebuild, so it stays the current search even
                    // if the rebuild fails. Errors such as an unknown base class are shown as a
                    // message.
                    lastSearch = edtReportName.Text;
                    CreateDataSet();
               }
               catch (Exception ex)
               {
                    AlfaGui.ShowError(this, ex);
               }
          }

          /// <summary>
          /// Rebuilds the whole listing from the report manager on every call and replaces the
          /// grid's previous dataset.
          /// </summary>
          private void CreateDataSet()
          {
               // Create Dataset
               AlfaDataSet ds = new AlfaDataSet("", "");
               ds.AddColumn("NAME", AlfaValueType.String, true);
               ds.AddColumn("DESCRIPTION", AlfaValueType.String, true);
               ds.AddColumn("STATE", AlfaValueType.String, true);
               ds.AddColumn("APPLYTOCLASS", AlfaValueType.String, true);
               ds.AddColumn("TYPE", AlfaValueType.String, true);

               // Create Info
               ds.Info = new AlfaDataSetInfo();
               ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("NAME"));
               ds.Info.CreateColInfo(Tr.Translate("Description"), ds.GetColIndex("DESCRIPTION"));
               ds.Info.CreateColInfo(Tr.Translate("Report Status"), ds.GetColIndex("STATE"));
               ds.Info.CreateColInfo(Tr.Translate("Apply to Class"), ds.GetColIndex("APPLYTOCLASS"));
               ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("TYPE"));

               // Create Base Class if application name not "" (e.g. class "Pump:Centrifugal Pump)
               AlfaClass baseClass = null;
               // A blank base class name turns off the applicability check; a non-blank name that
               // the model source cannot find throws.
               if (!string.IsNullOrWhiteSpace(baseClassName))
               {
                    baseClass = ms.FindClassByName(baseClassName);
                    if (baseClass == null)
                    {
                         throw new Exception(string.Format(Tr.Translate("The class {0} has not been found."),
                              baseClassName));
                    }
               }

               // Compile pattern
               string pattern = Utils.ConvertToRegExPattern(lastSearch, false);
               // A blank converted pattern leaves re null, which turns off name filtering.
               System.Text.RegularExpressions.Regex re = null;
               if (!string.IsNullOrWhiteSpace(pattern))
               {
                    re = new System.Text.RegularExpressions.Regex(pattern,
                         System.Text.RegularExpressions.RegexOptions.IgnoreCase);
               }

               // Populate Dataset with reports
               for (int i = 0; i < ms.ReportManager.Reports.Count; i++)
               {
                    // A report with a blank ApplyToClass passes the class check. If the base class
                    // has no stereotypes, ApplyToClass must equal the base name exactly.
                    AlfaReport report = ms.ReportManager.Reports[i];

                    // Check Applicability
                    if (baseClass != null && !string.IsNullOrWhiteSpace(report.ApplyToClass))
                    {
                         // Pump:Centrifugal Pump
                         if (baseClass.Stereotypes.Count == 0)
                         {
                              // Pump
                              if (!report.ApplyToClass.Equals(baseClassName))
                              {
                                   continue;
                              }
                         }
                         else
                         {
                              // If the base class has stereotypes, ApplyToClass may also start
                              // with the base name plus a colon. For base Pump, this admits Pump
                              // and Pump:Centrifugal Pump but not Pumps.
                              if (!report.ApplyToClass.Equals(baseClassName) &&
                                 !report.ApplyToClass.StartsWith(baseClassName + ":"))
                              {
                                   continue;
                              }
                         }
                    }

                    // Skip if report not from specified type
                    if (!reportTypes.Contains(report.Type.ToString()))
                    {
                         continue;
                    }

                    // Filter by name or caption (case insensitive)
                    if (re != null && (!re.IsMatch(report.Name) && !re.IsMatch(report.Caption)))
                    {
                         // Reached only when a pattern exists and neither the name nor the caption
                         // matches it; matching ignores case.
                         continue;
                    }

                    // Hidden object check
                    if (hiddenEntries.Find(e => 
                         e.Name == report.Name && e.Type == AlfaViewEntry.Types.Report) != null)
                    {
                         // Reached when a hidden entry has this report's exact name and the Report
                         // type; the name comparison is case-sensitive.
                         continue;
                    }
                    
                    // Add row
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    // Each row carries the report's reference and, in Tag, the report object
                    // itself.
                    row.Reference = report.Reference;
                    row.Values[ds.GetColIndex("NAME")].Set(report.Name);
                    row.Values[ds.GetColIndex("DESCRIPTION")].Set(report.Description);
                    // State and Type are passed as boxed values through the object overload of
                    // Set.
                    row.Values[ds.GetColIndex("STATE")].Set((object)report.State);
                    row.Values[ds.GetColIndex("APPLYTOCLASS")].Set(report.ApplyToClass);
                    row.Values[ds.GetColIndex("TYPE")].Set((object)report.Type);
                    row.Tag = report;
               }
               // Rows are sorted by name before the grid receives the dataset, and then
               // ForceResize is called on the form.
               ds.SortByColumn("NAME");
               grid.SetDataSet(ds);
               ForceResize(this);
          }

          private void OnClosing(object sender, FormClosingEventArgs e)
          {
               // Selection is cleared on every close, so a cancelled dialog returns an empty list.
               selection.Clear();
               if (DialogResult != DialogResult.Cancel)
               {
                    // Each selected grid row adds one reference image built from its NAME column,
                    // in grid order.
                    for (int i = 0; i < grid.DataSet.Count; i++)
                    {
                         if (grid.DataSet[i].IsSelected)
                         {
                              selection.Add(grid.DataSet.GetRefImage(i, "NAME", ""));
                         }
                    }
               }
          }

          /// <summary>
          /// Clean up any resources being used.
          /// </summary>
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
               ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectReportDlg));
               btnPanel = new Panel();
               btnCancel = new Button();
               btnOk = new Button();
               filterPanel = new Panel();
               btnSearch = new Button();
               edtReportName = new TextBox();
               label1 = new Label();
               dsPanel = new Panel();
               btnPanel.SuspendLayout();
               filterPanel.SuspendLayout();
               SuspendLayout();
               // 
               // btnPanel
               // 
               btnPanel.Controls.Add(btnCancel);
               btnPanel.Controls.Add(btnOk);
               btnPanel.Dock = DockStyle.Bottom;
               btnPanel.Location = new Point(0, 407);
               btnPanel.Name = "btnPanel";
               btnPanel.Size = new Size(747, 47);
               btnPanel.TabIndex = 0;
               // 
               // btnCancel
               // 
               btnCancel.DialogResult = DialogResult.Cancel;
               btnCancel.FlatStyle = FlatStyle.Flat;
               btnCancel.Location = new Point(660, 12);
               btnCancel.Name = "btnCancel";
               btnCancel.Size = new Size(75, 23);
               btnCancel.TabIndex = 1;
               btnCancel.Text = "Cancel";
               btnCancel.UseVisualStyleBackColor = true;
               // 
               // btnOk
               // 
               btnOk.DialogResult = DialogResult.OK;
               btnOk.FlatStyle = FlatStyle.Flat;
               btnOk.Location = new Point(576, 12);
               btnOk.Name = "btnOk";
               btnOk.Size = new Size(75, 23);
               btnOk.TabIndex = 0;
               btnOk.Text = "OK";
               btnOk.UseVisualStyleBackColor = true;
               // 
               // filterPanel
               // 
               filterPanel.Controls.Add(btnSearch);
               filterPanel.Controls.Add(edtReportName);
               filterPanel.Controls.Add(label1);
               filterPanel.Dock = DockStyle.Top;
               filterPanel.Location = new Point(0, 0);
               filterPanel.Name = "filterPanel";
               filterPanel.Size = new Size(747, 67);
               filterPanel.TabIndex = 1;
               // 
               // btnSearch
               // 
               btnSearch.FlatStyle = FlatStyle.Flat;
               btnSearch.Location = new Point(236, 32);
               btnSearch.Name = "btnSearch";
               btnSearch.Size = new Size(75, 23);
               btnSearch.TabIndex = 2;
               btnSearch.Text = "Search";
               btnSearch.UseVisualStyleBackColor = true;
               btnSearch.Click += new EventHandler(OnSearch);
               // 
               // edtReportName
               // 
               edtReportName.BorderStyle = BorderStyle.FixedSingle;
               edtReportName.Location = new Point(10, 33);
               edtReportName.Name = "edtReportName";
               edtReportName.Size = new Size(220, 20);
               edtReportName.TabIndex = 1;
               // 
               // label1
               // 
               label1.AutoSize = true;
               label1.Location = new Point(10, 18);
               label1.Name = "label1";
               label1.Size = new Size(70, 13);
               label1.TabIndex = 0;
               label1.Text = "Report Name";
               // 
               // dsPanel
               // 
               dsPanel.Dock = DockStyle.Fill;
               dsPanel.Location = new Point(0, 67);
               dsPanel.Name = "dsPanel";
               dsPanel.Padding = new Padding(10);
               dsPanel.Size = new Size(747, 340);
               dsPanel.TabIndex = 2;
               // 
               // SelectReportDlg
               // 
               AcceptButton = btnSearch;
               AutoScaleDimensions = new SizeF(6F, 13F);
               AutoScaleMode = AutoScaleMode.Font;
               CancelButton = btnCancel;
               ClientSize = new Size(747, 454);
               Controls.Add(dsPanel);
               Controls.Add(filterPanel);
               Controls.Add(btnPanel);
               Icon = ((Icon)(resources.GetObject("$this.Icon")));
               MinimumSize = new Size(400, 200);
               Name = "SelectReportDlg";
               Text = "Select Report";
               FormClosing += new FormClosingEventHandler(OnClosing);
               Load += new EventHandler(OnLoad);
               btnPanel.ResumeLayout(false);
               filterPanel.ResumeLayout(false);
               filterPanel.PerformLayout();
               ResumeLayout(false);
          }
     }
}
