/*
 * Converts older object-view cockpits into generated view definitions. MigrateTo70 walks the
 * object views, passes each cockpit of a view that has any to MigrateCockpitTo70, then hands that
 * view back to the view manager's ChangeObject. For a cockpit with entries but no view definition
 * yet, a default view definition is created and its Table1 control is filled on a four-column
 * grid. Profile properties come first, as caption and value cells built by the two Create helpers,
 * followed by a caption and view control pair for each graphic view or report entry. The row,
 * control-name and tab-order counters carry over from the profile phase to the view phase, and the
 * table layout is written last from the final row count.
 */
using QuanoLix;
using System;
using System.ComponentModel.Design.Serialization;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Drawing;
using System.Text.Json;

namespace AlfaCore;

public class CockpitMigration
{
    /// <summary>
    /// Model source that supplies the view manager, report manager and context which the migration
    /// reads and updates.
    /// </summary>
    private AlfaModelSource ms;
    public CockpitMigration(AlfaModelSource aMS)
    {
        ms = aMS;
    }

    /// <summary>
    /// Views without cockpits are left untouched. A view with cockpits goes to ChangeObject even
    /// when each of its cockpits was skipped, because the bool result of MigrateCockpitTo70 is not
    /// checked.
    /// </summary>
    public void MigrateTo70()
    {
        for (int vI = 0; vI < ms.ViewManager.ObjectViews.Count; vI++)
        {
            AlfaObjectViewDef ov = ms.ViewManager.ObjectViews[vI];

            if (ov.Cockpits.Count > 0)
            {
                for (int cI = 0; cI < ov.Cockpits.Count; cI++)
                {
                    MigrateCockpitTo70(ov, ov.Cockpits[cI]);
                }
                ms.ViewManager.ChangeObject(ov);
            }
        }
    }
    /// <summary>
    /// Returns false without changes for a cockpit with no entries or one that already has a view
    /// definition, so a second run leaves migrated cockpits alone; otherwise it builds the view and
    /// returns true.
    /// </summary>
    private bool MigrateCockpitTo70(AlfaObjectViewDef anObjViewDef, AlfaObjectCockpitDef aCockpitDef)
    {
        if (aCockpitDef.Entries.Count == 0)
        {
            return false;
        }
        if (aCockpitDef.ViewDef != null)
        {
            return false;
        }
        // A caption that is empty or only whitespace becomes "Cockpit", and that caption is then
        // copied onto the new view definition.
        if (string.IsNullOrEmpty(aCockpitDef.Caption.Trim()))
        {
            aCockpitDef.Caption = "Cockpit";
        }
        // The solution option decides whether the new default view definition uses the GUI scheme
        // style.
        SolutionOptions options = SolutionOptionsManager.GetOptions(ms.Context);
        AlfaViewDef vd = aCockpitDef.CreateDefaultViewDef(anObjViewDef.Accessibility, options.UseGUISchemeStyleForNewCockpits);
        aCockpitDef.ViewDef = vd;
        vd.Name = aCockpitDef.Name;
        vd.Caption = aCockpitDef.Caption;

        // Every control generated below is added to this table control.
        var tableCtrl = vd.FindControl("Table1");
        // rowCount holds the last row used (rows start at 1), ctrlNameCount numbers the Ctrl
        // names, and colCount hands out tab indexes; all three carry on from the profile phase
        // into the view phase.
        int rowCount = 0;
        int ctrlNameCount = 0;
        int colCount = 0;
        Size layout = new Size(0, 0);
        // If the stored layout can't be parsed, the error is only logged and layout stays 0x0, so
        // the later width checks treat any entry whose ColSpan is not negative as full width.
        try
        {
            layout = AlfaControlDef.ParseTableLayout(aCockpitDef.TableLayout);
        }
        catch (Exception ex)
        {
            LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
        }

        var profileEntry = aCockpitDef.GetProfileEntry();
        int colIndex = 0;
        if (profileEntry != null)
        {
            // The profile entry is removed from the cockpit entries even when the object view has
            // no profile definition; its cells are rebuilt from that definition instead.
            aCockpitDef.Entries.RemoveObject(profileEntry);
            var profileDef = anObjViewDef.GetProfileDef();
            if (profileDef != null)
            {
                for (int peI = 0; peI < profileDef.Entries.Count; peI++)
                {
                    // Each non-empty group gets a caption row spanning all four columns, and its
                    // properties go below it as caption/value pairs, two per row; an empty group
                    // produces no row. The group caption gets no TabIndex.
                    if (profileDef.Entries[peI] is ProfileGroupDef)
                    {
                        var profileGroup = (ProfileGroupDef)profileDef.Entries[peI];
                        if (profileGroup.Entries.Count == 0)
                        {
                            continue;
                        }
                        rowCount++;
                        var captionCtrl = CreateCaptionControl(profileGroup, "Ctrl" + ctrlNameCount++);
                        captionCtrl.Accessibility = vd.Accessibility;
                        tableCtrl.Controls.Add(captionCtrl);
                        captionCtrl.RowIndex = rowCount;
                        captionCtrl.ColIndex = 0;
                        captionCtrl.ColSpan = 4;
                        colIndex = 0;
                        for (int pgI = 0; pgI < profileGroup.Entries.Count; pgI++)
                        {
                            if (profileGroup.Entries[pgI] is ProfilePropertyDef)
                            {
                                // A new row starts only when the previous row is full. For
                                // example, the first property puts its caption in column 0 and its
                                // value in column 1, leaving colIndex at 2; the second property
                                // stays on that row in columns 2 and 3, and colIndex then reaches
                                // 4.
                                if (colIndex == 0)
                                {
                                    rowCount++;
                                }
                                var prop = (ProfilePropertyDef)profileGroup.Entries[pgI];

                                captionCtrl = CreateCaptionControl(prop, "Ctrl" + ctrlNameCount++);
                                captionCtrl.Accessibility = vd.Accessibility;
                                tableCtrl.Controls.Add(captionCtrl);
                                if (prop.Mandatory) captionCtrl.Presence = PropPresence.Always;
                                captionCtrl.RowIndex = rowCount;
                                captionCtrl.ColIndex = colIndex++;
                                captionCtrl.ColSpan = 1;
                                captionCtrl.TabIndex = colCount++;
                                // Captions from column 2 on drop their left border, as every value
                                // cell does, so the right border of the cell to the left is the
                                // only dividing line.
                                if (colIndex > 1)
                                {
                                    captionCtrl.Style.BorderLeft.Border = 0;
                                }
                                var valueCtrl = CreateValueControl(prop, "Ctrl" + ctrlNameCount++);
                                valueCtrl.Accessibility = vd.Accessibility;
                                tableCtrl.Controls.Add(valueCtrl);
                                valueCtrl.RowIndex = rowCount;
                                valueCtrl.ColIndex = colIndex++;
                                valueCtrl.ColSpan = 1;
                                valueCtrl.TabIndex = colCount++;
                                valueCtrl.Style.BorderLeft.Border = 0;
                                // colIndex is raised twice per property, so it reaches 2 and then
                                // 4; at 3 or more it wraps back to 0 for a new row. It is reset
                                // at the start of each group, so every group's first property
                                // starts on column 0 of a new row.
                                if (colIndex >= 3) colIndex = 0;
                            }
                        }
                    }
                    // A property placed directly under the profile takes two full-width rows: its
                    // caption, then its value.
                    if (profileDef.Entries[peI] is ProfilePropertyDef)
                    {
                        var prop = (ProfilePropertyDef)profileDef.Entries[peI];

                        rowCount++;
                        var ctrl = CreateCaptionControl(prop, "Ctrl" + ctrlNameCount++);
                        ctrl.Accessibility = vd.Accessibility;
                        tableCtrl.Controls.Add(ctrl);
                        if (prop.Mandatory) ctrl.Presence = PropPresence.Always;
                        ctrl.RowIndex = rowCount;
                        ctrl.ColIndex = 0;
                        ctrl.ColSpan = 4;
                        ctrl.TabIndex = colCount++;

                        rowCount++;
                        ctrl = CreateValueControl(prop, "Ctrl" + ctrlNameCount++);
                        ctrl.Accessibility = vd.Accessibility;
                        tableCtrl.Controls.Add(ctrl);
                        ctrl.RowIndex = rowCount;
                        ctrl.ColIndex = 0;
                        ctrl.ColSpan = 4;
                        ctrl.TabIndex = colCount++;
                    }
                }
            }
        }

        // View entries restart at column 0 on a fresh row below any profile rows.
        colIndex = 0;
        for (int veI = 0; veI < aCockpitDef.Entries.Count; veI++)
        {
            AlfaViewEntry vEntry = aCockpitDef.Entries[veI];
            if (!vEntry.IsProfile)
            {
                // Only graphic views and reports produce controls; other entries are skipped.
                if (vEntry.IsGraphicView || vEntry.IsReport)
                {
                    // Each entry uses two rows, caption then view. An entry at column 0 opens a
                    // new caption row, while one at column 2 steps back from the previous entry's
                    // view row to share its caption row. For example, with two narrow entries the
                    // first gets its caption in row 1, column 0 and its view in row 2; the second
                    // decrements back to row 1 and uses column 2.
                    if (colIndex == 0)
                    {
                        rowCount++;
                    }
                    else
                    {
                        rowCount--;
                    }

                    string src = "";
                    string caption = "";

                    if (vEntry.IsReport)
                    {
                        src = "Report:" + vEntry.Name;
                        AlfaReport rep = null;
                        // A failed report lookup is only logged, and the caption then stays empty.
                        try
                        {
                            rep = ms.ReportManager.Reports.Find(vEntry.Name, false);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                        }
                        if (rep != null) caption = rep.Caption;
                    }
                    else
                    {
                        src = "GraphicView:" + vEntry.Name;
                        var gvDef = ms.ViewManager.GetGraphicViewDef(vEntry.Name);
                        if (gvDef != null) caption = gvDef.Caption;
                    }
                    // The anchor caption shows the translated title of the report or graphic view
                    // and links to it through Source.
                    AlfaControlDef captionCtrl = new AlfaControlDef();
                    captionCtrl.Accessibility = vd.Accessibility;
                    tableCtrl.Controls.Add(captionCtrl);
                    captionCtrl.Name = "Ctrl" + ctrlNameCount++;
                    captionCtrl.Type = "StaticText";
                    captionCtrl.SubType = "Anchor";
                    captionCtrl.Caption = Tr.TranslateMM(caption);
                    captionCtrl.Hint = "Click here to open the full view.";
                    captionCtrl.Dock = "Top";
                    captionCtrl.Height = 22;
                    captionCtrl.Style.Font.Italic = true;
                    captionCtrl.Style.Font.HorAlign = HorAlignment.Center;
                    captionCtrl.Style.Font.VerAlign = VerAlignment.Center;
                    captionCtrl.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
                    captionCtrl.Style.BorderTop.Border = 0;
                    captionCtrl.Style.Padding = new AlfaPadding(1, 0, 1, 1);
                    captionCtrl.Source = src;
                    captionCtrl.RowIndex = rowCount;
                    captionCtrl.ColIndex = colIndex;
                    captionCtrl.TabIndex = colCount++;
                    // An entry narrower than the stored layout width takes two of the four
                    // columns; otherwise the control fills the row from colIndex to its end.
                    if (vEntry.ColSpan < layout.Width)
                    {
                        captionCtrl.ColSpan = 2;
                    }
                    else
                    {
                        captionCtrl.ColSpan = 4 - colIndex;
                    }
                    // When the last entry starts a row, it spans all four columns even if it is
                    // narrow.
                    if (veI == aCockpitDef.Entries.Count - 1 && colIndex == 0)
                    {
                        captionCtrl.ColSpan = 4;
                    }

                    // A cell at column 0 that does not span the full row drops its right border,
                    // leaving the left border of the cell beside it as the divider.
                    if (colIndex == 0 && captionCtrl.ColSpan < 4)
                    {
                        captionCtrl.Style.BorderRight.Border = 0;
                    }

                    rowCount++;

                    // The view control shows the same source below the caption, at the entry's
                    // zoom factor, with inline navigation on and a height of 400.
                    AlfaControlDef viewCtrl = new AlfaControlDef();
                    viewCtrl.Accessibility = vd.Accessibility;
                    tableCtrl.Controls.Add(viewCtrl);
                    viewCtrl.Name = "Ctrl" + ctrlNameCount++;
                    viewCtrl.Type = "Presentation";
                    viewCtrl.SubType = "View";
                    viewCtrl.Dock = "Fill";
                    viewCtrl.Height = 400;
                    viewCtrl.InlineNavigation = true;
                    viewCtrl.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
                    viewCtrl.Style.BorderTop.Border = 1;
                    viewCtrl.Style.Padding = new AlfaPadding(1, 0, 1, 1);
                    viewCtrl.Source = src;
                    viewCtrl.ZoomFactor = vEntry.ZoomFactor;
                    viewCtrl.RowIndex = rowCount;
                    viewCtrl.ColIndex = colIndex;
                    viewCtrl.TabIndex = colCount++;
                    if (vEntry.ColSpan < layout.Width)
                    {
                        viewCtrl.ColSpan = 2;
                    }
                    else
                    {
                        viewCtrl.ColSpan = 4 - colIndex;
                    }
                    if (veI == aCockpitDef.Entries.Count - 1 && colIndex == 0)
                    {
                        viewCtrl.ColSpan = 4;
                    }

                    if (colIndex == 0 && viewCtrl.ColSpan < 4)
                    {
                        viewCtrl.Style.BorderRight.Border = 0;
                    }

                    // Narrow entries advance two columns and wide ones four; reaching 4 or more
                    // wraps to column 0, so the next entry opens a new row. A wide entry at column
                    // 2 therefore fills only columns 2 and 3 before wrapping.
                    if (vEntry.ColSpan < layout.Width)
                    {
                        colIndex += 2;
                    }
                    else
                    {
                        colIndex += 4;
                    }
                    if (colIndex >= 4)
                    {
                        colIndex = 0;
                    }
                }
            }
        }
        // Row indices assigned here start at 1, so rowCount + 1 rows cover indices 0 through
        // rowCount. For example, a single report on its own uses rows 1 and 2 and gives "3x4".
        tableCtrl.TableLayout = (rowCount + 1) + "x" + 4;
        return true;
    }
    /// <summary>
    /// Builds a static text cell for the profile entry's caption, left and centre aligned, with
    /// every border set except the top one. Callers set its row, column, span, accessibility and
    /// tab index.
    /// </summary>
    private AlfaControlDef CreateCaptionControl(ProfileEntryDef aProfileEntry, string aCtrlName)
    {
        AlfaControlDef ctrl = new AlfaControlDef
        {
            Name = aCtrlName,
            Type = "StaticText",
            Dock = "Fill",
            Height = 18,
            Caption = aProfileEntry.Caption,
            AutoSize = true,
            ColSpan = 1,
            Style = { Font = { HorAlign = HorAlignment.Left, VerAlign = VerAlignment.Center } },
        };
        ctrl.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
        ctrl.Style.BorderTop.Border = 0;
        ctrl.Style.Padding = new AlfaPadding(10, 2, 4, 2);

        return ctrl;
    }
    /// <summary>
    /// Builds a value cell bound to the property by copying its name, shown and sorted props,
    /// format string and SQL onto ValueControlDef. It is styled like the caption cell except for a
    /// smaller right padding.
    /// </summary>
    private AlfaControlDef CreateValueControl(ProfilePropertyDef aPropDef, string aCtrlName)
    {
        AlfaControlDef ctrl = new AlfaControlDef
        {
            Name = aCtrlName,
            Type = "ValueControl",
            Dock = "Fill",
            Height = 18,
            InlineNavigation = true,
            AutoSize = true,
            ColSpan = 1,
            Style = { Font = { HorAlign = HorAlignment.Left, VerAlign = VerAlignment.Center } },
        };
        ctrl.Style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
        ctrl.Style.BorderTop.Border = 0;
        ctrl.Style.Padding = new AlfaPadding(10, 2, 2, 2);

        ctrl.ValueControlDef.PropName = aPropDef.PropName;
        ctrl.ValueControlDef.ShowProps = aPropDef.ShowProps;
        ctrl.ValueControlDef.SortProps = aPropDef.SortProps;
        ctrl.ValueControlDef.FormatString = aPropDef.FormatString;
        ctrl.ValueControlDef.Sql = aPropDef.Sql;

        return ctrl;
    }
}
