/*
 * Holds a view manager's definition objects, each kind in its own typed container created empty by
 * the constructor. AddDefObject puts an incoming definition into a container chosen by its runtime
 * type, and splits view definitions further by their Type value. GetAllContainers hands the same
 * containers out under fixed string keys. CreateAllPresentations builds the AllPresentations
 * lookup from stand-alone presentations and from those nested in views, edit views, custom editors
 * and selector class entries. The lookup is a snapshot, so it must be rebuilt after definitions
 * are added before GetPresentationDefFromAll can find them.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using QuanoLix.Widgets;

namespace AlfaCore
{
    public class AlfaViewManagerDefs
    {
        protected AlfaAppDefArray applications;
        protected AlfaExplorerDefArray explorers;
        protected AlfaWorkSpaceDefArray workSpaces;
        protected AlfaViewDefArray views;
        /// <summary>
        /// Uses the same array type as views and customEditors; only the view's Type value, checked
        /// in AddDefObject, decides which of the three lists a view definition joins.
        /// </summary>
        protected AlfaViewDefArray editViews;
        protected AlfaViewDefArray customEditors;
        protected AlfaClassSettingsArray classSetArray;
        protected AlfaPresentationDefArray presentations;
        protected AlfaStateMonitorDefArray monitors;
        protected AlfaStyleObjectArray styles;
        protected AlfaXmlObjectArray xmlObjects;
        protected AlfaBFunctionArray businessFunctions;
        protected AlfaObjectViewDefArray objectViews;
        protected AlfaTextTemplateArray textTemplates;
        protected AlfaWizardDefArray wizards;
        protected AlfaStrArray readErrors;
        protected AlfaIconGroupDefArray iconGroups;
        protected AlfaViewSchemeArray viewSchemes;
        protected AlfaSolutionManagerDefArray solManagers;
        protected AlfaSelectorDefArray selectors;
        protected DecisionTreeDefArray decisionTrees;
        protected VisualizationItemArray visualizationItems;
        protected AlfaGuiSchemeArray guiSchemes;
        protected AlfaConditionDefArray conditions;
        protected AlfaActionDefArray actions;
        protected AlfaWidgetArray widgets;
        protected GuidedDataViewDefArray guidedDataViews;
        protected CategorizedVisualItemArray categorizedVisualItems;
        
        protected AlfaRefArray removedObjects;
        protected AlfaRefArray createdObjects;

        /// <summary>
        /// Filled only by CreateAllPresentations and keyed either by a plain presentation name or
        /// by a name qualified with its owning view or selector entry; as a public field, callers
        /// can also change it directly.
        /// </summary>
        public Dictionary<string, AlfaPresentationDef> AllPresentations = new Dictionary<string, AlfaPresentationDef>();

        /// <summary>
        /// Every container starts empty here, so AddDefObject, GetAllContainers and
        /// CreateAllPresentations work on empty lists rather than null fields before anything is
        /// loaded.
        /// </summary>
        public AlfaViewManagerDefs()
        {
            applications = new AlfaAppDefArray();
            explorers = new AlfaExplorerDefArray();
            workSpaces = new AlfaWorkSpaceDefArray();
            views = new AlfaViewDefArray();
            editViews = new AlfaViewDefArray();
            customEditors = new AlfaViewDefArray();
            classSetArray = new AlfaClassSettingsArray();
            presentations = new AlfaPresentationDefArray();
            monitors = new AlfaStateMonitorDefArray();
            styles = new AlfaStyleObjectArray();
            xmlObjects = new AlfaXmlObjectArray();
            businessFunctions = new AlfaBFunctionArray();
            objectViews = new AlfaObjectViewDefArray();
            textTemplates = new AlfaTextTemplateArray();
            wizards = new AlfaWizardDefArray();
            readErrors = new AlfaStrArray();
            iconGroups = new AlfaIconGroupDefArray();
            viewSchemes = new AlfaViewSchemeArray();
            solManagers = new AlfaSolutionManagerDefArray();
            selectors = new AlfaSelectorDefArray();
            decisionTrees = new DecisionTreeDefArray();
            visualizationItems = new VisualizationItemArray();
            guiSchemes = new AlfaGuiSchemeArray();
            conditions = new AlfaConditionDefArray();
            actions = new AlfaActionDefArray();
            widgets = new AlfaWidgetArray();
            guidedDataViews = new GuidedDataViewDefArray();
            categorizedVisualItems = new CategorizedVisualItemArray();

            removedObjects = new AlfaRefArray();
            createdObjects = new AlfaRefArray();
        }

        /// <summary>
        /// A fresh collection is built on each call, holding the class's own container objects
        /// under fixed keys that callers must match exactly, such as "EditView" for edit views and
        /// "GUISchemes" for GUI schemes; readErrors, removedObjects and createdObjects are not
        /// included.
        /// </summary>
        public AlfaNameObjectCollection GetAllContainers()
        {
            AlfaNameObjectCollection containers = new AlfaNameObjectCollection();

            containers["Applications"] = applications;
            containers["Explorers"] = explorers;
            containers["Workspaces"] = workSpaces;
            containers["Views"] = views;
            containers["EditView"] = editViews;
            containers["CustomEditors"] = customEditors;
            containers["ClassSettings"] = classSetArray;
            containers["Presentations"] = presentations;
            containers["Monitors"] = monitors;
            containers["Styles"] = styles;
            containers["XmlObjects"] = xmlObjects;
            containers["BusinessFunctions"] = businessFunctions;
            containers["ObjectViews"] = objectViews;
            containers["TextTemplates"] = textTemplates;
            containers["IconGroups"] = iconGroups;
            containers["Wizards"] = wizards;
            containers["ViewSchemes"] = viewSchemes;
            containers["SolutionManagers"] = solManagers;
            containers["Selectors"] = selectors;
            containers["DecisionTrees"] = decisionTrees;
            containers["VisualizationItems"] = visualizationItems;
            containers["GUISchemes"] = guiSchemes;
            containers["Widgets"] = widgets;
            containers["Conditions"] = conditions;
            containers["Actions"] = actions;
            containers["GuidedDataViews"] = guidedDataViews;
            containers["CategorizedVisualItems"] = categorizedVisualItems;
            return containers;
        }

        /// <summary>
        /// Type tests run in the order written and the first match wins, so a class that derives
        /// from more than one listed type lands in the earlier container. A true result only means
        /// the object's type is one this method handles; false means it was stored nowhere.
        /// </summary>
        public bool AddDefObject(AlfaObjectDef anObj)
        {
            // View definitions are split three ways by Type. A Type outside the three cases leaves
            // the switch without adding the view anywhere, and the method still reaches the true
            // return.
            if (anObj is AlfaViewDef)
            {
                AlfaViewDef view = (AlfaViewDef)anObj;
                switch (view.Type)
                {
                    case AlfaViewDef.Types.GraphicView:
                        views.Add(view);
                        break;
                    case AlfaViewDef.Types.InstanceEditor:
                        editViews.Add(view);
                        break;
                    case AlfaViewDef.Types.CustomEditor:
                        customEditors.Add(view);
                        break;
                }
            }
            else if (anObj is AlfaAppDef)
            { applications.Add(anObj as AlfaAppDef); }
            else if (anObj is AlfaClassSettings)
            { classSetArray.Add(anObj as AlfaClassSettings); }
            else if (anObj is AlfaBFunction)
            { businessFunctions.Add(anObj as AlfaBFunction); }
            else if (anObj is AlfaObjectViewDef)
            { objectViews.Add(anObj as AlfaObjectViewDef); }
            else if (anObj is GuidedDataViewDef)
            { guidedDataViews.Add(anObj as GuidedDataViewDef); }
            else if (anObj is AlfaPresentationDef)
            { presentations.Add(anObj as AlfaPresentationDef); }
            else if (anObj is AlfaViewScheme)
            { viewSchemes.Add(anObj as AlfaViewScheme); }
            else if (anObj is AlfaExplorerDef)
            { explorers.Add(anObj as AlfaExplorerDef); }
            else if (anObj is AlfaIconGroupDef)
            { iconGroups.Add(anObj as AlfaIconGroupDef); }
            else if (anObj is AlfaStateMonitorDef)
            { monitors.Add(anObj as AlfaStateMonitorDef); }
            else if (anObj is AlfaSolutionManagerDef)
            { solManagers.Add(anObj as AlfaSolutionManagerDef); }
            else if (anObj is AlfaStyleObject)
            { styles.Add(anObj); }
            else if (anObj is AlfaTextTemplate)
            { textTemplates.Add(anObj as AlfaTextTemplate); }
            else if (anObj is AlfaWizardDef)
            { wizards.Add(anObj as AlfaWizardDef); }
            else if (anObj is AlfaWorkSpaceDef)
            { workSpaces.Add(anObj as AlfaWorkSpaceDef); }
            else if (anObj is AlfaXmlObject)
            { xmlObjects.Add(anObj as AlfaXmlObject); }
            else if (anObj is AlfaSelectorDef)
            { selectors.Add(anObj as AlfaSelectorDef); }
            else if (anObj is DecisionTreeDef)
            { decisionTrees.Add(anObj as DecisionTreeDef); }
            else if (anObj is VisualizationItem)
            { visualizationItems.Add(anObj as VisualizationItem); }
            else if (anObj is AlfaGuiScheme)
            { guiSchemes.Add(anObj as AlfaGuiScheme); }
            else if (anObj is AlfaConditionDef)
            { conditions.Add(anObj as AlfaConditionDef); }
            else if (anObj is AlfaActionDef)
            { actions.Add(anObj as AlfaActionDef); }
            else if (anObj is AlfaWidget)
            { widgets.Add(anObj as AlfaWidget); }
            else if (anObj is CategorizedVisualItem)
            { categorizedVisualItems.Add(anObj as CategorizedVisualItem); }
            else
            { return false; }

            // Reached by every branch except the final else, which returns false.
            return true;
        }

        /// <summary>
        /// Stand-alone presentations are added first, so their names take priority over any nested
        /// presentation with the same name; graphic views, edit views, custom editors and selectors
        /// follow in that order, and each later source only gets a name not already taken.
        /// </summary>
        public void CreateAllPresentations()
        {
            // Clearing first lets the method be called again after more definitions arrive;
            // without it the first Add of an existing name would throw.
            AllPresentations.Clear();
            foreach (AlfaPresentationDef presDef in presentations)
            {
                // Dictionary.Add throws if two stand-alone presentations share a name or a name is
                // null, because no ContainsKey guard is used in this loop.
                AllPresentations.Add(presDef.Name, presDef);
            }

            // For graphic views a name clash is not qualified: the presentation already stored
            // stays, and the view's own presentation is left out of the lookup.
            foreach (AlfaViewDef viewDef in views)
            {
                foreach (AlfaPresentationDef presDef in viewDef.PresentationObjects)
                {
                    if (!AllPresentations.ContainsKey(presDef.Name))
                    {
                        AllPresentations.Add(presDef.Name, presDef);
                    }
                }
            }

            foreach (AlfaViewDef viewDef in editViews)
            {
                foreach (AlfaPresentationDef presDef in viewDef.PresentationObjects)
                {
                    if (!AllPresentations.ContainsKey(presDef.Name))
                    {
                        AllPresentations.Add(presDef.Name, presDef);
                    }
                    else
                    {
                        // Edit views keep clashing presentations under a qualified key. For
                        // example, presentation "Grid" inside edit view "OrderEdit", when "Grid"
                        // is already taken, is stored as "OrderEdit:Grid". If that key is also
                        // taken, the presentation is skipped.
                        string name = viewDef.Name + ":" + presDef.Name;
                        if (!AllPresentations.ContainsKey(name))
                        {
                            AllPresentations.Add(name, presDef);
                        }
                    }
                }
            }

            // Follows the same rule as edit views: a clashing name falls back to
            // "viewName:presentationName", and the presentation is dropped only if that key exists
            // too.
            foreach (AlfaViewDef viewDef in customEditors)
            {
                foreach (AlfaPresentationDef presDef in viewDef.PresentationObjects)
                {
                    if (!AllPresentations.ContainsKey(presDef.Name))
                    {
                        AllPresentations.Add(presDef.Name, presDef);
                    }
                    else
                    {
                        string name = viewDef.Name + ":" + presDef.Name;
                        if (!AllPresentations.ContainsKey(name))
                        {
                            AllPresentations.Add(name, presDef);
                        }
                    }
                }
            }

            foreach (AlfaSelectorDef sel in selectors)
            {
                foreach (AlfaSelectorClassEntry classEntry in sel.ClassEntries)
                {
                    // Class entries with no view definition contribute nothing, and skipping them
                    // avoids dereferencing a null ViewDef below.
                    if (classEntry.ViewDef == null)
                        continue;
                    foreach (AlfaPresentationDef presDef in classEntry.ViewDef.PresentationObjects)
                    {
                        if (!AllPresentations.ContainsKey(presDef.Name))
                        {
                            AllPresentations.Add(presDef.Name, presDef);
                        }
                        else
                        {
                            // The selector key adds two more parts, because one selector can map
                            // several classes to views. For example, selector "Sel", class
                            // "Customer", view "CustView" and presentation "Grid" give
                            // "Sel:Customer:CustView:Grid".
                            string name = sel.Name + ":" + classEntry.ClassName + ":" + classEntry.ViewDef.Name + ":" + presDef.Name;
                            if (!AllPresentations.ContainsKey(name))
                            {
                                AllPresentations.Add(name, presDef);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up by the exact key used in CreateAllPresentations, plain or qualified, and
        /// returns null for an unknown name instead of throwing. It only sees what the last rebuild
        /// stored, and a null aName makes TryGetValue throw.
        /// </summary>
        public AlfaPresentationDef GetPresentationDefFromAll(String aName)
        {
            AlfaPresentationDef ret;
            if (AllPresentations.TryGetValue(aName, out ret))
            {
                return ret;
            }
            return null;
        }
    }
}
