/*
 * A user control that shows an AlfaDataSet in an AlfaGrid that fills the panel, with an optional
 * action bar above it. Constructors build the grid first and then, if asked, the action bar, whose
 * buttons come from the overridable AddActionBarButtons hook. The grid's row-select and
 * double-click events feed back into the action bar: selecting rows updates its toggle buttons,
 * and a double-click fires the button registered for ButtonOperation.DoubleClick. The data set
 * assigned through DataSet is shared by the grid, the selection helpers and the HTML and Excel
 * export handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;

using PrideRen;

using BellaTra;

namespace AlfaDesign;
public class AlfaDataSetPanel : UserControl
{
    protected AlfaDataSet ds;
    protected AlfaDataSetActionBar actionBar;
    protected AlfaGrid grid;
    protected AlfaModelSource ms;
    protected bool bShowReportDropDown;
    /// <summary>
    /// Button that a grid double-click triggers. It is set by AddButton when the operation is
    /// DoubleClick, and the last such button registered wins.
    /// </summary>
    private ToolStripButton doubleClickButton;
    /// <summary>
    /// Read by InitActionBar; when false, the bar is created empty and AddActionBarButtons is not
    /// called.
    /// </summary>
    private bool bAddActionBarButtons = true;

    /// <summary>
    /// Builds no grid or action bar, so grid stays null; OnResizeHandler checks for that.
    /// </summary>
    public AlfaDataSetPanel()
    {

    }
    public AlfaDataSetPanel(bool bShowActionBar) : this(bShowActionBar, true)
    {
        Resize += new EventHandler(OnResizeHandler);
    }

    public AlfaDataSetPanel(bool bShowActionBar, bool bAddActionBarButtons)
    {
        Resize += new EventHandler(OnResizeHandler);

        // The grid is docked to fill, so the panel's docking is what sizes the grid.
        Dock = DockStyle.Fill;
        this.bAddActionBarButtons = bAddActionBarButtons;
        // The grid must exist before the action bar, because the bar's toggle updates read
        // grid.DataSet.Selection.
        InitGrid();
        if (bShowActionBar)
        {
            InitActionBar();
        }
    }

    /// <summary>
    /// Only forces a layout pass once the grid exists.
    /// </summary>
    private void OnResizeHandler(object sender, EventArgs anArg)
    {
        if (grid is not null)
        {
            AlfaResizeableForm.ForceResize(this);
        }
    }

    private void InitActionBar()
    {
        actionBar = new AlfaDataSetActionBar();
        if (bAddActionBarButtons)
        {
            AddActionBarButtons();
        }
        Controls.Add(actionBar);
    }

    /// <summary>
    /// Hook for subclasses to add buttons through AddButton and AddDropDownButton. It runs before
    /// the action bar is added to Controls.
    /// </summary>
    protected virtual void AddActionBarButtons()
    {
     
    }

    public virtual void Rescan()
    {
     
    }

    private void InitGrid()
    {
        grid = new AlfaGrid();
        grid.Dock = DockStyle.Fill;
        // ds has not been assigned yet at this point, so the grid starts empty until the DataSet
        // setter runs.
        grid.SetDataSet(ds);

        grid.OnSelectRow += new DataSetSelectEventHandler(OnGirdRowSelected);
        grid.OnMasterMouseDblClick += new MasterDblClickEventHandler(OnGridDoubleClicked);

        Controls.Add(grid);
    }

    /// <summary>
    /// Enables or disables the action bar's toggle buttons by selection count, for example 0
    /// selected versus several selected.
    /// </summary>
    private void OnGirdRowSelected(int iRow, int iCol)
    {
        if (actionBar is not null)
        {
            actionBar.SetToggleButtonsStatus(grid.DataSet.Selection.Count);
        }
    }

    /// <summary>
    /// Sets grid.Init for the whole loop and clears it before one Refresh of the panel, rather than
    /// refreshing once per row.
    /// </summary>
    public void SelectRows(AlfaRefArray refs, bool bSelect)
    {
        grid.Init = true;

        for (int i = 0; i < refs.Count; i++)
        {
            SelectRow(refs[i], bSelect);
        }

        grid.Init = false;
        Refresh();
    }

    /// <summary>
    /// Rows whose reference is not found in ds are skipped silently. The index comes from ds.Rows
    /// but is used on grid.DataSet, so both must be the same data set, as the DataSet setter keeps
    /// them.
    /// </summary>
    public void SelectRow(AlfaReference aRef, bool bSelected)
    {
        AlfaDataSetRow foundRow = ds.Rows.FindRowByReference(aRef);
        if (foundRow != null)
        {
            int rowIndex = ds.Rows.IndexOf(foundRow);
            if (rowIndex != -1)
            {
                SelectRow(rowIndex, bSelected);
            }
        }
    }

    public void SelectRow(int rowIndex, bool bSelected)
    {
        // An out-of-range index or a missing data set is ignored, so callers get no error.
        if (grid.DataSet == null || rowIndex < 0 || rowIndex >= grid.DataSet.Count)
            return;

        grid.DataSet[rowIndex].IsSelected = bSelected;
        grid.ScrollRowInView(rowIndex);
        if (actionBar is not null)
        {
            actionBar.SetToggleButtonsStatus(ds.Selection.Count);
        }

        grid.Focus();
    }

    /// <summary>
    /// A double-click with nothing selected, or with no double-click button registered, does
    /// nothing.
    /// </summary>
    private void OnGridDoubleClicked()
    {
        if (ds.Selection.Count != 0 && doubleClickButton is not null)
        {
            doubleClickButton.PerformClick();
        }
    }

    protected ToolStripButton AddButton(ButtonOperation btnOperation, string buttonText, bool bDefaultEnabled, bool bMultiSelectEnabled)
    {
        return AddButton(btnOperation, buttonText, buttonText, bDefaultEnabled, bMultiSelectEnabled);
    }

    /// <summary>
    /// Needs an action bar, so the panel must be built with bShowActionBar true. A DoubleClick
    /// operation also makes the button the double-click target.
    /// </summary>
    protected ToolStripButton AddButton(ButtonOperation btnOperation, string buttonText, string toolTipText, bool bDefaultEnabled, bool bMultiSelectEnabled)
    {
        ToolStripButton tsb = actionBar.AddButton(btnOperation, buttonText, bDefaultEnabled, bMultiSelectEnabled);
        if (btnOperation == ButtonOperation.DoubleClick)
        {
            DoubleClickButton = tsb;
        }
        tsb.ToolTipText = toolTipText;

        return tsb;
    }

    protected ToolStripDropDownButton AddDropDownButton(ButtonOperation btnOperation, string buttonText, bool bDefaultEnabled, bool bMultiSelectEnabled)
    {
        return AddDropDownButton(btnOperation, buttonText, buttonText, bDefaultEnabled, bMultiSelectEnabled);
    }

    protected ToolStripDropDownButton AddDropDownButton(ButtonOperation btnOperation, string buttonText, string toolTipText, bool bDefaultEnabled, bool bMultiSelectEnabled)
    {
        ToolStripDropDownButton tsb = actionBar.AddDropDownButton(btnOperation, buttonText, bDefaultEnabled, bMultiSelectEnabled);
        tsb.ToolTipText = toolTipText;

        return tsb;
    }

    protected ToolStripItem AddDropDownItem(ToolStripDropDownButton aDDButton, string text, bool bDefaultEnabled, bool bMultiSelectEnabled)
    {
        return AddDropDownItem(aDDButton, text, text, bDefaultEnabled, bMultiSelectEnabled);
    }

    protected ToolStripItem AddDropDownItem(ToolStripDropDownButton aDDButton, string text, string toolTipText, bool bDefaultEnabled, bool bMultiSelectEnabled)
    {
        ToolStripItem ddi = actionBar.AddDropDownItem(aDDButton, text, bDefaultEnabled, bMultiSelectEnabled);
        ddi.ToolTipText = toolTipText;

        return ddi;
    }

    protected ToolStripButton DoubleClickButton
    {
        set { doubleClickButton = value; }
    }
    /// <summary>
    /// Adds an Export drop-down with Html and Excel items wired to the two report handlers. Like
    /// AddButton, it needs the action bar to exist.
    /// </summary>
    public void AddReportDropDown()
    {

        ToolStripDropDownButton ddb = AddDropDownButton(ButtonOperation.Export, Tr.Translate("Export"), true, true);

        ToolStripItem tsi = ddb.DropDown.Items.Add("Html");
        tsi.ToolTipText = Tr.Translate("Export to HTML");
        tsi.Click += new EventHandler(OnReportHtmlClicked);
        ToolStripItem tsi1 = ddb.DropDown.Items.Add("Excel");
        tsi1.ToolTipText = Tr.Translate("Export to MS Excel");

        tsi1.Click += new EventHandler(OnReportExcelClicked);


    }
    public AlfaDataSet DataSet
    {
        get
        {
            return ds;
        }
        set
        {
            ds = value;
            // A data set without Info gets default info before the grid sees it.
            if (ds is not null && ds.Info is null)
            {
                ds.CreateDefaultInfo();
            }
            grid.SetDataSet(value);
            // The resize is forced with null rather than this panel.
            AlfaResizeableForm.ForceResize(null);
        }
    }

    /// <summary>
    /// Does nothing if no data set is set or the save dialog returns an empty name. The success
    /// message is shown inside the try, so it only appears if WriteHtml did not throw.
    /// </summary>
    protected void OnReportHtmlClicked(object sender, EventArgs e)
    {
        if (ds is null)
            return;

        string fileName = GetSaveFileName("HTML files (*.html)|*.html");
        if (fileName != "")
        {
            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;

            try
            {
                PORenderSettings apoRenderSettings = new PORenderSettings();
                AlfaDataSetHtmlWriter htmlWriter = new AlfaDataSetHtmlWriter(AlfaRunTimeEnv.ModelSource, apoRenderSettings);
                htmlWriter.WriteHtml(fileName, ds);
                AlfaGui.ShowInfo(Tr.Translate("The report has been successfully generated."));
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(this, exc);
            }

            // The cursor is restored after the try/catch, so it comes back on both success and
            // error.
            Cursor = oldCursor;
        }
    }

    protected void OnReportExcelClicked(object sender, EventArgs e)
    {
        if (ds is null)
            return;

        string fileName = GetSaveFileName("Excel files (*.xls)|*.xls|Excel files from version 2007 (*.xlsx)|*.xlsx");
        if (fileName != "")
        {
            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            bool bSuccessfulWriting = false;

            try
            {
                AlfaDataSetExcelWriter excelWriter = new AlfaDataSetExcelWriter(AlfaRunTimeEnv.ModelSource, new PORenderSettings());

                // Called before every Excel write, not only when Info is missing as in the DataSet
                // setter.
                ds.CreateDefaultInfo();
                excelWriter.WriteXls(fileName, ds);
                bSuccessfulWriting = true;
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(this, exc);
            }

            Cursor = oldCursor;
            // The success message waits until the cursor is restored and appears only if WriteXls
            // returned without throwing.
            if (bSuccessfulWriting)
            {
                AlfaGui.ShowInfo(Tr.Translate("The report has been successfully generated."));
            }
        }
    }

    /// <summary>
    /// Returns "" for any dialog result other than OK. The report handlers test for that empty
    /// string to cancel.
    /// </summary>
    protected string GetSaveFileName(string filter)
    {
        SaveFileDialog ofd = new()
        {
            Filter = filter,
            RestoreDirectory = true
        };

        DialogResult result = ofd.ShowDialog();
        ofd.Dispose();

        if (result != DialogResult.OK)
        {
            return "";
        }

        return ofd.FileName;
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        // 
        // TorlafenDataSetPanel
        // 
        Name = "AlfaDataSetPanel";
        Size = new Size(495, 322);
        ResumeLayout(false);

    }
}
