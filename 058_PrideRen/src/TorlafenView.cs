/*
 * Serves the view's context help, submit handling, control lookup, event preparation, page
 * switching and base-reference navigation. GetAutomatedContentUrl chooses a help owner from the
 * view type and builds a prefixed key and help file for it. SubmitControl runs the control's
 * button method and records search history. It then reloads the controls chosen by
 * GetControlsForRescanOnSubmit and reapplies visibility rules and conditions. GetChildObjects
 * feeds FindControlById, which SubmitControl, PreprocessEvent and the page methods rely on to
 * resolve ids. SetCurrentPage and MoveToPage reload the chosen page's data and store a
 * ViewSettings object in ms.Solution.
 */
using MibeNor;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen.DataWorkbench;
using PrideRen.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace PrideRen
{
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        /// <summary>
        /// Returns the help file for what this view currently shows and also copies it into anUrl.
        /// aKey gets a type-prefixed owner name and aHelpOwner gets the owner kind. A navigation
        /// frame passes the request on to its explorer's right view. Every other view type goes
        /// through a switch inside a catch-all. Any exception during the lookup is swallowed, and
        /// the values already set at that point are kept.
        /// </summary>
        public string GetAutomatedContentUrl(out string aKey, out string anUrl, out AutomatedHelpOwner aHelpOwner)
        {
            // The out values start empty with the Default owner. A navigation frame with no
            // explorer or no right view therefore returns "" with these defaults.
            aKey = "";
            anUrl = "";
            aHelpOwner = AutomatedHelpOwner.Default;

            string automatedContentUrl = "";
            AlfaViewDef viewDef = this.viewDef;
            AlfaViewType viewTypeToUse = ViewType;
            string viewName = Name;

            // A web navigation frame has no help of its own. The explorer's right view answers,
            // and its key, URL and owner are returned as they come back, without the blank-key
            // step at the end of the other branch.
            if (viewTypeToUse == AlfaViewType.WebNavigationFrame)
            {
                AlfaPresentationExplorer explorer = GetFirstExplorer();
                if (explorer != null && explorer.RightView != null)
                {
                    automatedContentUrl = explorer.RightView.GetAutomatedContentUrl(out aKey, out anUrl, out aHelpOwner);
                }
            }
            else
            {
                // Each case sets key to its type tag unless the name already starts with that tag,
                // so the tag appears once. A report view named "Orders" gives "Report:Orders", and
                // one already named "Report:Orders" keeps that name unchanged.
                string key;
                // The empty catch below means a failed lookup, such as a missing profile or
                // definition, produces an empty or partial result and no error. The steps after
                // the try still run.
                try
                {
                    switch (viewTypeToUse)
                    {
                        // Object graph views are reported as Report owners. Both the key and the
                        // help index come from the view definition.
                        case AlfaViewType.ObjectGraphView:
                            {
                                if (viewDef.Name.StartsWith("Report:") == false)
                                {
                                    key = "Report:";
                                }
                                else
                                {
                                    key = "";
                                }
                                aKey = key + viewDef.Name;
                                automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, viewDef.AutomatedHelpIndex);
                                aHelpOwner = AutomatedHelpOwner.Report;
                                break;
                            }
                        case AlfaViewType.DataWorkbench:
                            {
                                // The workbench is taken from the view definition's OwnerTag. If
                                // that is not a workbench or has no Def, nothing is set and the
                                // URL stays empty. The prefix test reads viewDef.Name, but the key
                                // is built from the workbench definition's name.
                                AlfaDataWorkbench dataWorkbench = viewDef.OwnerTag as AlfaDataWorkbench;
                                if (dataWorkbench != null && dataWorkbench.Def != null)
                                {
                                    string dwName = dataWorkbench.Def.Name;
                                    if (viewDef.Name.StartsWith("DataWorkbench:") == false)
                                    {
                                        key = "DataWorkbench:";
                                    }
                                    else
                                    {
                                        key = "";
                                    }
                                    aKey = key + dwName;
                                    automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, viewDef.AutomatedHelpIndex);
                                    aHelpOwner = AutomatedHelpOwner.DataWorkbench;
                                }
                                break;
                            }
                        // In a simple frame, the selected tab of the object view decides the
                        // owner. With no selected tab the compared name is "", so only a cockpit
                        // with an empty name could match.
                        case AlfaViewType.SimpleFrame:
                            {
                                {
                                    if (viewTypeToUse == AlfaViewType.SimpleFrame && objectView != null)
                                    {
                                        AlfaButton selectedTabButton = objectView.GetSelectedTabButton();
                                        string selectedTabButtonName = "";
                                        if (selectedTabButton != null)
                                        {
                                            selectedTabButtonName = selectedTabButton.Name;
                                        }
                                        if (objectView.ObjectViewDef != null)
                                        {
                                            // Cockpits are searched in order, and the first one
                                            // whose name equals the selected tab's name wins. The
                                            // break ends the search after that match.
                                            for (int i = 0; i < objectView.ObjectViewDef.Cockpits.Count; i++)
                                            {
                                                if (selectedTabButtonName == objectView.ObjectViewDef.Cockpits[i].Name)
                                                {
                                                    automatedContentUrl = objectView.ObjectViewDef.Cockpits[i].AutomatedHelpIndex;
                                                    if (selectedTabButtonName.StartsWith("Cockpit:") == false)
                                                    {
                                                        key = "Cockpit:";
                                                    }
                                                    else
                                                    {
                                                        key = "";
                                                    }
                                                    aKey = key + selectedTabButtonName;
                                                    automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, automatedContentUrl);
                                                    aHelpOwner = AutomatedHelpOwner.Cockpit;
                                                    break;
                                                }
                                            }
                                        }

                                        // A selected tab whose View is "Profile" replaces any
                                        // cockpit result. The key, URL and owner then come from
                                        // the object view itself.
                                        if (selectedTabButton != null && selectedTabButton.View == "Profile")
                                        {
                                            if (objectView.Name.StartsWith("ObjectView:") == false)
                                            {
                                                key = "ObjectView:";
                                            }
                                            else
                                            {
                                                key = "";
                                            }
                                            aKey = key + objectView.Name;
                                            automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, objectView.AutomatedHelpFile);
                                            aHelpOwner = AutomatedHelpOwner.ObjectView;
                                        }
                                    }
                                    break;
                                }
                            }
                        // Editors follow the same pattern as reports, using the "Editor:" tag and
                        // the view definition's help index.
                        case AlfaViewType.Editor:
                            {
                                if (viewDef.Name.StartsWith("Editor:") == false)
                                {
                                    key = "Editor:";
                                }
                                else
                                {
                                    key = "";
                                }
                                aKey = key + viewDef.Name;
                                automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, viewDef.AutomatedHelpIndex);
                                aHelpOwner = AutomatedHelpOwner.Editor;
                                break;
                            }
                        // The steps run in this order. First the current user profile is tried,
                        // for guide pages, start dashboards and the splash screen view name. Next
                        // comes the view definition's own help index. Last comes the help index of
                        // a control on the guide page's selected tab.
                        case AlfaViewType.GraphicView:
                            {
                                if (IsGuidePageView == true || IsStartDashboardView(Name))
                                {
                                    // Profile owners take their key from GetProfileOwneKeyName
                                    // rather than a type prefix.
                                    aKey = AutomatedHelp.GetProfileOwneKeyName(ms.User.CurrentProfile.Name);
                                    automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, ms.User.CurrentProfile.AutomatedHelpIndex);
                                    aHelpOwner = AutomatedHelpOwner.UserProfile;
                                }
                                else
                                if (string.IsNullOrEmpty(viewName) == false && viewName == "_SPLASH_SCREEN_VIEW_NAME_")
                                {
                                    aKey = AutomatedHelp.GetProfileOwneKeyName(ms.User.CurrentProfile.Name);
                                    automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, ms.User.CurrentProfile.AutomatedHelpIndex);
                                    aHelpOwner = AutomatedHelpOwner.UserProfile;
                                }
                                // The view definition is used only when the profile steps left the
                                // URL empty. If a profile has no help file, the key and owner set
                                // above are overwritten here.
                                if (viewDef != null && string.IsNullOrEmpty(automatedContentUrl))
                                {
                                    if (viewDef.Name.StartsWith("GraphicView:") == false)
                                    {
                                        key = "GraphicView:";
                                    }
                                    else
                                    {
                                        key = "";
                                    }
                                    aKey = key + viewDef.Name;
                                    automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, viewDef.AutomatedHelpIndex);
                                    aHelpOwner = AutomatedHelpOwner.GraphicView;
                                    // This applies only to guide-page definitions with tabs that
                                    // still have no help. The first control is treated as the tab
                                    // container, and its CurrentPageId picks out the active page
                                    // among its descendants.
                                    if (string.IsNullOrEmpty(automatedContentUrl) &&
                                        (IsGuidePageViewDef(ViewDef) && HasTabs))
                                    {
                                        string currentTabControlId = controls[0].CurrentPageId;

                                        AlfaControlArray tempCtrlList = new AlfaControlArray();
                                        controls[0].GetAllChildControls(tempCtrlList);
                                        for (int i = 0; i < tempCtrlList.Count; i++)
                                        {
                                            if (tempCtrlList[i].Id == currentTabControlId)
                                            {
                                                AlfaControl crtCtrl = tempCtrlList[i];
                                                AlfaControlArray pageControls = new AlfaControlArray();
                                                crtCtrl.GetAllChildControls(pageControls);
                                                for (int j = 0; j < pageControls.Count; j++)
                                                {
                                                    // Only controls whose parent definition is a Page
                                                    // count. The first of these with a non-empty help
                                                    // index wins.
                                                    AlfaControlDef parentCtrlDef = viewDef.FindParentControl(pageControls[j].ControlDef);
                                                    if (parentCtrlDef != null && parentCtrlDef.Type == ControlTypeNames.Page.ToString())
                                                    {
                                                        string anomatedHelpIndex = pageControls[j].ControlDef.AutomatedHelpIndex;
                                                        if (string.IsNullOrEmpty(anomatedHelpIndex) == false)
                                                        {
                                                            // The enum name supplies the tag, so a view
                                                            // definition named "Intro" gets the key
                                                            // "GuidePage:Intro".
                                                            key = (AutomatedHelpOwner.GuidePage).ToString() + ":";
                                                            aKey = key + viewDef.Name;
                                                            automatedContentUrl = AutomatedHelp.GetAutomatedHelpFile(ms, anomatedHelpIndex);
                                                            aHelpOwner = AutomatedHelpOwner.GuidePage;
                                                            break;
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }                                    
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
                catch (Exception)
                {
                }
                // On this path anUrl always equals the returned URL. An empty URL clears aKey, so
                // callers never get a key without a file.
                anUrl = automatedContentUrl;
                if (string.IsNullOrEmpty(anUrl))
                {
                    aKey = "";
                }
            }
            return automatedContentUrl;
        }

        /// <summary>
        /// Applies the view definition's visibility rules to each top-level control, checked
        /// against the instance behind baseReference. Nothing happens when there are no rules, when
        /// the base reference is empty or when ms.GetInstance returns null. Only the controls in
        /// controls are called directly.
        /// </summary>
        private void CheckControlsVisibilityRules()
        {
            if(viewDef.ControlVisibilityRules.Count == 0)
            {
                return;
            }
            
            if (baseReference.IsEmpty == true)
            {
                return;
            }

            AlfaInstance instance = ms.GetInstance(baseReference);

            if(instance == null)
            {
                return;
            }

            for (int i = 0; i < controls.Count; i++)
            {
                controls[i].CheckControlVisibilityRules(instance);
            }
        }
        /// <summary>
        /// Together with GetNoDockControls, this splits the top-level controls by HasDocking, so
        /// each control lands in exactly one of the two results. Both return a new empty array, not
        /// null, when controls is null.
        /// </summary>
        public AlfaControlArray GetDockControls()
        {
            AlfaControlArray array = new AlfaControlArray();
            if (controls == null)
            {
                return array;
            }
            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].HasDocking)
                {
                    array.Add(controls[i]);
                }
            }
            return array;
        }
        public AlfaControlArray GetNoDockControls()
        {
            AlfaControlArray array = new AlfaControlArray();
            if (controls == null)
            {
                return array;
            }
            for (int i = 0; i < controls.Count; i++)
            {
                if (!controls[i].HasDocking)
                {
                    array.Add(controls[i]);
                }
            }
            return array;
        }
        /// <summary>
        /// Resolves the id through FindControlById. If no control is found, the call does nothing.
        /// </summary>
        public void SubmitControl(string aControlId)
        {
            AlfaControl ctrl = FindControlById(aControlId);
            if (ctrl != null)
            {
                SubmitControl(ctrl);
            }
        }

        /// <summary>
        /// Processes a submit in this order: mark the view submitted, update the context instance,
        /// then run OnButtonClick. After that it records search history and reloads the dependent
        /// controls. Controls that neither submit nor act as master stop after the button method.
        /// </summary>
        public void SubmitControl(AlfaControl aControl)
        {
            MarkEmbeddedViewSubmitted(this);
            this.UpdateContextInstance();
            // The exception from the button method is held back so a pending ErrorState takes
            // priority. If ErrorState reports an error, ThrowNewException raises that instead.
            // Otherwise the inner exception is rethrown, or the caught exception itself when it
            // has no inner one.
            Exception exceptionToReport = null;

            try
            {
                ExecuteControlMethod(aControl, "OnButtonClick");
            }
            catch (Exception e)
            {
                exceptionToReport = e.InnerException ?? e;
            }
            if (ErrorState.IsError)
            {
                ThrowNewException();
            }
            else if (exceptionToReport != null)
            {
                throw exceptionToReport;
            }

            if (aControl.ControlDef.Submit == false && aControl.IsMaster == false)
            {
                return;
            }

            {
                // Search history is updated before any data reload, using the values the controls
                // held when the submit happened.
                AlfaControlArray controlsForSearchHistory = GetControlsForSearchHistoryOnSubmit(aControl);
                UpdateSearchStringHistory(controlsForSearchHistory);
            }

            // A CheckedListBox styled ResetSelected is flagged by setting Tag to true before its
            // dependants are reloaded.
            if (aControl.Type == "CheckedListBox" && aControl.ControlDef.CheckBoxStyle == CheckBoxStyle.ResetSelected)
            {
                aControl.Tag = true;
            }

            // When no control depends on this submit, the method returns here. Prefetching,
            // visibility rules and condition checks are then skipped.
            AlfaControlArray array = GetControlsForRescanOnSubmit(aControl);
            if (array.Count == 0)
            {
                return;
            }
            // Indicator and role values are prefetched for the top-level controls before any
            // GetControlData call.
            PrefetchIndicatorsAndRolesValues(this.controls);
            AlfaControlArray controlArray = new AlfaControlArray();
            AlfaControlArray resetControlsList = new AlfaControlArray();
            // When the submitting control has slaves, only those slaves are reloaded, even though
            // array was already computed. Otherwise every control in array is reloaded.
            // controlArray collects across all GetControlData calls, and resetControlsList records
            // exactly what was reloaded.
            if (aControl.SlaveControls != null && aControl.SlaveControls.Count != 0)
            {
                for (int j = 0; j < aControl.SlaveControls.Count; j++)
                {
                    aControl.SlaveControls[j].ClearRescanFlag();
                    GetControlData(aControl.SlaveControls[j], controlArray);
                    resetControlsList.Add(aControl.SlaveControls[j]);
                }
            }
            else
            {
                // Controls whose presentation object has a chart-view entry are made visible
                // before their data is loaded.
                if (chartViewsSupport?.Count > 0)
                {
                    for (int k = 0; k < array.Count; k++)
                    {
                        AlfaControl ctrl = array[k];
                        if (chartViewsSupport.GetByObject(ctrl.PresentationObject) != null)
                        {
                            ctrl.Visible = true;
                        }
                    }
                }
                for (int k = 0; k < array.Count; k++)
                {
                    AlfaControl ctrl = array[k];
                    // The rescan flag is cleared before each GetControlData call.
                    ctrl.ClearRescanFlag();
                    GetControlData(ctrl, controlArray);
                    resetControlsList.Add(ctrl);
                }
            }

            // Visibility rules are checked against the reloaded data. Conditions are then checked
            // only for the controls reloaded here.
            CheckControlsVisibilityRules();
            CheckControlConditions(resetControlsList);
        }

        /// <summary>
        /// Chooses which controls must be refreshed after aControl submits. A master returns its
        /// slave controls. A non-master that does not submit returns an empty array. Otherwise the
        /// first enclosing Page, or the whole view if there is none, is scanned for controls marked
        /// RefreshOnSubmit.
        /// </summary>
        public AlfaControlArray GetControlsForRescanOnSubmit(AlfaControl aControl)
        {
            AlfaControlArray dependantControls = new AlfaControlArray();
            if (aControl.IsMaster)
            {
                aControl.GetSlaveControls(dependantControls);
            }
            else
            {
                if (aControl.ControlDef.Submit == false)
                {
                    return dependantControls;
                }
                PresentationObjectArray parentList = new PresentationObjectArray();
                aControl.GetParentObjects(parentList);
                AlfaControl parentControl = null;
                // Parent objects are read in the order GetParentObjects gives them. The walk stops
                // at the first non-control, and the first Page found limits the scan to that
                // page's descendants.
                for (int i = 0; i < parentList.Count; i++)
                {
                    if ((parentList[i] is AlfaControl) == false)
                    {
                        break;
                    }
                    AlfaControl ctrl = (AlfaControl)parentList[i];
                    if (ctrl.Type == ControlTypeNames.Page)
                    {
                        parentControl = ctrl;
                        break;
                    }
                }
                
                AlfaControlArray worklist = new AlfaControlArray();
                if (parentControl != null)
                {
                    parentControl.GetAllChildControls(worklist);
                }
                else
                {
                    worklist = GetAllControls();
                }
                    for (int i = 0; i < worklist.Count; i++)
                    {
                        AlfaControl ctrl = worklist[i];
                        // Containers are skipped unless they have dynamic content or are a
                        // GroupBox. A panel with children is therefore skipped, but a GroupBox
                        // with children is still considered.
                        if (ctrl.Controls.Count > 0 && ctrl.DynamicContent == false && ctrl.Type != "GroupBox")
                        {
                            continue;
                        }
                        if (dependantControls.IndexOfObject(ctrl) != -1)
                        {
                            // already added - container having also submit and master
                            continue;
                        }
                        // Controls that have masters are skipped, because they are reached through
                        // their master. Sliders and controls in the customize-columns subview are
                        // the exceptions and can still be picked.
                        if (ctrl.Masters.Count > 0 && ctrl.Type != ControlTypeNames.Slider && ctrl.View.Name != DataWorkbenchCustomizeColumnsSubView.CustomizeDataWorkbenchColumns)
                        {
                            continue;
                        }
                        if (ctrl.ControlDef.RefreshOnSubmit == true)
                        {
                            dependantControls.Add(ctrl);
                        }
                    }
                
            }
            // The submitting control is taken out of its own refresh list, except for a simple tab
            // control.
            if (!(aControl is AlfaSimpleTabControl))
                dependantControls.RemoveObject(aControl);
            return dependantControls;
        }

        /// <summary>
        /// Gathers the controls whose values go into search history on submit. These are leaf Edit
        /// controls with look-ahead typing, an Enum value type and non-empty Data, on the same page
        /// or in the whole view. The result is empty for non-submitting controls, editors,
        /// multi-editors, and when ms.UseAria is set.
        /// </summary>
        public AlfaControlArray GetControlsForSearchHistoryOnSubmit(AlfaControl aControl)
        {
            AlfaControlArray searchHistoryControls = new AlfaControlArray();
            if (aControl.ControlDef.Submit == false || this.IsEditor || this.IsMultiEditor)
            {
                return searchHistoryControls;
            }

            if (ms != null && ms.UseAria)
            {
                return searchHistoryControls;
            }

            PresentationObjectArray parentList = new PresentationObjectArray();
            aControl.GetParentObjects(parentList);
            AlfaControl parentControl = null;
            for (int i = 0; i < parentList.Count; i++)
            {
                if ((parentList[i] is AlfaControl) == false)
                {
                    break;
                }
                AlfaControl ctrl = (AlfaControl)parentList[i];
                if (ctrl.Type == ControlTypeNames.Page)
                {
                    parentControl = ctrl;
                    break;
                }
            }
            AlfaControlArray worklist = new AlfaControlArray();
            if (parentControl != null)
            {
                parentControl.GetAllChildControls(worklist);
            }
            else
            {
                worklist = GetAllControls();
            }
            for (int i = 0; i < worklist.Count; i++)
            {
                // Only leaf controls are considered, so any control with children is skipped.
                if (worklist[i].Controls.Count > 0)
                {
                    continue;
                }
                if (searchHistoryControls.IndexOfObject(worklist[i]) != -1)
                {
                    continue;
                }
                if (worklist[i].Type == "Edit" && worklist[i].ControlDef.EnableLookAheadTyping && worklist[i].ControlDef.ValueType == AlfaValueType.Enum && !string.IsNullOrEmpty(worklist[i].Data))
                {
                    searchHistoryControls.Add(worklist[i]);
                }
            }
            // The submitting control is never part of its own search-history list.
            searchHistoryControls.RemoveObject(aControl);
            return searchHistoryControls;
        }

        /// <summary>
        /// Gathers data depth-first through master-slave links. Invisible controls are skipped. A
        /// control already in aStack is not visited again, which stops cycles between masters and
        /// slaves. Each control is added to aStack before its data is loaded, so any re-entry
        /// during loading stops at that check.
        /// </summary>
        void GetSlaveControlData(AlfaControl aControl, AlfaControlArray aStack)
        {
            if(aControl.Visible == false)
            {
                return;
            }
            if (aStack.IndexOfObject(aControl) != -1)
            {
                return;
            }
            aStack.Add(aControl);
            GetControlData(aControl, aStack);

            // Recursion continues only through masters. A slave that is not itself a master ends
            // its branch here.
            if(aControl.IsMaster == false)
            {
                return;
            }

            for (int i = 0; i < aControl.SlaveControls.Count; i++)
            {
                GetSlaveControlData(aControl.SlaveControls[i], aStack);
            }
        }

        /// <summary>
        /// Searches the view, its controls, the clbrPO object and secondary views; the cast throws
        /// if the id belongs to an object that is not a TorlafenControl, such as the view itself.
        /// </summary>
        public AlfaControl FindControlById(string anId)
        {
            // The whole child tree is rebuilt on every call, so each lookup costs a full traversal
            // of the view.
            PresentationObjectArray poList = new PresentationObjectArray();
            GetChildObjects(poList);
            return (AlfaControl)poList.FindByID(anId);
        }
        /// <summary>
        /// Fills anArray in this order: this view, each top-level control's subtree, clbrPO if set,
        /// then each secondary view that has a View, followed by that view's own children.
        /// FindControlById and SetCurrentPage search this list.
        /// </summary>
        public override void GetChildObjects(PresentationObjectArray anArray)
        {
            anArray.Add(this);
            if (AlfaControlArray.IsNullOrEmpty(controls) == false)
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    controls[i].GetChildObjects(anArray);
                }
            }
            if (clbrPO != null)
            {
                anArray.Add(clbrPO);
            }
            foreach (var item in secondaryViews.FindAll(x => x.View != null))
            {
                anArray.Add(item.View);
                item.View.GetChildObjects(anArray);
            }
        }
        
        /// <summary>
        /// This lazy walk goes further than GetChildObjects. When a content-area object view
        /// exists, it also yields created views, previews, the toolbar and the buttons' dummy
        /// presentation objects. Items are produced on demand, so the collections are read while
        /// the caller enumerates.
        /// </summary>
        public override IEnumerable<IPresentationObject> TraverseChildObjects()
        {
            yield return this;
            if (controls != null)
            {
                foreach (AlfaControl control in controls)
                {
                    foreach (var _item in control.TraverseChildObjects())
                    {
                        yield return _item;
                    }
                }
            }
            if (clbrPO != null)
                yield return clbrPO;
            foreach (var item in secondaryViews.Where(sv => sv.View != null))
            {
                foreach (var _item in item.View.TraverseChildObjects())
                {
                    yield return _item;
                }
            }
            if (ObjectViewForContenArea != null)
            {
                foreach (var innerView in ObjectView.GetCreatedViews())
                {
                    foreach (var _item in innerView.TraverseChildObjects())
                    {
                        yield return _item;
                    }
                }
                foreach (var previewView in ObjectView.GetCreatedPreviews())
                {
                    foreach (var _item in previewView.TraverseChildObjects())
                    {
                        yield return _item;
                    }
                }
                if (ObjectViewForContenArea.Toolbar != null)
                {
                    yield return ObjectViewForContenArea.Toolbar;
                }
                foreach (var button in ObjectViewForContenArea.ContentRoot.TraverseButtons())
                {
                    // Only buttons whose runtime options carry a non-null DummyPO contribute an
                    // item.
                    if (button.OvRuntimeOptions()?.DummyPO != null)
                        yield return button.OvRuntimeOptions().DummyPO;
                }
            }
        }

        /// <summary>
        /// Each top-level control's id is built from this view's id and the control's index. A view
        /// with id "v" gives "v_0", "v_1" and so on. The invariant culture keeps the index digits
        /// the same under every locale.
        /// </summary>
        public override void SetId(string anId)
        {
            id = anId;
            if (AlfaControlArray.IsNullOrEmpty(controls) == false)
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    controls[i].SetId(id + "_" + i.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        /// <summary>
        /// Appends an indented tree dump with four spaces per level and CRLF line ends. At level 0
        /// the view line has no indent and its controls are written at level 1 with four spaces.
        /// </summary>
        public override string WriteId(string aStr,int level)
        {
            aStr += (new string(' ', level * 4)) + "View: " + id + "\r\n";
            if (AlfaControlArray.IsNullOrEmpty(controls) == false)
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    aStr = controls[i].WriteId(aStr, level + 1);
                }
            }
            return aStr;
        }

        /// <summary>
        /// Fills e.ActionInfo according to the event's SubType before the event is handled.
        /// EditSearch gets a full selector setup, OpenDiagram and Show get simple actions, the
        /// value-from-definition and value-list cases go to the base class, and every other subtype
        /// gets a NoOp action only when none exists yet.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            switch (e.SubType)
            {
                case ButtonOperation.EditSearch:
                    {
                        // For a Start event the base type decides the action, so starting a role
                        // edit search is handled like Control_RoleEditSearch.
                        PresentationEventType eventTypeToUse = (e.Type == PresentationEventType.Start ? e.BaseType : e.Type);
                        if (eventTypeToUse == PresentationEventType.Control_RoleEditSearch)
                        {
                            e.ActionInfo = new AlfaActionInfo("RoleEditSearch", ButtonOperation.EditSearch);
                        }
                        else if (eventTypeToUse == PresentationEventType.Control_Edit)
                        {
                            e.ActionInfo = new AlfaActionInfo("Edit", ButtonOperation.EditSearch);
                        }
                        else
                        {
                            e.ActionInfo = new AlfaActionInfo("EditSearch", ButtonOperation.EditSearch);
                        }
                        // The action carries this view's base reference and a selector info built
                        // from the view's selectorInfo.
                        e.ActionInfo.Reference = baseReference;
                        e.ActionInfo.SelectorInfo = new AlfaSelectorInfo(this.selectorInfo);
                       
                        // A plain Control_Edit stops here, without a control lookup or selector
                        // setup.
                        if (eventTypeToUse == PresentationEventType.Control_Edit)
                        {
                            break;
                        }
                        AlfaControl control = this.FindControlById(e.ButtonId);
                        if (control == null)
                        {
                            throw new PrideRenException(Tr.Translate("Cannot find the control ") + e.ButtonId);
                        }
                        // The matching class is moved to the front of the selectable classes by
                        // removing it and inserting it at index 0. [B, A] becomes [A, B], and the
                        // class appears only once. Only the reference-image branch remembers a
                        // reference to preselect later.
                        AlfaReference refImage = AlfaReference.Empty;
                        if (eventTypeToUse == PresentationEventType.Control_RoleEditSearch)
                        {
                            if (control.ResponsibleImage != null && control.ResponsibleImage.IsEmpty == false)
                            {
                                AlfaClass alfaClass = ms.FindClassById(control.ResponsibleImage.ClassId);
                                if (alfaClass != null)
                                {
                                    e.ActionInfo.SelectorInfo.SelectableClasses.Remove(alfaClass.Name);
                                    e.ActionInfo.SelectorInfo.SelectableClasses.Insert(0, alfaClass.Name);
                                }
                            }
                        }
                        else
                        {
                            if (control.RefImage != null && control.RefImage.IsEmpty == false)
                            {
                                AlfaClass alfaClass = ms.FindClassById(control.RefImage.ClassId);
                                if (alfaClass != null)
                                {
                                    e.ActionInfo.SelectorInfo.SelectableClasses.Remove(alfaClass.Name);
                                    e.ActionInfo.SelectorInfo.SelectableClasses.Insert(0, alfaClass.Name);
                                    refImage = control.RefImage.Reference;
                                }
                            }
                        }

                        // If OnGetSelector fails, ErrorState's exception is thrown when present.
                        // Otherwise its message is wrapped in an AlfaSolutionException.
                        if (this.OnGetSelector(e.ActionInfo) == false)
                        {
                            if (ErrorState.Exception != null)
                            {
                                throw ErrorState.Exception;
                            }
                            else
                            {
                                throw new AlfaSolutionException(ErrorState.Message);
                            }
                        }
                        // A value control with no selector definition gets one from
                        // ValueFieldFactoryHelper, taken from the service provider.
                        // GetRequiredService throws if that helper is not registered, and a null
                        // selector is reported as an error.
                        if (e.ActionInfo.SelectorInfo.SelectorDef == null && control.ControlDef is ValueControlDef)
                        {
                            AlfaSelectorInfo selInfo = ms.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>().CreateControlSelectorInfo(control);
                            if (selInfo == null)
                            {
                                throw new PrideRenException(Tr.Translate("Cannot create selector for property ") + control.PropertyName);
                            }
                            e.ActionInfo.SelectorInfo = selInfo;
                        }
                        else
                        {
                            // Otherwise the selection is single by default. A non-blank class
                            // selector for SelectedClass replaces the control's object selector.
                            e.ActionInfo.SelectorInfo.MultiSelect = false;
                            string objectSelector = control.ControlDef.ObjectSelector;

                            if (!string.IsNullOrWhiteSpace(control.ControlDef.SelectedClass))
                            {
                                string classSelector = ms.Solution.GetClassSelector(control.ControlDef.SelectedClass);

                                if (!string.IsNullOrWhiteSpace(classSelector))
                                {
                                    objectSelector = classSelector;
                                }
                            }

                            // When the AlfaStrArray built from the selector with ':' holds two or
                            // fewer entries, a synthetic "Add" button carrying the selector is
                            // attached and the action is named after the control definition. This
                            // happens before CreateObjectSelectorDef runs.
                            AlfaStrArray array = new AlfaStrArray(objectSelector,':');
                            if (array.Count <= 2)
                            {
                                e.ActionInfo.Button = new AlfaButton("Add");
                                e.ActionInfo.Button.Operation = ButtonOperation.EditSearch;
								e.ActionInfo.Button.ObjectSelector = objectSelector;
                                e.ActionInfo.Name = control.ControlDef.Name;
                            }                            
                            this.CreateObjectSelectorDef(e.ActionInfo, false);
                            
                            if (refImage.IsEmpty == false)
                            {
                                e.ActionInfo.SelectorInfo.Selection.Add(refImage);
                            }
                            // In the object-creation subview, a property of type ReferenceArray on
                            // the owning class turns on multi-selection.
                            if (this.Name == RuntimeObjectCreationViewHelper.ConstObjectCreationSubViewName)
                            {
                                AlfaReference currentCreationBaseReference = this.baseReference;
                                AlfaClass ownerCreationClass = ms.FindClassById(currentCreationBaseReference.ClassId);
                                if(ownerCreationClass != null && ownerCreationClass.GetProperty(control.PropertyName).Type == AlfaValueType.ReferenceArray)
                                {
                                    e.ActionInfo.SelectorInfo.MultiSelect = true;
                                }
                            }
                            // If no selector definition or name was produced, the selectable
                            // classes come from the property's type info instead. The base
                            // reference is looked up on the control first, then on the view, then
                            // in the context.
                            if (e.ActionInfo.SelectorInfo.SelectorDef == null && e.ActionInfo.SelectorInfo.SelectorName == "")
                            {
                                AlfaReference baseRef = this.GetControlBaseReference(control);
                                if (baseRef.IsEmpty)
                                {
                                    baseRef = this.baseReference;
                                }
                                if (baseRef.IsEmpty)
                                {
                                    baseRef = this.ContextReference;
                                }
                                AlfaClass alfaClass = ms.FindClassById(baseRef.ClassId);
                                if (alfaClass == null)
                                {
                                    throw new PrideRenException(Tr.Translate("Cannot find the class."));
                                }
                                AlfaProperty property = alfaClass.GetProperty(control.PropertyName);
                                // Fails when the property is missing, is not a Reference, or lists
                                // no type info.
                                if (property == null || property.Type != AlfaValueType.Reference || property.TypeInfo.Count == 0)
                                {
                                    throw new PrideRenException(Tr.Translate("The control property has not been defined or has an invalid type or type info."));
                                }

                                if (property.Type == AlfaValueType.ReferenceArray)
                                {
                                    e.ActionInfo.SelectorInfo.MultiSelect = true;
                                }
                                
                                // The selectable classes are replaced by the property's TypeInfo
                                // list.
                                e.ActionInfo.SelectorInfo.SelectableClasses.Set(property.TypeInfo);
                            }
                        }
                        break;
                    }
                case ButtonOperation.OpenDiagram:
                    {
                        e.ActionInfo = new AlfaActionInfo("OpenDiagram", ButtonOperation.OpenDiagram);
                        break;
                    }
                case ButtonOperation.Show:
                    {
                        e.ActionInfo = new AlfaActionInfo("Show", ButtonOperation.Show);
                        // Show takes its target reference from Arg only when Arg is an
                        // AlfaReference. Otherwise the action keeps its default reference.
                        if (e.Arg is AlfaReference)
                        {
                            e.ActionInfo.Reference = (AlfaReference)e.Arg;
                        }
                        break;
                    }
                case ButtonOperation.GetValueFromDefinition:
                case ButtonOperation.GetValueFromValueList:
                    {
                        base.PreprocessEvent(e);
                        break;
                    }
                // An event without an action gets a NoOp action. An existing Add or Edit action
                // whose button is named GV_CREATE_INSTANCE goes to the base class, and any other
                // existing action is left as it is.
                default:
                    {
                        if (e.ActionInfo == null)
                        {
                            e.ActionInfo = new AlfaActionInfo("NoOp", ButtonOperation.None);
                        }
                        else
                        {
                            if (e.SubType == ButtonOperation.Add || e.SubType == ButtonOperation.Edit)
                            {
                                if (e.ActionInfo.Button?.Name == "GV_CREATE_INSTANCE")
                                    base.PreprocessEvent(e);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns true when data cultures exist, the base reference's class is found, and that
        /// class has instance translation enabled with at least one control's property marked
        /// translatable. The local controls list comes from GetAllControls and hides the field of
        /// the same name. The loop stops at the first hit, and with no controls the result is
        /// false.
        /// </summary>
        public bool HasValueTranslations
        {
            get
            {
                bool ret = false;
                if (ms.MultiCultureManager.DataCultures.Count > 0)
                {
                    AlfaClass instanceClass = ms.FindClassById(BaseReference.ClassId);
                    if (instanceClass != null)
                    {
                        AlfaControlArray controls = GetAllControls();
                        for (int i = 0; i < controls.Count; i++)
                        {
                            AlfaControl control = controls[i];
                            ret = (instanceClass.EnableInstanceTranslation && instanceClass.IsPropertyTranslatable(control.PropertyName));
                            if (ret == true) break;
                        }
                    }
                }
                return ret;
            }
        }
        public AlfaViewDef ViewDef
        {
            get
            {
                return viewDef;
            }
        }

        /// <summary>
        /// Returns this view itself, so callers going through the interface get the view as its own
        /// active view.
        /// </summary>
        public AlfaView ActiveView
        {
            get
            {
                return this;
            }
        }

        public bool Changed
        {
            get
            {
                return bChanged;
            }
            set
            {
                bChanged = value;
            }
        }
        
        public bool CheckUniqueKey
        {
            get
            {
                return bCheckUniqueKey;
            }
            set
            {
                bCheckUniqueKey = value;
            }
        }

        public bool InstanceChanged
        {
            get
            {
                return bInstanceChanged;
            }
            set
            {
                bInstanceChanged = value;
            }
        }

        /// <summary>
        /// Makes the page with aPageId current when that page is visible. For a hidden page, the
        /// tab control keeps its current page and that page is loaded and returned instead. The
        /// page's parent is cast to AlfaControl as its tab control, and an id with no matching page
        /// throws.
        /// </summary>
        public AlfaControl SetCurrentPage(string aPageId)
        {
            AlfaControl pageControl = FindControlById(aPageId);
            if (pageControl == null)
            {
                throw new PrideRenException(Tr.Translate("Page control has not been found."));
            }
            AlfaControl tabControl = (AlfaControl)pageControl.Parent;
            if (pageControl.Visible)
            {
                tabControl.CurrentPageId = aPageId;
            }
            else
            {
                aPageId = tabControl.CurrentPageId;
                pageControl = FindControlById(aPageId);
                if (pageControl == null)
                {
                    throw new PrideRenException(Tr.Translate("Page control has not been found."));
                }                
            }
            PresentationObjectArray array = new PresentationObjectArray();
            pageControl.GetChildObjects(array);
            // When the page refreshes on submit, every presentation object under it is marked
            // IsRescaned = false before its data is loaded.
            if (pageControl.ControlDef.RefreshOnSubmit)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    if (array[i] is AlfaPresentationObject)
                    {
                        ((AlfaPresentationObject)array[i]).IsRescaned = false;
                    }
                }
            }
            PrefetchIndicatorsAndRolesValues(pageControl.Controls);
            AlfaControlArray controlArray = new AlfaControlArray();
            GetControlData(pageControl, controlArray);
            // After the page switch, a ViewSettings object for this view is stored in ms.Solution
            // under its HashKey.
            ViewSettings viewSettings = new ViewSettings(this);
            ms.Solution.SetSettings(viewSettings.HashKey, viewSettings);
            return pageControl;
        }

        /// <summary>
        /// Moves from the page that holds aCtrl to a sibling page aDirection steps away. With pages
        /// [p0, p1, p2], starting on p2 with -1 gives p1, and starting on p0 with -1 gives index -1
        /// and returns null. It also returns null when there is no page or the page is not among
        /// its parent's controls. Otherwise it loads the new page the same way SetCurrentPage does.
        /// </summary>
        public AlfaControl MoveToPage(AlfaControl aCtrl, int aDirection)
        {
            AlfaControl pageControl = aCtrl.GetPageFromControl();
            if (pageControl == null)
            {
                return null;
            }

            AlfaControl tabControl = pageControl.Parent as AlfaControl;

            int idx = tabControl.Controls.IndexOfObject(pageControl);

            if (idx == -1)
            {
                return null;
            }

            idx = idx + aDirection;

            if (idx < 0 || idx >= tabControl.Controls.Count)
            {
                return null;
            }

            pageControl = tabControl.Controls[idx];

            // The target page is made current without checking whether it is visible, unlike
            // SetCurrentPage.
            tabControl.CurrentPageId = pageControl.Id;
            PresentationObjectArray array = new PresentationObjectArray();
            pageControl.GetChildObjects(array);
            if (pageControl.ControlDef.RefreshOnSubmit)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    if (array[i] is AlfaPresentationObject)
                    {
                        ((AlfaPresentationObject)array[i]).IsRescaned = false;
                    }
                }
            }
            this.PrefetchIndicatorsAndRolesValues(pageControl.Controls);
            AlfaControlArray controlArray = new AlfaControlArray();
            this.GetControlData(pageControl, controlArray);

            ViewSettings viewSettings = new ViewSettings(this);
            ms.Solution.SetSettings(viewSettings.HashKey, viewSettings);
            return pageControl;
        }

        /// <summary>
        /// Rebinds the view to aRef in this order. First the changed flag is cleared and both the
        /// current and original base references are set. Next every control and its presentation
        /// object is cleared and rebound. Then OnEnterMethod runs, and if it leaves an error, the
        /// exception is raised before any control is initialised again. Last, each top-level
        /// control is initialised and CompleteInit finishes the reset.
        /// </summary>
        public void ResetBaseReference(AlfaReference aRef)
        {
            bInstanceChanged = false;
            baseReference = aRef;
            originalBaseRef = aRef;
            AlfaControlArray controlList = this.GetAllControls();
            for (int i = 0; i < controlList.Count; i++)
            {
                AlfaControl control = controlList[i];
                control.ClearData();
                control.BaseReference = aRef;
                if (control.PresentationObject != null)
                {
                    control.PresentationObject.SetBaseReference(aRef);
                    control.PresentationObject.Clear();
                }
            }
            this.OnEnterMethod();
            if (errorState.IsError)
            {
                ThrowNewException();
            }
            for (int i = 0; i < this.controls.Count; i++)
            {
                controls[i].Init(this);
            }
            this.CompleteInit();
        }
        /// <summary>
        /// True only when the current base reference is in the list and is not its last entry. With
        /// three entries, index 1 gives true, while index 2 or a missing reference gives false.
        /// </summary>
        public bool HasNextBaseReference
        {
            get
            {
                int index = baseReferences.IndexOf(baseReference);
                if (index == -1 || index >= (baseReferences.Count - 1))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when the current base reference is found after the first entry. Index 0 or a
        /// missing reference (-1) gives false.
        /// </summary>
        public bool HasPreviousBaseReference
        {
            get
            {
                int index = baseReferences.IndexOf(baseReference);
                if (index > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the reference that follows the current one. It throws when the current reference
        /// is not in the list or is already the last entry, which matches the cases where
        /// HasNextBaseReference is false.
        /// </summary>
        public AlfaReference GetNextBaseReference()
        {
            int index = baseReferences.IndexOf(baseReference);
            if (index == -1)
            {
                throw new PrideRenException(Tr.Translate("System Error: No objects in stack"));
            }
            if (index >= baseReferences.Count - 1)
            {
                throw new PrideRenException(Tr.Translate("System Error: End of Stack"));
            }
            return baseReferences[index + 1].Reference;
        }
    }
}
