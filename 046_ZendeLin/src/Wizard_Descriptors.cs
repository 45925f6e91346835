/*
 * Adapts wizard definitions and their steps to the designer's property grid. The two descriptors
 * decide which members get drop-down lists and what those lists contain, validate names, and turn
 * collection edits back into model arrays. Both read the model through the grid's ModelSource and
 * the inherited ms, so every list reflects the current classes, views, reports, decision trees and
 * data workbenches when it is built. Collection editing is a pair of calls:
 * GetObjectsForCollectionEditor hands the editor a working list, and
 * SetObjectsFromCollectionEditor converts the edited list into the array type the member expects.
 * Several step lists depend on other members of the same step, such as View on StepType and Page
 * or CustomEditor on View, so changing StepType clears View.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Resources;

using QuanoLix;

using AlfaCore;
using AlfaCore.DataWorkbench;

using ZendeLin;

using PrideRen;


namespace ZendeLin
{
    /// <summary>
    /// Property-grid descriptor for a whole wizard. Every member here casts the base object to
    /// AlfaWizardDef, so it must only wrap that type.
    /// </summary>
    public class AlfaWizardDefDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Registers the wizard with the base descriptor under the label and template type name
        /// passed here; no extra state is kept.
        /// </summary>
        public AlfaWizardDefDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardDef anObj)
            : base(aGrid, anObj, "Wizard Definition", "ZendeLin.AlfaWizardDefTemplate,ZendeLin")
        {
        }

        /// <summary>
        /// Both assembly overrides read the assembly settings straight from the wrapped wizard, so
        /// the base class works with the wizard's own values.
        /// </summary>
        protected override string GetAssemblyClass()
        {
            return ((AlfaWizardDef)baseObject).AssemblyClass;
        }

        protected override string GetAssemblyName()
        {
            return ((AlfaWizardDef)baseObject).AssemblyName;
        }

        /// <summary>
        /// The new name is validated before base.ChangeMember stores it; if CheckName throws, the
        /// base call never runs and the old name stays.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                CheckName(md, (string)aVal);
            }

            return base.ChangeMember(md, aVal);
        }

        public void CheckName(AlfaMemberDescriptor md, string aName)
        {
            // Looks the name up among all wizards of the view manager. Finding this same wizard is
            // accepted, so re-entering its current name does not fail.
            AlfaWizardDef wizard = grid.ModelSource.ViewManager.Wizards.FindByName(aName);

            if (wizard != null && wizard != baseObject)
            {
                throw new ArgumentException(Tr.Translate("A wizard with the same name already exists. Please define a unique name for the selected wizard."), Tr.Translate("Name"));
            }

            // The uniqueness test runs first, so a duplicate name reports the duplicate message
            // even when it would also break the general name rules applied here.
            MMDesignUtils.CheckName(aName, false, 128);
        }

        /// <summary>
        /// Hands the collection editor a new array holding the same step objects, so reordering or
        /// removing entries in the editor leaves wz.Steps untouched until the result comes back
        /// through SetObjectsFromCollectionEditor.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            AlfaWizardDef wz = (AlfaWizardDef)BaseObject;

            if (pd.Name == "Steps")
            {
                AlfaWizardStepArray localSteps = new AlfaWizardStepArray();

                localSteps.AddRange(wz.Steps);

                return localSteps;
            }

            // Members other than Steps get an empty string list.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Steps removed in the editor are not deleted. They are disabled and kept at the end of
        /// the returned array, while every step the editor returned is enabled and placed first in
        /// the editor's order. Example: A, B and C are all enabled and the editor returns C and A;
        /// B is disabled, the result is C, A, B, and IsChanged is true.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            AlfaWizardDef wz = (AlfaWizardDef)BaseObject;

            if (pd.Name == "Steps")
            {
                bool changed = false;
                int i;

                // First pass: disable enabled steps that are missing from the editor result. Steps
                // that are already disabled are left alone and do not count as a change.
                for (i = 0; i < wz.Steps.Count; i++)
                {
                    AlfaWizardStep checkEntry = wz.Steps[i];

                    if (checkEntry.IsEnabled && !resArray.Contains(checkEntry))
                    {
                        checkEntry.IsEnabled = false;
                        changed = true;
                    }
                }

                // Second pass: enable every step the editor kept, counting only real flips of the
                // flag.
                for (i = 0; i < resArray.Count; i++)
                {
                    AlfaWizardStep checkEntry = (AlfaWizardStep)resArray[i];

                    if (!checkEntry.IsEnabled)
                    {
                        checkEntry.IsEnabled = true;
                        changed = true;
                    }
                }

                AlfaWizardStepArray localSteps = new AlfaWizardStepArray();

                localSteps.AddRange(resArray);

                // Appends the remaining original steps after the edited ones, in their original
                // order, so no step is lost from the wizard.
                for (i = 0; i < wz.Steps.Count; i++)
                {
                    if (!localSteps.Contains(wz.Steps[i]))
                    {
                        localSteps.Add(wz.Steps[i]);
                    }
                }

                // IsChanged reflects only enable-flag flips, so a pure reordering leaves it false.
                localSteps.IsChanged = changed;

                return localSteps;
            }

            // Returns null for any other member.
            return null;
        }


        /// <summary>
        /// ClassName, Group and DecisionTreeName get drop-down lists; every other member follows
        /// the base descriptor.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                return true;
            }

            if (md.Name == "Group")
            {
                return true;
            }

            if (md.Name == "DecisionTreeName")
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        /// <summary>
        /// Group is the only listed member that accepts typed values outside its list, so a new
        /// group name can be entered. ClassName, Views and DecisionTreeName are restricted to their
        /// lists.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                return false;
            }

            if (md.Name == "ClassName" ||
                md.Name == "Views" ||
                md.Name == "DecisionTreeName")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                // Existing wizard groups with a blank entry in front, so the group can be cleared.
                AlfaStrArray wzGroups = grid.ModelSource.ViewManager.GetWizardGroups();
                wzGroups.Insert(0, "");
                return new StandardValuesCollection(wzGroups);
            }

            if (md.Name == "ClassName")
            {
                // All class names, sorted, with a blank first entry; the flags passed to
                // GetAllClassNames depend on IsDesignLight.
                AlfaStrArray theList = grid.ModelSource.GetAllClassNames(false, IsDesignLight, false, false);

                theList.Sort();
                theList.Insert(0, "");
                return new StandardValuesCollection(theList);
            }

            if (md.Name == "DecisionTreeName")
            {
                AlfaWizardDef wzDef = (AlfaWizardDef)BaseObject;
                // The tree list depends on the wizard's chosen class, so ClassName must be set
                // first.
                AlfaClass cls = ms.FindClassByName(wzDef.ClassName);

                if (cls == null)
                {
                    // Si no se ha seleccionado la clase no tiene sentido mostrar los árboles de inserción en combobox
                    // Sin embargo la ventana de propiedades, lo devolverá el método base, que siempre devolverá un objeto no nulo de tipo StandardValuesCollection
                    return base.GetMemberCollection(md);
                }

                DecisionTreeDefArray arTrees = ms.ViewManager.DecisionTrees;
                AlfaStrArray arInsTrees = new AlfaStrArray();

                // Keeps only stereotype-selector trees bound to that class. Example: T1 (class
                // Order, StereotypeSelector), T2 (class Order, another type) and T3 (class Client,
                // StereotypeSelector) give the list blank, T1 for class Order.
                for (int i = 0; i < arTrees.Count; i++)
                {
                    DecisionTreeDef tree = arTrees[i];
                    if (tree.ClassName == cls.Name && tree.Type == DecisionTreeType.StereotypeSelector)
                    {
                        arInsTrees.Add(tree.Name);
                    }
                }

                arInsTrees.Sort();
                arInsTrees.Insert(0, "");

                return new StandardValuesCollection(arInsTrees);
            }

            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// For DynamicCodeSource the editor receives the wizard itself rather than the member
        /// value, and OwnsValue below claims that member for this descriptor.
        /// </summary>
        public override object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            if (pd.Name == "DynamicCodeSource")
            {
                return baseObject;
            }

            return iniObject;
        }

        public override bool OwnsValue(AlfaMemberDescriptor md)
        {
            if (md.Name == "DynamicCodeSource")
            {
                return true;
            }

            return base.OwnsValue(md);
        }
    }

    /// <summary>
    /// Property-grid descriptor for one wizard step. It keeps the owning wizard so names can be
    /// checked against sibling steps.
    /// </summary>
    public class AlfaWizardStepDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Wizard whose steps are searched for name clashes.
        /// </summary>
        AlfaWizardDef owner;

        public AlfaWizardStepDescriptor(IAlfaPropertyGrid aGrid, AlfaWizardStep anObj, AlfaWizardDef anOwner)
            : base(aGrid, anObj, "Wizard View Definition", "ZendeLin.AlfaWizardStepTemplate,ZendeLin", true, anOwner)
        {
            owner = anOwner;
        }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                CheckName(md, (string)aVal);
            }

            // View names only fit one step type (see the View list below), so switching StepType
            // clears the old View before base stores the new type.
            if (md.Name == "StepType")
            {
                ((AlfaWizardStep)baseObject).View = "";
            }

            if (md.Name == "BaseRefQuery")
            {
                // The base reference query is checked with AlfaSql against the model before the
                // base call stores it.
                AlfaSql.CheckSql(ms, (string)aVal, false);
            }

            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Follows the same pattern as the wizard check: a sibling step with this name is rejected,
        /// but the step itself is not. The general name rules follow, here without the extra
        /// argument used for wizards.
        /// </summary>
        public void CheckName(AlfaMemberDescriptor md, string aName)
        {
            AlfaWizardStep thisStep = (AlfaWizardStep)baseObject;
            AlfaWizardStep findStep = owner.FindStepByName(aName);

            if (findStep != null)
            {
                if (thisStep != findStep)
                {
                    throw new ArgumentException(Tr.Translate("The wizard already contains a wizard step with the same name."), Tr.Translate("Step"));
                }
            }

            MMDesignUtils.CheckName(aName, false);
        }

        void CheckAccessibility(AlfaAccessibility newAcs)
        {
            // Restringimos la accesibilidad a los wizards:
            //     - la accesibilidad 'ProductOnly' no está permitida
            //     - públicos || privados

            if (newAcs == AlfaAccessibility.Private)
            {
                throw new Exception(Tr.Translate("Accessibility conflict") + ": " + Tr.Translate("A wizard can only be public or private."));
            }
        }

        /// <summary>
        /// Returns working lists for the collection editor. CheckEntries is handed over directly
        /// rather than as a new array, so the editor works on the step's own list.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            AlfaWizardStep wzStep = (AlfaWizardStep)BaseObject;

            if (pd.Name == "CheckEntries")
            {
                return wzStep.CheckEntries;
            }

            // Nested steps get a new array holding the same step objects.
            if (pd.Name == "Steps")
            {
                AlfaWizardStepArray localSteps = new AlfaWizardStepArray();

                localSteps.AddRange(wzStep.Steps);

                return localSteps;
            }

            // For base properties, the current selection goes into attrArray, and the return value
            // is the candidate list. That list holds the global property names of the step's
            // class, sorted, or is empty when the class is not found.
            if (pd.Name == "BaseProperties" || !string.IsNullOrWhiteSpace(wzStep.ClassName))
            {
                attrArray.AddRange(wzStep.BaseProperties);

                AlfaStrArray inhProps = new AlfaStrArray();

                AlfaClass cls = ms.FindClassByName(wzStep.ClassName);
                if (cls != null)
                {
                    inhProps = cls.GetGlobalPropertiesNames();
                }

                inhProps.Sort();

                return inhProps;
            }

            return new AlfaStrArray();
        }

        /// <summary>
        /// Wraps the edited list in the array type each member expects. Nothing is merged with the
        /// old values, so the editor's result replaces them.
        /// </summary>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            AlfaWizardStep wzStep = (AlfaWizardStep)BaseObject;

            if (pd.Name == "CheckEntries")
            {
                AlfaWizardCheckArray checkArray = new AlfaWizardCheckArray();

                checkArray.AddRange(resArray);

                return checkArray;
            }

            if (pd.Name == "Steps")
            {
                AlfaWizardStepArray stepArray = new AlfaWizardStepArray();
                
                for (int i = 0; i < resArray.Count; i++)
                {
                    AlfaWizardStep step = (AlfaWizardStep)resArray[i];

                    stepArray.Add(step);
                }

                return stepArray;
            }

            if (pd.Name == "BaseProperties")
            {
                AlfaStrArray basePropList = new AlfaStrArray();

                basePropList.AddRange(resArray);

                return basePropList;
            }

            // Returns null for any other member.
            return null;
        }

        /// <summary>
        /// Five members get lists here, and IsMemberCollectionExclusive makes each of them accept
        /// only listed values.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                return true;
            }

            if (md.Name == "View")
            {
                return true;
            }

            if (md.Name == "Page")
            {
                return true;
            }

            if (md.Name == "CustomEditor")
            {
                return true;
            }

            if (md.Name == "StepType")
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (md.Name == "ClassName")
            {
                return true;
            }

            if (md.Name == "View")
            {
                return true;
            }

            if (md.Name == "Page")
            {
                return true;
            }

            if (md.Name == "CustomEditor")
            {
                return true;
            }

            if (md.Name == "StepType")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            AlfaViewManager viewManager = grid.ModelSource.ViewManager;
            AlfaWizardStep wizardStep = (AlfaWizardStep)BaseObject;

            if (md.Name == "ClassName")
            {
                // Only classes with a table are offered, each followed by one entry per stereotype
                // in Class:Stereotype form. Example: class Order with stereotypes Draft and Final
                // adds Order, Order:Draft and Order:Final. The whole list is then sorted and given
                // a blank first entry.
                AlfaStrArray ar = new AlfaStrArray();

                for (int i = 0; i < grid.ModelSource.Classes.Count; i++)
                {
                    AlfaClass cl = grid.ModelSource.Classes[i];
                    if (cl.HasTable) // discrimina también le interfaces
                    {
                        ar.Add(cl.Name);

                        for (int j = 0; j < cl.Stereotypes.Count; j++)
                        {
                            ar.Add(cl.Name + ":" + cl.Stereotypes[j].Name);
                        }
                    }
                }

                ar.Sort();
                ar.Insert(0, "");

                return new StandardValuesCollection(ar);
            }
            else if (md.Name == "View")
            {
                // Candidate names come from a different source for each step type.
                // Context-dependent views are skipped. Outside design mode only Visible items are
                // offered, except for edit views, which are filtered by context only. Only the
                // report list is sorted and starts with a blank entry.
                switch (wizardStep.StepType)
                {
                    case AlfaWizardStepType.Editor:
                        {
                            AlfaStrArray editViews = new AlfaStrArray(viewManager.EditViews.Count);

                            for (int i = 0; i < viewManager.EditViews.Count; i++)
                            {
                                AlfaViewDef view = viewManager.EditViews[i];

                                if (view.ContextDependent)
                                {
                                    continue;
                                }

                                editViews.Add(view.Name);
                            }
                            return new StandardValuesCollection(editViews);
                        }

                    case AlfaWizardStepType.View:
                        {
                            AlfaStrArray graphViews = new AlfaStrArray(viewManager.Views.Count);

                            for (int i = 0; i < viewManager.Views.Count; i++)
                            {
                                AlfaViewDef view = viewManager.Views[i];

                                if (view.ContextDependent)
                                {
                                    continue;
                                }

                                if (!IsDesign && view.Visibility != Visibility.Visible)
                                {
                                    continue;
                                }

                                graphViews.Add(viewManager.Views[i].Name);
                            }

                            return new StandardValuesCollection(graphViews);
                        }

                    case AlfaWizardStepType.Report:
                        {
                            AlfaStrArray reports = new AlfaStrArray();
                            AlfaReportArray reportDefs = grid.ModelSource.ReportManager.Reports;

                            for (int i = 0; i < reportDefs.Count; i++)
                            {
                                AlfaReport report = reportDefs[i];

                                if (!IsDesign && report.Visibility != Visibility.Visible)
                                {
                                    continue;
                                }

                                reports.Add(report.Name);
                            }

                            reports.Sort();
                            reports.Insert(0, "");

                            return new StandardValuesCollection(reports);
                        }

                    case AlfaWizardStepType.DecisionTree:
                        {
                            AlfaStrArray dtViews = new AlfaStrArray(viewManager.DecisionTrees.Count);

                            for (int i = 0; i < viewManager.DecisionTrees.Count; i++)
                            {
                                DecisionTreeDef dt = viewManager.DecisionTrees[i];

                                if (!IsDesign && dt.Visibility != Visibility.Visible)
                                {
                                    continue;
                                }

                                dtViews.Add(dt.Name);
                            }

                            return new StandardValuesCollection(dtViews);
                        }

                    case AlfaWizardStepType.DataWorkbench:
                        {
                            AlfaStrArray dwViews = new AlfaStrArray(ms.DataWorkbenchManager.DataWorkbenches.Count);

                            for (int i = 0; i < ms.DataWorkbenchManager.DataWorkbenches.Count; i++)
                            {
                                DataWorkbenchDef dwDef = ms.DataWorkbenchManager.DataWorkbenches[i];

                                if (!IsDesign && dwDef.Visibility != Visibility.Visible)
                                {
                                    continue;
                                }

                                dwViews.Add(dwDef.Name);
                            }

                            return new StandardValuesCollection(dwViews);
                        }
                }
            }
            else if (md.Name == "Page")
            {
                // Pages come from the step's selected view, looked up as a graphic or edit view
                // depending on StepType. Other step types, an unknown view or a view without Page
                // controls give an empty list with no blank entry.
                AlfaStrArray pages = new AlfaStrArray();

                AlfaViewDef viewDef = null;

                switch (wizardStep.StepType)
                {
                    case AlfaWizardStepType.View:
                        {
                            viewDef = grid.ModelSource.ViewManager.GetGraphicViewDef(wizardStep.View);

                            break;
                        }

                    case AlfaWizardStepType.Editor:
                        {
                            viewDef = grid.ModelSource.ViewManager.GetEditViewDef(wizardStep.View);

                            break;
                        }
                }

                if (viewDef == null)
                {
                    return new StandardValuesCollection(pages);
                }

                AlfaControlDefArray pageControlDefList = viewDef.GetControlsByType("Page");

                if (pageControlDefList.Count == 0)
                {
                    return new StandardValuesCollection(pages);
                }

                for (int i = 0; i < pageControlDefList.Count; i++)
                {
                    pages.Add(pageControlDefList[i].Name);
                }

                // Page control names are sorted with a blank entry first, so the page can be
                // cleared.
                pages.Sort();
                pages.Insert(0, "");

                return new StandardValuesCollection(pages);
            }
            else if (md.Name == "CustomEditor")
            {
                // CustomEditor sólo será aplicable si se seleccionó una ventana de edición en vez de una tabla
                if (wizardStep.View == "" || wizardStep.StepType != AlfaWizardStepType.Editor)
                {
                    return base.GetMemberCollection(md);
                }

                // Only custom editors bound to the same class as the selected edit view are
                // offered.
                AlfaViewDef selView = grid.ModelSource.ViewManager.EditViews.FindByName(wizardStep.View);

                if (selView == null || selView.ClassName == "")
                {
                    return base.GetMemberCollection(md);
                }

                AlfaStrArray customEditors = new AlfaStrArray();

                for (int i = 0; i < grid.ModelSource.ViewManager.CustomEditors.Count; i++)
                {
                    if (grid.ModelSource.ViewManager.CustomEditors[i].ClassName == selView.ClassName)
                    {
                        customEditors.Add(grid.ModelSource.ViewManager.CustomEditors[i].Name);
                    }
                }

                // The blank entry is added in front after the loop, so "no custom editor" can be
                // chosen; the editors keep their manager order.
                customEditors.AddAt("", 0);

                return new StandardValuesCollection(customEditors);
            }
            else if (md.Name == "StepType")
            {
                // Fixed list of step type names, which ConvertMemberFrom parses back with
                // Enum.Parse.
                return new StandardValuesCollection(new AlfaStrArray("View,Editor,Report,DataWorkbench", ','));
            }

            // Also reached for a View member whose StepType has no case in the switch above.
            return base.GetMemberCollection(md);
        }

        /// <summary>
        /// Turns a name chosen in the grid into an AlfaWizardStepType. A string that does not parse
        /// is logged at debug level and becomes View instead of raising an error.
        /// </summary>
        public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
        {
            if (md.Name == "StepType")
            {
                if (val is string)
                {
                    AlfaWizardStepType step = AlfaWizardStepType.View;

                    try
                    {
                        step = (AlfaWizardStepType)Enum.Parse(typeof(AlfaWizardStepType), (string)val);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                    }

                    return step;
                }
            }

            return base.ConvertMemberFrom(md, ci, val);
        }

        /// <summary>
        /// Shows the enum value by its name, the inverse of ConvertMemberFrom.
        /// </summary>
        public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
        {
            if (md.Name == "StepType")
            {
                if (val is AlfaWizardStepType)
                {
                    return ((AlfaWizardStepType)val).ToString();
                }
            }

            return base.ConvertMemberTo(md, ci, val, aType);
        }
    }
}
