/*
 * Lets the user edit an AlfaDsFilter in one of four layouts, chosen from the filter's Name when
 * the form loads. OnLoad shows the panels for that mode, fills the combo boxes and copies the
 * filter's argument and colors into the controls. Selecting an operation shows its help text and
 * may reset the argument to that operation's default. When the form closes with any result other
 * than Cancel, OnClosing validates the operation and argument and writes the control values back
 * into the same filter object; a failed check sets e.Cancel so the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;

namespace BellaTra
{
    /// <summary>
    /// Dialog for defining clumn filters
    /// </summary>
    public partial class FilterDefineDlg : Form
    {
        /// <summary>
        /// The filter being edited, shared by every handler; it must be assigned through Filter
        /// before the form loads, because SetMode reads its Name.
        /// </summary>
        AlfaDsFilter filter;
        /// <summary>
        /// Set once by SetMode and read by OnLoad and OnClosing to decide which controls are shown
        /// and which filter fields are written.
        /// </summary>
        Mode mode;

        public FilterDefineDlg()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Color is the first member, so it is also the mode when SetMode matches none of the names
        /// it knows.
        /// </summary>
        public enum Mode { Color, Picture, Font, ColorFont };
        /// <summary>
        /// Gets/sets the Filter
        /// </summary>
        public AlfaDsFilter Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        private void OnLoad(object sender, EventArgs e)
        {
            // Must run first, because every visibility decision below depends on mode.
            SetMode();  // set type of window appearance

            // Set special mode settings
            picturePanel.Visible = (mode == Mode.Picture);
            labelIconAltText.Visible = (mode == Mode.Picture);
            edtIconAltText.Visible = (mode == Mode.Picture);

            colorPanel.Visible = (mode == Mode.Color || mode == Mode.ColorFont);
            fontStylePanel.Visible = (mode == Mode.Font || mode == Mode.ColorFont);

            // setup stuff
            if (mode == Mode.Picture)
            {
                colorPanel.Visible = false;

                // Items are enum values, not text, because SetUpIconsSelector casts the selected
                // item back to TorlafenIconType.
                cmbIconType.Items.Add(AlfaIconType.HelpContentImage);
                cmbIconType.Items.Add(AlfaIconType.OriginalImage);
                cmbIconType.Items.Add(AlfaIconType.Predefined);
                // Selecting index 0 fires OnIconTypeChanged, and SetUpIconsSelector is then called
                // again directly.
                cmbIconType.SelectedIndex = 0;

                SetUpIconsSelector();


                cmbRenderStyle.Items.Add(Tr.Translate("Icon Only"));
                cmbRenderStyle.Items.Add(Tr.Translate("Text Followed by Icon"));
                cmbRenderStyle.Items.Add(Tr.Translate("Icon Followed by Text"));
                // OnClosing maps the selected index to a subtype, so these three entries must stay
                // in this order.
                cmbRenderStyle.SelectedIndex = 0;

                cmbAlignment.Items.Add(QuanoLix.HorizontalAlignment.Center);

                cmbAlignment.Items.Add(QuanoLix.HorizontalAlignment.Left);
                cmbAlignment.Items.Add(QuanoLix.HorizontalAlignment.Right);
                // OnClosing casts SelectedItem to HorizontalAlignment with no null check, so a
                // default selection is needed.
                cmbAlignment.SelectedIndex = 0;
            }
            else if (mode == Mode.ColorFont)
            {
                // Compress the Style Panel
                fontStylePanel.Width = 506;
                // Lays the three check boxes out in a single row, 161 pixels apart (19, 180, 341),
                // so they fit in a 30-pixel-high strip.
                fontStylePanel.Height = 30;
                chkBold.Left = 19;
                chkBold.Top = 8;
                chkItalic.Left = 180;
                chkItalic.Top = 8;
                chkUnderline.Left = 341;
                chkUnderline.Top = 8;
            }

            // Setup data
            string[] names = Enum.GetNames(typeof(AlfaDsFilterOperation));
            // Starts at 1, so the first name Enum.GetNames returns never appears in the list.
            for (int i = 1; i < names.Length; i++)
            {
                cmbOperation.Items.Add(names[i]);
            }

            if (filter != null)
            {
                // This must be set before SelectedItem below, because that assignment raises
                // OnOperationChanged, which checks the text now in edtValue.
                edtValue.Text = filter.Arg.Trim();
                fgColorPanel.BackColor = filter.FgColor;
                // ColorTranslator.ToHtml gives the name for a known color, for example "Red" for
                // Color.Red, and otherwise a hex string such as "#FF0000".
                labFgText.Text = ColorTranslator.ToHtml(filter.FgColor);
                bgColorPanel.BackColor = filter.BgColor;
                labBgText.Text = ColorTranslator.ToHtml(filter.BgColor);
                labTest.ForeColor = filter.FgColor;
                labTest.BackColor = filter.BgColor;
                // If the operation's name is not in the list, nothing is selected and OnClosing
                // will reject the dialog with "Invalid operation."
                cmbOperation.SelectedItem = filter.Operation.ToString();
            }

            // Switch language
            labOperation.Text = Tr.Translate("Operation");
            labLegendItemText.Text = Tr.Translate("Legend Item Text");
            labColumn.Text = Tr.Translate("Column Name");
            labArgument.Text = Tr.Translate("Argument(s)");
            // Three translated lines that tell the user to enter arguments in en-GB formats.
            labArgComment.Text = Tr.Translate("For real numbers and date values, use the format for the en-GB locale.") + "\r\n"
                                + Tr.Translate("Date format: dd/mm/yyyy") + "\r\n"
                                + Tr.Translate("Enter a number based on the following number format: 123.4");
            labFgColor.Text = Tr.Translate("Text Color");
            labBgColor.Text = Tr.Translate("Background Color");
            labTest.Text = Tr.Translate("Formatted Cell");
            labIcon.Text = Tr.Translate("Icon");
            chkBold.Text = Tr.Translate("Bold");
            chkItalic.Text = Tr.Translate("Italic");
            chkUnderline.Text = Tr.Translate("Underline");

            labelIconAltText.Text = Tr.Translate("Icon Alt Text");

            label1.Text = Tr.Translate("Icon Type");
            label2.Text = Tr.Translate("Render Style");

            btnCancel.Text = Tr.Translate("Cancel");

            // Runs after the explicit translations, over the form's whole control tree.
            FormsTr.TranslateControl(this);
        }
        private void OnSelectFgColor(object sender, EventArgs e)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.Color = fgColorPanel.BackColor;
            // The result is not checked, so the same test below also handles a cancelled dialog,
            // which reports whatever color it holds.
            dlg.ShowDialog();
            dlg.Dispose();

            // Empty and Transparent are rejected because SetColorFilter would refuse them when the
            // dialog closes.
            if (dlg.Color != System.Drawing.Color.Empty && dlg.Color != Color.Transparent)
            {
                fgColorPanel.BackColor = dlg.Color;
                labFgText.Text = ColorTranslator.ToHtml(dlg.Color);
                labTest.ForeColor = dlg.Color;
            }
        }
        private void OnSelectBgColor(object sender, EventArgs e)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.Color = bgColorPanel.BackColor;
            dlg.ShowDialog();
            dlg.Dispose();

            // Same rule as the text color: Empty and Transparent leave the panel and preview
            // unchanged.
            if (dlg.Color != System.Drawing.Color.Empty && dlg.Color != Color.Transparent)
            {
                bgColorPanel.BackColor = dlg.Color;
                labBgText.Text = ColorTranslator.ToHtml(dlg.Color);
                labTest.BackColor = dlg.Color;
            }
        }
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel closes the dialog without any validation and without writing to the filter.
            if (this.DialogResult == DialogResult.Cancel)
            {
                return;
            }

            // Operation
            string operation = (string)cmbOperation.SelectedItem;
            AlfaDsFilterOperation op = AlfaDsFilterOperation.None;
            try
            {
                // Parsing ignores case. A null selection makes Enum.Parse throw; the exception is
                // logged and op stays None, which triggers the warning below.
                op = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), operation, true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
            if (op == AlfaDsFilterOperation.None)
            {
                AlfaGui.ShowWarning(Tr.Translate("Invalid operation."));
                e.Cancel = true;
                return;
            }

            // Value
            string value = edtValue.Text.Trim();
            try
            {
                // CheckArgument signals an invalid argument by throwing. Its message is shown to
                // the user, and the dialog stays open.
                AlfaDsFilter.CheckArgument(op, value);
            }
            catch( Exception ex)
            {
                AlfaGui.ShowWarning( ex.Message);
                e.Cancel = true;
                return;
            }
            
            string legendItemText = edtLegendItemText.Text.Trim();

            switch (mode)
            {
                case Mode.ColorFont:
                    // On failure, SetColorFilter has already set e.Cancel and warned the user, so
                    // the common fields at the end are left unchanged.
                    if (!SetColorFilter(e))  return;
                    SetFontFilter();
                    break;
                case Mode.Color:
                    if (!SetColorFilter(e)) return;
                    break;
                case Mode.Picture:
                    if (cmbIcons.SelectedIndex != -1)
                    {
                        // Stored as "<icon type>:<icon name>", e.g. "OriginalImage:" followed by
                        // the selected AlfaIcon's Name; with no icon selected, Data keeps its
                        // previous value.
                        filter.Data = cmbIconType.SelectedItem.ToString() + ":" + ((AlfaIcon)cmbIcons.SelectedItem).Name;
                    }
                    filter.Alignment = (QuanoLix.HorizontalAlignment)cmbAlignment.SelectedItem; 
                    filter.SubType = AlfaDataSetColSubType.Picture;
                    this.Filter.IconAltText = edtIconAltText.Text.Trim();

                    // Overrides the Picture subtype set above: index 0 gives Picture, 1 gives
                    // IconText and 2 gives TextIcon.
                    switch (cmbRenderStyle.SelectedIndex)
                    {
                        case 0:
                            filter.SubType = AlfaDataSetColSubType.Picture;
                            break;
                        case 1:
                            filter.SubType = AlfaDataSetColSubType.IconText;
                            break;
                        case 2:
                            filter.SubType = AlfaDataSetColSubType.TextIcon;
                            break;
                    }
                    break;
                case Mode.Font:
                    SetFontFilter();
                    break;
            }

            // These fields are written in every mode, but only after the mode-specific checks
            // above have passed.
            filter.Operation = op;
            filter.Arg = value;
            filter.ColumnName = edtColumn.Text.Trim();
            filter.LegendText = legendItemText;
        }
        /// <summary>
        /// Returns false after warning the user and cancelling the close; the filter's colors are
        /// written only when both panels hold a usable color.
        /// </summary>
        private bool SetColorFilter(FormClosingEventArgs e)
        {
            if (fgColorPanel.BackColor == System.Drawing.Color.Empty || fgColorPanel.BackColor == System.Drawing.Color.Transparent)
            {
                AlfaGui.ShowWarning(Tr.Translate("Foreground color must be defined."));
                e.Cancel = true;
                return false;
            }
            if (bgColorPanel.BackColor == System.Drawing.Color.Empty || bgColorPanel.BackColor == System.Drawing.Color.Transparent)
            {
                AlfaGui.ShowWarning(Tr.Translate("Background color must be defined."));
                e.Cancel = true;
                return false;
            }
            filter.FgColor = fgColorPanel.BackColor;
            filter.BgColor = bgColorPanel.BackColor;
            return true;
        }
        private void SetFontFilter()
        {
            filter.FontStyle.Bold = chkBold.Checked;
            filter.FontStyle.Italic = chkItalic.Checked;
            filter.FontStyle.Underline = chkUnderline.Checked;
        }
        private void OnOperationChanged(object sender, EventArgs e)
        {
            // This is null until an item has been selected; Enum.Parse then throws, and the outer
            // catch logs the exception.
            string operation = (string)cmbOperation.SelectedItem;
            labOperationComments.Text = "";

            AlfaDsFilterOperation op = AlfaDsFilterOperation.None;
            try
            {
                op = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), operation, true);
                labOperationComments.Text = AlfaDsFilter.GetOperationHelp(op);

                // test filter by argument
                try
                {
                    AlfaDsFilter.CheckArgument(op, edtValue.Text.Trim());
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
                    // An argument that fails the check is replaced on the filter itself as well as
                    // in the text box, so the change remains even if the dialog is later
                    // cancelled.
                    filter.Arg = AlfaDsFilter.GetOperationDefaultArgument(op);
                    edtValue.Text = this.filter.Arg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex);
            }
        }
        private void OnIconTypeChanged(object sender, EventArgs e)
        {
            SetUpIconsSelector();
        }
        private void SetUpIconsSelector()
        {
            // Requires a selected item; the items are AlfaIconType values, so the cast unboxes the
            // enum directly.
            AlfaIconType t = (AlfaIconType)cmbIconType.SelectedItem;
            cmbIcons.IconType = t;
        }
        private void SetMode()
        {
            // Names are compared case-insensitively with the invariant culture. Both
            // RowColorAssignment and ColorAssignment select Color mode.
            if (filter.Name.Equals("PictureAssignment", StringComparison.InvariantCultureIgnoreCase))
            {
                this.mode = Mode.Picture;
            }
            else if (filter.Name.Equals("RowColorAssignment", StringComparison.InvariantCultureIgnoreCase)
                || filter.Name.Equals("ColorAssignment", StringComparison.InvariantCultureIgnoreCase))
            {
                this.mode = Mode.Color;
            }
            else if (filter.Name.Equals("FontStyleAssignment", StringComparison.InvariantCultureIgnoreCase))
            {
                this.mode = Mode.Font;
            }
            else if (filter.Name.Equals("FontStyleColorAssignment", StringComparison.InvariantCultureIgnoreCase))
            {
                this.mode = Mode.ColorFont;
            }
        }
    }
}
