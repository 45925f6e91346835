/*
 * Builds a customization dialog over the customizable presentation objects reachable from the
 * view's context. OnEnterView wraps each qualifying object in an AlfaCustomizeHandler keyed by
 * Name and makes the first one current. The control-data methods fill the object, view-scheme and
 * base-class lists. OnGetDataSet and OnGetInheritedExcusion reread those combos through
 * SetCurrentContext before showing data. OnExecuteAction applies Reset, Enable or Disable to the
 * current handler, and OnExitView saves or discards every handler. The shared handlers and
 * currentHandler fields mean OnEnterView must run before the other methods.
 */
using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class AlfaCustomizeViewHandler : AlfaExecutable, ISystemHandler
    {
        /// <summary>
        /// Starts as the first handler added in OnEnterView; SetCurrentContext later replaces it.
        /// The list and data methods dereference it, so with no handlers their exceptions end up in
        /// ErrorState.
        /// </summary>
        private AlfaCustomizeHandler currentHandler;
        /// <summary>
        /// Keyed by AlfaCustomizeHandler.Name; the first handler with a given name is kept and
        /// later ones with the same name are dropped.
        /// </summary>
        private Dictionary<String, AlfaCustomizeHandler> handlers = new Dictionary<string, AlfaCustomizeHandler>();

        public AlfaCustomizeViewHandler()
        {
        }

        public AlfaCustomizeHandler CurrentHandler
        {
            get
            {
                return currentHandler;
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {

            try
            {
                // The source of objects is taken from the first match in this order: TestView, the
                // wizard's current view, an activator view, the presentation app, then
                // ViewDef.TagObject. A BLOCK view contributes its child objects instead of itself.
                PresentationObjectArray appView = new PresentationObjectArray();
                if (((AlfaView)aView).TestView != null)
                {
                    AlfaView av = ((AlfaView)aView).TestView;
                    if (av.ViewDef.Type == AlfaViewDef.Types.BLOCK)
                    {
                        av.GetChildObjects(appView);
                    }
                    else
                    {
                        appView.Add(av);
                    }
                }
                else if (aView.Activator is AlfaWizard)
                {
                    AlfaWizard wiz = (AlfaWizard)aView.Activator;
                    AlfaView av = wiz.CurrentView;
                    if (av.ViewDef.Type == AlfaViewDef.Types.BLOCK)
                    {
                        av.GetChildObjects(appView);
                    }
                    else
                    {
                        appView.Add(av);
                    }

                }
                else if (aView.Activator is AlfaView)
                {
                    AlfaView av = aView.Activator as AlfaView;
                    if (av.ViewDef.Type == AlfaViewDef.Types.BLOCK)
                    {
                        av.GetChildObjects(appView);
                    }
                    else
                    {
                        appView.Add(av);
                    }
                }
                else if (aView.Activator is AlfaPresentationApp)
                {
                    (Cntx.ModelSource.PresentationApp as AlfaPresentationApp).GetChildObjects(appView);
                }
                else if (aView.ViewDef != null && aView.ViewDef.TagObject is AlfaView)
                {
                    AlfaView av = aView.ViewDef.TagObject as AlfaView;
                    if (av.ViewDef.Type == AlfaViewDef.Types.BLOCK)
                    {
                        av.GetChildObjects(appView);
                    }
                    else
                    {
                        appView.Add(av);
                    }
                }
                // Once a handler is added for an object in ObjectView mode, later objects are
                // skipped unless they are AlfaProfileToolBar. Example: [view A in ObjectView, view
                // B in Data mode, toolbar T] adds A, sets the flag, skips B and adds T.
                Boolean isPassivé = false;
                for (int i = 0; i < appView.Count; i++)
                {
                    AlfaPresentationObject elem = appView[i] as AlfaPresentationObject;
                    // Null entries and explorers never get a handler.
                    if (elem == null || elem is AlfaPresentationExplorer)
                    {
                        continue;
                    }
                    AlfaPresentationObject poObj = null;
                    if (elem is AlfaView)
                    {
                        AlfaView view = (AlfaView)elem;
                        // A customizable view qualifies if it is a wizard, or if it has an
                        // ObjectView and its mode is ObjectView or Data.
                        if (view.ViewDef != null && view.ViewDef.IsCustomizable)
                        {
                            if (view.ViewDef.Type == AlfaViewDef.Types.WIZARD)
                            {
                                poObj = elem;
                            }
                            else if (view.ObjectView != null && elem.ObjectViewMode == ObjectViewMode.ObjectView)
                            {
                                poObj = elem;
                            }
                            else if (view.ObjectView != null && elem.ObjectViewMode == ObjectViewMode.ObjectView)
                            {
                                poObj = elem;
                            }
                            else if (view.ObjectView != null && elem.ObjectViewMode == ObjectViewMode.Data)
                            {
                                poObj = elem;
                            }
                        }
                    }
                    else if (elem is AlfaPresentationObject || elem is AlfaProfileToolBar)
                    {
                        // A profile without a toolbar whose root button has menu items is skipped.
                        if (elem is AlfaPresentationProfile && elem.HasToolBar == false && elem.RootButton.MenuItems.Count > 0)
                        {
                            continue;
                        }

                        AlfaPresentationObject elView = elem;
                        // Other presentation objects qualify through the ViewDef of their own
                        // View.
                        if (elView.View != null && elView.View.ViewDef != null && elView.View.ViewDef.IsCustomizable)
                        {
                            poObj = elem;
                        }
                    }

                    if (poObj != null)
                    {
                        if (isPassivé == false || elem is AlfaProfileToolBar)
                        {
                            AlfaCustomizeHandler cstHandler = new AlfaCustomizeHandler(Cntx.ModelSource);
                            try
                            {
                                // Init runs before Name is read. If Init throws, the object is
                                // silently skipped and no handler is registered for it.
                                cstHandler.Init(poObj);
                                if (handlers.ContainsKey(cstHandler.Name) == false)
                                {
                                    handlers.Add(cstHandler.Name, cstHandler);
                                    if (currentHandler == null)
                                    {
                                        currentHandler = cstHandler;
                                    }
                                    // The flag is set only when the handler was actually added, so
                                    // a duplicate name does not trigger the skipping.
                                    if (poObj.ObjectViewMode == ObjectViewMode.ObjectView)
                                    {
                                        isPassivé = true;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Finding no objects becomes a translated error on the view.
                if (handlers.Count == 0)
                {
                    throw new Exception(Tr.Translate("No configurable objects have been found in this context."));
                }
            }
            catch (Exception er)
            {
                aView.ErrorState.Set(er, AppError.Error);
            }

        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The object list shows one row per handler key with the current handler selected;
                // it is disabled when there is at most one row, e.g. a single handler gives Count
                // 1.
                AlfaStrArray keys = new AlfaStrArray(handlers.Keys);
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String, true);
                for (int i = 0; i < keys.Count; i++)
                {
                    ds.AddRow("").Values[ds.GetColIndex("Name")].Set(keys[i]);
                }

                ds.Select(currentHandler.Name, true);
                aCtrl.DataSet = ds;
                aCtrl.Enabled = ds.Count > 1;
            }
            catch (Exception er)
            {
                aView.ErrorState.Set(er, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetViewSchemes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String, true);
                // Lists the current handler's view schemes and selects its CurrentViewScheme.
                for (int i = 0; i < currentHandler.ViewSchemes.Count; i++)
                {
                    ds.AddRow("").Values[ds.GetColIndex("Name")].Set(currentHandler.ViewSchemes[i].Name);
                }

                ds.Select(currentHandler.CurrentViewScheme.Name, true);
                aCtrl.DataSet = ds;
                aCtrl.Enabled = ds.Count > 1;
            }
            catch (Exception er)
            {
                aView.ErrorState.Set(er, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBaseClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String, true);
                // Lists the current handler's base classes and selects CurrentBaseClass.
                for (int i = 0; i < currentHandler.BaseClasses.Count; i++)
                {
                    ds.AddRow("").Values[ds.GetColIndex("Name")].Set(currentHandler.BaseClasses[i]);
                }
                ds.Select(currentHandler.CurrentBaseClass, true);
                aCtrl.DataSet = ds;
                aCtrl.Enabled = ds.Count > 1;
            }
            catch (Exception er)
            {
                aView.ErrorState.Set(er, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The combos are reread on every data request, so the grid follows the user's
                // current object, base class and scheme choice.
                SetCurrentContext(anObject.View);
                if (currentHandler != null && currentHandler.CurrentCstmItem != null)
                {
                    // Shows the current item's DS with runtime settings cleared and the select-row
                    // column, row navigation and data-quality column turned off.
                    anObject.DataSet = currentHandler.CurrentCstmItem.DS;
                    anObject.ClearRuntimeSettings = true;
                    anObject.DataSet.Info.ShowSelectRowColumn = false;
                    anObject.DataSet.Info.NavigateOnRow = false;
                    anObject.DataSet.Info.ShowDataQualityCol = false;
                    EnableButtons(anObject);
                }
                else
                {
                    anObject.DataSet = null;
                }
            }
            catch (Exception er)
            {
                anObject.View.ErrorState.Set(er, AppError.Error);
            }
        }

        private void SetCurrentContext(IAlfaView aView)
        {
            // Reads the three combo controls by name and passes their values to the public
            // overload.
            string selectedObj = aView.GetControlValue("cmbObjects", true);
            string selBaseClass = aView.GetControlValue("cmbBaseClasses", true);
            string selViewScheme = aView.GetControlValue("cmbViewSchemes", true);
            SetCurrentContext(selectedObj, selBaseClass, selViewScheme);
        }

        public void SetCurrentContext(string selectedObj, string selBaseClass, string selViewScheme)
        {
            // An object name with no handler keeps the previous currentHandler; the item is then
            // picked by base class and view scheme.
            if (handlers.ContainsKey(selectedObj))
            {
                currentHandler = handlers[selectedObj];
            }

            if (currentHandler != null)
            {
                currentHandler.SetCurrentCstmItem(selBaseClass, selViewScheme);
            }
        }

        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (currentHandler == null)
                {
                    return;
                }

                // Unknown action names change nothing, but the buttons are still refreshed below.
                switch (anInfo.Name)
                {
                    case "Reset":
                        currentHandler.Reset();
                        break;
                    case "Enable":
                        currentHandler.EnableCstm();
                        break;
                    case "Disable":
                        currentHandler.DisableCstm();
                        break;
                }

                // Button state is recomputed because an action can change whether the current item
                // inherits.
                EnableButtons(anObject);
            }
            catch (Exception er)
            {
                anObject.ErrorState.Set(er, AppError.Error);
            }
        }

        private void EnableButtons(AlfaPresentationDataSet anObject)
        {
            // Enable is offered only while the level inherits (no item of its own); Disable and Reset only
            // once it has one. Checked marks the state that is already active.
            bool enabled = currentHandler.CurrentCstmItem.DesignChanges == AlfaCustomizeHandler.DesignChanges.Inherited;
            // Requires currentHandler.CurrentCstmItem to be set. Edit is always enabled, and every
            // button found is restricted to DesignTime.
            AlfaButton btn = anObject.FindButtonByName("&Edit");
            if (btn != null)
            {
                btn.Enabled = true;
                btn.ApplyTo = "DesignTime";
            }

            btn = anObject.FindButtonByName("Enable");
            if (btn != null)
            {
                btn.Enabled = enabled;
                btn.Checked = !enabled; btn.ApplyTo = "DesignTime";
            }

            btn = anObject.FindButtonByName("Disable");
            if (btn != null)
            {
                btn.Enabled = !enabled;
                btn.Checked = enabled;
                // A top-level item (no Parent) gets DisableTopLevelText as its caption; nested
                // items get DisableText.
                btn.Caption = currentHandler.CurrentCstmItem.Parent == null ? currentHandler.DisableTopLevelText : currentHandler.DisableText;
                btn.ApplyTo = "DesignTime";
            }

            btn = anObject.FindButtonByName("Reset");
            if (btn != null)
            {
                btn.Enabled = !enabled;
                btn.ApplyTo = "DesignTime";
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetInheritedExcusion(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                SetCurrentContext(aView);
                if (currentHandler != null && currentHandler.CurrentCstmItem != null)
                {
                    // Shows the current item's InheritedExclusion, or "" when no item is selected.
                    aCtrl.Data = currentHandler.CurrentCstmItem.InheritedExclusion;
                }
                else
                {
                    aCtrl.Data = "";
                }
            }
            catch (Exception er)
            {
                aView.ErrorState.Set(er, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetCommandPrompt")]
        public void OnGetCommandPrompt(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
        {
            try
            {
                // Sets a fixed prompt message; aCmd is not consulted.
                ev.Message = "Are you sure to change?";
            }
            catch (Exception er)
            {
                anObject.ErrorState.Set(er, AppError.Error);
            }

        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Each handler saves only when bRes is true, but every handler gets
            // ResetAfterCustomization whether the dialog was confirmed or not.
            foreach (var item in handlers)
            {
                AlfaCustomizeHandler h = item.Value;
                if (bRes)
                {
                    h.SaveIntoDatabase();
                }
                h.ResetAfterCustomization();
            }
        }


    }
}
