/*
 * Builds the toolbar buttons of a presentation object under its root button. These cover standard
 * operations (Detach, Delete, Show, Edit, Navigate, zoom, expanded view), buttons configured in
 * the object definition, and optional extras such as export, legend, bookmark, content-repository
 * and object-association menus. CreateButtonsForStandardOperations first asks
 * ClassOperationHelpers for class-operation buttons when a data workbench or content-area profile
 * enables them, and skips any standard button whose operation those already supply. It then
 * overlays per-class settings on each button, resolved through GetClassName, GetButtonSettings and
 * UpdatePOButtonSettings. Several Create methods remove an existing button found by name before
 * adding it again, so repeated calls do not stack duplicates.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.DataWorkbench;
using Microsoft.AspNetCore.Http;
using static AlfaCore.ObjectAssociationsManager;
using AlfaCore.Filtering;
using MibeNor.Model;
using MibeNor.Model.Configuration;
using Irony.Parsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Security.Principal;
using System.Web;

namespace PrideRen
{
    public partial class AlfaPresentationObject : IPresentationObject, IDisposable
    {

        /// <summary>
        /// Works in stages. It decides whether class operations apply and collects the operations
        /// they provide, adds the standard buttons they do not cover, and copies the configured
        /// buttons from objDef. Finally it applies per-class button settings to each child of the
        /// root button. The collected operation list is what lets a class-defined Edit, Delete,
        /// Detach or AddObject take the place of the built-in one.
        /// </summary>
        protected virtual void CreateButtonsForStandardOperations()
        {
            // Set only from the workbench or content-area definition. It stays false for every
            // other kind of presentation object, so no class-operation buttons are built for them.
            bool bHasOperations = false;
            string className = "";
            string className1 = "";
            string root = "";
            string applyToClass = "";
            string applyToClassName = "";
            string defaultApplyTo = "";
            AlfaClass classToApply = null, rootClass=null;
            // Operations already supplied by class-operation buttons; checked before each standard
            // button that a class operation can replace.
            IEnumerable<ButtonOperation> listOfRootBuilders;

            // ако съществуват класови операции, те трябва да имат приоритет пред стандартните операции
            if ((View != null) && View.IsDataWorkbench)
            {
                // In a data workbench the class whose operations are used comes from the workbench
                // definition's ClassName, while the base reference only supplies the apply-to
                // names.
                var dwb = View.ViewDef.OwnerTag as AlfaDataWorkbench;
                defaultApplyTo = ApplyToType.DataWorkbench.ToString();
                bHasOperations = dwb.Def.EnableClassOperations;
                if (bHasOperations)
                {
                    className = dwb.Def.ClassName;
                    // ParseClassName returns the root class name and fills className1 by
                    // reference; the root is then resolved to the class whose operations become
                    // buttons.
                    root = AlfaClass.ParseClassName(className, ref className1);
                    classToApply = ms.FindClassByName(root);
                    rootClass = ms.FindClassById(baseReference.ClassId);
                    if (rootClass != null)
                    { 
                        // applyToClass gets the class-and-stereotype name of the base reference
                        // and applyToClassName just the class name; both stay empty when the base
                        // reference's class is not found.
                        applyToClass = ms.GetClassAndStereotypeName(baseReference);
                        applyToClassName = rootClass?.Name;
                    }
                }
            }
            else if (ObjectViewMode == ObjectViewMode.ContentArea && this is AlfaPresentationProfile pr)
            {
                defaultApplyTo = ApplyToType.ContentArea.ToString();
                if (pr.ObjectView.ObjectViewDef != null)
                { 
                    bHasOperations = pr.ObjectView.ObjectViewDef.EnableClassOperations;
                }

                if (bHasOperations)
                {
                    // In a content-area profile the class comes from the base reference itself, so
                    // the operations class and the apply-to class are the same class.
                    classToApply = ms.FindClassById(baseReference.ClassId);
                    if (classToApply != null)
                    {
                        className = ms.GetClassAndStereotypeName(baseReference);
                        // Only the by-reference className1 output is used here; the return value
                        // is dropped because root is taken from classToApply.Name.
                        AlfaClass.ParseClassName(className, ref className1);
                        root = classToApply.Name;
                        applyToClass = className;
                        applyToClassName = classToApply.Name;
                    }
                }
            }
            else
            {
                // Any other presentation object keeps bHasOperations false and only records this
                // literal as the default apply-to value.
                defaultApplyTo = "PresentationObject";
            }

            // Class-operation buttons are built only when they are enabled, the class was found
            // and it defines at least one operation.
            if (bHasOperations && classToApply != null && classToApply.Operations.Count > 0)
            {
                listOfRootBuilders = ClassOperationHelpers.CreateButtonsForClassOperation(this, className, className1, root, defaultApplyTo, classToApply, applyToClass, applyToClassName);
            }else
            {
                // An empty array makes every Contains check below fail, so each standard button is
                // considered on its own flag alone.
                listOfRootBuilders = new ButtonOperation[0];
            }
            // Detach, Delete and Edit are skipped when a class operation already provides the same
            // operation, so that operation never gets two buttons; Show, Navigate and zoom have no
            // such check.
            if (HasDetachButton && !listOfRootBuilders.Contains(ButtonOperation.Detach))
            {
                var btn = this.rootButton.CreateChildButton();
                btn.IsStandard = true;
                btn.Operation = ButtonOperation.Detach;
                btn.Name = "Detach";
                btn.Caption = AlfaCore.Tr.Translate("Detach");
                btn.Picture = "Detach";
                btn.Shortcut = "Ctrl+X";
                btn.Hint = AlfaCore.Tr.Translate("Detach the selected object(s) from the current object, i.e., remove the associated reference(s)");
                btn.Location = ButtonLocation.MainToolbar;
            }

            if (HasDeleteButton && !listOfRootBuilders.Contains(ButtonOperation.Delete))
            {
                var btn = this.rootButton.CreateChildButton();
                btn.IsStandard = true;
                btn.Operation = ButtonOperation.Delete;
                btn.Picture = "torlafen torlafen-icon-delete";
                btn.Shortcut = "Del";


                btn.Hint = AlfaCore.Tr.Translate("Delete the selected object(s)");
                btn.Name = "Delete";
                btn.Caption = AlfaCore.Tr.Translate("Delete");
                // The Delete button carries the root class name; GetClassName falls back to
                // ClassName for buttons without menu items when no other source yields a class.
                btn.ClassName = root;

                btn.Location = ButtonLocation.MainToolbar;
            }

            if (HasShowButton)
            {
                var btn = this.rootButton.CreateChildButton();
                btn.IsStandard = true;
                // DisableInShowMode is cleared so Show stays usable in show mode; Detach, Delete
                // and Edit do not set it here.
                btn.DisableInShowMode = false;
                btn.Operation = ButtonOperation.Show;
                btn.Name = "Show";
                btn.Caption = AlfaCore.Tr.Translate("Show");
                btn.Shortcut = "Ctrl+S";

                btn.Hint = AlfaCore.Tr.Translate("Show");
            }

            if (HasEditButton && !listOfRootBuilders.Contains(ButtonOperation.Edit))
            {
                var btn = this.rootButton.CreateChildButton();
                btn.IsStandard = true;
                btn.Operation = ButtonOperation.Edit;
                // Edit targets the content-area instance in content-area mode and the base
                // instance otherwise; GetClassName reads this ApplyTo to choose whose settings
                // apply.
                if (ObjectViewMode == ObjectViewMode.ContentArea)
                    btn.ApplyTo = ClassOperSources.ContentAreaInstance.ToString();
                else
                    btn.ApplyTo = ClassOperSources.BaseInstance.ToString();
                btn.Shortcut = "Ctrl+E";
                
                btn.Picture = "torlafen torlafen-icon-edit";

                btn.Name = "Edit";
                btn.Hint = AlfaCore.Tr.Translate("Edit the selected object");

                btn.Caption = AlfaCore.Tr.Translate("Edit");
            }

            // Inside a wizard Navigate is not added here. Datasets are excluded unless they are
            // also a TorlafenPresentationDataTable.
            if (!(this.Parent != null && this.Parent.Activator is AlfaWizard) && (!(this is AlfaPresentationDataSet) || this is AlfaPresentationDataTable)) // Navigate се добавя в Wizared-a aко се зададе NavigateButton..
            {
                // bInlineNavigation adds the button even when HasNavigateButton is false.
                if (this.HasNavigateButton || bInlineNavigation)
                {
                    var btn = this.rootButton.CreateChildButton();
                    btn.IsStandard = true;
                    btn.DisableInShowMode = false;
                    btn.Operation = ButtonOperation.Navigate;
                    // Navigate applies to a single selected object only.
                    btn.ApplyTo = "SingleSelection";
                    btn.Name = "Navigate";
                    btn.Caption = AlfaCore.Tr.Translate("Navigate");
                    btn.Picture = "Navigate";
                    btn.Shortcut = "Ctrl+N";
                    btn.Hint = AlfaCore.Tr.Translate(QuanoLix.AlfaUIControlTexts.NavigateTooltip);
                }
            }

            // Zoom In and Zoom Out are always added as a pair; only Zoom In sets ApplyTo.
            if (HasZoomButton)
            {
                var btnZoomIn = this.rootButton.CreateChildButton();
                btnZoomIn.ApplyTo = "BaseInstance";
                btnZoomIn.IsStandard = true;
                btnZoomIn.DisableInShowMode = false;
                btnZoomIn.Operation = ButtonOperation.ZoomIn;
                btnZoomIn.Name = "Zoomin";
                btnZoomIn.Caption = AlfaCore.Tr.Translate("Zoom In");
                btnZoomIn.Shortcut = "Ctrl+Add";
                btnZoomIn.Hint = AlfaCore.Tr.Translate("Zoom In");

                var btnZoomOut = this.rootButton.CreateChildButton();
                btnZoomOut.IsStandard = true;
                btnZoomOut.DisableInShowMode = false;
                btnZoomOut.Operation = ButtonOperation.ZoomOut;
                btnZoomOut.Name = "Zoomout";
                btnZoomOut.Caption = AlfaCore.Tr.Translate("Zoom Out");
                btnZoomOut.Shortcut = "Ctrl+Subtract";
                btnZoomOut.Hint = AlfaCore.Tr.Translate("Zoom Out");
            }

            // бутона за разширен изглед на ДБ е достъпен в раегион от интрефейса (в дясно от името на ДБ) и е зависим от правата на Expand Access, а не на Full View Access и Edit Access
            if (AlfaCore.AlfaRunTimeEnv.AppRuntimeMode == RuntimeMode.UserMode && ms.User.HasExpandAccess && ObjectViewMode != ObjectViewMode.ContentArea && view != null && !view.IsDataWorkbench)
            { 
                // This expanded-view button reuses the Edit operation and icon but is not checked
                // against the class-operation list, and it sets no Name or IsStandard here.
                var btn = this.rootButton.CreateChildButton();
                btn.Id = "";
                btn.Caption = AlfaCore.Tr.Translate(QuanoLix.AlfaUIControlTexts.ExpandView.GetDescription());
                btn.Location = ButtonLocation.MainToolbar;
                // Enabled and usable in show mode because, per the note above, it depends only on
                // Expand Access.
                btn.Enabled = true; 
                btn.DisableInShowMode = false;
                btn.ApplyTo = ApplyToType.BaseInstance.ToString();
                btn.Picture = "torlafen torlafen-icon-edit";
                btn.Operation = ButtonOperation.Edit;
            }

            // Copies the configured buttons from the object definition. Only an AlfaProfileToolBar
            // filters them against the class operations; every other type copies each entry.
            for (int i = 0; i < objDef.Buttons.Count; i++)
            {
                if (this is AlfaProfileToolBar)
                {
                    AlfaButton objButton = objDef.Buttons[i];
                    // Because && binds tighter than ||, a configured button is skipped in two
                    // cases: it is the plain standard Edit (not a class operation) while class
                    // operations already supply Edit, or it is any AddObject while class
                    // operations supply AddObject. Other configured buttons are always added.
                    if (objButton.Operation == ButtonOperation.Edit && objButton.Name == "Edit" && 
                        objButton.Caption == "Edit" && listOfRootBuilders.Contains(ButtonOperation.Edit) && !(objButton.Tag is ClassOperation) ||
                        objButton.Operation == ButtonOperation.AddObject && listOfRootBuilders.Contains(ButtonOperation.AddObject))
                        continue;
                }
                var child = rootButton.CreateChildButton(objDef.Buttons[i]);
                // Default icons are filled in only for configured buttons that have no picture and
                // one of these five operations; any other operation stays without an icon.
                if (string.IsNullOrEmpty(child.Picture))
                {
                    // В случай че операцията не е Edit/Delete/Detach/Navigate/Show Details няма да взимаме дефолтни иконки. Те трябва да се зададат
                    switch (child.Operation)
                    {
                        case ButtonOperation.Edit:
                            child.Picture = "torlafen torlafen-icon-edit"; break;
                        case ButtonOperation.Delete:
                            child.Picture = "torlafen torlafen-icon-delete"; break;
                        case ButtonOperation.Detach:
                            child.Picture = "Detach"; break;
                        case ButtonOperation.Navigate:
                            child.Picture = "Navigate"; break;
                        case ButtonOperation.Show:
                            child.Picture = "View"; break;
                    }
                }

            }

            // Collects the root button's children, whether standard, class-operation or
            // configured, so settings are applied the same way to all of them.
            var btnsA = new AlfaButtonArray();
            rootButton.GetAllChildren(btnsA);
            foreach (AlfaButton aBtn in btnsA)
            {
                // Settings are matched by button name, so a button without a name is left as
                // built.
                if (string.IsNullOrWhiteSpace(aBtn.Name)) continue;
                var anOperName = aBtn.Name;
                var className2 = GetClassName(aBtn);
                 
                // Buttons tagged with a ClassOperation take their settings from the class
                // settings' Operations list, matched by operation name. All other buttons,
                // including class-operation buttons whose class name is blank, use the
                // presentation-object button settings.
                if (!string.IsNullOrWhiteSpace(className2) && aBtn.Tag is ClassOperation)
                {
                    // GetClassSettingsAttrValue gets a selector for the Operations list, a
                    // predicate requiring an entry with this name, and an empty default array.
                    // Find then picks the entry from the result, so operSet is null when none
                    // matches.
                    var operSet = ms.Solution.GetClassSettingsAttrValue(className2, (AlfaClassSettings cs) => cs.Operations
                    , (AlfaClassSettings cs) => cs.Operations.Find(o => o.OperName == anOperName) != null
                    , new ClassOperSettingsArray()).Find(o => o.OperName == anOperName);

                    
                    if (operSet != null)
                    {
                        if (operSet.Caption.IsDefined())
                            aBtn.Caption = operSet.Caption;
                        // The selector is replaced only when the button already has one, so a
                        // button without a selector never gains one from settings.
                        if ( aBtn.ObjectSelector.IsDefined()  &&  operSet.Selector.IsDefined() )
                            aBtn.ObjectSelector = operSet.Selector;
                        if (operSet.Picture.IsDefined())
                            aBtn.Picture = operSet.Picture;
                        // Once settings exist, Location and Visible are always overwritten; any
                        // access right other than Access hides the button.
                        aBtn.Location = operSet.Location;
                        aBtn.Visible = operSet.AccessRight == ButtonAccessRight.Access;

                    }

                }
                else
                {
                    // The owner type and name come as a pair from GetOwnerForButton and are
                    // resolved once per button, then reused for its menu items.
                    var buttonOwner = GetOwnerForButton();
                    ClassButtonSettings operSet = GetButtonSettings(className2, aBtn, buttonOwner.Item1, buttonOwner.Item2);
                    if (operSet != null)
                    {
                        UpdatePOButtonSettings(aBtn, operSet);
                    }

                    // Each menu item gets its own settings lookup using the parent button's class
                    // name; an item with no settings keeps its current values.
                    if (aBtn.MenuItems != null && aBtn.MenuItems.Any())
                    {
                        aBtn.MenuItems.ForEach(anButton =>
                        {
                            operSet = GetButtonSettings(className2, anButton, buttonOwner.Item1, buttonOwner.Item2);

                            if (operSet == null)
                                return;

                            UpdatePOButtonSettings(anButton, operSet);
                        });
                    }
                }

            }

        }

        /// <summary>
        /// Tries the settings for this presentation object first, keyed by class, button, this
        /// object's Name and the owner type and name, then falls back to content-area class
        /// settings. Returns null when neither has an entry.
        /// </summary>
        private ClassButtonSettings GetButtonSettings(string className, AlfaButton anButton, string ownerType, string ownerName)
        {
            var res = ms.Solution.GetClassPOButtonSettings(className, anButton, Name, ownerType, ownerName);

            if (res == null)
            {
                // The fallback looks up by class, button name and owner name only, ignoring this
                // object's Name and the owner type.
                res = ms.Solution.GetContentAreaClassPOSettings(className, anButton.Name, ownerName);
            }
            return res;
        }



        /// <summary>
        /// Applies the same overlay rules as the class-operation branch above, and also replaces
        /// View when one is defined; null settings leave the button untouched.
        /// </summary>
        private void UpdatePOButtonSettings(AlfaButton alfaButton, ClassButtonSettings buttonSettings)
        {
            if (buttonSettings == null)
            {
                return;
            }

            if (buttonSettings.Caption.IsDefined())
                alfaButton.Caption = buttonSettings.Caption;
            if (alfaButton.ObjectSelector.IsDefined() && buttonSettings.Selector.IsDefined())
                alfaButton.ObjectSelector = buttonSettings.Selector;
            if (buttonSettings.View.IsDefined())
                alfaButton.View= buttonSettings.View;
            if (buttonSettings.Picture.IsDefined())
                alfaButton.Picture = buttonSettings.Picture;

            alfaButton.Location = buttonSettings.Location;
            alfaButton.Visible = buttonSettings.AccessRight == ButtonAccessRight.Access;
        }

        /// <summary>
        /// Resolves the class whose button settings apply. It tries in order the base reference's
        /// class for content-area buttons, the profile's object-view class, and the base
        /// reference's class for non-profiles. It then falls back to the button's ApplyToClass and,
        /// only for buttons without menu items, its ClassName. For example, a profile button with
        /// ApplyTo BaseInstance takes ObjectView.FullClassName, and if that is blank falls to
        /// ApplyToClass. Returns an empty string when every source is blank.
        /// </summary>
        private string GetClassName(AlfaButton alfaButton)
        {
            string className = "";
            // Without a base reference only the button's own ApplyToClass and ClassName are
            // consulted.
            if (!AlfaReference.IsNullOrEmpty(baseReference))
            {
                if (alfaButton.ApplyTo == ClassOperSources.ContentAreaInstance.ToString())
                { 
                    className = ms.GetClassAndStereotypeName(baseReference);
                }

                if (string.IsNullOrWhiteSpace(className) && this is AlfaPresentationProfile)
                {
                    //Ако има зададен съответен обект - базов клас
                    if (this is AlfaPresentationProfile profP)
                    {
                        className = profP.ObjectView.FullClassName;
                    }
                }

                // A profile uses the base reference's class only for content-area buttons; other
                // objects use it whenever nothing earlier matched.
                if (string.IsNullOrWhiteSpace(className) && !(this is AlfaPresentationProfile))
                {
                    className = ms.GetClassAndStereotypeName(baseReference);
                }
            }

            if (string.IsNullOrWhiteSpace(className))
            {
                className = alfaButton.ApplyToClass;
            }

            if (string.IsNullOrWhiteSpace(className) && alfaButton.MenuItems.Count == 0)
            {
                className = alfaButton.ClassName;
            }

            return className;
        }

        /// <summary>
        /// Adds the Quick Selector button only when CanHaveInplaceSelector allows it; it sets a
        /// hint but no caption or picture.
        /// </summary>
        protected void CreateInplaceSelectorButton()
        {
            if (!CanHaveInplaceSelector())
                return;

            var btn = this.rootButton.CreateChildButton();
            btn.ApplyTo = ApplyToType.BaseInstance.ToString();
            btn.Name = "ShowInplaceSelector";
            var hintText = AlfaCore.Tr.Translate("Quick Selector");
            btn.Hint = hintText;
            btn.IsStandard = true;
            btn.DisableInShowMode = false;
            btn.Operation = ButtonOperation.ShowInplaceSelector;
            btn.Shortcut = "Ctrl+Q";
        }

        /// <summary>
        /// Removes the previously built export button before building a new one, so repeated calls
        /// keep a single Export button; expBtn always holds the current one.
        /// </summary>
        protected void CreateExportButton()
        {
            if (!HasExportButton) return;

            if (expBtn != null)
            {
                rootButton.RemoveChildButton(expBtn);
            }

            expBtn = BuildExportButton();
        }

        /// <summary>
        /// Keeps the legend button in step with HasLegend. It removes the button when the legend is
        /// off, and adds it only if no button named showLegend exists yet, so repeated calls change
        /// nothing.
        /// </summary>
        protected void CreateLegendButton()
        {
            if ((!HasLegend))
            {
                var btn = rootButton.FindButtonByName("showLegend");
                if (btn != null)
                {
                    rootButton.RemoveChildButton(btn);
                }

                return;
            }

            var legendButton = rootButton.FindButtonByName("showLegend");
            if (legendButton != null) return;

            var btnLeg = this.rootButton.CreateChildButton();
            btnLeg.ApplyTo = "System";
            btnLeg.IsStandard = true;
            btnLeg.DisableInShowMode = false;
            btnLeg.Operation = ButtonOperation.ShowLegend;
            btnLeg.Picture = "ViewLegend";
            btnLeg.Name = "showLegend";
            btnLeg.Caption = AlfaCore.Tr.Translate("Show Legend");
            btnLeg.Hint = btnLeg.Caption;

            btnLeg.Type = AlfaButtonType.Action;
            // This replaces the Picture set above, so the button ends with this icon class.
            btnLeg.Picture = "torlafen torlafen-icon-show-legend";
        }

        /// <summary>
        /// Rebuilds the update-content button for a data workbench. Any existing button found by
        /// name is removed first, then a new one is added if the workbench does not persist its
        /// changes.
        /// </summary>
        public void CreateUpdateDwbContentButton()
        {
            if (this.View == null && this.View?.ViewDef == null) return;

            var existingButton = rootButton.FindButtonByName(QuanoLix.AlfaUIControlTexts.UpdateContentText.ToString());
            if (existingButton != null)
            {
                rootButton.RemoveChildButton(existingButton);
                // The lookup is repeated after removal; a new button is created only when no
                // button of that name remains.
                existingButton = rootButton.FindButtonByName(QuanoLix.AlfaUIControlTexts.UpdateContentText.ToString());
            }

            if (existingButton == null)
            {
                if (this.View.IsDataWorkbench)
                {
                    var dwb = this.View.ViewDef.OwnerTag as AlfaDataWorkbench;

                    // Workbenches that persist changes, or a missing workbench definition, get no
                    // button.
                    if (dwb != null && !dwb.PersistChanges)
                    {
                        var btn = this.rootButton.CreateChildButton();
                        btn.Operation = ButtonOperation.ShowDialog;
                        btn.Name = AlfaDataWorkbench.EventType.UpdateContentItem.ToString();
                        btn.Caption = AlfaCore.Tr.Translate(QuanoLix.AlfaUIControlTexts.UpdateContentText.GetDescription());
                        btn.Picture = "SVG:Save";
                        btn.DisableInShowMode = false;
                        btn.ApplyTo = "System";
                        btn.Transaction = false;
                        btn.Location = ButtonLocation.MainToolbar;
                        // The view is stored on the button in Tag1; the button runs outside a
                        // transaction and does not rescan afterwards.
                        btn.Tag1 = this.View;
                        btn.RescanAfterExecution = false;

                        if (this.View.IsDataWorkbench)
                        {
                            btn.Id = "UpdateContent_DWB_btn";
                        }

                        // Visibility is taken from PerspectiveChanged at creation, so the button
                        // stays hidden until the workbench perspective has changed.
                        btn.Visible = dwb.PerspectiveChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same remove-then-recreate pattern. The button is added for any data workbench
        /// view, and for other views only when
        /// ContentRepositoryItemEditorHandler.CanBeAddedToRepository accepts them.
        /// </summary>
        public void CreateContentRepositoryButton()
        {
            if (View == null && View?.ViewDef == null)
                return;

            var existingButton = rootButton.FindButtonByName(QuanoLix.AlfaUIControlTexts.AddToContentRepository.ToString());
            if (existingButton != null)
            {
                rootButton.RemoveChildButton(existingButton);
                existingButton = rootButton.FindButtonByName(QuanoLix.AlfaUIControlTexts.AddToContentRepository.ToString());
            }

            if (existingButton == null)
            {
                var dwb = View.IsDataWorkbench;
                if (dwb || ContentRepositoryItemEditorHandler.CanBeAddedToRepository(View))
                {
                    var btn = this.rootButton.CreateChildButton();
                    btn.Operation = ButtonOperation.CA_AddToContentRepository;
                    btn.View = "ADWU_Editor";
                    btn.Name = QuanoLix.AlfaUIControlTexts.AddToContentRepository.ToString();
                    btn.Caption = AlfaCore.Tr.Translate(QuanoLix.AlfaUIControlTexts.AddToContentRepository.GetDescription());
                    btn.Picture = "torlafen torlafen-icon-add-to-content-repository";
                    btn.DisableInShowMode = false;
                    btn.ApplyTo = "System";
                    // Unlike the update-content button, this one runs inside a transaction and
                    // opens the ADWU_Editor view.
                    btn.Transaction = true;
                    btn.Location = ButtonLocation.MainToolbar;
                    btn.Tag1 = View;

                    // Only the USER_ContentRepositoryItems view is rescanned after the button
                    // runs, all other views are not.
                    if (View.Name == "USER_ContentRepositoryItems")
                    { 
                        btn.RescanAfterExecution = true;
                    } else
                    {
                        btn.RescanAfterExecution = false;
                    }


                    // Workbench views get a fixed Id for this button; other views set none here.
                    if (this.View.IsDataWorkbench)
                    {
                        btn.Id = "Add-to-Content-Repository_DWB_btn";
                    }
                }
            }

        }


        protected void CreateAddBookmarkButton()
        {
            if (!HasAddBookmarkButton)
                return;

            var btn = this.rootButton.CreateChildButton();
            btn.ApplyTo = ApplyToType.System.ToString();
            btn.IsStandard = true;
            btn.DisableInShowMode = false;
            btn.Operation = ButtonOperation.CreateBookmark;
            btn.Name = "addBookmark";
            btn.Caption = AlfaCore.Tr.Translate("Add to Favorites");
            btn.Hint = AlfaCore.Tr.Translate("Add the selected object(s) to the favorites.");
            btn.Type = AlfaButtonType.Action;
            btn.Picture = "torlafen torlafen-icon-add-to-favorites";
        }

        /// <summary>
        /// Creates the Export child on the root button. aDelegateOwner defaults to null, and
        /// CreateExportButton calls it without one.
        /// </summary>
        private QuanoLix.AlfaButton BuildExportButton(AlfaPresentationObject aDelegateOwner = null)
        {
            var btnExport = this.rootButton.CreateChildButton();
            btnExport.IsStandard = true;
            btnExport.DisableInShowMode = false;
            btnExport.Operation = ButtonOperation.Export;
            btnExport.Name = "Export";

            btnExport.Picture = "torlafen torlafen-icon-export";

            var cptn = AlfaCore.Tr.Translate("Export");
            btnExport.Caption = cptn;
            btnExport.Hint = AlfaCore.Tr.Translate("Export the information available in the current view into one of the available output formats");
            btnExport.DelegatingOwner = aDelegateOwner;
            btnExport.Location = ButtonLocation.MainToolbar;

            return btnExport;
        }



        /// <summary>
        /// GetExportFormatTypes returns null in this class, in which case no submenu entries are
        /// created; overrides can supply the list.
        /// </summary>
        protected void CreateExportSubMenu(AlfaButton aBtn)
        {
            CreateExportSubMenu(aBtn, GetExportFormatTypes());
        }

        protected void CreateObjectAssociationsSubMenu()
        {
            CreateObjectAssociationsSubMenu(GetObjectAssociationsTypes());
        }

        /// <summary>
        /// Always true here; overrides can turn the include-filter-summary button off.
        /// </summary>
        protected virtual bool HasIncludeFilterSummaryButton
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Copies each top-level menu item of another presentation object under this root button
        /// and records that object as DelegatingOwner. ToggleIncludeFilterSummary uses this link to
        /// flip the owner's flag instead of this one's.
        /// </summary>
        public void AddDelegatingMenu(AlfaPresentationObject aDelegateOwner)
        {
            foreach (var menuItem in aDelegateOwner.RootButton.MenuItems)
            {
                var alfaButton = this.rootButton.CreateChildButton(menuItem);
                alfaButton.DelegatingOwner = aDelegateOwner;
            }
        }

        /// <summary>
        /// Each entry of aTypes is a pipe-separated pair: field 0 is the caption to translate and
        /// field 1 the format passed as OperationInfo. For example, the first entry "Excel|.xlsx"
        /// becomes item Export_0 with the translated caption Excel and OperationInfo .xlsx.
        /// </summary>
        protected void CreateExportSubMenu(AlfaButton aBtn, AlfaStrArray aTypes)
        {
            if (aTypes == null)
                return;

            for (int aExportType = 0; aExportType < aTypes.Count; aExportType++)
            {
                var exportSubmenu = aBtn.CreateChildButton();
                exportSubmenu.DisableInShowMode = false;
                exportSubmenu.ApplyTo = "BaseInstance";
                exportSubmenu.IsStandard = true;
                exportSubmenu.Name = "Export_" + aExportType;
                var formatDef = new AlfaStrArray(aTypes[aExportType], '|');
                exportSubmenu.Operation = ButtonOperation.Export;
                exportSubmenu.OperationInfo = formatDef[1];
                exportSubmenu.Caption = AlfaCore.Tr.Translate(formatDef[0]);
                // The client-side export event is attached only when one is configured.
                if (ClientEventOnExport.HasContent())
                {
                    exportSubmenu.ClientEvent = ClientEventOnExport;
                }

                // An entry whose format field is .bs is still created but hidden.
                if (formatDef[1] == ".bs")
                    exportSubmenu.Visible = false;
            }
        }

        /// <summary>
        /// Builds association buttons from each group and adds them to objDef.Buttons, where the
        /// copy loop in CreateButtonsForStandardOperations picks them up when it runs afterwards.
        /// Add items use AddObjectAssociations. Delete items use DeleteObjectAssociations and are
        /// built only when ReferencesDelete lists at least one entry.
        /// </summary>
        protected void CreateObjectAssociationsSubMenu(List<ObjectAssociationGroupInfo> groups)
        {
            if (groups == null || groups.Count == 0)
                return;

            // Replaced for each group that has a parent; for EmptyParent groups it is not used.
            AlfaButton assocSubmenu = new AlfaButton();

            for (int i = 0; i < groups.Count; i++)
            {
                var summaryName = groups[i].Name;

                // EmptyParent decides whether the group's buttons sit in one ShowDialog submenu or
                // go straight onto the definition's button list.
                if (!groups[i].EmptyParent)
                {
                    assocSubmenu = new AlfaButton();
                    assocSubmenu.Name = "AlfaObjectAssociationsGroup_" + summaryName;
                    assocSubmenu.DisableInShowMode = !groups[i].EnableForReadOnly;
                    assocSubmenu.Operation = ButtonOperation.ShowDialog;
                    assocSubmenu.ApplyTo = "BaseInstance";
                    assocSubmenu.Picture = groups[i].Icon;
                    assocSubmenu.Hint = groups[i].Tooltip.TranslateMM();
                    assocSubmenu.Caption = groups[i].Caption.TranslateMM();
                }

                for (int j = 0; j < groups[i].ViewItems.Count; j++)
                {
                    AlfaCore.ObjectAssociationItem item = groups[i].ViewItems[j];

                    if (!item.IsDeleteItem)
                    {
                        // For EmptyParent groups this standalone button is kept; otherwise it is
                        // replaced by a child of the group submenu.
                        QuanoLix.AlfaButton items = new QuanoLix.AlfaButton();
                        if (!groups[i].EmptyParent)
                        {
                            items = assocSubmenu.CreateChildButton();
                        }

                        // Disabled in show mode unless both the item and its group allow read-only
                        // use.
                        items.DisableInShowMode = !item.EnableForReadOnly || !groups[i].EnableForReadOnly;
                        items.ApplyTo = ApplyToType.BaseInstance.ToString();
                        items.IsStandard = false;
                        items.Name = "AlfaObjectAssociationsItem_" + summaryName + "_" + item.Name.ToString();
                        var editAfterCreate = item.EditAfterCreate;

                        items.View = "";
                        items.Picture = item.InteractionAddIcon;
                        var addCaption = item.InteractionAddCaption.TranslateMM();
                        // A default caption is built only when there is neither a configured add
                        // caption nor an icon. For example, an item captioned Like with no icon
                        // becomes the translated "Add" plus " Like"; if the item caption is empty,
                        // the item name is used instead.
                        if (string.IsNullOrEmpty(addCaption) && string.IsNullOrEmpty(items.Picture))
                        {
                            var itemCaption = item.Caption.TranslateMM();
                            if (string.IsNullOrEmpty(itemCaption))
                            {
                                itemCaption = item.Name.ToString();
                            }

                            addCaption = "Add".TranslateMM() + " " + itemCaption;
                        }

                        items.Caption = addCaption;
                        items.Operation = ButtonOperation.AddObjectAssociations;
                        items.View = "";
                        items.EditAfterCreate = editAfterCreate;
                        items.Hint = item.InteractionAddTooltip.TranslateMM();
                        // OperationInfo joins the association item name and the view's base
                        // reference with a colon.
                        items.OperationInfo = item.Name.ToString() + ":" + this.View.BaseReference.ToString();

                        if (groups[i].EmptyParent)
                        {
                            this.objDef.Buttons.Add(items);
                        }

                    }
                    else
                    {

                        AlfaStrArray assocs;
                        // ReferencesDelete is comma-separated; only its first entry becomes
                        // OperationInfo, and an empty list adds no delete button.
                        assocs = new AlfaStrArray(item.ReferencesDelete, ",");
                        if (assocs.Count != 0)
                        {
                            QuanoLix.AlfaButton submenu = new QuanoLix.AlfaButton();
                            if (!groups[i].EmptyParent)
                            {
                                submenu = assocSubmenu.CreateChildButton();
                            }

                            submenu.DisableInShowMode = !item.EnableForReadOnly || !groups[i].EnableForReadOnly;
                            submenu.ApplyTo = ApplyToType.BaseInstance.ToString();
                            submenu.IsStandard = false;
                            submenu.Name = "AlfaObjectAssociationsItem_" + summaryName + "_" + item.Name.ToString();
                            submenu.View = "";
                            submenu.Operation = ButtonOperation.DeleteObjectAssociations;
                            // This replaces the BaseInstance value set above, so delete buttons
                            // apply to System.
                            submenu.ApplyTo = ApplyToType.System.ToString();
                            submenu.Picture = item.InteractionDeleteIcon;
                            // Vote items use their VotePicture instead of the delete icon when one
                            // is set.
                            if (item.Name == ObjectAssociationTypes.Vote && !string.IsNullOrEmpty(item.VotePicture))
                            {
                                submenu.Picture = item.VotePicture;
                            }

                            var deleteCaption = item.InteractionDeleteCaption.TranslateMM();
                            // Same default-caption rule as for add items, with the translated
                            // "Delete" as prefix.
                            if (string.IsNullOrEmpty(deleteCaption) && string.IsNullOrEmpty(submenu.Picture))
                            {
                                var itemCaption = item.Caption.TranslateMM();
                                if (string.IsNullOrEmpty(itemCaption))
                                {
                                    itemCaption = item.Name.ToString();
                                }

                                deleteCaption = "Delete".TranslateMM() + " " + itemCaption;
                            }

                            submenu.Caption = deleteCaption;
                            submenu.ConfirmMessage = item.ConfirmMessageDelete.TranslateMM();
                            submenu.EditAfterCreate = false;
                            submenu.Hint = item.InteractionDeleteTooltip.TranslateMM();
                            submenu.OperationInfo = assocs[0];

                            if (groups[i].EmptyParent)
                            {
                                this.objDef.Buttons.Add(submenu);
                            }

                        }
                    }
                }
                // The group submenu is added after its children are created, so it enters the list
                // already filled.
                if (!groups[i].EmptyParent)
                {
                    this.objDef.Buttons.Add(assocSubmenu);
                }

            }
        }

        /// <summary>
        /// Flips the include-filter-summary flag and keeps the button's Checked state equal to it.
        /// With a delegating owner, the owner's IncludeFilterSummary is flipped; otherwise this
        /// object's field is. With no button, only the field is flipped.
        /// </summary>
        public void ToggleIncludeFilterSummary()
        {
            var btn = this.FindButtonByName(IncludeFilterSummaryButtonName);
            if (btn != null)
            {
                AlfaPresentationObject pObj = btn.DelegatingOwner as AlfaPresentationObject;
                if (pObj != null)
                    btn.Checked = pObj.IncludeFilterSummary = !pObj.IncludeFilterSummary;
                else
                    // в някой случаи бутона if не е DelegatingOwner
                    btn.Checked = bIncludeFilterSummary = !bIncludeFilterSummary;
            }
            else
                bIncludeFilterSummary = !bIncludeFilterSummary;
        }

        /// <summary>
        /// Returns null here, which makes CreateExportSubMenu add nothing; overrides return the
        /// list of pipe-separated caption and format pairs.
        /// </summary>
        protected virtual AlfaStrArray GetExportFormatTypes()
        {
            return null;
        }

    }
}
