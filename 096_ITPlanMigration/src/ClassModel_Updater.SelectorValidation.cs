/*
 * Moves stored usage-tracking rows into a model class during a design-script run, and checks that
 * custom selector entries fit the classes that editor controls and buttons expect to select.
 * OnBeforeAlfaPresUsageTracking renames the existing table to a _TMP name before the class exists,
 * and OnAfterAlfaPresUsageTracking later copies those rows into instances of the new class in
 * batches and drops the temporary table. For validation, ValidateEditor finds an editor by name
 * and hands it to ValidateViewDef. ValidateViewDef checks EditSearch controls and passes each
 * presentation object to ValidateObjectViewDef, which checks buttons. Both work out the expected
 * classes, test them against the entries with ValidCustomSelectorClassEntry, and add one row to
 * the shared errors dataset for each mismatch.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ITPlanMigration
{
    public partial class ClassModel_Updater : AlfaExecutable
    {
        /// <summary>
        /// this method is called *before* the ttest lock steps and the resulting LGDIFF files are produced
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void OnBeforeAlfaPresUsageTracking(AlfaMMDesignHelper aHelper)
        {
            // Runs before the lock steps, so the class does not exist yet on a first migration; it
            // only prepares the old data for OnAfterAlfaPresUsageTracking.
            AlfaModelSource ms = Cntx.ModelSource;

            try
            {
                // With no physical table there is nothing to migrate, so the method exits without
                // touching the database.
                bool bTableInDb = ms.DB.IsTableInDatabase("ALFA_PRES_USAGE_TRACKING");
                LogHelper.WriteDebug(LogSubjects.Core, $"{"ALFA_PRES_USAGE_TRACKING"} System table exists={bTableInDb}");
                if (!bTableInDb) return;

                // if class is created, that means  data is migrated to new class ALFA_PRES_USAGE_TRACKING
                if (ms.FindClassByName("ALFA_PRES_USAGE_TRACKING") != null)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, $"ALFA_PRES_USAGE_TRACKING System class exists already.");
                    return;
                }

                // Keeps the old rows under the _TMP name, which is the exact table
                // OnAfterAlfaPresUsageTracking looks for. If the rename throws, the catch below
                // only logs it, so the after-step then finds no _TMP table and skips migration.
                ms.DB.RenameTable("ALFA_PRES_USAGE_TRACKING", "ALFA_PRES_USAGE_TRACKING_TMP");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the design script carries on; the method has
                // no return value to signal failure.
                LogHelper.WriteError(LogSubjects.Core, $"Failed OnBeforeAlfaPresUsageTracking(...) - " + ex.Message, ex);
            }
        }

        /// <summary>
        /// this method is called *after* the add_subclass commands
        /// </summary>
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void OnAfterAlfaPresUsageTracking(AlfaMMDesignHelper aHelper)
        {
            AlfaDataSet dsTempRecords = null;
            AlfaModelSource ms = Cntx.ModelSource;
            // Must match the name used in the rename in OnBeforeAlfaPresUsageTracking, or no rows
            // are ever picked up.
            string sTableName = "ALFA_PRES_USAGE_TRACKING_TMP";

            try
            {
                bool bTableInDb = ms.DB.IsTableInDatabase(sTableName);
                LogHelper.WriteDebug(LogSubjects.Core, $"{sTableName} exists={bTableInDb}");
                if (!bTableInDb) return;

                // Copying needs the target class, which the add_subclass commands create; without
                // it the temporary table is left in place for a later run.
                if (Cntx.FindClassByName("ALFA_PRES_USAGE_TRACKING") == null) return;

                // Rows are read oldest START_TIME first, so new instances are created in that
                // order.
                string sSql = $"SELECT * from {sTableName} ORDER BY {"START_TIME"} ASC";

                dsTempRecords = ms?.GetDataSetSql(sSql);

                // A null dataset or zero rows ends the method here, and the _TMP table is not
                // deleted on this path.
                if (dsTempRecords == null || dsTempRecords.Rows?.Count == 0) return;

                // Splits row indexes into half-open ranges of up to 1000. For example, 2500 rows
                // give (0,1000), (1000,2000) and (2000,2500), and each range becomes one database
                // insert.
                OrderablePartitioner<Tuple<int, int>> aRangePartitioner = Partitioner.Create(0, dsTempRecords.Rows.Count, 1000);
                DateTime dtStart = DateTime.Now;
                // MaxDegreeOfParallelism of 1 means only one range is worked on at a time, so Cntx
                // and dsTempRecords are never used by two threads at once.
                Parallel.ForEach(aRangePartitioner, new ParallelOptions() { MaxDegreeOfParallelism = 1 }, (aRange, loopState) =>
                {
                    // The array is sized to the range length, which is at most 1000 by the
                    // partition size above.
                    AlfaInstArray instanceArray = new AlfaInstArray(aRange.Item2 - aRange.Item1);

                    for (int i = aRange.Item1; i < aRange.Item2; i++)
                    {
                        AlfaInstance inst = Cntx.CreateInstance("ALFA_PRES_USAGE_TRACKING");
                        // A null instance throws, which propagates out of Parallel.ForEach and
                        // skips the table delete below so the temporary rows remain.
                        if (inst == null)
                            throw new InvalidOperationException($"CreateInstance returned null for row {i} of {sTableName}.");

                        // Each row is copied column by column, using the same name for the source
                        // column and the class property. Only START_TIME and END_TIME are read as
                        // dates; every other column is read as a string.
                        Cntx.PutValue(inst.Reference, "TRACK_ID", dsTempRecords.GetString(i, "TRACK_ID"));
                        Cntx.PutValue(inst.Reference, "PRESENTATION_TYPE", dsTempRecords.GetString(i, "PRESENTATION_TYPE"));
                        Cntx.PutValue(inst.Reference, "PRESENTATION_NAME", dsTempRecords.GetString(i, "PRESENTATION_NAME"));
                        Cntx.PutValue(inst.Reference, "ENTRYPOINT_TYPE", dsTempRecords.GetString(i, "ENTRYPOINT_TYPE"));
                        Cntx.PutValue(inst.Reference, "ENTRYPOINT_NAME", dsTempRecords.GetString(i, "ENTRYPOINT_NAME"));
                        Cntx.PutValue(inst.Reference, "NAVIGATION_SOURCE_TRACKID", dsTempRecords.GetString(i, "NAVIGATION_SOURCE_TRACKID"));
                        Cntx.PutValue(inst.Reference, "NAVIGATION_SOURCE_TYPE", dsTempRecords.GetString(i, "NAVIGATION_SOURCE_TYPE"));
                        Cntx.PutValue(inst.Reference, "NAVIGATION_SOURCE_NAME", dsTempRecords.GetString(i, "NAVIGATION_SOURCE_NAME"));
                        Cntx.PutValue(inst.Reference, "BASEOBJECT_ID", dsTempRecords.GetString(i, "BASEOBJECT_ID"));
                        Cntx.PutValue(inst.Reference, "BASEOBJECT_NAME", dsTempRecords.GetString(i, "BASEOBJECT_NAME"));
                        Cntx.PutValue(inst.Reference, "BASEOBJECT_CLASS", dsTempRecords.GetString(i, "BASEOBJECT_CLASS"));
                        Cntx.PutValue(inst.Reference, "SESSIONS_ID", dsTempRecords.GetString(i, "SESSIONS_ID"));
                        Cntx.PutValue(inst.Reference, "SUBSESSION_ID", dsTempRecords.GetString(i, "SUBSESSION_ID"));
                        Cntx.PutValue(inst.Reference, "USER_ID", dsTempRecords.GetString(i, "USER_ID"));
                        Cntx.PutValue(inst.Reference, "USER_PROFILE", dsTempRecords.GetString(i, "USER_PROFILE"));
                        Cntx.PutValue(inst.Reference, "START_TIME", dsTempRecords.GetDate(i, "START_TIME"));
                        Cntx.PutValue(inst.Reference, "END_TIME", dsTempRecords.GetDate(i, "END_TIME"));
                        Cntx.PutValue(inst.Reference, "CONTEXT_INFO", dsTempRecords.GetString(i, "CONTEXT_INFO"));
                        Cntx.PutValue(inst.Reference, "DETAILS", dsTempRecords.GetString(i, "DETAILS"));
                        Cntx.PutValue(inst.Reference, "POLICY_ID", dsTempRecords.GetString(i, "POLICY_ID"));
                        // MANDATEMASK is not taken from the old table; every migrated instance
                        // gets the fixed value 1.
                        Cntx.PutValue(inst.Reference, "MANDATEMASK", 1);

                        instanceArray.Add(inst);
                    }

                    // Each batch is written as soon as its range is filled, so batches inserted
                    // before an exception stay in the database.
                    Cntx.ModelSource.InsertInstancesIntoDatabase(instanceArray, true);
                });

                LogHelper.WriteInfo(LogSubjects.Core, $"Insert inside OnAfterAlfaPresUsageTracking(..) took - {(int)DateTime.Now.Subtract(dtStart).TotalSeconds} seconds.");

                // The source table is dropped only after every batch has been inserted. Any
                // exception earlier jumps to the catch block and leaves the _TMP rows in place.
                ms.DB.DeleteTableIfExists(sTableName);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Core, $"Failed OnAfterAlfaPresUsageTracking(...) - " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true if one custom selector entry fits any of validClasses, trying three tests
        /// in order. First it looks for an exact match. Then it looks for the entry with its ':'
        /// suffix removed, so "ORDER:X" fits a valid class "ORDER". Last, for type-info cases only,
        /// it checks whether the entry's class has a parent named like a valid class once that
        /// class's suffix is removed.
        /// </summary>
        private bool ValidCustomSelectorClassEntry(List<string> validClasses, string customSelectorClass, AlfaModelSource ms, bool bIsTypeInfo)
        {
            if (validClasses.Contains(customSelectorClass))
                return true;

            // Split always returns at least one element, so index 0 is the part before the first
            // ':' or the whole string when there is no colon.
            string[] customSelectorSplit = customSelectorClass.Split(':');
            string customSelectorNoModifiers = customSelectorSplit[0];

            if (validClasses.Contains(customSelectorNoModifiers))
                return true;

            // Parent matching is allowed only when the expected class came from a property
            // TypeInfo; callers pass false for SelectedClass and ObjectSelector sources, and
            // buttons.
            if (bIsTypeInfo && ms != null)
            {
                AlfaClassArray parents = new AlfaClassArray();
                var customSelectorClassFoundInModel = ms.FindClassByName(customSelectorNoModifiers);
                if (customSelectorClassFoundInModel != null)
                {
                    // GetAllParents fills the array passed in. It is checked for entries before
                    // looping, so a class with no parents cannot match here.
                    customSelectorClassFoundInModel.GetAllParents(parents);
                    if (parents != null && parents.Count > 0)
                    {
                        for (int i = 0; i < validClasses.Count; ++i)
                        {
                            // Unlike the first two checks, this one removes the modifier suffix
                            // from the valid class too, because parent names are compared without
                            // suffixes.
                            string[] validClassSplit = validClasses[i].Split(':');
                            string validClassNoModifiers = validClassSplit[0];

                            if (parents.Contains(validClassNoModifiers))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// editorType "C" looks only among custom editors, "S" looks only among edit views, and any
        /// other value tries custom editors first, then edit views. The label of the editor found
        /// is added to parentPath; for example, "Menu M" becomes "Menu M-&gt;Editor E1".
        /// </summary>
        private void ValidateEditor(string name, string editorType, string parentPath, List<string> custom_selector_entries, string custom_selector_name,
            string aCaseType, AlfaDataSet errors, AlfaMMDesignHelper aHelper, bool checkObjectSelector, string objectNameToCheck = "")
        {
            AlfaViewDef targetAlfaViewDef = null;

            // The separator is added before the lookup, so if no editor is found the path ends in
            // "->". That does not matter, because the method then returns.
            if (!string.IsNullOrEmpty(parentPath))
            {
                parentPath += "->";
            }

            if (editorType == "C")
            {
                targetAlfaViewDef = aHelper.DesignManager.ModelSource.ViewManager.CustomEditors.FindByName(name);

                if (targetAlfaViewDef != null)
                {
                    parentPath += "Custom Editor " + targetAlfaViewDef.Name;
                }
            }
            else if (editorType == "S")
            {
                targetAlfaViewDef = aHelper.DesignManager.ModelSource.ViewManager.EditViews.FindByName(name);

                if (targetAlfaViewDef != null)
                {
                    parentPath += "Editor " + targetAlfaViewDef.Name;
                }
            }
            else // fallback to check for being at least one of them
            {
                targetAlfaViewDef = aHelper.DesignManager.ModelSource.ViewManager.CustomEditors.FindByName(name);

                if (targetAlfaViewDef == null)
                {
                    targetAlfaViewDef = aHelper.DesignManager.ModelSource.ViewManager.EditViews.FindByName(name);

                    if (targetAlfaViewDef != null)
                    {
                        parentPath += "Editor " + targetAlfaViewDef.Name;
                    }
                }
                else
                {
                    parentPath += "Custom Editor " + targetAlfaViewDef.Name;
                }
            }

            // An unknown editor name is silently skipped and adds no error row.
            if (targetAlfaViewDef == null)
                return;

            ValidateViewDef(targetAlfaViewDef, parentPath, custom_selector_entries, custom_selector_name, aCaseType, errors, aHelper, checkObjectSelector, objectNameToCheck);
        }

        /// <summary>
        /// Checks the view's EditSearch controls and then each of its presentation objects.
        /// parentPath goes into every error row unchanged, and objectNameToCheck also filters
        /// buttons by name in ValidateObjectViewDef.
        /// </summary>
        private void ValidateViewDef(AlfaViewDef aViewDef, string parentPath, List<string> custom_selector_entries, string custom_selector_name,
            string aCaseType, AlfaDataSet errors, AlfaMMDesignHelper aHelper, bool checkObjectSelector, string objectNameToCheck = "")
        {
            if (aViewDef == null)
                return;

            AlfaModelSource modelSource = aHelper.DesignManager.ModelSource;

            AlfaControlDefArray controlArray = aViewDef.GetAllControls();

            if (controlArray == null)
                return;

            for (int i = 0; i < controlArray.Count; ++i)
            {
                AlfaControlDef control = controlArray[i];

                // Only EditSearch controls have a selectable class to check; all other control
                // types are ignored.
                if (control.Type != "EditSearch")
                    continue;

                // When checkObjectSelector is set, only controls wired to the selector being
                // validated are checked; otherwise every EditSearch control is checked against the
                // entries.
                if (checkObjectSelector && control.ObjectSelector != custom_selector_name)
                    continue;

                if (!string.IsNullOrEmpty(objectNameToCheck) && objectNameToCheck != control.Name)
                    continue;

                // parameterChecked records which source supplied the expected class, and it is
                // written to the error row.
                string parameterChecked = "";
                bool fromTypeInfo = false;

                // First check for SelectedClass, as this has the highest priority,
                // followed by the type info.
                string componentExpectedSelectableClass = control.SelectedClass;
                parameterChecked = "SelectedClass";

                // The expected class comes from the first source that gives a value:
                // SelectedClass, then the TypeInfo of the bound property on the view's class, then
                // the classes of the control's object selector.
                if (string.IsNullOrEmpty(componentExpectedSelectableClass))
                {
                    if (!string.IsNullOrEmpty(control.PropertyName))
                    {
                        AlfaClass ac = modelSource.FindClassByName(aViewDef.ClassName);

                        if (ac != null)
                        {
                            var property = ac.GlobalProperties.Find(control.PropertyName);

                            if (property != null)
                            {
                                componentExpectedSelectableClass = property.TypeInfoAsString;
                                parameterChecked = "Property TypeInfo";

                                if (!string.IsNullOrEmpty(componentExpectedSelectableClass))
                                {
                                    // Only this source turns on parent-class matching in
                                    // ValidCustomSelectorClassEntry. An empty TypeInfo string
                                    // leaves it false and moves on to the selector fallback.
                                    fromTypeInfo = true;
                                }
                            }
                        }
                    }

                    // That's only possible if both options above don't work, fall back to the
                    // smart control for the ObjectSelector specialization
                    if (string.IsNullOrEmpty(componentExpectedSelectableClass))
                    {
                        string selectorName = control.ObjectSelector;

                        if (!string.IsNullOrEmpty(selectorName))
                        {
                            if (selectorName.Contains(":"))
                            {
                                // For a qualified name, the text between the first and second
                                // colon is used, so "A:B" becomes "B".
                                selectorName = selectorName.Split(':')[1];
                            }

                            bool selectorIsEmpty = selectorName == "EMPTY_SelectorDef";
                            bool selectorFoundByName = modelSource.ViewManager.Selectors.FindByName(selectorName) != null;

                            // Only selectors that are neither the EMPTY_SelectorDef placeholder
                            // nor found in the Selectors collection are read from their XML
                            // definition. The other two cases leave the expected class empty, so
                            // the control is not checked.
                            if (!selectorIsEmpty && !selectorFoundByName)
                            {
                                try
                                {
                                    AlfaXmlObject o = modelSource.ViewManager.XmlObjects.FindByName(selectorName);

                                    if (o != null)
                                    {
                                        ObjectSelectorDef tempObjSelector = new ObjectSelectorDef();
                                        tempObjSelector.ReadXml(o.XmlDef, modelSource);

                                        // The selector's selectable classes are turned into one
                                        // comma-separated string, which is split again further
                                        // down.
                                        componentExpectedSelectableClass = tempObjSelector.SelectableClasses.ToCommaString();
                                        parameterChecked = "ObjectSelector";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure while reading the selector XML is only logged at
                                    // debug level, and this control is then skipped as having no
                                    // expected class.
                                    LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
                                }
                            }
                        }
                    }
                }

                // Controls where no source gives a class are skipped without an error.
                if (!string.IsNullOrEmpty(componentExpectedSelectableClass))
                {
                    List<string> searchClasses = new List<string>();

                    if (!string.IsNullOrEmpty(componentExpectedSelectableClass))
                    {
                        // For example, "A,B" becomes ["A","B"]. The parts are not trimmed, so the
                        // spacing in the string must match the entries exactly.
                        searchClasses.AddRange((componentExpectedSelectableClass).Split(','));
                    }

                    bool validSearchClassesFound = false;

                    // A single matching entry is enough to accept the control, and the loop stops
                    // at the first match.
                    for (int j = 0; j < custom_selector_entries.Count; ++j)
                    {
                        if (ValidCustomSelectorClassEntry(searchClasses, custom_selector_entries[j], modelSource, fromTypeInfo))
                        {
                            validSearchClassesFound = true;
                            break;
                        }
                    }

                    if (!validSearchClassesFound)
                    {
                        // A new row is added for each failing control. Every value is then written
                        // to index Count - 1, which is that new row.
                        errors.AddEmptyRow();
                        errors.PutValue(errors.Count - 1, "Error", "Custom Selector Misalignment");
                        errors.PutValue(errors.Count - 1, "CustomSelector", custom_selector_name);
                        errors.PutValue(errors.Count - 1, "RelatedObjectType", "View Control");
                        errors.PutValue(errors.Count - 1, "RelatedObjectName", aViewDef.Name + "->" + control.Name);
                        errors.PutValue(errors.Count - 1, "ValidationType", aCaseType);
                        errors.PutValue(errors.Count - 1, "ParameterChecked", parameterChecked);
                        errors.PutValue(errors.Count - 1, "ExpectedSelectorClass", componentExpectedSelectableClass);
                        errors.PutValue(errors.Count - 1, "Path", parentPath);
                    }
                }
            }

            // Presentation objects are checked with the same path, filters and errors dataset, so
            // their button errors go into the same list.
            for (int i = 0; i < aViewDef.PresentationObjects.Count; ++i)
            {
                AlfaPresentationDef targetAlfaViewDef = aViewDef.PresentationObjects[i];

                ValidateObjectViewDef(targetAlfaViewDef, parentPath, custom_selector_entries, custom_selector_name, aCaseType, errors, aHelper, checkObjectSelector, objectNameToCheck);
            }
        }

        /// <summary>
        /// Works like the control check in ValidateViewDef but for buttons. A button's expected
        /// class comes only from SelectedClass or its ObjectSelector; there is no property TypeInfo
        /// step and no parent-class matching.
        /// </summary>
        private void ValidateObjectViewDef(AlfaObjectDef aPresDef, string parentPath, List<string> custom_selector_entries, string custom_selector_name,
            string aCaseType, AlfaDataSet errors, AlfaMMDesignHelper aHelper, bool checkObjectSelector, string buttonNameToCheck = "")
        {
            if (aPresDef == null)
                return;

            AlfaModelSource modelSource = aHelper.DesignManager.ModelSource;

            string ownerObjectType = "";
            AlfaButtonArray buttonArray = new AlfaButtonArray();

            // AlfaObjectViewDef is tested first. Any other kind of definition keeps the empty
            // button array, so its loop does nothing.
            if (aPresDef is AlfaObjectViewDef)
            {
                buttonArray = ((AlfaObjectViewDef)aPresDef).GetAllButtons();
                ownerObjectType = "Object View Button";
            }
            else if (aPresDef is AlfaPresentationDef)
            {
                buttonArray = ((AlfaPresentationDef)aPresDef).GetAllButtons();
                ownerObjectType = "Presentation Object  Button";
            }

            for (int i = 0; i < buttonArray.Count; ++i)
            {
                AlfaButton button = buttonArray[i];

                // Uses the same filters as for controls: a matching selector when
                // checkObjectSelector is set, and the requested name when one is given.
                if (checkObjectSelector && button.ObjectSelector != custom_selector_name)
                    continue;

                if (!string.IsNullOrEmpty(buttonNameToCheck) && button.Name != buttonNameToCheck)
                    continue;

                string componentExpectedSelectableClass = button.SelectedClass;
                string parameterChecked = "SelectedClass";

                // That's only possible if the above is missing, check for the
                // ObjectSelector
                if (string.IsNullOrEmpty(componentExpectedSelectableClass))
                {
                    string selectorName = button.ObjectSelector;

                    if (!string.IsNullOrEmpty(selectorName))
                    {
                        if (selectorName.Contains(":"))
                        {
                            // Same selector-name handling as for controls: "A:B" is looked up as
                            // "B".
                            selectorName = selectorName.Split(':')[1];
                        }

                        bool selectorIsEmpty = selectorName == "EMPTY_SelectorDef";
                        bool selectorFoundByName = modelSource.ViewManager.Selectors.FindByName(selectorName) != null;

                        // Named selectors and the EMPTY_SelectorDef placeholder give no expected
                        // class, so such buttons are not checked.
                        if (!selectorIsEmpty && !selectorFoundByName)
                        {
                            try
                            {
                                AlfaXmlObject o = modelSource.ViewManager.XmlObjects.FindByName(selectorName);

                                if (o != null)
                                {
                                    ObjectSelectorDef tempObjSelector = new ObjectSelectorDef();
                                    tempObjSelector.ReadXml(o.XmlDef, modelSource);

                                    componentExpectedSelectableClass = tempObjSelector.SelectableClasses.ToCommaString();
                                    parameterChecked = "ObjectSelector";
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message);
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(componentExpectedSelectableClass))
                {
                    List<string> searchClasses = new List<string>();

                    if (!string.IsNullOrEmpty(componentExpectedSelectableClass))
                    {
                        searchClasses.AddRange((componentExpectedSelectableClass).Split(','));
                    }

                    bool validSearchClassesFound = false;

                    for (int j = 0; j < custom_selector_entries.Count; ++j)
                    {
                        if (ValidCustomSelectorClassEntry(searchClasses, custom_selector_entries[j], modelSource, false)) //Buttons don't exhibit TypeInfo behavior
                        {
                            validSearchClassesFound = true;
                            break;
                        }
                    }

                    // The error row names the owner definition and the button as "Owner->Button",
                    // and RelatedObjectType tells an object-view button apart from a
                    // presentation-object button.
                    if (!validSearchClassesFound)
                    {
                        errors.AddEmptyRow();
                        errors.PutValue(errors.Count - 1, "Error", "Custom Selector Misalignment");
                        errors.PutValue(errors.Count - 1, "CustomSelector", custom_selector_name);
                        errors.PutValue(errors.Count - 1, "RelatedObjectType", ownerObjectType);
                        errors.PutValue(errors.Count - 1, "RelatedObjectName", aPresDef.Name + "->" + button.Name);
                        errors.PutValue(errors.Count - 1, "ValidationType", aCaseType);
                        errors.PutValue(errors.Count - 1, "ParameterChecked", parameterChecked);
                        errors.PutValue(errors.Count - 1, "ExpectedSelectorClass", componentExpectedSelectableClass);
                        errors.PutValue(errors.Count - 1, "Path", parentPath);
                    }
                }
            }
        }
    } // end ClassModel_Updater
}
