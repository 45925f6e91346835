/*
 * Merges view-model definitions from another model source's view manager into the view manager of
 * this manager's own model source ms. For each category, every incoming definition is paired by
 * name with the existing one, recorded in a fresh change list and passed to MergeConfigViewObject
 * with the existing collection, the system flag and the config environment. Some categories get
 * extra work after that call: custom editors and monitors are checked against the classes of ms,
 * and for protected existing items selected parts (button access, monitor items, locale texts,
 * tags, PO configurations, entries, logos) are taken from the incoming item. Applications and
 * explorers are merged only when bSystem is true. Afterwards, the view schemes' PO configurations
 * are written out through a data-set config manager, and Delete entries in updateInfo remove
 * matching definitions when allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using AlfaCore;
using QuanoLix;
using QuanoLix.Widgets;

namespace ZendeLin
{
	public partial class AlfaMMDesignManager
	{
        /// <summary>
        /// Each category below follows the same shape: the incoming definition becomes the left
        /// object and the same-named existing one, or null when absent, the right object. A new
        /// change array is created per category and is not returned. When updateInfo is null, no
        /// deletions are performed.
        /// </summary>
        private void MergeConfigViewModel(AlfaModelSource aSourceMS, bool bSystem, AlfaMMUpdateInfo.ConfigEnvironment cnfgEnv, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            // Despite its name, vmdSource is the view manager of this manager's own model source
            // ms, the side being merged into.
            AlfaViewManager vmdSource = ms.ViewManager;
            // vmdTarget belongs to aSourceMS and supplies the incoming definitions; every loop
            // walks it and looks each name up in vmdSource.
            AlfaViewManager vmdTarget = aSourceMS.ViewManager;

            //classes views
            AlfaMMObjectChangesInfoArray objArr = new AlfaMMObjectChangesInfoArray();
            // Only names present on the incoming side are visited, so existing views with no
            // incoming counterpart are not touched here.
            for (int i = 0; i < vmdTarget.Views.Count; i++)
            {
                AlfaViewDef viewDef = vmdTarget.Views[i];
                // A null result from FindByName is passed on as the right object of the change
                // record.
                AlfaViewDef sourceViewDef = vmdSource.Views.FindByName(viewDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(viewDef, sourceViewDef, viewDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.Views, bSystem, cnfgEnv);
            }

            //class Instance Editors
            objArr = new AlfaMMObjectChangesInfoArray();
            // Instance editors use the EditViews collections of both managers, paired the same way
            // as views.
            for (int i = 0; i < vmdTarget.EditViews.Count; i++)
            {
                AlfaViewDef viewDef = vmdTarget.EditViews[i];
                AlfaViewDef sourceViewDef = vmdSource.EditViews.FindByName(viewDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(viewDef, sourceViewDef, viewDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.EditViews, bSystem, cnfgEnv);
            }

            //CustomEditors        
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.CustomEditors.Count; i++)
            {
                AlfaViewDef viewDef = vmdTarget.CustomEditors[i];
                AlfaViewDef sourceViewDef = vmdSource.CustomEditors.FindByName(viewDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(viewDef, sourceViewDef, viewDef.Name);
                // The editor's class is looked up in ms, the model being merged into, so an editor
                // is merged only when that class exists there and is not private.
                AlfaClass classDef = ms.FindClassByName(viewDef.ClassName);
                if (classDef == null)
                {
                    // For an Error entry neither RescanCustomEditor nor MergeConfigViewObject
                    // runs, and the translated comment names the missing class.
                    changesInfo.State = AlfaMMObjectChangesInfo.States.Error;
                    changesInfo.Comment = String.Format(Tr.Translate("The standard class {0} does not exist."), viewDef.ClassName);
                }
                else if (classDef.IsPrivate())
                {
                    changesInfo.State = AlfaMMObjectChangesInfo.States.Error;
                    changesInfo.Comment = String.Format(Tr.Translate("The standard class {0} is private."), viewDef.ClassName);
                }
                else
                {
                    // RescanCustomEditor runs on the existing manager with the incoming definition
                    // before the merge call.
                    vmdSource.RescanCustomEditor(viewDef);
                    this.MergeConfigViewObject(changesInfo, vmdSource.CustomEditors, bSystem, cnfgEnv);
                }
            }

            // Presentations
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.Presentations.Count; i++)
            {
                AlfaPresentationDef presDef = vmdTarget.Presentations[i];
                AlfaPresentationDef sourcePresDef = vmdSource.Presentations.FindByName(presDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(presDef, sourcePresDef, presDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.Presentations, bSystem, cnfgEnv);
                
                // When a presentation is protected on both sides, only button access rights are
                // carried over, matched by button name; sourcePresDef here is the lookup made
                // before the merge.
                if (sourcePresDef != null && presDef != null && sourcePresDef.IsProtected() && presDef.IsProtected())
                {
                    AlfaButtonArray newButtons = presDef.GetAllButtons();
                    AlfaButtonArray sourceButtons = sourcePresDef.GetAllButtons();
                    foreach (AlfaButton cnfgBtn in newButtons)
                    {
                        // Incoming buttons with no same-named existing button are ignored, so no
                        // buttons are added or removed.
                        AlfaButton newBtn = sourceButtons.Find(delegate(AlfaButton b) { return b.Name == cnfgBtn.Name; });
                        if (newBtn != null)
                        {
                            newBtn.Access = cnfgBtn.Access;
                        }
                    }
                }
            }

            // Applications
            if (bSystem)
            {
                // Applications are merged only for a system merge; otherwise existing applications
                // are left as they are.
                objArr = new AlfaMMObjectChangesInfoArray();
                for (int i = 0; i < vmdTarget.Applications.Count; i++)
                {
                    AlfaAppDef appDef = vmdTarget.Applications[i];
                    AlfaAppDef sourceAppDef = vmdSource.Applications.FindByName(appDef.Name);
                    AlfaMMObjectChangesInfo changesInfo = objArr.Add(appDef, sourceAppDef, appDef.Name);
                    this.MergeConfigViewObject(changesInfo, vmdSource.Applications, bSystem, cnfgEnv);
                }
            }

            // Explorers
            if (bSystem)
            {
                // Explorers are likewise merged only when bSystem is true.
                objArr = new AlfaMMObjectChangesInfoArray();
                for (int i = 0; i < vmdTarget.Explorers.Count; i++)
                {
                    AlfaExplorerDef explDef = vmdTarget.Explorers[i];
                    AlfaExplorerDef sourceExplDef = vmdSource.Explorers.FindByName(explDef.Name);
                    AlfaMMObjectChangesInfo changesInfo = objArr.Add(explDef, sourceExplDef, explDef.Name);
                    this.MergeConfigViewObject(changesInfo, vmdSource.Explorers, bSystem, cnfgEnv);
                }
            }

            // Monitors
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.Monitors.Count; i++)
            {
                AlfaStateMonitorDef monDef = vmdTarget.Monitors[i];
                AlfaStateMonitorDef sourceMonDef = vmdSource.Monitors.FindByName(monDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(monDef, sourceMonDef, monDef.Name);

                // Monitors are checked only for the existence of their class in ms; a private
                // class is not rejected here.
                AlfaClass classDef = ms.FindClassByName(monDef.ClassName);
                if (classDef == null)
                {
                    changesInfo.State = AlfaMMObjectChangesInfo.States.Error;
                    changesInfo.Comment = String.Format(Tr.Translate("The standard class {0} does not exist."), monDef.ClassName);
                }
                else
                {
                    this.MergeConfigViewObject(changesInfo, vmdSource.Monitors, bSystem, cnfgEnv);
                    // The right object is read back from changesInfo after the merge rather than
                    // taken from the earlier lookup, so the checks below act on whatever object
                    // the merge recorded.
                    sourceMonDef = (AlfaStateMonitorDef)changesInfo.RightObject;
                    // For a protected existing monitor, each incoming item that is public is
                    // checked against the existing item of the same name; non-public incoming
                    // items are skipped.
                    if (sourceMonDef != null && sourceMonDef.IsProtected)
                    {
                        for (int j = 0; j < monDef.Items.Count; j++)
                        {
                            AlfaStateMonitorItemDef cnfgItem = monDef.Items[j];
                            if (cnfgItem.Accessibility == AlfaAccessibility.Public)
                            {
                                AlfaStateMonitorItemDef oldItem = sourceMonDef.Items.FindByName(cnfgItem.Name);
                                AlfaMMObjectChangesInfo changesInfoItem = AlfaMMObjectChangesInfo.Create(cnfgItem, oldItem);
                                // Outcomes: a missing existing item or one with None accessibility
                                // gives Error; a Public existing item has its attributes compared
                                // through CompareMMObjectAttributes; any other accessibility value
                                // gives Error.
                                if (oldItem == null || oldItem.Accessibility == AlfaAccessibility.None)
                                    changesInfoItem.State = AlfaMMObjectChangesInfo.States.Error;
                                else if (oldItem.Accessibility == AlfaAccessibility.Public)
                                    this.CompareMMObjectAttributes(changesInfoItem, true);
                                else
                                    changesInfoItem.State = AlfaMMObjectChangesInfo.States.Error;
                                // Every checked item is attached to the monitor's record as a diff
                                // member whatever its state; this branch copies no items into the
                                // existing monitor.
                                changesInfo.AddDiffMember(changesInfoItem);
                            }
                        }
                    }
                }
			}

            // Xml Objects
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.XmlObjects.Count; i++)
            {
                AlfaXmlObject definition = vmdTarget.XmlObjects[i];
                AlfaXmlObject sourceDefinition = vmdSource.XmlObjects.FindByName(definition.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(definition, sourceDefinition, definition.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.XmlObjects, bSystem, cnfgEnv);
                // Tags are replaced only on a system merge of a protected existing XML object: the
                // existing tag list is cleared and refilled from the incoming one, using the
                // lookup made before the merge.
                if (sourceDefinition != null && sourceDefinition.IsProtected() && bSystem)
                {
                    sourceDefinition.TechInfo.Tags.Clear();
                    sourceDefinition.TechInfo.Tags.Add(definition.TechInfo.Tags);
                }
            }

            // Selectors
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.Selectors.Count; i++)
            {
                AlfaSelectorDef selDef = vmdTarget.Selectors[i];
                AlfaSelectorDef sourceSelDef = vmdSource.Selectors.FindByName(selDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(selDef, sourceSelDef, selDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.Selectors, bSystem, cnfgEnv);
            }

            // Text Templates
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.TextTemplates.Count; i++)
            {
                AlfaTextTemplate definition = vmdTarget.TextTemplates[i];
                // Private incoming templates are skipped before any lookup, so they get no change
                // record and are never merged.
                if (definition.IsPrivate)
                    continue;
                AlfaTextTemplate sourceDefinition = vmdSource.TextTemplates.FindByName(definition.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(definition, sourceDefinition, definition.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.TextTemplates, bSystem, cnfgEnv);
                sourceDefinition = (AlfaTextTemplate)changesInfo.RightObject;
                // For a protected existing template, each public incoming locale text is merged on
                // its own into the existing template's LocaleTexts.
                if (sourceDefinition != null && sourceDefinition.IsProtected)
                {
                    for (int j = 0; j < definition.LocaleTexts.Count; j++)
                    {
                        AlfaLocaleTextTemplate localeText = definition.LocaleTexts[j];
                        if (localeText.Accessibility == AlfaAccessibility.Public)
                        {
                            AlfaLocaleTextTemplate oldLocaleText = sourceDefinition.LocaleTexts.FindByName(localeText.Name);
                            AlfaMMObjectChangesInfo changesInfoLt = AlfaMMObjectChangesInfo.Create(localeText, oldLocaleText);
                            // A locale text absent on the existing side is added as-is and marked
                            // LeftOnly.
                            if (oldLocaleText == null)
                            {
                                sourceDefinition.LocaleTexts.Add(localeText);
                                changesInfoLt.State = AlfaMMObjectChangesInfo.States.LeftOnly;
                            }
                            else if (oldLocaleText.Accessibility == AlfaAccessibility.None)
                            {
                                // Here the template's own record, not the locale entry, is set to
                                // Error; the locale entry is still attached as a diff member
                                // below.
                                changesInfo.State = AlfaMMObjectChangesInfo.States.Error;
                            }
							else if (oldLocaleText.Accessibility == AlfaAccessibility.Public)
                            {
                                // Remove-then-add puts the incoming locale text in place of the
                                // existing one, and the entry is marked Different.
                                sourceDefinition.LocaleTexts.Remove(oldLocaleText);
                                sourceDefinition.LocaleTexts.Add(localeText);
                                changesInfoLt.State = AlfaMMObjectChangesInfo.States.Different;
                            }
                            else
                            {
                                // Any other accessibility on the existing locale text gives Error
                                // and leaves the existing text in place.
                                changesInfoLt.State = AlfaMMObjectChangesInfo.States.Error;
                            }
                            changesInfo.AddDiffMember(changesInfoLt);
                        }
                    }
                }
            }

            // IconGroups
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.IconGroups.Count; i++)
            {
                AlfaIconGroupDef iconGroupDef = vmdTarget.IconGroups[i];
                AlfaIconGroupDef sourceIconGroupDef = vmdSource.IconGroups.FindByName(iconGroupDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(iconGroupDef, sourceIconGroupDef, iconGroupDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.IconGroups, bSystem, cnfgEnv);
            }
            

            // Wizards
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.Wizards.Count; i++)
            {
                AlfaWizardDef wizDef = vmdTarget.Wizards[i];
                AlfaWizardDef sourceWizDef = vmdSource.Wizards.FindByName(wizDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(wizDef, sourceWizDef, wizDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.Wizards, bSystem, cnfgEnv);
            }



            // Solution Managers
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.SolutionManagers.Count; i++)
            {
                AlfaSolutionManagerDef wizDef = vmdTarget.SolutionManagers[i];
                // Solution managers are looked up with Find rather than FindByName; the result is
                // passed on like the other lookups.
                AlfaSolutionManagerDef sourceSolMngDef = vmdSource.SolutionManagers.Find(wizDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(wizDef, sourceSolMngDef, wizDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.SolutionManagers, bSystem, cnfgEnv);
            }

            // Class Settings

            Hashtable htClassSettings = new Hashtable();
            // htClassSettings, created above, holds at most one default settings object per
            // class-and-stereotype key from the incoming side.
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.ClassSettingsArray.Count; i++)
            {
                AlfaClassSettings classSettings = vmdTarget.ClassSettingsArray[i];
                // Example: ClassName "Order" and Stereotype "Main" give the key "Order:Main".
                string key = classSettings.ClassName + ":" + classSettings.Stereotype;
                // Only the first default seen for a key is recorded; later defaults with the same
                // key are not.
                if (classSettings.IsDefault && !htClassSettings.ContainsKey(key))
                {
                    htClassSettings[key] = classSettings;
                }
                AlfaClassSettings sourceClassSettings = vmdSource.ClassSettingsArray.FindByName(classSettings.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(classSettings, sourceClassSettings, classSettings.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.ClassSettingsArray, bSystem, cnfgEnv);
            }
            // Rescanning runs only after all class settings are merged, so it sees the merged
            // existing objects; Hashtable values come out in no defined order, so the rescan order
            // across keys is not fixed.
            ArrayList arr = new ArrayList(htClassSettings.Values);
            for (int i = 0; i < arr.Count; i++)
            {
                AlfaClassSettings srcClassSettings = (AlfaClassSettings)arr[i];
                // The existing settings are fetched by class-and-stereotype and name, and
                // rescanned only when found and still default on the existing side.
                AlfaClassSettings newClassSettings = vmdSource.GetClassSettings(srcClassSettings.ClassNameAndStereotype, srcClassSettings.Name);
                if (newClassSettings != null && newClassSettings.IsDefault)
                {
                    RescanDefaultClassSettings(vmdSource, newClassSettings);
                }
            }

            // ViewSchemes
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.ViewSchemes.Count; i++)
            {
                AlfaViewScheme viewDef = vmdTarget.ViewSchemes[i];
                AlfaViewScheme sourceViewDef = vmdSource.ViewSchemes.FindByName(viewDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(viewDef, sourceViewDef, viewDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.ViewSchemes, bSystem, cnfgEnv);
                sourceViewDef = (AlfaViewScheme)changesInfo.RightObject;
                // For a protected existing scheme, POConfigurations is assigned from the incoming
                // scheme; these are written out by the pass over ms view schemes further down.
                if (sourceViewDef != null && sourceViewDef.IsProtected)
                {
                    sourceViewDef.POConfigurations = viewDef.POConfigurations;
                }
            }
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.ObjectViews.Count; i++)
            {
                AlfaObjectViewDef objViewDef = vmdTarget.ObjectViews[i];
                AlfaObjectViewDef sourceObjViewDef = vmdSource.ObjectViews.FindByName(objViewDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(objViewDef, sourceObjViewDef, objViewDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.ObjectViews, bSystem, cnfgEnv);
                sourceObjViewDef = (AlfaObjectViewDef)changesInfo.RightObject;
                // For a protected existing object view, the record is forced to Different and
                // ChangeObject is called before entries and cockpits are cleared and refilled from
                // the incoming view.
                if (sourceObjViewDef != null && sourceObjViewDef.IsProtected())
                {
                    changesInfo.State = AlfaMMObjectChangesInfo.States.Different;
                    vmdSource.ChangeObject(sourceObjViewDef);
                    sourceObjViewDef.Entries.Clear();
                    sourceObjViewDef.Entries.AddRange(objViewDef.Entries);
                    sourceObjViewDef.Cockpits.Clear();
                    sourceObjViewDef.Cockpits.AddRange(objViewDef.Cockpits);
                }
            }


            // WorkSpaces
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.WorkSpaces.Count; i++)
            {
                AlfaWorkSpaceDef workDef = vmdTarget.WorkSpaces[i];
                AlfaWorkSpaceDef sourceWorkDef = vmdSource.WorkSpaces.FindByName(workDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(workDef, sourceWorkDef, workDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.WorkSpaces, bSystem, cnfgEnv);
            }

            // BusinessFunctions
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.BusinessFunctions.Count; i++)
            {
                AlfaBFunction fDef = vmdTarget.BusinessFunctions[i];
                AlfaBFunction sourceFDef = vmdSource.BusinessFunctions.FindByName(fDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(fDef, sourceFDef, fDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.BusinessFunctions, bSystem, cnfgEnv);
            }
            // This pass runs after the merges above, so it also writes the POConfigurations just
            // assigned from incoming protected schemes.
            AlfaDataSetConfigManager dsCnfgManager = new AlfaDataSetConfigManager(ms.Context);
            for (int i = 0; i < ms.ViewManager.ViewSchemes.Count; i++)
            {
                AlfaViewScheme definition = ms.ViewManager.ViewSchemes[i];
                if (definition.POConfigurations != null)
                {
                    for (int j = 0; j < definition.POConfigurations.Count; j++)
                    {
                        // Entries are read by index: GetKey gives the instance name and the
                        // indexer the configuration text.
                        string instanceName = definition.POConfigurations.GetKey(j);
                        string config = definition.POConfigurations[instanceName];
                        // Pairs with an empty name or empty configuration are skipped, yet the
                        // whole collection is still cleared below.
                        if (!string.IsNullOrEmpty(instanceName) && !string.IsNullOrEmpty(config))
                        {
                            // Example: scheme "Sales" with an entry "Grid1" leads to
                            // WriteViewSchemeConfiguration(configText, "Grid1", "Sales").
                            dsCnfgManager.WriteViewSchemeConfiguration(config, instanceName, definition.Name);
                        }
                    }
                    // Setting POConfigurations to null means this loop skips the scheme next time,
                    // and ChangeObject registers the scheme as modified.
                    definition.POConfigurations = null;
                    ms.ViewManager.ChangeObject(definition);
                }
            }

            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.VisualizationItems.Count; i++)
            {
                VisualizationItem item = vmdTarget.VisualizationItems[i];
                // Visualization items are looked up through the collection's name indexer instead
                // of FindByName.
                VisualizationItem sourceItem = vmdSource.VisualizationItems[item.Name];
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(item, sourceItem, item.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.VisualizationItems, bSystem, cnfgEnv);
            }

            // GuiSchemes
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.GuiSchemes.Count; i++)
            {
                AlfaGuiScheme definition = vmdTarget.GuiSchemes[i];
                AlfaGuiScheme sourceDefinition = vmdSource.GuiSchemes.FindByName(definition.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(definition, sourceDefinition, definition.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.GuiSchemes, bSystem, cnfgEnv);
                // For a protected existing GUI scheme the logo is replaced; the existing logo is
                // disposed first even when the incoming scheme has none.
                if (sourceDefinition != null && sourceDefinition.IsProtected && definition != null)
                {
                    if (sourceDefinition.CustomLogo != null)
                    {
                        sourceDefinition.CustomLogo.Dispose();
                    }
                    if (definition.CustomLogo != null)
                    {
                        // Any exception from saving or adding the logo is caught and ignored, and
                        // the loop continues with the next scheme.
                        try
                        {
                            // The incoming logo is saved to a temporary physical file named from
                            // its CustomLogoFile and then loaded into the existing scheme through
                            // AddCustomLogoImage.
                            string fn = AlfaRunTimeEnv.GetTmpPhysFileName(definition.CustomLogoFile);
                            definition.CustomLogo.Save(fn);
                            sourceDefinition.AddCustomLogoImage(fn);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Widgets
            objArr = new AlfaMMObjectChangesInfoArray();
            // Widgets and conditions are enumerated with foreach but paired and merged the same
            // way.
            foreach (AlfaWidget item in vmdTarget.Widgets)
            {
                AlfaWidget sourceItem = vmdSource.Widgets.FindByName(item.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(item, sourceItem, item.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.Widgets, bSystem, cnfgEnv);
            }

            // Conditions
            objArr = new AlfaMMObjectChangesInfoArray();
            foreach (AlfaConditionDef item in vmdTarget.Conditions)
            {
                AlfaConditionDef sourceItem = vmdSource.Conditions.FindByName(item.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(item, sourceItem, item.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.Conditions, bSystem, cnfgEnv);
            }

            // GuidedDataViews
            objArr = new AlfaMMObjectChangesInfoArray();
            for (int i = 0; i < vmdTarget.GuidedDataViews.Count; i++)
            {
                GuidedDataViewDef viewDef = vmdTarget.GuidedDataViews[i];
                GuidedDataViewDef sourceViewDef = vmdSource.GuidedDataViews.FindByName(viewDef.Name);
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(viewDef, sourceViewDef, viewDef.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.GuidedDataViews, bSystem, cnfgEnv);
                sourceViewDef = (GuidedDataViewDef)changesInfo.RightObject;
                // Guided data views follow the object-view pattern: for a protected existing view,
                // only the entries are replaced, after ChangeObject.
                if (sourceViewDef != null && sourceViewDef.IsProtected)
                {
                    changesInfo.State = AlfaMMObjectChangesInfo.States.Different;
                    vmdSource.ChangeObject(sourceViewDef);
                    sourceViewDef.Entries.Clear();
                    sourceViewDef.Entries.AddRange(viewDef.Entries);
                }
            }



            // CategorizedVisualItems
            objArr = new AlfaMMObjectChangesInfoArray();
            foreach (CategorizedVisualItem item in vmdTarget.CategorizedVisualItems)
            {
                // Categorized visual items are looked up through the collection's name indexer.
                CategorizedVisualItem sourceItem = vmdSource.CategorizedVisualItems[item.Name];
                AlfaMMObjectChangesInfo changesInfo = objArr.Add(item, sourceItem, item.Name);
                this.MergeConfigViewObject(changesInfo, vmdSource.CategorizedVisualItems, bSystem, cnfgEnv);
            }

            // Remove objects
            if (updateInfo != null)
            {
                // The infos are copied into an array first, so the loop runs over a fixed snapshot
                // while objects are removed.
                AlfaMMUpdateObjectInfo[] objs = updateInfo.GetInfos().ToArray();
                foreach (AlfaMMUpdateObjectInfo info in objs)
                {
                    AlfaObjectDef def = null;
                    // Only Delete-mode infos are acted on; other modes are skipped.
                    if (info.Mode == AlfaMMUpdateObjectInfo.Modes.Delete)
                    {
                        // The type string selects the getter on the existing view manager; a type
                        // not listed here, such as an icon group, leaves def null and nothing is
                        // removed. Action and Style lookups are handled although those categories
                        // are not merged above.
                        switch (info.Type)
                        {
                            case "Application":
                                def = vmdSource.GetApplicationDef(info.Name);
                                break;

                            case "BusinessFunction":
                                def = vmdSource.GetBusinessFunctionDef(info.Name);
                                break;

                            case "ClassSettings":
                                def = vmdSource.ClassSettingsArray.FindByName(info.Name);
                                break;

                            case "Condition":
                                def = vmdSource.GetConditiontDef(info.Name);
                                break;

                            case "Action":
                                def = vmdSource.GetActionDef(info.Name);
                                break;

                            case "CustomEditor":
                                def = vmdSource.GetCustomEditorDef(info.Name);
                                break;

                            case "InstanceEditor":
                                def = vmdSource.GetEditViewDef(info.Name);
                                break;

                            case "Explorer":
                                def = vmdSource.GetExplorerDef(info.Name);
                                break;

                            case "GuiScheme":
                                def = vmdSource.GuiSchemes.FindByName(info.Name);
                                break;

                            case "StateMonitor":
                                def = vmdSource.GetMonitorDef(info.Name);
                                break;

                            case "ObjectView":
                                def = vmdSource.GetObjectViewDef(info.Name);
                                break;

                            case "PresentationObject":
                                def = vmdSource.GetPresentationDef(info.Name);
                                break;

                            case "Selector":
                                def = vmdSource.GetSelectorDef(info.Name);
                                break;

                            case "SolutionManager":
                                def = vmdSource.GetSolutionManagerDef(info.Name);
                                break;

                            case "Style":
                                def = vmdSource.GetStyleObjectDef(info.Name);
                                break;

                            case "TextTemplate":
                                def = vmdSource.GetTextTemplate(info.Name);
                                break;

                            case "View":
                                def = vmdSource.GetGraphicViewDef(info.Name);
                                break;

                            case "ViewScheme":
                                def = vmdSource.GetViewScheme(info.Name);
                                break;

                            case "VisualizationItem":
                                def = vmdSource.GetVisualizationItem(info.Name);
                                break;

                            case "Widget":
                                def = vmdSource.GetWidgetDef(info.Name);
                                break;

                            case "Wizard":
                                def = vmdSource.GetWizardDef(info.Name);
                                break;

                            case "Workspace":
                                def = vmdSource.GetWorkSpaceDef(info.Name);
                                break;

                            case "XmlObject":
                                def = vmdSource.GetXmlObjectDef(info.Name);
                                break;

                            case "GuidedDataView":
                                def = vmdSource.GetGuidedDataViewDef(info.Name);
                                break;
                        }
                        if (def != null)
                        {
                            // A non-system merge may delete only definitions that
                            // AlfaDesignLightInfoUtiliies.IsPublic accepts; a system merge may
                            // delete any definition found.
                            if (bSystem || AlfaDesignLightInfoUtiliies.IsPublic(def))
                            {
                                // Removal goes through ms.ViewManager, the same manager as
                                // vmdSource, and each removal is logged with AlfaMMChangesTracker.
                                ms.ViewManager.RemoveObject(def);
                                AlfaMMChangesTracker.LogObjectDeleted(def);
                            }
                        }
                    }
                }
            }

        }

	}

}
