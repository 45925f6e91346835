/*
 * Edits one display filter held in the presentation object's globals under "curr_filter", through
 * a form whose controls depend on the filter's kind. The kind is picked from the filter's Name and
 * decides whether picture, color, font or color-plus-font controls are shown. On entering the
 * view, filter values are copied into the controls. Button clicks on the operation or icon-type
 * combos refresh the operation help, the default argument or the icon list. On a confirmed exit,
 * control values are validated and written back into the same filter. Each handler first calls
 * EnsureVars, which re-reads the filter, the controls and the mode from the view.
 */
using System;
using System.Drawing;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Registered as an editor handler; each public method is bound to a view event by its
    /// AlfaMethod attribute rather than called directly.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class QueryInstructionsFilter : AlfaExecutable
    {
        /// <summary>
        /// Re-read from the view's globals on every EnsureVars call, so edits go straight into the
        /// shared filter object and no copy is kept between events.
        /// </summary>
        private AlfaDsFilter filter;


        private AlfaControl cmbOperation;
        private AlfaControl labOpHelp;
        private AlfaControl edtCol;
        private AlfaControl edtArg;
        private AlfaControl edtLegendText;
        private AlfaControl edtAltText;
        private AlfaControl cmbIconType;
        private AlfaControl cmbIcon;
        private AlfaControl cmbRenderStyle;
        private AlfaControl cmbAlignment;
        private AlfaControl edtForeColor;
        private AlfaControl edtBackColor;
        private AlfaControl valFormCell;
        private AlfaControl chkBold;
        private AlfaControl chkItalic;
        private AlfaControl chkUnderline;
        /// <summary>
        /// Color is the first member, so a new instance starts in Color mode until EnsureVars
        /// matches a filter name.
        /// </summary>
        public enum Mode { Color, RowColor, Picture, Font, ColorFont };
        /// <summary>
        /// Set only in EnsureVars; a filter name that matches none of its checks leaves the
        /// previous value in place.
        /// </summary>
        private Mode mode;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                EnsureVars(aView);

                //
                // Operation
                //
                AlfaStrArray dss = new AlfaStrArray(System.Enum.GetNames(typeof(AlfaDsFilterOperation)));
                // The combo rows are the enum names in declaration order, which lets IndexOf below
                // and Enum.Parse in GetOpSelString map between row and operation by name.
                cmbOperation.DataSet = Cntx.CreateStringDataSet(dss, false, false, false);

                int idx = dss.IndexOf(filter.Operation.ToString());
                // An operation name not found in the list gives -1, and the combo is then left
                // with no selection.
                if (idx >= 0)
                {
                    cmbOperation.DataSet.Select(idx, true);
                }

                //
                // Attribute name
                //
                edtArg.Data = filter.Arg;

                // Runs after edtArg is filled so that an argument the current operation rejects is
                // replaced by that operation's default, and so that the help label shows on first
                // display.
                OperationChanged();

                edtAltText.Visible = mode == Mode.Picture;
                cmbIconType.Visible = mode == Mode.Picture;
                cmbIcon.Visible = mode == Mode.Picture;
                cmbRenderStyle.Visible = mode == Mode.Picture;
                cmbAlignment.Visible = mode == Mode.Picture;

                // Row-color and plain color filters share the same two color boxes and the preview
                // cell.
                edtForeColor.Visible = (mode == Mode.Color || mode == Mode.ColorFont || mode == Mode.RowColor);
                edtBackColor.Visible = (mode == Mode.Color || mode == Mode.ColorFont || mode == Mode.RowColor);
                valFormCell.Visible = (mode == Mode.Color || mode == Mode.ColorFont || mode == Mode.RowColor);

                chkBold.Visible = (mode == Mode.Font || mode == Mode.ColorFont);
                chkItalic.Visible = (mode == Mode.Font || mode == Mode.ColorFont);
                chkUnderline.Visible = (mode == Mode.Font || mode == Mode.ColorFont);
                

                // Only in the combined mode are italic and underline moved to fixed positions, so
                // the font boxes can share the form with the color boxes.
                if (mode == Mode.ColorFont)
                {
                    chkItalic.Top = 366;
                    chkItalic.Left = 254;

                    chkUnderline.Top = 366;
                    chkUnderline.Left = 476;
                }

                switch (mode)
                {
                    case Mode.Picture:

                        //
                        // icon
                        //

                        AlfaStrArray sIconSize = new AlfaStrArray(3);
                        // Rows are added as enum names because SetIconsCombo and OnExitView read
                        // them back with Enum.Parse and as the prefix of filter.Data.
                        sIconSize.Add(AlfaIconType.Small.ToString());
                        sIconSize.Add(AlfaIconType.Large.ToString());
                        sIconSize.Add(AlfaIconType.Free.ToString());

                        AlfaDataSet dsIconSize = Cntx.CreateStringDataSet(sIconSize, false, false, false);
                        // A selection must exist before SetIconsCombo, which reads
                        // SelectedIndexes[0] without checking the count.
                        dsIconSize.Select(0, true);

                        cmbIconType.DataSet = dsIconSize;

                        SetIconsCombo();

                        //
                        // render style
                        //
                        AlfaStrArray names = new AlfaStrArray(Tr.Translate("Icon Only") + ";" + Tr.Translate("Text Followed by Icon") + ";" + Tr.Translate("Icon Followed by Text"), ';');
                        AlfaDataSet dsRenderStyle = Cntx.CreateStringDataSet(names, false, false, false);
                        // Row order here is matched by index in OnExitView: 0 gives SubType None,
                        // 1 gives Icon and 2 gives IconText.
                        dsRenderStyle.Select(0, true);
                        cmbRenderStyle.DataSet = dsRenderStyle;
                        //
                        // Aligement
                        //
                        AlfaStrArray alNames = new AlfaStrArray(Tr.Translate("Center") + ";" + Tr.Translate("Left") + ";" + Tr.Translate("Right"), ';');
                        AlfaDataSet dsAlign = Cntx.CreateStringDataSet(alNames, false, false, false);
                        // Row 0 is Center, 1 Left and 2 Right, which is the index mapping
                        // OnExitView uses when writing filter.Alignment.
                        dsAlign.Select(0, true);
                        cmbAlignment.DataSet = dsAlign;

                        break;

                    case Mode.Color:
                    case Mode.RowColor:
                        //
                        // Colors
                        //
                        ColorToControl();
                        break;
                    case Mode.Font:
                        //
                        // Font
                        //
                        FontToControl();
                        break;
                    case Mode.ColorFont:
                        //
                        // Colors
                        //
                        ColorToControl();
                        //
                        // Font
                        //
                        FontToControl();
                        break;
                }

            }
            catch (Exception e)
            {
                // Any failure is reported on the view instead of being thrown out of the event.
                aView.ErrorState.Set(e, AppError.Error);
            }


        }

        /// <summary>
        /// Writes HTML color strings that ColorFromControl parses back; for example, an ARGB color
        /// of 255,0,0 that was not built from a known color name becomes "#FF0000".
        /// </summary>
        private void ColorToControl()
        {
            edtBackColor.Data = ColorTranslator.ToHtml(filter.BgColor);
            edtForeColor.Data = ColorTranslator.ToHtml(filter.FgColor);
        }

        private void FontToControl()
        {
            // bool.ToString gives "True" or "False", which FontFromControl compares in lower case,
            // so the values survive the round trip.
            chkBold.Data = filter.FontStyle.Bold.ToString(CultureInfo.InvariantCulture);
            chkItalic.Data = filter.FontStyle.Italic.ToString(CultureInfo.InvariantCulture);
            chkUnderline.Data = filter.FontStyle.Underline.ToString(CultureInfo.InvariantCulture);
        }


        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                EnsureVars(aView);

                // Only the preview cell is handled; it shows the colors currently typed in the
                // edit boxes, not those stored on the filter.
                if (aCtrl.Name == "valFormCell")
                {
                    aCtrl.Data = Tr.Translate("Formatted Cell");
                    // cast to TorlafenControl to address ITorlafenControl.Style shortcomings
                    var alfaCtrl = aCtrl as AlfaControl;
                    // An empty box leaves that part of the preview style unchanged, while text
                    // that FromHtml cannot parse throws and ends up in the view's error state.
                    if (edtBackColor.Data != "")
                    {
                        alfaCtrl.Style.BgColor = ColorTranslator.FromHtml(edtBackColor.Data);

                    }
                    if (edtForeColor.Data != "")
                    {
                        alfaCtrl.Style.Font.Color = ColorTranslator.FromHtml(edtForeColor.Data);
                    }

                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnSubmitOperation(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                EnsureVars(aView);

                // The names compared are view control names; the icon-type combo is named
                // "cbxIconType" in the view even though its field is cmbIconType.
                if (aCtrl.Name == "cmbOperation")
                {
                    OperationChanged();

                }
                if (aCtrl.Name == "cbxIconType")
                {
                    IconTypeChanged();

                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes skips everything, so a cancelled edit leaves the filter untouched.
            if (bRes)
            {
                try
                {
                    EnsureVars(aView);

                    AlfaDsFilterOperation op = AlfaDsFilterOperation.None;
                    // With no selection the operation stays None and is rejected below; a name
                    // that fails to parse is only logged and is rejected the same way.
                    if (cmbOperation.DataSet.SelectedIndexes.Count > 0)
                    {
                        string opSel = GetOpSelString();
                        try
                        {
                            op = (AlfaDsFilterOperation)System.Enum.Parse(typeof(AlfaDsFilterOperation), opSel, true);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
                        }
                    }

                    if (op == AlfaDsFilterOperation.None)
                    {
                        throw new AlfaSolutionException(Tr.Translate("Invalid operation."));
                    }

                    // Operation is written before any further check, so a later exception leaves
                    // the filter with the new operation and its old values for everything else.
                    filter.Operation = op;



                    string arg = edtArg.Data;


                    // The library's argument error is rethrown as a TorlafenSolutionException with
                    // the same message, so the view reports it as a solution error. Nothing on the
                    // filter has been written yet except Operation.
                    try
                    {
                        AlfaDsFilter.CheckArgument(op, arg);
                    }
                    catch (Exception e)
                    {
                        throw new AlfaSolutionException(e.Message);
                    }
                    switch (mode)
                    {
                        case Mode.Picture:
                            // Reset first so that, when no icon is selected, the filter ends up
                            // with SubType None and its Data, alignment and render style keep
                            // their previous values.
                            filter.SubType = AlfaDataSetColSubType.None;
                            if (cmbIcon.DataSet.SelectedIndexes.Count > 0)
                            {
                                string icoType = cmbIconType.DataSet[cmbIconType.DataSet.SelectedIndexes[0]][0].ToString();
                                string ico = cmbIcon.DataSet[cmbIcon.DataSet.SelectedIndexes[0]][0].ToString();
                                // An empty icon name leaves filter.Data as it was; otherwise Data
                                // becomes type and name joined by a colon, for example "Large" and
                                // "arrow" give "Large:arrow".
                                if (ico != "")
                                {
                                    filter.Data = icoType + ":" + ico;

                                }
                                switch (cmbRenderStyle.DataSet.SelectedIndexes[0])
                                {
                                    case 0: filter.SubType = AlfaDataSetColSubType.None; break;
                                    case 1: filter.SubType = AlfaDataSetColSubType.Icon; break;
                                    case 2: filter.SubType = AlfaDataSetColSubType.IconText; break;
                                }
                                switch (cmbAlignment.DataSet.SelectedIndexes[0])
                                {
                                    case 0: filter.Alignment = HorizontalAlignment.Center; break;
                                    case 1: filter.Alignment = HorizontalAlignment.Left; break;
                                    case 2: filter.Alignment = HorizontalAlignment.Right; break;
                                }
                            }
                            break;
                        case Mode.Color:
                        case Mode.RowColor:
                            //
                            // Colors
                            //
                            ColorFromControl();
                            break;
                        case Mode.Font:
                            //
                            // Font
                            //
                            FontFromControl();
                            break;
                        case Mode.ColorFont:
                            //
                            // Colors
                            //
                            ColorFromControl();
                            //
                            // Font
                            //
                            FontFromControl();

                            break;
                    }
                    // Arg and the three texts below are written only after the mode-specific step
                    // succeeds; a color error thrown there leaves them unchanged.
                    filter.Arg = arg;



                    filter.LegendText = edtLegendText.Data;
                    filter.IconAltText = edtAltText.Data;
                    // The column name is written back from edtCol, although nothing in this class
                    // fills edtCol from the filter.
                    filter.ColumnName = edtCol.Data;
                }
                catch (Exception e)
                {
                    aView.ErrorState.Set(e, AppError.Error);
                }
            }

        }

        private void ColorFromControl()
        {
            // Color.Empty marks "not parsed": an empty box, or text that FromHtml rejects and
            // whose exception is only logged, both leave it Empty and trigger the error below.
            Color vBgColor = Color.Empty;
            try
            {
                vBgColor = ColorTranslator.FromHtml(edtBackColor.Data);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }

            // A transparent color is rejected in the same way as a missing one.
            if (vBgColor == Color.Empty || vBgColor == Color.Transparent)
            {
                throw new AlfaSolutionException(Tr.Translate("Background color must be defined."));
            }

            Color vFgColor = Color.Empty;
            try
            {
                vFgColor = ColorTranslator.FromHtml(edtForeColor.Data);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }

            if (vFgColor == Color.Empty || vFgColor == Color.Transparent)
            {
                throw new AlfaSolutionException(Tr.Translate("Foreground color must be defined."));
            }

            // Both colors are assigned only after both have passed, so a failing foreground keeps
            // the filter's old background as well.
            filter.FgColor = vFgColor;
            filter.BgColor = vBgColor;
        }

        private void FontFromControl()
        {
            // Any text other than "true" in any letter case, including an empty string, counts as
            // false.
            filter.FontStyle.Bold = chkBold.Data.ToLowerInvariant() == "true";
            filter.FontStyle.Italic = chkItalic.Data.ToLowerInvariant() == "true";
            filter.FontStyle.Underline = chkUnderline.Data.ToLowerInvariant() == "true";

        }

        /// <summary>
        /// Returns the name in the first selected row, or an empty string when nothing is selected,
        /// which makes the caller's Enum.Parse fail.
        /// </summary>
        private string GetOpSelString()
        {
            string opSel = "";
            if (cmbOperation.DataSet.SelectedIndexes.Count > 0)
            {

                var si = cmbOperation.DataSet.SelectedIndexes[0];
                opSel = cmbOperation.DataSet[si][0].ToString();
            }

            return opSel;
        }

        private void OperationChanged()
        {
            // Cleared first so that a selection that cannot be parsed leaves the help label blank
            // rather than showing the previous operation's help.
            labOpHelp.Data = "";



            AlfaDsFilterOperation op = AlfaDsFilterOperation.None;
            try
            {

                string opSel = GetOpSelString();
                op = (AlfaDsFilterOperation)System.Enum.Parse(typeof(AlfaDsFilterOperation), opSel, true);

                labOpHelp.Data = AlfaDsFilter.GetOperationHelp(op);

                try
                {
                    // The argument is checked trimmed but left as typed; only when the check
                    // throws is it overwritten with the operation's default, so switching
                    // operations replaces an argument the new operation rejects.
                    AlfaDsFilter.CheckArgument(op, edtArg.Data.Trim());
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
                    edtArg.Data = AlfaDsFilter.GetOperationDefaultArgument(op);
                }



            }
            catch (Exception e)
            {
                // Failures here are only logged, because this runs on every operation change and
                // on entering the view.
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
        }

        private void IconTypeChanged()
        {
            SetIconsCombo();
        }

        /// <summary>
        /// Reads the selected icon type, lists every icon of that type by name and rebinds cmbIcon,
        /// which drops any earlier icon selection.
        /// </summary>
        private void SetIconsCombo()
        {
            string icoType = cmbIconType.DataSet[cmbIconType.DataSet.SelectedIndexes[0]][0].ToString();

            AlfaIconType iType = (AlfaIconType)System.Enum.Parse(typeof(AlfaIconType), icoType, true);

            AlfaIconArray icons = Cntx.ModelSource.IconManager.GetAllIcons(iType);

            AlfaStrArray names = new AlfaStrArray(icons.Count);

            for (int i = 0; i < icons.Count; i++)
            {
                AlfaIcon icon = icons[i];
                names.Add(icon.Name);
            }

            AlfaDataSet dsIcons = Cntx.CreateStringDataSet(names, true, true, false);

            cmbIcon.DataSet = dsIcons;

            // The SubType string tells the combo how to render its rows for each icon size.
            switch (iType)
            {
                case AlfaIconType.Small:
                    cmbIcon.SubType = "Icon";
                    break;
                case AlfaIconType.Free:
                    cmbIcon.SubType = "IconFree";
                    break;
                case AlfaIconType.Large:
                    cmbIcon.SubType = "IconLarge";
                    break;
            }
        }

        /// <summary>
        /// Must run at the start of every handler, because the fields are all reloaded here from
        /// the current view and its activator's globals.
        /// </summary>
        private void EnsureVars(IAlfaView aView)
        {
            AlfaPresentationObject apo = aView.Activator as AlfaPresentationObject;

            // The cast throws if the global holds another type, and the exception then reaches the
            // calling handler's catch.
            filter = (AlfaDsFilter)apo.Globals["curr_filter"];

            //
            // Obtain lists of controls
            // 


            labOpHelp = aView.FindControl("labOpHelp") as AlfaControl;

            cmbOperation = aView.FindControl("cmbOperation") as AlfaControl;
            edtCol = aView.FindControl("edtCol") as AlfaControl;
            edtArg = aView.FindControl("edtArg") as AlfaControl;
            edtLegendText = aView.FindControl("edtLegendText") as AlfaControl;

            edtAltText = aView.FindControl("edtAltText") as AlfaControl;

            cmbIconType = aView.FindControl("cbxIconType") as AlfaControl;
            cmbIcon = aView.FindControl("cmbIcon") as AlfaControl;
            cmbRenderStyle = aView.FindControl("cbxRenderStyle") as AlfaControl;
            cmbAlignment = aView.FindControl("cbxAlignment") as AlfaControl;

            edtForeColor = aView.FindControl("edtForeColor") as AlfaControl;
            edtBackColor = aView.FindControl("edtBackColor") as AlfaControl;
            valFormCell = aView.FindControl("valFormCell") as AlfaControl;
            chkBold = aView.FindControl("chkBold") as AlfaControl;
            chkItalic = aView.FindControl("chkItalic") as AlfaControl;
            chkUnderline = aView.FindControl("chkUnderline") as AlfaControl;

            // Names are compared case-insensitively, and "ColorAssignment" and
            // "RowColorAssignment" both select RowColor, so Mode.Color is only in effect when no
            // name matches on a new instance.
            if (filter.Name.Equals("PictureAssignment", StringComparison.InvariantCultureIgnoreCase))
                mode = Mode.Picture;
            else
            if (filter.Name.Equals("RowColorAssignment", StringComparison.InvariantCultureIgnoreCase) || filter.Name.Equals("ColorAssignment", StringComparison.InvariantCultureIgnoreCase))
                mode = Mode.RowColor;
            else
            if (filter.Name.Equals("FontStyleAssignment", StringComparison.InvariantCultureIgnoreCase))
                mode = Mode.Font;
            else
            if (filter.Name.Equals("FontStyleColorAssignment", StringComparison.InvariantCultureIgnoreCase))
                mode = Mode.ColorFont;


        }

    }

}
