/*
 * Presents a data set as an interactive grid. GetObjectData loads the data from a script method, a
 * query range or the base loader, and RescanInternal reapplies sort, selection and tree state to
 * the new data. Inline and selector edits become CellUpdateInfo entries in LatestUpdateInfo.
 * ApplyUpdateAndCheckForBulkEditingContinuation consumes those entries and either applies them or
 * hands them to the bulk update dialog, and GetPresentationUpdateModel reports the touched rows.
 * Client grid state goes through ClientSideSettingsManager, which InitObject or its setter must
 * supply before any of that is read.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.AlfaDataSetImplementation.DataShaping;
using AlfaCore.ClassModel;
using AlfaCore.DataWorkbench;
using AlfaCore.Infrastructure;
using ObdaLix;
using PrideRen.DataWorkbench;
using PrideRen.Exceptions;
using PrideRen.InplaceEditing;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationDataSet;
using MibeNor;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using MibeNor.Model.Configuration.DataSetConfiguration;
using MibeNor.Model.DatasetClientSideStateModel;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.ResourceProviders;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace PrideRen
{
    /// <summary>
    /// Grid presentation object. It loads a TorlafenDataSet and handles selection, inline and bulk
    /// edits, tree state, cell navigation, client-side state and export.
    /// </summary>
    public partial class AlfaPresentationDataSet : PageableDataSetBasedPO
    {
        /// <summary>
        /// View name that SetBulkEditEvent opens, and the one sender view name besides data
        /// workbenches that permits one edit to spread to several rows.
        /// </summary>
        public const string BulkUpdateDialogViewDefName = "BulkUpdateDialog";
        /// <summary>
        /// Globals key under which SetBulkEditEvent stores the presentation object that started the
        /// bulk edit.
        /// </summary>
        public const string BulkUpdateDialogSenderVar = "dw-bulkupdate-sender";
        public const string HierarchicalDWBSenderVar = "dw-hierarchical-sender";
        /// <summary>
        /// Globals key under which SetBulkEditEvent stores whether the current view has a wizard
        /// parent.
        /// </summary>
        public const string BulkUpdateIsWizardStep = "dw-bulkupdate-iswizardstep";
        /// <summary>
        /// View.Globals key that holds the Point(row index, column index) of the last cell changed
        /// by a selector; SetSelectorResult writes it.
        /// </summary>
        public const string SelectedCellPoint = "last-selected-cell";
        /// <summary>
        /// Action name for the submit AlfaActionInfo built by SetSelectorResult and, when an event
        /// has no action info, by ExecuteMasterPropertyValueChanged.
        /// </summary>
        public const string SubmitActionName = "Submit";
        /// <summary>
        /// Menu item name that HasConfigureButton looks for under the root button.
        /// </summary>
        public const string DsConfigure = "Configure";
        public const string DsStructureColumns = "StructureColumns";
        public const string DsReorderCols = "DsReorderCols";
        /// <summary>
        /// Local variable name under which PreprocessVisualState stores the event's visual state
        /// attribute value.
        /// </summary>
        public const string DsVisualStateVarName = "VisualState";
        /// <summary>
        /// XML attribute name read from the incoming event by PreprocessVisualState.
        /// </summary>
        public const string DsVisualStateEventAttrName = "visual_state";

        /// <summary>
        /// Chooses where filtering and selection of rows are worked out. In Server mode,
        /// SaveDatasetStateForClientSide, GetDatasetStateObjectForClientSide and OnBeforeExport
        /// compute filtered references and selection on this side. In Client mode they trust the
        /// row keys sent by the client.
        /// </summary>
        public DataFeedMode DataProvidingMode { get; set; }

        protected AlfaDataSetRenderMode renderMode;

        protected string detailsHtml = "";

        /// <summary>
        /// Recomputed by CheckInlineEdit on every rescan; while true, SetCurrentPageByRowNuber
        /// keeps the pager on page 0.
        /// </summary>
        protected bool bInlineEdit;

        /// <summary>
        /// Starts true, so GetSelectionMode reports Multiple unless MultiSelect is turned off.
        /// </summary>
        protected bool bMultiSelect = true;

        public string SelectorClass { get; set; } = "";

        private bool bShowFloatingToolInEditMode;

        /// <summary>
        /// Icon file paths gathered by the Html branch of GetTextXmlExport and handed out by
        /// GetExternalFilesForXmlExport; cleared at the start of each such export.
        /// </summary>
        protected AlfaStrArray extFiles = new AlfaStrArray();

        /// <summary>
        /// Cell updates waiting to be applied or just applied. PutControlValuesImpl and
        /// SetSelectorResult fill it, ApplyUpdateAndCheckForBulkEditingContinuation takes and
        /// resets it, and ApplyChangesImpl refills it with the processed updates.
        /// GetPresentationUpdateModel reads it to decide which rows go back to the client.
        /// </summary>
        public ICollection<CellUpdateInfo> LatestUpdateInfo = EmptyUpdateInfo;

        /// <summary>
        /// Index into the data set's rows, not a RowID; -1 means no row is selected.
        /// </summary>
        protected int iSelectedRow = -1;

        /// <summary>
        /// Resolved from the service provider only when GetCellUpdateInfo first needs it; the
        /// view/control constructor sets it up.
        /// </summary>
        private Lazy<GenericInlineEditHelper> genericInlineEditHelper;

        private bool folderCount;

        protected bool bCanHavePager = true;

        /// <summary>
        /// Hook called with a chunk of rows before they are edited in bulk or returned from data
        /// shaping; the default does nothing.
        /// </summary>
        public Action<IEnumerable<AlfaDataSetRow>> PrepareRowsChunkForEditing { get; set; } = DefaultPrepareRowsChunkForEditing;

        /// <summary>
        /// Reads the configured default providing mode through a null-conditional chain, so missing
        /// options or configuration leave DataProvidingMode at the enum's default value.
        /// </summary>
        public AlfaPresentationDataSet(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            // The lambda below captures this local, so it uses the model source seen when the
            // object was constructed.
            var ms = ModelSource;

            this.genericInlineEditHelper = new Lazy<GenericInlineEditHelper>(() => ms.ServiceProvider.GetRequiredService<GenericInlineEditHelper>());

            var configuredMode = ms.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<BriritorRuntimeOptions>>().Value?.DefaultDataSetConfiguration?.DefaultDataProvidingMode;

            this.DataProvidingMode = configuredMode.GetValueOrDefault();
        }

        public AlfaPresentationDataSet()
        {

        }

        /// <summary>
        /// One-shot flag read by RescanInternal: when set, the settings taken from the previous
        /// data set are dropped and the stored runtime settings are restored instead;
        /// RescanInternal resets it to false.
        /// </summary>
        public bool ClearRuntimeSettings;

        public bool MultiSelect
        {
            get => this.bMultiSelect;
            set => this.bMultiSelect = value;
        }
        public bool InlineEdit
        {
            get => this.bInlineEdit;
            set => this.bInlineEdit = value;
        }

        public AlfaDataSetRenderMode RenderMode
        {
            get
            {
                return renderMode;
            }
            set
            {
                renderMode = value;
            }
        }


        /// <summary>
        /// Filled by InitObject from the registered factory, or by the setter. Reading
        /// ClientSideSettingsManager before either has run meets a null field.
        /// </summary>
        private Lazy<IDatasetClientSideSettingsManager> clientSideSettingsManager;

        public bool OnlyFewRowsUpdated { get; set; }

        public IDatasetClientSideSettingsManager ClientSideSettingsManager
        {
            get => this.clientSideSettingsManager.Value;

            // Wraps a supplied manager in a Lazy, so the getter works the same way whether the
            // manager came from the factory or from here.
            set => this.clientSideSettingsManager = new Lazy<IDatasetClientSideSettingsManager>(() => value);
        }

        /// <summary>
        /// True for a tree whose calculated total row count exceeds one page; for example, a page
        /// size of 50 and 120 total rows gives true, and a flat data set always gives false.
        /// </summary>
        public bool IsBigTree()
        {
            return dataSet is not null && dataSet.IsTree && dataSet.CalculatedTotalRowsNumber > this.Pager.PageSize;
        }

        /// <summary>
        /// Bookmark desktops and views owned by a report skip the base button setup completely.
        /// </summary>
        protected override void AfterCreateAllButtons()
        {
            if (this is AlfaBookmarkDesktop)
            {
                return;
            }

            if (this.view != null && this.view.ViewDef.OwnerTag is AlfaReport)
            {
                return;
            }

            base.AfterCreateAllButtons();
        }

        /// <summary>
        /// False when there is no root button or it has no menu item named DsConfigure.
        /// </summary>
        public bool HasConfigureButton()
        {
            bool result = false;
            if (this.rootButton != null)
            {
                result = rootButton.MenuItems.FindByName(DsConfigure) is not null;
            }

            return result;
        }

        public string DetailsHtml
        {
            get => this.detailsHtml;
            set => this.detailsHtml = value;
        }

        public int SelectedRow
        {
            get => this.iSelectedRow;
            set => this.iSelectedRow = value;
        }

        /// <summary>
        /// The setter also pushes the flag into the current data set; GetObjectData copies it again
        /// after loading, because loading replaces the data set.
        /// </summary>
        public override bool InlineNavigation
        {
            get => this.bInlineNavigation;
            set
            {
                this.bInlineNavigation = value;

                if (this.dataSet is not null)
                {
                    this.dataSet.InlineNavigation = value;
                }
            }
        }

        /// <summary>
        /// Each read returns a new lambda that ignores its rows.
        /// </summary>
        public static Action<IEnumerable<AlfaDataSetRow>> DefaultPrepareRowsChunkForEditing
        {
            get => (IEnumerable<AlfaDataSetRow> _) => { };
        }
        public bool ShowFloatingToolInEditMode
        {
            get => this.bShowFloatingToolInEditMode;
            set => this.bShowFloatingToolInEditMode = value;
        }

        /// <summary>
        /// GetObjectData calls this first, so every load starts without a data set, legend or
        /// details HTML; the data set itself is disposed only in Dispose.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            this.dataSet = null;
            if (this.legend is not null)
            {
                this.legend.Dispose();
            }

            this.legend = null;
            this.detailsHtml = "";
        }

        public override void Dispose()
        {
            if (this.dataSet is not null)
            {
                this.dataSet.Dispose();
            }

            if (this.legend is not null)
            {
                this.legend.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// A null data set and one with Count of zero both count as empty.
        /// </summary>
        public override bool IsEmpty()
        {
            if ((this.dataSet is null) || (this.dataSet.Count == 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks run in order. System buttons flagged DisableInShowMode are off in read-only mode,
        /// and other system buttons that are not data workbench buttons just report their own
        /// Enabled flag. The render mode buttons need fewer than 3000 rows, so 2999 enables them
        /// and 3000 disables them. In Html render mode every remaining button is disabled before
        /// the base check.
        /// </summary>
        public override bool IsButtonEnabled(AlfaButton aBtn)
        {
            if (aBtn.ApplyTo.Equals("System"))
            {
                if (aBtn.DisableInShowMode && (this.viewMode == AppViewMode.ReadOnly))
                {
                    return false;
                }

                if (aBtn.Operation != ButtonOperation.DataWorkbenchButtons)
                {
                    return aBtn.Enabled;
                }
            }

            switch (aBtn.Name)
            {
                case "DS_RenderMode":
                case "DS_RenderMode_Grid":
                case "DS_RenderMode_Html":
                    {
                        if ((this.dataSet is not null) && (this.dataSet.Count < 3000))
                        {
                            return true;
                        }

                        return false;
                    }
                // Pivot tables need a non-empty flat data set; a valid one falls through to the
                // Html render mode check and the base check.
                case "ShowPivotTable":
                    {
                        if (AlfaDataSet.IsNullOrEmpty(this.dataSet) || this.dataSet.IsTree)
                        {
                            return false;
                        }

                        break;
                    }
            }

            if (this.renderMode == AlfaDataSetRenderMode.Html)
            {
                return false;
            }

            return base.IsButtonEnabled(aBtn);
        }

        /// <summary>
        /// Render mode buttons are always enabled here, without the row limit of IsButtonEnabled.
        /// Html render mode disables everything else. Each later check can only veto a button, and
        /// whatever survives is decided by the base implementation.
        /// </summary>
        protected override bool IsCustomButtonEnabled(AlfaButton aBtn)
        {
            switch (aBtn.Name)
            {
                case "DS_RenderMode":
                case "DS_RenderMode_Grid":
                case "DS_RenderMode_Html":
                    {
                        return true;
                    }
            }


            if (this.renderMode == AlfaDataSetRenderMode.Html)
            {
                return false;
            }

            switch (aBtn.Operation)
            {
                // Expand, collapse and revert-tree buttons need a tree that has at least one row.
                case ButtonOperation.Tree_ExpandAll or ButtonOperation.Tree_CollapseAll or ButtonOperation.DataSetTreeRevertRenderState:
                    {
                        if (this.dataSet is null || this.dataSet.IsTree == false || this.dataSet.Count == 0)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                // Inside a data workbench these buttons stay disabled until the workbench reports
                // a configuration change relative to the client state last stored in Tag by
                // SaveDatasetStateForClientSide.
                case ButtonOperation.DataWorkbenchButtons:
                    {
                        if (View != null && View.IsDataWorkbench)
                        {
                            var dw = View.ViewDef.OwnerTag as AlfaDataWorkbench;
                            if (dw is not null)
                            {
                                // Stays null when Tag holds something else, and
                                // ConfigurationChanged then receives null.
                                DatasetClientSideStateInternal state = null;

                                if (this.Tag is DatasetClientSideStateInternal stateTag)
                                {
                                    state = stateTag;
                                }

                                if (!dw.ConfigurationChanged(state))
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    }
            }

            // The Restore button also needs master database permission on the alias.
            if (aBtn.Name.Equals("Restore") && !ms.Alias.MasterDatabasePermitted)
            {
                return false;
            }

            // CopyData needs at least one selected row whose "CanCopy" column reads exactly
            // "true". The first exception while reading a row stops the scan, so the button stays
            // disabled.
            if (aBtn.Name.Equals("CopyData"))
            {
                AlfaRefArray sel = GetSelection();
                bool bCopyEnabled = false;
                if (sel.Count == 0 || this.DataSet == null)
                {
                    bCopyEnabled = false;
                }
                else
                {
                    for (int k = 0; k < this.DataSet.Count; ++k)
                    {
                        if (sel.Contains(this.DataSet[k].Reference))
                        {
                            try
                            {
                                if (this.DataSet.GetString(k, "CanCopy").Equals("true"))
                                {
                                    bCopyEnabled = true;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                                break;
                            }
                        }
                    }
                    if (!bCopyEnabled)
                    {
                        return false;
                    }
                }
            }
            // NavigateTargetObject needs exactly one selected row whose "Data Source" text starts
            // with "Target"; "Target list" passes, but "My Target" does not.
            if (aBtn.Name.Equals("NavigateTargetObject"))
            {
                AlfaRefArray sel = GetSelection();
                bool bNavigationEnabled = false;
                if (sel.Count != 1 || this.DataSet == null)
                {
                    bNavigationEnabled = false;
                }
                else
                {
                    for (int k = 0; k < this.DataSet.Count; ++k)
                    {
                        if (sel.Contains(this.DataSet[k].Reference))
                        {
                            try
                            {
                                if (this.DataSet.GetString(k, "Data Source").IndexOf("Target") == 0)
                                {
                                    bNavigationEnabled = true;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                                break;
                            }
                        }
                    }
                }
                if (!bNavigationEnabled)
                {
                    return false;
                }
            }
            // These two clipboard buttons need a selected row with a non-empty reference. When one
            // is found, the button's Enabled flag is set to true before the base check runs.
            if ((aBtn.Operation == ButtonOperation.Copy))
            {
                if (aBtn.Name.Equals("_torlafenReportToolsClipboard") || aBtn.Name.Equals("_torlafenSelectorToolsClipboard"))
                {
                    AlfaRefArray sel = GetSelection();
                    bool bCopyEnabled = false;
                    if (sel.Count == 0 || this.DataSet == null)
                    {
                        bCopyEnabled = false;
                    }
                    else
                    {
                        for (int k = 0; k < this.DataSet.Count; ++k)
                        {
                            if (sel.Contains(this.DataSet[k].Reference))
                            {
                                try
                                {
                                    if (!QuanoLix.AlfaReference.IsNullOrEmpty(this.DataSet[k].Reference))
                                    {
                                        bCopyEnabled = true;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                                    break;
                                }
                            }
                        }
                    }
                    if (!bCopyEnabled)
                    {
                        return false;
                    }
                    aBtn.Enabled = true;
                }
            }
            bool isenabled = base.IsCustomButtonEnabled(aBtn);
            if (isenabled)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With exactly one selected row, walks from that row up through its parents, at most
        /// MaximumAllowedSubfoldersDepths steps. It returns false only when every row on that walk
        /// is a folder. With a depth of 3, a folder inside two folders gives false, while a
        /// non-folder at any step gives true. Any selection count other than one gives true.
        /// </summary>
        private bool IsBookmarkSubfolderCreationButtonEnabled()
        {
            AlfaRefArray sel = GetSelection();

            if (sel.Count != 1)
            {
                return true;
            }

            AlfaDataSetRow row = dataSet.FindRowsByReference(sel[0]).FirstOrDefault();

            int folderLevel = AppBookMark.MaximumAllowedSubfoldersDepths;
            while (folderLevel > 0)
            {
                if (row == null || !ms.Context.IsA(row.Reference, AppBookMark.FolderClass))
                {
                    return true;
                }

                folderLevel--;
                row = row.Parent;
            }

            return false;
        }

        /// <summary>
        /// Sets e.Arg to true once the tree was changed; without a data set the event is left
        /// untouched. The selected row index is reset because expanding or collapsing moves rows to
        /// new positions.
        /// </summary>
        public override void ExecuteTreeEvent(PresentationEvent e)
        {
            switch (e.SubType)
            {
                case ButtonOperation.Tree_ExpandAll:
                    {
                        if (this.dataSet is null)
                        {
                            return;
                        }

                        this.iSelectedRow = -1;
                        AlfaDataSetSettings settings = (AlfaDataSetSettings)this.runTimeSettings.CoreSettings;
                        this.runTimeSettings.CoreSettings = null;
                        // Settings are read from the data set with TreeInfo emptied, so reapplying
                        // them restores the other settings without carrying old expansion data,
                        // and the result becomes the new runtime core settings.
                        settings = this.dataSet.GetSettings();
                        settings.TreeInfo.Clear();
                        this.dataSet.ExpandAllRows();
                        this.dataSet.ApplySettings(settings);
                        this.runTimeSettings.CoreSettings = settings;

                        e.Arg = true;
                        break;
                    }
                case ButtonOperation.Tree_CollapseAll:
                    {
                        if (this.dataSet is null)
                        {
                            return;
                        }

                        this.iSelectedRow = -1;
                        AlfaDataSetSettings settings = (AlfaDataSetSettings)this.runTimeSettings.CoreSettings;
                        this.runTimeSettings.CoreSettings = null;
                        // Same order as expand-all: take the settings, drop tree info, collapse,
                        // reapply and store.
                        settings = this.dataSet.GetSettings();
                        settings.TreeInfo.Clear();
                        this.dataSet.CollapseAllRows();
                        this.dataSet.ApplySettings(settings);
                        this.runTimeSettings.CoreSettings = settings;

                        e.Arg = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Three sources are tried. A DataGrid control with an OnGetControlData script method runs
        /// it with the view and control and takes control.DataSet. A Presentation/DataSet control
        /// with a non-blank Range runs that range as a query. Anything else, or a failed query,
        /// goes to the base loader. The finally block post-processes whatever data set results,
        /// even after an early return.
        /// </summary>
        public override bool GetObjectData()
        {
            Clear();
            try
            {
                if (control.ControlDef.Type == "DataGrid")
                {
                    // A DataGrid without this script method, or without a code handler, falls
                    // through to the base loader below.
                    AlfaMethod met = view.FindControlMethodByType(control, "OnGetControlData");
                    if (met is not null && view.CodeHandler is not null)
                    {
                        control.ClearData();
                        object[] methodargs = new object[2];
                        methodargs[0] = view;
                        methodargs[1] = control;
                        try
                        {
                            view.CodeHandler.CodeExecutor.Execute(ms.Context, met.MethodInfo, methodargs, null);
                            this.dataSet = control.DataSet;
                        }
                        catch (Exception ex)
                        {
                            // A script failure is kept in errorState, so the method returns false
                            // instead of throwing.
                            errorState.Set(ex, AppError.Error);
                        }

                        if (errorState.IsError)
                        {
                            return false;
                        }

                        return true;
                    }
                }
                else
                {
                    // ExecuteQuery logs its own failures and returns null, so this path returns
                    // true even when no data set was produced.
                    if (control is not null && control.ControlDef.Type == "Presentation" && control.ControlDef.SubType == "DataSet" && control.ControlDef.Range.Trim() != "")
                    {
                        try
                        {
                            this.dataSet = ExecuteQuery(control.ControlDef.Range);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                        }
                    }
                }

                return base.GetObjectData();
            }
            finally
            {
                if (this.dataSet is not null && (this.dataSet.Info is not null))
                {
                    // A fixed column count that would cover every end column is reset to 0; for
                    // example, 3 end columns with FixedColCount 3 becomes 0.
                    if (this.dataSet.Info.GetEndColumns().Count <= this.dataSet.Info.FixedColCount)
                    {
                        this.dataSet.Info.FixedColCount = 0;
                    }

                    this.dataSet.InlineNavigation = this.bInlineNavigation;

                    // When the application globals carry a reference from a create-object start
                    // view and a row at a top-level index has that reference, the row is selected.
                    if (this.Application is not null)
                    {
                        AlfaReference senderReference = GPStartView.CreateObjectConstants.GetReference(this.Application.Globals);
                        if (!senderReference.IsEmpty)
                        {
                            for (int i = 0; i < this.dataSet.Count; i++)
                            {
                                if (this.dataSet[i].Reference.Equals(senderReference))
                                {
                                    this.SetSelection(senderReference);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the text through CustomReportExecutor with this object's base and context
        /// references. A non-empty result is sorted on all of its columns in order. Any exception
        /// is logged and gives null.
        /// </summary>
        protected AlfaDataSet ExecuteQuery(string anSql)
        {
            try
            {
                CustomReportExecutor executor = new CustomReportExecutor(ms);
                var ds = executor.ExecuteQuery(this, anSql, "", baseReference, ContextReference);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    ds.SortColumns.Set(ds.Columns);
                }

                return ds;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }

            return null;
        }

        /// <summary>
        /// The clipboard is emptied first, even when there is no data. Each selected row adds one
        /// entry with its reference, its row index and the event's subtype as the operation.
        /// </summary>
        public override void AddSelectedItemToClipboard(PresentationEvent e)
        {
            clipboard.Clear();
            if (AlfaDataSet.IsNullOrEmpty(this.dataSet))
            {
                return;
            }

            for (int i = 0; i < dataSet.Count; i++)
            {
                if (dataSet[i].IsSelected)
                {
                    POSelection sel = new POSelection(dataSet[i].Reference);
                    sel.Row = i;
                    sel.Operation = e.SubType;
                    clipboard.Add(sel);
                }
            }
        }
        /// <summary>
        /// Only fills gaps: transparent colors and null fonts get scheme defaults. Child columns
        /// are handled recursively with aNum set to i % 2, so the children at positions 0, 1 and 2
        /// get header background colors 1, 2 and 1.
        /// </summary>
        protected void SetColInfoDefaultAttributes(AlfaDataSetColInfo aColInfo, Font aFont, int aNum)
        {
            if (aColInfo.BgColor == Color.Transparent)
            {
                if (aNum == 0)
                {
                    aColInfo.BgColor = this.ms.GuiScheme.DSHeaderBackColor1;
                }
                else
                {
                    aColInfo.BgColor = this.ms.GuiScheme.DSHeaderBackColor2;
                }
            }
            if (aColInfo.FgColor == Color.Transparent)
            {
                if (aNum == 0)
                {
                    aColInfo.FgColor = this.ms.GuiScheme.DSHeaderForeColor1;
                }
                else
                {
                    aColInfo.FgColor = this.ms.GuiScheme.DSHeaderForeColor1;
                }
            }
            if (aColInfo.CaptionFont is null)
            {
                aColInfo.CaptionFont = aFont;
            }
            if (aColInfo.TextFont is null)
            {
                aColInfo.TextFont = aFont;
            }
            if (aColInfo.Columns is not null)
                for (int i = 0; i < aColInfo.Columns.Count; ++i)
                {
                    SetColInfoDefaultAttributes(aColInfo.Columns[i], aFont, i % 2);
                }
        }


        /// <summary>
        /// The order matters. Settings are taken from the old data set before GetObjectData
        /// replaces it, then the selection and pager are reset and the data reloaded. The captured
        /// settings, or the persisted ones when none were captured, are applied to the new data
        /// set. New references override the selection. Last, column info, legend, current page and
        /// value types are made ready.
        /// </summary>
        protected override void RescanInternal()
        {

            this.bRescaned = true;
            EnableAllButtons(true);
            AlfaDataSetSettings settings = null;


            if (this.dataSet is not null)
            {
                settings = this.dataSet.GetSettings();
            }

            this.iSelectedRow = -1;
            this.pager.CurrentPage = 0;
            this.pager.PageCount = 1;
            SetPOViewMode();
            this.GetObjectData();
            this.detailsHtml = "";
            CheckInlineEdit();

            if (this.ClearRuntimeSettings)
            {
                this.ClearRuntimeSettings = false;
                settings = null;
            }

            if (this.dataSet is not null)
            {

                // Row IDs are regenerated before any lookup, because client-side state and the
                // payload keys refer to rows by RowID.
                this.dataSet.GenerateRowID();

                // RestoreRunTimeSettings changes sort and selection on the data set itself, and
                // the result is then read back as the settings to apply.
                if (settings is null)
                {
                    RestoreRunTimeSettings();
                    settings = this.dataSet.GetSettings();
                }

                // The view's new references are used only when this object has none of its own.
                if (this.newRefs.Count == 0 && View.NewReferences.Count != 0)
                {
                    newRefs.AddRange(View.NewReferences);
                }

                // New references replace the selection completely: both the reference list and the
                // index list are emptied first.
                if (this.newRefs.Count != 0)
                {
                    settings.Selection.Clear();
                    settings.SelIndexes.Clear();
                    settings.Selection.Add(this.newRefs);

                    var rowKeyList = new List<string>();
                    foreach (AlfaReference newRef in this.newRefs)
                    {
                        AlfaDataSetRow row = this.dataSet.FindRowsByReference(newRef).FirstOrDefault();
                        if (row != null)
                        {
                            rowKeyList.Add(row.RowID.ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    // Client state stores RowIDs as invariant-culture strings and focuses the
                    // first column, or "-" when that column has no info.
                    if (rowKeyList.Count > 0)
                    {
                        var state = this.ClientSideSettingsManager.GetClientSideState(ms.DataCulture);
                        if (state != null)
                        {
                            state.SelectedRowKeys = rowKeyList.ToArray();

                            if (dataSet.Info is not null)
                            {
                                var colInfo = dataSet.Info.GetColInfo(0);
                                state.FocusedColRuntimeId = colInfo?.RunTimeId ?? "-";
                            }

                            this.ClientSideSettingsManager.SaveClientSideState(state);
                        }
                    }
                }

                this.dataSet.ApplySettings(settings);
                RecalculatePages();
            }

            if (this.dataSet is not null)
            {
                // A data set loaded without Info gets one ColInfo per column. Row numbers are
                // shown only when the view is not embedded in a content area.
                if (this.dataSet.Info == null)
                {
                    this.dataSet.Info = new AlfaDataSetInfo();
                    this.dataSet.Info.ShowRowNumbers =  this.view.HostingContentAreaItemType
                    == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                    for (int i = 0; i < this.dataSet.Columns.Count; ++i)
                    {
                        this.dataSet.Info.CreateColInfo((string)this.dataSet.Columns[i], i);
                    }
                }

                AddDefaultDataSetLegend(this.dataSet);

                // The first selected index becomes the selected row, and the pager moves to the
                // page that holds it.
                if (this.dataSet.SelectedIndexes.Count > 0)
                {
                    this.iSelectedRow = this.dataSet.SelectedIndexes[0];
                }

                if (this.iSelectedRow != -1)
                {
                    SetCurrentPageByRowNuber(this.iSelectedRow);
                }

                if (dataSet.ValueTypes is null)
                {
                    DataSet.CreateValueTypes();
                }
            }
        }
        /// <summary>
        /// Starts from false and stays false for empty data, included views, or controls that are
        /// neither InlineEdit nor inside a Wizard or EmbeddedDialog view. Each cell is editable
        /// when its cell info is not read-only, or, without cell info, when its column is not
        /// read-only. So a read-only column with an editable cell info still counts. Any editable
        /// cell among a top-level row's child rows clears that row's read-only flag and turns
        /// inline editing on.
        /// </summary>
        public void CheckInlineEdit()
        {
            this.bInlineEdit = false;

            if (AlfaDataSet.IsNullOrEmpty(this.dataSet) || (this.dataSet.Info == null))
            {
                return;
            }

            var cols = this.dataSet.Info.GetEndColumns();

            if (this.view.IsIncludedView == false)
            {
                if (this.control.ControlDef.InlineEdit || this.view.ViewType == AlfaViewType.Wizard || this.view.ViewType == AlfaViewType.EmbeddedDialog)
                {
                    // The cost grows with top-level rows times their child rows times end columns,
                    // and every editable cell is visited because the loops never break.
                    for (int i = 0; i < this.dataSet.Count; ++i)
                    {
                        AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                        this.dataSet[i].GetAllChildRows(rows);

                        for (int k = 0; k < rows.Count; k++)
                        {
                            for (int j = 0; j < cols.Count; ++j)
                            {
                                AlfaDataSetColInfo colInfo = cols[j];
                                AlfaDataSetCellInfo cellInfo = rows[k].GetCellInfo(colInfo.ColIndex);

                                bool cond = false;
                                if (cellInfo is null)
                                {
                                    cond = !colInfo.ReadOnly;
                                }
                                else
                                {
                                    cond = !cellInfo.ReadOnly;
                                }
                                if (cond)
                                {
                                    this.dataSet[i].IsReadOnly = false;
                                    this.bInlineEdit = true;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores the selected reference and the sort under a key derived from this object. The
        /// first new reference takes priority over the selected row. In data workbench DataSet and
        /// DataStatistics perspectives the stored selection is blanked instead. The sort is written
        /// only when a sort column is set, so an earlier stored sort otherwise stays in the reused
        /// settings object.
        /// </summary>
        public override void SaveRunTimeSettings()
        {
            if (this.dataSet is null)
            {
                return;
            }

            AlfaReference selectedItem = AlfaReference.Empty;
            if (this.iSelectedRow != -1)
            {
                // iSelectedRow indexes Rows, so it must still be in range for the current data
                // set.
                selectedItem = this.dataSet.Rows[this.iSelectedRow].Reference;
            }

            if (this.newRefs.Count > 0)
            {
                selectedItem = this.newRefs[0];
            }

            string key = DSWebSettings.CreateHashKey(this);
            DSWebSettings o = (DSWebSettings)this.ms.Solution.GetSettings(key);
            if (o is null)
            {
                o = new DSWebSettings();
            }

            bool persist = true;
            if (this.View != null && this.View.IsDataWorkbench)
            {
                if (this.View.ViewDef is not null)
                {
                    var dw = this.View.ViewDef.OwnerTag as AlfaDataWorkbench;
                    if (dw is not null)
                    {
                        if (dw.CurrentPerspective is not null)
                        {
                            if (dw.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet ||
                                dw.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataStatistics)
                            {
                                o.SelectedItem = "";
                                persist = false;
                            }
                        }
                    }
                }
            }

            if (persist)
            {
                o.SelectedItem = selectedItem.ToString();
            }

            if (!string.IsNullOrEmpty(this.dataSet.CurrentSortColumn))
            {
                o.SortColumn = this.dataSet.CurrentSortColumn;
                o.SortOrder = this.dataSet.SortOrder;
            }

            this.ms.Solution.SetSettings(key, o);
        }
        /// <summary>
        /// Does nothing without a data set or stored settings. The sort is restored only when the
        /// stored column still exists and the column or order differs from the current one. In a
        /// tree, the path down to the stored selection is expanded first, so the selected row is
        /// visible, and the pager then moves to it.
        /// </summary>
        public override void RestoreRunTimeSettings()
        {
            if (this.dataSet is null)
            {
                return;
            }

            string key = DSWebSettings.CreateHashKey(this);
            DSWebSettings o = (DSWebSettings)this.ms.Solution.GetSettings(key);

            if (o is null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(o.SortColumn) && this.dataSet.Columns.IndexOf(o.SortColumn) != -1)
            {
                if (!o.SortColumn.Equals(this.dataSet.CurrentSortColumn) || o.SortOrder != this.dataSet.SortOrder)
                {
                    if (!o.SortColumn.Equals(this.dataSet.CurrentSortColumn))
                    {
                        this.dataSet.CurrentSortColumn = o.SortColumn;
                    }

                    if (o.SortOrder == SqlSortOrder.Ascending)
                    {
                        this.dataSet.SortOrder = SqlSortOrder.Descending;
                    }
                    else
                    {
                        this.dataSet.SortOrder = SqlSortOrder.Ascending;
                    }

                    this.dataSet.SortByColumn(o.SortColumn);
                }
            }

            if (!string.IsNullOrEmpty(o.SelectedItem))
            {
                AlfaReference newSelection = new AlfaReference(o.SelectedItem);

                if (this.dataSet.IsTree)
                {
                    this.dataSet.ExpandRowToReference(newSelection);
                }

                SetSelectionAndAdjustPage(new AlfaRefArray(newSelection));
            }
        }
        /// <summary>
        /// Column widths sent by the client are stored and read back through UserColWidths, keyed
        /// by this presentation object.
        /// </summary>
        public void SaveUserColWidth(string clientString)
        {
            UserColWidths.SaveToDB(this, clientString);
        }
        public UserColWidths GetSavedUserColWidth()
        {
            return UserColWidths.ReadDromDB(this);
        }

        /// <summary>
        /// Returns an empty array instead of null when there is no data set.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray sel = new AlfaRefArray();
            if (this.dataSet is not null)
            {
                sel = DataSet.GetSelection();
            }

            return sel;
        }
        /// <summary>
        /// A row's Category is a comma-separated list that is split into the selection's
        /// categories; rows with an empty category add a plain selection.
        /// </summary>
        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray sel = new POSelectionArray();

            if (this.dataSet is null)
            {
                return sel;
            }

            for (int i = 0; i < dataSet.Count; i++)
            {
                if (dataSet[i].IsSelected)
                {
                    if (dataSet[i].Category != "")
                    {
                        sel.Add(new POSelection(dataSet[i].Reference, new AlfaStrArray(dataSet[i].Category, ',')));
                    }
                    else
                    {
                        sel.Add(new POSelection(dataSet[i].Reference));
                    }
                }
            }

            return sel;
        }
        /// <summary>
        /// Listeners are told the selection is now empty after the base clear has run.
        /// </summary>
        public override void ClearSelect()
        {
            this.iSelectedRow = -1;
            base.ClearSelect();
            this.NotifySelectionChanges?.Invoke(this, new SelectionChangedEventArgs(Array.Empty<AlfaReference>()));
        }
        /// <summary>
        /// The selection is rebuilt from scratch, and iSelectedRow ends as the index returned for
        /// the last reference. The notification carries every requested reference, including ones
        /// no row matched.
        /// </summary>
        public override void SetSelection(AlfaRefArray aSel)
        {
            if (this.dataSet is not null)
            {
                this.dataSet.ClearSelect();
                for (int i = 0; i < aSel.Count; i++)
                {
                    this.iSelectedRow = this.dataSet.Select(aSel[i], true);
                }

                OnSelectionCommited();
                this.NotifySelectionChanges?.Invoke(this, new SelectionChangedEventArgs(aSel.ToArray()));
            }
        }
        /// <summary>
        /// Without a data set, iSelectedRow stays -1, but the commit and the notification still
        /// happen, and the return value is whatever index Select gave.
        /// </summary>
        public int SetSelection(AlfaReference aSel)
        {
            this.iSelectedRow = -1;
            if (this.dataSet is not null)
            {
                this.dataSet.ClearSelect();
                this.iSelectedRow = this.dataSet.Select(aSel, true);
            }

            OnSelectionCommited();
            this.NotifySelectionChanges?.Invoke(this, new SelectionChangedEventArgs(new[] {aSel}));

            return this.iSelectedRow;
        }

        /// <summary>
        /// Selector edit events are handled in full by PreprocessSelectorEvent and skip the base
        /// step. For other events, a cell selection takes priority: the first selected cell
        /// supplies Row (Y) and Column (X). Otherwise the selected row index is used. Navigate or
        /// ChangeView on a row that cannot navigate is turned into a plain DataGridSelect.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            if(PreprocessSelectorEvent(e))
            {
                return;
            }

            base.PreprocessEvent(e);

            if (e.ActionInfo is null)
            {
                return;
            }

            if (this.dataSet is not null)
            {
                Point[] cells = this.dataSet.SelectedCells;
                if (cells.Length == 0)
                {
                    e.ActionInfo.Row = iSelectedRow;

                    if (iSelectedRow != -1 && iSelectedRow < dataSet.Count)
                    {
                        if ((e.ActionInfo.Operation == ButtonOperation.Navigate || e.ActionInfo.Operation == ButtonOperation.ChangeView) &&
                            dataSet[iSelectedRow].CanNavigate == false)
                        {
                            e.ActionInfo.SetOperation(ButtonOperation.DataGridSelect);
                            e.SubType = ButtonOperation.DataGridSelect;
                            return;
                        }
                    }
                }
                else
                {
                    e.ActionInfo.Row = cells[0].Y;
                    e.ActionInfo.Column = cells[0].X;
                }
            }
        }

        /// <summary>
        /// Handles only Start events of subtype DataGridEdit on a non-empty data set. The payload
        /// must name the cell by "colName" and "rid", and a payload holding both "rid" and "icol"
        /// throws. The built action info carries the RowID, not a row index, in Row;
        /// SetSelectorResult relies on this when it looks the row up again. Returns true once a
        /// usable selector is known and throws when none can be found.
        /// </summary>
        private bool PreprocessSelectorEvent(PresentationEvent e)
        {
            if (e.Type is not PresentationEventType.Start || e.SubType is not ButtonOperation.DataGridEdit)
            {
                return false;
            }

            if (AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                return false;
            }

            var payload = e.EventPayload;
            if (payload.ContainsKey("rid") && payload.ContainsKey("icol"))
            {
                throw new InvalidOperationException("row Id and column index cell corrdinates are not supported any more.");
            }

            JToken colNameToken, ridToken;
            if (!payload.TryGetValue("colName", out colNameToken) || !payload.TryGetValue("rid", out ridToken))
            {
                return false;
            }

            var rowId = ridToken.Value<int?>();
            if (!rowId.HasValue)
            {
                return false;
            }

            var r = rowId.Value;
            AlfaDataSetRow row = this.DataSet.FindRowByRowID(r);
            if (row is null)
            {
                return false;
            }

            string colName = colNameToken.Value<string>();
            if (string.IsNullOrEmpty(colName))
            {
                return false;
            }

            AlfaDataSetColInfo colInfo = dataSet.Info.FindColumnById(colName);
            if (colInfo is null)
            {
                return false;
            }

            int icol = colInfo.ColIndex;

            var actionInfo = e.ActionInfo = new AlfaActionInfo("EditSearch", ButtonOperation.DataGridEdit) 
            { 
                Reference = row.Reference, 
                Row = r, 
                Column = icol,
                AdditionalRowIdsToApplyTo = GetAdditionalRowsToApplyUpdate(r, payload)
            };

            PreprocessVisualState(e, actionInfo);

            // A selector script that reports failure ends the request: the stored exception is
            // rethrown, or a new one is raised with the stored message.
            if (!OnGetSelector(actionInfo))
            {
                if (this.ErrorState.Exception is not null)
                {
                    throw this.ErrorState.Exception;
                }

                throw new AlfaSolutionException(this.ErrorState.Message);
            }

            // The selector definition is filled from the cell's own settings only when the script
            // left it empty.
            var sinfo = actionInfo.SelectorInfo;
            if (sinfo.SelectorDef is null)
            {
                this.FillSelectorInfo(sinfo, r, icol);
            }

            if (sinfo.SelectorDef is null)
            {
                throw new AlfaSolutionException(Tr.Translate("Unable to find a selector."));
            }

            // Throws when the selector has no view definition and at least one class entry also
            // lacks one; a selector with no class entries passes.
            if (sinfo.SelectorDef.ViewDef is null && sinfo.SelectorDef.ClassEntries.Cast<AlfaSelectorClassEntry>().Any((AlfaSelectorClassEntry ce) => ce.ViewDef is null))
            {
                throw new AlfaSolutionException(Tr.Translate("No visual selector is defined."));
            }

            return true;
        }

        /// <summary>
        /// In select-all mode, every row matching the client's filter is included except deselected
        /// rows and the edited row; filtered IDs {1,2,3,4} with {2} deselected and row 3 edited
        /// give {1,4}. Otherwise the stored client state decides. Without state, the payload's
        /// selectedRowIDs come back unchanged. With state, the selected keys minus the edited row
        /// come back only when the edited row is among them, and null otherwise, so editing an
        /// unselected row changes only that row.
        /// </summary>
        private ICollection<int> GetAdditionalRowsToApplyUpdate(int updatedRowID, JToken payLoad)
        {
            var updaterRids = payLoad["selectedRowIDs"]?.ToObject<int[]>();
            var isSelectAll = ((bool?)payLoad["isSelectAll"]) ?? false;
            var filterValue = payLoad["filterValue"]?.ToObject<IList>();
            var deSelectedRows = payLoad["deSelectedRows"]?.ToObject<int[]>();

            if (isSelectAll)
            {
                var refs = ms.ServiceProvider.GetRequiredService<DataShapingHelper>()
                             .GetFilteredDataRowReferences(filterValue, dataSet, ms);
                var filteredRefs = refs != null ? refs.ToHashSet() : new HashSet<AlfaReference>();

                // GetAllRowIdsByRef yields RowIDs as strings, which are parsed back to integers
                // here.
                var rids = dataSet.GetAllRowIdsByRef(filteredRefs).Select(int.Parse).ToArray();
                if (deSelectedRows is not null && deSelectedRows.Any())
                {
                    rids = rids.Except(deSelectedRows).ToArray();
                }

                if (rids.Contains(updatedRowID))
                {
                    rids = rids.Where(rid => rid != updatedRowID).ToArray();
                }

                return rids;
            }
            else
            {
                var states = this.ClientSideSettingsManager.GetClientSideState(this.ms.DataCulture);

                if (states is null)
                {
                    return updaterRids;
                }

                var updRidsStr = states.SelectedRowKeys;
                var updRids = updRidsStr?.Select(int.Parse).ToArray();

                if (updRids is not null && updRids.Contains(updatedRowID))
                {
                    updRids = updRids.Where(rid => rid != updatedRowID).ToArray();
                    return updRids;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the event's visual state attribute into the action's local variables only when
        /// the attribute has content.
        /// </summary>
        public void PreprocessVisualState(PresentationEvent anEvent, AlfaActionInfo anActionInfo)
        {
            string itemID = anEvent.XmlAttributes[DsVisualStateEventAttrName];

            if (itemID.HasContent())
            {
                anActionInfo.LocalVars.Add(DsVisualStateVarName, itemID);
            }
        }

        /// <summary>
        /// Writes a selector's result into the cell named by the action info, where Row is a RowID
        /// and Column is a column index. The current value is copied and set by type. Reference and
        /// Picture take the first result or are cleared. RefImageArray builds an image for each
        /// result. Other types take the whole array. The change then goes through the same apply
        /// path as inline edits and is either submitted at once or parked as a pending bulk edit
        /// event.
        /// </summary>
        public void SetSelectorResult(PresentationEvent ev, AlfaRefArray aResult)
        {
            AlfaActionInfo actionInfo = ev.ActionInfo;
            if (this.dataSet is null)
            {
                return;
            }

            int c = actionInfo.Column;
            if (c < 0)
            {
                return;
            }

            AlfaDataSetRow row = this.dataSet.FindRowByRowID(actionInfo.Row);
            // Pending updates are cleared before the row lookup, so a missing row leaves nothing
            // behind to apply.
            this.LatestUpdateInfo = EmptyUpdateInfo;
            if (row is null)
            {
                return;
            }

            AlfaValue value = row.Values[c].GetCopy();
            switch (value.Type)
            {
                case AlfaValueType.DateArray:
                    {
                        value.Set(aResult);
                        break;
                    }
                case AlfaValueType.Reference:
                    {
                        if (aResult.Count > 0)
                        {
                            value.Set(aResult[0]);
                        }
                        else
                        {
                            value.Clear();
                        }

                        break;
                    }
                case AlfaValueType.Picture:
                    {
                        if (aResult.Count > 0)
                        {
                            AlfaRefImage refImage = ms.GetRefImage(aResult[0]);
                            value.Set(refImage);
                        }
                        else
                        {
                            value.Clear();
                        }

                        break;
                    }
                case AlfaValueType.RefImageArray:
                    {
                        if (aResult.Count > 0)
                        {
                            AlfaRefImageArray array = new AlfaRefImageArray();
                            for (int i = 0; i < aResult.Count; ++i)
                            {
                                if (!array.Contains(aResult[i]))
                                {
                                    AlfaRefImage refImage = ms.GetRefImage(aResult[i]);
                                    array.Add(refImage);
                                }
                            }

                            value.Set(array);
                        }
                        else
                        {
                            value.Clear();
                        }

                        break;
                    }
                default:
                    {
                        value.Set(aResult);
                        break;
                    }
            }

            value.SetChanged();

            AlfaValue newValue = AlfaValue.MakeValue(value.Type);
            newValue.Set(value);

            // The row is flagged as changed, and the new value is queued as the only pending
            // update instead of being written here.
            row.Changed = true;

            var dsInfo = this.dataSet.Info;

            var colInfo = dsInfo.GetColInfo(c);

            var cellInfo = GetWebCellInfo(dsInfo, row, colInfo);

            var cellUpdateInfo = new CellUpdateInfo(row, cellInfo, newValue, null, actionInfo.AdditionalRowIdsToApplyTo, true);
            LatestUpdateInfo = new[] { cellUpdateInfo };

            // A copy of the incoming event is handed to the bulk check, which may turn it into the
            // bulk dialog event.
            var submitEvent = new PresentationEvent(ev) { Stop = false, Sender = this };

            var bulkEditMode = ApplyUpdateAndCheckForBulkEditingContinuation(submitEvent);

            // Without a bulk edit the submit runs at once; otherwise the rewritten copy is retyped
            // as DS_Submitted and left on the original event as its pending event.
            if (bulkEditMode == CheckingForBulkEditingContinuationResult.NotBulkEditing)
            {
                AlfaActionInfo info = new AlfaActionInfo(SubmitActionName, ButtonOperation.DataGridSubmit);
                this.OnMasterPropertyValueChanged(info);
            }
            else
            {
                submitEvent.Type = PresentationEventType.DS_Submitted;
                ev.PendingEvent = submitEvent;
            }
            actionInfo.RescanAfterExecution = true;

            // The stored point uses the row's current index, not its RowID, together with the
            // column index.
            var rowIndexByID = this.dataSet.FindRowIndexByRowId(actionInfo.Row);
            View.Globals[SelectedCellPoint] = new Point(rowIndexByID, c);
        }

        /// <summary>
        /// Row reordering is delegated to the "OnMoveItem" script event, and a refusal throws. A
        /// master property change runs only when updates are pending and were not diverted to the
        /// bulk dialog; the event is then stopped. Everything else goes to the base implementation.
        /// </summary>
        public override void ExecuteEvent(PresentationEvent e)
        {
            AlfaActionInfo actionInfo = e.ActionInfo;
            switch (actionInfo.Operation)
            {
                case ButtonOperation.DataWorkbenchReorderRows:
                    {
                        if (this.ExecuteActionEvent("OnMoveItem", actionInfo) is false)
                        {
                            ThrowNewException();
                        }

                        break;
                    }

                case ButtonOperation.DataGridMasterPropertyValueChanged:
                    {
                        if (this.LatestUpdateInfo.Any() && ApplyUpdateAndCheckForBulkEditingContinuation(e) == CheckingForBulkEditingContinuationResult.NotBulkEditing)
                        {
                            ExecuteMasterPropertyValueChanged(e);
                            e.Stop = true;
                        }

                        break;
                    }
                default:
                    {
                        base.ExecuteEvent(e);
                        break;
                    }
            }
        }

        private enum CheckingForBulkEditingContinuationResult
        {
            NotBulkEditing,
            ContinueAsBulkEdit,
        }

        /// <summary>
        /// Takes the pending updates and empties LatestUpdateInfo, which ApplyChangesImpl refills.
        /// Multi-row editing needs a data set sender inside a data workbench or the bulk dialog
        /// view. When the sender's view is owned by a workbench, the workbench's own answer
        /// replaces that check. A single update with extra row IDs then expands to one update per
        /// row, skipping read-only cells. If more than one remains and the data set handles bulk
        /// edits externally, they are kept for the bulk dialog; otherwise they are applied
        /// together. Everything else is applied cell by cell.
        /// </summary>
        private CheckingForBulkEditingContinuationResult ApplyUpdateAndCheckForBulkEditingContinuation(PresentationEvent e)
        {
            var potentiallyBulkEditingUpdate = LatestUpdateInfo;
            LatestUpdateInfo = EmptyUpdateInfo;
            var potentiallyBulkCell = potentiallyBulkEditingUpdate.FirstOrDefault();
            var moreRowsToBeChanged = potentiallyBulkCell?.ApplyAlsoToRowIds ?? new int[0];

            bool canEditMultipleRowsAtOnce = true;

            var sender = e.Sender as AlfaPresentationDataSet;

            if (sender is null || sender.View is null || (!sender.View.IsDataWorkbench && sender.View.Name != BulkUpdateDialogViewDefName))
            {
                canEditMultipleRowsAtOnce = false;
            }

            var dw = sender?.View?.ViewDef.OwnerTag as AlfaDataWorkbench;
            if (dw is not null)
            {
                canEditMultipleRowsAtOnce = dw.CanEditMultipleRowsAtOnce();
            }

            var bulkEditingMode = CheckingForBulkEditingContinuationResult.NotBulkEditing;

            if (canEditMultipleRowsAtOnce && potentiallyBulkEditingUpdate.Count() == 1 && moreRowsToBeChanged.Any())
            {
                // Rows are prepared before expansion so the hook can set up cell info that the
                // read-only filter below uses.
                this.PrepareRowsChunkForEditing(this.dataSet.Rows);

                var bulkUpdateInfo = ExpandBulkUpdateInfo(potentiallyBulkCell)
                    .Where(updInfo => updInfo.CellInfo is not null && !updInfo.CellInfo.ReadOnly).ToArray();

                if (bulkUpdateInfo.Count() > 1 && dataSet.Info.HandleBulkEditExternally)
                {
                    LatestUpdateInfo = bulkUpdateInfo;
                    SetBulkEditEvent(e);
                    bulkEditingMode = CheckingForBulkEditingContinuationResult.ContinueAsBulkEdit;
                }
                else
                {
                    // Failure marks from earlier rounds are cleared across all rows first, so
                    // after this apply only the current round's rejected cells are marked.
                    ResetFailedToApplyChangesFlag();
                    ApplyBulkChanges(DataSet, bulkUpdateInfo);
                }
            }
            else
            {
                ApplyDiverseChanges(DataSet, potentiallyBulkEditingUpdate);
            }

            return bulkEditingMode;
        }

        /// <summary>
        /// Clearing a cell, with a null or undefined value, is always allowed. Only columns backed
        /// by a query property of type "Property" are checked against range definitions for the
        /// row's reference. A range validation failure returns false, and any other exception
        /// propagates.
        /// </summary>
        public bool ExamineIfCanEditCell(CellUpdateInfo cellUpdateInfo, AlfaDataSet ds)
        {
            var newValue = cellUpdateInfo.NewValue;
            if (newValue is null || !newValue.Defined())
            {
                return true;
            }

            var colInfo = ds.Info.GetColInfo(cellUpdateInfo.CellInfo.Col);
            var qp = colInfo?.QueryProperty;

            if (qp is not { Type: "Property" })
            {
                return true;
            }

            var rangeHelper = ms.ServiceProvider.GetRequiredService<PropertyRangeHelper>();

            try
            {
                rangeHelper.ValidateAlfaValueAgainstRangeDefinitions(newValue, qp.Name, cellUpdateInfo.Row.Reference.ToEnumerable());

                return true;
            }
            catch (PropertyRangeValidationException)
            {
                return false;
            }
        }

        /// <summary>
        /// The manager is created lazily from the registered factory for this object; if the model
        /// source is missing, it stays unset.
        /// </summary>
        public override bool InitObject()
        {
            if (this.ms is not null)
            {
                this.clientSideSettingsManager = new Lazy<IDatasetClientSideSettingsManager>(() => this.ms.ServiceProvider.GetRequiredService<DatasetClientSideSettingsManagerFactory>().Create(this));
            }

            return base.InitObject();
        }

        /// <summary>
        /// Rewrites the event into an Edit action that opens the bulk update dialog view with a
        /// button that runs without a transaction, and records this object and the wizard parent
        /// flag in Globals.
        /// </summary>
        private void SetBulkEditEvent(PresentationEvent e)
        {
            e.Type = PresentationEventType.Action;
            e.SubType = ButtonOperation.Edit;
            e.ActionInfo = new AlfaActionInfo(string.Empty, ButtonOperation.Edit) { View = BulkUpdateDialogViewDefName, Button = new AlfaButton(ButtonOperation.Edit) { Transaction = false } };
            Globals[BulkUpdateDialogSenderVar] = this;
            Globals[BulkUpdateIsWizardStep] = View.HasWizardParent();
        }

        /// <summary>
        /// Shared empty collection used whenever no updates are pending.
        /// </summary>
        public static ICollection<CellUpdateInfo> EmptyUpdateInfo = Array.Empty<CellUpdateInfo>();

        /// <summary>
        /// Throws for an index at or past Count. A negative index clears the details HTML and keeps
        /// the current selection. The runtime core settings are dropped in every case that gets
        /// past the range check.
        /// </summary>
        public void SetSelectedIndex(int iRow)
        {
            if (this.dataSet is null)
            {
                return;
            }

            if (iRow >= this.dataSet.Count)
            {
                throw new PrideRenException(Tr.Translate("AlfaPresentationDataSet:SetSelectedIndex index out of range."));
            }

            this.runTimeSettings.CoreSettings = null;
            int prevSelectedRow = this.iSelectedRow;
            if (iRow >= 0)
            {
                this.iSelectedRow = iRow;
            }
            else
            {
                this.detailsHtml = "";
                return;
            }

            if (prevSelectedRow == this.iSelectedRow)
            {
                if (!this.dataSet[iRow].IsSelected)
                {
                    this.detailsHtml = "";
                }

                return;
            }
        }

        /// <summary>
        /// The factory fills the event first, and then the type, sender and HTML operation are set
        /// over it. The target is the reference text, or empty for an empty reference. NewTab
        /// becomes 1 for a new tab and 2 for a new window.
        /// </summary>
        private void MakeNavigateToReferenceEvent(PresentationEvent ev, AlfaReference aRef)
        {
            ApplicationLinkFactory.MakeNavigateToReferenceEvent(ev, aRef, ModelSource);

            ev.Sender = this.Application;
            ev.Stop = false;
            ev.Type = PresentationEventType.Navigate_OpenObjectView;
            ev.HtmlOperation = new AlfaHtmlOperation()
            {
                Type = ev.Type,
                View = ev.ActionInfo.View,
                Target = !AlfaReference.IsNullOrEmpty(aRef) ? aRef.ToString() : string.Empty
            };

            if (ev.NavigationTarget == NavigationTargetOptions.NewTab)
            {
                ev.HtmlOperation.NewTab = 1;
            }
            else if (ev.NavigationTarget == NavigationTargetOptions.NewWindow)
            {
                ev.HtmlOperation.NewTab = 2;
            }
        }

        /// <summary>
        /// The external link travels in the action's View field.
        /// </summary>
        private void MakeNavigateExternalLink(PresentationEvent ev, string aLink)
        {
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Navigate;
            ev.ActionInfo = new AlfaActionInfo("Navigate", ButtonOperation.Navigate);
            ev.ActionInfo.View = aLink;
            ev.Sender = this.Application;
            ev.Stop = false;
        }

        /// <summary>
        /// All deletions share one in-memory transaction that is committed only if every step
        /// completes. Each instance must pass CanDeleteInstance and the "OnDeleteInstance" script
        /// event. The script can also change the operation so the cascade delete is skipped.
        /// Without references, referenced cells in the cell selection are processed instead. After
        /// a successful run, client-side and workbench selections are cleared; failures there are
        /// only logged.
        /// </summary>
        protected override void DeleteInstances(AlfaRefArray aRefArray, AlfaActionInfo anInfo)
        {
            this.ms.StartInMemoryTransaction(true);
            bool successfulyCommited = false;
            bool isBlocked = false;
            bool nonError = true;
            try
            {
                if (aRefArray.Count > 0)
                {
                    for (int i = 0; i < aRefArray.Count; ++i)
                    {
                        AlfaReference instance = aRefArray[i];
                        anInfo.Reference = instance;
                        // Row is the index of the instance's row in Rows, so script handlers
                        // receive a position rather than a RowID.
                        anInfo.Row = this.dataSet.Rows.IndexOf(instance);
                        anInfo.SetOperation(ButtonOperation.DataGridObjectDelete);
                        AlfaInstRef instRef = new AlfaInstRef(instance);
                        anInfo.Instance = this.ms.GetActualInstance(instRef);
                        if (anInfo.Instance is not null)
                        {
                            AlfaInstanceAccessor acc = new AlfaInstanceAccessor(this.ms);
                            if (!acc.CanDeleteInstance(instance))
                            {
                                throw new AlfaSolutionException(acc.Error);
                            }

                            if (!this.ExecuteActionEvent("OnDeleteInstance", anInfo))
                            {
                                this.ThrowNewException();
                            }

                            // A script that changes the operation keeps the instance from being
                            // deleted while letting the remaining instances continue.
                            if (anInfo.Operation == ButtonOperation.DataGridObjectDelete)
                            {
                                this.ms.DeleteInstanceCascade(instance);
                            }
                        }
                    }
                }
                else
                {
                    Point[] cells = this.dataSet.SelectedCells;
                    if (cells.Length > 0)
                    {
                        for (int i = 0; i < cells.Length; i++)
                        {
                            int r = cells[i].Y, c = cells[i].X;
                            AlfaDataSetCellInfo cellInfo = this.dataSet.GetCellInfo(r, c);
                            if (cellInfo is not null && cellInfo.Reference != (AlfaReference)null)
                            {
                                anInfo.Reference = cellInfo.Reference;
                                anInfo.Row = r;
                                anInfo.Column = c;
                                anInfo.SetOperation(ButtonOperation.DataGridObjectDelete);
                                anInfo.Instance = this.ms.GetActualInstance(anInfo.Reference);
                                if (anInfo.Instance is not null)
                                {
                                    AlfaInstanceAccessor acc = new AlfaInstanceAccessor(this.ms);
                                    if (!acc.CanDeleteInstance(anInfo.Reference))
                                    {
                                        throw new AlfaSolutionException(acc.Error);
                                    }

                                    if (!this.ExecuteActionEvent("OnDeleteInstance", anInfo))
                                    {
                                        this.ThrowNewException();
                                    }

                                    if (anInfo.Operation == ButtonOperation.DataGridObjectDelete)
                                    {
                                        this.ms.DeleteInstanceCascade(anInfo.Reference);
                                    }
                                }
                            }
                        }
                    }
                }
                successfulyCommited = true;
            }
            catch (ActionEnableException)
            {
                isBlocked = true;
                throw;
            }
            catch (Exception)
            {
                nonError = false;
                throw;
            }
            finally
            {
                this.ms.EndInMemoryTransaction(successfulyCommited, false);
                if (isBlocked == false && nonError == true)
                {
                    try
                    {
                        var state = this.ClientSideSettingsManager.GetClientSideState(this.ms.DataCulture);
                        if (state is not null && state.SelectedRowKeys is not null)
                        {
                            state.SelectedRowKeys = null;
                            this.ClientSideSettingsManager.SaveClientSideState(state);
                        }

                        if (View != null && View.IsDataWorkbench && View.ViewDef is not null)
                        {
                            var dw = this.View.ViewDef.OwnerTag as AlfaDataWorkbench;
                            this.ms.RuntimeDataWorkbenchManager.ClearSelectedIndexes(dw.Def);
                        }
                        this.ClearSelect();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as DeleteInstances with the "OnDetachInstance" script event, but without
        /// the delete permission check or selection cleanup; the transaction is opened only when
        /// there is something to detach.
        /// </summary>
        protected override void DetachInstances(AlfaRefArray aRefArray, AlfaActionInfo anInfo)
        {
            if (aRefArray.Count > 0)
            {
                this.ms.StartInMemoryTransaction(true);
                bool successfulyCommited = false;
                try
                {
                    for (int i = 0; i < aRefArray.Count; ++i)
                    {
                        anInfo.Reference = aRefArray[i];
                        anInfo.Row = this.dataSet.Rows.IndexOf(aRefArray[i]);
                        anInfo.SetOperation(ButtonOperation.Detach);
                        if (!this.ExecuteActionEvent("OnDetachInstance", anInfo))
                        {
                            this.ThrowNewException();
                        }
                    }

                    successfulyCommited = true;
                }
                finally
                {
                    this.ms.EndInMemoryTransaction(successfulyCommited, false);
                }
            }
            else
            {
                Point[] cells = this.dataSet.SelectedCells;
                if (cells.Length > 0)
                {
                    this.ms.StartInMemoryTransaction(true);
                    bool successfulyCommited = false;
                    try
                    {
                        for (int i = 0; i < cells.Length; i++)
                        {
                            int r = cells[i].Y, c = cells[i].X;
                            AlfaDataSetCellInfo cellInfo = this.dataSet.GetCellInfo(r, c);
                            if (cellInfo is not null && cellInfo.Reference != (AlfaReference)null)
                            {
                                anInfo.Reference = cellInfo.Reference;
                                anInfo.Row = r;
                                anInfo.Column = c;
                                anInfo.SetOperation(ButtonOperation.Detach);
                                if (!this.ExecuteActionEvent("OnDetachInstance", anInfo))
                                {
                                    this.ThrowNewException();
                                }
                            }
                        }

                        successfulyCommited = true;
                    }
                    finally
                    {
                        this.ms.EndInMemoryTransaction(successfulyCommited, false);
                    }
                }
            }
        }

        /// <summary>
        /// An "OnToggleDataSetRow" script method replaces the default toggle completely. Errors end
        /// up in ErrorState instead of propagating.
        /// </summary>
        public virtual void OnToggleDataSetRow(int iRow)
        {
            try
            {
                if (this.dataSet is null)
                {
                    return;
                }

                if (this.codeHandler.CodeExecutor is null)
                {
                    this.dataSet.ToggleRow(iRow);
                }
                else
                {
                    AlfaMethod met = this.codeHandler.FindMethodByType("OnToggleDataSetRow");
                    if (met is null || met.MethodInfo is null)
                    {
                        this.dataSet.ToggleRow(iRow);
                        return;
                    }

                    object[] methodargs = new object[2];
                    methodargs[0] = this;
                    methodargs[1] = iRow;
                    this.codeHandler.CodeExecutor.Execute(ms.Context, met.MethodInfo, methodargs, null);
                }
            }
            catch (Exception ex)
            {
                this.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Runs only outside read-only mode and only when an "OnClickHotSpot" script method exists.
        /// aRow is a row index, used both to pick the reference and as the action's Row.
        /// </summary>
        public void OnClickHotSpot(int aRow, int aCol)
        {
            try
            {

                if (this.viewMode == AppViewMode.ReadOnly)
                {
                    return;
                }

                if (this.dataSet is null)
                {
                    return;
                }

                if (this.codeHandler.CodeExecutor is null)
                {
                    return;
                }

                AlfaMethod met = this.codeHandler.FindMethodByType("OnClickHotSpot");
                if (met is null || met.MethodInfo is null)
                {
                    return;
                }

                AlfaActionInfo ai = new AlfaActionInfo();
                ai.Reference = this.dataSet[aRow].Reference;

                ai.Row = aRow;
                ai.Column = aCol;
                object[] methodargs = new object[2];
                methodargs[0] = this;
                methodargs[1] = ai;

                this.codeHandler.CodeExecutor.Execute(ms.Context, met.MethodInfo, methodargs, null);

            }
            catch (Exception ex)
            {
                this.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Level 0 collapses everything. Level n collapses everything and then makes n passes, each
        /// expanding the rows of one level that have children. Level 2 expands every level-0
        /// parent, then every level-1 parent made visible by the first pass. Cell selection is
        /// cleared because row positions change.
        /// </summary>
        public virtual void SetDataSetTreeLevel(int iLevel)
        {

            try
            {
                if (this.dataSet is null)
                {
                    return;
                }
                if (iLevel == 0)
                {
                    this.dataSet.ClearCellSelection();
                    this.dataSet.CollapseAllRows();
                    return;
                }
                else
                {
                    this.dataSet.ClearCellSelection();
                    this.dataSet.CollapseAllRows();
                    for (int level = 0; level < iLevel; level++)
                    {
                        // Rows are scanned from the last index down, so expanding row i does not
                        // shift the positions of rows still to be visited.
                        for (int i = this.dataSet.Count - 1; i >= 0; --i)
                        {
                            AlfaDataSetRow row = this.dataSet[i];
                            if (row.Level == level && row.Rows is not null && row.Rows.Count > 0)
                            {
                                this.dataSet.ExpandRow(i);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// For example, "Warning" becomes "Icon:Warning".
        /// </summary>
        public static string GetCellIconString(string iconName)
        {
            return "Icon:" + iconName;
        }

        /// <summary>
        /// A non-empty data set needs zipping when any end column has the Picture subtype or a
        /// "PICTUREASSIGNMENT" filter, because exported pictures travel as separate files;
        /// otherwise the base class decides.
        /// </summary>
        public override bool NeedsZipping
        {
            get
            {
                if (this.dataSet is not null && this.dataSet.Count > 0 && (this.dataSet.Info is not null))
                {
                    var info = this.dataSet.Info.GetEndColumns();
                    for (int i = 0; i < info.Count; ++i)
                    {
                        AlfaDataSetColInfo colInfo = info[i];
                        if (colInfo.SubType == AlfaDataSetColSubType.Picture)
                        {
                            return true;
                        }

                        for (int j = 0; j < colInfo.Filters.Count; ++j)
                        {
                            if (colInfo.Filters[j].Name.Equals("PICTUREASSIGNMENT"))
                            {
                                return true;
                            }
                        }
                    }
                }

                return base.NeedsZipping;
            }
        }

        /// <summary>
        /// Writes the grid to a temporary HTML file with a unique counter in its name, rewrites it
        /// with path prefixes removed, and adds it and the icon files to the archive. The temporary
        /// HTML file is then deleted. In web service mode the archive is registered as a temporary
        /// file of this object.
        /// </summary>
        public void CreateZipArchive(string zipFileName)
        {
            AlfaDataSetHtmlWriter dsw = new AlfaDataSetHtmlWriter(this.ModelSource, this.renderSettings);
            string html = AlfaRunTimeEnv.TmpPhysicalPath + @"dataset" + AlfaRunTimeEnv.GetCounterAsString() + @".html";

            dsw.WriteHtml(html, this.DataSet, this.Legend);
            AlfaStrArray files = new AlfaStrArray();
            string s = this.ReadFile(html, false);

            s = AdjustHtmlForExport(s);

            GetIconsFiles(files, dsw);

            this.WriteFile(html, s);

            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService)
            {
                this.TmpFiles.Add(zipFileName);
            }

            files.Add(html);
            ZipUtils.UpdateZipFile(zipFileName, files.GetAsArray(), false, "", null);
            File.Delete(html);
        }
        /// <summary>
        /// Html renders through a memory stream and also refreshes extFiles with the icon files.
        /// WordXml renders through an XML writer that is closed in every case. Any other format
        /// returns an empty string.
        /// </summary>
        public string GetTextXmlExport()
        {
            switch (this.renderSettings.RenderFormat)
            {
                case AlfaRenderFormat.Html:
                    {
                        AlfaDataSetHtmlWriter dsw = new AlfaDataSetHtmlWriter(this.ModelSource, this.renderSettings);
                        using (MemoryStream stm = new MemoryStream(1024))
                        {
                            using (StreamWriter w = new StreamWriter(stm))
                            {
                                dsw.WriteHtml(w, this.DataSet, this.Legend);
                                stm.Position = 0;
                                StreamReader r = new StreamReader(stm, Encoding.UTF8);
                                string html = r.ReadToEnd();

                                html = this.AdjustHtmlForExport(html);

                                this.extFiles.Clear();
                                GetIconsFiles(this.extFiles, dsw);

                                return html;
                            }
                        }
                    }
                case AlfaRenderFormat.WordXml:
                    {
                        AlfaDataSetWordXmlWriter dsw = new AlfaDataSetWordXmlWriter(this.ModelSource, this.renderSettings);
                        using (MemoryStream stm = new MemoryStream(1024))
                        {
                            AlfaXmlWriter xw = null;
                            try
                            {
                                xw = new AlfaXmlWriter(stm, Encoding.UTF8);
                                xw.Formatting = Formatting.None;

                                dsw.WriteXml(xw, this.DataSet, this.Legend);
                                stm.Position = 0;
                                StreamReader r = new StreamReader(stm, Encoding.UTF8);
                                string xml = r.ReadToEnd();

                                return xml;
                            }
                            finally
                            {
                                if (xw is not null)
                                {
                                    xw.Close();
                                }
                            }
                        }
                    }
                default:
                    {
                        return "";
                    }
            }
        }
        public AlfaStrArray GetExternalFilesForXmlExport()
        {
            return this.extFiles;
        }
        /// <summary>
        /// In web service mode, icon URLs are mapped from the runtime base path to the physical web
        /// directory before the file check.
        /// </summary>
        public void GetIconsFiles(AlfaStrArray files, AlfaDataSetHtmlWriter dsWriter)
        {
            for (int i = 0; i < dsWriter.IconUrls.Count; ++i)
            {
                string url = (string)dsWriter.IconUrls[i];
                if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService)
                {
                    url = url.Replace(AlfaRunTimeEnv.GetRunTimeBasePath(), AlfaRunTimeEnv.WebRuntimePhysDir);
                }

                try
                {
                    var file = new FileInfo(url);
                    if (file.Exists)
                    {
                        files.Add(url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                }

                files.Add(url);
            }
        }
        /// <summary>
        /// Strips the temporary, icon and image path prefixes, with backslashes turned into forward
        /// slashes to match URLs, so exported HTML names those files without their runtime folders.
        /// </summary>
        protected string AdjustHtmlForExport(string html)
        {
            html = html.Replace(AlfaRunTimeEnv.TmpRelativePath.Replace("\\", "/"), "");
            html = html.Replace(AlfaRunTimeEnv.SmallIconsPath.Replace("\\", "/"), "");
            html = html.Replace(AlfaRunTimeEnv.LargeIconsPath.Replace("\\", "/"), "");
            html = html.Replace(AlfaRunTimeEnv.FreeIconsPath.Replace("\\", "/"), "");
            html = html.Replace(AlfaRunTimeEnv.OriginalImagePath.Replace("\\", "/"), "");

            return html;
        }
        /// <summary>
        /// Entries have the form "label|.extension": CSV and XLS always, XLSX as well in web
        /// service mode, and PDF last.
        /// </summary>
        protected override AlfaStrArray GetExportFormatTypes()
        {
            AlfaStrArray types = new AlfaStrArray();
            if (this.NeedsZipping)
            {
                types.Add(Tr.Translate("CSV") + "|.csv");
                if (!AlfaRunTimeEnv.IsWebService)
                {
                    types.Add(Tr.Translate("XLS") + "|.xls");
                }
                else
                {
                    types.Add(Tr.Translate("XLS") + "|.xls");
                    types.Add(Tr.Translate("XLSX") + "|.xlsx");
                }

            }
            else
            {
                types.Add(Tr.Translate("CSV") + "|.csv");
                if (!AlfaRunTimeEnv.IsWebService)
                {
                    types.Add(Tr.Translate("XLS") + "|.xls");
                }
                else
                {
                    types.Add(Tr.Translate("XLS") + "|.xls");
                    types.Add(Tr.Translate("XLSX") + "|.xlsx");
                }
            }

            types.Add(Tr.Translate("PDF") + "|.pdf");

            return types;
        }
        protected override void SelectAllItems(bool bFlag)
        {
            if (this.dataSet is not null)
            {
                for (int i = 0; i < this.dataSet.Count; ++i)
                {
                    this.dataSet.Select(i, bFlag);
                }
            }
        }

        /// <summary>
        /// Gets or creates the cell info for the row and column.
        /// </summary>
        public static AlfaDataSetCellInfo GetWebCellInfo(AlfaDataSetInfo dsInfo, AlfaDataSetRow aRow, AlfaDataSetColInfo aColInfo)
        {
            AlfaDataSetCellInfo cellInfo = AlfaDataSet.GetOrCreateCellInfo(aRow, aColInfo);

            if (cellInfo.SubType != AlfaDataSetColSubType.Link && aRow.Tag is not null && (aRow.Tag is AttributeValue) &&
                cellInfo.ReadOnly == false && (((AttributeValue)aRow.Tag).Type == AttributeType.StringEnum))
            {
                // This is special display type for enums, so that they are presented as combo box.
                cellInfo.SubType = AlfaDataSetColSubType.ComboBoxOrHyperlink;
            }

            return cellInfo;
        }

        [return: MaybeNull]
        public override AutoSuggestList GetSuggestor(PresentationEvent ev)
        {
            if (AlfaDataSet.IsNullOrEmpty(this.dataSet))
            {
                return null;
            }

            JToken icolTok;
            if (!ev.EventPayload.TryGetValue("icol", out icolTok))
            {
                return null;
            }

            var icol = icolTok.Value<int>();

            if (icol < 0 || icol >= dataSet.Columns.Count)
            {
                return null;
            }

            int row = -1;
            AlfaDataSetRow Drow = null;
            JToken ridToken;
            if (ev.EventPayload.TryGetValue("rid", out ridToken))
            {
                row = ridToken.Value<int>();
                Drow = this.dataSet.FindRowByRowID(row);
            }

            if (Drow is null)
            {
                return null;
            }
            else
            {
                AlfaDataSetCellInfo cellInfo = Drow.GetCellInfo(icol);
                return this.GetSuggestorForCell(cellInfo, Drow.Reference, icol);
            }
        }

        [return: MaybeNull]
        public AutoSuggestList GetSuggestorForCell([MaybeNull] AlfaDataSetCellInfo cellInfo, AlfaReference rowReference, int columnIndex)
        {
            
            if (cellInfo is not null)
            {
                var rangeQueryDef = cellInfo.RangeQueryDef;
                List<AutoSuggestSearchList.SearcheableClassData> classes;
                if(rangeQueryDef is not null)
                {
                    var className = ms.GetClassAndStereotypeName(rowReference);
                    classes = new List<AutoSuggestSearchList.SearcheableClassData>
                    {
                        new AutoSuggestSearchList.SearcheableClassData(className, new RangeQueryDefinitionForClassProperty(rangeQueryDef.QueryDefinition, rangeQueryDef.IsInstanceDepentent))
                    };
                }
                else
                {
                    classes = (cellInfo.SelectableClassNames.Length > 0 ? cellInfo.SelectableClassNames : cellInfo.SelectorSingleSelectionClassNames.ToArray()).Select(clname => new AutoSuggestSearchList.SearcheableClassData(clname, null)).ToList();
                }
                if (classes.Count > 0)
                {
                    {
                        return new AutoSuggestSearchList(ms, classes, ms.ServiceProvider.GetService<IRuntimePathManager>())
                        {
                            BaseReference = rowReference ?? AlfaReference.Empty
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// iRow is a RowID and iCol a column index. Selector settings come only from
        /// object-selector cells with the TypeAheadWithSelector style. The cell's current
        /// references are preselected. A dynamic selector definition wins over the object selector,
        /// and aClassName optionally limits the classes. RefImageArray columns become multi-select.
        /// The query property is copied for any found cell.
        /// </summary>
        private void FillSelectorInfo(AlfaSelectorInfo aSelectorInfo, int iRow, int iCol, string aClassName = "")
        {
            if (this.dataSet.Info is not null)
            {
                AlfaDataSetColInfo colInfo = this.dataSet.Info.FindColumnByIndex(iCol);
                AlfaDataSetRow Drow = this.dataSet.FindRowByRowID(iRow);

                if (colInfo is not null && Drow is not null)
                {
                    AlfaDataSetCellInfo cellInfo = GetWebCellInfo(this.dataSet.Info, Drow, colInfo);
                    if (cellInfo.ChoicePresentationStyle == InplaceEditChoicePresentationStyle.TypeAheadWithSelector && cellInfo.IsObjectSelector)
                    {
                        {
                            var selectedRefs = GetSelectedRefs(Drow, iCol);
                            if (selectedRefs.Any())
                            {
                                aSelectorInfo.Selection.AddRange(selectedRefs);
                            }

                            if (!string.IsNullOrEmpty(cellInfo.DynamicSelectorDef))
                            {
                                this.FillSelectorInfoFromDynamicSelectorDef(aSelectorInfo, cellInfo, aClassName);
                            }
                            else
                            {
                                var classNames = string.IsNullOrEmpty(aClassName) ?
                                    Array.Empty<string>() : new[] { aClassName };

                                this.FillSelectorInfo(aSelectorInfo, cellInfo.ObjectSelector, Array.Empty<string>(), classNames);
                            }

                            if (this.DataSet.GetColumnType(iCol) == AlfaValueType.RefImageArray)
                            {
                                aSelectorInfo.MultiSelect = true;
                                aSelectorInfo.SingleSelectionClasses = cellInfo.SelectorSingleSelectionClassNames;
                                aSelectorInfo.DisableDeletion = cellInfo.SelectorDisableDeletion;
                            }
                        }
                    }

                    if (colInfo.QueryProperty != null)
                    {
                        aSelectorInfo.QueryProperty = new AlfaQueryProperty(colInfo.QueryProperty);
                    }
                }
            }
        }

        /// <summary>
        /// A single image value yields its one reference, an image array yields each reference, and
        /// any other value yields an empty array.
        /// </summary>
        private AlfaRefArray GetSelectedRefs(AlfaDataSetRow aRow, int iCol)
        {
            AlfaRefArray sel = new AlfaRefArray();
            AlfaRefImage value = aRow.Values[iCol].Datum as AlfaRefImage;
            if (value is not null)
            {
                sel.Add(value.Reference);
            }
            else
            {
                AlfaRefImageArray arr = aRow.Values[iCol].Datum as AlfaRefImageArray;
                if (arr is not null)
                {
                    foreach (AlfaRefImage image in arr)
                    {
                        sel.Add(image.Reference);
                    }
                }
            }

            return sel;
        }

        /// <summary>
        /// Always throws; only the JSON overload below is supported.
        /// </summary>
        public void PutControlValues(XmlElement aData)
        {
            throw new NotSupportedException("XML data stream is not supported any more.");
        }

        public void PutControlValues(JToken aData, PresentationEvent ev, IUploadDownloadFileStorageProvider storageProvider)
        {
            PutControlValuesImpl(aData, ev, storageProvider, false);
        }

        /// <summary>
        /// Non-property columns give an empty set. Otherwise all updated rows are validated in one
        /// call, and a range failure yields the references of the failing instances.
        /// </summary>
        public HashSet<AlfaReference> GetInvalidRowRefsForPropertyRangeDefinitions
        (
            AlfaValue newValue,
            AlfaQueryProperty qp,
            IEnumerable<CellUpdateInfo> updInfos
        )
        {
            if (qp is not { Type: "Property" })
            {
                return new HashSet<AlfaReference>();
            }

            var rangeHelper = ms.ServiceProvider.GetRequiredService<PropertyRangeHelper>();

            var updatedRefs = updInfos.Select(updInfo => updInfo.Row.Reference);

            IEnumerable<PropertyRangeValidationException.InvalidRange> invalidOnes;

            try
            {
                rangeHelper.ValidateAlfaValueAgainstRangeDefinitions(newValue, qp.Name, updatedRefs);
                invalidOnes = Array.Empty<PropertyRangeValidationException.InvalidRange>();
            }
            catch (PropertyRangeValidationException rvex)
            {
                invalidOnes = rvex.FailedObects;
            }

            return invalidOnes.Select(iv => iv.InstanceReference).ToHashSet();
        }

        /// <summary>
        /// Does nothing and returns true for an empty data set. With confirmation requested, a
        /// single update that clears a picture replaces the action with a confirmation prompt and
        /// returns false before applying. The update stays in LatestUpdateInfo, so a later
        /// DataGridMasterPropertyValueChanged event can still apply it. Otherwise it applies the
        /// updates and returns what OnPutControlData reports, or false when a bulk dialog takes
        /// over.
        /// </summary>
        private bool PutControlValuesImpl(JToken data, PresentationEvent ev, IUploadDownloadFileStorageProvider storageProvider, bool bCheckForConfirmBeforeApplying)
        {
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                return true;
            }
            this.LatestUpdateInfo = EmptyUpdateInfo;

            var extractorHelper = new GenericInlineEditHelper.UpdatedValuesExtractorHelper(data, ev, storageProvider);

            // ToArray enumerates GetUpdatedCells to the end, which also removes uploaded temporary
            // files.
            var toUpdate = GetUpdatedCells(extractorHelper).ToArray();
            LatestUpdateInfo = toUpdate;

            if (toUpdate.Count() == 1 & bCheckForConfirmBeforeApplying)
            {
                var newVal = toUpdate.First().NewValue;

                if (newVal.Type == AlfaValueType.Picture && !newVal.Defined())
                {
                    ev.ActionInfo = new AlfaActionInfo(new AlfaButton()
                    {
                        Operation = ButtonOperation.DataGridMasterPropertyValueChanged,
                        RescanAfterExecution = false,
                    })
                    {
                        ShowConfirmation = true,
                        Message = Tr.Translate("Are you sure you want to delete this picture?"),
                    };

                    return false;
                }
            }

            var eventWasSet = ApplyUpdateAndCheckForBulkEditingContinuation(ev) == CheckingForBulkEditingContinuationResult.NotBulkEditing;

            if (eventWasSet)
            {
                eventWasSet = this.OnPutControlData();
            }

            return eventWasSet;
        }

        /// <summary>
        /// Walks every row through TraverseAllRows, not only the visible list.
        /// </summary>
        private void ResetFailedToApplyChangesFlag()
        {
            foreach (var cell in DataSet.TraverseAllRows().SelectMany(row => row.Cells))
            {
                cell.FailedToApplyChanges = false;
            }
        }

        /// <summary>
        /// Every expanded update shares one new value, so range validation runs once for all row
        /// references; rows whose references fail are marked instead of updated.
        /// </summary>
        private void ApplyBulkChanges(AlfaDataSet ds, IEnumerable<CellUpdateInfo> updInfos)
        {
            var updInfosArr = updInfos.ToArray();

            if (updInfosArr.Length == 0)
            {
                return;
            }

            CellUpdateInfo comparer = updInfosArr[0];

            var newValue = comparer.NewValue;

            var failedToUpdateReferences = GetInvalidRowRefsForPropertyRangeDefinitions(newValue, ds.Info.GetColInfo(comparer.CellInfo.Col)?.QueryProperty, updInfosArr);

            ApplyChangesImpl(updInfosArr, (cellUpdateInfo) => !failedToUpdateReferences.Contains(cellUpdateInfo.Row.Reference));
        }


        /// <summary>
        /// Each update is validated on its own row through ExamineIfCanEditCell.
        /// </summary>
        private void ApplyDiverseChanges(AlfaDataSet ds, IEnumerable<CellUpdateInfo> updInfos)
        {
            ApplyChangesImpl(updInfos, (updateInfo) => ExamineIfCanEditCell(updateInfo, ds));
        }

        /// <summary>
        /// Every update is kept, applied or not, and a rejected one marks its cell as failed. The
        /// processed list becomes LatestUpdateInfo, so the client response also covers rows that
        /// failed. An empty input leaves LatestUpdateInfo as it was.
        /// </summary>
        private void ApplyChangesImpl(IEnumerable<CellUpdateInfo> updInfos, Func<CellUpdateInfo, bool> canApplyPredicate)
        {
            var appliedUpdInfos = new List<CellUpdateInfo>();

            foreach (var updInfo in updInfos)
            {
                var cell = updInfo.Row;
                updInfo.CanSetUpdatedValue = canApplyPredicate(updInfo);

                if (updInfo.CanSetUpdatedValue)
                {
                    updInfo.Apply();
                }
                else
                {
                    var rowCv = cell.GetCellInfo(updInfo.CellInfo.Col);
                    if (rowCv is not null)
                    {
                        rowCv.FailedToApplyChanges = true;
                    }
                }

                appliedUpdInfos.Add(updInfo);
            }

            if (appliedUpdInfos.Any())
            {
                LatestUpdateInfo = appliedUpdInfos;
            }
        }

        private record DatasetCellUpdateElement(string rid, string colName, JToken value, string[] selectedRowIds, int indexToItemIdOffset) { }

        /// <summary>
        /// Yields nothing unless the data is a JSON array. Entries that cannot be resolved or do
        /// not change a value are skipped. Uploaded file IDs are removed from storage only after
        /// the last item is yielded, so a caller that stops early leaves them in place. An empty
        /// array ends before that cleanup.
        /// </summary>
        private IEnumerable<CellUpdateInfo> GetUpdatedCells(GenericInlineEditHelper.UpdatedValuesExtractorHelper extractorHelper)
        {
            if(extractorHelper.data is JArray jarr)
            {
                if (jarr.Count == 0)
                {
                    yield break;
                }

                foreach (var c in jarr
                                    .Select(tok => GetCellUpdateInfo(tok, extractorHelper))
                                    .Where(e => (e is not null) && e.IsChanged))
                {
                    yield return c;
                }

                var ev = extractorHelper.ev;
                var storageProvider = extractorHelper.storageProvider;

                if (ev.FileIDs is not null)
                {
                    // Removals run in parallel, and the iterator blocks until all finish before
                    // clearing the IDs.
                    var tasks = ev.FileIDs.Select(async fid => await storageProvider.RemoveFileAsync(fid)).ToArray();

                    Task.WaitAll(tasks);

                    ev.FileIDs = null;
                }
            }
        }

        /// <summary>
        /// Returns null when "rid" is missing or not an integer, no column is named by "colName" or
        /// "icol", or no row has that RowID. "colName" takes priority over "icol". The helper
        /// parses the client value into a fresh value of the cell's type. Rich text is validated as
        /// HTML, with its plain text kept as the value and its HTML stored for the current culture.
        /// A failure message gains a location such as "At row ID 12, column Name."
        /// </summary>
        private CellUpdateInfo GetCellUpdateInfo(JToken jTok, GenericInlineEditHelper.UpdatedValuesExtractorHelper extractorHelper)
        {
            string spld = (string)jTok["rid"];
            int rid;
            if (string.IsNullOrEmpty(spld) || !int.TryParse(spld, out rid))
            {
                return null;
            }

            AlfaDataSetColInfo colInfo = null;
            AlfaDataSetInfo dsInfo = DataSet.Info;

            string colNameStr = (string)jTok["colName"];

            if(!string.IsNullOrEmpty(colNameStr))
            {
                colInfo = dsInfo.FindColumnById(colNameStr);
            }
            else
            {
                var colInd = (int?)jTok["icol"];

                if (colInd.HasValue)
                {
                    var icol = colInd.Value;
                    colInfo = dsInfo.GetColInfo(icol);
                }
                else
                {
                    return null;
                }
            }

            if (colInfo is null)
            {
                return null;
            }

            var row = dataSet.FindRowByRowID(rid);
            if (row is null)
            {
                return null;
            }

            AlfaDataSetCellInfo cellInfo = GetWebCellInfo(dataSet.Info, row, colInfo);

            var aValue = row[colInfo.ColIndex];
            AlfaValue newValue = AlfaValue.MakeValue(aValue.Type);

            var range = cellInfo.Range;

            var (failMessage, selectedIndexes) = genericInlineEditHelper.Value.SetNewValueFromClientData(jTok, extractorHelper, aValue, newValue, range, cellInfo.ChoicePresentationStyle, () => colInfo.QueryProperty?.IsNullableProperty(ms) == true);

            if (aValue.Type == AlfaValueType.RichText && cellInfo.RichTextSupport && string.IsNullOrEmpty(failMessage))
            {
                AlfaTextValue arv = (AlfaTextValue)newValue;

                if (!string.IsNullOrEmpty(arv.Datum))
                {
                    var validatedHtmlEntity = HtmlContentValidator.ValidateRichTextHtmlFragmentWithUserFriendlyExceptionMessage(arv.Datum, ms.ViewManager);

                    arv.Set(validatedHtmlEntity.ClearText);
                    arv.PutRichTextTrValue(validatedHtmlEntity.Html, ms.CurrentCulture.LCID, ms.MultiCultureManager.DefaultOrConfigCultureCode);
                }
                else
                {
                    arv.Clear();
                }
            }

            if (!string.IsNullOrEmpty(failMessage))
            {
                failMessage += Environment.NewLine + $"At row ID {rid}, column {colInfo.ShowName}.";
            }

            // The same token is read for select-all and selected row IDs, so per-cell entries can
            // carry their own bulk scope.
            var moreRowsToBeChanged = GetAdditionalRowsToApplyUpdate(rid, jTok);

            return new CellUpdateInfo(row, cellInfo, newValue, selectedIndexes, moreRowsToBeChanged, false) { FailedMessage = failMessage };
        }

        /// <summary>
        /// Deferred: yields the source update first, then an update for each other listed RowID
        /// that still resolves to a row. Each shares the source's value and range indices and
        /// carries no further rows.
        /// </summary>
        private IEnumerable<CellUpdateInfo> ExpandBulkUpdateInfo(CellUpdateInfo src)
        {
            yield return src;

            var srcRowId = src.Row.RowID;
            var dsInfo = this.dataSet.Info;
            var colInfo = dsInfo.GetColInfo(src.CellInfo.Col);

            foreach (var rowId in src.ApplyAlsoToRowIds.Where(rowId => rowId != srcRowId))
            {
                var row = dataSet.FindRowByRowID(rowId);

                if (row is not null)
                {
                    var cellInfo = GetWebCellInfo(dsInfo, row, colInfo);

                    var sharedValueCellUpdateInfo = new CellUpdateInfo(row, cellInfo, src.NewValue, src.RangeSelectedindices, null, false);
                    yield return sharedValueCellUpdateInfo;
                }
            }
        }

        /// <summary>
        /// The IDs are RowIDs. SelectedRow ends as the index of the last one found, and the pager
        /// follows it. The settings are saved afterwards.
        /// </summary>
        public void SetClientSelection(AlfaPresentationManager aPm, List<int> selIndices)
        {
            this.ClearSelect();
            if (selIndices.Count > 0)
            {
                for (int i = 0; i < selIndices.Count; ++i)
                {
                    int rowId = selIndices[i];
                    AlfaDataSetRow row = this.DataSet.FindRowByRowID(rowId);
                    if (row != null)
                    {
                        row.IsSelected = true;
                        this.SelectedRow = this.DataSet.Rows.IndexOfObject(row);
                    }
                }

                this.SetCurrentPageByRowNuber(this.SelectedRow);
            }

            this.OnSelectionCommited();

            this.SaveSettings(aPm);
        }
        /// <summary>
        /// In inline edit mode the pager stays on page 0 whatever row is asked for, and 0 is
        /// returned.
        /// </summary>
        public override int SetCurrentPageByRowNuber(int iRow)
        {
            int cp = 0;
            if (this.bInlineEdit)
            {
                this.Pager.CurrentPage = cp;
            }
            else
            {
                cp = base.SetCurrentPageByRowNuber(iRow);
            }

            return cp;
        }
        /// <summary>
        /// Skipped for empty data, and inside a modal dialog that has a parent selector, so
        /// selector use does not overwrite the grid's stored settings.
        /// </summary>
        public void SaveSettings(AlfaPresentationManager aPm)
        {
            if (AlfaDataSet.IsNullOrEmpty(this.DataSet))
            {
                return;
            }

            if (aPm.ModalLevel != 0 && this.GetParentSelector() is not null)
            {
                return;
            }

            SaveRunTimeSettings();
        }

        /// <summary>
        /// While the preselection has fewer than 10 entries, each row's translated text is added
        /// when it fits the pattern, or always when no pattern is set. Empty texts are only noted.
        /// Once 10 entries exist, scanning continues only to find one fitting empty value, stopping
        /// at the first. A noted empty value is added last as "".
        /// </summary>
        public static void UpdateFilterPreselection(PageableDataSetBasedPO presDs, InplaceColumnFilter aFilter)
        {
            AlfaDataSet ds = presDs.DataSet;
            var isFilterPatternDefined = !string.IsNullOrEmpty(aFilter.Pattern);

            bool emptyValueFound = false;
            for (int i = 0; i < ds.Count; i++)
            {
                string strVal = ds[i].Values[aFilter.ColIndex].ToTranslatedString();
                if (aFilter.PreSelection.Count < 10)
                {
                    bool canAdd = false;
                    if (isFilterPatternDefined)
                    {
                        canAdd = aFilter.FitsPatterrn(strVal);
                    }
                    else
                    {
                        canAdd = true;
                    }

                    if (canAdd)
                    {
                        if (string.IsNullOrEmpty(strVal))
                        {
                            emptyValueFound = true;
                        }
                        else
                        {
                            aFilter.AddToPreselection(strVal);
                        }
                    }
                }
                else
                {
                    if (!emptyValueFound && string.IsNullOrEmpty(strVal) && aFilter.FitsPatterrn(strVal))
                    {
                        emptyValueFound = true;
                        break;
                    }
                }
            }
            if (emptyValueFound)
            {
                aFilter.AddToPreselection("");
            }
        }

        /// <summary>
        /// Returns null for a row without a reference; otherwise the event becomes a navigation to
        /// that reference.
        /// </summary>
        private PresentationEvent HandleRowNavigationEvent(PresentationEvent ev, AlfaPresentationManager pm, AlfaDataSetRow row)
        {
            AlfaReference selectedReference = row.Reference;
            if (AlfaReference.IsNullOrEmpty(selectedReference))
            {
                return null;
            }
            MakeNavigateToReferenceEvent(ev, selectedReference);
            return ev;
        }

        /// <summary>
        /// The payload's "col" indexes Info.Columns and is mapped to the data column index, and
        /// "row" is a RowID. Cells without link or make-reference filters navigate only for a
        /// defined URL value. Link filters branch on their link type, and make-reference filters
        /// navigate to the reference picked from the cell's tag array. A null result means nothing
        /// to navigate.
        /// </summary>
        public PresentationEvent HandleDataSetCellNavigation(PresentationEvent ev, AlfaPresentationManager pm)
        {
            AlfaDataSetRow row = GetCellNavigationEventRow(ev, this.DataSet);

            var cp = ev.EventPayload;

            var colInd = int.Parse((string)cp["col"]);

            var elementInd = (int?)cp["elementIndex"];

            if (this.DataSet.Info is not null)
            {
                colInd = this.DataSet.Info.Columns[colInd].ColIndex;
            }

            AlfaDataSetCellInfo cellInfo = row.GetCellInfo(colInd);

            if (cellInfo is null || cellInfo.MakeRefValueFilter is null && cellInfo.LinkFilter is null)
            {
                AlfaValue value = row.Values[colInd];

                if (value is not null && value is AlfaUrlValue uv && value.Defined())
                {
                    string reference = uv.Datum.Link;

                    this.MakeNavigateExternalLink(ev, reference);
                    return ev;
                }

                return null;
            }
            else if (cellInfo?.LinkFilter is not null)
            {
                AlfaReference aRef = row.Reference;

                var lType = cellInfo.LinkFilter.LinkType;

                switch (lType)
                {
                    // Only a cell whose reference belongs to the "ALFA_IDOCUMENT" class becomes a
                    // download action; any other case leaves the switch and returns null.
                    case AlfaViewType.IDocument:
                        AlfaClass idocClass = ms.FindClassByName("ALFA_IDOCUMENT");

                        if (idocClass is not null && !AlfaReference.IsNullOrEmpty(cellInfo.Reference) && cellInfo.Reference.ClassId == idocClass.Id)
                        {
                            ev.Type = PresentationEventType.Action;
                            ev.SubType = ButtonOperation.Navigate;
                            ev.ActionInfo = new AlfaActionInfo("DownloadIDoc", ButtonOperation.Navigate);
                            ev.ActionInfo.Reference = cellInfo.Reference;

                            return ev;
                        }

                        break;

                    // A defined URL value wins. Otherwise the filter argument must parse as an
                    // absolute URI, and an invalid one returns null.
                    case AlfaViewType.Url:
                        AlfaValue cv = row.Values[colInd];

                        if (cv is not null && cv is AlfaUrlValue av)
                        {
                            if (av is not null && cv.Defined())
                            {
                                string reference = av.Datum.Link;
                                this.MakeNavigateExternalLink(ev, reference);
                                return ev;
                            }
                        }
                        else if (!string.IsNullOrEmpty(cellInfo.LinkFilter.Arg))
                        {
                            try
                            {
                                Uri uri = new Uri(cellInfo.LinkFilter.Arg);
                                var uriString = uri.ToString();
                                this.MakeNavigateExternalLink(ev, uriString);
                                return ev;
                            }
                            catch(Exception)
                            {
                                break;
                            }
                        }

                        return null;

                    case AlfaViewType.ObjectView:
                    case AlfaViewType.GraphicView:
                    case AlfaViewType.Report:
                    case AlfaViewType.DataWorkbench:
                        {
                            // elementInd chooses which of several references the cell holds, and
                            // the same index picks the view from an argument split on "___".
                            // "A___B___C" with index 2 gives "C", while index 0 or none keeps the
                            // whole argument.
                            aRef = cellInfo.GetReferenceFromTagArray(elementInd, true);

                            string viewName = cellInfo.LinkFilter.Arg;

                            int dataInd = elementInd.GetValueOrDefault(-1);

                            if(dataInd > 0)
                            {
                                var strings = new AlfaStrArray(viewName, "___");
                                if(strings.Count > dataInd)
                                {
                                    viewName = strings[dataInd];
                                }
                            }

                            AlfaObjectDef.ParseViewLink(ref viewName);

                            if (cellInfo.LinkFilter.LinkType == AlfaViewType.ObjectView)
                            {
                                ev.Type = PresentationEventType.Navigate_OpenObjectView;
                            }
                            else if (cellInfo.LinkFilter.LinkType == AlfaViewType.GraphicView)
                            {
                                ev.Type = PresentationEventType.Navigate_OpenGraphicView;
                            }
                            else if (cellInfo.LinkFilter.LinkType == AlfaViewType.Report)
                            {
                                ev.Type = PresentationEventType.Navigate_OpenReportView;
                            }
                            else if (cellInfo.LinkFilter.LinkType == AlfaViewType.DataWorkbench)
                            {
                                ev.Type = PresentationEventType.Navigate_OpenDataWorkbench;
                            }
                            else if (cellInfo.LinkFilter.LinkType == AlfaViewType.GuidedDataView)
                            {
                                ev.Type = PresentationEventType.Navigate_OpenGuidedDataView;
                            }

                            ev.HtmlOperation = new AlfaHtmlOperation { Type = ev.Type };

                            // Only object views, reports and guided data views target the
                            // reference directly.
                            if (!AlfaReference.IsNullOrEmpty(aRef))
                            {
                                if (cellInfo.LinkFilter.LinkType == AlfaViewType.ObjectView || cellInfo.LinkFilter.LinkType == AlfaViewType.Report || cellInfo.LinkFilter.LinkType == AlfaViewType.GuidedDataView)
                                {
                                    ev.HtmlOperation.Target = aRef.ToString();
                                }
                            }

                            // For graphic views with the "NAVIGATETORESOLUTION" filter, the
                            // reference is the target unless the data holds "UseBaseObject:" with
                            // a value that does not parse as true, such as "UseBaseObject:no".
                            if (!AlfaReference.IsNullOrEmpty(aRef) && cellInfo.LinkFilter.Name == "NAVIGATETORESOLUTION" && cellInfo.LinkFilter.LinkType == AlfaViewType.GraphicView)
                            {
                                bool useBaseObj = true;
                                if (!String.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                                {
                                    var strArr = new AlfaStrArray(cellInfo.LinkFilter.Data, "|");
                                    for (int i = 0; i < strArr.Count; i++)
                                    {
                                        var strArr2 = new AlfaStrArray(strArr[i], ":");
                                        if (strArr2.Count == 2)
                                        {
                                            if (strArr2[0] == "UseBaseObject")
                                                Boolean.TryParse(strArr2[1], out useBaseObj);
                                        }
                                    }
                                }
                                if (useBaseObj == true)
                                    ev.HtmlOperation.Target = aRef.ToString();
                            }

                            // The filter's data, or else the cell's data, is read as "key:value"
                            // pairs separated by "|".
                            // "argselectedbuttonkey:B1|argtargetpropertieskey:P" produces those
                            // two pairs as ContextArgs, and nothing is passed without the button
                            // key.
                            string data = cellInfo.LinkFilter.Data;
                            if (string.IsNullOrEmpty(data))
                            {
                                data = cellInfo.Data;
                            }

                            if (!string.IsNullOrEmpty(data))
                            {
                                var navigateSelectedButtonKey = "";
                                var navigateTargetPropertiesKey = "";
                                var strArr = new AlfaStrArray(data, "|");
                                for (int i = 0; i < strArr.Count; i++)
                                {
                                    var strArr2 = new AlfaStrArray(strArr[i], ":");
                                    if (strArr2.Count == 2)
                                    {
                                        if (strArr2[0] == "argselectedbuttonkey")
                                        {
                                            navigateSelectedButtonKey = strArr2[1];
                                        }
                                        else if (strArr2[0] == "argtargetpropertieskey")
                                        {
                                            navigateTargetPropertiesKey = strArr2[1];
                                        }
                                    }
                                }

                                if (!String.IsNullOrEmpty(navigateSelectedButtonKey))
                                {
                                    ev.HtmlOperation.ContextArgs = $"argselectedbuttonkey:{navigateSelectedButtonKey}|argtargetpropertieskey:{navigateTargetPropertiesKey}";
                                }
                            }

                            AlfaActionInfo actionInfo = new AlfaActionInfo("DSCellNavigation", ButtonOperation.Navigate);
                            actionInfo.View = cellInfo.LinkFilter.Arg;
                            actionInfo.Reference = aRef;
                            ev.ActionInfo = actionInfo;
                            // The same filter data is also read as a comma-separated list of
                            // column names. Each defined value becomes a "@name" local variable,
                            // and "@COLUMN" holds the clicked column's name.
                            if (!String.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                            {
                                actionInfo.LocalVars["@COLUMN"] = this.DataSet.Columns[colInd];
                                AlfaStrArray cols = new AlfaStrArray(cellInfo.LinkFilter.Data, ',');
                                for (int i = 0; i < cols.Count; ++i)
                                {
                                    colInd = this.DataSet.GetColIndex(cols[i]);
                                    if (colInd != -1)
                                    {
                                        AlfaValue value = row[colInd];
                                        if (!AlfaValue.IsNullOrEmpty(value))
                                        {
                                            actionInfo.LocalVars["@" + cols[i]] = value.ToString();
                                        }
                                    }
                                }
                            }

                            ev.HtmlOperation.View = viewName;

                            // The payload's "keys" decide whether the target opens in a new tab.
                            if (ev.SetEventTab((string)ev.EventPayload["keys"]) == NavigationTargetOptions.NewTab)
                            {
                                ev.HtmlOperation.NewTab = 1;
                            }
                            return ev;
                        }
                    case AlfaViewType.EmbeddedDialog:
                        {
                            // "NAVIGATETORESOLUTION" swaps the row's reference for the one at the
                            // element index.
                            AlfaReference sel = row.Reference;
                            if (cellInfo.LinkFilter.Name == "NAVIGATETORESOLUTION")
                            {
                                sel = cellInfo.GetReferenceFromTagArray(elementInd, true);
                            }

                            AlfaPresentationObject.CreateEditEvent(ms, ev, "dseditlink", cellInfo.LinkFilter.Arg, sel, true);
                            ev.CurrentObject = this;
                            
                            if (!string.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                            {
                                var stepPageArgs = AlfaDsFilter.GetStepPageArgsForEditLink(cellInfo.LinkFilter.Data);
                                // Page numbers in the link data are 1-based and stored 0-based, so
                                // page 3 becomes "2".
                                if (stepPageArgs.Item2 >= 1)
                                {
                                    this.LocalVars["localvarscurrentpagekey"] = (stepPageArgs.Item2 - 1).ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            return ev;
                        }
                    case AlfaViewType.Wizard:
                        {
                            // Same reference choice as for embedded dialogs, but the step key and
                            // the 0-based page go to Globals.
                            AlfaReference sel = row.Reference;
                            if (cellInfo.LinkFilter.Name == "NAVIGATETORESOLUTION")
                            {
                                sel = cellInfo.GetReferenceFromTagArray(elementInd, true);
                            }

                            AlfaPresentationObject.CreateWizardEvent(ms, ev, "dseditlink", cellInfo.LinkFilter.Arg, sel, true);
                            ev.CurrentObject = this;
                            
                            if (!string.IsNullOrEmpty(cellInfo.LinkFilter.Data))
                            {
                                var stepPageArgs = AlfaDsFilter.GetStepPageArgsForEditLink(cellInfo.LinkFilter.Data);
                                if (!string.IsNullOrEmpty(stepPageArgs.Item1))
                                {
                                    this.Globals["LocalVarsCurrentStepKey"] = stepPageArgs.Item1;
                                }
                                if (stepPageArgs.Item2 >= 1)
                                {
                                    this.Globals["localvarscurrentpagekey"] = (stepPageArgs.Item2 - 1).ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            return ev;
                        }
                }
            }
            else if (cellInfo?.MakeRefValueFilter is not null)
            {
                AlfaReference aRef = cellInfo.GetReferenceFromTagArray(elementInd, true);

                MakeNavigateToReferenceEvent(ev, aRef);
                return ev;
            }

            return null;
        }

        /// <summary>
        /// A payload without "col" means the whole row was clicked.
        /// </summary>
        public static bool IsRowNavigationEvent(PresentationEvent ev)
        {
            return string.IsNullOrEmpty((string)ev.EventPayload["col"]);
        }

        [return: MaybeNull]
        public static AlfaDataSetRow GetCellNavigationEventRow(PresentationEvent ev, AlfaDataSet ds)
        {
            if (ds is null)
            {
                return null;
            }

            AlfaDataSetRow row = null;
            string rowS = (string)ev.EventPayload["row"];
            if (!string.IsNullOrEmpty(rowS))
            {
                int rowId = int.Parse(rowS);
                row = ds.FindRowByRowID(rowId);
            }

            return row;
        }

        /// <summary>
        /// In a data workbench the view owns the client-side settings, except in the data quality
        /// perspective, where this object keeps them.
        /// </summary>
        private AlfaPresentationObject GetClientSideSettingsOwner()
        {
            AlfaPresentationObject owner = this;

            if (View.IsDataWorkbench)
            {
                var dataWorkbench = View.Tag as AlfaDataWorkbench;

                if (dataWorkbench?.CurrentPerspective is DataWorkbenchDataQualityDef)
                {
                    owner = this;
                }
                else
                {
                    owner = this.View;
                }
            }

            return owner;
        }

        /// <summary>
        /// In Server mode the selection is recomputed from every row, including rows inside
        /// collapsed parents, and is null rather than empty when nothing is selected.
        /// </summary>
        public DatasetClientSideStateInternal GetDatasetStateObjectForClientSide()
        {
            var state = this.ClientSideSettingsManager.GetClientSideState(this.ms.DataCulture);

            if (state is not null && this.DataProvidingMode == DataFeedMode.Server && dataSet is not null)
            {
                var selectedRows = dataSet
                    .TraverseAllRows()
                    .Where(row => row.IsSelected)
                    .Select(row => row.RowID.ToString(CultureInfo.InvariantCulture))
                    .ToArray();
                state.SelectedRowKeys = selectedRows.Length > 0 ? selectedRows : null;
            }

            return state;
        }

        /// <summary>
        /// Raised by ClearSelect, both SetSelection overloads and SaveDatasetStateForClientSide
        /// with the references selected afterwards.
        /// </summary>
        internal event EventHandler<SelectionChangedEventArgs> NotifySelectionChanges;

        internal class SelectionChangedEventArgs : EventArgs
        {
            internal ICollection<AlfaReference> SelectedReferences { get; }

            internal SelectionChangedEventArgs(ICollection<AlfaReference> selectedReferences)
            {
                this.SelectedReferences = selectedReferences;
            }
        }

        /// <summary>
        /// Throws when the payload has no state. In Server mode the filter is evaluated here, and
        /// select-all becomes every filtered RowID minus deselected ones. With data present, the
        /// stored filtered references, the expansion and the row selection are synced to the state,
        /// and the focused cell is restored. The state then goes to Tag and the manager, and
        /// toolbar and caption bar models are added to the response.
        /// </summary>
        public void SaveDatasetStateForClientSide(
            PresentationEvent ev,
            PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionBarFactory
        )
        {
            var state = ev.EventPayload["state"]?.ToObject<DatasetClientSideState>();

            if (state is null)
            {
                throw new InvalidOperationException("Client side state is null while saving");
            }

            var prevState = ClientSideSettingsManager.GetClientSideState(ms.DataCulture);

            var selectAll = state.IsSelectAll;
            var selectedReferences = new HashSet<AlfaReference>();

            if (this.DataProvidingMode == DataFeedMode.Server)
            {
                var refs = ms.ServiceProvider.GetRequiredService<DataShapingHelper>()
                             .GetFilteredDataRowReferences(state.FilterValue, dataSet, ms);

                selectedReferences = refs != null ? refs.ToHashSet() : new HashSet<AlfaReference>();

                if (selectAll == true)
                {
                    var selRowIds = dataSet.GetAllRowIdsByRef(selectedReferences);
                    if (state.DeSelectedRows.Any())
                    {
                        selRowIds = selRowIds.Except(state.DeSelectedRows).ToArray();
                    }

                    state.SelectedRowKeys = selRowIds;
                }
            }

            var stateo = DatasetClientSideStateHelper.FromClientState(state);

            if (!AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                stateo.UICulture = this.ms.DataCulture;
                if (this.DataProvidingMode == DataFeedMode.Client)
                {
                    // In Client mode with a filter applied, the stored filtered references are
                    // those of the rows whose IDs came as selected keys.
                    if (stateo.IsFilterApplied)
                    {
                        var rowids = (state.SelectedRowKeys ?? Enumerable.Empty<string>()).Select(int.Parse).ToHashSet();

                        var selRefs = dataSet
                            .TraverseAllRows()
                            .Where(row => rowids.Contains(row.RowID))
                            .Select(row => row.Reference);

                        stateo.FilteredRefs = selRefs.ToHashSet();
                    }
                    else
                    {
                        stateo.FilteredRefs = null;
                    }
                }
                else 
                {
                    // In Server mode the previous filtered references are kept unless the new
                    // filter produced a non-empty set of a different size.
                    stateo.FilteredRefs = prevState?.FilteredRefs;

                    if (prevState is not null && selectedReferences is not null && selectedReferences.Any() &&
                        selectedReferences.Count != prevState.FilteredRefs?.Count)
                    {
                        stateo.FilteredRefs = selectedReferences;
                    }
                }

                // Rows expanded in the state are expanded, and rows currently expanded but absent
                // from the state are collapsed.
                var expRowIdHashset = dataSet.Rows.Where(row => row.IsExpanded).Select(row => row.RowID).ToHashSet();

                var curStaterowIds = ((IEnumerable<string>)stateo.ExpandedRowKeys ?? Enumerable.Empty<string>()).Select(int.Parse).ToHashSet();

                foreach (var rid in curStaterowIds)
                {
                    var ind = dataSet.FindRowIndexByRowId(rid);

                    if (ind >= 0)
                    {
                        dataSet.ExpandRow(ind);
                    }
                }

                foreach (var rid in expRowIdHashset.Except(curStaterowIds))
                {
                    var ind = dataSet.FindRowIndexByRowId(rid);
                    if (ind >= 0)
                    {
                        dataSet.CollapseRow(ind);
                    }
                }

                var rowIdsHashset = ((IEnumerable<string>)stateo.SelectedRowKeys ?? Enumerable.Empty<string>()).Select(int.Parse).ToHashSet();

                SaveDataWorkbenchSelectedIndexes(dataSet, rowIdsHashset);

                // The focus given by the client state takes priority over the data set's first
                // selected cell.
                int prevSelRow = -1;
                int prevSelColumn = -1;
                if (dataSet.SelectedCells != null && dataSet.SelectedCells.Length > 0)
                {
                    prevSelColumn = dataSet.SelectedCells[0].X;
                    prevSelRow = dataSet.SelectedCells[0].Y;
                }

                if (!string.IsNullOrEmpty(stateo.FocusedColRuntimeId) && !string.IsNullOrEmpty(stateo.FocusedRowKey))
                {
                    prevSelRow = dataSet.FindRowIndexByRowId(int.Parse(stateo.FocusedRowKey));

                    prevSelColumn = dataSet.Info?.FindColumnById(stateo.FocusedColRuntimeId)?.ColIndex ?? -1;
                }

                // ClearSelect resets iSelectedRow, and SelectedRow then ends as the index of the
                // last row selected in the loop.
                this.ClearSelect();
                var selectedRefs = new HashSet<AlfaReference>();
                foreach (var row in rowIdsHashset
                    .Select(rid => dataSet.FindRowByRowID(rid))
                    .Where(r => r is not null))
                {
                    row.IsSelected = true;
                    this.SelectedRow = this.DataSet.Rows.IndexOfObject(row);
                    selectedRefs.Add(row.Reference);
                }

                this.NotifySelectionChanges?.Invoke(
                    this,
                    new SelectionChangedEventArgs(selectedRefs)
                );

                if (prevSelRow > -1 && prevSelColumn > -1)
                {
                    dataSet.SelectCell(prevSelRow, prevSelColumn, true);
                }

                // A parent selector receives the new selection so both stay in step.
                var prs = GetParentSelector();
                if (prs is not null)
                {
                    prs.SetSelection(dataSet.GetSelection());
                }

                OnSelectionCommited();
            }
            else if (DataProvidingMode == DataFeedMode.Client)
            {
                stateo.FilteredRefs = null;
            }

            this.Tag = stateo;

            this.ClientSideSettingsManager.SaveClientSideState(stateo);
            var toolbarState = toolbarFactory.CreateToolbarState(this);
            ev.ResponseParts.Add(toolbarState);
            RefreshDWCaptionBarMessage(ev, captionBarFactory, stateo, selectedReferences.Count);
            this.NewReferences.Clear();
        }

        /// <summary>
        /// Only for non-embedded data workbench views whose Tag is not the workbench itself. RowIDs
        /// are turned into row indices, keeping only those where the row found carries that ID.
        /// Indices and references are stored, the DataSet perspective records the references as a
        /// comma string, and the usage is updated. An empty selection clears everything, with the
        /// usage updated only when the perspective held references.
        /// </summary>
        private void SaveDataWorkbenchSelectedIndexes(AlfaDataSet dataSet, HashSet<int> selectedRowIds)
        {
            if (View.IsDataWorkbench && !(View.Tag is AlfaDataWorkbench) && View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded)
            {
                var dw = this.View.ViewDef.OwnerTag as AlfaDataWorkbench;
                if (dw is null)
                {
                    return;
                }

                if (selectedRowIds.Count > 0)
                {
                    AlfaIntArray selIndex = new AlfaIntArray();
                    AlfaRefArray selReference = new AlfaRefArray();
                    foreach (int rid in selectedRowIds)
                    {
                        int index = dataSet.FindRowIndexByRowId(rid);
                        if (index >= 0 && dataSet[index].RowID == rid)
                        {
                            selIndex.Add(index);
                            selReference.Add(dataSet[index].Reference);
                        }
                    }

                    ms.RuntimeDataWorkbenchManager.SaveSelectedIndexes(dw.Def, selIndex);
                    ms.RuntimeDataWorkbenchManager.SaveSelectedRefs(dw.Def, selReference);
                    var perspective = dw.GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
                    if (perspective is not null)
                    {
                        perspective.SelectedReferences = selReference.ToCommaString();
                        ms.RuntimeDataWorkbenchManager.UpdateUsage(dw.Def.Reference, dw.Def.Name, this.ms.User.Reference, dw.Cnfg, false, dw.Def.ConfigName, dw.PersistChanges);
                    }
                }
                else
                {
                    ms.RuntimeDataWorkbenchManager.ClearSelectedRefs(dw.Def);
                    ms.RuntimeDataWorkbenchManager.ClearSelectedIndexes(dw.Def);

                    var perspective = dw.GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet);
                    if (perspective is not null && !string.IsNullOrEmpty(perspective.SelectedReferences))
                    {
                        perspective.SelectedReferences = null;
                        ms.RuntimeDataWorkbenchManager.UpdateUsage(dw.Def.Reference, dw.Def.Name, this.ms.User.Reference, dw.Cnfg, false, dw.Def.ConfigName, dw.PersistChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Only Info or unset caption bar types get a message. The row count comes from the data
        /// quality perspective's secondary or main references, or from the applied filter. In
        /// Server mode that is the count passed in, and in Client mode the filtered references when
        /// there are any. Otherwise it is the data set's Count. The selection count follows after
        /// five spaces, for example rows 120 and selected 3. Hierarchical DataSet perspectives get
        /// an empty message, and errors are only logged.
        /// </summary>
        private void RefreshDWCaptionBarMessage(PresentationEvent ev, PresentationObjectCaptionbarModelFactory captionBarFactory, DatasetClientSideStateInternal clientState, int onDemandFilteredRefCount)
        {
            try
            {
                var captionState = captionBarFactory.CreateCaptionBarState(this);

                if (string.IsNullOrEmpty(captionState.CaptionBarType) || captionState.CaptionBarType == CaptionBarType.Info.ToString())
                {
                    string masterLabel = Tr.Translate(AlfaInfo.Rows.GetDescription());
                    string label = Tr.Translate(AlfaInfo.Rows_Selected.GetDescription());
                    var selCount = this.dataSet is not null ? this.dataSet.SelectedIndexes.Count : 0;
                    int rowsCount = 0;
                    bool rowsCountedByPerspective = false;

                    if (this.View is not null && this.View.ViewDef is not null)
                    {
                        var dw = this.View.ViewDef.OwnerTag as AlfaDataWorkbench;

                        if (dw is not null && dw is not null)
                        {
                            if (dw.CurrentPerspective is DataWorkbenchDataQualityDef)
                            {
                                rowsCount = dw.SecondaryRefs is not null ? dw.SecondaryRefs.Count : dw.MainRefs.Count;
                                rowsCountedByPerspective = true;
                            }
                        }
                    }

                    if (!rowsCountedByPerspective)
                    {
                        if (clientState is not null && clientState.IsFilterApplied)
                        {
                            if (this.DataProvidingMode == DataFeedMode.Server)
                            {
                                rowsCount = onDemandFilteredRefCount;
                            }
                            else
                            {
                                var filteredRefsCount = clientState.FilteredRefs?.Count ?? 0;
                                if (filteredRefsCount > 0)
                                {
                                    rowsCount = filteredRefsCount;
                                }
                            }
                        }
                        else if (this.dataSet is not null)
                        {
                            rowsCount = this.dataSet.Count;
                        }
                    }

                    string msg = string.Format(masterLabel, rowsCount);

                    if (selCount > 0)
                    {
                        msg += "     " + string.Format(label, selCount);
                    }

                    if (View is not null && View.ViewDef is not null)
                    {
                        var dw = this.View.ViewDef.OwnerTag as AlfaDataWorkbench;
                        if (dw is not null && dw is not null)
                        {
                            // Hide DataSet::n Rows for hierarchical RddeDatasets
                            if (dw.CurrentPerspective is DataWorkbenchDataSetDef && dw.Def.IsHierarchical)
                            {
                                msg = "";
                            }
                        }
                    }

                    captionState.CaptionBarMessage = msg;
                    captionState.Hint = msg;
                    ev.ResponseParts.Add(captionState);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
        }

        public bool SaveChangedData(PresentationEvent ev, IUploadDownloadFileStorageProvider storageProvider)
        {
            return SaveChangedDataImpl(ev.EventPayload["data"], ev, storageProvider);
        }

        /// <summary>
        /// Returns false when a confirmation is needed or the bulk dialog takes over; otherwise it
        /// runs the master property change.
        /// </summary>
        private bool SaveChangedDataImpl(JToken data, PresentationEvent ev, IUploadDownloadFileStorageProvider storageProvider)
        {
            if (!PutControlValuesImpl(data, ev, storageProvider, true))
            {
                return false;
            }

            return this.ExecuteMasterPropertyValueChanged(ev);
        }

        /// <summary>
        /// Uses the event's action info or creates a Submit action without rescan. If the handler
        /// fails or leaves an error message, the event becomes an error display with a validation
        /// result, the message is cleared, and a rescan is requested. The method returns true on
        /// both paths, so callers see failure only through the rewritten event.
        /// </summary>
        private bool ExecuteMasterPropertyValueChanged(PresentationEvent ev)
        {
            AlfaActionInfo actionInfo = ev.ActionInfo ?? (ev.ActionInfo = new AlfaActionInfo(SubmitActionName, ButtonOperation.DataGridSubmit) { RescanAfterExecution = false });
            bool success = false;

            if (this.OnMasterPropertyValueChanged(actionInfo) && string.IsNullOrWhiteSpace(this.ErrorState.Message))
            {
                if (actionInfo.RescanAfterExecution)
                {
                    this.RescanObject();
                }

                success = true;
            }
            else
            {
                ev.Type = PresentationEventType.ExceptionMessage_Show;
                ev.SubType = ButtonOperation.Message;
                ev.EventMessage = new EventMessage(this.ErrorState.Message, MessageType.Error);
                var validationResult = new ValidationResultModel()
                {
                    Id = this.id,
                    IsValid = false,
                    ValidationErrorMessage = this.ErrorState.Message,
                };
                ev.ResponseParts.Add(validationResult);
                this.ErrorState.Message = string.Empty;
                ev.NeedRescan = true;

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Each row touched by the latest updates is reported once, by RowID. Responses to anything
        /// other than a Start event are marked out of band.
        /// </summary>
        public void GetPresentationUpdateModel(PresentationEvent ev, bool bForceReload, IServiceProvider serviceProvider)
        {
            ICollection<AlfaDataSetRow> updatedRows = (this.LatestUpdateInfo ?? Array.Empty<CellUpdateInfo>())
                .Select((cui) => cui.Row)
                .DistinctBy(row => row.RowID)
                .ToArray();

            var modelFactory = serviceProvider.GetRequiredService<PresentationDatasetModelFactory>();

            bool isOutOfBand = ev.Type is not PresentationEventType.Start;

            var response = modelFactory.CreateDataSavingResultModel(this.control, true, updatedRows, bForceReload, this.DataSet.IsTree);

            response.IsOutOfBand = isOutOfBand;

            ev.ResponseParts.Add(response);
        }

        /// <summary>
        /// Adds nothing unless "rowId" resolves to a row and "colName" to a column; a null model
        /// from the factory is replaced by the empty response.
        /// </summary>
        public void GetEditData(PresentationEvent ev, PresentationDatasetModelFactory modelFactory)
        {
            JObject cp = ev.EventPayload;
            int? row = (int?)cp["rowId"];
            if (!row.HasValue)
            {
                return;
            }

            AlfaDataSetRow dRow = this.dataSet.FindRowByRowID(row.Value);
            if (dRow is null)
            {
                return;
            }

            string colName = (string)cp["colName"];
            if (colName is null || dataSet.Info is null)
            {
                return;
            }

            AlfaDataSetColInfo colInfo = this.dataSet.Info.FindColumnById(colName);

            if (colInfo is null)
            {
                return;
            }

            var cellInfo = GetWebCellInfo(this.dataSet.Info, dRow, colInfo);

            if(cellInfo is null)
            {
                return;
            }

            var response = modelFactory.CreateCurrentCellResponse(cellInfo.Range, dRow.Values[colInfo.ColIndex], cellInfo, colInfo) ?? EmptyResponseModel.Default;
            ev.ResponseParts.Add(response);
        }

        /// <summary>
        /// Node of a tree of ancestor paths: Pos maps a child row's RowID to its position in
        /// SubRows.
        /// </summary>
        private class RowPos
        {
            internal AlfaDataSetRow Row { get; set; }

            internal Dictionary<int, int> Pos { get; set; }

            internal List<RowPos> SubRows { get; set; }
        }

        /// <summary>
        /// For each row, collects its ancestors nearest first and walks them from the root, reusing
        /// nodes found through Pos and creating the missing ones together with all deeper
        /// ancestors. A row with parent B under root A yields A then B; the row itself is never
        /// added.
        /// </summary>
        private void MakeRowPos(RowPos rp, IEnumerable<AlfaDataSetRow> source)
        {
            foreach (AlfaDataSetRow row in source)
            {
                List<AlfaDataSetRow> path = new List<AlfaDataSetRow>();
                AlfaDataSetRow p = row.Parent;
                var rowID = row.RowID;
                while (p is not null)
                {
                    p.Rows.FindIndex(rw => rw.RowID == rowID);
                    path.Add(p);
                    p = p.Parent;
                }


                RowPos r = rp;
                for (int k = path.Count - 1; k >= 0; k--)
                {
                    AlfaDataSetRow pathRow = path[k];

                    int pathRowInd;

                    if (r.Pos.TryGetValue(pathRow.RowID, out pathRowInd))
                    {
                        r = r.SubRows[pathRowInd];
                    }
                    else
                    {
                        RowPos rp2 = new RowPos
                        {
                            Row = pathRow,
                            Pos = new Dictionary<int, int>(),
                            SubRows = new List<RowPos>()
                        };

                        r.Pos.Add(pathRow.RowID, r.SubRows.Count);
                        r.SubRows.Add(rp2);

                        for (int h = k - 1; h >= 0; h--)
                        {
                            AlfaDataSetRow pathRow2 = path[h];
                            RowPos rp3 = new RowPos
                            {
                                Row = pathRow2,
                                Pos = new Dictionary<int, int>(),
                                SubRows = new List<RowPos>()
                            };
                            rp2.Pos.Add(pathRow2.RowID, 0);
                            rp2.SubRows.Add(rp3);
                            rp2 = rp3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows listed in the client's selected keys are passed on for expansion while the rows are
        /// enumerated. A request for a column's selector values returns those and leaves the state
        /// unchanged. Otherwise the shaped rows are prepared for editing, and their references are
        /// stored as the state's filtered references before the model starts at the requested skip.
        /// </summary>
        public virtual void HandleShapeDataRequest(PresentationEvent ev, DataShapingHelper dataShapingHelper, PresentationDatasetModelFactory factory, ValueFieldFactoryHelper valueFieldFactoryHelper)
        {
            var parameters = DataShapingParametersParser.Parse(ev.EventPayload);

            parameters.IsCaseInsensitive = true;
            parameters.BooleanConfiguration = valueFieldFactoryHelper.ConfigureBooleanShaping();

            var clientState = ClientSideSettingsManager.GetClientSideState(ms.DataCulture)
              ?? new DatasetClientSideStateInternal();

            var rowIdsToExpand = clientState.SelectedRowKeys?.Select(rowKey => int.Parse(rowKey)).ToArray();

            var shaped = dataShapingHelper.ShapeDataSet(DsIntegralTraitsCollector.EnumerateAllRows(rowIdsToExpand), dataSet, parameters, ModelSource);

            if (shaped.SelectorValues is not null)
            {
                var res = factory.CreateSelectorValuesModel(this.Control, shaped);

                ev.ResponseParts.Add(res);

                return;
            }

            var rows = shaped.Rows.ToArray();

            this.PrepareRowsChunkForEditing(rows);

            var filteredRefs = rows.Select(row => row.Reference).ToHashSet();

            clientState.FilteredRefs = filteredRefs;
            this.ClientSideSettingsManager.SaveClientSideState(clientState);

            var clientModel = factory.CreateModelForProcessedData(control, rows, shaped, dataSet, DsIntegralTraitsCollector ,parameters.Skip);

            ev.ResponseParts.Add(clientModel);
        }

        private record class RowReorderRequestData(int? insertAfterRowId, int? rowId, bool? isDropInside) { }

        /// <summary>
        /// Returns null when either RowID is missing or the moved RowID is negative. Both RowIDs
        /// are also turned into current row indices for the drop info.
        /// </summary>
        private static AlfaActionDropInfo DropInfoFromRowReorderRequest(RowReorderRequestData requestData, AlfaDataSet ds)
        {
            if (requestData == null || requestData.insertAfterRowId == null || requestData.rowId == null)
            {
                return null;
            }

            int rowIdToMove = (int)requestData.rowId;
            if (rowIdToMove < 0)
            {
                return null;
            }

            int rowIdToInsert = (int)requestData.insertAfterRowId;
            return new AlfaActionDropInfo(
                ds.FindRowIndexByRowId(rowIdToInsert),
                -1,
                ds.FindRowIndexByRowId(rowIdToMove),
                false)
            {
                RowIDToMove = rowIdToMove,
                RowIDToInsertAfter = rowIdToInsert,
                IsDroppedInside = requestData.isDropInside == true,
            };
        }

        /// <summary>
        /// Runs the reorder through ExecuteEvent in a transaction, and therefore through the
        /// "OnMoveItem" script event, then answers with a full reload model listing no updated
        /// rows.
        /// </summary>
        public void HandleRowReorderRequest(PresentationEvent ev, PresentationDatasetModelFactory factory)
        {
            var dropInfo = DropInfoFromRowReorderRequest(ev.EventPayload.ToObject<RowReorderRequestData>(), this.DataSet);

            if (dropInfo is null)
            {
                ev.ResponseParts.Add(EmptyResponseModel.Default);
                return;
            }

            var actionInfo = new AlfaActionInfo(new AlfaButton(ButtonOperation.DataWorkbenchReorderRows) { Transaction = true })
            {
                Argument = dropInfo,
            };

            ev.ActionInfo = actionInfo;

            this.ExecuteEvent(ev);

            ev.ResponseParts.Add(factory.CreateDataSavingResultModel(control, true, null, false, this.DataSet.IsTree));
        }

        /// <summary>
        /// A missing or negative level throws. Level 0 reports no expanded rows, and any other
        /// level reports every RowID in Rows after expansion.
        /// </summary>
        public void HandleExpandToLevelRequest(PresentationEvent ev, PresentationDatasetModelFactory factory)
        {
            int? level = ((JToken)ev.EventPayload).Value<int?>("level");

            if (level == null || level < 0)
            {
                throw new AlfaSolutionException(Tr.Translate("Incorrect expand to level request"));
            }

            int levelq = (int)level;

            this.SetDataSetTreeLevel(levelq);

            var expandedRowIds = this.dataSet is null || levelq == 0
                ? new HashSet<int>()
                : this.dataSet.Rows.Select(row => row.RowID).ToHashSet();

            var model = factory.CreateExpandedRowsInfoModel(expandedRowIds, this.control);
            ev.ResponseParts.Add(model);
        }

        /// <summary>
        /// A "rowId" in the payload wins over the cell navigation "row" key. The row is selected
        /// and the settings saved, and the first reference of the resulting selection is returned.
        /// </summary>
        public override (bool success, AlfaReference reference) PreprocessRedirectedToButtonEvent(PresentationEvent ev, AlfaPresentationManager pm, AlfaButton anAssociatedButton)
        {
            if (ev.EventPayload is null || AlfaDataSet.IsNullOrEmpty(this.dataSet))
            {
                return (success: false, AlfaReference.Empty);
            }

            AlfaReference selectedRef;
            var rowId = ((JToken)ev.EventPayload).Value<int?>("rowId");
            if (rowId.HasValue)
            {
                selectedRef = this.dataSet.FindRowByRowID(rowId.Value)?.Reference;
            }
            else
            {
                selectedRef = GetCellNavigationEventRow(ev, this.DataSet)?.Reference;
            }

            if (AlfaReference.IsNullOrEmpty(selectedRef))
            {
                return (success: false, AlfaReference.Empty);
            }
            
            this.SetSelection(new AlfaRefArray(selectedRef));
            this.SaveSettings(pm);

            var reference = this.GetSelection().FirstOrDefault() ?? AlfaReference.Empty;

            return (success: true, reference: reference);
        }

        [return: MaybeNull]
        public override AlfaButton GetDefaultClickNavigationButton(PresentationEvent ev)
        {
            var row = GetCellNavigationEventRow(ev, this.DataSet);

            if (row is null)
            {
                return null;
            }

            return new AlfaButton(ButtonOperation.Navigate) { Name = "Navigate" };
        }

        /// <summary>
        /// Shown by default when there is no column info; otherwise only when the info asks for it
        /// and the data set allows selection.
        /// </summary>
        public bool ShouldShowColumnForRowSelection()
        {
            var showColumn = true;

            if (this.dataSet?.Info is null)
            {
                return showColumn;
            }

            return showColumn && 
                this.dataSet.Info.ShowSelectRowColumn && 
                this.dataSet.SelectionMode is not AlfaCore.DataSetSelMode.None;
        }

        /// <summary>
        /// Inplace selector views never persist client state; other views follow the info's flag
        /// when info exists.
        /// </summary>
        public bool ShouldSaveRestoreClientSideSettings()
        {
            bool yes = !this.IsSelectorViewDataSet();

            if (this.dataSet?.Info is null)
            {
                return yes;
            }

            return yes && this.dataSet.Info.PersistClientSideState;
        }

        private bool IsSelectorViewDataSet()
        {
            return this.view is { ViewType: AlfaViewType.InplaceSelector };
        }

        /// <summary>
        /// A multi-select selector counts only when the current selector class is not among its
        /// single-selection classes.
        /// </summary>
        private bool IsMultipleSelectionSelectorViewDataSet()
        {
            if (!this.IsSelectorViewDataSet())
            {
                return false;
            }

            return this.view.SelectorInfo is not null &&
                    this.view.SelectorInfo.MultiSelect &&
                    !this.view.SelectorInfo.SingleSelectionClasses.Contains(this.SelectorClass);
        }

        /// <summary>
        /// Multiple for a multi-selection selector or when MultiSelect is set, which it is by default;
        /// otherwise the data set's own mode.
        /// </summary>
        public AlfaCore.DataSetSelMode GetSelectionMode()
        {
            var mode = AlfaCore.DataSetSelMode.None;

            if (this.IsMultipleSelectionSelectorViewDataSet() || this.MultiSelect)
            {
                mode = AlfaCore.DataSetSelMode.Multiple;
            }
            else if (this.dataSet is not null)
            {
                mode = this.dataSet.SelectionMode;
            }

            return mode;
        }

        /// <summary>
        /// Hidden without data, inside a screen selector activated by a view with Id "Selector", or
        /// when hosted by a wizard or editor. There must also be a navigate button, click
        /// navigation, or a report with in-place navigation. An "OnBeforeNavigate" script is
        /// enough. Otherwise some row's class must be a document or folder class, or have a
        /// navigation view that exists among the guided data views or object views.
        /// </summary>
        public bool ShowNavigateColumn()
        {
            var isNamedScreenSelectorEmbedding =
                this.View?.Activator is AlfaView { Id: "Selector" } &&
                this.View.ViewType == AlfaViewType.InplaceSelector;

            if (this.DataSet is null                            ||
                isNamedScreenSelectorEmbedding                  || 
                this.View.HostedByWizardOrEditor                )  
            {
                return false;
            }

            if (this.HasNavigateButton == false && this.ClickNavigationDefined == false)
            {
                var report = this.View.ViewDef.OwnerTag as AlfaReport;
                if (report is null || !report.InplaceNavigation)
                {
                    return false;
                }
            }

            AlfaPOCodeHandler handler = null;
            AlfaMethod met = null;
            bool found = false;
            this.GetCodeHandler(ref handler,ref met, "OnBeforeNavigate");

            if (handler is not null && handler.CodeExecutor is not null && met is not null && met.MethodInfo is not null)
            {
                found = true;
            }
            else
            {
                var classNames = this.dataSet
                    .GetRowReferences()
                    .Select((AlfaReference rf) => rf.ClassId)
                    .Distinct()
                    .Select((clid) => ms.FindClassById(clid))
                    .WhereNotNull()
                    .Select((cls) => cls.Name);

                foreach (var cl in classNames)
                {
                    if(cl == AlfaDocumentDesktop.DocumentClass || cl == AlfaDocumentDesktop.FolderClass)
                    {
                        found = true;
                        break;
                    }

                    (AlfaViewType viewType, string viewName) = ms.Solution.GetClassNavigationView(cl);

                    if (viewName.IsEmptyOrNull() is false)
                    {
                        if(viewType == AlfaViewType.GuidedDataView)
                        {
                            if(!ms.ViewManager.GuidedDataViews.Any(o => o.Name == viewName))
                            {
                                continue;
                            }
                            else
                            {
                                found = true;
                                break;
                            }
                        }
                        else if (ms.ViewManager.ObjectViews.Any(o => o.Name == viewName))
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// In Client mode the base class handles export. In Server mode the export payload's filter
        /// is applied to a copy, the workbench export changes are applied to it, and it replaces
        /// DataSet; the previous data set is returned.
        /// </summary>
        public override object OnBeforeExport(PresentationEvent anExportEvent)
        {
            if (this.DataProvidingMode == DataFeedMode.Client)
            {
                return base.OnBeforeExport(anExportEvent);
            }

            AlfaDataSet oldDataSet = this.DataSet;
            var filteredDs = this.ApplyClientFilteringAndSorting(anExportEvent);

            this.DataSet = this.ApplyDataWorkbenchBeforeExportChanges(filteredDs);
            return oldDataSet;
        }

        /// <summary>
        /// Returns the current data set unchanged when there is no payload, or when neither a
        /// filter nor a non-empty sort is present. Otherwise all rows, including collapsed ones,
        /// are shaped with the serialized filter, and the matching rows are added to an empty copy
        /// of the data set.
        /// </summary>
        private AlfaDataSet ApplyClientFilteringAndSorting(PresentationEvent anExportEvent)
        {
            AlfaDataSet oldDataSet = this.DataSet;

            JObject eventPayload = anExportEvent.EventPayload;
            if (eventPayload is null)
            { 
                return oldDataSet;
            }

            string serializedFilter = null;
            JToken filterToken = eventPayload["filter"];
            if(filterToken is not null)
            {
                serializedFilter = JsonUtils.SerializeObject(filterToken);
            }

            JToken sortToken = eventPayload["sort"];
            DataShapingSortInformation[] sort = null;
            if (sortToken is not null)
            {
                sort = sortToken.ToObject<DataShapingSortInformation[]>();
            }
            if(string.IsNullOrEmpty(serializedFilter) && (sort is null || sort.Length == 0))
            {
                return oldDataSet;
            }

            var booleanConfiguration = ms.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>().ConfigureBooleanShaping();
            var parameters = new DatasetDataDemandParameters { SerializedFilter = serializedFilter, BooleanConfiguration = booleanConfiguration, IsCaseInsensitive = true };

            var shaped = ms.ServiceProvider.GetRequiredService<DataShapingHelper>().ShapeDataSet(dataSet.TraverseAllRows(), dataSet, parameters, ms);

            AlfaDataSet newDataSet = oldDataSet.CreateEmptyCopy(true);

            foreach (AlfaDataSetRow row in shaped.Rows)
            {
                newDataSet.AddRow(row, false);
            }

            return newDataSet;
        }
    }
}
