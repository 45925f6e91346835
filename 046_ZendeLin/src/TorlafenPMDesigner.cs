/*
 * Manages a designer tree of presentation-model definitions: it decides which tree nodes count as
 * manager objects, prepares the selector or editor data that each explorer menu command needs
 * before the base class handles it, and builds context menus per node. Nodes are classified by the
 * runtime type of their Tag or by exact string tags such as "XmlObjects". PreprocessEvent clears
 * the shared state, then for a known command calls CreateEditEvent and publishes the offered
 * choices in Globals["PM_Selector_Range"], sometimes with a preselected value in tmpInstance. Init
 * must run before use, since it creates the explorer and property grid and then rescans the tree.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.Expand;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD
    {
        /// <summary>
        /// Assigned to settingsKey in the constructor, so the settings for this designer are kept
        /// under this key.
        /// </summary>
        private const string ModuleName = "PMDesigner";
        /// <summary>
        /// Backing field for EnableCreateAsCopy, which starts as true.
        /// </summary>
        private bool bEnableCreateAsCopy = true;
        /// <summary>
        /// Backing field for IsRootManager, which starts as true.
        /// </summary>
        private bool bIsRootManager = true;
        /// <summary>
        /// The empty initial value is always replaced in the constructor by the message returned
        /// from Tr.Translate.
        /// </summary>
        private string pasteErrorMsg = "";

        public bool IsRootManager { get => bIsRootManager; set => bIsRootManager = value; }

        /// <summary>
        /// Root nodes of the tree's sections. IsManagerObject compares editViewRoot,
        /// classSettingsRoot, viewSchemeRoot and wizardRoot by reference, so a node matches only if
        /// it is the very instance held in one of these fields.
        /// </summary>
        private AlfaExplNode root;
        private AlfaExplNode applRoot;
        private AlfaExplNode editViewRoot;
        private AlfaExplNode classSettingsRoot;
        private AlfaExplNode presentationRoot;
        private AlfaExplNode monitorRoot;
        private AlfaExplNode styleRoot;
        private AlfaExplNode xmlObjectRoot;
        private AlfaExplNode objManagerRoot;
        private AlfaExplNode objectViewRoot;
        private AlfaExplNode explorersRoot;
        private AlfaExplNode customEditorRoot;
        private AlfaExplNode textTemplateRoot;
        private AlfaExplNode wizardRoot;
        private AlfaExplNode viewSchemeRoot;
        private AlfaExplNode selectorRoot;
        private AlfaExplNode visualizationRoot;
        private AlfaExplNode widgetRoot;
        private AlfaExplNode conditionRoot;

        /// <summary>
        /// Sets settingsKey and the paste error text once per designer, after the base constructor
        /// has run with the view and control.
        /// </summary>
        public AlfaPMDesigner(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {

            settingsKey = ModuleName;
            pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Class Management
        ///////////////////////////////////////////////////////////////////////////////

        public override string GetExpandModuleName()
        {
            // Returns the base module name unchanged, not ModuleName.
            return base.GetExpandModuleName();
        }

        /// <summary>
        /// Runs a chain of tests on aNode and returns true at the first one that matches; if none
        /// does, it returns false. String tags are compared exactly and case-sensitively, so a node
        /// tagged "XmlObjectGroup" returns true while one tagged "xmlobjects" falls through to
        /// false. A null Tag fails every type test. aNode itself must not be null, because every
        /// test reads aNode.Tag.
        /// </summary>
        public bool IsManagerObject(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaAppEnvDef)
            {
                return true;
            }
            if (aNode.Tag is string && (string)aNode.Tag == "Applications")
            {
                return true;
            }
            // The edit-view root matches by identity, and any node whose string tag is "GROUP"
            // matches as well.
            if (aNode == editViewRoot || (aNode.Tag is string && aNode.Tag.ToString() == "GROUP"))
            {
                return true;
            }
            if (aNode.Tag is string && ((string)aNode.Tag).Equals("CustomEditors"))
            {
                return true;
            }
            if (aNode == classSettingsRoot)
            {
                return true;
            }
            if (aNode == viewSchemeRoot)
            {
                return true;
            }
            if (aNode.Tag is string && (string)aNode.Tag == "PresentationObjects")
            {
                return true;
            }
            if (aNode.Tag is string && (string)aNode.Tag == "PresentationGroup")
            {
                return true;
            }
            if (aNode.Tag is AlfaXmlObject)
            {
                return true;
            }
            // Both the XML object section and its groups count as manager nodes.
            if (aNode.Tag is string)
            {
                if ((string)aNode.Tag == "XmlObjects" || (string)aNode.Tag == "XmlObjectGroup")
                {
                    return true;
                }
            }
            if (aNode.Tag is AlfaSolutionManagerDef)
            {
                return true;
            }
            // Both the text template section and its groups count as manager nodes.
            if (aNode.Tag is string)
            {
                if ((string)aNode.Tag == "TextTemplates" || (string)aNode.Tag == "TextTemplateGroup")
                {
                    return true;
                }
            }
            if (aNode.Tag is string && (string)aNode.Tag == "Icon Gallery")
            {
                return true;
            }
            // The wizard root matches by identity, and wizard group nodes match by their string
            // tag.
            if (aNode == wizardRoot || (aNode.Tag is string && (string)aNode.Tag == "WizardGroup"))
            {
                return true;
            }
            if (aNode.Tag is DataWorkbenchDef)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardDef)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardStep)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardActionArray)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardCheckArray)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardConditionArray)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardCondition)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardAction)
            {
                return true;
            }
            if (aNode.Tag is AlfaWizardCheck)
            {
                return true;
            }
            // The remaining section and group nodes below are also identified by fixed string
            // tags.
            if (aNode.Tag is string && (string)aNode.Tag == "AllViews")
            {
                return true;
            }
            if (aNode.Tag is string)
            {
                if ((string)aNode.Tag == "Monitor Templates" || (string)aNode.Tag == "ObjectViewGroup")
                {
                    return true;
                }
            }
            if (aNode.Tag is string && ((string)aNode.Tag).Equals("SolutionManagers"))
            {
                return true;
            }
            if (aNode.Tag is AlfaAppDef)
            {
                return true;
            }
            if (aNode.Tag is AlfaExplorerDef)
            {
                return true;
            }
            if (aNode.Tag is AlfaExplNodeDef)
            {
                return true;
            }
            // A view entry standing for a workspace counts the same as a TorlafenWorkSpaceDef tag.
            if (aNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(aNode))
            {
                return true;
            }
            if (aNode.Tag is AlfaViewEntry)
            {
                return true;
            }
            // A view entry standing for a graphic view counts the same as a TorlafenViewDef tag.
            if (aNode.Tag is AlfaViewDef || IsViewEntryGraphicView(aNode))
            {
                return true;
            }
            if (aNode.Tag is AlfaVisibilityRule)
            {
                return true;
            }
            if (IsViewEntryProfile(aNode))
            {
                return true;
            }
            if (aNode.Tag is ProfileGroupDef)
            {
                return true;
            }
            if (aNode.Tag is ProfilePropertyDef)
            {
                return true;
            }
            if (aNode.Tag is AlfaClassSettings)
            {
                return true;
            }
            if (aNode.Tag is AlfaViewScheme)
            {
                return true;
            }
            // A view definition has already returned true above, so this test adds the other
            // presentation definitions.
            if (aNode.Tag is AlfaPresentationDef && !(aNode.Tag is AlfaViewDef))
            {
                return true;
            }
            // Only buttons whose Parent is null count, which means top-level buttons and not
            // buttons nested in another element.
            if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
            {
                return true;
            }
            if (aNode.Tag is AlfaObjectViewDef)
            {
                return true;
            }
            // In design mode a cockpit always counts, and the parent is not inspected. Otherwise
            // the parent node's Tag is cast to AlfaObjectViewDef, so the cockpit must sit directly
            // under an object view node, and it counts only when that view is not private. If it
            // does not count, the remaining tests below run.
            if (aNode.Tag is AlfaObjectCockpitDef)
            {
                if (IsDesignMode || ((AlfaObjectViewDef)aNode.Parent.Tag).IsPrivate == false)
                {
                    return true;
                }
            }
            if (aNode.Tag is AlfaTextTemplate)
            {
                return true;
            }
            if (aNode.Tag is AlfaLocaleTextTemplate)
            {
                return true;
            }
            if (aNode.Tag is AlfaTextTemplateQuery)
            {
                return true;
            }
            if (aNode.Tag is AlfaIconGroupDef)
            {
                return true;
            }
            if (aNode.Tag is AlfaSelectorDef)
            {
                return true;
            }
            if (aNode.Tag is string && (string)aNode.Tag == "DecisionTrees")
            {
                return true;
            }
            if (aNode.Tag is DecisionTreeDef)
            {
                return true;
            }
            if (aNode.Tag is DecisionTreeNodeDef)
            {
                return true;
            }
            if (aNode.Tag is DecisionTreeBranchDef)
            {
                return true;
            }
            if (aNode.Tag is VisualizationItem)
            {
                return true;
            }
            if (aNode.Tag is AlfaConditionDef)
            {
                return true;
            }
            // Reached only when no test above matched.
            return false;
        }

        /// <summary>
        /// Clears the shared state, prepares the data the editor needs for explorer menu commands,
        /// and then hands the event to the base class. An Explorer_MenuCmd event with an empty or
        /// missing cmd returns early, so the base class never sees it. Commands with no case below
        /// go straight to the base.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            // Reset for every event, including events this method does not handle, so values from
            // an earlier event are not kept.
            state.Clear();
            switch (e.Type)
            {
                case PresentationEventType.Explorer_MenuCmd:

                    // The command name comes from the event's "cmd" XML attribute.
                    string cmd = e.XmlAttributes["cmd"];
                    if (string.IsNullOrEmpty(cmd))
                    {
                        return;
                    }
                    // Each case here picks the editor through CreateEditEvent and usually
                    // publishes its choices in Globals["PM_Selector_Range"]. Any preset in
                    // tmpInstance is written only after CreateEditEvent has been called.
                    switch (cmd)
                    {
                        case "CmSaveChangesByDate":
                        {
                            // Presets the editor's Date value to today.
                            CreateEditEvent(e, cmd, "SaveChangesByDate");
                            tmpInstance.PutValue("Date", DateTime.Today);
                            break;
                        }
                        case "CmManageAppExplorers":
                        {
                            // Offers every explorer name, in name order, and preselects the
                            // explorers already listed on the selected application.
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            AlfaExplorerDefArray allExplorers = ModelSource.ViewManager.Explorers;
                            allExplorers.SortByName();
                            AlfaStrArray range2 = new AlfaStrArray();
                            for (int j = 0; j < allExplorers.Count; j++)
                            {
                                range2.Add(allExplorers[j].Name);
                            }
                            Globals["PM_Selector_Range"] = range2;
                            // The selected node must carry a TorlafenAppDef for this command.
                            AlfaAppDef appDef = (AlfaAppDef)SelectedNode.Tag;
                            AlfaStrArray selection2 = new AlfaStrArray();
                            for (int j = 0; j < appDef.Explorers.Count; j++)
                            {
                                selection2.Add(appDef.Explorers[j]);
                            }
                            tmpInstance.PutValue("StringArray", selection2);
                            break;
                        }
                        case "CmNewExplNode":
                        {
                            // Offers all class names sorted. The first name is preselected only
                            // when the list is not empty; with no classes, "String" is left unset.
                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            AlfaStrArray viewsName = ModelSource.GetAllClassNames();
                            viewsName.Sort();
                            Globals["PM_Selector_Range"] = viewsName;
                            if (viewsName.Count > 0)
                            {
                                tmpInstance.PutValue("String", viewsName[0]);
                            }
                            break;
                        }
                        // Which workspaces are offered depends on the selection. An explorer node
                        // definition or a non-public object view is offered all workspaces. A
                        // public object view whose original view is found is offered the
                        // original's workspaces minus its own: if the original has A, B and C and
                        // the current view has A, the range is B and C. Any other selection yields
                        // an empty range.
                        case "CmAddWorkSpaces":
                        {
                            AlfaViewManager vm2 = ModelSource.ViewManager;
                            AlfaWorkSpaceDefArray allWorkspacesOfObjView = new AlfaWorkSpaceDefArray();
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            if (SelectedNode.Tag is AlfaExplNodeDef)
                            {
                                allWorkspacesOfObjView = vm2.WorkSpaces;
                            }
                            else if (SelectedNode.Tag is AlfaObjectViewDef)
                            {
                                AlfaObjectViewDef objView = (AlfaObjectViewDef)SelectedNode.Tag;
                                if (objView.IsPublic == false)
                                {
                                    allWorkspacesOfObjView = vm2.WorkSpaces;
                                }
                                else
                                {
                                    // When the original object view is not found, the list stays
                                    // empty and so does the range.
                                    AlfaObjectViewDef originalObjView = vm2.GetObjectViewDef(objView.OriginalObjectView);
                                    if (originalObjView != null)
                                    {
                                        AlfaWorkSpaceDefArray currentWorkspaces = vm2.GetObjectViewAllWorkspaces(objView);
                                        AlfaWorkSpaceDefArray originaWorkspaces = vm2.GetObjectViewAllWorkspaces(originalObjView);
                                        allWorkspacesOfObjView = originaWorkspaces.Difference(currentWorkspaces);
                                    }
                                }
                            }
                            AlfaStrArray range = new AlfaStrArray();
                            for (int x = 0; x < allWorkspacesOfObjView.Count; x++)
                            {
                                range.Add(allWorkspacesOfObjView[x].Name);
                            }
                            range.Sort();
                            Globals["PM_Selector_Range"] = range;
                            break;
                        }
                        // Which graphic views are offered depends on the selection. A cockpit is
                        // offered its object view's views that the cockpit does not yet hold. A
                        // non-private object view in design-light mode is offered its original
                        // view's views that it does not already have. Any other object view, or a
                        // node with no object view, is offered all views. The resulting names are
                        // not sorted.
                        case "CmAddGraphicViews":
                        {
                            AlfaViewManager vm2 = ModelSource.ViewManager;
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            AlfaExplNode nodeSelected = SelectedNode;
                            AlfaViewDefArray remainingViews = new AlfaViewDefArray();
                            AlfaObjectViewDef objView = GetObjectView(nodeSelected);
                            if (objView != null)
                            {
                                if (nodeSelected.Tag is AlfaObjectCockpitDef)
                                {
                                    AlfaObjectCockpitDef cockpitDef = (AlfaObjectCockpitDef)nodeSelected.Tag;
                                    AlfaViewDefArray allViews = vm2.GetObjectViewAllViews(objView);
                                    AlfaViewDefArray viewsInCockpit = vm2.GetObjectCockpitAllViews(cockpitDef);
                                    remainingViews = allViews.Difference(viewsInCockpit);
                                }
                                else if (objView.IsPrivate == false && IsDesignLightMode)
                                {
                                    AlfaViewDefArray allViews = vm2.GetObjectViewAllViews(objView);
                                    AlfaObjectViewDef originalObjView = vm2.GetObjectViewDef(objView.OriginalObjectView);
                                    if (originalObjView != null)
                                    {
                                        AlfaViewDefArray originalViews = vm2.GetObjectViewAllViews(originalObjView);
                                        remainingViews = originalViews.Difference(allViews);
                                    }
                                }
                                else
                                {
                                    remainingViews.AddRange(vm2.Views);
                                }
                            }
                            else
                            {
                                remainingViews.AddRange(vm2.Views);
                            }
                            //should remove public graphcial views on TorlafenPM
                            if (IsDesignLightMode)
                            {
                                // Iterating backwards keeps indexes valid while RemoveAt shifts
                                // later items down.
                                for (int x = remainingViews.Count - 1; x >= 0; x--)
                                {
                                    if (remainingViews[x].Visibility == Visibility.Visible)
                                    {
                                        remainingViews.RemoveAt(x);
                                    }
                                }
                            }
                            AlfaStrArray range = new AlfaStrArray();
                            for (int x = 0; x < remainingViews.Count; x++)
                            {
                                range.Add(remainingViews[x].Name);
                            }
                            Globals["PM_Selector_Range"] = range;
                            break;
                        }
                        // Under an object view node, the class named on the view must be set and
                        // must be found, otherwise an Exception carrying a message from
                        // Tr.Translate is thrown and no range is published. With no object view
                        // node, every report is offered.
                        case "CmAddReports":
                        {
                            AlfaViewManager vm2 = ModelSource.ViewManager;
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            AlfaStrArray rangeAll2 = new AlfaStrArray();
                            AlfaExplNode objViewNode = GetObjectViewNode(SelectedNode);
                            if (objViewNode != null)
                            {
                                string className = ((AlfaObjectViewDef)objViewNode.Tag).ClassName;
                                if (className == "")
                                {
                                    throw new Exception(Tr.Translate("The class has not been defined."));
                                }
                                AlfaClass classDef2 = ms.FindClassByName(className);
                                if (classDef2 == null)
                                {
                                    throw new Exception(string.Format(Tr.Translate("The class {0} has not been found."), className));
                                }
                                {
                                    // The report type filter holds the names of the Custom and
                                    // Query types, and a report is matched against it by its
                                    // Type's string form.
                                    AlfaStrArray listOfReportTypes = new AlfaStrArray();
                                    listOfReportTypes.Add(AlfaReport.Types.Custom.ToString());
                                    listOfReportTypes.Add(AlfaReport.Types.Query.ToString());
                                    listOfReportTypes.Add(AlfaReport.Types.Custom.ToString());
                                    listOfReportTypes.Add(AlfaReport.Types.Custom.ToString());
                                    listOfReportTypes.Add(AlfaReport.Types.Custom.ToString());
                                    for (int x = 0; x < ModelSource.ReportManager.Reports.Count; x++)
                                    {
                                        AlfaReport report = ModelSource.ReportManager.Reports[x];
                                        // A report with a blank ApplyToClass passes the class
                                        // test. For a class without stereotypes only an exact name
                                        // match passes. For a class with stereotypes a
                                        // "Class:Stereotype" value also passes: for class Order,
                                        // "Order:Urgent" passes but "Orders" does not.
                                        if (!string.IsNullOrWhiteSpace(report.ApplyToClass))
                                        {
                                            if (classDef2.Stereotypes.Count == 0)
                                            {
                                                if (!report.ApplyToClass.Equals(className))
                                                {
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                if (!(report.ApplyToClass.Equals(className) || report.ApplyToClass.StartsWith(className + ":")))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        // Reports that pass the class test are still offered only
                                        // if their type is in the filter list.
                                        if (listOfReportTypes.Contains(report.Type.ToString()))
                                        {
                                            rangeAll2.Add(report.Name);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int x = 0; x < ModelSource.ReportManager.Reports.Count; x++)
                                {
                                    AlfaReport report = ModelSource.ReportManager.Reports[x];
                                    {
                                        rangeAll2.Add(report.Name);
                                    }
                                }
                            }
                            rangeAll2.Sort();
                            Globals["PM_Selector_Range"] = rangeAll2;
                            break;
                        }
                        // Both commands offer only classes that have public properties, sorted by
                        // name.
                        case "CmNewCustomEditor":
                        case "CmGenerateCustomEditor":
                        {
                            AlfaViewManager vm2 = ModelSource.ViewManager;
                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            AlfaStrArray classNames = new AlfaStrArray();
                            for (int x = 0; x < vm2.ModelSource.Classes.Count; x++)
                            {
                                AlfaClass classDef = vm2.ModelSource.Classes[x];
                                if (classDef.HasPublicProperties)
                                {
                                    classNames.Add(classDef.Name);
                                }
                            }
                            classNames.Sort();
                            Globals["PM_Selector_Range"] = classNames;
                            break;
                        }
                        // Both commands offer only classes that have a table, sorted by name.
                        case "CmNewWizard":
                        case "CmNewPresentationItem":
                        {
                            AlfaViewManager vm2 = ModelSource.ViewManager;
                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            AlfaStrArray classNames = new AlfaStrArray();
                            for (int x = 0; x < vm2.ModelSource.Classes.Count; x++)
                            {
                                AlfaClass classDef = vm2.ModelSource.Classes[x];
                                if (classDef.HasTable)
                                {
                                    classNames.Add(classDef.Name);
                                }
                            }
                            classNames.Sort();
                            Globals["PM_Selector_Range"] = classNames;
                            break;
                        }
                        case "CmNewClassSettings":
                        {
                            // Acts only on the "ClassSettings" section node; for any other
                            // selection no edit event is created. In design-light mode only public
                            // class names are offered.
                            if (SelectedNode.Tag is string && ((string)SelectedNode.Tag).Equals("ClassSettings"))
                            {
                                AlfaStrArray viewsName = new AlfaStrArray();

                                if (IsDesignLightMode)
                                {
                                    viewsName = ModelSource.GetAllPublicClassNames(true);
                                }
                                else
                                {
                                    viewsName = ModelSource.GetAllClassNames(true);
                                }
                                viewsName.Sort();
                                CreateEditEvent(e, cmd, "PM_Single_Selector");
                                Globals["PM_Selector_Range"] = viewsName;
                            }
                            break;
                        }
                        case "CmNewObjectView":
                        {
                            // Acts only on the object views section or one of its groups. Public
                            // classes are offered in every mode.
                            if (SelectedNode.Tag is string && (((string)SelectedNode.Tag).Equals("ObjectViews") || ((string)SelectedNode.Tag).Equals("ObjectViewGroup")))
                            {
                                AlfaStrArray viewsName = new AlfaStrArray();
                                for (int i = 0; i < ModelSource.Classes.Count; i++)
                                {
                                    if (ModelSource.Classes[i].IsPublic())
                                    {
                                        viewsName.Add(ModelSource.Classes[i].Name);
                                    }
                                }
                                viewsName.Sort();
                                CreateEditEvent(e, cmd, "PM_Single_Selector");
                                Globals["PM_Selector_Range"] = viewsName;
                            }
                            break;
                        }
                        case "CmNewSelectorClassEntry":
                        {
                            // The selected node must carry an AlfaSelectorDef, and the command
                            // offers only the classes that do not yet have an entry in that
                            // selector.
                            AlfaStrArray selectionApp = (SelectedNode.Tag as AlfaSelectorDef).ClassEntries.GetClassNames();
                            AlfaStrArray allClassesNames = ModelSource.GetAllClassNames(true);
                            AlfaStrArray diff = allClassesNames.Difference(selectionApp);
                            diff.Sort();
                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            Globals["PM_Selector_Range"] = diff;
                            break;
                        }
                        case "CmNewClassSettingsStereotypeAsCopy":
                        {
                            // Offers the class named by the selected class settings plus one
                            // "Class:Stereotype" value per stereotype: Order with stereotype
                            // Urgent gives "Order" and "Order:Urgent". The class must be found,
                            // because its Name is read directly.
                            AlfaClassSettings classSettings = (AlfaClassSettings)SelectedNode.Tag;
                            AlfaClass classDef = ModelSource.FindClassByName(classSettings.ClassName);
                            AlfaStrArray rangeAll = new AlfaStrArray();
                            rangeAll.Add(classDef.Name);
                            for (int x = 0; x < classDef.Stereotypes.Count; x++)
                            {
                                rangeAll.Add(classDef.Name + ":" + classDef.Stereotypes[x].Name);
                            }
                            rangeAll.Sort();
                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            Globals["PM_Selector_Range"] = rangeAll;
                            break;
                        }
                        case "CmNewStateMonitor":
                        {
                            AlfaStrArray viewsName = new AlfaStrArray();
                            // Design-light mode offers only public classes; otherwise every class
                            // name is offered.
                            if (IsDesignLightMode)
                            {
                                for (int i = 0; i < ms.Classes.Count; i++)
                                {
                                    AlfaClass tempClass = ms.Classes[i];
                                    if (tempClass.IsPublic())
                                    {
                                        viewsName.Add(tempClass.Name);
                                    }
                                }
                            }
                            else
                            {
                                viewsName = base.ModelSource.GetAllClassNames();
                            }
                            viewsName.Sort();
                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            Globals["PM_Selector_Range"] = viewsName;
                            break;
                        }
                        case "CmDeleteCustomEditors":
                        {
                            // Offers every custom editor name, sorted, for multiple selection.
                            AlfaStrArray names = new AlfaStrArray();
                            for (int i = 0; i < ms.ViewManager.CustomEditors.Count; i++)
                            {
                                names.Add(ms.ViewManager.CustomEditors[i].Name);
                            }
                            names.Sort();
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            Globals["PM_Selector_Range"] = names;
                            break;
                        }
                        case "CmWizardStepHeaderXmlEdit":
                        {
                            // Passes the selected wizard step's HeaderHtml to the text editor as
                            // the "Text" value of the event's action instance. This is written
                            // after CreateEditEvent has run.
                            CreateEditEvent(e, cmd, "TextEditor");
                            AlfaWizardStep step = (SelectedNode.Tag as AlfaWizardStep);
                            ms.Context.PutValue(e.ActionInfo.Instance, "Text", step.HeaderHtml);
                            break;
                        }
                        case "CmTestCondition":
                        {
                            // Instead of a selector range, this publishes a usage record in
                            // Globals["AlfaExecObjectUsage"] naming the selected condition and
                            // typed "Condition".
                            CreateEditEvent(e, cmd, "PropGridConditionUseEditor", false);
                            AlfaConditionDef conditionDef = (SelectedNode.Tag as AlfaConditionDef);
                            AlfaExecObjectUsage obj = new AlfaExecObjectUsage();
                            obj.Name = conditionDef.Name;
                            obj.Type = "Condition";
                            Globals["AlfaExecObjectUsage"] = obj;
                            break;
                        }

                        case "CmSpecifyCaptionAndDescriptionOfView":
                        {
                            // Without a graphic view for the selection, no edit event is created.
                            AlfaViewDef viewDef = GetGraphicView(SelectedNode);
                            if (viewDef == null)
                            {
                                break;
                            }
                            string viewDefName = viewDef.Name;
                            // Under a selector class entry the view is keyed by selector and class
                            // instead of by its own name: selector "Main" with entry class "Order"
                            // gives "Main|Order". In that case the grandparent node must carry an
                            // AlfaSelectorDef.
                            AlfaSelectorClassEntry selectorClassEntry = SelectedNode.Parent.Tag as AlfaSelectorClassEntry;
                            if (selectorClassEntry != null)
                            {
                                viewDefName = (SelectedNode.Parent.Parent.Tag as AlfaSelectorDef).Name + "|"
                                   + selectorClassEntry.ClassName;
                            }
                            CreateEditEvent(e, cmd, "ViewConfigEditor");
                            ms.PutValue(e.ActionInfo.Instance, "String", viewDefName);
                            break;
                        }
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            // Reached for every event except a menu command with an empty cmd.
            base.PreprocessEvent(e);
        }

        /// <summary>
        /// Adds nothing of its own; all execution is done by the base class.
        /// </summary>
        public override void ExecuteEvent(PresentationEvent ev)
        {
            base.ExecuteEvent(ev);
        }

        /// <summary>
        /// Builds a new menu on every call and also stores it in state.Menu, where it stays until
        /// PreprocessEvent next clears state.
        /// </summary>
        protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            WebDesignerMenu menu = new WebDesignerMenu();
            FillContextMenu(menu, aNode);
            state.Menu = menu;
            return menu;
        }

        /// <summary>
        /// When set to false, bEnableCreateAsCopy holds false until it is set again.
        /// </summary>
        public bool EnableCreateAsCopy
        {
            get { return bEnableCreateAsCopy; }
            set { bEnableCreateAsCopy = value; }
        }

        /// <summary>
        /// The order matters: the base class initializes first, the explorer and grid are then
        /// created over ms, and the grid's Id is formed by appending "_grid" to id. RescanTree runs
        /// once both exist, and the saved run-time settings are restored last.
        /// </summary>
        public override void Init()
        {
            base.Init();
            explorer = new AlfaExplorer(ms);
            grid = new AlfaPresentationPropertyGrid(ms, this);
            grid.Id = id + "_grid";
            RescanTree();
            RestoreRunTimeSettings();
        }
    }
}
