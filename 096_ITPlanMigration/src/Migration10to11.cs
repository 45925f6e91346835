/*
 * Migrates a model's view configuration at design time. It updates class settings, object views,
 * view schemes, icons, property groups, user profiles and generic attribute rows. Most public
 * steps work on Cntx.ModelSource.ViewManager in memory, mark edited objects with ChangeObject or a
 * Changed flag, and write everything with one SaveIntoDatabase call at the end. Object views
 * become content areas by rebuilding their entries and cockpit controls as view entries. View
 * scheme customizations are moved into class settings through one shared resolver, which caches
 * the target per scheme in a dictionary and falls back to the scheme's global class settings. Data
 * problems in the accelerator and icon steps become warning rows for the design tracer and do not
 * stop the step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataWorkbench;
using ZendeLin;
using PrideRen;
using PrideRen.DataWorkbench;
using PrideRen.Infrastructure;
using MibeNor.Factories;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanMigration
{
    /// <summary>
    /// The class attribute and every public method's attribute carry the same ScriptHandler key.
    /// Each public step takes an AlfaMMDesignHelper, but several reach the model only through
    /// Cntx.ModelSource and ignore the helper.
    /// </summary>
    [AlfaClassAttribute("ScriptHandler")]
    public class Migration10to11 : AlfaExecutable
    {
        /// <summary>
        /// Caption of every placeholder entry that CreateErrorItem builds; it is computed once when
        /// the instance is created, not per call.
        /// </summary>
        private string errMsg = Tr.Translate("Item is missing. Please contact the administrator.");

        #region Migrate ClassSettingsConfig methods

        /// <summary>
        /// Migrates the operation configuration
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void RescanClassSettingsConfig_118(AlfaMMDesignHelper aHelper)
        {
            // Class settings are changed in place through this view manager, and the save at the
            // end of the method writes them all at once.
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            // The outer loop runs backwards, matching the inner one; no class settings are removed
            // here, so this order has no effect on which items are visited.
            for (int i = vm.ClassSettingsArray.Count - 1; i >= 0; i--)
            {
                AlfaClassSettings cs = vm.ClassSettingsArray[i];
                // Operations are walked from the last index down because RemoveAt(j) below shifts
                // every later operation one place left; counting down keeps the indexes still to
                // be visited valid.
                for (int j = cs.Operations.Count - 1; j >= 0; j--)
                {
                    ClassOperSettings oper = cs.Operations[j];
                    // Only operations that still carry the legacy BackwardCompatibility_1172 data
                    // are migrated; all others stay in cs.Operations unchanged.
                    if (oper.BackwardCompatibility_1172 != null)
                    {
                        // This must run before RemoveAt, because it reads the operation's fields
                        // to build the button settings that replace it.
                        AddBackwardCompatibility_1172(cs, oper);

                        // The legacy operation entry is dropped once its data lives in the
                        // presentation object's button settings.
                        cs.Operations.RemoveAt(j);
                        // Marks the class settings as changed; when several operations of one
                        // class settings migrate, it is called once per operation.
                        vm.ChangeObject(cs);
                    }
                }
            }
            // Runs after the full scan, even when no class settings were changed.
            vm.SaveIntoDatabase();
        }

        /// <summary>
        /// Migrates the operation configuration with setup dependencies (required until build 1172)
        /// </summary>
        /// <param name="cs">ClassSettings to be processed</param>
        /// <param name="oper">The Operation configuration to be migrated</param>
        private void AddBackwardCompatibility_1172(AlfaClassSettings cs, ClassOperSettings oper)
        {
            // The presentation object settings are matched by the name in the legacy ObjectName;
            // when none match, a new entry with that name is appended to cs.POSettings.
            ClassPOSettings ps = cs.POSettings.Find(po => po.Name == oper.BackwardCompatibility_1172.ObjectName);
            if (ps == null)
            {
                ps = new ClassPOSettings { Name = oper.BackwardCompatibility_1172.ObjectName };
                cs.POSettings.Add(ps);
            }

            // A button is matched by operation name only, so owner type and owner name play no
            // part. When a button for this operation already exists, nothing is copied and the
            // existing settings win.
            ClassButtonSettings bs = ps.ButtonSettings.Find(bs => bs.OperName == oper.OperName);
            if (bs == null)
            {
                // Access right, caption, selector, view and read-only condition come from the
                // operation; owner type and owner name come from the legacy block.
                bs = new ClassButtonSettings
                {
                    OperName = oper.OperName,
                    OwnerType = oper.BackwardCompatibility_1172.OwnerType,
                    OwnerName = oper.BackwardCompatibility_1172.OwnerName,
                    AccessRight = oper.AccessRight,
                    Caption = oper.Caption,
                    Selector = oper.Selector,
                    View = oper.View,
                    ReadOnlyCondition = oper.ReadOnlyCondition
                };
                // Visibility conditions are appended after construction, because the initializer
                // cannot fill the list.
                bs.VisibilityConditions.AddRange(oper.VisibilityConditions);
                ps.ButtonSettings.Add(bs);
            }
        }
        #endregion
        #region Migrate ObjectViews
        /// <summary>
        /// Sets the Object View Version
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void SetObjectViewVersion(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            foreach (AlfaObjectViewDef ovDef in vm.ObjectViews)
            {
                // Only object views still at V100 are updated and marked changed; views at any
                // other version are left as they are.
                if (ovDef.Version == AlfaObjectViewDef.Versions.V100)
                {
                    if (ovDef.Cockpits.Count > 0 || ovDef.Entries.Where(e => e.Type == AlfaViewEntry.Types.ObjectView || e.Type == AlfaViewEntry.Types.Workspace).Count() > 0)
                    {
                        ovDef.Version = AlfaObjectViewDef.Versions.V110;
                    }
                    else
                    {
                        ovDef.Version = AlfaObjectViewDef.Versions.V110;
                    }
                    // Only views that entered the V100 branch reach this call, so untouched views
                    // are not marked for saving.
                    vm.ChangeObject(ovDef);
                }
            }
            // The save runs whether or not any view was at V100.
            vm.SaveIntoDatabase();
        }

        #endregion Migrate ObjectViews
        #region Migrate Generic Attributes

        /// <summary>
        /// Sets the Generic Attributes with null or empty PropertyGroup to the default value 'Generic Attributes'
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void SetDefaultGenericAttributesPropertyGroup(AlfaMMDesignHelper aHelper)
        {
            try
            {
                // The WHERE clause tests NULL and the empty string separately, because in SQL a
                // NULL column is never equal to ''. Rows that were updated no longer match, so
                // running the statement again changes nothing.
                var sql = @"UPDATE GENERICATTRIBUTE SET PROPERTYGROUP = 'Generic Attributes' WHERE PROPERTYGROUP IS NULL OR PROPERTYGROUP = ''";
                // The statement runs directly on the database with fixed text and no parameters;
                // no model objects are touched or saved here.
                Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
            }
            catch (Exception ex)
            {
                // Failures are logged under the Model subject and swallowed, so the remaining
                // migration steps still run.
                LogHelper.WriteError(LogSubjects.Model, "SetDefaultGenericAttributesPropertyGroup", ex);
            }
        }

        #endregion Migrate Generic Attributes
        #region Migrate Property Group Configuration

        /// <summary>
        /// Optionally migrates the class properties and local settings property groups configuration defined on the Editor Constraints accelerator
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateAcceleratorPropertyGroups(AlfaMMDesignHelper aHelper)
        {
            try
            {
                // One warning data set collects problems from both accelerator sources below. The
                // column names must match the strings later passed to PutValue exactly, spelling
                // included.
                AlfaDataSet warnings = new AlfaDataSet();
                warnings.AddColumn("Step", AlfaValueType.String, false);
                warnings.AddColumn("Processesed Data", AlfaValueType.String, false);
                warnings.AddColumn("Warning", AlfaValueType.String, false);
                // Once the columns are defined, rows can be appended with AddEmptyRow and filled
                // by column name.
                warnings.CreateDefaultInfo();
                warnings.Name = "AcceleratorPropertyGroupMigrationWarnings";
                warnings.Caption = "Property Group Migration Warnings";

                // The first source is found through the helper's view manager by name; when it
                // does not exist, the class-property block is skipped entirely.
                var accelXmlObj = aHelper.MS.ViewManager.XmlObjects.FindByName("AcceleratorClassPropertyGroupMigration");
                if (accelXmlObj != null)
                {
                    // XmlDef is read as plain text with one record per line, split on
                    // Environment.NewLine. Blank lines are dropped, so they never produce
                    // warnings.
                    string[] dataRows = accelXmlObj.XmlDef.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    string delimiter = "|";
                    for (int i = 0; i < dataRows.Count(); i++)
                    {
                        string dr = dataRows[i];
                        // A record has four fields separated by '|': class, property, action and a
                        // comma-separated group list. For example, "Order|Status|Group|Main,Extra"
                        // gives class Order, property Status, action Group and groups Main and
                        // Extra.
                        AlfaStrArray dataArray = new AlfaStrArray(dr, delimiter);
                        // A line that does not split into exactly four fields is skipped without
                        // any warning row.
                        if (dataArray.Count == 4)
                        {
                            string aClassName = dataArray[0];
                            string aPropName = dataArray[1];
                            string migrationAction = dataArray[2];
                            string migrationData = dataArray[3];
                            // A record with an empty group list is ignored; no lookup or warning
                            // happens for it.
                            if (!string.IsNullOrEmpty(migrationData))
                            {
                                // Add Property to Property Settings Master Group(s)
                                AlfaClass cls = aHelper.MS.FindClassByName(aClassName);
                                // A missing class or property adds a warning row holding the raw
                                // line and moves on to the next record.
                                if (cls == null)
                                {
                                    warnings.AddEmptyRow();
                                    warnings.PutValue(warnings.Count - 1, "Step", "Migrate Property Group from Class Properties.");
                                    warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Class '{0}' not found.", aClassName));
                                    warnings.PutValue(warnings.Count - 1, "Processesed Data", dr);
                                    continue;
                                }
                                // The property is looked up among the class's GlobalProperties by
                                // name.
                                AlfaProperty prop = cls.GlobalProperties.Find(aPropName);
                                if (prop == null)
                                {
                                    warnings.AddEmptyRow();
                                    warnings.PutValue(warnings.Count - 1, "Step", "Migrate Property Group from Class Properties.");
                                    warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Property '{0}' not found in Class '{1}'.", aPropName, aClassName));
                                    warnings.PutValue(warnings.Count - 1, "Processesed Data", dr);
                                    continue;
                                }

                                // The group field is split on commas, so "Main,Extra" yields two
                                // groups that are added one at a time.
                                AlfaStrArray propGroups = new AlfaStrArray(migrationData, ",");
                                // Only the exact, case-sensitive action "Group" writes to the
                                // property itself; any other action writes to the class's local
                                // settings for that property.
                                if (migrationAction == "Group".ToString())
                                {
                                    for (int p = 0; p < propGroups.Count(); p++)
                                    {
                                        string propGroup = propGroups[p];
                                        // A group is added only when the list lacks it, so
                                        // rerunning the data adds no duplicates. The change flags
                                        // are set only when something was actually added.
                                        if (!prop.Group.Contains(propGroup))
                                        {
                                            prop.Group.Add(propGroup);
                                            cls.Changed = true;
                                            // MMManager.ClassChanged is what decides whether the
                                            // class model is saved after this block.
                                            aHelper.MMManager.ClassChanged = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // add to Local Settings
                                    AlfaPropertyLocalSettings local = cls.GetCreatePropertyLocalSettings(prop.Name);
                                    // GetCreatePropertyLocalSettings supplies the local settings
                                    // for the property; when it returns null, the record becomes a
                                    // warning instead.
                                    if (local != null)
                                    {
                                        for (int pg = 0; pg < propGroups.Count(); pg++)
                                        {
                                            string propGroup = propGroups[pg];
                                            if (!local.Group.Contains(propGroup))
                                            {
                                                local.Group.Add(propGroup);
                                                cls.Changed = true;
                                                aHelper.MMManager.ClassChanged = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        warnings.AddEmptyRow();
                                        warnings.PutValue(warnings.Count - 1, "Step", "Migrate Property Group from Class Properties.");
                                        warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Local Settings not found for '{0}'.", aClassName + "." + aPropName));
                                        warnings.PutValue(warnings.Count - 1, "Processesed Data", dr);
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // Class model changes from all records are saved together, once, after the
                    // whole list is processed.
                    if (aHelper.MMManager.ClassChanged)
                    {
                        aHelper.MMManager.SaveIntoDatabase();
                    }
                }

                // The second source is keyed by class settings name instead of class name and is
                // read through Cntx.ModelSource.
                accelXmlObj = Cntx.ModelSource.ViewManager.XmlObjects.FindByName("AcceleratorClassSettingsPropertyGroupMigration");
                if (accelXmlObj != null)
                {
                    bool classSettingsChanged = false;
                    // Records use the same line splitting and four-field layout as above, with the
                    // first field naming class settings.
                    string[] dataRows = accelXmlObj.XmlDef.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    string delimiter = "|";
                    for (int i = 0; i < dataRows.Count(); i++)
                    {
                        string dr = dataRows[i];
                        AlfaStrArray dataArray = new AlfaStrArray(dr, delimiter);
                        if (dataArray.Count == 4)
                        {
                            string clsSetName = dataArray[0];
                            string aPropName = dataArray[1];
                            string migrationAction = dataArray[2];
                            string migrationData = dataArray[3];
                            if (!string.IsNullOrEmpty(migrationData))
                            {
                                AlfaStrArray propGroups = new AlfaStrArray(migrationData, ",");
                                // Class settings are found by name; then the class they belong to
                                // and the property in that class must exist, or a warning row is
                                // written.
                                AlfaClassSettings cs = Cntx.ModelSource.ViewManager.ClassSettingsArray.FindByName(clsSetName);
                                if (cs == null)
                                {
                                    warnings.AddEmptyRow();
                                    warnings.PutValue(warnings.Count - 1, "Step", "Migrate Property Group from Class Setting Properties.");
                                    warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Class Settings '{0}' not found.", clsSetName));
                                    warnings.PutValue(warnings.Count - 1, "Processesed Data", dr);
                                    continue;
                                }
                                AlfaClass cls = Cntx.ModelSource.FindClassByName(cs.ClassName);
                                if (cls == null)
                                {
                                    warnings.AddEmptyRow();
                                    warnings.PutValue(warnings.Count - 1, "Step", "Migrate Property Group from Class Setting Properties.");
                                    warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Class '{0}' not found.", cs.ClassName));
                                    warnings.PutValue(warnings.Count - 1, "Processesed Data", dr);
                                    continue;
                                }
                                // Unlike the first block, the property is matched with a name
                                // predicate on GlobalProperties.
                                AlfaProperty prop = cls.GlobalProperties.Find(p => p.Name == aPropName);
                                if (prop == null)
                                {
                                    warnings.AddEmptyRow();
                                    warnings.PutValue(warnings.Count - 1, "Step", "Migrate Property Group from Class Setting Properties.");
                                    warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Property '{0}' not found.", cs.ClassName + "." + aPropName));
                                    warnings.PutValue(warnings.Count - 1, "Processesed Data", dr);
                                    continue;
                                }
                                // The class settings may not yet have an entry for this property;
                                // then the comparison below starts from an empty group list.
                                var clsSettingsProp = cs.Properties.Find(p => p.PropName == aPropName);
                                AlfaStrArray clssSettingsPropGroups = new AlfaStrArray();
                                if (clsSettingsProp != null)
                                {
                                    clssSettingsPropGroups = clsSettingsProp.Group;
                                }
                                // skip if property group from Property Settings is the same as the one on the configuration data from the excel file
                                if (clssSettingsPropGroups.ToString() != propGroups.ToString())
                                {
                                    if (clsSettingsProp == null)
                                    {
                                        // A property settings entry is created only when groups
                                        // will be written. It copies the class's current access
                                        // right for the property so the new entry does not change
                                        // access.
                                        clsSettingsProp = new AlfaClassPropSettings();
                                        clsSettingsProp.PropName = aPropName;
                                        clsSettingsProp.ClassName = cs.ClassName;
                                        clsSettingsProp.AccessRight = cls.GetPropAccessRight(prop.Name);
                                        cs.Properties.Add(clsSettingsProp);
                                    }
                                    for (int pg = 0; pg < propGroups.Count(); pg++)
                                    {
                                        string propGroup = propGroups[pg];
                                        if (!clsSettingsProp.Group.Contains(propGroup))
                                        {
                                            clsSettingsProp.Group.Add(propGroup);
                                            cs.Changed = true;
                                            // cs.Changed marks the single class settings, while
                                            // classSettingsChanged decides whether the view
                                            // manager is saved below.
                                            classSettingsChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A single save covers all class settings changed by the second source.
                    if (classSettingsChanged)
                    {
                        Cntx.ModelSource.ViewManager.SaveIntoDatabase();
                    }
                }
                // Warnings from both sources go to the tracer's UpdateErrors as one data set, and
                // only when at least one row exists.
                if (warnings.Count > 0)
                {
                    aHelper.DesignManager.Tracer.UpdateErrors.Add(warnings);
                }
            }
            catch (Exception x)
            {
                // An exception ends the step with a log warning that holds only the message. Saves
                // already done by the first block stay in effect.
                aHelper.DesignManager.Tracer.WriteLogWarning(string.Format("Error migrating property groups: '{0}'", x.Message));
            }
        }

        #endregion Property Group Configuration
        #region Merge Icons

        /// <summary>
        /// Takes over the pictures of the standard class settings into the corresponding private class settings
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateAcceleratorIcons(AlfaMMDesignHelper aHelper)
        {
            try
            {
                bool classSettingsChanged = false;
                // All icons are loaded once so that every class settings entry can be checked
                // against the same list.
                AlfaIconArray icons = aHelper.MS.IconManager.GetAllIcons();
                AlfaModelSource ms = aHelper.MS;
                AlfaDataSet warnings = new AlfaDataSet();
                warnings.AddColumn("Step", AlfaValueType.String, false);
                warnings.AddColumn("Warning", AlfaValueType.String, false);
                warnings.CreateDefaultInfo();
                warnings.Name = "AcceleratorIconMigrationWarnings";
                warnings.Caption = "Icon Migration Warnings";

                // The step copies pictures from Standard class settings to Private class settings
                // of the same class and stereotype.
                AlfaClassSettingsArray clsSetArray = ms.ViewManager.ClassSettingsArray;
                foreach (AlfaClassSettings cs in clsSetArray)
                {
                    // Only private class settings receive pictures; standard and other
                    // accessibilities are never changed.
                    if (cs.Accessibility == AlfaAccessibility.Private)
                    {
                        // The standard counterpart is the first entry with Standard accessibility
                        // and the same ClassNameAndStereotype.
                        AlfaClassSettings standardCS = clsSetArray.Find(c => c.Accessibility == AlfaAccessibility.Standard && c.ClassNameAndStereotype == cs.ClassNameAndStereotype);
                        if (standardCS != null)
                        {
                            // When both pictures are already equal, nothing is written and no
                            // warning is raised.
                            if (cs.Picture != standardCS.Picture)
                            {
                                // A non-empty standard picture that matches no icon name is
                                // reported and not copied. An empty standard picture passes this
                                // test, so the private settings' picture is set to empty.
                                if (!string.IsNullOrEmpty(standardCS.Picture) && icons.Find(i => i.Name == standardCS.Picture) == null)
                                {
                                    warnings.AddEmptyRow();
                                    warnings.PutValue(warnings.Count - 1, "Step", "Merge Icons.");
                                    warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Icon '{0}' not found. The Class Settings '{1}' picture will not be udpated.", standardCS.Picture, cs.Name));
                                    // The continue moves to the next class settings entry; the
                                    // picture of this one is left as it was.
                                    continue;
                                }
                                else
                                {
                                    // The private settings take the standard picture name and are
                                    // flagged so the save below includes them.
                                    cs.Picture = standardCS.Picture;
                                    cs.Changed = true;
                                    classSettingsChanged = true;
                                }
                            }
                        }
                        else
                        {
                            // A private class settings entry without a standard counterpart is
                            // reported with its own name and its class-and-stereotype key.
                            warnings.AddEmptyRow();
                            warnings.PutValue(warnings.Count - 1, "Step", "Merge Icons.");
                            warnings.PutValue(warnings.Count - 1, "Warning", string.Format("Processing Class Setting '{0}'. Standard Class Settings not found for '{1}'.", cs.Name, cs.ClassNameAndStereotype));
                            continue;
                        }
                    }
                }
                // The view manager is saved only when at least one picture changed.
                if (classSettingsChanged)
                {
                    Cntx.ModelSource.ViewManager.SaveIntoDatabase();
                }
                // Warnings reach the tracer only when at least one row was written.
                if (warnings.Count > 0)
                {
                    aHelper.DesignManager.Tracer.UpdateErrors.Add(warnings);
                }
            }
            catch (Exception x)
            {
                // Any exception ends the step with a logged warning; pictures already assigned in
                // memory are not saved.
                aHelper.DesignManager.Tracer.WriteLogWarning(string.Format("Error merging icons: '{0}'", x.Message));
            }
        }

        #endregion Migrate Icons
        #region Content Area migration

        /// <summary>
        /// Updates standard ObjectViews (with name ending with "_ContentArea") to ContentAreas
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void UpdateStandardObjectViewsAndContentAreas(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            // The loop walks a copy of the object view list, so renaming views and calling
            // ChangeObject do not act on the collection being enumerated.
            List<AlfaObjectViewDef> ovDefsList = new List<AlfaObjectViewDef>();
            ovDefsList.AddRange(vm.ObjectViews);
            foreach (AlfaObjectViewDef ovDef in ovDefsList)
            {
                // A name that has already been renamed ends in "_ContentArea_Standard" and no
                // longer ends with "_ContentArea", so running the step again renames nothing
                // twice.
                if (ovDef.Name.EndsWith("_ContentArea"))
                {
                    // save the class Setting loockup
                    List<AlfaClassSettings> cs = Cntx.ModelSource.ViewManager.ClassSettingsArray.FindAll(cs => cs.ObjectView == ovDef.Name);

                    // update object view name
                    ovDef.Name = ovDef.Name.Replace("_ContentArea", "_ContentArea_Standard");
                    // Replace changes every occurrence of the suffix text; for example,
                    // "Order_ContentArea" becomes "Order_ContentArea_Standard".
                    vm.ChangeObject(ovDef);

                    // update classSettings
                    foreach (AlfaClassSettings csDef in cs)
                    {
                        // Each class settings entry that pointed at the old name is redirected to
                        // the renamed view and marked changed.
                        csDef.ObjectView = ovDef.Name;
                        Cntx.ModelSource.ViewManager.ChangeObject(csDef);
                    }
                }
            }
            // One save writes both the renamed views and the redirected class settings.
            vm.SaveIntoDatabase();
        }

        /// <summary>
        /// Converts customer ObjectViews to ContentAreas
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void Convert_CustomerObjectViewsToContentAreas(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            List<AlfaObjectViewDef> ovDefsList = new List<AlfaObjectViewDef>();
            // A snapshot is iterated because ConvertObjectViewToContentArea adds new definitions
            // to vm.ObjectViews during the loop.
            ovDefsList.AddRange(vm.ObjectViews);

            foreach (AlfaObjectViewDef oldDef in ovDefsList)
            {
                // Only public object views are converted here; private ones are handled only
                // through the class settings redirect below.
                if (oldDef.IsPublic)
                {
                    // Any view that has a top-level entry of type Cockpit is left unconverted.
                    bool hasCockpit = oldDef.Entries.Cast<AlfaViewEntry>().Where(en => en.Type == AlfaViewEntry.Types.Cockpit).Any();
                    if (!hasCockpit)
                    {
                        ConvertObjectViewToContentArea(oldDef);
                    }
                }
            }

            // update object views for cs
            foreach (AlfaObjectViewDef stndOV in Cntx.ModelSource.ViewManager.ObjectViews.FindAll(ov => ov.IsPrivate))
            {
                // Public class settings that point at a private view get a name made by replacing
                // "_ObjectView" with "_ContentArea_Standard". For example, "Order_ObjectView"
                // becomes "Order_ContentArea_Standard"; a name without "_ObjectView" stays the
                // same.
                List<AlfaClassSettings> cs = Cntx.ModelSource.ViewManager.ClassSettingsArray.FindAll(cs => cs.IsPublic && cs.ObjectView == stndOV.Name);
                foreach (AlfaClassSettings csDef in cs)
                {
                    csDef.ObjectView = stndOV.Name.Replace("_ObjectView", "_ContentArea_Standard");
                    Cntx.ModelSource.ViewManager.ChangeObject(csDef);
                }
            }
            // A single save writes the new content areas, the updated source views and every
            // redirected class settings entry.
            vm.SaveIntoDatabase();
        }

        /// <summary>
        /// Builds a V110 copy of the object view under a content-area name and registers it. It
        /// rebuilds the copy's entries from the old view's entries and cockpit controls, adds a
        /// Basic Data and Description block to the overview page, and points class settings at the
        /// new name. A presentation manager is created only when a data workbench embedded in a
        /// cockpit needs one; the finally block disposes it again.
        /// </summary>
        private void ConvertObjectViewToContentArea(AlfaObjectViewDef oldDef)
        {
            // These locals are declared outside the try block so that the finally block can
            // dispose a presentation manager only when this call created it.
            bool presentationManagerCreated = false;
            AlfaPresentationManager pManager = null;
            try
            {

                var vm = Cntx.ModelSource.ViewManager;
                // The source view is raised to V110 as well as the copy; it is marked changed
                // further down only when the copy is actually added.
                oldDef.Version = AlfaObjectViewDef.Versions.V110;
                AlfaObjectViewDef newDef = new AlfaObjectViewDef(oldDef);
                newDef.Version = AlfaObjectViewDef.Versions.V110;
                newDef.Profile = oldDef.Profile;
                // Example names: "Order_ObjectView" becomes "Order_ContentArea", and "Tasks"
                // becomes "Tasks_ContentArea". GetUniqueName then returns a name that is not yet
                // used.
                if (oldDef.Name.Contains("ObjectView"))
                {
                    newDef.Name = vm.ObjectViews.GetUniqueName(oldDef.Name.Replace("ObjectView", "ContentArea"));
                }
                else
                {
                    newDef.Name = vm.ObjectViews.GetUniqueName(oldDef.Name + "_ContentArea");
                }
                // A public source is regrouped under Customer Object Views, and the copy keeps
                // whatever group it was built with. A non-public source puts the copy under
                // Standard Content Areas and the original under Standard Object Views.
                if (oldDef.IsPublic)
                {
                    oldDef.Group = "Customer Object Views";
                }
                else
                {
                    newDef.Group = "Standard Content Areas";
                    oldDef.Group = "Standard Object Views";
                }
                // When a view with the chosen name already exists, the method returns before
                // adding the copy or redirecting any class settings.
                if (vm.ObjectViews.FindByName(newDef.Name) != null)
                {
                    return;
                }
                vm.ObjectViews.Add(newDef);
                vm.ChangeObject(oldDef);
                // Entries and cockpits are emptied so that the copy holds only what the loops
                // below build.
                newDef.Entries.Clear();
                newDef.Cockpits.Clear();
                // Holds the overview page; it is created on demand by GetOverviewPage, or set
                // below to the first converted cockpit.
                AlfaViewEntry _overviewPage = null;
                // Returns the overview page. When no cockpit produced one, it appends a new
                // "Overview" cockpit entry after all the entries built so far.
                AlfaViewEntry GetOverviewPage()
                {
                    if (_overviewPage == null)
                    {
                        _overviewPage = new AlfaViewEntry()
                        {
                            Type = AlfaViewEntry.Types.Cockpit,
                            Accessibility = newDef.Accessibility,
                            Name = "Overview",
                            Caption = "Overview",
                        };
                        newDef.Entries.Add(_overviewPage);
                    }
                    return _overviewPage;
                }

                // take over the entries of the object view
                foreach (AlfaViewEntry oldEntry in oldDef.Entries)
                {
                    // The old caption is used only for error placeholders; converted entries keep
                    // the captions of their copies or views.
                    string entryCaption = oldEntry.Caption;
                    // Only Workspace, DataWorkbench, GraphicView and Report entries are carried
                    // over; entries of any other type are dropped from the copy.
                    switch (oldEntry.Type)
                    {
                        // Workspace entries are copied unchanged except for accessibility, which
                        // follows the new definition.
                        case AlfaViewEntry.Types.Workspace:
                            {
                                AlfaViewEntry wsEntry = new AlfaViewEntry(oldEntry);
                                wsEntry.Accessibility = newDef.Accessibility;
                                newDef.Entries.Add(wsEntry);
                                break;
                            }
                        case AlfaViewEntry.Types.DataWorkbench:
                            {
                                // When the data workbench named by the entry does not exist, a
                                // placeholder error entry takes its place.
                                AlfaCore.DataWorkbench.DataWorkbenchDef entryDwDef = Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(oldEntry.Name);
                                if (entryDwDef == null)
                                {
                                    newDef.Entries.Add(CreateErrorItem(entryCaption, oldDef));
                                }
                                else
                                {
                                    // The view definition is built only to read its width for the
                                    // grid size of the entry.
                                    AlfaViewDef dwViewDef = new AlfaDataWorkbench(Cntx.ModelSource, entryDwDef).CreateViewDef();
                                    AlfaViewEntry dwEntry = new AlfaViewEntry(oldEntry);
                                    dwEntry.Accessibility = newDef.Accessibility;
                                    newDef.Entries.Add(dwEntry);
                                    // The entry width is 6 when the view is narrower than 700 and
                                    // 12 otherwise, with a fixed height of 6. For example, width
                                    // 650 gives 6 and width 700 gives 12.
                                    dwEntry.Width = dwViewDef.Width < 700 ? 6 : 12;
                                    dwEntry.Height = 6;
                                }
                                break;
                            }
                        case AlfaViewEntry.Types.GraphicView:
                            {
                                // Graphic views follow the same pattern: a missing definition
                                // gives an error item, and an existing one gives a copied entry
                                // sized by width.
                                AlfaViewDef gvDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(oldEntry.Name);
                                if (gvDef == null)
                                {
                                    newDef.Entries.Add(CreateErrorItem(entryCaption, oldDef));
                                }
                                else
                                {
                                    AlfaViewEntry gvEntry = new AlfaViewEntry(oldEntry);
                                    gvEntry.Accessibility = newDef.Accessibility;
                                    newDef.Entries.Add(gvEntry);
                                    gvEntry.Width = gvDef.Width < 700 ? 6 : 12;
                                    gvEntry.Height = 6;
                                }
                                break;
                            }
                        case AlfaViewEntry.Types.Report:
                            {
                                AlfaReport entryReport = Cntx.ModelSource.ReportManager.GetReport(oldEntry.Name);
                                // A report that is missing, not Active, or set to ExecuteOffline
                                // is replaced by an error item.
                                if (entryReport == null || entryReport.State != AlfaReport.States.Active || entryReport.ExecuteOffline)
                                {
                                    newDef.Entries.Add(CreateErrorItem(entryCaption, oldDef));
                                }
                                else
                                {
                                    // The report's temporary view supplies the name, caption,
                                    // accessibility, visibility and width of the new entry, so the
                                    // old entry's own fields are not used.
                                    AlfaViewDef reportViewDef = entryReport.CreateTmpView(Cntx.ModelSource);
                                    if (reportViewDef == null)
                                    {
                                        newDef.Entries.Add(CreateErrorItem(entryCaption, oldDef));
                                    }
                                    else
                                    {
                                        var reportEntry = new AlfaViewEntry()
                                        {
                                            Type = AlfaViewEntry.Types.Report,
                                            Name = reportViewDef.Name,
                                            Caption = reportViewDef.Caption,
                                            Accessibility = reportViewDef.Accessibility,
                                            Visibility = reportViewDef.Visibility,
                                            Width = reportViewDef.Width < 700 ? 6 : 12,
                                            Height = 6,
                                        };
                                        newDef.Entries.Add(reportEntry);
                                    }
                                }
                                break;
                            }
                    }
                }

                // Anchor captions are shared across all cockpits of this view and keyed by control
                // Source. A later cockpit overwrites an earlier anchor with the same Source, and
                // anchors from earlier cockpits still apply to later ones.
                Dictionary<string, AlfaControlDef> captionAnchors = new Dictionary<string, AlfaControlDef>();

                foreach (AlfaObjectCockpitDef cockpitDef in oldDef.Cockpits)
                {
                    // Each old cockpit becomes a top-level Cockpit entry that keeps its name,
                    // caption and visibility conditions and takes the new definition's
                    // accessibility and visibility.
                    AlfaViewEntry ve = new AlfaViewEntry()
                    {
                        Type = AlfaViewEntry.Types.Cockpit,
                        Name = cockpitDef.Name,
                        Caption = cockpitDef.Caption,
                        Accessibility = newDef.Accessibility,
                        Visibility = newDef.Visibility
                    };
                    ve.VisibilityConditions.AddRange(cockpitDef.VisibilityConditions);
                    newDef.Entries.Add(ve);
                    // The first converted cockpit becomes the overview page, so GetOverviewPage
                    // later returns it instead of creating an "Overview" entry.
                    if (_overviewPage == null)
                    {
                        _overviewPage = ve;
                    }
                    // Anchor static texts are collected before the view controls of the same
                    // cockpit, so their captions are available when the view controls are handled.
                    foreach (AlfaControlDef c in cockpitDef.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "StaticText" && c.SubType == "Anchor").ToArray())
                    {
                        if (!string.IsNullOrEmpty(c.Source))
                        {
                            captionAnchors[c.Source] = c;
                        }
                    }
                    // Each embedded view control becomes a sub-entry of the cockpit entry, or, on
                    // failure, an error item at the top level of the new definition.
                    foreach (AlfaControlDef c in cockpitDef.ViewDef.GetAllControls().Cast<AlfaControlDef>().Where(c => c.Type == "Presentation" && c.SubType == "View").ToArray())
                    {
                        // The link is passed by reference to ParseViewLink, which returns the view
                        // type; afterwards the link variable is used as the view or report name in
                        // the lookups.
                        string link = c.Source;

                        AlfaControlDef caCtrlDef = captionAnchors.ContainsKey(c.Source) ? captionAnchors[c.Source] : null;
                        // The anchor's caption is preferred over the control's own. It is only
                        // used for error items, because successful entries take the caption of the
                        // resolved view.
                        string caption = caCtrlDef != null ? caCtrlDef.Caption : c.Caption;
                        AlfaViewDef viewDef = null;
                        switch (AlfaObjectDef.ParseViewLink(ref link))
                        {
                            case AlfaViewType.GraphicView:
                                viewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(link);
                                if (viewDef == null)
                                {
                                    // Error items for embedded views are added to the top-level
                                    // entries, not under the cockpit.
                                    newDef.Entries.Add(CreateErrorItem(caption, oldDef));
                                }
                                else
                                {
                                    var embViewEntry = new AlfaViewEntry()
                                    {
                                        Type = AlfaViewEntry.Types.GraphicView,
                                        Name = viewDef.Name,
                                        Caption = viewDef.Caption,
                                        Accessibility = viewDef.Accessibility,
                                        Visibility = viewDef.Visibility,
                                        Width = viewDef.Width < 700 ? 6 : 12,
                                        Height = 6,
                                    };
                                    embViewEntry.VisibilityConditions.AddRange(c.VisibilityConditions);
                                    ve.SubEntries.Add(embViewEntry);
                                }
                                break;
                            case AlfaViewType.Cockpit:
                                // A cockpit embedded in a cockpit cannot be expressed as a
                                // sub-entry and always becomes an error item.
                                newDef.Entries.Add(CreateErrorItem(caption, oldDef));
                                break;
                            case AlfaViewType.Report:
                                AlfaReport report = Cntx.ModelSource.ReportManager.GetReport(link);
                                // The report check matches the one for top-level report entries:
                                // missing, inactive or offline reports give an error item.
                                if (report == null || report.State != AlfaReport.States.Active || report.ExecuteOffline)
                                {
                                    newDef.Entries.Add(CreateErrorItem(caption, oldDef));
                                }
                                else
                                {
                                    viewDef = report.CreateTmpView(Cntx.ModelSource);
                                    // When no temporary view can be built, continue moves to the
                                    // next view control and neither a sub-entry nor an error item
                                    // is added.
                                    if (viewDef == null) continue;
                                    // The temporary view is renamed through
                                    // GetReportNameFromViewName before its name is copied into the
                                    // sub-entry.
                                    viewDef.Name = AlfaReport.GetReportNameFromViewName(report.Name);
                                    var embViewEntry = new AlfaViewEntry()
                                    {
                                        Type = AlfaViewEntry.Types.Report,
                                        Name = viewDef.Name,
                                        Caption = viewDef.Caption,
                                        Accessibility = viewDef.Accessibility,
                                        Visibility = viewDef.Visibility ,
                                        Width = viewDef.Width < 700 ? 6 : 12,
                                        Height = 6,
                                    };
                                    embViewEntry.VisibilityConditions.AddRange(c.VisibilityConditions);
                                    ve.SubEntries.Add(embViewEntry);
                                }
                                break;
                            case AlfaViewType.DataWorkbench:
                                AlfaCore.DataWorkbench.DataWorkbenchDef dwdef = Cntx.ModelSource.DataWorkbenchManager.GetDataWorkbench(link);
                                if (dwdef == null)
                                {
                                    newDef.Entries.Add(CreateErrorItem(caption, oldDef));
                                }
                                else
                                {
                                    // A presentation manager is looked up or created before
                                    // CreateViewDef is called for a data workbench. One is created
                                    // only when the accessor has none; then it is registered with
                                    // the accessor and flagged for disposal.
                                    if (pManager == null)
                                    {
                                        IAlfaPresentationManagerAccessor pmAccessor = (IAlfaPresentationManagerAccessor)Cntx.ModelSource.ServiceProvider.GetRequiredService(typeof(IAlfaPresentationManagerAccessor));
                                        if (pmAccessor.PresentationManager == null)
                                        {
                                            IBriritorLoggerFactory loggerFactory = (IBriritorLoggerFactory)Cntx.ModelSource.ServiceProvider.GetRequiredService(typeof(IBriritorLoggerFactory));
                                            AlfaPresentationApp pApp = (AlfaPresentationApp)Cntx.ModelSource.PresentationApp;
                                            pManager = new AlfaPresentationManager(Cntx.ModelSource, pApp, null, loggerFactory);
                                            pmAccessor.PresentationManager = pManager;
                                            // Only a manager created here is flagged, so the
                                            // finally block never disposes one that was already
                                            // present.
                                            presentationManagerCreated = true;
                                        }
                                    }

                                    // As with top-level data workbench entries, the view
                                    // definition supplies the fields and the width for the
                                    // sub-entry.
                                    viewDef = new AlfaDataWorkbench(Cntx.ModelSource, dwdef).CreateViewDef();
                                    var embViewEntry = new AlfaViewEntry()
                                    {
                                        Type = AlfaViewEntry.Types.DataWorkbench,
                                        Name = viewDef.Name,
                                        Caption = viewDef.Caption,
                                        Accessibility = viewDef.Accessibility,
                                        Visibility = viewDef.Visibility ,
                                        Width = viewDef.Width < 700 ? 6 : 12,
                                        Height = 6,
                                    };
                                    embViewEntry.VisibilityConditions.AddRange(c.VisibilityConditions);
                                    ve.SubEntries.Add(embViewEntry);
                                }
                                break;
                            // Guide pages, content areas, None and any other view type are skipped
                            // without an entry or error item.
                            case AlfaViewType.GuidePage:
                                break;
                            case AlfaViewType.ContentArea:
                                break;
                            case AlfaViewType.None:
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Basic Data is inserted at position 0 after Description, so the overview page
                // ends with Basic Data first, then Description, then its earlier sub-entries.
                var descCockp = new AlfaViewEntry()
                        {
                            Type = AlfaViewEntry.Types.PropertyGroup,
                            Accessibility = newDef.Accessibility,
                            Name = "Description",
                            Caption = "Description",
                        };
                // This call creates an "Overview" page when the old view had no cockpits.
                GetOverviewPage().SubEntries.Insert(0, descCockp);
                var bdCockp = new AlfaViewEntry()
                        {
                            Type = AlfaViewEntry.Types.PropertyGroup,
                            Accessibility = newDef.Accessibility,
                            Name = "Basic Data",
                            Caption = "Basic Data",
                        };
                GetOverviewPage().SubEntries.Insert(0, bdCockp);

                // Class settings that pointed at the old view are redirected to the new content
                // area and marked changed; the caller saves them.
                foreach (AlfaClassSettings csDef in Cntx.ModelSource.ViewManager.ClassSettingsArray.FindAll(cs => cs.ObjectView == oldDef.Name))
                {
                    csDef.ObjectView = newDef.Name;
                    Cntx.ModelSource.ViewManager.ChangeObject(csDef);
                }
            }
            finally
            {
                // Runs even when the conversion throws. It disposes only a manager this call
                // created and clears the accessor so no disposed manager stays registered.
                if(presentationManagerCreated && pManager != null)
                {
                    pManager.Dispose();
                    IAlfaPresentationManagerAccessor pmAccessor = (IAlfaPresentationManagerAccessor)Cntx.ModelSource.ServiceProvider.GetRequiredService(typeof(IAlfaPresentationManagerAccessor));
                    pmAccessor.PresentationManager = null;
                }
            }
        }

        /// <summary>
        /// Builds a 6 by 6 placeholder GraphicView entry named "error_view_def" with the errMsg
        /// caption. Accessibility and visibility come from the owner, which is the old object view
        /// when called from the conversion.
        /// </summary>
        private AlfaViewEntry CreateErrorItem(string aCaption, IAlfaDesignLightInfo anOwner)
        {
            AlfaViewEntry viewEntry = new AlfaViewEntry
            {
                Type = AlfaViewEntry.Types.GraphicView,
                Name = "error_view_def",
                Caption = errMsg,
                Accessibility = anOwner.Accessibility,
                Visibility = anOwner.Visibility,
                Width = 6,
                Height = 6
            };
            return viewEntry;
        }

        #endregion Content Area migration
        #region View Scheme Migration

        /// <summary>
        /// Allows to rescan all the embedded references for the class settings
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void CreateViewSchemeClassSettings(AlfaMMDesignHelper aHelper)
        {
            // Gives each view scheme its own private copy of the global class settings and points
            // the scheme's global class customization at that copy.
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            Cntx.ModelSource.GetAllClassNames(true, true, false, false).Sort();
            foreach (AlfaViewScheme vsDef in vm.ViewSchemes)
            {
                // The default global class settings are fetched once per scheme; they serve only
                // as the template when a copy has to be created.
                AlfaClassSettings defaultCs = vm.GetDefaultClassSettings("ALFA_GLOBAL_CLASS_SETTINGS");
                // For example, a scheme named "Sales" gives class settings named
                // "ALFA_GLOBAL_CLASS_SETTINGS_Sales".
                string vsClassSetName = "ALFA_GLOBAL_CLASS_SETTINGS_" + vsDef.Name;
                AlfaClassSettings vsSet = vm.ClassSettingsArray.FindByName(vsClassSetName);
                // An existing set with that name is reused, so a second run creates no duplicate.
                // Without a default to copy from, a new empty set is used.
                if (vsSet == null)
                {
                    if (defaultCs != null)
                    {
                        vsSet = new AlfaClassSettings(defaultCs);
                    }
                    else
                    {
                        vsSet = new AlfaClassSettings();
                    }
                    vsSet.ClassName = "ALFA_GLOBAL_CLASS_SETTINGS";
                    vsSet.Name = vsClassSetName;
                    // The copy is private and not the default, so it does not replace the default
                    // global settings.
                    vsSet.Accessibility = AlfaAccessibility.Private;
                    vsSet.IsDefault = false;
                    vm.ClassSettingsArray.Add(vsSet);
                }
                // The scheme is relinked on every run, whether the set was just created or already
                // existed.
                vsDef.UpdateClassSettings("ALFA_GLOBAL_CLASS_SETTINGS", vsClassSetName);
                vm.ChangeObject(vsDef);
            }
            // One save writes the new class settings and all updated schemes.
            vm.SaveIntoDatabase();
        }

        /// <summary>
        /// Migrates the configuration records from View Schemes to Class Settings. 
        /// Excluded classes -> Class Settings
        /// Excluded presentation buttons -> Class Settings
        /// Excluded object view cockpits -> Class Settings
        /// View scheme workspaces -> Class Settings
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateViewSchemes(AlfaMMDesignHelper aHelper)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            // Defaults are rescanned first so that the GetDefaultClassSettings calls below see the
            // current default for each class.
            vm.ClassSettingsArray.RescanDefault();
            foreach (AlfaViewScheme vs in vm.ViewSchemes)
            {
                // Only public schemes are migrated; each becomes the solution's current view
                // scheme while it is processed, and the last public one stays current afterwards.
                if (vs.IsPublic)
                {
                    Cntx.ModelSource.Solution.CurrentViewScheme = vs;

                    // dictionary with class names and associated class settings
                    // is used to return the class settings from the dictionary 
                    // the vs custom settings is not yet inserted in the database hence we should not reselect it from the database
                    Dictionary<string, AlfaClassSettings> vsClassSettings = new Dictionary<string, AlfaClassSettings>();
                    AlfaClassSettings vsGlobalSettings = null;
                    // The scheme's own global customization is preferred; when it is missing or
                    // resolves to nothing, the default global class settings are used as the
                    // fallback target.
                    AlfaClassCstm globalClsCstm = vs.GetClassCustomization("ALFA_GLOBAL_CLASS_SETTINGS");
                    if (globalClsCstm != null)
                    {
                        vsGlobalSettings = vm.GetClassSettings(globalClsCstm);
                    }
                    if (vsGlobalSettings == null)
                    {
                        vsGlobalSettings = vm.GetDefaultClassSettings("ALFA_GLOBAL_CLASS_SETTINGS");
                    }
                    vm.ChangeObject(vs);

                    // Every class customization still flagged IsExcluded_1015 gets a private class
                    // settings entry that marks the class as excluded.
                    foreach (AlfaClassCstm clsCstm in vs.Classes.GetAsArray())
                    {
                        if (clsCstm.IsExcluded_1015)
                        {
                            MigrateClassConfig(vm, vs, clsCstm);
                        }
                    }

                    // Each item goes to the migrator for its type, and only the first matching
                    // branch runs. The thresholds differ: presentation items below 11072, object
                    // view items below 11071, and report, view and workspace items below 11080.
                    foreach (AlfaViewSchemeItem vsItem in vs.Items.GetAsArray())
                    {
                        if (vsItem is AlfaPresObjectCstm poCstm)
                        {
                            // Worked example: with CustomProdVersion 11075, presentation and
                            // object view items are skipped while report, view and workspace items
                            // are still migrated.
                            if ((int)EntryPoint.CustomProdVersion < 11072)
                            {
                                MigratePresentationConfig(vm, vs, vsClassSettings, vsGlobalSettings, poCstm);
                            }
                        }
                        else if (vsItem is AlfaObjectViewCstm ovCstm)
                        {
                            if ((int)EntryPoint.CustomProdVersion < 11071)
                            {
                                MigrateObjectViewConfig(vm, vs, vsClassSettings, vsGlobalSettings, ovCstm);
                            }
                        }
                        else if (vsItem is AlfaReportCstm repoCstm)
                        {
                            if ((int)EntryPoint.CustomProdVersion < 11080)
                            {
                                MigrateReportConfig(vm, vs, vsClassSettings, vsGlobalSettings, repoCstm);
                            }
                        }
                        else if (vsItem is AlfaViewCstm viewCstm)
                        {
                            if ((int)EntryPoint.CustomProdVersion < 11080)
                            {
                                MigrateViewConfig(vm, vs, vsClassSettings, vsGlobalSettings, viewCstm);
                            }
                        }
                        else if (vsItem is AlfaWorkspaceCstm wsCstm)
                        {
                            if ((int)EntryPoint.CustomProdVersion < 11080)
                            {
                                MigrateWorkspaceConfig(vm, vs, vsClassSettings, vsGlobalSettings, wsCstm);
                            }
                        }
                    }
                }
            }
            // A single save writes all class settings and schemes changed for every public scheme.
            vm.SaveIntoDatabase();
        }

        private void MigrateClassConfig(AlfaViewManager vm, AlfaViewScheme vs, AlfaClassCstm clsCstm)
        {
            // For example, a customization named "Order:Urgent" leads to a class settings entry
            // named "Order:Urgent_Excluded".
            string name = clsCstm.Name + "_Excluded";
            // An entry that already exists for the class under this name is reused, so a second
            // run adds no new entry.
            AlfaClassSettings clsSetter = vm.GetClassSettings(clsCstm.Name, name);
            if (clsSetter == null)
            {
                (string clsName, string stName) = AlfaClass.ParseClassName(clsCstm.Name);
                if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(clsName))
                    return;//name means to define settings for default or global profile, no override is needed
                clsSetter = new AlfaClassSettings
                {
                    Name = name,
                    Accessibility = AlfaAccessibility.Private,
                    ClassName = clsName,
                    Stereotype = stName
                };
                // The new private entry carries the exclusion flag, so the exclusion now lives in
                // class settings.
                clsSetter.IsExlcuded = true;

                vm.ClassSettingsArray.Add(clsSetter);
            }
            // The class customization is pointed at the excluded settings by name, and the scheme
            // is marked changed.
            clsCstm.ClassSettings = clsSetter.Name;
            vm.ChangeObject(vs);
        }

        private void MigratePresentationConfig(AlfaViewManager vm, AlfaViewScheme vs, Dictionary<string, AlfaClassSettings> vsClassSettings, AlfaClassSettings globalClsSet, AlfaPresObjectCstm poCstm)
        {
            // A presentation customization with neither excluded controls nor selectors has
            // nothing to migrate.
            if (poCstm.ExcludedControls.Count == 0 && poCstm.Selectors.Count == 0)
                return;

            // The customization name is a colon path such as
            // "Order_ObjectView:OrderList:Order:Urgent" (object view, presentation, class,
            // stereotype), or just a presentation name.
            AlfaStrArray namePathArray = new AlfaStrArray(poCstm.Name, ':');
            //only the root presentation or objectview:presentation might be customized
            if (namePathArray.Count == 0)
                return;

            string objName = "";
            string clsName = "";
            string stName = "";
            string ownerName = "";
            string ownerType = "";
            AlfaClassSettings globalCS;
            // The two-part form applies only when the second segment names an existing
            // presentation. For the example path this gives objName OrderList, clsName Order,
            // stName Urgent and owner type ContentArea.
            if (namePathArray.Count > 1 && vm.Presentations.FindByName(namePathArray[1]) != null)
            {
                AlfaObjectViewDef ovDef = vm.ObjectViews.FindByName(namePathArray[0]);
                if (ovDef != null)
                {
                    objName = namePathArray[1];
                    if (namePathArray.Count > 2)
                    {
                        clsName = namePathArray[2];
                    }

                    if (namePathArray.Count > 3)
                    {
                        stName = namePathArray[3];
                    }
                    ownerName = namePathArray[0];
                    ownerType = "ContentArea";
                    // Without a class in the path, the object view's class is used when it has
                    // one.
                    if (clsName == "" && ovDef.ClassName.IsDefined())
                    {
                        clsName = ovDef.ClassName;
                    }

                    // The owner name follows the same renaming as the conversions. A private
                    // "Order_ObjectView" becomes "Order_ContentArea_Standard"; a public
                    // "Order_ObjectView" becomes "Order_ContentArea", and "Tasks" becomes
                    // "Tasks_ContentArea".
                    if (ovDef.IsPrivate)
                    {
                        if (ownerName.EndsWith("ObjectView"))
                        {
                            ownerName = ownerName.Replace("_ObjectView", "_ContentArea_Standard");
                        }
                    }
                    else
                    {
                        if (ownerName.Contains("ObjectView"))
                        {
                            ownerName = ownerName.Replace("ObjectView", "ContentArea");
                        }
                        else
                        {
                            ownerName += "_ContentArea";
                        }
                    }
                }
            }
            else if (vm.Presentations.FindByName(namePathArray[0]) != null)
            {
                objName = namePathArray[0];
            }
            else
            {
                return;
            }

            // Resolves the class settings that receive the configuration; the class-specific copy
            // is preferred, and the global settings are the fallback.
            globalCS = GetClassSettingsForOverrideConfiguration(clsName, stName, vs, vsClassSettings, globalClsSet);
            if (globalCS == null)
                return;

            vm.ChangeObject(globalCS);

            // Each excluded control becomes button settings with NoAccess, keyed by control name,
            // owner type and owner name within the presentation's settings, which are created when
            // missing.
            foreach (string exclBtn in poCstm.ExcludedControls)
            {
                ClassPOSettings poch = globalCS.POSettings.Find(set => set.Name == objName);
                if (poch == null)
                {
                    poch = new ClassPOSettings
                    {
                        Name = objName
                    };
                    globalCS.POSettings.Add(poch);
                }
                // Matching on all three keys lets the same button carry different settings in
                // different content areas.
                ClassButtonSettings bs = poch.ButtonSettings.Find(set => (set.OperName == exclBtn && set.OwnerType == ownerType && set.OwnerName == ownerName));
                if (bs == null)
                {
                    bs = new ClassButtonSettings
                    {
                        OperName = exclBtn,
                        OwnerType = ownerType,
                        OwnerName = ownerName
                    };
                    poch.ButtonSettings.Add(bs);
                }
                bs.AccessRight = ButtonAccessRight.NoAccess;
                vm.ChangeObject(globalCS);
            }
            // Custom selectors use the same lookup-or-create path as excluded controls but set the
            // Selector instead of the access right.
            foreach (AlfaSelectorUsageCstm selCstm in poCstm.Selectors)
            {
                ClassPOSettings poch = globalCS.POSettings.Find(set => set.Name == objName);
                if (poch == null)
                {
                    poch = new ClassPOSettings
                    {
                        Name = objName
                    };
                    globalCS.POSettings.Add(poch);
                }
                ClassButtonSettings bs = poch.ButtonSettings.Find(set => (set.OperName == selCstm.Name && set.OwnerType == ownerType && set.OwnerName == ownerName));
                if (bs == null)
                {
                    bs = new ClassButtonSettings
                    {
                        OperName = selCstm.Name,
                        OwnerType = ownerType,
                        OwnerName = ownerName
                    };
                    poch.ButtonSettings.Add(bs);
                }
                bs.Selector = selCstm.CustomSelector;
                vm.ChangeObject(globalCS);
            }
        }

        private void MigrateObjectViewConfig(AlfaViewManager vm, AlfaViewScheme vs, Dictionary<string, AlfaClassSettings> vsClassSettings, AlfaClassSettings globalClsSet, AlfaObjectViewCstm ovCstm)
        {
            // The name is a colon path of object view, then optional class and stereotype; an
            // empty first segment or an unknown object view ends the method.
            AlfaStrArray pathArray = new AlfaStrArray(ovCstm.Name, ':');
            if (pathArray.Count == 0)
            {
                return;
            }
            string objName = pathArray[0];
            if (string.IsNullOrEmpty(objName))
            {
                return;
            }
            AlfaObjectViewDef ovDef = Cntx.ModelSource.ViewManager.GetObjectViewDef(objName);
            if (ovDef == null)
            {
                return;
            }

            // The object view name is mapped to its content area name with the same rules as the
            // presentation migration.
            if (ovDef.IsPrivate)
            {
                if (objName.EndsWith("ObjectView"))
                {
                    objName = objName.Replace("_ObjectView", "_ContentArea_Standard");
                }
            }
            else
            {
                if (objName.Contains("ObjectView"))
                {
                    objName = objName.Replace("ObjectView", "ContentArea");
                }
                else
                {
                    objName += "_ContentArea";
                }
            }

            //name is probably the customized view for the default profile
            string clsName = "";
            string stName = "";
            // With only a view name, the class comes from the object view, provided that class
            // exists; otherwise the global settings are targeted.
            if (pathArray.Count == 1)
            {
                AlfaClass cls = Cntx.FindClassByName(ovDef.ClassName);
                if (cls != null)
                {
                    clsName = cls.Name;
                }
            }
            if (pathArray.Count > 1)
            {
                clsName = pathArray[1];
            }
            if (pathArray.Count > 2)
            {
                stName = pathArray[2];
            }

            AlfaClassSettings vsSet = GetClassSettingsForOverrideConfiguration(clsName, stName, vs, vsClassSettings, globalClsSet);

            // When the target already has content area settings with this name, for example from
            // an earlier run, nothing is added.
            if (vsSet == null || vsSet.ContentAreas.Find(ca => ca.Name == objName) != null)
            {
                return;
            }

            var cntAreaSettings = new ClassContentAreaSettings
            {
                Name = objName
            };
            // Only workspace entries are migrated; customizations of other entry types are not
            // carried into the content area settings.
            foreach (AlfaViewEntryCstm entCstm in ovCstm.Entries)
            {
                if (entCstm.EntryType == AlfaViewEntry.Types.Workspace)
                {
                    var csWs = new ClassObjectViewWorkspaceSettings
                    {
                        Name = entCstm.Name,
                        Caption = entCstm.Caption,
                        AccessRight = entCstm.IsExcluded ? ViewAccessRight.NoAccess : ViewAccessRight.Access
                    };
                    foreach (AlfaViewEntryCstm item in entCstm.Entries)
                    {
                        var cont = new ClassContentItemSettings
                        {
                            Name = item.Name,
                            Caption = item.Caption,
                            AccessRight = item.IsExcluded ? ViewAccessRight.NoAccess : ViewAccessRight.Access
                        };
                        if (!cont.IsEmpty)
                        {
                            csWs.Items.Add(cont);
                        }
                    }
                    if (!csWs.IsEmpty)
                    {
                        cntAreaSettings.Workspaces.Add(csWs);
                    }
                }
            }
            // Each excluded cockpit becomes a page entry with NoAccess.
            foreach (string cockpit in ovCstm.ExcludedCockpits)
            {
                var p = new ClassContentPageSettings
                {
                    Name = cockpit,
                    AccessRight = ViewAccessRight.NoAccess
                };
                cntAreaSettings.Pages.Add(p);
            }
            // Content area settings are attached only when they hold at least one workspace or
            // page.
            if (!cntAreaSettings.IsEmpty)
            {
                vsSet.ContentAreas.Add(cntAreaSettings);
                vm.ChangeObject(vsSet);
            }
        }

        private void MigrateWorkspaceConfig(AlfaViewManager vm, AlfaViewScheme vs, Dictionary<string, AlfaClassSettings> vsClassSettings, AlfaClassSettings globalClsSet, AlfaWorkspaceCstm wsCstm)
        {
            // The name is a colon path whose optional second and third segments give class and
            // stereotype; without them the global settings are targeted.
            AlfaStrArray namePathArray = new AlfaStrArray(wsCstm.Name, ":");
            string clsName = "";
            string stName = "";
            string ovName = namePathArray[0];
            if (namePathArray.Count > 1)
            {
                clsName = namePathArray[1];
            }
            if (namePathArray.Count > 2)
            {
                stName = namePathArray[2];
            }

            AlfaClassSettings vsSet = GetClassSettingsForOverrideConfiguration(clsName, stName, vs, vsClassSettings, globalClsSet);
            // The workspace settings are named with the whole customization name, path segments
            // included.
            var csWs = new ClassObjectViewWorkspaceSettings
            {
                Name = wsCstm.Name,
                AccessRight = wsCstm.IsExcluded ? ViewAccessRight.NoAccess : ViewAccessRight.Access
            };
            foreach (AlfaViewEntryCstm entCstm in wsCstm.Entries)
            {
                var cont = new ClassContentItemSettings
                {
                    Name = entCstm.Name,
                    Caption = entCstm.Caption,
                    AccessRight = entCstm.IsExcluded ? ViewAccessRight.NoAccess : ViewAccessRight.Access
                };
                if (!cont.IsEmpty)
                {
                    csWs.Items.Add(cont);
                }
            }
            // Workspace settings are added only when they carry content and a target class
            // settings entry was found.
            if (!csWs.IsEmpty && vsSet != null)
            {
                vsSet.Workspaces.Add(csWs);
                vm.ChangeObject(vsSet);
            }
        }

        private void MigrateViewConfig(AlfaViewManager vm, AlfaViewScheme vs, Dictionary<string, AlfaClassSettings> vsClassSettings, AlfaClassSettings globalClsSet, AlfaViewCstm viewCstm)
        {
            // A view customization with no excluded controls and no selectors is skipped.
            if (viewCstm.ExcludedControls.Count == 0 && viewCstm.Selectors.Count == 0)
                return;

            AlfaStrArray namePathArray = new AlfaStrArray(viewCstm.Name, ':');
            //only the root presentation or objectview:presentation might be customized
            if (namePathArray.Count == 0)
                return;

            string objName = "";
            string clsName = "";
            string stName = "";
            // The first path segment names the view; optional class and stereotype segments
            // follow.
            objName = namePathArray[0];
            if (namePathArray.Count > 1)
            {
                clsName = namePathArray[1];
            }
            if (namePathArray.Count > 2)
            {
                stName = namePathArray[2];
            }
            // For graphic views, instance editors and custom editors, the view must exist in its
            // collection. When no class is given in the path, class and stereotype come from the
            // view's own class name.
            if (viewCstm.Type == AlfaViewDef.Types.GraphicView)
            {
                AlfaViewDef viewDef = vm.Views.FindByName(namePathArray[0]);
                if (viewDef == null)
                {
                    return;
                }

                //name is probably the customized view for the default profile
                if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(clsName))
                {
                    (clsName, stName) = AlfaClass.ParseClassName(viewDef.ClassName);
                }
            }
            if (viewCstm.Type == AlfaViewDef.Types.InstanceEditor)
            {
                // Instance editor customizations are looked up under the name with "_Customized"
                // trimmed by TrimEnd.
                string editorName = namePathArray[0].TrimEnd("_Customized");
                AlfaViewDef editorDef = vm.EditViews.FindByName(editorName);
                if (editorDef == null)
                {
                    return;
                }

                //name is probably the customized view for the default profile
                if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(clsName))
                {
                    (clsName, stName) = AlfaClass.ParseClassName(editorDef.ClassName);
                }
            }
            if (viewCstm.Type == AlfaViewDef.Types.CustomEditor)
            {
                AlfaViewDef editorDef = vm.CustomEditors.FindByName(namePathArray[0]);
                if (editorDef == null)
                {
                    return;
                }

                //name is probably the customized view for the default profile
                if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(clsName))
                {
                    (clsName, stName) = AlfaClass.ParseClassName(editorDef.ClassName);
                }
            }

            AlfaClassSettings clsSet = GetClassSettingsForOverrideConfiguration(clsName, stName, vs, vsClassSettings, globalClsSet);
            if (clsSet == null)
                return;

            ClassViewSettings viewSet = null;
            // Each type has its own list in the class settings. An existing entry with the same
            // name ends the method, so configuration already placed there is never overwritten.
            if (viewCstm.Type == AlfaViewDef.Types.GraphicView)
            {
                if (clsSet.Views.Find(v => v.Name == objName) != null)
                    return;

                viewSet = new ClassViewSettings
                {
                    Name = objName
                };
                clsSet.Views.Add(viewSet);
            }
            else if (viewCstm.Type == AlfaViewDef.Types.InstanceEditor)
            {
                string editorName = objName.TrimEnd("_Customized");
                if (clsSet.Editors.Find(v => v.Name == editorName) != null)
                    return;

                viewSet = new ClassEditorSettings { Name = editorName };
                clsSet.Editors.Add(viewSet as ClassEditorSettings);
            }
            else if (viewCstm.Type == AlfaViewDef.Types.CustomEditor)
            {
                if (clsSet.CustomEditors.Find(v => v.Name == objName) != null)
                    return;

                viewSet = new ClassCustomEditorSettings
                {
                    Name = objName
                };
                clsSet.CustomEditors.Add(viewSet as ClassCustomEditorSettings);
            }
            else
            {
                // Any other view type is not migrated.
                return;
            }

            // Caption and comment move to the new settings, and each excluded control becomes a
            // NoAccess control entry.
            viewSet.Caption = viewCstm.Caption;
            viewSet.Description = viewCstm.Comment;
            foreach (string exclBtn in viewCstm.ExcludedControls)
            {
                ClassViewControlSettings bs = new ClassViewControlSettings
                {
                    Name = exclBtn,
                    AccessRight = ViewAccessRight.NoAccess
                };
                viewSet.Controls.Add(bs);
            }
            // Selector entries reuse a control entry of the same name when one exists, so an
            // excluded control can also receive its custom selector.
            foreach (AlfaSelectorUsageCstm selCstm in viewCstm.Selectors)
            {
                ClassViewControlSettings cs = viewSet.Controls.Find(set => set.Name == selCstm.Name);
                if (cs == null)
                {
                    cs = new ClassViewControlSettings
                    {
                        Name = selCstm.Name
                    };
                    viewSet.Controls.Add(cs);
                }
                cs.Selector = selCstm.CustomSelector;
                vm.ChangeObject(clsSet);
            }
            // This call also covers customizations without selectors, where the loop above never
            // marks the settings changed.
            vm.ChangeObject(clsSet);
        }

        private void MigrateReportConfig(AlfaViewManager vm, AlfaViewScheme vs, Dictionary<string, AlfaClassSettings> vsClassSettings, AlfaClassSettings globalClsSet, AlfaReportCstm repoCstm)
        {
            // A report customization without presentation customizations is skipped, even when its
            // view excludes controls.
            if (repoCstm.Presentations.Count == 0)
                return;

            AlfaStrArray namePathArray = new AlfaStrArray(repoCstm.Name, ':');
            string objName = "";
            string clsName = "";
            string stName = "";

            //only the root presentation or objectview:presentation might be customized
            if (namePathArray.Count == 0)
                return;

            //root name is report name!
            string repName = namePathArray[0];
            string ownerType = "Report";
            if (namePathArray.Count > 1)
            {
                clsName = namePathArray[1];
            }
            if (namePathArray.Count > 2)
            {
                stName = namePathArray[2];
            }

            // The class and stereotype segments pick the class settings the same way as for the
            // other item types.
            AlfaClassSettings globalCS = GetClassSettingsForOverrideConfiguration(clsName, stName, vs, vsClassSettings, globalClsSet);
            if (globalCS == null)
                return;

            foreach (AlfaPresObjectCstm poCstm in repoCstm.Presentations)
            {
                objName = poCstm.Name;
                // Excluded controls and selectors of each report presentation follow the same
                // lookup-or-create steps as in MigratePresentationConfig, using the report as
                // owner.
                foreach (string exclBtn in poCstm.ExcludedControls)
                {
                    ClassPOSettings poch = globalCS.POSettings.Find(set => set.Name == objName);
                    if (poch == null)
                    {
                        poch = new ClassPOSettings
                        {
                            Name = objName
                        };
                        globalCS.POSettings.Add(poch);
                    }
                    ClassButtonSettings bs = poch.ButtonSettings.Find(set => (set.OperName == exclBtn && set.OwnerType == ownerType && set.OwnerName == repName));
                    if (bs == null)
                    {
                        bs = new ClassButtonSettings()
                        {
                            OperName = exclBtn,
                            OwnerType = ownerType,
                            OwnerName = repName
                        };
                        poch.ButtonSettings.Add(bs);
                    }
                    bs.AccessRight = ButtonAccessRight.NoAccess;
                    vm.ChangeObject(globalCS);
                }
                foreach (AlfaSelectorUsageCstm selCstm in poCstm.Selectors)
                {
                    ClassPOSettings poch = globalCS.POSettings.Find(set => set.Name == objName);
                    if (poch == null)
                    {
                        poch = new ClassPOSettings
                        {
                            Name = objName
                        };
                        globalCS.POSettings.Add(poch);
                    }
                    ClassButtonSettings bs = poch.ButtonSettings.Find(set => (set.OperName == selCstm.Name && set.OwnerType == ownerType && set.OwnerName == repName));
                    if (bs == null)
                    {
                        bs = new ClassButtonSettings()
                        {
                            OperName = selCstm.Name,
                            OwnerType = ownerType,
                            OwnerName = repName
                        };
                        poch.ButtonSettings.Add(bs);
                    }
                    bs.Selector = selCstm.CustomSelector;
                    vm.ChangeObject(globalCS);
                }
            }

            // Controls excluded on the report view become NoAccess control entries in a new report
            // settings record on the target class settings.
            if (repoCstm.View != null && repoCstm.View.ExcludedControls.Count > 0)
            {
                ClassReportSettings rs = new ClassReportSettings
                {
                    Name = objName
                };

                foreach (string controlName in repoCstm.View.ExcludedControls)
                {
                    ClassViewControlSettings cs = new ClassViewControlSettings
                    {
                        Name = controlName,
                        AccessRight = ViewAccessRight.NoAccess
                    };
                    rs.Controls.Add(cs);
                }
                globalCS.Reports.Add(rs);
            }
            // The class settings are marked changed even when only the report view part added
            // data.
            vm.ChangeObject(globalCS);
        }

        /// <summary>
        /// Finds the class settings that receive a scheme's override configuration for a class and
        /// stereotype. Results are cached per scheme in vsClassSettings; when no class-specific set
        /// results, the scheme's global class settings are used.
        /// </summary>
        private AlfaClassSettings GetClassSettingsForOverrideConfiguration(string clsName, string stName, AlfaViewScheme vs, Dictionary<string, AlfaClassSettings> vsClassSettings, AlfaClassSettings globalClsSet)
        {
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            AlfaClassSettings clsSet = null;
            // Only a defined class name leads to a class-specific lookup; otherwise the method
            // goes straight to the global fallback.
            if (clsName.IsDefined())
            {
                string legDistClsName = "";
                if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(clsName))
                {
                    // The cache and the scheme customization are keyed by the full class name
                    // built from class and stereotype.
                    legDistClsName = AlfaClass.ToFullClassName(clsName, stName);
                }
                // The cache may also hold null for a class; that class is looked up again and then
                // leads to the global fallback below.
                if (vsClassSettings.TryGetValue(legDistClsName, out clsSet) && clsSet != null)
                {
                    //return from the cache
                    return clsSet;
                }

                //find the class settings for the originally created class settings
                //we can directly go to the class settings levele, if suchs exists, otherwise create it!
                AlfaClassSettings originalClsSet = null;
                // The scheme's own class customization is tried first, then the class's default
                // class settings.
                AlfaClassCstm alfaClsCstm = vs.GetClassCustomization(legDistClsName);
                if (alfaClsCstm != null)
                {
                    originalClsSet = vm.GetClassSettings(alfaClsCstm);
                }

                if (originalClsSet == null)
                {
                    //otherwise get the default for class
                    originalClsSet = vm.GetDefaultClassSettings(legDistClsName);
                }
                if (originalClsSet != null)
                {
                    // Below 11072 a private, hidden copy named after the original and the scheme
                    // is created; for example, "Order_Default" in scheme "Sales" gives
                    // "Order_Default_Sales". From 11072 on, the original settings are changed
                    // directly.
                    if ((int)EntryPoint.CustomProdVersion < 11072)
                    {
                        //no vs-clasdef must be already there, because upgrade modifies both
                        string name = originalClsSet.Name + "_" + vs.Name;
                        // When a set with that name already exists, clsSet stays null. The null is
                        // then cached, so this call and later calls for the class go to the global
                        // fallback.
                        if (vm.ClassSettingsArray.FindByName(name) == null)
                        {
                            clsSet = new AlfaClassSettings(originalClsSet)
                            {
                                Name = name,
                                ClassName = clsName,
                                Stereotype = stName,
                                IsDefault = false,
                                Accessibility = AlfaAccessibility.Private,
                                Visibility = QuanoLix.Visibility.Hidden
                            };
                            vm.ClassSettingsArray.Add(clsSet);
                        }
                        // The scheme is pointed at the per-scheme name even when the set already
                        // existed.
                        vs.UpdateClassSettings(legDistClsName, name);
                    }
                    else
                    {
                        clsSet = originalClsSet;
                    }
                }
                // TryAdd keeps the first cached value for a class, so a later call never replaces
                // it.
                vsClassSettings.TryAdd(legDistClsName, clsSet);
            }
            if (clsSet == null)
            {
                //apply to global
                clsName = "ALFA_GLOBAL_CLASS_SETTINGS";
                // The scheme's global class settings are used when they are public; otherwise the
                // passed global settings are used, and the scheme is relinked to them by name.
                AlfaClassSettings vsGlbCS = Cntx.ModelSource.Solution.GetClassSettings(vs, clsName);
                if (vsGlbCS == null || !vsGlbCS.IsPublic)
                {
                    vsGlbCS = globalClsSet;
                    vs.UpdateClassSettings("ALFA_GLOBAL_CLASS_SETTINGS", vsGlbCS.Name);
                }
                clsSet = vsGlbCS;
            }
            return clsSet;
        }
        /// <summary>
        /// Migrates a guide view to a work in progress 
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void ConvertGuideViews(AlfaMMDesignHelper helper)
        {
            // The start and end messages bracket the conversion; an exception from Convert
            // propagates and no end message is written.
            helper.DesignManager.Tracer.WriteLogInfo("Start Guide View Migration");
            GuideViewToContentAreaConvertor conv = new GuideViewToContentAreaConvertor(helper.MS);
            conv.Convert();
            helper.DesignManager.Tracer.WriteLogInfo("End Guide View Migration");
        }

        /// <summary>
        /// Create home content area for each existing Profiles
        /// </summary>
        /// <param name="helper"></param>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void CreateHomeContentAreaForProfiles(AlfaMMDesignHelper helper)
        {
            // Profiles are reread from the database first, so the loop works on stored profiles
            // rather than earlier in-memory state.
            Cntx.ModelSource.UserManager.ReadFromDatabase();
            foreach (AlfaUserProfile profile in Cntx.ModelSource.UserManager.Profiles)
            {
                // The default menu is built with the argument true before the first menu item is
                // read, so index 0 refers to the item that call leaves first.
                profile.Menu.CreateDefaultMenu(true);
                ProfileMenuItem mi = (ProfileMenuItem)profile.MenuItems[0];

                mi.TargetType = AlfaViewType.ContentArea;
                // For example, profile "Sales" gets a first menu item targeting the content area
                // "Sales_Home".
                mi.Target = profile.Name + "_Home";
                // Each profile is saved on its own, right after its menu is changed.
                Cntx.ModelSource.UserManager.SaveProfile(profile);
            }
        }

        #endregion View Scheme Migration
        #region Migrate References to Control Names

        /// <summary>
        /// Takes over the visibility conditions and the read only setting of the property controls
        /// on the object view cockpits into the property settings of the default class settings
        /// </summary>
        [AlfaMethodAttribute("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateCockpitVisibilityConditions(AlfaMMDesignHelper aHelper)
        {
            // Counts controls whose migration changed class settings; the final save runs only
            // when the count is positive.
            int counter = 0;
            AlfaViewManager vm = Cntx.ModelSource.ViewManager;
            AlfaStrArray classes = new AlfaStrArray();
            // Each class is listed by name and once for each stereotype as "Class:Stereotype", for
            // example "Order" and "Order:Urgent"; duplicates are then removed.
            foreach (AlfaClass cls in Cntx.ModelSource.Classes)
            {
                classes.Add(cls.Name);
                foreach (AlfaStereotype st in cls.Stereotypes)
                {
                    classes.Add(cls.Name + ":" + st.Name);
                }
            }
            classes.RemoveDuplications();

            // Controls of these types name their property through PropertyName; value controls are
            // handled separately through ValueControlDef.
            AlfaStrArray editControlsTypes = new AlfaStrArray();
            editControlsTypes.Add("Edit");
            editControlsTypes.Add("Memo");
            editControlsTypes.Add("ComboBox");
            editControlsTypes.Add("CheckedComboBox");
            editControlsTypes.Add("CheckBox");
            editControlsTypes.Add("UrlEditor");
            editControlsTypes.Add("RadioButtonGroup");
            editControlsTypes.Add("Picture");
            editControlsTypes.Add("EditSearch");
            editControlsTypes.Add("RoleEditSearch");
            editControlsTypes.Add("TimePicker");
            editControlsTypes.Add("FileSelector");
            editControlsTypes.Add("ListBox");
            editControlsTypes.Add("CheckedListBox");
            editControlsTypes.Add("CheckedReorderControl");
            editControlsTypes.Add("ReorderControl");

            foreach (string cl in classes)
            {
                if (!string.IsNullOrEmpty(cl))
                {
                    // "Order:Urgent" splits into class "Order" and stereotype "Urgent"; a plain
                    // class name leaves the stereotype empty.
                    var txtArray = cl.Split(":");
                    string clsName = txtArray[0];
                    string clsStername = "";

                    if (txtArray.Length > 1)
                    {
                        clsStername = txtArray[1].ToString();
                    }
                    //consider the stereotype if any
                    AlfaClassSettings cs = vm.ClassSettingsArray.FindDefaultByClass(clsName, clsStername);
                    if (cs != null && !string.IsNullOrEmpty(cs.ObjectView))
                    {

                        AlfaObjectViewDef ovDef = vm.ObjectViews.FindByName(cs.ObjectView);
                        if (ovDef != null)
                        {
                            if (ovDef.Cockpits.Count == 0) continue;
                            AlfaClass classDef = Cntx.ModelSource.FindClassByName(cs.ClassName);

                            foreach (AlfaObjectCockpitDef cockDef in ovDef.Cockpits)
                            {
                                foreach (AlfaControlDef ctrlDef in cockDef.ViewDef.GetAllControls().Cast<AlfaControlDef>())
                                {
                                    // Controls without visibility conditions are skipped entirely,
                                    // so their read-only flag is not migrated either.
                                    if (ctrlDef.VisibilityConditions.Count == 0) continue;
                                    bool changed = false;
                                    string propName = "";
                                    if (ctrlDef.Type == "ValueControl" && ctrlDef.SubType.Equals("Property"))
                                    {
                                        propName = ctrlDef.ValueControlDef.PropName;
                                    }
                                    else if (editControlsTypes.Contains(ctrlDef.Type))
                                    {
                                        propName = ctrlDef.PropertyName;
                                    }

                                    if (!string.IsNullOrEmpty(propName))
                                    {
                                        // The property must exist on the class; a new property
                                        // settings entry starts from the class's own access right.
                                        AlfaProperty prop = classDef.GlobalProperties.Find(propName);
                                        if (prop != null)
                                        {
                                            AlfaClassPropSettings classPropDef = cs.Properties.Find(p => p.PropName == propName);
                                            PropAccessRight realclassPropAccess = classDef.GetPropAccessRight(propName);

                                            if (classPropDef == null)
                                            {
                                                changed = true;
                                                classPropDef = new AlfaClassPropSettings();
                                                classPropDef.PropName = propName;
                                                classPropDef.ClassName = cs.ClassName;
                                                classPropDef.AccessRight = realclassPropAccess;
                                                cs.Properties.Add(classPropDef);
                                            }

                                            // Lists the access rights the class allows. NoAccess
                                            // is always allowed. A private property allows
                                            // ReadAccess when the class grants read, and
                                            // ReadAccess plus WriteAccess when it grants write. A
                                            // public property always allows both.
                                            List<string> accessRights = new List<string>();
                                            accessRights.Add(PropAccessRight.NoAccess.ToString());
                                            if (prop.IsPrivate)
                                            {
                                                if (realclassPropAccess == PropAccessRight.ReadAccess)
                                                {
                                                    accessRights.Add(PropAccessRight.ReadAccess.ToString());
                                                }
                                                else if (realclassPropAccess == PropAccessRight.WriteAccess)
                                                {
                                                    accessRights.Add(PropAccessRight.ReadAccess.ToString());
                                                    accessRights.Add(PropAccessRight.WriteAccess.ToString());
                                                }
                                            }
                                            else
                                            {
                                                accessRights.Add(PropAccessRight.ReadAccess.ToString());
                                                accessRights.Add(PropAccessRight.WriteAccess.ToString());
                                            }

                                            // A read-only control sets ReadAccess when read is
                                            // allowed; any other control sets WriteAccess when
                                            // write is allowed. Example: a private property with
                                            // class access ReadAccess on a control that is not
                                            // read-only allows no write, so its access right stays
                                            // as it is.
                                            if (ctrlDef.ReadOnly && accessRights.Contains(PropAccessRight.ReadAccess.ToString()))
                                            {
                                                if (classPropDef.AccessRight != PropAccessRight.ReadAccess)
                                                {
                                                    classPropDef.AccessRight = PropAccessRight.ReadAccess;
                                                    changed = true;
                                                }
                                            }
                                            else if (accessRights.Contains(PropAccessRight.WriteAccess.ToString()))
                                            {
                                                if (classPropDef.AccessRight != PropAccessRight.WriteAccess)
                                                {
                                                    classPropDef.AccessRight = PropAccessRight.WriteAccess;
                                                    changed = true;
                                                }
                                            }

                                            foreach (AlfaExecObjectUsage condUsage in ctrlDef.VisibilityConditions)
                                            {
                                                // A condition is copied only when the view manager
                                                // defines a condition with that name and the
                                                // property settings do not already hold one with
                                                // that name.
                                                AlfaConditionDef conditionDef = vm.Conditions.Find(c => c.Name == condUsage.Name);
                                                if (conditionDef != null && classPropDef.VisibilityConditions.Find(c => c.Name == condUsage.Name) == null)
                                                {
                                                    classPropDef.VisibilityConditions.Add(condUsage);
                                                    changed = true;
                                                }
                                            }

                                            // The counter counts changed controls, so class
                                            // settings changed through several controls are marked
                                            // changed more than once.
                                            if (changed)
                                            {
                                                vm.ChangeObject(cs);
                                                counter++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The save is skipped when no control led to a change.
            if (counter > 0)
            {
                vm.SaveIntoDatabase();
            }
        }

        #endregion Migrate References to Control Names
    }
}
