/*
 * Writes the manager's view definitions as rows of the VIEW_CLASS class, reads them back, looks
 * them up by type string and merges in the content of another manager. Saving runs inside one
 * in-memory transaction: each collection is passed to SaveInstance with its name and a type tag,
 * and deleted objects are removed from the database. On commit the Changed flags are then cleared;
 * on failure the references listed in createdObjects are reset. Reading clears the manager and
 * parses each row's CONTENT as XML through ReadXmlElement. It then stamps the row's name and
 * reference onto the objects, drops view entries whose targets are gone, and sorts. FindViewObject
 * maps a type string to the matching collection. MergeContent uses the same containers to copy
 * objects in from another manager.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore
{
    public partial class AlfaViewManager : AlfaViewManagerDefs, IViewDefinitionsProviderService
    {
        #region Save To Database

        /// <summary>
        /// Saves every definition collection, then deletes removed objects, then finishes the
        /// transaction. Afterwards it resets the full-save flag and rescans the class-settings
        /// default, but only if nothing threw.
        /// </summary>
        public void SaveIntoDatabase()
        {
            // The class is looked up before the transaction starts, so a missing class throws
            // without leaving a transaction open.
            AlfaClass viewClass = ms.FindClassByName(VIEW_CLASS);
            if (viewClass == null)
            {
                throw new AlfaCoreException(Tr.Translate("The class <" + VIEW_CLASS + "> has not been found"));
            }

            // bCommitInMemory becomes true only as the last step of the try block. Any exception
            // in between makes the finally block roll the transaction back.
            ms.StartInMemoryTransaction(true);
            bool bCommitInMemory = false;
            try
            {
                // When bEmptyBySave is set, every existing row is deleted first, so the loops
                // below rewrite the whole table.
                if (bEmptyBySave)
                {
                    ms.DB.EmptyInstanceTable(viewClass, true, true);
                }
                ms.FlushClassInstances(viewClass);

                // AppEnv is a single object, not a collection, so it is saved once. The last
                // argument of each SaveInstance call is the type tag for that kind of definition.
                SaveInstance(viewClass, this.appEnv, this.appEnv.Name, "AppEnv");

                for (int i = 0; i < this.applications.Count; i++)
                {
                    SaveInstance(viewClass, this.applications[i], this.applications[i].Name, "Application");
                }
                for (int i = 0; i < this.explorers.Count; i++)
                {
                    SaveInstance(viewClass, this.explorers[i], this.explorers[i].Name, "Explorer");
                }
                for (int i = 0; i < this.workSpaces.Count; i++)
                {
                    SaveInstance(viewClass, this.workSpaces[i], this.workSpaces[i].Name, "Workspace");
                }
                for (int i = 0; i < this.views.Count; i++)
                {
                    // Only views whose DesignType is Undefined are written as "View" rows. Other design
                    // types are not stored by this loop.
                    if (this.views[i].DesignType == AlfaViewDef.DesignTypes.Undefined)
                    {
                        SaveInstance(viewClass, this.views[i], this.views[i].Name, "View");
                    }
                }
                for (int i = 0; i < this.xmlObjects.Count; i++)
                {
                    SaveInstance(viewClass, this.xmlObjects[i], this.xmlObjects[i].Name, "XmlObject");
                }
                for (int i = 0; i < this.businessFunctions.Count; i++)
                {
                    SaveInstance(viewClass, this.businessFunctions[i], this.businessFunctions[i].Name, "BusinessFunction");
                }

                for (int i = 0; i < this.objectViews.Count; i++)
                {
                    SaveInstance(viewClass, this.objectViews[i], this.objectViews[i].Name, "ObjectView");
                }
                for (int i = 0; i < this.editViews.Count; i++)
                {
                    SaveInstance(viewClass, this.editViews[i], this.editViews[i].Name, "InstanceEditor");
                }

                for (int i = 0; i < this.classSetArray.Count; i++)
                {
                    SaveInstance(viewClass, this.classSetArray[i], this.classSetArray[i].Name, "ClassSettings");
                }

                for (int i = 0; i < this.presentations.Count; i++)
                {
                    SaveInstance(viewClass, this.presentations[i], this.presentations[i].Name, "PresentationObject");
                }
                for (int i = 0; i < this.monitors.Count; i++)
                {
                    SaveInstance(viewClass, this.monitors[i], this.monitors[i].Name, "StateMonitor");
                }
                for (int i = 0; i < this.solManagers.Count; i++)
                {
                    SaveInstance(viewClass, this.solManagers[i], this.solManagers[i].Name, "SolutionManager");
                }

                for (int i = 0; i < this.customEditors.Count; i++)
                {
                    SaveInstance(viewClass, this.customEditors[i], this.customEditors[i].Name, "CustomEditor");
                }
                for (int i = 0; i < this.textTemplates.Count; i++)
                {
                    SaveInstance(viewClass, this.textTemplates[i], this.textTemplates[i].Name, "TextTemplate");
                }
                for (int i = 0; i < this.iconGroups.Count; i++)
                {
                    SaveInstance(viewClass, this.iconGroups[i], this.iconGroups[i].Name, "IconGroupDef");
                }

                // Icons are not written as view rows. Only icons whose Changed flag is set go
                // through IconManager.SaveIcon, inside the same transaction.
                AlfaIconArray icons = ms.IconManager.GetAllIcons();
                for (int i = 0; i < icons.Count; i++)
                {
                    AlfaIcon icon = icons[i];
                    if (icon.Changed)
                    {
                        ms.IconManager.SaveIcon(icon);
                    }
                }
                for (int i = 0; i < this.wizards.Count; i++)
                {
                    // A wizard without a Guid gets a new one before saving, so the stored wizard
                    // always carries a Guid.
                    if (this.wizards[i].Guid == "")
                    {
                        this.wizards[i].Guid = AlfaGuid.New();
                    }
                    SaveInstance(viewClass, this.wizards[i], this.wizards[i].Name, "Wizard");
                }
                for (int i = 0; i < this.viewSchemes.Count; i++)
                {
                    SaveInstance(viewClass, this.viewSchemes[i], this.viewSchemes[i].Name, "ViewScheme");
                }
                for (int i = 0; i < this.selectors.Count; i++)
                {
                    SaveInstance(viewClass, this.selectors[i], this.selectors[i].Name, "Selector");
                }
                for (int i = 0; i < this.decisionTrees.Count; i++)
                {
                    SaveInstance(viewClass, this.decisionTrees[i], this.decisionTrees[i].Name, "DecisionTree");
                }

                for (int i = 0; i < this.visualizationItems.Count; i++)
                {
                    SaveInstance(viewClass, this.visualizationItems[i], this.visualizationItems[i].Name, "VisualizationItem");
                }
                for (int i = 0; i < this.guiSchemes.Count; i++)
                {
                    SaveInstance(viewClass, this.guiSchemes[i], this.guiSchemes[i].Name, "GuiScheme");
                }

                for (int i = 0; i < this.conditions.Count; i++)
                {
                    SaveInstance(viewClass, this.conditions[i], this.conditions[i].Name, "Condition");
                }
                for (int i = 0; i < this.actions.Count; i++)
                {
                    SaveInstance(viewClass, this.actions[i], this.actions[i].Name, "Action");
                }

                for (int i = 0; i < this.widgets.Count; i++)
                {
                    SaveInstance(viewClass, this.widgets[i], this.widgets[i].Name, "Widget");
                }

                for (int i = 0; i < this.guidedDataViews.Count; i++)
                {
                    SaveInstance(viewClass, this.guidedDataViews[i], this.guidedDataViews[i].Name, "GuidedDataView");
                }

                for (int i = 0; i < this.categorizedVisualItems.Count; i++)
                {
                    SaveInstance(viewClass, this.categorizedVisualItems[i], this.categorizedVisualItems[i].Name, "CategorizedVisualItem");
                }

                if (!bEmptyBySave)
                {
                    //delete removed items only if partial save (bEmptyBySave is false) 
                    for (int i = 0; i < this.removedObjects.Count; i++)
                    {
                        ms.DeleteInstanceCascade(new AlfaInstRef(this.removedObjects[i]));
                    }
                }
                // removedObjects is emptied in both modes. After a full save the table was already
                // emptied, so those rows no longer exist.
                this.removedObjects.Clear();
                
                // This line runs only if every write above succeeded.
                bCommitInMemory = true;
            }
            finally
            {
                try
                {
                    // Commits when bCommitInMemory is true and rolls back otherwise.
                    ms.EndInMemoryTransaction(bCommitInMemory,false);
                    if (bCommitInMemory)
                    {
                        // The event runs before ClearChanges, so handlers still see the Changed
                        // flags set by this session.
                        RaiseOnSavedIntoDatabaseEvent();
                        ClearChanges();
                    }
                    else
                    {
                        // On rollback, the objects whose Reference is listed in createdObjects get
                        // an empty reference again. They then no longer point at rows that were
                        // never committed.
                        ClearCreatedObjects();
                    }
                }
                catch (Exception ex)
                {
                    // If ending the transaction, the event or ClearChanges throws, the created
                    // references are reset the same way before the exception propagates.
                    ClearCreatedObjects();
                    throw ex;
                }
            }

            // This line is reached only after a successful save, so after a failure bEmptyBySave
            // stays set and the next save empties the table again.
            bEmptyBySave = false;
            this.ClassSettingsArray.RescanDefault();
        }
        /// <summary>
        /// Handler exceptions are caught and written to the debug log. A failing subscriber
        /// therefore cannot turn a committed save into an error.
        /// </summary>
        private void RaiseOnSavedIntoDatabaseEvent()
        {
            try
            {
                OnSavedIntoDatabase?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, "Exception occurred while raising 'OnSaveIntoDatabase' event: " + e.Message, e);
            }
        }

        /// <summary>
        /// Resets Changed on every object from GetAllObjectsInSingleArray, skipping null entries,
        /// and forgets the created references. This marks the current state as saved.
        /// </summary>
        public void ClearChanges()
        {
            List<AlfaObjectDef> allList = GetAllObjectsInSingleArray();
            for (int i = 0; i < allList.Count; i++)
            {
                AlfaObjectDef obj = allList[i];
                if (obj != null)
                {
                    obj.Changed = false;
                }
            }
            createdObjects.Clear();
        }
        /// <summary>
        /// Sets Reference to AlfaReference.Empty on each object whose reference appears in
        /// createdObjects, then empties that list. Objects with other references keep them.
        /// </summary>
        public void ClearCreatedObjects()
        {
            List<AlfaObjectDef> allList = this.GetAllObjectsInSingleArray();
            for (int i = 0; i < allList.Count; i++)
            {
                AlfaObjectDef obj = allList[i];
                if (obj != null && createdObjects.Contains(obj.Reference))
                {
                    obj.Reference = AlfaReference.Empty;
                }
            }
            createdObjects.Clear();
        }
        #endregion

        #region Read from Database

        /// <summary>
        /// Clears the manager first, so the result holds only what is stored in the database.
        /// Row-level failures are collected in readErrors instead of being thrown.
        /// </summary>
        public void ReadFromDatabase()
        {
            this.Clear();
            AlfaClass viewClass = ms.FindClassByName(VIEW_CLASS);
            if (viewClass == null)
            {
                throw new AlfaCoreException(Tr.Translate("The class <" + VIEW_CLASS + "> has not been found"));
            }

            AlfaStrArray strArr = new AlfaStrArray();
            strArr.Add("NAME");
            strArr.Add("TYPE");
            strArr.Add("CONTENT");
            // TECHCOMMENT is requested only if the class defines it. The loop reads column index 3
            // only when the dataset actually contains that column.
            if (viewClass.HasProperty("TECHCOMMENT")) strArr.Add("TECHCOMMENT");
            AlfaSql sql = new AlfaSql(viewClass.Name, strArr.ToCommaString());
            AlfaDataSet ds = ms.GetDataSet(sql);
            // readErrors is reset on every read, so it describes only the latest load.
            readErrors.Clear();

            for (int i = 0; i < ds.Count; i++)
            {
                string iname = ds[i].GetString(0, false);
                string itype = ds[i].GetString(1, false);
                string icontent = ds[i].GetString(2, false);
                string techcomment = "";
                if (ds.Columns.Contains("TECHCOMMENT"))
                {
                    techcomment = ds[i].GetString(3, false);
                }

                // Rows with an empty CONTENT are skipped silently and add nothing to readErrors.
                if (icontent == "")
                {
                    continue;
                }
                System.IO.StringReader srdr = null;
                System.Xml.XmlTextReader xrdr = null;
                try
                {
                    srdr = new System.IO.StringReader(icontent);
                    xrdr = new System.Xml.XmlTextReader(srdr);
                    // With XmlResolver set to null, the reader does not resolve external DTDs or
                    // entities named in the stored XML.
                    xrdr.XmlResolver = null;

                    // ReadXmlElement is called at each node the reader reaches. Every non-null
                    // result gets this row's name, comment and reference, even when one CONTENT
                    // yields several objects.
                    while (xrdr.Read())
                    {
                        AlfaObjectDef resultObj = ReadXmlElement(xrdr, false, true);
                        if (resultObj != null)
                        {
                            // A non-blank NAME column overrides the name from the XML. For
                            // example, XML name "A" with NAME "B" gives "B", while a blank NAME
                            // keeps "A".
                            if (!resultObj.Name.Equals(iname) && !String.IsNullOrWhiteSpace(iname))
                            {
                                resultObj.Name = iname;
                            }
                            // The tech comment follows the same rule: a non-blank column value
                            // replaces the one parsed from XML.
                            if (!resultObj.TechComment.Equals(techcomment) && !String.IsNullOrWhiteSpace(techcomment))
                            {
                                resultObj.TechComment = techcomment;
                            }
                            // Stores the row's reference on the object, so FindViewObject by
                            // reference and later saves can find this row.
                            resultObj.Reference = ds[i].Reference;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The message names the row and its type. Reading continues with the next row.
                    readErrors.Add("Error reading " + iname + "(" + itype + ") " + e.Message);
                }
                finally
                {
                    if (srdr != null) srdr.Close();
                    if (xrdr != null) xrdr.Close();
                }
            }
            // The pruning runs only after all rows are loaded, because an entry may point to a
            // graphic view or workspace stored in a later row.
            for (int i = 0; i < this.objectViews.Count; i++)
            {
                RescanViewEntries(this.objectViews[i].Entries);
            }
            for (int i = 0; i < this.workSpaces.Count; i++)
            {
                RescanViewEntries(this.workSpaces[i].Entries);
            }
            for (int i = 0; i < this.explorers.Count; i++)
            {
                AlfaExplorerDef explorer = this.explorers[i];
                for (int j = 0; j < explorer.Nodes.Count; j++)
                {
                    RescanViewEntries(explorer.Nodes[j].Entries);
                }
            }
            for (int i = 0; i < this.guidedDataViews.Count; i++)
            {
                RescanViewEntries(this.guidedDataViews[i].Entries);
            }
            this.ClassSettingsArray.RescanDefault();
            // LoadTimeStamp records the time of this load as DateTime ticks, after sorting.
            this.Sort();

            LoadTimeStamp = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Makes a GUI scheme current: the first scheme marked Default, otherwise the first in the
        /// list, or a new "Default Scheme" that is added to the list when none exist. In every case
        /// the current scheme is then forced to be Default, named "Default Scheme" and Public.
        /// </summary>
        public void SetCurrentGuiScheme()
        {
            if (this.guiSchemes.Count > 0)
            {
                AlfaGuiScheme defaultScheme = null;
                for (Int32 i = 0; i < this.guiSchemes.Count; i++)
                {
                    AlfaGuiScheme oGs = this.guiSchemes[i];
                    if (oGs.Default)
                    {
                        defaultScheme = oGs;
                        break;
                    }
                }
                // The custom logo path is read from the outgoing current scheme and put back on
                // the new one, so switching schemes keeps it.
                String customLogoRelPath = AlfaGuiScheme.CurrentScheme.CustomLogoRelPath;
                // The chosen scheme is passed to the AlfaGuiScheme constructor, and the object it
                // builds becomes the current scheme.
                AlfaGuiScheme.SetCurrentScheme(new AlfaGuiScheme(defaultScheme ?? this.guiSchemes[0]));
                AlfaGuiScheme.CurrentScheme.CustomLogoRelPath = customLogoRelPath;
            }
            else
            {
                AlfaGuiScheme.SetCurrentScheme(new AlfaGuiScheme("Default Scheme"));
                this.guiSchemes.Add(AlfaGuiScheme.CurrentScheme);
            }
            AlfaGuiScheme.CurrentScheme.Default = true;
            AlfaGuiScheme.CurrentScheme.Name = "Default Scheme";
            AlfaGuiScheme.CurrentScheme.Accessibility = AlfaAccessibility.Public;
        }

        /// <summary>
        /// Removes entries whose targets no longer exist. The loop runs backwards so RemoveAt does
        /// not shift entries still to be visited. For example, with [A, B, C], removing C at index
        /// 2 leaves A and B at 0 and 1.
        /// </summary>
        internal void RescanViewEntries(AlfaViewEntryArray entries)
        {
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                AlfaViewEntry entry = entries[i];
                switch (entry.Type)
                {
                    // Child entries and every type not listed below are always kept.
                    case AlfaViewEntry.Types.Child:
                        continue;
                    // GraphicView and Workspace entries are kept only if a definition with that
                    // name exists.
                    case AlfaViewEntry.Types.GraphicView:
                        if (GetGraphicViewDef(entry.Name) == null)
                        {
                            entries.RemoveAt(i);
                        }
                        continue;
                    case AlfaViewEntry.Types.Workspace:
                        if (GetWorkSpaceDef(entry.Name) == null)
                        {
                            entries.RemoveAt(i);
                        }
                        continue;
                    // Call entries are kept only when they have a Profile. An entry without one is
                    // removed.
                    case AlfaViewEntry.Types.Call:
                        if (entry.Profile != null)
                        {
                            continue;
                        }
                        entries.RemoveAt(i);
                        continue;
                    default:
                        continue;
                }
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Resolves a type tag and name to a definition, or returns null for an unknown tag. AppEnv
        /// ignores the name. "View" and "GraphicView" both search views, and "Matrix" shares the
        /// presentations collection.
        /// </summary>
        public AlfaObjectDef FindViewObject(string aType, string aName)
        {
            switch (aType)
            {
                case "AppEnv":
                    return this.appEnv;
                case "Application":
                    return this.applications.FindByName(aName);
                case "Explorer":
                    return this.explorers.FindByName(aName);
                case "WorkSpace":
                    return this.workSpaces.FindByName(aName);
                case "View":
                    return this.views.FindByName(aName);
                case "GraphicView":
                    return this.views.FindByName(aName);
                case "InstanceEditor":
                    return this.editViews.FindByName(aName);
                case "ClassSettings":
                    return this.classSetArray.FindByName(aName);
                case "Matrix":
                case "PresentationObject":
                    return this.presentations.FindByName(aName);
                case "StateMonitor":
                    return this.monitors.FindByName(aName);
                case "SolutionManager":
                    // Solution managers are searched with Find, and the two visualization
                    // collections below through their string indexer, not FindByName.
                    return this.solManagers.Find(aName);
                case "XmlObject":
                    return this.xmlObjects.FindByName(aName);
                case "BusinessFunction":
                    return this.businessFunctions.FindByName(aName);
                case "ObjectView":
                    return this.objectViews.FindByName(aName);
                case "CustomEditor":
                    return this.customEditors.FindByName(aName);
                case "Widget":
                    return this.widgets.FindByName(aName);
                case "TextTemplate":
                    return this.textTemplates.FindByName(aName);
                case "IconGroupDef":
                    return this.iconGroups.FindByName(aName);
                case "Wizard":
                    return this.wizards.FindByName(aName);
                case "ViewScheme":
                    return this.viewSchemes.FindByName(aName);
                case "Selector":
                    return this.selectors.FindByName(aName);
                case "DecisionTree":
                    return this.decisionTrees.FindByName(aName);
                case "VisualizationItem":
                    return this.visualizationItems[aName];
                case "GuiScheme":
                    return this.guiSchemes.FindByName(aName);
                case "Condition":
                    return this.conditions.FindByName(aName);
                case "Action":
                    return this.actions.FindByName(aName);
                case "GuidedDataView":
                    return this.guidedDataViews.FindByName(aName);
                case "CategorizedVisualItem":
                    return this.categorizedVisualItems[aName];
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same mapping as the name lookup, but by reference, and "ClassViews" is also accepted as
        /// an alias for class settings.
        /// </summary>
        public AlfaObjectDef FindViewObject(string aType, AlfaReference aRef)
        {
            switch (aType)
            {
                case "AppEnv":
                    return this.appEnv;
                case "Application":
                    return this.applications.FindByReference(aRef);
                case "Explorer":
                    return this.explorers.FindByReference(aRef);
                case "WorkSpace":
                    return this.workSpaces.FindByReference(aRef);
                case "View":
                    return this.views.FindByReference(aRef);
                case "GraphicView":
                    return this.views.FindByReference(aRef);
                case "InstanceEditor":
                    return this.editViews.FindByReference(aRef);
                case "ClassSettings":
                case "ClassViews":
                    return this.classSetArray.FindByReference(aRef);
                case "Matrix":
                case "PresentationObject":
                    return this.presentations.FindByReference(aRef);
                case "StateMonitor":
                    return this.monitors.FindByReference(aRef);
                case "SolutionManager":
                    return this.solManagers.FindByReference(aRef);
                case "XmlObject":
                    return this.xmlObjects.FindByReference(aRef);
                case "BusinessFunction":
                    return this.businessFunctions.FindByReference(aRef);
                case "ObjectView":
                    return this.objectViews.FindByReference(aRef);
                case "CustomEditor":
                    return this.customEditors.FindByReference(aRef);
                case "Widget":
                    return this.widgets.FindByReference(aRef);
                case "TextTemplate":
                    return this.textTemplates.FindByReference(aRef);
                case "IconGroupDef":
                    return this.iconGroups.FindByReference(aRef);
                case "Wizard":
                    return this.wizards.FindByReference(aRef);
                case "ViewScheme":
                    return this.viewSchemes.FindByReference(aRef);
                case "Selector":
                    return this.selectors.FindByReference(aRef);
                case "DecisionTree":
                    return this.decisionTrees.FindByReference(aRef);
                case "VisualizationItem":
                    return this.visualizationItems[aRef];
                case "GuiScheme":
                    return this.guiSchemes.FindByReference(aRef);
                case "Condition":
                    return this.conditions.FindByReference(aRef);
                case "Action":
                    return this.actions.FindByReference(aRef);
                case "GuidedDataView":
                    return this.guidedDataViews.FindByReference(aRef);
                case "CategorizedVisualItem":
                    return this.categorizedVisualItems[aRef];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tests the tag against a fixed list. This list differs from the tags FindViewObject
        /// resolves: "Navigator", for example, is valid here, but FindViewObject returns null for
        /// it.
        /// </summary>
        public bool IsViewObjectValidType(string aType)
        {
            switch (aType)
            {
                case "AppEnv":
                case "Matrix":
                case "Wizard":
                case "Action":
                case "Application":
                case "GraphicView":
                case "StyleObject":
                case "Explorer":
                case "ShowView":
                case "Selector":
                case "Navigator":
                case "WorkSpace":
                case "ClassView":
                case "XmlObject":
                case "Condition":
                case "View":
                case "InstanceEditor":
                case "BusinessModule":
                case "GuidedDataView":
                case "PresentationObject":
                case "ObjectPresentation":
                case "StateMonitor":
                case "CustomEditor":
                case "TextTemplate":
                case "IconGroupDef":
                case "DecisionTree":
                case "SolutionManager":
                case "BusinessFunction":
                case "ObjectView":
                case "AlfaGuiScheme":
                case "VisualizationItem":
                case "CategorizedVisualItem":
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Merge

        /// <summary>
        /// Merges every object of srcManager into the matching container of this manager, matching
        /// names case-insensitively. New objects are added, and existing ones are overwritten by an
        /// XML copy. With bReplace, objects missing from the source are then removed.
        /// </summary>
        public void MergeContent(AlfaViewManager srcManager, bool bReplace, bool bSystem)
        {
            AlfaNameObjectCollection containers = this.GetAllContainers();
            List<AlfaObjectDef> srcList = srcManager.GetAllObjectsInSingleArray();
            foreach (AlfaObjectDef srcObj in srcList)
            {
                // The container key comes from the source object. If this manager has no such
                // container, or it is not an IList, dstObj is null and the object is treated as
                // new.
                IList list = containers[srcObj.GetDefContainer()] as IList;
                AlfaObjectDef dstObj = list?.OfType<AlfaObjectDef>().FirstOrDefault(obj => obj.Name.Equals(srcObj.Name, StringComparison.InvariantCultureIgnoreCase));
                if (dstObj == null)
                {
                    // Without bSystem, only public source objects are added. The source object
                    // itself is added, not a copy, and it is marked Changed so the next save
                    // writes it.
                    if (bSystem || srcObj.IsPublic)
                    {
                        srcObj.Changed = true;
                        this.AddObject(srcObj);
                    }
                }
                else if (bSystem || (dstObj.IsPublic && srcObj.IsPublic))
                {
                    // The check is on the exact type, so subclasses are not matched. Nodes,
                    // methods and entries are emptied first, so the copied content starts from
                    // empty lists.
                    if (dstObj.GetType() == typeof(AlfaExplorerDef))
                    {
                        ((AlfaExplorerDef)dstObj).Nodes.Clear();
                        ((AlfaExplorerDef)dstObj).Methods.Clear();
                    }
                    if (dstObj.GetType() == typeof(AlfaWorkSpaceDef))
                    {
                        ((AlfaWorkSpaceDef)dstObj).Entries.Clear();
                    }
                    // Copies the source into the existing object through its XML element tag.
                    // dstObj keeps its own identity and Reference, and is marked Changed.
                    XmlSerializableUtils.Copy(srcObj, srcObj.XmlElementTag, dstObj);
                    dstObj.Changed = true;
                }
            }

            // Removes each destination object with no source object of the same name and type.
            // Only non-public objects are removed when bSystem is set, and only public ones
            // otherwise. For example, without bSystem, a public "X" absent from the source is
            // removed while a private "Y" stays.
            if (bReplace)
            {
                // GetAllObjectsInSingleArray is called once for the loop, so removing objects does
                // not change the list being iterated.
                foreach (AlfaObjectDef dstObj in GetAllObjectsInSingleArray())
                {
                    if (srcManager.GetObject(dstObj.Name, dstObj.GetDefType()) == null)
                    {
                        if ((bSystem && !dstObj.IsPublic) || (!bSystem && dstObj.IsPublic))
                        {
                            this.RemoveObject(dstObj);
                            this.RemoveObjectFromArray(dstObj);
                        }
                    }
                }
            }
        }

        #endregion

    }
}
