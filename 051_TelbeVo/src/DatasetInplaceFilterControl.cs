/*
 * Builds the in-place column filter popup of a pageable dataset presentation and handles the
 * client events it sends back. The constructor and CreateContent render a text pattern,
 * StartsWith/Contains radios, case and preselection checkboxes, a checked list of matching values,
 * and Clear and Submit buttons, then register a client-side DatasetFilter object. UpdateFromEvent
 * applies posted filter state to an InplaceColumnFilter and, where needed, rebuilds the value list
 * from the dataset and sends replacement HTML and script back through the owner's content objects.
 * Filter sets and column widths live in the owner's sub session under a key derived from the view.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace TelbeVo
{
    public class DatasetInplaceFilterControl : GenericControl
    {
        /// <summary>
        /// Presentation object and filter this instance renders; both are set once in the
        /// constructor and read by CreateContent and AddEmbededScripts.
        /// </summary>
        PageableDataSetBasedPO presDs = null;
        InplaceColumnFilter filter = null;

        public DatasetInplaceFilterControl(IContentProvider anOwner, PageableDataSetBasedPO aPresDs, InplaceColumnFilter aFilter) : base(anOwner, GenericControl.Tags.DIV)
        {
            presDs = aPresDs;
            filter = aFilter;
            AddClass("ds_header_filter");
            Attributes["poid"] = presDs.Id;
            Attributes["colnum"] = filter.ColIndex.ToString(CultureInfo.InvariantCulture);
            // This literal matches the ElementZIndex that GetGlobalInitScript gives the client
            // DatasetFilter prototype, so the two must be changed together.
            Style["z-index"] = 22505.ToString(CultureInfo.InvariantCulture);
            // The element ID ties the server control to its client object; PositionClientControl
            // and CreateClientFilterObject rebuild the same ID from presDs.Id and the column
            // index.
            ID = GetID(presDs, filter.ColIndex);
            // Instance tab counter; CreateContent and CreateCheckBox increment it for each
            // focusable element so tab order follows creation order.
            tabIndex = GetStartTabIndex(anOwner);
        }

        /// <summary>
        /// Fixed ID of the checked list; UpdatePreselectionStateFromFilter relies on it to replace
        /// the rendered list's outer HTML in place.
        /// </summary>
        static string ChkLstId = "dshf_chk_lst";
        /// <summary>
        /// Offset added to the start tab index for the checked list, which is built by a static
        /// method that cannot use the instance counter.
        /// </summary>
        static int ChkLstTabindex = 10;

        public static string GetID(PageableDataSetBasedPO aPresDs, int iCol)
        {
            // For presDs.Id "p1" and column 3 this gives "col_flt_p1_3".
            return "col_flt_" + aPresDs.Id + "_" + iCol.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetJSVarName(PageableDataSetBasedPO aPresDs, int iCol)
        {
            // Continuing the example, the client variable is "js_col_flt_p1_3"; every generated
            // script addresses the filter object through this name.
            return "js_" + DatasetInplaceFilterControl.GetID(aPresDs, iCol);
        }

        public static string GetGlobalInitScript()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DatasetFilter.prototype.ElementZIndex = " + 22505.ToString(CultureInfo.InvariantCulture) + ";");
            return sb.ToString();
        }

        private static int GetStartTabIndex(IContentProvider anOwner)
        {
            // Each modal level gets its own band of 3000 indices above 15000: level 0 starts at
            // 18000, level 1 at 21000, so popups on different levels do not share tab indices.
            return (15000 + (anOwner.PresentationManager.ModalLevel + 1) * 3000);
        }

        /// <summary>
        /// Returns the applicable filter or null
        /// </summary>
        public static InplaceColumnFilter GetColFilterFromColHeadInplaceFilterEvent(IContentProvider anOwner, PageableDataSetBasedPO presDs, PresentationEvent ev)
        {
            // int.Parse throws if "col" is missing or not an integer; unlike the pager, there is
            // no fallback here.
            int iCol = int.Parse(ev.XmlAttributes["col"]);
            InplaceColumnFilterSet fSet = DatasetInplaceFilterControl.GetFiltersFromSubSession(anOwner, presDs);
            // GetByColIndex may find no filter for the column, in which case null is passed back
            // to the caller.
            return fSet.GetByColIndex(iCol);
        }

        /// <summary>
        /// Initial Filter Control HTML
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {

            // Tab captures with -1 here and 1 at the end bracket the popup's focusable elements.
            ViewPanel.CreateTabCapture(this, tabIndex++, -1);

            GenericControl ctrl = CreateControl(GenericControl.Tags.DIV);
            ctrl.AddClass("dshf_view");

            // Query:
            GenericControl input = ctrl.CreateControl("input");
            input.Attributes["type"] = "text";
            input.Tooltip = Tr.Translate("Type int text to search.");
            // The inputs are pre-filled from the current filter so a reopened popup shows the
            // stored state.
            input.Attributes["value"] = filter.Pattern;
            input.SetTabIndexAttribute(tabIndex++);
            input.AddClass(FocusMarkerClass);

            // Search Criteria Mode
            // Note that there must be no space in the radio group name or the script will not work
            string rbgrp = "dshf_rb";
            // Exactly one radio is checked when PatternMode is StartsWith or Contains, as each is
            // compared against one of those values.
            GenericControl rb = CreateRadioButton(ctrl, rbgrp + "_st", rbgrp, Tr.Translate("Starts With"), filter.PatternMode == InplaceColumnFilter.FilterPatternMode.StartsWith);
            // The "strt" and "cnt" flag attributes distinguish the two radios that share the group
            // name.
            rb.Attributes["strt"] = "true";
            rb.SetTabIndexAttribute(tabIndex++);
            rb.AddClass(FocusMarkerClass);

            rb = CreateRadioButton(ctrl, rbgrp + "_cnt", rbgrp, Tr.Translate("Contains"), filter.PatternMode == InplaceColumnFilter.FilterPatternMode.Contains);
            rb.Attributes["cnt"] = "true";
            rb.SetTabIndexAttribute(tabIndex++);
            rb.AddClass(FocusMarkerClass);

            // Case Sensitive
            GenericControl cb = CreateCheckBox(ctrl, "dshf_case_chk", Tr.Translate("Case-Sensitive"), filter.CaseSensitive);

            // Preselection
            GenericControl cb_presel = CreateCheckBox(ctrl, "dshf_presel_chk", Tr.Translate("Show and Select Matches"), filter.ShowPreselection);
            cb_presel.Attributes["presel"] = "true";

            // Reset Button
            WebButton button = CreateButton(ctrl, "dshf_btn_reset", "clr", Tr.Translate("Clear"));
            button.SetTabIndexAttribute(tabIndex++);
            button.AddClass(FocusMarkerClass);

            // Preselection List
            GenericControl clWrap = ctrl.CreateControl(GenericControl.Tags.DIV);
            clWrap.AddClass("dshf_lstwrap");
            // The list is built from the filter's current PreSelection and is hidden when
            // ShowPreselection is false.
            CheckedListBox chkList = CreateCheckListBox(owner, filter);
            clWrap.Controls.Add(chkList);
            // Resyncs the instance counter with the checked list's tab index, which came from
            // GetStartTabIndex plus ChkLstTabindex rather than from this counter.
            tabIndex = chkList.TabIndex++;
            chkList.AddClass(FocusMarkerClass);

            // Submit Button            
            button = CreateButton(ctrl, "dshf_btn_submit", "sbmt", Tr.Translate("Submit"));
            button.SetTabIndexAttribute(tabIndex++);
            button.AddClass(FocusMarkerClass);
            // Submit is hidden together with the value list, so both appear only when preselection
            // is enabled.
            if (!filter.ShowPreselection)
            {
                button.Style["display"] = "none";
            }

            ViewPanel.CreateTabCapture(this, tabIndex++, 1);

            // Callers that pass false get only markup; the client DatasetFilter object must then
            // be created separately, e.g. through CreateClientFilterObject.
            if (bInsertScript)
                AddEmbededScripts();
        }

        /// <summary>
        /// Adds a button
        /// </summary>
        private WebButton CreateButton(GenericControl aParent, string anId, string anAttr, string aCaption)
        {
            GenericControl btnWrap = aParent.CreateControl(GenericControl.Tags.DIV);
            btnWrap.AddClass("dshf_btnwrap");

            WebButton btn = new WebButton(owner);
            btnWrap.Controls.Add(btn);
            btn.ID = anId;
            // The caller-given attribute ("clr" or "sbmt") is set to "true" to mark which button
            // this is.
            btn.Attributes[anAttr] = "true";
            btn.Caption = aCaption;
            btn.AddClass("torlafen_fright");
            
            // Content is created right after the button joins its wrapper, so the returned button
            // is already rendered.
            btn.CreateContent(true);
            return btn;
        }

        /// <summary>
        /// Adds a checkbox
        /// </summary>
        private GenericControl CreateCheckBox(GenericControl aParent, string anId, string aCaption, bool bChecked)
        {
            GenericControl clWrap = aParent.CreateControl(GenericControl.Tags.DIV);
            clWrap.AddClass("dshf_chkwrap");

            GenericControl cb = clWrap.CreateControl("input");
            cb.Attributes["type"] = "checkbox";
            cb.ID = anId;
            // The checked attribute is present with an empty value only when bChecked is true;
            // otherwise it is omitted.
            if (bChecked)
                cb.Attributes["checked"] = "";
            cb.SetTabIndexAttribute(tabIndex++);

            GenericControl label = clWrap.CreateControl("label");
            label.Attributes["for"] = anId;
            label.InnerText = aCaption;

            return cb;
        }

        private static CheckedListBox CreateCheckListBox(IContentProvider anOwner, InplaceColumnFilter aFilter)
        {
            CheckedListBox cl = new CheckedListBox(anOwner);
            cl.ID = ChkLstId;
            cl.ShowItemsTooltips = true;
            // Each item shows the preselection key as text and uses its position as the item
            // value, so values are "0", "1", ... in PreSelection order; the stored bool becomes
            // the item's checked state.
            for (int iRow = 0; iRow < aFilter.PreSelection.Count; iRow++)
            {
                string sText = aFilter.PreSelection.Keys[iRow];
                ValuePair itm = cl.Items.AddItem(sText, iRow.ToString(CultureInfo.InvariantCulture));
                itm.Selected = aFilter.PreSelection[sText];
            }
            cl.TabIndex = GetStartTabIndex(anOwner) + ChkLstTabindex;
            // Rendered here, so UpdatePreselectionStateFromFilter can send the list straight to
            // the client as replacement HTML.
            cl.CreateContent(true);
            if (!aFilter.ShowPreselection)
                cl.Style["display"] = "none";
            return cl;
        }

        public static void ClearAllFilters(IContentProvider anOwner, PresentationEvent ev)
        {
            // Grab all active filters
            PageableDataSetBasedPO presDs = ev.Sender as PageableDataSetBasedPO;
            InplaceColumnFilterSet fSet = DatasetInplaceFilterControl.GetFiltersFromSubSession(anOwner, presDs);

            // Clears every filter in the set stored for this sender's view key.
            fSet.ClearAllFilters();
        }

        public static void UpdateFromEvent(IContentProvider anOwner, InplaceColumnFilter aFilter, PresentationEvent ev)
        {
            // Column widths are taken from every filter event, whatever command it carries.
            UpdateColWidthsFromEvent(anOwner, ev);
            
            // Enum.Parse throws for a "cmd" value that is not a member of ClienCommand.
            InplaceColumnFilter.ClienCommand cmd = (InplaceColumnFilter.ClienCommand)Enum.Parse(typeof(InplaceColumnFilter.ClienCommand), ev.XmlAttributes["cmd"]);

            PageableDataSetBasedPO presDs = ev.Sender as PageableDataSetBasedPO;

            // Empty filter -> may not require a roundtrip.
            if (cmd == InplaceColumnFilter.ClienCommand.ClearAll)
            {
                aFilter.Clear();
                // Client refresh scripts are sent only when the clear came from the filter popup
                // itself.
                if (!string.IsNullOrEmpty(ev.XmlAttributes["sent_from_filter_ctrl"]))
                {
                    ResetFields(anOwner, presDs, aFilter);
                    UpdatePreselectionStateFromFilter(anOwner, presDs, aFilter);
                }
            }
            else
            {
                // Always update first:
                XmlElement filterEl = (XmlElement)ev.XmlDocument.GetElementsByTagName("filter")[0];
                string value = filterEl.GetAttribute("pattern");
                aFilter.Pattern = value;
                value = filterEl.GetAttribute("mode");
                // Mode is parsed case-insensitively, whereas "cs" and "presel" must be valid bool
                // strings or bool.Parse throws.
                aFilter.PatternMode = (InplaceColumnFilter.FilterPatternMode)Enum.Parse(typeof(InplaceColumnFilter.FilterPatternMode), value, true);
                value = filterEl.GetAttribute("cs");
                aFilter.CaseSensitive = bool.Parse(value);
                value = filterEl.GetAttribute("presel");
                aFilter.ShowPreselection = bool.Parse(value);

                // FilterChanged carries the user's selection in "sel"; other commands rebuild the
                // candidate list from the dataset and re-render it.
                if (cmd == InplaceColumnFilter.ClienCommand.FilterChanged)
                {
                    value = filterEl.GetAttribute("sel");
                    aFilter.SetSelection(value);
                }
                else
                {
                    // Rebuild the selection:
                    aFilter.PreSelection.Clear();
                    // With preselection switched off the list stays empty but is still
                    // re-rendered, which hides it on the client.
                    if (aFilter.ShowPreselection)
                    {                      
                        UpdatePreselection(presDs, aFilter);                        
                    }
                    // On client side we need to update the selection:
                    UpdatePreselectionStateFromFilter(anOwner, presDs, aFilter);
                }
            }
        }

        private static void UpdateColWidthsFromEvent(IContentProvider anOwner, PresentationEvent ev)
        {
            if (ev.Sender is AlfaPresentationDataSet)
            {
                AlfaPresentationDataSet psDs = ev.Sender as AlfaPresentationDataSet;

                InplaceColumnFilterSet fSet = DatasetInplaceFilterControl.GetFiltersFromSubSession(anOwner, psDs);
                string value = ev.XmlAttributes["col_width"];
                if (!string.IsNullOrEmpty(value))
                {
                    // The value is "|"-separated; the first segment fills Item1 only when there
                    // are at least two segments, the last always fills Item2 and middle segments
                    // are ignored. Example: "10,20|30,40," gives Item1 [10,20] and Item2 [30,40];
                    // "30,40" alone gives Item1 empty and Item2 [30,40].
                    string[] colWidthsTokens = value.Split('|');
                    var colWidths = new Tuple<List<int>, List<int>>(new List<int>(), new List<int>());
                    if (colWidthsTokens.Length != 0)
                    {
                        if (colWidthsTokens.Length > 1)
                        {
                            string[] firstCol = colWidthsTokens[0].Split(',');
                            foreach (var token in firstCol)
                            {
                                int uv = int.Parse(token);
                                colWidths.Item1.Add(uv);
                            }
                        }

                        string[] lastCol = colWidthsTokens[colWidthsTokens.Length - 1].Split(',');
                        foreach (var token in lastCol)
                        {
                            // Blank tokens are skipped only in the last segment; a blank token in
                            // the first segment makes int.Parse throw.
                            if (string.IsNullOrWhiteSpace(token))
                                continue;
                            int uv = int.Parse(token);
                            colWidths.Item2.Add(uv);
                        }
                    }

                    // The widths are stored on the set fetched from the sub session, so they
                    // persist without an explicit save.
                    fSet.FilteredColWidths = colWidths;
                }
            }
        }

        /// <summary>
        /// Evaluates the current filter 
        /// </summary>
        private static void UpdatePreselection(PageableDataSetBasedPO presDs, InplaceColumnFilter aFilter)
        {
            AlfaDataSet ds = presDs.DataSet;

            // Get the unique column values - O(n)
            bool bNoInput = !string.IsNullOrEmpty(aFilter.Pattern);
            bool bHasEmptyValue = false;

            for (int iRow = 0; iRow < ds.Count; iRow++)
            {
                AlfaDataSetRow row = ds[iRow];
                AlfaValue colValue = row.Values[aFilter.ColIndex];
                string inst = colValue.ToTranslatedString();
                // Values are gathered only while PreSelection holds fewer than 10 entries; empty
                // values are not stored in the loop but only flagged.
                if (aFilter.PreSelection.Count < 10)
                {
                    bool bAdd = false;
                    if (bNoInput)
                    {
                        bAdd = aFilter.FitsPatterrn(inst);
                    }
                    else
                    {
                        bAdd = true;
                    }

                    if (bAdd)
                    {
                        if (string.IsNullOrEmpty(inst))
                            bHasEmptyValue = true;
                        else
                            aFilter.AddToPreselection(inst);
                    }
                }
                else
                {
                    // We also indicate that another element has been found
                    if (!bHasEmptyValue && string.IsNullOrEmpty(inst) && aFilter.FitsPatterrn(inst))
                    {
                        bHasEmptyValue = true;
                        break;
                    }
                }
            }
            // This must be told to the user
            if (bHasEmptyValue)
                aFilter.AddToPreselection("");
        }

        private static void UpdatePreselectionStateFromFilter(IContentProvider anOwner, PageableDataSetBasedPO presDs, InplaceColumnFilter aFilter)
        {
            // The Html has to be updated for the filter update:            
            CheckedListBox chkList = DatasetInplaceFilterControl.CreateCheckListBox(anOwner, aFilter);
            ContentObject cntObj = anOwner.AddContentObject(ChkLstId, chkList, "");
            cntObj.HtmlInsertType = HtmlInsertType.OuterHtml;
            cntObj.HtmlSourceType = HtmlSourceType.OuterHtml;

            string jsPoVarName = DatasetInplaceFilterControl.GetJSVarName(presDs, aFilter.ColIndex);
            // The first script shows or hides Submit to match ShowPreselection, written as a
            // lowercase JavaScript boolean.
            string cachedIDs = jsPoVarName + ".SubmitButtonToggle(" + aFilter.ShowPreselection.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");" + Environment.NewLine;
            // Repositioning is delayed 10 ms via setTimeout; the position script uses single
            // quotes so it fits inside the double-quoted string.
            cachedIDs += "window.setTimeout(\"" + PositionClientControl(presDs, aFilter) + "\", 10);";
            anOwner.AddContentObject("", null, cachedIDs);
        }

        private static void ResetFields(IContentProvider anOwner, PageableDataSetBasedPO presDs, InplaceColumnFilter aFilter)
        {
            string jsPoVarName = DatasetInplaceFilterControl.GetJSVarName(presDs, aFilter.ColIndex);
            // The client receives "s" for StartsWith and "c" for any other mode, plus the
            // preselection flag.
            string pmode = (aFilter.PatternMode == InplaceColumnFilter.FilterPatternMode.StartsWith) ? "s" : "c";
            anOwner.AddContentObject("", null, jsPoVarName + ".ResetFields(\"" + pmode + "\", " + aFilter.ShowPreselection.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ")");
        }

        /// <summary>
        /// Saves the filter set in the current sub session under the key of the requested view
        /// </summary>
        public static void SaveFiltersToSubSession(IContentProvider anOwner, PageableDataSetBasedPO aPresObj, InplaceColumnFilterSet fSet)
        {
            // Like the page save, nothing is stored when the dataset or its Info is missing.
            if (aPresObj.DataSet != null && aPresObj.DataSet.Info != null)
            {
                string key = GetFiltersSessionKey(aPresObj);

                anOwner.SaveFiltersToSubSession(fSet, key);
            }
        }

        public static InplaceColumnFilterSet GetFiltersFromSubSession(IContentProvider anOwner, AlfaPresentationObject aPresObj)
        {
            InplaceColumnFilterSet fSet = null;
            string key = GetFiltersSessionKey(aPresObj);
            // When nothing is stored under the key the result is null.
            return anOwner.GetFiltersFromSubSession(key) ?? fSet;

        }

        public static void UpdateFiltersPreselection(PageableDataSetBasedPO aPresObj, InplaceColumnFilterSet fSet)
        {
            // Only filters with preselection enabled are refreshed; others keep their lists
            // unchanged.
            for (int iFlt = 0; iFlt < fSet.Count; iFlt++)
            {
                InplaceColumnFilter filter = fSet[iFlt];
                if (filter.ShowPreselection)
                {
                    // Checked values are remembered before the list is rebuilt from the dataset,
                    // then rechecked only if they appear again; checked values that no longer
                    // qualify are dropped.
                    List<string> selected = new List<string>(filter.PreSelection.Count);
                    foreach(string key in filter.PreSelection.Keys)
                    {
                        if (filter.PreSelection[key])
                        {
                            selected.Add(key);
                        }
                    }
                    // Update list of possible values for presentation:
                    filter.PreSelection.Clear();
                    UpdatePreselection(aPresObj, filter);
                    // Restore
                    foreach(string val in selected)
                    {
                        if (filter.PreSelection.ContainsKey(val))
                            filter.PreSelection[val] = true;
                    }
                }
            }
        }

        public class FilterIcons
        {
            public const string Filter = "Filter";
            public const string FilterActive = "FilterActive";
            public const string FilterValueMissing = "FilterValueMissing";
        }

        private static string GetFiltersSessionKey(AlfaPresentationObject aPresObj)
        {
            string key = null;
            if (aPresObj.View != null)
            {
                // Same derivation as the pager key but without the "page" prefix; a view named
                // "Orders" yields "Orders", and without a view the key combines the control name
                // or object Id with the user reference.
                key = string.IsNullOrEmpty(aPresObj.View.Name) ? aPresObj.View.Id : aPresObj.View.Name;
            }
            else
            {
                key = "noview_" + (string.IsNullOrEmpty(aPresObj.Control?.Name) ? aPresObj.Id : aPresObj.Control.Name) + "_" + aPresObj.ModelSource.User.Reference;
            }

            // The key contains the view-tag, which is required to distinguish DW views
            if ((aPresObj.View != null) && aPresObj.View.IsDataWorkbench)
                key += aPresObj.View.ViewDef.Tag;

            return key;
        }

        private GenericControl CreateRadioButton(GenericControl aParent, string anId, string aName, string aCaption, bool bChecked)
        {
            GenericControl rbWrap = aParent.CreateControl(GenericControl.Tags.DIV);
            rbWrap.AddClass("dshf_rbwrap");

            GenericControl rb = rbWrap.CreateControl("input");
            rb.Attributes["type"] = "radio";
            // All radios share aName so the browser keeps only one checked.
            rb.Attributes["name"] = aName;
            rb.ID = anId;
            if (bChecked)
                rb.Attributes["checked"] = "";

            GenericControl label = rbWrap.CreateControl("label");
            label.Attributes["for"] = anId;
            label.InnerText = aCaption;
            return rb;
        }

        private void AddEmbededScripts()
        {
            // Positioning is requested because this path runs when the popup's markup is also
            // being created.
            CreateClientFilterObject(owner, presDs, filter, true);
        }

        public static void CreateClientFilterObject(IContentProvider anOwner, PageableDataSetBasedPO presDs, InplaceColumnFilter filter, bool bHasClientControl)
        {
            string jsPoVarName = GetJSVarName(presDs, filter.ColIndex);
            // Creates the client DatasetFilter under its window variable, passing the variable
            // name, the popup element ID and the dataset control's JavaScript variable.
            string cachedIDs = "window." + jsPoVarName + " = new DatasetFilter(\"" + jsPoVarName + "\" ,\"" + GetID(presDs, filter.ColIndex) + "\", \"" + POControl.GetControlJsVarName(presDs) + "\");" + Environment.NewLine;
            if (bHasClientControl)
                cachedIDs += PositionClientControl(presDs, filter);
            anOwner.AddContentObject("", null, cachedIDs);            
        }

        /// <summary>
        /// Positions the filter control under the column header
        /// </summary>
        public static string PositionClientControl(PageableDataSetBasedPO presDs, InplaceColumnFilter filter)
        {

            string jsPoVarName = GetJSVarName(presDs, filter.ColIndex);
            // Anchors the popup to the header cell ID of the filter's column, taken from
            // DataSetControl for the same presentation ID.
            string script = jsPoVarName + ".Position('" + 
                DataSetControl.GetColHeaderCellId(presDs.Id, filter.ColIndex) +
                "');";
            return script;
        }
    }
}
