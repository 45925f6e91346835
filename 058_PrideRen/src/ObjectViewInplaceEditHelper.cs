/*
 * Finds which properties of a class can be edited in place by simulating a press of the profile
 * toolbar's Edit button, reading controls from the editor view or from each wizard step that
 * opens, then closing the editor with a cancel result. Results go into two collections keyed by
 * GetPropertyKey: editControls maps the first visible, enabled control of a property to its
 * control type, and definedControls records every property bound by any control. Static helpers
 * mark presentation events through XmlAttributes and find the wizard step and page holding a
 * property's editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public class ObjectViewInplaceEditHelper
    {
        #region members
        /// <summary>
        /// Attribute names in PresentationEvent.XmlAttributes. One marker attribute serves both the
        /// dummy-edit flag and the inplace-message flag, so either setter satisfies both checks.
        /// </summary>
        private const string EventMarkerAttr = "objectviewinplaceedithelper_dummy_ev";
        private const string ValueControlIdAttr = "objectviewinplaceedithelper_valuectrl_id";
        private const string PropNameAttr = "objectviewinplaceedithelper_propname";
        #endregion

        /// <summary>
        /// Both collections start empty, so every query returns false until FillControlsHashes or
        /// GetEditControlsForClass runs.
        /// </summary>
        public ObjectViewInplaceEditHelper()
        { }

        /// <summary>
        /// Filling right away opens and cancels an editor through aPm, so constructing this object
        /// drives the presentation manager.
        /// </summary>
        public ObjectViewInplaceEditHelper(AlfaPresentationApp anApp, AlfaPresentationManager aPm, AlfaClass aClass): this()
        { GetEditControlsForClass(anApp, aPm, aClass); }

        /// <summary>
        /// Each key maps to the Type of the first visible, enabled control found for that property
        /// during the last fill.
        /// </summary>
        public Dictionary<string, string> EditControls
        { get { return editControls; } }

        #region helper functions
        public static bool IsViewEditable(AlfaView aView)
        { return (aView.IsObjectView && aView.ObjectView.IsEditable); }

        /// <summary>
        /// True only for properties with a visible, enabled control, while
        /// IsPropertyWithEditControl also counts hidden or disabled controls.
        /// </summary>
        public bool IsPropertyEditable (string aPropertyName, string aClassName)
        { return editControls.ContainsKey(GetPropertyKey(aPropertyName, aClassName)); }

        public bool IsPropertyWithEditControl(string aPropertyName, string aClassName)
        { return definedControls.Contains(GetPropertyKey(aPropertyName, aClassName)); }

        public void GetEditControlsForClass(AlfaPresentationApp anApp, AlfaPresentationManager aPm, AlfaClass aClass)
        {
            // Takes the last profile toolbar among the presentation objects. When there is none,
            // null is passed on and the fill leaves both collections empty.
            var tb = aPm.GetAllPresentationObjects().OfType<AlfaProfileToolBar>().LastOrDefault();
            FillControlsHashes(tb, aPm, aClass);
        }

        public void FillControlsHashes(AlfaProfileToolBar aProfileToolbar, AlfaPresentationManager aPm, AlfaClass aClass) // Fill dic from en edit buttons
        {
            // Clearing first means a missing toolbar, a missing Edit button or a disabled one
            // leaves empty collections rather than results from an earlier class.
            editControls.Clear();
            definedControls.Clear();
            if (aProfileToolbar != null)
            {
                var editBtn = aProfileToolbar.FindButtonByName("Edit");
                if (editBtn != null)
                {
                    var isEnabled = aProfileToolbar.IsButtonEnabled(editBtn);
                    if (isEnabled)
                    {
                        PresentationEvent ev = CreateEditEvent(aProfileToolbar, aClass.Name);
                        IPresentationObject po = null;
                        try
                        {
                            // Handling the edit event opens the editor, which then becomes the
                            // current presentation object read on the next line.
                            aPm.HandleEvent(ev);
                            po = aPm.GetCurrentPresentationObject();
                            // For a wizard, the close type is set now so the same event can close
                            // it later. Simulation mode is switched on before the steps are
                            // navigated, and each top-level step is walked with its nested menu
                            // items.
                            if (po is AlfaWizard)
                            {
                                ev.Type = PresentationEventType.Wizard_Close;

                                var wizard = po as AlfaWizard;
                                wizard.SimulationMode = true;
                                try
                                {
                                    // An exception in any step stops the walk but keeps controls
                                    // already added, and the close below still runs.
                                    for (int i = 0; i < wizard.Buttons.Count; i++)
                                    {
                                        AlfaButton stepButton = wizard.Buttons[i];
                                        AddViewControlsFromStep(wizard, aClass, stepButton);
                                    }
                                }
                                catch { /*ignore*/ }
                            }
                            else
                            {
                                // Non-wizard editors are scanned as a single view and later closed
                                // with Editor_Close.
                                ev.Type = PresentationEventType.Editor_Close;

                                var view = po as AlfaView;
                                AddViewControlsForClass(aClass, view);
                            }

                            // The opening event is reused as the close: it is marked dummy, rescan
                            // is turned off, and Result is set to "cancel" before Arg is read from
                            // IsResultPositive, so Arg reflects the cancel result.
                            SetEditEventDummy(ev);
                            ev.NeedRescan = false;
                            ev.Result = "cancel";
                            ev.Arg = ev.IsResultPositive;
                            aPm.HandleEvent(ev);
                        }
                        catch { /*ignore*/ }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk. The step's own view is scanned only if the step is relevant, but its
        /// menu items are always visited.
        /// </summary>
        private void AddViewControlsFromStep(AlfaWizard wizard, AlfaClass aClass, AlfaButton aStepBtn)
        {
            AlfaWizardStep step = aStepBtn.Tag as AlfaWizardStep;
            if (IsRelevantStep(wizard.ModelSource, step, aClass))    // Save time and not take in account not editable text
            {
                wizard.NavigateToItem(aStepBtn);
                AddViewControlsForClass(aClass, wizard.CurrentView);
            }
            for (int i = 0; i < aStepBtn.MenuItems.Count; i++)
            {
                AlfaButton menuItem = aStepBtn.MenuItems[i];
                AddViewControlsFromStep(wizard, aClass, menuItem);
            }
        }

        /// <summary>
        /// Only editor steps count. A step with a base reference counts only when that reference
        /// resolves to exactly aClass, so steps of other classes such as base classes are skipped.
        /// A step without a reference always counts.
        /// </summary>
        private static bool IsRelevantStep(AlfaModelSource ms, AlfaWizardStep aStep, AlfaClass aClass)
        {
            bool retVal = false;
            if (aStep.IsEditor)
            {
                var r = aStep.BaseReference;
                if (!r.IsEmpty)
                {   // Take the step only it is step of instance of the needed class. (ignore base steps)
                    retVal = ms.FindClassById(r.ClassId) == aClass;
                }
                else
                    retVal = true;
            }
            return retVal;
        }
        #endregion

        #region event interface
        /// <summary>
        /// Initializes the passed presentation event to the edit event for the
        /// passed class.
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="aSenderObject"></param>
        /// <param name="aClassName"></param>
        public static void MakeEventEdit(PresentationEvent ev, AlfaPresentationObject aSenderObject, string aClassName)
        {
            // Overwrites sender, type, subtype and action info but leaves XmlAttributes alone, so
            // markers set earlier on a reused event stay in place.
            ev.Sender = aSenderObject;
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.Edit;
            var bt = new AlfaButton(ButtonOperation.Edit);
            bt.Name = "Edit";
            bt.ClassName = aClassName;
            bt.ApplyTo = "BaseInstance";
            ev.ActionInfo = new AlfaActionInfo(bt);
        }

        /// <summary>
        /// Creates a new edit event for the passed presentation object and setting
        /// the target class with the passed class name.
        /// </summary>
        /// <param name="aSenderObject"></param>
        /// <returns></returns>
        public static PresentationEvent CreateEditEvent(AlfaPresentationObject aSenderObject, string aClassName)
        {
            var ev = new PresentationEvent();
            MakeEventEdit(ev, aSenderObject, aClassName);
            return ev;
        }

        /// <summary>
        /// Reads the same attribute as IsDummyEditEvent, so SetInplaceMessageEvent and
        /// SetEditEventDummy cannot be told apart.
        /// </summary>
        public static bool IsInplaceMessageEvent(PresentationEvent ev)
        { return (!string.IsNullOrEmpty(ev.XmlAttributes[EventMarkerAttr])); }

        /// <summary>
        /// messages the passed presentation event to an inplace edit event. Must be called
        /// before trying to reuse the event
        /// </summary>
        /// <param name="ev"></param>
        public static void SetInplaceMessageEvent(PresentationEvent ev)
        { 
            ev.XmlAttributes[EventMarkerAttr]="true"; 
        }

        public static bool IsDummyEditEvent(PresentationEvent ev)
        { return (ev.XmlAttributes[EventMarkerAttr] != null && !string.IsNullOrEmpty(ev.XmlAttributes[EventMarkerAttr])); }

        /// <summary>
        /// messages the passed presentation event to a dummy edit event for the
        /// purpose of collecting the create control ids. Must be called
        /// before trying to reuse the event
        /// </summary>
        /// <param name="ev"></param>
        public static void SetEditEventDummy(PresentationEvent ev)
        {
            ev.XmlAttributes[EventMarkerAttr] = "true"; 
        }

        public static void SetEventValueControlId(PresentationEvent ev, string aCtrlId)
        { ev.XmlAttributes[ValueControlIdAttr] = aCtrlId; }

        /// <summary>
        /// Returns the stored id only when IsInplaceEditEvent finds a non-empty value. Otherwise it
        /// returns "", never null.
        /// </summary>
        public static string GetEventValueControlId(PresentationEvent ev)
        {
            string result = "";
            if (IsInplaceEditEvent(ev))
            {
                result = ev.XmlAttributes[ValueControlIdAttr];
            }
            return result;
        }

        public static bool IsInplaceEditEvent(PresentationEvent ev)
        { return (ev.XmlAttributes[ValueControlIdAttr] != null && !string.IsNullOrEmpty(ev.XmlAttributes[ValueControlIdAttr])); }

        /// <summary>
        /// The value is stored under PropNameAttr and read back by GetEventPropName.
        /// </summary>
        public static void SetEventPropName(PresentationEvent ev, string aCtrlId)
        { ev.XmlAttributes[PropNameAttr] = aCtrlId; }

        /// <summary>
        /// Returns "" instead of null when the attribute is missing or empty.
        /// </summary>
        public static string GetEventPropName(PresentationEvent ev)
        {
            string result = "";
            if (ev.XmlAttributes[PropNameAttr] != null && !string.IsNullOrEmpty(ev.XmlAttributes[PropNameAttr]))
            {
                result = ev.XmlAttributes[PropNameAttr];
            }
            return result;
        }

        #endregion

        #region wizard related navigation
        /// <summary>
        /// For example, class "Order" and property "Amount" give "Order:Amount". Lookups must pass
        /// the same class name that the fill used, which is aClass.Name.
        /// </summary>
        public static string GetPropertyKey(string aPropName, string aClassName)
        { return aClassName + ":" + aPropName; }

        /// <summary>
        /// Search last step number that holds property aPropName and opens the step. identifier string. Does not keep the current button
        /// </summary>
        /// <param name="wizard"></param>
        /// <param name="aPropName"></param>
        /// <returns>step number string or empty string if did not found</returns>
        public static string GetWizardEditorStepByPropName(AlfaWizard wizard, string aPropName)
        {
            // Walks the top-level steps in order and returns the first index found as a string, or
            // "" if no step has the property.
            string result = "";
            // suppose conditional page workflow, because a common scenario would be a sequntial
            wizard.SimulationMode = true;
            var oldButton = wizard.SelectedButton;
            // Steps must belong to the class of the wizard's base reference for IsRelevantStep to
            // accept them.
            var clsBase = wizard.ModelSource.FindClassById(wizard.BaseReference.ClassId);
            for (int i = 0 ; i < wizard.Buttons.Count ; i++)
            {
                AlfaButton stepButton = wizard.Buttons[i];
                var step = GoToWizardStepByPropName(wizard, clsBase, aPropName, stepButton);
                if (!string.IsNullOrEmpty(step))
                {
                    result = step;
                    break;
                }
            }
            // The search navigated through the steps, so the button that was selected before the
            // search is restored.
            wizard.NavigateToItem(oldButton);

            return result;
        }

        /// <summary>
        /// The current step is checked first, and its menu items are searched recursively only if
        /// it gave no match. The first non-empty result stops the loop.
        /// </summary>
        private static string GoToWizardStepByPropName(AlfaWizard wizard, AlfaClass aClass, string aPropName, AlfaButton aStepBtn)
        {
            string retVal = "";
            AlfaWizardStep step = aStepBtn.Tag as AlfaWizardStep;
            if (IsRelevantStep(wizard.ModelSource, step, aClass))    // Save time and not take in account not editable text
            {
                wizard.NavigateToItem(aStepBtn);
                var control = GetEditorControlFromViewByPropName(wizard.CurrentView, aPropName);
                if (control != null)
                {
                    // The index is formatted with the invariant culture, so a step index of 2
                    // always yields "2".
                    retVal = (wizard.GetCurrentStepIndex().ToString(CultureInfo.InvariantCulture));
                }
            }
            if (string.IsNullOrEmpty(retVal))
            {
                for (int i = 0; i < aStepBtn.MenuItems.Count; i++)
                {
                    AlfaButton menuItem = aStepBtn.MenuItems[i];
                    string inStep = GoToWizardStepByPropName(wizard, aClass, aPropName, menuItem);
                    if (!string.IsNullOrEmpty(inStep))
                    {
                        retVal= inStep;
                        break ;
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Search an editor control that is bound to the given property name. Select it's page if it is in a page component and the page is an inactive one
        /// </summary>
        /// <param name="aView">View in which to search the editor control</param>
        /// <param name="aPropName">Property name that the editor control is bound to</param>
        /// <returns>the bound element</returns>
        public static AlfaControl GetEditorControlFromViewByPropName(AlfaView aView, string aPropName)
        {
            AlfaControl retVal = null;
            var controls = aView.GetAllControls();
            // Picks the first visible, enabled control whose PropertyName matches aPropName
            // exactly, using ordinal, case-sensitive string equality.
            for (int i = 0; i < controls.Count; i++)
            {
                var c = controls[i];
                if (c.Visible && c.Enabled)
                {
                    if (c.PropertyName == aPropName)
                    {
                        retVal = c;
                        break;
                    }
                }
            }
            // Select the page if the editor belongs to a page
            if (retVal != null)
            {
                var control = retVal;
                AlfaControl page = null;
                // Climbs the parent chain until a control of Type "Page" is found, which may be
                // the matched control itself. The climb stops at the first parent that is not an
                // AlfaControl.
                for (; control != null; control = control.Parent as AlfaControl)
                {
                    if (control.Type == "Page")
                    {
                        page = control;
                        break;
                    }
                    if (!(control.Parent is AlfaControl))
                        break;
                }
                if (page != null)
                {
                    // The page's parent is cast as the page holder. The current page is switched
                    // only if a different page is showing, so an editor that is already visible
                    // leaves the view unchanged.
                    AlfaControl pageholder = (AlfaControl)page.Parent;
                    if (pageholder.CurrentPageId != page.Id)
                        aView.SetCurrentPage(page.Id);
                }
            }
            return retVal;
        }

        #endregion

        #region private members
        /// <summary>
        /// Rebuilt by FillControlsHashes. editControls maps keys to control types, and
        /// definedControls holds keys for every property bound to any control, whether visible or
        /// not.
        /// </summary>
        Dictionary<string, string> editControls = new Dictionary<String, string>();
        ISet<string> definedControls = new HashSet<String>();
    
        /// <summary>
        /// Only controls whose PropertyName exists on aClass are taken. Each goes into
        /// definedControls, and the first visible, enabled one per key wins in editControls across
        /// all scanned views and steps.
        /// </summary>
        private void AddViewControlsForClass(AlfaClass aClass, AlfaView aView)
        {
            AlfaControlArray controls = aView.GetAllControls();
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl ctrl = controls[i];
                if (!string.IsNullOrEmpty(ctrl.PropertyName))
                {
                    if (aClass.GetProperty(ctrl.PropertyName) != null)
                    {
                        var key = GetPropertyKey(ctrl.PropertyName, aClass.Name);
                        definedControls.Add(key);
                        if (ctrl.Visible && ctrl.Enabled)  // will ignore if already covered
                        {
                            if (!editControls.ContainsKey(key))
                            {
                                editControls.Add(key, ctrl.Type);
                            }
                        }
                    }
                }
            }

        }
        #endregion

    }
}
