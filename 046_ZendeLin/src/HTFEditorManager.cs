/*
 * Builds copies of edit views and custom editors that contain rich-text memo controls, names each
 * copy with the _HTF suffix and resizes or moves its memos to a fixed target size.
 * GetHTFEnabledEditors picks the candidates and GenerateHTFEditor builds each copy. The copy is
 * added to the view manager's collection and marked changed through the model source. Memos that
 * cannot grow in place move to a new tab page, and the rearrange helpers walk up the parent chain
 * shifting siblings and resizing containers. ReplaceAllUsages separately rewrites editor names
 * wherever the project refers to them.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace ZendeLin
{
    /// <summary>
    /// Holds the view manager and its model source from construction; the instance methods read and
    /// change those shared collections.
    /// </summary>
    public class HTFEditorManager
    {
        /// <summary>
        /// Marks a copy by name; detection, candidate filtering and copy naming all depend on it,
        /// so changing it stops existing copies from being recognised.
        /// </summary>
        private const string HTFSuffix = "_HTF";
        /// <summary>
        /// Pixel heights: TabHeight is taken off the view height for controls inside a page, and
        /// CtrlCaptionHeight is added above any captioned control in overlap tests and removed with
        /// a memo that leaves its layout.
        /// </summary>
        private const int
            TabHeight = 24,
            CtrlCaptionHeight = 18;

        private AlfaViewManager vm;
        private AlfaModelSource ms;
        /// <summary>
        /// Target memo size: a memo smaller in either dimension grows toward 750 by 250, and a
        /// dimension already at or above the target is left alone.
        /// </summary>
        private System.Drawing.Size HTFMemoSize = new System.Drawing.Size(750, 250);

        public HTFEditorManager(AlfaViewManager aVM)
        {
            vm = aVM;
            ms = vm.ModelSource;
        }

        /* --- Static: HTF detection --- */

        /// <summary>
        /// Returns whether the edit view is a HTF editor, i.e, a copy of an existing edit view.
        /// </summary>
        /// <param name="ms">Current model source</param>
        /// <param name="aViewDef">edit view definition to test</param>
        /// <returns>Whether this is a HTF editor</returns>
        public static bool IsHTFEditor(AlfaModelSource ms, AlfaViewDef aViewDef)
        {
            // True only when the name ends with the suffix and the stripped name resolves through
            // the view manager to an editor of the same kind.
            return GetOriginalEditor(ms, aViewDef) != null;
        }

        /// <summary>
        /// If the provided view is a HTF editor, returns the original editor if it exists.
        /// </summary>
        /// <param name="ms">Current model source</param>
        /// <param name="aViewDef">edit view definition to test</param>
        /// <returns>The original editor version of the provided HTF editor</returns>
        public static AlfaViewDef GetOriginalEditor(AlfaModelSource ms, AlfaViewDef aViewDef)
        {
            // Only the two editor kinds can be copies; any other view type returns null before its
            // name is examined.
            if (aViewDef.Type != AlfaViewDef.Types.InstanceEditor && aViewDef.Type != AlfaViewDef.Types.CustomEditor)
                return null;
            if (!aViewDef.Name.EndsWith(HTFSuffix))
                return null;
            // For example OrderEdit_HTF gives OrderEdit, looked up as an edit view or a custom
            // editor depending on the copy's own type.
            string sOrgName = aViewDef.Name.Substring(0, aViewDef.Name.Length - HTFSuffix.Length);
            AlfaViewDef result = null;
            if (aViewDef.Type == AlfaViewDef.Types.InstanceEditor)
                result = ms.ViewManager.GetEditViewDef(sOrgName);
            else
                result = ms.ViewManager.GetCustomEditorDef(sOrgName);
            return result;
        }

        /* --- Generation logic --- */

        /// <summary>
        /// Generates HTF versions of Edit Views or Custom Editors, adding them to the current project if they don't exist.
        /// Only views with RichText memos that don't already have HTF equivalents will be generated.
        /// </summary>
        /// <param name="aType">Edit View or Custom Editor</param>
        /// <param name="aSourceClass">If provided, will only affect that class' editors</param>
        /// <param name="bPublicOnly">Only add public editors as HTF sources</param>
        /// <returns>Number of editors generated</returns>
        public int GenerateHTFEditors(AlfaViewDef.Types aType, AlfaClass aSourceClass = null, bool bPublicOnly = false)
        {
            // Returns only the count; the copies are already in the view manager's collection when
            // this returns.
            return GenerateHTFEditorsInternal(aType, aSourceClass, bPublicOnly).Count;
        }

        private AlfaViewDefArray GenerateHTFEditorsInternal(AlfaViewDef.Types aType, AlfaClass aSourceClass = null,
                bool bPublicOnly = false)
        {
            // The array chosen here is the view manager's own collection, so adding to it and
            // sorting it changes the project's list directly.
            AlfaViewDefArray sourceEditors = vm.EditViews;
            if(aType == AlfaViewDef.Types.CustomEditor)
                sourceEditors = vm.CustomEditors;

            // Candidates are fixed before the loop, so copies added during the loop are never
            // reconsidered; with no candidates the collection is neither changed nor sorted.
            AlfaViewDefArray validEditors = GetHTFEnabledEditors(sourceEditors, aSourceClass, bPublicOnly);
            AlfaViewDefArray createdEditors = new AlfaViewDefArray();
            if (validEditors.Count == 0)
                return createdEditors;

            foreach (AlfaViewDef sourceEditor in validEditors)
            {
                AlfaViewDef newEditor = GenerateHTFEditor(sourceEditor);
                // Each copy is marked changed, added to the live collection and also kept in the
                // returned list so callers can adjust only the new editors.
                SetObjectChanges(newEditor);
                sourceEditors.Add(newEditor);
                createdEditors.Add(newEditor);
            }
            // The collection is sorted once after all additions rather than after each insert.
            sourceEditors.Sort();
            return createdEditors;
        }

        /// <summary>
        /// Generates HTF editors for a given class, optionally setting them all as public views.
        /// </summary>
        /// <param name="aSourceClass">Class for which editors will have HTF versions created</param>
        /// <param name="bPublicOnly">Only add public editors as HTF sources</param>
        /// <param name="bSetPublic">Will set all newly generated editors as public views after generation</param>
        /// <returns>Number of editors generated</returns>
        public int GenerateHTFEditorsForClass(AlfaClass aSourceClass, bool bPublicOnly = false,
                bool bSetPublic = false)
        {
            int nCount = 0;
            // Runs the edit-view pass and then the custom-editor pass with the same class filter
            // and sums both; for example 2 edit views and 1 custom editor copied return 3.
            AlfaViewDefArray createdEditors = GenerateHTFEditorsInternal(AlfaViewDef.Types.InstanceEditor, aSourceClass, bPublicOnly);
            if(bSetPublic)
            {
                foreach (AlfaViewDef editor in createdEditors)
                {
                    // Making a copy public sets read-write accessibility and visibility; only
                    // editors created by this call are touched.
                    editor.Accessibility = AlfaAccessibility.ReadWrite;
                    editor.Visibility = Visibility.Visible;
                }
            }
            nCount += createdEditors.Count;

            createdEditors = GenerateHTFEditorsInternal(AlfaViewDef.Types.CustomEditor, aSourceClass, bPublicOnly);
            if(bSetPublic)
            {
                foreach (AlfaViewDef editor in createdEditors)
                {
                    editor.Accessibility = AlfaAccessibility.ReadWrite;
                    editor.Visibility = Visibility.Visible;
                }
            }
            nCount += createdEditors.Count;

            return nCount;
        }

        /// <summary>
        /// Generates a new editor based on the source one, adding HTF memos where there are none and re-arranging fields as necessary.
        /// </summary>
        /// <param name="aSource">Original Editor</param>
        /// <returns>New HTF Editor</returns>
        public AlfaViewDef GenerateHTFEditor(AlfaViewDef aSource)
        {
            // The GUID generated by the new instance is saved before Set copies everything from
            // the source and is then put back, so the copy keeps its own identity; the reference
            // is cleared for the same reason.
            AlfaViewDef newEditor = new AlfaViewDef();
            string sGUID = newEditor.Guid;
            newEditor.Set(aSource);
            newEditor.Reference = AlfaReference.Empty;
            newEditor.Guid = sGUID;
            newEditor.Name = aSource.Name + HTFSuffix;
            // The copy is stamped as newly created and filed under the HTF group.
            newEditor.TechInfo.ChangeTechInfoAsCreated(false);
            newEditor.Group = "HTF";

            // Layout limits in pixels: a memo whose growth would push its outer right edge past
            // 850 or the view height past 720 goes to a new page; the control padding places the
            // memo on that page and the view padding is the right margin added to the view width.
            int nMaxWidth = 850;
            int nMaxHeight = 720;
            int nCtrlPadding = 20;
            int nViewPadding = 50;

            // Layout changes are made through the design wrapper built over the new editor, never
            // over the source.
            DesignViewDef newDesignView = new DesignViewDef(newEditor);
            DesignControlDefArray validMemoCtrls = FindValidMemoControls(newDesignView);
            if (validMemoCtrls.Count > 0)
            {
                // Names of every existing control, so each Tab and Page created below gets a name
                // not already in the view.
                Dictionary<string, AlfaControlDef> ctrlNameDict = new Dictionary<string, AlfaControlDef>();
                foreach (AlfaControlDef ctrl in newEditor.GetAllControls())
                    ctrlNameDict[ctrl.Name] = ctrl;

                // Memos are processed deepest first, then by Top, then by Left (see
                // SortValidMemos).
                SortValidMemos(validMemoCtrls);
                foreach (DesignControlDef ctrl in validMemoCtrls)
                {
                    // Every valid memo is flagged rich-text capable, even one already at or above
                    // the target size, which then gets no layout change.
                    ctrl.ControlDef.IsRichTextCapable = true;
                    // Growth needed per dimension, clamped at zero; for example a 400x100 memo
                    // gives nDiffX 350 and nDiffY 150, while an 800x300 memo gives 0 and 0 and
                    // stays as is.
                    int nDiffX = Math.Max(0, HTFMemoSize.Width - ctrl.Width);
                    int nDiffY = Math.Max(0, HTFMemoSize.Height - ctrl.Height);
                    if (nDiffX > 0 || nDiffY > 0)
                    {
                        // Width limit uses the right edge of the memo's outermost container below
                        // any page, while the height limit uses the whole view height.
                        int nRightSide = GetTopRight(ctrl);
                        bool bMoveToNewPage = false;
                        // With the 400x100 example and an outer right edge of 600, 600+350=950
                        // exceeds 850, so the memo moves to a new page; with a right edge of 400
                        // and a view height of 500 it stays, since 750 and 650 are within the
                        // limits.
                        if (nRightSide + nDiffX > nMaxWidth || newDesignView.ViewDef.Height + nDiffY > nMaxHeight)
                            bMoveToNewPage = true;
                        else //Try to organize within the same width
                        {
                            // Width growth is applied only if the widened memo, and each container
                            // up to the nearest tab, would overlap no sibling; otherwise the width
                            // stays and only the height growth below is applied.
                            if (!IsControlRightOverlapRecursive(newDesignView, ctrl, nDiffX))
                            {
                                // The view is widened to hold the new right edge plus the view
                                // margin, and siblings and ancestors are stretched to match.
                                ctrl.Width += nDiffX;
                                if (newDesignView.ViewDef.Width < nRightSide + nDiffX + nViewPadding)
                                    newDesignView.ViewDef.Width = nRightSide + nDiffX + nViewPadding;
                                RearrangeControlsRightRecursive(newDesignView, ctrl, nDiffX);
                            }
                        }
                        if (bMoveToNewPage)
                        {
                            // A memo not inside any page gets a new tab whose Basic Data page
                            // takes every current top-level control, so a second page can be added
                            // beside it.
                            DesignControlDef pageCtrl = GetPageControl(ctrl);
                            DesignControlDef tabCtrl = null;
                            if (pageCtrl == null)
                            {
                                // The top-level list is copied before the tab is added, so the tab
                                // itself is not moved into its own page.
                                DesignControlDefArray controlCopies = new DesignControlDefArray();
                                controlCopies.AddRange(newDesignView.Controls);

                                AlfaControlDef newCtrlDef = new AlfaControlDef();
                                newCtrlDef.Type = "Tab";
                                SetUniqueControlName("Tab", newCtrlDef, ctrlNameDict);
                                tabCtrl = newDesignView.CreateControl(newCtrlDef);
                                newDesignView.AddControl(null, tabCtrl);

                                newCtrlDef = new AlfaControlDef();
                                newCtrlDef.Type = "Page";
                                newCtrlDef.Caption = "Basic Data";
                                SetUniquePageName(newCtrlDef, ctrlNameDict);
                                pageCtrl = newDesignView.CreateControl(newCtrlDef);
                                newDesignView.AddControl(tabCtrl, pageCtrl);

                                foreach (DesignControlDef copiedCtrl in controlCopies)
                                    newDesignView.AddControl(pageCtrl, copiedCtrl);
                            }

                            // The new page is inserted right after the memo's page in the same
                            // tab, so it becomes the next tab page.
                            int nPageIdx = pageCtrl.Parent.Controls.FindIndex(c => c == pageCtrl);
                            if (nPageIdx >= 0)
                            {
                                AlfaControlDef newCtrlDef = new AlfaControlDef();
                                newCtrlDef.Type = "Page";
                                newCtrlDef.Caption = ctrl.Caption;
                                SetUniquePageName(newCtrlDef, ctrlNameDict);
                                DesignControlDef newPage = newDesignView.CreateControl(newCtrlDef);
                                newDesignView.InsertControl(pageCtrl.Parent, nPageIdx + 1, newPage);
                                // The memo's height, plus the caption strip when captioned, is
                                // removed from the old layout by shifting the controls below it
                                // up; a 100-high captioned memo gives nDiffY -118.
                                nDiffY = -ctrl.Height;
                                if (!ctrl.Caption.IsEmptyOrNull())
                                    nDiffY -= CtrlCaptionHeight;

                                RearrangeControlsVertRecursive(newDesignView, ctrl, nDiffY);
                                // The shift above runs while the memo still sits in its old
                                // container, because the rearrange walk starts from its current
                                // parent.
                                newDesignView.AddControl(newPage, ctrl);
                                // On its page the memo sits at the padding offset with exactly the
                                // target size and first tab index, and the view grows if needed:
                                // 20+750+50=820 wide and 20+250+20=290 high.
                                ctrl.Left = nCtrlPadding;
                                ctrl.Top = nCtrlPadding;
                                ctrl.Width = HTFMemoSize.Width;
                                ctrl.Height = HTFMemoSize.Height;
                                ctrl.ControlDef.TabIndex = 0;
                                if (newDesignView.ViewDef.Width < ctrl.Left + ctrl.Width + nViewPadding)
                                    newDesignView.ViewDef.Width = ctrl.Left + ctrl.Width + nViewPadding;
                                if (newDesignView.ViewDef.Height < ctrl.Top + ctrl.Height + nCtrlPadding)
                                    newDesignView.ViewDef.Height = ctrl.Top + ctrl.Height + nCtrlPadding;
                            }
                        }
                        else
                        {
                            // In-place growth: the memo gets taller, controls below it in each
                            // container up to the nearest tab are pushed down, and the view height
                            // grows by the same amount.
                            ctrl.Height += nDiffY;
                            RearrangeControlsVertRecursive(newDesignView, ctrl, nDiffY);
                            newDesignView.ViewDef.Height += nDiffY;
                        }
                    }
                }
            }
            return newEditor;
        }

        private void SetUniquePageName(AlfaControlDef aCtrl, Dictionary<string, AlfaControlDef> ctrlNameDict)
        {
            SetUniqueControlName("Page", aCtrl, ctrlNameDict);
        }

        /// <summary>
        /// Tries prefix1, prefix2 and so on until a name is free, then records it so later calls in
        /// the same generation skip it; with Page1 and Page2 taken the next page is Page3.
        /// Invariant culture keeps the digits plain.
        /// </summary>
        private void SetUniqueControlName(string aPrefix, AlfaControlDef aCtrl, Dictionary<string, AlfaControlDef> ctrlNameDict)
        {
            int nPageIdx = 1;
            string sPageName = aPrefix + nPageIdx.ToString(System.Globalization.CultureInfo.InvariantCulture);
            while (ctrlNameDict.ContainsKey(sPageName))
            {
                nPageIdx++;
                sPageName = aPrefix + nPageIdx.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            aCtrl.Name = sPageName;
            ctrlNameDict[sPageName] = aCtrl;
        }

        private void RearrangeControlsVertRecursive(DesignViewDef aDesignView, DesignControlDef aCtrl, int anOffsetY)
        {
            // Walks from the control up through its containers, shifting siblings at each level
            // and growing each container by the offset (shrinking it for a negative offset).
            DesignControlDef lastAncestor = aCtrl;
            DesignControlDef ancestor = aCtrl.Parent;
            int nDistToBottom = 0;
            // The do-while runs once even for a top-level control; the walk ends when the next
            // ancestor is null or a tab, so the view's top-level list is shifted only when the
            // control itself is top-level.
            do
            {
                DesignControlDefArray siblings;
                if (ancestor == null)
                {
                    siblings = aDesignView.Controls;
                    // The bottom distance uses the control's own Top at each level; the bottom is
                    // the view height at top level, the view height less the tab strip inside a
                    // page, and the container height elsewhere.
                    nDistToBottom = aDesignView.ViewDef.Height - aCtrl.Top;
                }
                else
                {
                    siblings = ancestor.Controls;
                    if (ancestor.Type == "Page")
                        nDistToBottom = aDesignView.ViewDef.Height - aCtrl.Top - TabHeight;
                    else
                        nDistToBottom = ancestor.Height - aCtrl.Top;
                }
                RearrangeControlsVert(aDesignView, siblings, lastAncestor, anOffsetY, nDistToBottom);
                lastAncestor = ancestor;
                if (ancestor != null)
                {
                    ancestor.Height += anOffsetY;
                    ancestor = lastAncestor.Parent;
                }
            } while (ancestor != null && ancestor.Type != "Tab");
        }

        private void RearrangeControlsRightRecursive(DesignViewDef aDesignView, DesignControlDef aCtrl, int anOffsetX)
        {
            // Same upward walk as the vertical version but for width: siblings at each level are
            // stretched and each container is widened by the offset, stopping at the root or a
            // tab.
            DesignControlDef lastAncestor = aCtrl;
            DesignControlDef ancestor = aCtrl.Parent;
            do
            {
                DesignControlDefArray siblings;
                if (ancestor == null)
                    siblings = aDesignView.Controls;
                else
                    siblings = ancestor.Controls;
                RearrangeControlsRight(aDesignView, siblings, lastAncestor, anOffsetX);
                lastAncestor = ancestor;
                if (ancestor != null)
                {
                    ancestor.Width += anOffsetX;
                    ancestor = lastAncestor.Parent;
                }
            } while (ancestor != null && ancestor.Type != "Tab");
        }

        /// <summary>
        /// This check leaves the control and its ancestors at their current sizes.
        /// </summary>
        private bool IsControlRightOverlapRecursive(DesignViewDef aDesignView, DesignControlDef aCtrl, int anOffsetX)
        {
            // Tests the control against its siblings, then each container against its own siblings
            // up to the nearest tab, and the first overlap ends the walk with true.
            bool bResult = false;
            DesignControlDef lastAncestor = aCtrl;
            DesignControlDef ancestor = aCtrl.Parent;
            do
            {
                DesignControlDefArray siblings;
                if (ancestor == null)
                    siblings = aDesignView.Controls;
                else
                    siblings = ancestor.Controls;
                
                if (IsControlRightOverlap(siblings, lastAncestor, anOffsetX))
                {
                    bResult = true;
                    break;
                }

                lastAncestor = ancestor;
                if (ancestor != null)
                {
                    ancestor = lastAncestor.Parent;
                }
            } while (ancestor != null && ancestor.Type != "Tab");
            return bResult;
        }

        private bool IsControlRightOverlap(DesignControlDefArray baseSiblings, DesignControlDef aBaseCtrl, int anOffsetX)
        {
            bool bResult = false;
            // Only the moving control's rectangle is widened; a captioned sibling's rectangle is
            // extended upward by the caption height so its label area counts as occupied, while
            // the moving control's own caption is not added.
            System.Drawing.Rectangle newCtrlRect = aBaseCtrl.GetControlRectangle();
            newCtrlRect.Width += anOffsetX;
            for (int i = 0; i < baseSiblings.Count; i++)
            {
                DesignControlDef testCtrl = baseSiblings[i];
                if (testCtrl != aBaseCtrl)
                {
                    System.Drawing.Rectangle srcCtrlRect = testCtrl.GetControlRectangle();
                    if (!testCtrl.Caption.IsEmptyOrNull())
                    {
                        srcCtrlRect.Y -= CtrlCaptionHeight;
                        srcCtrlRect.Height += CtrlCaptionHeight;
                    }
                    if (newCtrlRect.IntersectsWith(srcCtrlRect))
                    {
                        bResult = true;
                        break;
                    }
                }
            }
            return bResult;
        }

        private bool IsControlOverlap(DesignControlDefArray baseSiblings, DesignControlDef aBaseCtrl, DesignControlDef anExcludedCtrl)
        {
            bool bResult = false;
            // Like IsControlRightOverlap but with no widening, captions counted on both sides, and
            // one more control skipped; the vertical rearrange skips the control being resized.
            System.Drawing.Rectangle newCtrlRect = aBaseCtrl.GetControlRectangle();
            if (!aBaseCtrl.Caption.IsEmptyOrNull())
            {
                newCtrlRect.Y -= CtrlCaptionHeight;
                newCtrlRect.Height += CtrlCaptionHeight;
            }
            for (int i = 0; i < baseSiblings.Count; i++)
            {
                DesignControlDef testCtrl = baseSiblings[i];
                if (testCtrl != aBaseCtrl && testCtrl != anExcludedCtrl)
                {
                    System.Drawing.Rectangle srcCtrlRect = testCtrl.GetControlRectangle();
                    if (!testCtrl.Caption.IsEmptyOrNull())
                    {
                        srcCtrlRect.Y -= CtrlCaptionHeight;
                        srcCtrlRect.Height += CtrlCaptionHeight;
                    }
                    if (newCtrlRect.IntersectsWith(srcCtrlRect))
                    {
                        bResult = true;
                        break;
                    }
                }
            }
            return bResult;
        }

        private void RearrangeControlsVert(DesignViewDef aDesignView, DesignControlDefArray baseSiblings, DesignControlDef aBaseCtrl, int anOffsetY, int aDistanceToBottom)
        {
            DesignControlDefArray orderedSiblings = new DesignControlDefArray();
            orderedSiblings.AddRange(baseSiblings);
            // Siblings ordered by Top; only those after the base control in this order can be
            // shifted.
            orderedSiblings.Sort((c1, c2) => (c1.Top > c2.Top ? 1 : c1.Top == c2.Top ? 0 : -1));
            int nBaseIdx = orderedSiblings.FindIndex(c => c == aBaseCtrl);
            if (nBaseIdx == -1)
                return;

            System.Drawing.Rectangle baseRect = aBaseCtrl.GetControlRectangle();

            //Replace HEIGHT by (Top + HEIGHT) for overlapping purposes
            baseRect.Height = aDistanceToBottom;
            // The band grows one pixel on each side so controls that exactly abut it still count;
            // for a base at Left 20, Top 100, Width 200 with 400 to the bottom the band spans
            // 19..221 across and 99..501 down.
            baseRect.Inflate(1, 1);

            for (int i = nBaseIdx + 1; i < orderedSiblings.Count; i++)
            {
                DesignControlDef ctrl = orderedSiblings[i];
                System.Drawing.Rectangle ctrlRect = ctrl.GetControlRectangle();
                // Controls fully inside the band move by the offset; controls only partly covered
                // are moved tentatively.
                if (baseRect.Contains(ctrlRect))
                    ctrl.Top += anOffsetY;
                else if (baseRect.IntersectsWith(ctrlRect))
                {
                    ctrl.Top += anOffsetY;
                    // A partly covered control goes back to its old position if the move makes it
                    // overlap a sibling other than the base control.
                    if (IsControlOverlap(baseSiblings, ctrl, aBaseCtrl))
                        ctrl.Top -= anOffsetY;
                }
            }
        }

        private void RearrangeControlsRight(DesignViewDef aDesignView, DesignControlDefArray baseSiblings, DesignControlDef aBaseCtrl, int anOffsetX)
        {
            DesignControlDefArray orderedSiblings = new DesignControlDefArray();
            orderedSiblings.AddRange(baseSiblings);
            // The base control gets its pre-growth width back before sorting by right edge, so it
            // sorts by its original position; it is widened again below as a spring control.
            aBaseCtrl.Width -= anOffsetX;
            orderedSiblings.Sort((c1, c2) => (c1.Right > c2.Right ? 1 : c1.Right == c2.Right ? 0 : -1));
            int nBaseIdx = orderedSiblings.FindIndex(c => c == aBaseCtrl);
            if (nBaseIdx == -1)
                return;
            // Target right edge is the base's grown edge or the rightmost sibling edge, whichever
            // is further; a base ending at 400 grown by 350 gives 750 unless a sibling already
            // reaches further.
            int nMaxRight = aBaseCtrl.Right + anOffsetX;
            if(nMaxRight < orderedSiblings[orderedSiblings.Count -1].Right)
                nMaxRight = orderedSiblings[orderedSiblings.Count -1].Right;

            DesignControlDefArray springCtrls = new DesignControlDefArray();

            // A control is a spring control if stretching it to the target edge would hit no
            // sibling later in the right-edge order; the base control always qualifies.
            for (int i = 0; i < orderedSiblings.Count; i++)
            {
                System.Drawing.Rectangle ctrlRect = orderedSiblings[i].GetControlRectangle();
                ctrlRect.Width += nMaxRight - ctrlRect.Right;
                bool bOverlap = false;
                for (int j = i + 1; j < orderedSiblings.Count; j++)
                {
                    System.Drawing.Rectangle overlapRect = orderedSiblings[j].GetControlRectangle();
                    if (ctrlRect.IntersectsWith(overlapRect))
                    {
                        bOverlap = true;
                        break;
                    }
                }
                if (!bOverlap || orderedSiblings[i] == aBaseCtrl)
                    springCtrls.Add(orderedSiblings[i]);
            }
            foreach (DesignControlDef ctrl in springCtrls)
            {
                if (ctrl.Right < nMaxRight)
                {
                    // A spring control short of the target stretches only if it is a memo, already
                    // reaches past half the target, or ends within 2 pixels of the target less the
                    // offset; with a 750 target a label ending at 300 stays, one ending at 500
                    // stretches to 750.
                    if (ctrl.Type == "Memo" || ctrl.Right > nMaxRight / 2 || Math.Abs(nMaxRight - ctrl.Right - anOffsetX) <= 2)
                        ctrl.Width += nMaxRight - ctrl.Right;
                }
            }
        }

        /// <summary>
        /// Climbs while the parent is not a page and returns the right edge of the highest
        /// container reached, or the control's own edge when its parent is a page or it has none.
        /// </summary>
        private int GetTopRight(DesignControlDef aCtrl)
        {
            int nResult = aCtrl.Right;
            while(aCtrl.Parent != null && aCtrl.Parent.Type != "Page")
            {
                nResult = aCtrl.Parent.Right;
                aCtrl = aCtrl.Parent;
            }
            return nResult;
        }

        /// <summary>
        /// Nearest ancestor of type Page, or null when the memo is inside no page; the memo itself
        /// is not tested.
        /// </summary>
        private DesignControlDef GetPageControl(DesignControlDef aMemo)
        {
            for (DesignControlDef pageCtrlDef = aMemo.Parent; pageCtrlDef != null; pageCtrlDef = pageCtrlDef.Parent)
            {
                if (pageCtrlDef.Type == "Page")
                    return pageCtrlDef;
            }
            return null;
        }

        private DesignControlDefArray FindValidMemoControls(DesignViewDef aDesignView)
        {
            DesignControlDefArray result = new DesignControlDefArray();
            // If the editor's class name does not resolve, no memos are returned and the copy
            // keeps its layout.
            AlfaClass ctrlClass = ms.FindClassByName(aDesignView.ViewDef.ClassName);
            if (ctrlClass == null)
                return result;

            DesignControlDefArray allControls = new DesignControlDefArray();
            aDesignView.GetAllControls(allControls);
            foreach (DesignControlDef control in allControls)
            {
                // A memo counts only when bound to a memo-type property with rich text in effect
                // for this class; unbound memos and plain-text memos are skipped.
                if (control.ControlDef.Type != "Memo" || string.IsNullOrEmpty(control.ControlDef.PropertyName))
                    continue;
                AlfaProperty ctrlProp = ctrlClass.GetProperty(control.ControlDef.PropertyName);
                if (ctrlProp != null && ctrlProp.Type == AlfaValueType.Memo && ctrlClass.GetEffectiveHasRichText(ctrlProp))
                    result.Add(control);
            }
            return result;
        }

        /// <summary>
        /// An editor qualifies if it passes the public filter, is not itself a copy, has no copy in
        /// the list yet, has a class that resolves and matches the optional class filter, and has a
        /// memo bound to a rich-text memo property. Since copies are added to the same list, a
        /// second run creates nothing.
        /// </summary>
        public AlfaViewDefArray GetHTFEnabledEditors(AlfaViewDefArray sourceEditors, AlfaClass aSourceClass = null, bool bPublicOnly = false)
        {
            AlfaViewDefArray result = new AlfaViewDefArray();
            // The name lookup is built first so a copy anywhere in the list excludes its original
            // whatever the order.
            Dictionary<string, AlfaViewDef> editorNames = new Dictionary<string, AlfaViewDef>();
            foreach (AlfaViewDef editorDef in sourceEditors)
                editorNames[editorDef.Name] = editorDef;

            foreach (AlfaViewDef editorDef in sourceEditors)
            {
                if ((!bPublicOnly || editorDef.IsPublic) &&
                    !editorDef.Name.EndsWith(HTFSuffix) && !editorNames.ContainsKey(editorDef.Name + HTFSuffix) && 
                    !string.IsNullOrEmpty(editorDef.ClassName))
                {
                    AlfaClass ctrlClass = ms.FindClassByName(editorDef.ClassName);
                    if (ctrlClass != null)
                    {
                        if (aSourceClass == null || ctrlClass == aSourceClass)
                        {
                            AlfaControlDefArray memoCtrlDefs = editorDef.GetControlsByType("Memo");
                            foreach (AlfaControlDef memoCtrl in memoCtrlDefs)
                            {
                                if (string.IsNullOrEmpty(memoCtrl.PropertyName))
                                    continue;
                                AlfaProperty ctrlProp = ctrlClass.GetProperty(memoCtrl.PropertyName);
                                if (ctrlProp != null && ctrlProp.Type == AlfaValueType.Memo && ctrlClass.GetEffectiveHasRichText(ctrlProp))
                                {
                                    // One qualifying memo is enough, and the break keeps the
                                    // editor from being added more than once.
                                    result.Add(editorDef);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rewrites references to anOrgName as aNewName for the given editor kind, marks each
        /// changed owner, and returns a count of changes; with bPublicOnly, non-public owners are
        /// skipped.
        /// </summary>
        public int ReplaceAllUsages(string anOrgName, string aNewName, AlfaViewDef.Types aType, bool bPublicOnly)
        {
            int nReferences = 0;

            foreach(AlfaClassSettings clsSettings in vm.ClassSettingsArray)
            {
                if (bPublicOnly && !clsSettings.IsPublic)
                    continue;
                bool bObjectChanged = false;
                switch (aType)
                {
                    case AlfaViewDef.Types.InstanceEditor:
                        if (clsSettings.EditView == anOrgName)
                        {
                            clsSettings.EditView = aNewName;
                            bObjectChanged = true;
                        }
                        break;
                    case AlfaViewDef.Types.CustomEditor:
                        if (clsSettings.CustomEditor == anOrgName)
                        {
                            clsSettings.CustomEditor = aNewName;
                            bObjectChanged = true;
                        }
                        break;
                }
                if (bObjectChanged)
                {
                    nReferences++;
                    SetObjectChanges(clsSettings);
                }
            }

            // Object views are checked only for edit-view names, so this pass runs for instance
            // editors only.
            if (aType == AlfaViewDef.Types.InstanceEditor)
            {
                foreach (AlfaObjectViewDef objView in vm.ObjectViews)
                {
                    if (bPublicOnly && !objView.IsPublic)
                        continue;
                    if (objView.EditView == anOrgName)
                    {
                        objView.EditView = aNewName;
                        nReferences++;
                        SetObjectChanges(objView);
                    }
                }
            }

            foreach (AlfaViewScheme viewScheme in vm.ViewSchemes)
            {
                if (bPublicOnly && !viewScheme.IsPublic)
                    continue;
                if(viewScheme.RenameView(anOrgName, aNewName, aType))
                {
                    nReferences++;
                    SetObjectChanges(viewScheme);
                }
            }

            foreach (AlfaWizardDef wizDef in vm.Wizards)
            {
                if (bPublicOnly && !wizDef.IsPublic)
                    continue;
                bool bWizardChanged = false;
                foreach (AlfaWizardStep wizStep in wizDef.Steps)
                {
                    if (wizStep.ViewScheme != null)
                    {
                        if (wizStep.ViewScheme.RenameView(anOrgName, aNewName, aType))
                        {
                            nReferences++;
                            bWizardChanged = true;
                        }
                        // Step schemes are also checked for the _Customized form of the name,
                        // which is renamed with the same suffix.
                        if (wizStep.ViewScheme.RenameView(anOrgName + "_Customized", aNewName + "_Customized", aType))
                        {
                            nReferences++;
                            bWizardChanged = true;
                        }
                    }
                    if (wizStep.StepType == AlfaWizardStepType.Editor)
                    {
                        switch (aType)
                        {
                            case AlfaViewDef.Types.InstanceEditor:
                                if (wizStep.View == anOrgName)
                                {
                                    wizStep.View = aNewName;
                                    bWizardChanged = true;
                                }
                                break;
                            case AlfaViewDef.Types.CustomEditor:
                                if (wizStep.CustomEditor == anOrgName)
                                {
                                    wizStep.CustomEditor = aNewName;
                                    bWizardChanged = true;
                                }
                                break;
                        }
                    }
                }
                // A changed wizard adds one for itself on top of one per scheme rename, so a
                // wizard with one renamed scheme counts 2 and one with only a step view change
                // counts 1.
                if (bWizardChanged)
                {
                    nReferences++;
                    SetObjectChanges(wizDef);
                }
            }

            // Workflow templates come from the model source's workflow manager, and only
            // editor-type steps are examined.
            foreach (AlfaWorkflowTemplate wfTemplate in ms.WorkflowManager.DesignTimeTemplates)
            {
                if (bPublicOnly && !wfTemplate.IsPublic)
                    continue;
                bool bTemplateChanged = false;
                foreach (AlfaWorkflowStepTemplate stepTemplate in wfTemplate.StepTemplates)
                {
                    if (stepTemplate.Type == AlfaWorkflowStepTemplate.Types.Editor)
                    {
                        switch (aType)
                        {
                            case AlfaViewDef.Types.InstanceEditor:
                                if (stepTemplate.View == anOrgName)
                                {
                                    stepTemplate.View = aNewName;
                                    bTemplateChanged = true;
                                }
                                break;
                            case AlfaViewDef.Types.CustomEditor:
                                if (stepTemplate.CustomEditor == anOrgName)
                                {
                                    stepTemplate.CustomEditor = aNewName;
                                    bTemplateChanged = true;
                                }
                                break;
                        }
                    }
                }
                if (bTemplateChanged)
                {
                    nReferences++;
                    SetObjectChanges(wfTemplate);
                }
            }
            return nReferences;
        }

        private void SetObjectChanges(object anObj)
        {
            // With no expand manager, the call does nothing and no change is recorded.
            if (ms.ExpandManager != null)
                ms.ExpandManager.SetChanges(anObj);
        }

        private void SortValidMemos(DesignControlDefArray memos)
        {
            // More ancestors sort first, then smaller Top, then smaller Left; equal depth and
            // position compare as equal.
            memos.Sort((c1, c2) =>
            {
                int nP1 = ParentCount(c1);
                int nP2 = ParentCount(c2);
                if (nP1 > nP2)
                    return -1;
                if (nP1 < nP2)
                    return 1;
                if (c1.Top > c2.Top)
                    return 1;
                if (c1.Top < c2.Top)
                    return -1;
                if (c1.Left > c2.Left)
                    return 1;
                if (c1.Left < c2.Left)
                    return -1;
                return 0;
            });
        }

        /// <summary>
        /// Number of ancestors up to the root; a top-level control gives 0.
        /// </summary>
        private int ParentCount(DesignControlDef aCtrl)
        {
            int nResult = 0;
            while (aCtrl.Parent != null)
            {
                aCtrl = aCtrl.Parent;
                nResult++;
            }
            return nResult;
        }
    }
}
