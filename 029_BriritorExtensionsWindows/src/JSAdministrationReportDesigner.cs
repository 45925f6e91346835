/*
 * Runs a modal dialog for editing a job-schedule administration report definition, which is stored
 * as XML on the report view's root control. Start checks the report and opens the form. OnLoad
 * deserializes that XML into reportDef and binds a query descriptor over it to queryGrid. On the
 * first tab change, the layout grid is built from a class-properties data set and filled from
 * reportDef once. Closing with OK checks the query's class, then saves the layout and serializes
 * reportDef back to the root control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using BellaTra;
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Windows;

public class JSAdministrationReportDesigner : Form
{
    /// <summary>
    /// Lets OnTabSelected copy reportDef's properties into the grid only on the first tab
    /// selection.
    /// </summary>
    private bool initialLoad = true;
    /// <summary>
    /// Holds a blank definition until OnLoad replaces it, which happens only when the root control
    /// already has XmlDef text.
    /// </summary>
    private JSAdministrationViewReportDef reportDef = new();

    private IContainer? components = null;
    private Button btnOK;
    private Button btnCancel;
    private TabPage layoutTab;
    private Panel pnlLayout;
    private TabControl tabControl;
    private TabPage querytab;
    private Panel panel1;
    private SplitContainer splitContainer1;
    private Panel panel2;
    private Panel panel4;
    private Panel panel6;
    private Panel panel9;
    private Panel panel8;
    private SplitContainer splitContainer2;
    private AlfaPropertyGrid propGrid;
    private AlfaPropertyGrid queryGrid;
    private Panel gridPanelLayout;
    private TabPage tabPage1;
    private Panel panel3;
    private Label label1;

    public JSAdministrationReportDesigner()
    {
        InitializeComponent();
    }

    private JSAdministrationReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
    {
        this.ms = aMS;
        this.report = aReport;
        InitializeComponent();
    }

    private AlfaModelSource? ms;
    private AlfaReport? report;

    /// <summary>
    /// Reads false and drops writes while reportDef is null.
    /// </summary>
    private bool IsQueryChanged
    {
        get => reportDef != null && reportDef.IsQueryChangedDesignTime;
        set
        {
            if (reportDef != null)
                reportDef.IsQueryChangedDesignTime = value;
        }
    }

    private AlfaGrid? gridLayout;
    private AlfaControlDef? rootControlDef;

    /// <summary>
    /// Throws when the report has no view or its view has no root control. Returns true for any
    /// dialog result except Cancel.
    /// </summary>
    public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
    {
        if (aReport.View == "")
            throw new AlfaSolutionException(
                ExtensionsTr.Translate("You must first create a view for the report.", true));

        if (CommonUtils.GetRootControlDef(aReport.ViewDef!.Controls) == null)
            throw new AlfaSolutionException(ExtensionsTr.Translate(
                "The report root control was not found. The report definition is corrupted.", true));

        using var frm = new JSAdministrationReportDesigner(ms, aReport);

        frm.ShowDialog(aParent);

        return frm.DialogResult != DialogResult.Cancel;
    }

    private void OnLoad(object? sender, EventArgs e)
    {
        gridLayout = new AlfaGrid {Dock = DockStyle.Fill};

        gridPanelLayout.Controls.Add(gridLayout);

        propGrid.ModelSource = ms;

        // Falls back to creating a custom report view. If that returns null, rootControlDef stays
        // null and OnClosing writes no XML.
        var viewDef = report!.ViewDef ?? report.CreateCustomReportView(ms);

        if (viewDef != null)
            rootControlDef = CommonUtils.GetRootControlDef(viewDef.Controls);

        if (rootControlDef != null && !rootControlDef.XmlDef.IsEmptyOrNull())
            reportDef =
                XmlHelper.XmlDeserialize<JSAdministrationViewReportDef>(rootControlDef.XmlDef);

        // Cleared after deserializing so that loading itself does not count as a query change.
        IsQueryChanged = false;

        //Initialize query tab
        queryGrid.ModelSource = ms;
        queryGrid.SelectedObject =
            new JSAdministrationViewReportQueryDescriptor(reportDef, queryGrid);

        // A stored definition with no class name hides pnlLayout; InitLayoutGridControl shows it
        // again.
        if (reportDef.CntxData.ClassName.IsEmptyOrNull())
            SetErrorMessageVisible(Tr.TranslateMM("Please define correct query."));
    }

    private void SetErrorMessageVisible(string anErrotMessage)
    {
        pnlLayout.Visible = false;
    }

    private void InitControls()
    {
        var propsDs = JSUtility.CreateClassPropsDataSet(ms!);

        InitLayoutGridControl(propsDs);
    }

    private void InitLayoutGridControl(AlfaDataSet aPropsDs)
    {
        // Detaches the old data set first, and keeps Init set while the new one is bound and the
        // layout is generated.
        gridLayout!.DataSet = null;


        gridLayout.Init = true;
        gridLayout.DataSet = aPropsDs;
        gridLayout.CreateGridLayout();
        gridLayout.Init = false;

        gridLayout.Refresh();
        SetQueryElementsVisible();
    }

    private void SetQueryElementsVisible()
    {
        pnlLayout.Visible = true;
    }


    /// <summary>
    /// Runs checks only for OK. It recomputes ClassName from the query text. A query whose class is
    /// not ALFA_JOB_SCHEDULE shows an error and keeps the dialog open. A query that resolves to no
    /// class stores a null name and still saves.
    /// </summary>
    private void OnClosing(object sender, FormClosingEventArgs e)
    {
        if (DialogResult != DialogResult.OK)
            return;

        if (!string.IsNullOrWhiteSpace(reportDef.CntxData?.Query))
        {
            var aClass = JSUtility.GetClassFromQuery(ms!, reportDef.CntxData.Query);
            reportDef.CntxData.ClassName = aClass?.Name;

            if (aClass is not null && aClass.Name != "ALFA_JOB_SCHEDULE")
            {
                AlfaGui.ShowError(string.Format(
                    ExtensionsTr.Tr(JSErrorMsg.InvalidClass), reportDef.CntxData.ClassName)); 
                e.Cancel = true;
                return;
            }
        }

        // gridLayout is created in OnLoad, so it exists here even if no tab was ever selected.
        reportDef.SaveLayout(gridLayout!.DataSet);

        if (rootControlDef is not null)
            rootControlDef.XmlDef = reportDef.XmlSerialize();
    }

    private void OnTabSelected(object? sender, TabControlEventArgs e)
    {
        // Builds the layout grid lazily, and rebuilds it on any selection where its data set is
        // missing or empty.
        if (gridLayout!.DataSet == null || gridLayout.DataSet.Count == 0)
            InitControls();

        if (initialLoad)
        {
            JSUtility.FillProperties(reportDef, gridLayout.DataSet);
            initialLoad = false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        btnOK = new Button();
        btnCancel = new Button();
        layoutTab = new TabPage();
        panel9 = new Panel();
        pnlLayout = new Panel();
        panel1 = new Panel();
        splitContainer1 = new SplitContainer();
        tabControl = new TabControl();
        querytab = new TabPage();
        panel4 = new Panel();
        panel6 = new Panel();
        queryGrid = new AlfaPropertyGrid();
        gridPanelLayout = new Panel();
        propGrid = new AlfaPropertyGrid();
        label1 = new Label();
        tabPage1 = new TabPage();
        panel8 = new Panel();
        splitContainer2 = new SplitContainer();
        panel2 = new Panel();
        panel3 = new Panel();
        layoutTab.SuspendLayout();
        panel9.SuspendLayout();
        pnlLayout.SuspendLayout();
        panel1.SuspendLayout();
        ((ISupportInitialize)splitContainer1).BeginInit();
        splitContainer1.SuspendLayout();
        tabControl.SuspendLayout();
        querytab.SuspendLayout();
        panel4.SuspendLayout();
        tabPage1.SuspendLayout();
        panel8.SuspendLayout();
        ((ISupportInitialize)splitContainer2).BeginInit();
        splitContainer2.SuspendLayout();
        panel2.SuspendLayout();
        SuspendLayout();
        // 
        // btnOK
        // 
        btnOK.DialogResult = DialogResult.OK;
        btnOK.Location = new Point(980, 23);
        btnOK.Margin = new Padding(4);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(100, 28);
        btnOK.TabIndex = 5;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        // 
        // btnCancel
        // 
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(1115, 23);
        btnCancel.Margin = new Padding(4);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(100, 28);
        btnCancel.TabIndex = 6;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        // 
        // layoutTab
        // 
        layoutTab.Controls.Add(panel9);
        layoutTab.Location = new Point(4, 22);
        layoutTab.Name = "layoutTab";
        layoutTab.Padding = new Padding(3);
        layoutTab.Size = new Size(915, 424);
        layoutTab.TabIndex = 2;
        layoutTab.Text = "Default Layout";
        layoutTab.UseVisualStyleBackColor = true;
        // 
        // panel9
        // 
        panel9.Controls.Add(pnlLayout);
        panel9.Dock = DockStyle.Fill;
        panel9.Location = new Point(3, 3);
        panel9.Name = "panel9";
        panel9.Size = new Size(909, 418);
        panel9.TabIndex = 5;
        // 
        // pnlLayout
        // 
        pnlLayout.Controls.Add(panel1);
        pnlLayout.Dock = DockStyle.Fill;
        pnlLayout.Location = new Point(0, 0);
        pnlLayout.Name = "pnlLayout";
        pnlLayout.Size = new Size(909, 418);
        pnlLayout.TabIndex = 3;
        // 
        // panel1
        // 
        panel1.Controls.Add(splitContainer1);
        panel1.Dock = DockStyle.Fill;
        panel1.Location = new Point(0, 0);
        panel1.Name = "panel1";
        panel1.Size = new Size(909, 418);
        panel1.TabIndex = 1;
        // 
        // splitContainer1
        // 
        splitContainer1.Dock = DockStyle.Fill;
        splitContainer1.Location = new Point(0, 0);
        splitContainer1.Name = "splitContainer1";
        splitContainer1.Orientation = Orientation.Horizontal;
        splitContainer1.Size = new Size(909, 418);
        splitContainer1.SplitterDistance = 301;
        splitContainer1.TabIndex = 0;
        // 
        // tabControl
        // 
        tabControl.Controls.Add(querytab);
        tabControl.Controls.Add(tabPage1);
        tabControl.Dock = DockStyle.Fill;
        tabControl.Location = new Point(0, 0);
        tabControl.Margin = new Padding(4);
        tabControl.Name = "tabControl";
        tabControl.SelectedIndex = 0;
        tabControl.Size = new Size(1231, 554);
        tabControl.TabIndex = 4;
        tabControl.Selected += OnTabSelected;
        // 
        // querytab
        // 
        querytab.Controls.Add(panel4);
        querytab.Location = new Point(4, 25);
        querytab.Margin = new Padding(4);
        querytab.Name = "querytab";
        querytab.Padding = new Padding(4);
        querytab.Size = new Size(1223, 525);
        querytab.TabIndex = 0;
        querytab.Text = "Data Source Definition";
        querytab.UseVisualStyleBackColor = true;
        // 
        // panel4
        // 
        panel4.Controls.Add(panel6);
        panel4.Dock = DockStyle.Fill;
        panel4.Location = new Point(4, 4);
        panel4.Margin = new Padding(4);
        panel4.Name = "panel4";
        panel4.Size = new Size(1215, 517);
        panel4.TabIndex = 6;
        // 
        // panel6
        // 
        panel6.Dock = DockStyle.Fill;
        panel6.Location = new Point(0, 0);
        panel6.Margin = new Padding(4);
        panel6.Name = "panel6";
        panel6.Size = new Size(1215, 517);
        panel6.TabIndex = 1;
        // 
        // queryGrid
        // 
        queryGrid.Dock = DockStyle.Fill;
        queryGrid.Location = new Point(0, 0);
        queryGrid.Margin = new Padding(4);
        queryGrid.ModelSource = null;
        queryGrid.Name = "queryGrid";
        queryGrid.Size = new Size(1218, 636);
        queryGrid.TabIndex = 0;
        panel6.Controls.Add(queryGrid);
        // 
        // tabPage1
        // 
        tabPage1.Controls.Add(panel3);
        tabPage1.Location = new Point(4, 25);
        tabPage1.Name = "tabPageProperty";
        tabPage1.Padding = new Padding(3);
        tabPage1.Size = new Size(1223, 525);
        tabPage1.TabIndex = 1;
        tabPage1.Text = "Additional Properties";
        tabPage1.UseVisualStyleBackColor = true;
        // 
        // panel8
        // 
        panel8.Controls.Add(splitContainer2);
        panel8.Dock = DockStyle.Fill;
        panel8.Location = new Point(3, 3);
        panel8.Name = "panel8";
        panel8.Size = new Size(909, 418);
        panel8.TabIndex = 0;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(10, 7);
        label1.Name = "label1";
        label1.Size = new Size(277, 17);
        label1.TabIndex = 2;
        label1.Text = "Select Job Schedule Properties To Display";
        // 
        // splitContainer2
        // 
        splitContainer2.Dock = DockStyle.Fill;
        splitContainer2.Location = new Point(0, 0);
        splitContainer2.Name = "splitContainer2";
        splitContainer2.Size = new Size(909, 418);
        splitContainer2.SplitterDistance = 303;
        splitContainer2.TabIndex = 0;
        // 
        // panel2
        // 
        panel2.Controls.Add(btnOK);
        panel2.Controls.Add(btnCancel);
        panel2.Dock = DockStyle.Bottom;
        panel2.Location = new Point(0, 554);
        panel2.Margin = new Padding(4);
        panel2.Name = "panel2";
        panel2.Size = new Size(1231, 66);
        panel2.TabIndex = 7;
        // 
        // panel3
        // 
        panel3.Dock = DockStyle.Fill;
        panel3.Location = new Point(3, 3);
        panel3.Name = "panel3";
        panel3.Size = new Size(1217, 519);
        panel3.TabIndex = 0;
        panel3.Controls.Add(gridPanelLayout);
        panel3.Controls.Add(label1);
        // 
        // gridPanelLayout
        // 
        gridPanelLayout.Location = new Point(0, 34);
        gridPanelLayout.Margin = new Padding(4);
        gridPanelLayout.Name = "gridPanelLayout";
        gridPanelLayout.Size = new Size(979, 340);
        gridPanelLayout.TabIndex = 1;
        // 
        // propGrid
        // 
        propGrid.Location = new Point(0, 0);
        propGrid.ModelSource = null;
        propGrid.Name = "propGrid";
        propGrid.Size = new Size(130, 130);
        propGrid.TabIndex = 0;
        // 
        // JSAdministrationReportDesigner
        // 
        AutoScaleDimensions = new SizeF(8f, 16f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1231, 620);
        Controls.Add(tabControl);
        Controls.Add(panel2);
        Margin = new Padding(4);
        Name = "JSAdministrationReportDesigner";
        Text = "JobSchedule Administration View Report Designer";
        FormClosing += OnClosing;
        Load += OnLoad;
        layoutTab.ResumeLayout(false);
        panel9.ResumeLayout(false);
        pnlLayout.ResumeLayout(false);
        panel1.ResumeLayout(false);
        ((ISupportInitialize)splitContainer1).EndInit();
        splitContainer1.ResumeLayout(false);
        tabControl.ResumeLayout(false);
        querytab.ResumeLayout(false);
        panel4.ResumeLayout(false);
        tabPage1.ResumeLayout(false);
        panel8.ResumeLayout(false);
        ((ISupportInitialize)splitContainer2).EndInit();
        splitContainer2.ResumeLayout(false);
        panel2.ResumeLayout(false);
        ResumeLayout(false);
    }
}
