using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;

namespace AlfaDesign
{
  /// <summary>
  /// The desktop form of the configuration editor that the web drives through
  /// AlfaCustomizeViewHandler: one AlfaCustomizeHandler initialised on the view, its view schemes
  /// and base classes to choose the level from, the level's data set to edit, and Enable, Disable
  /// and Reset of the level's explicit settings. OK saves every level into the database; the
  /// handler is reset on closing either way.
  /// </summary>
  public class ObjectConfigurationDlg : Form
  {
    private readonly AlfaCustomizeHandler handler;
    private readonly ComboBox cmbViewSchemes;
    private readonly ComboBox cmbBaseClasses;
    private readonly AlfaGrid grid;
    private readonly Label lblInherited;
    private readonly Button btnEnable;
    private readonly Button btnDisable;
    private readonly Button btnReset;

    /// <summary>
    /// Throws, as AlfaCustomizeHandler.Init does, when the view cannot be configured.
    /// </summary>
    public ObjectConfigurationDlg(AlfaView aView)
    {
      handler = new AlfaCustomizeHandler(aView.ModelSource);
      handler.Init(aView);

      Text = Tr.Translate("Configuration") + " - " + handler.Name;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = false;

      cmbViewSchemes = new ComboBox();
      cmbViewSchemes.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbViewSchemes.Width = 200;
      for (int i = 0; i < handler.ViewSchemes.Count; i++)
        cmbViewSchemes.Items.Add(handler.ViewSchemes[i].Name);
      cmbViewSchemes.SelectedItem = handler.CurrentViewScheme.Name;

      cmbBaseClasses = new ComboBox();
      cmbBaseClasses.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbBaseClasses.Width = 200;
      for (int i = 0; i < handler.BaseClasses.Count; i++)
        cmbBaseClasses.Items.Add(handler.BaseClasses[i]);
      cmbBaseClasses.SelectedItem = handler.CurrentBaseClass;

      Label lblObject = new Label();
      lblObject.AutoSize = true;
      lblObject.Text = handler.ObjectType + ": " + handler.ObjectName;
      Label lblViewScheme = new Label();
      lblViewScheme.AutoSize = true;
      lblViewScheme.Text = Tr.Translate("View Scheme");
      Label lblBaseClass = new Label();
      lblBaseClass.AutoSize = true;
      lblBaseClass.Text = Tr.Translate("Base Class");
      lblInherited = new Label();
      lblInherited.AutoSize = true;

      FlowLayoutPanel top = new FlowLayoutPanel();
      top.Dock = DockStyle.Top;
      top.Height = 60;
      top.Controls.Add(lblObject);
      top.SetFlowBreak(lblObject, true);
      top.Controls.Add(lblViewScheme);
      top.Controls.Add(cmbViewSchemes);
      top.Controls.Add(lblBaseClass);
      top.Controls.Add(cmbBaseClasses);

      btnEnable = new Button();
      btnEnable.AutoSize = true;
      btnEnable.Text = handler.EnableText;
      btnEnable.Click += (s, e) => Execute(handler.EnableCstm);
      btnDisable = new Button();
      btnDisable.AutoSize = true;
      btnDisable.Click += (s, e) => Execute(handler.DisableCstm);
      btnReset = new Button();
      btnReset.AutoSize = true;
      btnReset.Text = Tr.Translate("Reset");
      btnReset.Click += (s, e) => Execute(handler.Reset);
      Button btnOk = new Button();
      btnOk.Text = Tr.Translate("OK");
      btnOk.DialogResult = DialogResult.OK;
      Button btnCancel = new Button();
      btnCancel.Text = Tr.Translate("Cancel");
      btnCancel.DialogResult = DialogResult.Cancel;

      FlowLayoutPanel bottom = new FlowLayoutPanel();
      bottom.Dock = DockStyle.Bottom;
      bottom.Height = 64;
      bottom.Controls.Add(lblInherited);
      bottom.SetFlowBreak(lblInherited, true);
      bottom.Controls.Add(btnEnable);
      bottom.Controls.Add(btnDisable);
      bottom.Controls.Add(btnReset);
      bottom.Controls.Add(btnOk);
      bottom.Controls.Add(btnCancel);

      grid = new AlfaGrid();
      grid.Dock = DockStyle.Fill;

      Controls.Add(grid);
      Controls.Add(top);
      Controls.Add(bottom);
      AcceptButton = btnOk;
      CancelButton = btnCancel;
      ClientSize = new Size(700, 500);

      cmbViewSchemes.SelectedIndexChanged += (s, e) => SelectLevel();
      cmbBaseClasses.SelectedIndexChanged += (s, e) => SelectLevel();
      SelectLevel();
    }

    /// <summary>
    /// Selects the level of the chosen base class and view scheme and shows it.
    /// </summary>
    private void SelectLevel()
    {
      handler.SetCurrentCstmItem((string)cmbBaseClasses.SelectedItem, (string)cmbViewSchemes.SelectedItem);
      ShowLevel();
    }

    /// <summary>
    /// Runs Enable, Disable or Reset on the current level, which rebuilds its data set.
    /// </summary>
    private void Execute(Action anAction)
    {
      try
      {
        anAction();
        ShowLevel();
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(this, e);
      }
    }

    /// <summary>
    /// Shows the current level's data set and inherited exclusion; Enable is offered while the
    /// level inherits, Disable and Reset once it has explicit settings (as the web dialog's buttons).
    /// </summary>
    private void ShowLevel()
    {
      AlfaCustomizeHandler.CstmItemInfo item = handler.CurrentCstmItem;
      if (item != null && item.DS != null && item.DS.Info != null)
      {
        // The grid shows the level's own data set: no row selection, navigation or quality column.
        item.DS.Info.ShowSelectRowColumn = false;
        item.DS.Info.NavigateOnRow = false;
        item.DS.Info.ShowDataQualityCol = false;
      }
      grid.DataSet = item != null ? item.DS : null;
      lblInherited.Text = item != null ? item.InheritedExclusion : "";

      bool inherits = item != null && item.DesignChanges == AlfaCustomizeHandler.DesignChanges.Inherited;
      btnEnable.Enabled = inherits;
      btnDisable.Enabled = item != null && !inherits;
      btnReset.Enabled = item != null && !inherits;
      btnDisable.Text = item != null && item.Parent == null ? handler.DisableTopLevelText : handler.DisableText;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      try
      {
        if (DialogResult == DialogResult.OK)
          handler.SaveIntoDatabase();
      }
      catch (Exception x)
      {
        AlfaGui.ShowError(this, x);
      }
      finally
      {
        handler.ResetAfterCustomization();
      }
      base.OnFormClosed(e);
    }
  }
}
