/*
 * Rewrites the workspace references held in each design-time model object's tech info, so every
 * entry becomes the ID of a workspace the product scope manager knows. The design-script entry
 * point walks the model source's collections (classes and their properties, enums, views, reports,
 * publications, workflows, diagrams, themes, user profiles and more). It passes each object to the
 * rename helper and sets the Changed flag of that object or its owner when the helper reports a
 * rewrite. After each group is processed, the manager that owns it is saved. If an exception is
 * thrown partway through, the groups before it are already stored.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.ADIF;
using static AlfaCore.Data;
using AlfaCore.DataWorkbench;
using AlfaCore.Events;
using AlfaCore.GlobalFilterParams;
using AlfaCore.Licensing;
using AlfaCore.ResourceBundles;
using AlfaCore.UIThemes.Models;
using ZendeLin;

namespace ITPlanMigration
{
    /// <summary>
    /// Registered as a script handler; it has no fields, and all state comes from the shared
    /// context and its model source.
    /// </summary>
    [AlfaClass("ScriptHandler")]
    internal class ProductScope_Migration : AlfaExecutable
    {
        /// <summary>
        /// Runs the migration over the whole design model in one pass. Each collection is processed
        /// and then saved by its manager before moving on. Nothing is saved per object except user
        /// profiles.
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void RescanWorkspaces_1170(AlfaMMDesignHelper aHelper){
            AlfaModelSource ms = Cntx.ModelSource;
            // Short alias for the view manager; the "Views!" region uses it and ends with a single
            // save through it.
            AlfaViewManager w = ms.ViewManager;

            ms.Classes.ForEach<AlfaClass>(aClass =>{
                 if(RenameWorkspace_1170(aClass)) {
                    ms.ExpandManager.ClassModelManager.SetClassChanged(aClass);
                }
                // Properties of private classes are not visited. A changed property marks its
                // declaring class as changed, not the property itself.
                if(!aClass.IsPrivate()){
                    foreach(AlfaProperty cf in aClass.Properties){
                        if (RenameWorkspace_1170(cf)) {
                            ms.ExpandManager.ClassModelManager.SetClassChanged(aClass);
                        }
                    }
                }
            });

            // Enums and property groups only get their own Changed flag here. They are written by
            // the class model save that follows.
            ms.EnumManager.Enums.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            ms.ClassModelManager.PropertyGroups.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            ms.MultiCultureManager.ApiCultures.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            // These four flags are raised whether or not any object was rewritten, so the class
            // model save below always runs with every section marked as changed.
            ms.ExpandManager.ClassModelManager.Changed = true;
            ms.ExpandManager.ClassModelManager.ClassChanged = true;
            ms.ExpandManager.ClassModelManager.EnumChanged = true;
            ms.ExpandManager.ClassModelManager.PropertyGroupChanged = true;
            ms.ExpandManager.ClassModelManager.SaveIntoDatabase();

            // Database extension views are saved through their own manager, separately from the
            // class model.
            ms.DbExtensionManager.Views.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            ms.DbExtensionManager.SaveIntoDatabase();

            #region Views!

            w.EditViews.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            w.CustomEditors.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            w.ClassSettingsArray.ForEach<AlfaClassSettings>(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            w.ViewSchemes.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.Presentations.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            // Entries and sub-entries of an object view are checked only when the view itself is
            // not private. A rewrite at any of the three levels marks the owning view as changed.
            w.ObjectViews.ForEach(anObj =>{ 
                if(RenameWorkspace_1170(anObj)){
                    anObj.Changed=true;
                }
                if(!anObj.IsPrivate()){
                    anObj.Entries.ForEach(anEntry =>{
                        if(RenameWorkspace_1170(anEntry)){
                            anObj.Changed=true;
                        }
                        anEntry.SubEntries.ForEach(subEntry =>{ 
                                if(RenameWorkspace_1170(subEntry)){
                                    anObj.Changed=true;
                                }
                        }
                    );});                    
                } 
            }
            );

            w.Wizards.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.TextTemplates.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.Monitors.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.IconGroups.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.Selectors.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.VisualizationItems.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.Widgets.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.Conditions.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.XmlObjects.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.VisualizationItems.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.BusinessFunctions.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            w.GuiSchemes.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            // One save covers every view-manager collection tagged in this region.
            w.SaveIntoDatabase();

            #endregion Views!

            ms.ReportManager.Reports.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.ReportManager.ReportFolders.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.ReportManager.SaveIntoDatabase();

            ms.PublicationManager.Publications.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.PublicationManager.SaveIntoDatabase(false);

            ms.DataWorkbenchManager.DataWorkbenches.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            ms.DataWorkbenchManager.ReportGroups.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.DataWorkbenchManager.SaveIntoDatabase();

            ms.WorkflowManager.DesignTimeTemplates.ForEach<AlfaWorkflowTemplate>(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.WorkflowManager.SaveIntoDatabase();

            // ADIF schemes are not held on the model source. They are read fresh from the
            // database, tagged, and passed back to the scheme manager's save together with the
            // model source.
            ADIF_SchemeArray adifSchemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
            adifSchemes.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ADIF_SchemeManager.SaveIntoDatabase(ms, adifSchemes, true);

            ms.DiagramManager.DiagramDefs.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.DiagramManager.CustomItems.ForEach<AlfaDiagram>(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.DiagramManager.SaveIntoDatabase();

            ms.EventManager.EventTemplates.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            ms.EventManager.SaveIntoDatabase();

            ms.ResourceBundleManager.ResourceBundleSets.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });

            ms.ResourceBundleManager.SaveIntoDatabase();

            ms.ThemeManager.StyleGroups.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.ThemeManager.Themes.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.ThemeManager.SaveIntoDatabase(ms);

            ms.GlobalFilterManager_design.GlobalFilterParametersDef.ForEach(anObj => {
                if (RenameWorkspace_1170(anObj)) {
                    anObj.Changed = true;
                }
            });
            ms.GlobalFilterManager_design.SaveIntoDatabase();

            // Profiles are handled one at a time. Each is saved individually only if its Changed
            // flag is set after the menu walk.
            foreach (AlfaUserProfile profile in ms.UserManager.Profiles) {
                if (RenameWorkspace_1170(profile)) {
                    profile.Changed = true;
                }
                // Menu items are visited to three levels: top items, their items, and those items'
                // items. Any rewrite at these levels marks the whole profile.
                if (profile.Menu != null) {
                    foreach (var menuItem in profile.MenuItems) {
                        if (RenameWorkspace_1170(menuItem)) {
                            profile.Changed = true;
                        }
                        foreach (var item in menuItem.Items) {
                            if (RenameWorkspace_1170(item)) {
                                profile.Changed = true;
                            }
                            foreach (var item1 in item.Items) {
                                if (RenameWorkspace_1170(item1)) {
                                    profile.Changed = true;
                                }
                            }
                        }
                    }
                }
                if (profile.Changed) {
                    ms.UserManager.SaveProfile(profile);
                }
            }
        }
        /// <summary>
        /// Returns true only when it replaced the object's workspace list. Private design objects
        /// and objects with an empty list are left untouched. An object that does not implement
        /// IAlfaDesignLightInfo is never treated as private.
        /// </summary>
        bool RenameWorkspace_1170(IIxviDexInfo anObject) {
            if (anObject is IAlfaDesignLightInfo && ((IAlfaDesignLightInfo) anObject).IsPrivate()) {
                return false;
            }
            if (anObject.TechInfo.Workspaces.Count == 0) {
                return false;
            }
            // Becomes true as soon as one entry fails to resolve as a workspace ID. A list whose
            // entries all resolve by ID is left exactly as it was.
            var result = false;

            var newworkspaces = new AlfaStrArray();

            // Example: the list holds "W1", a known ID, and "Sales", a workspace name whose ID is
            // "W2". "W1" resolves by ID and is adjoined. "Sales" fails the ID lookup, so result
            // becomes true, the name lookup finds "W2", and "W2" is adjoined. The list becomes
            // ["W1", "W2"] and the method returns true.
            foreach (string workspaceId in anObject.TechInfo.Workspaces) {
                var workspace = Cntx.ModelSource.LicenseManager.ProductScopeManager.GetWorkspaceById(workspaceId);
                if (workspace == null) {
                    // This one hard-coded name, compared ignoring case, is not looked up under
                    // itself. The workspace with the other hard-coded name is used instead.
                    if (workspaceId.Equals("IT Transformation Server - Accelerator",StringComparison.InvariantCultureIgnoreCase)) {
                        workspace = Cntx.ModelSource.LicenseManager.ProductScopeManager.GetWorkspaceByName("IT Transformation Server - Enterprise");
                    }
                    else {
                        workspace = Cntx.ModelSource.LicenseManager.ProductScopeManager.GetWorkspaceByName(workspaceId);
                    }
                    // This is set even when the name lookup also returns null. Such an entry is
                    // then dropped from the rewritten list, which can shrink or become empty.
                    result = true;
                }
                if (workspace != null) {
                    // Two entries that map to the same workspace leave that ID in the list once.
                    newworkspaces.Adjoin(workspace.ID);
                }

            }
            // The existing collection is cleared and refilled rather than replaced, so the object
            // keeps the same Workspaces instance.
            if (result) {
                anObject.TechInfo.Workspaces.Clear();
                anObject.TechInfo.Workspaces.AddRange(newworkspaces);
                return true;
            }
            return false;
        }
    }
}
