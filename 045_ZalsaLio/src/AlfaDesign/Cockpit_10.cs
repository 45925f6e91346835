/*
 * Converts a cockpit view built on a table layout panel into a layout where controls are stacked
 * top to bottom. Migrate copies the source view into the target and finds the first table layout
 * panel. It reads that panel's cells by column and row through AlfaTableLayoutDesign. A first pass
 * links each value or presentation control to a neighbouring caption text through TagObject and
 * clears that caption from the grid. A second pass stacks single controls and group boxes built
 * from collapsable static-text sections, keeping a running top offset; problems that stop or
 * affect migration go into the warnings list.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace AlfaDesign
{
    public class Cockpit_10
    {
        private AlfaModelSource ms;
        private AlfaStrArray errors = new AlfaStrArray();
        private AlfaStrArray warnings = new AlfaStrArray();
        /// <summary>
        /// Pixel width of one table column, set by Migrate before any UpdateControl call. For
        /// example, screenSize 600 with 4 columns gives 150, so a control spanning 2 columns
        /// becomes 300 wide.
        /// </summary>
        private int spanWidth;
        private int screenSize = 600;

        public Cockpit_10(AlfaModelSource aMS, int aScreenSize)
        {
            ms = aMS;
            screenSize = aScreenSize;
        }


        public AlfaStrArray Errors
        {
            get { return errors; }
        }


        /// <summary>        
        /// Warnings occurred during migration        
        /// </summary>                      
        public AlfaStrArray Warnings
        {
            get { return warnings; }
        }


        /// <summary>
        /// The target view is overwritten from the source and renamed with a "_v10" suffix before
        /// any checks. So when Migrate returns early with a warning, the target already holds the
        /// copied view with its controls intact.
        /// </summary>
        public void Migrate(AlfaObjectCockpitDef aSrc, AlfaObjectCockpitDef aTarget)
        {
            aTarget.Caption = aSrc.Caption;
            AlfaViewDef src = aSrc.ViewDef;
            AlfaViewDef target = aTarget.ViewDef;
            if (target == null)
            {
                target = new AlfaViewDef();
                aTarget.ViewDef = target;
            }
            target.Set(src);
            target.Width = 1000;
            target.Caption = src.Caption;
            target.Name = src.Name + "_v10";

            // Only the first control flagged as a table layout panel is migrated.
            AlfaControlDefArray controls = target.GetAllControls();
            AlfaControlDef tlpArtboard = null;
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].IsTableLayoutPanel)
                {
                    tlpArtboard = controls[i];
                    break;
                }
            }

            if (tlpArtboard == null)
            {
                warnings.Add(Tr.Translate("No table layout panel found. Cockpit migration is not possible."));
                return; //no table layout panel -> cannot migrate
            }

            AlfaTableLayoutDesign t = new AlfaTableLayoutDesign(tlpArtboard);
            t.Init();
            if (t.Size.Width <= 0 || t.Size.Height <= 0)
            {
                warnings.Add(Tr.Translate("Rows/Columns number is 0. Cockpit migration is not possible."));
                return;
            }
            // Integer division, so the remainder is dropped: 600 over 7 columns gives 85.
            spanWidth = screenSize / t.Size.Width;
            // The grid was read into t before this clear, so its cells still reference the
            // controls that are re-added below.
            target.Controls.Clear();

            //remove captions from controls (for better grouping)
            for (int r = 0; r < t.Size.Height; r++)
            {
                for (int c = 0; c < t.Size.Width; c++)
                {
                    AlfaTableCell cell = t.GetCell(c, r);
                    if (cell.IsItemBase)
                    {
                        AlfaControlDef ctrl = (AlfaControlDef)cell.Item;
                        if (ctrl.Type.Equals("ValueControl") ||
                            ctrl.Type.Equals("Presentation"))
                        {
                            // The caption is kept in TagObject so UpdateControl can copy its text
                            // later. It is removed from the grid so the second pass does not stack
                            // it as its own control.
                            AlfaControlDef caption = GetCaptionControl(t, ctrl);
                            if (caption != null)
                            {
                                ctrl.TagObject = caption;
                                RemoveControlFromTable(t, caption);
                            }
                        }
                    }
                }
            }

            //groups
            int nextTop = 10;
            // Second pass: the cells are walked row by row, left to right.
            for (int r = 0; r < t.Size.Height; r++)
            {
                for (int c = 0; c < t.Size.Width; c++)
                {
                    AlfaTableCell cell = t.GetCell(c, r);
                    if (cell.Item == null || !cell.IsItemBase)
                        continue;

                    AlfaControlDef ctrl = (AlfaControlDef)cell.Item;
                    if (ctrl.Type.Equals("StaticText") && ctrl.Collapsable)
                    {
                        AlfaControlDefArray ctrls = GetSectionControls(t, r + 1);
                        // A header with no following controls is skipped and is not added itself.
                        if (ctrls.Count == 0)
                            continue;

                        // Jumps to the last section row; the break then ends this row, and the
                        // outer r++ resumes one row later. For example, a header at row 2 with
                        // section rows 3 to 5 resumes at row 6. Cells right of the header are not
                        // visited.
                        r = ctrls[ctrls.Count - 1].RowIndex; //find new start of scanning

                        AlfaControlDef grp = CreateGroupControl(ctrl, ctrls);
                        target.Controls.Add(grp);
                        grp.Top = nextTop;
                        nextTop = nextTop + grp.Height + 10;
                        break;
                    }
                    else
                    {//single controls
                        UpdateControl(ctrl);
                        target.Controls.Add(ctrl);
                        ctrl.Top = nextTop;
                        nextTop = nextTop + ctrl.Height + 10;
                    }
                }
            }
            // Leaves 20 pixels below the last control.
            target.Height = nextTop + 20;
        }

        /// <summary>
        /// Get corresponding caption control
        /// </summary>
        private AlfaControlDef GetCaptionControl(AlfaTableLayoutDesign t,AlfaControlDef aCtrl)
        {
            // The left neighbour is preferred. A cell above counts only if it starts in the same
            // column with the same column span. Collapsable static texts are excluded because they
            // mark sections.
            if (aCtrl.ColIndex > 0)
            {
                AlfaControlDef left = (AlfaControlDef)t.GetCell(aCtrl.ColIndex - 1, aCtrl.RowIndex).Item;
                if (left != null && left.Type.Equals("StaticText") && !left.Collapsable)
                    return left;
            }
            if (aCtrl.RowIndex > 0)
            {
                AlfaControlDef top = (AlfaControlDef)t.GetCell(aCtrl.ColIndex, aCtrl.RowIndex-1).Item;
                if (top != null && top.Type.Equals("StaticText") && !top.Collapsable &&
                    aCtrl.ColIndex == top.ColIndex && aCtrl.ColSpan == top.ColSpan)
                    return top;
            }
            return null;
        }

        private void RemoveControlFromTable(AlfaTableLayoutDesign t,AlfaControlDef aCtrl)
        {
            // Every cell is checked, and each one referencing the control is emptied.
            for (int c = 0; c < t.Size.Width; c++)
            {
                for (int r = 0; r < t.Size.Height; r++)
                {
                    AlfaTableCell cell = t.GetCell(c, r);
                    if (cell.Item == aCtrl)
                    {
                        cell.Item = null;
                        cell.IsItemBase = false;
                    }
                }
            }
        }

        /// <summary>
        /// Get section controls (all rows till collapsable static text or end)
        /// </summary>
        private AlfaControlDefArray GetSectionControls(AlfaTableLayoutDesign t,int aRow)
        {
            // Collects base items from aRow onward and stops before the next collapsable static
            // text. It returns an empty array when aRow is past the last row.
            AlfaControlDefArray controls = new AlfaControlDefArray();
            for (int r = aRow; r < t.Size.Height; r++)
            {
                for (int c = 0; c < t.Size.Width; c++)
                {
                    AlfaTableCell cell = t.GetCell(c, r);
                    if (cell.Item == null || !cell.IsItemBase)
                        continue;

                    AlfaControlDef ctrl = (AlfaControlDef)cell.Item;
                    if (ctrl.Type.Equals("StaticText") && ctrl.Collapsable)
                        return controls;

                    controls.Add(ctrl);
                }
            }
            return controls;
        }

        /// <summary>
        /// The group has a fixed left of 10 and width of 800, and children start at 30 with
        /// 20-pixel gaps. For example, children 25 and 40 high get tops 30 and 75, and the group
        /// height is 135 plus 10, so 145.
        /// </summary>
        private AlfaControlDef CreateGroupControl(AlfaControlDef aSection, AlfaControlDefArray aSectionControls)
        {
            AlfaControlDef grp = new AlfaControlDef();
            grp.Type = "GroupBox";
            grp.Caption = aSection.Caption;
            grp.Left = 10;
            grp.Width = 800;
            int top = 100;
            int shiftTop = 20;
            int newTop = shiftTop + 10;

            for (int i = 0; i < aSectionControls.Count; i++)
            {
                AlfaControlDef ctrl = aSectionControls[i];
                UpdateControl(ctrl);
                grp.Controls.Add(ctrl);
                ctrl.Top = newTop;
                top = ctrl.Top + ctrl.Height + shiftTop;
                newTop = newTop + ctrl.Height + shiftTop;
            }
            grp.Height = top + 10;
            return grp;
        }

        private void UpdateControl(AlfaControlDef aCtrl)
        {
            // Copies the linked caption's text, then drops the grid position and docking so the
            // control is placed by Left/Top. Its width comes from spanWidth times ColSpan.
            AlfaControlDef caption = (AlfaControlDef)aCtrl.TagObject;
            if (caption != null)
                aCtrl.Caption = caption.Caption;

            aCtrl.ColIndex = 0;
            aCtrl.RowIndex = 0;
            aCtrl.Dock = "None";
            aCtrl.Left = 10;
            aCtrl.Width = spanWidth * aCtrl.ColSpan;
            // Height is not recalculated, so any row span other than 1 only produces a warning.
            if (aCtrl.RowSpan != 1)
            {
                string msg = string.Format("Control {0}({1} has row span > 1. Please check the height og migrated control:",
                    aCtrl.Name, aCtrl.Caption);
                warnings.Add(msg);
            }
        }
    }
}
