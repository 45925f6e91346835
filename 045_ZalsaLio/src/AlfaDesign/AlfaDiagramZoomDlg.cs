/*
 * Lets the user pick a diagram zoom from radio choices that all sit in one panel, so checking one
 * unchecks the others. The constructor builds the choices, puts the present percentage into the
 * custom field and then marks the choice that matches the zoom state. OnOk reads the checked
 * choice back and writes it into the same zoom state object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace AlfaDesign
{
  /// <summary>
  /// The diagram's zoom: a fixed percentage, or the zoom that fits the diagram to the window
  /// (whole, width or height). OK writes the choice into the zoom state the dialog was given
  /// (ZoomIndex and ZoomSize; a fitting zoom keeps its negative track index and the percentage it
  /// gives now), the diagram control then applies it.
  /// </summary>
  public class AlfaDiagramZoomDlg : Form
  {
    /// <summary>
    /// Indexed in step with fixedButtons. SelectCurrent and OnOk map between a percentage and its
    /// button by this index, so 150 is fixedButtons[5].
    /// </summary>
    private static readonly int[] percentages = { 10, 25, 50, 75, 100, 150, 200, 400 };

    private readonly AlfaDiagramZoomState zoomState;
    /// <summary>
    /// Kept only for GetTrackZoomScaling in OnOk, so a fitting zoom is worked out from the sizes
    /// given when the dialog was opened.
    /// </summary>
    private readonly Size controlSize;
    private readonly Size diagramSize;
    private readonly RadioButton[] fixedButtons = new RadioButton[percentages.Length];
    private readonly RadioButton fitFullButton;
    private readonly RadioButton fitWidthButton;
    private readonly RadioButton fitHeightButton;
    private readonly RadioButton customButton;
    private readonly NumericUpDown customValue;

    public AlfaDiagramZoomDlg(AlfaDiagramZoomState aZoomState, Size aControlSize, Size aDiagramSize)
    {
      zoomState = aZoomState;
      controlSize = aControlSize;
      diagramSize = aDiagramSize;

      Text = Tr.Translate("Zoom");
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;

      FlowLayoutPanel choices = new FlowLayoutPanel();
      choices.FlowDirection = FlowDirection.TopDown;
      choices.Dock = DockStyle.Fill;
      choices.AutoScroll = true;
      for (int i = 0; i < percentages.Length; i++)
      {
        fixedButtons[i] = CreateChoice(percentages[i] + " %");
        choices.Controls.Add(fixedButtons[i]);
      }
      fitFullButton = CreateChoice(Tr.Translate("Fit to Window"));
      fitWidthButton = CreateChoice(Tr.Translate("Fit Width"));
      fitHeightButton = CreateChoice(Tr.Translate("Fit Height"));
      customButton = CreateChoice(Tr.Translate("Percent") + ":");
      customValue = new NumericUpDown();
      customValue.Minimum = 1;
      customValue.Maximum = 32000;
      // NumericUpDown throws when Value lies outside Minimum..Maximum, so ZoomSize is clamped
      // first: 0 becomes 1 and 50000 becomes 32000.
      customValue.Value = Math.Max(1, Math.Min(32000, zoomState.ZoomSize));
      // Attached after the start value is set, so that setting it does not check the custom choice
      // before SelectCurrent runs.
      customValue.ValueChanged += (s, e) => customButton.Checked = true;
      choices.Controls.Add(fitFullButton);
      choices.Controls.Add(fitWidthButton);
      choices.Controls.Add(fitHeightButton);
      choices.Controls.Add(customButton);
      choices.Controls.Add(customValue);

      Button btnOk = new Button();
      btnOk.Text = Tr.Translate("OK");
      btnOk.DialogResult = DialogResult.OK;
      btnOk.Click += new EventHandler(OnOk);
      Button btnCancel = new Button();
      btnCancel.Text = Tr.Translate("Cancel");
      btnCancel.DialogResult = DialogResult.Cancel;
      FlowLayoutPanel buttons = new FlowLayoutPanel();
      buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Dock = DockStyle.Bottom;
      buttons.Height = 35;
      buttons.Controls.Add(btnCancel);
      buttons.Controls.Add(btnOk);

      Controls.Add(choices);
      Controls.Add(buttons);
      AcceptButton = btnOk;
      CancelButton = btnCancel;
      ClientSize = new Size(220, 360);

      // Runs last because it needs every choice to be built.
      SelectCurrent();
    }

    private static RadioButton CreateChoice(string aText)
    {
      RadioButton rb = new RadioButton();
      rb.Text = aText;
      rb.AutoSize = true;
      return rb;
    }

    /// <summary>The choice that stands for the zoom state's present zoom.</summary>
    private void SelectCurrent()
    {
      // ZoomIndex is tested before ZoomSize because a fitting zoom also holds a percentage. A fit
      // that gives 100 still shows "Fit to Window", not "100 %".
      if (zoomState.ZoomIndex == AlfaDiagramZoomState.TrackFull)
        fitFullButton.Checked = true;
      else if (zoomState.ZoomIndex == AlfaDiagramZoomState.TrackWidth)
        fitWidthButton.Checked = true;
      else if (zoomState.ZoomIndex == AlfaDiagramZoomState.TrackHeight)
        fitHeightButton.Checked = true;
      else
      {
        // A percentage not in the list, such as 120, gives -1 and selects the custom choice, whose
        // field already shows 120.
        int i = Array.IndexOf(percentages, zoomState.ZoomSize);
        if (i >= 0)
          fixedButtons[i].Checked = true;
        else
          customButton.Checked = true;
      }
    }

    private void OnOk(object sender, EventArgs e)
    {
      // 0 marks that no fit choice is checked.
      int track = 0;
      if (fitFullButton.Checked)
        track = AlfaDiagramZoomState.TrackFull;
      else if (fitWidthButton.Checked)
        track = AlfaDiagramZoomState.TrackWidth;
      else if (fitHeightButton.Checked)
        track = AlfaDiagramZoomState.TrackHeight;

      if (track != 0)
      {
        zoomState.ZoomIndex = track;
        // The percentage the fit gives is stored next to its track index.
        zoomState.ZoomSize = zoomState.GetTrackZoomScaling(track, controlSize, diagramSize);
        // A fit choice skips SetZoomIndex.
        return;
      }

      // The custom field is the default. A checked fixed button overrides it, so "75 %" gives 75
      // whatever the field holds. If nothing is checked, the field's value is used.
      int percents = (int)customValue.Value;
      for (int i = 0; i < percentages.Length; i++)
      {
        if (fixedButtons[i].Checked)
          percents = percentages[i];
      }
      zoomState.SetZoomIndex(percents);
    }
  }
}
