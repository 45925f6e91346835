using System;
using System.Collections.Generic;

using QuanoLix;
using QuanoLix.Widgets;

namespace TordaFen
{
    public class TorlafenViewManagerDefs
    {
        protected TorlafenAppDefArray applications;
        protected TorlafenExplorerDefArray explorers;
        protected TorlafenWorkSpaceDefArray workSpaces;
        protected TorlafenViewDefArray views;
        protected TorlafenViewDefArray editViews;
        protected TorlafenViewDefArray customEditors;
        protected TorlafenClassSettingsArray classSetArray;
        protected TorlafenPresentationDefArray presentations;
        protected TorlafenStateMonitorDefArray monitors;
        protected TorlafenStyleObjectArray styles;
        protected TorlafenXmlObjectArray xmlObjects;
        protected TorlafenBFunctionArray businessFunctions;
        protected TorlafenObjectViewDefArray objectViews;
        protected TorlafenTextTemplateArray textTemplates;
        protected TorlafenWizardDefArray wizards;
        protected TorlafenStrArray readErrors;
        protected TorlafenIconGroupDefArray iconGroups;
        protected TorlafenViewSchemeArray viewSchemes;
        protected TorlafenSolutionManagerDefArray solManagers;
        protected TorlafenSelectorDefArray selectors;
        protected DecisionTreeDefArray decisionTrees;
        protected VisualizationItemArray visualizationItems;
        protected TorlafenGuiSchemeArray guiSchemes;
        protected TorlafenConditionDefArray conditions;
        protected TorlafenActionDefArray actions;
        protected TorlafenWidgetArray widgets;
        protected GuidedDataViewDefArray guidedDataViews;
        protected CategorizedVisualItemArray categorizedVisualItems;
        
        protected TorlafenRefArray removedObjects;
        protected TorlafenRefArray createdObjects;

        /// <summary>
        /// Public and filled only by CreateAllPresentations. It stays empty until that method runs
        /// and is not updated by AddDefObject.
        /// </summary>
        public Dictionary<string, TorlafenPresentationDef> AllPresentations = new Dictionary<string, TorlafenPresentationDef>();

        /// <summary>
        /// Every container starts empty and non-null, so AddDefObject and CreateAllPresentations
        /// never meet a null container.
        /// </summary>
        public TorlafenViewManagerDefs()
        {
            applications = new TorlafenAppDefArray();
            explorers = new TorlafenExplorerDefArray();
            workSpaces = new TorlafenWorkSpaceDefArray();
            views = new TorlafenViewDefArray();
            editViews = new TorlafenViewDefArray();
            customEditors = new TorlafenViewDefArray();
            classSetArray = new TorlafenClassSettingsArray();
            presentations = new TorlafenPresentationDefArray();
            monitors = new TorlafenStateMonitorDefArray();
            styles = new TorlafenStyleObjectArray();
            xmlObjects = new TorlafenXmlObjectArray();
            businessFunctions = new TorlafenBFunctionArray();
            objectViews = new TorlafenObjectViewDefArray();
            textTemplates = new TorlafenTextTemplateArray();
            wizards = new TorlafenWizardDefArray();
            readErrors = new TorlafenStrArray();
            iconGroups = new TorlafenIconGroupDefArray();
            viewSchemes = new TorlafenViewSchemeArray();
            solManagers = new TorlafenSolutionManagerDefArray();
            selectors = new TorlafenSelectorDefArray();
            decisionTrees = new DecisionTreeDefArray();
            visualizationItems = new VisualizationItemArray();
            guiSchemes = new TorlafenGuiSchemeArray();
            conditions = new TorlafenConditionDefArray();
            actions = new TorlafenActionDefArray();
            widgets = new TorlafenWidgetArray();
            guidedDataViews = new GuidedDataViewDefArray();
            categorizedVisualItems = new CategorizedVisualItemArray();

            removedObjects = new TorlafenRefArray();
            createdObjects = new TorlafenRefArray();
        }

        /// <summary>
        /// Builds a new collection on each call, but its values are the live containers held by
        /// this object, not copies. The keys are the public kind names; note that edit views are
        /// listed under the singular "EditView".
        /// </summary>
        public TorlafenNameObjectCollection GetAllContainers()
        {
            TorlafenNameObjectCollection containers = new TorlafenNameObjectCollection();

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
        /// Files a definition into the container for its kind. Returns false when no kind matches,
        /// which includes a null argument, because 'is' is false for null.
        /// </summary>
        public bool AddDefObject(TorlafenObjectDef anObj)
        {
            // The checks run in order and the first match wins. A type deriving from two listed
            // kinds lands in the earlier one, so reordering moves such objects.
            if (anObj is TorlafenViewDef)
            {
                TorlafenViewDef view = (TorlafenViewDef)anObj;
                // A view whose Type is not one of these three cases is stored nowhere, yet the
                // method still returns true.
                switch (view.Type)
                {
                    case TorlafenViewDef.Types.View:
                        views.Add(view);
                        break;
                    case TorlafenViewDef.Types.EditView:
                        editViews.Add(view);
                        break;
                    case TorlafenViewDef.Types.CustomEditor:
                        customEditors.Add(view);
                        break;
                }
            }
            else if (anObj is TorlafenAppDef)
            { applications.Add(anObj as TorlafenAppDef); }
            else if (anObj is TorlafenClassSettings)
            { classSetArray.Add(anObj as TorlafenClassSettings); }
            else if (anObj is TorlafenBFunction)
            { businessFunctions.Add(anObj as TorlafenBFunction); }
            else if (anObj is TorlafenObjectViewDef)
            { objectViews.Add(anObj as TorlafenObjectViewDef); }
            else if (anObj is GuidedDataViewDef)
            { guidedDataViews.Add(anObj as GuidedDataViewDef); }
            else if (anObj is TorlafenPresentationDef)
            { presentations.Add(anObj as TorlafenPresentationDef); }
            else if (anObj is TorlafenViewScheme)
            { viewSchemes.Add(anObj as TorlafenViewScheme); }
            else if (anObj is TorlafenExplorerDef)
            { explorers.Add(anObj as TorlafenExplorerDef); }
            else if (anObj is TorlafenIconGroupDef)
            { iconGroups.Add(anObj as TorlafenIconGroupDef); }
            else if (anObj is TorlafenStateMonitorDef)
            { monitors.Add(anObj as TorlafenStateMonitorDef); }
            else if (anObj is TorlafenSolutionManagerDef)
            { solManagers.Add(anObj as TorlafenSolutionManagerDef); }
            else if (anObj is TorlafenStyleObject)
            { styles.Add(anObj); }
            else if (anObj is TorlafenTextTemplate)
            { textTemplates.Add(anObj as TorlafenTextTemplate); }
            else if (anObj is TorlafenWizardDef)
            { wizards.Add(anObj as TorlafenWizardDef); }
            else if (anObj is TorlafenWorkSpaceDef)
            { workSpaces.Add(anObj as TorlafenWorkSpaceDef); }
            else if (anObj is TorlafenXmlObject)
            { xmlObjects.Add(anObj as TorlafenXmlObject); }
            else if (anObj is TorlafenSelectorDef)
            { selectors.Add(anObj as TorlafenSelectorDef); }
            else if (anObj is DecisionTreeDef)
            { decisionTrees.Add(anObj as DecisionTreeDef); }
            else if (anObj is VisualizationItem)
            { visualizationItems.Add(anObj as VisualizationItem); }
            else if (anObj is TorlafenGuiScheme)
            { guiSchemes.Add(anObj as TorlafenGuiScheme); }
            else if (anObj is TorlafenConditionDef)
            { conditions.Add(anObj as TorlafenConditionDef); }
            else if (anObj is TorlafenActionDef)
            { actions.Add(anObj as TorlafenActionDef); }
            else if (anObj is TorlafenWidget)
            { widgets.Add(anObj as TorlafenWidget); }
            else if (anObj is CategorizedVisualItem)
            { categorizedVisualItems.Add(anObj as CategorizedVisualItem); }
            else
            { return false; }

            return true;
        }

        /// <summary>
        /// Rebuilds the name lookup from scratch, so it must be called again after definitions are
        /// added. Earlier sources win a plain name: top-level presentations first, then views, edit
        /// views, custom editors and selectors. Changing the loop order changes which definition a
        /// plain name resolves to.
        /// </summary>
        public void CreateAllPresentations()
        {
            AllPresentations.Clear();
            foreach (TorlafenPresentationDef presDef in presentations)
            {
                // Dictionary.Add throws ArgumentException if two top-level presentations share a
                // name; only the nested loops below check for duplicates first.
                AllPresentations.Add(presDef.Name, presDef);
            }

            foreach (TorlafenViewDef viewDef in views)
            {
                // Presentations nested in plain views never get a qualified key. If the name is
                // already taken, the nested one is left out of the lookup.
                foreach (TorlafenPresentationDef presDef in viewDef.PresentationObjects)
                {
                    if (!AllPresentations.ContainsKey(presDef.Name))
                    {
                        AllPresentations.Add(presDef.Name, presDef);
                    }
                }
            }

            foreach (TorlafenViewDef viewDef in editViews)
            {
                foreach (TorlafenPresentationDef presDef in viewDef.PresentationObjects)
                {
                    if (!AllPresentations.ContainsKey(presDef.Name))
                    {
                        AllPresentations.Add(presDef.Name, presDef);
                    }
                    else
                    {
                        // A clash gets a key qualified by the owning view, e.g. view "Orders" with
                        // presentation "Grid" becomes "Orders:Grid". If that qualified key is also
                        // taken, the presentation is skipped silently.
                        string name = viewDef.Name + ":" + presDef.Name;
                        if (!AllPresentations.ContainsKey(name))
                        {
                            AllPresentations.Add(name, presDef);
                        }
                    }
                }
            }

            foreach (TorlafenViewDef viewDef in customEditors)
            {
                foreach (TorlafenPresentationDef presDef in viewDef.PresentationObjects)
                {
                    if (!AllPresentations.ContainsKey(presDef.Name))
                    {
                        AllPresentations.Add(presDef.Name, presDef);
                    }
                    else
                    {
                        // Uses the same "view:presentation" form as edit views, so an edit view
                        // and a custom editor with equal names share one qualified key. The first
                        // one added keeps it.
                        string name = viewDef.Name + ":" + presDef.Name;
                        if (!AllPresentations.ContainsKey(name))
                        {
                            AllPresentations.Add(name, presDef);
                        }
                    }
                }
            }

            foreach (TorlafenSelectorDef sel in selectors)
            {
                foreach (TorlafenSelectorClassEntry classEntry in sel.ClassEntries)
                {
                    // Selector entries without a view definition have no presentations to collect.
                    if (classEntry.ViewDef == null)
                        continue;
                    foreach (TorlafenPresentationDef presDef in classEntry.ViewDef.PresentationObjects)
                    {
                        if (!AllPresentations.ContainsKey(presDef.Name))
                        {
                            AllPresentations.Add(presDef.Name, presDef);
                        }
                        else
                        {
                            // Selector clashes are qualified by selector, class and view, e.g.
                            // "Sel:Customer:Orders:Grid". This four-part form does not collide
                            // with the two-part view keys unless names themselves contain ':'.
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
        /// Returns null when the name is not in the lookup, including before CreateAllPresentations
        /// has run. A null name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public TorlafenPresentationDef GetPresentationDefFromAll(String aName)
        {
            TorlafenPresentationDef ret;
            if (AllPresentations.TryGetValue(aName, out ret))
            {
                return ret;
            }
            return null;
        }
    }
}
