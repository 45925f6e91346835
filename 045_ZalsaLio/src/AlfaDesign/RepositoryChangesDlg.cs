/*
 * Shows the differences between the local meta-model and a repository in an AlfaGrid, and runs
 * repository operations on the rows the user selects. Each find action builds a content filter
 * from the Configure Workspace checkboxes and runs the repository search on a worker task behind a
 * modal RepositoryProgress dialog. The result is stored in changeSet, and SetChanges rebuilds the
 * grid from it. Selecting rows turns menu items on from the operation codes each row carries, and
 * the edit, lock and conflict actions work on the RepositoryObjectInfo in each row's Tag and then
 * refresh the grid. RestartMSRequired records whether the model source was altered and decides the
 * DialogResult when the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ZendeLin.MMRepository;
using BellaTra;

namespace AlfaDesign
{
  public class RepositoryChangesDlg : Form
  {
    /// <summary>
    /// Model source taken from repoManager.MS. Its ExpandManager supplies the Changed and
    /// IsDeveloper flags and performs SaveChanges.
    /// </summary>
    private readonly AlfaModelSource ms;
    private readonly AlfaGrid grid;
    private readonly RepositoryManager repoManager;
    /// <summary>
    /// Result of the last find, or the set passed to the constructor. It is null until one of those
    /// provides it. SetChanges turns it into grid rows, and check-in and update read and modify it.
    /// </summary>
    private RepositoryChangeSet changeSet;
    /// <summary>
    /// Set after a remote update or after taking a repository version. OnClosing maps it to
    /// DialogResult.OK so the caller can tell the model source was changed.
    /// </summary>
    public bool RestartMSRequired;
    private IContainer components;
    private Button btnClose;
    private Panel panel2;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem miEdit;
    private ToolStripMenuItem miCheckIn;
    private ToolStripMenuItem miUndo;
    private ToolStripMenuItem miLocks;
    private ToolStripMenuItem miLock;
    private ToolStripMenuItem miUnlock;
    private ToolStripMenuItem miConflicts;
    private ToolStripMenuItem miTakeRepository;
    private ToolStripMenuItem miKeepLocal;
    private Panel gridPanel;
    private ToolStripMenuItem miCompare;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripMenuItem checkInAllChangesToolStripMenuItem;
    private ToolStripMenuItem findChangesToolStripMenuItem;
    private ToolStripMenuItem lockedObjectsOnlyToolStripMenuItem;
    private ToolStripMenuItem allObjectsToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem findRepositoryChangesToolStripMenuItem;
    private ToolStripMenuItem viewToolStripMenuItem;
    private ToolStripMenuItem cbxClasses;
    private ToolStripMenuItem cbxPresentation;
    private ToolStripMenuItem cbxReports;
    private ToolStripMenuItem cbxEvents;
    private ToolStripMenuItem cbxDataWorkbenches;
    private ToolStripMenuItem cbxWorkflows;
    private ToolStripMenuItem cbxADIF;
    private ToolStripMenuItem updateSelectedChangesToolStripMenuItem;
    private ToolStripMenuItem updateAllRemoteChangesToolStripMenuItem;
    private ToolStripMenuItem cbxDiagrams;

    /// <summary>
    /// The grid is created in code and added to gridPanel only after InitializeComponent, because
    /// gridPanel does not exist before that. OnSelectRow keeps the menu state in step with the
    /// selection.
    /// </summary>
    public RepositoryChangesDlg(RepositoryManager repoManager)
    {
      this.InitializeComponent();
      this.repoManager = repoManager;
      this.ms = repoManager.MS;
      this.grid = new AlfaGrid();
      this.grid.Dock = DockStyle.Fill;
      this.grid.OnSelectRow += new DataSetSelectEventHandler(this.OnSelectRow);
      this.gridPanel.Controls.Add((Control) this.grid);
    }

    /// <summary>
    /// With a preloaded change set, OnLoad fills the grid at once instead of waiting for a find.
    /// </summary>
    public RepositoryChangesDlg(RepositoryManager repoManager, RepositoryChangeSet changeSet)
      : this(repoManager)
    {
      this.changeSet = changeSet;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      this.Cursor = Cursors.WaitCursor;
      try
      {
        // These three menus are set only here. If ExpandManager reports Changed when the dialog
        // opens, Edit, Locks and Conflicts stay disabled for the whole session, and only Configure
        // Workspace and Find Changes remain usable.
        this.miEdit.Enabled = !this.ms.ExpandManager.Changed;
        this.miLocks.Enabled = !this.ms.ExpandManager.Changed;
        this.miConflicts.Enabled = !this.ms.ExpandManager.Changed;
        if (this.changeSet != null)
          this.SetChanges();
        this.EnableMenu();
        this.Cursor = Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Cursor = Cursors.Default;
        AlfaGui.ShowError((Control) this, ex);
      }
    }

    /// <summary>
    /// With bGetPendingChanges false, the search is skipped and the grid is only redrawn from the
    /// current changeSet; lock and unlock use this after changing lock state. bLockedOnly is passed
    /// through to repoManager.FindLocalChanges.
    /// </summary>
    private void FindLocalChanges(bool bGetPendingChanges, bool bLockedOnly)
    {
      this.Cursor = Cursors.WaitCursor;
      if (bGetPendingChanges)
      {
        // One checkbox can drive several flags. Class Model sets the class model, DB extension,
        // multi-culture and API-culture flags, and Reports sets both publications and reports.
        // Developers get the Standard type and everyone else gets Config.
        AlfaMetaModelInfo AMMI = new AlfaMetaModelInfo()
        {
          Type = this.ms.ExpandManager.IsDeveloper ? AlfaMetaModelInfo.Types.Standard : AlfaMetaModelInfo.Types.Config,
          ContainsClassModel = this.cbxClasses.Checked,
          ContainsDbExtensions = this.cbxClasses.Checked,
          ContainsMultiCultures = this.cbxClasses.Checked,
          ContainsAPICultures = this.cbxClasses.Checked,
          ContainsPresentationModel = this.cbxPresentation.Checked,
          ContainsPublications = this.cbxReports.Checked,
          ContainsReports = this.cbxReports.Checked,
          ContainsEventTemplates = this.cbxEvents.Checked,
          ContainsWorkflows = this.cbxWorkflows.Checked,
          ContainsADIFSchemes = this.cbxADIF.Checked,
          ContainsDiagrams = this.cbxDiagrams.Checked,
          ContainsDataWorkbenches = this.cbxDataWorkbenches.Checked
        };
        // Content is None when every View box is unchecked. The method returns before the search
        // and before SetChanges, so the previous grid contents stay on screen.
        if (AMMI.Content == AlfaMetaModelInfo.Contents.None)
        {
          AlfaGui.ShowWarning("You have to select at least one object type.");
          this.Cursor = Cursors.Default;
          return;
        }
        else
        {
          // An empty object list also returns without refreshing, so the last result stays
          // displayed.
          List<IDefAttributes> localObjects = this.repoManager.GetLocalObjects(AMMI);
          if (localObjects.Count == 0)
          {
            AlfaGui.ShowWarning("No objects found.");
            this.Cursor = Cursors.Default;
            return;
          }
          else
          {
            RepositoryProgress repositoryProgress = (RepositoryProgress) null;
            try
            {
              repositoryProgress = new RepositoryProgress(this.repoManager);
              // The search runs in Task.Run, and the lambda assigns changeSet from the worker
              // thread. SetChanges below runs only after the modal ShowDialog has returned. If
              // Init or ShowDialog throws, the message is shown and execution still reaches
              // SetChanges with whatever changeSet then holds.
              repositoryProgress.Init((Func<Task>) (() => Task.Run((Action) (() => this.changeSet = this.repoManager.FindLocalChanges(localObjects, bLockedOnly)))), Tr.Translate("Find Local Changes"));
              int num3 = (int) repositoryProgress.ShowDialog((IWin32Window) this);
            }
            catch (Exception ex)
            {
              AlfaGui.ShowError(ex.Message);
            }
            finally
            {
              repositoryProgress?.Dispose();
            }
          }
        }
      }
      this.SetChanges();
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Uses the same filter and progress pattern as FindLocalChanges, but has no empty-list check.
    /// The local objects are handed to repoManager.FindRemoteChanges to compare against the
    /// repository.
    /// </summary>
    private void FindRemoteChanges()
    {
      this.Cursor = Cursors.WaitCursor;
      AlfaMetaModelInfo AMMI = new AlfaMetaModelInfo()
      {
        Type = this.ms.ExpandManager.IsDeveloper ? AlfaMetaModelInfo.Types.Standard : AlfaMetaModelInfo.Types.Config,
        ContainsClassModel = this.cbxClasses.Checked,
        ContainsDbExtensions = this.cbxClasses.Checked,
        ContainsMultiCultures = this.cbxClasses.Checked,
        ContainsAPICultures = this.cbxClasses.Checked,
        ContainsPresentationModel = this.cbxPresentation.Checked,
        ContainsPublications = this.cbxReports.Checked,
        ContainsReports = this.cbxReports.Checked,
        ContainsEventTemplates = this.cbxEvents.Checked,
        ContainsWorkflows = this.cbxWorkflows.Checked,
        ContainsADIFSchemes = this.cbxADIF.Checked,
        ContainsDiagrams = this.cbxDiagrams.Checked,
        ContainsDataWorkbenches = this.cbxDataWorkbenches.Checked
      };
      if (AMMI.Content == AlfaMetaModelInfo.Contents.None)
      {
        AlfaGui.ShowWarning("You have to select at least one object type.");
        this.Cursor = Cursors.Default;
        return;
      }
      else
      {
        List<IDefAttributes> localObjects = this.repoManager.GetLocalObjects(AMMI);
        RepositoryProgress repositoryProgress = (RepositoryProgress) null;
        try
        {
          repositoryProgress = new RepositoryProgress(this.repoManager);
          repositoryProgress.Init((Func<Task>) (() => Task.Run((Action) (() => this.changeSet = this.repoManager.FindRemoteChanges(localObjects)))), Tr.Translate("Find Remote Changes"));
          int num = (int) repositoryProgress.ShowDialog((IWin32Window) this);
        }
        catch (Exception ex)
        {
          AlfaGui.ShowError(ex.Message);
        }
        finally
        {
          repositoryProgress?.Dispose();
        }
      }
      this.SetChanges();
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Builds the grid data from changeSet through the repository manager and replaces the grid
    /// contents. ForceResize then lays the form out again for the new rows. The other handlers rely
    /// on each row's Tag holding a RepositoryObjectInfo and its Category holding operation codes.
    /// </summary>
    private void SetChanges()
    {
      AlfaDataSet changesDataSet = this.repoManager.CreateChangesDataSet(this.changeSet);
      this.grid.SetDataSet(changesDataSet);
      AlfaResizeableForm.ForceResize((object) this);
    }

    private void OnSelectRow(int iRow, int iCol) => this.EnableMenu();

    /// <summary>
    /// Turns all seven row-dependent items off, then switches on every item whose code appears in
    /// any selected row. For example, selecting one row with "OPER_CHECKIN,OPER_UNDO" and another
    /// with "OPER_CHECKOUT" enables Check In, Undo and Check Out for Edit. The check-in-all and
    /// update items are not touched here.
    /// </summary>
    private void EnableMenu()
    {
      this.miCheckIn.Enabled = false;
      this.miUndo.Enabled = false;
      this.miLock.Enabled = false;
      this.miUnlock.Enabled = false;
      this.miCompare.Enabled = false;
      this.miKeepLocal.Enabled = false;
      this.miTakeRepository.Enabled = false;
      AlfaDataSet dataSet = this.grid.DataSet;
      if (dataSet == null)
        return;
      foreach (AlfaDataSetRow row in dataSet.Rows)
      {
        if (row.IsSelected)
        {
          AlfaStrArray alfaStrArray = new AlfaStrArray(row.Category, ',');
          if (alfaStrArray.Contains("OPER_CHECKIN"))
            this.miCheckIn.Enabled = true;
          if (alfaStrArray.Contains("OPER_UNDO"))
            this.miUndo.Enabled = true;
          if (alfaStrArray.Contains("OPER_CHECKOUT"))
            this.miLock.Enabled = true;
          if (alfaStrArray.Contains("OPER_UNLOCK"))
            this.miUnlock.Enabled = true;
          if (alfaStrArray.Contains("OPER_COMPARE"))
            this.miCompare.Enabled = true;
          if (alfaStrArray.Contains("OPER_KEEPLOCAL"))
            this.miKeepLocal.Enabled = true;
          if (alfaStrArray.Contains("OPER_TAKEREMOTE"))
            this.miTakeRepository.Enabled = true;
        }
      }
    }

    /// <summary>
    /// Calls ExpandManager.SaveChanges with a new, empty name array. Undo, take-repository and
    /// check-in run this before they refresh the grid.
    /// </summary>
    private void SaveChanges()
    {
      AlfaStrArray objNames = new AlfaStrArray();
      this.ms.ExpandManager.SaveChanges(objNames);
    }

    private void OnFindLocalLockedChanges(object sender, EventArgs e)
    {
      try
      {
        this.FindLocalChanges(true, true);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Passes bLockedOnly false, so the local search is not limited to locked objects.
    /// </summary>
    private void OnFindAllLockedChanges(object sender, EventArgs e)
    {
      try
      {
        this.FindLocalChanges(true, false);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    private void OnFindRemoteChanges(object sender, EventArgs e)
    {
      try
      {
        this.FindRemoteChanges();
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    private void OnCheckInSelectedLocalChanges(object sender, EventArgs e)
    {
      this.CheckInLocalChanges(true);
    }

    private void OnCheckInAllLocalChanges(object sender, EventArgs e)
    {
      this.CheckInLocalChanges(false);
    }

    /// <summary>
    /// Returns silently when no find has run yet. Any exception, including the validation throws
    /// below, is caught at the end and shown as a message.
    /// </summary>
    private void CheckInLocalChanges(bool bSelectedOnly)
    {
      if (this.changeSet == null)
        return;
      RepositoryProgress repositoryProgress = (RepositoryProgress) null;
      try
      {
        this.changeSet.Unlock = true;
        int checkInCount = 0;
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          // Clears the CheckIn flag on every row first, so flags left from an earlier run or from
          // rows now outside the selection are not checked in again.
          if (row.Tag is RepositoryObjectInfo info)
            info.CheckIn = false;
          if (!bSelectedOnly || row.IsSelected)
          {
            if (row.Tag is RepositoryObjectInfo tag && tag.HasLocalChanges)
            {
              // A changed object must be checked out for edit unless it was created in the
              // database. A selected row with local changes and Operation DB_CREATED is flagged
              // even without a lock. Any other unlocked changed row throws here, and the whole
              // check-in stops before the comment prompt or any repository call.
              if (!this.repoManager.IsCheckedOutForEdit(tag) && tag.Operation != RepositoryObjectOperations.DB_CREATED)
                throw new AlfaSystemException(string.Format(Tr.Translate("Object {0} is not checked out for Edit."), (object) tag.TechName));
              tag.CheckIn = true;
              ++checkInCount;
            }
          }
        }
        // This guard counts the changed objects flagged for check-in.
        if (checkInCount == 0)
          throw new AlfaSystemException(Tr.Translate("No objects found for Check-In"));
        // The comment prompt is prefilled with the repository user, a tab and the current UTC
        // time. Cancelling the prompt or leaving only whitespace aborts the check-in.
        string text = $"{this.repoManager.RepositoryUser}\t{DateTime.Now.ToUniversalTime()}";
        if (!AlfaGui.ShowText((IWin32Window) this, Tr.Translate("Please comment your Change Set"), ref text, true) || string.IsNullOrWhiteSpace(text))
          throw new AlfaSystemException("Comment has to be defined.");
        this.changeSet.Comment = text;
        repositoryProgress = new RepositoryProgress(this.repoManager);
        repositoryProgress.Init((Func<Task>) (() => Task.Run((Action) (() => this.repoManager.CheckInPendingChanges(this.changeSet)))), Tr.Translate("Check In Pending Changes"));
        int num = (int) repositoryProgress.ShowDialog((IWin32Window) this);
        // After the check-in, local state is saved and the grid is refreshed with a fresh search
        // limited to locked objects.
        this.SaveChanges();
        this.FindLocalChanges(true, true);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        repositoryProgress?.Dispose();
      }
    }

    private void OnUpdateSelectedRemoteChanges(object sender, EventArgs e)
    {
      this.UpdateRemoteChanges(true);
    }

    private void OnUpdateAllRemoteChanges(object sender, EventArgs e)
    {
      this.UpdateRemoteChanges(false);
    }

    /// <summary>
    /// Throws into its own catch block if changeSet is null, because it is used without the null
    /// check that check-in has.
    /// </summary>
    private void UpdateRemoteChanges(bool bSelectedOnly)
    {
      RepositoryProgress repositoryProgress = (RepositoryProgress) null;
      try
      {
        this.changeSet.Unlock = true;
        int num = 0;
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          if (row.Tag is RepositoryObjectInfo tag)
          {
            // In selected-only mode, each unselected row is pruned from changeSet.MetaModel. A
            // present object is removed, and otherwise the deleted-object entry is dropped from
            // UpdateObjectInfos. This pruning permanently changes the stored change set.
            if (bSelectedOnly && !row.IsSelected)
            {
              if (tag.Object != null)
                this.changeSet.MetaModel.RemoveObject(tag.Object);
              else if ((object) tag.DeletedObject != null)
                this.changeSet.MetaModel.UpdateObjectInfos.Remove(tag.DeletedObject);
            }
            else
              ++num;
          }
        }
        // num counts the tagged rows kept. In all mode it is every tagged row, and in
        // selected-only mode only the selected ones.
        if (num == 0)
          throw new AlfaSystemException(Tr.Translate("No objects found fto Update"));
        // Content info is built from the already-pruned meta-model, so the update covers only the
        // objects left in it.
        AlfaMetaModelInfo creationType = this.changeSet.MetaModel.CreateInfoForEntireContent();
        // The update log is written under the runtime base path, with a file name built by Utils
        // from the prefix, the current time and ".log".
        string logFileName = Path.Combine(AlfaRunTimeEnv.GetRunTimeBasePath(), Utils.CreateFileNameWithTime("UpdateFromMaster", ".log"));
        StringBuilder stringBuilder = new StringBuilder();
        // In selected-only mode the description gives just the count. In all mode it lists the
        // created, updated, deleted and conflict counters from the change set, each only when
        // greater than zero.
        if (bSelectedOnly)
          stringBuilder.AppendLine(string.Format(Tr.Translate("{0} Object(s) will be updated in your database."), (object) num));
        else
        {
          stringBuilder.AppendLine(Tr.Translate("The following Latest Meta-Model Changes will be saved into your database:"));
          if (this.changeSet.RepoCreated > 0)
            stringBuilder.AppendLine(string.Format(Tr.Translate("{0} New Object(s) created"), (object) this.changeSet.RepoCreated));
          if (this.changeSet.RepoUpdated > 0)
            stringBuilder.AppendLine(string.Format(Tr.Translate("{0} Existing Object(s) updated"), (object) this.changeSet.RepoUpdated));
          if (this.changeSet.RepoDeleted > 0)
            stringBuilder.AppendLine(string.Format(Tr.Translate("{0} Existing Object(s) deleted"), (object) this.changeSet.RepoDeleted));
          if (this.changeSet.RepoConflicts > 0)
            stringBuilder.AppendLine(string.Format(Tr.Translate("{0} Conflicts found. Please solve the problems in the Pending Changes Dialog"), (object) this.changeSet.RepoConflicts));
        }
        AlfaMMUpdateInfo AMMUI = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Create, creationType, this.changeSet.MetaModel)
        {
          Name = "Update from Repository",
          Description = stringBuilder.ToString(),
          CreationType = AlfaMMUpdateInfo.CreationTypes.FromMaster
        };
        // The update dialog runs with a system-administrator login built from the model source
        // alias, and writes to the log file named above.
        AlfaLoginInfo logInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(this.repoManager.MS.Alias);
        MMUpdateDlg mmUpdateDlg = new MMUpdateDlg(this.repoManager.MS, AMMUI, AMMUI.Name, AMMUI.Description, logInfo, logFileName);
        int num1 = (int) mmUpdateDlg.ShowDialog((IWin32Window) this);
        mmUpdateDlg.Dispose();
        // Setting DialogResult closes this modal form with OK. RestartMSRequired makes OnClosing
        // keep that result.
        this.RestartMSRequired = true;
        this.DialogResult = DialogResult.OK;
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        repositoryProgress?.Dispose();
      }
    }

    /// <summary>
    /// Undoes every selected tagged row, saves, and then re-runs the locked-only local search so
    /// the undone rows drop out of the list.
    /// </summary>
    private void OnUndo(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;
      try
      {
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          if (row.IsSelected && row.Tag is RepositoryObjectInfo tag)
            this.repoManager.Undo(tag);
        }
        this.SaveChanges();
        this.FindLocalChanges(true, true);
        this.Cursor = Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Cursor = Cursors.Default;
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Checks out only selected rows for which a checkout is still required.
    /// FindLocalChanges(false, ...) then redraws the existing change set without a new search.
    /// </summary>
    private void OnLock(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;
      try
      {
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          if (row.IsSelected && row.Tag is RepositoryObjectInfo tag && this.repoManager.IsCheckOutForEditRequired(tag))
            this.repoManager.CheckOutForEdit(tag, false);
        }
        this.FindLocalChanges(false, true);
        this.Cursor = Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Cursor = Cursors.Default;
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Releases only rows that are currently checked out. Unlock takes the row's object rather than
    /// the info wrapper.
    /// </summary>
    private void OnUnlock(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;
      try
      {
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          if (row.IsSelected && row.Tag is RepositoryObjectInfo tag && this.repoManager.IsCheckedOutForEdit(tag))
            this.repoManager.Unlock(tag.Object);
        }
        this.FindLocalChanges(false, true);
        this.Cursor = Cursors.Default;
      }
      catch (Exception ex)
      {
        this.Cursor = Cursors.Default;
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Acts only on selected rows with a conflict. Unlike the take-repository path, it does not
    /// call SaveChanges before refreshing.
    /// </summary>
    private void OnKeepLocalVersion(object sender, EventArgs e)
    {
      try
      {
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          if (row.IsSelected && row.Tag is RepositoryObjectInfo tag && tag.HasConflict)
            this.repoManager.KeepLocalVersion(tag);
        }
        this.FindLocalChanges(true, true);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Each conflict resolved in favour of the repository marks the model source for restart. The
    /// changes are then saved and the grid refreshed.
    /// </summary>
    private void OnTakeRemoteVersion(object sender, EventArgs e)
    {
      try
      {
        foreach (AlfaDataSetRow row in this.grid.DataSet.Rows)
        {
          if (row.IsSelected && row.Tag is RepositoryObjectInfo tag && tag.HasConflict)
          {
            this.repoManager.TakeRepositoryVersion(tag);
            this.RestartMSRequired = true;
          }
        }
        this.SaveChanges();
        this.FindLocalChanges(true, true);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Compares only the first selected row. If that row's Tag is not a RepositoryObjectInfo, the
    /// conflict dialog receives null.
    /// </summary>
    private void OnCompare(object sender, EventArgs e)
    {
      try
      {
        RepositoryConflictDlg repositoryConflictDlg = new RepositoryConflictDlg(this.repoManager, this.grid.DataSet.GetFirstSelectedRow().Tag as RepositoryObjectInfo);
        int num = (int) repositoryConflictDlg.ShowDialog((IWin32Window) this);
        repositoryConflictDlg.Dispose();
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Replaces any DialogResult already set, including the Close button's Cancel. The form returns
    /// OK exactly when RestartMSRequired is true.
    /// </summary>
    private void OnClosing(object sender, FormClosingEventArgs e)
    {
      this.DialogResult = this.RestartMSRequired ? DialogResult.OK : DialogResult.Cancel;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. All eight Configure Workspace items start checked with CheckOnClick, so the
    /// find filters cover every object type until the user clears some.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnClose = new Button();
      this.panel2 = new Panel();
      this.menuStrip1 = new MenuStrip();
      this.viewToolStripMenuItem = new ToolStripMenuItem();
      this.cbxClasses = new ToolStripMenuItem();
      this.cbxPresentation = new ToolStripMenuItem();
      this.cbxReports = new ToolStripMenuItem();
      this.cbxEvents = new ToolStripMenuItem();
      this.cbxDataWorkbenches = new ToolStripMenuItem();
      this.cbxWorkflows = new ToolStripMenuItem();
      this.cbxADIF = new ToolStripMenuItem();
      this.findChangesToolStripMenuItem = new ToolStripMenuItem();
      this.lockedObjectsOnlyToolStripMenuItem = new ToolStripMenuItem();
      this.allObjectsToolStripMenuItem = new ToolStripMenuItem();
      this.toolStripSeparator3 = new ToolStripSeparator();
      this.findRepositoryChangesToolStripMenuItem = new ToolStripMenuItem();
      this.miEdit = new ToolStripMenuItem();
      this.miCheckIn = new ToolStripMenuItem();
      this.checkInAllChangesToolStripMenuItem = new ToolStripMenuItem();
      this.miUndo = new ToolStripMenuItem();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.updateSelectedChangesToolStripMenuItem = new ToolStripMenuItem();
      this.updateAllRemoteChangesToolStripMenuItem = new ToolStripMenuItem();
      this.miLocks = new ToolStripMenuItem();
      this.miLock = new ToolStripMenuItem();
      this.miUnlock = new ToolStripMenuItem();
      this.miConflicts = new ToolStripMenuItem();
      this.miCompare = new ToolStripMenuItem();
      this.toolStripSeparator2 = new ToolStripSeparator();
      this.miKeepLocal = new ToolStripMenuItem();
      this.miTakeRepository = new ToolStripMenuItem();
      this.gridPanel = new Panel();
      this.cbxDiagrams = new ToolStripMenuItem();
      this.panel2.SuspendLayout();
      this.menuStrip1.SuspendLayout();
      this.SuspendLayout();
      this.btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.btnClose.DialogResult = DialogResult.Cancel;
      this.btnClose.Location = new Point(1555, 20);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new Size(129, 38);
      this.btnClose.TabIndex = 6;
      this.btnClose.Text = "Close";
      this.btnClose.UseVisualStyleBackColor = true;
      this.panel2.Controls.Add((Control) this.btnClose);
      this.panel2.Dock = DockStyle.Bottom;
      this.panel2.Location = new Point(0, 826);
      this.panel2.Name = "panel2";
      this.panel2.Size = new Size(1706, 80);
      this.panel2.TabIndex = 2;
      this.menuStrip1.ImageScalingSize = new Size(24, 24);
      this.menuStrip1.Items.AddRange(new ToolStripItem[5]
      {
        (ToolStripItem) this.viewToolStripMenuItem,
        (ToolStripItem) this.findChangesToolStripMenuItem,
        (ToolStripItem) this.miEdit,
        (ToolStripItem) this.miLocks,
        (ToolStripItem) this.miConflicts
      });
      this.menuStrip1.Location = new Point(0, 0);
      this.menuStrip1.Name = "menuStrip1";
      this.menuStrip1.Size = new Size(1706, 32);
      this.menuStrip1.TabIndex = 4;
      this.menuStrip1.Text = "menuStrip1";
      this.viewToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[8]
      {
        (ToolStripItem) this.cbxClasses,
        (ToolStripItem) this.cbxPresentation,
        (ToolStripItem) this.cbxReports,
        (ToolStripItem) this.cbxEvents,
        (ToolStripItem) this.cbxDataWorkbenches,
        (ToolStripItem) this.cbxWorkflows,
        (ToolStripItem) this.cbxADIF,
        (ToolStripItem) this.cbxDiagrams
      });
      this.viewToolStripMenuItem.Image = (Image) Properties.Resources.Git_SelectConfigurationWorkspaces;
      this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
      this.viewToolStripMenuItem.Size = new Size(157, 28);
      this.viewToolStripMenuItem.Text = "Configure Workspace";
      this.cbxClasses.Checked = true;
      this.cbxClasses.CheckOnClick = true;
      this.cbxClasses.CheckState = CheckState.Checked;
      this.cbxClasses.Name = "cbxClasses";
      this.cbxClasses.Size = new Size(181, 22);
      this.cbxClasses.Text = "Class Model";
      this.cbxPresentation.Checked = true;
      this.cbxPresentation.CheckOnClick = true;
      this.cbxPresentation.CheckState = CheckState.Checked;
      this.cbxPresentation.Name = "cbxPresentation";
      this.cbxPresentation.Size = new Size(181, 22);
      this.cbxPresentation.Text = "Presentation Model";
      this.cbxReports.Checked = true;
      this.cbxReports.CheckOnClick = true;
      this.cbxReports.CheckState = CheckState.Checked;
      this.cbxReports.Name = "cbxReports";
      this.cbxReports.Size = new Size(181, 22);
      this.cbxReports.Text = "Reports";
      this.cbxEvents.Checked = true;
      this.cbxEvents.CheckOnClick = true;
      this.cbxEvents.CheckState = CheckState.Checked;
      this.cbxEvents.Name = "cbxEvents";
      this.cbxEvents.Size = new Size(181, 22);
      this.cbxEvents.Text = "Event Templates";
      this.cbxDataWorkbenches.Checked = true;
      this.cbxDataWorkbenches.CheckOnClick = true;
      this.cbxDataWorkbenches.CheckState = CheckState.Checked;
      this.cbxDataWorkbenches.Name = "cbxDataWorkbenches";
      this.cbxDataWorkbenches.Size = new Size(181, 22);
      this.cbxDataWorkbenches.Text = "Data Workbenches";
      this.cbxWorkflows.Checked = true;
      this.cbxWorkflows.CheckOnClick = true;
      this.cbxWorkflows.CheckState = CheckState.Checked;
      this.cbxWorkflows.Name = "cbxWorkflows";
      this.cbxWorkflows.Size = new Size(181, 22);
      this.cbxWorkflows.Text = "Workflow Templates";
      this.cbxADIF.Checked = true;
      this.cbxADIF.CheckOnClick = true;
      this.cbxADIF.CheckState = CheckState.Checked;
      this.cbxADIF.Name = "cbxADIF";
      this.cbxADIF.Size = new Size(181, 22);
      this.cbxADIF.Text = "ADIF Schemes";
      this.findChangesToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[4]
      {
        (ToolStripItem) this.lockedObjectsOnlyToolStripMenuItem,
        (ToolStripItem) this.allObjectsToolStripMenuItem,
        (ToolStripItem) this.toolStripSeparator3,
        (ToolStripItem) this.findRepositoryChangesToolStripMenuItem
      });
      this.findChangesToolStripMenuItem.Image = (Image) Properties.Resources.Git_FindChanges;
      this.findChangesToolStripMenuItem.Name = "findChangesToolStripMenuItem";
      this.findChangesToolStripMenuItem.Size = new Size(115, 28);
      this.findChangesToolStripMenuItem.Text = "Find Changes";
      this.lockedObjectsOnlyToolStripMenuItem.Name = "lockedObjectsOnlyToolStripMenuItem";
      this.lockedObjectsOnlyToolStripMenuItem.Size = new Size(225, 22);
      this.lockedObjectsOnlyToolStripMenuItem.Text = "Find Locked Local changes...";
      this.lockedObjectsOnlyToolStripMenuItem.Click += new EventHandler(this.OnFindLocalLockedChanges);
      this.allObjectsToolStripMenuItem.Name = "allObjectsToolStripMenuItem";
      this.allObjectsToolStripMenuItem.Size = new Size(225, 22);
      this.allObjectsToolStripMenuItem.Text = "Find All Local changes...";
      this.allObjectsToolStripMenuItem.Click += new EventHandler(this.OnFindAllLockedChanges);
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new Size(222, 6);
      this.findRepositoryChangesToolStripMenuItem.Name = "findRepositoryChangesToolStripMenuItem";
      this.findRepositoryChangesToolStripMenuItem.Size = new Size(225, 22);
      this.findRepositoryChangesToolStripMenuItem.Text = "Find Remote changes...";
      this.findRepositoryChangesToolStripMenuItem.Click += new EventHandler(this.OnFindRemoteChanges);
      this.miEdit.DropDownItems.AddRange(new ToolStripItem[6]
      {
        (ToolStripItem) this.miCheckIn,
        (ToolStripItem) this.checkInAllChangesToolStripMenuItem,
        (ToolStripItem) this.miUndo,
        (ToolStripItem) this.toolStripSeparator1,
        (ToolStripItem) this.updateSelectedChangesToolStripMenuItem,
        (ToolStripItem) this.updateAllRemoteChangesToolStripMenuItem
      });
      this.miEdit.Image = (Image) Properties.Resources.edit;
      this.miEdit.Name = "miEdit";
      this.miEdit.Size = new Size(63, 28);
      this.miEdit.Text = "Edit";
      this.miCheckIn.Name = "miCheckIn";
      this.miCheckIn.Size = new Size(261, 22);
      this.miCheckIn.Text = "Check In Selected Local Changes";
      this.miCheckIn.Click += new EventHandler(this.OnCheckInSelectedLocalChanges);
      this.checkInAllChangesToolStripMenuItem.Name = "checkInAllChangesToolStripMenuItem";
      this.checkInAllChangesToolStripMenuItem.Size = new Size(261, 22);
      this.checkInAllChangesToolStripMenuItem.Text = "Check In All Local Changes";
      this.checkInAllChangesToolStripMenuItem.Click += new EventHandler(this.OnCheckInAllLocalChanges);
      this.miUndo.Name = "miUndo";
      this.miUndo.Size = new Size(261, 22);
      this.miUndo.Text = "Undo";
      this.miUndo.Click += new EventHandler(this.OnUndo);
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new Size(258, 6);
      this.updateSelectedChangesToolStripMenuItem.Name = "updateSelectedChangesToolStripMenuItem";
      this.updateSelectedChangesToolStripMenuItem.Size = new Size(261, 22);
      this.updateSelectedChangesToolStripMenuItem.Text = "Update Selected Remote Changes...";
      this.updateSelectedChangesToolStripMenuItem.Click += new EventHandler(this.OnUpdateSelectedRemoteChanges);
      this.updateAllRemoteChangesToolStripMenuItem.Name = "updateAllRemoteChangesToolStripMenuItem";
      this.updateAllRemoteChangesToolStripMenuItem.Size = new Size(261, 22);
      this.updateAllRemoteChangesToolStripMenuItem.Text = "Update All Remote Changes...";
      this.updateAllRemoteChangesToolStripMenuItem.Click += new EventHandler(this.OnUpdateAllRemoteChanges);
      this.miLocks.DropDownItems.AddRange(new ToolStripItem[2]
      {
        (ToolStripItem) this.miLock,
        (ToolStripItem) this.miUnlock
      });
      this.miLocks.Image = (Image) Properties.Resources.GitHub_Locks;
      this.miLocks.Name = "miLocks";
      this.miLocks.Size = new Size(73, 28);
      this.miLocks.Text = "Locks";
      this.miLock.Name = "miLock";
      this.miLock.Size = new Size(171, 22);
      this.miLock.Text = "Check Out for Edit";
      this.miLock.Click += new EventHandler(this.OnLock);
      this.miUnlock.Name = "miUnlock";
      this.miUnlock.Size = new Size(171, 22);
      this.miUnlock.Text = "Release Lock(s)";
      this.miUnlock.Click += new EventHandler(this.OnUnlock);
      this.miConflicts.DropDownItems.AddRange(new ToolStripItem[4]
      {
        (ToolStripItem) this.miCompare,
        (ToolStripItem) this.toolStripSeparator2,
        (ToolStripItem) this.miKeepLocal,
        (ToolStripItem) this.miTakeRepository
      });
      this.miConflicts.Image = (Image) Properties.Resources.GitHub_Conflict;
      this.miConflicts.Name = "miConflicts";
      this.miConflicts.Size = new Size(90, 28);
      this.miConflicts.Text = "Conflicts";
      this.miCompare.Name = "miCompare";
      this.miCompare.Size = new Size(197, 22);
      this.miCompare.Text = "Compare";
      this.miCompare.Visible = false;
      this.miCompare.Click += new EventHandler(this.OnCompare);
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new Size(194, 6);
      this.toolStripSeparator2.Visible = false;
      this.miKeepLocal.Name = "miKeepLocal";
      this.miKeepLocal.Size = new Size(197, 22);
      this.miKeepLocal.Text = "Keep Local Version";
      this.miKeepLocal.Click += new EventHandler(this.OnKeepLocalVersion);
      this.miTakeRepository.Name = "miTakeRepository";
      this.miTakeRepository.Size = new Size(197, 22);
      this.miTakeRepository.Text = "Take Repository Version";
      this.miTakeRepository.Click += new EventHandler(this.OnTakeRemoteVersion);
      this.gridPanel.Dock = DockStyle.Fill;
      this.gridPanel.Location = new Point(0, 32);
      this.gridPanel.Name = "gridPanel";
      this.gridPanel.Size = new Size(1706, 794);
      this.gridPanel.TabIndex = 5;
      this.cbxDiagrams.Checked = true;
      this.cbxDiagrams.CheckOnClick = true;
      this.cbxDiagrams.CheckState = CheckState.Checked;
      this.cbxDiagrams.Name = "cbxDiagrams";
      this.cbxDiagrams.Size = new Size(181, 22);
      this.cbxDiagrams.Text = "Diagram Definitions";
      this.ClientSize = new Size(1706, 906);
      this.Controls.Add((Control) this.gridPanel);
      this.Controls.Add((Control) this.menuStrip1);
      this.Controls.Add((Control) this.panel2);
      this.Name = nameof (RepositoryChangesDlg);
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Meta-Model Repository";
      this.FormClosing += new FormClosingEventHandler(this.OnClosing);
      this.panel2.ResumeLayout(false);
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
