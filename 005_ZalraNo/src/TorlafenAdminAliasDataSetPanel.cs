/*
 * Builds a one-column grid from the alias manager's list when constructed, keeping each alias
 * object in its row's Tag so handlers can map a selected row back to its alias. Action-bar buttons
 * open dialogs that create, edit, delete, sort or export aliases. The create, edit and delete
 * handlers update both the manager's Aliases list and the grid rows, then write the whole list
 * with WriteXml and notify listeners through AdminHook. The Tools entries for certificates, SAML
 * and settings open standalone dialogs that leave the list alone.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using AlfaCore;
using QuanoLix;
using BellaTra;
using AlfaDesign;

namespace ZalraNo;

/// <summary>
/// Grid panel over the aliases held by the given alias manager. Every change to the list is written
/// back to TorlafenMSAliasManager.FileFullName and reported through AdminHook.
/// </summary>
public class AlfaAdminAliasDataSetPanel : AlfaDataSetPanel
{
    #region Fields
    /// <summary>
    /// Optional callback. Every call site checks it for null first, so leaving it unset only skips
    /// the notifications.
    /// </summary>
    public AdminHook AdminHook;

    private readonly AlfaMSAliasManager _aliasManager;
    /// <summary>
    /// Alias the caller is currently connected to. The edit handler compares it by reference to
    /// decide whether to disconnect and reconnect around a change.
    /// </summary>
    private readonly AlfaMSAlias _connectedAlias;
    #endregion

    #region Constructor(s)
    public AlfaAdminAliasDataSetPanel(AlfaMSAliasManager msAliasManager, bool bShowActionBar, AlfaMSAlias aConnectedAlias) : base(bShowActionBar)
    {
      _aliasManager = msAliasManager;
      _connectedAlias = aConnectedAlias;

      // Must come after _aliasManager is assigned, because GetDataSet reads its Aliases.
      DataSet = GetDataSet();
    }
    #endregion

    #region Protected methods
    protected override void AddActionBarButtons()
    {
      var newBtn = AddDropDownButton(ButtonOperation.Create, Tr.Translate("New"), true, true);
      var create = AddDropDownItem(newBtn, Tr.Translate("Create Alias") + "...", true, true);
      create.Click += OnCreateBtnClicked;

      var edit = AddButton(ButtonOperation.Edit, null, Tr.Translate("Edit"), false, false);
      edit.Click += OnEditBtnClicked;

      var delete = AddButton(ButtonOperation.Delete, null, Tr.Translate("Delete"), false, true);
      delete.Click += OnDeleteBtnClicked;

      // Sort/Distribute Aliases
      var toolsBtn = AddDropDownButton(ButtonOperation.Tools, Tr.Translate("Tools"), true, true);

      var mnuItem = AddDropDownItem(toolsBtn, Tr.Translate("Sort") + "...", true, true);
      mnuItem.Click += OnDropDownSortAliasesClicked;

      mnuItem = AddDropDownItem(toolsBtn, Tr.Translate("Distribute") + "...", true, true);
      mnuItem.Click += OnDropDownDistributeAliasesClicked;

      // A "-" entry shows as a separator line in the drop-down.
      toolsBtn.DropDownItems.Add("-");
      
      mnuItem = AddDropDownItem(toolsBtn, Tr.Translate("Create self signed certificate") + "...", true, false);
      mnuItem.Click += aDropDownSPSelfSignedCertOnClick;

      mnuItem = AddDropDownItem(toolsBtn, Tr.Translate("Configure SAML Integration") + "...", true, false);
      mnuItem.Click += OnDropDownSamlAliasConfigurationOnClick;

      toolsBtn.DropDownItems.Add("-");

      mnuItem = AddDropDownItem(toolsBtn, Tr.Translate("Configure alfasettings.json") + "...", true, false);
      mnuItem.Click += ADropDownBriritorConfigAliasOnClick;

      AddReportDropDown();
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Opens the settings editor modally. Its result is not read and the alias list is not changed.
    /// </summary>
    private void ADropDownBriritorConfigAliasOnClick(object sender, EventArgs e)
    {
      using var editor = new BriritorConfigEditor();
      editor.ShowDialog(this);
    }

    /// <summary>
    /// Lets the user pick one existing .config file, starting on the desktop, and hands its path to
    /// the migration form.
    /// </summary>
    private void OnDropDownSamlConfigurationOnClick(object sender, EventArgs e)
    {
      var openFileDialog = new OpenFileDialog()
      {
        CheckFileExists = true,
        Multiselect = false,
        ShowReadOnly = true,
        CheckPathExists = true,
        RestoreDirectory = false,
        AutoUpgradeEnabled = true,
        DefaultExt = ".config",
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
        FileName = "saml.config",
        Filter = "config files|*.config"
      };

      using var openDialog = openFileDialog;
      var result = openDialog.ShowDialog(this);

      // Only OK or Yes goes on; a cancelled dialog does nothing.
      if (result is DialogResult.OK or DialogResult.Yes)
      {
        using var configForm = new BellaTra.SamlConfig.UI.MigrateSamlConfigForm(openDialog.FileName);
        configForm.ShowDialog(this);
      }
    }

    private void OnDropDownSamlAliasConfigurationOnClick(object sender, EventArgs e)
    {
      // Stays empty when nothing is selected or the lookup throws, so the dialog still opens, just
      // without a certificate path.
      string solutionCertPath = "";
      try
      {
        if (grid.DataSet.SelectedIndexes.Count > 0)
        {
          // With several rows selected, only the first selected one supplies the path.
          var rowIndex = grid.DataSet.SelectedIndexes[0];
          solutionCertPath = ((AlfaMSAlias)grid.DataSet.Rows[rowIndex].Tag).ServerOptions.SolutionCertPath;
        }
      }
      catch (Exception) { }

      using var penUi = new AlfaSamlConfigurationDialog(solutionCertPath);
      penUi.ShowDialog(this);
    }

    private void OnDropDownSortAliasesClicked(object sender, EventArgs e)
    {
      var orderDialog = new AlfaOrderObjectsDlg(_aliasManager.Aliases);
      if (orderDialog.ShowDialog(this) != DialogResult.OK)
      {
        return;
      }

      // The dialog's Aliases replace the manager's whole list, and the file is rewritten. A cancel
      // returns earlier and leaves both untouched.
      _aliasManager.Aliases = orderDialog.Aliases;
      _aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);

      // RescanAll is passed with a null alias because the change concerns the whole list.
      AdminHook?.Invoke(AdminOperations.RescanAll, null);
    }

    private void OnDropDownDistributeAliasesClicked(object sender, EventArgs e)
    {
      try
      {
        using var distributeDialog = new SaveFileDialog
        {
          FileName = "briritorMS.xml",
          Filter = "Briritor MS Alias Files (*.xml)|*.xml",
          CheckFileExists = false,
          RestoreDirectory = true
        };
        // Stops when cancelled or when no file name was given.
        if (distributeDialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(distributeDialog.FileName))
        {
          return;
        }

        var aliasPath = distributeDialog.FileName;
        // A separate new manager holds only the selected aliases, so the main list and its file
        // stay unchanged.
        var aDistAliasManager = new AlfaMSAliasManager();
        // Walks the selection from last to first, so aliases are added in the reverse of
        // SelectedIndexes order. With no selection, nothing is added before writing.
        for (int i = grid.DataSet.SelectedIndexes.Count - 1; i >= 0; i--)
        {
          var rowIndex = grid.DataSet.SelectedIndexes[i];
          var alias = (AlfaMSAlias)grid.DataSet.Rows[rowIndex].Tag;
          aDistAliasManager.Aliases.Add(alias);
        }

        aDistAliasManager.WriteXml(aliasPath);

        AlfaGui.ShowInfo(String.Format(Tr.Translate("The file {0} has been successfully generated."), aliasPath));

        Cursor.Current = Cursors.Default;
      }
      catch (Exception e3)
      {
        AlfaGui.ShowError(this, e3);
      }
    }

    /// <summary>
    /// Asks for a separate save path for each selected alias. Cancelling one dialog skips only that
    /// alias and moves on to the next.
    /// </summary>
    private void OnDropDownHtmlReportClicked(object sender, EventArgs e)
    {
      bool error = false;
      var selectedIndexes = grid.DataSet.SelectedIndexes;
      for (int i = 0; i < selectedIndexes.Count; i++)
      {
        var alias = (AlfaMSAlias)grid.DataSet[selectedIndexes[i]].Tag;
        var saveDialog = new SaveFileDialog()
        {
          Title = String.Format(Tr.Translate("Save report for '{0}'"), alias.Name),
          Filter = Tr.Translate("HTML files") + " (*.html)|*.html",
          FileName = alias.Name + "Report.html"
        };
        if (saveDialog.ShowDialog(this) != DialogResult.OK)
        {
          continue;
        }

        // The HTML is first written as UTF-8 into memory, read back as a string, and then written
        // to the chosen file.
        var reportMemoryStream = new System.IO.MemoryStream(1024);
        var reportMemoryStreamWriter = new System.IO.StreamWriter(reportMemoryStream, Encoding.UTF8);
        try
        {
          var writer = reportMemoryStreamWriter;
          alias.WriteHtml(writer);
          writer.Flush();

          reportMemoryStreamWriter.Flush();

          // Rewinds so the reader starts at the first written byte instead of the end.
          reportMemoryStream.Position = 0;
          var reportContent = new System.IO.StreamReader(reportMemoryStream).ReadToEnd();

          var reportFileInfo = new System.IO.FileInfo(saveDialog.FileName);
          var writerFile = reportFileInfo.CreateText();

          writerFile.Write(reportContent);
          writerFile.Flush();
        }
        catch (Exception excep)
        {
          AlfaGui.ShowError(this, excep);

          // Once set, error stays true for all later aliases, which suppresses both the per-alias
          // and the summary success messages.
          error = true;
        }
        finally
        {
          reportMemoryStreamWriter.Close();

          // A per-alias message appears only when exactly one alias is selected. Larger selections
          // get a single summary message after the loop.
          if (!error && selectedIndexes.Count == 1)
          {
            AlfaGui.ShowInfo(String.Format(Tr.Translate("Report for '{0}' was generated successfully."), alias.Name));
          }
        }
      }

      if (!error && (selectedIndexes.Count > 1))
      {
        AlfaGui.ShowInfo(Tr.Translate("Reports for the selected aliases have been generated successfully."));
      }
    }

    private void OnCreateBtnClicked(object sender, EventArgs e)
    {
      try
      {
        // Starts from a fixed default name and empty database fields, then applies
        // SetBestPracticeConfiguration before the dialog lets the user edit it.
        var alias = new AlfaMSAlias
        {
          Name = "Briritor",
          DatabaseName = "",
          DatabaseFullName = ""
        };
        alias.SetBestPracticeConfiguration();

        using var dialog = new AlfaAdminAliasDialog(alias, _aliasManager);

        var result = dialog.ShowDialog(this);

        // Only on OK is the alias added to the list, saved, and given a grid row. Cancelling
        // discards the new object.
        if (result == DialogResult.OK)
        {
          _aliasManager.Aliases.Add(alias);
          _aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);

          var row = grid.DataSet.AddRow(alias.Name);
          row.Tag = alias;

          grid.Refresh();

          // New is reported first, then RescanLicense, but only when the dialog reports a license
          // change.
          AdminHook?.Invoke(AdminOperations.New, alias);

          if (AdminHook != null && dialog.LicenseChanged)
          {
            AdminHook.Invoke(AdminOperations.RescanLicense, alias);
          }

          AlfaResizeableForm.ForceResize(null);
        }
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(this, ex);
      }
    }

    private void OnDeleteBtnClicked(object sender, EventArgs e)
    {
      // Anything other than OK on the confirmation leaves the list and file untouched.
      if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected item(s)?"), Tr.Translate("Deleting aliases"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
      {
        return;
      }

      try
      {
        using var writer = new AlfaXmlWriter(AlfaMSAliasManager.FileFullName, Encoding.UTF8);
        writer.Close();

        // Goes from the last selection entry down. Removing a row shifts the indexes of the rows
        // after it, so when SelectedIndexes is ascending, working backward keeps the remaining
        // indexes valid. Delete is reported once for each alias.
        for (int i = grid.DataSet.SelectedIndexes.Count - 1; i >= 0; i--)
        {
          var rowIndex = grid.DataSet.SelectedIndexes[i];
          var alias = (AlfaMSAlias)grid.DataSet.Rows[rowIndex].Tag;
          _aliasManager.Aliases.RemoveObject(alias);
          grid.DataSet.Rows.RemoveAt(rowIndex);

          AdminHook?.Invoke(AdminOperations.Delete, alias);
        }

        // The list is written once, after all removals.
        _aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);

        grid.Refresh();

        AlfaResizeableForm.ForceResize(null);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(this, ex);
      }
    }

    private void OnEditBtnClicked(object sender, EventArgs e)
    {
      try
      {
        // Only the first selected row is edited.
        var rowIndex = grid.DataSet.SelectedIndexes[0];
        var row = grid.DataSet.Rows[rowIndex];
        var alias = (AlfaMSAlias)row.Tag;
        // Reference comparison, so an equal but distinct alias object does not count as the
        // connected one.
        var isConnected = (object)_connectedAlias == (object)alias;

        // The dialog receives the same AdminHook, so it can notify listeners itself.
        var dialog = new AlfaAdminAliasDialog(alias, _aliasManager)
        {
          AdminHook = this.AdminHook
        };
        if (dialog.ShowDialog() != DialogResult.OK)
        {
          return;
        }

        // For the connected alias, listeners see Disconnect, then Edit, then Connect with the
        // edited alias, then RescanLicense if the license changed.
        if (isConnected)
        {
          AdminHook?.Invoke(AdminOperations.Disconnect, alias);
        }

        // Finds the edited alias by reference and puts dialog.Alias in its place in both the list
        // and the row Tag, because the dialog may hand back a different object.
        for (int i = 0; i < _aliasManager.Aliases.Count; i++)
        {
          var a = _aliasManager.Aliases[i];
          if ((object)a == (object)alias)
          {
            _aliasManager.Aliases[i] = dialog.Alias;
            row.Tag = dialog.Alias;
            row.Values[ds.GetColIndex("Name")].Set(a.Name);
            break;
          }
        }

        _aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);

        AdminHook?.Invoke(AdminOperations.Edit, dialog.Alias);

        if (isConnected)
        {
          AdminHook?.Invoke(AdminOperations.Connect, dialog.Alias);
        }

        // Brings the edited row back into view and selects it again after the refresh.
        grid.ScrollRowInView(rowIndex);
        grid.DataSet.Select(rowIndex, true);
        grid.Refresh();

        AlfaResizeableForm.ForceResize(null);

        if (AdminHook != null && dialog.LicenseChanged)
        {
          AdminHook.Invoke(AdminOperations.RescanLicense, dialog.Alias);
        }
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(this, ex);
      }
    }

    /// <summary>
    /// Serializes the first selected alias to XML and puts it on the clipboard. The true argument
    /// keeps the data there after the application exits.
    /// </summary>
    private void OnCopyBtnClicked(object sender, EventArgs e)
    {
      try
      {
        var rowIndex = grid.DataSet.SelectedIndexes[0];
        var row = grid.DataSet.Rows[rowIndex];
        var alias = (AlfaMSAlias)row.Tag;

        var xml = XmlSerializableUtils.WriteXml(alias);
        Clipboard.SetDataObject(xml, true);

        AlfaGui.ShowInfo(Tr.Translate("Alias copied into clipboard"));
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(this, ex);
      }
    }

    /// <summary>
    /// Builds a dataset with a single "Name" column and a translated header. Rows follow the list
    /// order, each showing the alias DisplayText and keeping the alias in Tag. An empty list gives
    /// an empty grid.
    /// </summary>
    private AlfaDataSet GetDataSet()
    {
      var aDS = new AlfaDataSet("Name")
      {
        Info = new AlfaDataSetInfo()
      };
      aDS.Info.CreateColInfo(Tr.Translate("Name"), aDS.GetColIndex("Name"));

      var aProgramArray = _aliasManager.Aliases;
      for (var i = 0; i < aProgramArray.Count; i++)
      {
        var row = aDS.AddRow(aProgramArray[i].DisplayText);
        row.Tag = aProgramArray[i];
      }

      return aDS;
    }

    /// <summary>
    /// Opens the self-signed certificate dialog modally. The alias list is not touched.
    /// </summary>
    private void aDropDownSPSelfSignedCertOnClick(object sender, EventArgs e)
    {
      using var port = new AlfaAdminSelfSignedCertificate();
      port.ShowDialog(this);
    }
    #endregion
}
